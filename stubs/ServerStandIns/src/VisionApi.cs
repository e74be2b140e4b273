// Stand-in for the vision APIs VisionIdentificationService calls (set BANKNOTEDESK_VISION_ENDPOINT to
// http://127.0.0.1:<port>): Claude's messages API (POST /v1/messages, key in x-api-key) and OpenAI's
// chat completions API (POST /v1/chat/completions, key as "Authorization: Bearer"). A request without
// a key is refused with 401 in the provider's error format. Otherwise the reply, in the provider's
// format, holds a JSON text built from the request: how many images came and their sizes in bytes,
// Confidence "low"; it identifies nothing.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServerStandIns;

public static class VisionApi
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/v1/messages", async (HttpRequest request) =>
        {
            if (string.IsNullOrWhiteSpace(request.Headers["x-api-key"]))
                return Results.Json(new { type = "error", error = new { type = "authentication_error", message = "x-api-key header is required" } }, statusCode: 401);
            var body = await JsonNode.ParseAsync(request.Body);
            var sizes = Blocks(body).Where(b => (string?)b?["type"] == "image")
                .Select(b => Size((string?)b?["source"]?["data"]));
            return Results.Json(new
            {
                id = "msg_standin", type = "message", role = "assistant", model = (string?)body?["model"],
                content = new[] { new { type = "text", text = Answer(sizes) } }, stop_reason = "end_turn",
            });
        });
        app.MapPost("/v1/chat/completions", async (HttpRequest request) =>
        {
            var auth = request.Headers.Authorization.ToString();
            if (!auth.StartsWith("Bearer ") || string.IsNullOrWhiteSpace(auth[7..]))
                return Results.Json(new { error = new { message = "You didn't provide an API key.", type = "invalid_request_error", code = "invalid_api_key" } }, statusCode: 401);
            var body = await JsonNode.ParseAsync(request.Body);
            var sizes = Blocks(body).Where(b => (string?)b?["type"] == "image_url")
                .Select(b => Size(((string?)b?["image_url"]?["url"])?.Split(',').Last()));
            return Results.Json(new
            {
                id = "chatcmpl-standin", @object = "chat.completion", model = (string?)body?["model"],
                choices = new[] { new { index = 0, message = new { role = "assistant", content = Answer(sizes) }, finish_reason = "stop" } },
            });
        });
    }

    private static IEnumerable<JsonNode?> Blocks(JsonNode? body) =>
        body?["messages"]?.AsArray().SelectMany(m => m?["content"] as JsonArray ?? new JsonArray()) ?? [];

    private static int Size(string? base64) => Convert.FromBase64String(base64 ?? "").Length;

    private static string Answer(IEnumerable<int> sizes)
    {
        var list = sizes.ToList();
        return JsonSerializer.Serialize(new
        {
            Confidence = "low",
            Description = $"Stand-in vision API: received {list.Count} image(s) of {string.Join(", ", list)} bytes; nothing identified.",
        });
    }
}
