// Stand-in for the Telerik.Blazor package (Telerik UI for Blazor): TelerikButton and ButtonType.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor
{
    public enum ButtonType
    {
        Button,
        Submit
    }
}

namespace Telerik.Blazor.Components
{
    /// <summary>
    /// A plain &lt;button&gt;: its type follows ButtonType, it is disabled when Enabled is false,
    /// and a click raises OnClick.
    /// </summary>
    public class TelerikButton : ComponentBase
    {
        [Parameter] public string Class { get; set; }
        [Parameter] public ButtonType ButtonType { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", ButtonType == ButtonType.Submit ? "submit" : "button");
            builder.AddAttribute(2, "class", Class);
            builder.AddAttribute(3, "disabled", !Enabled);
            builder.AddAttribute(4, "onclick", OnClick);
            builder.AddContent(5, ChildContent);
            builder.CloseElement();
        }
    }
}
