/*
 * Tests WikimediaClient against a local copy of the Commons API. A class fixture starts the server
 * once for the test class and points BANKNOTEDESK_WIKIMEDIA_API at it, then clears the variable
 * and stops the server after the last test.
 */
using Xunit;
using System.Net;
using System.Net.Sockets;
using BanknoteDesk.Import.Wikimedia;
using Microsoft.AspNetCore.Builder;
using ServerStandIns;

namespace BanknoteDesk.Tests.Wikimedia;

/// <summary>Runs the Commons API stand-in and points BANKNOTEDESK_WIKIMEDIA_API at it.</summary>
public sealed class WikimediaStandIn : IAsyncLifetime
{
    private WebApplication? _app;

    public async Task InitializeAsync()
    {
        // Binding to port 0 makes the OS pick a free port; the listener is stopped so the server
        // can bind to that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _app = StandInServer.Build(port, Path.GetTempPath());
        await _app.StartAsync();
        Environment.SetEnvironmentVariable("BANKNOTEDESK_WIKIMEDIA_API", $"http://127.0.0.1:{port}/w/api.php");
    }

    public async Task DisposeAsync()
    {
        // The variable is cleared before the server stops, so code that runs later no longer
        // points at a closed port.
        Environment.SetEnvironmentVariable("BANKNOTEDESK_WIKIMEDIA_API", null);
        if (_app is not null) await _app.DisposeAsync();
    }
}

public class WikimediaClientTests : IClassFixture<WikimediaStandIn>
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own HttpClient.
    /// </summary>
    private readonly WikimediaClient _client = new(new HttpClient());

    [Fact]
    public async Task Search_ReadsLicenceArtistAndCreditWithoutHtml()
    {
        var images = await _client.SearchAsync("Saint-Exupéry", 10);

        // Both the recto and the verso match; the asserts below check that the credit and artist
        // fields come back as plain text.
        Assert.Equal(2, images.Count);
        var recto = images.Single(i => i.Title.Contains("recto"));
        Assert.Equal(("CC BY-SA 4.0", "Numis", "Travail personnel"), (recto.LicenseShortName, recto.Artist, recto.CreditLine));
        Assert.False(recto.IsCommercialWhitelisted);
        var verso = images.Single(i => i.Title.Contains("verso"));
        Assert.Equal("Own work & scan", verso.CreditLine);
        Assert.True(verso.IsCommercialWhitelisted && verso.RequiresAttribution);
    }

    [Fact]
    public async Task Search_WithoutMatch_ReturnsEmptyList() => Assert.Empty(await _client.SearchAsync("zeppelin", 5));
}
