/*
 * Defines the hook consulted when a peer asks for a file outside the shared folders, and three
 * fixed answers to it. One always refuses, one refuses and logs a warning naming the peer, path
 * and size, and one returns whatever decision it was built with. None of them use the peer, path,
 * size or cancellation token to choose, and each completes synchronously through Task.FromResult.
 */
using Microsoft.Extensions.Logging;
using CyriNix.Core.Pairing;

namespace CyriNix.Core.FileTransfer;

/// <summary>
/// Decides whether to serve a file that isn't already covered by Shared folders.
/// </summary>
public interface IFileTransferApprover
{
    /// <summary>
    /// Receives the peer, the requested path and the file size; UnattendedFileTransferApprover
    /// passes all three into its log message.
    /// </summary>
    Task<ServeApprovalDecision> RequestServeApprovalAsync(PairedPeer peer, string path, long sizeBytes, CancellationToken ct);
}

/// <summary>Denies everything.</summary>
public sealed class DenyAllFileTransferApprover : IFileTransferApprover
{
    public Task<ServeApprovalDecision> RequestServeApprovalAsync(
        PairedPeer peer, string path, long sizeBytes, CancellationToken ct)
        => Task.FromResult(ServeApprovalDecision.Deny);
}

/// <summary>
/// The approver to use when nobody is in front of the machine to answer a prompt: every
/// request that needs approval is refused, and the refusal is logged so it leaves a trace.
/// </summary>
public sealed class UnattendedFileTransferApprover : IFileTransferApprover
{
    private readonly ILogger _log;

    public UnattendedFileTransferApprover(ILogger log) => _log = log;

    /// <summary>
    /// Labels every request a download, since this interface only asks about serving files to a
    /// peer.
    /// </summary>
    public Task<ServeApprovalDecision> RequestServeApprovalAsync(
        PairedPeer peer, string path, long sizeBytes, CancellationToken ct)
        => Task.FromResult(Deny(peer, "download", path, sizeBytes));

    /// <summary>
    /// Logs a warning explaining why the request was refused and returns
    /// <see cref="ServeApprovalDecision.Deny"/>.
    /// </summary>
    private ServeApprovalDecision Deny(PairedPeer peer, string action, string? subject, long sizeBytes)
    {
        // Logs at warning level so the refusal is recorded with other problems, and the message
        // names the two ways to let such a request through next time.
        _log.LogWarning(
            "Denied a {Action} request from {Peer} for {Subject} ({Bytes} bytes): it needs " +
            "approval and nobody is signed in to give it. Sign in and retry, or mark " +
            "{Peer} as always allowed so unattended requests succeed.",
            action, peer.DisplayName, subject, sizeBytes, peer.DisplayName);
        return ServeApprovalDecision.Deny;
    }
}

/// <summary>
/// Approver that returns a fixed decision for every request (<see cref="ServeApprovalDecision.Allow"/>
/// by default).
/// </summary>
public sealed class AllowAllFileTransferApprover : IFileTransferApprover
{
    private readonly ServeApprovalDecision _decision;

    /// <summary>
    /// Passing ServeApprovalDecision.Deny makes this behave like DenyAllFileTransferApprover.
    /// </summary>
    public AllowAllFileTransferApprover(ServeApprovalDecision decision = ServeApprovalDecision.Allow)
        => _decision = decision;

    public Task<ServeApprovalDecision> RequestServeApprovalAsync(
        PairedPeer peer, string path, long sizeBytes, CancellationToken ct)
        => Task.FromResult(_decision);
}
