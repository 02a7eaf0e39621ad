/*
 * The host's jobs end to end: two hosts paired on loopback (TwoHosts), driven through their
 * control channels by the CyriNix.Mcp program as an agent drives them, or by plain HTTP for the
 * routes no tool calls. Opens sockets: run inside `unshare -n`.
 */
using System.Net;
using System.Text.Json;
using CyriNix.Core.FileTransfer;
using CyriNix.Core.Pairing;
using Xunit;

namespace CyriNix.Tests;

public class HostTests(TwoHosts hosts) : IClassFixture<TwoHosts>
{
    private static string Text(JsonElement e, string name) => HostDevice.Text(e, name);

    private HostDevice A => hosts.A;
    private HostDevice B => hosts.B;

    [Fact]
    public async Task Lists_peers_and_shared_folders()
    {
        var peer = Assert.Single((await A.CallAsync("list_peers")).EnumerateArray());
        Assert.Equal((B.Id, "B", true), (Text(peer, "deviceId"), Text(peer, "displayName"), peer.GetProperty("online").GetBoolean()));
        Assert.Contains(A.Shared, (await A.CallAsync("list_shared_folders")).EnumerateArray().Select(f => f.GetString()));
    }

    [Fact]
    public async Task Lists_a_peers_files_pulls_one_and_lists_the_transfer()
    {
        B.Write("Shared/notes/report.txt", "quarterly");
        var roots = await A.CallAsync("list_remote_files", new() { ["peer"] = "B", ["path"] = "" });
        var shared = roots.GetProperty("entries").EnumerateArray().Single(e => Text(e, "name") == "Shared");
        var listing = await A.CallAsync("list_remote_files", new() { ["peer"] = "B", ["path"] = Text(shared, "swarmPath") + "/notes" });
        var report = Assert.Single(listing.GetProperty("entries").EnumerateArray());

        var pulled = Path.Combine(A.Root, "pulled");
        var handle = await A.CallAsync("pull_file", new() { ["peer"] = B.Id, ["remote_path"] = Text(report, "swarmPath"), ["local_dest"] = pulled });
        var id = Text(handle, "transferId");
        Assert.Equal("Completed", Text(await A.TransferFinishedAsync(id), "state"));
        Assert.Equal("quarterly", File.ReadAllText(Path.Combine(pulled, "report.txt")));
        Assert.Contains(id, (await A.CallAsync("list_transfers")).EnumerateArray().Select(t => Text(t, "transferId")));
    }

    [Fact]
    public async Task Sends_a_file_a_folder_and_handoffs()
    {
        var file = A.Write("out/one.txt", "one");
        A.Write("out/folder/a.txt", "a");
        A.Write("out/folder/sub/b.txt", "b");

        var sent = await A.CallAsync("send_file", new() { ["peer"] = "B", ["local_path"] = file });
        Assert.Equal("Completed", Text(await A.TransferFinishedAsync(Text(sent, "transferId")), "state"));
        var folder = await A.CallAsync("send_file", new() { ["peer"] = "B", ["local_path"] = Path.Combine(A.Root, "out", "folder") });
        var ids = folder.GetProperty("transferIds").EnumerateArray().Select(i => i.GetString()!).ToList();
        Assert.Equal(2, ids.Count);
        foreach (var id in ids) Assert.Equal("Completed", Text(await A.TransferFinishedAsync(id), "state"));
        var handoff = await A.CallAsync("send_file_to_handoff", new() { ["peer"] = "B", ["local_path"] = file, ["handoff_name"] = "h1" });
        Assert.Equal("Completed", Text(await A.TransferFinishedAsync(Text(handoff, "transferId")), "state"));

        Assert.Equal("one", File.ReadAllText(Path.Combine(B.Drop, "one.txt")));
        Assert.Equal("b", File.ReadAllText(Path.Combine(B.Drop, "folder", "sub", "b.txt")));
        var handoffB = B.Host.Settings.AgentHandoffFolder;
        Assert.Equal("one", File.ReadAllText(Path.Combine(handoffB, "h1", "one.txt")));

        var source = B.Write("Shared/build/app.zip", "zip");
        var prepared = await A.CallAsync("prepare_remote_handoff", new() { ["peer"] = "B", ["remote_paths"] = new[] { source }, ["handoff_name"] = "h2" });
        var copied = Assert.Single(prepared.GetProperty("files").EnumerateArray());
        Assert.Equal(("Copied", Path.Combine(handoffB, "h2", "app.zip")), (Text(copied, "status"), Text(copied, "destinationPath")));
        Assert.Equal("zip", File.ReadAllText(Text(copied, "destinationPath")));
    }

    [Fact]
    public async Task Cancels_a_pull_waiting_for_the_peers_approval()
    {
        B.Host.Peers.SetTrustedForFileServe(A.Id, false);
        var secret = B.Write("private/secret.txt", "no");
        B.Approver.Gate = new();
        var id = Text(await A.CallAsync("pull_file", new() { ["peer"] = "B", ["remote_path"] = secret }), "transferId");
        await B.Approver.Asked.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.True((await A.CallAsync("cancel_transfer", new() { ["transfer_id"] = id })).GetProperty("ok").GetBoolean());
        B.Approver.Gate.SetResult(ServeApprovalDecision.Allow);
        Assert.Equal("Canceled", Text(await A.TransferFinishedAsync(id), "state"));
    }

    [Fact]
    public async Task Configures_lists_pauses_and_removes_a_file_sync()
    {
        B.Host.Peers.SetTrustedForFileServe(A.Id, true);
        A.Write("proj/readme.md", "sync me");
        var replica = Path.Combine(B.Root, "replica");
        var configured = await A.CallAsync("configure_file_sync", new()
        {
            ["source_path"] = Path.Combine(A.Root, "proj"),
            ["destination_folders"] = new Dictionary<string, string> { ["B"] = replica },
        });
        var rootId = Text(configured.GetProperty("root"), "rootId");
        await HostDevice.Until(() => B.Host.SyncedRoots.Roots().Any(r => r.RootId == rootId));

        var listed = Assert.Single((await A.CallAsync("list_file_sync")).GetProperty("roots").EnumerateArray());
        Assert.Equal((rootId, replica), (Text(listed, "rootId"), Text(listed.GetProperty("destinationFolders"), B.Id)));
        var paused = await A.CallAsync("set_file_sync_paused", new() { ["root_id"] = rootId, ["paused"] = true });
        Assert.True(paused.GetProperty("roots")[0].GetProperty("isPaused").GetBoolean());

        var removed = await A.HttpAsync(HttpMethod.Post, "/v1/file-sync/remove", new { rootId });
        Assert.Equal((HttpStatusCode.OK, 0), (removed.Status, removed.Body.GetProperty("roots").GetArrayLength()));
        Assert.Equal(HttpStatusCode.NotFound, (await A.HttpAsync(HttpMethod.Post, "/v1/file-sync/remove", new { rootId })).Status);
    }

    [Fact]
    public async Task A_message_reaches_the_peers_inbox()
    {
        var sent = await A.CallAsync("send_message", new() { ["peer"] = "B", ["text"] = "are you there?" });
        await HostDevice.Until(() => B.Host.Messaging.InboxCount > 0);
        var message = Assert.Single((await B.CallAsync("poll_messages")).EnumerateArray());
        Assert.Equal((A.Id, "are you there?", Text(sent, "conversationId")),
            (Text(message, "peerDeviceId"), Text(message, "text"), Text(message, "conversationId")));
        Assert.Empty((await B.CallAsync("poll_messages")).EnumerateArray());
    }

    [Fact]
    public async Task Health_remote_control_and_the_channels_refusals()
    {
        var health = await A.HttpAsync(HttpMethod.Get, "/v1/health");
        Assert.Equal((A.Id, "A", "linux"), (Text(health.Body, "deviceId"), Text(health.Body, "displayName"), Text(health.Body, "platform")));
        Assert.Equal(HttpStatusCode.Unauthorized, (await A.HttpAsync(HttpMethod.Get, "/v1/peers", withToken: false)).Status);

        var executed = await A.HttpAsync(HttpMethod.Post, "/v1/remote-control/execute", new { peerDeviceId = "B", script = "click 10 20" });
        Assert.Equal(("completed", "clicked at 10,20"), (Text(executed.Body, "state"), Text(executed.Body.GetProperty("output")[0], "text")));
        var started = await A.HttpAsync(HttpMethod.Post, "/v1/remote-control/start", new { peerDeviceId = "B", script = "type hello" });
        var polled = await A.HttpAsync(HttpMethod.Post, "/v1/remote-control/poll", new { peerDeviceId = "B", runId = Text(started.Body, "runId"), waitMs = 5000 });
        Assert.Equal("completed", Text(polled.Body, "state"));
        Assert.Equal("hello", B.Desktop.Typed);

        // A second paired device that is also called "B".
        A.Host.Peers.Upsert(new PairedPeer { DeviceId = "other-b", DisplayName = "B", Platform = "linux", SharedSecret = new byte[32] });
        try
        {
            var ambiguous = await A.HttpAsync(HttpMethod.Post, "/v1/remote/list", new { peerDeviceId = "B", path = "" });
            Assert.Equal(HttpStatusCode.BadRequest, ambiguous.Status);
        }
        finally { A.Host.Peers.Delete("other-b"); }
    }

    [Fact]
    public async Task A_copy_on_one_host_reaches_the_others_history_and_clipboard()
    {
        var copied = A.Clipboard.CopyText("copied on A");
        await HostDevice.Until(() => B.Clipboard.Current?.Text == "copied on A");
        Assert.Equal("copied on A", B.Host.History.Recent(10).Single(i => i.Text == "copied on A").Text);
    }
}

/// <summary>Jobs that end a pairing or a host, each test on its own pair.</summary>
public class HostLifecycleTests : TwoHosts
{
    [Fact]
    public async Task Forget_removes_the_pairing_on_both_hosts()
    {
        var forgotten = await A.HttpAsync(HttpMethod.Post, "/v1/peers/forget", new { peerDeviceId = "B" });
        Assert.Equal("Removed B on both computers.", forgotten.Body.GetProperty("summary").GetString());
        Assert.Empty(A.Host.Peers.All());
        Assert.Empty(B.Host.Peers.All());
    }

    [Fact]
    public async Task The_connection_test_reports_a_reachable_peer_then_an_unreachable_one()
    {
        var ready = await A.Host.TestPeerConnectionAsync(B.Id);
        Assert.True(ready.Succeeded, ready.Detail);
        Assert.True(ready.SharedRootCount > 0);

        var b = B.Id;
        await B.StopAsync();
        var gone = await A.Host.TestPeerConnectionAsync(b);
        Assert.Equal((false, false, "No authenticated response from this device."), (gone.RouteReady, gone.FileServiceReady, gone.Summary));
    }
}
