/*
 * Page at /Model whose Authorize attribute requires an authorized user; its initialization only
 * awaits the base component's OnInitializedAsync and adds no setup of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Options;
using Radzen.Blazor;
using PelroNia.Client.Shared;
using BlazorBarcodeScanner.ZXing.JS;
using Telerik.Blazor.Components;
using Microsoft.AspNetCore.WebUtilities;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Components.Authorization;
using PelroNia.Client.Shared.PageLayouts;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Forms;
using System.Net.Http.Headers;

namespace PelroNia.Client.Pages
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Route("/Model")]
    public partial class Model
    {
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }
    }
}
