/*
 * Entry point of the WebAssembly client. It builds the host, mounts App on the #app element,
 * registers the services the components inject, points the API client at the backend, and then
 * runs the host.
 */
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Components;
using System.Net.Http;
using Telerik.Blazor;
using PelroNia.Client;
using PelroNia.Client.Services.Interfaces;
using PelroNia.Client.Services;
using Blazored.LocalStorage;
using PelroNia.Client.Auth;
using Majorsoft.Blazor.Components.Maps.Google;
using Majorsoft.Blazor.Components.Common.JsInterop.Geo;
using Microsoft.AspNetCore.Authorization;
using BrowserInterop;

namespace PelroNia.Client
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);
            builder.RootComponents.Add<App>("#app");

            // This HttpClient is bound to the host's base address, which is separate from the API
            // client's address set below.
            builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });

            // The backend's base address (wwwroot/appsettings.json); empty means the app's own origin.
            var apiBaseUrl = builder.Configuration["ApiBaseUrl"];
            // Assigned before the host is built, so every API client created afterwards starts
            // from this address.
            PelroNiaAPI.Client.DefaultBaseUrl = string.IsNullOrEmpty(apiBaseUrl) ? builder.HostEnvironment.BaseAddress : apiBaseUrl;

            builder.Services.AddBlazoredLocalStorage();
            builder.Services.AddTelerikBlazor();
            builder.Services.AddScoped<GoogleMapService>();
            builder.Services.AddScoped<GeolocationService>();
            
            builder.Services.AddAuthorizationCore();
            // One scoped instance fills three roles. The two registrations below resolve to this
            // same object, so the login service and the authentication state the components see
            // stay in step within a scope.
            builder.Services.AddScoped<CustomAuthStateProvider>();
            builder.Services.AddScoped<AuthenticationStateProvider>(provider => provider.GetRequiredService<CustomAuthStateProvider>());
            builder.Services.AddScoped<ILoginService>(provider => provider.GetRequiredService<CustomAuthStateProvider>());

            builder.Services.AddOptions();
            builder.Services.AddSingleton<ModalService>();

            builder.Services.AddScoped<ConfigService>();
            builder.Services.AddScoped<SyncService>();
            builder.Services.AddScoped<IBackService, BackService>();

            await builder.Build().RunAsync();
        }
    }
}
