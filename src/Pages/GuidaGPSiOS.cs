/*
 * Renders an authorized page at /GuidaGPS inside BackLayout, which receives a CSS class string and
 * two render fragments. The header fragment shows a translated instruction sentence. The body
 * fragment injects fixed markup with four numbered screenshots. The page has no state or event
 * handlers of its own.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using PelroNia.Client.Shared;
using PelroNia.Client.Shared.PageLayouts;

namespace PelroNia.Client.Pages;

[Authorize]
[Route("/GuidaGPS")]
public class GuidaGPSiOS : PGPage
{
    /// <summary>
    /// The sequence numbers 0 to 6 must stay unique and unchanged across renders, because Blazor's
    /// diffing matches output by these numbers.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<BackLayout>(0);
        // Several space-separated CSS classes are passed as one string to BackLayout's Class
        // parameter.
        __builder.AddAttribute(1, "Class", "PGPContent PGPProgress PGWhite PGNoBorder");
        __builder.AddAttribute(2, "Header", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(3, "span");
            // The Italian sentence is the argument to the inherited Translate call, so changing
            // its wording changes what is passed to Translate.
            __builder2.AddContent(4, base.Translate("Per abilitare il GPS sul tuo dispositivo apri le impostazioni e segui i seguenti passaggi:", false));
            __builder2.CloseElement();
        }));
        __builder.AddAttribute(5, "Body", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            // AddMarkupContent inserts this string as raw HTML, and the image paths are relative.
            // Adding a step means editing this literal: add a GPSContainer block with the next
            // number.
            __builder2.AddMarkupContent(6, "<div class=\"GPSImages\"><div class=\"GPSContainer\"><img class=\"GUIDAGPSIOS\" src=\"../Images/guida_gps_1.jpg\">\r\n            <span class=\"NumeroGuidaGPS\">1</span></div>\r\n            <div class=\"GPSContainer\"><img class=\"GUIDAGPSIOS\" src=\"../Images/guida_gps_2.jpg\">\r\n            <span class=\"NumeroGuidaGPS\">2</span></div>\r\n            <div class=\"GPSContainer\"><img class=\"GUIDAGPSIOS\" src=\"../Images/guida_gps_3.jpg\">\r\n            <span class=\"NumeroGuidaGPS\">3</span></div>\r\n            <div class=\"GPSContainer\"><img class=\"GUIDAGPSIOS\" src=\"../Images/guida_gps_4.jpg\">\r\n            <span class=\"NumeroGuidaGPS\">4</span></div></div>");
        }));
        __builder.CloseComponent();
    }
}
