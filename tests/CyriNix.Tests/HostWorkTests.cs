/*
 * The agent-lane tools end to end: two paired hosts (TwoHosts) with their agent bridges on, a
 * FolderDevicePlatform each, a "sleep" job and a provider profile "stand-in" pointed at the ModelApi
 * stand-in (its key in an environment variable of the test's own), driven through the CyriNix.Mcp
 * program as an agent drives them. Opens sockets: run inside `unshare -n`.
 */
using System.Text.Json;
using CyriNix.Core.Messaging;
using CyriNix.Core.Services;
using CyriNix.StandIns;
using Xunit;

namespace CyriNix.Tests;

public class HostWorkTests(HostWorkTests.WorkHosts hosts) : IClassFixture<HostWorkTests.WorkHosts>
{
    private static string Text(JsonElement e, string name) => HostDevice.Text(e, name);

    private HostDevice A => hosts.A;
    private HostDevice B => hosts.B;

    /// <summary>Follows wait_for_work (since the last update seen) until the item is terminal (60 s at most).</summary>
    private static async Task<JsonElement> FinishedAsync(HostDevice host, string workId)
    {
        long since = 0;
        for (var deadline = DateTime.UtcNow.AddSeconds(60); ;)
        {
            var work = await host.CallAsync("wait_for_work", new() { ["work_id"] = workId, ["timeout_seconds"] = 5, ["since"] = since });
            if (!work.TryGetProperty("isTerminal", out var done) || done.GetBoolean() || DateTime.UtcNow > deadline) return work;
            since = work.GetProperty("updatedUtcMs").GetInt64();
        }
    }

    /// <summary>Polls get_work_status until the item has the status (20 s at most).</summary>
    private static async Task<JsonElement> StatusAsync(HostDevice host, string workId, string status)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(20); ; await Task.Delay(50))
        {
            var work = await host.CallAsync("get_work_status", new() { ["work_id"] = workId });
            if (Text(work, "status") == status || DateTime.UtcNow > deadline) return work;
        }
    }

    [Fact]
    public async Task Work_assigned_to_the_peer_is_done_by_its_model_profile_and_kept_in_the_ledger()
    {
        var handle = await A.CallAsync("assign_work", new() { ["peer"] = "B", ["title"] = "Notes", ["goal"] = "Summarise the notes", ["provider"] = "stand-in" });
        var id = Text(handle, "workId");
        var done = await FinishedAsync(A, id);
        Assert.Equal(("Completed", "openai-chat-compatible model-x: SUMMARISE THE NOTES"), (Text(done, "status"), Text(done, "lastReplyText")));
        Assert.Contains(hosts.Api.Calls, c => c.Key == hosts.Key && c.Prompt.Contains("Summarise the notes"));

        var status = await A.CallAsync("get_work_status", new() { ["work_id"] = id });
        Assert.Equal(("Outbound", B.Id, "Completed"), (Text(status, "direction"), Text(status, "peerDeviceId"), Text(status, "status")));
        Assert.Contains(id, (await A.CallAsync("list_work")).EnumerateArray().Select(w => Text(w, "workId")));
        var inbound = (await B.CallAsync("list_work")).EnumerateArray().Single(w => Text(w, "workId") == id);
        Assert.Equal(("Inbound", "Completed"), (Text(inbound, "direction"), Text(inbound, "status")));
    }

    [Fact]
    public async Task Local_work_takes_progress_reports_and_the_first_completion_wins()
    {
        var handle = await A.CallAsync("assign_local_work", new() { ["title"] = "Nap", ["goal"] = "Wait a little", ["job"] = "sleep", ["job_arguments"] = new[] { "2" } });
        var id = Text(handle, "workId");
        await StatusAsync(A, id, "Running");

        var progress = await A.CallAsync("report_work_progress", new() { ["work_id"] = id, ["note"] = "halfway", ["progress_percent"] = 50 });
        Assert.Equal(("halfway", 50), (Text(progress, "lastNote"), progress.GetProperty("progressPercent").GetInt32()));
        var completed = await A.CallAsync("complete_work", new() { ["work_id"] = id, ["summary"] = "napped", ["artifacts"] = new[] { "Agent Handoff/nap/log.txt" } });
        Assert.Equal(("Completed", "napped"), (Text(completed, "status"), Text(completed, "lastReplyText")));
        var again = await A.CallAsync("complete_work", new() { ["work_id"] = id, ["summary"] = "napped twice" });
        Assert.StartsWith("only inbound or local work that is still active", Text(again, "error"));
        Assert.Equal("napped", Text(await A.CallAsync("get_work_status", new() { ["work_id"] = id }), "lastReplyText"));
    }

    [Fact]
    public async Task Canceling_work_stops_it_on_the_peer_and_in_both_ledgers()
    {
        var id = Text(await A.CallAsync("assign_work", new() { ["peer"] = "B", ["title"] = "Long", ["goal"] = "Wait long", ["job"] = "sleep", ["job_arguments"] = new[] { "60" } }), "workId");
        await StatusAsync(A, id, "Running");

        var canceled = await A.CallAsync("cancel_work", new() { ["work_id"] = id });
        Assert.Equal("Canceled", Text(canceled, "status"));
        Assert.Equal("Canceled", Text(await StatusAsync(B, id, "Canceled"), "status"));
    }

    [Fact]
    public async Task A_fanout_to_the_peer_and_this_device_is_followed_to_its_end_as_one_group()
    {
        var fanout = await A.CallAsync("assign_work_fanout", new()
        {
            ["items"] = new object[]
            {
                new { peerDeviceId = "B", title = "Apples", goal = "Count the apples", provider = "stand-in" },
                new { peerDeviceId = "local", title = "Pears", goal = "Count the pears", provider = "stand-in" },
            },
        });
        Assert.Equal(2, fanout.GetProperty("assigned").GetInt32());
        var group = Text(fanout, "groupId");

        JsonElement waited;
        long since = 0;
        for (var deadline = DateTime.UtcNow.AddSeconds(60); ; since = waited.GetProperty("updatedUtcMs").GetInt64())
        {
            waited = await A.CallAsync("wait_for_group", new() { ["group_id"] = group, ["timeout_seconds"] = 5, ["since"] = since });
            if (waited.GetProperty("allTerminal").GetBoolean() || DateTime.UtcNow > deadline) break;
        }
        Assert.False(waited.GetProperty("anyFailed").GetBoolean());
        Assert.Equal(["openai-chat-compatible model-x: COUNT THE APPLES", "openai-chat-compatible model-x: COUNT THE PEARS"],
            waited.GetProperty("items").EnumerateArray().Select(w => Text(w, "lastReplyText")).Order());
    }

    [Fact]
    public async Task Csharp_runs_here_and_on_the_peer()
    {
        foreach (var (host, peer) in new[] { (A, "local"), (A, "B") })
        {
            var handle = await host.CallAsync("run_csharp", new()
            {
                ["peer"] = peer, ["title"] = "Sum", ["source"] = "Console.WriteLine(\"sum \" + (int.Parse(Swarm.Args[0]) + 2));", ["arguments"] = new[] { "3" },
            });
            var done = await FinishedAsync(host, Text(handle, "workId"));
            Assert.Equal("Completed", Text(done, "status"));
            Assert.Contains("sum 5", Text(done, "lastReplyText"));
        }
    }

    [Fact]
    public async Task Capabilities_and_device_maintenance_here_and_on_the_peer()
    {
        var local = await A.CallAsync("list_agent_capabilities");
        Assert.Contains(local.GetProperty("providers").EnumerateArray(), p => Text(p, "id") == "stand-in" && p.GetProperty("available").GetBoolean());
        Assert.Contains(local.GetProperty("jobs").EnumerateArray(), j => Text(j, "jobId") == "sleep");
        Assert.Contains(local.GetProperty("deviceActions").EnumerateArray(), a => Text(a, "id") == FolderDevicePlatform.CleanActionId);
        var remote = await A.CallAsync("list_agent_capabilities", new() { ["peer"] = "B" });
        Assert.Equal(B.Id, Text(remote, "deviceId"));
        Assert.Contains(remote.GetProperty("readiness").GetProperty("checks").EnumerateArray(), c => Text(c, "id") == "folder");

        var report = await A.CallAsync("device_maintenance", new() { ["peer"] = "local", ["action"] = "readiness.report" });
        Assert.Equal("Completed", Text(await FinishedAsync(A, Text(report, "workId")), "status"));

        B.Host.Peers.SetTrustedForFileServe(A.Id, true);
        var leftover = B.Write("looked-after/left.tmp", "x");
        var clean = await A.CallAsync("device_maintenance", new() { ["peer"] = "B", ["action"] = FolderDevicePlatform.CleanActionId });
        var done = await FinishedAsync(A, Text(clean, "workId"));
        Assert.Equal(("Completed", $"Deleted 1 leftover file(s) from {Path.GetDirectoryName(leftover)}."), (Text(done, "status"), Text(done, "lastReplyText")));
        Assert.False(File.Exists(leftover));
    }

    /// <summary>
    /// The pair with agent bridges on, a FolderDevicePlatform over each root's "looked-after" folder,
    /// a "sleep" job, and the "stand-in" profile on both hosts.
    /// </summary>
    public sealed class WorkHosts : TwoHosts, IAsyncLifetime
    {
        private readonly string _variable = "CYRINIX_TEST_HOSTWORK_" + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

        public ModelApiServer Api { get; } = new();
        public string Key { get; } = "key-" + Guid.NewGuid().ToString("N");

        protected override void Configure(CyriNixHostOptions options)
        {
            options.EnableAgentBridgeByDefault = true;
            options.DevicePlatform = new FolderDevicePlatform(Directory.CreateDirectory(Path.Combine(options.DataDirectory, "..", "looked-after")).FullName);
            Directory.CreateDirectory(options.DataDirectory);
            File.WriteAllText(Path.Combine(options.DataDirectory, "jobs.json"), """[{ "id": "sleep", "command": "/bin/sleep", "allowArguments": true }]""");
        }

        async Task IAsyncLifetime.InitializeAsync()
        {
            Environment.SetEnvironmentVariable(_variable, Key);
            await InitializeAsync();
            foreach (var host in new[] { A, B })
                host.Host.Settings.UpsertAgentProviderProfile(new AgentProviderProfile
                {
                    Id = "stand-in", DisplayName = "Stand-in", Kind = "openai-chat-compatible", Endpoint = Api.BaseUrl, Model = "model-x", Credential = "$" + _variable,
                });
        }

        async Task IAsyncLifetime.DisposeAsync()
        {
            await DisposeAsync();
            Api.Dispose();
            Environment.SetEnvironmentVariable(_variable, null);
        }
    }
}
