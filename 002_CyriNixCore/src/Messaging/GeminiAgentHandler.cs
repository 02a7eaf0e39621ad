/*
 * Sends an inbound agent message to the Gemini generateContent REST endpoint and returns the reply
 * as plain text. The constructor normalises settings once. Each HandleAsync call resolves the API
 * key, builds a prompt and posts one request with a fixed system instruction. It then joins the
 * text parts of the returned candidates. A missing key, an error status, cancellation, a timeout
 * or any other failure comes back as a bracketed string instead of an exception.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Real API worker backend. Calls Google's Gemini REST API (generateContent) and returns the
/// model's text reply.
/// </summary>
public sealed class GeminiAgentHandler : IInboundMessageHandler
{
    public const string DefaultEndpoint = "https://generativelanguage.googleapis.com/v1beta";
    public const string DefaultModel = "gemini-2.5-pro";
    public const string DefaultApiKeyEnvironmentVariable = "GEMINI_API_KEY";

    private readonly string _endpoint;
    private readonly string _model;
    /// <summary>
    /// Null when no key was configured, so each call falls back to the environment variable.
    /// </summary>
    private readonly string? _apiKey;
    private readonly string _apiKeyEnvironmentVariable;
    private readonly TimeSpan _timeout;
    private readonly Microsoft.Extensions.Logging.ILogger _logger;

    public GeminiAgentHandler(string endpoint, string model, string? apiKey, string apiKeyEnvironmentVariable,
        TimeSpan timeout, Microsoft.Extensions.Logging.ILogger logger)
    {
        // Blank input uses the default. A trailing slash is stripped so the URL built later has
        // exactly one slash before "models".
        _endpoint = string.IsNullOrWhiteSpace(endpoint) ? DefaultEndpoint : endpoint.Trim().TrimEnd('/');
        _model = string.IsNullOrWhiteSpace(model) ? DefaultModel : model.Trim();
        _apiKey = string.IsNullOrWhiteSpace(apiKey) ? null : apiKey.Trim();
        _apiKeyEnvironmentVariable = string.IsNullOrWhiteSpace(apiKeyEnvironmentVariable) ? DefaultApiKeyEnvironmentVariable : apiKeyEnvironmentVariable.Trim();
        _timeout = timeout;
        _logger = logger;
    }

    public async Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        // Read on every call rather than cached, so a key set in the environment after
        // construction is still used.
        var apiKey = _apiKey ?? Environment.GetEnvironmentVariable(_apiKeyEnvironmentVariable);
        if (string.IsNullOrWhiteSpace(apiKey))
            return $"[agent error] Environment variable {_apiKeyEnvironmentVariable} is not set.";

        var prompt = CommandLineAgentHandler.BuildAgentPrompt(message);
        // Fires on either the caller's token or the timeout. The catch blocks tell these apart by
        // checking only the caller's token.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(_timeout);

        // The client timeout matches the CancelAfter delay, so whichever fires first surfaces as
        // an OperationCanceledException and reaches the timeout branch.
        using var client = new HttpClient { Timeout = _timeout };
        var request = new GeminiRequest
        {
            SystemInstruction = new GeminiContent
            {
                Parts = new[] { new GeminiPart { Text = "You are the CyriNix API worker agent for this computer. Complete the request using the context supplied by CyriNix. Reply with results, blockers, and artifact paths." } }
            },
            Contents = new[]
            {
                new GeminiContent
                {
                    Role = "user",
                    Parts = new[] { new GeminiPart { Text = prompt } }
                }
            }
        };

        try
        {
            // Model and key are escaped so characters such as a slash or ampersand cannot alter
            // the path or query.
            var url = new Uri($"{_endpoint}/models/{Uri.EscapeDataString(_model)}:generateContent?key={Uri.EscapeDataString(apiKey)}");
            using var response = await client.PostAsJsonAsync(url, request, cts.Token).ConfigureAwait(false);
            // The body is read before the status check so the text of an error response can be
            // returned to the caller.
            var body = await response.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return $"[agent error] Gemini returned HTTP {(int)response.StatusCode}: {body}";

            var parsed = JsonSerializer.Deserialize<GeminiResponse>(body);
            var builder = new StringBuilder();
            // Text from all candidates and parts is appended with no separator. Null lists count
            // as empty, and whitespace-only parts are skipped.
            foreach (var candidate in parsed?.Candidates ?? Array.Empty<GeminiCandidate>())
            foreach (var part in candidate.Content?.Parts ?? Array.Empty<GeminiPart>())
                if (!string.IsNullOrWhiteSpace(part.Text))
                    builder.Append(part.Text);

            return builder.Length == 0 ? "[agent error] Gemini returned an empty response." : builder.ToString().Trim();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // This filtered catch must stay before the plain one, or caller cancellation would be
            // reported as a timeout.
            _logger.LogInformation("Gemini agent call was cancelled.");
            return "[agent cancelled]";
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("Gemini agent timed out after {Timeout}.", _timeout);
            // F0 rounds the seconds, so a 90-second timeout yields "[agent timed out after 90s]".
            return $"[agent timed out after {_timeout.TotalSeconds:F0}s]";
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Gemini agent call failed.");
            return $"[agent error] Gemini call failed: {ex.Message}";
        }
    }

    // ---------- Gemini REST wire model (only the bits we use) ----------

    private sealed class GeminiRequest
    {
        /// <summary>
        /// The JSON names come from these attributes rather than from the C# property names.
        /// </summary>
        [JsonPropertyName("system_instruction")] public GeminiContent? SystemInstruction { get; init; }
        [JsonPropertyName("contents")] public IReadOnlyList<GeminiContent> Contents { get; init; } = Array.Empty<GeminiContent>();
    }

    private sealed class GeminiContent
    {
        [JsonPropertyName("role")] public string? Role { get; init; }
        [JsonPropertyName("parts")] public IReadOnlyList<GeminiPart> Parts { get; init; } = Array.Empty<GeminiPart>();
    }

    private sealed class GeminiPart
    {
        [JsonPropertyName("text")] public string? Text { get; init; }
    }

    private sealed class GeminiResponse
    {
        [JsonPropertyName("candidates")] public IReadOnlyList<GeminiCandidate>? Candidates { get; init; }
    }

    private sealed class GeminiCandidate
    {
        [JsonPropertyName("content")] public GeminiContent? Content { get; init; }
    }
}
