// Stand-in for the Telerik.Blazor package (Telerik UI for Blazor): TelerikTimePicker<T>.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components
{
    /// <summary>
    /// A time &lt;input&gt; for a DateTime (the only T the app uses). Only the time of day of Min
    /// and Max counts; a time outside them is moved to the nearer limit. ValueChanged gets the
    /// date of Value with the chosen time.
    /// </summary>
    public class TelerikTimePicker<T> : ComponentBase
    {
        /// <summary>The browser's time input shows the time in its own format.</summary>
        [Parameter] public string Format { get; set; }
        [Parameter] public T Min { get; set; }
        [Parameter] public T Max { get; set; }
        [Parameter] public string Id { get; set; }
        [Parameter] public T Value { get; set; }
        [Parameter] public EventCallback<T> ValueChanged { get; set; }
        [Parameter] public Expression<Func<T>> ValueExpression { get; set; }

        private static DateTime AsDateTime(T value) => (DateTime)(object)value;

        private static string AsText(T value) => AsDateTime(value).ToString("HH:mm", CultureInfo.InvariantCulture);

        private async Task OnChange(ChangeEventArgs e)
        {
            if (!TimeSpan.TryParse(e.Value as string, CultureInfo.InvariantCulture, out TimeSpan time))
                return;

            TimeSpan min = AsDateTime(Min).TimeOfDay;
            TimeSpan max = AsDateTime(Max).TimeOfDay;
            if (time < min)
                time = min;
            if (time > max)
                time = max;

            await ValueChanged.InvokeAsync((T)(object)(AsDateTime(Value).Date + time));
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "time");
            builder.AddAttribute(2, "id", Id);
            builder.AddAttribute(3, "min", AsText(Min));
            builder.AddAttribute(4, "max", AsText(Max));
            builder.AddAttribute(5, "value", AsText(Value));
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }
    }
}
