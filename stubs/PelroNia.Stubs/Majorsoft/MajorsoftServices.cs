// Stand-in for the Majorsoft.Blazor.Components.Maps and Majorsoft.Blazor.Components.Common.JsInterop
// packages: the app only registers these two services (Program.cs) and never calls them.

namespace Majorsoft.Blazor.Components.Maps.Google
{
    public class GoogleMapService
    {
    }
}

namespace Majorsoft.Blazor.Components.Common.JsInterop.Geo
{
    public class GeolocationService
    {
    }
}
