/*
 * Shows an authorized-only guide page at /GuidaGPSA by handing static content to BackLayout. The
 * Header fragment holds one translated instruction sentence, and the Body fragment holds four
 * numbered step images loaded from the Images folder. The page keeps no state and has no event
 * handlers. It only passes CSS classes and two render fragments to the layout.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PelroNia.Client.Shared.PageLayouts;

namespace PelroNia.Client.Pages
{
    [Authorize]
    [Route("/GuidaGPSA")]
    public class GuidaGPSAndroid : PGPage
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackLayout>(0);
            builder.AddAttribute(1, "Class", "PGPContent PGPProgress PGWhite PGNoBorder");
            // Sequence numbers continue through the nested lambdas (3 to 6). Each call site keeps
            // a fixed, unique number, so the renderer can match frames between renders.
            builder.AddAttribute(2, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(3, "span");
                header.AddContent(4, Translate("Per abilitare il GPS sul tuo dispositivo apri le impostazioni del browser e segui i seguenti passaggi dopo aver abilitato la localizzazione:", false));
                header.CloseElement();
            }));
            builder.AddAttribute(5, "Body", (RenderFragment)(body =>
            {
                // The whole image list is one markup block. To add or reorder steps, edit this
                // string.
                body.AddMarkupContent(6, "<div class=\"GPSImages\"><div class=\"GPSContainer\"><img class=\"GUIDAGPSIOS\" src=\"../Images/guidagpsa1.jpg\">\r\n            <span class=\"NumeroGuidaGPS\">1</span></div>\r\n            <div class=\"GPSContainer\"><img class=\"GUIDAGPSIOS\" src=\"../Images/guidagpsa2.jpg\">\r\n            <span class=\"NumeroGuidaGPS\">2</span></div>\r\n            <div class=\"GPSContainer\"><img class=\"GUIDAGPSIOS\" src=\"../Images/guidagpsa3.jpg\">\r\n            <span class=\"NumeroGuidaGPS\">3</span></div>\r\n            <div class=\"GPSContainer\"><img class=\"GUIDAGPSIOS\" src=\"../Images/guidagpsa4.jpg\">\r\n            <span class=\"NumeroGuidaGPS\">4</span></div></div>");
            }));
            builder.CloseComponent();
        }
    }
}
