using Bunit;
using PelroNia.Client.Services;
using PelroNia.Client.Services.Interfaces;
using PelroNiaAPI;
using Xunit;

namespace PelroNia.Client.Tests;

/// <summary>The rules the jobs rest on: BackService.BackOf, ModalService's pop-up limit, PGPage's re-login.</summary>
public class RuleTests : AppTest
{
	[Fact]
	public async Task BackOf_FollowsPageRules_ButIntentStackFirst()
	{
		SignIn(); // Mario, id 1
		var back = Service<IBackService>();
		var config = Service<ConfigService>();
		async Task Back(string from, string to) => Assert.Equal(to, await back.BackOf(from));

		config.SetCurrentMatch(new Match { Id = 7, Id_owner = 1, Status = 2 }); // own match on the field
		await Back("GameProgress/7", "createteam/7");
		await Back("wristband/7", "createteam/7");
		await Back("gameprogresspending", "gameprogress/7");
		config.SetCurrentMatch(new Match { Id = 7, Id_owner = 1, Status = 11 }); // recording
		await Back("gameprogress/7", "home");
		config.SetCurrentMatch(new Match { Id = 7, Id_owner = 2, Status = 1 }); // someone else's
		await Back("gameprogress/7", "home");
		await Back("Wristband/7", "joinpopup/7");
		config.SetCurrentMatch(null);
		await Back("wristband", "Home");
		await Back("gameprogresspending", "home");
		await Back("creatematch", "home");
		await Back("creatematch/true", "creatematch/False");
		await Back("CreateMatch/false", "home");
		await Back("createteam/3", "home");
		await Back("login", "LoginHome");
		await Back("qr/ABC", "Home");
		Assert.Empty(Ctx.JSInterop.Invocations["goBack"]);
		await Back("counter", ""); // no rule: the browser's history
		Assert.Single(Ctx.JSInterop.Invocations["goBack"]);

		back.SetNavigationIntent("joinmatch");
		back.SetNavigationIntent("creatematch/True");
		await Back("login", "creatematch/True");
		await Back("login", "joinmatch");
		await Back("login", "LoginHome");
		back.SetNavigationIntent("joinmatch");
		back.ClearIntent();
		await Back("qr/ABC", "Home");
	}

	[Fact]
	public void ModalService_DropsPlainMessageWhileOneIsOpen()
	{
		Open("LoginHome");
		var modal = Service<ModalService>();
		void Show(string text, Action ok = null) => Cut.InvokeAsync(() => modal.ShowPopUp("Title", text, ok)).Wait();

		Show("first");
		Wait(() => Assert.Contains("first", PopUp));
		Show("second");
		Assert.Contains("first", PopUp);
		bool ran = false;
		Show("third", () => ran = true); // a dialog with an action always shows
		Wait(() => Assert.Contains("third", PopUp));
		Show("TypeError: Failed to fetch", () => { }); // never shown
		Click("OK");
		Assert.True(ran);
		Wait(() => Assert.Contains("first", PopUp));
		Show("fourth"); // the button press reopened the way
		Wait(() => Assert.Contains("fourth", PopUp));
		Cut.InvokeAsync(modal.ClosePopUp).Wait(); // so does a close without a button
		Wait(() => Assert.Contains("first", PopUp));
		Show("fifth");
		Wait(() => Assert.Contains("fifth", PopUp));

		Show("sixth", () => modal.ShowPopUp("Title", "seventh")); // OK answers sixth and shows seventh
		Click("OK");
		Wait(() => Assert.Contains("seventh", PopUp));
		Click("OK");
		Wait(() => Assert.Contains("fifth", PopUp));
	}

	[Fact]
	public void SyncLoop_StoppedAndStartedAgain_PollsAlone()
	{
		SignIn();
		var sync = Service<SyncService>();
		var page = Cut.FindComponent<Pages.Home>().Instance;
		int Polls() => Calls.Count(c => c == "/api/GetUserNotificationsCount");
		void Restart() { sync.StopLoop(); _ = Cut.InvokeAsync(() => sync.StartLoop(page)); }

		Restart(); // a loop, polling once every ten seconds
		Thread.Sleep(1000);
		Restart(); // while that loop waits
		Thread.Sleep(1000);
		int polls = Polls();
		Cut.WaitForAssertion(() => Assert.Equal(polls + 1, Polls()), TimeSpan.FromSeconds(15)); // ten seconds on
		Thread.Sleep(1000);
		Assert.Equal(polls + 1, Polls()); // the second loop's alone, not the first one's too
	}

	[Fact]
	public void ForgottenToken_ReLogsInOnceAndRetries()
	{
		SignIn();
		string old = LocalStorage["TOKENKEY"];
		AnnaFollowsMarioAndServerForgetsTokens(); // calls now get 401
		Open("Home/True");
		Wait(() => Assert.Contains(Cut.FindAll(".PGNotifications"), n => n.TextContent.Contains("Anna Neri"))); // the retried call's answer
		Assert.Single(Store.Tokens);
		Assert.NotEqual(old, LocalStorage["TOKENKEY"]);
		Assert.DoesNotContain("Error", PopUp ?? ""); // no error pop-up
	}

	[Fact]
	public void ForgottenToken_RefusedReLoginShowsMessageAndStops()
	{
		SignIn();
		AnnaFollowsMarioAndServerForgetsTokens();
		lock (Store) Store.Users.Single(u => u.Id == 1).Pword = "changed";
		Open("Home/True");
		Wait(() => Assert.Contains("E-mail o password non corretti", PopUp));
		Settled();
		Assert.Equal(2, Calls.Count(c => c == "/api/DoLogin")); // the sign-in and one re-login
		Assert.Empty(Store.Tokens);
		Assert.DoesNotContain("Anna Neri", Cut.Markup);
		Assert.False(Store.Notifications.Last().Is_read);
	}

	[Fact]
	public void ForgottenToken_AfterReload_SignsInAnew()
	{
		LocalStorage["TOKENKEY"] = "{\"Token\":\"forgotten\",\"User\":\"mario@example.com\",\"Id\":1}"; // an earlier visit's sign-in
		Open("Home");
		WaitAt("LoginHome");
		Assert.False(LocalStorage.ContainsKey("TOKENKEY"));
		Assert.DoesNotContain("/api/DoLogin", Calls); // no password to sign in again with
	}

	[Fact]
	public void TokenStillKnown_AfterReload_StaysSignedIn()
	{
		string token;
		lock (Store) token = Store.Login(new DoLoginRequest { Email = "mario@example.com", Pword = "mario" }).User.Token;
		LocalStorage["TOKENKEY"] = $"{{\"Token\":\"{token}\",\"User\":\"mario@example.com\",\"Id\":1}}"; // an earlier visit's sign-in
		Open("Home");
		Wait(() => Assert.Contains(Cut.FindAll("button"), b => b.TextContent == "Crea una nuova partita"));
		Assert.True(LocalStorage.ContainsKey("TOKENKEY"));
	}

	void AnnaFollowsMarioAndServerForgetsTokens()
	{
		lock (Store)
		{
			Store.SetFollow(4, new SetUserFollowRequest { Azione = 1, Id_utente = 1 });
			Store.Tokens.Clear();
		}
	}
}
