/*
 * Tests the photo identification service against the local HTTP server, which
 * BANKNOTEDESK_VISION_ENDPOINT points to. Each service reads its provider and key from a
 * SettingsStore saved under a fresh temp folder. The tests check that replies are parsed and that
 * an unconfigured provider or a server error gives a failed result.
 */
using Xunit;
using BanknoteDesk.Core.Settings;
using BanknoteDesk.Infrastructure;

namespace BanknoteDesk.Tests.Updates;

[Collection("Updates")]
public class VisionTests
{
    /// <summary>
    /// The settings are saved before the service is constructed, so the service reads this provider
    /// and key from the store.
    /// </summary>
    private static VisionIdentificationService Service(VisionProvider provider, string? key)
    {
        var store = new SettingsStore(new AppPaths(StandIn.TempDir()));
        store.Save(new AppSettings { VisionProvider = provider, VisionApiKey = key });
        return new VisionIdentificationService(store);
    }

    /// <summary>
    /// The expected text gives the image count and sizes: the front (3 bytes) and the back (5
    /// bytes), or only the back when the front path is null.
    /// </summary>
    [Theory]
    [InlineData(VisionProvider.Claude, true, "2 image(s) of 3, 5 bytes")]
    [InlineData(VisionProvider.OpenAI, false, "1 image(s) of 5 bytes")]
    public async Task Identify_sends_the_photos_and_reads_the_reply(VisionProvider provider, bool withFront, string expected)
    {
        var dir = StandIn.TempDir();
        File.WriteAllBytes(Path.Combine(dir, "front.jpg"), [1, 2, 3]);
        File.WriteAllBytes(Path.Combine(dir, "back.png"), [1, 2, 3, 4, 5]);
        var (app, url) = await StandIn.StartAsync(dir);
        // The discard still holds the app, so the server is disposed when the test ends.
        await using var _ = app;
        Environment.SetEnvironmentVariable("BANKNOTEDESK_VISION_ENDPOINT", url);

        var result = await Service(provider, "test-key")
            .IdentifyAsync(withFront ? Path.Combine(dir, "front.jpg") : null!, Path.Combine(dir, "back.png"));

        Assert.True(result.Success, result.Error);
        Assert.Equal("low", result.Confidence);
        Assert.Contains(expected, result.Description);
        Assert.Null(result.Authority);
    }

    /// <summary>
    /// A null key, a whitespace-only key, and provider None with a key all count as not configured.
    /// </summary>
    [Theory]
    [InlineData(VisionProvider.Claude, null)]
    [InlineData(VisionProvider.OpenAI, " ")]
    [InlineData(VisionProvider.None, "key")]
    public async Task Provider_without_key_is_not_configured(VisionProvider provider, string? key)
    {
        var service = Service(provider, key);

        Assert.False(service.IsConfigured);
        // The paths do not exist; the assertion needs only a failed result.
        Assert.False((await service.IdentifyAsync("a.jpg", "b.jpg")).Success);
    }

    [Fact]
    public async Task Server_error_gives_failure_with_reason()
    {
        var dir = StandIn.TempDir();
        File.WriteAllBytes(Path.Combine(dir, "front.jpg"), [1, 2, 3]);
        var (app, url) = await StandIn.StartAsync(dir);
        await using var _ = app;
        // The unknown path makes the server answer 404, and the failure reason starts with that
        // status code; the back path is empty.
        Environment.SetEnvironmentVariable("BANKNOTEDESK_VISION_ENDPOINT", url + "/no-such-api");

        var result = await Service(VisionProvider.Claude, "test-key").IdentifyAsync(Path.Combine(dir, "front.jpg"), "");

        Assert.False(result.Success);
        Assert.StartsWith("404", result.Error);
    }
}
