/*
 * Drives LicenseEngine with its real store, token verifier, HTTP client and fingerprint service.
 * The licence server variable points at a loopback port chosen per test. Each instance has its own
 * temporary folder for the stored licence, and Dispose clears the variable and deletes that
 * folder. With nothing listening on the port the engine stays locked; with the server from
 * StandInServer.Build it gets a refusal message.
 */
using Xunit;
using System.Net;
using System.Net.Sockets;
using BanknoteDesk.Core.Licensing;
using BanknoteDesk.Infrastructure;
using BanknoteDesk.Infrastructure.Licensing;
using ServerStandIns;

namespace BanknoteDesk.Tests.Licensing;

// Les tests qui posent BANKNOTEDESK_LICENSE_SERVER restent dans cette classe : xunit les passe l'un après l'autre.
public class LicenseEngineTests : IDisposable
{
    private const string ServerVariable = "BANKNOTEDESK_LICENSE_SERVER";
    private readonly string _dir = Directory.CreateTempSubdirectory("bnd-licence-").FullName;

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(ServerVariable, null);
        Directory.Delete(_dir, true);
    }

    private LicenseEngine Engine(int port)
    {
        // The variable is set before ProductConfigProvider and the other parts are built, so the
        // engine is assembled while the local URL for this port is in place.
        Environment.SetEnvironmentVariable(ServerVariable, $"http://127.0.0.1:{port}/license/");
        var config = new ProductConfigProvider();
        return new LicenseEngine(new LicenseStore(new AppPaths(_dir)), new LicenseTokenVerifier(config, new Ed25519SignatureVerifier()),
            new HttpLicenseServerClient(config), new DeviceFingerprintService(), config, TimeProvider.System);
    }

    private static int FreePort()
    {
        // Port 0 lets the system pick an unused loopback port, and the listener is stopped at once
        // so the port is free for a server or the engine's client.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task StartsLockedWithoutStoredLicence()
    {
        // No server listens on the fresh port and the folder holds no licence file, so
        // initialization ends Locked without an expired trial.
        var engine = Engine(FreePort());
        await engine.InitializeAsync();
        Assert.Equal(LicenseMode.Locked, engine.Mode);
        Assert.False(engine.State.TrialExpired);
    }

    [Fact]
    public async Task ActivationIsRefusedByTheServerAndStaysLocked()
    {
        var port = FreePort();
        await using var server = StandInServer.Build(port, _dir);
        await server.StartAsync();
        var engine = Engine(port);
        await engine.InitializeAsync();

        // The server on this port refuses the key, and its message reaches the result word for
        // word.
        var result = await engine.ActivateAsync("collector@example.org", "ABCD-1234");

        Assert.False(result.Success);
        Assert.Equal("The licence key 'ABCD-1234' is not known for collector@example.org.", result.Message);
        Assert.Equal(LicenseMode.Locked, engine.Mode);
        Assert.False(File.Exists(Path.Combine(_dir, "license.json")));
    }

    [Fact]
    public async Task UnreachableServerGivesTheUnavailableResult()
    {
        var engine = Engine(FreePort());
        // ActivateAsync is called without InitializeAsync; the failed connection must give a
        // result equal to a failure carrying LicenseEngine.Unreachable.
        var result = await engine.ActivateAsync("collector@example.org", "ABCD-1234");
        Assert.Equal(new LicenseResult(false, LicenseEngine.Unreachable), result);
        Assert.Equal(LicenseMode.Locked, engine.Mode);
    }

    [Theory]
    [InlineData(LicenseMode.Trial, 1.2, 2)]
    [InlineData(LicenseMode.Trial, 1.0, 1)]
    [InlineData(LicenseMode.Trial, -3.0, 0)]
    [InlineData(LicenseMode.Full, 5.0, null)]
    public void TrialDaysLeftRoundsUpAndNeverDropsBelowZero(LicenseMode mode, double daysLeft, int? expected)
    {
        // Worked cases: 1.2 days left rounds up to 2, and exactly 1.0 stays 1. Three days past
        // gives 0 instead of a negative count, and a full licence has no trial days, so null.
        var now = new DateTime(2025, 3, 1, 12, 0, 0, DateTimeKind.Utc);
        var state = new LicenseState { Mode = mode, ExpiresAt = now.AddDays(daysLeft) };
        Assert.Equal(expected, state.TrialDaysLeft(now));
    }
}
