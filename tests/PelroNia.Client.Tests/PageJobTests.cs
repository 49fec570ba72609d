/*
 * Drives whole pages through bUnit. Most tests sign in, open a route and poll with Wait until the
 * render or the test store shows the expected result. Input goes through the shared Type, Click
 * and ClickPopUp helpers. Results are read back from both the markup and Store, so a test proves
 * that a page's calls changed the data and not only the screen. JavaScript answers are set up on
 * Ctx.JSInterop before the page renders, because pages ask for them while loading.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using PelroNia.Client.Pages;
using Xunit;

namespace PelroNia.Client.Tests;

/// <summary>Jobs 16–20: friends, profile, GPS help, back button, offline banner, demo pages.</summary>
public class PageJobTests : PageTest
{
	[Fact]
	public void AddFriends_SearchesAndFollows()
	{
		SignIn();
		Open("AddFriends");
		// Four result rows appear before any search, and the typed prefix must narrow them to
		// exactly one.
		Wait(() => Assert.Equal(4, Cut.FindAll(".PGNotifications").Count));
		Type("Find your friends", "Giu");
		Wait(() => Assert.Equal("Giulia Verdi", Cut.FindAll(".PGNotifications strong").Single().TextContent));
		Click("Follow");
		// The follow is checked in the store itself. The next line checks the notification that it
		// must create for the followed user, sent from the follower.
		Wait(() => Assert.Contains(Giulia, Store.Users.Single(u => u.Id == Mario).Follows));
		Assert.Contains(Store.Notifications, n => n.Id_user == Giulia && n.Tipo == 4 && n.Id_from == Mario);
		Wait(() => Assert.Equal("Following", Cut.Find(".PGNotifications button").TextContent));
	}

	[Fact]
	public async Task Profile_ShowsUser_VersionTogglesUserAgent()
	{
		// This is set up before rendering so that GetUserAgent returns a known string.
		// button.AppVersion toggles a span that shows it: the span is absent at first and gone
		// again after a second click.
		Ctx.JSInterop.Setup<string>("GetUserAgent").SetResult("TestBrowser/1.0");
		SignIn();
		Open("Profile");
		Wait(() => Assert.Equal("Mario Rossi", Cut.Find(".PGProfileTitle").TextContent.Trim()));
		Assert.Equal("Images/avatar.png", Cut.Find("img.PGProfile").GetAttribute("src"));
		Assert.Empty(Cut.FindAll(".UserAgentSpan"));
		Click(() => Cut.Find("button.AppVersion"));
		Wait(() => Assert.Equal("TestBrowser/1.0", Cut.Find(".UserAgentSpan").TextContent));
		Click(() => Cut.Find("button.AppVersion"));
		Wait(() => Assert.Empty(Cut.FindAll(".UserAgentSpan")));
		await Reload(); // signed in by the token that local storage kept, no password
		Open("Profile");
		Wait(() => Assert.Equal("Mario Rossi", Cut.Find(".PGProfileTitle").TextContent.Trim()));
	}

	[Fact]
	public void GpsPopUp_HowTo_OpensGuides()
	{
		// The isiOS answer is fixed to true before the page loads. The test then expects
		// CreateMatch's GPS pop-up and the guide it leads to.
		Ctx.JSInterop.Setup<bool>("isiOS").SetResult(true);
		SignIn();
		Open("CreateMatch");
		Wait(() => Assert.Contains("Concedere l'utilizzo delle coordinate GPS", PopUp));
		ClickPopUp("Come fare"); // the pop-up's cancel action
		WaitAt("GuidaGPS");
		// The fourth image, index 3, is checked by its relative path. Once the guide is open, no
		// pop-up may remain.
		Wait(() => Assert.Equal("../Images/guida_gps_4.jpg", Cut.FindAll(".GPSImages img")[3].GetAttribute("src")));
		Assert.Null(PopUp);

		// GuidaGPSA is opened directly to check its own header and first image.
		Open("GuidaGPSA");
		Wait(() => Assert.Contains("dopo aver abilitato la localizzazione", Cut.Find(".PGPageHeaderBrand").TextContent));
		Assert.Equal("../Images/guidagpsa1.jpg", Cut.Find(".GPSImages img").GetAttribute("src"));
	}

	[Fact]
	public void BackButton_FollowsPageRules_UnlessPageTakesIt()
	{
		// The match belongs to the signed-in user, and its id builds the routes below.
		double m = Match(Mario);
		SignIn();
		Open($"GameProgress/{m}");
		Wait(() => Assert.NotEmpty(Cut.FindComponents<GameProgress>()));
		Settled(); // its first sync over, or its end would reach CreateTeam and clear the search
		Click(() => Cut.Find("#PGBackButton"));
		WaitAt($"createteam/{m}"); // the owner of a match not yet recording
		Wait(() => Assert.Equal(4, Cut.FindAll(".CreateTeamBlackName").Count)); // loaded
		Cut.Find(".PGSearchSpan").FocusIn();
		Type("Add a name of your friend", "Giu");
		// A press focuses the button, then clicks it: one GoBack, CreateTeam's own, empties the search.
		if (Cut.Find("#PGBackButton").HasAttribute("blazor:onfocus"))
			Cut.Find("#PGBackButton").Focus();
		Click(() => Cut.Find("#PGBackButton"));
		// An emptied search with the URL unchanged shows that CreateTeam handled the press itself
		// instead of navigating.
		Wait(() => Assert.Equal("", Cut.Find("input[placeholder='Add a name of your friend']").GetAttribute("value")));
		Assert.EndsWith($"createteam/{m}", Nav.Uri);
		// A second press, with the search already empty, leaves CreateTeam for home.
		Click(() => Cut.Find("#PGBackButton"));
		WaitAt("home");

		Open("GuidaGPS"); // no rule: the browser's history alone
		Click(() => Cut.Find("#PGBackButton"));
		// Without a page rule, the button calls the goBack function exactly once. Since that call
		// is faked, the URL stays put.
		Wait(() => Assert.Single(Ctx.JSInterop.Invocations["goBack"]));
		Assert.EndsWith("GuidaGPS", Nav.Uri);
	}

	[Fact]
	public void OfflineBanner_Shows_AndCallsWaitTillOnline()
	{
		SignIn();
		Open("AddFriends");
		Wait(() => Assert.Equal(4, Cut.FindAll(".PGNotifications").Count));
		// The page as the browser's connection script holds it.
		var page = (DotNetObjectReference<PGPage>)Ctx.JSInterop.Invocations["Connection.Initialize"].Last().Arguments[0];
		// Runs the page's handler on the renderer's dispatcher, as the script would, and blocks
		// until it returns so the next line sees the new state.
		void Online(bool online) => Cut.InvokeAsync(() => page.Value.OnConnectionStatusChanged(online)).Wait();

		Online(false);
		Wait(() => Assert.Equal("Off Line", Cut.Find(".PGOffline").TextContent));
		// A follow made while offline must not reach the store, even after the connection returns.
		Click("Follow"); // Anna
		Online(true);
		Wait(() => Assert.Empty(Cut.FindAll(".PGOffline")));
		Assert.DoesNotContain(Anna, Store.Users.Single(u => u.Id == Mario).Follows);
	}

	[Fact]
	public void Counter_Increments_ModelRenders()
	{
		SignIn();
		Open("counter");
		// Two clicks must read two, so each click adds exactly one.
		Click("Click me");
		Click("Click me");
		Wait(() => Assert.Equal("Current count: 2", Cut.Find(".PGMain p").TextContent));
		Open("Model");
		Wait(() => Assert.Equal("Model", Cut.Find(".PGMain h3").TextContent));
	}

	[Fact]
	public void Index_TestComponentBindsBothWays()
	{
		// Index is rendered on its own inside CascadingAuthenticationState rather than by route,
		// so no sign-in is needed.
		var index = Ctx.Render<CascadingAuthenticationState>(p => p.AddChildContent<Pages.Index>());
		void Input(int box, string text) => index.FindAll("input")[box].Input(text); // 0, 1 TestComponent's; 2 the page's
		// Checks the heading, the component's h3 and every input together. A value typed in any
		// box must therefore reach the page and every other box.
		void Shows(string text) => index.WaitForAssertion(() =>
		{
			Assert.Equal("Hello, world! " + text, index.Find("h1").TextContent);
			Assert.Equal("TestComponent " + text, index.Find("h3").TextContent);
			Assert.All(index.FindAll("input"), i => Assert.Equal(text, i.GetAttribute("value")));
		}, Timeout);

		// Typing in the first box, then the page's, then the second checks the binding in each
		// direction, each step overwriting the previous value.
		Input(0, "uno");
		Shows("uno");
		Input(2, "due");
		Shows("due");
		Input(1, "tre");
		Shows("tre");
	}
}
