/*
 * Builds a team for the match in the route: it loads the match, shows its active players, searches
 * for suggested players and queues chosen players for invitation. OnInitializedAsync first
 * restores the queue and a cached active-player count from browser local storage, but only when
 * the stored match id equals this one. LoadMatchPlayersAsync, or SyncDoneAction after a sync, then
 * recomputes the counts and decides whether a saved queue is still valid. Typing in the header
 * search box sets SearchString, which starts LoadSuggestedPlayers. AddToBeInvited moves players
 * between the suggestions and the queue and saves the queue after each change. SendInvitations
 * asks for confirmation, sends the queue and calls StartAGame, which changes the match status and
 * navigates to the game progress page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using PelroNia.Client.Shared.PageLayouts;
using static PelroNia.Client.Model.States;
using PelroNiaAPI;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using PelroNia.Client.Model;

namespace PelroNia.Client.Pages;
/// <summary>
/// Needs an authenticated user. The route only matches when the last segment parses as a double,
/// which becomes MatchID.
/// </summary>
[Authorize]
[Route("/CreateTeam/{MatchID:double}")]
public class CreateTeam : PGPage
{
    /// <summary>
    /// Backing field for SearchString. It stays null until a successful first match load assigns
    /// the empty string, and that null is what limits the first-load suggestion fetch to at most
    /// one run.
    /// </summary>
    private string _searchString;
    [Parameter] public double MatchID { get; set; }

    /// <summary>
    /// Copied, with SportCenterID, from the loaded match's Id_campo and Id_centro.
    /// </summary>
    public double SportCenterID { get; set; }
    public double FieldID { get; set; }
    
    /// <summary>
    /// True shows the static search field in the sub-header; false swaps in the live text box in
    /// the header. OnParametersSet sets it back to true.
    /// </summary>
    public bool ShowBodySearch { get; set; } = true;
    
    /// <summary>
    /// Holds active players plus one plus queued invitations; AddToBeInvited and the cancel paths
    /// change it by one per change. Example: 3 active and 2 queued give 6.
    /// </summary>
    public int SuggestedPlayersCounter { get; set; } = 1;
    
    public Match MatchData { get; set; }  

    /// <summary>
    /// The cap on players, from configuration for the current match, so it is known whenever the
    /// queue is checked against it.
    /// </summary>
    public int NeededPlayers => ConfigService.GetMaxMatchPlayersNumber();
    /// <summary>
    /// Active count last written to local storage under ActivePlayers. Comparing it with a fresh
    /// count shows whether someone accepted after the queue was saved.
    /// </summary>
    public int CachedActivePlayers { get; set; }  
    /// <summary>
    /// Players chosen but not yet invited, newest first. It is mirrored to local storage under
    /// InvitationsToBeSent, so it survives a reload of the same match.
    /// </summary>
    public IList<Player> InvitationToBeSent { get; set; } = new List<Player>();  
    /// <summary>
    /// Server suggestions minus anyone already in PlayersList or in the queue; null until the first
    /// search answers.
    /// </summary>
    public ICollection<Player> SuggestedPlayers { get; set; }  
    /// <summary>
    /// All players of the loaded match, whatever their invite status; the counts filter it to
    /// confirmed and owner entries.
    /// </summary>
    public ICollection<Player> PlayersList { get; set; } = new List<Player>();  
    TelerikTextBox TextBoxBody;

    /// <summary>
    /// Set by the reference capture on the header text box, so it is null while only the sub-header
    /// field is shown.
    /// </summary>
    TelerikTextBox TextBoxHead;

    /// <summary>
    /// Passed to the layout as OnBack. Clearing the text goes through the SearchString setter,
    /// whose queued search stops at the length check.
    /// </summary>
    public void OnBack()
    {
        SearchString = "";
    }
    
    /// <summary>
    /// Every assignment, including the empty string set after the first load, queues
    /// LoadSuggestedPlayers through InvokeAsync without awaiting it. That call reaches the server
    /// only when the text is at least 3 characters long. Of overlapping searches, only the one
    /// for the text typed last sets the suggestions.
    /// </summary>
    public string SearchString
    {
        get { return _searchString; }
        set
        {
            _searchString = value;
            // The returned task is discarded, so the setter returns before the search runs, and
            // exceptions from it do not surface here.
            InvokeAsync(()=>LoadSuggestedPlayers(false));
        }
    }
    /// <summary>
    /// Runs when the sub-header field gains focus. Hiding that field makes the next render show the
    /// header text box instead. Blazor renders when the handler first yields at the delay, which
    /// lets the reference capture set TextBoxHead before FocusAsync is called. The null check
    /// covers the case where that render has not produced the box yet.
    /// </summary>
    public async Task BodyTextBoxFocused()
    {
        ShowBodySearch = false;
        await Task.Delay(30);
        if (TextBoxHead != null)
        {
            await TextBoxHead.FocusAsync();
        }
    }

    /// <summary>
    /// Runs on every parameter change, including navigation to another MatchID, so the page always
    /// comes back to the static search field.
    /// </summary>
    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        ShowBodySearch = true;
    }
    /// <summary>
    /// Order matters: the login id comes first, then the storage restore, then the match load. The
    /// load's queue checks read the InvitationToBeSent and CachedActivePlayers values restored
    /// here.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        UserLogged = (await LoginService.GetLogin()).Id;
        if(_localStorage != null)
        {
            // The restore applies only when storage holds this same match id.
            if(await _localStorage.GetItemAsync<double>("MatchId") == this.MatchID)
            {
                var invitations = 
                    await _localStorage.GetItemAsync<IList<Player>>("InvitationsToBeSent");
                // A missing stored queue leaves the initial empty list in place.
                if (invitations != null)
                { 
                    InvitationToBeSent = invitations;
                }
                var activepl = 
                    await _localStorage.GetItemAsync<int>("ActivePlayers");
                CachedActivePlayers = activepl;
            }
            else
            {
                // For a different match, this id is stored; the queue stays the initial empty list
                // and the cached count stays 0.
                await _localStorage.SetItemAsync("MatchId", this.MatchID);
            }
            
        }
        await base.OnInitializedAsync();
        // Set after the base call, so the header shows the spinner while the match loads; the
        // success branch of the load clears it.
        IsBusy = true;
        await LoadMatchPlayersAsync();
    }  
    //CARICA / AGGIORNA I GIOCATORI DELLA PARTITA
    protected override async Task SyncDoneAction()
    {
        // Repeats the refresh done by the success branch of LoadMatchPlayersAsync, but reads the
        // match held by the sync service instead of making a request. Changes to either copy must
        // be made to both.
        MatchData = this._sync.GetMatch();
        // No match known yet, e.g. this one could not be loaded: nothing to refresh.
        if (MatchData == null)
            return;
        // Active means confirmed or owner, so the owner counts toward the total as well.
        var activeplayers = 
            MatchData.Players.Where(x => x.Invite_status == (double)StatoInvito.InvitoConfermato || 
                                          x.Invite_status == (double)StatoInvito.InvitoOwner).Count();
        //Far finire il refresh salvato e le quantità di player sulla partita per creare invitationToBeSent e suggestedPlayers
        if( this.InvitationToBeSent != null)
        {
            //Se uno dei giocatori di cui avevamo salvato l'invito accetta synca e ricrea l'html
            if(CachedActivePlayers<activeplayers && activeplayers + InvitationToBeSent.Count > NeededPlayers)
            {
                // Reached when the active count has grown since it was cached and active plus
                // queued would exceed the cap. Example: cap 10, cached 6, now 8 active, 3 queued
                // gives 8+3=11 > 10, so 8 is cached, the queue is dropped and the counter becomes
                // 9. With 7 active instead, 7+3=10 is not above 10, so the queue stays and the
                // counter is 7+1+3=11.
                await _localStorage.SetItemAsync<int>("ActivePlayers", activeplayers);
                CachedActivePlayers = activeplayers;
                await _localStorage.RemoveItemAsync("InvitationsToBeSent");
                InvitationToBeSent.Clear();   
                SuggestedPlayersCounter = activeplayers + 1;
            }
            else SuggestedPlayersCounter = activeplayers + 1 + InvitationToBeSent.Count;
        }
        else
        {
            SuggestedPlayersCounter = activeplayers + 1;
        }
        // Both ids are nullable; .Value throws if the match lacks either one.
        FieldID = this._sync.GetMatch().Id_campo.Value;
        SportCenterID = this._sync.GetMatch().Id_centro.Value;
        PlayersList = _sync.GetMatch().Players;
        // A null PlayersList makes the lifted comparison false, which skips the block.
        // SearchString is null only before its first assignment, so the block can run on the first
        // load only.
        if (PlayersList?.Where(x => x.Invite_status == (double)StatoInvito.InvitoConfermato || x.Invite_status == (double)StatoInvito.InvitoOwner).Count() <= 1 && SearchString == null)
            {
                // Awaited before the assignment. The request goes out with empty search text, and
                // its response is compared against the still-null SearchString, so it is applied.
                // Setting the empty string afterwards queues one more LoadSuggestedPlayers, which
                // stops at the length check.
                await LoadSuggestedPlayers(true);
                SearchString = "";
            }   
        IsBusy = false;
        this.StateHasChanged();     
    }


    //CARICA PLAYERS
    public async Task LoadMatchPlayersAsync()
    {
        // Requests the match by MatchID. On success, the match is stored as current in
        // ConfigService and the same count and queue checks as SyncDoneAction run. An error status
        // only shows the message.
        await ExecuteServiceAsync<GetMatchByIdResponse>(async () =>
        {
            var gmbir = new GetMatchByIdRequest
            {
                Match_id = this.MatchID
            };
            return await Client.GetMatchByIdAsync(gmbir);
        }, async r =>
        {
            if (r.Status == (double)PGResultEnum.Error)
            {
                PopError(r.Message);
            }
            else
            {
                ConfigService.SetCurrentMatch(r.Match);
                MatchData = r.Match;
                var activeplayers = MatchData.Players.Where(x => x.Invite_status == (double)StatoInvito.InvitoConfermato || 
                                                                 x.Invite_status == (double)StatoInvito.InvitoOwner).Count();
                //Far finire il refresh salvato e le quantità di player sulla partita per creare invitationToBeSent e suggestedPlayers
                if( this.InvitationToBeSent != null)
                {
                    //Se uno dei giocatori di cui avevamo salvato l'invito accetta synca e ricrea l'html
                    if(CachedActivePlayers<activeplayers 
                       && activeplayers + InvitationToBeSent.Count > NeededPlayers)
                    {
                        await _localStorage.SetItemAsync<int>("ActivePlayers", activeplayers);
                        CachedActivePlayers = activeplayers;
                        await _localStorage.RemoveItemAsync("InvitationsToBeSent");
                        InvitationToBeSent.Clear();   
                        SuggestedPlayersCounter = activeplayers + 1;
                    }
                    else SuggestedPlayersCounter = activeplayers + 1 + InvitationToBeSent.Count;
                }
                else
                {
                    SuggestedPlayersCounter = activeplayers + 1;
                }
                FieldID = r.Match.Id_campo.Value;
                SportCenterID = r.Match.Id_centro.Value;
                PlayersList = r.Match.Players;
                
                if (PlayersList?.Where(x => x.Invite_status == (double)StatoInvito.InvitoConfermato || x.Invite_status == (double)StatoInvito.InvitoOwner).Count() <= 1 && SearchString == null)
                {
                    await LoadSuggestedPlayers(true);
                    SearchString = "";
                }   
                IsBusy = false;
                this.StateHasChanged();     
            }
        },
        cache: false,
        skipLoading: true
        );
    }
    /// <summary>
    /// Sets player p to confirmed on the server for this match. Only the error status is checked;
    /// local lists and counts stay as they are until the next load or sync.
    /// </summary>
    public async Task AcceptInvite(MouseEventArgs args, Player p)
    {
        await ExecuteServiceAsync<Response>(async () =>
        {
            var smiisr = new SetUserMatchInvitationStatusRequest
            {
                Match_id = this.MatchID,
                Player_id = p.Id,
                Status = (int)StatoInvito.InvitoConfermato
            };
            return await Client.SetUserMatchInvitationStatusAsync(smiisr);
        }, async r =>
        {
            if (r.Status == (double)PGResultEnum.Error)
            {
                PopError(r.Message);
            }
            //Non uso ancora la risposta ma potrebbe servire
        },
        cache: true,
        skipLoading: true
        );
    }

    /// <summary>
    /// Only shows a confirmation popup. With no await in the body, the returned task completes
    /// before the user answers, and the real work runs in the async void ModalAvviso passed to the
    /// popup.
    /// </summary>
    public async Task SendInvitations()
    {
        void ModalRooportAvviso()
        {
            async void ModalAvviso()
            {
                // With an empty queue, the invitation request is skipped and the game starts at
                // once.
                if (this.InvitationToBeSent?.Count == 0)
                {
                    await StartAGame();
                    return;
                }
                await ExecuteServiceAsync<InviteMatchPlayersResponse>(async () =>
                {
                    var imsr = new InviteMatchPlayersRequest
                    {
                        Match_id = this.MatchID,
                        Players = this.InvitationToBeSent.Select(x => x.Id.Value).ToList()
                    };
                    return await Client.InviteMatchPlayersAsync(imsr);
                }, async r =>
                {
                    if (r.Status == (double)PGResultEnum.Error)
                    {
                        PopError(r.Message);
                    }
                    else
                    {
                        // Saved before the queue is cleared, because GetActualPlayersNumber counts
                        // queued players. Example: 4 active plus 3 queued stores 7, which a later
                        // visit to this match restores as CachedActivePlayers.
                        await _localStorage.SetItemAsync<int>("ActivePlayers", this.GetActualPlayersNumber());
                        this.InvitationToBeSent.Clear();   
                        await _localStorage.RemoveItemAsync("InvitationsToBeSent");
                        // Reached only after a successful invite; on an error, the queue stays and
                        // the game does not start.
                        await StartAGame();
                        
                    }
                },
                    cache: true,
                    skipLoading: true
                    );
            }
            // Passed to the popup as its second action; it changes nothing.
            void ModalAvviso2()
            {

            }
            ModalService.ShowPopUp("", Translate("Sei sicuro di aver aggiunto tutti i player? Vuoi scendere in campo?"),ModalAvviso, ModalAvviso2,null, Translate("Indietro"), false); 
        }    
        ModalRooportAvviso();
    }  
           


    /// <summary>
    /// After confirmation, p is dropped either from the local queue or, for a player already on the
    /// match, by setting their server status to cancelled.
    /// </summary>
    public async Task CancelInvitation(MouseEventArgs args, Player p)
    {
        
        
        void ModalAvviso()
        {
            async void ModalAvviso1()
            {
                // Matched by Id. A queued player was never sent to the server, so only local lists
                // change.
                if (this.InvitationToBeSent.Any(x => x.Id == p.Id))
                {
                    this.PlayersList.Remove(p);
                    this.InvitationToBeSent.Remove(p);
                    this.SuggestedPlayersCounter--;
                    // With fewer than two active players left, suggestions reload without the
                    // three-character minimum.
                    if (this.PlayersList.Where(x => x.Invite_status == (double)StatoInvito.InvitoConfermato || x.Invite_status == (double)StatoInvito.InvitoOwner).Count() < 2)
                    {
                        await LoadSuggestedPlayers(OverrideLengthControl: true);
                        this.StateHasChanged();
                    }
                }
                else
                {
                    await ExecuteServiceAsync<Response>(async () =>
                        {
                            var smiisr = new SetUserMatchInvitationStatusRequest
                            {
                                Match_id = this.MatchID,
                                Player_id = p.Id,
                                Status = (int)StatoInvito.InvitoCancellato
                            };
                            return await Client.SetUserMatchInvitationStatusAsync(smiisr);
                        }, async r =>
                        {
                            if (r.Status == (double)PGResultEnum.Error)
                            {
                                PopError(r.Message);
                            }
                            else
                            {
                                // Marking the local entry cancelled drops it from GetPlayersLine
                                // and from the active counts without reloading the match. This
                                // requires an entry with p's Id to be in PlayersList.
                                this.PlayersList.Where(x => x.Id == p.Id).FirstOrDefault().Invite_status = (double)StatoInvito.InvitoCancellato;
                                this.SuggestedPlayersCounter--;
                                this.StateHasChanged();
                            }
                        },
                        cache: true,
                        skipLoading: true
                    );
                }
            }
            void modalAvviso2()
            {
            }
                           
            ModalService.ShowPopUp(Translate("Rimuovere il player?")
                ,string.Format(Translate("Sei sicuro di voler rimuovere il player {0} {1}?")
                ,p.Nome
                ,p.Cognome), 
                ModalAvviso1, modalAvviso2,null, 
                Translate("Indietro"), false);
                       
        }
        ModalAvviso();
    }  
         

    /// <summary>
    /// Confirmation wrapper for queued players. On confirm it calls AddToBeInvited, which finds p
    /// already queued and takes its removal branch.
    /// </summary>
    public async Task RemoveFromToBeInvited(MouseEventArgs args, Player p)
    {
        void ModalAvviso()
        {
            void ModalAvviso2()
            {               
            }
            async void ModalAvviso1()
            {
                await AddToBeInvited(args, p);
            }

            ModalService.ShowPopUp(Translate("Rimuovere il player?"),string.Format(Translate("Sei sicuro di voler rimuovere il player {0} {1}?"),p.Nome, p.Cognome), ModalAvviso1, ModalAvviso2, null, Translate("Indietro"), false);
        }
        ModalAvviso();
           
    }  
    /// <summary>
    /// Toggles p. If p is not queued and there is room, p is added; if p is not queued and the cap
    /// is reached, a limit popup shows; if p is already queued, p is removed. Every path then saves
    /// the queue and re-renders.
    /// </summary>
    public async Task AddToBeInvited(MouseEventArgs args, Player p)
    {
        // Room means the cap exceeds active plus queued. Example: cap 10 with 4 active and 5
        // queued gives 9, so p is added; the next call sees 10 and gets the popup.
        if (!this.InvitationToBeSent.Any(x => x.Id == p.Id) && NeededPlayers > GetActualPlayersNumber())
        {
            // Inserted at index 0, so the newest choice leads the queue and the numbered line.
            this.InvitationToBeSent.Insert(0, p);
            this.SuggestedPlayers.Remove(p);
            this.SuggestedPlayersCounter++;
        }

        else if (!this.InvitationToBeSent.Any(x => x.Id == p.Id))
        {
            ModalService.ShowPopUp(Translate("Info"), Translate("Massimo numero di giocatori raggiunto!"));
        }
        else
        {
            // Also deletes the PlayersList entry with p's Id, then returns p to the suggestions
            // unless an entry with its Id is already there.
            PlayersList.Remove(PlayersList.Where(x => x.Id == p.Id).FirstOrDefault());
            this.InvitationToBeSent.Remove(p);
            if (this.SuggestedPlayers == null)
            {
                this.SuggestedPlayers = new List<Player>();
            }
            if (!this.SuggestedPlayers.Any(x => x.Id == p.Id))
            {
                this.SuggestedPlayers.Add(p);
            }
            this.SuggestedPlayersCounter--;
        }

        // Written on every path, including the full-cap popup where the queue did not change.
        await _localStorage.SetItemAsync<IList<Player>>("InvitationsToBeSent", this.InvitationToBeSent);

        this.StateHasChanged();
    }  
    /// <summary>
    /// Without OverrideLengthControl, a null or shorter-than-three text sends nothing, because the
    /// lifted comparison on a null length is false.
    /// </summary>
    public async Task LoadSuggestedPlayers(bool OverrideLengthControl = false)
           
    {
        if(OverrideLengthControl || this.SearchString?.Length >= 3)
        {
            // Captured before the request, so the callback can tell whether SearchString changed
            // while the request was in flight. Example: typing mar then mari sends two requests.
            // If the mar answer arrives last, searchText is mar while SearchString is mari, and
            // that answer is dropped.
            var searchText = this.SearchString;
            await ExecuteServiceAsync<GetSuggestedPlayersResponse>(async () =>
            {
                GetSuggestedPlayersRequest gspr;
                // Null text gets here only with OverrideLengthControl, and it is sent as empty.
                if (searchText != null)
                {
                    gspr = new GetSuggestedPlayersRequest
                    {
                        Match_id = this.MatchID,
                        Search_string = searchText
                    };
                }
                else
                {
                    gspr = new GetSuggestedPlayersRequest
                    {
                        Match_id = this.MatchID,
                        Search_string = ""
                    };
                }
                return await Client.GetSuggestedPlayersAsync(gspr);
            }, async r =>
            {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    PopError(r.Message);
                }
                else if (searchText == this.SearchString)
                {
                    // Players already on the match or in the queue are removed from the new list
                    // by Id, so nobody shows both as a suggestion and in the players line.
                    this.SuggestedPlayers = r.Items;
                    foreach (var p in this.PlayersList)
                    {
                        this.SuggestedPlayers.Remove(this.SuggestedPlayers.Where(x => x.Id == p.Id).FirstOrDefault());
                    }
                    foreach (var p in this.InvitationToBeSent)
                    {
                        this.SuggestedPlayers.Remove(this.SuggestedPlayers.Where(x => x.Id == p.Id).FirstOrDefault());
                    }
                    
                    this.StateHasChanged();
                }
            },
                        cache: false,
                        skipLoading: true
            );
        } 

    }
    /// <summary>
    /// Navigates to the wristband page for this match.
    /// </summary>
    public void BindWristband()
    {
        this.GoToPage(null, $"Wristband/{MatchID}");
    }

    /// <summary>
    /// Asks the server to set this match to the started status; a successful response replaces the
    /// current match in ConfigService. Navigation to the game progress page follows once the call
    /// returns, whatever the status was.
    /// </summary>
    public async Task StartAGame()
    {
        
        await ExecuteServiceAsync<ChangeMatchStatusResponse> (async () => 
        {
            var cmir = new ChangeMatchStatusRequest 
            { 
               Match_id = this.MatchID,
               Status = (double)StatoPartita.Avviata,
               Coord_lat = -1,
               Coord_lng = -1,
            };
            return await Client.ChangeMatchRecordingStatusAsync(cmir);
        }, async r =>
        {
            if (r.Status == (double)PGResultEnum.Error)
            {
                PopError(r.Message);
            }
            else
            {
                this.ConfigService.SetCurrentMatch(r.Match);
            }
                IsBusy = false;
        },
        cache:true,
        skipLoading: true
        );
        
        this.GoToPage(null, $"GameProgress/{MatchID}");
    }

    /// <summary>
    /// Walks the collection in order and returns the position of the first entry with p's Id, or -1
    /// when none matches. Example: Ids 5, 8, 9 with p.Id 8 gives 1.
    /// </summary>
    public int CollectionIndexOf(ICollection<Player> players, Player p)
    {
        int index = 0;
        foreach (var player in players)
        {
            if (player.Id == p.Id)
            {
                return index;
            }
            index++;
        }
        return -1;
    }

    /// <summary>
    /// Every player gets the same class; both arguments are ignored.
    /// </summary>
    public string GetPlayerClass(Player p, int locali)
    {
        return "PGButtonCircle";
    }

    /// <summary>
    /// Active players other than the logged user. The sub-header lists them after the queue and
    /// counts the user separately as one.
    /// </summary>
    public List<Player> GetPlayersLine()
    {
        var line = new List<Player>();
        if (PlayersList != null)
        {
            line.AddRange(PlayersList.Where(x => x.Id != UserLogged && 
                                                 (x.Invite_status == (double)StatoInvito.InvitoOwner || 
                                                  x.Invite_status == (double)StatoInvito.InvitoConfermato)));
        }
        return line;
    }

    /// <summary>
    /// Queued plus active players: the figure AddToBeInvited compares with NeededPlayers. Example:
    /// 3 queued and 4 confirmed or owner give 7; a null list adds nothing.
    /// </summary>
    public int GetActualPlayersNumber()
    {
        int number = 0;
        if (InvitationToBeSent != null)
        {
            number += InvitationToBeSent.Count;
        }
        if (PlayersList != null)
        {
            number += PlayersList.Where(x => x.Invite_status == (double)StatoInvito.InvitoOwner || 
                                             x.Invite_status == (double)StatoInvito.InvitoConfermato).Count();
        }
        return number;
    }

    #region Grafica
    /// <summary>
    /// Builds the BackLayout with four fragments: Header, SubHeader, Body and Footer. The numeric
    /// sequence arguments mark each position for Blazor's diffing and must stay constant per call
    /// site.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<BackLayout>(0);
        __builder.AddAttribute(1, "Class", "PGCreateTeam");
        __builder.AddAttribute(2, "HideSubHeader", false);
        __builder.AddAttribute(3, "SubHeaderClass", "CreateTeamSubheader");
        __builder.AddAttribute(4, "OnBack", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, this.OnBack));
        // The layout gets PreventDefaultBack true while search text is present; OnBack clears that
        // text.
        __builder.AddAttribute(5, "PreventDefaultBack", !string.IsNullOrWhiteSpace(this.SearchString));
        __builder.AddAttribute(6, "Header", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            // While IsBusy is true, the spinner replaces the whole header.
            if(this.IsBusy) { __builder2.AddMarkupContent(7, "<div class=\"spinner\"></div>"); }
            else
            {
                if (!this.ShowBodySearch)
                {
                    __builder2.OpenElement(8, "div");
                    __builder2.AddAttribute(9, "class", "PGSearchBar");
                    __builder2.AddMarkupContent(10, "<i id=\"fass\" class=\"fas fa-search middleHeight\"></i>\r\n                    ");
                    __builder2.OpenComponent<TelerikTextBox>(11);
                    __builder2.AddAttribute(12, "PlaceHolder", Translate("Add a name of your friend"));
                    __builder2.AddAttribute(13, "Value", SearchString);
                    // Each value change assigns SearchString, whose setter starts a suggestion
                    // search.
                    __builder2.AddAttribute(14, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => SearchString = __value, SearchString)));
                    __builder2.AddAttribute(15, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<global::System.String>>>(() => SearchString));
                    // Stores the text box in TextBoxHead, which BodyTextBoxFocused focuses.
                    __builder2.AddComponentReferenceCapture(16, (__value) => {
                        TextBoxHead = (global::Telerik.Blazor.Components.TelerikTextBox)__value;
                    })
                    ;
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
                else
                {
                    __builder2.OpenElement(17, "h1");
                    __builder2.OpenElement(18, "span");
                    __builder2.AddAttribute(19, "class", "PGLight");
                    __builder2.AddContent(20, Translate("Select players"));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.AddMarkupContent(21, "<br>");
            }
        }));
        __builder.AddAttribute(22, "SubHeader", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            if (this.ShowBodySearch)
            {
                __builder2.OpenElement(23, "span");
                __builder2.AddAttribute(24, "class", "PGSearchSpan");
                // Focusing this sub-header field hides it and moves typing to the header text box
                // through BodyTextBoxFocused.
                __builder2.AddAttribute(25, "onfocusin", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, async () =>
                {
                    await this.BodyTextBoxFocused();
                }
            ));
                __builder2.AddMarkupContent(26, "<i class=\"fas fa-search middleHeight\"></i> ");
                __builder2.OpenElement(27, "input");
                // Shows the prompt as its value and is not bound to SearchString; search text is
                // entered only in the header text box.
                __builder2.AddAttribute(28, "value", Translate("Add a name of your friend"));
                __builder2.CloseElement();
                __builder2.CloseElement();
            }

            List<Player> pl = GetPlayersLine();
            // The added one is the logged user, whom GetPlayersLine leaves out. The line is drawn
            // only when someone besides the user is present.
            int actualNumber = pl.Count+1;
            if( this.InvitationToBeSent != null) actualNumber += InvitationToBeSent.Count;
            if(actualNumber > 1)
            {
                __builder2.OpenElement(29, "div");
                __builder2.AddAttribute(30, "class", "ScrollablePlayersAdded");
                __builder2.OpenElement(31, "div");
                __builder2.AddAttribute(32, "class", "PGListPlayersAdded");
                // Queued players come first and open the removal confirmation on click; active
                // players follow and open the cancel confirmation.
                foreach (var p in this.InvitationToBeSent)
                {
                            
                    __builder2.OpenElement(33, "button");
                    __builder2.AddAttribute(34, "class", "AddedPlayerButton");
                    __builder2.AddAttribute(35, "onclick", async () => {await RemoveFromToBeInvited(null, p); });
                    __builder2.OpenElement(36, "div");
                    __builder2.AddAttribute(37, "class", "AddedPlayerProfile");
                    __builder2.OpenElement(38, "div");     
                    __builder2.AddAttribute(39, "class", "PGIcon");
                    __builder2.AddAttribute(40, "style", "background-image:url('"+p.Logo+"')");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(41, "\r\n                                ");
                    __builder2.OpenElement(42, "span");
                    __builder2.AddAttribute(43, "class", "AddedPlayerName");
                    __builder2.AddContent(44, p.Nome);
                    __builder2.AddContent(45, " ");
                    __builder2.AddContent(46, Initial(p.Cognome));
                    __builder2.AddContent(47, ".");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(48, "\r\n\r\n                            ");
                    __builder2.OpenComponent<TelerikButton>(49);
                    __builder2.AddAttribute(50, "Class", "PGButtonCircleHalf PGPLayerTeam");
                    __builder2.AddAttribute(51, "ButtonType", Telerik.Blazor.ButtonType.Button);
                    __builder2.AddAttribute(52, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                    {
                        // Each badge takes the current value and then decrements the shared
                        // counter, so badges count down from the total in render order. Example: 2
                        // queued and 2 others give 5, so the queue gets 5 and 4, the others get 3
                        // and 2, and 1 is left for the user.
                        __builder3.AddContent(53, actualNumber--);
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
                foreach (var p in pl)
                {
                    
                    __builder2.OpenElement(54, "button");
                    __builder2.AddAttribute(55, "class", "AddedPlayerButton");
                    __builder2.AddAttribute(56, "onclick", async ()=> {await CancelInvitation(null, p); });
                    __builder2.OpenElement(57, "div");
                    __builder2.AddAttribute(58, "class", "AddedPlayerProfile");
                    __builder2.OpenElement(59, "div");     
                    __builder2.AddAttribute(60, "class", "PGIcon");
                    __builder2.AddAttribute(61, "style", "background-image:url('"+p.Logo+"')");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(62, "\r\n                                ");
                    __builder2.OpenElement(63, "span");
                    __builder2.AddAttribute(64, "class", "AddedPlayerName");
                    __builder2.AddContent(65, p.Nome);
                    __builder2.AddContent(66, " ");
                    __builder2.AddContent(67, Initial(p.Cognome));
                    __builder2.AddContent(68, ".");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(69, "\r\n\r\n                            ");
                    __builder2.OpenComponent<TelerikButton>(70);
                    __builder2.AddAttribute(71, "Class", "PGButtonCircleHalf PGPLayerTeam");
                    __builder2.AddAttribute(72, "ButtonType", Telerik.Blazor.ButtonType.Button);
                    __builder2.AddAttribute(73, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                    {
                        __builder3.AddContent(74, actualNumber--);
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
                
                    __builder2.CloseElement();
                __builder2.CloseElement();
            }
        }));
        __builder.AddAttribute(75, "Body", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            // When suggestions exist, each gets a row, with a share tile placed among them. When
            // there are none, a message and the same share tile are shown.
            if (this.SuggestedPlayers?.Count > 0)
            {
                foreach (var p in this.SuggestedPlayers)
                {
                    //ALTRI
                    var actionClass = this.GetPlayerClass(p, 0);
                    __builder2.OpenElement(76, "div");  
                    __builder2.AddAttribute(77, "class", "PGTeamPlayer PGFlexRow PGItem");
                    __builder2.OpenElement(78, "div");
                    __builder2.AddAttribute(79, "class", "PGTeamPlayerBody PGFlexRow");
                    // With a profile link, the icon links to it; otherwise the icon is plain. In
                    // both layouts the name is a button that calls AddToBeInvited.
                    if(!String.IsNullOrEmpty(p.Userprofile))
                    {        
                        __builder2.OpenElement(80, "a");
                        __builder2.AddAttribute(81, "href" , p.Userprofile);
                        __builder2.OpenElement(82, "div");
                        __builder2.AddAttribute(83, "class", "PGIcon");
                        __builder2.AddAttribute(84, "style", "background-image:url('"+p.Logo+"')");
                        __builder2.CloseElement();
                        __builder2.CloseElement();

                        __builder2.AddMarkupContent(85, "\r\n                        ");
                        __builder2.OpenElement(86, "button");    
                        __builder2.AddAttribute(87, "class", "AddToBeInvitedButton");
                        __builder2.AddAttribute(88, "onclick", async () => {await AddToBeInvited(null, p); });
                        __builder2.OpenElement(89, "div");    
                        __builder2.AddAttribute(90, "class", "PGTeamPlayerName PGFlexRow");
                        __builder2.OpenElement(91, "span");    
                        __builder2.AddAttribute(92, "class", "CreateTeamBlackName");
                        __builder2.AddContent(93, p.Nome);
                        __builder2.AddContent(94, " ");
                        __builder2.AddContent(95, p.Cognome);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    else
                    {
                        __builder2.OpenElement(96, "div");
                        __builder2.AddAttribute(97, "class", "PGIcon");
                        __builder2.AddAttribute(98, "style", "background-image:url('"+p.Logo+"')");
                        __builder2.CloseElement();    
                        __builder2.AddMarkupContent(99, "\r\n                        ");
                        __builder2.OpenElement(100, "button");    
                        __builder2.AddAttribute(101, "class", "AddToBeInvitedButton");
                        __builder2.AddAttribute(102, "onclick", async () => {await AddToBeInvited(null, p); });
                        __builder2.OpenElement(103, "div");    
                        __builder2.AddAttribute(104, "class", "PGTeamPlayerName PGFlexRow");
                        __builder2.OpenElement(105, "span");    
                        __builder2.AddAttribute(106, "class", "CreateTeamBlackName");
                        __builder2.AddContent(107, p.Nome);
                        __builder2.AddContent(108, " ");
                        __builder2.AddContent(109, p.Cognome);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(110, "\r\n\r\n                ");
                    __builder2.OpenComponent<TelerikButton>(111);
                    __builder2.AddAttribute(112, "Class", actionClass);
                    __builder2.AddAttribute(113, "ButtonType", Telerik.Blazor.ButtonType.Button);
                    // The plus button toggles the invite through AddToBeInvited, the same as
                    // clicking the name.
                    __builder2.AddAttribute(114, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async (Microsoft.AspNetCore.Components.Web.MouseEventArgs args) =>
                    {
                            await AddToBeInvited(args, p);
                    }
                    ));
                    __builder2.AddAttribute(115, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                    {
                                    
                        __builder3.AddContent(116, "+");          
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    // Places the share tile after the third suggestion.
                    if(this.SuggestedPlayers?.ToList().IndexOf(p) == 2)
                    {
                        __builder2.OpenElement(117, "div");
                        __builder2.AddAttribute(118, "class", "PGTeamPlayer PGFlexRow PGItem PGWAShare");
                        __builder2.OpenElement(119, "div");                                
                        __builder2.AddAttribute(120, "class", "PGTeamPlayerBody PGFlexCol PGPlayerShare");
                        __builder2.OpenComponent<TelerikButton>(121);
                        __builder2.AddAttribute(122, "Class", "PGButton ShareButton");
                        __builder2.AddAttribute(123, "ButtonType", Telerik.Blazor.ButtonType.Button);
                        __builder2.AddAttribute(124, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                        {
                            await this.Share();
                        }
                        ));
                        __builder2.AddAttribute(125, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                        {
                                                            __builder3.OpenElement(126, "div");
                                                            __builder3.AddAttribute(127, "class", "PGTeamPlayerBody PGFlexRow ShareButtonDiv");
                                                            __builder3.OpenElement(128, "span");
                                                            __builder3.AddAttribute(129, "class", "ShareText");
                                                            __builder3.AddContent(130, Translate("INVITE A FRIEND"));
                                                            __builder3.CloseElement();
                                                            __builder3.AddMarkupContent(131, "\r\n                                <div class=\"ShareLogo\"></div>");
                                                            __builder3.CloseElement();          
                        }
                        ));
                        __builder2.CloseComponent();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                }
                //ULTIMO CHE INVITA UN AMICO    
                if (SuggestedPlayers?.Count < 3)
                {
                    // With fewer than three suggestions, no row reached index 2, so the share tile
                    // goes at the end instead.
                    __builder2.OpenElement(132, "div");
                    __builder2.AddAttribute(133, "class", "PGTeamPlayer PGFlexRow PGItem PGWAShare");
                    __builder2.OpenElement(134, "div");                                
                    __builder2.AddAttribute(135, "class", "PGTeamPlayerBody PGFlexCol PGPlayerShare");
                    __builder2.OpenComponent<TelerikButton>(136);
                    __builder2.AddAttribute(137, "Class", "PGButton ShareButton");
                    __builder2.AddAttribute(138, "ButtonType", Telerik.Blazor.ButtonType.Button);
                    __builder2.AddAttribute(139, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                    {
                        await this.Share();
                    }
                        ));
                    __builder2.AddAttribute(140, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenElement(141, "div");
                        __builder3.AddAttribute(142, "class", "PGTeamPlayerBody PGFlexRow ShareButtonDiv");
                        __builder3.OpenElement(143, "span");
                        __builder3.AddAttribute(144, "class", "ShareText");
                        __builder3.AddContent(145, Translate("INVITE A FRIEND"));
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(146, "\r\n                                <div class=\"ShareLogo\"></div>");
                        __builder3.CloseElement();          
                    }
                        ));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
            }
            else
            {
                __builder2.OpenElement(147, "div");
                __builder2.AddAttribute(148, "style", "padding: 30px;");
                __builder2.OpenElement(149, "span");
                __builder2.AddContent(150, Translate("Non ci sono giocatori suggeriti"));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(151, "\r\n            ");
                __builder2.OpenElement(152, "div");  
                __builder2.AddAttribute(153, "class", "PGTeamPlayer PGFlexRow PGItem PGWAShare");
                __builder2.OpenElement(154, "div");                                
                __builder2.AddAttribute(155, "class", "PGTeamPlayerBody PGFlexCol PGPlayerShare");
                __builder2.OpenComponent<TelerikButton>(156);
                __builder2.AddAttribute(157, "Class", "PGButton ShareButton");
                __builder2.AddAttribute(158, "ButtonType", Telerik.Blazor.ButtonType.Button);
                __builder2.AddAttribute(159, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                {
                    await this.Share();
                }
                ));
                __builder2.AddAttribute(160, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(161, "div");
                    __builder3.AddAttribute(162, "class", "PGTeamPlayerBody PGFlexRow ShareButtonDiv");
                    __builder3.OpenElement(163, "span");
                    __builder3.AddAttribute(164, "class", "ShareText");
                    __builder3.AddContent(165, Translate("INVITE A FRIEND"));
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(166, "\r\n                            <div class=\"ShareLogo\"></div>");
                    __builder3.CloseElement();          
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
        }));
        // The Confirm button starts SendInvitations, which leads to sending the queue and starting
        // the game.
        __builder.AddAttribute(167, "Footer", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(168, "<div style=\"height: 10px; min-height: 10px\"></div>\r\n        ");
            __builder2.OpenComponent<TelerikButton>(169);
            __builder2.AddAttribute(170, "Class", "PGButton Primary");
            __builder2.AddAttribute(171, "ButtonType", ButtonType.Button);
            __builder2.AddAttribute(172, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async ()=>
            {
                await this.SendInvitations();
            }
            ));
            __builder2.AddAttribute(173, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                __builder3.OpenElement(174, "span");
                __builder3.AddAttribute(175, "class", "PGBold");
                __builder3.AddContent(176, Translate("Confirm"));
                __builder3.CloseElement();
            }
            ));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
    #endregion
}
