using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PelroNia.Client.Components;

namespace PelroNia.Client.Shared
{
    /// <summary>
    /// The app's only layout: the page, then the pop-up window that shows ModalService's messages
    /// over it. PopUpComponent subscribes to ModalService when it starts, so pop-ups show only
    /// where this layout is rendered.
    /// </summary>
    public class MainLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "PGMain");
            builder.AddContent(2, Body);
            builder.CloseElement();

            builder.OpenComponent<PopUpComponent>(3);
            builder.CloseComponent();
        }
    }
}
