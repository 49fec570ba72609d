/*
 * Keeps a page in step with the server by polling notifications and match status through an API
 * client that is fetched from the login service on first need and then kept. FunctionSelector
 * decides which requests one sync pass makes. Every pass, whether from UpdateAsync or from the
 * loop that StartLoop runs until StopLoop, ends by calling SyncDone on the page set through
 * Register. Counts, the notification list, the active match and the match status are cached in
 * fields between passes and read back through getters. Unread notifications flagged for a popup
 * become modal popups whose actions mark them read and may accept an invite or a join request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using PelroNia.Client.Auth;
using PelroNia.Client.Pages;
using PelroNiaAPI;
using PelroNia.Client.Model;
using static PelroNia.Client.Model.States;

namespace PelroNia.Client.Services
{
    public class SyncService
    {
        private bool isLoop = false;
        /// <summary>
        /// StartLoop replaces this when it is missing or already cancelled, and StopLoop cancels
        /// it.
        /// </summary>
        private CancellationTokenSource TokenSource;
        public ModalService ModalService { get; set; }
        public ILoginService LoginService { get; set; }
        public ConfigService ConfigService { get; set; }
        /// <summary>
        /// Chooses the requests in _updateAsync: 0 gets counts, 1 gets the list, 2 gets match
        /// status, 3 gets counts then status, and 4 gets counts then the list. Any other value
        /// makes a pass that only notifies the listener. Value 4 also stops the count check from
        /// fetching the list itself.
        /// </summary>
        private int FunctionSelector = 0;

        /// <summary>
        /// SetNotificationAsRead, AcceptRequest and RejectRequest use this without fetching it, so
        /// they need an earlier update or loop start to have set it.
        /// </summary>
        public PelroNiaAPI.Client Client { get; private set; }

        public SyncService(ConfigService _Conf, ModalService _modal, ILoginService _login)
        {
            ConfigService = _Conf;
            LoginService = _login;
            ModalService = _modal;
        }

        /// <summary>
        /// Only one listener is held, and a later call replaces the earlier page.
        /// </summary>
        public void Register(PGPage page) { Listener = page; }
        private PGPage Listener { get; set; }
        private PelroNiaAPI.Notifications NotificationsCounts;
        private ICollection<Notification> Notifications;
        private Match ActiveMatch;
        private PelroNiaAPI.MatchStatus MatchStatus;
        /// <summary>
        /// Read true sends Mark_as_read 1, otherwise 0. An error result shows the message and
        /// leaves the cached list as it was. A success replaces the cache and raises one popup for
        /// each notification that matches the filter below, all within the same pass.
        /// </summary>
        private async Task UpdateNotificationsAsync(PGPage page,bool Read = false)
        {
            if (Client == null)
            {
                Client = await LoginService.GetClient();
            }
            await page.ExecuteServiceAsync(async () =>
            {
                GetUserNotificationsRequest req = new GetUserNotificationsRequest() { Mark_as_read = Read?1:0};
                return await Client.GetUserNotificationsAsync(req);
            }, async (r) =>
            {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    page.PopError(r.Message);
                    return;
                }
                Notifications = r.Notifications;
                Action noAction;
                Action yesAction;
                string title = null;
                string message = null;
                // Only notifications with Is_read 0 and Has_popup 1 get a popup; the rest are
                // still cached in Notifications.
                foreach (Notification notification in r.Notifications.Where(x => x.Is_read == 0 && x.Has_popup == 1))
                {
                    switch (notification.Tipo) { 
                        case (double)TipoNotifica.Invito: //invito da utente normale
                            // Accepting marks the notification read, then accepts the invitation
                            // through the page, then writes 0 to the stored sign-up join match
                            // when that value is not null.
                            yesAction = async () => { 
                                await SetNotificationAsRead(page, notification.Id); 
                                await page.AcceptInvite(notification.MatchInvitation);
                                if (ConfigService.GetSignUpUserJoinMatch() !=null)
                                {
                                    ConfigService.SetSignUpUserJoinMatch(0);
                                }
                            };
                            // Declining also marks the notification read and clears a non-null
                            // sign-up join match, but accepts nothing.
                            noAction = async () => { await SetNotificationAsRead(page, notification.Id);
                                if (ConfigService.GetSignUpUserJoinMatch() != null)
                                {
                                    ConfigService.SetSignUpUserJoinMatch(0);
                                }
                            };
                            title = ConfigService.Translate("Invito a partecipare");
                            message = string.Format(ConfigService.Translate("{0} {1} ti ha invitato ad una partita, vuoi accettare?"), notification.Player.Nome, notification.Player.Cognome) ;
                            break;
                        case (double)TipoNotifica.RichiestaAccesso: //richiesta admin a utente normale
                            // Accepting marks the notification read first, then accepts the player
                            // who sent the request into the match the notification is about.
                            yesAction = async () => { await SetNotificationAsRead(page, notification.Id); await AcceptRequest(page, notification.Player.Id, notification.MatchInvitation.Id_match); };
                            noAction = async () => { await SetNotificationAsRead(page, notification.Id); };
                            title = ConfigService.Translate("Richiesta di accesso");
                            message = string.Format(ConfigService.Translate("{0} {1} ha richiesto di accedere alla partita, accettare?"), notification.Player.Nome, notification.Player.Cognome);
                            break;
                        
                        // Any other type gets only a confirming action and no title. Its text is
                        // the translation looked up under "notifica" followed by the type value,
                        // with true passed to Translate.
                        default:
                            yesAction = async () => { await SetNotificationAsRead(page, notification.Id); };
                            noAction = null;
                            title = null;
                            try
                            {
                                // The template arguments are {0} first name, {1} last name and {2}
                                // the first name plus the last name's initial and a period. With
                                // an invitation they go on to {3} the start time as HH:mm, {4} the
                                // date as dd/MM/yyyy and {5} the sport center's name.
                                if (notification.Player != null) {
                                    if(notification.MatchInvitation != null)
                                    {
                                        message = string.Format(ConfigService.Translate($"notifica{notification.Tipo}", true),
                                        notification.Player.Nome,
                                        notification.Player.Cognome,
                                        notification.Player.Nome + " " + PGPage.Initial(notification.Player.Cognome) + ".",
                                        notification.MatchInvitation.Time_start.Value.ToString("HH:mm"),
                                        notification.MatchInvitation.Time_start.Value.ToString("dd/MM/yyyy"),
                                        ConfigService.GetSportCenter(notification.MatchInvitation.Id_centro).Nome);
                                    }
                                    else
                                    {
                                        message = string.Format(ConfigService.Translate($"notifica{notification.Tipo}", true), notification.Player.Nome, notification.Player.Cognome, notification.Player.Nome + " " + PGPage.Initial(notification.Player.Cognome) + ".");
                                    }
                                }
                                else { message = ConfigService.Translate($"notifica{notification.Tipo}", true); }
                            }
                            catch (Exception) { message = "";  }
                            break;
                    }                  
                    
                    // Clearing the locals after each popup means no value can carry over from an
                    // earlier notification.
                    ModalService.ShowPopUp(title,message, yesAction, noAction);
                    message = null;
                    title = null;
                    noAction = null;
                    yesAction = null;
                }
            });
        }


        /// <summary>
        /// The page shows busy around the request. An error result pops its message and is not
        /// rethrown, so the caller's follow-up steps still run.
        /// </summary>
        private async Task SetNotificationAsRead(PGPage page, double? id)
        {
            page.IsBusy = true;
            await page.ExecuteServiceAsync(async () =>
            {
                return await Client.SetUserNotificationReadAsync(new SetUserNotificationReadRequest() { Id_notification = id });
            }, async (r) =>
            {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    page.PopError(r.Message);
                }
            });
            page.IsBusy = false;
        }

        /// <summary>
        /// Refreshes the cached counts and the active match. When a cached count exists and the
        /// total differs in either direction, the full list is fetched with Read false. For
        /// example, a cached total of 3 followed by 4 or 2 triggers a fetch, while 3 again does
        /// not.
        /// </summary>
        private async Task UpdateNotificationsCountAsync(PGPage page)
        {
            if (Client ==null)
            {
                Client = await LoginService.GetClient();
            }
            await page.ExecuteServiceAsync(async () =>
            {
                return await Client.GetUserNotificationsCountAsync();
            },
            async(r) =>
            {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    page.PopError(r.Message);
                    return;
                }
                // Skipped on the first pass, when nothing is cached yet, and for selector 4, whose
                // pass fetches the list right after this anyway.
                if (NotificationsCounts != null && FunctionSelector != 4)
                {
                    if( NotificationsCounts.Totale < r.Notifications.Totale || NotificationsCounts.Totale > r.Notifications.Totale)
                    {
                        await UpdateNotificationsAsync(page);
                    }
                }
                NotificationsCounts = r.Notifications;
                // A match whose status is RegistrazioneTerminata is also ignored. An accepted
                // match is pushed into ConfigService, which is where GetMatch reads it.
                if (r.ActiveMatch != null && r.ActiveMatch.Status != (double)StatoPartita.RegistrazioneTerminata)
                {
                    //sovrascrivo il match unicamente se c'è un match attivo, altrimenti lascio quello che c'è
                    ActiveMatch = r.ActiveMatch;
                    ConfigService.SetCurrentMatch(ActiveMatch);
                }
            });
        }

        /// <summary>
        /// The request uses ActiveMatch.Id, so a count pass (selectors 0, 3 or 4) must have cached
        /// an active match first. Selector 3 orders the two calls for that reason.
        /// </summary>
        public async Task UpdateMatchStatusAsync(PGPage page)
        {
            if (Client ==null)
            {
                Client = await LoginService.GetClient();
            }
            await page.ExecuteServiceAsync(
            async () =>{
                GetMatchStatusByIdRequest request = new GetMatchStatusByIdRequest() { Match_id = ActiveMatch.Id };
                    return await Client.GetMatchStatusByIdAsync(request);
            },
            async (r) =>
            {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    page.PopError(r.Message);
                }
                else
                {
                    // A success without a status keeps the previously cached status.
                    if (r.MatchStatus != null)
                    {
                        MatchStatus = r.MatchStatus;
                    }
                }
                    
            });
        }
        /// <summary>
        /// A loop starts only when none exists or the last one was cancelled, so a second call
        /// while one runs returns at once. The first call awaits the loop itself, so its task
        /// finishes only after StopLoop ends it.
        /// </summary>
        public async Task StartLoop(PGPage page)
        {
            if (Client == null)
            {
                Client = await LoginService.GetClient();
            }
            if (TokenSource == null || TokenSource.Token.IsCancellationRequested)
            {
                TokenSource = new CancellationTokenSource();
                await UpdateLoop(page);
            }
        }
        public void StopLoop() { if (TokenSource != null) { TokenSource.Cancel(); } }

        /// <summary>
        /// The new value takes effect from the next pass, including the running loop's next cycle.
        /// </summary>
        public void SetFunctionSelector(int selector) { FunctionSelector = selector; }

        private async Task UpdateLoop(PGPage page)
        {
            // One cycle is a full sync then 20 waits of 500 ms, about 10 seconds, with a
            // partial-sync notice to the listener after each wait; cancellation is checked only
            // between cycles, on this loop's own token, so a loop started later leaves it stopped.
            var token = TokenSource.Token;
            while (!token.IsCancellationRequested)
            {
                // The loop passes true, so under selector 1 every cycle fetches notifications with
                // Mark_as_read 1.
                await _updateAsync(page, true);
                for (int i = 0; i < 20; i++)
                {
                    await Task.Delay(500);
                    // Exceptions from the listener are swallowed here, including the null
                    // reference thrown when no page was registered.
                    try { await Listener.PartialSyncDone(); } catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Wraps one pass in the page's busy flag. The default true marks notifications read when
        /// the selector is 1.
        /// </summary>
        public async Task UpdateAsync(PGPage page,bool ResetNotificationsCount = true)
        {
            page.IsBusy = true;
            await _updateAsync(page, ResetNotificationsCount);
            page.IsBusy = false;
        }
        private async Task _updateAsync(PGPage page, bool ResetNotificationsCount = true)
        {
            if (Client == null)
            {
                Client = await LoginService.GetClient();
            }
            switch (FunctionSelector)
            {
                case 0:
                    await UpdateNotificationsCountAsync(page);
                    break;
                case 1:
                    await UpdateNotificationsAsync(page, ResetNotificationsCount);
                    break;
                case 2:
                    await UpdateMatchStatusAsync(page);
                    break;
                case 3:
                    await UpdateNotificationsCountAsync(page);
                    await UpdateMatchStatusAsync(page);
                    break;
                case 4:
                    await UpdateNotificationsCountAsync(page);
                    await UpdateNotificationsAsync(page,false);
                    break;
            }
            // The listener is told even when the selector matched no case, and only after all of
            // that case's requests have finished.
            await CallListeners();
        }
        private async Task CallListeners()
        {
            if (Listener != null) { await Listener.SyncDone(); }
        }
        /// <summary>
        /// Null until a list request has succeeded.
        /// </summary>
        public ICollection<Notification> GetNotifications()
        {
            return Notifications;
        }
        /// <summary>
        /// Null until a count request has succeeded.
        /// </summary>
        public PelroNiaAPI.Notifications GetNotificationsCount()
        {
            return NotificationsCounts;
        }
        /// <summary>
        /// Returns ConfigService's current match rather than the ActiveMatch field.
        /// </summary>
        public Match GetMatch()
        {
            if (ConfigService != null)
            {
                return ConfigService.GetCurrentMatch();
            }
            return null;
        }
        /// <summary>
        /// Null until a status request has returned one.
        /// </summary>
        public PelroNiaAPI.MatchStatus GetMatchStatus()
        {
            return MatchStatus;
        }
        /// <summary>
        /// id is the requesting player and matchId the match they asked to join. An error result
        /// pops its message.
        /// </summary>
        public async Task AcceptRequest(PGPage page, double? id, double? matchId)
        {
            await page.ExecuteServiceAsync(async () =>
            {
                // Status 5 accepts the player's request for the given match; status 9 in
                // RejectRequest rejects a request for the active match.
                SetUserMatchInvitationStatusRequest invite = new SetUserMatchInvitationStatusRequest()
                {
                    Match_id = matchId,
                    Player_id = id,
                    Status = (double)StatoInvito.InvitoConfermato
                };
                return await Client.SetUserMatchInvitationStatusAsync(invite);
            }
            , async (r) =>
            {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    page.PopError(r.Message, null, true);
                }
            }, false, true);
        }
        /// <summary>
        /// Unlike AcceptRequest, this takes its match from the cached ActiveMatch, so it needs a
        /// count pass to have set one first.
        /// </summary>
        public async Task RejectRequest(PGPage page, double? id)
        {
            await page.ExecuteServiceAsync(async () =>
            {
                SetUserMatchInvitationStatusRequest invite = new SetUserMatchInvitationStatusRequest()
                {
                    Match_id = ActiveMatch.Id,
                    Player_id = id,
                    Status = (double)StatoInvito.InvitoCancellato
                };
                return await Client.SetUserMatchInvitationStatusAsync(invite);
            }
            , async (r) =>
            {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    page.PopError(r.Message, null, true);
                }
            }, false, true);
        }
    }
}
