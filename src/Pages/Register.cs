/*
 * Renders a four-field registration form in BackLayout and, when the button is clicked, sends
 * name, surname, e-mail and password to the backend through ExecuteServiceAsync. The first
 * delegate builds the request and calls DoRegisterAsync on the client from LoginService.GetClient.
 * The second delegate gets the response and shows an Error status in the pop-up. Otherwise it
 * stores the returned user, signs in with the same e-mail and password and goes to the root page.
 * Each text box writes straight into its property through ValueChanged, and IsBusy swaps the
 * header for a spinner and disables the button.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PelroNia.Client.Shared.PageLayouts;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using PelroNia.Client.Model;

namespace PelroNia.Client.Pages
{
    /// <summary>
    /// A new account: name, surname, e-mail and password go to the backend's registration, and
    /// the new user is then signed in as UserLogin does.
    /// </summary>
    [Authorize]
    [AllowAnonymous]
    [Route("/register")]
    public class Register : PGPage
    {
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public string Pword { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Signed-out page: no background sync, only the texts.
            _sync.StopLoop();
            await ConfigService.InitPreLogin(this);
        }

        private async Task DoRegister()
        {
            // Built before the call from the values at click time, so the credentials handed to
            // LoginInfo are exactly the ones sent to registration.
            var login = new PelroNiaAPI.DoLoginRequest()
            {
                Email = Email,
                Pword = Pword
            };

            await ExecuteServiceAsync(async () =>
            {
                // Properties never typed into are sent as null, and no field is checked on the
                // client.
                var req = new PelroNiaAPI.DoRegisterRequest()
                {
                    Name = Name,
                    Surname = Surname,
                    Email = Email,
                    Pword = Pword
                };

                return await (await LoginService.GetClient()).DoRegisterAsync(req);
            },
            async r =>
            {
                // A failed call has already shown its error.
                if (r == null)
                    return;

                // Status is nullable. A null Status isn't equal to Error, so such a response takes
                // the success branch below.
                if (r.Status == (double)PGResultEnum.Error)
                {
                    PopError(r.Message, null, true, true);
                }
                else
                {
                    // Stored with e-mail and password, so ReLogin can sign in again later.
                    ConfigService.SetUser(r.User);
                    // Awaited before navigating, so the Login call has completed when the root
                    // page starts.
                    await LoginService.Login(new PelroNia.Client.Auth.LoginInfo(login, r));

                    // An empty path is relative to the app's base URI, so this opens its root
                    // page.
                    NavManager.NavigateTo("");
                }
            });
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackLayout>(0);
            builder.AddAttribute(1, "Class", "PGPContent PGPRegister");
            builder.AddAttribute(2, "Header", (RenderFragment)(header =>
            {
                if (IsBusy)
                {
                    header.AddMarkupContent(0, "<div class=\"spinner\"></div>");
                    return;
                }
                header.OpenElement(1, "h1");
                header.AddContent(2, Translate("Registration", false));
                header.CloseElement();
            }));
            builder.AddAttribute(3, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(0, "div");
                body.AddAttribute(1, "class", "PGPageInnerBody");

                body.OpenComponent<TelerikTextBox>(2);
                body.AddAttribute(3, "PlaceHolder", Translate("Name", false));
                body.AddAttribute(4, "Value", Name);
                // Each ValueChanged callback is created on this component, so typing re-renders
                // the page and the next render passes the new value back as Value.
                body.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Name = value));
                body.AddAttribute(6, "ValueExpression", (Expression<Func<string>>)(() => Name));
                body.CloseComponent();

                body.OpenComponent<TelerikTextBox>(7);
                body.AddAttribute(8, "PlaceHolder", Translate("Surname", false));
                body.AddAttribute(9, "Value", Surname);
                body.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Surname = value));
                body.AddAttribute(11, "ValueExpression", (Expression<Func<string>>)(() => Surname));
                body.CloseComponent();

                body.OpenComponent<TelerikTextBox>(12);
                body.AddAttribute(13, "PlaceHolder", Translate("Email", false));
                body.AddAttribute(14, "Value", Email);
                body.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Email = value));
                body.AddAttribute(16, "ValueExpression", (Expression<Func<string>>)(() => Email));
                body.CloseComponent();

                body.OpenComponent<TelerikTextBox>(17);
                // Only the password box masks its input.
                body.AddAttribute(18, "Password", true);
                body.AddAttribute(19, "PlaceHolder", Translate("Password", false));
                body.AddAttribute(20, "Value", Pword);
                body.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Pword = value));
                body.AddAttribute(22, "ValueExpression", (Expression<Func<string>>)(() => Pword));
                body.CloseComponent();

                body.OpenComponent<TelerikButton>(23);
                body.AddAttribute(24, "Class", "PGButton");
                // ButtonType.Button keeps the click from submitting any enclosing form, so
                // DoRegister runs only through OnClick.
                body.AddAttribute(25, "ButtonType", ButtonType.Button);
                // Disabled while IsBusy, so a second click can't send another registration while
                // one is pending.
                body.AddAttribute(26, "Enabled", !IsBusy);
                body.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoRegister));
                body.AddAttribute(28, "ChildContent", (RenderFragment)(b => b.AddContent(0, Translate("Registration", false))));
                body.CloseComponent();

                body.CloseElement();
            }));
            // The footer is hidden on this signed-out page, as on Login.
            builder.AddAttribute(4, "HideFooter", true);
            builder.CloseComponent();
        }
    }
}
