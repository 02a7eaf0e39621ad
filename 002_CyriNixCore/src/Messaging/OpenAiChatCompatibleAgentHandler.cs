/*
 * Sends one inbound agent message to an OpenAI-style chat completions endpoint and returns the
 * reply text, or a bracketed error string in place of an exception. The constructor normalises its
 * settings once. HandleAsync then resolves the key, builds the prompt with
 * CommandLineAgentHandler.BuildAgentPrompt, posts a system message and a user message, and reads
 * the first returned choice. Each call creates and disposes its own HttpClient, and all fields are
 * readonly, so concurrent calls share no mutable state.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Messaging;

public sealed class OpenAiChatCompatibleAgentHandler : IInboundMessageHandler
{
    public const string OpenRouterEndpoint = "https://openrouter.ai/api/v1";
    public const string DefaultOpenRouterModel = "openai/gpt-5.3-codex";
    public const string DefaultApiKeyEnvironmentVariable = "OPENROUTER_API_KEY";

    private readonly string _endpoint;
    private readonly string _model;
    private readonly string? _apiKey;
    private readonly string _apiKeyEnvironmentVariable;
    private readonly TimeSpan _timeout;
    private readonly ILogger _logger;

    public OpenAiChatCompatibleAgentHandler(
        string? endpoint,
        string? model,
        string? apiKey,
        string? apiKeyEnvironmentVariable,
        TimeSpan timeout,
        ILogger logger)
    {
        _endpoint = string.IsNullOrWhiteSpace(endpoint) ? OpenRouterEndpoint : endpoint.Trim().TrimEnd('/');
        _model = string.IsNullOrWhiteSpace(model) ? DefaultOpenRouterModel : model.Trim();
        // A blank explicit key is stored as null, so HandleAsync falls through to the environment
        // variable instead of sending an empty bearer token.
        _apiKey = string.IsNullOrWhiteSpace(apiKey) ? null : apiKey.Trim();
        _apiKeyEnvironmentVariable = string.IsNullOrWhiteSpace(apiKeyEnvironmentVariable)
            ? DefaultApiKeyEnvironmentVariable
            : apiKeyEnvironmentVariable.Trim();
        _timeout = timeout;
        _logger = logger;
    }

    public async Task<string?> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        // The key is resolved on every call, so an environment variable set after construction is
        // still picked up; a configured key always takes precedence.
        var apiKey = _apiKey ?? Environment.GetEnvironmentVariable(_apiKeyEnvironmentVariable);
        if (string.IsNullOrWhiteSpace(apiKey))
            return $"[agent error] Environment variable {_apiKeyEnvironmentVariable} is not set.";

        var userPrompt = CommandLineAgentHandler.BuildAgentPrompt(message);
        // The linked source cancels when the caller cancels or when the timeout passes;
        // HttpClient.Timeout below applies the same limit to the request itself.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(_timeout);

        using var http = new HttpClient { Timeout = _timeout };
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        http.DefaultRequestHeaders.Add("X-Title", "CyriNix");

        var request = new OpenAiChatRequest
        {
            Model = _model,
            Messages =
            [
                new OpenAiInputMessage
                {
                    Role = "system",
                    Content = "You are the CyriNix API worker agent for this computer. Complete the request using the context supplied by CyriNix. Reply with results, blockers, and artifact paths."
                },
                new OpenAiInputMessage
                {
                    Role = "user",
                    Content = userPrompt
                }
            ]
        };

        try
        {
            using var response = await http.PostAsJsonAsync(new Uri($"{_endpoint}/chat/completions"), request, cts.Token).ConfigureAwait(false);
            var raw = await response.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
            // On a non-success status the raw body goes into the returned string, so the
            // provider's own error text reaches the caller.
            if (!response.IsSuccessStatusCode)
                return $"[agent error] OpenAI-compatible provider returned HTTP {(int)response.StatusCode}: {raw}";

            var parsed = System.Text.Json.JsonSerializer.Deserialize<OpenAiChatResponse>(raw);
            // Only the first choice is read. A missing choices array, an empty array or a null
            // message all give null, which produces the empty-response error.
            var content = parsed?.Choices?.FirstOrDefault()?.Message?.Content;
            return string.IsNullOrWhiteSpace(content)
                ? "[agent error] OpenAI-compatible provider returned an empty response."
                : content.Trim();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            _logger.LogInformation("OpenAI-compatible agent call was cancelled.");
            return "[agent cancelled]";
        }
        catch (OperationCanceledException)
        {
            // The linked timeout and HttpClient.Timeout are reported as a timeout. F0 prints
            // whole seconds, so a 30-second timeout reads "[agent timed out after 30s]".
            _logger.LogWarning("OpenAI-compatible agent timed out after {Timeout}.", _timeout);
            return $"[agent timed out after {_timeout.TotalSeconds:F0}s]";
        }
        catch (Exception ex)
        {
            // Everything else becomes an error string instead of propagating, including network
            // failures and a JsonException from a malformed success body.
            _logger.LogWarning(ex, "OpenAI-compatible agent call failed.");
            return $"[agent error] OpenAI-compatible call failed: {ex.Message}";
        }
    }

    /// <summary>
    /// Serialises to {"model": ..., "messages": [...]}.
    /// </summary>
    private sealed class OpenAiChatRequest
    {
        [JsonPropertyName("model")]
        public string Model { get; init; } = string.Empty;

        [JsonPropertyName("messages")]
        public IReadOnlyList<OpenAiInputMessage> Messages { get; init; } = Array.Empty<OpenAiInputMessage>();
    }

    /// <summary>
    /// Shapes both the outgoing messages and the message inside each returned choice.
    /// </summary>
    private sealed class OpenAiInputMessage
    {
        [JsonPropertyName("role")]
        public string Role { get; init; } = string.Empty;

        [JsonPropertyName("content")]
        public string Content { get; init; } = string.Empty;
    }

    /// <summary>
    /// Only choices is mapped, and it stays null when absent; other response fields are ignored.
    /// </summary>
    private sealed class OpenAiChatResponse
    {
        [JsonPropertyName("choices")]
        public IReadOnlyList<OpenAiChoice>? Choices { get; init; }
    }

    private sealed class OpenAiChoice
    {
        [JsonPropertyName("message")]
        public OpenAiInputMessage? Message { get; init; }
    }
}
