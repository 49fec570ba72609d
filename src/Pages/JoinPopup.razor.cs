/*
 * Shows one match's two teams as a grid of shirts and lets the logged-in user accept, ask to join,
 * or reject it. OnInitializedAsync fetches the match by the route id and stores it in CurrentMatch
 * and MaxPlayers, which every render method reads afterwards. BuildRenderTree passes header,
 * subheader, body and footer fragments to BackLayout. The body splits ConfigService's rows of cell
 * classes between the two teams and fills each cell from a position-ordered list built by GetTeam.
 * The footer button and the header cross button run AcceptInvitation and RejectInvite, which call
 * the API and then navigate; ConfigService's join-request flag decides which call AcceptInvitation
 * makes.
 */
using PelroNia.Client.Auth;
using PelroNiaAPI;
using PelroNia.Client.Shared.PageLayouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using PelroNia.Client.Model;
using static PelroNia.Client.Model.States;

namespace PelroNia.Client.Pages
{
    /// <summary>
    /// The double constraint on the route means MatchID is parsed as a double, and a non-numeric
    /// segment does not match this page.
    /// </summary>
    [Authorize]
    [Route("/JoinPopup/{MatchID:double}")]
    public class JoinPopup : PGPage
    {
        [Parameter]
        public double MatchID { get; set; }
        /// <summary>
        /// Stays null until the fetch in OnInitializedAsync succeeds; the header, subheader and
        /// body check it before drawing anything that belongs to the match.
        /// </summary>
        public Match? CurrentMatch { get; set; }

        /// <summary>
        /// Rendered as the h3 under the title in RenderHeader.
        /// </summary>
        public string? subTitle = "";
        /// <summary>
        /// Read from ConfigService once the match loads and 0 before that; the value 11 switches
        /// shirts and names to the CSS variants with an 11 suffix.
        /// </summary>
        public int MaxPlayers { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

			// ExecuteServiceAsync takes the API call and a handler that receives its response r.
			await ExecuteServiceAsync(async () => 
			{
				GetMatchByIdRequest request = new GetMatchByIdRequest()
				{
					Match_id = MatchID,
				};

				return await Client.GetMatchByIdAsync(request);
			}, 
			async (r) =>
			{
				// On an error response only the message is shown and CurrentMatch stays null, so
				// the page keeps just its title and footer.
				if (r.Status == (double)PGResultEnum.Error)
                {
                    PopError(r.Message);
                }
                else
                {
                    CurrentMatch = r.Match;
                    // The slot count comes from the centre and field configuration, not from how
                    // many players the match has.
                    MaxPlayers = ConfigService.GetMaxTeamPlayersNumber(CurrentMatch.Id_centro, CurrentMatch.Id_campo);
                    // Re-renders at once so the loaded match appears without waiting for another
                    // render.
                    StateHasChanged();
					
					// The match is stored as ConfigService's current match only when no join
					// request is flagged.
					if (!ConfigService.IsJoinMatchRequest())
					{
						ConfigService.SetCurrentMatch(CurrentMatch);
					}
                }
			});
        }

        /// <summary>
        /// Returns true only when the match is loaded, ConfigService is available, the field is
        /// found in the configuration and its sport id equals FOOTBALL; RenderBody uses it to add
        /// the mid-field circle.
        /// </summary>
        public bool PlayingSoccer()
        {
            if (CurrentMatch != null && ConfigService != null)
            {
                SportCenterField? centerField = ConfigService.GetSportCenterField(CurrentMatch.Id_centro, CurrentMatch.Id_campo);

                if (centerField != null)
                {
                    return centerField.Sport_id == (double)Constants.Sports.FOOTBALL;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the team's slot list: confirmed players first, then owner entries, then a
        /// placeholder for each position from 1 to the configured maximum that nobody holds.
        /// Players with any other invite status are left out, so their positions show as empty. For
        /// example, with a maximum of 5, a confirmed player at position 3 and an owner at 1 give
        /// placeholders at 2, 4 and 5, and the list comes back ordered 1 to 5.
        /// </summary>
        protected List<Player> GetTeam(int team)
        {
            List<Player> tm = new List<Player>();

            tm.AddRange(CurrentMatch.Players.Where(x => x.Invite_status == (double)StatoInvito.InvitoConfermato && x.Team == team));
            tm.AddRange(CurrentMatch.Players.Where(x => x.Invite_status == (double)StatoInvito.InvitoOwner && x.Team == team));

            double maxPlayers = ConfigService.GetMaxTeamPlayersNumber(CurrentMatch.Id_centro, CurrentMatch.Id_campo);

            // The counter is a double because it is compared with Position.
            for (double i = 1; i <= maxPlayers; i++)
            {
                if (!tm.Any(x => x.Position == i))
                {
                    // Null Team together with null Invite_status is the pattern RenderPlayer
                    // treats as an empty slot.
                    tm.Add(new Player()
                    {
                        Team = null,
                        Position = i,
                        Invite_status = null,
                    });
                }
            }

            // OrderBy keeps the original order for equal keys, so two players sharing a position
            // stay in confirmed-then-owner order and both take a cell.
            tm = tm.OrderBy(x => x.Position).ToList();
            return tm;
        }

        /// <summary>
        /// With the join-request flag set this sends a join request; otherwise it marks the user's
        /// invitation as confirmed and opens the Wristband page for the match.
        /// </summary>
        public async Task AcceptInvitation()
        {
            if (ConfigService.IsJoinMatchRequest())
            {
                await AskToJoin();
            }
            else
            {
                // The login is read before the call so the request carries the logged-in user's id
                // as Player_id.
                LoginInfo LoginData = await LoginService.GetLogin();
                await ExecuteServiceAsync(async () => 
                {
                    SetUserMatchInvitationStatusRequest r = new SetUserMatchInvitationStatusRequest()
                    {
                        Match_id = MatchID,
                        Player_id = LoginData.Id,
                        Status = (double)StatoInvito.InvitoConfermato
                    };

                    return await Client.SetUserMatchInvitationStatusAsync(r);
                },
                async (r) =>
                {
                    if (r.Status == (double)PGResultEnum.Error)
                    {
                        PopError(r.Message);
                    }
                    else
                    {
                        GoToPage(null, "Wristband/" + MatchID);
                    }
                });
            }
        }

        /// <summary>
        /// Sends a join request for MatchID. On success it shows a translated popup, clears the
        /// join-request flag and returns to Home; on error the flag stays set, so another click
        /// sends the request again.
        /// </summary>
        public async Task AskToJoin()
        {
            await ExecuteServiceAsync(async () => 
            {
                SetUserJoinMatchRequest r = new() 
                {
                    Match_id = MatchID,
                };

                return await Client.SetUserJoinMatchAsync(r);
            }, 
            async (r) =>
            {
                if (r.Status == (double)PGResultEnum.Error)
                {
                    PopError(r.Message);
                }
                else
                {
                    ModalService.ShowPopUp(Translate("Partecipazione"), Translate("Richiesta di partecipazione inviata con successo, attendi che venga accettata dal proprietario della partita."));
                    // Clearing the flag makes later AcceptInvitation calls and loads take the
                    // invitation path.
                    ConfigService.IsJoinMatchRequest(false);
                    BackService.GetNavigationIntent();
                    GoToPage(null, "Home");
                }
            });
        }

        /// <summary>
        /// Only asks for confirmation; the API call runs in Confirm when the popup invokes it, and
        /// Cancel leaves the page as it is.
        /// </summary>
        public async Task RejectInvite()
		{
            void Cancel()
			{
                return;
			}

            // Sets the invitation status to cancelled using CurrentMatch.Id and UserLogged, unlike
            // AcceptInvitation, which uses MatchID and LoginService. The header shows the cross
            // button only once CurrentMatch is set.
            async void Confirm()
            {
                await ExecuteServiceAsync(async () => 
                {
                    SetUserMatchInvitationStatusRequest reject = new SetUserMatchInvitationStatusRequest()
                    {
                        Match_id = CurrentMatch.Id,
                        Player_id = UserLogged,
                        Status = (double)StatoInvito.InvitoCancellato,
                    };

                    return await Client.SetUserMatchInvitationStatusAsync(reject);
                },
                async (r) =>
                {
                    if (r.Status == (double)PGResultEnum.Error)
                    {
                        PopError(r.Message);
                    }
                    else
                    {
                        GoToPage(null, "Home");
                    }
                });
            }

            ModalService.ShowPopUp("", Translate("Rifiutare l'invito alla partita?"), Confirm, Cancel);
        }

        /// <summary>
        /// The render tree is built by hand, so each builder and region needs its own fixed
        /// sequence numbers for Blazor to diff renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackLayout>(0);
            builder.AddAttribute(1, "Header", (RenderFragment)RenderHeader);
            builder.AddAttribute(2, "SubHeader", (RenderFragment)RenderSubHeader);
            builder.AddAttribute(3, "Body", (RenderFragment)RenderBody);
            builder.AddAttribute(4, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            // The spinner is drawn while IsBusy, above the title.
            if (IsBusy)
            {
                builder.AddMarkupContent(0, "<div class=\"spinner\"></div>");
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "PGFlexCol PGCentered");
            builder.OpenElement(3, "h1");
            builder.AddContent(4, Translate("Join team!"));
            builder.CloseElement();
            builder.OpenElement(5, "h3");
            builder.AddContent(6, subTitle);
            builder.CloseElement();
            builder.CloseElement();

            if (CurrentMatch != null)
            {
                builder.OpenComponent<TelerikButton>(7);
                builder.AddAttribute(8, "Class", "PGButtonClear");
                builder.AddAttribute(9, "ButtonType", ButtonType.Button);
                // Creating the callback with this as receiver makes the component re-render after
                // RejectInvite completes.
                builder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RejectInvite));
                builder.AddAttribute(11, "ChildContent", (RenderFragment)(b =>
                {
                    b.AddMarkupContent(12, "<img src=\"../icons/svg/cross.svg\" class=\"cs\">");
                }));
                builder.CloseComponent();
            }
        }

        private void RenderSubHeader(RenderTreeBuilder builder)
        {
            if (CurrentMatch == null)
            {
                return;
            }

            // Without a configured field nothing is drawn, so the match time and date need the
            // field configuration.
            SportCenterField? centerField = ConfigService.GetSportCenterField(CurrentMatch.Id_centro, CurrentMatch.Id_campo);

            if (centerField != null)
            {
                // Produces, for example, "18:30 · " followed by the field name; the date line that
                // follows uses the current culture's month name.
                string time = CurrentMatch.Time_start.Value.ToString("HH:mm") + " · " + centerField.Nome;
                string date = CurrentMatch.Time_start.Value.ToString("dd MMMM yyyy") ?? "";

                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "PGFlexCol PGCentered");
                builder.OpenElement(2, "h1");
                builder.AddAttribute(3, "class", "MatchTime MatchData");
                builder.AddContent(4, time);
                builder.CloseElement();
                builder.OpenElement(5, "h1");
                builder.AddAttribute(6, "class", "MatchTime MatchData");
                builder.AddContent(7, date);
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Draws both teams only when the match and its player list exist; otherwise the body holds
        /// just the two wrapper divs.
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "CenteredBody");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ShirtsBody ShirtsBodyPopup");

            if (CurrentMatch?.Players != null)
            {
                builder.OpenElement(4, "table");
                builder.AddAttribute(5, "class", "PGPlayersShirt PGTeam1");

                List<Player> team1 = GetTeam(1);
                // Each inner list is one table row, holding one CSS class per cell.
                List<List<string>> disposition = ConfigService.GetPlayersDispositionClasses(CurrentMatch);

                if (disposition != null && disposition.Count > 0)
                {
                    // The region gives RenderTeamRows its own sequence-number space, so its
                    // numbers 0 to 2 don't clash with the ones here.
                    builder.OpenRegion(6);
                    // The first half of the rows goes to team 1 and the rest to team 2. Six rows
                    // split 3 and 3, while five rows give team 1 two rows and team 2 three,
                    // because of integer division.
                    RenderTeamRows(builder, disposition.Take(disposition.Count / 2), team1, 1);
                    builder.CloseRegion();
                }

                if (PlayingSoccer())
                {
                    builder.AddMarkupContent(7, "<div class=\"PGMidFieldCircle\"></div>");
                }

                builder.CloseElement();

                builder.OpenElement(8, "table");
                builder.AddAttribute(9, "class", "PGPlayersShirt PGTeam2");

                List<Player> team2 = GetTeam(2);

                if (disposition != null && disposition.Count > 0)
                {
                    builder.OpenRegion(10);
                    RenderTeamRows(builder, disposition.Skip(disposition.Count / 2), team2, 2);
                    builder.CloseRegion();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// One shared index walks the team list across all rows, so cells take players in position
        /// order. The team list needs at least as many entries as there are cells in total; GetTeam
        /// pads it to MaxPlayers. Each tr takes its first cell's class plus "Container".
        /// </summary>
        private void RenderTeamRows(RenderTreeBuilder builder, IEnumerable<List<string>> rows, List<Player> team, int teamNumber)
        {
            int index = 0;

            foreach (List<string> row in rows)
            {
                builder.OpenElement(0, "tr");
                builder.AddAttribute(1, "class", row.First() + "Container");

                foreach (string cellClass in row)
                {
                    Player p = team[index++];
                    string positionClass = "";

                    // A class containing "8 0" also contains "8", so the second check overrides
                    // the first: it gets BottomCenterPlayer8, other classes with an 8 get
                    // TopCenterPlayer8, and the rest get no extra class.
                    if (cellClass.Contains("8"))
                    {
                        positionClass = "TopCenterPlayer8";
                    }

                    if (cellClass.Contains("8 0"))
                    {
                        positionClass = "BottomCenterPlayer8";
                    }

                    if (p != null)
                    {
                        builder.OpenRegion(2);
                        RenderPlayer(builder, p, teamNumber, positionClass, row.Count);
                        builder.CloseRegion();
                    }
                }

                builder.CloseElement();
            }
        }

        /// <summary>
        /// Placeholders become empty grey shirts with cell id -1 or -2, by team. For an owner
        /// entry, the logged-in user on team 2 gets a black owner shirt and anyone else gets a
        /// pending shirt. For a confirmed entry, the logged-in user on team 1 gets a grey cell with
        /// owner classes and anyone else gets a black shirt. Any other status renders no cell.
        /// </summary>
        private void RenderPlayer(RenderTreeBuilder builder, Player p, int teamNumber, string positionClass, int rowSize)
        {
            // Eleven slots select the larger shirt, wristband and name classes.
            bool large = MaxPlayers == 11;

            if (p.Team == null && p.Invite_status == null)
            {
                RenderPlayerCell(builder, teamNumber == 1 ? "-1" : "-2", positionClass, rowSize, "PGPlayerShirt GreyIcon", RenderEmptyShirt);
            }
            else if (p.Invite_status == (double)StatoInvito.InvitoOwner)
            {
                if (teamNumber == 2 && p.Id == UserLogged)
                {
                    RenderPlayerCell(builder, null, positionClass, rowSize, "PGPlayerShirt BlackIcon", b => RenderWristbandShirt(b, p,
                        large ? "cs t-shirt t-shirtBlackBack t-shirtOwner11" : "cs t-shirt t-shirtBlackBack t-shirtOwner",
                        large ? "PGPlayerWristband11 WristbandOwner11" : "PGPlayerWristband WristbandOwner",
                        large ? "PlayerName PlayerNameOwner11" : "PlayerName PlayerNameOwner"));
                }
                else
                {
                    RenderPlayerCell(builder, null, positionClass, rowSize, "PGPlayerShirt GreyIcon", b => RenderPendingShirt(b, p));
                }
            }
            else if (p.Invite_status == (double)StatoInvito.InvitoConfermato)
            {
                if (teamNumber == 1 && p.Id == UserLogged)
                {
                    RenderPlayerCell(builder, null, positionClass, rowSize, "PGPlayerShirt GreyIcon", b => RenderWristbandShirt(b, p,
                        large ? "cs t-shirt t-shirtBack t-shirtOwner11" : "cs t-shirt t-shirtBack t-shirtOwner",
                        large ? "PGPlayerWristband11 WristbandOwner11" : "PGPlayerWristband WristbandOwner",
                        large ? "PlayerName PlayerNameOwner11" : "PlayerName PlayerNameOwner"));
                }
                else
                {
                    RenderPlayerCell(builder, null, positionClass, rowSize, "PGPlayerShirt BlackIcon", b => RenderWristbandShirt(b, p,
                        large ? "TShirtSize11 cs t-shirt t-shirtBlackBack" : "cs t-shirt t-shirtBlackBack",
                        large ? "PGPlayerWristband11" : "PGPlayerWristband",
                        large ? "TShirtNameSize11 PlayerName" : "PlayerName"));
                }
            }
        }

        /// <summary>
        /// Wraps the shirt in a disabled TelerikButton inside a td, so the cell cannot be clicked.
        /// The width class is 100 divided by the row's cell count as an integer: 3 cells give
        /// size33 and 4 cells give size25.
        /// </summary>
        private void RenderPlayerCell(RenderTreeBuilder builder, string? cellId, string positionClass, int rowSize, string shirtClass, RenderFragment shirtContent)
        {
            builder.OpenElement(0, "td");

            if (cellId != null)
            {
                builder.AddAttribute(1, "id", cellId);
            }

            // rowSize is the row's Count, which is at least 1 because row.First() already
            // succeeded for that row.
            builder.AddAttribute(2, "class", "block " + $"size{100 / rowSize}");
            builder.OpenComponent<TelerikButton>(3);
            builder.AddAttribute(4, "Class", positionClass + " PGClear PGPlayerShirtButton");
            builder.AddAttribute(5, "ButtonType", ButtonType.Button);
            builder.AddAttribute(6, "Enabled", false);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(8, "div");
                b.AddAttribute(9, "class", shirtClass);
                b.OpenRegion(10);
                shirtContent(b);
                b.CloseRegion();
                b.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses the sequence number 0 or 1, one per branch, so a switch between the small and the
        /// eleven-slot markup is seen as a change.
        /// </summary>
        private void RenderEmptyShirt(RenderTreeBuilder builder)
        {
            if (MaxPlayers != 11)
            {
                builder.AddMarkupContent(0, "<i class=\"cs t-shirt t-shirtBack\"><span class=\"tshirtSize\">.</span></i>");
            }
            else
            {
                builder.AddMarkupContent(1, "<i class=\"TShirtSize11 cs t-shirt t-shirtBack\"><span class=\"tshirtSize11\">.</span></i>");
            }
        }

        /// <summary>
        /// Draws a blank shirt icon followed by the player's name, using the eleven-slot classes
        /// when MaxPlayers is 11.
        /// </summary>
        private void RenderPendingShirt(RenderTreeBuilder builder, Player p)
        {
            if (MaxPlayers != 11)
            {
                builder.AddMarkupContent(0, "<i class=\"cs t-shirt t-shirtBack\"><span class=\"tshirtSize\">.</span></i>\n");
                RenderPlayerName(builder, 1, p, "PlayerName");
            }
            else
            {
                builder.AddMarkupContent(2, "<i class=\"TShirtSize11 cs t-shirt t-shirtBack\"><span class=\"tshirtSize11\">.</span></i>\n");
                RenderPlayerName(builder, 3, p, "TShirtNameSize11 PlayerName");
            }
        }

        /// <summary>
        /// A Has_wristband of exactly 1 selects the wristband class; the inner span is added only
        /// for null or 0. Any other value, such as 2, gets the shirt class with no span.
        /// </summary>
        private void RenderWristbandShirt(RenderTreeBuilder builder, Player p, string shirtClass, string wristbandClass, string nameClass)
        {
            builder.OpenElement(0, "i");
            builder.AddAttribute(1, "class", p.Has_wristband == 1 ? wristbandClass : shirtClass);

            if (p.Has_wristband == null || p.Has_wristband == 0)
            {
                builder.AddMarkupContent(2, MaxPlayers != 11 ? "<span class=\"tshirtSize\">.</span>" : "<span class=\"tshirtSize11\">.</span>");
            }

            builder.CloseElement();
            // Puts the same newline between icon and name that RenderPendingShirt adds.
            builder.AddMarkupContent(3, "\n");
            RenderPlayerName(builder, 4, p, nameClass);
        }

        /// <summary>
        /// The region at the caller's sequence lets this reuse numbers 0 to 5 inside it. The output
        /// reads as the first name, a space, the initial and a period.
        /// </summary>
        private void RenderPlayerName(RenderTreeBuilder builder, int sequence, Player p, string nameClass)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", nameClass);
            builder.AddContent(2, p.Nome);
            builder.AddContent(3, " ");
            // Shows only the surname's first letter, none for an empty Cognome.
            builder.AddContent(4, Initial(p.Cognome));
            builder.AddContent(5, ".");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The join button is drawn even before the match loads, and a click always goes through
        /// AcceptInvitation.
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikButton>(0);
            builder.AddAttribute(1, "Class", "PGButton Primary");
            builder.AddAttribute(2, "ButtonType", ButtonType.Button);
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AcceptInvitation));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(b =>
            {
                b.AddContent(5, Translate("Unisciti"));
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(6, " <br>");
        }
	}
}
