/*
 * Answers one routed agent message by posting a single non-streaming chat request to a local
 * Ollama server and turning the outcome into text. The constructor normalizes the endpoint and
 * model once. Each HandleAsync call holds a power-policy guard, builds the prompt with
 * CommandLineAgentHandler.BuildAgentPrompt, and bounds the HTTP call with the configured timeout.
 * No error is thrown to the caller: HTTP failures, empty replies, cancellation and other
 * exceptions all come back as bracketed notes.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using SwarmCore.LlmRouting.Services;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Replies to routed work with the local Ollama chat API.
/// </summary>
public sealed class OllamaAgentHandler : IInboundMessageHandler
{
    public const string DefaultEndpoint = "http://127.0.0.1:11434";
    public const string DefaultModel = "llama3.2";

    private readonly string _endpoint;
    private readonly string _model;
    private readonly TimeSpan _timeout;
    private readonly Microsoft.Extensions.Logging.ILogger _logger;

    public OllamaAgentHandler(
        string endpoint,
        string model,
        TimeSpan timeout,
        Microsoft.Extensions.Logging.ILogger logger)
    {
        _endpoint = string.IsNullOrWhiteSpace(endpoint) ? DefaultEndpoint : endpoint.Trim().TrimEnd('/');
        _model = string.IsNullOrWhiteSpace(model) ? DefaultModel : model.Trim();
        _timeout = timeout;
        _logger = logger;
    }

    public async Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        // The guard stays active until the method returns. Later steps must use the token it hands
        // back, which is why ct is replaced with it.
        using var power = LocalInferencePowerPolicy.Default.Protect(
            SwarmCore.Abstractions.LlmRouting.LlmInteractivity.Agent,
            ct,
            out var effectiveCt);
        ct = effectiveCt;
        var prompt = CommandLineAgentHandler.BuildAgentPrompt(message);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // The token fires when either the caller cancels or the timeout elapses. The client's own
        // Timeout also bounds the same call.
        linked.CancelAfter(_timeout);
        using var http = new HttpClient { Timeout = _timeout };
        // Setting Stream to false asks for one complete JSON object, so the body can be parsed
        // whole below. The system message goes first, followed by the built prompt.
        var request = new OllamaChatRequest
        {
            Model = _model,
            Stream = false,
            Messages =
            [
                new OllamaChatMessage
                {
                    Role = "system",
                    Content = "You are the local CyriNix worker agent for this computer. Complete the request using only capabilities available on this machine, then reply with results, blockers, and artifact paths."
                },
                new OllamaChatMessage { Role = "user", Content = prompt }
            ]
        };

        try
        {
            var uri = new Uri($"{_endpoint}/api/chat");
            using var response = await http.PostAsJsonAsync(uri, request, linked.Token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var err = await response.Content.ReadAsStringAsync(linked.Token).ConfigureAwait(false);
                return $"[agent error] Ollama returned HTTP {(int)response.StatusCode}: {err}";
            }

            var body = await response.Content.ReadAsStringAsync(linked.Token).ConfigureAwait(false);
            var parsed = JsonSerializer.Deserialize<OllamaChatResponse>(body);
            // A null result at any level (failed parse, no message, no content) becomes null here
            // and then the empty-response note.
            var reply = parsed?.Message?.Content?.Trim();
            return string.IsNullOrWhiteSpace(reply) ? "[agent error] Ollama returned an empty response." : reply;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            _logger.LogInformation("Ollama agent call was cancelled.");
            return "[agent cancelled]";
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("Ollama agent timed out after {Timeout}.", _timeout);
            return $"[agent timed out after {_timeout.TotalSeconds:F0}s]";
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Ollama agent call failed.");
            return $"[agent error] Ollama call failed: {ex.Message}";
        }
    }

    private sealed class OllamaChatRequest
    {
        [JsonPropertyName("model")]
        public string Model { get; init; } = string.Empty;

        [JsonPropertyName("messages")]
        public IReadOnlyList<OllamaChatMessage> Messages { get; init; } = Array.Empty<OllamaChatMessage>();

        [JsonPropertyName("stream")]
        public bool Stream { get; init; }
    }

    private sealed class OllamaChatMessage
    {
        [JsonPropertyName("role")]
        public string Role { get; init; } = string.Empty;

        [JsonPropertyName("content")]
        public string Content { get; init; } = string.Empty;
    }

    /// <summary>
    /// Only the message field is mapped, so deserialization ignores every other field in the reply.
    /// </summary>
    private sealed class OllamaChatResponse
    {
        [JsonPropertyName("message")]
        public OllamaChatMessage? Message { get; init; }
    }
}
