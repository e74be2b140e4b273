using Xunit;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using ServerStandIns;

namespace BanknoteDesk.Tests.Updates;

// The update and vision tests set process-wide endpoint variables, so they run one at a time.
[CollectionDefinition("Updates")]
public class UpdatesCollection { }

internal static class StandIn
{
    public static string TempDir() => Directory.CreateTempSubdirectory("bd-upd-").FullName;

    /// <summary>Starts the server stand-ins on a free port, serving updates from folder.</summary>
    public static async Task<(WebApplication App, string Url)> StartAsync(string folder)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var app = StandInServer.Build(port, folder);
        await app.StartAsync();
        return (app, $"http://127.0.0.1:{port}");
    }
}
