using System.Collections.Concurrent;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.Clipboard;

/// <summary>
/// Reassembles chunked clipboard transfers on the receiving device. The sending device streams a
/// <see cref="ClipboardManifestBody"/> first — item id, content kind, total byte size, chunk
/// count, and a SHA-256 of the assembled bytes so the receiver can integrity-check the result
/// before surfacing it on the clipboard. Each payload frame after the manifest carries one
/// base64-encoded chunk tagged with its index. The assembler buffers each chunk into the right
/// offset of the per-transfer preallocated byte[], and emits a <see cref="ClipboardItem"/> the
/// moment the last chunk lands. A per-transfer <c>DateTimeOffset.UtcNow</c> is touched at every chunk
/// so the periodic sweep can abandon transfers a sender dropped mid-stream. A global memory
/// budget caps the cumulative buffered bytes — when a new manifest would push past the budget,
/// the oldest stale transfers are evicted to make room.
/// </summary>
public sealed class ChunkAssembler
{
    // Defensive ceiling on the total memory we'll allocate for one transfer buffer. The host
    // already caps OUTBOUND items at MaxImagePngBytes, but a hostile peer can craft a manifest
    // claiming an arbitrarily huge totalBytes — without this, we'd allocate it before any chunk
    // arrives. 1 GiB is well above any legitimate clipboard payload (MaxFilePathBytes is
    // 1 GiB too, but in practice nobody streams a 1 GiB clipboard item anywhere).
    private const long MaxPerTransferBytes = CyriNixProtocol.MaxAssembledBytes;

    private readonly ILogger<ChunkAssembler> _logger;
    private readonly ConcurrentDictionary<string, PendingTransfer> _pending = new();
    private readonly object _budgetLock = new();
    private long _pendingBytes;

    /// <summary>
    /// Budget for the sum of in-flight transfer buffers (snapshot + file kinds). Default 512 MiB.
    /// Evaluated under <see cref="_budgetLock"/>.
    /// </summary>
    public long TotalMemoryBudgetBytes { get; set; } = 512L * 1024 * 1024;

    public ChunkAssembler(ILogger<ChunkAssembler> logger)
    {
        _logger = logger;
    }

    /// <summary>Track a new incoming transfer keyed off its item id.</summary>
    public bool RegisterManifest(ClipboardManifestBody manifest, string senderDeviceId, string senderDisplayName)
    {
        if (string.IsNullOrEmpty(manifest.ItemId) || manifest.TotalChunks <= 0) return false;
        if (manifest.TotalBytes < 0 || manifest.TotalBytes > MaxPerTransferBytes)
        {
            _logger.LogWarning("Refusing manifest {Id}: TotalBytes {Bytes} exceeds ceiling.",
                manifest.ItemId, manifest.TotalBytes);
            return false;
        }

        // Chunks are 1 MiB slices of the assembled bytes, so the byte total bounds the chunk count.
        const long chunkBytes = CyriNixProtocol.ChunkPayloadBytes;
        var maxChunks = Math.Max(1L, (manifest.TotalBytes + chunkBytes - 1) / chunkBytes);
        if (manifest.TotalChunks > maxChunks)
        {
            _logger.LogWarning("Refusing manifest {Id}: TotalChunks {Chunks} exceeds {Max} for {Bytes} bytes.",
                manifest.ItemId, manifest.TotalChunks, maxChunks, manifest.TotalBytes);
            return false;
        }

        lock (_budgetLock)
        {
            if (_pending.ContainsKey(manifest.ItemId)) return true;

            EnsureBudget(manifest.TotalBytes);
            if (Interlocked.Read(ref _pendingBytes) + manifest.TotalBytes > TotalMemoryBudgetBytes)
            {
                _logger.LogWarning("Refusing manifest {Id}: TotalBytes {Bytes} does not fit the memory budget.",
                    manifest.ItemId, manifest.TotalBytes);
                return false;
            }

            var entry = new PendingTransfer(manifest, senderDeviceId, senderDisplayName);
            if (!_pending.TryAdd(manifest.ItemId, entry))
            {
                return true;
            }

            Interlocked.Add(ref _pendingBytes, manifest.TotalBytes);
            return true;
        }
    }

    /// <summary>
    /// Stage one chunk. Returns a fully assembled item once the last chunk lands and the
    /// SHA-256 matches; otherwise returns null and the transfer stays buffered.
    /// </summary>
    public ClipboardItem? AcceptChunk(ClipboardChunkBody chunk)
    {
        if (!_pending.TryGetValue(chunk.ItemId, out var entry))
        {
            _logger.LogDebug("Chunk for unknown manifest {Id}; dropping.", chunk.ItemId);
            return null;
        }

        if (chunk.Index < 0 || chunk.Index >= entry.Manifest.TotalChunks)
        {
            _logger.LogWarning("Chunk index {Idx} out of range for {Id} (total {Total}).",
                chunk.Index, chunk.ItemId, entry.Manifest.TotalChunks);
            return null;
        }

        byte[] decoded;
        try
        {
            decoded = Convert.FromBase64String(chunk.DataBase64);
        }
        catch (FormatException ex)
        {
            _logger.LogWarning(ex, "Chunk {Idx} for {Id}: bad base64.", chunk.Index, chunk.ItemId);
            return null;
        }

        lock (entry.Lock)
        {
            if (entry.Received[chunk.Index]) return null; // duplicate (lost-ack retransmit)
            var offset = (long)chunk.Index * CyriNixProtocol.ChunkPayloadBytes;
            if (offset + decoded.Length > entry.Buffer.Length)
            {
                _logger.LogWarning("Chunk {Idx} for {Id} would overflow buffer.", chunk.Index, chunk.ItemId);
                return null;
            }

            System.Buffer.BlockCopy(decoded, 0, entry.Buffer, (int)offset, decoded.Length);
            entry.Received[chunk.Index] = true;
            entry.LastTouchedUtc = DateTimeOffset.UtcNow;
            entry.ReceivedCount++;

            if (entry.ReceivedCount < entry.Manifest.TotalChunks) return null;

            // Last chunk in. Integrity-check before we hand the bytes to the host clipboard; a
            // sender that lost a frame mid-stream but kept the connection alive would otherwise
            // surface a corrupt image.
            var hash = Convert.ToHexString(SHA256.HashData(entry.Buffer));
            if (!string.Equals(hash, entry.Manifest.Sha256Hex, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogWarning("Chunked transfer {Id} failed SHA-256 check; dropping.", chunk.ItemId);
                Discard(chunk.ItemId);
                return null;
            }

            var item = BuildItem(entry);
            Discard(chunk.ItemId);
            return item;
        }
    }

    /// <summary>
    /// Drop any pending transfer whose <see cref="PendingTransfer.LastTouchedUtc"/> is older
    /// than <see cref="CyriNixProtocol.ChunkAssemblyTimeout"/>.
    /// </summary>
    public void Sweep()
    {
        var cutoff = DateTimeOffset.UtcNow - CyriNixProtocol.ChunkAssemblyTimeout;
        foreach (var (id, entry) in _pending.ToArray())
        {
            if (entry.LastTouchedUtc >= cutoff) continue;
            _logger.LogInformation("Abandoning stale chunked transfer {Id}.", id);
            Discard(id);
        }
    }

    private void Discard(string id)
    {
        if (!_pending.TryRemove(id, out var entry)) return;
        Interlocked.Add(ref _pendingBytes, -entry.Manifest.TotalBytes);
    }

    private void EnsureBudget(long incoming)
    {
        if (incoming > TotalMemoryBudgetBytes) return; // can never fit; evicting would free nothing useful
        // Two concurrent RegisterManifest callers (multi-peer tray, or a late-joining peer) must
        // not both observe free=budget and over-commit, so the eviction loop is serialised.
        lock (_budgetLock)
        {
            // Evict in oldest-first order until we have room. Abandoned transfers are the only
            // ones a well-behaved sender wouldn't try to keep open, so this is safe.
            while (_pendingBytes + incoming > TotalMemoryBudgetBytes && _pending.Count > 0)
            {
                var oldest = _pending.OrderBy(kv => kv.Value.LastTouchedUtc).First();
                _logger.LogInformation("Evicting stale chunked transfer {Id} to make budget room.", oldest.Key);
                Discard(oldest.Key);
            }
        }
    }

    private static ClipboardItem BuildItem(PendingTransfer entry)
    {
        var manifest = entry.Manifest;
        // The decoded buffer is the source of truth but the manifest carries the header that
        // tells us what to do with those bytes.
        switch (manifest.Kind)
        {
            case ClipboardKind.Text:
            case ClipboardKind.Html:
                var text = System.Text.Encoding.UTF8.GetString(entry.Buffer);
                return new ClipboardItem
                {
                    Id = manifest.ItemId,
                    OriginDeviceId = manifest.OriginDeviceId,
                    OriginDeviceName = manifest.OriginDeviceName,
                    Kind = manifest.Kind,
                    CreatedAtMs = manifest.CreatedAtMs,
                    Text = text,
                    Preview = manifest.Preview,
                    SizeBytes = entry.Buffer.Length,
                };
            case ClipboardKind.ImagePng:
            case ClipboardKind.File:
                return new ClipboardItem
                {
                    Id = manifest.ItemId,
                    OriginDeviceId = manifest.OriginDeviceId,
                    OriginDeviceName = manifest.OriginDeviceName,
                    Kind = manifest.Kind,
                    CreatedAtMs = manifest.CreatedAtMs,
                    Bytes = entry.Buffer,
                    FileName = manifest.FileNames is { Count: > 0 } ? manifest.FileNames[0] : null,
                    Preview = manifest.Preview,
                    SizeBytes = entry.Buffer.Length,
                };
            default:
                return new ClipboardItem
                {
                    Id = manifest.ItemId,
                    OriginDeviceId = manifest.OriginDeviceId,
                    OriginDeviceName = manifest.OriginDeviceName,
                    Kind = manifest.Kind,
                    CreatedAtMs = manifest.CreatedAtMs,
                    Bytes = entry.Buffer,
                    Preview = manifest.Preview,
                    SizeBytes = entry.Buffer.Length,
                };
        }
    }

    private sealed class PendingTransfer
    {
        public PendingTransfer(ClipboardManifestBody manifest, string senderId, string senderName)
        {
            Manifest = manifest;
            SenderDeviceId = senderId;
            SenderDisplayName = senderName;
            Buffer = new byte[manifest.TotalBytes];
            Received = new bool[manifest.TotalChunks];
            LastTouchedUtc = DateTimeOffset.UtcNow;
        }

        public ClipboardManifestBody Manifest { get; }
        public string SenderDeviceId { get; }
        public string SenderDisplayName { get; }
        public byte[] Buffer { get; }
        public bool[] Received { get; }
        public int ReceivedCount;
        public DateTimeOffset LastTouchedUtc;
        public object Lock { get; } = new();
    }
}
