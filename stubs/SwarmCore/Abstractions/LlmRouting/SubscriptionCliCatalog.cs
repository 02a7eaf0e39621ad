/*
 * Stands in for SwarmCore.Abstractions.LlmRouting.SubscriptionCliCatalog of the maker's SwarmCore library
 * (not available): which subscription CLI a catalog model value belongs to. Model values carry their
 * CLI as a prefix ("codex-cli:default", "claude-code:opus", "gemini-cli:…", "grok-cli:…").
 */
namespace SwarmCore.Abstractions.LlmRouting;

/// <summary>The subscription CLIs known to the model catalog.</summary>
public static class SubscriptionCliCatalog
{
    private static readonly Dictionary<string, string> ProviderByPrefix = new(StringComparer.OrdinalIgnoreCase)
    {
        ["codex-cli"] = "CodexCli",
        ["claude-code"] = "ClaudeCode",
        ["gemini-cli"] = "GeminiCli",
        ["grok-cli"] = "GrokCli",
    };

    /// <summary>The CLI provider ("CodexCli", "ClaudeCode", "GeminiCli", "GrokCli") for a model value, or null.</summary>
    public static string? ProviderForModel(string? model)
    {
        var separator = model?.IndexOf(':') ?? -1;
        return separator > 0 && ProviderByPrefix.TryGetValue(model![..separator].Trim(), out var provider) ? provider : null;
    }
}
