/*
 * At /logout, shows a translated farewell while OnInitializedAsync awaits the inherited
 * LoginService's Logout and then navigates to the base address.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using PelroNia.Client.Auth;
using PelroNia.Client.Shared;

namespace PelroNia.Client.Pages;

[Authorize]
[Route("/logout")]
[Layout(typeof(MainLayout))]
public class Logout : PGPage
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "text");
        __builder.AddContent(1, base.Translate("Bye!", false));
        __builder.CloseElement();
    }
    protected override async Task OnInitializedAsync()
    {
        await LoginService.Logout();

        // An empty relative URI resolves to the app's base address, which is the "/" route.
        NavManager.NavigateTo("");
    }
}
