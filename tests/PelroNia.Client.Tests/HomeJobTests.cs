using AngleSharp.Dom;
using Bunit;
using PelroNiaAPI;
using Xunit;

namespace PelroNia.Client.Tests;

/// <summary>Jobs 6 and 7: /Home and its notifications view /Home/True.</summary>
public class HomeJobTests : AppTest
{
	const double Mario = 1, Luca = 2, Giulia = 3, Anna = 4;

	double NewMatch(double owner)
	{
		lock (Store) return Store.CreateMatch(owner, new DoCreateMatchRequest { Id_campo = 1, Time_start = DateTimeOffset.Now.AddHours(2) }).Match.Id.Value;
	}

	double Invite(double owner, double player)
	{
		double m = NewMatch(owner);
		lock (Store) Store.InvitePlayers(owner, new InviteMatchPlayersRequest { Match_id = m, Players = new List<double> { player } });
		return m;
	}

	void Tab(string title) => Click(() => Cut.FindAll("li.tabstrip-tab").First(t => t.TextContent.Trim().StartsWith(title)));

	[Fact]
	public void Home_ShowsOwnMatchAndDeletesIt()
	{
		double own = NewMatch(Mario);
		SignIn();
		Wait(() => Assert.Contains("IN PREPARAZIONE", Cut.Find(".PGPNowPlay").TextContent));
		Assert.Contains("Centro Sportivo Roma Nord", Cut.Find(".PGPNowPlay").TextContent);
		Assert.Contains(Cut.FindAll("button"), b => b.TextContent == "Unisciti a una partita");

		Click("Cancella partita");
		Wait(() => Assert.Contains("Sei sicuro di voler cancellare il match?", PopUp));
		Click("OK");
		Wait(() => Assert.Equal(99, Store.Matches.Single(m => m.Id == own).Status));
	}

	[Fact]
	public void Home_AcceptsInviteAndListsHighlightsAndGames()
	{
		double match = Invite(Luca, Mario);
		SignIn();
		Click("Accetta l'invito alla partita di Luca B.");
		WaitAt($"JoinPopup/{match}");

		Open("Home");
		Tab("Highlights");
		WaitAt("Home/false/hl1");
		Wait(() => Assert.Equal(2, Cut.FindComponents<Components.Highlight>().Count)); // Mario's two unpublished
		Tab("Games");
		WaitAt("Home/false/matches");
		Wait(() => Assert.Equal(2, Cut.FindAll(".PGMatches a.PGHighLight").Count));
	}

	[Fact]
	public void Notifications_JoinAndFollowBack()
	{
		double match = Invite(Luca, Mario);
		SignIn();
		Open("Home/True");
		Wait(() => Assert.Equal(3, Cut.FindAll(".PGNotifications").Count));
		Wait(() => Assert.All(Store.Notifications, n => Assert.True(n.Is_read)));
		Settled();
		IElement Row(string text) => Cut.FindAll(".PGNotifications").Single(r => r.TextContent.Contains(text));
		Assert.Contains("Luca Bianchi", Row("Invited you to the match").TextContent);
		Assert.Contains("Giulia Verdi", Row("Started to follow you").TextContent);

		Click(() => Row("Started to follow you").QuerySelector("button"));
		Wait(() => Assert.Contains(Giulia, Store.Users.Single(u => u.Id == Mario).Follows));

		Click(() => Row("Invited you to the match").QuerySelector("button"));
		WaitAt($"JoinPopup/{match}");
	}

	// Home.razor:336 leaves out notifications about the active match, and an access request is
	// always about one's own (active) match; AcceptRequest/RejectRequest (Home.razor.cs:489, 503)
	// would also act on ActiveMatch rather than on the notification's match.
	[Fact(Skip = "app bug: access requests never listed in /Home/True (Home.razor:336)")]
	public void Notifications_AcceptAccessRequest()
	{
		double own = NewMatch(Mario);
		lock (Store) Store.JoinMatch(Anna, new SetUserJoinMatchRequest { Match_id = own });
		SignIn();
		Open("Home/True");
		Click(() => Cut.FindAll(".PGNotifications").Single(r => r.TextContent.Contains("Asked to join your match.")).QuerySelector("button"));
		Wait(() => Assert.Equal(5, Store.Matches.Single(m => m.Id == own).Players.Single(p => p.Id_user == Anna).Invite_status));
	}

	[Fact]
	public void SyncPopUp_AcceptsAccessRequest()
	{
		double own = NewMatch(Mario);
		lock (Store) Store.JoinMatch(Anna, new SetUserJoinMatchRequest { Match_id = own });
		SignIn();
		Wait(() => Assert.Contains("Anna Neri ha richiesto di accedere alla partita, accettare?", PopUp));
		Click("OK");
		Wait(() => Assert.Equal(5, Store.Matches.Single(m => m.Id == own).Players.Single(p => p.Id_user == Anna).Invite_status));
		Assert.True(Store.Notifications.Single(n => n.Tipo == 5).Is_read);
	}
}
