/*
 * Handles a scanned wristband code for the logged-in user once data is synced. It reads the
 * current match and user id, then picks one action: offer to bind the code, report an existing
 * binding and open the game progress page, or report no active match and go Home. Binding sends
 * the code and match id to the API and records the outcome in ConfigService.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using PelroNia.Client.Services;
using PelroNia.Client.Shared.PageLayouts;
using PelroNiaAPI;
using System.Linq;
using System.Threading.Tasks;
using static System.Net.WebRequestMethods;
using PelroNia.Client.Model;

namespace PelroNia.Client.Pages
{
    [Authorize]
    public partial class QR : PGPage
    {
        /// <summary>
        /// Bound from the page parameter and sent unchanged as Wristband_code when binding.
        /// </summary>
        [Parameter] public string Code { get; set; }
        public Match Match { get; set; }

        /// <summary>
        /// Gates SyncDoneAction so a popup or error is raised once; every branch clears it.
        /// </summary>
        bool showError = true;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override async Task SyncDoneAction()
        {
            Match = ConfigService.GetCurrentMatch();
            UserLogged = (await LoginService.GetLogin()).Id;

            if (Match != null)
            {
                // If Players is null or the user is not listed, the comparison is null rather than
                // 0 or 1, so control reaches the no-active-match branch.
                if (showError && Match.Players?.FirstOrDefault(x => x.Id == UserLogged)?.Has_wristband == 0)
                {
                    ModalService.ShowPopUp("", Translate("Associare il braccialetto alla partita in corso?"), async () => await BindWristband(), () => GoToPage(null, "Home"));
                    showError = false;
                }
                else if (showError && Match.Players?.FirstOrDefault(x => x.Id == UserLogged)?.Has_wristband == 1)
                {
                    PopError(Translate("Hai gia' un braccialetto associato per questa partita."));
                    await Navigate();
                    showError = false;
                }
                else if (showError)
                {
                    showError = false;
                    PopError(Translate("Non ci sono match attivi"));
                    GoToPage(null, "Home");
                }

            }
            else if (showError)
            {
                showError = false;
                PopError(Translate("Non ci sono match attivi"));
                GoToPage(null, "Home");
            }

        }

        public async Task Navigate()
        {
            GoToPage(null, $"GameProgress/{Match.Id}");
        }


        public async Task BindWristband()
        {
            await ExecuteServiceAsync(async () =>
            {
                var req = new BindPlayerWristbandRequest();
                req.Wristband_code = Code;
                req.Match_id = Match.Id;
                return await Client.BindPlayerWristbandAsync(req);
            },
                async (r) =>
                {
                    // Status is numeric, so the enum is cast to double for comparison.
                    if (r.Status == (double)PGResultEnum.Error)
                    {
                        PopError(r.Message);
                        // Re-arming the flag lets a later SyncDoneAction run prompt again after a
                        // failed bind.
                        showError = true;
                        ConfigService.SetWristband(false);
                    }
                    else
                    {
                        ConfigService.SetWristband(true);
                        await Navigate();
                    }
                });
        }



    }
}
