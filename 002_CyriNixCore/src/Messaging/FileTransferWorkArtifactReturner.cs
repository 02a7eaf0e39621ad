/*
 * Sends a local file to a peer's handoff location and polls the transfer every 250 ms until it
 * ends, the caller cancels, or a deadline passes. On timeout it cancels the transfer and reports
 * failure.
 */
using CyriNix.Core.FileTransfer;

namespace CyriNix.Core.Messaging;

public sealed record WorkArtifactReturnResult(bool Succeeded, string TransferId, string? Error);
public sealed class FileTransferWorkArtifactReturner(FileTransferService transfers) : IWorkArtifactReturner
{
    public async Task<WorkArtifactReturnResult> ReturnAsync(string peerDeviceId, string localPath, string handoffName, CancellationToken cancellationToken)
    {
        var handle = transfers.SendFileToHandoffAsync(peerDeviceId, localPath, handoffName, cancellationToken);
        // The first deadline allows both the approval wait and one stall period. For example, with
        // a 60 s approval and a 30 s stall, the deadline starts 90 s out.
        var deadline = DateTimeOffset.UtcNow + FileTransferProtocol.ApprovalTimeout + FileTransferProtocol.StallTimeout;
        FileTransferProgress? lastProgress = null;
        while (DateTimeOffset.UtcNow < deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var progress = transfers.GetTransfer(handle);
            // If the transfer ended in a state other than Completed and gave no error text, the
            // state name is used as the error.
            if (progress is not null && progress.IsTerminal)
                return new WorkArtifactReturnResult(
                    progress.State == FileTransferState.Completed,
                    handle,
                    progress.Error ?? (progress.State == FileTransferState.Completed ? null : progress.State.ToString()));
            // Any change in progress pushes the deadline to now plus one stall period, but never
            // earlier than it already is. A transfer that keeps moving can therefore outlast the
            // first deadline.
            if (progress is not null && progress != lastProgress)
            {
                lastProgress = progress;
                var extended = DateTimeOffset.UtcNow + FileTransferProtocol.StallTimeout;
                if (extended > deadline)
                    deadline = extended;
            }
            await Task.Delay(250, cancellationToken).ConfigureAwait(false);
        }
        // The transfer is canceled here, so it does not keep running after a timed-out result is
        // returned.
        transfers.Cancel(handle);
        return new WorkArtifactReturnResult(false, handle, "artifact return timed out");
    }
}
