/*
 * Holds an immutable snapshot of one transfer for display. Every property is init-only, so a
 * change in progress means a new instance carrying the same TransferId. The derived properties
 * compute the percentage and whether the transfer is finished from the snapshot's own fields.
 */
using CyriNix.Core.Pairing;

namespace CyriNix.Core.FileTransfer;

/// <summary>
/// A transfer as the UI sees it, keyed by <see cref="TransferId"/>.
/// </summary>
public sealed class FileTransferProgress
{
    public required string TransferId { get; init; }
    public required FileTransferDirection Direction { get; init; }
    public required string PeerDeviceId { get; init; }
    public required string PeerDisplayName { get; init; }

    /// <summary>The file's base name (no path) — what the UI shows.</summary>
    public required string FileName { get; init; }

    public long TotalBytes { get; init; }

    public long TransferredBytes { get; init; }

    public required FileTransferState State { get; init; }

    /// <summary>Set when <see cref="State"/> is <see cref="FileTransferState.Failed"/>.</summary>
    public string? Error { get; init; }

    public DateTimeOffset StartedUtc { get; init; }
    public DateTimeOffset UpdatedUtc { get; init; }

    /// <summary>The exact file the download was written to.</summary>
    public string? DestinationPath { get; init; }

    /// <summary>The local file being served (outbound transfers only).</summary>
    public string? SourcePath { get; init; }

    /// <summary>The file name we asked the remote peer to store the upload under (outbound transfers only).</summary>
    public string? RemoteDestinationFileName { get; init; }

    /// <summary>
    /// Multiplies before dividing so small fractions survive integer division, then clamps. For
    /// example, 250 of 1000 bytes gives 25, a transferred count above the total reports 100, and a
    /// zero or unknown total reports 0.
    /// </summary>
    public int PercentComplete => TotalBytes > 0
        ? (int)Math.Clamp(TransferredBytes * 100L / TotalBytes, 0, 100)
        : 0;

    /// <summary>
    /// True once nothing further will change. Completed/Rejected/Failed/Canceled are all finished;
    /// the UI can drop them from its "in progress" list.
    /// </summary>
    public bool IsTerminal => State is
        FileTransferState.Completed or FileTransferState.Rejected or FileTransferState.Failed or FileTransferState.Canceled;
}
