/*
 * Sends an inbound agent message to a Responses endpoint over HTTP and returns the reply text, or
 * a bracketed error string in its place. The constructors fix the endpoint, model and key source
 * once. HandleAsync resolves the key on each call, posts a system and user message pair under a
 * timeout, and passes the response body to ExtractOpenAiText, which pulls the text out of the
 * JSON. Errors are handed back as the reply text rather than thrown.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Messaging;

public sealed class OpenAiAgentHandler : IInboundMessageHandler
{
    public const string DefaultEndpoint = "https://api.openai.com/v1";
    public const string DefaultModel = "gpt-5.3-codex";
    public const string DefaultApiKeyEnvironmentVariable = "OPENAI_API_KEY";

    private readonly string _endpoint;
    private readonly string _model;
    private readonly string? _apiKey;
    private readonly string _apiKeyEnvironmentVariable;
    private readonly TimeSpan _timeout;
    private readonly ILogger _logger;

    /// <summary>
    /// Passes no explicit key, so every call reads the key from the named environment variable.
    /// </summary>
    public OpenAiAgentHandler(
        string? endpoint,
        string? model,
        string? apiKeyEnvironmentVariable,
        TimeSpan timeout,
        ILogger logger)
        : this(endpoint, model, apiKey: null, apiKeyEnvironmentVariable, timeout, logger)
    {
    }

    public OpenAiAgentHandler(
        string? endpoint,
        string? model,
        string? apiKey,
        string? apiKeyEnvironmentVariable,
        TimeSpan timeout,
        ILogger logger)
    {
        // Trailing slashes are stripped so the "/responses" suffix added later gets exactly one
        // separator; for example, an endpoint ending in "/v1/" becomes "/v1".
        _endpoint = string.IsNullOrWhiteSpace(endpoint) ? DefaultEndpoint : endpoint.Trim().TrimEnd('/');
        _model = string.IsNullOrWhiteSpace(model) ? DefaultModel : model.Trim();
        // A blank key is stored as null, which makes HandleAsync fall back to the environment
        // variable.
        _apiKey = string.IsNullOrWhiteSpace(apiKey) ? null : apiKey.Trim();
        _apiKeyEnvironmentVariable = string.IsNullOrWhiteSpace(apiKeyEnvironmentVariable)
            ? DefaultApiKeyEnvironmentVariable : apiKeyEnvironmentVariable.Trim();
        _timeout = timeout;
        _logger = logger;
    }

    public async Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        // The key is resolved on every call, so a change to the environment variable after
        // construction is picked up.
        var apiKey = _apiKey ?? Environment.GetEnvironmentVariable(_apiKeyEnvironmentVariable);
        if (string.IsNullOrWhiteSpace(apiKey))
            return $"[agent error] Environment variable {_apiKeyEnvironmentVariable} is not set.";

        var prompt = CommandLineAgentHandler.BuildAgentPrompt(message);
        // The linked source ends on either the caller's cancellation or the timeout, and the
        // client's own Timeout is set to the same span.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(_timeout);
        using var http = new HttpClient { Timeout = _timeout };
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);

        var request = new OpenAiResponseRequest
        {
            Model = _model,
            Input =
            [
                new OpenAiInputMessage
                {
                    Role = "system",
                    Content = "You are the CyriNix API worker agent for this computer. Complete the request using the context supplied by CyriNix. Reply with results, blockers, and artifact paths."
                },
                new OpenAiInputMessage { Role = "user", Content = prompt }
            ]
        };

        try
        {
            // The body is read before the status is checked so that an error reply can include the
            // server's response text.
            using var response = await http.PostAsJsonAsync(new Uri(_endpoint + "/responses"), request, cts.Token).ConfigureAwait(false);
            var json = await response.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return $"[agent error] OpenAI returned HTTP {(int)response.StatusCode}: {json}";

            var text = ExtractOpenAiText(json);
            return string.IsNullOrWhiteSpace(text) ? "[agent error] OpenAI returned an empty response." : text.Trim();
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("OpenAI agent timed out after {Timeout}.", _timeout);
            return $"[agent timed out after {_timeout.TotalSeconds:F0}s]";
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "OpenAI agent call failed.");
            return "[agent error] OpenAI call failed: " + ex.Message;
        }
    }

    /// <summary>
    /// Prefers a top-level string "output_text". Otherwise it joins every string "text" found in
    /// each output item's "content" array, with no separator, so the parts "Hel" and "lo" give
    /// "Hello". It returns null when nothing is found, which HandleAsync reports as an empty
    /// response.
    /// </summary>
    private static string? ExtractOpenAiText(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        if (root.TryGetProperty("output_text", out var outputText) && outputText.ValueKind == JsonValueKind.String)
            return outputText.GetString();

        if (!root.TryGetProperty("output", out var output) || output.ValueKind != JsonValueKind.Array)
            return null;

        var sb = new StringBuilder();
        foreach (var item in output.EnumerateArray())
        {
            if (!item.TryGetProperty("content", out var content) || content.ValueKind != JsonValueKind.Array)
                continue;

            foreach (var part in content.EnumerateArray())
            {
                if (part.TryGetProperty("text", out var text) && text.ValueKind == JsonValueKind.String)
                    sb.Append(text.GetString());
            }
        }

        return sb.Length == 0 ? null : sb.ToString();
    }

    /// <summary>
    /// The JsonPropertyName attributes give the lowercase field names the request body is
    /// serialized with by PostAsJsonAsync.
    /// </summary>
    private sealed class OpenAiResponseRequest
    {
        [JsonPropertyName("model")]
        public string Model { get; init; } = string.Empty;

        [JsonPropertyName("input")]
        public IReadOnlyList<OpenAiInputMessage> Input { get; init; } = Array.Empty<OpenAiInputMessage>();
    }

    private sealed class OpenAiInputMessage
    {
        [JsonPropertyName("role")]
        public string Role { get; init; } = string.Empty;

        [JsonPropertyName("content")]
        public string Content { get; init; } = string.Empty;
    }
}
