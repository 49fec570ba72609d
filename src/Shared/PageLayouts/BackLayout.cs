using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PelroNia.Client.Services;
using PelroNia.Client.Services.Interfaces;

namespace PelroNia.Client.Shared.PageLayouts
{
    [Authorize]
    public class BackLayout : ComponentBase
    {
        [Inject]
        public IBackService BackService { get; set; }
        [Inject]
        public ConfigService ConfService { get; set; }

        [Inject]
        public NavigationManager NavManager { get; set; }


        #region parameters

        /// <summary>
        /// Hides the back button
        /// </summary>
        [Parameter]
        public bool NoBack { get; set; } = false;

        /// <summary>
        /// Header content
        /// </summary>
        [Parameter]
        public RenderFragment Header { get; set; }

        /// <summary>
        /// Sub-Header content
        /// </summary>
        [Parameter]
        public RenderFragment SubHeader { get; set; }

        /// <summary>
        /// Css class of sub header
        /// </summary>
        [Parameter]
        public string SubHeaderClass { get; set; }

        /// <summary>
        /// Hides the subheader div
        /// </summary>
        [Parameter]
        public bool HideSubHeader { get; set; } = false;

        /// <summary>
        /// Body content
        /// </summary>
        [Parameter]
        public RenderFragment Body { get; set; }

        /// <summary>
        /// css class of layout div
        /// </summary>
        [Parameter]
        public string Class { get; set; }


        /// <summary>
        /// enable dark mode
        /// </summary>
        [Parameter]
        public bool DarkMode { get; set; } = false;


        /// <summary>
        /// Footer content
        /// </summary>
        [Parameter]
        public RenderFragment Footer { get; set; }

        /// <summary>
        /// Hides the footer div
        /// </summary>
        [Parameter]
        public bool HideFooter { get; set; } = false;

        /// <summary>
        /// Event callback that masks the default back function (that is navigating through the navigationintent stack) to a custom function.
        /// </summary>
        [Parameter]
        public EventCallback OnBack { get; set; }

        /// <summary>
        /// checks if the OnBack callback needs to be called
        /// </summary>
        [Parameter]
        public bool PreventDefaultBack { get; set; } = false;

        [Parameter]
        public bool Offline { get; set; } = false;
        #endregion


        #region methods

        protected void GoToPage(string page)
        {
            NavManager.NavigateTo($"/{page}");
        }

        /// <summary>
        /// called when the back button is pressed, needs to navigate BACK to the precedent page
        /// </summary>
        public async Task GoBack()
        {
            // When PreventDefaultBack is set, only OnBack runs and BackService is never asked, so
            // the navigation intent list is left untouched.
            if (PreventDefaultBack)
            {
                await OnBack.InvokeAsync();
                return;
            }

            if (BackService != null)
            {
                if (NavManager != null)
                {
                    // The path is base-relative with no leading slash, for example
                    // "createteam/42", which is what BackOf expects to split on '/'.
                    var destination = await BackService.BackOf(NavManager.ToBaseRelativePath(NavManager.Uri));
                    // BackOf returns an empty string when it has already called the browser's
                    // goBack; then the page does not navigate as well.
                    if (!string.IsNullOrEmpty(destination))
                    {
                        GoToPage(destination);
                    }
                }
            }

        }


        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ConfService.IsOffline == true)
            {
                // The offline banner sits outside the page div and uses sequence 0, so it can
                // appear or vanish without shifting the frames that follow.
                builder.AddMarkupContent(0, "<div class=\"PGOffline\"><span>Off Line</span></div>");
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", $"PGPage PGBack {Class}");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "PGPageMain");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "PGPageHeader");

            if (!NoBack)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", $"PGPageHeaderBack {(DarkMode ? "Dark" : "")}");
                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "id", "PGBackButton");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create(this, GoBack));
                builder.OpenElement(13, "img");
                builder.AddAttribute(14, "src", $"../icons/svg/{(DarkMode ? "whiteBack.svg" : "back.svg")}");
                builder.AddAttribute(15, "class", "cs");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            if (Header is null)
            {
                // With no Header, an empty brand block is still rendered so the header row keeps
                // its layout.
                builder.AddMarkupContent(16, "<div class=\"PGPageHeaderBrand\"><div class=\"PGPBrand\"></div></div>");
            }
            else
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "PGPageHeaderBrand");
                builder.AddContent(19, Header);
                builder.CloseElement();
            }

            builder.CloseElement();

            if (!HideSubHeader)
            {
                builder.OpenElement(20, "div");
                // SubHeaderClass is applied to both the sub-header and its overlay so they can be
                // styled as a pair.
                builder.AddAttribute(21, "class", $"{SubHeaderClass} PGPageSubHeader");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", $"{SubHeaderClass} PGPageSubHeaderOverlay");
                builder.CloseElement();
                // Sequence 24 is unused; the numbers only need to be fixed per call site and
                // increasing, not contiguous.
                builder.AddContent(25, SubHeader);
                builder.CloseElement();
            }

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "PGPageBody");
            builder.AddContent(28, Body);
            builder.CloseElement();

            if (!HideFooter)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "PGPageFooter");
                builder.AddContent(31, Footer);
                builder.CloseElement();
            }

            // These two closes end PGPageMain and then the outer PGPage div, matching the opens at
            // the top.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
