/*
 * Drives the signed-in home page and its notifications view end to end. Each test seeds the shared
 * Store, signs in as Mario, then clicks through the rendered markup and waits for the store or the
 * address to change. The running app also uses the store, so every direct change here takes its
 * lock. NewMatch and Invite seed matches, and Tab switches the home page's tab strip by title.
 */
using AngleSharp.Dom;
using Bunit;
using PelroNiaAPI;
using Xunit;

namespace PelroNia.Client.Tests;

/// <summary>Jobs 6 and 7: /Home and its notifications view /Home/True.</summary>
public class HomeJobTests : AppTest
{
	/// <summary>
	/// The seed users' ids. SignIn signs in as 1, Mario.
	/// </summary>
	const double Mario = 1, Luca = 2, Giulia = 3, Anna = 4;

	double NewMatch(double owner)
	{
		// A match on field 1 starting two hours from now, owned by owner. The new id comes back
		// from the store's response.
		lock (Store) return Store.CreateMatch(owner, new DoCreateMatchRequest { Id_campo = 1, Time_start = DateTimeOffset.Now.AddHours(2) }).Match.Id.Value;
	}

	double Invite(double owner, double player)
	{
		double m = NewMatch(owner);
		lock (Store) Store.InvitePlayers(owner, new InviteMatchPlayersRequest { Match_id = m, Players = new List<double> { player } });
		return m;
	}

	/// <summary>
	/// First fails the test if no tab's trimmed text starts with title.
	/// </summary>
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
		// 99 is the status the store holds once the cancel is confirmed.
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
		// Opening the view leaves every stored notification read.
		Wait(() => Assert.All(Store.Notifications, n => Assert.True(n.Is_read)));
		Settled();
		// Re-queried on every call, so each click finds the row as last rendered. Single fails on
		// zero or on two matching rows.
		IElement Row(string text) => Cut.FindAll(".PGNotifications").Single(r => r.TextContent.Contains(text));
		Assert.Contains("Luca Bianchi", Row("Invited you to the match").TextContent);
		Assert.Contains("Giulia Verdi", Row("Started to follow you").TextContent);

		Click(() => Row("Started to follow you").QuerySelector("button"));
		Wait(() => Assert.Contains(Giulia, Store.Users.Single(u => u.Id == Mario).Follows));

		Click(() => Row("Invited you to the match").QuerySelector("button"));
		WaitAt($"JoinPopup/{match}");
	}

	// The list leaves out the active match (C), so the requests it shows are about another (B):
	// its buttons act on the notification's match.
	[Fact]
	public void Notifications_AcceptAndRejectAccessRequestsAboutAnotherMatch()
	{
		// Match B gets two requests to join. The second NewMatch below is the later match, C.
		double b = NewMatch(Mario);
		lock (Store) Store.JoinMatch(Anna, new SetUserJoinMatchRequest { Match_id = b });
		lock (Store) Store.JoinMatch(Giulia, new SetUserJoinMatchRequest { Match_id = b });
		NewMatch(Mario);
		SignIn();
		Open("Home/True");
		IElement Row(string name) => Cut.FindAll(".PGNotifications").Single(r => r.TextContent.Contains(name) && r.TextContent.Contains("Asked to join your match."));
		var players = Store.Matches.Single(m => m.Id == b).Players;

		// The first button accepts, so Anna reaches 5. The second refuses, so Giulia leaves the
		// match.
		Click(() => Row("Anna Neri").QuerySelectorAll("button")[0]);
		Wait(() => Assert.Equal(5, players.Single(p => p.Id_user == Anna).Invite_status));
		Click(() => Row("Giulia Verdi").QuerySelectorAll("button")[1]);
		Wait(() => Assert.DoesNotContain(players, p => p.Id_user == Giulia)); // 9: the stand-in drops her
	}

	[Fact]
	public void SyncPopUp_AcceptsAccessRequest()
	{
		double own = NewMatch(Mario);
		lock (Store) Store.JoinMatch(Anna, new SetUserJoinMatchRequest { Match_id = own });
		NewMatch(Mario);
		SignIn();
		Wait(() => Assert.Contains("Anna Neri ha richiesto di accedere alla partita, accettare?", PopUp));
		Click("OK");
		Wait(() => Assert.Equal(5, Store.Matches.Single(m => m.Id == own).Players.Single(p => p.Id_user == Anna).Invite_status));
		// Tipo 5 is the request-to-join notification, the kind that JoinMatch leaves for the
		// owner.
		Assert.True(Store.Notifications.Single(n => n.Tipo == 5).Is_read);
	}
}
