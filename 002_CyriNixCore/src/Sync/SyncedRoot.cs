/*
 * Defines the data shapes for syncing roots. SyncedRoot carries one root's settings.
 * SyncedRootFile and SyncedRootTombstone describe one path's current content or its deletion; both
 * are keyed by RootId plus RelativePath and carry a per-device version map. SyncedRootChangeBody
 * flattens either of those into a single JSON body, uses Deleted to tell them apart, and adds the
 * root's ConfigurationRevision. SyncedRootAttachBody mirrors the root settings for the backend.
 * None of these types has behavior, and every string and collection property defaults to an empty
 * value rather than null, except the nullable ones.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyriNix.Core.Sync;

/// <summary>
/// One user-chosen folder or file made by the owner, keyed by a globally unique
/// RootId.
/// </summary>
public sealed record SyncedRoot
{
    /// <summary>
    /// Each construction makes a fresh 32-character hex id with no hyphens, while a `with` copy
    /// keeps the source's RootId because property initializers don't run again.
    /// </summary>
    public string RootId { get; init; } = Guid.NewGuid().ToString("N");
    public string DisplayName { get; init; } = string.Empty;
    public string LocalPath { get; init; } = string.Empty;
    /// <summary>Non null for single-file roots.</summary>
    public string? SingleFileName { get; init; }
    /// <summary>
    /// Record equality compares these list and dictionary properties by reference, so two roots
    /// whose collections hold equal contents in separate instances are not equal.
    /// </summary>
    public IReadOnlyList<string> PeerDeviceIds { get; init; } = Array.Empty<string>();
    public bool UseSameFolderOnPeers { get; init; }
    public IReadOnlyDictionary<string, string> DestinationFolders { get; init; } = new Dictionary<string, string>();
    public string OwnerDeviceId { get; init; } = string.Empty;
    public bool IsPaused { get; init; }
    public long ConfigurationRevision { get; init; }
    public bool NeedsReview { get; init; }
    public IReadOnlyList<string> PreviousPeerDeviceIds { get; init; } = Array.Empty<string>();
    /// <summary>
    /// This is captured once, in UTC, when the instance is constructed, and `with` copies keep the
    /// original time.
    /// </summary>
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;
}

/// <summary>
/// One logically synchronized file, with a version map keyed by device id.
/// </summary>
public sealed class SyncedRootFile
{
    public string RootId { get; init; } = string.Empty;
    public string RelativePath { get; init; } = string.Empty;
    public string Sha256Hex { get; init; } = string.Empty;
    public long SizeBytes { get; init; }
    public long ModifiedUtcMs { get; init; }
    /// <summary>
    /// Each instance gets its own empty map, and the type itself never merges or compares versions.
    /// </summary>
    public IReadOnlyDictionary<string, long> Version { get; init; } = new Dictionary<string, long>();
    /// <summary>Operation id that produced this state.</summary>
    public string OperationId { get; init; } = string.Empty;
}

/// <summary>
/// Holds a deleted path's version map and its deletion time in milliseconds, in place of the hash,
/// size and modified time that SyncedRootFile keeps.
/// </summary>
public sealed class SyncedRootTombstone
{
    public string RootId { get; init; } = string.Empty;
    public string RelativePath { get; init; } = string.Empty;
    public IReadOnlyDictionary<string, long> Version { get; init; } = new Dictionary<string, long>();
    public long DeletedUtcMs { get; init; }
    public string OperationId { get; init; } = string.Empty;
}

/// <summary>
/// Minimal JSON contract for a change. There is no prompt text, assistant
/// answer, command text, terminal bytes, file body, decrypted document text,
/// OAuth value, provider token, gateway secret, private key, or pairing secret
/// in this type, so those cannot enter a sync payload by construction.
/// </summary>
public sealed class SyncedRootChangeBody
{
    /// <summary>
    /// The attributes fix the camelCase wire names, whatever naming policy the serializer is given.
    /// </summary>
    [JsonPropertyName("rootId")] public string RootId { get; init; } = string.Empty;
    [JsonPropertyName("relativePath")] public string RelativePath { get; init; } = string.Empty;
    /// <summary>
    /// The property is sent as "sha256", not "sha256Hex".
    /// </summary>
    [JsonPropertyName("sha256")] public string Sha256Hex { get; init; } = string.Empty;
    [JsonPropertyName("sizeBytes")] public long SizeBytes { get; init; }
    [JsonPropertyName("modifiedUtcMs")] public long ModifiedUtcMs { get; init; }
    [JsonPropertyName("version")] public IReadOnlyDictionary<string, long> Version { get; init; } = new Dictionary<string, long>();
    [JsonPropertyName("operationId")] public string OperationId { get; init; } = string.Empty;
    [JsonPropertyName("configurationRevision")] public long ConfigurationRevision { get; init; }
    [JsonPropertyName("deleted")] public bool Deleted { get; init; }
}

/// <summary>
/// Body for attach and schedule in the backend sync contract.
/// </summary>
public sealed class SyncedRootAttachBody
{
    [JsonPropertyName("rootId")] public string RootId { get; init; } = string.Empty;
    [JsonPropertyName("displayName")] public string DisplayName { get; init; } = string.Empty;
    [JsonPropertyName("configurationRevision")] public long ConfigurationRevision { get; init; }
    [JsonPropertyName("peerDeviceIds")] public IReadOnlyList<string> PeerDeviceIds { get; init; } = Array.Empty<string>();
    [JsonPropertyName("destinationFolders")] public IReadOnlyDictionary<string, string> DestinationFolders { get; init; } = new Dictionary<string, string>();
    /// <summary>
    /// Under default serializer options, a null here is written as JSON null rather than left out.
    /// </summary>
    [JsonPropertyName("singleFileName")] public string? SingleFileName { get; init; }
    [JsonPropertyName("sameFolderPath")] public string? SameFolderPath { get; init; }
    [JsonPropertyName("ownerDeviceId")] public string? OwnerDeviceId { get; init; }
    [JsonPropertyName("needsReview")] public bool NeedsReview { get; init; }
    [JsonPropertyName("previousPeerDeviceIds")] public IReadOnlyList<string> PreviousPeerDeviceIds { get; init; } = Array.Empty<string>();
}
