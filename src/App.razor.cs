/*
 * Sets up client routing under authentication. The router is wrapped in a cascading authentication
 * state so route views can check the current user. Matched routes render through an
 * authorization-aware view with the main layout, and unmatched addresses show a short message in
 * that same layout.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using PelroNia.Client.Components;
using PelroNia.Client.Shared;

namespace PelroNia.Client
{
    [Authorize]
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Everything inside receives the authentication state as a cascading value.
            // AuthorizeRouteView below depends on it to choose between the page, the
            // not-authorized content and the authorizing content.
            builder.OpenComponent<CascadingAuthenticationState>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(routerBuilder =>
            {
                routerBuilder.OpenComponent<Router>(2);
                routerBuilder.AddAttribute(3, "AppAssembly", typeof(Program).Assembly);
                routerBuilder.AddAttribute(4, "Found", (RenderFragment<RouteData>)(routeData => foundBuilder =>
                {
                    foundBuilder.OpenComponent<AuthorizeRouteView>(5);
                    foundBuilder.AddAttribute(6, "RouteData", routeData);
                    foundBuilder.AddAttribute(7, "DefaultLayout", typeof(MainLayout));
                    // Rendered when the current user fails the matched page's authorization: a
                    // heading followed by the LoginRedirect component.
                    foundBuilder.AddAttribute(8, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorizedBuilder =>
                    {
                        notAuthorizedBuilder.AddMarkupContent(9, "<h5>Non autorizzato</h5>\r\n                    ");
                        notAuthorizedBuilder.OpenComponent<LoginRedirect>(10);
                        notAuthorizedBuilder.CloseComponent();
                    }));
                    // Shown only while the authentication state is still being resolved
                    // asynchronously.
                    foundBuilder.AddAttribute(11, "Authorizing", (RenderFragment)(authorizingBuilder =>
                    {
                        authorizingBuilder.AddMarkupContent(12, "<h5>In autorizzazione</h5>");
                    }));
                    foundBuilder.CloseComponent();
                }));
                // Unmatched URLs get no authorization check here, and MainLayout is applied
                // explicitly because no route view supplies a layout.
                routerBuilder.AddAttribute(13, "NotFound", (RenderFragment)(notFoundBuilder =>
                {
                    notFoundBuilder.OpenComponent<LayoutView>(14);
                    notFoundBuilder.AddAttribute(15, "Layout", typeof(MainLayout));
                    notFoundBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(contentBuilder =>
                    {
                        contentBuilder.AddMarkupContent(17, "<p>Sorry, there's nothing at this address.</p>");
                    }));
                    notFoundBuilder.CloseComponent();
                }));
                routerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
