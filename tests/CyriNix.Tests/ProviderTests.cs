/*
 * Agent providers between two paired devices on loopback. Each device is an agent-lane device
 * (AgentLaneTests.Device) with the pieces CyriNixHost joins to it: settings, subscriptions, the provider
 * manager, device maintenance over a FolderDevicePlatform, the capability service (answering on the LAN
 * listener) and the provider router as B's inbound handler. Model APIs are the ModelApi stand-in, vendor
 * CLIs the VendorCli stand-in; keys live in environment variables with names of the test's own.
 */
using System.Net;
using System.Security.Cryptography;
using CyriNix.Core.Maintenance;
using CyriNix.Core.Messaging;
using CyriNix.Core.Protocol;
using CyriNix.Core.Services;
using CyriNix.StandIns;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyriNix.Tests;

public sealed class ProviderTests(ProviderTests.Fixture f) : IClassFixture<ProviderTests.Fixture>
{
    [Theory]
    [InlineData("openai-responses")]
    [InlineData("openai-chat-compatible")]
    [InlineData("anthropic")]
    [InlineData("gemini")]
    public async Task Work_for_an_api_provider_reaches_the_model_with_the_prompt_and_the_profile_key(string kind)
    {
        var key = f.Profile(kind, kind);
        var record = await f.AssignAsync(new SwarmWorkRequestBody { Goal = "Summarise the notes", RequestedProviderId = kind });
        Assert.Equal(("Completed", $"{kind} model-{kind}: SUMMARISE THE NOTES"), (record.Status, record.LastReplyText));
        Assert.Contains(f.Api.Calls, c => c.Api == kind && c.Key == key && c.Prompt.Contains("Summarise the notes"));
    }

    [Fact]
    public async Task Automatic_choice_skips_a_provider_that_fails_sign_in_and_says_so_and_fails_when_none_is_left()
    {
        f.ResetProfiles();
        f.B.Settings.UpsertAgentProviderProfile(new AgentProviderProfile { Id = "claude", DisplayName = "Claude", Kind = "command-line", Command = f.VendorCli("claude") });
        var key = f.Profile("openai", "openai-responses");
        var answered = await f.AssignAsync(new SwarmWorkRequestBody { Goal = "Tidy the desk" });
        Assert.Equal("Completed", answered.Status);
        Assert.StartsWith("openai-responses model-openai-responses: TIDY THE DESK\n\nNote: Claude needs to be signed in again", answered.LastReplyText);

        f.ResetProfiles();
        var failed = await f.AssignAsync(new SwarmWorkRequestBody { Goal = "Tidy again" });
        Assert.Equal("Failed", failed.Status);
        Assert.Contains("No agent provider is ready on this computer", failed.LastError);
        Assert.DoesNotContain(f.Api.Calls, c => c.Key == key && c.Prompt.Contains("Tidy again"));
    }

    [Fact]
    public async Task The_local_model_runs_an_allowed_job_through_the_router_and_is_refused_one_that_is_not()
    {
        f.B.Settings.UpsertAgentProviderProfile(new AgentProviderProfile { Id = "ollama", DisplayName = "Ollama", Kind = "ollama", Endpoint = f.Api.BaseUrl, Model = "tiny" });
        var ran = await f.AssignAsync(new SwarmWorkRequestBody { Goal = """run_job {"job_id":"hello","arguments":["world"]}""", RequestedProviderId = "ollama" });
        Assert.Equal("Completed", ran.Status);
        Assert.StartsWith("ollama tiny: done: ", ran.LastReplyText);
        Assert.Contains("hello world", ran.LastReplyText);

        var refused = await f.AssignAsync(new SwarmWorkRequestBody { Goal = """run_job {"job_id":"secret"}""", RequestedProviderId = "ollama" });
        Assert.Equal("ollama tiny: done: Refused: job 'secret' is not allowed for this request. Allowed jobs: hello.", refused.LastReplyText);
    }

    [Fact]
    public async Task The_catalogue_lists_providers_jobs_csharp_and_readiness_and_a_peer_gets_it_signed()
    {
        var local = await f.B.Capabilities.GetLocalAsync();
        Assert.Contains(local.Providers, p => p.Id == "openrouter" && !p.Available && p.Status.Contains("OPENROUTER_API_KEY"));
        Assert.Contains(local.Jobs, j => j.JobId == "hello");
        Assert.NotNull(local.CSharp);
        Assert.Contains(local.Readiness!.Checks, c => c.Id == "agent-providers");
        Assert.Contains(local.Readiness.Checks, c => c.Id == "folder");

        var remote = await f.A.Capabilities.GetPeerAsync(f.B.D.Id);
        Assert.Equal((f.B.D.Id, true), (remote.DeviceId, remote.Jobs.Single(j => j.JobId == "hello").Available));
        Assert.Same(remote, f.A.Capabilities.GetCachedPeer(f.B.D.Id)!.Snapshot);
    }

    [Fact]
    public async Task A_capability_query_with_a_bad_mac_or_a_replayed_nonce_gets_no_answer()
    {
        var remote = new IPEndPoint(IPAddress.Loopback, f.A.D.Port);
        CyriNixEnvelope Query(byte[] secret)
        {
            var envelope = new CyriNixEnvelope
            {
                Kind = EnvelopeKind.AgentCapabilityQuery, TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                Nonce = Guid.NewGuid().ToString("N"), SenderDeviceId = f.A.D.Id, SenderDisplayName = "A", Body = """{"requestId":"r1"}""",
            };
            EnvelopeCodec.Sign(envelope, secret);
            return envelope;
        }

        Assert.Null(await f.B.Capabilities.HandleEnvelopeAsync(Query(RandomNumberGenerator.GetBytes(32)), remote, default));
        var query = Query(f.B.D.Peers.Get(f.A.D.Id)!.SharedSecret);
        Assert.NotNull(await f.B.Capabilities.HandleEnvelopeAsync(query, remote, default));
        Assert.Null(await f.B.Capabilities.HandleEnvelopeAsync(query, remote, default));
    }

    [Fact]
    public async Task A_device_order_runs_its_action_for_a_trusted_peer_only_and_an_unknown_action_is_refused_with_the_list()
    {
        File.WriteAllText(Path.Combine(f.B.Folder, "left.tmp"), "x");
        var order = new SwarmWorkRequestBody { Goal = "Clean up", DeviceAction = FolderDevicePlatform.CleanActionId };
        Assert.Contains("is not trusted to run 'folder.clean'", (await f.AssignAsync(order)).LastError);
        Assert.True(File.Exists(Path.Combine(f.B.Folder, "left.tmp")));

        var peer = f.B.D.Peers.Get(f.A.D.Id)!;
        peer.TrustedForFileServe = true;
        f.B.D.Peers.Upsert(peer);
        var done = await f.AssignAsync(order);
        Assert.Equal(("Completed", $"Deleted 1 leftover file(s) from {f.B.Folder}."), (done.Status, done.LastReplyText));

        var unknown = await f.AssignAsync(new SwarmWorkRequestBody { Goal = "Fly", DeviceAction = "drone.fly" });
        Assert.Contains("Unknown device action 'drone.fly'. Available actions: readiness.report, folder.clean.", unknown.LastError);
    }

    public sealed class Fixture : IAsyncLifetime
    {
        private readonly string _run = Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

        public ModelApiServer Api { get; } = new();
        public Node A { get; private set; } = null!;
        public Node B { get; private set; } = null!;

        public async Task InitializeAsync()
        {
            A = await Node.StartAsync("A");
            B = await Node.StartAsync("B");
            AgentLaneTests.Device.Pair(A.D, B.D);
            File.WriteAllText(B.D.Jobs.FilePath, $$"""
                [{ "id": "hello", "command": "/bin/echo hello", "allowArguments": true, "allowedPeerDeviceIds": ["{{A.D.Id}}"] },
                 { "id": "secret", "command": "/bin/echo secret", "allowedPeerDeviceIds": ["someone-else"] }]
                """);
        }

        private string KeyVariable(string id) => $"CYRINIX_TEST_{_run}_{id.Replace('-', '_').ToUpperInvariant()}";

        /// <summary>B back to the built-in profiles, none of the test's keys set.</summary>
        public void ResetProfiles()
        {
            B.Settings.AgentProviderProfiles = [];
            foreach (var name in Environment.GetEnvironmentVariables().Keys.Cast<string>().Where(n => n.StartsWith(KeyVariable(""))))
                Environment.SetEnvironmentVariable(name, null);
        }

        /// <summary>Points B's profile <paramref name="id"/> at the stand-in with a key in its own variable; returns the key.</summary>
        public string Profile(string id, string kind)
        {
            var key = "key-" + Guid.NewGuid().ToString("N");
            Environment.SetEnvironmentVariable(KeyVariable(id), key);
            B.Settings.UpsertAgentProviderProfile(new AgentProviderProfile
            {
                Id = id, DisplayName = id, Kind = kind, Endpoint = Api.BaseUrl, Model = "model-" + kind, Credential = "$" + KeyVariable(id),
            });
            return key;
        }

        /// <summary>A script in B's folder that runs the VendorCli stand-in as <paramref name="cli"/>, signed out.</summary>
        public string VendorCli(string cli)
        {
            var path = Path.Combine(B.D.Dir, cli);
            File.WriteAllText(path, $"#!/bin/sh\nVENDOR_CLI_HOME='{B.D.Dir}' exec '{Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet"}' '{Path.Combine(AppContext.BaseDirectory, "VendorCli.dll")}' {cli} \"$@\"\n");
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        /// <summary>Assigns the work from A to B and waits for A's ledger to finish it.</summary>
        public async Task<WorkAuditRecord> AssignAsync(SwarmWorkRequestBody request)
        {
            var handle = A.D.Messaging.AssignWork(B.D.Id, request);
            for (var deadline = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < deadline; await Task.Delay(50))
                if (A.D.Audit.Get(handle.WorkId) is { IsTerminal: true } record)
                    return record;
            throw new TimeoutException("The work did not finish in time.");
        }

        public async Task DisposeAsync()
        {
            await A.DisposeAsync();
            await B.DisposeAsync();
            Api.Dispose();
        }
    }

    /// <summary>An agent-lane device with the provider side joined as CyriNixHost joins it.</summary>
    public sealed class Node : IAsyncDisposable
    {
        private LanListener _listener = null!;

        private Node(AgentLaneTests.Device device)
        {
            D = device;
            Folder = Directory.CreateDirectory(Path.Combine(device.Dir, "looked-after")).FullName;
            Settings = new AppSettings(device.Peers, device.Dir) { AgentBridgeEnabled = true };
            Subscriptions = new AgentSubscriptionService(Settings, NullLoggerFactory.Instance);
            Providers = new LocalAgentProviderManager(Settings, NullLogger<LocalAgentProviderManager>.Instance, subscriptions: Subscriptions);
            var health = new AgentProviderHealth();
            Maintenance = new DeviceMaintenanceService(new FolderDevicePlatform(Folder),
                () => new DeviceMaintenanceContext(false, device.Audit.HasInboundInFlight(), device.Dir, TimeSpan.Zero),
                NullLogger.Instance, [new AgentProviderReadinessProbe(Settings, Subscriptions, health)]);
            var scripts = new CSharpScriptLibrary(Path.Combine(device.Dir, "csharp-scripts"), NullLogger<CSharpScriptLibrary>.Instance);
            Capabilities = new AgentCapabilityService(device.Peers, device.Client, Providers,
                localIdentity: () => (device.Id, device.Name, "linux"),
                agentBridgeEnabled: () => Settings.AgentBridgeEnabled,
                defaultProviderId: () => Settings.DefaultAgentProviderId,
                defaultExecutionMode: () => Settings.DefaultAgentExecutionMode,
                NullLogger<AgentCapabilityService>.Instance,
                jobs: () => device.Jobs.Describe(),
                csharp: () => new CSharpCapabilityDescriptor { Available = CSharpAgentHandler.LocateRunner() is not null, Scripts = scripts.List() },
                localJobs: () => device.Jobs.Describe(includeLocalOnly: true),
                maintenance: Maintenance,
                jobsForPeer: peer => device.Jobs.Describe(forPeerDeviceId: peer));
            var router = new ProviderRoutingAgentHandler(Settings, Providers, TimeSpan.FromSeconds(45), NullLoggerFactory.Instance,
                device.Jobs, () => Settings.AgentHandoffFolder, scripts,
                isPeerTrusted: peer => device.Peers.Get(peer) is { TrustedForFileServe: true },
                artifactReturner: new FileTransferWorkArtifactReturner(device.Files),
                isLocalExecution: peer => peer == device.Id,
                maintenance: Maintenance, subscriptions: Subscriptions, health: health, mcpServer: () => null);
            device.Messaging.SetInboundHandler(router);
        }

        public AgentLaneTests.Device D { get; }
        public string Folder { get; }
        public AppSettings Settings { get; }
        public AgentSubscriptionService Subscriptions { get; }
        public LocalAgentProviderManager Providers { get; }
        public DeviceMaintenanceService Maintenance { get; }
        public AgentCapabilityService Capabilities { get; }

        public static async Task<Node> StartAsync(string name)
        {
            var node = new Node(await AgentLaneTests.Device.StartAsync(name, listenPort: null, bridge: false));
            node._listener = new LanListener(0, async (env, remote, ct) => await node.Capabilities.HandleEnvelopeAsync(env, remote, ct)
                ?? await node.D.Messaging.HandleEnvelopeAsync(env, remote, ct), NullLogger<LanListener>.Instance, bindAddress: IPAddress.Loopback);
            await node._listener.StartAsync(default);
            node.D.Port = node._listener.ActualPort;
            return node;
        }

        public async ValueTask DisposeAsync()
        {
            await _listener.DisposeAsync();
            await D.DisposeAsync();
        }
    }
}
