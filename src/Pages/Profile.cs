/*
 * Profile page. After the base initialization it calls ReLogin when no user is configured, then
 * reads the user and the browser user agent. It shows the assembly version, toggles the user agent
 * display when the version is clicked, and opens the user's edit URL.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using BrowserInterop.Geolocation;
using BrowserInterop.Extensions;
using BrowserInterop;

namespace PelroNia.Client.Pages
{
    [Authorize]
    public partial class Profile : PGPage
    {
        public PelroNiaAPI.User? User { get; set; }

        public bool ShowUserAgent { get; set; } = false;
        public string? UserAgent { get; set; } = null;

        protected override async Task OnInitializedAsync()
		{
			await base.OnInitializedAsync();

			// ReLogin may store a user, for example from the saved login details, before it is
			// read on the next line.
			if(ConfigService.GetUser() == null)
                await ReLogin();

			User = ConfigService.GetUser();

			UserAgent = await jsRuntime.InvokeAsync<string>("GetUserAgent");
		}
																 
		public System.Version GetVersion()
		{
			return typeof(Program).Assembly.GetName().Version;
		}

		public void EditProfile()
		{
			// Does nothing for an empty URL; otherwise does a full page load to the edit address.
			if(!string.IsNullOrEmpty(User?.Edit_url))
                NavManager.NavigateTo(User.Edit_url, true);
        }

		public void VersionClicked()
		{
			ShowUserAgent = !ShowUserAgent;
			StateHasChanged();
		}
	}
}
