// Part of the stand-in for the app's host and backend: builds the app that serves the built
// client (static web assets of src/PelroNia.Client.csproj) and maps the host and API endpoints.
namespace PelroNiaServer;

public static class Server
{
    /// <summary>
    /// Builds the app with a fresh Store seeded from data.json; the addresses come from the args
    /// (--urls). Tests can start it in-process and read the Store from app.Services.
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ApplicationName = typeof(Server).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory,
        });

        // Without this the _framework files of the client are not found outside Development.
        builder.WebHost.UseStaticWebAssets();

        // Property names as the C# names, both ways, as PelroNiaAPI.Client sends and reads them.
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        builder.Services.AddSingleton(Store.Load(Path.Combine(AppContext.BaseDirectory, "data.json")));

        var app = builder.Build();

        app.UseBlazorFrameworkFiles();
        app.UseStaticFiles();
        Endpoints.Map(app);
        app.MapFallbackToFile("index.html");

        return app;
    }
}
