/*
 * The models this device's own lanes talk to: the tool worker (profiles of kind "ollama") and the
 * device agent, which asks one to pick a maintenance action. FromProfile gives a chat client for a
 * local-model profile's endpoint and model; for an Anthropic, OpenAI-compatible or OpenAI responses
 * profile whose key is set, the agent handler that the provider router builds for it (its endpoint, model
 * and stored credential), whose text reply is the answer; and null for any other profile. The chat client posts one non-streaming
 * Ollama chat request (the conversation so far and, when given, the tools the model may call) and
 * reads back the model's text and tool calls.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using SwarmCore.LlmRouting.Services;

namespace CyriNix.Core.Messaging;

/// <summary>A local chat client and the model it asks, or (Provider null) an API profile's agent handler.</summary>
public sealed record DeviceAgentModel(LocalModelChat? Provider, string Model, IInboundMessageHandler? Api = null);

public static class DeviceAgentModels
{
    /// <summary>How long the device agent waits for the model's answer.</summary>
    public static readonly TimeSpan AnswerTimeout = TimeSpan.FromMinutes(2);

    /// <summary>The local model or model API a profile names, or null when it names neither.</summary>
    public static DeviceAgentModel? FromProfile(AgentProviderProfile? profile, ILoggerFactory loggerFactory) => profile?.Kind switch
    {
        "ollama" => new DeviceAgentModel(
            new LocalModelChat(string.IsNullOrWhiteSpace(profile.Endpoint) ? OllamaAgentHandler.DefaultEndpoint : profile.Endpoint.Trim().TrimEnd('/'),
                loggerFactory.CreateLogger<LocalModelChat>()),
            string.IsNullOrWhiteSpace(profile.Model) ? OllamaAgentHandler.DefaultModel : profile.Model.Trim()),
        _ => profile is not null && LocalAgentProviderManager.KeyProblem(profile) is null
             && ProviderRoutingAgentHandler.CreateApiHandler(profile, AnswerTimeout, loggerFactory) is { } api
            ? new DeviceAgentModel(null, profile.Model, api)
            : null,
    };
}

/// <summary>One answer of the model: its text, and the tools it asks to call (name and arguments).</summary>
public sealed record LocalModelTurn(string Content, IReadOnlyList<(string Name, JsonObject Arguments)> ToolCalls);

/// <summary>Talks to a local model server's chat API.</summary>
public sealed class LocalModelChat(string endpoint, ILogger<LocalModelChat> logger)
{
    /// <summary>Sends the conversation (Ollama chat messages) and the tools; the HTTP client ends at <paramref name="timeout"/>.</summary>
    public async Task<LocalModelTurn> ChatAsync(string model, JsonArray messages, JsonArray? tools, TimeSpan timeout, CancellationToken ct)
    {
        using var power = LocalInferencePowerPolicy.Default.Protect(SwarmCore.Abstractions.LlmRouting.LlmInteractivity.Agent, ct, out ct);
        using var http = new HttpClient { Timeout = timeout };
        var request = new JsonObject { ["model"] = model, ["stream"] = false, ["messages"] = messages.DeepClone() };
        if (tools is { Count: > 0 })
            request["tools"] = tools.DeepClone();
        using var response = await http.PostAsJsonAsync(new Uri(endpoint + "/api/chat"), request, ct).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"the local model returned HTTP {(int)response.StatusCode}: {body}");
        var message = JsonNode.Parse(body)?["message"];
        var calls = (message?["tool_calls"] as JsonArray ?? [])
            .Select(call => ((string?)call?["function"]?["name"] ?? string.Empty,
                call?["function"]?["arguments"] is JsonObject args ? args : JsonNode.Parse((string?)call?["function"]?["arguments"] ?? "{}") as JsonObject ?? []))
            .ToList();
        logger.LogDebug("Local model {Model} answered with {Calls} tool call(s).", model, calls.Count);
        return new LocalModelTurn(((string?)message?["content"] ?? string.Empty).Trim(), calls);
    }
}
