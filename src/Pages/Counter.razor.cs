/*
 * Renders an authorized-only page at /counter with a heading, the current count and a button. Each
 * click runs IncrementCount, and because the callback is created with this component as its
 * receiver, the component re-renders afterwards to show the new value.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace PelroNia.Client.Pages
{
    [Authorize]
    [Route("/counter")]
    public class Counter : ComponentBase
    {
        private int currentCount = 0;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h1>Counter</h1>\r\n\r\n");
            builder.OpenElement(1, "p");
            builder.AddContent(2, "Current count: ");
            builder.AddContent(3, currentCount);
            builder.CloseElement();
            builder.AddMarkupContent(4, "\r\n\r\n");
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", "btn btn-primary");
            // The receiver argument is what triggers the automatic re-render after the increment.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IncrementCount));
            builder.AddContent(8, "Click me");
            builder.CloseElement();
        }

        private void IncrementCount()
        {
            currentCount++;
        }
    }
}
