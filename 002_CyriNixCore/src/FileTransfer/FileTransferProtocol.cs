namespace CyriNix.Core.FileTransfer;

/// <summary>
/// Resource tuning constants and protocol invariants for file transfers.
/// </summary>
public static class FileTransferProtocol
{
    /// <summary>Default payload chunk: 1 MiB.</summary>
    public const int DefaultChunkBytes = 1 * 1024 * 1024;

    /// <summary>Initial receiver credit grant —
    /// sender may push this many bytes before waiting for the first ACK.</summary>
    public const long DefaultCreditBytes = 16L * 1024 * 1024;

    /// <summary>Minimum bytes between receiver ACK messages while bytes are flowing.</summary>
    public const long AckEveryBytes = 8L * 1024 * 1024;

    /// <summary>Receiver flushes the destination FileStream at least this often.</summary>
    public const long FlushEveryBytes = 8L * 1024 * 1024;

    /// <summary>Largest file accepted for transfer.</summary>
    public const long MaxFileBytes = 512L * 1024 * 1024 * 1024;

    /// <summary>Suffix marker for partially received content.</summary>
    public const string PartialSuffix = ".pbpart";

    /// <summary>How long with no forward progress before a transfer aborts.</summary>
    public static readonly TimeSpan StallTimeout = TimeSpan.FromMinutes(2);

    /// <summary>How long an outgoing transfer waits in AwaitingApproval for the receiver user.</summary>
    public static readonly TimeSpan ApprovalTimeout = TimeSpan.FromMinutes(5);
}
