/*
 * The reply to SyncedRootAttach and SyncedRootConfigure (sent as SyncedRootAttachAck). It says
 * whether the peer took the group, why not, which setup protocol it speaks (MappingVersion 1 for
 * revision-0 mapped attach, 2 for revisioned configure) and where the group landed on that peer.
 */
using System.Text.Json.Serialization;

namespace CyriNix.Core.Sync;

/// <summary>A peer's answer to a sync group's setup.</summary>
public sealed class SyncedRootAttachAckBody
{
    [JsonPropertyName("rootId")] public string RootId { get; init; } = string.Empty;
    [JsonPropertyName("ok")] public bool Ok { get; init; }
    [JsonPropertyName("reason")] public string? Reason { get; init; }
    [JsonPropertyName("mappingVersion")] public int MappingVersion { get; init; }
    /// <summary>The peer's folder for the group, or a note on what happened to its files.</summary>
    [JsonPropertyName("resolvedFolder")] public string? ResolvedFolder { get; init; }
}
