using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.FileTransfer;

/// <summary>
/// Streams one file to a peer over <c>LanClient</c>'s authenticated substream. Mechanics
/// only: the caller supplies the host, the substream secret, and the identity to stamp —
/// we don't know who is being sent to. Progress is reported via a callback; resume starts
/// from the offset the accept names. Chunks carry a CRC32 and the whole file a SHA-256
/// that is sent with FileComplete.
/// </summary>
public sealed class FileStreamSender
{
    private readonly LanClient _client;
    private readonly ILogger _logger;

    public FileStreamSender(LanClient client, ILogger logger)
    {
        _client = client;
        _logger = logger;
    }

    public sealed record SendResult(FileTransferState State, long BytesSent, string? Error,
        string? RemoteDestinationFileName = null);

    /// <summary>Called as the send moves through offer, chunks, verification and completion.</summary>
    public delegate void ProgressCallback(long bytesSent, long totalBytes, FileTransferState state);

    /// <summary>
    /// Optional folder-relative identity for one file in a directory drop, plus batch
    /// metadata and the folder's destination directory. Null sends a plain single-file offer.
    /// </summary>
    public sealed record OfferExtras(
        string? RelativePath,
        string? BatchId,
        string? BatchName,
        int BatchFileCount,
        long BatchTotalBytes,
        string? DestinationDirectory = null);

    /// <summary>
    /// Convenience overload for callers that never supply a sync list name or
    /// folder-relative identity.
    /// </summary>
    public Task<SendResult> RunAsync(
        string transferId,
        string sourcePath,
        string correlationId,
        string sourceKind,
        string? handoffName,
        string? syncListId,
        string? syncRelativePath,
        string host,
        int port,
        byte[] secret,
        string localDeviceId,
        string localDisplayName,
        ProgressCallback? onProgress,
        CancellationToken ct) => RunAsync(
        transferId,
        sourcePath,
        correlationId,
        sourceKind,
        handoffName,
        syncListId,
        syncListName: null,
        syncRelativePath,
        extras: null,
        host,
        port,
        secret,
        localDeviceId,
        localDisplayName,
        onProgress,
        ct);

    public async Task<SendResult> RunAsync(
        string transferId,
        string sourcePath,
        string correlationId,
        string sourceKind,
        string? handoffName,
        string? syncListId,
        string? syncListName,
        string? syncRelativePath,
        OfferExtras? extras,
        string host,
        int port,
        byte[] secret,
        string localDeviceId,
        string localDisplayName,
        ProgressCallback? onProgress,
        CancellationToken ct)
    {
        if (!File.Exists(sourcePath))
            return new SendResult(FileTransferState.Failed, 0, "source-not-found");

        var totalBytes = new FileInfo(sourcePath).Length;
        var fileName = Path.GetFileName(sourcePath);
        var chunkBytes = 1024 * 1024;

        await using var stream = await _client
            .OpenStreamAsync(host, port, FileTransferProtocol.StallTimeout, ct)
            .ConfigureAwait(false);

        if (stream is null)
            return new SendResult(FileTransferState.Failed, 0, "connect-failed");

        // 1) Offer. sha256 is deliberately NOT sent here — only metadata.
        var offer = new FileOfferBody
        {
            TransferId = transferId,
            CorrelationId = correlationId,
            FileName = fileName,
            TotalBytes = totalBytes,
            ChunkBytes = chunkBytes,
            SourceKind = sourceKind,
            HandoffName = string.IsNullOrWhiteSpace(handoffName) ? null : handoffName,
            SyncListId = string.IsNullOrWhiteSpace(syncListId) ? null : syncListId,
            SyncListName = string.IsNullOrWhiteSpace(syncListName) ? null : syncListName.Trim(),
            SyncRelativePath = string.IsNullOrWhiteSpace(syncRelativePath) ? null : syncRelativePath,
            // Directory-drop identity rides inline with the normal file-transfer offer,
            // so the receiver can rebuild the tree per file.
            RelativePath = string.IsNullOrWhiteSpace(extras?.RelativePath) ? null : extras.RelativePath,
            DestinationDirectory = string.IsNullOrWhiteSpace(extras?.DestinationDirectory) ? null : extras.DestinationDirectory,
            BatchId = string.IsNullOrWhiteSpace(extras?.BatchId) ? null : extras.BatchId,
            BatchName = string.IsNullOrWhiteSpace(extras?.BatchName) ? null : extras.BatchName,
            BatchFileCount = extras?.BatchFileCount ?? 0,
            BatchTotalBytes = extras?.BatchTotalBytes ?? 0,
        };
        await WriteAsync(stream, EnvelopeKind.FileOffer, offer, localDeviceId, localDisplayName, secret, ct)
            .ConfigureAwait(false);
        onProgress?.Invoke(0, totalBytes, FileTransferState.Offered);

        // 2) Wait for the accept. A reject or no valid reply ends the send.
        var first = await ReadVerifiedAsync(stream, secret, ct).ConfigureAwait(false);
        if (first is null)
            return new SendResult(FileTransferState.Failed, 0, "no-accept");

        if (first.Kind == EnvelopeKind.FileReject)
        {
            var rejected = Deserialize<FileRejectBody>(first.Body);
            onProgress?.Invoke(0, totalBytes, FileTransferState.Rejected);
            return new SendResult(FileTransferState.Rejected, 0, rejected?.Reason.ToString() ?? "rejected");
        }
        if (first.Kind != EnvelopeKind.FileAccept)
            return new SendResult(FileTransferState.Failed, 0, $"unexpected-{first.Kind}");

        var accept = Deserialize<FileAcceptBody>(first.Body);
        if (accept is null)
            return new SendResult(FileTransferState.Failed, 0, "bad-accept");

        var resumeFrom = Math.Clamp(accept.ResumeFromBytes, 0, totalBytes);
        var credit = accept.CreditBytes > 0 ? accept.CreditBytes : 16L * 1024 * 1024;
        long ackedBytes = resumeFrom;

        // 3) A reader task keeps reading the return path for acks while chunks are written,
        //    so the substream stays alive while the receiver stages and hashes the file.
        //    readerFault — a reject, cancel, error, a stalled ack wait, or the reader's own
        //    socket error — stops the send; the caller can re-connect and offer again to
        //    resume from the accepted offset.
        using var sessionCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        Exception? readerFault = null;
        var completed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var ackSignal = new SemaphoreSlim(0);
        string? remoteDestinationFileName = null;

        var reader = Task.Run(async () =>
        {
            try
            {
                while (!sessionCts.IsCancellationRequested)
                {
                    var ackEnv = await ReadVerifiedAsync(stream, secret, sessionCts.Token).ConfigureAwait(false);
                    if (ackEnv is null)
                    {
                        completed.TrySetResult(false);
                        break;
                    }
                    switch (ackEnv.Kind)
                    {
                        case EnvelopeKind.FileAck:
                            var ackBody = Deserialize<FileAckBody>(ackEnv.Body);
                            if (ackBody is not null)
                            {
                                Interlocked.Exchange(ref ackedBytes, Math.Max(Interlocked.Read(ref ackedBytes), ackBody.BytesReceived));
                                if (!string.IsNullOrWhiteSpace(ackBody.CommittedFileName))
                                    remoteDestinationFileName = ackBody.CommittedFileName;
                                ackSignal.Release();
                                if (ackBody.Completed)
                                {
                                    completed.TrySetResult(true);
                                    return;
                                }
                            }
                            break;
                        case EnvelopeKind.FileReject:
                        case EnvelopeKind.FileCancel:
                        case EnvelopeKind.FileError:
                            readerFault = new IOException($"peer sent {ackEnv.Kind}");
                            completed.TrySetResult(false);
                            ackSignal.Release();
                            return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Normal — the sender cancels the session once it has an outcome.
            }
            catch (Exception ex)
            {
                readerFault = ex;
                completed.TrySetResult(false);
                ackSignal.Release();
            }
        }, sessionCts.Token);

        // Files pulled for a synced root may still be open elsewhere, so they are shared
        // for read, write and delete; other sources only for read.
        using SafeFileHandle handle = File.OpenHandle(
            sourcePath,
            FileMode.Open,
            FileAccess.Read,
            sourceKind == "synced-root-pull" ? FileShare.ReadWrite | FileShare.Delete : FileShare.Read,
            FileOptions.None);
        using var fileHash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        var buffer = new byte[chunkBytes];
        var offset = 0L;
        var state = FileTransferState.Transferring;

        try
        {
            while (offset < totalBytes && readerFault is null)
            {
                var toRead = (int)Math.Min(chunkBytes, totalBytes - offset);
                var read = FillFrom(handle, buffer, toRead, offset);
                if (read <= 0)
                    break; // early EOF → stop reading and finish with what was hashed
                fileHash.AppendData(buffer.AsSpan(0, read));

                // Already-acked bytes (resume) are read to keep the hash streaming, but
                // not transmitted.
                if (offset + read <= resumeFrom) { offset += read; continue; }
                var skip = (int)Math.Max(0, resumeFrom - offset);

                // Never send past the credit window — wait for an ack first.
                while (offset - Interlocked.Read(ref ackedBytes) >= credit && readerFault is null)
                {
                    if (!await ackSignal.WaitAsync(FileTransferProtocol.StallTimeout, ct).ConfigureAwait(false))
                    {
                        readerFault = new TimeoutException("stalled waiting for ack");
                        break;
                    }
                }
                if (readerFault is not null) break;

                var chunk = new FileChunkBody
                {
                    TransferId = transferId,
                    Offset = offset + skip,
                    DataBase64 = Convert.ToBase64String(buffer.AsSpan(skip, read - skip)),
                    Crc32 = Crc32.Compute(buffer.AsSpan(skip, read - skip)),
                };
                await WriteAsync(stream, EnvelopeKind.FileChunk, chunk, localDeviceId, localDisplayName, secret, ct)
                    .ConfigureAwait(false);
                onProgress?.Invoke(offset + read, totalBytes, state);
                offset += read;
            }

            if (readerFault is not null)
            {
                sessionCts.Cancel(); // unblocks the reader promptly
                return new SendResult(FileTransferState.Failed, Interlocked.Read(ref ackedBytes), readerFault.Message);
            }

            var sha = Convert.ToHexString(fileHash.GetHashAndReset());
            await WriteAsync(stream, EnvelopeKind.FileComplete,
                new FileCompleteBody { TransferId = transferId, Sha256Hex = sha },
                localDeviceId, localDisplayName, secret, ct).ConfigureAwait(false);
            onProgress?.Invoke(totalBytes, totalBytes, FileTransferState.Verifying);

            // 4) FileComplete written. Wait for the receiver's final Completed ack —
            //    writing the last chunk does not prove the receiver finished staging+hashing,
            //    so this wait is what keeps the socket open until then. Bounded by the same
            //    stall timeout as a mid-transfer ack gap.
            var outcome = await Task.WhenAny(completed.Task, Task.Delay(FileTransferProtocol.StallTimeout, ct))
                .ConfigureAwait(false);
            sessionCts.Cancel();

            if (ReferenceEquals(outcome, completed.Task) && completed.Task.Result && readerFault is null)
            {
                onProgress?.Invoke(totalBytes, totalBytes, FileTransferState.Completed);
                return new SendResult(FileTransferState.Completed, totalBytes, null, remoteDestinationFileName);
            }
            return new SendResult(FileTransferState.Failed, Interlocked.Read(ref ackedBytes),
                readerFault?.Message ?? "no-final-ack");
        }
        finally
        {
            sessionCts.Cancel();
            try { await reader.ConfigureAwait(false); } catch { }
        }
    }

    private static int FillFrom(SafeFileHandle handle, byte[] buffer, int count, long offset)
    {
        int total = 0;
        while (total < count)
        {
            int read = RandomAccess.Read(handle, buffer.AsSpan(total, count - total), offset + total);
            if (read <= 0) break;
            total += read;
        }
        return total;
    }

    private static async Task WriteAsync(Stream stream, EnvelopeKind kind, object body, string localDeviceId, string localDisplayName, byte[] secret, CancellationToken ct)
    {
        var envelope = new CyriNixEnvelope
        {
            Kind = kind,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = localDeviceId,
            SenderDisplayName = localDisplayName,
            Body = JsonSerializer.Serialize(body),
        };
        EnvelopeCodec.Sign(envelope, secret);
        await EnvelopeCodec.WriteFrameAsync(stream, envelope, ct).ConfigureAwait(false);
    }

    private async Task<CyriNixEnvelope?> ReadVerifiedAsync(Stream stream, byte[] secret, CancellationToken ct)
    {
        var envelope = await EnvelopeCodec.ReadFrameAsync(stream, ct).ConfigureAwait(false);
        if (envelope is null)
            return null;
        if (!EnvelopeCodec.VerifyMac(envelope, secret))
        {
            _logger.LogWarning("Dropping file-transfer reply with bad MAC ({Kind}).", envelope.Kind);
            return null;
        }
        return envelope;
    }

    private static T? Deserialize<T>(string json)
    {
        try { return JsonSerializer.Deserialize<T>(json); }
        catch (JsonException) { return default; }
    }
}
