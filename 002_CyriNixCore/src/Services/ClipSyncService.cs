/*
 * Records each local clipboard capture, pushes it to every paired peer that has a known host, and
 * takes in clipboard, manifest, chunk and delete envelopes from those peers. Outbound items are
 * prepared once into JSON bodies: one inline body up to 256 KiB, otherwise a manifest plus 1 MiB
 * chunk bodies. Each body is then signed separately for every peer, on per-peer ordered queues or
 * by concurrent awaited sends. Inbound frames are checked in this order: kind, known sender, MAC,
 * nonce and route. Accepted items then go through IngestAsync, which stores them, may save a file,
 * may apply them to the OS clipboard and re-broadcasts them. Shared state covers seen nonces,
 * delete operation ids, recent local fingerprints and the latest applied item per origin, each
 * bounded or pruned.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Abstractions;
using CyriNix.Core.Clipboard;
using CyriNix.Core.FileTransfer;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;
using CyriNix.Core.Storage;

namespace CyriNix.Core.Services;

/// <summary>
/// Hooks the local <see cref="IClipboardMonitor"/> into the swarm: every locally captured item is
/// recorded and pushed to every paired peer (Inline for small payloads or Manifest+Chunk for large
/// ones), so a copy on this device can be pasted on the other devices shortly after. Also handles
/// inbound clipboard envelopes and applies them to the OS clipboard
/// when <see cref="AutoApplyRemoteToOsClipboard"/> is set.
/// </summary>
public sealed class ClipSyncService
{
    /// <summary>
    /// Per-attempt budget for an inline send to a reachable peer, and the connect budget for a
    /// delete batch; with three attempts and the 150 ms and 300 ms pauses, an unreachable peer
    /// costs at most about 9.45 s.
    /// </summary>
    private static readonly TimeSpan InlineSendTimeout = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Budget used whenever the reachability tracker calls a route dormant, for inline, delete and
    /// chunk sends alike, so a peer that already failed costs at most 1.5 s per send.
    /// </summary>
    private static readonly TimeSpan DormantInlineSendTimeout = TimeSpan.FromMilliseconds(1500);
    /// <summary>
    /// Connect budget for a manifest-and-chunk stream to a route that is not dormant; the stream as
    /// a whole gets a separate 60-second limit.
    /// </summary>
    private static readonly TimeSpan ChunkConnectTimeout = TimeSpan.FromSeconds(5);

    // Clipboard applies from the same origin must not move the OS clipboard backwards when
    // frames arrive out of order after a reconnect or parallel chunk path. Treat an older item as
    // stale only for a short window; manual paste of genuinely older history still works.
    private static readonly long SameOriginReorderWindowMs = (long)TimeSpan.FromSeconds(15).TotalMilliseconds;

    /// <summary>
    /// Source of local captures, and also the sink that remote items are written back to through
    /// SetClipboardAsync.
    /// </summary>
    private readonly IClipboardMonitor _monitor;
    private readonly ClipHistoryStore _history;
    private readonly PairedPeerStore _peers;
    private readonly LanClient _lanClient;
    private readonly ILogger<ClipSyncService> _logger;
    /// <summary>
    /// Called again for each operation rather than cached, so each send or delete uses the identity
    /// current at that moment; in the code shown, only Id and Name reach envelopes and items.
    /// </summary>
    private readonly Func<(string Id, string Name, string Address, int Port)> _localIdentity;
    private readonly ChunkAssembler _assembler;
    /// <summary>
    /// Optional. Every use is null-conditional, so without a tracker no route is ever dormant:
    /// sends always use the full timeouts and three inline attempts, and no online or offline marks
    /// are kept.
    /// </summary>
    private readonly PeerReachabilityTracker? _reachability;

    // Per-peer ordered outbox. The monitor raises every capture on one background loop, so
    // broadcasting with Task.Run let concurrent sends to the same peer interleave on its serial
    // receive pipe and could starve a user-visible text clip behind an in-flight image transfer.
    // One drain task per peer keeps frames flowing in queue order, so only one clip can ever
    // occupy a peer's pipeline at a time.
    private readonly ConcurrentDictionary<string, PeerSendQueue> _peerQueues =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Guards _latestAppliedByOrigin, which is a plain Dictionary and may be reached from several
    /// inbound handlers at once.
    /// </summary>
    private readonly object _originApplyLock = new();
    /// <summary>
    /// Keyed by origin device id, or "_unknown" when the item carries none; holds the newest item
    /// applied from that origin and the local tick at which it was applied.
    /// </summary>
    private readonly Dictionary<string, AppliedOriginState> _latestAppliedByOrigin = new(StringComparer.Ordinal);

    // Replay guard for clipboard frames. An attacker who can capture an envelope off the LAN
    // could resend it unchanged and still pass the MAC check. Track every nonce we accept and
    // drop duplicates. Bounded small: this is a chatter channel, not an audit log. Because the set
    // is bounded and starts empty, frames dated outside EnvelopeCodec.MaxAge are dropped too.
    private const int MaxNonces = 4096;
    /// <summary>
    /// Set of accepted nonces; the byte value is unused, and the dictionary serves only as an
    /// atomic membership test.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _recentNonces = new();
    /// <summary>
    /// Insertion order of the nonces above, so the oldest can be evicted once more than MaxNonces
    /// are held.
    /// </summary>
    private readonly ConcurrentQueue<string> _nonceOrder = new();

    // Delete envelopes have a fresh Nonce, but the fan-out may reach us twice (e.g. mesh
    // relay); remember a generated OperationId so handling stays idempotent.
    private const int MaxOpIds = 4096;
    /// <summary>
    /// Operation ids of deletes and clears already handled or started here; this covers both
    /// locally initiated operations and those received from peers.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _recentOpIds = new();
    /// <summary>
    /// Insertion order of the ids above, so the oldest is removed first when the MaxOpIds bound is
    /// passed.
    /// </summary>
    private readonly ConcurrentQueue<string> _opIdOrder = new();

    /// <summary>
    /// Content recently captured or published on this device. Without this guard a peer that sends
    /// the same content back shortly after is ingested again and broadcast back out. Keyed by
    /// content fingerprint with monotonic timestamp.
    /// </summary>
    private readonly ConcurrentDictionary<string, long> _recentLocalContent = new(StringComparer.Ordinal);

    /// <summary>How long a local copy stays eligible to suppress an incoming echo of it.</summary>
    public static readonly TimeSpan EchoWindow = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Optional destination for incoming <see cref="ClipboardKind.File"/> items (set to a <c>Received Files</c>
    /// folder by the host app). When set, every received file is saved to disk there immediately
    /// (with the same name the sender gave) in addition to landing in history, so the accompanying
    /// <see cref="FileDropSaved"/> event can hand the host the real file path. Null (the default)
    /// keeps the old behaviour: the file is only reconstructed as a clipboard item.
    /// </summary>
    public string? FileDropFolder { get; set; }

    /// <summary>
    /// Fired after an incoming <see cref="ClipboardKind.File"/> item has been written to disk under
    /// <see cref="FileDropFolder"/>: <c>(received item, absolute saved path)</c>. The host app can use this
    /// to show the file and hand the real saved path to the clipboard's native file-paste path.
    /// </summary>
    public event Action<ClipboardItem, string>? FileDropSaved;

    /// <summary>
    /// Raised at the end of IngestAsync for every remote item that is stored, whether or not it was
    /// applied to the OS clipboard.
    /// </summary>
    public event Action<ClipboardItem>? RemoteItemReceived;
    /// <summary>
    /// Raised once per removed id, for local deletes, local clears and remote deletes or clears
    /// alike.
    /// </summary>
    public event Action<string>? ItemDeleted;
    /// <summary>
    /// Raised after the per-id ItemDeleted events of a clear, whether the clear was local or
    /// remote.
    /// </summary>
    public event Action? HistoryCleared;
    /// <summary>
    /// Raised for the event-driven capture path only when Upsert reports true;
    /// PublishLocalItemAsync raises it unconditionally.
    /// </summary>
    public event Action<ClipboardItem>? LocalItemRecorded;

    /// <summary>
    /// Whether an incoming remote clip (text, image or file) is automatically written to the OS
    /// clipboard so it can be pasted immediately on this device.
    /// </summary>
    public bool AutoApplyRemoteToOsClipboard { get; set; } = true;

    /// <summary>
    /// Only stores dependencies. No capture reaches peers until Attach subscribes to the monitor,
    /// though inbound envelopes can be handled at any time.
    /// </summary>
    public ClipSyncService(
        IClipboardMonitor monitor,
        ClipHistoryStore history,
        PairedPeerStore peers,
        LanClient lanClient,
        ILogger<ClipSyncService> logger,
        Func<(string Id, string Name, string Address, int Port)> localIdentity,
        ChunkAssembler assembler,
        PeerReachabilityTracker? reachability = null)
    {
        _monitor = monitor;
        _history = history;
        _peers = peers;
        _lanClient = lanClient;
        _logger = logger;
        _localIdentity = localIdentity;
        _assembler = assembler;
        _reachability = reachability;
    }

    public void Attach()
    {
        // Each call adds another handler, so Attach must be paired with Detach; a second Attach
        // without one would record and broadcast every capture twice.
        _monitor.LocalClipboardChanged += OnLocalClipboardChanged;
    }

    public void Detach()
    {
        _monitor.LocalClipboardChanged -= OnLocalClipboardChanged;
    }

    /// <summary>
    /// Handler for monitor captures. Nothing is awaited here: recording happens synchronously and
    /// the sends are only queued. Any exception is logged, so it never propagates back into the
    /// monitor's event raise.
    /// </summary>
    private void OnLocalClipboardChanged(ClipboardItem item)
    {
        try
        {
            // Classify secret strings (API keys, tokens, private keys, …) once, here, so history,
            // the floating preview and the hover tooltip all flag the same way and never re-scan.
            var enriched = CyriNix.Core.Clipboard.ClipboardSignalAnalyzer.Enrich(item);
            // The fingerprint is remembered before anything is stored or sent, so an echo from a
            // fast peer is already recognised by the time it could arrive.
            RememberLocalContent(enriched);
            if (_history.Upsert(enriched))
            {
                LocalItemRecorded?.Invoke(enriched);
            }
            // A null exclusion, because the item was not received from anyone; TargetPeers still
            // skips the origin device, which is this device's id for a local capture.
            QueueBroadcast(enriched, excludeSenderDeviceId: null);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to record local clip item {Id}.", item.Id);
        }
    }

    /// <summary>
    /// Builds the prepared bodies once and shares them across all target peers. Each peer's closure
    /// signs its own envelopes when it runs, with CancellationToken.None, because the queued work
    /// outlives the caller.
    /// </summary>
    private void QueueBroadcast(ClipboardItem item, string? excludeSenderDeviceId)
    {
        // A null result means the item is over the 1 GiB cap; PrepareBroadcast has already logged
        // it, so nothing is queued.
        var prepared = PrepareBroadcast(item);
        if (prepared is null)
        {
            return;
        }

        // The identity is read once at enqueue time and captured by every closure, so queued sends
        // carry the sender name current when the clip was queued.
        var local = _localIdentity();
        var peers = TargetPeers(item.OriginDeviceId, excludeSenderDeviceId);
        foreach (var peer in peers)
        {
            var targetPeer = peer;
            // One queue per peer id, created on first use and never removed. Enqueue may drop
            // older pending work for that peer once 16 items wait.
            _peerQueues.GetOrAdd(targetPeer.DeviceId, _ => new PeerSendQueue()).Enqueue(async () =>
            {
                try
                {
                    await SendPreparedToPeerAsync(targetPeer, prepared, local, CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Queued clipboard poke failed for {Id} to {Peer}.", prepared.ItemId, targetPeer.DisplayName);
                }
            });
        }
    }

    /// <summary>
    /// An awaited alternative to the event path. It raises LocalItemRecorded whatever Upsert
    /// returns. It sends to all peers concurrently with the caller's token and bypasses the
    /// per-peer queues, so these sends can overlap queued ones to the same peer.
    /// </summary>
    public async Task PublishLocalItemAsync(ClipboardItem item, CancellationToken ct)
    {
        var enriched = CyriNix.Core.Clipboard.ClipboardSignalAnalyzer.Enrich(item);
        RememberLocalContent(enriched);
        _history.Upsert(enriched);
        LocalItemRecorded?.Invoke(enriched);
        await BroadcastAsync(enriched, excludeSenderDeviceId: null, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads a file off disk into a clipboard item and broadcasts it to every paired device.
    /// Honors the 1 GB pilot cap; throws if the file is too large. Used by both the explicit
    /// "Send File" UI action and the Ctrl+Alt+V hotkey path with a <c>FileDropList</c> on the system clipboard.
    /// </summary>
    public async Task PublishFileAsync(string path, CancellationToken ct)
    {
        // Checked up front so a missing path fails with FileNotFoundException naming the path
        // before any size check or read.
        if (!File.Exists(path))
        {
            throw new FileNotFoundException(path);
        }

        var info = new FileInfo(path);
        // The limit is 1024³ = 1,073,741,824 bytes. A file of exactly that size passes, matching
        // the greater-than test in PrepareBroadcast.
        if (info.Length > CyriNixProtocol.MaxAssembledBytes)
        {
            throw new InvalidOperationException($"File too large to sync ({info.Length} bytes; cap is {CyriNixProtocol.MaxAssembledBytes}).");
        }

        // The whole file is read into memory; a 900 MB file therefore holds 900 MB in Bytes, plus
        // its hash and base64 chunk copies during preparation.
        var bytes = await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false);
        var local = _localIdentity();
        // Id and CreatedAtMs are not set here, so they keep whatever ClipboardItem initialises
        // them to.
        var item = new ClipboardItem
        {
            OriginDeviceId = local.Id,
            OriginDeviceName = local.Name,
            Kind = ClipboardKind.File,
            Bytes = bytes,
            FileName = Path.GetFileName(path),
            Preview = $"{Path.GetFileName(path)} ({FormatSize(bytes.Length)})",
            SizeBytes = bytes.Length
        };
        // Routed through the same path as other local items, so the file is fingerprinted for echo
        // suppression and then chunked, since any file over 256 KiB exceeds the inline limit.
        await PublishLocalItemAsync(item, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes one clipboard item here immediately and asks every paired device to remove it too
    /// (direct to each peer's last-known host; peers re-fan the delete out along their own routes).
    /// </summary>
    public async Task DeleteItemAsync(string itemId, CancellationToken ct)
    {
        // A null or empty id is a silent no-op: nothing is deleted and no envelope is sent.
        if (string.IsNullOrEmpty(itemId))
        {
            return;
        }
        // The local removal and event happen before any network work, so the UI updates even when
        // every peer is unreachable.
        _history.Delete(itemId);
        ItemDeleted?.Invoke(itemId);

        var local = _localIdentity();
        var body = new ClipboardDeleteBody
        {
            ItemId = itemId,
            InitiatorDeviceId = local.Id,
            OperationId = Guid.NewGuid().ToString("N")
        };
        // The id is remembered before sending, so when a relaying peer fans the delete back here,
        // HandleDeleteAsync drops it as already processed.
        RememberOpId(body.OperationId);
        // Awaits one attempt per peer; failed peers are only marked offline and are not retried
        // later.
        await BroadcastDeleteAsync(body, local, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Batch form of <see cref="DeleteItemAsync"/>: delete fan-out over every paired peer runs
    /// concurrently instead of one-after-another. One delete envelope per item — peers process
    /// them in order and dedupe each OperationId.
    /// </summary>
    public async Task DeleteItemsAsync(IEnumerable<string> itemIds, CancellationToken ct)
    {
        // Blank ids are removed and duplicates collapsed with ordinal comparison; for example,
        // ["a", "", "a", "b"] becomes ["a", "b"].
        var ids = itemIds.Where(id => !string.IsNullOrEmpty(id)).Distinct(StringComparer.Ordinal).ToList();
        if (ids.Count == 0)
        {
            return;
        }
        // A single id takes the ordinary single-delete path, so the batch sending below runs only
        // for two or more ids.
        if (ids.Count == 1)
        {
            await DeleteItemAsync(ids[0], ct).ConfigureAwait(false);
            return;
        }

        // All local deletions and id registrations finish before any peer is contacted, matching
        // the single-delete order.
        var local = _localIdentity();
        var bodies = new List<ClipboardDeleteBody>(ids.Count);
        foreach (var id in ids)
        {
            _history.Delete(id);
            ItemDeleted?.Invoke(id);
            var body = new ClipboardDeleteBody
            {
                ItemId = id,
                InitiatorDeviceId = local.Id,
                OperationId = Guid.NewGuid().ToString("N")
            };
            RememberOpId(body.OperationId);
            bodies.Add(body);
        }

        // Unlike BroadcastDeleteAsync, this filters out the local id rather than an initiator id;
        // for a local batch the two are the same.
        var peers = _peers.All().Where(p => p.LastKnownHost is not null && p.DeviceId != local.Id).ToList();
        var payloads = bodies.Select(b => JsonSerializer.Serialize(b)).ToList();
        await Task.WhenAll(peers.Select(async peer =>
        {
            var envelopes = payloads.Select(json => SignEnvelope(peer, EnvelopeKind.ClipboardDelete, json, local)).ToList();
            // Dormant routes get the 1.5 s connect budget, others 3 s; the 15 s value passed next
            // is a separate limit for the whole batch.
            var connect = _reachability?.IsDormant(peer.DeviceId, peer.LastKnownHost!, peer.LastKnownDataPort) == true
                ? DormantInlineSendTimeout
                : InlineSendTimeout;
            // All delete envelopes for one peer go in one call, in id order, and the single result
            // decides the reachability mark for that peer.
            if (await _lanClient.TrySendManyOneWayAsync(
                    peer.LastKnownHost!,
                    peer.LastKnownDataPort,
                    envelopes,
                    connect,
                    TimeSpan.FromSeconds(15),
                    ct).ConfigureAwait(false))
            {
                _reachability?.MarkOnline(peer.DeviceId);
            }
            else
            {
                _reachability?.MarkOffline(peer.DeviceId, peer.LastKnownHost!, peer.LastKnownDataPort, "delete-batch-failed");
            }
        })).ConfigureAwait(false);
    }

    /// <summary>
    /// Ids of redundant duplicate items among the stored history the cleanup wizard may scan.
    /// </summary>
    public IReadOnlyList<string> FindDuplicateItemIds() =>
        ClipboardContent.FindRedundantDuplicates(_history.RecentMetadata(_history.MaxItems));

    /// <summary>
    /// Removes redundant duplicate items here and on all paired peers.
    /// <paramref name="confirmedIds"/> should be the ids the user reviewed in the wizard; when omitted,
    /// the current duplicate scan is used.
    /// </summary>
    public async Task<int> RemoveDuplicateItemsAsync(CancellationToken ct, IReadOnlyCollection<string>? confirmedIds = null)
    {
        // Without confirmed ids, a fresh duplicate scan is used, so items added after the wizard's
        // scan may also be removed.
        var redundant = confirmedIds ?? FindDuplicateItemIds();
        await DeleteItemsAsync(redundant, ct).ConfigureAwait(false);
        // This is the size of the collection passed in, counted before DeleteItemsAsync drops
        // blank or repeated ids, so it can exceed the number actually deleted.
        return redundant.Count;
    }

    /// <summary>
    /// Clears every unpinned clipboard item here and on all paired peers (pinned items survive).
    /// </summary>
    public async Task ClearAllAsync(CancellationToken ct)
    {
        // Pinned items are left in place. ItemDeleted fires only for the ids returned as removed,
        // and HistoryCleared fires even when that list is empty.
        var removed = _history.ClearAllUnpinned();
        foreach (var id in removed)
        {
            ItemDeleted?.Invoke(id);
        }
        HistoryCleared?.Invoke();

        var local = _localIdentity();
        // No ItemId is set; receivers test ClearAll first, so a missing id does not matter for
        // this body.
        var body = new ClipboardDeleteBody
        {
            ClearAll = true,
            InitiatorDeviceId = local.Id,
            OperationId = Guid.NewGuid().ToString("N")
        };
        RememberOpId(body.OperationId);
        await BroadcastDeleteAsync(body, local, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Shared by local deletes and by the relay step in HandleDeleteAsync. It skips the initiator
    /// and, when relaying, the device that delivered the delete. Each remaining peer gets one
    /// concurrent attempt, and the results are ignored.
    /// </summary>
    private async Task BroadcastDeleteAsync(
        ClipboardDeleteBody body,
        (string Id, string Name, string Address, int Port) local,
        CancellationToken ct,
        string? excludeSenderDeviceId = null)
    {
        // Serialised once; SendEnvelopeAsync signs it separately per peer.
        var json = JsonSerializer.Serialize(body);
        var peers = _peers.All()
            .Where(p => p.LastKnownHost is not null
                        && p.DeviceId != body.InitiatorDeviceId
                        && (excludeSenderDeviceId is null || p.DeviceId != excludeSenderDeviceId))
            .ToList();
        // Returns early so a device with no reachable peers does no signing at all.
        if (peers.Count == 0)
        {
            return;
        }
        await Task.WhenAll(peers.Select(peer => SendEnvelopeAsync(
            peer, EnvelopeKind.ClipboardDelete, json, local, ct))).ConfigureAwait(false);
    }

    /// <summary>
    /// Formats a byte count with 1024-based units for file previews. 512 gives "512 B", 1,536 gives
    /// "1.5 KB", 2,621,440 gives "2.5 MB" and 1,073,741,824 gives "1.00 GB". The decimal separator
    /// follows the current culture.
    /// </summary>
    private static string FormatSize(long bytes)
    {
        const int k = 1024;
        const int m = k * 1024;
        const long g = m * 1024L;
        return bytes switch
        {
            < k => $"{bytes} B",
            < m => $"{bytes / (double)k:F1} KB",
            < g => $"{bytes / (double)m:F1} MB",
            _ => $"{bytes / (double)g:F2} GB"
        };
    }

    // Paired peers we are currently able to reach on the LAN (we have a last-known host for
    // them), excluding the origin device and (for inbound fan-out) the device the clip came from.
    private List<PairedPeer> TargetPeers(string? originDeviceId, string? excludeSenderDeviceId)
        => _peers.All()
            .Where(p => p.LastKnownHost is not null
                        && p.DeviceId != originDeviceId
                        && (excludeSenderDeviceId is null || p.DeviceId != excludeSenderDeviceId))
            .ToList();

    // Sizes the wire payload and, past the inline threshold, builds the Manifest/Chunk envelope
    // bodies. Pure function of the item — the envelopes are assembled and delivered per peer so
    // nothing peer-specific escapes into the buffers. Returns null when the item is unsendable.
    private PreparedBroadcast? PrepareBroadcast(ClipboardItem item)
    {
        // Compares against the same 1,073,741,824-byte cap as PublishFileAsync, but uses the
        // item's reported SizeBytes rather than the measured payload.
        if (item.SizeBytes > CyriNixProtocol.MaxAssembledBytes)
        {
            _logger.LogWarning("Item {Id} too large to sync ({Size} > {Cap}).",
                item.Id, item.SizeBytes, CyriNixProtocol.MaxAssembledBytes);
            return null;
        }

        // The inline-or-chunked choice also rests on SizeBytes: up to 262,144 bytes, the whole
        // item, including its Text or Bytes, is serialised into one ClipboardItem body.
        if (item.SizeBytes <= 256 * 1024)
        {
            return PreparedBroadcast.Inline(item.Id, JsonSerializer.Serialize(item));
        }

        // Only the content field that matters for the kind is chunked; other item fields reach the
        // receiver through the manifest instead.
        var payloadBytes = PayloadBytesFor(item);
        if (payloadBytes.Length == 0)
        {
            // Defensive: an empty payload just gets sent inline (no chunked transfer needed).
            return PreparedBroadcast.Inline(item.Id, JsonSerializer.Serialize(item));
        }

        // Uppercase hex SHA-256 of the whole payload, carried in the manifest so the reassembled
        // bytes can be checked against it.
        var sha = Convert.ToHexString(SHA256.HashData(payloadBytes));
        const int ChunkBytes = CyriNixProtocol.ChunkPayloadBytes;
        // For example, a 2.5 MiB payload of 2,621,440 bytes gives ceil(2.5) = 3 chunks; at the 1
        // GiB cap this is at most 1,024 chunks, so i * ChunkBytes fits in an int.
        var chunks = (int)Math.Ceiling(payloadBytes.Length / (double)ChunkBytes);

        var manifest = new ClipboardManifestBody
        {
            ItemId = item.Id,
            OriginDeviceId = item.OriginDeviceId,
            OriginDeviceName = item.OriginDeviceName,
            Kind = item.Kind,
            CreatedAtMs = item.CreatedAtMs,
            Preview = item.Preview,
            TotalBytes = payloadBytes.Length,
            TotalChunks = chunks,
            Sha256Hex = sha,
            FileNames = item.FileName is null ? null : new[] { item.FileName }
        };
        var manifestJson = JsonSerializer.Serialize(manifest);

        var chunkJsons = new string[chunks];
        for (var i = 0; i < chunks; i++)
        {
            var offset = i * ChunkBytes;
            // Only the last chunk can be short; in the 2.5 MiB example, chunk 2 starts at
            // 2,097,152 and takes the remaining 524,288 bytes.
            var len = Math.Min(ChunkBytes, payloadBytes.Length - offset);
            var slice = payloadBytes.AsSpan(offset, len);
            // Base64 enlarges each full chunk from 1,048,576 bytes to 1,398,104 characters, before
            // JSON and envelope overhead are added.
            var b64 = Convert.ToBase64String(slice);
            var chunkBody = new ClipboardChunkBody
            {
                ItemId = item.Id,
                Index = i,
                DataBase64 = b64
            };
            chunkJsons[i] = JsonSerializer.Serialize(chunkBody);
        }

        // PayloadBytes is kept only for logging the streamed size.
        return PreparedBroadcast.Chunked(item.Id, manifestJson, chunkJsons, payloadBytes.Length);
    }

    /// <summary>
    /// The awaited form of QueueBroadcast: same targeting and preparation, but all peers are sent
    /// to at once with the caller's token and no per-peer ordering.
    /// </summary>
    private async Task BroadcastAsync(ClipboardItem item, string? excludeSenderDeviceId, CancellationToken ct)
    {
        var prepared = PrepareBroadcast(item);
        if (prepared is null)
        {
            return;
        }

        var local = _localIdentity();
        var peers = TargetPeers(item.OriginDeviceId, excludeSenderDeviceId);
        // With no peers the item is still prepared (and hashed and chunked if large) before
        // returning, since preparation comes first.
        if (peers.Count == 0)
        {
            return;
        }

        await Task.WhenAll(peers.Select(peer =>
            SendPreparedToPeerAsync(peer, prepared, local, ct))).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends one prepared item to one peer. An inline body goes through the retrying
    /// SendInlineAsync. A chunked item is signed frame by frame and streamed once, and the result
    /// is only logged and marked, never returned.
    /// </summary>
    private async Task SendPreparedToPeerAsync(
        PairedPeer peer,
        PreparedBroadcast prepared,
        (string Id, string Name, string Address, int Port) local,
        CancellationToken ct)
    {
        // InlineBodyJson is non-null exactly for items built by PreparedBroadcast.Inline, and
        // ChunkJsons for those built by Chunked, so the null-forgiving accesses below hold.
        if (prepared.InlineBodyJson is not null)
        {
            await SendInlineAsync(peer, prepared.InlineBodyJson, local, prepared.ItemId, ct).ConfigureAwait(false);
            return;
        }

        // The manifest is placed first, so the receiver's assembler registers the item before any
        // chunk for it arrives.
        var frames = new List<CyriNixEnvelope>(1 + prepared.ChunkJsons!.Length)
        {
            SignEnvelope(peer, EnvelopeKind.ClipboardManifest, prepared.ManifestJson!, local)
        };
        foreach (var chunkBody in prepared.ChunkJsons)
        {
            // Every chunk frame gets its own nonce when it is signed, so a receiver's replay guard
            // never rejects one chunk as a repeat of another.
            frames.Add(SignEnvelope(peer, EnvelopeKind.ClipboardChunk, chunkBody, local));
        }

        // Reachable routes get the full chunk connect budget. Dormant routes fail fast instead
        // of soaking every queued send for 5 s of doomed connects.
        var connect = _reachability?.IsDormant(peer.DeviceId, peer.LastKnownHost!, peer.LastKnownDataPort) == true
            ? DormantInlineSendTimeout
            : ChunkConnectTimeout;

        try
        {
            // The whole stream counts as one attempt with a 60-second limit; a false result leaves
            // the item incomplete on the peer, and no retry is made.
            if (await _lanClient.TrySendManyOneWayAsync(
                    peer.LastKnownHost!,
                    peer.LastKnownDataPort,
                    frames,
                    connect,
                    TimeSpan.FromSeconds(60),
                    ct).ConfigureAwait(false))
            {
                _reachability?.MarkOnline(peer.DeviceId);
                _logger.LogDebug("Streamed chunked clip {Id} ({Chunks} chunks, {Bytes} bytes) to {Peer}.",
                    prepared.ItemId, prepared.ChunkJsons.Length, prepared.PayloadBytes, peer.DisplayName);
            }
            else
            {
                _reachability?.MarkOffline(peer.DeviceId, peer.LastKnownHost!, peer.LastKnownDataPort, "chunked-send-failed");
                _logger.LogDebug("Failed to stream chunked clip {Id} to {Peer}; aborted remaining frames.",
                    prepared.ItemId, peer.DisplayName);
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            _reachability?.MarkOffline(peer.DeviceId, peer.LastKnownHost!, peer.LastKnownDataPort, ex.Message);
            _logger.LogDebug(ex, "Failed to stream chunked clip {Id} to {Peer}.", prepared.ItemId, peer.DisplayName);
        }
    }

    // What actually rides the chunked wire, per kind: the UTF-8 text string, the PNG bytes, or the
    // original file's raw content.
    private static byte[] PayloadBytesFor(ClipboardItem item) => item.Kind switch
    {
        ClipboardKind.Text or ClipboardKind.Html => Encoding.UTF8.GetBytes(item.Text ?? string.Empty),
        ClipboardKind.ImagePng => item.Bytes ?? Array.Empty<byte>(),
        // File content goes verbatim — the receiver writes it under FileDropFolder (when set)
        // for OS-level copy/paste.
        ClipboardKind.File => item.Bytes ?? Array.Empty<byte>(),
        _ => item.Bytes ?? Array.Empty<byte>()
    };

    // Signs one envelope for a specific peer. Each peer gets its own envelope (own nonce + MAC),
    // so a frame can never be replayed or lifted between peers.
    private static CyriNixEnvelope SignEnvelope(
        PairedPeer peer,
        EnvelopeKind kind,
        string bodyJson,
        (string Id, string Name, string Address, int Port) local)
    {
        // Every field is filled in before Sign is called. TimestampMs records signing time, not
        // capture time, and the nonce is a fresh GUID in 32-hex-digit form.
        var envelope = new CyriNixEnvelope
        {
            Kind = kind,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = local.Id,
            SenderDisplayName = local.Name,
            Body = bodyJson
        };
        // The MAC is keyed with this peer's own shared secret, so the same body signed for two
        // peers yields different envelopes.
        EnvelopeCodec.Sign(envelope, peer.SharedSecret);
        return envelope;
    }

    // Retried send for small (inline) payloads. These are the ones a user sees missing between
    // paired devices, and a blip used to lose them permanently. Chunked payloads keep a
    // single-shot send.
    private async Task SendInlineAsync(
        PairedPeer peer,
        string bodyJson,
        (string Id, string Name, string Address, int Port) local,
        string itemId,
        CancellationToken ct)
    {
        // Signed once, outside the loop, so every retry carries the same nonce; if an earlier
        // attempt landed without being confirmed, the receiver's nonce guard drops the later copy,
        // and the item is not ingested twice.
        var envelope = SignEnvelope(peer, EnvelopeKind.ClipboardItem, bodyJson, local);

        // A dormant route is one we already struggled with — keep its attempts cheap, so it
        // cannot tax every clip with stepped delays and repeated connect timeouts when one
        // attempt already says "refused".
        var dormant = _reachability?.IsDormant(peer.DeviceId, peer.LastKnownHost!, peer.LastKnownDataPort) == true;
        var timeout = dormant ? DormantInlineSendTimeout : InlineSendTimeout;
        // A route that is not dormant gets 3 attempts with pauses of 150 ms and then 300 ms; a
        // dormant one gets a single 1.5 s attempt and no pause.
        var maxAttempts = dormant ? 1 : 3;
        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                if (await _lanClient.TrySendOneWayAsync(peer.LastKnownHost!, peer.LastKnownDataPort, envelope, timeout, ct).ConfigureAwait(false))
                {
                    _reachability?.MarkOnline(peer.DeviceId);
                    _logger.LogDebug("Sent inline clip {Id} to {Peer} on attempt {Attempt}.", itemId, peer.DisplayName, attempt);
                    break;
                }

                // A false result on an attempt that is not the last, with the caller's token still
                // live, leads to a pause and a retry; Task.Delay throws if the token is cancelled
                // during the pause.
                if (attempt < maxAttempts && !ct.IsCancellationRequested)
                {
                    _logger.LogDebug("Clipboard poke attempt {Attempt} did not reach {Peer} for {Id}; retrying.", attempt, peer.DisplayName, itemId);
                    await Task.Delay(TimeSpan.FromMilliseconds(150 * attempt), ct).ConfigureAwait(false);
                    continue;
                }

                // Reached only on the last attempt, or once cancellation is requested, after a
                // false result; the peer is marked offline with a fixed reason.
                _reachability?.MarkOffline(peer.DeviceId, peer.LastKnownHost!, peer.LastKnownDataPort, "clipboard-poke-unreachable");
                _logger.LogDebug("Peer {Peer} did not accept clip {Id} after {Attempts} attempt(s).", peer.DisplayName, itemId, attempt);
                break;
            }
            catch (Exception ex) when (attempt < maxAttempts && !ct.IsCancellationRequested)
            {
                _logger.LogDebug(ex, "Clipboard send attempt {Attempt} failed for {Id} to {Peer}; retrying.", attempt, itemId, peer.DisplayName);
                await Task.Delay(TimeSpan.FromMilliseconds(150 * attempt), ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _reachability?.MarkOffline(peer.DeviceId, peer.LastKnownHost!, peer.LastKnownDataPort, ex.Message);
                _logger.LogWarning(ex, "Failed to send clip {Id} to {Peer} after {Attempts} attempts.", itemId, peer.DisplayName, attempt);
                break;
            }
        }
    }

    // One best-effort attempt for auxiliary envelopes (deletes).
    private async Task<bool> SendEnvelopeAsync(
        PairedPeer peer,
        EnvelopeKind kind,
        string bodyJson,
        (string Id, string Name, string Address, int Port) local,
        CancellationToken ct)
    {
        // A single attempt, returning whether the peer took the frame. Chunk-kind envelopes get 60
        // s; others get 1.5 s or 3 s depending on dormancy.
        var envelope = SignEnvelope(peer, kind, bodyJson, local);
        try
        {
            var dormant = _reachability?.IsDormant(peer.DeviceId, peer.LastKnownHost!, peer.LastKnownDataPort) == true;
            var timeout = kind == EnvelopeKind.ClipboardChunk
                ? TimeSpan.FromSeconds(60)
                : dormant ? DormantInlineSendTimeout : InlineSendTimeout;
            var sent = await _lanClient.TrySendOneWayAsync(peer.LastKnownHost!, peer.LastKnownDataPort, envelope, timeout, ct).ConfigureAwait(false);
            if (sent)
            {
                _reachability?.MarkOnline(peer.DeviceId);
            }
            else
            {
                _reachability?.MarkOffline(peer.DeviceId, peer.LastKnownHost!, peer.LastKnownDataPort, $"{kind}-unreachable");
            }
            return sent;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            _reachability?.MarkOffline(peer.DeviceId, peer.LastKnownHost!, peer.LastKnownDataPort, ex.Message);
            _logger.LogDebug(ex, "Failed to send {Kind} to {Peer}.", kind, peer.DisplayName);
            return false;
        }
    }

    /// <summary>
    /// Entry point for inbound frames. The checks run in a fixed order: kind, known sender, MAC,
    /// nonce and route refresh. The nonce is stored only after the MAC passes, so frames that fail
    /// verification never take up or evict entries in the nonce table.
    /// </summary>
    public async Task HandleEnvelopeAsync(CyriNixEnvelope envelope, IPEndPoint remote, CancellationToken ct)
    {
        // Other envelope kinds are returned without logging, so other services can share the same
        // inbound stream.
        if (envelope.Kind != EnvelopeKind.ClipboardItem
            && envelope.Kind != EnvelopeKind.ClipboardManifest
            && envelope.Kind != EnvelopeKind.ClipboardChunk
            && envelope.Kind != EnvelopeKind.ClipboardDelete)
        {
            return;
        }

        // The sender id in the envelope is used to look up the shared secret; an unknown id cannot
        // be verified at all, so the frame is dropped first.
        var peer = _peers.Get(envelope.SenderDeviceId);
        if (peer is null)
        {
            _logger.LogWarning("Dropping {Kind} from unknown sender {Sender}.", envelope.Kind, envelope.SenderDeviceId);
            return;
        }

        if (!EnvelopeCodec.VerifyMac(envelope, peer.SharedSecret))
        {
            _logger.LogWarning("Dropping {Kind} from {Sender}: HMAC mismatch.", envelope.Kind, envelope.SenderDeviceId);
            return;
        }

        // A frame dated outside EnvelopeCodec.MaxAge, or a repeated or empty nonce, ends handling
        // here, before routes or reachability are updated.
        if (!EnvelopeCodec.IsFresh(envelope) || !RememberNonce(envelope.Nonce))
        {
            _logger.LogDebug("Dropping replay envelope {Nonce} from {Sender}.", envelope.Nonce, envelope.SenderDeviceId);
            return;
        }

        // Records the address the frame actually came from as the peer's route; when this returns
        // false, the frame is dropped and the peer is not marked online.
        if (!_peers.RefreshExistingRoute(
            peer.DeviceId,
            peer.SharedSecret,
            remote.Address.ToString(),
            DateTimeOffset.UtcNow))
        {
            return;
        }

        // A valid frame is the strongest reachability signal there is — a peer that dropped off
        // heals the instant it reappears, without waiting for its next presence announcement.
        _reachability?.MarkOnline(peer.DeviceId);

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

    /// <summary>
    /// Applies a remote delete or clear at most once per OperationId, then relays it along this
    /// device's own routes. The relay step runs even when nothing was removed here.
    /// </summary>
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
        if (body is null)
        {
            return;
        }

        // An empty OperationId is refused by RememberOpId, so such a delete is dropped; it is
        // neither applied nor relayed.
        if (!RememberOpId(body.OperationId))
        {
            _logger.LogDebug("Dropping already-processed delete op {Op} from {Sender}.", body.OperationId, envelope.SenderDeviceId);
            return;
        }

        // ClearAll takes precedence, so a body that sets both ClearAll and ItemId clears
        // everything unpinned and ignores the id.
        if (body.ClearAll)
        {
            var cleared = _history.ClearAllUnpinned();
            foreach (var removedId in cleared)
            {
                ItemDeleted?.Invoke(removedId);
            }
            HistoryCleared?.Invoke();
            _logger.LogInformation("Cleared {Count} items via remote ClearAll from {Sender}.", cleared.Count, envelope.SenderDeviceId);
        }
        else if (!string.IsNullOrEmpty(body.ItemId))
        {
            // Remote deletes keep items pinned on this device, unlike a local DeleteItemAsync,
            // which calls Delete.
            if (_history.DeleteIfUnpinned(body.ItemId))
            {
                ItemDeleted?.Invoke(body.ItemId);
                _logger.LogDebug("Deleted {Id} via remote delete from {Sender}.", body.ItemId, envelope.SenderDeviceId);
            }
            else
            {
                _logger.LogDebug("Kept {Id} on remote delete from {Sender}: pinned here or already gone.", body.ItemId, envelope.SenderDeviceId);
            }
        }

        // Mesh: a peer behind a central relay may have no direct route to the next one in the
        // chain, so re-fan out along our own routes. The chain stops where a node's
        // dedup hits or a route is unknown.
        var local = _localIdentity();
        // BroadcastDeleteAsync also skips body.InitiatorDeviceId, so the relay never sends back to
        // the initiator or to the device that delivered the delete.
        await BroadcastDeleteAsync(body, local, ct, excludeSenderDeviceId: envelope.SenderDeviceId).ConfigureAwait(false);
    }

    /// <summary>
    /// The whole item arrived in one frame; after deserialising, it takes the same IngestAsync path
    /// as an assembled chunked item.
    /// </summary>
    private async Task HandleInlineItemAsync(CyriNixEnvelope envelope, CancellationToken ct)
    {
        ClipboardItem? item;
        try
        {
            item = JsonSerializer.Deserialize<ClipboardItem>(envelope.Body);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Malformed clip body from {Sender}.", envelope.SenderDeviceId);
            return;
        }

        if (item is null)
        {
            return;
        }

        await IngestAsync(item, envelope.SenderDeviceId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Registers a chunked transfer with the assembler; nothing reaches history until the last
    /// chunk completes the item in HandleChunkAsync.
    /// </summary>
    private void HandleManifest(CyriNixEnvelope envelope)
    {
        ClipboardManifestBody? manifest;
        try
        {
            manifest = JsonSerializer.Deserialize<ClipboardManifestBody>(envelope.Body);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Malformed manifest from {Sender}.", envelope.SenderDeviceId);
            return;
        }

        if (manifest is null)
        {
            return;
        }

        // If we already have this item (e.g. duplicate retransmission), skip assembly.
        if (_history.Contains(manifest.ItemId))
        {
            return;
        }

        // A false result is only logged; later chunks for that item are still passed to
        // AcceptChunk, which decides what to do with them.
        if (!_assembler.RegisterManifest(manifest, envelope.SenderDeviceId, envelope.SenderDisplayName))
        {
            _logger.LogWarning("Refused manifest {Id} from {Sender}.", manifest.ItemId, envelope.SenderDeviceId);
        }
    }

    private async Task HandleChunkAsync(CyriNixEnvelope envelope, CancellationToken ct)
    {
        ClipboardChunkBody? chunk;
        try
        {
            chunk = JsonSerializer.Deserialize<ClipboardChunkBody>(envelope.Body);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Malformed chunk from {Sender}.", envelope.SenderDeviceId);
            return;
        }

        if (chunk is null)
        {
            return;
        }

        // A null result is taken to mean the item is not yet complete, so nothing happens; a
        // non-null item is the finished transfer.
        var item = _assembler.AcceptChunk(chunk);
        if (item is null)
        {
            return;
        }

        // The sender of the completing chunk is the one excluded from the re-broadcast.
        await IngestAsync(item, envelope.SenderDeviceId, ct).ConfigureAwait(false);
    }

    // Shared tail for both inline and assembled chunked-file arrivals: dedupe, persist, optionally
    // tee a received file to the configured drop folder (so the user gets a real file on disk under
    // Received Files, named exactly like the original), auto-apply to OS clipboard, notify the UI,
    // then re-broadcast to the rest of the mesh so peers we don't share a wire with still see it.
    private async Task IngestAsync(ClipboardItem item, string receivedFromDeviceId, CancellationToken ct)
    {
        // Checked again here, because the same item can arrive both inline and chunked, or along
        // two relay paths.
        if (_history.Contains(item.Id))
        {
            return;
        }

        // Enriched before the echo check, so the fingerprint is taken from the same enriched form
        // that RememberLocalContent stored.
        var enriched = CyriNix.Core.Clipboard.ClipboardSignalAnalyzer.Enrich(item);

        // An echo is dropped before storage, so it is neither applied nor relayed; this breaks the
        // loop of copy, send, receive and re-send.
        if (IsEchoOfRecentLocalCopy(enriched))
        {
            _logger.LogDebug(
                "Ignoring {Id} from {Origin}: it repeats a local copy made moments ago.",
                enriched.Id,
                enriched.OriginDeviceName);
            return;
        }

        // An item this device deleted earlier is refused, so a relay delivered late cannot bring
        // it back into history.
        if (_history.IsTombstoned(enriched.Id))
        {
            _logger.LogDebug("Ignoring tombstoned item {Id} from {Origin}.", enriched.Id, enriched.OriginDeviceName);
            return;
        }

        if (enriched.Kind == ClipboardKind.File)
        {
            var bytes = enriched.Bytes;
            // Files are written to disk only when a drop folder is set and the payload is not
            // empty; otherwise they are stored only in history.
            if (bytes is not null && bytes.Length > 0 && FileDropFolder is not null)
            {
                try
                {
                    Directory.CreateDirectory(FileDropFolder);
                    // The sender's name is sanitised first; with no name, the fallback
                    // "cyrinix-<id>.bin" is used.
                    var safeName = SafeFileNames.Sanitize(enriched.FileName ?? $"cyrinix-{enriched.Id}.bin");
                    // ResolveUnique is applied so that an existing file in the folder is not
                    // overwritten by a second file of the same name.
                    var savedPath = SafeFileNames.ResolveUnique(Path.Combine(FileDropFolder, safeName));
                    // A write failure is logged but does not stop ingestion: the item is still
                    // stored, applied and relayed, and FileDropSaved is not raised.
                    await File.WriteAllBytesAsync(savedPath, enriched.Bytes!, ct).ConfigureAwait(false);
                    FileDropSaved?.Invoke(enriched, savedPath);
                    _logger.LogInformation("Saved incoming file {Name} ({Size} bytes) to {Path}.",
                        safeName, enriched.Bytes!.Length, savedPath);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to materialize incoming file {Name}.", enriched.FileName);
                }
            }
        }

        // Stored before the clipboard is applied, so history already holds the item when the OS
        // reports the clipboard change.
        _history.Upsert(enriched);

        // The stale-order check runs only when auto-apply is on, so the per-origin record is not
        // updated while auto-apply is off.
        if (AutoApplyRemoteToOsClipboard && ShouldApplyRemoteClipboardItem(enriched))
        {
            try
            {
                // suppressLocalEcho is passed as true for remote writes, so the monitor is told this
                // write came from here; a failed write is logged and ingestion goes on.
                await _monitor.SetClipboardAsync(enriched, suppressLocalEcho: true, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to apply remote clip {Id} to OS clipboard.", enriched.Id);
            }
        }

        RemoteItemReceived?.Invoke(enriched);

        // Tail re-broadcast: peers we know but didn't hear this from may still need a copy. We
        // skip whoever delivered it to us so wire bytes don't ring back. This is fire-and-forget
        // via QueueBroadcast (best-effort, queued per peer).
        QueueBroadcast(enriched, receivedFromDeviceId);
    }

    // Same-origin frames can still gain enough fragments to apply after a newer item finished on
    // marginal Wi-Fi. Never write that stale body over a newer OS clipboard while the newer one is
    // inside the reorder window; prevents paste flicker like (12:11 → 12:09 → 12:11).
    private bool ShouldApplyRemoteClipboardItem(ClipboardItem item)
    {
        // Items with no origin id all share the "_unknown" key and are ordered against one
        // another.
        var origin = string.IsNullOrEmpty(item.OriginDeviceId)
            ? "_unknown"
            : item.OriginDeviceId;
        // TickCount64 is monotonic, so changing the wall clock cannot stretch or shrink the
        // 15-second window; CreatedAtMs is compared only with other items from the same origin.
        var now = Environment.TickCount64;
        lock (_originApplyLock)
        {
            // Example: the latest applied item from an origin has CreatedAtMs 1000 and was applied
            // at tick T. An item with CreatedAtMs 900 arriving at T+4000 is skipped; at T+20000 it
            // is applied. An equal CreatedAtMs is always applied.
            if (_latestAppliedByOrigin.TryGetValue(origin, out var latest)
                && item.CreatedAtMs < latest.CreatedAtMs
                && unchecked(now - latest.ReceivedTickMs) < SameOriginReorderWindowMs)
            {
                _logger.LogDebug(
                    "Keeping newer remote clipboard content from {Origin}; skipped stale item created at {CreatedAtMs} (< {Latest}).",
                    origin,
                    item.CreatedAtMs,
                    latest.CreatedAtMs);
                return false;
            }

            // An older item accepted after the window has passed replaces the record, so from then
            // on the comparison is made against that older CreatedAtMs.
            _latestAppliedByOrigin[origin] = new AppliedOriginState(item.CreatedAtMs, now);
            return true;
        }
    }

    /// <summary>
    /// Stamps the item's fingerprint with the current tick and removes entries older than the echo
    /// window. Pruning happens only on local captures, so the map holds about the last 15 seconds
    /// of local copies.
    /// </summary>
    private void RememberLocalContent(ClipboardItem item)
    {
        var now = Environment.TickCount64;
        _recentLocalContent[ClipboardContent.Fingerprint(item)] = now;
        var cutoff = now - (long)EchoWindow.TotalMilliseconds;
        // ConcurrentDictionary allows removal while it is being enumerated, so pruning during the
        // loop does not throw.
        foreach (var kv in _recentLocalContent)
        {
            if (kv.Value < cutoff)
            {
                _recentLocalContent.TryRemove(kv.Key, out _);
            }
        }
    }

    /// <summary>
    /// The test includes its limit: a copy exactly 15,000 ms old still counts as an echo. A stale
    /// entry left unpruned fails the time test and is not treated as an echo.
    /// </summary>
    private bool IsEchoOfRecentLocalCopy(ClipboardItem item)
    {
        var fingerprint = ClipboardContent.Fingerprint(item);
        return _recentLocalContent.TryGetValue(fingerprint, out var at)
            && unchecked(Environment.TickCount64 - at) <= (long)EchoWindow.TotalMilliseconds;
    }

    // Returns true if the nonce is new (and is now remembered), false if it's a replay.
    // Lock-free across interleaved readers; bounded eviction keeps memory flat across long sessions.
    private bool RememberNonce(string nonce)
    {
        // A frame without a nonce is treated as a replay and dropped, so every accepted frame must
        // carry one.
        if (string.IsNullOrEmpty(nonce))
        {
            return false;
        }

        // TryAdd is atomic, so if two copies of the same frame race in, exactly one is accepted.
        if (!_recentNonces.TryAdd(nonce, 0))
        {
            return false;
        }

        _nonceOrder.Enqueue(nonce);
        // Only the latest 4,096 nonces are remembered; when the 4,097th arrives, the oldest is
        // removed from both the queue and the set.
        while (_nonceOrder.Count > MaxNonces && _nonceOrder.TryDequeue(out var evicted))
        {
            _recentNonces.TryRemove(evicted, out _);
        }

        return true;
    }

    /// <summary>
    /// Same scheme as RememberNonce, applied to delete operation ids: true means new and now
    /// remembered, false means empty or already seen.
    /// </summary>
    private bool RememberOpId(string opId)
    {
        if (string.IsNullOrEmpty(opId))
        {
            return false;
        }

        if (!_recentOpIds.TryAdd(opId, 0))
        {
            return false;
        }

        _opIdOrder.Enqueue(opId);
        while (_opIdOrder.Count > MaxOpIds && _opIdOrder.TryDequeue(out var evicted))
        {
            _recentOpIds.TryRemove(evicted, out _);
        }

        return true;
    }

    // A fully prepared outbound clip: either the inline JSON body, or the manifest + chunk JSON
    // bodies. Holds wire-ready content only — no peer identity, no envelope — so the same prepared
    // object fans out to every target peer with a fresh per-peer signature.
    private sealed record PreparedBroadcast(
        string ItemId,
        string? InlineBodyJson,
        string? ManifestJson,
        string[]? ChunkJsons,
        int PayloadBytes)
    {
        /// <summary>
        /// PayloadBytes is 0 for inline items; it is used only in the chunked log line.
        /// </summary>
        public static PreparedBroadcast Inline(string itemId, string bodyJson)
            => new(itemId, bodyJson, null, null, 0);

        /// <summary>
        /// ChunkJsons must be in index order, because SendPreparedToPeerAsync sends them in array
        /// order right after the manifest.
        /// </summary>
        public static PreparedBroadcast Chunked(string itemId, string manifestJson, string[] chunkJsons, int payloadBytes)
            => new(itemId, null, manifestJson, chunkJsons, payloadBytes);
    }

    // FIFO send queue that drains on a single background task. Frames reach the peer in enqueue
    // order and never overlap. The backlog is capped to the freshest frames: a burst of captures
    // replaces stale queued work instead of accumulating it.
    private sealed class PeerSendQueue
    {
        /// <summary>
        /// The cap counts only waiting work; the item in flight has already been dequeued. So a
        /// 17th pending send drops the oldest waiting one, and that peer never receives it.
        /// </summary>
        private const int MaxQueued = 16;
        private readonly object _gate = new();
        private readonly Queue<Func<Task>> _pending = new();
        private bool _draining;

        public void Enqueue(Func<Task> work)
        {
            // The draining flag is tested and set under the same lock that DrainAsync clears it
            // under, so exactly one drain loop runs per queue and no work is left waiting with no
            // loop running.
            bool startDrain;
            lock (_gate)
            {
                while (_pending.Count >= MaxQueued)
                {
                    _pending.Dequeue(); // drop oldest queued frames; the newest capture wins
                }
                _pending.Enqueue(work);
                startDrain = !_draining;
                if (startDrain)
                {
                    _draining = true;
                }
            }

            if (startDrain)
            {
                // Not awaited. DrainAsync runs on the enqueuing thread until the first real await
                // inside the work, so a send starts on the caller's thread.
                _ = DrainAsync();
            }
        }

        private async Task DrainAsync()
        {
            while (true)
            {
                Func<Task> work;
                lock (_gate)
                {
                    // The flag is cleared inside the lock while the queue is seen empty, so a
                    // concurrent Enqueue either finds pending work here or starts a new drain
                    // itself.
                    if (_pending.Count == 0)
                    {
                        _draining = false;
                        return;
                    }
                    work = _pending.Dequeue();
                }

                try
                {
                    // Work items are awaited one at a time, which is what keeps one peer's frames
                    // from overlapping.
                    await work().ConfigureAwait(false);
                }
                catch
                {
                    // Best effort: the per-peer work logs its own failures; one bad item must not
                    // stop the frames queued behind it.
                }
            }
        }
    }

    /// <summary>
    /// CreatedAtMs comes from the item, so it follows its origin's clock; ReceivedTickMs is the
    /// local monotonic tick at apply time, and only it is compared with the reorder window.
    /// </summary>
    private sealed record AppliedOriginState(long CreatedAtMs, long ReceivedTickMs);
}
