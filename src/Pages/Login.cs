/*
 * Renders the sign-in form inside BackLayout and, when the button is clicked, sends the typed
 * e-mail and password to the inherited UserLogin. The two text boxes write straight into Email and
 * Pword through their ValueChanged callbacks, so DoLogin always reads what was last typed.
 * Initialisation runs the base page first, then stops the sync loop and awaits
 * ConfigService.InitPreLogin. While IsBusy, from the base page, is true, the header shows a
 * spinner in place of the title and the button is disabled.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PelroNia.Client.Shared.PageLayouts;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace PelroNia.Client.Pages
{
    /// <summary>
    /// Sign-in with e-mail and password. UserLogin stores the login and goes home; a refusal
    /// shows the server's message in the pop-up.
    /// </summary>
    [Authorize]
    [AllowAnonymous]
    [Route("/login")]
    public class Login : PGPage
    {
        public string Email { get; set; }
        public string Pword { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Signed-out page: no background sync, only the texts.
            _sync.StopLoop();
            await ConfigService.InitPreLogin(this);
        }

        /// <summary>
        /// Fields never typed into go out as null and cleared ones as empty strings. Nothing is
        /// checked here, so any refusal comes from the server through UserLogin.
        /// </summary>
        private async Task DoLogin()
        {
            await UserLogin(new PelroNiaAPI.DoLoginRequest()
            {
                Email = Email,
                Pword = Pword
            });
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackLayout>(0);
            builder.AddAttribute(1, "Class", "PGPContent PGPLogin");
            builder.AddAttribute(2, "Header", (RenderFragment)(header =>
            {
                // The early return leaves out the h1, so sequence numbers 1 and 2 simply don't
                // appear in a busy render, which the diff handles.
                if (IsBusy)
                {
                    header.AddMarkupContent(0, "<div class=\"spinner\"></div>");
                    return;
                }
                header.OpenElement(1, "h1");
                header.AddContent(2, Translate("Login", false));
                header.CloseElement();
            }));
            builder.AddAttribute(3, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(0, "div");
                body.AddAttribute(1, "class", "PGPageInnerBody");

                body.OpenComponent<TelerikTextBox>(2);
                body.AddAttribute(3, "PlaceHolder", Translate("Email", false));
                body.AddAttribute(4, "Value", Email);
                // The callback is created on this component, so Blazor re-renders the page after
                // Email changes and Value stays in step with the box.
                body.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Email = value));
                body.AddAttribute(6, "ValueExpression", (Expression<Func<string>>)(() => Email));
                body.CloseComponent();

                body.OpenComponent<TelerikTextBox>(7);
                body.AddAttribute(8, "Password", true);
                body.AddAttribute(9, "PlaceHolder", Translate("Password", false));
                body.AddAttribute(10, "Value", Pword);
                body.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Pword = value));
                body.AddAttribute(12, "ValueExpression", (Expression<Func<string>>)(() => Pword));
                body.CloseComponent();

                body.OpenComponent<TelerikButton>(13);
                body.AddAttribute(14, "Class", "PGButton");
                body.AddAttribute(15, "ButtonType", ButtonType.Button);
                // Disabled while IsBusy, so a click during a pending call can't start a second
                // DoLogin.
                body.AddAttribute(16, "Enabled", !IsBusy);
                body.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoLogin));
                body.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddContent(0, Translate("Login", false))));
                body.CloseComponent();

                body.CloseElement();
            }));
            builder.AddAttribute(4, "HideFooter", true);
            builder.CloseComponent();
        }
    }
}
