/*
 * Runs the sign-in paths through the whole app, starting signed out, and checks where each route
 * lands. It also checks what the store's token list holds and what local storage keeps under
 * TOKENKEY. The class derives from AppTest rather than PageTest, and Calls records the server
 * paths the app requested.
 */
using Bunit;
using PelroNia.Client.Pages;
using Xunit;

namespace PelroNia.Client.Tests;

/// <summary>Jobs 1–5: the start page, /login, /register, the Facebook return address, log out.</summary>
public class SignInJobTests : AppTest
{
	[Fact]
	public void Start_SendsSignedOutToLoginHome_AndSignedInHome()
	{
		// An empty route with no token must redirect to LoginHome, while after SignIn the same
		// route goes to Home.
		Open("");
		WaitAt("LoginHome");
		Wait(() => Assert.NotEmpty(Cut.FindComponents<LoginHome>()));

		SignIn();
		Open("");
		WaitAt("Home");
	}

	[Fact]
	public void Login_RightPasswordGoesHome()
	{
		Open("login");
		Type("Email", "luca@example.com");
		Type("Password", "luca");
		Click("Login");
		WaitAt("Home");
		Wait(() => Assert.Contains("Luca", Service<Services.ConfigService>().GetUser()?.Nome));
		// Store.Tokens maps each token to a user id, and the token saved under TOKENKEY must
		// belong to the user who signed in.
		Assert.Contains(Store.Tokens, t => t.Value == 2 && LocalStorage["TOKENKEY"].Contains(t.Key));
		Assert.DoesNotContain("\"luca\"", LocalStorage["TOKENKEY"]); // no password in the browser's storage
	}

	[Fact]
	public void Login_WrongPasswordShowsServersMessage()
	{
		Open("login");
		Type("Email", "luca@example.com");
		Type("Password", "wrong");
		Click("Login"); // enabled once the page has its translations
		Wait(() => Assert.Contains("E-mail o password non corretti", PopUp));
		Assert.DoesNotContain("UL ", PopUp); // the translation key
		Assert.EndsWith("login", Nav.Uri);
		Assert.False(LocalStorage.ContainsKey("TOKENKEY"));
	}

	[Fact]
	public void Register_CreatesUserAndSignsIn()
	{
		Open("register");
		Type("Name", "Sara");
		Type("Surname", "Blu");
		Type("Email", "sara@example.com");
		Type("Password", "sara");
		Click("Registration");
		WaitAt("Home");
		var sara = Store.Users.Single(u => u.Email == "sara@example.com");
		// The new user's fields, password included, land in the store as typed.
		Assert.Equal(("Sara", "Blu", "sara"), (sara.Nome, sara.Cognome, sara.Pword));
		Assert.Contains(Store.Tokens, t => t.Value == sara.Id && LocalStorage["TOKENKEY"].Contains(t.Key));
	}

	[Fact]
	public void FacebookReturnAddress_SignsIn()
	{
		// The token arrives in the URL fragment. It is exchanged for the app's own token and is
		// also kept, JSON-quoted, under TOKENKEYFACEBOOK.
		Open("signin-facebook#access_token=fb-token-luca");
		WaitAt("home");
		Wait(() => Assert.NotEmpty(Cut.FindComponents<Home>()));
		Assert.Contains(Store.Tokens, t => t.Value == 2 && LocalStorage["TOKENKEY"].Contains(t.Key));
		Assert.Equal("\"fb-token-luca\"", LocalStorage["TOKENKEYFACEBOOK"]);
	}

	[Fact]
	public void FacebookReturnAddress_UnknownTokenShowsErrorAndStays()
	{
		Open("signin-facebook#access_token=fb-token-nobody");
		Wait(() => Assert.Contains("Impossibile autenticarsi con Facebook!", PopUp));
		Thread.Sleep(500); // the callback's pause
		Assert.DoesNotContain(Nav.History, h => h.Uri.EndsWith("/home"));
		// For an unknown token the exchange endpoint is called twice, and the app never reaches
		// home.
		Assert.Equal(2, Calls.Count(c => c == "/user/getfacebookjwt"));
	}

	[Fact]
	public void ProfileLogOut_RemovesTokenAndGoesToLoginHome()
	{
		SignIn();
		Open("Profile");
		Click("LogOut");
		WaitAt("LoginHome");
		// Logging out must remove the stored token before LoginHome renders.
		Assert.False(LocalStorage.ContainsKey("TOKENKEY"));
		Wait(() => Assert.NotEmpty(Cut.FindComponents<LoginHome>()));
	}
}
