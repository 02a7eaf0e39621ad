/*
 * Stands in for SwarmCore.LlmRouting.Providers.SubscriptionCliEnvironment of the maker's SwarmCore library
 * (not available). A vendor CLI started for a subscription run must use its own sign-in, not an API key
 * that happens to be in CyriNix's environment (which would bill the key's account instead), so the
 * vendors' key variables are removed. PATH is rebuilt as one entry (Windows can carry "Path" and "PATH")
 * that also holds the installer folders where the CLIs and their helpers live.
 */
using SwarmCore.LlmRouting.Services;

namespace SwarmCore.LlmRouting.Providers;

/// <summary>Environment of a subscription CLI process.</summary>
public static class SubscriptionCliEnvironment
{
    private static readonly HashSet<string> CredentialVariables = new(StringComparer.OrdinalIgnoreCase)
    {
        "OPENAI_API_KEY", "CODEX_API_KEY", "ANTHROPIC_API_KEY", "ANTHROPIC_AUTH_TOKEN", "GEMINI_API_KEY",
        "GOOGLE_API_KEY", "XAI_API_KEY", "GROK_API_KEY", "OPENROUTER_API_KEY",
    };

    /// <summary>Removes the API-key variables from <paramref name="environment"/> and rebuilds its PATH.</summary>
    public static void ScrubApiCredentialEnvironment(IDictionary<string, string?> environment)
    {
        foreach (var key in environment.Keys.Where(CredentialVariables.Contains).ToList())
            environment.Remove(key);

        var comparer = OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
        var pathKeys = environment.Keys.Where(k => k.Equals("PATH", StringComparison.OrdinalIgnoreCase)).ToList();
        var entries = pathKeys
            .SelectMany(k => (environment[k] ?? string.Empty).Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
            .Concat(SubscriptionCliDiscovery.WellKnownDirectories())
            .Distinct(comparer)
            .ToList();
        foreach (var key in pathKeys.Skip(1))
            environment.Remove(key);
        environment[pathKeys.FirstOrDefault() ?? "PATH"] = string.Join(Path.PathSeparator, entries);
    }
}
