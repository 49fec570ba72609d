/*
 * Shows the Pro value and edits it in two ways. The first text box writes straight to the Pro
 * setter, which forwards each changed value to the page passed in as IndexPage. The second sends
 * edits through _ProChanged to the parent's ProChanged and then OnChange, validated against the
 * parent-supplied expression. The button pushes the current Pro to ProChanged on demand.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PelroNia.Client.Pages;
using System.Linq.Expressions;
using Telerik.Blazor.Components;

namespace PelroNia.Client.Shared
{
    [Authorize]
    public class TestComponent : ComponentBase
    {
        private string pro;

        [Parameter]
        public string Pro
        {
            get => pro;

            set
            {
                // Only a real change reaches IndexPage.SetPro, so re-rendering with the same value
                // doesn't call back into the page.
                if (!Equals(pro, value))
                {
                    pro = value;
                    IndexPage.SetPro(value);
                }
            }
        }

        [Parameter]
        public EventCallback<string> ProChanged { get; set; }

        [Parameter]
        public Pages.Index IndexPage { get; set; }

        async Task Update()
        {
            await ProChanged.InvokeAsync(Pro);
        }

        protected EventCallback<string> _ProChanged { get; set; }

        [Parameter]
        public Expression<Func<string>> _ProExpression { get; set; }

        [Parameter]
        public EventCallback OnChange { get; set; }

        protected override Task OnInitializedAsync()
        {
            // Built once before the first render so the second text box has a callback. ProChanged
            // runs first and OnChange runs only if it succeeded; any exception from either is
            // swallowed.
            _ProChanged = EventCallback.Factory.Create<string>(this, async (v) =>
            {
                try
                {
                    await ProChanged.InvokeAsync(v);
                    await OnChange.InvokeAsync(this);
                }
                catch (Exception)
                {

                }
            });

            return base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h3");
            builder.AddContent(1, "TestComponent ");
            builder.AddContent(2, Pro);
            builder.CloseElement();
            builder.AddMarkupContent(3, "\r\n\r\n");

            builder.OpenComponent<TelerikTextBox>(4);
            builder.AddAttribute(5, "Value", Pro);
            // Edits from this box only update Pro locally (and the page through the setter). The
            // parent learns of them only when Update runs.
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { Pro = value; }));
            builder.AddAttribute(7, "ValueExpression", (Expression<Func<string>>)(() => Pro));
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\r\n\r\n");

            builder.OpenComponent<TelerikTextBox>(9);
            builder.AddAttribute(10, "Value", Pro);
            builder.AddAttribute(11, "ValueChanged", _ProChanged);
            builder.AddAttribute(12, "ValueExpression", _ProExpression);
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\r\n\r\n");

            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Update));
            builder.AddContent(16, "Update");
            builder.CloseElement();
        }
    }
}
