using System.Text.Json.Serialization;

namespace CyriNix.Core.FileTransfer;

public sealed class FileOfferBody
{
    [JsonPropertyName("transferId")]
    public string TransferId { get; init; } = string.Empty;

    [JsonPropertyName("fileName")]
    public string FileName { get; init; } = string.Empty;

    [JsonPropertyName("totalBytes")]
    public long TotalBytes { get; init; }

    [JsonPropertyName("sha256")]
    public string Sha256Hex { get; init; } = string.Empty;

    [JsonPropertyName("chunkBytes")]
    public int ChunkBytes { get; init; }

    [JsonPropertyName("correlationId")]
    public string? CorrelationId { get; init; }

    /// <summary>Destination name for the handoff on the receiver.
    /// Use DestinationDirectory + RelativePath for the bundle/batch case where the
    /// handoff itself is a folder.</summary>
    [JsonPropertyName("handoffName")]
    public string? HandoffName { get; init; }

    /// <summary>Stable identity of the synced list this file belongs to.</summary>
    [JsonPropertyName("syncListId")]
    public string? SyncListId { get; init; }

    [JsonPropertyName("syncListName")]
    public string? SyncListName { get; init; }

    [JsonPropertyName("syncRelativePath")]
    public string? SyncRelativePath { get; init; }

    /// <summary>Path of this file relative to the extracted handoff root. Combined with
    /// DestinationDirectory to land the file at the right place.</summary>
    [JsonPropertyName("relativePath")]
    public string? RelativePath { get; init; }

    /// <summary>Subfolder on the receiver where the file should be saved.</summary>
    [JsonPropertyName("destinationDirectory")]
    public string? DestinationDirectory { get; init; }

    /// <summary>Shared batch identifier for files that landed in one picker/selection.</summary>
    [JsonPropertyName("batchId")]
    public string? BatchId { get; init; }

    /// <summary>Human-facing original selection name, e.g. 5 Files or picked folder name.</summary>
    [JsonPropertyName("batchName")]
    public string? BatchName { get; init; }

    /// <summary>Total file offers sent for this BatchId when the sender knows it up front.</summary>
    [JsonPropertyName("batchFileCount")]
    public int BatchFileCount { get; init; }

    /// <summary>Total source bytes for this BatchId when the sender knows it up front.</summary>
    [JsonPropertyName("batchTotalBytes")]
    public long BatchTotalBytes { get; init; }

    /// <summary>Kind of offer; defaults to push (sender offers a file to the receiver).</summary>
    [JsonPropertyName("sourceKind")]
    public string SourceKind { get; init; } = "push";
}

public sealed class SyncDeleteBody
{
    [JsonPropertyName("syncListId")]
    public string SyncListId { get; init; } = string.Empty;

    [JsonPropertyName("syncListName")]
    public string? SyncListName { get; init; }

    [JsonPropertyName("syncRelativePath")]
    public string SyncRelativePath { get; init; } = string.Empty;
}

public sealed class FilePullRequestBody
{
    [JsonPropertyName("requestId")]
    public string RequestId { get; init; } = string.Empty;

    [JsonPropertyName("absolutePath")]
    public string AbsolutePath { get; init; } = string.Empty;

    [JsonPropertyName("syncRootId")]
    public string? SyncRootId { get; init; }

    [JsonPropertyName("syncRelativePath")]
    public string? SyncRelativePath { get; init; }

    [JsonPropertyName("syncConfigurationRevision")]
    public long SyncConfigurationRevision { get; init; }

    /// <summary>Capability token emitted by the remote sync manifest.</summary>
    [JsonPropertyName("syncReviewToken")]
    public string? SyncReviewToken { get; init; }
}

public sealed class FileAcceptBody
{
    [JsonPropertyName("transferId")]
    public string TransferId { get; init; } = string.Empty;

    /// <summary>Request resume from this byte offset.
    /// 0 = fresh transfer.</summary>
    [JsonPropertyName("resumeFromBytes")]
    public long ResumeFromBytes { get; init; }

    /// <summary>Receiver tells sender how many bytes of credit it grants up-front.
    /// Sender is allowed to send this much before needing another credit grant.</summary>
    [JsonPropertyName("creditBytes")]
    public long CreditBytes { get; init; }
}

public sealed class FileRejectBody
{
    [JsonPropertyName("transferId")]
    public string TransferId { get; init; } = string.Empty;

    [JsonPropertyName("correlationId")]
    public string? CorrelationId { get; init; }

    [JsonPropertyName("reason")]
    public FileRejectReason Reason { get; init; }

    [JsonPropertyName("detail")]
    public string? Detail { get; init; }
}

public sealed class FileChunkBody
{
    [JsonPropertyName("transferId")]
    public string TransferId { get; init; } = string.Empty;

    [JsonPropertyName("offset")]
    public long Offset { get; init; }

    /// <summary>Chunk bytes encoded as base64.</summary>
    [JsonPropertyName("data")]
    public string DataBase64 { get; init; } = string.Empty;

    [JsonPropertyName("crc32")]
    public uint Crc32 { get; init; }
}

public sealed class FileAckBody
{
    [JsonPropertyName("transferId")]
    public string TransferId { get; init; } = string.Empty;

    [JsonPropertyName("bytesReceived")]
    public long BytesReceived { get; init; }

    [JsonPropertyName("creditBytes")]
    public long CreditBytes { get; init; }

    [JsonPropertyName("completed")]
    public bool Completed { get; init; }

    /// <summary>Final filename chosen on receiver — may differ from sender's hint if
    /// the destination already had a file with the same name (collision rename).</summary>
    [JsonPropertyName("committedFileName")]
    public string? CommittedFileName { get; init; }
}

public sealed class FileCompleteBody
{
    [JsonPropertyName("transferId")]
    public string TransferId { get; init; } = string.Empty;

    [JsonPropertyName("sha256")]
    public string Sha256Hex { get; init; } = string.Empty;
}

public sealed class DirListRequestBody
{
    [JsonPropertyName("requestId")]
    public string RequestId { get; init; } = string.Empty;

    [JsonPropertyName("absolutePath")]
    public string AbsolutePath { get; init; } = string.Empty;
}

public sealed class DirEntry
{
    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;

    [JsonPropertyName("isDirectory")]
    public bool IsDirectory { get; init; }

    [JsonPropertyName("sizeBytes")]
    public long SizeBytes { get; init; }

    [JsonPropertyName("modifiedUtcMs")]
    public long ModifiedUtcMs { get; init; }

    /// <summary>Path of the entry on the source side, so the receiver does not have to
    /// reconstruct it.</summary>
    [JsonPropertyName("swarmPath")]
    public string? SwarmPath { get; init; }
}

public sealed class DirListResponseBody
{
    [JsonPropertyName("requestId")]
    public string RequestId { get; init; } = string.Empty;

    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("path")]
    public string Path { get; init; } = string.Empty;

    [JsonPropertyName("entries")]
    public IReadOnlyList<DirEntry> Entries { get; init; } = Array.Empty<DirEntry>();

    [JsonPropertyName("reason")]
    public string? Reason { get; init; }

    /// <summary>Path of the listed folder as given by the responder. Receiver passes this
    /// back verbatim instead of trying to reconstruct the source-specific prefix itself.</summary>
    [JsonPropertyName("swarmPath")]
    public string? SwarmPath { get; init; }

    /// <summary>Platform of the responder ("android", "windows", "linux", "darwin") so the
    /// receiver-side folder picker can decide which normalization to run when validating
    /// or sending the path back. Defaults to null for older clients that don't set it.</summary>
    [JsonPropertyName("platform")]
    public string? Platform { get; init; }
}

public sealed class HandoffPrepareRequestBody
{
    [JsonPropertyName("requestId")]
    public string RequestId { get; init; } = string.Empty;

    [JsonPropertyName("absolutePaths")]
    public IReadOnlyList<string> AbsolutePaths { get; init; } = Array.Empty<string>();

    [JsonPropertyName("handoffName")]
    public string? HandoffName { get; init; }
}
