/*
 * The reply to a HandoffPrepareRequest: where the peer copied the requested files (its Agent
 * Handoff folder, natively and as a swarm path when that folder is shared) and, per file, whether
 * the copy was made, where it landed and its SHA-256, so the requester can pull and check them.
 */
using System.Text.Json.Serialization;

namespace CyriNix.Core.FileTransfer;

public sealed class HandoffPrepareResponseBody
{
    [JsonPropertyName("requestId")]
    public string RequestId { get; init; } = string.Empty;

    /// <summary>True when every requested file was copied.</summary>
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    /// <summary>Why nothing could be prepared (the peer did not answer); per-file reasons are in <see cref="Files"/>.</summary>
    [JsonPropertyName("reason")]
    public string? Reason { get; init; }

    /// <summary>The handoff folder on the responder.</summary>
    [JsonPropertyName("folder")]
    public string? Folder { get; init; }

    /// <summary>The handoff folder's swarm path, when it lies inside a shared folder.</summary>
    [JsonPropertyName("swarmPath")]
    public string? SwarmPath { get; init; }

    [JsonPropertyName("files")]
    public IReadOnlyList<HandoffPreparedFile> Files { get; init; } = Array.Empty<HandoffPreparedFile>();
}

public sealed class HandoffPreparedFile
{
    /// <summary>The path as requested.</summary>
    [JsonPropertyName("sourcePath")]
    public string SourcePath { get; init; } = string.Empty;

    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    /// <summary>"Copied", or the reason the file was not (a <see cref="FileRejectReason"/> name or an error).</summary>
    [JsonPropertyName("status")]
    public string Status { get; init; } = string.Empty;

    [JsonPropertyName("destinationPath")]
    public string? DestinationPath { get; init; }

    [JsonPropertyName("swarmPath")]
    public string? SwarmPath { get; init; }

    [JsonPropertyName("sizeBytes")]
    public long SizeBytes { get; init; }

    [JsonPropertyName("sha256")]
    public string? Sha256Hex { get; init; }
}
