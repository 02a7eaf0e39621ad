/*
 * Stands in for SwarmCore.LlmRouting.Configuration.SubscriptionCliProviderOptions of the maker's SwarmCore
 * library (not available): per vendor CLI, the executable the user configured. Unset means discovery
 * (SubscriptionCliDiscovery) picks it.
 */
namespace SwarmCore.LlmRouting.Configuration;

/// <summary>Configured executables of the subscription CLIs.</summary>
public sealed class SubscriptionCliProviderOptions
{
    public SubscriptionCliOptions ClaudeCode { get; set; } = new();
    public SubscriptionCliOptions CodexCli { get; set; } = new();
    public SubscriptionCliOptions GeminiCli { get; set; } = new();
    public SubscriptionCliOptions GrokCli { get; set; } = new();
}

/// <summary>Settings of one subscription CLI.</summary>
public sealed class SubscriptionCliOptions
{
    /// <summary>Full path of the CLI to use; null lets discovery choose.</summary>
    public string? ExecutablePath { get; set; }
}
