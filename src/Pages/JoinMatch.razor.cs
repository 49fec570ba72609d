/*
 * Lets a signed-in user find a sport center on a map or by text search and pick a match there to
 * join. On start it takes the device location, runs a sync and fills Centri from the ConfigService
 * cache, or asks the service when the cache is empty. Choosing a map marker routes back to this
 * page with the center id, and OnParametersSet uses that id to set SelectedCentro and load its
 * matches. Editing SearchString queries the centers again. JoinChosenMatch first checks the
 * Notifications collected by SyncDoneAction for an invitation to the same match, and otherwise
 * opens the join popup.
 */
using PelroNia.Client.Services;
using PelroNia.Client.Services.Interfaces;
using PelroNia.Client.Shared.PageLayouts;
using PelroNiaAPI;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelroNia.Client.Model;

namespace PelroNia.Client.Pages
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    public partial class JoinMatch : PGPage
    {
        /// <summary>
        /// Route value; any non-zero id makes OnParametersSet select that center from Centri and
        /// load its matches.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter] public double CenterID { get; set; }
        [Microsoft.AspNetCore.Components.Parameter] public bool IsSearching { get; set; }

        private string _searchString;

        public SportCenter SelectedCentro { get; set; }
        public ICollection<MatchLight> Matches { get; set; }
        public ICollection<SportCenter> Centri { get; private set; }
        public bool ShowMap;
        public string SearchString
        {
            get { return _searchString; } set
            {
                // The old mode is kept so that navigation happens only when the text switches
                // between empty and non-empty.
                var wasSearching = IsSearching;
                if (value == "")
                {
                    IsSearching = false;
                }
                else
                {
                    IsSearching = true;
                }
                _searchString = value;
                // Passing true makes LoadSportCenters query the service even when cached centers
                // exist; it is started on the renderer's context and not awaited, so the setter
                // returns before results arrive.
                InvokeAsync(async () => await LoadSportCenters(true));
                if (wasSearching != IsSearching)
                {
                    // The center id is always 0 here; for example typing a first letter into an
                    // empty box routes to "JoinMatch/0/True".
                    GoToPage(null, $"JoinMatch/{0}/{IsSearching}");
                }
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            _sync.SetFunctionSelector(4);

            // The argument is true only while ConfigService reports the map message as not yet
            // shown.
            await GetLocation(!ConfigService.HasShownMapMessage());

            // Without a position, NoGpsLat and NoGpsLong keep whatever values they already had.
            if (geolocationPosition != null)
            {
                NoGpsLat = geolocationPosition.Coords.Latitude;
                NoGpsLong = geolocationPosition.Coords.Longitude;
            }

            await _sync.UpdateAsync(this, true);
            if (SelectedCentro != null)
                await LoadMatches();

            // Setting SearchString to empty below also runs its setter, which starts a load of its
            // own and navigates if IsSearching was true.
            Centri = ConfigService.GetSportCenters(false);
            if (Centri != null)
            {
                ShowMap = true;
                StateHasChanged();
            }
            else
            {
                await ConfigService.Init();
                SearchString = "";
                await LoadSportCenters();
            }

        }
        public ICollection<Notification> Notifications { get; set; }
        protected override async Task SyncDoneAction()
        {
            //used to retrive new occorunces from backgroundsync
            Notifications = _sync.GetNotifications();
        }

        protected override async void OnParametersSet()
        {
            await GetLocation(!ConfigService.HasShownMapMessage());
            if (CenterID != 0)
            {
                // Centri may still be null here, which leaves SelectedCentro null.
                SelectedCentro = Centri?.Where(c => c.Id == CenterID)?.FirstOrDefault();
                // The matches load in the background and read SelectedCentro.Id when the request
                // is built.
                var loadMatches = new Task(async () =>
                {
                    await LoadMatches();
                });
                loadMatches.Start();
            }
        }
        public async Task LoadSportCenters(bool search = false)
        {
            Centri = ConfigService.GetSportCenters(false);
            // Flipping ShowMap to false and back, with a render between, makes the page drop the
            // map and build it again around the current list.
            if (Centri != null && !search)
            {
                //works for reload map after back to page
                ShowMap = false;
                StateHasChanged();
                ShowMap = true;
                StateHasChanged();
                return;
            }
            // The text is captured so a stale reply can be dropped: if "ab" is sent and
            // SearchString becomes "abc" before that reply arrives, the "ab" results are ignored.
            var searchText = SearchString;
            await ExecuteServiceAsync(async () =>
            {
                var request = new GetSportCentersRequest()
                {
                    Search_string = searchText,
                    Search_type = 1
                };

                return await Client.GetSportCentersAsync(request);
            }, async (r) =>
            {
                // A status of zero is treated as a failure; the message is shown and the current
                // list is kept, as it is for a reply to text since changed.
                if (r.Status == (double)PGResultEnum.Error)
                {
                    PopError(r.Message, null, true, true);
                    return;
                }
                if (searchText != SearchString)
                    return;
                Centri = r.Items;
                ShowMap = false;
                StateHasChanged();
                ShowMap = true;
                StateHasChanged();
            }, globalLoading: false, ignoreLoading: true);

        }

        public async Task SelectCentro(RadzenGoogleMapMarker marker)
        {
            try
            {
                // The marker title carries the center id as text; when parsing fails, the
                // exception message is shown.
                SelectCentroAsync(double.Parse(marker.Title));
            }
            catch (Exception ex)
            {
                PopError(ex.Message, null, true, false);
            }

        }
        public void SelectCentroAsync(double id)
        {
            // This yields null when no center has that id, and the navigation below still happens.
            SelectedCentro = Centri.Where(c => c.Id.Value == id).FirstOrDefault();
            Action route = () =>
            {
                try
                {
                    // For example, id 12 routes to "JoinMatch/12/False", and OnParametersSet then
                    // loads that center's matches.
                    GoToPage(null, $"JoinMatch/{id}/False");
                }
                catch (Exception ex)
                {
                    PopError(ex.Message, null, true, false);
                }
            };
            route();
        }
        public async Task LoadMatches()
        {
            await ExecuteServiceAsync(async () =>
            {
                var request = new GetMatchesToJoinRequest()
                {
                    Search_type = 1,
                    Id_centro = SelectedCentro.Id
                };

                return await Client.GetMatchesToJoinAsync(request);
            }, async (r) =>
            {
                // On an error status the message is shown and the previous Matches stay as they
                // were.
                if (r.Status == (double)PGResultEnum.Error)
                {
                    PopError(r.Message, null, true, true);
                    return;
                }
                Matches = r.Matches;
                StateHasChanged();
            }, globalLoading: true, ignoreLoading: true);
        }
        public async Task JoinChosenMatch(double id)
        {
            // A pending invitation to the same match turns the join into a prompt to accept it;
            // declining does nothing, and in both cases the page stays here.
            if (Notifications != null && Notifications.Any(x => x.MatchInvitation?.Id_match == id))
            {
                var notification = Notifications.Where(x => x.MatchInvitation?.Id_match == id).FirstOrDefault();
                if (notification != null)
                {
                    var ok = new Action(async () =>
                    {
                        await AcceptInvite(notification.MatchInvitation);
                    });
                    var no = new Action(() =>
                    {
                        return;
                    });
                    ModalService.ShowPopUp("", Translate("Sei già stato invitato a questa partita, accettare l'invito?"), ok, no);
                }
                return;
            }
            // The intent and the join flag are set before navigating, so JoinPopup finds them
            // already set.
            BackService.SetNavigationIntent("JoinMatch");
            ConfigService.IsJoinMatchRequest(true);
            GoToPage(null, $"JoinPopup/{id}");
        }

    }

}
