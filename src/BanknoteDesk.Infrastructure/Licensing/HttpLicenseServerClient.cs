/*
 * Sends each licence action as a JSON POST to the configured server and maps the outcome onto two
 * exception types. LicenseRejectedException is thrown whenever the reply body carries an error
 * code, whatever the HTTP status. LicenseServerUnavailableException covers a missing address, a
 * network failure, a timeout, or a failed status without such a body. Every public method goes
 * through PostAsync and reads only the fields of the shared Reply record that its action needs.
 */
using System.Net.Http.Json;
using System.Text.Json;
using BanknoteDesk.Core.Licensing;
using BanknoteDesk.Core.Product;

namespace BanknoteDesk.Infrastructure.Licensing;

/// <summary>
/// JSON over HTTP to the licence server at BANKNOTEDESK_LICENSE_SERVER, else
/// ProductConfig.LicenseServerUrl: POST activate, validate, deactivate, trial. A refusal carries
/// { "error": code, "message": text }.
/// </summary>
public sealed class HttpLicenseServerClient(IProductConfigProvider config) : ILicenseServerClient
{
    /// <summary>
    /// This is resolved once, at construction. A null or blank result makes each call fail in
    /// PostAsync rather than here.
    /// </summary>
    private readonly string? _server = Environment.GetEnvironmentVariable("BANKNOTEDESK_LICENSE_SERVER") ?? config.Get().LicenseServerUrl;
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(20) };

    public async Task<ServerActivation> ActivateAsync(string email, string key, string deviceFingerprint, CancellationToken ct = default)
    {
        var r = await PostAsync("activate", new { email, key, deviceFingerprint }, ct);
        // An activation reply without a token is treated as a server fault, not as a refusal.
        return new(r.Token ?? throw new LicenseServerUnavailableException("The licence server sent no token."), r.ActiveDevices, r.MaxDevices);
    }

    public async Task<ServerValidation> ValidateAsync(string rawToken, CancellationToken ct = default)
    {
        var r = await PostAsync("validate", new { token = rawToken }, ct);
        return new(r.Valid, r.ActiveDevices, r.MaxDevices, r.Notice ?? "");
    }

    public Task DeactivateAsync(string rawToken, CancellationToken ct = default) => PostAsync("deactivate", new { token = rawToken }, ct);

    public Task RequestTrialAsync(string email, CancellationToken ct = default) => PostAsync("trial", new { email }, ct);

    private async Task<Reply> PostAsync(string action, object body, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(_server)) throw new LicenseServerUnavailableException("No licence server address is set.");
        HttpResponseMessage response;
        string text;
        try
        {
            // The added trailing slash makes the action a child of the base path. A base ending in
            // /api/v1 gives /api/v1/activate rather than /api/activate.
            response = await _http.PostAsJsonAsync(new Uri(new Uri(_server.TrimEnd('/') + "/"), action), body, ct);
            text = await response.Content.ReadAsStringAsync(ct);
        }
        catch (HttpRequestException e) { throw new LicenseServerUnavailableException(e.Message); }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested) { throw new LicenseServerUnavailableException("The licence server did not answer in time."); }
        using (response)
        {
            Reply? reply = null;
            // A body that is empty or not JSON leaves reply null, so the status code alone decides
            // below.
            try { if (text.Length > 0) reply = JsonSerializer.Deserialize<Reply>(text, JsonSerializerOptions.Web); }
            catch (JsonException) { }
            if (reply?.Error is { } code) throw new LicenseRejectedException(code, reply.Message ?? code);
            if (!response.IsSuccessStatusCode)
                throw new LicenseServerUnavailableException($"The licence server answered {(int)response.StatusCode} without an error body.");
            // A successful status with no usable body yields a Reply of defaults: no token, Valid
            // false and both counts zero.
            return reply ?? new();
        }
    }

    private sealed record Reply(string? Token = null, bool Valid = false, int ActiveDevices = 0, int MaxDevices = 0,
        string? Notice = null, string? Error = null, string? Message = null);
}
