/*
 * Shows an alert with a heading and a bulleted list of errors, and renders nothing unless both a
 * title and at least one error are supplied.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Linq;

namespace PelroNia.Client.Shared
{
    [Authorize]
    public class Alert : ComponentBase
    {
        [Parameter]
        public string Title { get; set; }

        [Parameter]
        public IEnumerable<string> ErrorList { get; set; }

        [Parameter]
        public string CSSClass { get; set; } = "warning";

        private bool IsVisible;

        protected override void OnParametersSet()
        {
            // Recomputed on every parameter change; an empty title, a null list or an empty list
            // hides the alert. Count() enumerates the list here, and rendering enumerates it
            // again.
            IsVisible = (!string.IsNullOrEmpty(Title) && ErrorList != null && ErrorList.Count() > 0);

           
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!IsVisible)
            {
                return;
            }

            builder.OpenElement(0, "div");
            // CSSClass picks the variant: the default gives "alert alert-warning", and "danger"
            // gives "alert alert-danger".
            builder.AddAttribute(1, "class", "alert alert-" + CSSClass);
            builder.AddAttribute(2, "role", "alert");

            builder.OpenElement(3, "h4");
            builder.AddAttribute(4, "class", "alert-heading");
            builder.AddContent(5, Title);
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n        ");

            builder.OpenElement(7, "ul");
            foreach (var error in ErrorList)
            {
                // Every item reuses sequence 8, so the renderer matches list items by position.
                builder.OpenElement(8, "li");
                builder.AddContent(9, error);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
