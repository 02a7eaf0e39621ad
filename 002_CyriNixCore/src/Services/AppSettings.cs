/*
 * Keeps user settings as strings in the pairing store's settings table, each under a fixed key,
 * and turns them into typed properties on read. Flags are stored as "1" or "0", numbers and enum
 * names as text, and lists and provider profiles as JSON that falls back to built-in defaults when
 * missing or unreadable. Collection setters normalize, dedupe and rewrite the whole value, and the
 * Upsert and Remove helpers read the list, edit it and assign it back. Provider profiles are
 * merged over a freshly built default set on every read and write, with inline credentials
 * unprotected on read and protected again on write.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using SwarmCore.Secrets;
using CyriNix.Core.Pairing;

namespace CyriNix.Core.Services;

/// <summary>User-tunable settings, backed by the pairing store's settings table.</summary>
public sealed class AppSettings
{
    /// <summary>
    /// These key strings are the stored identity of each setting; changing one makes existing saved
    /// values unreachable and the property falls back to its default.
    /// </summary>
    private const string KeyMaxItems = "max_history_items";
    private const string KeyAutoDelete = "auto_delete_mode";
    private const string KeyAutoApplyRemoteToOsClipboard = "auto_apply_remote_clipboard";
    private const string KeySharedFolders = "shared_folders";
    private const string KeySyncLists = "sync_lists";
    private const string KeyRepositoryUpdateTargets = "repository_update_targets";
    private const string KeyMcpBridgeEnabled = "mcp_bridge_enabled";
    private const string KeyAgentBridgeEnabled = "agent_bridge_enabled";
    private const string KeyAgentCSharpEnabled = "agent_csharp_enabled";
    private const string KeyBootStartPromptShown = "boot_start_prompt_shown";
    private const string KeyAgentProviderProfiles = "agent_provider_profiles";
    private const string KeyLegacyAgentBridgeCommand = "agent_bridge_command";
    private const string KeyLegacyAgentBridgeWorkingDirectory = "agent_bridge_working_directory";
    private const string KeyDefaultAgentProviderId = "default_agent_provider_id";
    private const string KeyDefaultAgentExecutionMode = "default_agent_execution_mode";
    private const string KeyTalavineIntroShown = "talavine_intro_shown";
    private const string KeyControlCenterWindowLayout = "control_center_window_layout_v1";
    private const string KeyAutomaticCrashReportingEnabled = "automatic_crash_reporting_enabled";
    private const string KeyVendorSupportFormUrl = "vendor_support_form_url";
    /// <summary>
    /// The three history limits are used only by MaxHistoryItems: the default is passed to the
    /// store as the fallback, and the min and max bound every write.
    /// </summary>
    public const int DefaultMaxHistoryItems = 100;
    public const int AbsoluteMaxHistoryItems = 10000;
    public const int AbsoluteMinHistoryItems = 5;
    /// <summary>
    /// Every property reads or writes through this store on each access, so nothing is cached and
    /// two AppSettings over the same store see each other's writes.
    /// </summary>
    private readonly PairedPeerStore _store;
    private readonly SwarmCore.Secrets.ISecretProtector _credentialProtector;
    /// <summary>
    /// The three folder fields are fixed in the constructor; the handoff and sync folders are
    /// always subfolders of the shared folder chosen there.
    /// </summary>
    private readonly string _defaultSharedFolder;
    private readonly string _defaultAgentHandoffFolder;
    private readonly string _defaultSyncFolder;

    /// <summary>
    /// Raised synchronously after most setters write, so handlers run on the setter's thread before
    /// the setter returns; ControlCenterWindowLayout and MarkAutomaticProviderDefaultMigrated do
    /// not raise it.
    /// </summary>
    public event Action? Changed;

    private const string KeyAutomaticProviderDefaultMigrated = "default_agent_provider_automatic_migrated_v1";

    /// <summary>
    /// Builds the settings view over an existing store; with no protector given it creates an
    /// EnvelopeSecretProtector over a NoOpKeyStore with a null logger, and a blank folder means the
    /// platform default shared folder.
    /// </summary>
    public AppSettings(
        PairedPeerStore store,
        string? defaultSharedFolder = null,
        SwarmCore.Secrets.ISecretProtector? credentialProtector = null)
    {
        _store = store;
        _credentialProtector = credentialProtector ??
            new SwarmCore.Secrets.EnvelopeSecretProtector(
                new SwarmCore.Secrets.NoOpKeyStore(),
                Microsoft.Extensions.Logging.Abstractions.NullLogger<SwarmCore.Secrets.EnvelopeSecretProtector>.Instance);
        // A supplied folder is made absolute with Path.GetFullPath, so a relative path is resolved
        // against the process's current directory at construction time and not later.
        _defaultSharedFolder = string.IsNullOrWhiteSpace(defaultSharedFolder)
            ? DefaultSharedFolder()
            : Path.GetFullPath(defaultSharedFolder);
        // With a shared folder of /data/share the handoff folder becomes /data/share/Agent Handoff
        // and the sync root /data/share/Sync.
        _defaultAgentHandoffFolder = Path.Combine(_defaultSharedFolder, "Agent Handoff");
        _defaultSyncFolder = Path.Combine(_defaultSharedFolder, "Sync");
    }

    /// <summary>Talavine's first-run introduction was completed for this person.</summary>
    public bool TalavineIntroShown
    {
        // Only the exact string "1" counts as shown; a missing value or any other text reads as
        // false.
        get => string.Equals(_store.GetSetting(KeyTalavineIntroShown), "1", StringComparison.Ordinal);
        set { _store.SetSetting(KeyTalavineIntroShown, value ? "1" : "0"); Changed?.Invoke(); }
    }

    /// <summary>
    /// Whether Talavine may attach the application log for the selected vendor support form.
    /// Support information stays local until the person opens the form.
    /// </summary>
    public bool AutomaticCrashReportingEnabled
    {
        get
        {
            var value = _store.GetSetting(KeyAutomaticCrashReportingEnabled);
            // Reporting defaults to on: a missing value is not "0" or "false", so it reads as
            // true, and only "0" or any casing of "false" turns it off.
            return !string.Equals(value, "0", StringComparison.Ordinal)
                && !string.Equals(value, "false", StringComparison.OrdinalIgnoreCase);
        }
        set { _store.SetSetting(KeyAutomaticCrashReportingEnabled, value ? "1" : "0"); Changed?.Invoke(); }
    }

    /// <summary>
    /// Absolute web form address for the vendor's configured support form.
    /// Stored locally only; Talavine never contacts it automatically.
    /// </summary>
    public string? VendorSupportFormUrl
    {
        get
        {
            var stored = _store.GetSetting(KeyVendorSupportFormUrl);
            // A stored non-blank value wins over the environment variable; both are trimmed before
            // use.
            if (!string.IsNullOrWhiteSpace(stored)) return stored.Trim();
            var fromEnv = Environment.GetEnvironmentVariable("TALAVINE_SUPPORT_FORM_URL");
            return string.IsNullOrWhiteSpace(fromEnv) ? null : fromEnv.Trim();
        }
        set
        {
            // A blank value is stored as an empty string rather than removed, which makes the
            // getter fall back to the environment variable again, so a saved blank cannot hide
            // that variable.
            _store.SetSetting(KeyVendorSupportFormUrl, string.IsNullOrWhiteSpace(value) ? "" : value.Trim());
            Changed?.Invoke();
        }
    }

    public ControlCenterWindowLayout? ControlCenterWindowLayout
    {
        get
        {
            var value = _store.GetSetting(KeyControlCenterWindowLayout);
            // Blank or unparsable JSON both yield null, so a damaged layout behaves the same as no
            // saved layout.
            if (string.IsNullOrWhiteSpace(value)) return null;
            try { return JsonSerializer.Deserialize<ControlCenterWindowLayout>(value); }
            catch (JsonException) { return null; }
        }
        // Null is written as an empty string, which the getter reads back as null; unlike the
        // other setters this one raises no Changed event.
        set => _store.SetSetting(
            KeyControlCenterWindowLayout,
            value is null ? string.Empty : JsonSerializer.Serialize(value));
    }

    public int MaxHistoryItems
    {
        // The read value is not clamped; the limits below apply only when writing.
        get => _store.GetSettingInt(KeyMaxItems, DefaultMaxHistoryItems);
        set
        {
            // Writes are clamped to the allowed range, so 2 is stored as 5 and 20000 as 10000
            // before Changed is raised.
            var v = Math.Clamp(value, AbsoluteMinHistoryItems, AbsoluteMaxHistoryItems);
            _store.SetSetting(KeyMaxItems, v.ToString());
            Changed?.Invoke();
        }
    }

    public AutoDeleteMode AutoDeleteMode
    {
        // Values are written with the enum's ToString, and a missing or unparsable value reads as
        // AutoDeleteMode.Never.
        get => Enum.TryParse<AutoDeleteMode>(_store.GetSetting(KeyAutoDelete), out var m) ? m : AutoDeleteMode.Never;
        set { _store.SetSetting(KeyAutoDelete, value.ToString()); Changed?.Invoke(); }
    }

    /// <summary>When enabled, remote clipboard history promotes the trusted peer clip to the local OS clipboard.</summary>
    public bool AutoApplyRemoteToOsClipboard
    {
        // Defaults to on: only the exact string "0" disables it, so a missing setting reads as
        // true.
        get => !string.Equals(_store.GetSetting(KeyAutoApplyRemoteToOsClipboard), "0", StringComparison.Ordinal);
        set { _store.SetSetting(KeyAutoApplyRemoteToOsClipboard, value ? "1" : "0"); Changed?.Invoke(); }
    }

    /// <summary>Local folders exchanged with trusted peers by the shared-folder watcher.</summary>
    public IReadOnlyList<string> SharedFolders
    {
        get
        {
            // A missing setting, invalid JSON or an empty JSON list all yield the defaults: the
            // shared folder plus the handoff folder.
            var raw = _store.GetSetting(KeySharedFolders);
            if (string.IsNullOrWhiteSpace(raw))
                return DefaultSharedFolders();
            try
            {
                var values = JsonSerializer.Deserialize<List<string>>(raw);
                // A saved non-empty list is returned with the handoff folder appended when absent,
                // so readers always see that folder even if the stored JSON lacks it.
                if (values is { Count: > 0 })
                    return WithAgentHandoffFolder(values);
            }
            catch (JsonException)
            {
            }

            return DefaultSharedFolders();
        }
        set
        {
            // Null becomes an empty list; blank entries are dropped, the rest trimmed and exact
            // duplicates removed with ordinal comparison, so entries differing only in case stay
            // separate here.
            var clean = (value ?? Array.Empty<string>())
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => p.Trim())
                .Distinct()
                .ToList();
            // The handoff folder is added before saving, so ["  /a ", "/a", ""] is stored as
            // ["/a", handoff folder]; the default shared folder itself is not forced and can be
            // removed.
            clean = WithAgentHandoffFolder(clean).ToList();
            _store.SetSetting(KeySharedFolders, JsonSerializer.Serialize(clean));
            Changed?.Invoke();
        }
    }

    /// <summary>Required app-owned folder for agent prompt/response handoff files.</summary>
    public string AgentHandoffFolder => _defaultAgentHandoffFolder;

    /// <summary>Required app-owned root for subscribed sync lists.</summary>
    public string SyncFolder => _defaultSyncFolder;

    public IReadOnlyList<SyncListDefinition> SyncLists
    {
        get
        {
            var raw = _store.GetSetting(KeySyncLists);
            // A missing setting means no sync lists rather than defaults.
            if (string.IsNullOrWhiteSpace(raw)) return Array.Empty<SyncListDefinition>();
            try
            {
                // Each saved entry goes through SyncListDefinition.Normalize and null results are
                // dropped; reading does not dedupe ids, which only the setter does.
                return (JsonSerializer.Deserialize<List<SyncListDefinition>>(raw) ?? new())
                    .Select(SyncListDefinition.Normalize)
                    .Where(x => x is not null)!
                    .Cast<SyncListDefinition>()
                    .ToList();
            }
            catch (JsonException)
            {
                // Unreadable JSON yields an empty list, and the next write replaces the bad value
                // entirely.
                return Array.Empty<SyncListDefinition>();
            }
        }
        set
        {
            // Entries are normalized, nulls dropped, then grouped by Id ignoring case keeping the
            // first of each group, so with two "docs" entries the earlier one is saved and the
            // later one lost.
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

    /// <summary>
    /// Replaces any list with the same Id, ignoring case, and appends the new one at the end, so an
    /// updated list moves to the last position; an entry that Normalize rejects throws
    /// ArgumentException and nothing is written.
    /// </summary>
    public void UpsertSyncList(SyncListDefinition definition)
    {
        var clean = SyncListDefinition.Normalize(definition)
            ?? throw new ArgumentException("A sync list needs a valid file or folder.", nameof(definition));
        // The old entry is removed before appending so that the setter's keep-first dedupe cannot
        // discard the new definition.
        var lists = SyncLists.Where(x => !string.Equals(x.Id, clean.Id, StringComparison.OrdinalIgnoreCase)).ToList();
        lists.Add(clean);
        SyncLists = lists;
    }

    public void RemoveSyncList(string id)
    {
        // Removing an unknown id leaves the list unchanged but still rewrites it and raises
        // Changed.
        SyncLists = SyncLists.Where(x => !string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    /// <summary>
    /// Follows the same storage rules as SyncLists: missing or invalid JSON reads as empty,
    /// Normalize filters entries, and writes keep the first entry per Id ignoring case.
    /// </summary>
    public IReadOnlyList<RepositoryUpdateTarget> RepositoryUpdateTargets
    {
        get
        {
            var raw = _store.GetSetting(KeyRepositoryUpdateTargets);
            if (string.IsNullOrWhiteSpace(raw)) return Array.Empty<RepositoryUpdateTarget>();
            try
            {
                return (JsonSerializer.Deserialize<List<RepositoryUpdateTarget>>(raw) ?? new())
                    .Select(RepositoryUpdateTarget.Normalize)
                    .Where(x => x is not null)!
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

    /// <summary>
    /// Rejected targets throw ArgumentException before any write; an accepted one replaces the same
    /// Id and is appended last so it survives the setter's keep-first dedupe.
    /// </summary>
    public void UpsertRepositoryUpdateTarget(RepositoryUpdateTarget target)
    {
        var clean = RepositoryUpdateTarget.Normalize(target)
            ?? throw new ArgumentException("A repository update target needs an id and existing checkout path.", nameof(target));
        var targets = RepositoryUpdateTargets.Where(x => !string.Equals(x.Id, clean.Id, StringComparison.OrdinalIgnoreCase)).ToList();
        targets.Add(clean);
        RepositoryUpdateTargets = targets;
    }

    public void RemoveRepositoryUpdateTarget(string id)
    {
        // Id matching ignores case, so removing "Main" also removes a target saved as "main".
        RepositoryUpdateTargets = RepositoryUpdateTargets.Where(x => !string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    /// <summary>
    /// True when the person has explicitly chosen a bridge state (on or off), as opposed to the
    /// default for their installed app version. Version-based defaults must not undo an explicit choice
    /// after an upgrade.
    /// </summary>
    public bool HasMcpBridgePreference => _store.GetSetting(KeyMcpBridgeEnabled) is not null;

    /// <summary>
    /// Whether Claude Desktop can use Talavine's local approved peers on this device.
    /// Shown on Settings; updated after a Control Center launch.
    /// </summary>
    public bool McpBridgeEnabled
    {
        // Off by default: only a stored "1" enables it, while HasMcpBridgePreference tells a
        // missing value apart from an explicit "0".
        get => string.Equals(_store.GetSetting(KeyMcpBridgeEnabled), "1", StringComparison.Ordinal);
        set { _store.SetSetting(KeyMcpBridgeEnabled, value ? "1" : "0"); Changed?.Invoke(); }
    }

    /// <summary>True when the person has explicitly chosen a provider bridge state, including off.</summary>
    public bool HasAgentBridgePreference => _store.GetSetting(KeyAgentBridgeEnabled) is not null;

    /// <summary>Whether selected headless subscription or API runtimes should start with Talavine.</summary>
    public bool AgentBridgeEnabled
    {
        // Off unless explicitly stored as "1"; because the setter always writes "1" or "0", any
        // write makes HasAgentBridgePreference true from then on.
        get => string.Equals(_store.GetSetting(KeyAgentBridgeEnabled), "1", StringComparison.Ordinal);
        set
        {
            _store.SetSetting(KeyAgentBridgeEnabled, value ? "1" : "0");
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// How many times the one-time "Launch on sign-in?" prompt has been shown (0, 1, or 2). It is
    /// offered twice total across two different occasions — see <see cref="Services.BootStartPromptPolicy"/>.
    /// </summary>
    public int BootStartPromptCount
    {
        // A missing or non-numeric value reads as 0; the setter stores whatever number it gets
        // without clamping.
        get => int.TryParse(_store.GetSetting(KeyBootStartPromptShown), out var v) ? v : 0;
        set { _store.SetSetting(KeyBootStartPromptShown, value.ToString()); Changed?.Invoke(); }
    }

    /// <summary>Whether peers running the C# Copilot SDK bridge may ask this device's local Copilot session AI.</summary>
    public bool AgentCSharpEnabled
    {
        // On by default: only an exact stored "0" disables it.
        get => !string.Equals(_store.GetSetting(KeyAgentCSharpEnabled), "0", StringComparison.Ordinal);
        set
        {
            _store.SetSetting(KeyAgentCSharpEnabled, value ? "1" : "0");
            Changed?.Invoke();
        }
    }

    /// <summary>Local provider profiles. IDs are the model provider names exposed over OpenAI-compatible APIs.</summary>
    public IReadOnlyList<CyriNix.Core.Messaging.AgentProviderProfile> AgentProviderProfiles
    {
        get
        {
            // Defaults are rebuilt on every read, so their UpdatedUtcMs values reflect the time of
            // this call.
            var defaults = DefaultAgentProviderProfiles();
            var raw = _store.GetSetting(KeyAgentProviderProfiles);
            if (string.IsNullOrWhiteSpace(raw)) return defaults;
            try
            {
                // Each saved credential is passed through RevealCredential, so profiles returned
                // here may hold plaintext secrets that must not be written back except through
                // this property's setter.
                var saved = (JsonSerializer.Deserialize<List<CyriNix.Core.Messaging.AgentProviderProfile>>(raw) ?? new())
                    .Select(p => p.WithCredential(RevealCredential(p.Credential)))
                    .ToList();
                // Saved profiles replace defaults with the same Id, then the codex entry may be
                // rebuilt by RepairLegacyCodexProfile; that rebuild is returned but not saved
                // until the next write.
                return RepairLegacyCodexProfile(MergeAgentProfiles(defaults, saved));
            }
            catch (JsonException)
            {
                // Only JSON errors fall back to defaults; an exception from the protector while
                // revealing a credential propagates to the caller.
                return defaults;
            }
        }
        set
        {
            // Merging with defaults means every built-in Id is always saved, so a default profile
            // left out of the value comes back in its default form.
            var merged = MergeAgentProfiles(DefaultAgentProviderProfiles(), value ?? Array.Empty<CyriNix.Core.Messaging.AgentProviderProfile>());
            // Stored credentials are read before the write so ProtectCredential can compare each
            // profile's new credential with what was saved under the same Id.
            var stored = StoredCredentials();
            var clean = merged
                .Select(p => p.WithCredential(ProtectCredential(p.Credential, stored.GetValueOrDefault(p.Id))))
                .ToList();
            _store.SetSetting(KeyAgentProviderProfiles, JsonSerializer.Serialize(clean));
            Changed?.Invoke();
        }
    }

    /// <summary>Wraps any plaintext provider credentials already stored in SQLite. Existing profile identifiers remain unchanged.</summary>
    public int ProtectStoredCredentials()
    {
        // Counts stored credentials that are inline and lack the v1: prefix; values with the pt:
        // prefix count only when the protector's output for a probe string starts with v1:, a
        // check repeated for each such value.
        var inline = StoredCredentials().Values.Count(value => IsInlineCredential(value)
            && !value.StartsWith("v1:", StringComparison.Ordinal)
            && (!value.StartsWith("pt:", StringComparison.Ordinal) || _credentialProtector.Protect("probe").StartsWith("v1:", StringComparison.Ordinal)));
        // Assigning the property to itself reads every profile with credentials revealed and
        // writes them back through ProtectCredential, re-saving all inline credentials at once;
        // with a count of zero nothing is written.
        if (inline > 0) AgentProviderProfiles = AgentProviderProfiles;
        return inline;
    }

    /// <summary>
    /// Blank values and values starting with "$" are treated as references, not secrets, and are
    /// never passed to the protector.
    /// </summary>
    private static bool IsInlineCredential(string? value) =>
        !string.IsNullOrWhiteSpace(value) && !value.StartsWith("$", StringComparison.Ordinal);

    private Dictionary<string, string> StoredCredentials()
    {
        // Keys ignore case and a later profile with the same Id overwrites an earlier one;
        // unreadable JSON yields an empty map, so no previous value is available to
        // ProtectCredential.
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var raw = _store.GetSetting(KeyAgentProviderProfiles);
        if (string.IsNullOrWhiteSpace(raw)) return result;
        try
        {
            foreach (var profile in JsonSerializer.Deserialize<List<CyriNix.Core.Messaging.AgentProviderProfile>>(raw) ?? new())
                if (!string.IsNullOrWhiteSpace(profile.Id)) result[profile.Id] = profile.Credential;
        }
        catch (JsonException) { }
        return result;
    }

    private string RevealCredential(string stored)
    {
        if (!IsInlineCredential(stored))
            return stored; // credential reference, e.g. $ENV_VAR
        // Only inline values with the v1: or pt: prefix are passed to Unprotect; any other inline
        // value is returned exactly as stored.
        return stored.StartsWith("v1:", StringComparison.Ordinal)
               || stored.StartsWith("pt:", StringComparison.Ordinal)
            ? _credentialProtector.Unprotect(stored)
            : stored;
    }

    private string ProtectCredential(string credential, string? previouslyStored)
    {
        if (!IsInlineCredential(credential))
        {
            // Preserve an already-protected stored secret when the UI cannot see it
            // (it sends an empty credential placeholder). An intentionally empty,
            // previously plaintext credential may still be cleared.
            if (string.IsNullOrEmpty(credential) &&
                previouslyStored?.StartsWith("v1:", StringComparison.Ordinal) == true &&
                _credentialProtector.Unprotect(previouslyStored).Length > 0)
                return previouslyStored;
            return credential;
        }
        // Inline credentials are trimmed and protected on every save, including ones that were
        // already protected before being revealed by the getter.
        return _credentialProtector.Protect(credential.Trim());
    }

    /// <summary>True once pre-v1.0.14 Codex CLI defaults were reconsidered; remains off for people who chose a model.</summary>
    public bool AutomaticProviderDefaultMigrated =>
        _store.GetSetting(KeyAutomaticProviderDefaultMigrated) == "1";

    /// <summary>
    /// Marks migration complete without changing the selected provider (for users who already pick a model override).
    /// </summary>
    public void MarkAutomaticProviderDefaultMigrated() =>
        _store.SetSetting(KeyAutomaticProviderDefaultMigrated, "1");

    /// <summary>Preferred provider for ordinary peer-agent handoff; `auto` follows available subscriptions with an API fallback.</summary>
    public string DefaultAgentProviderId
    {
        get
        {
            var value = _store.GetSetting(KeyDefaultAgentProviderId);
            // A blank stored value reads as "auto", and the setter also stores "auto" for blank
            // input, so the default is never empty.
            return !string.IsNullOrWhiteSpace(value) ? value.Trim() : "auto";
        }
        set
        {
            _store.SetSetting(KeyDefaultAgentProviderId, string.IsNullOrWhiteSpace(value) ? "auto" : value.Trim());
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Chat-window selection only. Peers record open/close as lifecycle metadata, but handoff to
    /// these providers executes through the same local runtime path either way.
    /// </summary>
    public string DefaultAgentExecutionMode
    {
        get
        {
            // Both read and write pass through AgentExecutionModes.Normalize and then map
            // "default" to "headless", so "default" is never returned or stored by this property.
            var value = CyriNix.Core.Messaging.AgentExecutionModes.Normalize(_store.GetSetting(KeyDefaultAgentExecutionMode));
            return value == "default" ? "headless" : value;
        }
        set
        {
            var normalized = CyriNix.Core.Messaging.AgentExecutionModes.Normalize(value);
            _store.SetSetting(KeyDefaultAgentExecutionMode, normalized == "default" ? "headless" : normalized);
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Always returns a profile: the merged list always contains the built-in profiles, and
    /// FirstOrDefault on it falls back to the entry with sort key 0, the codex Id.
    /// </summary>
    public CyriNix.Core.Messaging.AgentProviderProfile ResolveAgentProviderProfile(string? idOrName = null)
    {
        var profiles = AgentProviderProfiles;
        // An explicit id or name that some profile's Matches accepts wins over the stored default;
        // an unmatched request falls through to the default rules below.
        if (!string.IsNullOrWhiteSpace(idOrName))
        {
            var requested = profiles.FirstOrDefault(p => p.Matches(idOrName));
            if (requested is not null) return requested;
        }

        // In automatic mode the order of AgentSubscriptionService.Known decides: the first known
        // subscription with a matching profile is returned, otherwise the first profile in sort
        // order.
        if (CyriNix.Core.Messaging.AgentProviderIds.IsAutomatic(DefaultAgentProviderId))
            return CyriNix.Core.Messaging.AgentSubscriptionService.Known
                       .Select(s => profiles.FirstOrDefault(p => p.Matches(s.ProfileId)))
                       .FirstOrDefault(p => p is not null)
                   ?? profiles.FirstOrDefault()!;

        // A stored default naming no existing profile silently resolves to the first profile
        // rather than failing.
        return profiles.FirstOrDefault(p => p.Matches(DefaultAgentProviderId)) ?? profiles.FirstOrDefault()!;
    }

    public void UpsertAgentProviderProfile(CyriNix.Core.Messaging.AgentProviderProfile profile)
    {
        // A profile with a blank Id is ignored without error or Changed event.
        if (string.IsNullOrWhiteSpace(profile.Id)) return;
        var profiles = AgentProviderProfiles
            .Where(p => !string.Equals(p.Id, profile.Id, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // The profile is stamped with WithUpdatedAtNow before saving; its list position does not
        // matter because the setter re-sorts by AgentProfileSortKey.
        profiles.Add(profile.WithUpdatedAtNow());
        AgentProviderProfiles = profiles;
    }

    public static string DefaultSharedFolder()
    {
        // This static default comes from CyriNixPaths and ignores any folder passed to the
        // constructor.
        return CyriNixPaths.DefaultSharedFolder();
    }

    /// <summary>App-owned folder for prompt/response handoff files watched by connected agent bridges.</summary>
    public static string DefaultAgentHandoffFolder() =>
        Path.Combine(DefaultSharedFolder(), "Agent Handoff");

    /// <summary>
    /// Used when no usable shared-folder list is stored; both entries come from the
    /// constructor-chosen folder.
    /// </summary>
    private IReadOnlyList<string> DefaultSharedFolders() =>
    [
        _defaultSharedFolder,
        _defaultAgentHandoffFolder,
    ];

    /// <summary>
    /// Repeats the blank filtering, trimming and ordinal dedupe so stored lists that skipped the
    /// setter are cleaned the same way.
    /// </summary>
    private IReadOnlyList<string> WithAgentHandoffFolder(IEnumerable<string> folders)
    {
        var clean = folders
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Select(p => p.Trim())
            .Distinct()
            .ToList();
        var required = _defaultAgentHandoffFolder;
        // The presence check ignores case on Windows only, so on Windows "/x/agent handoff" counts
        // as present and no second copy is added.
        if (!clean.Contains(required, OperatingSystem.IsWindows()
                ? StringComparer.OrdinalIgnoreCase
                : StringComparer.Ordinal))
        {
            clean.Add(required);
        }
        return clean;
    }

    /// <summary>
    /// Builds the ten built-in profiles, all stamped with the same current time; these define which
    /// Ids always exist after a merge.
    /// </summary>
    private IReadOnlyList<CyriNix.Core.Messaging.AgentProviderProfile> DefaultAgentProviderProfiles()
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // A stored KeyLegacyAgentBridgeCommand replaces the built default command for the first
        // profile, and the stored working directory applies to the first two profiles only.
        var legacyCommand = _store.GetSetting(KeyLegacyAgentBridgeCommand)?.Trim();
        var legacyWorkingDirectory = _store.GetSetting(KeyLegacyAgentBridgeWorkingDirectory)?.Trim() ?? string.Empty;
        var codexCommand = string.IsNullOrWhiteSpace(legacyCommand) ? BuildCommandLine("codex", "exec") : legacyCommand;
        var claudeCommand = BuildCommandLine("claude", "-p");
        return
        [
            new CyriNix.Core.Messaging.AgentProviderProfile
            {
                Id = "codex", DisplayName = "Codex", Kind = "command-line", Model = "codex-cli:default",
                Command = codexCommand, WorkingDirectory = legacyWorkingDirectory,
                DefaultExecutionMode = "default",
                VisibleLaunchTemplate = "codex://new?prompt={promptUri}&path={workingDirectoryUri}",
                PersistentSessionCommand = BuildCodexAppServerCommand(codexCommand), UpdatedUtcMs = now,
            },
            new CyriNix.Core.Messaging.AgentProviderProfile
            {
                Id = "claude", DisplayName = "Claude", Kind = "command-line", Model = "claude-code:default",
                Command = claudeCommand, WorkingDirectory = legacyWorkingDirectory, DefaultExecutionMode = "default", UpdatedUtcMs = now,
            },
            new CyriNix.Core.Messaging.AgentProviderProfile { Id = "ollama", DisplayName = "Ollama", Kind = "ollama", Endpoint = "http://127.0.0.1:11434", Model = "llama3.2", DefaultExecutionMode = "headless", UpdatedUtcMs = now },
            new CyriNix.Core.Messaging.AgentProviderProfile
            {
                Id = "gemini-cli", DisplayName = "Gemini (Antigravity)", Kind = "command-line", Model = "gemini-cli:default",
                Command = BuildCommandLine("agy", string.Empty), WorkingDirectory = string.Empty, DefaultExecutionMode = "headless", UpdatedUtcMs = now,
            },
            new CyriNix.Core.Messaging.AgentProviderProfile
            {
                Id = "grok-cli", DisplayName = "Grok CLI", Kind = "command-line", Model = "grok-cli:default",
                Command = BuildCommandLine("grok", string.Empty), WorkingDirectory = string.Empty, DefaultExecutionMode = "headless", UpdatedUtcMs = now,
            },
            new CyriNix.Core.Messaging.AgentProviderProfile { Id = "openai", DisplayName = "OpenAI API", Kind = "openai-responses", Endpoint = "https://api.openai.com/v1", Model = "gpt-5.3-codex", Credential = "$OPENAI_API_KEY", DefaultExecutionMode = "headless", UpdatedUtcMs = now },
            new CyriNix.Core.Messaging.AgentProviderProfile { Id = "claude-api", DisplayName = "Claude API", Kind = "anthropic", Endpoint = "https://api.anthropic.com", Model = "claude-sonnet-4-6", Credential = "$ANTHROPIC_API_KEY", DefaultExecutionMode = "headless", UpdatedUtcMs = now },
            new CyriNix.Core.Messaging.AgentProviderProfile { Id = "gemini", DisplayName = "Gemini", Kind = "gemini", Endpoint = "https://generativelanguage.googleapis.com/v1beta", Model = "gemini-2.5-pro", Credential = "$GEMINI_API_KEY", DefaultExecutionMode = "headless", UpdatedUtcMs = now },
            new CyriNix.Core.Messaging.AgentProviderProfile { Id = "grok", DisplayName = "Grok API", Kind = "openai-chat-compatible", Endpoint = "https://api.x.ai/v1", Model = "grok-4", Credential = "$XAI_API_KEY", DefaultExecutionMode = "headless", UpdatedUtcMs = now },
            new CyriNix.Core.Messaging.AgentProviderProfile { Id = "openrouter", DisplayName = "OpenRouter", Kind = "openai-chat-compatible", Endpoint = "https://openrouter.ai/api/v1", Model = "openai/gpt-5.3-codex", Credential = "$OPENROUTER_API_KEY", DefaultExecutionMode = "headless", UpdatedUtcMs = now },
            new CyriNix.Core.Messaging.AgentProviderProfile { Id = "custom", DisplayName = "Custom", Kind = "openai-chat-compatible", Endpoint = string.Empty, Model = string.Empty, Credential = string.Empty, DefaultExecutionMode = "headless", UpdatedUtcMs = now },
        ];
    }

    /// <summary>
    /// Starts from the defaults keyed by Id ignoring case and lets each saved profile with a
    /// non-blank Id replace the whole default entry, so saved fields are not combined with default
    /// fields.
    /// </summary>
    private static IReadOnlyList<CyriNix.Core.Messaging.AgentProviderProfile> MergeAgentProfiles(
        IReadOnlyList<CyriNix.Core.Messaging.AgentProviderProfile> defaults,
        IEnumerable<CyriNix.Core.Messaging.AgentProviderProfile> saved)
    {
        var byId = defaults.ToDictionary(p => p.Id, StringComparer.OrdinalIgnoreCase);
        foreach (var profile in saved.Where(p => !string.IsNullOrWhiteSpace(p.Id)))
            byId[profile.Id] = profile;
        // Sorted by AgentProfileSortKey, then DisplayName ignoring case; a saved profile with an
        // unknown Id such as "local" gets key 50, placing it after every listed Id and before
        // "custom".
        return byId.Values
            .OrderBy(p => AgentProfileSortKey(p.Id))
            .ThenBy(p => p.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private IReadOnlyList<CyriNix.Core.Messaging.AgentProviderProfile> RepairLegacyCodexProfile(
        IReadOnlyList<CyriNix.Core.Messaging.AgentProviderProfile> profiles)
    {
        var legacyCommand = _store.GetSetting(KeyLegacyAgentBridgeCommand)?.Trim();
        // Nothing is changed when no KeyLegacyAgentBridgeCommand value is stored.
        if (string.IsNullOrWhiteSpace(legacyCommand)) return profiles;

        var existing = profiles.FirstOrDefault(profile => profile.Matches("codex"));
        // The rebuild only happens when the codex profile's first command token is accepted by
        // IsProtectedDesktopPackageCli; any other command is left as saved.
        if (existing is null || !SwarmCore.LlmRouting.Services.SubscriptionCliDiscovery.IsProtectedDesktopPackageCli(
                CyriNix.Core.Messaging.CommandLineAgentHandler.Tokenize(existing.Command).FirstOrDefault()))
            return profiles;

        var legacyWorkingDirectory = _store.GetSetting(KeyLegacyAgentBridgeWorkingDirectory)?.Trim() ?? string.Empty;
        // The rebuilt profile keeps the existing identity, model, credential and launch settings
        // but takes the stored command and working directory, derives the session command from
        // that command and gets a new timestamp.
        var repaired = new CyriNix.Core.Messaging.AgentProviderProfile
        {
            Id = existing.Id, DisplayName = existing.DisplayName, Kind = existing.Kind, Endpoint = existing.Endpoint,
            Model = existing.Model, Credential = existing.Credential, Command = legacyCommand,
            WorkingDirectory = legacyWorkingDirectory, DefaultExecutionMode = existing.DefaultExecutionMode,
            VisibleLaunchTemplate = existing.VisibleLaunchTemplate,
            PersistentSessionCommand = BuildCodexAppServerCommand(legacyCommand),
            UpdatedUtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        };
        // The old entry is dropped and the rebuilt one appended, then the list is re-sorted so it
        // returns to its ranked position.
        return profiles.Where(profile => !profile.Matches("codex"))
            .Append(repaired)
            .OrderBy(profile => AgentProfileSortKey(profile.Id))
            .ThenBy(profile => profile.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Ids are lowercased first, so ranking ignores case; unlisted Ids get 50 so they fall between
    /// the listed providers and "custom" at 100.
    /// </summary>
    private static int AgentProfileSortKey(string id) => id.ToLowerInvariant() switch
    {
        "codex" => 0,
        "claude" => 1,
        "gemini-cli" => 2,
        "grok-cli" => 3,
        "gemini" => 4,
        "grok" => 5,
        "openrouter" => 6,
        "ollama" => 7,
        "openai" => 8,
        "claude-api" => 9,
        "custom" => 100,
        _ => 50,
    };

    private static string BuildCodexAppServerCommand(string commandLine)
    {
        var tokens = CyriNix.Core.Messaging.CommandLineAgentHandler.Tokenize(commandLine);
        // Keeps only the executable from the command line and falls back to "codex" when it has no
        // tokens; with a first token of /opt/my tools/codex the result is "/opt/my tools/codex"
        // app-server, quoted.
        var executable = tokens.Count > 0 ? tokens[0] : "codex";
        return $"{QuoteIfNeeded(executable)} app-server";
    }

    private static string BuildCommandLine(string executable, string arguments)
    {
        var command = QuoteIfNeeded(executable);
        // Blank arguments yield just the executable, so ("tool", "") gives tool and ("tool", "-p")
        // gives tool -p.
        return string.IsNullOrWhiteSpace(arguments) ? command : $"{command} {arguments}";
    }

    /// <summary>
    /// Only a space or tab triggers quoting, and surrounding quote characters are trimmed first, so
    /// an already quoted "a b" stays "a b" rather than gaining a second pair of quotes.
    /// </summary>
    private static string QuoteIfNeeded(string value) =>
        value.Contains(' ') || value.Contains('\t') ? $"\"{value.Trim('"')}\"" : value;

    /// <summary>Returns the configured age after which old history rows are removed, or null for "never".</summary>
    public TimeSpan? AutoDeleteAge() => AutoDeleteMode switch
    {
        AutoDeleteMode.AfterDay => TimeSpan.FromDays(1),
        AutoDeleteMode.After10Days => TimeSpan.FromDays(10),
        AutoDeleteMode.After30Days => TimeSpan.FromDays(30),
        AutoDeleteMode.After90Days => TimeSpan.FromDays(90),
        _ => null,
    };
}
