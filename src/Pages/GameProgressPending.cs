/*
 * Shows the players who asked to join the current match and lets the match owner accept or reject
 * each one. On start it reads the logged user, takes the cached current match from ConfigService
 * and keeps only players whose invite status is an access request; without a cached match it
 * fetches one through the notifications-count call. Accept and Reject both send
 * SetUserMatchInvitationStatusRequest with a different target status, then ask `_sync` to update.
 * The SyncDoneAction override rebuilds the pending list from `_sync`. The render tree draws rows
 * only when the logged user owns the match.
 */
using PelroNia.Client.Shared;
using PelroNia.Client.Shared.PageLayouts;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Blazor.Components;
using Microsoft.JSInterop;
using Blazored.LocalStorage;
using Telerik.Blazor;
using PelroNiaAPI;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PelroNia.Client.Model;
using static PelroNia.Client.Model.States;

namespace PelroNia.Client.Pages
{
    [Authorize]
    [Route("/GameProgressPending")]
    public class GameProgressPending : PGPage
    {
        /// <summary>
        /// Match whose join requests are shown; its Id goes into every status request and its
        /// Id_owner decides whether any row is drawn.
        /// </summary>
        public Match ActiveMatch { get; set; }
        /// <summary>
        /// Players of ActiveMatch still waiting for an answer, filtered by the access-request
        /// status; null until a filter has run.
        /// </summary>
        public List<Player> Players { get; set; }

        /// <summary>
        /// Runs the base initialization first so LoginService, ConfigService and the other
        /// inherited members are ready before use.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            var login = await LoginService.GetLogin();
            UserLogged = login.Id;
            ActiveMatch = ConfigService.GetCurrentMatch();
            if (ActiveMatch != null)
                Players = ActiveMatch.Players.Where(x => x.Invite_status == (double)StatoInvito.RichiestaAccesso).ToList();
            else
                await LoadActiveMatch();

            StateHasChanged();
        }

        /// <summary>
        /// Replaces the match with the copy held by `_sync` and recomputes the pending list from
        /// it, dropping players whose request was already answered.
        /// </summary>
        protected override async Task SyncDoneAction()
        {
            ActiveMatch = _sync.GetMatch();
            Players = ActiveMatch.Players.Where(x => x.Invite_status == (double)StatoInvito.RichiestaAccesso).ToList();
        }

        /// <summary>
        /// Sets the given player's invitation in ActiveMatch to confirmed; on success it may leave
        /// the page and then triggers a sync update.
        /// </summary>
        public async Task AcceptRequest(double? id)
        {
            await ExecuteServiceAsync<Response>(
                        async () =>
                        {
                            var request = new SetUserMatchInvitationStatusRequest()
                            {
                                Match_id = ActiveMatch.Id,
                                Player_id = id,
                                Status = (double)StatoInvito.InvitoConfermato,
                            };
                            return await Client.SetUserMatchInvitationStatusAsync(request);
                        },
                        async (r) =>
                        {
                            // An error result only shows the server message; no navigation or sync
                            // happens.
                            if (r.Status == (double)PGResultEnum.Error)
                            {
                                PopError(r.Message);
                            }
                            else
                            {
                                // The count reads ActiveMatch as it was before any refresh, so the
                                // player just handled is still included: with one pending request
                                // the count is 1 and the page navigates back, while with two it is
                                // 2 and the page stays to show the remaining one.
                                if (ActiveMatch.Players.Where(x => x.Invite_status == (double)StatoInvito.RichiestaAccesso).Count() < 2)
                                {
                                    // The back target is looked up from the current page's
                                    // base-relative path.
                                    var backlink = await BackService.BackOf(NavManager.ToBaseRelativePath(NavManager.Uri));
                                    GoToPage(null, backlink);
                                }
                                // Runs after the navigation decision, so the sync is requested
                                // whether or not the page is being left.
                                await _sync.UpdateAsync(this, true);
                            }
                        }, false, true);
        }

        /// <summary>
        /// Same flow as AcceptRequest but sets the invitation to cancelled and also drops the
        /// request from ConfigService.
        /// </summary>
        public async Task RejectRequest(double? id)
        {
            await ExecuteServiceAsync<Response>(
                        async () =>
                        {
                            var request = new SetUserMatchInvitationStatusRequest()
                            {
                                Match_id = ActiveMatch.Id,
                                Player_id = id,
                                Status = (double)StatoInvito.InvitoCancellato,
                            };
                            return await Client.SetUserMatchInvitationStatusAsync(request);
                        },
                        async (r) =>
                        {
                            if (r.Status == (double)PGResultEnum.Error)
                            {
                                PopError(r.Message);
                            }
                            else
                            {
                                // id.Value throws if the row supplied a null Id; this runs only
                                // after the server accepted the change.
                                ConfigService.RemoveRichiestaAccesso(id.Value);

                                if (ActiveMatch.Players.Where(x => x.Invite_status == (double)StatoInvito.RichiestaAccesso).Count() < 2)
                                {
                                    var backlink = await BackService.BackOf(NavManager.ToBaseRelativePath(NavManager.Uri));
                                    GoToPage(null, backlink);
                                }

                                await _sync.UpdateAsync(this, true);
                            }
                        }, false, true);
        }

        /// <summary>
        /// Fetches the notification counts response, whose ActiveMatch field supplies the match
        /// when none was cached.
        /// </summary>
        public async Task LoadActiveMatch()
        {
            await ExecuteServiceAsync<GetUserNotificationsCountResponse>(async () =>
            {
                return await Client.GetUserNotificationsCountAsync();
            }, async (r) =>
            {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    // Unlike the accept and reject handlers, this error path passes extra
                    // arguments to PopError and returns before IsBusy is cleared.
                    PopError(r.Message, null, false);
                    return;
                }

                // The null-conditional makes a missing match yield a null Status, which skips
                // adoption; a match is also ignored when registration is closing or closed, e.g.
                // status RegistrazioneTerminata leaves ActiveMatch unchanged.
                if (r.ActiveMatch?.Status != null && r.ActiveMatch?.Status != (double)StatoPartita.RichiestaTerminaRegistrazione && r.ActiveMatch?.Status != (double)StatoPartita.RegistrazioneTerminata)
                {
                    ActiveMatch = r.ActiveMatch;
                    ConfigService.SetCurrentMatch(ActiveMatch);
                }

                // Clears the spinner and forces a re-render, since the match may have changed
                // inside a callback.
                IsBusy = false;
                StateHasChanged();

            }, false, true);
        }

        /// <summary>
        /// Hand-written render tree: a BackLayout with a header fragment and a body fragment
        /// holding one row per pending player.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackLayout>(0);
            builder.AddAttribute(1, "Class", "PGPContent PGPProgress PGWhite PGNoBorder");
            builder.AddAttribute(2, "Header", (RenderFragment)(header =>
            {
                // The spinner is drawn while IsBusy is set, above the translated title.
                if (IsBusy)
                    header.AddMarkupContent(3, "<div class=\"spinner\"></div>");

                header.OpenElement(4, "h1");
                header.AddContent(5, Translate("NOTIFICATIONS", false));
                header.CloseElement();
            }));
            builder.AddAttribute(6, "Body", (RenderFragment)(body =>
            {
                // Rows are drawn only for the match owner; for anyone else, or before Players is
                // filled, the body stays empty.
                if (UserLogged == ActiveMatch?.Id_owner && Players != null)
                {
                    foreach (var p in Players)
                    {
                        body.OpenElement(7, "div");
                        body.AddAttribute(8, "class", "PGNotifications PGFlexRow PGItem");

                        body.OpenElement(9, "div");
                        body.AddAttribute(10, "class", "PGNotificationBody PGFlexRow");
                        // A player with a profile link gets a clickable avatar, and one without
                        // gets the same avatar as a plain div.
                        if (!string.IsNullOrEmpty(p?.Userprofile))
                        {
                            body.OpenElement(11, "a");
                            body.AddAttribute(12, "href", p.Userprofile);
                            body.OpenElement(13, "div");
                            body.AddAttribute(14, "class", "PGIcon");
                            body.AddAttribute(15, "style", "background-image:url('" + p.Logo + "')");
                            body.CloseElement();
                            body.CloseElement();
                        }
                        else if (p != null)
                        {
                            body.OpenElement(16, "div");
                            body.AddAttribute(17, "class", "PGIcon");
                            body.AddAttribute(18, "style", "background-image:url('" + p.Logo + "')");
                            body.CloseElement();
                        }

                        body.OpenElement(19, "div");
                        body.AddAttribute(20, "class", "PGNotificationName PGFlexCol");
                        body.AddAttribute(21, "style", "margin-left:10px");
                        body.OpenElement(22, "strong");
                        body.AddContent(23, p.Nome);
                        body.AddContent(24, " ");
                        body.AddContent(25, p.Cognome);
                        body.CloseElement();
                        // Markup whitespace between the name block and the following span.
                        body.AddMarkupContent(26, "\r\n\r\n\t\t\t\t\t\t\t\t");
                        body.OpenElement(27, "span");
                        body.AddContent(28, Translate("Asked to join your match.", false));
                        body.CloseElement();
                        body.CloseElement();
                        body.CloseElement();

                        body.AddMarkupContent(29, "\r\n\t\t\t\t\t\t");
                        body.OpenElement(30, "div");
                        body.AddAttribute(31, "class", "PGNotificationsActions");

                        body.OpenComponent<TelerikButton>(32);
                        body.AddAttribute(33, "Class", "PGButton PGButtonNotification PGItemAction");
                        body.AddAttribute(34, "ButtonType", ButtonType.Button);
                        // Each loop iteration has its own p, so every button calls back with the
                        // Id of the player in its own row.
                        body.AddAttribute(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AcceptRequest(p.Id)));
                        body.AddAttribute(36, "ChildContent", (RenderFragment)(content =>
                        {
                            content.AddMarkupContent(37, "<i class=\"fas fa-check\"></i>");
                        }));
                        body.CloseComponent();

                        body.AddMarkupContent(38, "\r\n\t\t\t\t\t\t\t");
                        // The second button mirrors the first but calls RejectRequest; both share
                        // the same CSS classes and differ only in icon.
                        body.OpenComponent<TelerikButton>(39);
                        body.AddAttribute(40, "Class", "PGButton PGButtonNotification PGItemAction");
                        body.AddAttribute(41, "ButtonType", ButtonType.Button);
                        body.AddAttribute(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RejectRequest(p.Id)));
                        body.AddAttribute(43, "ChildContent", (RenderFragment)(content =>
                        {
                            content.AddMarkupContent(44, "<i class=\"fas fa-trash-alt\"></i>");
                        }));
                        body.CloseComponent();

                        // Closes the actions container and then the row div opened at the top of
                        // the loop.
                        body.CloseElement();
                        body.CloseElement();
                    }
                }
            }));
            builder.CloseComponent();
        }
    }
}
