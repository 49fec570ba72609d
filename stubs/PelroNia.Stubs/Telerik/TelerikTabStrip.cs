// Stand-in for the Telerik.Blazor package (Telerik UI for Blazor): TelerikTabStrip and TabStripTab.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components
{
    /// <summary>
    /// A row of tab headers (each TabStripTab draws its own) and, below it, the content of the
    /// tab at ActiveTabIndex. A click on a header shows that tab and raises ActiveTabIndexChanged.
    /// </summary>
    public class TelerikTabStrip : ComponentBase
    {
        [Parameter] public int ActiveTabIndex { get; set; }
        [Parameter] public EventCallback<int> ActiveTabIndexChanged { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        // The tabs in the order they first rendered, which is their order in the markup.
        private readonly List<TabStripTab> tabs = new();

        internal void AddTab(TabStripTab tab)
        {
            tabs.Add(tab);
            StateHasChanged();
        }

        internal void RemoveTab(TabStripTab tab) => tabs.Remove(tab);

        internal bool IsActive(TabStripTab tab) => tabs.IndexOf(tab) == ActiveTabIndex;

        internal async Task SelectTab(TabStripTab tab)
        {
            ActiveTabIndex = tabs.IndexOf(tab);
            StateHasChanged();
            await ActiveTabIndexChanged.InvokeAsync(ActiveTabIndex);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tabstrip " + Class);

            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", "tabstrip-tabs");
            builder.OpenComponent<CascadingValue<TelerikTabStrip>>(4);
            builder.AddAttribute(5, "Value", this);
            builder.AddAttribute(6, "IsFixed", true);
            builder.AddAttribute(7, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.CloseElement();

            TabStripTab active = ActiveTabIndex >= 0 && ActiveTabIndex < tabs.Count ? tabs[ActiveTabIndex] : null;
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tabstrip-content");
            builder.AddContent(10, active?.Content ?? active?.ChildContent);
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    /// <summary>
    /// One tab of the enclosing TelerikTabStrip: draws its header (HeaderTemplate, or else Title);
    /// the strip shows its Content, or its ChildContent when the content is written straight inside.
    /// </summary>
    public class TabStripTab : ComponentBase, IDisposable
    {
        [Parameter] public string Title { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public RenderFragment HeaderTemplate { get; set; }
        [Parameter] public RenderFragment Content { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        [CascadingParameter] private TelerikTabStrip TabStrip { get; set; }

        protected override void OnInitialized() => TabStrip.AddTab(this);

        public void Dispose() => TabStrip.RemoveTab(this);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "tabstrip-tab " + Class + (TabStrip.IsActive(this) ? " active" : ""));
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create(this, () => TabStrip.SelectTab(this)));
            if (HeaderTemplate != null)
                builder.AddContent(3, HeaderTemplate);
            else
                builder.AddContent(4, Title);
            builder.CloseElement();
        }
    }
}
