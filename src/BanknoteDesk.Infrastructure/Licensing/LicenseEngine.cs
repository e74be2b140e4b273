/*
 * Keeps the app's current licence state by re-evaluating the stored token offline after every
 * change, and raises StateChanged each time. The online actions run through CallAsync, which turns
 * server refusals and outages into a failed LicenseResult. ValidateAsync also clears the stored
 * token on a refusal or an invalid verdict, and stamps LastValidationAt on success, which is what
 * keeps the offline grace window open. Device counts exist only in memory, taken from the last
 * server reply.
 */
using BanknoteDesk.Core.Licensing;
using BanknoteDesk.Core.Product;

namespace BanknoteDesk.Infrastructure.Licensing;

/// <summary>
/// Mode and state from the stored token, checked offline by the token verifier: none or refused →
/// Locked; trial past ExpiresAt → Locked with TrialExpired; trial → Trial; licence → Full. A token
/// counts offline for OfflineGraceDays after its last online validation, then locks until one succeeds.
/// </summary>
public sealed class LicenseEngine(ILicenseStore store, ILicenseTokenVerifier verifier, ILicenseServerClient server,
    IDeviceFingerprintService device, IProductConfigProvider config, TimeProvider time) : ILicenseEngine
{
    public const string Unreachable = "The licence server is unreachable; try again later.";
    private int? _activeDevices, _maxDevices; // from the server's last reply, not from the token

    public LicenseMode Mode => State.Mode;
    public LicenseState State { get; private set; } = new() { Mode = LicenseMode.Locked };
    public event EventHandler? StateChanged;

    private DateTime Now => time.GetUtcNow().UtcDateTime;

    public async Task InitializeAsync(CancellationToken ct = default)
    {
        // Refreshing first means State reflects the stored token even when the online check below
        // fails.
        Refresh();
        // Jeton vérifié : revalidation en ligne ; hors ligne, le délai de grâce s'applique.
        if (State.LicenseType is not null && !State.TrialExpired) await ValidateAsync(ct);
    }

    public void Refresh() => Refresh(null);

    /// <summary>
    /// A notice passed in wins over Evaluate's own messages, because Evaluate mostly fills Notice
    /// with ??=.
    /// </summary>
    private void Refresh(string? notice)
    {
        State = Evaluate(store.Load(), notice);
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    private LicenseState Evaluate(StoredLicense stored, string? notice)
    {
        var product = config.Get();
        var state = new LicenseState
        {
            Mode = LicenseMode.Locked, DeviceHash = device.Fingerprint(), LastValidationAt = stored.LastValidationAt,
            MaxDevices = _maxDevices ?? product.MaxDevices, ActiveDevices = _activeDevices ?? 0, Notice = notice!,
        };
        if (string.IsNullOrEmpty(stored.RawToken)) return state;
        LicenseToken token;
        // Any verifier failure (format, signature or product) locks the state, and the exception's
        // message becomes the notice unless one was given.
        try { token = verifier.Verify(stored.RawToken); }
        catch (Exception e) { state.Notice ??= e.Message; return state; }
        (state.LicenseType, state.Email, state.ExpiresAt) = (token.LicenseType, token.Email, token.ExpiresAt);
        if (!string.Equals(token.DeviceHash, state.DeviceHash, StringComparison.OrdinalIgnoreCase))
            state.Notice ??= "The licence was issued for another device.";
        else if (token.IsTrial && token.ExpiresAt is { } end && end.ToUniversalTime() <= Now)
            (state.TrialExpired, state.Notice) = (true, notice ?? "The trial has ended.");
        else if (stored.LastValidationAt is not { } last || Now - last.ToUniversalTime() > TimeSpan.FromDays(product.OfflineGraceDays))
            state.Notice ??= $"The licence has not been validated online for {product.OfflineGraceDays} days.";
        else
            state.Mode = token.IsTrial ? LicenseMode.Trial : LicenseMode.Full;
        return state;
    }

    public Task<LicenseResult> ActivateAsync(string email, string key, CancellationToken ct = default) => CallAsync(async () =>
    {
        var activation = await server.ActivateAsync(email, key, device.Fingerprint(), ct);
        // The new token is evaluated as if just validated online, so only the signature, the
        // device or trial expiry can still refuse it.
        var stored = new StoredLicense { RawToken = activation.RawToken, LastValidationAt = Now };
        var state = Evaluate(stored, null);
        if (!state.IsUnlocked) return new(false, state.Notice);
        (_activeDevices, _maxDevices) = (activation.ActiveDevices, activation.MaxDevices);
        // Saving only after that check keeps a token for another device, or for an expired trial,
        // off the disk.
        store.Save(stored);
        Refresh();
        return new(true, "Licence activated.");
    });

    public Task<LicenseResult> RequestTrialAsync(string email, CancellationToken ct = default) => CallAsync(async () =>
    {
        await server.RequestTrialAsync(email, ct);
        return new(true, $"Trial requested: its key is sent to {email}.");
    });

    public Task<LicenseResult> ValidateAsync(CancellationToken ct = default) => CallAsync(async () =>
    {
        var stored = store.Load();
        if (stored.RawToken.Length == 0) return new(false, "No licence is stored on this device.");
        ServerValidation validation;
        try { validation = await server.ValidateAsync(stored.RawToken, ct); }
        catch (LicenseRejectedException e) { store.Clear(); Refresh(e.Message); throw; }
        catch (LicenseServerUnavailableException) { Refresh(Unreachable); throw; }
        (_activeDevices, _maxDevices) = (validation.ActiveDevices, validation.MaxDevices);
        // An invalid verdict also clears the stored token; the device counts were already taken
        // from this reply.
        if (!validation.Valid)
        {
            store.Clear();
            Refresh(validation.Notice.Length > 0 ? validation.Notice : "The licence is no longer valid.");
            return new(false, State.Notice);
        }
        // Only a valid verdict moves LastValidationAt forward, which restarts the offline grace
        // period.
        stored.LastValidationAt = Now;
        store.Save(stored);
        Refresh(validation.Notice.Length > 0 ? validation.Notice : null);
        // A valid verdict can still leave the state locked, for example for an expired trial or
        // another device's token. The result therefore reports IsUnlocked rather than true.
        return new(State.IsUnlocked, State.Notice ?? "Licence validated.");
    });

    public Task<LicenseResult> DeactivateDeviceAsync(CancellationToken ct = default) => CallAsync(async () =>
    {
        var stored = store.Load();
        if (stored.RawToken.Length == 0) return new(false, "No licence is stored on this device.");
        await server.DeactivateAsync(stored.RawToken, ct);
        store.Clear();
        // With the counts dropped, Evaluate falls back to the product's MaxDevices and zero active
        // devices.
        _activeDevices = _maxDevices = null;
        Refresh();
        return new(true, "This device's activation is freed.");
    });

    /// <summary>
    /// Other exceptions, including cancellation, propagate to the caller.
    /// </summary>
    private static async Task<LicenseResult> CallAsync(Func<Task<LicenseResult>> call)
    {
        try { return await call(); }
        catch (LicenseRejectedException e) { return new(false, e.Message); }
        catch (LicenseServerUnavailableException) { return new(false, Unreachable); }
    }
}
