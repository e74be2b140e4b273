/*
 * Builds one user message that holds each existing photo as base64 plus a text instruction, and
 * posts it to the provider picked in the settings. The brace-delimited span of the model's text
 * reply is then read as a VisionResult. The chosen provider shapes the image parts, the request
 * path, the auth headers and where the reply text sits. Settings are reloaded on every call, so a
 * changed key or provider takes effect at once.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using BanknoteDesk.Core.Settings;
using BanknoteDesk.Core.Vision;

namespace BanknoteDesk.Infrastructure;

/// <summary>
/// Identifies a banknote by sending its photos to the vision API chosen in the settings: Claude's
/// messages API or OpenAI's chat completions API, at BANKNOTEDESK_VISION_ENDPOINT (a base address)
/// else the provider's own. Any failure gives Success false with the reason in Error.
/// </summary>
public sealed class VisionIdentificationService(ISettingsStore settings) : IVisionIdentificationService
{
    /// <summary>
    /// The field names listed here are the keys that the reply is later deserialized from into
    /// VisionResult.
    /// </summary>
    private const string Instruction =
        "The photos show the front and/or the back of one banknote. Identify it and answer with a single JSON object " +
        "and nothing else, with these string fields (null when unknown): Authority (issuing bank or state), Denomination, " +
        "Mint (issuing country), Material, DateText, ObverseLegend (text printed on the front), ReverseLegend (text on the back), " +
        "Confidence (low, medium or high), Description.";

    /// <summary>
    /// The client is shared across calls. Its two-minute timeout surfaces as an error result rather
    /// than a cancellation, unless ct itself was cancelled.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(2) };

    public bool IsConfigured => settings.Load() is { VisionProvider: not VisionProvider.None } s && !string.IsNullOrWhiteSpace(s.VisionApiKey);

    public string ProviderLabel => settings.Load().VisionProvider switch
    {
        VisionProvider.Claude => "Claude (Anthropic)",
        VisionProvider.OpenAI => "OpenAI",
        _ => "",
    };

    public async Task<VisionResult> IdentifyAsync(string obverseImagePath, string reverseImagePath, CancellationToken ct = default)
    {
        try
        {
            var s = settings.Load();
            if (s.VisionProvider == VisionProvider.None || string.IsNullOrWhiteSpace(s.VisionApiKey))
                return new VisionResult { Error = "No vision provider or API key is set." };
            var claude = s.VisionProvider == VisionProvider.Claude;

            var content = new JsonArray();
            foreach (var path in new[] { obverseImagePath, reverseImagePath })
            {
                // A missing photo is skipped, so a single side is enough to send.
                if (string.IsNullOrEmpty(path) || !File.Exists(path)) continue;
                // Unknown extensions are sent as JPEG; a .tif file goes out labelled image/jpeg.
                var type = Path.GetExtension(path).ToLowerInvariant() switch
                {
                    ".png" => "image/png", ".webp" => "image/webp", ".gif" => "image/gif", _ => "image/jpeg",
                };
                var data = Convert.ToBase64String(await File.ReadAllBytesAsync(path, ct));
                content.Add(claude
                    ? new JsonObject { ["type"] = "image", ["source"] = new JsonObject { ["type"] = "base64", ["media_type"] = type, ["data"] = data } }
                    : new JsonObject { ["type"] = "image_url", ["image_url"] = new JsonObject { ["url"] = $"data:{type};base64,{data}" } });
            }
            if (content.Count == 0) return new VisionResult { Error = "No photo to send." };
            // The instruction follows the images in the same content array.
            content.Add(new JsonObject { ["type"] = "text", ["text"] = Instruction });

            var body = new JsonObject
            {
                ["model"] = claude ? "claude-sonnet-4-20250514" : "gpt-4o",
                ["max_tokens"] = 1024,
                ["messages"] = new JsonArray(new JsonObject { ["role"] = "user", ["content"] = content }),
            };
            // The override replaces only the base; the provider path is appended below, so an
            // override of x/ becomes x/v1/messages for Claude.
            var baseUrl = Environment.GetEnvironmentVariable("BANKNOTEDESK_VISION_ENDPOINT") is { Length: > 0 } e
                ? e.TrimEnd('/') : claude ? "https://api.anthropic.com" : "https://api.openai.com";
            using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + (claude ? "/v1/messages" : "/v1/chat/completions"))
            {
                Content = JsonContent.Create(body),
            };
            if (claude)
            {
                request.Headers.Add("x-api-key", s.VisionApiKey);
                request.Headers.Add("anthropic-version", "2023-06-01");
            }
            else request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", s.VisionApiKey);

            using var response = await Http.SendAsync(request, ct);
            var reply = await response.Content.ReadAsStringAsync(ct);
            // The error text includes at most the first 300 characters of the reply body.
            if (!response.IsSuccessStatusCode)
                return new VisionResult { Error = $"{(int)response.StatusCode} {response.ReasonPhrase}: {reply[..Math.Min(reply.Length, 300)]}" };

            var node = JsonNode.Parse(reply);
            // Only the first content block or the first choice is read. GetValue throws when that
            // value is not a string, and the catch below turns it into an error result.
            var text = (claude ? node?["content"]?[0]?["text"] : node?["choices"]?[0]?["message"]?["content"])?.GetValue<string>()
                ?? throw new InvalidDataException("The reply holds no text.");
            // The model may wrap its JSON in prose or a code fence.
            var start = text.IndexOf('{');
            var end = text.LastIndexOf('}');
            // For 'Here: {"Denomination":"10"} done', start is the first brace and end is the
            // last, so the slice is the object alone. Nested objects stay whole because the last
            // brace is used.
            if (start < 0 || end < start) throw new InvalidDataException("The reply holds no JSON object: " + text);
            var result = JsonSerializer.Deserialize<VisionResult>(text[start..(end + 1)], JsonSerializerOptions.Web) ?? new VisionResult();
            // Success and Error are set here, whatever the model's JSON held for them.
            result.Success = true;
            result.Error = null;
            return result;
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            // A cancellation through ct is not caught and propagates to the caller.
            return new VisionResult { Error = ex.Message };
        }
    }
}
