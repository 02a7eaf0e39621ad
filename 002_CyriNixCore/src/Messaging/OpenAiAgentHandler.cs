/*
 * Sends one inbound agent message as a single request to an OpenAI-style responses endpoint and
 * returns the reply text or a bracketed error string. The constructor fills blank settings with
 * defaults. HandleAsync resolves the key on each call, builds a system message and a user message
 * from the prompt, and posts them with a bearer token under a timeout. ExtractOpenAiText then
 * reads the reply from the response body. After the prompt is built, every failure is returned as
 * text instead of being thrown.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Runs inbound turns through the OpenAI Responses API:
/// POST {endpoint}/responses with the inbound turn as input and the key as a bearer token.
/// The key is the one given, else read from an environment variable.
/// </summary>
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
    /// Reads the key from the given environment variable.
    /// </summary>
    public OpenAiAgentHandler(string endpoint, string model, string apiKeyEnvironmentVariable,
        TimeSpan timeout, ILogger logger) : this(endpoint, model, null, apiKeyEnvironmentVariable, timeout, logger)
    {
    }

    /// <summary>
    /// Uses the given key when there is one, else the environment variable.
    /// </summary>
    public OpenAiAgentHandler(string endpoint, string model, string? apiKey,
        string apiKeyEnvironmentVariable, TimeSpan timeout, ILogger logger)
    {
        // Trailing slashes are removed so that appending "/responses" gives exactly one slash; for
        // example, a value ending in "/v1/" becomes one ending in "/v1".
        _endpoint = string.IsNullOrWhiteSpace(endpoint) ? DefaultEndpoint : endpoint.Trim().TrimEnd('/');
        _model = string.IsNullOrWhiteSpace(model) ? DefaultModel : model.Trim();
        // A blank key counts as no key, so HandleAsync falls back to the environment variable.
        _apiKey = string.IsNullOrWhiteSpace(apiKey) ? null : apiKey.Trim();
        _apiKeyEnvironmentVariable = string.IsNullOrWhiteSpace(apiKeyEnvironmentVariable)
            ? DefaultApiKeyEnvironmentVariable : apiKeyEnvironmentVariable.Trim();
        _timeout = timeout;
        _logger = logger;
    }

    public async Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        // The environment variable is read on every call, so a change to it applies without
        // building a new handler.
        var apiKey = _apiKey ?? System.Environment.GetEnvironmentVariable(_apiKeyEnvironmentVariable);
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            // This message is returned before any network call, and the variable name it gives is
            // the one set in the constructor.
            return $"[agent error] Environment variable {_apiKeyEnvironmentVariable} is not set.";
        }

        // BuildAgentPrompt runs outside the try block, so an exception it throws reaches the
        // caller.
        var prompt = CommandLineAgentHandler.BuildAgentPrompt(message);

        // Linked CTS: cancelling the caller's token still cancels this call, and the
        // CancelAfter budget bounds it.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // The linked source and HttpClient.Timeout both use _timeout, so whichever fires first
        // ends the call.
        linked.CancelAfter(_timeout);
        // A new client is created and disposed on every call, and the bearer header is set only on
        // this client.
        using var http = new HttpClient { Timeout = _timeout };
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);

        var request = new OpenAiResponseRequest
        {
            Model = _model,
            Input = new[]
            {
                new OpenAiInputMessage
                {
                    Role = "system",
                    Content = "You are the CyriNix API worker agent for this computer. " +
                              "Complete the request using the context supplied by CyriNix. " +
                              "Reply with results, blockers, and artifact paths.",
                },
                new OpenAiInputMessage { Role = "user", Content = prompt },
            },
        };

        try
        {
            // The request is serialized with the JsonPropertyName names, which gives a body of the
            // form {"model": ..., "input": [{"role": ..., "content": ...}]}.
            using var response = await http.PostAsJsonAsync(_endpoint + "/responses", request, linked.Token)
                .ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync(linked.Token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // A non-success response returns its numeric status and the raw body as the reply
                // text.
                return $"[agent error] OpenAI returned HTTP {(int)response.StatusCode}: {body}";
            }

            var text = ExtractOpenAiText(body);
            // A blank result becomes an error string; any other result is trimmed.
            return string.IsNullOrWhiteSpace(text) ? "[agent error] OpenAI returned an empty response." : text.Trim();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            _logger.LogInformation("OpenAI agent call was cancelled.");
            return "[agent cancelled]";
        }
        catch (OperationCanceledException)
        {
            // The linked timeout is reported as a timeout, and so is HttpClient's own timeout,
            // which throws TaskCanceledException, a subclass.
            _logger.LogWarning("OpenAI agent timed out after {Timeout}.", _timeout);
            return $"[agent timed out after {_timeout.TotalSeconds:F0}s]";
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "OpenAI agent call failed.");
            // Every other exception ends here, including a JsonException from a malformed success
            // body.
            return "[agent error] OpenAI call failed: " + ex.Message;
        }
    }

    // ─── Responses API wire models ────────────────────────────────────────────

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

    /// <summary>Pulls assistant text out of a /responses body: the output_text convenience field, else any output content text chunks.</summary>
    private static string? ExtractOpenAiText(string json)
    {
        // Parse throws on invalid JSON, and HandleAsync catches that exception.
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;

        // A top-level output_text string takes precedence even when it is empty; HandleAsync then
        // turns a blank value into an error.
        if (root.TryGetProperty("output_text", out var outputText) && outputText.ValueKind == JsonValueKind.String)
        {
            return outputText.GetString();
        }

        // If output_text is absent or not a string, an output array is required, and without one
        // the method returns null.
        if (!root.TryGetProperty("output", out var output) || output.ValueKind != JsonValueKind.Array)
        {
            return null;
        }

        var builder = new StringBuilder();
        // Text chunks are joined without separators across all items, so chunks "Hel" and "lo"
        // give "Hello". Items without a content array and chunks without a string "text" field are
        // skipped.
        foreach (var item in output.EnumerateArray())
        {
            if (!item.TryGetProperty("content", out var content) || content.ValueKind != JsonValueKind.Array)
            {
                continue;
            }

            foreach (var chunk in content.EnumerateArray())
            {
                if (chunk.TryGetProperty("text", out var text) && text.ValueKind == JsonValueKind.String)
                {
                    builder.Append(text.GetString());
                }
            }
        }

        // Null means no text was found, which HandleAsync treats the same as blank text.
        return builder.Length == 0 ? null : builder.ToString();
    }
}
