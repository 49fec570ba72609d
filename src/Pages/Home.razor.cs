/*
 * Runs the signed-in home page, whose main tab comes from the optional Path route segment: 0 for
 * the plain Home route, 1 for highlights (hl1, hl2, hl3) and 2 for recorded matches. On first
 * initialisation it restores the login and language if they are missing. It then loads the
 * highlight list for the requested Path, plus the type-3 list on every visit, and picks two
 * highlights to play. If the config holds a match id to join, it invites the user to that match.
 * Each parameter set starts an update on _sync, and SyncDoneAction copies the match, notifications
 * and counts out of _sync. Highlight lists are stored by search type, with hl1 showing type 3
 * (Highlights3), hl2 type 2 and hl3 type 1. The two playing slots hold highlight ids drawn at
 * random from the list that matches the current Path.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using PelroNia.Client.Auth;
using PelroNia.Client.Components;
using static PelroNia.Client.Model.States;
using PelroNia.Client.Services;
using PelroNiaAPI;
using Highlight = PelroNiaAPI.Highlight;
using Radzen.Blazor;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Microsoft.JSInterop;
using PelroNia.Client.Model;

namespace PelroNia.Client.Pages
{
    [Authorize]
    [Route("/Home")]
    [Route("/Home/{NotificationView:bool}")]
    [Route("/Home/{NotificationView:bool}/{Path}")]
    public partial class Home
    {
        /// <summary>
        /// One generator serves both playing slots. Draws are independent, so both slots can land
        /// on the same highlight.
        /// </summary>
        Random rand = new Random();
        /// <summary>
        /// Set from the route bool. OnParametersSet picks the _sync function selector from it.
        /// </summary>
        [Parameter]
        public bool NotificationView { get; set; }
        /// <summary>
        /// Recognised values are hl1, hl2, hl3 and matches. Any other value leaves
        /// SetRandomHighlightsPlay without a list, so both slots become null.
        /// </summary>
        [Parameter]
        public string? Path { get; set; }
        public User? CurrentUser { get; set; }
        public ICollection<Notification>? Notifications { get; set; }
        /// <summary>
        /// Filled by LoadHighlights for search types 1, 2 and 3. The numbering is crossed with
        /// Path: hl1 shows Highlights3 and hl3 shows Highlights1.
        /// </summary>
        public ICollection<Highlight>? Highlights1 { get; set; }
        public ICollection<Highlight>? Highlights2 { get; set; }
        public ICollection<Highlight>? Highlights3 { get; set; }
        public ICollection<RecordedMatch>? Matches { get; set; }
        public Notifications? NotificationsCounts { get; set; }
        public Match? ActiveMatch { get; set; }
        /// <summary>
        /// Set to true only after CreateAndAcceptInvite's request succeeds. Nothing in this class
        /// sets it back.
        /// </summary>
        public bool SetUserJoinFirstInvite;
        private string UserAgent { get; set; }
        protected override async Task OnInitializedAsync()
        {
            BackService.ClearIntent();
            // Without a stored user, ReLogin runs first so that CurrentUser can be read from the
            // config afterwards.
            if(ConfigService != null && ConfigService.GetUser() == null)
            {
                await ReLogin();
            }
            if(ConfigService == null || ConfigService.GetUser()?.Last_lang == null)
            {
                await ConfigService.SetLanguage(this);
            }
            CurrentUser = ConfigService.GetUser();
            await base.OnInitializedAsync();
            // Type 3 is fetched again below whatever Path is, so for hl1 it is requested twice and
            // Highlights3 is filled on every visit.
            if(!string.IsNullOrEmpty(Path))
            {
                if (Path == "hl1")
                    await LoadHighlights(3);
                if (Path == "hl2")
                    await LoadHighlights(2);
                if (Path == "hl3")
                    await LoadHighlights(1);
                if (Path == "matches")
                    await LoadMatches();
            }
            //Load 1 highlights allways
            await LoadHighlights(3);
            // Runs after the loads so the slot choice sees the fresh lists. On the Home and
            // matches routes both slots end up null.
            await SetRandomHighlightsPlay(null);

            // A stored match id leads to one self-invite per initialisation through
            // CreateAndAcceptInvite.
            double? idMatchToJoin = ConfigService.GetSignUpUserJoinMatch();
            if (idMatchToJoin != null)
            {
                await CreateAndAcceptInvite(idMatchToJoin.Value);
            }
        }

        /// <summary>
        /// As async void, everything after the first await runs after the framework has moved on,
        /// and an exception from UpdateAsync reaches no caller.
        /// </summary>
        protected override async void OnParametersSet()
        {
            IsBusy = true;
            // Selector 1 is used for the notification view and 4 otherwise; what each value loads
            // is decided by _sync.
            if (NotificationView)
            {
                _sync.SetFunctionSelector(1);
            }
            else
            {
                _sync.SetFunctionSelector(4);
            }
            await _sync.UpdateAsync(this, true);
        }

        /// <summary>
        /// Copies the latest sync results into the page properties and re-renders. Nothing is
        /// awaited here.
        /// </summary>
        protected override async Task SyncDoneAction()
        {
            ActiveMatch = _sync.GetMatch();
            Notifications = _sync.GetNotifications();
            NotificationsCounts = _sync.GetNotificationsCount();
            StateHasChanged();
        }

        /// <summary>
        /// Video redraws apply only on the three highlight paths; on every other route this returns
        /// at once.
        /// </summary>
        protected override async Task PartialSyncDoneAction()
        {
            if (string.IsNullOrEmpty(Path))
                return;

            if (Path != "hl1" && Path != "hl2" && Path != "hl3")
                return;

            // Any failure of the script call or of a redraw is swallowed, so a partial sync never
            // surfaces an error.
            try
            {
                // The script returns 1 or 2 to redraw both slots. Any other value is taken as the
                // id of a highlight to replace.
                int upToDateStatus = await jsRuntime.InvokeAsync<int>("MustRefreshVideos");

                switch (upToDateStatus)
                {
                    case 1:
                        await SetRandomHighlightsPlay(null);
                        break;
                    case 2:
                        await SetRandomHighlightsPlay(null);
                        break;
                    // Example: with slot 1 at 42 and slot 2 at 7, a status of 7 calls
                    // SetRandomHighlightsPlay(7) and redraws only slot 2. A status matching
                    // neither slot changes nothing.
                    default:
                        // The slot holding the reported id is redrawn.
                        if (PlayingHighlight1 == upToDateStatus)
                        {
                            await SetRandomHighlightsPlay(PlayingHighlight1);
                        }
                        else if (PlayingHighlight2 == upToDateStatus)
                        {
                            await SetRandomHighlightsPlay(PlayingHighlight2);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                //Silently fail
            }
        }

        /// <summary>
        /// Invites only the logged-in user's own id into the match. The first lambda sends the
        /// request and the second handles the response.
        /// </summary>
        private async Task CreateAndAcceptInvite(double matchId)
        { 
            await ExecuteServiceAsync(async () =>
            {
                List<double> players = new List<double>();
                LoginInfo info = await LoginService.GetLogin();
                players.Add(info.Id.Value);

                InviteMatchPlayersRequest req = new InviteMatchPlayersRequest()
                {
                    Match_id = matchId,
                    Players = players
                };
                return await Client.InviteMatchPlayersAsync(req);
            }, async (InviteMatchPlayersResponse r) =>
            {
                // An error shows the server message; success only raises SetUserJoinFirstInvite.
                if (r.Status == (double)PGResultEnum.Error)
                {
                    PopError(r.Message, null, true, true);
                }
                else
                {
                    SetUserJoinFirstInvite = true;
                }
            }, true, true);
        }

        /// <summary>
        /// Search type 1, 2 or 3 selects which property receives the list. A response for any other
        /// type is discarded.
        /// </summary>
        public async Task LoadHighlights(double type)
        {
            
            await ExecuteServiceAsync(async () =>
            {
                var req = new GetHighlightsRequest { Search_type = type };
                return await Client.GetHighlightsAsync(req);
            }, async (GetHighlightsResponse r) =>
            {
                // On error, the list property keeps its previous value.
                if (r.Status == (double)PGResultEnum.Error)
                {
                    PopError(r.Message, null, false, true);
                }
                else
                {
                    if (type == 1)
                        Highlights1 = r.Highlights;
                    if (type == 2)
                        Highlights2 = r.Highlights;
                    if (type == 3)
                        Highlights3 = r.Highlights;
                }
            }, true, false);
        }

        /// <summary>
        /// A null id redraws both slots. An id redraws each slot currently holding it, which means
        /// both slots when both hold it. Example: Path hl2 with id null draws both slots from
        /// Highlights2.
        /// </summary>
        public async Task SetRandomHighlightsPlay(double? id)
        {
            ICollection<Highlight> currentHighlights = null;
            // Maps Path to the list it shows, crossed as in the route mapping. Any other Path
            // leaves the list null, so every slot that is redrawn becomes null.
            switch (Path)
            {
                case "hl1":
                    currentHighlights = Highlights3;
                    break;
                case "hl2":
                    currentHighlights = Highlights2;
                    break;
                case "hl3":
                    currentHighlights = Highlights1;
                    break;
            }
            if (id == null || PlayingHighlight1 == id)
            {
                PlayingHighlight1 = GetNewHighlightToPlay(currentHighlights);
            }
            if (id == null || PlayingHighlight2 == id)
            {
                PlayingHighlight2 = GetNewHighlightToPlay(currentHighlights);
            }
            StateHasChanged();
        }

        /// <summary>
        /// Picks a uniform random index and reads it by enumeration order. A null or empty list
        /// gives null. An entry without an Id makes .Value throw, and the catch turns that into
        /// null.
        /// </summary>
        private double? GetNewHighlightToPlay(ICollection<Highlight> currentHighlights)
        {
            try
            {
                if (currentHighlights != null && currentHighlights.Count > 0)
                {
                    int nh = rand.Next(currentHighlights.Count);
                    Highlight h = currentHighlights.ElementAt(nh);
                    return h.Id.Value;
                }
                return null;
            }
            catch (Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// True only for a highlight with an id and a video URL whose id sits in one of the two
        /// playing slots.
        /// </summary>
        public bool MustBePlayed(Highlight h)
        {
            if (h == null)
                return false;
            if (h.Id == null)
                return false;
            if (string.IsNullOrEmpty(h.Video_url))
                return false;
            if (h.Id == PlayingHighlight1 || h.Id == PlayingHighlight2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// On error, Matches keeps its previous value; otherwise it is replaced by the server's
        /// list.
        /// </summary>
        public async Task LoadMatches()
        {
            await ExecuteServiceAsync(async () =>
            {
                return await Client.GetMatchesAsync();
            }, async (GetMatchesResponse r) =>
            {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    PopError(r.Message, null, false, true);
                }
                else
                {
                    Matches = r.Matches;
                }
            }, true, false);
        }

        /// <summary>
        /// Returns a translated button label for the notification type. For Follow, Userfollow 0
        /// means not yet following. Unknown types give an empty string.
        /// </summary>
        public string GetActionName(Notification n)
        {
            switch ((TipoNotifica)n.Tipo)
            {
                case TipoNotifica.Invito:
                    return Translate("JOIN"); 
                case TipoNotifica.NuoviHighlights:
                    return Translate("PUBBLICA");
                case TipoNotifica.PartiteCaricate:
                    return Translate("VEDI");
                case TipoNotifica.Follow:
                    return n.Player.Userfollow == 0 ? Translate("FOLLOW") : Translate("FOLLOWING"); 
                default:
                    return "";
            }
        }

        /// <summary>
        /// Sends Azione 1 when Userfollow is 0 and 0 otherwise. Success flips the local Userfollow,
        /// so GetActionName switches label without a reload; an error leaves it as it was.
        /// </summary>
        public async Task FollowUnfollow(Notification n)
        {
            await ExecuteServiceAsync(async () =>
            {
                SetUserFollowRequest req = new SetUserFollowRequest() { Azione = n.Player.Userfollow == 0 ? 1 : 0, Id_utente = n.Player.Id.Value };
                return await Client.SetUserFollowAsync(req);
            }, async (Response r) =>
            {
                if (r.Status == (double)PGResultEnum.Error)
                    PopError(r.Message, null, true, true);
                else
                    n.Player.Userfollow = n.Player.Userfollow == 0 ? 1 : 0;
            }, true, true);
        }

        /// <summary>
        /// The "Centro" and "Campo" placeholders stay unless both the centre and a field inside
        /// that centre are found.
        /// </summary>
        public string GetInviteDescription(Notification n)
        {
            string centro = "Centro";
            string campo = "Campo";
            var c = ConfigService?.GetSportCenters(true)?.Where(x => x.Id == n.MatchInvitation.Id_centro).FirstOrDefault();
            var d = c?.Fields?.Where(x => x.Id == n.MatchInvitation.Id_campo).FirstOrDefault();
            if (d != null && c != null)
            {
                centro = c.Nome;
                campo = d.Nome;
            }
            // Day and month are printed without padding, and {6} is a TimeSpan, so a local start
            // at 18:30 prints as 18:30:00.
            if (n.MatchInvitation.Time_start != null)
            {
                return string.Format(Translate("Invito da {0} {1} presso {2} - {3}, il giorno {4}/{5} alle ore {6}"), n.Player.Nome, n.Player.Cognome, centro, campo, n.MatchInvitation.Time_start.Value.LocalDateTime.Date.Day, n.MatchInvitation.Time_start.Value.LocalDateTime.Date.Month, n.MatchInvitation.Time_start.Value.LocalDateTime.TimeOfDay);
            }
            else
            {
                return string.Format(Translate("Invito da {0} {1} presso {2} - {3}"), n.Player.Nome, n.Player.Cognome, centro, campo);
            }
        }

        /// <summary>
        /// Always sends Azione 1 and leaves the local Userfollow unchanged. A null notification
        /// returns without any request.
        /// </summary>
        public async Task FollowBack(Notification n)
        {
            if(n == null)
                return;

            await ExecuteServiceAsync(async () =>
            {
                return await Client.SetUserFollowAsync(new SetUserFollowRequest { Azione = 1, Id_utente = n.Player.Id.Value });
            }, async (Response r) =>
            {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    PopError(r.Message, null, true, true);
                }
            }, true, true);
        }

        /// <summary>
        /// Highlights tab 1 loads type 3, the list that Path hl1 shows, as HighlightsTabIndexChanged
        /// does for its first tab.
        /// </summary>
        public async Task MainTabIndexChanged(int index)
        {
            // Index 0 only navigates. Index 2 loads the matches before navigating. Indexes outside
            // 0 to 2 do nothing.
            switch (index)
            {
                case 0:
                    GoToPage(null, "Home");
                    break;
                case 1:
                    await LoadHighlights(3);
                    GoToPage(null, "Home/false/hl1");
                    await SetRandomHighlightsPlay(null);
                    break;
                case 2:
                    await LoadMatches();
                    GoToPage(null, "Home/false/matches");
                    break;
            }
        }

        public async Task HighlightsTabIndexChanged(int index)
        {
            // Example: index 0 loads type 3 and goes to hl1, index 1 loads type 2 for hl2, and
            // index 2 loads type 1 for hl3. An index outside 0 to 2 asks for a type that
            // LoadHighlights stores nowhere.
            await LoadHighlights(3 - index);
            GoToPage(null, $"Home/false/hl{index + 1}");
            await SetRandomHighlightsPlay(null);
        }

        private int _mainTabIndex;
        /// <summary>
        /// The getter recomputes from Path on each read, and the match here ignores case. An empty
        /// Path always gives 0. A set value survives only while Path is some other unlisted value.
        /// </summary>
        public int MainTabIndex
        {
            get
            {
                if(string.IsNullOrEmpty(Path))
                    return 0;
                
                switch(Path.ToLower())
                {
                    case "hl1":
                        _mainTabIndex = 1;
                        break;
                    case "hl2":
                        _mainTabIndex = 1;
                        break;
                    case "hl3":
                        _mainTabIndex = 1;
                        break;
                    case "matches":
                        _mainTabIndex = 2;
                        break;
                }
                
                return _mainTabIndex;
            }
            set
            {
                _mainTabIndex = value;
            }
        }

        private int _highlightsTabIndex;
        /// <summary>
        /// Reverses the hl{index + 1} naming used by HighlightsTabIndexChanged, so hl2 gives 1. The
        /// matches path and an empty Path give 0.
        /// </summary>
        public int HighlightsTabIndex
        {
            get
            {
                if(string.IsNullOrEmpty(Path))
                    return 0;
                
                switch(Path.ToLower())
                {
                    case "hl1":
                        _highlightsTabIndex = 0;
                        break;
                    case "hl2":
                        _highlightsTabIndex = 1;
                        break;
                    case "hl3":
                        _highlightsTabIndex = 2;
                        break;
                    case "matches":
                        _highlightsTabIndex = 0;
                        break;
                }
                
                return _highlightsTabIndex;
            }
            set
            {
                _highlightsTabIndex = value;
            }
        }

        /// <summary>
        /// Ids of the two highlights chosen to play, checked by MustBePlayed. Each is null when its
        /// list is empty or missing.
        /// </summary>
        private double? PlayingHighlight1 { get; set; }
        private double? PlayingHighlight2 { get; set; }

        /// <summary>
        /// Nothing on the page changes on success; only an error is reported to the user.
        /// </summary>
        public async Task AcceptRequest(double? id, double? matchId)
        {
            await ExecuteServiceAsync(async () =>
            {
                // Accept and reject share one request and differ only in Status, 5 here and 9
                // below. The match is the one the notification is about.
                SetUserMatchInvitationStatusRequest req = new SetUserMatchInvitationStatusRequest() { Match_id = matchId, Player_id = id, Status = (double)StatoInvito.InvitoConfermato };
                return await this.Client.SetUserMatchInvitationStatusAsync(req);
            }, async (Response r) => {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    PopError(r.Message, null, true, true);
                }
            }, false, true);
        }

        /// <summary>
        /// Mirrors AcceptRequest, with InvitoCancellato as the status.
        /// </summary>
        public async Task RejectRequest(double? id, double? matchId)
        {
            await ExecuteServiceAsync(async () =>
            {
                SetUserMatchInvitationStatusRequest req = new SetUserMatchInvitationStatusRequest() { Match_id = matchId, Player_id = id, Status = (double)StatoInvito.InvitoCancellato };
                return await this.Client.SetUserMatchInvitationStatusAsync(req);
            }, async (Response r) => {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    PopError(r.Message, null, true, true);
                }
            }, false, true);
        }

        public int calculateToShowCount(int list, int min = 64, int passo = 16)
        {
            return list;
        }

        /// <summary>
        /// Buckets the age from years down to seconds, each using the largest unit that fits.
        /// Example: 400 days gives 1 plus "anno"; 365 days misses the year test and gives 365/30 =
        /// 12 plus "mesi". A time in the future yields a negative span that fails every
        /// greater-than-zero test and ends in the seconds branch.
        /// </summary>
        public string GetNotificationTime(DateTimeOffset? NotificationTime)
        {
            if (NotificationTime == null)
                return "";
            // Both sides are taken in UTC, so the offset stored with the notification time does
            // not affect the result.
            var diff = DateTime.UtcNow - NotificationTime.Value.UtcDateTime;
            if (diff.Days > 365)
            {
                int i = diff.Days / 365;
                // The number is joined to the translated unit with no space, so any spacing must
                // come from the translation.
                if (i == 1)
                    return $"{i}{Translate("anno")}";
                else
                    return $"{i}{Translate("anni")}";
            }

            if (diff.Days > 30)
            {
                int q = diff.Days / 30;
                if (q == 1)
                    return $"{q}{Translate("mese")}";
                else
                    return $"{q}{Translate("mesi")}";
            }

            if (diff.Days > 0)
            {
                if (diff.Days == 1)
                    return $"{diff.Days}{Translate("giorno")}";
                else
                    return $"{diff.Days}{Translate("giorni")}";
            }

            if (diff.Hours > 0)
            {
                if (diff.Hours == 1)
                    return $"{diff.Hours}{Translate("ora")}";
                else
                    return $"{diff.Hours}{Translate("ore")}";
            }

            if (diff.Minutes > 0)
            {
                if (diff.Minutes == 1)
                    return $"{diff.Minutes}{Translate("minuto")}";
                else
                    return $"{diff.Minutes}{Translate("minuti")}";
            }
            
            if (diff.Seconds == 1)
                return $"{diff.Seconds}{Translate("secondo")}";
            else
                return $"{diff.Seconds}{Translate("secondi")}";
        }

        /// <summary>
        /// Shows a confirmation popup. Only the confirm callback cancels the match; the cancel
        /// callback does nothing.
        /// </summary>
        public async Task DeleteMatch(double MatchID)
        {
            ModalService.ShowPopUp(
                Translate("Cancellare il match?"),
                Translate("Sei sicuro di voler cancellare il match?"), async () =>
            {
                await ExecuteServiceAsync(async () =>
            {
                // Sets the match to the Annullata state through the recording-status endpoint.
                ChangeMatchStatusRequest req = new()
                {
                    Match_id = MatchID,
                    Status = (double)StatoPartita.Annullata
                };
                return await Client.ChangeMatchRecordingStatusAsync(req);
                }, async (r) => {
                    if (r.Status == (double)PGResultEnum.Error)
                    {
                        PopError(r.Message, null, true, true);
                    }
                    else
                    {
                        // After a successful cancel, a new sync refreshes the page data.
                        await _sync.UpdateAsync(this, false);
                    }
                }, true, true);
            }, async () => { return; }, null, Translate("Indietro"), false);
            
        }
    }
}
