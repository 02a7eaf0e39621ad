/*
 * File transfer between two paired devices on loopback, wired as CyriNixHost wires them: each
 * device has its own data directory, peer store and FileTransferService, and a LanListener on its
 * data port hands envelopes to the service. Its shared, handoff and sync folders come from an
 * AppSettings over its peer store, under a "Shared" folder in its root. Opens sockets: run inside
 * `unshare -n sh -c 'ip link set lo up && dotnet test ...'`.
 */
using System.Net;
using System.Security.Cryptography;
using CyriNix.Core.FileTransfer;
using CyriNix.Core.Messaging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;
using CyriNix.Core.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyriNix.Tests;

public class FileTransferTests
{
    /// <summary>Answers serve requests as the test says; optionally holds each request until released.</summary>
    public sealed class TestApprover : IFileTransferApprover
    {
        public ServeApprovalDecision Decision = ServeApprovalDecision.Deny;
        public TaskCompletionSource<ServeApprovalDecision>? Gate;
        public readonly TaskCompletionSource Asked = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task<ServeApprovalDecision> RequestServeApprovalAsync(PairedPeer peer, string path, long sizeBytes, CancellationToken ct)
        {
            Asked.TrySetResult();
            return Gate?.Task ?? Task.FromResult(Decision);
        }
    }

    public sealed class Device : IAsyncDisposable
    {
        public readonly string Root = Directory.CreateTempSubdirectory("cyrinix-ft-").FullName;
        public readonly PairedPeerStore Peers;
        public readonly AppSettings Settings;
        public readonly SharedFolderPolicy SharedFolders;
        public readonly TestApprover Approver = new();
        public readonly FileTransferService Files;
        public readonly LanListener Listener;
        public readonly string Id;

        public Device()
        {
            ILoggerFactory loggers = NullLoggerFactory.Instance;
            Peers = new PairedPeerStore(Path.Combine(Root, "peers.db"));
            Id = Peers.GetOrCreateLocalDeviceId();
            Settings = new AppSettings(Peers, Shared);
            SharedFolders = new SharedFolderPolicy(() => Settings.SharedFolders);
            Files = new FileTransferService(Peers, new LanClient(loggers.CreateLogger<LanClient>()), loggers, SharedFolders, Approver,
                () => (Id, "device " + Id[..4]), () => Drop, () => Settings.AgentHandoffFolder, () => Settings.SyncFolder)
            {
                LocalPlatform = "linux",
            };
            Listener = new LanListener(0, (env, remote, ct) => Files.HandleEnvelopeAsync(env, remote, ct),
                loggers.CreateLogger<LanListener>(), bindAddress: IPAddress.Loopback);
            Directory.CreateDirectory(Handoff);
        }

        public string Drop => Path.Combine(Root, "Downloads");
        public string Shared => Path.Combine(Root, "Shared");
        public string Handoff => Settings.AgentHandoffFolder;

        /// <summary>Writes a file under this device's root and returns its path.</summary>
        public string Write(string relative, byte[] bytes)
        {
            var path = Path.Combine(Root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public async ValueTask DisposeAsync()
        {
            await Listener.DisposeAsync();
            Peers.Dispose();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>Two devices paired with one shared secret, each knowing the other's loopback data port.</summary>
    public sealed class Pair : IAsyncDisposable
    {
        public readonly Device A = new(), B = new();

        public static async Task<Pair> StartAsync()
        {
            var pair = new Pair();
            await pair.A.Listener.StartAsync(CancellationToken.None);
            await pair.B.Listener.StartAsync(CancellationToken.None);
            var secret = RandomNumberGenerator.GetBytes(32);
            foreach (var (self, other) in new[] { (pair.A, pair.B), (pair.B, pair.A) })
                self.Peers.Upsert(new PairedPeer
                {
                    DeviceId = other.Id, DisplayName = "device " + other.Id[..4], Platform = "linux", SharedSecret = secret,
                    LastKnownHost = "127.0.0.1", LastKnownDataPort = other.Listener.ActualPort,
                });
            return pair;
        }

        public async ValueTask DisposeAsync()
        {
            await A.DisposeAsync();
            await B.DisposeAsync();
        }
    }

    private static byte[] Bytes(int count) => RandomNumberGenerator.GetBytes(count);

    /// <summary>Waits until the transfer has finished (or, with <paramref name="until"/>, reached that state).</summary>
    private static async Task<FileTransferProgress> Finished(FileTransferService files, string id, FileTransferState? until = null)
    {
        for (var i = 0; i < 400; i++)
        {
            if (files.GetTransfer(id) is { } p && (until is null ? p.IsTerminal : p.State == until)) return p;
            await Task.Delay(50);
        }
        throw new TimeoutException($"Transfer {id} is still {files.GetTransfer(id)?.State}.");
    }

    private static async Task Eventually(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    [Fact]
    public async Task Sends_a_file_into_the_drop_folder_without_overwriting_one_of_the_same_name()
    {
        await using var d = await Pair.StartAsync();
        var bytes = Bytes(9 * 1024 * 1024 + 123);
        var source = d.A.Write("out/report.bin", bytes);

        var first = await Finished(d.A.Files, d.A.Files.SendFileAsync(d.B.Id, source));
        var second = await Finished(d.A.Files, d.A.Files.SendFileAsync(d.B.Id, source));

        Assert.Equal(FileTransferState.Completed, first.State);
        Assert.Equal("report (2).bin", second.RemoteDestinationFileName);
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(d.B.Drop, "report.bin")));
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(d.B.Drop, "report (2).bin")));
    }

    [Fact]
    public async Task Sends_a_file_into_the_peers_handoff_folder_under_a_handoff_name()
    {
        await using var d = await Pair.StartAsync();
        var source = d.A.Write("patch.diff", Bytes(500));

        var done = await Finished(d.A.Files, d.A.Files.SendFileToHandoffAsync(d.B.Id, source, "build-42"));
        // Work artifacts go back the same way.
        var returned = await new FileTransferWorkArtifactReturner(d.A.Files).ReturnAsync(d.B.Id, source, "build-42", CancellationToken.None);

        Assert.Equal(FileTransferState.Completed, done.State);
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(d.B.Handoff, "build-42", "patch.diff")));
        Assert.Equal((true, null), (returned.Succeeded, returned.Error));
        Assert.True(File.Exists(Path.Combine(d.B.Handoff, "build-42", "patch (2).diff")));
    }

    [Fact]
    public async Task Pulls_a_shared_file_by_swarm_path_and_by_native_path()
    {
        await using var d = await Pair.StartAsync();
        var bytes = Bytes(2 * 1024 * 1024 + 5);
        var native = d.B.Write("Shared/docs/q3.pdf", bytes);
        var swarm = d.B.SharedFolders.ToSwarmPath(native)!;
        var dest = Path.Combine(d.A.Root, "pulled");

        var bySwarm = await Finished(d.A.Files, d.A.Files.PullFileAsync(d.B.Id, swarm, dest));
        var byNative = await Finished(d.A.Files, d.A.Files.PullFileAsync(d.B.Id, native, ""));

        Assert.Equal(FileTransferState.Completed, bySwarm.State);
        Assert.Equal(bytes, File.ReadAllBytes(bySwarm.DestinationPath!));
        Assert.Equal(dest, Path.GetDirectoryName(bySwarm.DestinationPath));
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(d.A.Drop, "q3.pdf")));
        Assert.Equal(FileTransferState.Completed, byNative.State);
    }

    [Fact]
    public async Task Serves_a_file_outside_the_shared_folders_only_to_a_trusted_or_approved_peer()
    {
        await using var d = await Pair.StartAsync();
        var secret = d.B.Write("private/keys.txt", Bytes(100));
        async Task<FileTransferProgress> Pull(string path) => await Finished(d.A.Files, d.A.Files.PullFileAsync(d.B.Id, path, null));

        var refused = await Pull(secret);
        var missing = await Pull(Path.Combine(d.B.Root, "private", "none.txt"));
        d.B.Approver.Decision = ServeApprovalDecision.Allow;
        var approved = await Pull(secret);
        d.B.Approver.Decision = ServeApprovalDecision.AlwaysAllow;
        await Pull(secret);
        d.B.Approver.Decision = ServeApprovalDecision.Deny;
        var trusted = await Pull(secret);

        Assert.Equal((FileTransferState.Rejected, "Denied"), (refused.State, refused.Error));
        Assert.Equal((FileTransferState.Rejected, "NotFound"), (missing.State, missing.Error));
        Assert.Equal(FileTransferState.Completed, approved.State);
        Assert.True(d.B.Peers.Get(d.A.Id)!.TrustedForFileServe);
        Assert.Equal(FileTransferState.Completed, trusted.State);
    }

    [Fact]
    public async Task Lists_shared_roots_and_folders_and_refuses_other_paths_to_an_untrusted_peer()
    {
        await using var d = await Pair.StartAsync();
        d.B.Write("Shared/docs/a.txt", Bytes(3));
        var roots = await d.A.Files.ListRemoteDirectoryAsync(d.B.Id, "");
        var shared = roots.Entries.Single(e => e.Name == Path.GetFileName(d.B.Shared));

        var docs = await d.A.Files.ListRemoteDirectoryAsync(d.B.Id, shared.SwarmPath + "/docs");
        var outside = await d.A.Files.ListRemoteDirectoryAsync(d.B.Id, d.B.Root);

        Assert.True(roots.Ok);
        Assert.Equal(2, roots.Entries.Count);
        Assert.True(docs.Ok);
        Assert.Equal("linux", docs.Platform);
        var entry = Assert.Single(docs.Entries);
        Assert.Equal(("a.txt", 3L, shared.SwarmPath + "/docs/a.txt"), (entry.Name, entry.SizeBytes, entry.SwarmPath));
        Assert.Equal((false, "NotTrusted"), (outside.Ok, outside.Reason));
    }

    [Fact]
    public async Task Prepares_a_remote_handoff_by_copying_the_peers_files_and_hashing_them()
    {
        await using var d = await Pair.StartAsync();
        var bytes = Bytes(4000);
        var artifact = d.B.Write("build/app.zip", bytes);
        d.B.Peers.SetTrustedForFileServe(d.A.Id, true);

        var result = await d.A.Files.PrepareRemoteHandoffAsync(d.B.Id, [artifact, Path.Combine(d.B.Root, "gone.zip")], "release", CancellationToken.None);

        var copied = Path.Combine(d.B.Handoff, "release", "app.zip");
        Assert.Equal(Path.GetDirectoryName(copied), result.Folder);
        Assert.Equal(["Copied", "NotFound"], result.Files.Select(f => f.Status));
        Assert.Equal((copied, Convert.ToHexString(SHA256.HashData(bytes))), (result.Files[0].DestinationPath, result.Files[0].Sha256Hex));
        Assert.Equal(bytes, File.ReadAllBytes(copied));
    }

    [Fact]
    public async Task Resumes_an_interrupted_transfer_from_its_partial_file()
    {
        await using var d = await Pair.StartAsync();
        var bytes = Bytes(5 * 1024 * 1024);
        var source = d.A.Write("video.mp4", bytes);
        var partial = Path.Combine(d.B.Drop, $"video.mp4.{bytes.Length}{FileTransferProtocol.PartialSuffix}");
        // A partial of other bytes is resumed from too, so the whole-file hash fails and it is dropped.
        Directory.CreateDirectory(d.B.Drop);
        File.WriteAllBytes(partial, new byte[3 * 1024 * 1024]);
        var foreign = await Finished(d.A.Files, d.A.Files.SendFileAsync(d.B.Id, source));
        File.WriteAllBytes(partial, bytes[..(3 * 1024 * 1024)]);

        var resumed = await Finished(d.A.Files, d.A.Files.SendFileAsync(d.B.Id, source));
        // A partial cut inside a chunk resumes from its exact length.
        File.WriteAllBytes(partial, bytes[..(3 * 1024 * 1024 + 1000)]);
        var midChunk = await Finished(d.A.Files, d.A.Files.SendFileAsync(d.B.Id, source));

        Assert.Equal(FileTransferState.Failed, foreign.State);
        Assert.Equal("sha256-mismatch", (await Finished(d.B.Files, foreign.TransferId)).Error);
        Assert.Equal((FileTransferState.Completed, FileTransferState.Completed), (resumed.State, midChunk.State));
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(d.B.Drop, "video.mp4")));
        Assert.False(File.Exists(partial));
    }

    [Fact]
    public async Task Lists_transfers_and_sweeps_out_finished_and_stalled_ones()
    {
        await using var d = await Pair.StartAsync();
        var sent = await Finished(d.A.Files, d.A.Files.SendFileAsync(d.B.Id, d.A.Write("a.txt", Bytes(10))));
        d.B.Approver.Gate = new();
        var waiting = d.A.Files.PullFileAsync(d.B.Id, d.B.Write("private/b.txt", Bytes(10)), null);
        await d.B.Approver.Asked.Task.WaitAsync(TimeSpan.FromSeconds(10));

        var listed = d.A.Files.GetTransfers();
        var received = Assert.Single(d.B.Files.GetTransfers(), t => t.Direction == FileTransferDirection.Incoming);
        d.A.Files.Sweep(DateTimeOffset.UtcNow.AddMinutes(8));
        var stalled = d.A.Files.GetTransfer(waiting)!;
        d.A.Files.Sweep(DateTimeOffset.UtcNow.AddHours(2));

        Assert.Equal([waiting, sent.TransferId], listed.Select(t => t.TransferId));
        Assert.Equal(Path.Combine(d.B.Drop, "a.txt"), received.DestinationPath);
        Assert.Equal((FileTransferState.Failed, "stalled"), (stalled.State, stalled.Error));
        Assert.Empty(d.A.Files.GetTransfers());
        d.B.Approver.Gate.SetResult(ServeApprovalDecision.Deny);
    }

    [Fact]
    public async Task A_sync_list_file_replaces_the_peers_copy_on_change_and_its_deletion_removes_it()
    {
        await using var d = await Pair.StartAsync();
        var note = d.A.Write("notes/sub/todo.txt", "one"u8.ToArray());
        var copy = Path.Combine(d.B.Settings.SyncFolder, "notes", "sub", "todo.txt");
        string? Copy() => File.Exists(copy) ? File.ReadAllText(copy) : null;
        d.A.Settings.UpsertSyncList(new SyncListDefinition { SourcePath = Path.Combine(d.A.Root, "notes"), IsFolder = true, PeerDeviceIds = [d.B.Id] });
        using var sync = new SyncListService(d.A.Settings, d.A.Files, NullLogger<SyncListService>.Instance);

        sync.SyncAllNow();
        await Eventually(() => Copy() == "one");
        File.WriteAllText(note, "two");
        await Eventually(() => Copy() == "two");
        File.Delete(note);
        await Eventually(() => Copy() is null);
    }
}
