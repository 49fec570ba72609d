/*
 * End-to-end tests for creating, composing, joining and playing a match. PageTest adds seeding on
 * top of AppTest: Match builds a match in the store and confirms its players, and Invite, MatchOf
 * and Entry change and read the store's entries. OnPage runs page work on the renderer's thread,
 * and ClickPopUp presses a pop-up footer button by its text. Each MatchJobTests test seeds the
 * store, signs in as Mario and opens a page, then checks both the rendered markup and the store
 * after each click.
 */
using Bunit;
using PelroNia.Client.Pages;
using PelroNia.Client.Services;
using PelroNiaAPI;
using PelroNiaServer;
using Xunit;

namespace PelroNia.Client.Tests;

/// <summary>Seed users, matches put in the store before the app starts, pop-up buttons.</summary>
public abstract class PageTest : AppTest
{
	protected const double Mario = 1, Luca = 2, Giulia = 3, Anna = 4, Paolo = 5;

	/// <summary>A match of owner on field in two hours; the players are invited and accept (5).</summary>
	protected double Match(double owner, double field = 1, params double[] confirmed)
	{
		// The whole seeding runs under one lock, so the app never sees the match before its
		// players have accepted. Invite takes the same lock again, which a C# lock allows on the
		// same thread.
		lock (Store)
		{
			double m = Store.CreateMatch(owner, new DoCreateMatchRequest { Id_campo = field, Time_start = DateTimeOffset.Now.AddHours(2) }).Match.Id.Value;
			Invite(m, confirmed);
			foreach (double p in confirmed)
				Store.SetInvitationStatus(p, new SetUserMatchInvitationStatusRequest { Match_id = m, Player_id = p, Status = 5 });
			return m;
		}
	}

	protected void Invite(double m, params double[] players)
	{
		// Invitations are sent as the match's owner, so the match must already be in the store;
		// MatchOf throws otherwise.
		lock (Store) Store.InvitePlayers(MatchOf(m).Id_owner, new InviteMatchPlayersRequest { Match_id = m, Players = players.ToList() });
	}

	protected MatchData MatchOf(double m) => Store.Matches.Single(x => x.Id == m);

	/// <summary>
	/// Null when the user has no entry in the match, which the tests use for players never invited
	/// or since removed.
	/// </summary>
	protected MatchPlayerData Entry(double m, double user) => MatchOf(m).Players.SingleOrDefault(p => p.Id_user == user);

	/// <summary>
	/// Runs what the page starts on a pool thread (the sync loop, JoinMatch's match list) on the
	/// renderer's thread, the browser's only one; on a pool thread it stops at its first render.
	/// </summary>
	protected void OnPage<TPage>(Func<TPage, Task> work) where TPage : PGPage
	{
		// Waits until the page is rendered, then runs work through the renderer's dispatcher and
		// blocks until its task ends.
		Wait(() => Assert.NotEmpty(Cut.FindComponents<TPage>()));
		Cut.InvokeAsync(() => work(Cut.FindComponent<TPage>().Instance)).Wait();
	}

	/// <summary>
	/// Matches the button text exactly and case-sensitively, so Ok and OK are different buttons.
	/// </summary>
	protected void ClickPopUp(string text) => Click(() => Cut.FindAll(".PGPopUp .PGWindowFooter button").First(b => b.TextContent == text));
}

/// <summary>Jobs 8–15: create, compose, join, wristband, QR, game in progress, access requests.</summary>
public class MatchJobTests : PageTest
{
	[Fact]
	public void CreateMatch_SearchesCentrePicksDetails_RefusesMissingField()
	{
		SignIn();
		Open("CreateMatch");
		Wait(() => Cut.Find(".rz-map"));
		Type("Paste the name of your sport center", "Padel");
		WaitAt("CreateMatch/True/0");
		Wait(() => Assert.Equal("Padel Club Eur", Cut.Find("button.PGCentroResult .PGCentroResultTitle").TextContent));
		Click(() => Cut.Find("button.PGCentroResult"));
		WaitAt("CreateMatch/False/2");
		var day = DateTime.Today.AddDays(1);
		Wait(() => Cut.Find("input.calendar").Change(day.ToString("yyyy-MM-dd")));
		// Date and time go in through change events, with the date as yyyy-MM-dd.
		Cut.Find("input#timepicker").Change("20:30");

		Click("Crea partita");
		Wait(() => Assert.Contains("Campo non selezionato!", PopUp));
		// With no field picked, the page refuses and nothing reaches the store.
		Assert.Empty(Store.Matches);

		Click(() => Cut.FindAll("li[role=option]").Single(o => o.TextContent == "Calcetto Eur"));
		Click("Crea partita");
		Wait(() => Assert.Single(Store.Matches));
		var m = Store.Matches.Single();
		// Field 6, Calcetto Eur, belongs to centre 2. The start is tomorrow at 20:30, which is the
		// day plus 20.5 hours.
		Assert.Equal((Mario, 2d, 6d, day.AddHours(20.5)), (m.Id_owner, m.Id_centro, m.Id_campo, m.Time_start.Value.LocalDateTime));
		WaitAt($"CreateTeam/{m.Id}");
	}

	[Fact]
	public void CreateTeam_SearchesQueuesTwo_InvitesAndStartsGame()
	{
		double m = Match(Mario);
		SignIn();
		Open($"CreateTeam/{m}");
		Wait(() => Assert.Equal(4, Cut.FindAll(".CreateTeamBlackName").Count)); // everyone, before a search
		Cut.Find(".PGSearchSpan").FocusIn(); // the header search box takes its place
		foreach (var (search, name) in new[] { ("Giu", "Giulia Verdi"), ("Luc", "Luca Bianchi") })
		{
			Type("Add a name of your friend", search);
			Wait(() => Assert.Equal(name, Cut.FindAll(".CreateTeamBlackName").Single().TextContent));
			Click(() => Cut.Find(".PGTeamPlayer button.PGButtonCircle"));
		}
		// The last player added is listed first.
		Wait(() => Assert.Equal(new[] { "Luca B.", "Giulia V." }, Cut.FindAll(".AddedPlayerName").Select(e => e.TextContent)));

		Click("Confirm");
		Wait(() => Assert.Contains("Vuoi scendere in campo?", PopUp));
		ClickPopUp("OK");
		WaitAt($"GameProgress/{m}");
		Assert.Equal(2, MatchOf(m).Status);
		// The owner stands at 5 and the two invited players at 0. Anna, never invited, has no
		// entry.
		Assert.Equal(new double?[] { 5, 0, 0, null }, new[] { Mario, Giulia, Luca, Anna }.Select(u => Entry(m, u)?.Invite_status));
	}

	[Fact]
	public void CreateTeam_UnknownMatchShowsMessage_AndSyncsOn()
	{
		SignIn(); // Mario, with no match
		Open("CreateTeam/999");
		Wait(() => Assert.Contains("Partita non trovata", PopUp));
		OnPage<CreateTeam>(p => Service<SyncService>().UpdateAsync(p)); // the sync loop's pass
		Assert.Contains("Partita non trovata", PopUp);
	}

	[Fact]
	public void JoinMatch_ListsCentresOpenMatches_AndAsksToJoin()
	{
		double open = Match(Luca);
		double recording = Match(Giulia);
		// Put straight into status 10, so only Luca's match is expected in the list below.
		lock (Store) Store.ChangeMatchStatus(Giulia, new ChangeMatchStatusRequest { Match_id = recording, Status = 10 });
		Match(Anna, field: 6); // another centre
		SignIn();
		Open("JoinMatch");
		Wait(() => Cut.Find(".rz-map"));
		ClickPopUp("Ok"); // the GPS notice
		Type("Paste the name of your sport center", "Roma Nord");
		Wait(() => Assert.Equal("Centro Sportivo Roma Nord", Cut.FindAll("button.PGCentroResult .PGCentroResultTitle").Single().TextContent));
		Click(() => Cut.Find("button.PGCentroResult"));
		WaitAt("JoinMatch/1/False");
		OnPage<JoinMatch>(p => p.LoadMatches());
		// The field name and the owner's short name run together with no separator in the text.
		Wait(() => Assert.Equal("Campo 1 CalcettoLuca B.", Cut.FindAll("button.PGJoinResult .PGJoinResultTitleBlock").Single().TextContent));

		Click(() => Cut.Find("button.PGJoinResult"));
		WaitAt($"JoinPopup/{open}");
		Click("Unisciti");
		// Asking to join leaves Mario at status 1 and a Tipo 5 notification for the owner.
		Wait(() => Assert.Equal(1, Entry(open, Mario)?.Invite_status));
		Assert.Contains(Store.Notifications, n => n.Id_user == Luca && n.Tipo == 5 && n.Id_from == Mario && n.Id_match == open);
		WaitAt("Home");
	}

	[Fact]
	public void JoinPopup_AcceptsInvitation_ThenWristband()
	{
		double m = Match(Luca);
		Invite(m, Mario);
		// Luca's surname is set empty before the page renders him.
		lock (Store) Store.Users.Single(u => u.Id == Luca).Cognome = ""; // a player with no surname
		SignIn();
		Open($"JoinPopup/{m}");
		Wait(() => Assert.StartsWith(MatchOf(m).Time_start.Value.ToString("HH:mm") + " · Campo 1 Calcetto", Cut.Find(".MatchData").TextContent));
		Click("Unisciti");
		Wait(() => Assert.Equal(5, Entry(m, Mario).Invite_status));
		WaitAt($"Wristband/{m}");
	}

	[Fact]
	public void Wristband_RefusesEmptyCode_BindsTypedOne()
	{
		double m = Match(Mario);
		SignIn();
		Open($"Wristband/{m}");
		Click("SCAN QR CODE");
		Click(() => Cut.Find(".barcode-reader button"));
		// An empty code is refused in the pop-up before anything is bound.
		Wait(() => Assert.Contains("Codice del braccialetto mancante", PopUp));
		ClickPopUp("OK");

		Click("SCAN QR CODE");
		Type("Code", "W-17");
		Click(() => Cut.Find(".barcode-reader button"));
		Wait(() => Assert.Equal("W-17", Entry(m, Mario).Wristband_code));
		WaitAt($"CreateTeam/{m}"); // the owner goes on composing the teams
	}

	[Fact]
	public void QR_BindsCodeToActiveMatch()
	{
		// Mario is a confirmed player of Luca's match, so that is the match in progress that the
		// sync pass finds.
		double m = Match(Luca, 1, Mario);
		SignIn();
		Open("QR/QR-5");
		OnPage<QR>(p => Service<SyncService>().UpdateAsync(p));
		Wait(() => Assert.Contains("Associare il braccialetto alla partita in corso?", PopUp));
		ClickPopUp("OK");
		Wait(() => Assert.Equal("QR-5", Entry(m, Mario).Wristband_code));
		WaitAt($"GameProgress/{m}");
	}

	[Fact]
	public void GameProgress_OwnerRemovesPlayer_StartsAndStopsRecording()
	{
		double m = Match(Mario, 1, Luca, Giulia);
		SignIn();
		Open($"GameProgress/{m}");
		Wait(() => Assert.Equal(1, Entry(m, Giulia).Team)); // on the pitch: Mario 1, Luca 2, Giulia 1

		Click(() => Cut.FindAll("td button").Single(b => b.TextContent.Contains("Luca B.")));
		// The header's delete button is found by its trash icon, as it has no text.
		Click(() => Cut.FindAll(".PGPageHeader button").Single(b => b.InnerHtml.Contains("trash.svg")));
		Wait(() => Assert.Contains("Sei sicuro di voler rimuovere il player Luca Bianchi?", PopUp));
		ClickPopUp("OK");
		Wait(() => Assert.Null(Entry(m, Luca)));
		Wait(() => Assert.DoesNotContain("Luca B.", Cut.Find(".ShirtsBody").TextContent));

		Click("Start recording");
		Wait(() => Assert.Contains("Sei sicuro di avviare la registrazione?", PopUp));
		ClickPopUp("OK");
		// Starting sets the match to 11, and stopping, below, sets it to 21.
		Wait(() => Assert.Equal(11, MatchOf(m).Status));
		Click("Stop");
		Wait(() => Assert.Contains("Fermare la registrazione?", PopUp));
		ClickPopUp("OK");
		Wait(() => Assert.Equal(21, MatchOf(m).Status));
		WaitAt("Home");
	}

	[Fact]
	public void GameProgress_UnknownMatchGoesHome()
	{
		SignIn();
		Open("GameProgress/999");
		WaitAt("Home");
		Settled();
		// asked once, not again and again; Home's sync loop, still running, may reach the page once too
		Assert.InRange(Calls.Count(c => c == "/api/GetMatchById"), 1, 2);
	}

	[Fact]
	public void GameProgressPending_AcceptsRequest()
	{
		double m = Match(Mario);
		lock (Store) Store.JoinMatch(Anna, new SetUserJoinMatchRequest { Match_id = m });
		SignIn();
		Open("GameProgressPending");
		Wait(() => Assert.Equal("Anna Neri", Cut.Find(".PGNotifications strong").TextContent));
		Click(() => Cut.Find(".PGNotifications button"));
		Wait(() => Assert.Equal(5, Entry(m, Anna).Invite_status));
		WaitAt($"gameprogress/{m}"); // the last request answered: back to the game
	}
}
