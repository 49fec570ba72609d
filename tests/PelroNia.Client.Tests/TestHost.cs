// Shared test host: a fresh server stand-in per test, the app's services as Program.cs registers
// them, the real App router at a URL, and sign-in through PGPage.UserLogin.
using System.Collections.Concurrent;
using Blazored.LocalStorage;
using Bunit;
using Bunit.TestDoubles;
using Majorsoft.Blazor.Components.Common.JsInterop.Geo;
using Majorsoft.Blazor.Components.Maps.Google;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.JSInterop.Infrastructure;
using PelroNia.Client.Auth;
using PelroNia.Client.Pages;
using PelroNia.Client.Services;
using PelroNia.Client.Services.Interfaces;
using PelroNiaServer;
using Telerik.Blazor;
using Xunit;

// PelroNiaAPI.Client.DefaultBaseUrl is static: one server (and test) at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelroNia.Client.Tests;

public abstract class AppTest : IAsyncLifetime
{
	protected WebApplication Server;
	protected Store Store;
	protected string Url;
	protected BunitContext Ctx = new();
	protected BunitNavigationManager Nav => Ctx.Services.GetRequiredService<BunitNavigationManager>();
	protected IRenderedComponent<PelroNia.Client.App> Cut;
	protected readonly ConcurrentDictionary<string, string> LocalStorage = new();
	/// <summary>Paths of the requests the server received, in order.</summary>
	protected readonly ConcurrentQueue<string> Calls = new();
	protected static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

	/// <summary>
	/// PGPage.OnInitializedAsync starts the sync loop on a thread-pool task; off the renderer's
	/// dispatcher its StateHasChanged throws, and the async-void lambda would end the test run.
	/// The browser has one thread and never sees this; here the stray loop just stops.
	/// </summary>
	static AppTest() => System.Runtime.ExceptionServices.ExceptionHandling.SetUnhandledExceptionHandler(
		e => e is InvalidOperationException && e.Message.Contains("not associated with the Dispatcher"));

	public async Task InitializeAsync()
	{
		Server = PelroNiaServer.Server.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
		Server.Use((c, next) => { Calls.Enqueue(c.Request.Path); return next(c); });
		await Server.StartAsync();
		Url = Server.Urls.First().TrimEnd('/') + "/";
		Store = Server.Services.GetRequiredService<Store>();
		PelroNiaAPI.Client.DefaultBaseUrl = Url;
		StartApp();
	}

	/// <summary>A page reload: the app starts afresh over the same server and local storage.</summary>
	protected async Task Reload()
	{
		Service<SyncService>().StopLoop();
		await Ctx.DisposeAsync();
		Ctx = new();
		Cut = null;
		StartApp();
	}

	void StartApp()
	{
		Ctx.JSInterop.Mode = JSRuntimeMode.Loose;
		// The browser's localStorage, as Blazored.LocalStorage calls it.
		Ctx.JSInterop.AddInvocationHandler(new Js<IJSVoidResult>("localStorage.setItem", i => { LocalStorage[(string)i.Arguments[0]] = (string)i.Arguments[1]; return null; }));
		Ctx.JSInterop.AddInvocationHandler(new Js<IJSVoidResult>("localStorage.removeItem", i => { LocalStorage.TryRemove((string)i.Arguments[0], out _); return null; }));
		Ctx.JSInterop.AddInvocationHandler(new Js<string>("localStorage.getItem", i => LocalStorage.GetValueOrDefault((string)i.Arguments[0])));

		var s = Ctx.Services;
		s.AddScoped(sp => new HttpClient { BaseAddress = new Uri(Url) });
		s.AddBlazoredLocalStorage();
		s.AddTelerikBlazor();
		s.AddScoped<GoogleMapService>();
		s.AddScoped<GeolocationService>();
		s.RemoveAll<IAuthorizationService>(); // bUnit's placeholder would win over TryAdd
		s.AddAuthorizationCore();
		s.AddScoped<CustomAuthStateProvider>();
		s.AddScoped<AuthenticationStateProvider>(p => p.GetRequiredService<CustomAuthStateProvider>());
		s.AddScoped<ILoginService>(p => p.GetRequiredService<CustomAuthStateProvider>());
		s.AddOptions();
		s.AddSingleton<ModalService>();
		s.AddScoped<ConfigService>();
		s.AddScoped<SyncService>();
		s.AddScoped<IBackService, BackService>();
	}

	public async Task DisposeAsync()
	{
		Ctx.Services.GetService<SyncService>()?.StopLoop();
		await Ctx.DisposeAsync();
		await Server.StopAsync();
		await Server.DisposeAsync();
	}

	protected T Service<T>() => Ctx.Services.GetRequiredService<T>();

	/// <summary>Opens path (no leading slash) in the app's real App router and MainLayout.</summary>
	protected IRenderedComponent<PelroNia.Client.App> Open(string path)
	{
		if (Cut == null)
		{
			Nav.NavigateTo(Url + path); // moves the fake NavigationManager's base to the server
			Cut = Ctx.Render<PelroNia.Client.App>();
		}
		else
			Nav.NavigateTo("/" + path);
		return Cut;
	}

	/// <summary>Signs a seed user in through PGPage.UserLogin on the rendered LoginHome, as Login does.</summary>
	protected void SignIn(string user = "mario")
	{
		Open("LoginHome");
		Wait(() => Assert.NotEmpty(Cut.FindComponents<LoginHome>()));
		var page = Cut.FindComponent<LoginHome>().Instance;
		Cut.InvokeAsync(() => page.UserLogin(new PelroNiaAPI.DoLoginRequest { Email = user + "@example.com", Pword = user })).Wait();
		WaitAt("Home");
		Wait(() => Assert.NotNull(Service<SyncService>().GetNotifications())); // Home's first sync
		Settled();
	}

	/// <summary>Waits until the page shows no busy spinner.</summary>
	protected void Settled() => Wait(() => Assert.Empty(Cut.FindAll(".spinner")));

	protected double UserId(string user) => Store.Users.Single(u => u.Email == user + "@example.com").Id;

	protected void Wait(Action assertion) => Cut.WaitForAssertion(assertion, Timeout);

	protected void WaitAt(string path) => Wait(() => Assert.Equal(Url + path, Nav.Uri, ignoreCase: true));

	/// <summary>Types into the text box with the given placeholder.</summary>
	protected void Type(string placeholder, string value) => Wait(() => Cut.Find($"input[placeholder='{placeholder}']").Input(value));

	/// <summary>Clicks the first button whose trimmed text is text, once it is there.</summary>
	protected void Click(string text) => Click(() => Cut.FindAll("button").First(b => b.TextContent.Trim() == text));

	/// <summary>Clicks the element once it is enabled, finding it again if a render replaced it.</summary>
	protected void Click(Func<AngleSharp.Dom.IElement> find) => Wait(() =>
	{
		var e = find();
		Assert.False(e.HasAttribute("disabled"), "disabled"); // e.g. while the page loads
		e.Click();
	});

	/// <summary>Text of the open pop-up window (PopUpComponent in MainLayout), or null.</summary>
	protected string PopUp => Cut.FindAll(".PGPopUp .window-content").FirstOrDefault()?.TextContent;

	/// <summary>Plays a browser script: answers each call to identifier with f(call).</summary>
	protected sealed class Js<T> : JSRuntimeInvocationHandlerBase<T>
	{
		private readonly Func<JSRuntimeInvocation, T> f;
		public Js(string identifier, Func<JSRuntimeInvocation, T> f) : base(i => i.Identifier == identifier, false) => this.f = f;
		protected override Task<T> HandleAsync(JSRuntimeInvocation invocation) => Task.FromResult(f(invocation));
	}
}
