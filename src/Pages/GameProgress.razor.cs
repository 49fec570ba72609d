/*
 * Blazor page for following one match. It shows both teams as shirt grids on a sport field. The
 * match owner can rearrange, remove and auto-place players, start or stop recording, or cancel the
 * match; other players can leave or ask for a wristband. Match state comes from the shared _sync
 * object: OnInitializedAsync starts an update, SyncDoneAction copies the match into CurrentMatch
 * and sends the user home when needed, and PartialSyncDoneAction only refreshes the timer. Swaps
 * and removals are applied to the local Player objects first, then sent to the service, undone on
 * an error response and followed by a fresh _sync update on success. LastClickedPlayer carries a
 * selection between taps, so swaps and removals take two taps, and BuildRenderTree fills the four
 * slots of BackLayout by hand.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PelroNia.Client.Shared.PageLayouts;
using PelroNia.Client.Model;
using static PelroNia.Client.Model.States;
using PelroNiaAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace PelroNia.Client.Pages
{
	/// <summary>
	/// Only authenticated users reach the page. The route takes the match id as a double, so
	/// "/GameProgress/12" binds MatchID = 12.
	/// </summary>
	[Authorize]
	[Microsoft.AspNetCore.Components.Route("/GameProgress/{MatchID:double}")]
	public class GameProgress : PGPage
	{
		/// <summary>
		/// Match id from the route. Every request this page builds sends it as Match_id, except
		/// AcceptRequest, which uses CurrentMatch.Id.
		/// </summary>
		[Parameter]
        public double MatchID { get; set; }

		public bool IsSwapping = false;
        /// <summary>
        /// Field and sport-center ids, copied from CurrentMatch on each sync. The sub-header passes
        /// them to ConfigService.GetSportCenterField to decide whether the timer can be drawn.
        /// </summary>
        public double? Id_campo { get; set; }

        public double? Id_centro { get; set; }
        /// <summary>
        /// Team size limit from ConfigService, read again on every sync. A value of 11 switches the
        /// shirt fragments to their size-11 CSS classes.
        /// </summary>
        public int MaxPlayers { get; set; }
        /// <summary>
        /// The match that all rendering reads. It is replaced by the _sync result on each sync and
        /// by the returned match after a status change or a cancellation. The swap and delete
        /// methods edit its Player objects in place.
        /// </summary>
        public Match CurrentMatch { get; set; }
        public bool IsDeletingPlayers { get; set; }
		/// <summary>
		/// True while the match status is RichiestaRegistrazione, InRegistrazione or
		/// RichiestaTerminaRegistrazione. Through IsButtonEnabled it locks the shirt and trash
		/// buttons, and it switches the owner's header and footer to their recording state.
		/// </summary>
		public bool IsRecordingGameOn { get; set; } = false;

		/// <summary>
		/// Set once the match reaches RichiestaTerminaRegistrazione and never set back to false
		/// here. It adds the extra note under the owner's timer.
		/// </summary>
		private bool RichiestaTermineRegistrazione = false;
		/// <summary>
		/// Set when this owner's own stop request comes back as RegistrazioneTerminata. The next
		/// sync then skips the "match over" popup for that owner.
		/// </summary>
		private bool HasTerminated = false;
		/// <summary>
		/// Set when the user chooses to leave, before the removal request. The sync that follows
		/// then does not tell them they were expelled.
		/// </summary>
		private bool OnExit;
      
		/// <summary>
		/// Id of the logged-in user. It is compared with Id_owner to pick the owner or player view,
		/// and with player ids to find the user's own shirt.
		/// </summary>
		public double? UserLogged { get; set; }
        /// <summary>
        /// Match fetched directly by GetMatch on every sync. SyncDoneAction uses it only for the
        /// redirect checks when _sync returns no match.
        /// </summary>
        public Match FetchedMatch { get; set; } = null;
        /// <summary>
        /// Selection kept between taps. The first tap stores a player; the next tap on a player, a
        /// placeholder or the trash button acts on it and clears it. A placeholder, with both Team
        /// and Invite_status null, counts as no selection.
        /// </summary>
        private PelroNiaAPI.Player LastClickedPlayer = null;

		/// <summary>
		/// The max team size is read before awaiting the base, so the first render already has it.
		/// Once the login id is known, the back intent is cleared, sync function 2 is selected and
		/// a _sync update is started with this page as the target.
		/// </summary>
		protected override async Task OnInitializedAsync()
		{
            MaxPlayers = ConfigService.GetMaxTeamPlayersNumber();

            await base.OnInitializedAsync();
			var l = await LoginService.GetLogin();
			UserLogged = l.Id;
			BackService.ClearIntent();
			_sync.SetFunctionSelector(2);
            await _sync.UpdateAsync(this, true);
			
		}

		/// <summary>
		/// True only for the owner while no recording is active. Every shirt button and the trash
		/// button take their Enabled state from it. When CurrentMatch is null, the owner id
		/// compares as null, so the result then depends on UserLogged being null too.
		/// </summary>
		public bool IsButtonEnabled()
		{
			if (!IsRecordingGameOn)
			{
				if (UserLogged == CurrentMatch?.Id_owner)
					return true;
			}
			return false;
		}

        /// <summary>
        /// Runs after every full sync. It picks the recording start and sync mode, takes the match
        /// from _sync, falls back to a direct fetch, and sends the user home when the match is
        /// stopped, aborted, not found or no longer lists them. No return follows GoHome, so the
        /// checks below it still run in the same pass.
        /// </summary>
        protected override async Task SyncDoneAction()
        {
            // The start time from the match status is used only when ConfigService holds none.
            // Otherwise the stored value wins, and that stored value is what the start callback
            // writes just before sending its request.
            if (_sync.GetMatchStatus() != null && _sync.GetMatchStatus().Rec_start != null && ConfigService.GetMatchStart() is null)
				InizioRegistrazione = _sync.GetMatchStatus().Rec_start;
			else
                InizioRegistrazione = ConfigService.GetMatchStart();

            MaxPlayers = ConfigService.GetMaxTeamPlayersNumber();

            // Sync function 3 is used while no recording start is known, and 0 once one is.
            if (!InizioRegistrazione.HasValue)
				_sync.SetFunctionSelector(3);
            else
                _sync.SetFunctionSelector(0);

            CurrentMatch = _sync.GetMatch();
            // The direct fetch runs on every sync, even when _sync already supplied the match.
            FetchedMatch = await GetMatch(MatchID);
            if (CurrentMatch != null)
            {
                // All three recording-related statuses count as recording. The grid therefore
                // locks as soon as the start is requested and stays locked until the status moves
                // on.
                IsRecordingGameOn = CurrentMatch.Status == (double)StatoPartita.InRegistrazione || CurrentMatch.Status == (double)StatoPartita.RichiestaTerminaRegistrazione || CurrentMatch.Status == (double)StatoPartita.RichiestaRegistrazione;

                if (CurrentMatch.Status == (double)StatoPartita.RichiestaTerminaRegistrazione)
                    RichiestaTermineRegistrazione = true;

                if (CurrentMatch.Status == (double)StatoPartita.RegistrazioneTerminata)
                {
                    // The owner who stopped the match from this page, and so has HasTerminated
                    // set, is sent home without the popup; everyone else sees it.
                    if (UserLogged != CurrentMatch.Id_owner || !HasTerminated)
						ModalService.ShowPopUp(Translate("Partita terminata"), Translate("La partita è terminata"), null, null, null, null, false);
                    GoHome();
                }

                if (CurrentMatch.Status == (double)StatoPartita.Annullata)
                {
                    if (UserLogged != CurrentMatch.Id_owner)
                         ModalService.ShowPopUp(Translate("Partita annullata"), Translate("La partita è stata annullata"), null, null, null, null, false);  
                    GoHome();
                }

                // A user who left on purpose is also missing from Players; OnExit keeps the
                // expelled popup from them, and the owner never gets it.
                if (CurrentMatch.Players.Select(x => x.Id).Contains(UserLogged) == false)
                {
                    if (UserLogged != CurrentMatch.Id_owner && !OnExit)
                         ModalService.ShowPopUp(Translate("Espluso"), Translate("Sei stato espulso dalla partita"), null, null, null, null, false); 
                    GoHome();
                }

                Id_campo = CurrentMatch.Id_campo;
                Id_centro = CurrentMatch.Id_centro;
                // When ConfigService cannot resolve the match's field, it is initialised again, so
                // the field name, sport and timer can be looked up.
                if (ConfigService.GetSportCenterField(Id_centro, Id_campo) == null)
                    await ConfigService.Init();

                // Only the owner's client places players who have no team, and it sends real
                // requests because debug is false.
                if (UserLogged == CurrentMatch.Id_owner)
                {
                    await SetPlayersTeam(false);
                }
            }
			else if (FetchedMatch != null)
			{
                // Fallback when _sync has no match. The same finished, cancelled and not-listed
                // checks run on the fetched copy, without touching CurrentMatch or the recording
                // flags.
                if (FetchedMatch.Status == (double)StatoPartita.RegistrazioneTerminata)
                {
                    if (UserLogged != FetchedMatch.Id_owner || !HasTerminated)
                        ModalService.ShowPopUp(Translate("Partita terminata"), Translate("La partita è terminata"), null, null, null, null, false);
                    GoHome();
                }

                if (FetchedMatch.Status == (double)StatoPartita.Annullata)
                {
                    if (UserLogged != FetchedMatch.Id_owner)
                        ModalService.ShowPopUp(Translate("Partita annullata"), Translate("La partita è stata annullata"), null, null, null, null, false);
                    GoHome();
                }

                if (FetchedMatch.Players.Select(x => x.Id).Contains(UserLogged) == false)
                {
                    if (UserLogged != FetchedMatch.Id_owner && !OnExit)
                        ModalService.ShowPopUp(Translate("Espluso"), Translate("Sei stato espulso dalla partita"), null, null, null, null, false);
                    GoHome();
                }
            }
			else
				GoHome();

            

            // ShowPlayers is turned off and back on, each time with a StateHasChanged request, so
            // the shirt tables are rendered again from the updated player lists.
            ShowPlayers = false;
            StateHasChanged();
            ShowPlayers = true;
            StateHasChanged();
        }

        /// <summary>
        /// A partial sync only needs the timer redrawn. GetElapsedTime is evaluated while
        /// rendering, so toggling ShowTime and asking for a render updates the clock text.
        /// </summary>
        protected override async Task PartialSyncDoneAction()
        {
            ShowTime = false;
            StateHasChanged();
            ShowTime = true;
            StateHasChanged();
        }

        /// <summary>
        /// Returns the match from GetMatchById, whose request is built from the page's MatchID. It
        /// returns null when the service answers with an error status, after showing its message,
        /// or with no match.
        /// </summary>
        public async Task<Match> GetMatch(double id)
        {
            Match m = null;
            await ExecuteServiceAsync(
                // API Call
                async () =>

                {
                    var req = new GetMatchByIdRequest()
                    {
                        Match_id = MatchID
                    };
                    return await Client.GetMatchByIdAsync(req);
                },
                // Response
                async (r) =>
                {
                    // On an error status m stays null, so the caller falls through to its
                    // not-found handling.
                    if (r.Status == (double)PGResultEnum.Error)
                    {
                        PopError(r.Message);
                        return;
                    }
                    if(r?.Match != null)
                    {
                        m = r.Match;
                    }
                }, false, true);
            return m;
        }

        /// <summary>
        /// Recording start time. Null means no start is known: the timer is then not computed, and
        /// the sub-header shows the starting text instead.
        /// </summary>
        public DateTimeOffset? InizioRegistrazione { get; set; }

        /// <summary>
        /// Render guards. The body draws the shirt tables only while ShowPlayers is true, and the
        /// timer is computed only while ShowTime is true; the sync and edit methods flip them off
        /// and on to request a redraw.
        /// </summary>
        public bool ShowPlayers = true;
        public bool ShowTime = true;
        private bool ShowIcons = true;

        /// <summary>
        /// Tap on an empty slot. With a real player selected, that player is moved into this slot:
        /// id is the negated team number of the slot, so SwapPlayers takes the branch that builds a
        /// temporary player for the target team and position. With nothing selected, the user goes
        /// to CreateTeam for this match, with the current page stored as the way back.
        /// </summary>
        public async Task PlaceHolderClicked(double id, double? pos)
        {
            if (LastClickedPlayer != null && LastClickedPlayer.Team != null && LastClickedPlayer.Invite_status != null)
            {
                await SwapPlayers((double)LastClickedPlayer.Id, id, LastClickedPlayer.Position, pos);
                LastClickedPlayer = null;
            }
            else
            {
                BackService.SetNavigationIntent(NavManager.ToBaseRelativePath(NavManager.Uri));
                GoToPage(null, $"CreateTeam/{CurrentMatch.Id}");
            }
        }

        /// <summary>
        /// Builds the slot list for one team: confirmed players, then owner-invited ones, then a
        /// placeholder (Team and Invite_status null) for every free position from 1 to the max team
        /// size, sorted by Position. Example: with a max of 5 and players at positions 1 and 3,
        /// placeholders go to 2, 4 and 5, giving five slots in order. Players with any other
        /// invitation status are left out.
        /// </summary>
        protected List<PelroNiaAPI.Player> GetTeam(int team)
        {
            List<PelroNiaAPI.Player> teamPlayers = new List<PelroNiaAPI.Player>();

            teamPlayers.AddRange(CurrentMatch.Players.Where(x => x.Invite_status == (double)StatoInvito.InvitoConfermato && x.Team == team));
            teamPlayers.AddRange(CurrentMatch.Players.Where(x => x.Invite_status == (double)StatoInvito.InvitoOwner && x.Team == team));

            var maxPlayers = ConfigService.GetMaxTeamPlayersNumber();

            for (double i = 1; i <= maxPlayers; i++)
            {
                if (!teamPlayers.Any(x => x.Position == i))
                {
                    teamPlayers.Add(new PelroNiaAPI.Player()
                    {
                        Team = null,
                        Position = i,
                        Invite_status = null
                    });
                }
            }
			// Sorting matters because BuildTeamRows consumes this list in order, so each player
			// lands in the cell drawn for their position.
			teamPlayers = teamPlayers.OrderBy(x => x.Position).ToList();
            return teamPlayers;
        }

        /// <summary>
        /// Places every confirmed or owner-invited player who has no team. Each goes to the team
        /// with fewer such players and takes the lowest free position there. Example: with 2 in
        /// Team1 and 1 in Team2, the next goes to Team2, and the one after that to Team1, since the
        /// tie at 2 and 2 goes to Team1. The local player is changed first, then one
        /// SetUserMatchTeam request is sent per player, in turn.
        /// </summary>
        private async Task SetPlayersTeam(bool debug = false)
        {
            if(CurrentMatch?.Players != null)
            {
                // Counts start from the players already in a team, so the balancing accounts for
                // the current line-up.
                var p1_count = CurrentMatch.Players.Where(x => x.Team == (double)PlayerTeam.Team1 && (x.Invite_status == (double)StatoInvito.InvitoConfermato || x.Invite_status == (double)StatoInvito.InvitoOwner)).Count();
                var p2_count = CurrentMatch.Players.Where(x => x.Team == (double)PlayerTeam.Team2 && (x.Invite_status == (double)StatoInvito.InvitoConfermato || x.Invite_status == (double)StatoInvito.InvitoOwner)).Count();

                var pendingPlayers = CurrentMatch.Players?.Where(x => x.Team == (double)PlayerTeam.NessunTeam && (x.Invite_status == (double)StatoInvito.InvitoOwner || x.Invite_status == (double)StatoInvito.InvitoConfermato));

                if(pendingPlayers != null)
                {
                    foreach (var p in CurrentMatch.Players.Where(x => x.Team == (double)PlayerTeam.NessunTeam && (x.Invite_status == (double)StatoInvito.InvitoOwner || x.Invite_status == (double)StatoInvito.InvitoConfermato)))
                    {

                        // On a tie, Team1 gets the player.
                        if (p1_count <= p2_count)
                        {
                            p.Team = (double)PlayerTeam.Team1;
                            p1_count++;
                        }
                        else
                        {
                            p.Team = (double)PlayerTeam.Team2;
                            p2_count++;
                        }

                        // Current line-up of the chosen team, ordered by position, used to find
                        // the first free slot.
                        var listOfCurrentPlayersInTheTeam = CurrentMatch.Players.Where(x => x.Team == p.Team && (x.Invite_status == (double)StatoInvito.InvitoConfermato || x.Invite_status == (double)StatoInvito.InvitoOwner)).OrderBy(x => x.Position);

                        // Stays 0 when every position from 1 to the max is taken.
                        double? PlayerPos = 0;
                        for (double i = 1; i <= ConfigService.GetMaxTeamPlayersNumber(); i++)
                        {
                            if (!listOfCurrentPlayersInTheTeam.Any(x => x.Position == i))
                            {
                                PlayerPos = i;
                                break;
                            }
                        }
                        p.Position = PlayerPos;

                        // Debug mode skips the request, so the new team and position exist only on
                        // the local object.
                        if (debug)
                            continue;

                        await ExecuteServiceAsync(
                            // Api Call
                            async () =>
                            {
                                var req = new SetUserMatchTeamRequest
                                {
                                    Match_id = MatchID,
                                    Player_id = p.Id,
                                    Team = p.Team,
                                    Position = PlayerPos
                                };

                                return await Client.SetUserMatchTeamAsync(req);
                            },
                            // Response
                            async (r) =>
                            {
                                // An error is only shown; the local team and position are not
                                // reverted.
                                if (r.Status == (double)PGResultEnum.Error)
                                    PopError(r.Message);
                            },
                            false, true
                        );
                   

                    }
                    StateHasChanged();
                }
            }
        }

  
        /// <summary>
        /// Start/stop button handler. While recording, a popup asks whether to stop and, if
        /// accepted, requests the stop. Otherwise the position is read first: a found position
        /// fills NoGpsLat and NoGpsLong, and the confirmation callback stamps the start time and
        /// requests the start. The cancel callbacks do nothing.
        /// </summary>
        public async Task ChangeRecordingStatus()
        {
            if (IsRecordingGameOn)
            {
                Action callBack = async () =>
                {
                    await ChangeRecordingStatus(true);
                };

                Action callBackCancel = async () =>
                {
                    return;
                };

                ModalService.ShowPopUp(Translate("Stop"), Translate("Fermare la registrazione?"), callBack, callBackCancel, null, null, false);
            }
            else
            {
                // The position is read before the confirmation, so the coordinates are ready when
                // the start request is built.
                await GetLocation(true);

                if (geolocationPosition != null)
                {
                    NoGpsLat = geolocationPosition.Coords.Latitude;
                    NoGpsLong = geolocationPosition.Coords.Longitude;
                    GeolocationActive = true;
                }
                else
                {
                    // Without a position, NoGpsLat and NoGpsLong keep whatever values they already
                    // held.
                    GeolocationActive = false;
                }


                Action callBack = async () =>
                {
                    // Set before the start request, so a failed request clears it again.
                    ConfigService.SetMatchStart(DateTime.Now);
					InizioRegistrazione = ConfigService.GetMatchStart();
                    await ChangeRecordingStatus(false);
                };

                Action callBackCancel = async () =>
                {
                    return;
                };


				ModalService.ShowPopUp("", Translate("Sei sicuro di avviare la registrazione? Una volta avviata non potrai interromperla."), callBack, callBackCancel, null, null, true);
            }
        }

        /// <summary>
        /// Sends the recording change. IsRecording true asks for RichiestaTerminaRegistrazione with
        /// -1 coordinates; false asks for RichiestaRegistrazione with the stored position. An error
        /// clears the start time in ConfigService and on the page. A success adopts the returned
        /// match, recomputes the flags and stores the match in ConfigService; a
        /// RegistrazioneTerminata status also sets HasTerminated and goes home.
        /// </summary>
        private async Task ChangeRecordingStatus(bool IsRecording)
        {
            await ExecuteServiceAsync(
                // API call
                async () =>
                {
                    var req = new ChangeMatchStatusRequest()
                    {
                        Match_id = MatchID,
                        Status = IsRecording ? (double)StatoPartita.RichiestaTerminaRegistrazione : (double)StatoPartita.RichiestaRegistrazione,
                        Coord_lat = IsRecording ? -1 : NoGpsLat,
                        Coord_lng = IsRecording ? -1 : NoGpsLong
                    };
                    return await Client.ChangeMatchRecordingStatusAsync(req);
                },
                // Response
                async (r) =>
                {
                    if (r.Status == (double)PGResultEnum.Error)
                    {
                        ConfigService.SetMatchStart(null);
						InizioRegistrazione = null;
                        PopError(r.Message);
                    }
                    else
                    {
                        CurrentMatch = r.Match;
                        IsRecordingGameOn = CurrentMatch.Status == (double)StatoPartita.InRegistrazione || CurrentMatch.Status == (double)StatoPartita.RichiestaRegistrazione || CurrentMatch.Status == (double)StatoPartita.RichiestaTerminaRegistrazione;
                        if (r.Match.Status == (double)StatoPartita.RichiestaTerminaRegistrazione)
                            RichiestaTermineRegistrazione = true;

                        if (r.Match.Status == (double)StatoPartita.RegistrazioneTerminata)
                        {
                            HasTerminated = true;
                            GoHome();
                        }

						ConfigService.SetCurrentMatch(CurrentMatch);
						StateHasChanged();                        
                    }

                }, true, true);
        }

        /// <summary>
        /// Trash-button handler, called with -1; ids of zero or more do nothing. A player must be
        /// selected first. A selected player who is no longer in the match gets an error and the
        /// selection is cleared. Otherwise a confirmation is shown and, if accepted, the player is
        /// removed and the grid redrawn.
        /// </summary>
        public async Task PlayerClicked(double id)
        {
            if (id < 0)
            {
                if (LastClickedPlayer == null || (LastClickedPlayer.Team == null && LastClickedPlayer.Invite_status == null))
                    PopError("Seleziona prima un giocatore da eliminare!", null, true, false);
                else
                {
                    if(!CurrentMatch.Players.Any(x => x.Id == LastClickedPlayer.Id))
                    {
                        PopError(string.Format(Translate("Il giocatore {0} {1} ha lasciato la partita."), LastClickedPlayer.Nome, LastClickedPlayer.Cognome), null, true, false);
                        LastClickedPlayer = null;
                    }
                    else
                    {
                        // The selection is copied here because LastClickedPlayer is cleared right
                        // after the popup opens, before the callback can run.
                        var player = LastClickedPlayer;

                        Action callBack = async () =>
                        {
                            await DeletePlayer(player);
                            IsDeletingPlayers = false;
                            ShowPlayers = false;
                            StateHasChanged();
                            ShowPlayers = true;
                            StateHasChanged();
                        };

                        Action callBackCancel = async () =>
                        {
                            return;
                        };

                        var msg = string.Format(Translate("Sei sicuro di voler rimuovere il player {0} {1}?"), LastClickedPlayer.Nome, LastClickedPlayer.Cognome);
                        ModalService.ShowPopUp(Translate("Rimuovere il player?"), msg, callBack, callBackCancel, null, Translate("Indietro"), false);
                        LastClickedPlayer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Shirt tap handler, active only for the owner. With no real selection, the tapped player
        /// becomes the selection. With one, tapping another player while the selected one is still
        /// in the match swaps the two, and tapping the same player clears the selection. If the
        /// selected player has left the match, an error is shown and the selection is cleared.
        /// </summary>
        public async Task PlayerClicked(PelroNiaAPI.Player p)
        {
			if (p != null)
			{
				if (UserLogged == CurrentMatch.Id_owner)
				{
                    if(LastClickedPlayer != null && (LastClickedPlayer.Team != null || LastClickedPlayer.Invite_status != null))
                    {
                        if(p.Id != LastClickedPlayer.Id && CurrentMatch.Players.Any(x => x.Id == LastClickedPlayer.Id))
                        {
                            await SwapPlayers(p, LastClickedPlayer);
                            LastClickedPlayer = null;
                            StateHasChanged();
                        }
                        else if (!CurrentMatch.Players.Any(x => x.Id == LastClickedPlayer.Id))
                        {
                            PopError(string.Format(Translate("Il giocatore {0} {1} ha lasciato la partita."), LastClickedPlayer.Nome, LastClickedPlayer.Cognome), null, true, false);
                            LastClickedPlayer = null;
                        }
                        else
                        {
                            LastClickedPlayer = null;
                        }
										
					}
					else
					{
						LastClickedPlayer = p;
					}

				}
			}
		}

        /// <summary>
        /// Swap by ids, where a negative id stands for an empty slot. If both ids are in the match,
        /// it is a plain player swap. If p2 is -3 or lower and p1 is zero or more, p1 is removed.
        /// If one id is positive and the other negative, a temporary player is built for the slot,
        /// with the negated id as Team and the slot's position. Example: p1 = 42, p2 = -2, pos2 = 4
        /// moves player 42 to team 2, position 4. The grid is redrawn in every case.
        /// </summary>
        public async Task SwapPlayers(double p1, double p2, double? pos1 = null, double? pos2 = null)
        {
            if (CurrentMatch?.Players?.Any(x => x.Id == p1) == true && CurrentMatch?.Players?.Any(x => x.Id == p2) == true)
            {
                await SwapPlayers(CurrentMatch.Players.Where(x => x.Id == p1).FirstOrDefault(), CurrentMatch.Players.Where(x => x.Id == p2).FirstOrDefault());
            }
			else if(p2 <= -3 && p1 >= 0)
			{
				await DeletePlayer(CurrentMatch.Players.Where(x => x.Id == p1).FirstOrDefault());
            }
			else if (p1 > 0 && p2 < 0)
			{
                // The temporary player has no Invite_status, and because its id is negative,
                // SwapPlayers sends no request for it.
                await SwapPlayers(CurrentMatch.Players.Where(x => x.Id == p1).FirstOrDefault(), new PelroNiaAPI.Player()
                {
                    Team = -1 * p2,
                    Id = p2,
                    Position = pos2
                });
            }
			else if (p1 < 0 && p2 > 0)
			{
                await SwapPlayers(CurrentMatch.Players.Where(x => x.Id == p2).FirstOrDefault(), new PelroNiaAPI.Player()
                {
                    Team = -1 * p1,
                    Id = p1,
                    Position = pos1
                });
            }
            ShowPlayers = false;
            StateHasChanged();

            ShowPlayers = true;
            StateHasChanged();
        }

        /// <summary>
        /// Swaps the team and position of two players. The swap is applied and drawn locally first.
        /// Then each player with an id of zero or more gets a SetUserMatchTeam request carrying the
        /// other's previous team and position; a negative-id placeholder gets none. If any request
        /// reports an error, the swap runs again, restoring both players; otherwise a _sync update
        /// follows. Apart from setting IsBusy, nothing happens when either player or its team is
        /// null.
        /// </summary>
        public async Task SwapPlayers(PelroNiaAPI.Player p1, PelroNiaAPI.Player p2)
        {
            bool failed = false;

            // Shared response handler for both requests. It records a failure in the captured
            // flag, so the rollback is decided only after both calls.
            Task ErrorHandler(PelroNiaAPI.Response r)
            {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    failed = true;
                    PopError(r.Message);
                }
                return Task.CompletedTask;
            }

            async Task HandleApi(double player, double? team, double? position)
            {
                await ExecuteServiceAsync(
                    // API call
                    async () =>
                    {
                        var req = new SetUserMatchTeamRequest()
                        {
                            Match_id = MatchID,
                            Player_id = player,
                            Team = team,
                            Position = position
                        };
                        return await Client.SetUserMatchTeamAsync(req);
                    },

                    // Response
                    ErrorHandler,
                    false, true
                );
            }

            IsBusy = true;

            if (p1 != null && p1.Team != null && p2 != null && p2.Team != null)
            {
                // The original teams and positions are saved here because swapTeams overwrites
                // both objects before the requests are built.
                var team1 = p1.Team;
                var team2 = p2.Team;

                var pos1 = p1.Position;
                var pos2 = p2.Position;

                Action swapTeams = () =>
                {
                    var tmp = p1.Team;
                    p1.Team = p2.Team;
                    p2.Team = tmp;

                    var tmpPos = p1.Position;
                    p1.Position = p2.Position;
                    p2.Position = tmpPos;

                    ShowPlayers = false;
                    StateHasChanged();

                    ShowPlayers = true;
                    StateHasChanged();
                };

                swapTeams.Invoke();

                if (p1.Id >= 0)
                    await HandleApi((double)p1.Id, team2, pos2);

                    


                if (p2.Id >= 0)
                    await HandleApi((double)p2.Id, team1, pos1);


                if (failed)
                {
                    // Running the swap a second time undoes the first, since it only exchanges the
                    // two pairs of values.
                    swapTeams.Invoke();
                }
                else
                {
					await _sync.UpdateAsync(this, true);
				}
            }
        }

        /// <summary>
        /// Leave button for non-owners, called with the user's own id. After confirmation, the user
        /// is marked as leaving and removed through the Player overload, and is sent home only if
        /// that removal succeeded. An id not found in the match does nothing after confirmation.
        /// </summary>
        public async Task DeletePlayer(double? id)
        {
            // Variazione di metodo signature per usare questo metodo per eliminare giocatori generici
            // saltando l'accesso al Last Clicked 
            async void AbortAndWait()
            {
                // Set before the request because a successful removal triggers a sync in which the
                // user is no longer listed.
                OnExit = true;
                if (CurrentMatch?.Players?.Any(x => x.Id == id) == true)
                {
                    var result = await DeletePlayer(CurrentMatch.Players.Where(p => p.Id == id).FirstOrDefault());
                    if (result)
                        GoHome();
                }
            }


            Action callBack = AbortAndWait;
            Action callBackCancel = async () => { return; };

            var msg = Translate("Sei sicuro di voler uscire dal match?");
            ModalService.ShowPopUp(Translate("Uscire dal match?"), msg, callBack, callBackCancel, null, null,false);



         }

        /// <summary>
        /// Removes a player by cancelling their invitation. The status is changed locally first, so
        /// GetTeam drops the player at once, then the request is sent. An error restores the old
        /// status; a success runs a _sync update and returns true. A player no longer in the match
        /// only gets an error message, and a null player returns false with nothing done.
        /// </summary>
        public async Task<bool> DeletePlayer(PelroNiaAPI.Player p)
        {
            bool result = false;

            if (p != null && CurrentMatch.Players.Any(x => x.Id == p.Id))
            {
                // Kept so the player can be restored if the service rejects the cancellation.
                var previousStatus = p.Invite_status;

                p.Invite_status = (double)StatoInvito.InvitoCancellato;

                ShowPlayers = false;
                StateHasChanged();
                ShowPlayers = true;
                StateHasChanged();

                await ExecuteServiceAsync(
                    // API Call
                    async () =>
                    {
                        var req = new SetUserMatchInvitationStatusRequest()
                        {
                            Match_id = MatchID,
                            Player_id = p.Id,
                            Status = (double)StatoInvito.InvitoCancellato
                        };

                        return await Client.SetUserMatchInvitationStatusAsync(req);
                    },
                    // Response
                    async (r) =>
                    {
                        if (r.Status == (double)PGResultEnum.Error)
                        {
                            p.Invite_status = previousStatus;
                            PopError(r.Message);
                        }
                        else
                        {
                            await _sync.UpdateAsync(this, true);
                            result = true;
                        }
                    },
                    true, true
                );

                

            }
            else if (p != null && !CurrentMatch.Players.Any(x => x.Id == p.Id))
            {
                //se non è presente nella lista degli atleti della partita
                PopError(string.Format(Translate("Il giocatore {0} {1} è uscito dalla partita."), p.Nome, p.Cognome),
                    null,
                    true,
                    false);
            }
            return result;
        }

        /// <summary>
        /// Sets one player's team. Unlike SwapPlayers, the local Team changes only after the
        /// service accepts, and no position is sent.
        /// </summary>
        public async Task SetTeam(PelroNiaAPI.Player p, double? team)
        {
            await ExecuteServiceAsync(
                // API Call
                async () =>
                {
                    var req = new SetUserMatchTeamRequest()
                    {
                        Match_id = MatchID,
                        Player_id = p.Id,
                        Team = team
                    };
                    return await Client.SetUserMatchTeamAsync(req);
                },
                // Response
                async (r) =>
                {
                    if (r.Status == (double)PGResultEnum.Error)
                        PopError(r.Message);
                    else
                        p.Team = team;
                },
                false, true
            );
        }

        /// <summary>
        /// Opens the wristband page for this match, storing the current page as the way back.
        /// </summary>
        public void WantAWristband()
        {
            BackService.SetNavigationIntent(NavManager.ToBaseRelativePath(NavManager.Uri));
            GoToPage(null, $"Wristband/{CurrentMatch.Id}");
        }

		/// <summary>
		/// Cancels the match after confirmation. Only the owner can, and only while the status is
		/// Creata, Avviata, PlayersAggiunti or RichiestaRegistrazione; otherwise "Partita non
		/// cancellabile" is shown. The Annullata status goes through the recording endpoint with -1
		/// coordinates. A success stores the returned match in ConfigService and goes home.
		/// </summary>
		public async Task DeleteMatch()
		{
			if (CurrentMatch == null)
				return;
			if ((CurrentMatch.Status == (double)StatoPartita.Creata || CurrentMatch.Status == (double)StatoPartita.Avviata || CurrentMatch.Status == (double)StatoPartita.PlayersAggiunti || CurrentMatch.Status == (double)StatoPartita.RichiestaRegistrazione)
				&& UserLogged == CurrentMatch.Id_owner)
			{
                Action callBack = async () =>
				{

					await ExecuteServiceAsync(

						// API Call
						async () =>
						{
							var req = new ChangeMatchStatusRequest
							{
								Match_id = MatchID,
								Status = (double)StatoPartita.Annullata,
								Coord_lat = -1,
								Coord_lng = -1
							};

							return await Client.ChangeMatchRecordingStatusAsync(req);
						},
						// Response
						async (r) =>
						{
							if (r.Status == (double)PGResultEnum.Error)
								PopError(r.Message);
							else
							{
								CurrentMatch = r.Match;
                                ConfigService.SetCurrentMatch(r.Match);
                                GoHome();
							}
						},
						true, true
                    );
				};

                Action callBackCancel = async () => { return; };

				var msg = Translate("Sei sicuro di voler cancellare il match?");
                ModalService.ShowPopUp(Translate("Cancellare il match?"), msg, callBack, callBackCancel, null, Translate("Indietro"), false);
            }
			else
			{
                PopError("Partita non cancellabile", null,true, false);
			}
		}

        /// <summary>
        /// Collects the players behind new access requests. For a non-null list, each id that
        /// ConfigService.GetRichiesteAccesso() does not already contain, and that belongs to a
        /// match player, adds that player. Ids are skipped while the stored list is null.
        /// </summary>
        private List<PelroNiaAPI.Player> HasNewRichiesteAccesso(List<double> RichiesteNuove)
        {
            List < PelroNiaAPI.Player > result = new List<PelroNiaAPI.Player>();

            if (RichiesteNuove != null)
            {
                foreach (var id in RichiesteNuove)
                {
                    if (ConfigService.GetRichiesteAccesso() != null && !ConfigService.GetRichiesteAccesso().Contains(id))
                    {
                        if (CurrentMatch.Players.Any(x => x.Id == id))
                            result.Add(CurrentMatch.Players.Where(x => x.Id == id).FirstOrDefault());
                    }
                }
            }
            else
            {
                foreach (var id in RichiesteNuove)
                {
                    if (CurrentMatch.Players.Any(x => x.Id == id))
                        result.Add(CurrentMatch.Players.Where(x => x.Id == id).FirstOrDefault());
                }
            }
			return result;
        }

        /// <summary>
        /// Confirms a player's invitation with InvitoConfermato for CurrentMatch.Id, and runs a
        /// _sync update on success.
        /// </summary>
        public async Task AcceptRequest(double? id)
        {
            await ExecuteServiceAsync(
                // API Call
                async () =>
                {
                    var req = new SetUserMatchInvitationStatusRequest()
                    {
                        Match_id = CurrentMatch.Id,
                        Player_id = id,
                        Status = (double)StatoInvito.InvitoConfermato
                    };

                    return await Client.SetUserMatchInvitationStatusAsync(req);
                },
                // Response
                async (r) =>
                {
                    if (r.Status == (double)PGResultEnum.Error)
                        PopError(r.Message);
                    else
                        await _sync.UpdateAsync(this, true);
                },
                true, true
            );

            
        }


		/// <summary>
		/// Maps the field's sport id to a CSS class for the footer field. An unknown sport, a
		/// missing field or a missing match gives an empty string, leaving only "PGField ".
		/// </summary>
		public string GetSportField()
		{
			string field = "";

			if (CurrentMatch != null && ConfigService != null)
			{
				var c = ConfigService.GetSportCenterField(CurrentMatch.Id_centro, CurrentMatch.Id_campo);
				if (c?.Sport_id is double d)
				{
					switch (d)
					{
						case (double)Constants.Sports.FOOTBALL:
							field = "PGSoccerField";
							break;
						case (double)Constants.Sports.TENNIS:
							field = "PGTennisField";
							break;
						case (double)Constants.Sports.PADEL:
							field = "PGPadelField";
							break;
					}
				}
			}
			return field;
		}

		/// <summary>
		/// True only when the field's sport is FOOTBALL; the body then draws the mid-field circle.
		/// </summary>
		public bool PlayingSoccer()
		{
			if (CurrentMatch != null && ConfigService != null)
			{
				var c = ConfigService.GetSportCenterField(CurrentMatch.Id_centro, CurrentMatch.Id_campo);
				return c?.Sport_id == (double)Constants.Sports.FOOTBALL;
			}
			return false;
		}

        /// <summary>
        /// The page renders through BackLayout, passing the four section builders as
        /// RenderFragments.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackLayout>(0);
            builder.AddAttribute(1, "Class", "PGPContent PGPProgress PGWhite PGNoBorder");
            builder.AddAttribute(2, "SubHeader", (RenderFragment)BuildSubHeader);
            builder.AddAttribute(3, "Header", (RenderFragment)BuildHeader);
            builder.AddAttribute(4, "Body", (RenderFragment)BuildBody);
            builder.AddAttribute(5, "Footer", (RenderFragment)BuildFooter);
            builder.CloseComponent();
        }

        /// <summary>
        /// Minutes since the recording start, with hours counted as 60 minutes each, then seconds,
        /// both padded to two digits: 1 h 5 min 7 s gives "65:07". InizioRegistrazione must have a
        /// value, and both callers check this first.
        /// </summary>
        private string GetElapsedTime()
        {
            var elapsed = DateTime.Now - InizioRegistrazione.Value;
            return string.Format("{0:00}", elapsed.Minutes + 60 * elapsed.Hours) + ":" + string.Format("{0:00}", elapsed.Seconds);
        }

        /// <summary>
        /// Picks one of four sub-headers. A non-owner sees the running timer while recording, and
        /// otherwise the start time with the field name and the date. The owner sees the timer,
        /// plus a note once RichiestaTermineRegistrazione is set, or, when idle, an instruction
        /// that changes once a player is selected. Each branch has its own sequence numbers, so
        /// Blazor can tell the layouts apart.
        /// </summary>
        private void BuildSubHeader(RenderTreeBuilder builder)
        {
            if (UserLogged != CurrentMatch?.Id_owner)
            {
                if (IsRecordingGameOn)
                {
                    string time = "";
                    // Without a known start, the starting text is shown instead, except in
                    // RichiestaTerminaRegistrazione status, where the line stays empty.
                    if (InizioRegistrazione.HasValue && ConfigService?.GetSportCenterField(Id_centro, Id_campo) != null && ShowTime)
                        time = GetElapsedTime();
                    else if (CurrentMatch.Status != (double)StatoPartita.RichiestaTerminaRegistrazione)
                        time = Translate("Avvio registrazione...");

                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "PGFlexCol PGCentered");
                    builder.OpenElement(2, "h1");
                    builder.AddAttribute(3, "class", "MatchTime PGFieldText");
                    builder.AddContent(4, time);
                    builder.CloseElement();
                    builder.CloseElement();
                    return;
                }

                if (ConfigService != null && CurrentMatch != null)
                {
                    var field = ConfigService.GetSportCenterField(CurrentMatch.Id_centro, CurrentMatch.Id_campo);
                    // Nothing is drawn until both the start time and the field are known.
                    if (CurrentMatch.Time_start.HasValue && field != null)
                    {
                        // Hour and minute followed by the field name, with the long date on a
                        // second line; both formats follow the current culture.
                        string matchTime = CurrentMatch.Time_start.Value.ToString("HH:mm") + " · " + field.Nome;
                        string matchDate = CurrentMatch.Time_start.Value.ToString("dd MMMM yyyy");

                        builder.OpenElement(5, "div");
                        builder.AddAttribute(6, "class", "PGFlexCol PGCentered");
                        builder.OpenElement(7, "h1");
                        builder.AddAttribute(8, "class", "MatchTime MatchData");
                        builder.AddContent(9, matchTime);
                        builder.CloseElement();
                        builder.OpenElement(10, "h1");
                        builder.AddAttribute(11, "class", "MatchTime MatchData");
                        builder.AddContent(12, matchDate);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
            }
            else if (IsRecordingGameOn)
            {
                string time = "";
                // Unlike the non-owner branch, the owner's timer also needs the match's
                // Time_start.
                if (CurrentMatch?.Time_start.HasValue == true && ConfigService?.GetSportCenterField(Id_centro, Id_campo) != null && ShowTime)
                {
                    if (InizioRegistrazione.HasValue)
                        time = GetElapsedTime();
                    else if (CurrentMatch.Status != (double)StatoPartita.RichiestaTerminaRegistrazione)
                        time = Translate("Avvio registrazione...");
                }

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "PGFlexCol PGCentered");
                builder.OpenElement(15, "h1");
                builder.AddAttribute(16, "class", "MatchTime PGFieldText");
                builder.AddContent(17, time);
                builder.CloseElement();
                if (RichiestaTermineRegistrazione)
                {
                    builder.OpenElement(18, "span");
                    builder.AddAttribute(19, "class", "TermineRegistrazioneRichiesto");
                    builder.AddContent(20, Translate("Richiesto termine registrazione"));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else if (LastClickedPlayer == null)
            {
                builder.OpenElement(21, "h1");
                builder.AddAttribute(22, "class", "PGFieldText");
                builder.AddContent(23, Translate("Tap a player to change team"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(24, "h1");
                builder.AddAttribute(25, "class", "PGFieldText");
                builder.AddContent(26, Translate("Tap a player to change with"));
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Shows a spinner while IsBusy is set. The owner gets "Game is on!" during recording, and
        /// otherwise three buttons: the bell opens the pending-requests page, the trash removes the
        /// selected player through PlayerClicked(-1) and is enabled only by IsButtonEnabled, and
        /// the cross cancels the match. Other players see the game state and, before recording, a
        /// cross that leaves the match.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            if (IsBusy)
                builder.AddMarkupContent(0, "<div class=\"spinner\"></div>");

            if (UserLogged == CurrentMatch?.Id_owner)
            {
                if (IsRecordingGameOn)
                {
                    builder.OpenElement(1, "div");
                    builder.AddAttribute(2, "class", "PGFlexCol PGCentered PGGameOn");
                    builder.OpenElement(3, "h1");
                    builder.AddAttribute(4, "class", "GameOnText");
                    builder.AddContent(5, Translate("Game is on!"));
                    builder.CloseElement();
                    builder.CloseElement();
                    return;
                }

                builder.AddMarkupContent(6, "<h1></h1>");

                builder.OpenComponent<TelerikButton>(7);
                builder.AddAttribute(8, "Class", "PGButtonClear");
                builder.AddAttribute(9, "ButtonType", ButtonType.Button);
                builder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    BackService.SetNavigationIntent(NavManager.ToBaseRelativePath(NavManager.Uri));
                    GoToPage(null, "GameProgressPending");
                }));
                builder.AddAttribute(11, "ChildContent", (RenderFragment)BuildRequestsBell);
                builder.CloseComponent();

                builder.OpenComponent<TelerikButton>(12);
                builder.AddAttribute(13, "Class", "PGButtonClear");
                builder.AddAttribute(14, "ButtonType", ButtonType.Button);
                builder.AddAttribute(15, "Enabled", IsButtonEnabled());
                // -1 reaches the double overload, which removes the currently selected player.
                builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PlayerClicked(-1d)));
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "<img src=\"../icons/svg/trash.svg\" class=\"cs\">")));
                builder.CloseComponent();

                builder.OpenComponent<TelerikButton>(18);
                builder.AddAttribute(19, "Class", "PGButtonClear");
                builder.AddAttribute(20, "ButtonType", ButtonType.Button);
                builder.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteMatch()));
                builder.AddAttribute(22, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "<img src=\"../icons/svg/cross.svg\" class=\"cs\">")));
                builder.CloseComponent();

                builder.AddMarkupContent(23, " <br>");
                return;
            }

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "PGFlexCol PGCentered");
            builder.OpenElement(26, "h1");
            builder.AddAttribute(27, "class", "GameOnText");
            builder.AddContent(28, IsRecordingGameOn ? Translate("Game is on!") : Translate("Game preparing..."));
            builder.CloseElement();
            builder.CloseElement();

            if (!IsRecordingGameOn)
            {
                builder.OpenComponent<TelerikButton>(29);
                builder.AddAttribute(30, "Class", "PGButtonClear");
                builder.AddAttribute(31, "ButtonType", ButtonType.Button);
                // The user's own id goes to the double? overload, which asks for confirmation
                // before leaving.
                builder.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeletePlayer(UserLogged)));
                builder.AddAttribute(33, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "<img src=\"../icons/svg/cross.svg\" class=\"cs\">")));
                builder.CloseComponent();
                builder.AddMarkupContent(34, " <br>");
            }
        }

        /// <summary>
        /// Bell icon, with a badge counting players in RichiestaAccesso status; there is no badge
        /// when the count is zero.
        /// </summary>
        private void BuildRequestsBell(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<img src=\"../icons/svg/bell.svg\" class=\"cs\">");
            if (CurrentMatch?.Players?.Where(x => x.Invite_status == (double)StatoInvito.RichiestaAccesso).Count() > 0)
            {
                builder.OpenElement(1, "span");
                builder.AddAttribute(2, "class", "badge");
                builder.AddContent(3, CurrentMatch.Players.Where(x => x.Invite_status == (double)StatoInvito.RichiestaAccesso).Count());
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Draws Team 1 and Team 2 as two tables, only when players are known and ShowPlayers is
        /// set. The row layout from ConfigService is split in half: the first Count / 2 rows go to
        /// Team 1 and the rest to Team 2, so with 5 rows Team 1 gets 2 and Team 2 gets 3. With no
        /// layout, the tables stay empty.
        /// </summary>
        private void BuildBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "CenteredBody");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ShirtsBody");
            if (CurrentMatch?.Players != null && ShowPlayers)
            {
                builder.OpenElement(4, "table");
                builder.AddAttribute(5, "class", "PGPlayersShirt PGTeam1");
                var team1 = GetTeam(1);
                var dispositions = ConfigService.GetPlayersDispositionClasses();
                if (dispositions != null && dispositions.Count > 0)
                    BuildTeamRows(builder, 6, team1, dispositions.Take(dispositions.Count / 2), 1);
                // The circle is added inside the Team 1 table, and only for soccer.
                if (PlayingSoccer())
                    builder.AddMarkupContent(7, "<div class=\"PGMidFieldCircle\"></div>");
                builder.CloseElement();

                builder.OpenElement(8, "table");
                builder.AddAttribute(9, "class", "PGPlayersShirt PGTeam2");
                var team2 = GetTeam(2);
                if (dispositions != null && dispositions.Count > 0)
                    BuildTeamRows(builder, 10, team2, dispositions.Skip(dispositions.Count / 2), 2);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Fills a team's rows from the layout. Each layout row becomes a tr whose class is its
        /// first entry plus "Container", and each entry takes the next slot from the team list in
        /// order. Placeholders get a cell with id "-1" or "-2" that calls PlaceHolderClicked;
        /// owner-invited and confirmed players get a cell that calls PlayerClicked; other statuses
        /// draw nothing. Regions keep the inner sequence numbers local to each call.
        /// </summary>
        private void BuildTeamRows(RenderTreeBuilder builder, int sequence, List<PelroNiaAPI.Player> team, IEnumerable<List<string>> rows, int teamNumber)
        {
            builder.OpenRegion(sequence);
            int index = 0;
            foreach (var row in rows)
            {
                builder.OpenElement(0, "tr");
                builder.AddAttribute(1, "class", row.First() + "Container");
                foreach (var disposition in row)
                {
                    var p = team[index++];
                    string positionClass = "";
                    // An entry containing "8 0" also contains "8", so the second check overrides
                    // the first: "8 0" gives the bottom class, and any other "8" gives the top
                    // class.
                    if (disposition.Contains("8"))
                        positionClass = "TopCenterPlayer8";
                    if (disposition.Contains("8 0"))
                        positionClass = "BottomCenterPlayer8";

                    if (p == null)
                        continue;

                    // Cell width is the integer share of the row: 3 entries give "size33", 4 give
                    // "size25".
                    string cellClass = "block " + $"size{100 / row.Count}";

                    if (p.Team == null && p.Invite_status == null)
                        BuildShirtCell(builder, 2, "-" + teamNumber, cellClass, positionClass, () => PlaceHolderClicked(-teamNumber, p.Position), EmptyShirt());
                    else if (p.Invite_status == (double)StatoInvito.InvitoOwner)
                        BuildShirtCell(builder, 3, null, cellClass, positionClass, () => PlayerClicked(p), InvitedShirt(p));
                    else if (p.Invite_status == (double)StatoInvito.InvitoConfermato)
                        BuildShirtCell(builder, 4, null, cellClass, positionClass, () => PlayerClicked(p), AcceptedShirt(p, p.Id == UserLogged));
                }
                builder.CloseElement();
            }
            builder.CloseRegion();
        }

        /// <summary>
        /// One clickable shirt: a td with the optional id and width class, around a TelerikButton
        /// that carries the position class, IsButtonEnabled as its Enabled state, and the given
        /// click handler and content.
        /// </summary>
        private void BuildShirtCell(RenderTreeBuilder builder, int sequence, string id, string cellClass, string positionClass, Func<Task> onClick, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "td");
            if (id != null)
                builder.AddAttribute(1, "id", id);
            builder.AddAttribute(2, "class", cellClass);
            builder.OpenComponent<TelerikButton>(3);
            builder.AddAttribute(4, "Class", positionClass + " PGClear PGPlayerShirtButton");
            builder.AddAttribute(5, "ButtonType", ButtonType.Button);
            builder.AddAttribute(6, "Enabled", IsButtonEnabled());
            builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(8, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Grey shirt without a name for an empty slot, using the size-11 classes when MaxPlayers
        /// is 11.
        /// </summary>
        private RenderFragment EmptyShirt() => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "PGPlayerShirt GreyIcon");
            if (MaxPlayers != 11)
                b.AddMarkupContent(2, "<i class=\"cs t-shirt t-shirtBack\"><span class=\"tshirtSize\">.</span></i>");
            else
                b.AddMarkupContent(3, "<i class=\"TShirtSize11 cs t-shirt t-shirtBack\"><span class=\"tshirtSize11\">.</span></i>");
            b.CloseElement();
        };

        /// <summary>
        /// Grey shirt with the player's name for an owner-invited player, using the size-11 classes
        /// when MaxPlayers is 11.
        /// </summary>
        private RenderFragment InvitedShirt(PelroNiaAPI.Player p) => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "PGPlayerShirt GreyIcon");
            if (MaxPlayers != 11)
            {
                b.AddMarkupContent(2, "<i class=\"cs t-shirt t-shirtBack\"><span class=\"tshirtSize\">.</span></i>");
                AddPlayerName(b, 3, "PlayerName", p);
            }
            else
            {
                b.AddMarkupContent(4, "<i class=\"TShirtSize11 cs t-shirt t-shirtBack\"><span class=\"tshirtSize11\">.</span></i>");
                AddPlayerName(b, 5, "TShirtNameSize11 PlayerName", p);
            }
            b.CloseElement();
        };

        /// <summary>
        /// Black shirt for a confirmed player, or a wristband icon when Has_wristband is 1. The
        /// logged-in user's own shirt gets the owner styling, and a MaxPlayers of 11 switches to
        /// the size-11 classes.
        /// </summary>
        private RenderFragment AcceptedShirt(PelroNiaAPI.Player p, bool isCurrentUser) => b =>
        {
            bool wristband = p.Has_wristband == 1;
            string shirtClass;
            string sizeMarkup;
            string nameClass;

            if (MaxPlayers != 11)
            {
                if (isCurrentUser)
                {
                    shirtClass = wristband ? "PGPlayerWristband WristbandOwner" : "cs t-shirt t-shirtBlackBack t-shirtOwner";
                    nameClass = "PlayerName PlayerNameOwner";
                }
                else
                {
                    shirtClass = wristband ? "PGPlayerWristband" : "cs t-shirt t-shirtBlackBack";
                    nameClass = "PlayerName";
                }
                sizeMarkup = "<span class=\"tshirtSize\">.</span>";
            }
            else
            {
                if (isCurrentUser)
                {
                    shirtClass = wristband ? "PGPlayerWristband11 WristbandOwner11" : "cs t-shirt t-shirtBlackBack t-shirtOwner11";
                    nameClass = "PlayerName PlayerNameOwner11";
                }
                else
                {
                    shirtClass = wristband ? "PGPlayerWristband11" : "TShirtSize11 cs t-shirt t-shirtBlackBack";
                    nameClass = "TShirtNameSize11 PlayerName";
                }
                sizeMarkup = "<span class=\"tshirtSize11\">.</span>";
            }

            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "PGPlayerShirt BlackIcon");
            b.OpenElement(2, "i");
            b.AddAttribute(3, "class", shirtClass);
            // The size span is added only for players whose Has_wristband is null or 0.
            if (p.Has_wristband == null || p.Has_wristband == 0)
                b.AddMarkupContent(4, sizeMarkup);
            b.CloseElement();
            AddPlayerName(b, 5, nameClass, p);
            b.CloseElement();
        };

        /// <summary>
        /// Shows the first name followed by the surname's first letter and a dot. A null or empty
        /// Cognome shows no letter.
        /// </summary>
        private void AddPlayerName(RenderTreeBuilder builder, int sequence, string cssClass, PelroNiaAPI.Player p)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddContent(2, p.Nome);
            builder.AddContent(3, " ");
            builder.AddContent(4, Initial(p.Cognome));
            builder.AddContent(5, ".");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Draws the sport field background, then the buttons. The current user sees the wristband
        /// button before recording only when their Has_wristband is 0; null hides it. The owner
        /// sees Stop while recording and Start recording otherwise, both calling
        /// ChangeRecordingStatus; neither shows once the match is in RichiestaTerminaRegistrazione.
        /// </summary>
        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "PGField " + GetSportField());
            builder.CloseElement();

            if (!IsRecordingGameOn && CurrentMatch?.Players?.Where(x => x.Id == UserLogged).FirstOrDefault()?.Has_wristband == 0)
            {
                builder.OpenComponent<TelerikButton>(2);
                builder.AddAttribute(3, "Class", "PGButtonField PGButton Primary");
                builder.AddAttribute(4, "ButtonType", ButtonType.Button);
                builder.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WantAWristband()));
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(b => b.AddContent(0, Translate("I WANT A WRISTBAND"))));
                builder.CloseComponent();
            }

            if (UserLogged == CurrentMatch?.Id_owner && CurrentMatch?.Status != (double)StatoPartita.RichiestaTerminaRegistrazione)
            {
                if (IsRecordingGameOn)
                {
                    builder.OpenComponent<TelerikButton>(7);
                    builder.AddAttribute(8, "Class", "PGButtonField PGButton Primary");
                    builder.AddAttribute(9, "ButtonType", ButtonType.Button);
                    builder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeRecordingStatus()));
                    builder.AddAttribute(11, "ChildContent", (RenderFragment)(b => b.AddContent(0, Translate("Stop"))));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<TelerikButton>(12);
                    builder.AddAttribute(13, "Class", "PGButtonField PGButton Primary");
                    builder.AddAttribute(14, "ButtonType", ButtonType.Button);
                    builder.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeRecordingStatus()));
                    builder.AddAttribute(16, "ChildContent", (RenderFragment)(b => b.AddContent(0, Translate("Start recording"))));
                    builder.CloseComponent();
                }
            }
        }

		/// <summary>
		/// Writes the player's first name to the console.
		/// </summary>
		private void HandleStatusUpdated(PelroNiaAPI.Player p)
		{
			Console.WriteLine(p.Nome);
		}
	}
}
