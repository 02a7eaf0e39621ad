/*
 * The file-transfer service between paired devices. Outgoing, it starts each send, pull, listing
 * or handoff request and returns a transfer id at once; the work runs in the background and is
 * read back through GetTransfer/GetTransfers. Incoming, HandleEnvelopeAsync answers the file kinds
 * that reach the data port: an offer gets a FileStreamReceiver in the folder its kind implies
 * (drop, Agent Handoff, sync list, or the folder a pull asked for), chunks and the completion go
 * to that receiver, and pull, listing and handoff requests are judged by SharedFolderPolicy and,
 * outside the shared folders, by the approver. Every envelope must carry the sender's MAC.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;
using SwarmPath = SwarmCore.Abstractions.FileSync.SwarmPath;

namespace CyriNix.Core.FileTransfer;

/// <summary>
/// Sends, pulls, lists and hands off files between paired devices, and keeps the progress of
/// every transfer for the UI, the control channel and the services that wait on a transfer.
/// </summary>
public sealed class FileTransferService
{
    /// <summary>How long a request that needs no approval (a listing, a sync deletion) waits for its peer.</summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

    /// <summary>How long a finished transfer stays in the list before <see cref="Sweep()"/> drops it.</summary>
    private static readonly TimeSpan FinishedRetention = TimeSpan.FromHours(1);

    /// <summary>
    /// A transfer with no progress for this long is given up by <see cref="Sweep()"/>: the longest
    /// a request may wait for approval plus the stall timeout, as callers that wait on a transfer allow.
    /// </summary>
    private static readonly TimeSpan AbandonAfter = FileTransferProtocol.ApprovalTimeout + FileTransferProtocol.StallTimeout;

    private readonly PairedPeerStore _peers;
    private readonly LanClient _client;
    private readonly ILogger _logger;
    private readonly SharedFolderPolicy _sharedFolders;
    private readonly IFileTransferApprover _approver;
    private readonly Func<(string DeviceId, string DisplayName)> _localIdentity;
    private readonly Func<string> _fileDropFolder;
    private readonly Func<string> _agentHandoffFolder;
    private readonly Func<string> _syncFolder;
    private readonly FileStreamSender _sender;
    private readonly ConcurrentDictionary<string, Transfer> _transfers = new(StringComparer.Ordinal);

    public FileTransferService(
        PairedPeerStore peers,
        LanClient client,
        ILoggerFactory loggers,
        SharedFolderPolicy sharedFolders,
        IFileTransferApprover approver,
        Func<(string DeviceId, string DisplayName)> localIdentity,
        Func<string> fileDropFolder,
        Func<string> agentHandoffFolder,
        Func<string> syncFolder)
    {
        _peers = peers;
        _client = client;
        _logger = loggers.CreateLogger<FileTransferService>();
        _sharedFolders = sharedFolders;
        _approver = approver;
        _localIdentity = localIdentity;
        _fileDropFolder = fileDropFolder;
        _agentHandoffFolder = agentHandoffFolder;
        _syncFolder = syncFolder;
        _sender = new FileStreamSender(client, loggers.CreateLogger<FileStreamSender>());
    }

    /// <summary>This device's platform, reported with every directory listing.</summary>
    public string LocalPlatform { get; set; } = string.Empty;

    /// <summary>
    /// Resolves a pull that names a synced root to the local file to serve, or null to refuse it.
    /// Set by the synced-root service.
    /// </summary>
    public Func<PairedPeer, FilePullRequestBody, string?>? SyncedRootPathResolver { get; set; }

    /// <summary>One transfer: its latest snapshot and, for an incoming one, where it lands.</summary>
    private sealed class Transfer
    {
        public required FileTransferProgress Progress;
        public required CancellationTokenSource Cts;
        public string? Directory;
        public bool Overwrite;
        public Func<string, string?>? Commit;
        public FileStreamReceiver? Receiver;
        public Task? Sending;
    }

    /// <summary>Body of FileCancel and FileError: the transfer it concerns and why.</summary>
    private sealed record Notice(
        [property: JsonPropertyName("transferId")] string TransferId,
        [property: JsonPropertyName("detail")] string? Detail = null);

    // ---- transfer list ----

    public FileTransferProgress? GetTransfer(string id) => _transfers.TryGetValue(id, out var t) ? t.Progress : null;

    /// <summary>Every transfer still listed, newest first.</summary>
    public IReadOnlyList<FileTransferProgress> GetTransfers() =>
        _transfers.Values.Select(t => t.Progress).OrderByDescending(p => p.StartedUtc).ToList();

    /// <summary>
    /// Cancels a transfer that has not finished. An incoming one drops its partial file; for an
    /// outgoing one the peer is told, so it drops its partial file too.
    /// </summary>
    public void Cancel(string id)
    {
        if (!_transfers.TryGetValue(id, out var t) || !Abort(t, FileTransferState.Canceled, null, discard: true)) return;
        if (t.Progress.Direction != FileTransferDirection.Outgoing || _peers.Get(t.Progress.PeerDeviceId) is not { } peer) return;
        _ = RequestAsync(peer, EnvelopeKind.FileCancel, new Notice(id, "canceled"), RequestTimeout, CancellationToken.None, waitForReply: false);
    }

    public void Sweep() => Sweep(DateTimeOffset.UtcNow);

    /// <summary>
    /// Drops finished transfers older than an hour, and gives up transfers that made no progress
    /// for the approval plus stall timeouts; an abandoned receiver keeps its partial file so a
    /// later offer of the same file resumes from it.
    /// </summary>
    public void Sweep(DateTimeOffset now)
    {
        foreach (var t in _transfers.Values)
        {
            var p = t.Progress;
            if (p.IsTerminal && now - p.UpdatedUtc > FinishedRetention && _transfers.TryRemove(p.TransferId, out _))
                t.Cts.Dispose();
            else if (!p.IsTerminal && now - p.UpdatedUtc > AbandonAfter)
                Abort(t, FileTransferState.Failed, "stalled", discard: false);
        }
    }

    // ---- outgoing ----

    /// <summary>Sends one file into the peer's drop folder; returns the transfer id at once.</summary>
    public string SendFileAsync(string peerId, string localPath, CancellationToken ct = default)
        => StartSend(peerId, localPath, "push", null, null, null, null, null, ct);

    /// <summary>Sends one file into the peer's Agent Handoff folder, under <paramref name="handoffName"/> when given.</summary>
    public string SendFileToHandoffAsync(string peerId, string localPath, string? handoffName = null, CancellationToken ct = default)
        => StartSend(peerId, localPath, "handoff", handoffName, null, null, null, null, ct);

    /// <summary>Sends a folder as one batch, one transfer per file; it lands, structure intact, in the peer's drop folder.</summary>
    public IReadOnlyList<string> SendFolderAsync(string peerId, string folder, CancellationToken ct)
        => SendBatch(peerId, [folder], sameFolder: false, ct);

    /// <summary>Sends files and folders as one batch into the peer's drop folder.</summary>
    public IReadOnlyList<string> SendBatchAsync(string peerId, IReadOnlyList<string> paths)
        => SendBatch(peerId, paths, sameFolder: false, default);

    /// <summary>Sends files and folders as one batch to the same paths on the peer (which must trust this device).</summary>
    public IReadOnlyList<string> SendBatchToSameFolderAsync(string peerId, IReadOnlyList<string> paths)
        => SendBatch(peerId, paths, sameFolder: true, default);

    /// <summary>
    /// Pushes one file of a sync list; the peer keeps it, replaced on every change, under its sync
    /// folder. Completes with the transfer id once the transfer has ended.
    /// </summary>
    public async Task<string> SendSyncFileAsync(string peerId, string path, string listId, string listName, string relative, CancellationToken ct)
    {
        var id = StartSend(peerId, path, "sync-list", null, listId, listName, relative, null, ct);
        await _transfers[id].Sending!.ConfigureAwait(false);
        return id;
    }

    /// <summary>Tells the peer that a file of a sync list was deleted here.</summary>
    public async Task DeleteSyncFileAsync(string peerId, string listId, string listName, string relative, CancellationToken ct)
    {
        var peer = _peers.Get(peerId) ?? throw new InvalidOperationException($"Unknown peer {peerId}.");
        await RequestAsync(peer, EnvelopeKind.SyncDelete,
            new SyncDeleteBody { SyncListId = listId, SyncListName = listName, SyncRelativePath = relative },
            RequestTimeout, ct, waitForReply: false).ConfigureAwait(false);
    }

    /// <summary>
    /// Pulls a file from the peer by swarm path or native path into <paramref name="localDest"/>
    /// (blank: the drop folder); returns the transfer id at once.
    /// </summary>
    public string PullFileAsync(string peerId, string remotePath, string? localDest, CancellationToken ct = default)
        => StartPull(peerId, remotePath, id => new FilePullRequestBody { RequestId = id, AbsolutePath = remotePath },
            string.IsNullOrWhiteSpace(localDest) ? _fileDropFolder() : localDest, null, ct);

    /// <summary>
    /// Pulls one file of a synced root into <paramref name="destDir"/>. Once verified, the file is
    /// handed to <paramref name="commit"/>, whose result becomes the transfer's destination; if it
    /// throws, the transfer fails.
    /// </summary>
    public string PullSyncedFileAsync(string peerId, string rootId, string relativePath, string destDir,
        Func<string, string?> commit, CancellationToken ct, long configurationRevision, string? reviewToken = null)
        => StartPull(peerId, relativePath, id => new FilePullRequestBody
        {
            RequestId = id,
            AbsolutePath = relativePath,
            SyncRootId = rootId,
            SyncRelativePath = relativePath,
            SyncConfigurationRevision = configurationRevision,
            SyncReviewToken = reviewToken,
        }, destDir, commit, ct);

    /// <summary>
    /// Lists a folder on the peer (blank: its shared folders). A refusal or no answer comes back
    /// with Ok false and the reason.
    /// </summary>
    public async Task<DirListResponseBody> ListRemoteDirectoryAsync(string peerId, string path, CancellationToken ct = default, TimeSpan? timeout = null)
    {
        var request = new DirListRequestBody { RequestId = NewId(), AbsolutePath = path ?? string.Empty };
        var reply = await RequestAsync(_peers.Get(peerId), EnvelopeKind.DirListRequest, request, timeout ?? RequestTimeout, ct).ConfigureAwait(false);
        return (reply?.Kind == EnvelopeKind.DirListResponse ? Read<DirListResponseBody>(reply) : null)
            ?? new DirListResponseBody { RequestId = request.RequestId, Path = request.AbsolutePath, Reason = "no-response" };
    }

    /// <summary>
    /// Asks the peer to copy its own files into its Agent Handoff folder (under
    /// <paramref name="handoffName"/> when given); the answer names the folder and each file's SHA-256.
    /// </summary>
    public async Task<HandoffPrepareResponseBody> PrepareRemoteHandoffAsync(string peerId, IReadOnlyList<string> remotePaths, string? handoffName, CancellationToken ct)
    {
        var request = new HandoffPrepareRequestBody { RequestId = NewId(), AbsolutePaths = remotePaths, HandoffName = handoffName };
        var reply = await RequestAsync(_peers.Get(peerId), EnvelopeKind.HandoffPrepareRequest, request,
            FileTransferProtocol.ApprovalTimeout + RequestTimeout, ct).ConfigureAwait(false);
        return (reply?.Kind == EnvelopeKind.HandoffPrepareResponse ? Read<HandoffPrepareResponseBody>(reply) : null)
            ?? new HandoffPrepareResponseBody { RequestId = request.RequestId, Reason = "no-response" };
    }

    /// <summary>
    /// Expands folders to their files (each keeping its path under the folder) and starts one
    /// send per file, all sharing a batch id.
    /// </summary>
    private IReadOnlyList<string> SendBatch(string peerId, IReadOnlyList<string> paths, bool sameFolder, CancellationToken ct)
    {
        var files = new List<(string Path, string? Relative, string? Destination)>();
        foreach (var path in paths.Select(p => Path.GetFullPath(p).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)))
        {
            if (!Directory.Exists(path)) { files.Add((path, null, sameFolder ? Path.GetDirectoryName(path) : null)); continue; }
            foreach (var file in Directory.EnumerateFiles(path, "*", new EnumerationOptions { RecurseSubdirectories = true, AttributesToSkip = FileAttributes.ReparsePoint }))
                files.Add((file, Path.GetRelativePath(path, file).Replace(Path.DirectorySeparatorChar, '/'), sameFolder ? path : Path.GetFileName(path)));
        }
        var batchId = NewId();
        var batchName = paths.Count == 1 ? Path.GetFileName(Path.TrimEndingDirectorySeparator(paths[0])) : $"{files.Count} Files";
        var totalBytes = files.Sum(f => File.Exists(f.Path) ? new FileInfo(f.Path).Length : 0);
        return files.Select(f => StartSend(peerId, f.Path, "push", null, null, null, null,
            new FileStreamSender.OfferExtras(f.Relative, batchId, batchName, files.Count, totalBytes, f.Destination), ct)).ToList();
    }

    private string StartSend(string peerId, string localPath, string sourceKind, string? handoffName, string? syncListId,
        string? syncListName, string? syncRelativePath, FileStreamSender.OfferExtras? extras, CancellationToken ct, string? transferId = null)
    {
        var peer = _peers.Get(peerId);
        var id = transferId ?? NewId();
        var t = Track(id, FileTransferDirection.Outgoing, peerId, peer, Path.GetFileName(localPath),
            File.Exists(localPath) ? new FileInfo(localPath).Length : 0, localPath, ct);
        t.Sending = Task.Run(async () =>
        {
            try
            {
                if (peer is null || string.IsNullOrWhiteSpace(peer.LastKnownHost))
                {
                    Set(t, FileTransferState.Failed, error: peer is null ? "unknown-peer" : "no-route");
                    return;
                }
                var local = _localIdentity();
                var result = await _sender.RunAsync(id, localPath, id, sourceKind, handoffName, syncListId, syncListName,
                    syncRelativePath, extras, peer.LastKnownHost, peer.LastKnownDataPort, peer.SharedSecret, local.DeviceId,
                    local.DisplayName,
                    // The final state is taken from the result, which also names the file the peer kept.
                    (sent, total, state) => { if (state is not (FileTransferState.Completed or FileTransferState.Rejected)) Set(t, state, sent, total); },
                    t.Cts.Token).ConfigureAwait(false);
                Set(t, result.State, result.BytesSent, error: result.Error, remoteName: result.RemoteDestinationFileName);
            }
            catch (Exception ex)
            {
                Set(t, t.Cts.IsCancellationRequested ? FileTransferState.Canceled : FileTransferState.Failed, error: ex.Message);
            }
        });
        return id;
    }

    /// <summary>
    /// Records an incoming transfer and asks the peer to serve it. The peer answers the request
    /// (a refusal carries its reason) and then offers the file back under the same id.
    /// </summary>
    private string StartPull(string peerId, string remotePath, Func<string, FilePullRequestBody> request, string directory,
        Func<string, string?>? commit, CancellationToken ct)
    {
        var peer = _peers.Get(peerId);
        var id = NewId();
        var t = Track(id, FileTransferDirection.Incoming, peerId, peer,
            remotePath.Split('/', '\\').LastOrDefault(s => s.Length > 0) ?? remotePath, 0, null, ct);
        t.Directory = directory;
        t.Commit = commit;
        _ = Task.Run(async () =>
        {
            try
            {
                var reply = await RequestAsync(peer, EnvelopeKind.FilePullRequest, request(id),
                    FileTransferProtocol.ApprovalTimeout + RequestTimeout, t.Cts.Token).ConfigureAwait(false);
                if (reply?.Kind == EnvelopeKind.FileReject)
                {
                    var rejected = Read<FileRejectBody>(reply);
                    Set(t, FileTransferState.Rejected, error: rejected?.Reason.ToString() ?? "rejected");
                }
                else if (reply?.Kind != EnvelopeKind.FileAccept)
                    Set(t, FileTransferState.Failed, error: peer is null ? "unknown-peer" : "no-response");
            }
            catch (Exception ex)
            {
                Set(t, t.Cts.IsCancellationRequested ? FileTransferState.Canceled : FileTransferState.Failed, error: ex.Message);
            }
        });
        return id;
    }

    // ---- incoming ----

    /// <summary>
    /// Answers the file-transfer kinds; returns null for any other kind, for a sender that is not
    /// paired or whose MAC fails, and where the protocol sends no reply.
    /// </summary>
    public async Task<CyriNixEnvelope?> HandleEnvelopeAsync(CyriNixEnvelope env, IPEndPoint remote, CancellationToken ct)
    {
        if (env.Kind is not (EnvelopeKind.FileOffer or EnvelopeKind.FileChunk or EnvelopeKind.FileComplete or EnvelopeKind.FileCancel
            or EnvelopeKind.FilePullRequest or EnvelopeKind.DirListRequest or EnvelopeKind.HandoffPrepareRequest or EnvelopeKind.SyncDelete))
            return null;
        var peer = _peers.Get(env.SenderDeviceId);
        if (peer is null || !EnvelopeCodec.VerifyMac(env, peer.SharedSecret))
        {
            _logger.LogWarning("Dropping {Kind} from unpaired or unauthenticated sender {Sender}.", env.Kind, env.SenderDeviceId);
            return null;
        }
        (EnvelopeKind Kind, object Body)? reply = env.Kind switch
        {
            EnvelopeKind.FileOffer => Read<FileOfferBody>(env) is { } offer ? OnOffer(peer, offer) : null,
            EnvelopeKind.FileChunk => Read<FileChunkBody>(env) is { } chunk ? OnChunk(peer, chunk) : null,
            EnvelopeKind.FileComplete => Read<FileCompleteBody>(env) is { } complete ? OnComplete(peer, complete) : null,
            EnvelopeKind.FileCancel => OnCancel(peer, Read<Notice>(env)),
            EnvelopeKind.FilePullRequest => Read<FilePullRequestBody>(env) is { } pull ? await OnPullRequestAsync(peer, pull, ct).ConfigureAwait(false) : null,
            EnvelopeKind.DirListRequest => Read<DirListRequestBody>(env) is { } list ? (EnvelopeKind.DirListResponse, OnDirList(peer, list)) : null,
            EnvelopeKind.HandoffPrepareRequest => Read<HandoffPrepareRequestBody>(env) is { } handoff
                ? (EnvelopeKind.HandoffPrepareResponse, await OnHandoffPrepareAsync(peer, handoff, ct).ConfigureAwait(false)) : null,
            _ => OnSyncDelete(Read<SyncDeleteBody>(env)),
        };
        return reply is { } r ? Signed(peer, r.Kind, r.Body) : null;
    }

    /// <summary>
    /// Accepts an offer into the folder its kind implies, resuming from a partial file of the
    /// same name and size when one is there. A pulled file is accepted only for a pull this
    /// device asked that peer for and has not cancelled.
    /// </summary>
    private (EnvelopeKind, object) OnOffer(PairedPeer peer, FileOfferBody offer)
    {
        (EnvelopeKind, object) Reject(FileRejectReason reason, string? detail = null) => (EnvelopeKind.FileReject,
            new FileRejectBody { TransferId = offer.TransferId, CorrelationId = offer.CorrelationId, Reason = reason, Detail = detail });
        if (offer.TotalBytes < 0 || offer.TotalBytes > FileTransferProtocol.MaxFileBytes) return Reject(FileRejectReason.TooLarge);
        Transfer? t;
        if (offer.SourceKind is "pull" or "synced-root-pull")
        {
            if (!_transfers.TryGetValue(offer.TransferId, out t) || t.Progress.PeerDeviceId != peer.DeviceId
                || t.Progress.Direction != FileTransferDirection.Incoming || t.Progress.IsTerminal)
                return Reject(FileRejectReason.Denied);
        }
        else
        {
            var directory = IncomingDirectory(peer, offer, out var overwrite);
            if (directory is null) return Reject(FileRejectReason.PathDenied);
            if (_transfers.TryGetValue(offer.TransferId, out var earlier) && earlier.Progress.PeerDeviceId != peer.DeviceId)
                return Reject(FileRejectReason.Busy);
            Abort(earlier, FileTransferState.Failed, "offered again", discard: false);
            t = Track(offer.TransferId, FileTransferDirection.Incoming, peer.DeviceId, peer, offer.FileName, offer.TotalBytes, null, default);
            t.Directory = directory;
            t.Overwrite = overwrite;
        }
        // An interrupted earlier offer of the same file from this peer lets go of the partial
        // file, so this receiver resumes from it.
        var name = SafeFileNames.Sanitize(offer.FileName);
        foreach (var other in _transfers.Values.Where(o => o != t && o.Progress.PeerDeviceId == peer.DeviceId && o.Directory == t.Directory
            && o.Receiver is { } r && r.FileName == name && r.TotalBytes == offer.TotalBytes))
            Abort(other, FileTransferState.Failed, "offered again", discard: false);
        lock (t)
        {
            var receiver = new FileStreamReceiver(offer.TransferId, offer, t.Directory!, _logger, t.Overwrite);
            long resumeFrom;
            try { resumeFrom = receiver.Begin(); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                receiver.Dispose();
                Set(t, FileTransferState.Failed, error: ex.Message);
                return Reject(FileRejectReason.Busy, ex.Message);
            }
            t.Receiver = receiver;
            Set(t, FileTransferState.Accepted, resumeFrom, offer.TotalBytes, fileName: receiver.FileName);
            return (EnvelopeKind.FileAccept, new FileAcceptBody
            {
                TransferId = offer.TransferId,
                ResumeFromBytes = resumeFrom,
                CreditBytes = FileTransferProtocol.DefaultCreditBytes,
            });
        }
    }

    /// <summary>
    /// Where a pushed file lands: a sync list's folder (replacing the file), the Agent Handoff
    /// folder (under the handoff name), or the drop folder; then the batch's destination folder
    /// and the file's folder within the batch. An absolute destination is honoured only for a
    /// trusted peer; null refuses the offer.
    /// </summary>
    private string? IncomingDirectory(PairedPeer peer, FileOfferBody offer, out bool overwrite)
    {
        overwrite = !string.IsNullOrWhiteSpace(offer.SyncListId);
        if (overwrite)
            return Under(SyncListFolder(offer.SyncListId!, offer.SyncListName), offer.SyncRelativePath, dropLast: true);
        var root = offer.SourceKind == "handoff" || !string.IsNullOrWhiteSpace(offer.HandoffName)
            ? string.IsNullOrWhiteSpace(offer.HandoffName) ? _agentHandoffFolder() : Path.Combine(_agentHandoffFolder(), SafeFileNames.Sanitize(offer.HandoffName))
            : _fileDropFolder();
        if (Path.IsPathFullyQualified(offer.DestinationDirectory ?? string.Empty))
        {
            if (!peer.TrustedForFileServe) return null;
            root = offer.DestinationDirectory!;
        }
        else root = Under(root, offer.DestinationDirectory);
        return Under(root, offer.RelativePath, dropLast: true);
    }

    private string SyncListFolder(string listId, string? listName)
        => Path.Combine(_syncFolder(), SafeFileNames.Sanitize(string.IsNullOrWhiteSpace(listName) ? listId : listName));

    /// <summary>Appends a peer-supplied relative path, one sanitised segment at a time (both separators).</summary>
    private static string Under(string root, string? relative, bool dropLast = false)
    {
        var parts = (relative ?? string.Empty).Split('/', '\\', StringSplitOptions.RemoveEmptyEntries);
        foreach (var part in parts.SkipLast(dropLast ? 1 : 0)) root = Path.Combine(root, SafeFileNames.Sanitize(part));
        return root;
    }

    /// <summary>Writes a chunk; answers with an ack when one is due, FileError for a bad chunk, FileCancel when the transfer is gone.</summary>
    private (EnvelopeKind, object)? OnChunk(PairedPeer peer, FileChunkBody chunk)
    {
        if (!_transfers.TryGetValue(chunk.TransferId, out var t) || t.Progress.PeerDeviceId != peer.DeviceId)
            return (EnvelopeKind.FileCancel, new Notice(chunk.TransferId, "unknown-transfer"));
        lock (t)
        {
            if (t.Receiver is null || t.Progress.IsTerminal) return (EnvelopeKind.FileCancel, new Notice(chunk.TransferId, "canceled"));
            var outcome = t.Receiver.Accept(chunk);
            if (outcome.Rejected)
            {
                Abort(t, FileTransferState.Failed, outcome.RejectReason, discard: false);
                return (EnvelopeKind.FileError, new Notice(chunk.TransferId, outcome.RejectReason));
            }
            Set(t, FileTransferState.Transferring, t.Receiver.BytesWritten);
            return outcome.Ack is { } ack ? (EnvelopeKind.FileAck, ack) : null;
        }
    }

    /// <summary>
    /// Verifies and commits the file, runs a pull's commit callback on it, and sends the final
    /// ack naming the file kept; a failed check answers FileError.
    /// </summary>
    private (EnvelopeKind, object) OnComplete(PairedPeer peer, FileCompleteBody body)
    {
        if (!_transfers.TryGetValue(body.TransferId, out var t) || t.Progress.PeerDeviceId != peer.DeviceId)
            return (EnvelopeKind.FileCancel, new Notice(body.TransferId, "unknown-transfer"));
        lock (t)
        {
            if (t.Receiver is not { } receiver || t.Progress.IsTerminal) return (EnvelopeKind.FileCancel, new Notice(body.TransferId, "canceled"));
            var outcome = receiver.Complete(body);
            string? error = outcome.Error, destination = outcome.CommittedPath;
            if (outcome.Ok && t.Commit is not null)
            {
                try { destination = t.Commit(outcome.CommittedPath!); }
                catch (Exception ex) { error = ex.Message; }
            }
            if (!outcome.Ok || error is not null)
            {
                Abort(t, FileTransferState.Failed, error, discard: false);
                return (EnvelopeKind.FileError, new Notice(body.TransferId, error));
            }
            t.Receiver = null;
            Set(t, FileTransferState.Completed, receiver.TotalBytes, destination: destination);
            return (EnvelopeKind.FileAck, new FileAckBody
            {
                TransferId = body.TransferId,
                BytesReceived = receiver.TotalBytes,
                Completed = true,
                CommittedFileName = Path.GetFileName(outcome.CommittedPath),
            });
        }
    }

    /// <summary>The sender cancelled: drop the partial file. No reply.</summary>
    private (EnvelopeKind, object)? OnCancel(PairedPeer peer, Notice? notice)
    {
        if (notice is not null && _transfers.TryGetValue(notice.TransferId, out var t) && t.Progress.PeerDeviceId == peer.DeviceId)
            Abort(t, FileTransferState.Canceled, notice.Detail, discard: true);
        return null;
    }

    /// <summary>
    /// Serves a pull: a synced-root file through <see cref="SyncedRootPathResolver"/>, anything
    /// else by the shared-folder policy, asking the approver when the policy says so. On success
    /// the file is offered back to the peer in the background under the request's id and a
    /// FileAccept is answered; otherwise a FileReject with the reason.
    /// </summary>
    private async Task<(EnvelopeKind, object)> OnPullRequestAsync(PairedPeer peer, FilePullRequestBody request, CancellationToken ct)
    {
        (EnvelopeKind, object) Reject(FileRejectReason reason) => (EnvelopeKind.FileReject,
            new FileRejectBody { TransferId = request.RequestId, CorrelationId = request.RequestId, Reason = reason });
        string? path;
        var kind = "pull";
        if (!string.IsNullOrWhiteSpace(request.SyncRootId))
        {
            path = SyncedRootPathResolver?.Invoke(peer, request);
            if (path is null) return Reject(FileRejectReason.NotFound);
            kind = "synced-root-pull";
        }
        else
        {
            var judged = await AuthorizeAsync(peer, request.AbsolutePath, ct).ConfigureAwait(false);
            if (judged.Reason is { } reason) return Reject(reason);
            path = judged.Path;
        }
        if (new FileInfo(path).Length > FileTransferProtocol.MaxFileBytes) return Reject(FileRejectReason.TooLarge);
        StartSend(peer.DeviceId, path, kind, null, null, null, null, null, ct, transferId: request.RequestId);
        return (EnvelopeKind.FileAccept, new FileAcceptBody { TransferId = request.RequestId });
    }

    /// <summary>
    /// Applies the shared-folder policy to a file a peer asks for: the canonical path to serve,
    /// or the reason it is refused (missing, outside the shared folders and not approved).
    /// </summary>
    private async Task<(string Path, FileRejectReason? Reason)> AuthorizeAsync(PairedPeer peer, string requested, CancellationToken ct)
    {
        var decision = _sharedFolders.EvaluateFileRequest(requested, peer.TrustedForFileServe);
        var path = decision.CanonicalPath;
        if (decision.Access == SharedFolderPolicy.FileAccess.Deny) return (path, decision.Reason ?? FileRejectReason.PathDenied);
        if (!File.Exists(path)) return (path, FileRejectReason.NotFound);
        if (decision.Access == SharedFolderPolicy.FileAccess.AutoServe) return (path, null);
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timeout.CancelAfter(FileTransferProtocol.ApprovalTimeout);
        ServeApprovalDecision answer;
        try { answer = await _approver.RequestServeApprovalAsync(peer, path, new FileInfo(path).Length, timeout.Token).ConfigureAwait(false); }
        catch (OperationCanceledException) { answer = ServeApprovalDecision.Deny; }
        if (answer == ServeApprovalDecision.AlwaysAllow) _peers.SetTrustedForFileServe(peer.DeviceId, true);
        return (path, answer == ServeApprovalDecision.Deny ? FileRejectReason.Denied : null);
    }

    /// <summary>
    /// Lists the shared folders (blank path) or one folder, as the shared-folder policy allows.
    /// Entries inside a shared folder carry their swarm path.
    /// </summary>
    private DirListResponseBody OnDirList(PairedPeer peer, DirListRequestBody request)
    {
        DirListResponseBody Fail(string reason) => new()
        {
            RequestId = request.RequestId, Path = request.AbsolutePath, Reason = reason, Platform = LocalPlatform,
        };
        var decision = _sharedFolders.EvaluateDirRequest(request.AbsolutePath, peer.TrustedForFileServe);
        if (decision.Access == SharedFolderPolicy.DirAccess.Deny) return Fail((decision.Reason ?? FileRejectReason.PathDenied).ToString());
        try
        {
            if (decision.ListRoots)
                return new DirListResponseBody
                {
                    RequestId = request.RequestId, Ok = true, Platform = LocalPlatform,
                    Entries = _sharedFolders.NamedRoots().Select(r => Entry(new DirectoryInfo(r.Path), r.Name, r.Name)).ToList(),
                };
            var folder = new DirectoryInfo(decision.CanonicalPath);
            if (!folder.Exists) return Fail(nameof(FileRejectReason.NotFound));
            var swarm = _sharedFolders.ToSwarmPath(folder.FullName);
            return new DirListResponseBody
            {
                RequestId = request.RequestId, Ok = true, Path = folder.FullName, SwarmPath = swarm, Platform = LocalPlatform,
                Entries = folder.EnumerateFileSystemInfos()
                    .Select(e => Entry(e, e.Name, swarm is null ? null : SwarmPath.Combine(swarm, e.Name))).ToList(),
            };
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return Fail(ex.Message); }
    }

    private static DirEntry Entry(FileSystemInfo info, string name, string? swarmPath) => new()
    {
        Name = name,
        IsDirectory = info is DirectoryInfo,
        SizeBytes = info is FileInfo file && file.Exists ? file.Length : 0,
        ModifiedUtcMs = info.Exists ? info.LastWriteTimeUtc.ToUnixTimeMs() : 0,
        SwarmPath = swarmPath,
    };

    /// <summary>
    /// Copies the named files (each judged as a pull would be) into the Agent Handoff folder,
    /// under the handoff name when given, and reports each copy's path and SHA-256.
    /// </summary>
    private async Task<HandoffPrepareResponseBody> OnHandoffPrepareAsync(PairedPeer peer, HandoffPrepareRequestBody request, CancellationToken ct)
    {
        var folder = string.IsNullOrWhiteSpace(request.HandoffName)
            ? _agentHandoffFolder()
            : Path.Combine(_agentHandoffFolder(), SafeFileNames.Sanitize(request.HandoffName));
        var files = new List<HandoffPreparedFile>();
        foreach (var requested in request.AbsolutePaths)
        {
            var (path, reason) = await AuthorizeAsync(peer, requested, ct).ConfigureAwait(false);
            if (reason is not null)
            {
                files.Add(new HandoffPreparedFile { SourcePath = requested, Status = reason.Value.ToString() });
                continue;
            }
            try
            {
                Directory.CreateDirectory(folder);
                var destination = SafeFileNames.ResolveUnique(Path.Combine(folder, Path.GetFileName(path)));
                File.Copy(path, destination);
                using var stream = File.OpenRead(destination);
                files.Add(new HandoffPreparedFile
                {
                    SourcePath = requested, Ok = true, Status = "Copied", DestinationPath = destination,
                    SwarmPath = _sharedFolders.ToSwarmPath(destination), SizeBytes = stream.Length,
                    Sha256Hex = Convert.ToHexString(await SHA256.HashDataAsync(stream, ct).ConfigureAwait(false)),
                });
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                files.Add(new HandoffPreparedFile { SourcePath = requested, Status = ex.Message });
            }
        }
        return new HandoffPrepareResponseBody
        {
            RequestId = request.RequestId, Ok = files.All(f => f.Ok), Folder = folder,
            SwarmPath = _sharedFolders.ToSwarmPath(folder), Files = files,
        };
    }

    /// <summary>A sync list's file was deleted on the sender: delete the copy here. No reply.</summary>
    private (EnvelopeKind, object)? OnSyncDelete(SyncDeleteBody? body)
    {
        if (body is null || string.IsNullOrWhiteSpace(body.SyncListId) || string.IsNullOrWhiteSpace(body.SyncRelativePath)) return null;
        var path = Under(SyncListFolder(body.SyncListId, body.SyncListName), body.SyncRelativePath);
        try { File.Delete(path); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(ex, "Could not delete synced list file {Path}.", path);
        }
        return null;
    }

    // ---- bookkeeping ----

    private static string NewId() => Guid.NewGuid().ToString("N");

    private Transfer Track(string id, FileTransferDirection direction, string peerId, PairedPeer? peer, string fileName,
        long totalBytes, string? sourcePath, CancellationToken ct)
    {
        var now = DateTimeOffset.UtcNow;
        var t = new Transfer
        {
            Cts = CancellationTokenSource.CreateLinkedTokenSource(ct),
            Progress = new FileTransferProgress
            {
                TransferId = id,
                Direction = direction,
                PeerDeviceId = peerId,
                PeerDisplayName = peer?.DisplayName ?? peerId,
                FileName = fileName,
                TotalBytes = totalBytes,
                State = FileTransferState.Offered,
                StartedUtc = now,
                UpdatedUtc = now,
                SourcePath = sourcePath,
                RemoteDestinationFileName = direction == FileTransferDirection.Outgoing ? fileName : null,
            },
        };
        _transfers[id] = t;
        return t;
    }

    /// <summary>Replaces the snapshot of a transfer that has not finished; false once it has.</summary>
    private static bool Set(Transfer t, FileTransferState state, long? transferred = null, long? total = null, string? error = null,
        string? destination = null, string? remoteName = null, string? fileName = null)
    {
        lock (t)
        {
            var p = t.Progress;
            if (p.IsTerminal) return false;
            t.Progress = new FileTransferProgress
            {
                TransferId = p.TransferId,
                Direction = p.Direction,
                PeerDeviceId = p.PeerDeviceId,
                PeerDisplayName = p.PeerDisplayName,
                FileName = fileName ?? p.FileName,
                TotalBytes = total ?? p.TotalBytes,
                TransferredBytes = transferred ?? p.TransferredBytes,
                State = state,
                Error = error ?? p.Error,
                StartedUtc = p.StartedUtc,
                UpdatedUtc = DateTimeOffset.UtcNow,
                DestinationPath = destination ?? p.DestinationPath,
                SourcePath = p.SourcePath,
                RemoteDestinationFileName = remoteName ?? p.RemoteDestinationFileName,
            };
            return true;
        }
    }

    /// <summary>
    /// Ends an unfinished transfer: stops its background work and closes its receiver, deleting
    /// the partial file (<paramref name="discard"/>) or keeping it to resume from.
    /// </summary>
    private static bool Abort(Transfer? t, FileTransferState state, string? error, bool discard)
    {
        if (t is null) return false;
        lock (t)
        {
            if (!Set(t, state, error: error)) return false;
            t.Cts.Cancel();
            if (discard) t.Receiver?.Discard(); else t.Receiver?.Suspend();
            t.Receiver = null;
            return true;
        }
    }

    private CyriNixEnvelope Signed(PairedPeer peer, EnvelopeKind kind, object body)
    {
        var identity = _localIdentity();
        var envelope = new CyriNixEnvelope
        {
            Kind = kind,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = NewId(),
            SenderDeviceId = identity.DeviceId,
            SenderDisplayName = identity.DisplayName,
            Body = JsonSerializer.Serialize(body),
        };
        EnvelopeCodec.Sign(envelope, peer.SharedSecret);
        return envelope;
    }

    /// <summary>Sends a signed request to the peer's data port; the reply only if it comes from that peer with a valid MAC.</summary>
    private async Task<CyriNixEnvelope?> RequestAsync(PairedPeer? peer, EnvelopeKind kind, object body, TimeSpan timeout,
        CancellationToken ct, bool waitForReply = true)
    {
        if (peer is null || string.IsNullOrWhiteSpace(peer.LastKnownHost)) return null;
        try
        {
            var reply = await _client.SendAsync(peer.LastKnownHost, peer.LastKnownDataPort, Signed(peer, kind, body),
                waitForReply: waitForReply, timeout: timeout, ct: ct).ConfigureAwait(false);
            return reply is not null && reply.SenderDeviceId == peer.DeviceId && EnvelopeCodec.VerifyMac(reply, peer.SharedSecret) ? reply : null;
        }
        catch (Exception ex) when (ex is IOException or SocketException or TimeoutException)
        {
            _logger.LogDebug(ex, "{Kind} to {Peer} failed.", kind, peer.DisplayName);
            return null;
        }
    }

    private static T? Read<T>(CyriNixEnvelope env)
    {
        try { return JsonSerializer.Deserialize<T>(env.Body); }
        catch (JsonException) { return default; }
    }
}
