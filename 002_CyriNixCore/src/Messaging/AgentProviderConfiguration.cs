using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Normalized provider selections and the launch modes each CLI can promise.
/// </summary>
public static class AgentProviderIds
{
    public const string Automatic = "auto";

    public static bool IsAutomatic(string? id)
        => string.IsNullOrWhiteSpace(id)
           || string.Equals(id.Trim(), Automatic, StringComparison.OrdinalIgnoreCase)
           || string.Equals(id.Trim(), "automatic", StringComparison.OrdinalIgnoreCase);
}

public static class AgentExecutionModes
{
    public const string Default = "default";
    public const string Headless = "headless";
    public const string Visible = "visible";
    public const string Persistent = "persistent";
    public const string Job = "job";
    public const string CSharp = "csharp";
    public const string Device = "device";

    public static string Normalize(string? value)
        => string.Equals(value, CSharp, StringComparison.OrdinalIgnoreCase)
           || string.Equals(value, "c#", StringComparison.OrdinalIgnoreCase)
            ? CSharp
            : string.Equals(value, Visible, StringComparison.OrdinalIgnoreCase)
            ? Visible
            : string.Equals(value, Persistent, StringComparison.OrdinalIgnoreCase)
            ? Persistent
            : string.Equals(value, Headless, StringComparison.OrdinalIgnoreCase)
                ? Headless
                : string.Equals(value, Job, StringComparison.OrdinalIgnoreCase)
                    ? Job
                    : string.Equals(value, Device, StringComparison.OrdinalIgnoreCase)
                        ? Device
                        : Default;
}

/// <summary>
/// Provider profile: endpoint, model, credential and command-line launch settings.
/// Newer metadata, such as timestamps, must remain optional on old records.
/// </summary>
public sealed class AgentProviderProfile
{
    [JsonPropertyName("id")]
    public string Id { get; init; } = string.Empty;

    [JsonPropertyName("displayName")]
    public string DisplayName { get; init; } = string.Empty;

    [JsonPropertyName("kind")]
    public string Kind { get; init; } = "command-line";

    [JsonPropertyName("endpoint")]
    public string Endpoint { get; init; } = string.Empty;

    [JsonPropertyName("model")]
    public string Model { get; init; } = string.Empty;

    /// <summary>
    /// Either a raw credential or a $ENV_VAR reference naming the environment variable that
    /// holds the secret. A raw credential never starts with '$'.
    /// </summary>
    [JsonPropertyName("credential")]
    public string Credential { get; init; } = string.Empty;

    /// <summary>
    /// The environment-variable half of $ENV_VAR, or empty when the credential is a raw value.
    /// </summary>
    [JsonIgnore]
    public string CredentialEnvironmentVariable
        => Credential.StartsWith("$", StringComparison.Ordinal) ? Credential[1..].Trim() : string.Empty;

    /// <summary>The raw credential, or empty when this record holds an $ENV_VAR reference.</summary>
    [JsonIgnore]
    public string RawCredential
        => Credential.StartsWith("$", StringComparison.Ordinal) ? string.Empty : Credential.Trim();

    [JsonPropertyName("command")]
    public string Command { get; init; } = string.Empty;

    /// <summary>
    /// Process working directory for command-line agents. Empty uses the process default.
    /// </summary>
    [JsonPropertyName("workingDirectory")]
    public string WorkingDirectory { get; init; } = string.Empty;

    /// <summary>Preferred execution mode for CLI-backed registrations.</summary>
    [JsonPropertyName("defaultExecutionMode")]
    public string DefaultExecutionMode { get; init; } = AgentExecutionModes.Default;

    /// <summary>
    /// Shell template for opening a visible terminal.
    /// </summary>
    [JsonPropertyName("visibleLaunchTemplate")]
    public string VisibleLaunchTemplate { get; init; } = string.Empty;

    /// <summary>
    /// Command for multi-turn visible sessions.
    /// </summary>
    [JsonPropertyName("persistentSessionCommand")]
    public string PersistentSessionCommand { get; init; } = string.Empty;

    [JsonPropertyName("updatedUtcMs")]
    public long UpdatedUtcMs { get; init; }

    /// <summary>Case-insensitive match on id or display name.</summary>
    public bool Matches(string idOrName)
    {
        if (string.IsNullOrWhiteSpace(idOrName))
            return false;

        return string.Equals(Id, idOrName, StringComparison.OrdinalIgnoreCase)
               || string.Equals(DisplayName, idOrName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Return a copy with UpdatedUtcMs set to now (Unix milliseconds).</summary>
    public AgentProviderProfile WithUpdatedAtNow() =>
        new()
        {
            Id = Id,
            DisplayName = DisplayName,
            Kind = Kind,
            Endpoint = Endpoint,
            Model = Model,
            Credential = Credential,
            Command = Command,
            WorkingDirectory = WorkingDirectory,
            DefaultExecutionMode = DefaultExecutionMode,
            VisibleLaunchTemplate = VisibleLaunchTemplate,
            PersistentSessionCommand = PersistentSessionCommand,
            UpdatedUtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        };

    /// <summary>Return a copy holding <paramref name="credential"/> in place of Credential; UpdatedUtcMs is kept.</summary>
    public AgentProviderProfile WithCredential(string credential) =>
        new()
        {
            Id = Id,
            DisplayName = DisplayName,
            Kind = Kind,
            Endpoint = Endpoint,
            Model = Model,
            Credential = credential,
            Command = Command,
            WorkingDirectory = WorkingDirectory,
            DefaultExecutionMode = DefaultExecutionMode,
            VisibleLaunchTemplate = VisibleLaunchTemplate,
            PersistentSessionCommand = PersistentSessionCommand,
            UpdatedUtcMs = UpdatedUtcMs,
        };
}
