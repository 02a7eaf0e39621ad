/*
 * Sends one inbound agent message to an Anthropic messages endpoint and returns the reply text, or
 * a bracketed error string in place of an exception. The shorter constructor forwards to the full
 * one with a null key, so that form always reads the key from the environment variable.
 * HandleAsync resolves the key and builds the prompt with
 * CommandLineAgentHandler.BuildAgentPrompt. It posts the prompt as a single user message, with the
 * instructions in the separate system field, and joins the text blocks of the reply. Each call
 * owns and disposes its own HttpClient, and the nested classes only shape the JSON.
 */
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Messaging;

public sealed class AnthropicAgentHandler : IInboundMessageHandler
{
    public const string DefaultEndpoint = "https://api.anthropic.com";
    public const string DefaultModel = "claude-sonnet-4-6";
    public const string DefaultApiKeyEnvironmentVariable = "ANTHROPIC_API_KEY";

    private readonly string _endpoint;
    private readonly string _model;
    private readonly string? _apiKey;
    private readonly string _apiKeyEnvironmentVariable;
    private readonly TimeSpan _timeout;
    private readonly ILogger _logger;

    public AnthropicAgentHandler(string? endpoint, string? model, string? apiKeyEnvironmentVariable, TimeSpan timeout, ILogger logger)
        : this(endpoint, model, apiKey: null, apiKeyEnvironmentVariable, timeout, logger)
    {
    }

    public AnthropicAgentHandler(string? endpoint, string? model, string? apiKey, string? apiKeyEnvironmentVariable, TimeSpan timeout, ILogger logger)
    {
        _endpoint = string.IsNullOrWhiteSpace(endpoint) ? DefaultEndpoint : endpoint.Trim().TrimEnd('/');
        _model = string.IsNullOrWhiteSpace(model) ? DefaultModel : model.Trim();
        // A blank explicit key is kept as null, so the environment variable is consulted instead
        // of sending an empty key.
        _apiKey = string.IsNullOrWhiteSpace(apiKey) ? null : apiKey.Trim();
        _apiKeyEnvironmentVariable = string.IsNullOrWhiteSpace(apiKeyEnvironmentVariable)
            ? DefaultApiKeyEnvironmentVariable
            : apiKeyEnvironmentVariable.Trim();
        _timeout = timeout;
        _logger = logger;
    }

    public async Task<string?> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        // The key is resolved on every call, and a configured key always takes precedence over the
        // environment variable.
        var apiKey = _apiKey ?? Environment.GetEnvironmentVariable(_apiKeyEnvironmentVariable);
        if (string.IsNullOrWhiteSpace(apiKey))
            return $"[agent error] Environment variable {_apiKeyEnvironmentVariable} is not set.";

        var userPrompt = CommandLineAgentHandler.BuildAgentPrompt(message);
        // The linked source cancels on either the caller's token or the timeout;
        // HttpClient.Timeout sets the same limit on the request.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(_timeout);

        using var http = new HttpClient { Timeout = _timeout };
        // The key travels in its own header rather than as a bearer token; the next header pins
        // the API version string that the request shape follows.
        http.DefaultRequestHeaders.Add("x-api-key", apiKey);
        http.DefaultRequestHeaders.Add("anthropic-version", "2023-06-01");

        // max_tokens is always sent with a fixed cap of 8192. The instructions go in the top-level
        // system field, so Messages holds only the user turn.
        var request = new AnthropicMessageRequest
        {
            Model = _model,
            MaxTokens = 8192,
            System = "You are the CyriNix API worker agent for this computer. Complete the request using the context supplied by CyriNix. Reply with results, blockers, and artifact paths.",
            Messages =
            [
                new AnthropicMessage
                {
                    Role = "user",
                    Content = userPrompt
                }
            ]
        };

        try
        {
            using var response = await http.PostAsJsonAsync(new Uri($"{_endpoint}/v1/messages"), request, cts.Token).ConfigureAwait(false);
            var raw = await response.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
            // On a non-success status the raw body is embedded in the returned string, so the
            // service's error text reaches the caller.
            if (!response.IsSuccessStatusCode)
                return $"[agent error] Anthropic returned HTTP {(int)response.StatusCode}: {raw}";

            var parsed = System.Text.Json.JsonSerializer.Deserialize<AnthropicMessageResponse>(raw);
            // Only blocks whose type is "text" are kept, in any casing, and null or
            // whitespace-only texts are dropped. The rest are joined with no separator, so blocks
            // "Hello", a non-text block and " world" give "Hello world" before the final Trim. A
            // missing content array yields null, which produces the empty-response error.
            var text = parsed?.Content is null
                ? null
                : string.Concat(parsed.Content
                    .Where(c => string.Equals(c.Type, "text", StringComparison.OrdinalIgnoreCase))
                    .Select(c => c.Text)
                    .Where(t => !string.IsNullOrWhiteSpace(t)));
            return string.IsNullOrWhiteSpace(text) ? "[agent error] Anthropic returned an empty response." : text.Trim();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            _logger.LogInformation("Anthropic agent call was cancelled.");
            return "[agent cancelled]";
        }
        catch (OperationCanceledException)
        {
            // The linked timeout and HttpClient.Timeout are reported as a timeout; F0 shows whole
            // seconds only.
            _logger.LogWarning("Anthropic agent timed out after {Timeout}.", _timeout);
            return $"[agent timed out after {_timeout.TotalSeconds:F0}s]";
        }
        catch (Exception ex)
        {
            // Network failures and a JsonException from a malformed success body both become error
            // strings instead of propagating.
            _logger.LogWarning(ex, "Anthropic agent call failed.");
            return $"[agent error] Anthropic call failed: {ex.Message}";
        }
    }

    private sealed class AnthropicMessageRequest
    {
        [JsonPropertyName("model")]
        public string Model { get; init; } = string.Empty;

        [JsonPropertyName("max_tokens")]
        public int MaxTokens { get; init; }

        [JsonPropertyName("system")]
        public string System { get; init; } = string.Empty;

        [JsonPropertyName("messages")]
        public IReadOnlyList<AnthropicMessage> Messages { get; init; } = Array.Empty<AnthropicMessage>();
    }

    private sealed class AnthropicMessage
    {
        [JsonPropertyName("role")]
        public string Role { get; init; } = string.Empty;

        [JsonPropertyName("content")]
        public string Content { get; init; } = string.Empty;
    }

    /// <summary>
    /// Only content is mapped, and it stays null when absent.
    /// </summary>
    private sealed class AnthropicMessageResponse
    {
        [JsonPropertyName("content")]
        public IReadOnlyList<AnthropicContent>? Content { get; init; }
    }

    /// <summary>
    /// Text is nullable because a block may lack a text field; such blocks are removed by the type
    /// filter or by the blank-text filter.
    /// </summary>
    private sealed class AnthropicContent
    {
        [JsonPropertyName("type")]
        public string Type { get; init; } = string.Empty;

        [JsonPropertyName("text")]
        public string? Text { get; init; }
    }
}
