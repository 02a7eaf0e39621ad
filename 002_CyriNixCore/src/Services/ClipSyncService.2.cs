using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using CyriNix.Core.Abstractions;
using CyriNix.Core.Clipboard;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;
using CyriNix.Core.Storage;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Services;

/// <summary>
/// Ties the clipboard, history, peer store, chunked-stream assembler, and
/// LAN client together. When we copy locally we put it in history and
/// send it to every other paired peer — small items go inline, large
/// ones use the Manifest + Chunk path.
/// </summary>
public sealed class ClipSyncService
{
    private readonly IClipboardMonitor _monitor;
    private readonly ClipHistoryStore _history;
    private readonly PairedPeerStore _peers;
    private readonly LanClient _lanClient;
    private readonly ILogger<ClipSyncService> _logger;
    private readonly Func<(string devicedId, string deviceName, string hostAddress, int dataPort)> _localIdentity;
    private readonly ChunkAssembler _assembler;

    // Largest item (in bytes) that is ever synced to peers.
    private const int MaxSyncBytes = 1024 * 1024 * 1024;

    // One broadcast set at a time - explicit sends must not race clipboard events, or the
    // same board state can be hashed/sent by two tasks at once.
    private readonly object _outboundQueueLock = new();
    private Task _outboundQueueTail = Task.CompletedTask;

    // Replay guard for inbound envelopes. Without this, a captured envelope
    // could be re-sent later and applied again.
    // We keep a bounded FIFO of recently-seen nonces; multiple receivers can be
    // active, so the lookup uses a ConcurrentDictionary for safe parallel reads.
    private readonly ConcurrentDictionary<string, byte> _recentNonces = new();
    private readonly ConcurrentQueue<string> _nonceOrder = new();
    private readonly ConcurrentDictionary<string, byte> _recentOpIds = new();
    private readonly ConcurrentQueue<string> _opIdOrder = new();

    // Serialises apply-to-OS-clipboard so two near-simultaneous remote copies
    // can't leave the OS holding an older item while history shows a newer one.
    // We gate on creation time instead of only on the order the clips arrived
    // over the wire — see IsNewestRemoteClipboardItem.
    private long _latestAppliedRemoteCreatedAtMs;

    // Content fingerprints of recent local copies. When an inbound clip's
    // fingerprint matches a local copy made within EchoWindow, it is an echo of
    // our own publication coming back from another device and is ignored.
    public static readonly TimeSpan EchoWindow = TimeSpan.FromSeconds(15);
    private readonly ConcurrentDictionary<string, long> _recentLocalContent = new(StringComparer.Ordinal);

    public ClipSyncService(
        IClipboardMonitor monitor,
        ClipHistoryStore history,
        PairedPeerStore peers,
        LanClient lanClient,
        ILogger<ClipSyncService> logger,
        Func<(string devicedId, string deviceName, string hostAddress, int dataPort)> localIdentity,
        ChunkAssembler assembler)
    {
        _monitor = monitor;
        _history = history;
        _peers = peers;
        _lanClient = lanClient;
        _logger = logger;
        _localIdentity = localIdentity;
        _assembler = assembler;
    }

    /// <summary>Optional folder where incoming <see cref="ClipboardKind.File"/> items are materialized on disk (UI sets Downloads/CyriNix).</summary>
    public string? FileDropFolder { get; set; }

    /// <summary>Fired when an inbound file payload has been written to disk (full path in the second argument).</summary>
    public event Action<ClipboardItem, string>? FileDropSaved;

    /// <summary>
    /// True = apply remote copies to the OS clipboard (mesh mode). False = phone-only: keep remote clips in CyriNix
    /// history until the user copies them (Mac becomes a clip store, not an extension of every device’s clipboard).
    /// </summary>
    public bool AutoApplyRemoteToOsClipboard { get; set; } = true;

    // Raised when a remote clip has been added to history.
    public event Action<ClipboardItem>? RemoteItemReceived;

    // Raised when a clip is deleted (locally or remotely) so subscribers can
    // drop any per-item transient state.
    public event Action<string>? ItemDeleted;

    // Raised when the whole history is cleared so the UI can refresh itself
    // without having to enumerate every item id (which we already discarded).
    public event Action? HistoryCleared;

    /// <summary>Fired after a local OS clip is recorded in history (UI: update scan rail).</summary>
    public event Action<ClipboardItem>? LocalItemRecorded;

    /// <summary>
    /// Start listening to the clipboard monitor: every local copy is stored
    /// locally and broadcast to every paired peer that isn't the originator.
    /// </summary>
    public void Attach()
    {
        _monitor.LocalClipboardChanged += OnLocalClipboardChanged;
    }

    public void Detach() => _monitor.LocalClipboardChanged -= OnLocalClipboardChanged;

    private void OnLocalClipboardChanged(ClipboardItem item)
    {
        try
        {
            var preparedItem = ClipboardSignalAnalyzer.Enrich(item);
            RememberLocalContent(preparedItem);
            if (_history.Upsert(preparedItem))
            {
                LocalItemRecorded?.Invoke(preparedItem);
            }
            // Fire-and-forget per-copy fan-out. Errors are logged inside; we
            // deliberately don't await here so the OS clipboard hook never
            // blocks on network I/O.
            QueueBroadcast(preparedItem);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to record local clip item {Id}.", item.Id);
        }
    }

    private void QueueBroadcast(ClipboardItem item)
    {
        lock (_outboundQueueLock)
        {
            _outboundQueueTail = BroadcastAfterAsync(_outboundQueueTail, item);
        }
    }

    private async Task BroadcastAfterAsync(Task previous, ClipboardItem item)
    {
        try
        {
            await previous.ConfigureAwait(false);
            await BroadcastAsync(item, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Queued clipboard broadcast failed for {Id}.", item.Id);
        }
    }

    /// <summary>
    /// Public API for the UI: put an item on the clipboard as if the user
    /// had copied it. Used when the user picks something from history.
    /// </summary>
    public async Task PublishLocalItemAsync(ClipboardItem item, CancellationToken ct)
    {
        var preparedItem = ClipboardSignalAnalyzer.Enrich(item);
        RememberLocalContent(preparedItem);
        _history.Upsert(preparedItem);
        LocalItemRecorded?.Invoke(preparedItem);
        Task previous;
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (_outboundQueueLock)
        {
            previous = _outboundQueueTail;
            _outboundQueueTail = done.Task;
        }
        try
        {
            await previous.ConfigureAwait(false);
            await BroadcastAsync(preparedItem, ct).ConfigureAwait(false);
        }
        finally
        {
            done.TrySetResult();
        }
    }

    /// <summary>Flat sync: send a raw file as a File clip and record it in local history.</summary>
    public async Task PublishFileAsync(string path, CancellationToken ct)
    {
        if (!File.Exists(path)) throw new FileNotFoundException(path);
        var info = new FileInfo(path);
        if (info.Length > MaxSyncBytes) throw new InvalidOperationException(
            $"File too large to sync ({info.Length} bytes; cap is {MaxSyncBytes}).");

        var bytes = await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false);
        var local = _localIdentity();

        var item = new ClipboardItem
        {
            OriginDeviceId = local.devicedId,
            OriginDeviceName = local.deviceName,
            Kind = ClipboardKind.File,
            Bytes = bytes,
            FileName = Path.GetFileName(path),
            Preview = Path.GetFileName(path) + " (" + FormatSize((long)bytes.Length) + ")",
            SizeBytes = bytes.Length,
        };
        await PublishLocalItemAsync(item, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Remove an item locally and propagate the delete to all paired peers.
    /// </summary>
    public async Task DeleteItemAsync(string itemId, CancellationToken ct)
    {
        if (string.IsNullOrEmpty(itemId)) return;
        _history.Delete(itemId);
        ItemDeleted?.Invoke(itemId);
        var local = _localIdentity();
        var body = new ClipboardDeleteBody
        {
            ItemId = itemId,
            InitiatorDeviceId = local.devicedId,
            OperationId = Guid.NewGuid().ToString("N"),
        };
        RememberOpId(body.OperationId);
        await BroadcastDeleteAsync(body, local, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Batch-delete: deletes every given item locally and sends one delete envelope per
    /// item to each peer. Peers apply each itemId with the existing tombstone/pin rules
    /// so remote pins still win.
    /// </summary>
    public async Task DeleteItemsAsync(IEnumerable<string> itemIds, CancellationToken ct)
    {
        var unique = itemIds
            .Where(id => !string.IsNullOrEmpty(id))
            .Distinct(StringComparer.Ordinal)
            .ToList();
        if (unique.Count == 0) return;
        if (unique.Count == 1)
        {
            await DeleteItemAsync(unique[0], ct).ConfigureAwait(false);
            return;
        }

        var local = _localIdentity();
        var bodies = new List<ClipboardDeleteBody>(unique.Count);
        foreach (var id in unique)
        {
            _history.Delete(id);
            ItemDeleted?.Invoke(id);
            var body = new ClipboardDeleteBody
            {
                ItemId = id,
                InitiatorDeviceId = local.devicedId,
                OperationId = Guid.NewGuid().ToString("N"),
            };
            RememberOpId(body.OperationId);
            bodies.Add(body);
        }

        var peers = _peers.All()
            .Where(p => p.LastKnownHost is not null && p.DeviceId != local.devicedId)
            .ToList();
        var payloads = bodies.Select(b => JsonSerializer.Serialize(b)).ToList();
        await Task.WhenAll(peers.Select(async peer =>
        {
            foreach (var json in payloads)
            {
                ct.ThrowIfCancellationRequested();
                await SendEnvelopeAsync(peer, EnvelopeKind.ClipboardDelete, json, local, ct)
                    .ConfigureAwait(false);
            }
        })).ConfigureAwait(false);
    }

    /// <summary>
    /// Scan the current timeline (bounded by <see cref="ClipHistoryStore.MaxItems"/>) for
    /// redundant duplicates without deleting. Used by the UI for a confirm-before-delete step.
    /// </summary>
    public IReadOnlyList<string> FindDuplicateItemIds() =>
        ClipboardContent.FindRedundantDuplicates(_history.RecentMetadata(_history.MaxItems));

    /// <summary>
    /// Remove redundant duplicates from clipboard history. Pass <paramref name="confirmedIds"/>
    /// exactly as returned by <see cref="FindDuplicateItemIds"/> after a user confirms;
    /// when null, re-scans before deleting.
    /// </summary>
    public async Task<int> RemoveDuplicateItemsAsync(
        CancellationToken ct,
        IReadOnlyCollection<string>? confirmedIds = null)
    {
        var redundant = confirmedIds ?? FindDuplicateItemIds();
        await DeleteItemsAsync(redundant, ct).ConfigureAwait(false);
        return redundant.Count;
    }

    /// <summary>
    /// Wipe every non-pinned entry and tell every paired peer to do the same.
    /// </summary>
    public async Task ClearAllAsync(CancellationToken ct)
    {
        foreach (var id in _history.ClearAllUnpinned())
        {
            ItemDeleted?.Invoke(id);
        }
        HistoryCleared?.Invoke();
        var local = _localIdentity();
        var body = new ClipboardDeleteBody
        {
            ClearAll = true,
            InitiatorDeviceId = local.devicedId,
            OperationId = Guid.NewGuid().ToString("N"),
        };
        RememberOpId(body.OperationId);
        await BroadcastDeleteAsync(body, local, ct).ConfigureAwait(false);
    }

    private async Task BroadcastDeleteAsync(ClipboardDeleteBody body,
        (string devicedId, string deviceName, string hostAddress, int dataPort) local,
        CancellationToken ct)
    {
        var json = JsonSerializer.Serialize(body);
        var peers = _peers.All()
            .Where(p => p.LastKnownHost is not null && p.DeviceId != body.InitiatorDeviceId)
            .ToList();

        // Send to every addressable peer regardless of who originated the item;
        // the authoritative store is decentralised, so a delete propagates to
        // anyone that ever stored the clip.
        foreach (var peer in peers)
        {
            await SendEnvelopeAsync(peer, EnvelopeKind.ClipboardDelete, json, local, ct).ConfigureAwait(false);
        }
    }

    private static string FormatSize(long bytes)
    {
        if (bytes < 1024) return $"{bytes} B";
        if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} KB";
        if (bytes < 1024L * 1024 * 1024) return $"{bytes / (1024.0 * 1024):F1} MB";
        return $"{bytes / (1024.0 * 1024 * 1024):F2} GB";
    }

    private async Task BroadcastAsync(ClipboardItem item, CancellationToken ct)
    {
        // Small payloads go inline as a single clipboard envelope. Larger ones
        // (up to MaxSyncBytes) are sent as a manifest followed by chunk envelopes.
        const int InlineStreamThreshold = 256 * 1024;

        if (item.SizeBytes > MaxSyncBytes)
        {
            _logger.LogWarning("Item {Id} too large to sync ({Size} > {Cap}).",
                item.Id, item.SizeBytes, MaxSyncBytes);
            return;
        }

        var local = _localIdentity();
        var peers = _peers.All()
            .Where(p => p.LastKnownHost is not null && p.DeviceId != item.OriginDeviceId)
            .ToList();
        if (peers.Count == 0) return;

        if (item.SizeBytes <= InlineStreamThreshold)
        {
            var bodyJson = JsonSerializer.Serialize(item);
            foreach (var peer in peers)
                await SendInlineAsync(peer, bodyJson, local, item.Id, ct).ConfigureAwait(false);
            return;
        }

        var payload = PayloadBytesFor(item);
        if (payload.Length == 0)
        {
            // No payload to chunk — fall through to inline path so the item still shows up.
            var bodyJson = JsonSerializer.Serialize(item);
            foreach (var peer in peers)
                await SendInlineAsync(peer, bodyJson, local, item.Id, ct).ConfigureAwait(false);
            return;
        }

        var sha = Convert.ToHexString(SHA256.HashData(payload));
        var chunkSize = 1024 * 1024;
        var totalChunks = (int)Math.Ceiling(payload.Length / (double)chunkSize);
        var manifest = new ClipboardManifestBody
        {
            ItemId = item.Id,
            OriginDeviceId = item.OriginDeviceId,
            OriginDeviceName = item.OriginDeviceName,
            Kind = item.Kind,
            CreatedAtMs = item.CreatedAtMs,
            Preview = item.Preview,
            TotalBytes = payload.Length,
            TotalChunks = totalChunks,
            Sha256Hex = sha,
            FileNames = item.FileName is null ? null : new[] { item.FileName },
        };
        var manifestJson = JsonSerializer.Serialize(manifest);

        // Peers are served one after another: manifest first, then every chunk in order.
        foreach (var peer in peers)
        {
            try
            {
                await SendEnvelopeAsync(peer, EnvelopeKind.ClipboardManifest, manifestJson, local, ct).ConfigureAwait(false);
                for (var i = 0; i < totalChunks; i++)
                {
                    var offset = i * chunkSize;
                    var len = Math.Min(chunkSize, payload.Length - offset);
                    var slice = new byte[len];
                    Buffer.BlockCopy(payload, offset, slice, 0, len);
                    var chunk = new ClipboardChunkBody
                    {
                        ItemId = item.Id,
                        Index = i,
                        DataBase64 = Convert.ToBase64String(slice),
                    };
                    await SendEnvelopeAsync(peer, EnvelopeKind.ClipboardChunk,
                        JsonSerializer.Serialize(chunk), local, ct).ConfigureAwait(false);
                }
                _logger.LogDebug("Streamed chunked clip {Id} ({Chunks} chunks, {Bytes} bytes) to {Peer}.",
                    item.Id, totalChunks, payload.Length, peer.DisplayName);
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                _logger.LogWarning(ex, "Stopped streaming chunked clip {Id} to {Peer}.", item.Id, peer.DisplayName);
            }
        }
    }

    private static byte[] PayloadBytesFor(ClipboardItem item)
    {
        return item.Kind switch
        {
            ClipboardKind.Text or ClipboardKind.Html => System.Text.Encoding.UTF8.GetBytes(item.Text ?? string.Empty),
            ClipboardKind.ImagePng or ClipboardKind.File => item.Bytes ?? Array.Empty<byte>(),
            _ => item.Bytes ?? Array.Empty<byte>(),
        };
    }

    private async Task SendInlineAsync(PairedPeer peer, string bodyJson,
        (string devicedId, string deviceName, string hostAddress, int dataPort) local,
        string itemId, CancellationToken ct)
    {
        var envelope = new CyriNixEnvelope
        {
            Kind = EnvelopeKind.ClipboardItem,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = local.devicedId,
            SenderDisplayName = local.deviceName,
            Body = bodyJson,
        };
        EnvelopeCodec.Sign(envelope, peer.SharedSecret);

        const int maxAttempts = 3;
        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                // Per-send timeout so a half-open socket on a peer that's mid-sleep can't
                // hang this send forever.
                await _lanClient.SendAsync(peer.LastKnownHost!, peer.LastKnownDataPort, envelope,
                    useTcp: false, timeout: TimeSpan.FromSeconds(10), ct).ConfigureAwait(false);
                _logger.LogDebug("Sent inline clip {Id} to {Peer} on attempt {Attempt}.",
                    itemId, peer.DisplayName, attempt);
                break;
            }
            catch (Exception ex) when (attempt < maxAttempts && !ct.IsCancellationRequested)
            {
                _logger.LogDebug(ex,
                    "Clipboard send attempt {Attempt} failed for {Id} to {Peer}; retrying.",
                    attempt, itemId, peer.DisplayName);
                await Task.Delay(TimeSpan.FromMilliseconds(150 * attempt), ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "Failed to send clip {Id} to {Peer} after {Attempts} attempts.",
                    itemId, peer.DisplayName, attempt);
                break;
            }
        }
    }

    private async Task SendEnvelopeAsync(PairedPeer peer, EnvelopeKind kind, string bodyJson,
        (string devicedId, string deviceName, string hostAddress, int dataPort) local, CancellationToken ct)
    {
        var env = new CyriNixEnvelope
        {
            Kind = kind,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = local.devicedId,
            SenderDisplayName = local.deviceName,
            Body = bodyJson,
        };
        EnvelopeCodec.Sign(env, peer.SharedSecret);
        try
        {
            var timeout = kind == EnvelopeKind.ClipboardChunk ? TimeSpan.FromSeconds(60) : TimeSpan.FromSeconds(15);
            await _lanClient.SendAsync(peer.LastKnownHost!, peer.LastKnownDataPort, env, useTcp: kind == EnvelopeKind.ClipboardChunk, timeout, ct)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Failed to send {Kind} to {Peer}.", kind, peer.DisplayName);
            if (kind == EnvelopeKind.ClipboardManifest || kind == EnvelopeKind.ClipboardChunk) throw;
        }
    }

    /// <summary>Routes inbound clipboard envelopes coming off the LAN.</summary>
    public async Task HandleEnvelopeAsync(CyriNixEnvelope envelope, System.Net.IPEndPoint remote, CancellationToken ct)
    {
        if (envelope.Kind != EnvelopeKind.ClipboardItem
            && envelope.Kind != EnvelopeKind.ClipboardManifest
            && envelope.Kind != EnvelopeKind.ClipboardChunk
            && envelope.Kind != EnvelopeKind.ClipboardDelete)
            return;

        var peer = _peers.Get(envelope.SenderDeviceId);
        if (peer is null)
        {
            _logger.LogWarning("Dropping {Kind} from unknown sender {Sender}.", envelope.Kind, envelope.SenderDeviceId);
            return;
        }
        if (!EnvelopeCodec.VerifyMac(envelope, peer.SharedSecret))
        {
            // Loud by default: if this fires for a peer that's clearly sending
            // valid traffic, the two ends have drifted apart on whatever
            // canonical form is HMAC'd (or pairing state) and the cause needs
            // surfacing rather than silently retrying forever.
            _logger.LogWarning("Dropping {Kind} from {Sender}: HMAC mismatch.", envelope.Kind, envelope.SenderDeviceId);
            return;
        }

        if (!RememberNonce(envelope.Nonce))
        {
            _logger.LogDebug("Dropping replay envelope {Nonce} from {Sender}.", envelope.Nonce, envelope.SenderDeviceId);
            return;
        }

        // Refresh only an endpoint already carried by an accepted authenticated
        // envelope. Never register or renew from clipboard payload data.
        if (!_peers.RefreshExistingRoute(
                peer.DeviceId,
                peer.SharedSecret,
                remote.Address.ToString(),
                lastSeenUtc: DateTimeOffset.UtcNow))
            return;

        switch (envelope.Kind)
        {
            case EnvelopeKind.ClipboardItem:
                await HandleInlineItemAsync(envelope, ct).ConfigureAwait(false);
                break;
            case EnvelopeKind.ClipboardManifest:
                HandleManifest(envelope);
                break;
            case EnvelopeKind.ClipboardChunk:
                await HandleChunkAsync(envelope, ct).ConfigureAwait(false);
                break;
            case EnvelopeKind.ClipboardDelete:
                await HandleDeleteAsync(envelope, ct).ConfigureAwait(false);
                break;
        }
    }

    private async Task HandleDeleteAsync(CyriNixEnvelope envelope, CancellationToken ct)
    {
        ClipboardDeleteBody? body;
        try
        {
            body = JsonSerializer.Deserialize<ClipboardDeleteBody>(envelope.Body);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Malformed delete body from {Sender}.", envelope.SenderDeviceId);
            return;
        }
        if (body is null) return;

        // Suppress re-broadcast storms: each delete (single or clear-all) carries a fresh op-id,
        // so the first one we apply also gets relayed; subsequent copies of the same logical
        // op (which can arrive from a different peer who happened to already learn about it)
        // are dropped immediately.
        if (!RememberOpId(body.OperationId))
        {
            _logger.LogDebug("Dropping already-processed delete op {Op} from {Sender}.",
                body.OperationId, envelope.SenderDeviceId);
            return;
        }

        if (body.ClearAll)
        {
            var cleared = _history.ClearAllUnpinned();
            foreach (var id in cleared)
            {
                ItemDeleted?.Invoke(id);
            }
            HistoryCleared?.Invoke();
            _logger.LogInformation("Cleared {Count} items via remote ClearAll from {Sender}.",
                cleared.Count, envelope.SenderDeviceId);
        }
        else if (!string.IsNullOrEmpty(body.ItemId))
        {
            // Honor a local pin: the user can keep a favourite around on this peer
            // even after the originator deleted it.
            if (_history.DeleteIfUnpinned(body.ItemId))
            {
                ItemDeleted?.Invoke(body.ItemId);
                _logger.LogDebug("Deleted {Id} via remote delete from {Sender}.",
                    body.ItemId, envelope.SenderDeviceId);
            }
            else
            {
                _logger.LogDebug("Kept {Id} on remote delete from {Sender}: pinned here or already gone.",
                    body.ItemId, envelope.SenderDeviceId);
            }
        }

        // Relay the original op so the whole mesh converges, stopping on echo.
        var local = _localIdentity();
        await BroadcastDeleteAsync(body, local, ct).ConfigureAwait(false);
    }

    private async Task HandleInlineItemAsync(CyriNixEnvelope envelope, CancellationToken ct)
    {
        ClipboardItem? item;
        try { item = JsonSerializer.Deserialize<ClipboardItem>(envelope.Body); }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Malformed clip body from {Sender}.", envelope.SenderDeviceId);
            return;
        }
        if (item is null) return;
        await IngestAsync(item, ct).ConfigureAwait(false);
    }

    private void HandleManifest(CyriNixEnvelope envelope)
    {
        ClipboardManifestBody? manifest;
        try { manifest = JsonSerializer.Deserialize<ClipboardManifestBody>(envelope.Body); }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Malformed manifest from {Sender}.", envelope.SenderDeviceId);
            return;
        }
        if (manifest is null) return;

        // If the item is already in history, skip the stream.
        if (_history.Contains(manifest.ItemId)) return;

        if (!_assembler.RegisterManifest(manifest, envelope.SenderDeviceId, envelope.SenderDisplayName))
        {
            _logger.LogWarning("Refused manifest {Id} from {Sender}.", manifest.ItemId, envelope.SenderDeviceId);
        }
    }

    private async Task HandleChunkAsync(CyriNixEnvelope envelope, CancellationToken ct)
    {
        ClipboardChunkBody? chunk;
        try { chunk = JsonSerializer.Deserialize<ClipboardChunkBody>(envelope.Body); }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Malformed chunk from {Sender}.", envelope.SenderDeviceId);
            return;
        }
        if (chunk is null) return;

        var assembled = _assembler.AcceptChunk(chunk);
        if (assembled is null) return;
        await IngestAsync(assembled, ct).ConfigureAwait(false);
    }

    private async Task IngestAsync(ClipboardItem item, CancellationToken ct)
    {
        if (_history.Contains(item.Id)) return;
        var hydratedItem = ClipboardSignalAnalyzer.Enrich(item);
        // Another device sent back content we copied locally moments ago under a
        // fresh id. Drop it instead of storing, relaying or applying it again.
        if (IsEchoOfRecentLocalCopy(hydratedItem))
        {
            _logger.LogDebug("Ignoring {Id} from {Origin}: it repeats a local copy made moments ago.",
                hydratedItem.Id, hydratedItem.OriginDeviceName);
            return;
        }

        if (_history.IsTombstoned(hydratedItem.Id))
        {
            _logger.LogDebug("Ignoring tombstoned item {Id} from {Origin}.", hydratedItem.Id, hydratedItem.OriginDeviceName);
            return;
        }

        // A flat-sync File arrives with its bytes — materialise it to the drop folder so the
        // original filename is preserved.
        if (hydratedItem.Kind == ClipboardKind.File
            && hydratedItem.Bytes is { Length: > 0 }
            && FileDropFolder is not null)
        {
            try
            {
                Directory.CreateDirectory(FileDropFolder);
                // FileName crossed the wire — never trust it as a path on disk.
                var safeName = FileTransfer.SafeFileNames.Sanitize(hydratedItem.FileName ?? $"cyrinix-{hydratedItem.Id}.bin");
                var savedPath = FileTransfer.SafeFileNames.ResolveUnique(
                    Path.Combine(FileDropFolder, safeName));
                await File.WriteAllBytesAsync(savedPath, hydratedItem.Bytes, ct).ConfigureAwait(false);
                FileDropSaved?.Invoke(hydratedItem, savedPath);
                _logger.LogInformation("Saved incoming file {Name} ({Size} bytes) to {Path}.",
                    safeName, hydratedItem.Bytes.Length, savedPath);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to materialize incoming file {Name}.", hydratedItem.FileName);
            }
        }

        _history.Upsert(hydratedItem);
        RemoteItemReceived?.Invoke(hydratedItem);

        // Relay to any other paired devices the item hasn't reached yet.
        try { await BroadcastAsync(hydratedItem, ct).ConfigureAwait(false); }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Mesh relay of {Id} to other peers failed.", hydratedItem.Id);
        }

        // Apply the remote clip to the OS clipboard so the user can paste it,
        // unless a newer remote clip has already been applied.
        if (AutoApplyRemoteToOsClipboard && IsNewestRemoteClipboardItem(hydratedItem.CreatedAtMs))
        {
            try
            {
                await _monitor.SetClipboardAsync(hydratedItem, true, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to apply remote clip {Id} to OS clipboard.", hydratedItem.Id);
            }
        }
    }

    /// <summary>
    /// Records <paramref name="createdAtMs"/> as the latest applied remote creation time
    /// and returns true, unless a remote clip created later has already been applied.
    /// Creation time, not arrival order, decides which clip ends up on the OS clipboard.
    /// </summary>
    private bool IsNewestRemoteClipboardItem(long createdAtMs)
    {
        while (true)
        {
            var latest = Interlocked.Read(ref _latestAppliedRemoteCreatedAtMs);
            if (createdAtMs < latest)
            {
                _logger.LogDebug("Keeping newer remote clipboard content; skipped stale item created at {CreatedAtMs}.", createdAtMs);
                return false;
            }

            if (Interlocked.CompareExchange(ref _latestAppliedRemoteCreatedAtMs, createdAtMs, latest) == latest)
            {
                return true;
            }
        }
    }

    private void RememberLocalContent(ClipboardItem item)
    {
        var now = Environment.TickCount64;
        _recentLocalContent[ClipboardContent.Fingerprint(item)] = now;

        // Keep the window from growing without bound over a long-running session.
        var cutoff = now - (long)EchoWindow.TotalMilliseconds;
        foreach (var pair in _recentLocalContent)
        {
            if (pair.Value < cutoff) _recentLocalContent.TryRemove(pair.Key, out _);
        }
    }

    private bool IsEchoOfRecentLocalCopy(ClipboardItem item)
    {
        if (!_recentLocalContent.TryGetValue(ClipboardContent.Fingerprint(item), out var stampedAt))
            return false;
        return Environment.TickCount64 - stampedAt <= (long)EchoWindow.TotalMilliseconds;
    }

    private bool RememberNonce(string nonce)
    {
        if (string.IsNullOrEmpty(nonce)) return false;
        if (!_recentNonces.TryAdd(nonce, 0)) return false;
        _nonceOrder.Enqueue(nonce);
        while (_nonceOrder.Count > MaxNonces && _nonceOrder.TryDequeue(out var old))
            _recentNonces.TryRemove(old, out _);
        return true;
    }

    /// <summary>
    /// Bounded FIFO of operation-ids seen recently (either via reception or
    /// local origination). Returns true if this is the first time we're seeing
    /// the op, false if it's an echo of something we've already processed —
    /// in that case the caller must NOT re-apply or re-broadcast it, otherwise
    /// the mesh would ping-pong forever.
    /// </summary>
    private bool RememberOpId(string opId)
    {
        if (string.IsNullOrEmpty(opId)) return false;
        if (!_recentOpIds.TryAdd(opId, 0)) return false;
        _opIdOrder.Enqueue(opId);
        while (_opIdOrder.Count > MaxOpIds && _opIdOrder.TryDequeue(out var old))
            _recentOpIds.TryRemove(old, out _);
        return true;
    }

    // Number of distinct envelope nonces remembered for replay detection.
    // Older nonces are forgotten in FIFO order.
    private const int MaxNonces = 4096;

    // Same FIFO window for delete op-ids. Deletes are far rarer than clipboard
    // events, so matching the nonce cap keeps memory predictable.
    private const int MaxOpIds = 4096;
}
