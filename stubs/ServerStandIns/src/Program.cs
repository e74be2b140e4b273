// Stand-in for the outside servers the program talks to (licence, updates, vision API, Wikimedia
// Commons API), none of which can be reached here. One small web server on 127.0.0.1; each
// stood-in server is mapped by its own file.
//   dotnet run --project stubs/ServerStandIns -- [port] [updates folder]
namespace ServerStandIns;

public static class StandInServer
{
    public const int DefaultPort = 5199;

    public static async Task Main(string[] args)
    {
        var port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : DefaultPort;
        var updates = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "updates");
        var app = Build(port, updates);
        Console.WriteLine($"Server stand-ins on http://127.0.0.1:{port}/ (updates from {updates})");
        await app.RunAsync();
    }

    /// <summary>Builds the server on 127.0.0.1:port; tests start it with StartAsync.</summary>
    public static WebApplication Build(int port, string updatesFolder)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        var app = builder.Build();
        app.Urls.Add($"http://127.0.0.1:{port}");
        LicenseServer.Map(app);
        UpdateServer.Map(app, updatesFolder);
        VisionApi.Map(app);
        WikimediaApi.Map(app);
        return app;
    }
}
