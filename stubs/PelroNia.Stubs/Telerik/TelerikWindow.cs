// Stand-in for the Telerik.Blazor package (Telerik UI for Blazor): TelerikWindow and WindowAction.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components
{
    /// <summary>
    /// While Visible, a box with a title bar (WindowTitle, WindowActions) and WindowContent;
    /// Modal puts a dimming overlay behind it, Centered puts it in the middle of the screen.
    /// </summary>
    public class TelerikWindow : ComponentBase
    {
        [Parameter] public string Class { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public string Height { get; set; }
        [Parameter] public bool Centered { get; set; }
        [Parameter] public bool Visible { get; set; }
        [Parameter] public bool Modal { get; set; }
        [Parameter] public RenderFragment WindowTitle { get; set; }
        [Parameter] public RenderFragment WindowActions { get; set; }
        [Parameter] public RenderFragment WindowContent { get; set; }

        // Set by the Close action; the window shows again the next time its parent renders it.
        private bool closed;

        protected override void OnParametersSet() => closed = false;

        internal void Close()
        {
            closed = true;
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Visible || closed)
                return;

            if (Modal)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "window-overlay");
                builder.AddAttribute(2, "style", "position:fixed; inset:0; background:rgba(0,0,0,0.5); z-index:1000;");
                builder.CloseElement();
            }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "window " + Class);
            builder.AddAttribute(5, "style", $"position:fixed; z-index:1001; overflow:auto; background:#fff; width:{Width}; height:{Height};"
                + (Centered ? " left:50%; top:50%; transform:translate(-50%,-50%);" : ""));

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "window-titlebar");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "window-title");
            builder.AddContent(10, WindowTitle);
            builder.CloseElement();
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "window-actions");
            builder.OpenComponent<CascadingValue<TelerikWindow>>(13);
            builder.AddAttribute(14, "Value", this);
            builder.AddAttribute(15, "IsFixed", true);
            builder.AddAttribute(16, "ChildContent", WindowActions);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "window-content");
            builder.AddContent(19, WindowContent);
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    /// <summary>
    /// A title-bar button of the enclosing TelerikWindow. The only action the app uses is
    /// "Close", which hides the window.
    /// </summary>
    public class WindowAction : ComponentBase
    {
        [Parameter] public string Name { get; set; }

        [CascadingParameter] private TelerikWindow Window { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "window-action");
            builder.AddAttribute(3, "title", Name);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, () => Window?.Close()));
            builder.AddContent(5, "×");
            builder.CloseElement();
        }
    }
}
