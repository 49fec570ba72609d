// Stand-in for the Telerik.Blazor package (Telerik UI for Blazor): TelerikCalendar.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components
{
    /// <summary>
    /// A date &lt;input&gt;; picking a day raises ValueChanged with that day at 00:00.
    /// </summary>
    public class TelerikCalendar : ComponentBase
    {
        /// <summary>The day whose month a calendar would show; a date input has no separate view.</summary>
        [Parameter] public DateTime Date { get; set; }
        [Parameter] public DateTime Value { get; set; }
        [Parameter] public EventCallback<DateTime> ValueChanged { get; set; }
        [Parameter] public Expression<Func<DateTime>> ValueExpression { get; set; }

        private async Task OnChange(ChangeEventArgs e)
        {
            if (DateTime.TryParseExact(e.Value as string, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day))
                await ValueChanged.InvokeAsync(day);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "date");
            builder.AddAttribute(2, "class", "calendar");
            builder.AddAttribute(3, "value", Value == default ? "" : Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
            builder.CloseElement();
        }
    }
}
