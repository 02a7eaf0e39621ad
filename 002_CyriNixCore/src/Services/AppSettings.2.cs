/*
 * Reads and writes user settings as strings in the PairedPeerStore key/value table and exposes
 * each one as a typed property. Booleans are stored as "1"/"0", and counts and enums as text.
 * Lists and objects are stored as JSON. Getters read the store again on every access, and nearly
 * every setter raises Changed after writing. List helpers such as UpsertSyncList read the current
 * list, swap out the entry with the same id and assign the whole list back through the setter,
 * which normalizes and de-duplicates it. Agent provider profiles are a built-in default set
 * overlaid by saved profiles, and ResolveAgentProviderProfile picks one of them by explicit id or
 * name, by the stored default or by subscription order.
 */
using System.Text.Json;
using CyriNix.Core.Messaging;
using CyriNix.Core.Pairing;
using SwarmCore.LlmRouting.Services;

namespace CyriNix.Core.Services;

/// <summary>
/// User-tunable settings backed by <see cref="PairedPeerStore"/> (the local SQLite state DB) — the
/// single persistence location as devices and decisions (the source of truth; no JSON settings file).
/// </summary>
public sealed class AppSettings
{
    /// <summary>
    /// These strings are the row keys in the store, so renaming one makes the property read its
    /// fallback instead of the value already saved under the old key.
    /// </summary>
    private const string KeyMaxItems           = "max_history_items";
    private const string KeyAutoDelete         = "auto_delete_mode";
    private const string KeySharedFolders      = "shared_folders";
    private const string KeySyncLists          = "sync_lists";
    private const string KeyRepositoryUpdateTargets = "repository_update_targets";
    private const string KeyMcpBridgeEnabled   = "mcp_bridge_enabled";
    private const string KeyAgentBridgeEnabled = "agent_bridge_enabled";
    // Default on: only an explicit "0" turns it off.
    private const string KeyAgentCSharpEnabled = "agent_csharp_enabled";
    private const string KeyBootStartPromptShown = "boot_start_prompt_shown";
    private const string KeyAgentProviderProfiles = "agent_provider_profiles";
    /// <summary>
    /// The two legacy keys are only read in this class, never written; they feed the codex default
    /// profile and RepairLegacyCodexProfile.
    /// </summary>
    private const string KeyLegacyAgentBridgeCommand = "agent_bridge_command";
    private const string KeyLegacyAgentBridgeWorkingDirectory = "agent_bridge_working_directory";
    private const string KeyDefaultAgentProviderId = "default_agent_provider_id";
    private const string KeyDefaultAgentExecutionMode = "default_agent_execution_mode";
    private const string KeyTalavineIntroShown = "talavine_intro_shown";
    private const string KeyControlCenterWindowLayout = "control_center_window_layout_v1";

    /// <summary>Default number of items to keep before pruning (per user preference).</summary>
    public const int DefaultMaxHistoryItems = 100;

    /// <summary>Hard upper limit on max items to prevent unbounded growth.</summary>
    public const int AbsoluteMaxHistoryItems = 10000;

    /// <summary>Minimum allowed history items.</summary>
    public const int AbsoluteMinHistoryItems = 5;

    /// <summary>
    /// Every property reads and writes through this store; no value is cached in fields.
    /// </summary>
    private readonly PairedPeerStore _store;
    private readonly string _defaultSharedFolder;
    /// <summary>
    /// The handoff and sync folders are derived once from the default shared folder, so editing
    /// SharedFolders never moves them.
    /// </summary>
    private readonly string _defaultAgentHandoffFolder;
    private readonly string _defaultSyncFolder;
    /// <summary>
    /// Written only by MarkAutomaticProviderDefaultMigrated, and read as set only when the value is
    /// exactly "1".
    /// </summary>
    private const string KeyAutomaticProviderDefaultMigrated = "default_agent_provider_automatic_migrated_v1";

    /// <summary>
    /// Raised synchronously after the store write, so handlers that read a property see the new
    /// value; the layout setter and MarkAutomaticProviderDefaultMigrated do not raise it.
    /// </summary>
    public event Action? Changed;

    public AppSettings(PairedPeerStore store, string? defaultSharedFolder = null)
    {
        _store = store;
        // A blank or null argument falls back to CyriNixPaths; a relative path such as "shared" is
        // resolved against the current directory.
        _defaultSharedFolder = string.IsNullOrWhiteSpace(defaultSharedFolder)
            ? DefaultSharedFolder()
            : Path.GetFullPath(defaultSharedFolder);
        _defaultAgentHandoffFolder = Path.Combine(_defaultSharedFolder, "Agent Handoff");
        _defaultSyncFolder = Path.Combine(_defaultSharedFolder, "Sync");
    }

    public bool TalavineIntroShown
    {
        // Only the exact text "1" reads as true; a missing value, "0" or "true" all read as false.
        get => string.Equals(_store.GetSetting(KeyTalavineIntroShown), "1", StringComparison.Ordinal);
        set
        {
            _store.SetSetting(KeyTalavineIntroShown, value ? "1" : "0");
            Changed?.Invoke();
        }
    }

    public ControlCenterWindowLayout? ControlCenterWindowLayout
    {
        get
        {
            var raw = _store.GetSetting(KeyControlCenterWindowLayout);
            // The setter stores an empty string for null, which comes back here as null, and
            // unparsable JSON also yields null instead of throwing.
            if (string.IsNullOrWhiteSpace(raw)) return null;
            try { return JsonSerializer.Deserialize<ControlCenterWindowLayout>(raw); }
            catch (JsonException) { return null; }
        }
        // Unlike the other setters, this one does not raise Changed.
        set => _store.SetSetting(KeyControlCenterWindowLayout,
            value == null ? string.Empty : JsonSerializer.Serialize(value));
    }

    public int MaxHistoryItems
    {
        // The read value is not clamped; DefaultMaxHistoryItems is passed as the fallback for a
        // missing value.
        get => _store.GetSettingInt(KeyMaxItems, DefaultMaxHistoryItems);
        set
        {
            // Values outside the range are clamped rather than rejected: 2 is stored as 5, and
            // 50000 is stored as 10000.
            var clamped = Math.Clamp(value, AbsoluteMinHistoryItems, AbsoluteMaxHistoryItems);
            _store.SetSetting(KeyMaxItems, clamped.ToString());
            Changed?.Invoke();
        }
    }

    public AutoDeleteMode AutoDeleteMode
    {
        // The value is stored as the enum name, and missing or unrecognized text reads as Never.
        get => Enum.TryParse<AutoDeleteMode>(_store.GetSetting(KeyAutoDelete), out var mode)
            ? mode : AutoDeleteMode.Never;
        set { _store.SetSetting(KeyAutoDelete, value.ToString()); Changed?.Invoke(); }
    }

    /// <summary>Folders used for inbound/outbound file saves; always includes the agent handoff folder.</summary>
    public IReadOnlyList<string> SharedFolders
    {
        get
        {
            var raw = _store.GetSetting(KeySharedFolders);
            // A missing value, invalid JSON or an empty or null list all yield the two defaults:
            // the shared folder and its handoff subfolder.
            if (string.IsNullOrWhiteSpace(raw)) return DefaultSharedFolders();
            try
            {
                var values = JsonSerializer.Deserialize<List<string>>(raw);
                // A stored list is cleaned again on read, and the handoff folder is appended if it
                // is absent.
                if (values is {Count: > 0}) return WithAgentHandoffFolder(values);
            }
            catch (JsonException) { }
            return DefaultSharedFolders();
        }
        set
        {
            // A null value counts as empty. Entries are trimmed and blank ones dropped, and
            // Distinct removes only exact, case-sensitive duplicates.
            var clean = (value ?? Array.Empty<string>())
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => p.Trim())
                .Distinct()
                .ToList();
            // Because the handoff folder is always appended, the stored list is never empty, even
            // when an empty list is assigned.
            clean = WithAgentHandoffFolder(clean).ToList();
            _store.SetSetting(KeySharedFolders, JsonSerializer.Serialize(clean));
            Changed?.Invoke();
        }
    }

    public string AgentHandoffFolder => _defaultAgentHandoffFolder;

    /// <summary>
    /// This is fixed at construction and has no stored setting.
    /// </summary>
    public string SyncFolder => _defaultSyncFolder;

    public IReadOnlyList<SyncListDefinition> SyncLists
    {
        get
        {
            var raw = _store.GetSetting(KeySyncLists);
            if (string.IsNullOrWhiteSpace(raw)) return Array.Empty<SyncListDefinition>();
            try
            {
                // Each entry goes through SyncListDefinition.Normalize, and entries it turns into
                // null are dropped one by one instead of failing the whole list; a JSON null
                // literal gives an empty list.
                return (JsonSerializer.Deserialize<List<SyncListDefinition>>(raw) ?? [])
                    .Select(SyncListDefinition.Normalize)
                    .Where(x => x is not null)
                    .Cast<SyncListDefinition>()
                    .ToList();
            }
            catch (JsonException)
            {
                return Array.Empty<SyncListDefinition>();
            }
        }
        set
        {
            // GroupBy keeps the first entry for each id, comparing case-insensitively. If two
            // entries share an id, the earlier one wins, which is why UpsertSyncList removes the
            // old entry before appending.
            var clean = (value ?? Array.Empty<SyncListDefinition>())
                .Select(SyncListDefinition.Normalize)
                .Where(x => x is not null)
                .Cast<SyncListDefinition>()
                .GroupBy(x => x.Id, StringComparer.OrdinalIgnoreCase)
                .Select(x => x.First())
                .ToList();
            _store.SetSetting(KeySyncLists, JsonSerializer.Serialize(clean));
            Changed?.Invoke();
        }
    }

    public void UpsertSyncList(SyncListDefinition definition)
    {
        // Validation happens before any read or write, so an invalid definition throws and leaves
        // stored lists untouched.
        var clean = SyncListDefinition.Normalize(definition)
            ?? throw new ArgumentException("A sync list needs a valid file or folder.", nameof(definition));
        // The existing entry with the same id is removed and the new one appended, so an updated
        // list moves to the end while the others keep their order.
        var lists = SyncLists
            .Where(x => !string.Equals(x.Id, clean.Id, StringComparison.OrdinalIgnoreCase))
            .ToList();
        lists.Add(clean);
        SyncLists = lists;
    }

    public void RemoveSyncList(string id)
    {
        // An unknown id leaves the list unchanged, but the setter still rewrites it and raises
        // Changed.
        SyncLists = SyncLists
            .Where(x => !string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    public IReadOnlyList<RepositoryUpdateTarget> RepositoryUpdateTargets
    {
        get
        {
            var raw = _store.GetSetting(KeyRepositoryUpdateTargets);
            if (string.IsNullOrWhiteSpace(raw)) return Array.Empty<RepositoryUpdateTarget>();
            try
            {
                // This uses the same read pattern as SyncLists: entries that
                // RepositoryUpdateTarget.Normalize rejects are skipped, and invalid JSON gives an
                // empty list.
                return (JsonSerializer.Deserialize<List<RepositoryUpdateTarget>>(raw) ?? [])
                    .Select(RepositoryUpdateTarget.Normalize)
                    .Where(x => x is not null)
                    .Cast<RepositoryUpdateTarget>()
                    .ToList();
            }
            catch (JsonException)
            {
                return Array.Empty<RepositoryUpdateTarget>();
            }
        }
        set
        {
            // Duplicate ids are collapsed case-insensitively, and the first occurrence is kept.
            var clean = (value ?? Array.Empty<RepositoryUpdateTarget>())
                .Select(RepositoryUpdateTarget.Normalize)
                .Where(x => x is not null)
                .Cast<RepositoryUpdateTarget>()
                .GroupBy(x => x.Id, StringComparer.OrdinalIgnoreCase)
                .Select(x => x.First())
                .ToList();
            _store.SetSetting(KeyRepositoryUpdateTargets, JsonSerializer.Serialize(clean));
            Changed?.Invoke();
        }
    }

    public void UpsertRepositoryUpdateTarget(RepositoryUpdateTarget target)
    {
        // The target is normalized before anything is stored; a null result throws and nothing is
        // written.
        var clean = RepositoryUpdateTarget.Normalize(target)
            ?? throw new ArgumentException("A repository update target needs an id and existing checkout path.", nameof(target));
        var targets = RepositoryUpdateTargets
            .Where(x => !string.Equals(x.Id, clean.Id, StringComparison.OrdinalIgnoreCase))
            .ToList();
        targets.Add(clean);
        RepositoryUpdateTargets = targets;
    }

    public void RemoveRepositoryUpdateTarget(string id)
    {
        // The whole filtered list is saved even when no target matched the id.
        RepositoryUpdateTargets = RepositoryUpdateTargets
            .Where(x => !string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>True once the user has stored any choice for the MCP bridge.</summary>
    public bool HasMcpBridgePreference => _store.GetSetting(KeyMcpBridgeEnabled) is not null;

    /// <summary>
    /// A missing value reads as false, and HasMcpBridgePreference tells that apart from a stored
    /// "0". Any write, even false, makes that preference true from then on.
    /// </summary>
    public bool McpBridgeEnabled
    {
        get => string.Equals(_store.GetSetting(KeyMcpBridgeEnabled), "1", StringComparison.Ordinal);
        set { _store.SetSetting(KeyMcpBridgeEnabled, value ? "1" : "0"); Changed?.Invoke(); }
    }

    /// <summary>
    /// This is true whenever the store returns a non-null value for the key, whatever that value
    /// is.
    /// </summary>
    public bool HasAgentBridgePreference => _store.GetSetting(KeyAgentBridgeEnabled) is not null;

    /// <summary>Agent bridge switch. Default off.</summary>
    public bool AgentBridgeEnabled
    {
        get => string.Equals(_store.GetSetting(KeyAgentBridgeEnabled), "1", StringComparison.Ordinal);
        set { _store.SetSetting(KeyAgentBridgeEnabled, value ? "1" : "0"); Changed?.Invoke(); }
    }

    public int BootStartPromptCount
    {
        get
        {
            // The value is parsed as an integer count, and a missing or non-numeric value reads as
            // 0.
            return int.TryParse(_store.GetSetting(KeyBootStartPromptShown), out var value)
                ? value
                : 0;
        }
        set
        {
            // The value is stored as given, with no range check, so a negative count is kept.
            _store.SetSetting(KeyBootStartPromptShown, value.ToString());
            Changed?.Invoke();
        }
    }

    /// <summary>Whether C# code execution is allowed for agent requests. ON by default; only an
    /// explicit off toggle disables it.</summary>
    public bool AgentCSharpEnabled
    {
        // This is the inverse of the other switches: a missing value or anything except the exact
        // text "0" reads as true.
        get => !string.Equals(_store.GetSetting(KeyAgentCSharpEnabled), "0", StringComparison.Ordinal);
        set { _store.SetSetting(KeyAgentCSharpEnabled, value ? "1" : "0"); Changed?.Invoke(); }
    }

    public IReadOnlyList<AgentProviderProfile> AgentProviderProfiles
    {
        get
        {
            // Defaults are rebuilt on every read, with fresh timestamps and legacy keys read
            // again, so each call returns new profile objects.
            var defaults = DefaultAgentProviderProfiles();
            var raw = _store.GetSetting(KeyAgentProviderProfiles);
            if (string.IsNullOrWhiteSpace(raw)) return defaults;
            try
            {
                var saved = JsonSerializer.Deserialize<List<AgentProviderProfile>>(raw) ?? [];
                // The repair result is not saved, so it is applied again on each read until
                // something assigns the profiles.
                return RepairLegacyCodexProfile(MergeAgentProfiles(defaults, saved));
            }
            catch (JsonException)
            {
                return defaults;
            }
        }
        set
        {
            // The setter also merges with defaults, so every built-in id is saved as well. Leaving
            // a built-in profile out of the assigned list does not remove it.
            var merged = MergeAgentProfiles(DefaultAgentProviderProfiles(), value ?? Array.Empty<AgentProviderProfile>());
            _store.SetSetting(KeyAgentProviderProfiles, JsonSerializer.Serialize(merged));
            Changed?.Invoke();
        }
    }

    public bool AutomaticProviderDefaultMigrated => _store.GetSetting(KeyAutomaticProviderDefaultMigrated) == "1";

    public void MarkAutomaticProviderDefaultMigrated() => _store.SetSetting(KeyAutomaticProviderDefaultMigrated, "1");

    public string DefaultAgentProviderId
    {
        get
        {
            var raw = _store.GetSetting(KeyDefaultAgentProviderId);
            // A missing or blank value falls back to the literal "auto", and stored values are
            // trimmed on read as well as write.
            return string.IsNullOrWhiteSpace(raw) ? "auto" : raw.Trim();
        }
        set
        {
            _store.SetSetting(KeyDefaultAgentProviderId, string.IsNullOrWhiteSpace(value) ? "auto" : value.Trim());
            Changed?.Invoke();
        }
    }

    public string DefaultAgentExecutionMode
    {
        get
        {
            var normalized = AgentExecutionModes.Normalize(_store.GetSetting(KeyDefaultAgentExecutionMode));
            // "default" is mapped to "headless" on both read and write, so this property never
            // returns "default".
            return normalized == "default" ? "headless" : normalized;
        }
        set
        {
            var normalized = AgentExecutionModes.Normalize(value);
            _store.SetSetting(KeyDefaultAgentExecutionMode, normalized == "default" ? "headless" : normalized);
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Lookup order is: a profile matching idOrName; then, if the stored default is automatic, the
    /// first profile matching a known subscription in AgentSubscriptionService.Known order;
    /// otherwise the profile matching the stored default. The first profile in the list is the last
    /// fallback. The null-forgiving operator relies on the merged list always containing the
    /// built-in defaults.
    /// </summary>
    public AgentProviderProfile ResolveAgentProviderProfile(string? idOrName = null)
    {
        var profiles = AgentProviderProfiles;
        if (!string.IsNullOrWhiteSpace(idOrName))
        {
            var direct = profiles.FirstOrDefault(p => p.Matches(idOrName));
            if (direct is not null) return direct;
        }
        if (AgentProviderIds.IsAutomatic(DefaultAgentProviderId))
        {
            // Prefer the provider that owns the first known subscription.
            var preferred = AgentSubscriptionService.Known
                .Select(s => profiles.FirstOrDefault(p => p.Matches(s.ProfileId)))
                .FirstOrDefault(p => p is not null);
            return preferred ?? profiles.FirstOrDefault()!;
        }
        return profiles.FirstOrDefault(p => p.Matches(DefaultAgentProviderId)) ?? profiles.FirstOrDefault()!;
    }

    public void UpsertAgentProviderProfile(AgentProviderProfile profile)
    {
        // A profile with a blank id is ignored silently, and Changed is not raised.
        if (string.IsNullOrWhiteSpace(profile.Id)) return;
        var profiles = AgentProviderProfiles
            .Where(p => !string.Equals(p.Id, profile.Id, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // The profile is stamped with the current time and moved to the end, but the setter
        // re-sorts the list anyway.
        profiles.Add(profile.WithUpdatedAtNow());
        AgentProviderProfiles = profiles;
    }

    /// <summary>
    /// This static helper ignores any folder passed to the constructor, so
    /// DefaultAgentHandoffFolder() can differ from the instance's AgentHandoffFolder.
    /// </summary>
    public static string DefaultSharedFolder()
        => CyriNixPaths.DefaultSharedFolder();

    public static string DefaultAgentHandoffFolder()
        => Path.Combine(DefaultSharedFolder(), "Agent Handoff");

    private IReadOnlyList<string> DefaultSharedFolders()
        => new[] { _defaultSharedFolder, _defaultAgentHandoffFolder };

    /// <summary>
    /// Distinct here is case-sensitive, while the handoff check ignores case on Windows and is
    /// case-sensitive elsewhere.
    /// </summary>
    private IReadOnlyList<string> WithAgentHandoffFolder(IEnumerable<string> folders)
    {
        var clean = folders
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Select(p => p.Trim())
            .Distinct()
            .ToList();
        var handoff = _defaultAgentHandoffFolder;
        if (!clean.Contains(handoff, OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal))
            clean.Add(handoff);
        return clean;
    }

    private IReadOnlyList<AgentProviderProfile> DefaultAgentProviderProfiles()
    {
        // A single timestamp is taken so that all defaults built in one call carry the same
        // UpdatedUtcMs.
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var legacyCommand = _store.GetSetting(KeyLegacyAgentBridgeCommand)?.Trim();
        var legacyWorkingDirectory = _store.GetSetting(KeyLegacyAgentBridgeWorkingDirectory)?.Trim() ?? string.Empty;
        // A stored legacy command replaces the codex default command, and the legacy working
        // directory is applied to both the codex and claude profiles.
        var codexCommand = string.IsNullOrWhiteSpace(legacyCommand) ? BuildCommandLine("codex", "exec") : legacyCommand;
        var claudeCommand = BuildCommandLine("claude", "-p");
        return
        [
            new AgentProviderProfile
            {
                Id = "codex",
                DisplayName = "Codex",
                Kind = "command-line",
                Model = "codex-cli:default",
                Command = codexCommand,
                WorkingDirectory = legacyWorkingDirectory,
                DefaultExecutionMode = "default",
                VisibleLaunchTemplate = "codex://new?prompt={promptUri}&path={workingDirectoryUri}",
                PersistentSessionCommand = BuildCodexAppServerCommand(codexCommand),
                UpdatedUtcMs = now
            },
            new AgentProviderProfile
            {
                Id = "claude",
                DisplayName = "Claude",
                Kind = "command-line",
                Model = "claude-code:default",
                Command = claudeCommand,
                WorkingDirectory = legacyWorkingDirectory,
                DefaultExecutionMode = "default",
                UpdatedUtcMs = now
            },
            new AgentProviderProfile
            {
                Id = "ollama",
                DisplayName = "Ollama",
                Kind = "ollama",
                Endpoint = "http://127.0.0.1:11434",
                Model = "llama3.2",
                DefaultExecutionMode = "headless",
                UpdatedUtcMs = now
            },
            new AgentProviderProfile
            {
                Id = "gemini-cli",
                DisplayName = "Gemini CLI",
                Kind = "command-line",
                Model = "gemini-cli:default",
                Command = BuildCommandLine("gemini", "--skip-trust --prompt"),
                WorkingDirectory = string.Empty,
                DefaultExecutionMode = "headless",
                UpdatedUtcMs = now
            },
            new AgentProviderProfile
            {
                Id = "openai",
                DisplayName = "OpenAI API",
                Kind = "openai-responses",
                Endpoint = "https://api.openai.com/v1",
                Model = "gpt-5.3-codex",
                Credential = "$OPENAI_API_KEY",
                DefaultExecutionMode = "headless",
                UpdatedUtcMs = now
            },
            new AgentProviderProfile
            {
                Id = "claude-api",
                DisplayName = "Claude API",
                Kind = "anthropic",
                Endpoint = "https://api.anthropic.com",
                Model = "claude-sonnet-4-6",
                Credential = "$ANTHROPIC_API_KEY",
                DefaultExecutionMode = "headless",
                UpdatedUtcMs = now
            },
            new AgentProviderProfile
            {
                Id = "gemini",
                DisplayName = "Gemini",
                Kind = "gemini",
                Endpoint = "https://generativelanguage.googleapis.com/v1beta",
                Model = "gemini-2.5-pro",
                Credential = "$GEMINI_API_KEY",
                DefaultExecutionMode = "headless",
                UpdatedUtcMs = now
            },
            new AgentProviderProfile
            {
                Id = "openrouter",
                DisplayName = "OpenRouter",
                Kind = "openai-chat-compatible",
                Endpoint = "https://openrouter.ai/api/v1",
                Model = "openai/gpt-5.3-codex",
                Credential = "$OPENROUTER_API_KEY",
                DefaultExecutionMode = "headless",
                UpdatedUtcMs = now
            },
            new AgentProviderProfile
            {
                Id = "custom",
                DisplayName = "Custom",
                Kind = "openai-chat-compatible",
                Endpoint = string.Empty,
                Model = string.Empty,
                Credential = string.Empty,
                DefaultExecutionMode = "headless",
                UpdatedUtcMs = now
            }
        ];
    }

    private static IReadOnlyList<AgentProviderProfile> MergeAgentProfiles(
        IReadOnlyList<AgentProviderProfile> defaults,
        IEnumerable<AgentProviderProfile> saved)
    {
        // Building the dictionary requires unique default ids. A saved profile replaces the
        // default with the same id as a whole, not field by field; saved entries with blank ids
        // are dropped, and a later saved duplicate wins.
        var byId = defaults.ToDictionary(p => p.Id, StringComparer.OrdinalIgnoreCase);
        foreach (var profile in saved.Where(p => !string.IsNullOrWhiteSpace(p.Id)))
            byId[profile.Id] = profile;
        // Known ids sort by a fixed rank, other ids rank 50, and "custom" comes last; ties sort by
        // display name, ignoring case.
        return byId.Values
            .OrderBy(p => AgentProfileSortKey(p.Id))
            .ThenBy(p => p.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    // When a legacy bridge command is stored and the saved Codex profile points at a protected
    // desktop package CLI, restore the legacy command and working directory on the Codex profile.
    private IReadOnlyList<AgentProviderProfile> RepairLegacyCodexProfile(
        IReadOnlyList<AgentProviderProfile> profiles)
    {
        // The repair applies only when a legacy command is stored and the current codex command's
        // first token is flagged by IsProtectedDesktopPackageCli.
        var legacyCommand = _store.GetSetting(KeyLegacyAgentBridgeCommand)?.Trim();
        if (string.IsNullOrWhiteSpace(legacyCommand)) return profiles;
        var codex = profiles.FirstOrDefault(profile => profile.Matches("codex"));
        if (codex is null || !SubscriptionCliDiscovery.IsProtectedDesktopPackageCli(
            CommandLineAgentHandler.Tokenize(codex.Command).FirstOrDefault()))
            return profiles;
        var workingDirectory =
            _store.GetSetting(KeyLegacyAgentBridgeWorkingDirectory)?.Trim() ?? string.Empty;
        // Every field is copied except Command, WorkingDirectory and PersistentSessionCommand,
        // which come from the legacy values, and the timestamp, which is set to now.
        var migrated = new AgentProviderProfile
        {
            Id = codex.Id,
            DisplayName = codex.DisplayName,
            Kind = codex.Kind,
            Endpoint = codex.Endpoint,
            Model = codex.Model,
            Credential = codex.Credential,
            Command = legacyCommand,
            WorkingDirectory = workingDirectory,
            DefaultExecutionMode = codex.DefaultExecutionMode,
            VisibleLaunchTemplate = codex.VisibleLaunchTemplate,
            PersistentSessionCommand = BuildCodexAppServerCommand(legacyCommand),
            UpdatedUtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };
        // The codex entry is replaced and the list re-sorted with the same order used by
        // MergeAgentProfiles.
        return profiles
            .Where(profile => !profile.Matches("codex"))
            .Append(migrated)
            .OrderBy(profile => AgentProfileSortKey(profile.Id))
            .ThenBy(profile => profile.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// The switch lowercases the id first, so "Codex" and "codex" get the same rank.
    /// </summary>
    private static int AgentProfileSortKey(string id)
        => id.ToLowerInvariant() switch
        {
            "codex" => 0,
            "claude" => 1,
            "gemini-cli" => 2,
            "gemini" => 3,
            "openrouter" => 4,
            "ollama" => 5,
            "openai" => 6,
            "claude-api" => 7,
            "custom" => 100,
            _ => 50
        };

    private static string BuildCodexAppServerCommand(string commandLine)
    {
        // Only the executable token is kept and the original arguments are dropped; an empty
        // command falls back to "codex".
        var tokens = CommandLineAgentHandler.Tokenize(commandLine);
        var executable = tokens.Count > 0 ? tokens[0] : "codex";
        return QuoteIfNeeded(executable) + " app-server";
    }

    private static string BuildCommandLine(string executable, string arguments)
    {
        var exe = QuoteIfNeeded(executable);
        return string.IsNullOrWhiteSpace(arguments) ? exe : exe + " " + arguments;
    }

    private static string QuoteIfNeeded(string value)
    {
        // A value containing a space or tab has any surrounding quotes stripped and is then quoted
        // again, so "my tool" and an already-quoted "my tool" both become a single quoted string.
        // Values without whitespace are returned unchanged.
        return value.Contains(' ') || value.Contains('\t') ? "\"" + value.Trim('"') + "\"" : value;
    }

    /// <summary>
    /// Each timed mode maps to its day count; Never or any other value gives null.
    /// </summary>
    public TimeSpan? AutoDeleteAge() => AutoDeleteMode switch
    {
        AutoDeleteMode.AfterDay => TimeSpan.FromDays(1),
        AutoDeleteMode.After10Days => TimeSpan.FromDays(10),
        AutoDeleteMode.After30Days => TimeSpan.FromDays(30),
        AutoDeleteMode.After90Days => TimeSpan.FromDays(90),
        _ => null,
    };
}
