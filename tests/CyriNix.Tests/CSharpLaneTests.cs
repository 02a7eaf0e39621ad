/*
 * The C# lane through the provider router as CyriNixHost wires it: settings, the device's CSharpScriptLibrary and
 * Agent Handoff folder, and "trusted" the only peer marked 'Always allow'; the router's CSharpAgentHandler finds the
 * runner with LocateRunner (the CyriNix.Mcp program the build places beside the tests). What the lane adds to the
 * runner: the settings switch, the tier by trust, saved scripts, progress notes, staged artifacts, timeouts, the reply.
 */
using System.Diagnostics;
using System.Text.Json;
using CyriNix.Core.Messaging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyriNix.Tests;

public sealed class CSharpLaneTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("cyrinix-csharp-lane-").FullName;
    private readonly List<(string Note, IReadOnlyList<string>? Artifacts)> _reports = [];
    private readonly CSharpScriptLibrary _scripts;
    private readonly PairedPeerStore _store;
    private readonly AppSettings _settings;
    private readonly ProviderRoutingAgentHandler _router;

    public CSharpLaneTests()
    {
        _scripts = new(Path.Combine(_root, "csharp-scripts"), NullLogger<CSharpScriptLibrary>.Instance);
        _store = new PairedPeerStore(Path.Combine(_root, "peers.db"));
        _settings = new AppSettings(_store, Path.Combine(_root, "Shared"));
        _router = new ProviderRoutingAgentHandler(_settings, new LocalAgentProviderManager(_settings, NullLogger<LocalAgentProviderManager>.Instance),
            TimeSpan.FromMinutes(1), NullLoggerFactory.Instance, handoffFolder: () => Handoff, csharpScripts: _scripts,
            isPeerTrusted: id => id == "trusted");
    }

    public void Dispose()
    {
        _router.Dispose();
        _store.Dispose();
        Directory.Delete(_root, true);
    }

    private string Handoff => Path.Combine(_root, "Agent Handoff");

    private Task<string> RunAsync(SwarmWorkRequestBody work, string peer = "paired") =>
        _router.HandleAsync(new InboundAgentMessage
            {
                PeerDeviceId = peer, PeerDisplayName = peer, MessageId = Guid.NewGuid().ToString("N"), ConversationId = "c",
                Kind = "swarm.work.v1", Text = JsonSerializer.Serialize(work),
            }, new Sink(_reports), new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token);

    private sealed class Sink(List<(string, IReadOnlyList<string>?)> reports) : IWorkProgressSink
    {
        public void Report(string status, string note, int? progressPercent = null, IReadOnlyList<string>? artifacts = null)
        {
            lock (reports) reports.Add((note, artifacts));
        }
    }

    [Fact]
    public async Task Csharp_source_from_a_paired_peer_runs_with_its_arguments_progress_and_a_staged_artifact()
    {
        var input = Path.Combine(_root, "input.txt");
        File.WriteAllText(input, "data");
        var reply = await RunAsync(new SwarmWorkRequestBody
        {
            HandoffName = "inventory", JobArguments = [input, "two words"],
            CSharpSource = """Console.WriteLine("args: " + string.Join("|", Swarm.Args)); Swarm.Progress("half way"); Swarm.Artifact(Swarm.Args[0]);""",
        });

        Assert.StartsWith("C# program finished", reply);
        Assert.Contains($"args: {input}|two words", reply);
        var staged = Path.Combine(Handoff, "inventory", "input.txt");
        Assert.Equal("data", File.ReadAllText(staged));
        Assert.Contains("Artifacts: " + staged, reply);
        Assert.Contains(_reports, r => r.Note == "half way");
        Assert.Contains(_reports, r => r.Artifacts?.SequenceEqual([staged]) == true);
    }

    [Fact]
    public async Task Csharp_save_as_keeps_the_program_that_csharp_script_runs_by_name()
    {
        var saved = await RunAsync(new SwarmWorkRequestBody { CSharpSource = "Console.WriteLine(\"hi \" + Swarm.Args.Length);", CSharpSaveAs = "greet" });
        Assert.Contains("hi 0", saved);
        Assert.Equal(["greet"], _scripts.List());

        var again = await RunAsync(new SwarmWorkRequestBody { CSharpScript = "greet", JobArguments = ["a", "b"] }, peer: "other");
        Assert.StartsWith("C# script 'greet' finished", again);
        Assert.Contains("hi 2", again);

        Assert.StartsWith("[agent error] No C# script named 'nope'", await RunAsync(new SwarmWorkRequestBody { CSharpScript = "nope" }));
        Assert.StartsWith("[agent error] 'Bad Name' is not a valid C# script name",
            await RunAsync(new SwarmWorkRequestBody { CSharpSource = "return 0;", CSharpSaveAs = "Bad Name" }));
    }

    [Fact]
    public async Task With_csharp_turned_off_in_settings_the_order_is_refused_with_the_settings_hint()
    {
        _settings.AgentCSharpEnabled = false;
        Assert.StartsWith("[agent error] This computer does not run C# for paired devices (Settings →",
            await RunAsync(new SwarmWorkRequestBody { CSharpSource = "Console.WriteLine(1);" }));
        Assert.Empty(Directory.GetFileSystemEntries(_root, "Agent Handoff"));
    }

    [Theory]
    [InlineData("paired", """File.WriteAllText("out.txt", "x");""", "refused in the read-only tier")]
    [InlineData("trusted", """System.Diagnostics.Process.Start("true");""", "refused in the read-write tier")]
    [InlineData("trusted", """File.WriteAllText("out.txt", "x");""", "finished")]
    public async Task A_paired_peer_gets_the_read_only_tier_and_a_trusted_peer_read_write(string peer, string source, string outcome)
    {
        var reply = await RunAsync(new SwarmWorkRequestBody { CSharpSource = source, HandoffName = "tier" }, peer);
        Assert.Contains(outcome, reply.Split('\n')[0]);
        Assert.Equal(outcome == "finished", File.Exists(Path.Combine(Handoff, "tier", "out.txt")));
    }

    [Fact]
    public async Task A_program_that_hangs_without_output_is_stopped_at_the_orders_idle_timeout()
    {
        var watch = Stopwatch.StartNew();
        var reply = await RunAsync(new SwarmWorkRequestBody { CSharpSource = "Thread.Sleep(Timeout.Infinite);", IdleTimeoutSeconds = 2 });
        Assert.StartsWith("[agent error] C# program was stopped.", reply);
        Assert.Contains("idle timeout", reply);
        Assert.InRange(watch.Elapsed.TotalSeconds, 2, 30);
    }

    [Fact]
    public void Checkout_scripts_are_offered_to_the_peers_the_checkout_allows_and_to_this_device()
    {
        var checkout = Path.Combine(_root, "checkout");
        Directory.CreateDirectory(Path.Combine(checkout, "CyriNix", "jobs"));
        File.WriteAllText(Path.Combine(checkout, "CyriNix", "jobs", "report.cs"), "return 0;");
        var scripts = new CSharpScriptLibrary(Path.Combine(_root, "none"), NullLogger<CSharpScriptLibrary>.Instance,
            beginningVersion: () => [new RepositoryUpdateTarget { Id = "app", RepositoryPath = checkout, Enabled = true, AllowedPeerDeviceIds = ["peer-a"] }],
            isLocalDevice: id => id == "me");

        Assert.Equal(["app/report"], scripts.List());
        Assert.Equal("return 0;", scripts.Load("app/report", "peer-a"));
        Assert.Equal("return 0;", scripts.Load("app/report", "me"));
        Assert.Null(scripts.Load("app/report", "peer-b"));
    }
}
