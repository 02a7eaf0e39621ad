using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using SwarmCore.Abstractions.Storage;
using System.Security.Cryptography;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static System.Math;
using System.Runtime.CompilerServices;

namespace CyriNix.Core.FileTransfer;

/// <summary>
/// Receiving half of a stream transfer. Writes chunks at their offsets (<c>RandomAccess.Write</c>),
/// emits an ack after every ~8 MiB written, and on completion verifies SHA-256 over the whole
/// partial file before atomically renaming into place.
/// Not thread-safe.
/// </summary>
public sealed class FileStreamReceiver : IDisposable
{
    private readonly ILogger _logger;
    private readonly long _total;
    private readonly string _finalDir;
    private readonly string _baseName;
    private readonly string _partialPath;
    private readonly bool _overwriteExisting;

    private SafeFileHandle? _handle;
    private long _bytesWritten;       // replayed + newly written
    private long _bytesSinceFlush;    // since last FlushToDisk
    private long _bytesSinceAck;      // since last ack emitted

    /// <summary>Start/resume bookkeeping: byte ranges already committed on disk.</summary>
    private readonly SortedDictionary<long, long> _ranges = []; // start → end (exclusive)

    public string TransferId { get; }
    public string FileName => _baseName;
    public long TotalBytes => _total;
    public string? CommittedPath { get; private set; }

    public FileStreamReceiver(string transferId, FileOfferBody offer, string destinationDir, ILogger logger,
        bool overwriteExisting = false)
    {
        TransferId = transferId; _logger = logger;
        _total = offer.TotalBytes;
        _finalDir = destinationDir;
        _baseName = SafeFileNames.Sanitize(offer.FileName);
        _overwriteExisting = overwriteExisting;
        _partialPath = Path.Combine(_finalDir, $"{_baseName}.{_total}{FileTransferProtocol.PartialSuffix}");
    }

    /// <summary>
    /// Opens the .pbpart file (resuming from its existing length if any) and returns the committed
    /// high-water mark. We avoid <c>FileMode.Append</c>+<c>ReadWrite</c>,
    /// which is invalid on Windows; we open for random access and track the high water mark ourselves.
    /// <para>
    /// Note: a partial file left by an earlier run of a *different* payload with the same name and size would
    /// be picked up here and fail the SHA-256 at Complete.
    /// </para>
    /// </summary>
    public long Begin()
    {
        Directory.CreateDirectory(_finalDir);
        long high = 0;
        bool resume = File.Exists(_partialPath);
        if (resume)
        {
            high = Math.Clamp(new FileInfo(_partialPath).Length, 0, _total);
            if (high > 0) _ranges[0] = high;
        }
        _handle = resume
            ? File.OpenHandle(_partialPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None, FileOptions.None, 0)
            : File.OpenHandle(_partialPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, FileOptions.None, _total);
        _bytesWritten = high;
        return high;
    }

    /// <summary>
    /// Accepts one chunk. Returns an ack if ~8 MiB have been written since the
    /// last one, plus whether the chunk was rejected (not begun, bad base64, bad CRC or bad offset/length).
    /// </summary>
    public ChunkOutcome Accept(FileChunkBody chunk)
    {
        if (_handle is null) return ChunkOutcome.Reject("not-begun");
        byte[] data;
        try { data = Convert.FromBase64String(chunk.DataBase64); }
        catch (FormatException) { return ChunkOutcome.Reject("bad-base64"); }
        if (Crc32.Compute(data) != chunk.Crc32)
        {
            _logger.LogWarning("Chunk at {Offset} for {Id} failed CRC; rejecting.", chunk.Offset, TransferId);
            return ChunkOutcome.Reject("crc-mismatch");
        }
        if (chunk.Offset < 0 || chunk.Offset + data.Length > _total)
        {
            _logger.LogWarning("Chunk at {Offset} (+{Len}) for {Id} out of range (total {Total}).",
                chunk.Offset, data.Length, TransferId, _total);
            return ChunkOutcome.Reject("out-of-range");
        }
        if (data.Length == 0) return ChunkOutcome.None;

        RandomAccess.Write(_handle, data, chunk.Offset);
        long added = MarkReceived(chunk.Offset, chunk.Offset + data.Length);
        _bytesWritten += added;
        _bytesSinceFlush += added;
        _bytesSinceAck += added;
        if (_bytesSinceFlush >= FileTransferProtocol.FlushEveryBytes)
        {
            RandomAccess.FlushToDisk(_handle);
            _bytesSinceFlush = 0;
        }
        if (_bytesSinceAck >= FileTransferProtocol.AckEveryBytes)
        {
            _bytesSinceAck = 0;
            return ChunkOutcome.WithAck(new FileAckBody
            {
                TransferId = TransferId,
                BytesReceived = HighWater(),
                CreditBytes = FileTransferProtocol.DefaultCreditBytes,
            });
        }
        return ChunkOutcome.None;
    }

    /// <summary>Highest contiguous offset received (0 if none).</summary>
    public long HighWater() => _ranges.TryGetValue(0, out long end) ? end : 0;

    /// <summary>Bytes committed so far (after resume; the sender's starting <c>BytesReceived</c>).</summary>
    public long BytesWritten => _bytesWritten;

    /// <summary>
    /// Called when the sender's <c>File-Complete</c> arrives. Flushes, hashes the whole partial file,
    /// compares to the offer's SHA-256, and on success renames into place (overwriting a same-name
    /// file or choosing a unique name according to the overwrite policy); on mismatch the partial is
    /// discarded and the transfer reports failure.
    /// </summary>
    public CompleteOutcome Complete(FileCompleteBody body)
    {
        if (_handle is null) return new(false, null, "not-begun");
        RandomAccess.FlushToDisk(_handle);
        if (HighWater() < _total) return new(false, null, $"incomplete ({HighWater()}/{_total} bytes)");

        string actualHex;
        using (SHA256 sha = SHA256.Create())
        {
            byte[] scratch = new byte[1 << 20];
            long off = 0;
            while (off < _total)
            {
                int n = (int)Min(scratch.Length, _total - off);
                int read = RandomAccess.Read(_handle, scratch.AsSpan(0, n), off);
                if (read <= 0) break;
                sha.TransformBlock(scratch, 0, read, null, 0);
                off += read;
            }
            sha.TransformFinalBlock([], 0, 0);
            actualHex = Convert.ToHexString(sha.Hash!);
        }
        if (!string.Equals(actualHex, body.Sha256Hex, StringComparison.OrdinalIgnoreCase))
        {
            _logger.LogWarning("Transfer {Id} failed SHA-256 (got {Got}, expected {Exp}); discarding.", TransferId, actualHex, body.Sha256Hex);
            CloseHandle();
            TryDeletePartial();
            return new(false, null, "sha256-mismatch");
        }

        CloseHandle();
        string finalPath = _overwriteExisting
            ? Path.Combine(_finalDir, _baseName)
            : SafeFileNames.ResolveUnique(Path.Combine(_finalDir, _baseName));
        try
        {
            TransientFileLock.Retry(
                () => File.Move(_partialPath, finalPath, _overwriteExisting),
                settle: () => File.Exists(_partialPath));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to commit transfer {Id} to {Path}.", TransferId, finalPath);
            return new(false, null, "commit-failed");
        }
        CommittedPath = finalPath;
        return new(true, finalPath, null);
    }

    /// <summary>Abandon this transfer (the sender or user cancelled); removes the partial file.</summary>
    public void Discard()
    {
        CloseHandle();
        TryDeletePartial();
    }

    /// <summary>Close the handle but keep the partial file for resume by a later <see cref="FileStreamReceiver"/>. Idempotent.</summary>
    public void Suspend()
    {
        // Trim to the contiguous prefix so a later Begin() does not count gaps as received.
        if (_handle is not null)
        {
            try { RandomAccess.SetLength(_handle, HighWater()); } catch (IOException) { }
        }
        CloseHandle();
    }

    // ---- internals ----

    /// <summary>
    /// Record a newly written byte range, coalescing overlaps/adjacency. Returns bytes newly covered
    /// (may be 0 if fully duplicate).
    /// </summary>
    private long MarkReceived(long start, long end)
    {
        long added = 0;
        // Compute the portion of [start, end) that overlaps existing ranges (those don't count as new), then add only the rest.
        foreach (var (s, e) in _ranges.ToArray())
        {
            long overlapStart = Max(s, start), overlapEnd = Min(e, end);
            if (overlapEnd > overlapStart) added += overlapEnd - overlapStart;
        }
        long newly = (end - start) - added;
        _ranges[start] = Max(_ranges.TryGetValue(start, out long ex) ? ex : long.MinValue, end);
        if (_ranges[start] < end) _ranges[start] = end; // ensure containment regardless of above

        // Coalesce neighbors that now touch or overlap.
        Coalesce();
        return Max(0, newly);
    }

    private void Coalesce()
    {
        List<long> keys = [.. _ranges.Keys];
        var merged = new SortedDictionary<long, long>();
        long? curStart = null, curEnd = null;
        foreach (long k in keys)
        {
            long end = _ranges[k];
            if (curStart is null) { curStart = k; curEnd = end; continue; }
            if (k <= curEnd) curEnd = Max(curEnd!.Value, end);
            else { merged[curStart.Value] = curEnd!.Value; curStart = k; curEnd = end; }
        }
        if (curStart is not null) merged[curStart.Value] = curEnd!.Value;
        _ranges.Clear();
        foreach (var kv in merged) _ranges[kv.Key] = kv.Value;
    }

    private void CloseHandle()
    {
        try { _handle?.Dispose(); } catch { /* ignore */ }
        _handle = null;
    }

    private void TryDeletePartial()
    {
        try { if (File.Exists(_partialPath)) File.Delete(_partialPath); } catch { /* ignore */ }
    }

    public void Dispose() => CloseHandle();

    public readonly record struct ChunkOutcome(FileAckBody? Ack, bool Rejected, string? RejectReason)
    {
        public static ChunkOutcome None => new(null, false, null);
        public static ChunkOutcome Reject(string reason) => new(null, true, reason);
        public static ChunkOutcome WithAck(FileAckBody ack) => new(ack, false, null);
    }

    public readonly record struct CompleteOutcome(bool Ok, string? CommittedPath, string? Error);
}
