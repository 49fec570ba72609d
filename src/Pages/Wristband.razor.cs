/*
 * Binds a wristband to a player for the match given in the route. The scan button sets
 * ShowScanBarcode, which shows a popup holding a BarcodeReader, and keeps retrying a JS focus
 * call. The first barcode received while the popup is open is copied into BarCode and the popup is
 * closed. OnBarcodeRead then reduces link-like values to their last path segment and sends a
 * BindPlayerWristband request through ExecuteServiceAsync. On success it stores the wristband flag
 * in ConfigService and calls Navigate, which picks either the back target or a match page.
 */
using Blazored.LocalStorage;
using BlazorBarcodeScanner.ZXing.JS;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using PelroNiaAPI;
using PelroNia.Client.Auth;
using PelroNia.Client.Services;
using PelroNia.Client.Shared;
using PelroNia.Client.Shared.PageLayouts;
using Radzen;
using PelroNia.Client.Model;

namespace PelroNia.Client.Pages
{
    [Authorize]
    [Route("/Wristband/{MatchID:double}")]
    public class Wristband : PGPage
    {
        /// <summary>
        /// Filled from the route segment, which is constrained to double. It is sent as Match_id
        /// and interpolated into both navigation paths.
        /// </summary>
        [Parameter]
        public double MatchID { get; set; }
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }
        private async Task LocalReceivedBarcodeText(BarcodeReceivedEventArgs args)
        {
            // Only a read that arrives while the popup is open is handled. The flag is cleared
            // before the await, so later callbacks are ignored and the reader leaves the render
            // tree on the next render.
            if (ShowScanBarcode)
            {
                BarCode = args.BarcodeText;
                ShowScanBarcode = false;
                await OnBarcodeRead();
                StateHasChanged();
            }
        }
        /// <summary>
        /// Retries the ManageFocus JS call whenever it throws, waiting time ms and adding 100 each
        /// round. Failures at 100, 200, ... 3000 ms each trigger a delay (30 waits, 46,500 ms in
        /// total). A failure at 3100 returns quietly, for up to 31 attempts.
        /// </summary>
        public async Task FocusCamera(int time = 100)
        {
            try
            {

                await jsRuntime.InvokeAsync<string>("ManageFocus");
            }
            catch (Exception ex)
            {
                if (time > 3000) { return; }
                await Task.Delay(time);
                await FocusCamera(time + 100);
            }
        }
        /// <summary>
        /// Returns the text after the last '/', so "a.app/w/XYZ" gives "XYZ" and a trailing '/'
        /// gives an empty string. Split on a non-null string always yields at least one element. A
        /// null link throws inside the try, shows the error popup and returns null.
        /// </summary>
        public string ExtractCodeFromLink(string link)
        {
            var res = link;
            try
            {

                res = link.Split('/').Last();
            }
            catch (Exception ex)
            {

                PopError("Errore nella lettura del codice qr", null, true, false);

            }
            return res;
        }
        public async Task OnBarcodeRead()
        {

            // Only dotted values containing "app" or "mypg" are treated as links. Both checks can
            // run, and the second sees the already-trimmed value. Codes without a dot are sent
            // unchanged.
            if (BarCode.Contains('.'))
            {
                if (BarCode.Contains("app"))
                {
                    BarCode = ExtractCodeFromLink(BarCode);
                }
                if (BarCode.Contains("mypg"))
                {
                    BarCode = ExtractCodeFromLink(BarCode);
                }
            }

            // The first lambda builds and sends the request. The second receives its result.
            await ExecuteServiceAsync(async () =>
            {
                var request = new BindPlayerWristbandRequest();
                request.Wristband_code = BarCode;
                request.Match_id = MatchID;
                return await Client.BindPlayerWristbandAsync(request);
            }, async (r) =>
            {
                // On error the page stays open with the popup message, so the user can scan again.
                // Any other status marks the wristband as set and leaves the page.
                if (r.Status == (double)PGResultEnum.Error)
                {
                    ConfigService.SetWristband(false);
                    PopError(r.Message, null, true, true);
                }
                else
                {
                    ConfigService.SetWristband(true);
                    await Navigate();
                }

            }, true, true);
        }
        public async Task Navigate()
        {
            // With a navigation intent set, the target comes from BackService for the current
            // base-relative path. Otherwise the match owner goes to CreateTeam and everyone else
            // goes to GameProgress. If both the current match and the login are null, the
            // null-to-null comparison is true, so CreateTeam is chosen.
            if (!string.IsNullOrEmpty(BackService.GetNavigationIntent()))
            {
                var url = await BackService.BackOf(NavManager.ToBaseRelativePath(NavManager.Uri));
                GoToPage(null, url);
            }
            else
            {
                var login = await LoginService.GetLogin();
                if (ConfigService.GetCurrentMatch()?.Id_owner == login?.Id)
                    GoToPage(null, $"CreateTeam/{MatchID}");
                else
                    GoToPage(null, $"GameProgress/{MatchID}");
            }
        }
        /// <summary>
        /// Controls both the popup's visibility and whether scanned text is accepted.
        /// </summary>
        private bool ShowScanBarcode { get; set; } = false;
        public string BarCode { get; set; }
        public void CloseScanner()
        {
            // This is a toggle, not a reset. From the close button the flag is true, so the popup
            // closes.
            ShowScanBarcode = !ShowScanBarcode;
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackLayout>(0);
            builder.AddAttribute(1, "Class", "PGPContent PGPWristband PGWhite PGNoBorder");
            builder.AddAttribute(2, "Header", (RenderFragment)(header =>
            {
                // While IsBusy is true, the header shows only a spinner in place of the title.
                if (IsBusy)
                {
                    header.AddMarkupContent(3, "<div class=\"spinner\"></div>");
                    return;
                }
                header.OpenElement(4, "h1");
                header.AddContent(5, Translate("GET YOUR WRISTBAND", false));
                header.CloseElement();
            }));
            builder.AddAttribute(6, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(7, "div");
                body.AddAttribute(8, "class", "PGWristbandHome");
                body.AddMarkupContent(9, "<div class=\"PGWristbandImage\"></div>\r\n\r\n");

                body.OpenElement(10, "button");
                body.AddAttribute(11, "class", "PGButton Primary");
                body.AddAttribute(12, "type", "button");
                // The flag is set before focusing. Once the handler first awaits, the component
                // re-renders, so the popup is shown while FocusCamera is still retrying.
                body.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    ShowScanBarcode = true;
                    await FocusCamera(100);
                }));
                body.AddContent(14, Translate("SCAN QR CODE", false));
                body.CloseElement();

                // The skip option appears only when there is no navigation intent to return to.
                if (string.IsNullOrEmpty(BackService.GetNavigationIntent()))
                {
                    body.OpenElement(15, "button");
                    body.AddAttribute(16, "class", "PGButton Primary");
                    body.AddAttribute(17, "type", "button");
                    body.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Navigate));
                    body.AddContent(19, Translate("I DON'T WANT A WRISTBAND", false));
                    body.CloseElement();
                }

                body.OpenElement(20, "input");
                body.AddAttribute(21, "type", "text");
                body.AddAttribute(22, "class", "form-control");
                body.AddAttribute(23, "style", "min-width: 100px;");
                body.AddAttribute(24, "placeholder", "BarCode");
                body.AddAttribute(25, "value", BindConverter.FormatValue(BarCode));
                // Two-way binding: onchange writes the typed text into BarCode.
                // SetUpdatesAttributeName marks value as the attribute this event updates.
                body.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, value => BarCode = value, BarCode));
                body.SetUpdatesAttributeName("value");
                body.CloseElement();

                if (ShowScanBarcode)
                {
                    body.OpenElement(27, "div");
                    body.AddAttribute(28, "class", "scannerPopupDiv");
                    body.OpenElement(29, "div");
                    body.AddAttribute(30, "class", "scannerPopup");

                    body.OpenElement(31, "button");
                    body.AddAttribute(32, "type", "button");
                    // A plain Func<Task> handler targeting this component. CloseScanner also
                    // re-renders explicitly.
                    body.AddAttribute(33, "onclick", (Func<Task>)(() =>
                    {
                        CloseScanner();
                        return Task.CompletedTask;
                    }));
                    body.AddAttribute(34, "class", "btn btn-info p-2 m-1 w-25 CloseScannerButton");
                    body.AddAttribute(35, "id", "closeButton");
                    body.AddMarkupContent(36, "<i class=\"fas fa-times\"></i>");
                    body.CloseElement();

                    body.AddMarkupContent(37, "\r\n            ");
                    // Exists only while ShowScanBarcode is true, so closing the popup removes the
                    // reader. It starts the camera itself with its controls hidden and routes
                    // reads to LocalReceivedBarcodeText.
                    body.OpenComponent<BarcodeReader>(38);
                    body.AddAttribute(39, "Title", "");
                    body.AddAttribute(40, "StartCameraAutomatically", true);
                    body.AddAttribute(41, "ShowStart", false);
                    body.AddAttribute(42, "ShowReset", false);
                    body.AddAttribute(43, "ShowToggleTorch", false);
                    body.AddAttribute(44, "ShowVideoDeviceList", false);
                    body.AddAttribute(45, "OnBarcodeReceived", EventCallback.Factory.Create<BarcodeReceivedEventArgs>(this, LocalReceivedBarcodeText));
                    body.CloseComponent();

                    body.AddMarkupContent(46, "\r\n            ");
                    body.OpenElement(47, "span");
                    body.AddAttribute(48, "style", "display:block; text-align:center; align-items:center; align-content:center");
                    body.AddContent(49, Translate("Se hai problemi a scannerizzare tramite app, scannerizza direttamente dalla tua fotocamera", false));
                    body.CloseElement();

                    // Closes scannerPopup and then scannerPopupDiv, in that order. The final
                    // CloseElement further down closes PGWristbandHome.
                    body.CloseElement();
                    body.CloseElement();
                }

                body.CloseElement();
            }));
            builder.CloseComponent();
        }

    }
}
