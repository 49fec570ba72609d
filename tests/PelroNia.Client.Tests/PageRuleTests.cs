/*
 * Checks the rules pages apply to match data. The store is seeded directly under lock(Store), and
 * then the page and the store are read back. CreateTeam's queue is capped by team size.
 * GameProgress places players into teams. Home formats notification times and redraws a stopped
 * video slot. The highlights grid is checked block by block, and Wristband reduces scanned text to
 * a code. Where no markup shows Home's state, its non-public properties are reached through
 * reflection.
 */
using Bunit;
using PelroNia.Client.Pages;
using PelroNiaAPI;
using PelroNiaServer;
using Xunit;

namespace PelroNia.Client.Tests;

/// <summary>
/// The rules the match and home pages rest on: CreateTeam's cap, GameProgress's team placing,
/// Home's notification times, HighlightsTemplate's blocks, Wristband's code from a link.
/// </summary>
public class PageRuleTests : PageTest
{
	[Fact]
	public void CreateTeam_QueuesNoMoreThanBothTeamsHold()
	{
		// With one a side, both teams together hold two, and the owner already fills one place. A
		// single queued player therefore reaches the cap, and a second is refused with a pop-up.
		double m = Match(Mario, 3); // tennis: one a side, the owner included
		SignIn();
		Open($"CreateTeam/{m}");
		// Finds the player row by full name and clicks its circle button, which queues that
		// player.
		void Add(string name) => Click(() => Cut.FindAll(".PGTeamPlayer").First(r => r.TextContent.Contains(name)).QuerySelector("button.PGButtonCircle"));
		string[] Queued() => Cut.FindAll(".AddedPlayerName").Select(e => e.TextContent).ToArray();
		Wait(() => Assert.Equal(4, Cut.FindAll(".CreateTeamBlackName").Count)); // loaded

		Add("Anna Neri");
		Wait(() => Assert.Equal(new[] { "Anna N." }, Queued()));
		Add("Giulia Verdi");
		Wait(() => Assert.Contains("Massimo numero di giocatori raggiunto!", PopUp));
		// The refused add leaves the queue unchanged.
		Assert.Equal(new[] { "Anna N." }, Queued());
		ClickPopUp("OK");

		// Removal asks for confirmation. After OK the queue is empty, and the previously refused
		// player now fits.
		Click(() => Cut.Find("button.AddedPlayerButton")); // unqueue Anna
		Wait(() => Assert.Contains("Sei sicuro di voler rimuovere il player Anna Neri?", PopUp));
		ClickPopUp("OK");
		Wait(() => Assert.Empty(Queued()));
		Add("Giulia Verdi");
		Wait(() => Assert.Equal(new[] { "Giulia V." }, Queued()));
	}

	[Fact]
	public void CreateTeam_KeepsQueueUnderCapWhenAPlayerAcceptsMeanwhile()
	{
		double m = Match(Mario); // football: ten, the owner included
		SignIn();
		Open($"CreateTeam/{m}");
		Wait(() => Assert.Equal(4, Cut.FindAll(".CreateTeamBlackName").Count)); // loaded
		Click(() => Cut.FindAll(".PGTeamPlayer").First(r => r.TextContent.Contains("Anna Neri")).QuerySelector("button.PGButtonCircle"));
		Wait(() => Assert.Equal("Anna N.", Cut.Find(".AddedPlayerName").TextContent));

		Invite(m, Luca);
		// The invited user's status is set directly in the store while CreateTeam is not open.
		lock (Store) Store.SetInvitationStatus(Luca, new SetUserMatchInvitationStatusRequest { Match_id = m, Player_id = Luca, Status = 5 });
		Open("Home");
		Settled();
		Open($"CreateTeam/{m}"); // the page again, with the queue it saved
		string[] Strip() => Cut.FindAll(".AddedPlayerName").Select(e => e.TextContent).ToArray();
		// The page has reloaded once the accepted player shows in the strip. Settled then lets
		// later syncs finish before the test checks that the queued player is still there.
		Wait(() => Assert.Contains("Luca B.", Strip())); // loaded
		Settled();
		Assert.Contains("Anna N.", Strip());
	}

	[Fact]
	public void GameProgress_PutsNewPlayersInSmallerTeamAtFirstFreePosition()
	{
		// Three players join besides the owner, and one more is only invited.
		double m = Match(Mario, 1, Luca, Giulia, Anna);
		Invite(m, Paolo); // invited players get a place too
		// Only one player has a fixed place, team 1 position 2, so the others must be placed
		// around it.
		lock (Store) Store.SetTeam(Mario, new SetUserMatchTeamRequest { Match_id = m, Player_id = Luca, Team = 1, Position = 2 });
		SignIn();
		// Expected trace: team 1 already holds one player, so the owner goes to team 2 at position
		// 1. At one each, the tie sends the next player to team 1 at position 1. Team 1 then has
		// two, so the next goes to team 2 at position 2. At two each, the invited player goes to
		// team 1 at position 3.
		Open($"GameProgress/{m}");
		// In list order, to the smaller team (ties to team 1), at that team's first free position.
		Wait(() => Assert.Equal(new[] { (2d, 1d), (1d, 2d), (1d, 1d), (2d, 2d), (1d, 3d) },
			new[] { Mario, Luca, Giulia, Anna, Paolo }.Select(u => (Entry(m, u).Team, Entry(m, u).Position))));
		// The pitch by position, an empty shirt (id minus the team) for each free one.
		string[] Team(int t) => Cut.FindAll($"table.PGTeam{t} td").Select(td => td.QuerySelector(".PlayerName")?.TextContent ?? td.Id).ToArray();
		// Each team shows five cells in position order. A free cell carries an id of minus the
		// team number, so team 1's two free positions read -1.
		Wait(() => Assert.Equal(new[] { "Giulia V.", "Luca B.", "Paolo G.", "-1", "-1" }, Team(1)));
		Assert.Equal(new[] { "Mario R.", "Anna N.", "-2", "-2", "-2" }, Team(2));
	}

	[Fact]
	public void Home_WordsNotificationTimeInLargestWholeUnit()
	{
		lock (Store)
		{
			// Creates a follow notification through the store. The next line backdates its time by
			// three hours so the list reads 3ore.
			Store.SetFollow(Anna, new SetUserFollowRequest { Azione = 1, Id_utente = Mario });
			Store.Notifications.Last().Ref_time = DateTimeOffset.Now.AddHours(-3);
		}
		SignIn();
		Open("Home/True");
		Wait(() => Assert.Equal("3ore", Cut.FindAll(".PGNotifications").Single(n => n.TextContent.Contains("Anna Neri")).QuerySelector(".NotificationTimeSpan").TextContent));

		var home = Cut.FindComponent<Home>().Instance;
		// Null gives an empty string. In the cases below, each time is worded in the largest whole
		// unit, with the count truncated. For example, 36 hours gives 1giorno, 30.5 days is still
		// 30giorni, and a count of 1 takes the singular form.
		Assert.Equal("", home.GetNotificationTime(null));
		foreach (var (ago, text) in new[] {
			(TimeSpan.FromDays(800), "2anni"), (TimeSpan.FromDays(366.5), "1anno"), (TimeSpan.FromDays(65), "2mesi"),
			(TimeSpan.FromDays(31.5), "1mese"), (TimeSpan.FromDays(30.5), "30giorni"), (TimeSpan.FromHours(36), "1giorno"),
			(TimeSpan.FromMinutes(90), "1ora"), (TimeSpan.FromMinutes(59.5), "59minuti"), (TimeSpan.FromSeconds(90), "1minuto"),
			(TimeSpan.FromSeconds(1.5), "1secondo"), (TimeSpan.Zero, "0secondi") })
			Assert.Equal(text, home.GetNotificationTime(DateTimeOffset.Now - ago));
	}

	[Fact]
	public void Home_RedrawsTheSlotWhoseVideoStopped()
	{
		Ctx.JSInterop.Setup<int>("MustRefreshVideos").SetResult(-7); // the video in slot one stopped
		SignIn();
		Open("Home/false/hl1");
		Wait(() => Assert.NotEmpty(Cut.FindAll(".PGHighLightsC")));
		var home = Cut.FindComponent<Home>().Instance;
		// The PlayingHighlight slots are non-public, so reflection sets them. Slot 1 gets -7, the
		// value MustRefreshVideos returns, and slot 2 gets a different value.
		System.Reflection.PropertyInfo Slot(int n) => typeof(Home).GetProperty($"PlayingHighlight{n}", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		Slot(1).SetValue(home, -7d);
		Slot(2).SetValue(home, -8d);
		// After the sync, only the slot matching the returned value is redrawn with a highlight to
		// publish, and slot 2 keeps -8.
		Cut.InvokeAsync(home.PartialSyncDone).Wait();
		Assert.Contains((double?)Slot(1).GetValue(home), new double?[] { 1, 2 }); // one of Mario's to publish
		Assert.Equal(-8d, Slot(2).GetValue(home));
	}

	[Fact]
	public void Highlights_LaidOutInBlocksOfSixteen()
	{
		// Sixteen highlights are placed an hour apart going back from a fixed time, so their
		// publish order is known.
		var first = new DateTimeOffset(2026, 10, 1, 12, 0, 0, TimeSpan.Zero);
		lock (Store)
			for (int i = 0; i < 16; i++) // with Mario's two, 18 to publish
				Store.Highlights.Add(new HighlightData { Id = 100 + i, Id_user = Mario, Title = $"h{i}", Date_publish = first.AddHours(-i), Url_highlight = "Images/highlight.png", Thumbnail = "Images/highlight.png", Video_url = "" });
		// The expected captions, newest first, in the page's dd/MM - HH:mm form.
		var captions = Store.Highlights.Where(h => h.Id_user == Mario && !h.Published).OrderByDescending(h => h.Date_publish)
			.Select(h => h.Date_publish.Value.ToString("dd/MM - HH:mm")).ToList();
		SignIn();
		Open("Home/false/hl1");
		// Pair, pair, big, row of three, big, pair, pair, row of three; then the next block.
		Wait(() =>
		{
			var groups = Cut.FindAll(".PGHighLightsC, .PGHighLightsDoubleC, .PGHighLightsR");
			// Each group is written as its class name without the prefix, plus its child count.
			// The 18 highlights fill one block of 16 (2+2+1+3+1+2+2+3), and the remaining 2 start
			// the next block.
			Assert.Equal("C2 C2 DoubleC1 R3 DoubleC1 C2 C2 R3 C2", string.Join(" ", groups.Select(g => g.ClassName.Replace("PGHighLights", "") + g.Children.Length)));
			Assert.Equal(captions, groups.SelectMany(g => g.QuerySelectorAll("span")).Select(s => s.TextContent));
		});
	}

	[Fact]
	public void Wristband_TakesCodeFromAppOrMypgLink_PlainCodeAsIs()
	{
		double m = Match(Mario);
		SignIn();
		// App and mypg links yield the code after the link's path, a bare code stays as it is, and
		// a link from another host is stored whole.
		foreach (var (read, code) in new[] { ("https://app.example.com/qr/W1", "W1"), ("https://www.mypg.example/W2", "W2"), ("W3", "W3"), ("https://other.example/W4", "https://other.example/W4") })
		{
			Open($"Wristband/{m}");
			Click("SCAN QR CODE");
			Type("Code", read);
			Click(() => Cut.Find(".barcode-reader button"));
			Wait(() => Assert.Equal(code, Entry(m, Mario).Wristband_code));
			// Each scan moves the page on to CreateTeam, so the loop reopens Wristband every time.
			WaitAt($"CreateTeam/{m}");
		}
	}
}
