/*
 * Knows which of this device's configured agent providers can run work now, and picks one. A CLI
 * provider is ready when its program can be found and its subscription is not known to be signed out;
 * an API provider when its key is there (inline or in the $ENV_VAR the profile names); a local model
 * when its server answers. A pinned provider is taken as it is (its own reply says what went wrong);
 * the automatic choice walks the default provider and then the rest in configured order, skipping
 * those already tried for this work and those not ready, and says in words what to do when none is
 * left. It also tells whether this process can open visible sessions on a desktop, finds a moved CLI
 * again, and lists the providers for the capability catalogue.
 */
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Services;
using SwarmCore.LlmRouting.Services;

namespace CyriNix.Core.Messaging;

/// <summary>Whether this process can open a visible agent session on the signed-in desktop.</summary>
public sealed record VisibleSessionAvailability(
    [property: JsonPropertyName("available")] bool Available,
    [property: JsonPropertyName("hostMode")] string HostMode,
    [property: JsonPropertyName("processId")] int ProcessId,
    [property: JsonPropertyName("windowsSessionId")] int? WindowsSessionId,
    [property: JsonPropertyName("userInteractive")] bool UserInteractive,
    [property: JsonPropertyName("status")] string Status);

public sealed class LocalAgentProviderManager
{
    private static readonly TimeSpan LocalModelProbeTimeout = TimeSpan.FromSeconds(2);

    private readonly AppSettings _settings;
    private readonly ILogger<LocalAgentProviderManager> _logger;
    private readonly AgentSubscriptionService? _subscriptions;

    public LocalAgentProviderManager(AppSettings settings, ILogger<LocalAgentProviderManager> logger, AgentSubscriptionService? subscriptions = null)
    {
        _settings = settings;
        _logger = logger;
        _subscriptions = subscriptions;
    }

    /// <summary>
    /// The profile to run work through, carrying the requested model. With <paramref name="profileId"/> null the
    /// first ready provider not in <paramref name="tried"/> is chosen; InvalidOperationException says why none can be.
    /// </summary>
    public async Task<AgentProviderProfile> ResolveForExecutionAsync(
        string? profileId, string? requestedModel, string executionMode, CancellationToken ct, HashSet<string> tried)
    {
        var profiles = _settings.AgentProviderProfiles;
        var model = requestedModel?.Trim();
        if (profileId is not null)
        {
            var pinned = profiles.FirstOrDefault(p => p.Matches(profileId))
                ?? throw new InvalidOperationException($"Agent provider '{profileId}' is not configured on this computer.");
            if (!string.IsNullOrEmpty(model) && !Offers(pinned, model))
                throw new InvalidOperationException($"{pinned.DisplayName} does not offer model '{model}' on this computer; it offers {string.Join(", ", Models(pinned))}.");
            return WithModel(pinned, model);
        }

        var preferred = _settings.ResolveAgentProviderProfile(null).Id;
        foreach (var candidate in profiles.OrderBy(p => string.Equals(p.Id, preferred, StringComparison.OrdinalIgnoreCase) ? 0 : 1))
        {
            if (tried.Contains(candidate.Id) || (!string.IsNullOrEmpty(model) && !Offers(candidate, model)) || !SupportsMode(candidate, executionMode))
                continue;
            var problem = await ProblemAsync(candidate, ct).ConfigureAwait(false);
            if (problem is null)
            {
                _logger.LogInformation("Automatic provider choice: {Provider}.", candidate.DisplayName);
                return WithModel(candidate, model);
            }
            _logger.LogDebug("Skipping provider {Provider}: {Problem}", candidate.DisplayName, problem);
        }

        throw new InvalidOperationException(
            (tried.Count == 0 ? "No agent provider is ready on this computer" : "No other agent provider is ready on this computer")
            + (string.IsNullOrEmpty(model) ? "." : $" for model '{model}'.")
            + " Sign in to a coding-agent CLI, set an API key, or start the local model under Settings → File sharing & MCP → Agent bridge.");
    }

    public VisibleSessionAvailability GetVisibleSessionAvailability()
    {
        var processId = Environment.ProcessId;
        if (OperatingSystem.IsWindows())
        {
            var session = System.Diagnostics.Process.GetCurrentProcess().SessionId;
            var desktop = session != 0 && Environment.UserInteractive;
            return new VisibleSessionAvailability(desktop, desktop ? "desktop" : "service", processId, session, Environment.UserInteractive,
                desktop ? "ready" : "This CyriNix runs as a service in session 0 and cannot show windows; start CyriNix from the signed-in desktop.");
        }

        var display = OperatingSystem.IsMacOS() || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))
            || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WAYLAND_DISPLAY"));
        return new VisibleSessionAvailability(display, display ? "desktop" : "headless", processId, null, Environment.UserInteractive,
            display ? "ready" : "This CyriNix has no desktop to open windows on; start CyriNix from the signed-in desktop session.");
    }

    /// <summary>Finds the CLI of a profile again after <paramref name="failedExecutable"/> could not run; null when nothing else is found.</summary>
    public string? RepairExecutable(string profileId, string failedExecutable)
    {
        var profile = _settings.AgentProviderProfiles.FirstOrDefault(p => p.Matches(profileId));
        var provider = AgentSubscriptionService.ForProfile(profile)?.CliProvider;
        var found = (Path.IsPathRooted(failedExecutable) ? SubscriptionCliDiscovery.ReresolveLatest(failedExecutable) : null)
            ?? (provider is null ? null : SubscriptionCliDiscovery.FindExecutableForProvider(provider))
            ?? SubscriptionCliDiscovery.FindExecutableCandidates(Path.GetFileName(failedExecutable)).FirstOrDefault();
        if (found is null || string.Equals(found, failedExecutable, StringComparison.Ordinal))
            return null;
        _logger.LogInformation("Provider {Profile}: {Old} found again at {New}.", profileId, failedExecutable, found);
        return found;
    }

    /// <summary>Every configured provider, with whether it is ready, for the capability catalogue.</summary>
    public async Task<IReadOnlyList<ProviderCapability>> GetCapabilitiesAsync(CancellationToken ct)
    {
        var profiles = _settings.AgentProviderProfiles;
        var problems = await Task.WhenAll(profiles.Select(p => ProblemAsync(p, ct))).ConfigureAwait(false);
        return profiles.Select((p, i) => new ProviderCapability
        {
            Id = p.Id,
            DisplayName = p.DisplayName,
            Kind = p.Kind,
            Available = problems[i] is null,
            Status = problems[i] ?? "ready",
            Models = Models(p),
            ExecutionModes = new[] { AgentExecutionModes.Headless, AgentExecutionModes.Visible, AgentExecutionModes.Persistent }
                .Where(mode => SupportsMode(p, mode)).ToArray(),
        }).ToList();
    }

    /// <summary>Null when work can run through the profile now, else why not.</summary>
    private async Task<string?> ProblemAsync(AgentProviderProfile profile, CancellationToken ct)
    {
        switch (profile.Kind)
        {
            case "command-line":
                var executable = CommandLineAgentHandler.Tokenize(profile.Command).FirstOrDefault();
                if (string.IsNullOrEmpty(executable))
                    return "no command is configured";
                var expanded = AgentPathResolution.ExpandPath(executable);
                if (Path.IsPathRooted(expanded) ? !File.Exists(expanded) : SubscriptionCliDiscovery.FindExecutableCandidates(expanded).Count == 0)
                    return $"'{executable}' is not installed";
                var subscription = AgentSubscriptionService.ForProfile(profile);
                return subscription is not null && _subscriptions?.Snapshot.FirstOrDefault(s => s.Subscription == subscription) is { NeedsSignIn: true }
                    ? "sign-in needed"
                    : null;
            case "ollama":
                var endpoint = string.IsNullOrWhiteSpace(profile.Endpoint) ? OllamaAgentHandler.DefaultEndpoint : profile.Endpoint.Trim().TrimEnd('/');
                try
                {
                    using var http = new HttpClient { Timeout = LocalModelProbeTimeout };
                    using var response = await http.GetAsync(endpoint + "/", ct).ConfigureAwait(false);
                    return null;
                }
                catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or UriFormatException)
                {
                    return $"the local model server at {endpoint} does not answer";
                }
            default:
                return KeyProblem(profile);
        }
    }

    /// <summary>Null when an API profile has its key (inline, or in the environment variable it names), else why not.</summary>
    internal static string? KeyProblem(AgentProviderProfile profile)
        => profile.RawCredential.Length > 0
           || (profile.CredentialEnvironmentVariable.Length > 0 && !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(profile.CredentialEnvironmentVariable)))
            ? null
            : profile.CredentialEnvironmentVariable.Length > 0
                ? $"environment variable {profile.CredentialEnvironmentVariable} is not set"
                : "no API key is configured";

    private bool SupportsMode(AgentProviderProfile profile, string mode) => mode switch
    {
        AgentExecutionModes.Visible => !string.IsNullOrWhiteSpace(profile.VisibleLaunchTemplate),
        AgentExecutionModes.Persistent => !string.IsNullOrWhiteSpace(profile.PersistentSessionCommand),
        _ => true,
    };

    private static IReadOnlyList<string> Models(AgentProviderProfile profile)
        => string.IsNullOrWhiteSpace(profile.Model) ? [] : [profile.Model.Trim()];

    private static bool Offers(AgentProviderProfile profile, string model)
        => Models(profile).Contains(model, StringComparer.OrdinalIgnoreCase);

    private static AgentProviderProfile WithModel(AgentProviderProfile profile, string? model)
        => string.IsNullOrEmpty(model) ? profile : new AgentProviderProfile
        {
            Id = profile.Id, DisplayName = profile.DisplayName, Kind = profile.Kind, Endpoint = profile.Endpoint, Model = model,
            Credential = profile.Credential, Command = profile.Command, WorkingDirectory = profile.WorkingDirectory,
            DefaultExecutionMode = profile.DefaultExecutionMode, VisibleLaunchTemplate = profile.VisibleLaunchTemplate,
            PersistentSessionCommand = profile.PersistentSessionCommand, UpdatedUtcMs = profile.UpdatedUtcMs,
        };
}
