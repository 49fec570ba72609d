using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;

namespace PelroNia.Client.Components;

/// <summary>
/// Sends the user to the login page as soon as it is created.
/// </summary>
[Authorize]
public class LoginRedirect : ComponentBase
{
    [Inject]
    NavigationManager UriHelper { get; set; }

    protected override void OnInitialized()
    {
        UriHelper.NavigateTo("LoginHome");
    }
}
