/*
 * Root page whose Pro string is shown in the heading and edited two-way by TestComponent and a
 * Telerik text box. A change from either editor writes Pro through its callback, and the page's
 * re-render then pushes the new value to the other editor. Rendering the AuthorizeView also starts
 * navigation to /Home or /LoginHome, depending on whether the user is signed in. SetPro lets a
 * child holding this page instance set Pro directly.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using PelroNia.Client.Shared;
using System.ComponentModel.DataAnnotations;

namespace PelroNia.Client.Pages;

[Authorize]
[Route ("/")]
public class Index : ComponentBase
{
    /// <summary>
    /// Filled by dependency injection before rendering; Login and Logged call it without a null
    /// check.
    /// </summary>
    [Inject]    
    public NavigationManager? NavManager { get; set; }
    public string? Pro { get; set; }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // This is a plain HTML onclick attribute, so clicking runs browser JavaScript, not a C#
        // handler.
        __builder.AddMarkupContent(0, "<button onclick=\"goBack()\">Go Back</button>\r\n\r\n\r\n\r\n");
        __builder.OpenElement(1, "h1");
        __builder.AddContent(2, "Hello, world! ");
        __builder.AddContent(3, Pro);
        __builder.CloseElement();
        __builder.AddMarkupContent(4, "\r\n\r\nWelcome to your new app...\r\n\r\n");
        __builder.OpenComponent<SurveyPrompt>(5);
        __builder.AddAttribute(6, "Title", "How is Blazor working for you?");
        __builder.CloseComponent();
        __builder.AddMarkupContent(7, "\r\n\r\n\r\n");
        __builder.OpenComponent<AuthorizeView>(8);
        __builder.AddAttribute(9, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<AuthenticationState>)((context) => (__builder2) =>
        {
            // Rendering this branch itself causes navigation: InvokeAsync queues Logged on the
            // component's dispatcher, so a signed-in user is sent to /Home.
            __builder2.AddContent(10, InvokeAsync(() => Logged()));
            __builder2.AddMarkupContent(11, ";\r\n        \r\n        Hello, ");
            __builder2.AddContent(12, context.User.Identity.Name);
            __builder2.AddMarkupContent(13, "!\r\n        ");
            __builder2.AddMarkupContent(14, "<a href=\"LogOut\">Log out</a>");
        }));
        __builder.AddAttribute(15, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<AuthenticationState>)((context) => (__builder2) =>
        {
            // Same pattern as the authorized branch: an anonymous user is queued for navigation to
            // /LoginHome.
            __builder2.AddContent(16, InvokeAsync(() => this.Login()));
            __builder2.AddMarkupContent(17, ";\r\n\r\n        ");
            __builder2.AddMarkupContent(18, "<a href=\"Register\">Register</a>\r\n        ");
            __builder2.AddMarkupContent(19, "<a href=\"Login\">Log in</a>");
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(20, "\r\n\r\n");
        __builder.OpenComponent<TestComponent>(21);
        // Because the callback is created with this page as receiver, invoking OnChange re-renders
        // the page even though Change does nothing.
        __builder.AddAttribute(22, "OnChange", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, Change)));
        // Passing the page instance lets TestComponent call members such as SetPro directly.
        __builder.AddAttribute(23, "IndexPage", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<PelroNia.Client.Pages.Index>(this));
        __builder.AddAttribute(24, "Pro", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Pro));
        // The callback assigns the child's new value to Pro and then re-renders this page, which
        // updates the heading and the text box.
        __builder.AddAttribute(25, "ProChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Pro = __value, Pro))));
        __builder.CloseComponent();
        __builder.AddMarkupContent(26, "\r\n");
        __builder.OpenComponent<Telerik.Blazor.Components.TelerikTextBox>(27);
        __builder.AddAttribute(28, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Pro));
        __builder.AddAttribute(29, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Pro = __value, Pro))));
        // The expression identifies Pro as the bound field, which form validation uses to find
        // messages for this input.
        __builder.AddAttribute(30, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(() => Pro));
        __builder.CloseComponent();
    }
    /// <summary>
    /// A direct method call from another component does not re-render this page by itself, so
    /// StateHasChanged is needed to show the new Pro.
    /// </summary>
    public void SetPro(string pro)
    {
        this.Pro = pro;
        this.StateHasChanged(); 
    }
    public void Change()
    {
        
    }

    public void Login()
    {

        NavManager.NavigateTo("/LoginHome");
    }

    public void Logged()
    {

        NavManager.NavigateTo("/Home");
    }
}
