// Stand-in for the Telerik.Blazor package (Telerik UI for Blazor): TelerikTextBox.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components
{
    /// <summary>
    /// A text (or, with Password, a password) &lt;input&gt; that raises ValueChanged as the user types.
    /// </summary>
    public class TelerikTextBox : ComponentBase
    {
        [Parameter] public string Value { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Parameter] public Expression<Func<string>> ValueExpression { get; set; }
        [Parameter] public string PlaceHolder { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public bool Password { get; set; }

        private ElementReference input;

        /// <summary>Moves the keyboard focus into the input.</summary>
        public ValueTask FocusAsync() => input.FocusAsync();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", Password ? "password" : "text");
            builder.AddAttribute(2, "placeholder", PlaceHolder);
            builder.AddAttribute(3, "disabled", !Enabled);
            builder.AddAttribute(4, "value", Value);
            builder.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ValueChanged.InvokeAsync(e.Value as string)));
            builder.AddElementReferenceCapture(6, element => input = element);
            builder.CloseElement();
        }
    }
}
