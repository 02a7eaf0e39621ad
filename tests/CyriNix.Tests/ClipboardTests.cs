using System.Collections;
using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using CyriNix.Core.Clipboard;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;
using CyriNix.Core.Services;
using CyriNix.Core.Storage;
using CyriNix.StandIns;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyriNix.Tests;

/// <summary>Devices A and B paired on loopback, each wired as CyriNixHost wires it: clip-history.db and
/// peers.db in its data directory, the clipboard stand-in, and a data listener handing envelopes to
/// ClipSyncService.</summary>
public class ClipboardTests : IAsyncLifetime
{
    private static readonly CancellationToken Ct = CancellationToken.None;
    private readonly string _dir = Directory.CreateTempSubdirectory("cyrinix-clip-").FullName;
    private readonly byte[] _secret = RandomNumberGenerator.GetBytes(32);
    private Device _a = null!, _b = null!;

    private sealed class Device : IAsyncDisposable
    {
        public readonly string Id, Name;
        public readonly ClipHistoryStore History;
        public readonly PairedPeerStore Peers;
        public readonly InMemoryClipboard Clipboard;
        public readonly ChunkAssembler Assembler = new(NullLogger<ChunkAssembler>.Instance);
        public readonly ClipSyncService Sync;
        public readonly LanListener Listener;
        /// <summary>Clipboard envelopes this device has handled, in arrival order.</summary>
        public readonly ConcurrentQueue<CyriNixEnvelope> Handled = new();
        /// <summary>Frames the listener holds back instead of handing on, as if lost on the way.</summary>
        public Func<CyriNixEnvelope, bool> Lose = _ => false;
        public readonly ConcurrentQueue<CyriNixEnvelope> Lost = new();

        public Device(string dir, string name)
        {
            History = new ClipHistoryStore(Path.Combine(dir, name, "clip-history.db"));
            Peers = new PairedPeerStore(Path.Combine(dir, name, "peers.db"));
            (Id, Name) = (Peers.GetOrCreateLocalDeviceId(), Peers.GetOrCreateLocalDisplayName(name));
            Clipboard = new InMemoryClipboard(() => (Id, Name));
            Sync = new ClipSyncService(Clipboard, History, Peers, new LanClient(NullLogger<LanClient>.Instance),
                NullLogger<ClipSyncService>.Instance, localIdentity: () => (Id, Name, "linux", Listener!.ActualPort),
                assembler: Assembler, reachability: new PeerReachabilityTracker(NullLogger<PeerReachabilityTracker>.Instance));
            Listener = new LanListener(0, async (env, remote, ct) =>
            {
                if (Lose(env)) { Lost.Enqueue(env); return null; }
                await Sync.HandleEnvelopeAsync(env, remote, ct);
                Handled.Enqueue(env);
                return null;
            }, NullLogger<LanListener>.Instance, bindAddress: IPAddress.Loopback);
        }

        public async Task StartAsync()
        {
            await Listener.StartAsync(Ct);
            await Clipboard.StartAsync(Ct);
            Sync.Attach();
        }

        public int HandledOf(EnvelopeKind kind) => Handled.Count(e => e.Kind == kind);

        public async ValueTask DisposeAsync()
        {
            Sync.Detach();
            await Listener.DisposeAsync();
            History.Dispose();
            Peers.Dispose();
        }
    }

    public async Task InitializeAsync()
    {
        (_a, _b) = (new(_dir, "A"), new(_dir, "B"));
        await _a.StartAsync();
        await _b.StartAsync();
        foreach (var (self, other) in new[] { (_a, _b), (_b, _a) })
            self.Peers.Upsert(new PairedPeer { DeviceId = other.Id, DisplayName = other.Name, Platform = "linux", SharedSecret = _secret,
                LastKnownHost = "127.0.0.1", LastKnownDataPort = other.Listener.ActualPort });
    }

    public async Task DisposeAsync()
    {
        await _a.DisposeAsync();
        await _b.DisposeAsync();
        Directory.Delete(_dir, true);
    }

    private static async Task Until(Func<bool> done, string what)
    {
        for (var waited = 0; !done(); waited += 20)
        {
            Assert.True(waited < 10_000, "timed out waiting for " + what);
            await Task.Delay(20);
        }
    }

    private static ClipboardItem Clip(string text, TimeSpan age = default) => new()
    {
        Kind = ClipboardKind.Text, Text = text, Preview = text, SizeBytes = text.Length,
        CreatedAtMs = (DateTimeOffset.UtcNow - age).ToUnixTimeMilliseconds(),
    };

    [Fact]
    public async Task Text_copied_on_A_lands_on_B_with_A_as_origin_on_its_clipboard_only_with_auto_apply_and_is_not_echoed()
    {
        _b.Sync.AutoApplyRemoteToOsClipboard = false;
        var first = _a.Clipboard.CopyText("first note");
        await Until(() => _b.History.Contains(first.Id), "the first clip on B");
        Assert.Null(_b.Clipboard.Current);

        _b.Sync.AutoApplyRemoteToOsClipboard = true;
        var second = _a.Clipboard.CopyText("second note");
        await Until(() => _b.History.Contains(second.Id), "the second clip on B");
        var stored = _b.History.Get(second.Id)!;
        Assert.Equal((_a.Id, "A", "second note"), (stored.OriginDeviceId, stored.OriginDeviceName, stored.Text));
        Assert.Equal(second.Id, _b.Clipboard.Current?.Id);

        // B's own copy goes to A after anything B had queued for A, so an echo would arrive first.
        var reply = _b.Clipboard.CopyText("from B");
        await Until(() => _a.Handled.Any(e => e.Body.Contains(reply.Id)), "B's clip on A");
        Assert.Single(_a.Handled);
    }

    [Fact]
    public async Task An_item_over_the_inline_limit_travels_as_manifest_and_chunks_and_arrives_whole()
    {
        var text = string.Concat(Enumerable.Range(0, 300_000).Select(i => (char)('a' + i % 26))) + "€";
        var item = _a.Clipboard.CopyText(text);
        await Until(() => _b.History.Contains(item.Id) && _b.Handled.Count >= 2 && _b.Clipboard.Current is not null, "the large clip on B");

        Assert.Equal([EnvelopeKind.ClipboardManifest, EnvelopeKind.ClipboardChunk], _b.Handled.Select(e => e.Kind));
        Assert.Equal(text, _b.History.Get(item.Id)!.Text);
        Assert.Equal(text, _b.Clipboard.Current?.Text);
    }

    [Fact]
    public async Task A_chunk_set_that_never_completes_is_swept_and_one_failing_its_hash_is_dropped()
    {
        // Each clip is two chunks (just over 1 MiB); the second chunk of each goes missing on the way.
        _b.Lose = e => e.Kind == EnvelopeKind.ClipboardChunk && e.Body.Contains("\"index\":1");
        var (stale, fresh, corrupt) = (Big('x'), Big('y'), Big('z'));
        await Until(() => _b.Lost.Count == 3, "three held-back chunks");

        var pending = (IDictionary)typeof(ChunkAssembler).GetField("_pending", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(_b.Assembler)!;
        var entry = pending[stale.Id]!;
        entry.GetType().GetField("LastTouchedUtc")!.SetValue(entry, DateTimeOffset.UtcNow - CyriNixProtocol.ChunkAssemblyTimeout - TimeSpan.FromSeconds(1));
        _b.Assembler.Sweep();

        var lost = _b.Lost.ToDictionary(e => JsonSerializer.Deserialize<ClipboardChunkBody>(e.Body)!.ItemId);
        var tampered = new CyriNixEnvelope
        {
            Kind = EnvelopeKind.ClipboardChunk, TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Nonce = Guid.NewGuid().ToString("N"), SenderDeviceId = _a.Id, SenderDisplayName = "A",
            Body = JsonSerializer.Serialize(new ClipboardChunkBody { ItemId = corrupt.Id, Index = 1, DataBase64 = Convert.ToBase64String("zzzzzzzzzY"u8) }),
        };
        EnvelopeCodec.Sign(tampered, _secret);
        foreach (var env in new[] { lost[stale.Id], lost[fresh.Id], tampered })
            await _b.Sync.HandleEnvelopeAsync(env, new IPEndPoint(IPAddress.Loopback, 1), Ct);

        Assert.Equal((false, true, false), (_b.History.Contains(stale.Id), _b.History.Contains(fresh.Id), _b.History.Contains(corrupt.Id)));
        Assert.Equal(fresh.Text, _b.History.Get(fresh.Id)!.Text);
    }

    private ClipboardItem Big(char c) => _a.Clipboard.CopyText(new string(c, 1024 * 1024 + 10));

    [Fact]
    public async Task Deletes_and_clears_reach_the_peer_pinned_items_stay_and_tombstones_keep_deleted_items_out()
    {
        var (gone, pinned, cleared) = (_a.Clipboard.CopyText("one"), _a.Clipboard.CopyText("two"), _a.Clipboard.CopyText("three"));
        await Until(() => _b.History.Recent(10).Count == 3, "three clips on B");
        _b.History.SetPinned(pinned.Id, true);

        await _a.Sync.DeleteItemAsync(gone.Id, Ct);
        await _a.Sync.DeleteItemAsync(pinned.Id, Ct);
        await _a.Sync.ClearAllAsync(Ct);
        await Until(() => _b.HandledOf(EnvelopeKind.ClipboardDelete) == 3, "three deletes on B");
        Assert.Equal([pinned.Id], _b.History.Recent(10).Select(i => i.Id));
        Assert.Empty(_a.History.Recent(10));

        // A late copy of the deleted item (a relay, or A publishing it again) does not bring it back.
        await _a.Sync.PublishLocalItemAsync(gone, Ct);
        await Until(() => _b.HandledOf(EnvelopeKind.ClipboardItem) == 4, "the late copy on B");
        Assert.True(_b.History.IsTombstoned(gone.Id));
        Assert.False(_b.History.Contains(gone.Id));

        // A clear that reaches B only as an old copy, dated beyond the freshness window, is dropped.
        var kept = _a.Clipboard.CopyText("four");
        await Until(() => _b.History.Contains(kept.Id), "the fourth clip on B");
        _b.Lose = e => e.Kind == EnvelopeKind.ClipboardDelete;
        await _a.Sync.ClearAllAsync(Ct);
        await Until(() => _b.Lost.Count == 1, "the held-back clear");
        _b.Lost.TryDequeue(out var clear);
        var old = new CyriNixEnvelope { Kind = clear!.Kind, Nonce = clear.Nonce, SenderDeviceId = clear.SenderDeviceId, Body = clear.Body, Mac = clear.Mac,
            TimestampMs = (DateTimeOffset.UtcNow - EnvelopeCodec.MaxAge - TimeSpan.FromMinutes(1)).ToUnixTimeMilliseconds() };
        await _b.Sync.HandleEnvelopeAsync(old, new IPEndPoint(IPAddress.Loopback, 1), Ct);
        Assert.True(_b.History.Contains(kept.Id));
    }

    [Fact]
    public async Task History_trims_to_its_limit_purges_by_age_keeps_pins_and_removes_duplicates_here_and_on_the_peer()
    {
        var h = _a.History;
        var clips = Enumerable.Range(0, 5).Select(i => Clip($"clip {i}", TimeSpan.FromHours(5 - i))).ToList();
        clips.ForEach(c => h.Upsert(c));
        h.SetPinned(clips[0].Id, true);
        h.MaxItems = 2;
        Assert.Equal(2, h.TrimToCurrentMax());
        Assert.Equal(["clip 0", "clip 4", "clip 3"], h.Recent(10).Select(i => i.Text));
        h.SetPinned(clips[0].Id, false);
        h.Upsert(Clip("newest"));
        Assert.Equal(["newest", "clip 4"], h.Recent(10).Select(i => i.Text));

        h.MaxItems = 100;
        var kept = Clip("old and pinned", TimeSpan.FromDays(2));
        h.Upsert(kept);
        h.SetPinned(kept.Id, true);
        h.Upsert(Clip("old", TimeSpan.FromDays(2)));
        Assert.Equal(1, h.PurgeOlderThan(TimeSpan.FromDays(1)));
        Assert.True(h.Contains(kept.Id));

        var older = _a.Clipboard.CopyText("same words");
        await Task.Delay(20); // distinct creation times, so which copy is older is decided
        var newer = _a.Clipboard.CopyText("same words");
        await Until(() => _b.History.Contains(newer.Id) && _b.History.Contains(older.Id), "both copies on B");
        Assert.Equal([older.Id], _a.Sync.FindDuplicateItemIds());
        Assert.Equal(1, await _a.Sync.RemoveDuplicateItemsAsync(Ct));
        await Until(() => !_b.History.Contains(older.Id), "the duplicate removed on B");
        Assert.Empty(_a.Sync.FindDuplicateItemIds());
        Assert.True(_b.History.Contains(newer.Id));
    }

    [Fact]
    public async Task A_copied_secret_is_marked_sensitive_on_both_devices_and_plain_text_is_not()
    {
        var secret = _a.Clipboard.CopyText("deploy with sk-abcdefghijklmnopqrstuvwxyz012345");
        var plain = _a.Clipboard.CopyText("lunch at noon");
        await Until(() => _b.History.Contains(plain.Id), "both clips on B");

        foreach (var history in new[] { _a.History, _b.History })
        {
            Assert.Equal(["sensitive"], history.Get(secret.Id)!.Signals);
            Assert.Equal("Redact before pasting", history.Get(secret.Id)!.SuggestedAction);
            Assert.Null(history.Get(plain.Id)!.Signals);
        }
        Assert.Contains(ClipboardSignalAnalyzer.SignalSensitive, ClipboardSignalAnalyzer.DetectSignals("my password is hunter2"));
    }
}
