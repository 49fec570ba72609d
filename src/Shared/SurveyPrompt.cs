/*
 * Renders Title in bold inside an alert box, followed by fixed markup inviting the reader to a
 * survey that opens in a new tab.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace PelroNia.Client.Shared
{
    /// <summary>
    /// A boxed title with a link to the Blazor survey.
    /// </summary>
    public class SurveyPrompt : ComponentBase
    {
        [Parameter]
        public string Title { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "alert alert-secondary mt-4");
            builder.OpenElement(2, "strong");
            // AddContent encodes Title as text, unlike the raw HTML that AddMarkupContent inserts
            // below.
            builder.AddContent(3, Title);
            builder.CloseElement();
            builder.AddMarkupContent(4, " <span class=\"text-nowrap\">Please take our <a target=\"_blank\" href=\"https://go.microsoft.com/fwlink/?linkid=2186157\">brief survey</a></span> and tell us what you think.");
            builder.CloseElement();
        }
    }
}
