using System.Net;
using System.Security.Cryptography;
using CyriNix.Core.FileTransfer;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;
using CyriNix.Core.Sync;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyriNix.Tests;

/// <summary>Devices A and B paired on loopback, each wired as CyriNixHost wires it: a data listener
/// handing envelopes to FileTransferService, then to SyncedRootService.</summary>
public class SyncedFolderTests : IAsyncLifetime
{
    private static readonly CancellationToken Ct = CancellationToken.None;
    private readonly string _dir = Directory.CreateTempSubdirectory("cyrinix-sync-").FullName;
    private Device _a = null!, _b = null!;

    private sealed class Device(string dir, string id) : IAsyncDisposable
    {
        public readonly string Id = id, Dir = Directory.CreateDirectory(Path.Combine(dir, id)).FullName;
        public readonly PairedPeerStore Peers = new(Path.Combine(dir, id, "peers.db"));
        private readonly LanClient _client = new(NullLogger<LanClient>.Instance);
        public FileTransferService Transfers = null!;
        public SyncedRootService Sync = null!;
        public LanListener Listener = null!;

        public async Task StartAsync()
        {
            Transfers = new(Peers, _client, NullLoggerFactory.Instance, new SharedFolderPolicy(() => []), new DenyAllFileTransferApprover(),
                () => (Id, Id), () => Path.Combine(Dir, "drop"), () => Path.Combine(Dir, "handoff"), () => Path.Combine(Dir, "lists"));
            Listener = new LanListener(0, async (env, remote, ct) =>
                await Transfers.HandleEnvelopeAsync(env, remote, ct) ?? await Sync.HandleEnvelopeAsync(env, ct),
                NullLogger<LanListener>.Instance, bindAddress: IPAddress.Loopback);
            await Listener.StartAsync(Ct);
            StartSync();
        }

        /// <summary>A fresh service on the same database, as after a restart.</summary>
        public void StartSync()
        {
            Sync = new(new SyncedRootStore(Path.Combine(Dir, "synced-roots.db")), Peers, _client, Transfers,
                NullLogger<SyncedRootService>.Instance, () => (Id, Id), Path.Combine(Dir, "Synced"));
            Sync.Start();
        }

        public async ValueTask DisposeAsync()
        {
            await Listener.DisposeAsync();
            await Sync.DisposeAsync();
            Peers.Dispose();
        }
    }

    public async Task InitializeAsync()
    {
        _a = new(_dir, "A");
        _b = new(_dir, "B");
        await _a.StartAsync();
        await _b.StartAsync();
        var secret = RandomNumberGenerator.GetBytes(32);
        foreach (var (self, other) in new[] { (_a, _b), (_b, _a) })
            self.Peers.Upsert(new PairedPeer { DeviceId = other.Id, DisplayName = other.Id, Platform = "linux", SharedSecret = secret,
                LastKnownHost = "127.0.0.1", LastKnownDataPort = other.Listener.ActualPort, TrustedForFileServe = true });
    }

    public async Task DisposeAsync()
    {
        await _a.DisposeAsync();
        await _b.DisposeAsync();
        Directory.Delete(_dir, true);
    }

    private string Folder(Device device, string name, params (string Name, string Text)[] files)
    {
        var folder = Directory.CreateDirectory(Path.Combine(device.Dir, name)).FullName;
        foreach (var (file, text) in files) File.WriteAllText(Path.Combine(folder, file), text);
        return folder;
    }

    private static string? Read(string path) => File.Exists(path) ? File.ReadAllText(path) : null;

    private static async Task Until(Func<bool> done, string what)
    {
        for (var end = DateTime.UtcNow.AddSeconds(20); !done(); await Task.Delay(100))
            Assert.True(DateTime.UtcNow < end, "Timed out waiting: " + what);
    }

    private static string? InFolder(string root, string category, string name) =>
        Directory.Exists(Path.Combine(root, category))
            ? Directory.GetFiles(Path.Combine(root, category), name, SearchOption.AllDirectories).Select(File.ReadAllText).FirstOrDefault()
            : null;

    [Fact]
    public async Task Mapped_group_is_reviewed_then_syncs_edits_deletions_and_conflicts()
    {
        var a = Folder(_a, "docs", ("same.txt", "same"), ("diff.txt", "from A"));
        var b = Folder(_b, "dest", ("same.txt", "same"), ("diff.txt", "from B"), ("onlyB.txt", "b only"));

        var root = await _a.Sync.AddMappedAsync(a, new Dictionary<string, string> { ["B"] = b }, Ct);
        Assert.True(root.NeedsReview);
        Assert.True(Assert.Single(_b.Sync.Roots()).NeedsReview);

        var review = await _a.Sync.BeginReviewAsync(root.RootId, Ct);
        Assert.True(review.IsComplete);
        Assert.Equal(["diff.txt", "onlyB.txt", "same.txt"], review.Paths);
        Assert.Equal([true, true, false], review.Paths.Select(review.Differs));
        Assert.Null(review.Copy("A", "onlyB.txt").Sha256);
        Assert.Equal("from B", File.ReadAllText(await _a.Sync.DownloadReviewCopyAsync(review, "B", "diff.txt", Ct)));
        await Assert.ThrowsAsync<IOException>(() => _a.Sync.ApplyReviewAsync(review, new Dictionary<string, SyncReviewChoice>(), Ct));

        await _a.Sync.ApplyReviewAsync(review, new Dictionary<string, SyncReviewChoice>
        {
            ["diff.txt"] = new("B"), ["onlyB.txt"] = new("A")
        }, Ct);
        Assert.Equal(("from B", "from B", null, null), (Read(Path.Combine(a, "diff.txt")), Read(Path.Combine(b, "diff.txt")),
            Read(Path.Combine(a, "onlyB.txt")), Read(Path.Combine(b, "onlyB.txt"))));
        Assert.Equal("b only", InFolder(b, ".cyrinix-trash", "onlyB.txt"));
        Assert.All(new[] { _a, _b }, d => Assert.False(Assert.Single(d.Sync.Roots()).NeedsReview));

        File.WriteAllText(Path.Combine(a, "new.txt"), "new on A");
        File.WriteAllText(Path.Combine(b, "diff.txt"), "edited on B");
        await Until(() => Read(Path.Combine(b, "new.txt")) == "new on A" && Read(Path.Combine(a, "diff.txt")) == "edited on B", "edits to cross");

        File.Delete(Path.Combine(a, "same.txt"));
        await Until(() => !File.Exists(Path.Combine(b, "same.txt")), "deletion to cross");
        Assert.Equal("same", InFolder(b, ".cyrinix-trash", "same.txt"));

        File.WriteAllText(Path.Combine(a, "new.txt"), "A2");
        File.WriteAllText(Path.Combine(b, "new.txt"), "B2");
        await Until(() => InFolder(b, ".cyrinix-conflicts", "new.txt") == "A2"
            && _b.Sync.Statuses().Any(s => s.PeerDeviceId == "A" && s.State == "Conflict"), "conflict on B");
        Assert.Equal("B2", Read(Path.Combine(b, "new.txt")));
    }

    [Fact]
    public async Task Unreviewed_group_syncs_and_a_paused_device_refuses_updates_across_a_restart_until_resumed()
    {
        var a = Folder(_a, "notes", ("n.txt", "one"));
        var root = await _a.Sync.AddAsync(a, ["B"], Ct);
        var b = Assert.Single(_b.Sync.Roots()).LocalPath;
        Assert.False(root.NeedsReview);
        await Until(() => Read(Path.Combine(b, "n.txt")) == "one", "first sync");

        await _b.Sync.SetPausedAsync(root.RootId, true, Ct);
        await _b.Sync.DisposeAsync();
        _b.StartSync();
        Assert.True(Assert.Single(_b.Sync.Roots()).IsPaused);
        File.WriteAllText(Path.Combine(a, "n.txt"), "two");
        File.WriteAllText(Path.Combine(b, "fromB.txt"), "made while paused");
        await Task.Delay(2500);
        await _a.Sync.ReconcileAsync(Ct);
        Assert.Equal("one", Read(Path.Combine(b, "n.txt")));
        Assert.Contains(_a.Sync.Statuses(), s => s.Detail == "Sync is paused on this device.");
        Assert.False(File.Exists(Path.Combine(a, "fromB.txt")));

        await _b.Sync.SetPausedAsync(root.RootId, false, Ct);
        await _a.Sync.ReconcileAsync(Ct);
        await Until(() => Read(Path.Combine(b, "n.txt")) == "two" && Read(Path.Combine(a, "fromB.txt")) == "made while paused", "catch-up");
    }

    [Fact]
    public async Task Removed_root_is_gone_and_the_peers_next_attach_is_refused()
    {
        var root = await _a.Sync.AddAsync(Folder(_a, "gone"), ["B"], Ct);
        Assert.Single(_b.Sync.Roots());

        await _b.Sync.RemoveAsync(root.RootId, Ct);
        await _a.Sync.ReconcileAsync(Ct);

        Assert.Empty(_b.Sync.Roots());
        Assert.Equal("Removed", Assert.Single(_a.Sync.Statuses()).State);
    }
}
