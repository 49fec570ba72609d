/*
 * When the component initializes, halts the _sync loop, awaits GoToFacebookLoginPage if a Facebook
 * token is stored, then runs ConfigService.InitPreLogin with this page.
 */
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using PelroNia.Client.Shared.PageLayouts;

namespace PelroNia.Client.Pages
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Microsoft.AspNetCore.Authorization.AllowAnonymous]
    [Route("/LoginHome")]
    public partial class LoginHome
    {
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            _sync.StopLoop();

            // A null or empty token skips the Facebook step, but InitPreLogin still runs afterward
            // in both cases.
            if (!string.IsNullOrEmpty(await LoginService.GetFacebookToken()))
            {
                await FacebookSignIn();
            }

            await ConfigService.InitPreLogin(this);
        }

        private async Task FacebookSignIn()
        {
            await GoToFacebookLoginPage();
        }
    }
}
