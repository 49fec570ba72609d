// Stand-in for the BlazorBarcodeScanner.ZXing.JS package: BarcodeReader and BarcodeReceivedEventArgs.
// The camera is not rebuilt: the user types or pastes the code and presses the button.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BlazorBarcodeScanner.ZXing.JS
{
    public class BarcodeReceivedEventArgs : EventArgs
    {
        public string BarcodeText { get; set; }
    }

    /// <summary>
    /// A text field and a button; the button raises OnBarcodeReceived with the typed text.
    /// The camera switches (StartCameraAutomatically, ShowStart, ShowReset, ShowToggleTorch,
    /// ShowVideoDeviceList) are accepted and have nothing to act on.
    /// </summary>
    public class BarcodeReader : ComponentBase
    {
        [Parameter] public string Title { get; set; }
        [Parameter] public bool StartCameraAutomatically { get; set; }
        [Parameter] public bool ShowStart { get; set; }
        [Parameter] public bool ShowReset { get; set; }
        [Parameter] public bool ShowToggleTorch { get; set; }
        [Parameter] public bool ShowVideoDeviceList { get; set; }
        [Parameter] public EventCallback<BarcodeReceivedEventArgs> OnBarcodeReceived { get; set; }

        private string code = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "barcode-reader");
            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(2, "h4");
                builder.AddContent(3, Title);
                builder.CloseElement();
            }
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "text");
            builder.AddAttribute(6, "placeholder", "Code");
            builder.AddAttribute(7, "value", code);
            builder.AddAttribute(8, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => code = e.Value as string));
            builder.CloseElement();
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create(this, () => OnBarcodeReceived.InvokeAsync(new BarcodeReceivedEventArgs { BarcodeText = code })));
            builder.AddContent(12, "OK");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
