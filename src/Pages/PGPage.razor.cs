/*
 * Base page for the app's Blazor pages. On initialization it obtains the API client and registers
 * with a JavaScript connection monitor. For pages other than the sign-in and registration ones, it
 * also loads configuration and starts the sync loop, then records the logged user's id.
 * ExecuteServiceAsync wraps API calls with an offline check, a busy flag, one retry, re-login on a
 * 401 and error pop-ups through PopError, which pauses the sync loop while a pop-up is open.
 * ReLogin, UserLogin and FacebookLogin restore a session from stored login data, and GetLocation
 * reads the browser position.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Net.Http.Json;

using BrowserInterop;
using BrowserInterop.Extensions;
using BrowserInterop.Geolocation;

using Blazored.LocalStorage;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;

using Microsoft.JSInterop;
using Telerik.Blazor.Components;
using System.Net;
using PelroNia.Client.Services;
using PelroNia.Client.Services.Interfaces;
using PelroNia.Client.Model;

namespace PelroNia.Client.Pages
{
	public class PGPage : ComponentBase, IDisposable
	{
		[Inject]
		public ILocalStorageService _localStorage { get; set; }
		[Inject]
		public ModalService ModalService { get; set; }
		[Inject]
		public IJSRuntime jsRuntime { get; set; }
		[Inject]
		public SyncService _sync { get; set; }
		[Inject] 
		public PelroNia.Client.Auth.ILoginService LoginService { get; set; }
		[Inject]
		public NavigationManager NavManager { get; set; }
		[Inject]
		public ConfigService ConfigService { get; set; }
		[Inject]
		public IBackService BackService { get; set; }

		public bool GeolocationActive = false;

		public PelroNiaAPI.Client? Client { get; private set; }

		/// <summary>
		/// Backing field for IsBusy; derived pages can set it without forcing a render.
		/// </summary>
		protected bool _isBusy { get; set; } = false;
		/// <summary>
		/// Each assignment calls StateHasChanged, so every change of the flag re-renders the page,
		/// even when the value is the same.
		/// </summary>
		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}
			set
			{
				_isBusy = value;
				StateHasChanged();
			}
		}

		protected bool isUpdating = false;

		public BrowserInterop.Geolocation.WindowNavigatorGeolocation geolocation;
		/// <summary>
		/// Stays null until GetLocation succeeds, and a later failed read leaves the previous
		/// position in place.
		/// </summary>
		public BrowserInterop.Geolocation.GeolocationPosition? geolocationPosition;

		public static double RomeGpsLat = 41.9027835;
		public static double RomeGpsLong = 12.4963655;
		/// <summary>
		/// Fallback coordinates start from the static defaults and can be changed per page
		/// instance.
		/// </summary>
		public double NoGpsLat { get; set; } = RomeGpsLat;
		public double NoGpsLong { get; set; } = RomeGpsLong;
		
		public string GoogleMapsApiKey = "YOUR_GOOGLE_MAPS_API_KEY";

		/// <summary>
		/// Id of the logged user, filled by OnInitializedAsync from the stored user or by ReLogin
		/// from the login data.
		/// </summary>
		public double? UserLogged { get; set; }
		/// <summary>
		/// Keeps error pop-ups to one at a time: cleared when one opens, set again when it is
		/// closed.
		/// </summary>
		private bool ShowPopUp = true;		
		/// <summary>
		/// Ticks taken at initialization, used only to tell pages apart in Log output.
		/// </summary>
		private long pageid;
		/// <summary>
		/// Kept so Dispose can release it; JavaScript calls OnConnectionStatusChanged through this
		/// reference.
		/// </summary>
		private DotNetObjectReference<PGPage>? connectionRef;

		
		protected override async Task OnInitializedAsync()
		{
			await base.OnInitializedAsync();

			// Reassigned on every initialization, including runs started through InitPageAsync.
			pageid = System.DateTime.Now.Ticks;

			Client = await LoginService.GetClient();

			connectionRef = DotNetObjectReference.Create(this);
			await jsRuntime.InvokeVoidAsync("Connection.Initialize", connectionRef);

			//
			// Logged User
			//
			if(	GetType() != typeof(Register) &&
				GetType() != typeof(LoginHome) &&
				GetType() != typeof(Login) &&
				GetType() != typeof(Facebook))
			{
				// Configuration is loaded lazily, only when no earlier page has loaded it.
				if (ConfigService.Configuration == null)
				{
					await ConfigService.Init();
				}

				// The page is registered and the selector set before the loop starts, so the loop
				// sees this page from its first pass.
				_sync.Register(this);
				_sync.SetFunctionSelector(0);

				// do not await !!
				Task T = new Task(async () =>
				{
					await _sync.StartLoop(this);
				});
				// Starting the task without awaiting it lets initialization finish and the page
				// render while the loop keeps running.
				T.Start();
			}

			// Filled only when still unset, so an id already set by ReLogin is kept.
			if (UserLogged == null)
			{
				var user = ConfigService.GetUser();
				if (user != null)
					UserLogged = user.Id;
			}
		}

		/// <summary>
		/// Tells the JavaScript side to stop and frees the reference, so the script can no longer
		/// call back into this page.
		/// </summary>
		public void Dispose()
		{
			jsRuntime.InvokeVoidAsync("Connection.Dispose");
			connectionRef?.Dispose();
		}

		//
		// Execution Service Management
		//
		public async Task<T?> ExecuteServiceAsync<T>(
			Func<Task<T>> ActionService,
			Func<T, Task>? PostActionService = null,
			bool Spinner = true,
			bool ShowError = true,
			bool cache = false,
			bool skipLoading = false,
			bool globalLoading = true,
			bool ignoreLoading = false)
				where T : class
		{
			//
			// Offline
			//
			if (ConfigService.IsOffline)
			{
				// Returns before touching the busy flag or calling the action.
				Log("Offline, ExecuteServiceAsync cancelled.");
				return null;
			}


			//
			// Service Execution
			//
			if (Spinner && !skipLoading && globalLoading)
				IsBusy = true;

			try
			{
				T? result = null;

				try
				{
					// A 401 ApiException triggers ReLogin and one retry; other exceptions get one
					// plain retry. Neither applies when T is DoLoginResponse, so a failing login
					// call is never re-logged in recursively. Example: a network error on the
					// first call followed by success on the retry returns the result with no
					// pop-up.
					result = await ActionService();
				}
				catch (PelroNiaAPI.ApiException e)
				{
					if(typeof(T) != typeof(PelroNiaAPI.DoLoginResponse) &&
						e.StatusCode == (int)HttpStatusCode.Unauthorized)
					{
						await ReLogin(true);

						// Re Invoke the service
						try
						{
							result = await ActionService();
						}
						catch (Exception)
						{
							PopError("Error", null, ShowError);
						}
					}
					else
					{
						PopError(e.Message, e.StatusCode, ShowError);
					}
				}
				catch (Exception e)
				{
					Log("EX ExecuteServiceAsync");
					
					if (typeof(T) != typeof(PelroNiaAPI.DoLoginResponse))
					{
						// Re Invoke the service
						try
						{
							result = await ActionService();
						}
						catch (Exception)
						{
							PopError("Error", null, ShowError);
						}
					}
					else
					{
						PopError(e.Message, null, ShowError);		
					}
				}

				// The busy flag is cleared once the call and any retry are over, before the post
				// action starts.
				IsBusy = false;

				//
				// Post Action Service
				//
				try
				{
					// The post action gets the result even when it is null after failed attempts.
					// Its task is discarded, so this method can return before it finishes, and
					// only exceptions thrown before its first await reach the catch below.
					if (PostActionService != null)
						_ = PostActionService(result);
				}
				catch (Exception e)
				{
					PopError(e.Message, null, ShowError);
				}

				IsBusy = false;

				return result;
			}
			catch (PelroNiaAPI.ApiException e)
			{
				// No pop-up is shown when Client.NullAuth() returns true.
				if (!Client.NullAuth())
					PopError(e.Message, e.StatusCode, ShowError);
			}
			catch (Exception e)
			{
				PopError(e.Message, null, ShowError);
			}
			finally
			{
				IsBusy = false;
			}

			// Reached only when an exception escaped the inner handlers.
			IsBusy = false;
			return null;
		}

		protected async Task ReLogin(bool tokenRefused = false)
		{
			// Tries in order: stored email and password, then a Facebook token, then the fallback
			// in the comment below.
			PelroNia.Client.Auth.LoginInfo? loginInfo = await LoginService.GetLogin();
			if (loginInfo == null || loginInfo.Id == null)
			{
				// Without a stored id the user goes to LoginHome, except on the sign-in pages
				// themselves, so those pages do not redirect to themselves.
				Log("NavigateTo Login");
				if(	GetType() != typeof(Register) &&
					GetType() != typeof(LoginHome) &&
					GetType() != typeof(Login) &&
					GetType() != typeof(Facebook))
				NavManager.NavigateTo("/LoginHome");
				return;
			}
			else
				UserLogged = loginInfo.Id;

			//
			// Local Login
			//
			PelroNiaAPI.DoLoginRequest? login = loginInfo.GetLoginRequest();
			// Logs in with email and password but without navigating, so the user stays on the
			// current page.
			if (login != null)
			{
				if (!string.IsNullOrEmpty(login.Email) && !string.IsNullOrEmpty(login.Pword))
				{
					await UserLogin(login, false);
					return;
				}
			}

			// The password is kept only in memory; with it gone (the page was reloaded) and no
			// Facebook token, the user's details kept with the token stand in for a new login,
			// and a token the server refused leaves the user to sign in anew.
			string? facebooktoken = await LoginService.GetFacebookToken();
			if (string.IsNullOrEmpty(facebooktoken))
			{
				if (tokenRefused)
					await LoginService.Logout();
				else
					ConfigService.SetUser(loginInfo.UserDetails);
				return;
			}

			// FirstTry false means a failed attempt shows an error and logs out instead of
			// retrying.
			await FacebookLogin(facebooktoken, null, false);
		}

		protected async Task GoToFacebookLoginPage()
		{
			// The app id is fetched from the host server on every call.
			var appId = await GetFacebookAppIDAsync();
			string URITarget = "";

			// With a debugger attached the dialog redirects to the local development host,
			// otherwise to the deployed site.
			if (Debugger.IsAttached)
				URITarget = $"https://www.facebook.com/v11.0/dialog/oauth?&response_type=token&client_id={appId}&redirect_uri=https://localhost:6001/signin-facebook";
			else
				URITarget = $"https://www.facebook.com/v11.0/dialog/oauth?&response_type=token&client_id={appId}&redirect_uri=https://app.matchapp.example/signin-facebook";

			// forceLoad leaves the Blazor app for the external sign-in dialog.
			NavManager.NavigateTo(URITarget, true);
		}

		public async Task<string> GetFacebookAppIDAsync()
		{
			using HttpClient httpClient = new()
			{
				BaseAddress = new System.Uri(NavManager.BaseUri),
			};

			// Requested relative to the app's base URI, so it reaches the same host that served
			// the page.
			return await httpClient.GetStringAsync("SigInFacebook/getfacebookappid");
		}

		protected async Task FacebookLogin(string _accessToken, System.Action? callback = null, bool FirstTry = true)
		{
			var loginResponse = await ExecuteServiceAsync(async () =>
			{
				bool exists = false;

				try
				{
					using HttpClient http = new()
					{
					DefaultRequestHeaders =
						{
							Accept = { new MediaTypeWithQualityHeaderValue("application/json") }
						},
						BaseAddress = new System.Uri(NavManager.BaseUri),
					};
					var res = await http.PostAsJsonAsync("user/getfacebookjwt", new PelroNia.Shared.Model.FacebookAuthRequest()
					{
						AccessToken = _accessToken
					});
					var content = await res.Content.ReadAsStringAsync();

					// Only the exact body "true" lets the login go ahead; any other body, or an
					// exception above, makes the action return null.
					exists = content == "true";
				}
				catch (Exception)
				{
					return null;
				}

				if (exists)
				{
					// Do Login
					var request = new PelroNiaAPI.DoLoginFacebookRequest()
					{
						Input_token = _accessToken
					};

					var client = await LoginService.GetClient();
					// Takes the client from LoginService again rather than using the cached Client
					// property.
					return await client.DoLoginFacebookAsync(request);
				}

				return null;
			},
			async r =>
			{
				// A null result on the first try runs one nested FacebookLogin with FirstTry
				// false. If that also returns null, it shows the error and logs out.
				if (r == null)
				{
					if (FirstTry)
					{
						await FacebookLogin(_accessToken, callback, false);
					}
					else
					{
						PopError("Impossibile autenticarsi con Facebook!", null, true);
						await LoginService.Logout();
					}
				}
				else
				{
					if (r.Status == (double)PGResultEnum.Error)
					{
						PopError(r.Message, null, true, true);
					}
					else
					{
						if (r.User != null)
						{
							ConfigService.SetUser(r.User);
							// Email and password are stored empty because this session rests on
							// the token returned for the Facebook user.
							await LoginService.Login(
								new PelroNia.Client.Auth.LoginInfo()
								{
									Id = r.User.Id,
									Token = r.User.Token,
									User = "",
									Pword = ""
								});
						}
					}
				}
			}, Spinner: true, ShowError: true);

			// A first attempt that failed leaves the callback to its retry; a failed login runs none.
			if(callback != null && loginResponse?.Status != (double)PGResultEnum.Error && loginResponse?.User != null)
			{
				await Task.Delay(200);
				
				// InvokeAsync runs the callback on the component's renderer context.
				await InvokeAsync(callback);
			}
		}

		//
		// Stated Dependent
		//
		protected void Log(string message)
		{
			// Writes only while the client holds a token, prefixed with this page's id.
			if (Client?.GetToken() != null)
				Console.WriteLine($"Page:{pageid} {message}");
		}

		/// <summary>
		/// The mouse arguments are ignored; they let this overload be bound directly as a click
		/// handler.
		/// </summary>
		protected void GoToPage(MouseEventArgs? args, string page)
		{
			NavManager.NavigateTo($"/{page}");
		}

		protected void GoToPage(string url) => GoToPage(null, url);

		/// <summary>
		/// Only Email and Pword are copied into a new request. Because T here is DoLoginResponse, a
		/// 401 is not answered with ReLogin. With navigate true, a successful login goes to the app
		/// root.
		/// </summary>
		public async Task UserLogin(PelroNiaAPI.DoLoginRequest request = null, bool navigate = true)
		{
			await ExecuteServiceAsync(async () =>
			{
				var req = new PelroNiaAPI.DoLoginRequest()
				{
					Email = request.Email,
                    Pword = request.Pword,
				};

				return await (await LoginService.GetClient()).DoLoginAsync(req);
			},
			async r =>
			{
				//
				// Do Login
				//
				if (r.Status == (double)PGResultEnum.Error)
				{
					PopError("UL " + r.Message, null, true, true);
					
					Log("Login KO " + r.Message);
				}
				else
				{
					ConfigService.SetUser(r.User);
					// LoginInfo is built from both the request and the response, so ReLogin can
					// rebuild a login request from it later.
					await LoginService.Login(new PelroNia.Client.Auth.LoginInfo(request, r));

					if (navigate)
						NavManager.NavigateTo("");
				}
			});
		}

		/// <summary>
		/// Messages containing "time" in any letter case are dropped silently. Otherwise, when
		/// pop-ups are allowed, it stops the sync loop and shows one pop-up whose close handler
		/// allows pop-ups again and restarts the loop.
		/// </summary>
		public void PopError(string e, int? status = null, bool ShowError = true, bool IsWsError = false)
		{
			StackTrace st = new StackTrace();

			// Example: "Request timed out" contains "time", so nothing is shown.
			if(e.ToLower().Contains("time"))
				return;

			if (e.ToLower().Contains("timedout"))
				return;
				


			if (ShowPopUp && ShowError)
			{
				if (status == null)
				{
					// Cleared before the pop-up opens, so errors arriving while it is visible are
					// ignored.
					ShowPopUp = false;
					_sync.StopLoop();
					ModalService.ShowPopUp(Translate("Error"), Translate(e, IsWsError), async () =>
					{
						ShowPopUp = true;
						await _sync.StartLoop(this);
					});

					return;
				}
				else
				{
					ShowPopUp = false;
					_sync.StopLoop();

					string message = "";
					// With a status code, 401 shows the authentication message and any other
					// status the connection message, instead of the raw text.
					if (status == (int)HttpStatusCode.Unauthorized)
						message = Translate("Errore di autenticazione");
					else
						message = Translate("Errore di connessione");
					
					ModalService.ShowPopUp(
						Translate("Error"), 
						message,
						async () =>
						{
							ShowPopUp = true;
							await _sync.StartLoop(this);
						});

					return;
				}
			}
		}

		[JSInvokable("Connection.StatusChanged")]
		public void OnConnectionStatusChanged(bool isOnline)
		{
			// ExecuteServiceAsync reads this flag to skip calls while offline.
			ConfigService.IsOffline = !isOnline;
			StateHasChanged();
		}

		public async Task GetLocation(bool ShowMessage)
		{
			try
			{
				WindowInterop win = await BrowserInteropJsRuntimeExtension.Window(jsRuntime);
				WindowNavigator navigator = await win.Navigator();

				geolocation = navigator.Geolocation;

				// High accuracy, a cached position up to one hour old and a one-minute timeout;
				// any failure is swallowed and leaves the position unchanged.
				GeolocationResult getCurrentPosition = await geolocation.GetCurrentPosition(
					new PositionOptions()
					{
						EnableHighAccuracy = true,
						MaximumAgeTimeSpan = TimeSpan.FromHours(1),
						TimeoutTimeSpan = TimeSpan.FromMinutes(1),
					}
				);
				geolocationPosition = getCurrentPosition.Location;
			}
			catch (Exception)
			{
			}

			if (geolocationPosition == null && ShowMessage)
			{
				// The platform check only picks which GPS guide page the "Come fare" button opens.
				if (await jsRuntime.InvokeAsync<bool>("isiOS"))
				{
					ModalService.ShowPopUp(
						"", 
						Translate("Concedere l'utilizzo delle coordinate GPS e ricaricare la pagina per proseguire."), 
						() => {},
						() => GoToPage(null, "GuidaGPS"),
						"Ok",
						Translate("Come fare"));
				}
				else
				{
					ModalService.ShowPopUp(
						"",
						Translate("Concedere l'utilizzo delle coordinate GPS e ricaricare la pagina per proseguire."),
						() => { },
						() => GoToPage(null, "GuidaGPSA"),
						"Ok",
						Translate("Come fare"));
				}
			}
		}

		//
		// Update Page
		//
		public async Task InitPageAsync()
		{
			// Reruns the whole initialization, including registering with the sync service and
			// starting another loop.
			await OnInitializedAsync();
		}

		public async Task SyncDone()
		{
			await SyncDoneAction();
		}

		public async Task PartialSyncDone()
		{
			await PartialSyncDoneAction();			
		}

		/// <summary>
		/// Empty hooks by default; derived pages override them to react when SyncDone or
		/// PartialSyncDone is called.
		/// </summary>
		protected virtual async Task SyncDoneAction()
		{

		}

		protected virtual async Task PartialSyncDoneAction()
		{

		}

		//
		// Accept Invite
		//
		public async Task AcceptInvite(PelroNiaAPI.MatchInvitation m)
		{
			// Opens the join pop-up page for the invitation's match id.
			GoToPage(null, $"JoinPopup/{m.Id_match}");
		}

		public void GoHome()
		{
			// Clears the intent held by BackService before going Home.
			BackService.ClearIntent();
			GoToPage(null, "Home");
		}

		/// <summary>
		/// The surname's first letter, as names are shortened on the pitch and in pop-ups; none
		/// for an empty or missing surname.
		/// </summary>
		public static string Initial(string surname)
		{
			return string.IsNullOrEmpty(surname) ? "" : surname.Substring(0, 1);
		}

		protected string Translate(string t, bool IsWsError = false)
		{
			return ConfigService.Translate(t, IsWsError); 
		}

		public async Task Share()
		{
			// Passes the public registration URL and a translated message to the page's JavaScript
			// Share function.
			string URI = NavManager.BaseUri + "Register";
			await jsRuntime.InvokeAsync<object>("Share", URI, Translate("Utilizza anche tu PelroNia!"));

		}
	}
}
