/*
 * Completes a Facebook sign-in redirect by reading the access token from the URL fragment,
 * stopping the sync loop, registering the token and then logging in, with navigation to /home
 * passed as a callback. The page only renders a translated wait message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace PelroNia.Client.Pages
{
    /// <summary>
    /// AllowAnonymous takes precedence over Authorize, so this page is reachable before sign-in.
    /// </summary>
    [Authorize]
    [AllowAnonymous]
    [Route("/signin-facebook")]
    public class Facebook : PGPage
    {
        public string AccessToken { get; set; }

        public Facebook()
        {
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            StringValues _accessToken;
            // The token arrives after '#', not in the query string. Without a '#',
            // ElementAtOrDefault returns null, an empty string is parsed, and the page just keeps
            // showing its message.
            if (QueryHelpers.ParseQuery(NavManager.Uri.Split('#').ElementAtOrDefault(1) ?? string.Empty)
                .TryGetValue("access_token", out _accessToken))
            {
                _sync.StopLoop();
                await LoginService.RegisterFacebookToken(_accessToken);
                await FacebookLogin(_accessToken, () => { NavManager.NavigateTo("/home"); }, true);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h1");
            builder.AddContent(1, Translate("Please wait...", false));
            builder.CloseElement();
        }
    }
}
