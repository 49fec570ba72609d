// Stand-in for the BrowserInterop package: window.navigator.geolocation.getCurrentPosition,
// reached through the module wwwroot/geolocation.js (served as _content/PelroNia.Stubs/geolocation.js).
using Microsoft.JSInterop;
using BrowserInterop.Geolocation;

namespace BrowserInterop.Extensions
{
    /// <summary>
    /// Reaches the browser's geolocation through a chain of objects: Window on the JS runtime, then
    /// Navigator, then Geolocation, each only passing the same runtime on. GetCurrentPosition
    /// imports a JavaScript module on every call, passes the options with the time spans as whole
    /// milliseconds, and wraps the answer in a GeolocationResult.
    /// </summary>
    public static class BrowserInteropJsRuntimeExtension
    {
        /// <summary>The browser window, as seen through the given JS runtime.</summary>
        public static Task<WindowInterop> Window(this IJSRuntime jsRuntime) => Task.FromResult(new WindowInterop(jsRuntime));
    }
}

namespace BrowserInterop
{
    public class WindowInterop
    {
        private readonly IJSRuntime jsRuntime;

        internal WindowInterop(IJSRuntime jsRuntime) => this.jsRuntime = jsRuntime;

        public Task<WindowNavigator> Navigator() => Task.FromResult(new WindowNavigator(jsRuntime));
    }

    public class WindowNavigator
    {
        internal WindowNavigator(IJSRuntime jsRuntime) => Geolocation = new WindowNavigatorGeolocation(jsRuntime);

        public WindowNavigatorGeolocation Geolocation { get; }
    }
}

namespace BrowserInterop.Geolocation
{
    public class WindowNavigatorGeolocation
    {
        private readonly IJSRuntime jsRuntime;

        internal WindowNavigatorGeolocation(IJSRuntime jsRuntime) => this.jsRuntime = jsRuntime;

        /// <summary>
        /// Asks the browser for its position once. A refused, failed or unsupported request gives a
        /// result whose Location is null.
        /// </summary>
        public async Task<GeolocationResult> GetCurrentPosition(PositionOptions options)
        {
            await using IJSObjectReference module = await jsRuntime.ImportGeolocationModule();
            GeolocationPosition location = await module.InvokeAsync<GeolocationPosition>("getCurrentPosition", new
            {
                enableHighAccuracy = options.EnableHighAccuracy,
                maximumAge = (long)options.MaximumAgeTimeSpan.TotalMilliseconds,
                timeout = (long)options.TimeoutTimeSpan.TotalMilliseconds,
            });
            return new GeolocationResult { Location = location };
        }
    }

    public class PositionOptions
    {
        public bool EnableHighAccuracy { get; set; }
        public TimeSpan MaximumAgeTimeSpan { get; set; }
        public TimeSpan TimeoutTimeSpan { get; set; }
    }

    public class GeolocationResult
    {
        public GeolocationPosition Location { get; set; }
    }

    public class GeolocationPosition
    {
        public GeolocationCoordinates Coords { get; set; }
    }

    public class GeolocationCoordinates
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class JSRuntimeExtensions
    {
        internal static ValueTask<IJSObjectReference> ImportGeolocationModule(this IJSRuntime jsRuntime)
            => jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/PelroNia.Stubs/geolocation.js");
    }
}
