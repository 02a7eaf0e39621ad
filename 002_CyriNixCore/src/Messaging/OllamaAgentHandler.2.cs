/*
 * Sends one inbound agent message to a local Ollama chat endpoint and returns the reply text.
 * HandleAsync builds the prompt with CommandLineAgentHandler, adds a fixed system message, posts
 * one non-streaming request and reads the message content from the JSON reply. Timeouts, failures
 * and empty replies come back as bracketed "[agent ...]" strings instead of exceptions.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Calls a local model via Ollama (no CLI binary in the path). The daemon must be running
/// and the model pulled with `ollama pull &lt;model&gt;`.
/// </summary>
public sealed class OllamaAgentHandler : IInboundMessageHandler
{
    public const string DefaultEndpoint = "http://127.0.0.1:11434";
    public const string DefaultModel = "llama3.2";

    private readonly string _endpoint;
    private readonly string _model;
    private readonly TimeSpan _timeout;
    private readonly ILogger _logger;

    public OllamaAgentHandler(string endpoint, string model, TimeSpan timeout, ILogger logger)
    {
        _endpoint = string.IsNullOrWhiteSpace(endpoint) ? DefaultEndpoint : endpoint.Trim().TrimEnd('/');
        _model = string.IsNullOrWhiteSpace(model) ? DefaultModel : model.Trim();
        _timeout = timeout;
        _logger = logger;
    }

    public async Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        var prompt = CommandLineAgentHandler.BuildAgentPrompt(message);

        using var callCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        try
        {
            // The linked source cancels when either the caller's token fires or the timeout
            // elapses. The HttpClient timeout below sets the same limit.
            callCts.CancelAfter(_timeout);
            using var http = new HttpClient { Timeout = _timeout };
            // Setting Stream to false makes Ollama send a single JSON object, which the one-shot
            // deserialization below relies on.
            var body = new OllamaChatRequest
            {
                Model = _model,
                Stream = false,
                Messages = new[]
                {
                    new OllamaChatMessage
                    {
                        Role = "system",
                        Content =
                            "You are the local CyriNix worker agent for this computer. " +
                            "Complete the request using only capabilities available on this machine, then reply with results, blockers, and artifact paths.",
                    },
                    new OllamaChatMessage { Role = "user", Content = prompt },
                },
            };
            var url = new Uri(_endpoint + "/api/chat");
            using var response = await http.PostAsJsonAsync(url, body, callCts.Token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var err = await response.Content.ReadAsStringAsync(callCts.Token).ConfigureAwait(false);
                return $"[agent error] Ollama returned HTTP {(int)response.StatusCode}: {err}";
            }

            var json = await response.Content.ReadAsStringAsync(callCts.Token).ConfigureAwait(false);
            var parsed = JsonSerializer.Deserialize<OllamaChatResponse>(json);
            // A null at any level (response, message or content) gives null, which is treated like
            // whitespace-only text and mapped to the empty-response error.
            var text = parsed?.Message?.Content?.Trim();
            return string.IsNullOrWhiteSpace(text) ? "[agent error] Ollama returned an empty response." : text;
        }
        catch (OperationCanceledException)
        {
            // HttpClient's own timeout throws TaskCanceledException, a subclass of
            // OperationCanceledException, so it is caught here too.
            _logger.LogWarning("Ollama agent timed out after {Timeout}.", _timeout);
            // F0 rounds the seconds, so a 90.4-second timeout reads "[agent timed out after 90s]".
            return $"[agent timed out after {_timeout.TotalSeconds:F0}s]";
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Ollama agent call failed.");
            return "[agent error] Ollama call failed: " + ex.Message;
        }
    }

    private sealed class OllamaChatRequest
    {
        [JsonPropertyName("model")] public string Model { get; init; } = string.Empty;
        [JsonPropertyName("stream")] public bool Stream { get; init; }
        [JsonPropertyName("messages")] public IReadOnlyList<OllamaChatMessage> Messages { get; init; } = Array.Empty<OllamaChatMessage>();
    }

    private sealed class OllamaChatMessage
    {
        [JsonPropertyName("role")] public string Role { get; init; } = string.Empty;
        [JsonPropertyName("content")] public string Content { get; init; } = string.Empty;
    }

    /// <summary>
    /// Only the message field of the reply is mapped, and other fields are ignored when
    /// deserializing.
    /// </summary>
    private sealed class OllamaChatResponse
    {
        [JsonPropertyName("message")] public OllamaChatMessage? Message { get; init; }
    }
}
