/*
 * Agent providers on two paired CyriNix hosts (TwoHosts), B's device platform the FolderDevicePlatform
 * stand-in: work assigned from A runs through the provider router B's host installs. Model APIs are the
 * ModelApi stand-in, vendor CLIs the VendorCli stand-in; keys live in environment variables with names of
 * the test's own. Opens sockets: run inside `unshare -n`.
 */
using System.Net;
using System.Security.Cryptography;
using CyriNix.Core.Messaging;
using CyriNix.Core.Protocol;
using CyriNix.Core.Services;
using CyriNix.StandIns;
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
    public async Task Automatic_choice_past_a_provider_that_fails_sign_in_fails_with_the_reason_when_none_is_left()
    {
        // (The next provider answering, with the note, is CliAgentTests' expired sign-in case.)
        f.ResetProfiles();
        f.H.Settings.UpsertAgentProviderProfile(new AgentProviderProfile { Id = "claude", DisplayName = "Claude", Kind = "command-line", Command = f.VendorCli("claude") });
        var failed = await f.AssignAsync(new SwarmWorkRequestBody { Goal = "Tidy the desk" });
        Assert.Equal("Failed", failed.Status);
        Assert.StartsWith("[agent error] No other agent provider is ready on this computer. Sign in", failed.LastError);
        Assert.Contains("\n\nNote: Claude needs to be signed in again on this computer", failed.LastError);
    }

    [Fact]
    public async Task The_local_model_runs_an_allowed_job_through_the_router_and_is_refused_one_that_is_not()
    {
        f.H.Settings.UpsertAgentProviderProfile(new AgentProviderProfile { Id = "ollama", DisplayName = "Ollama", Kind = "ollama", Endpoint = f.Api.BaseUrl, Model = "tiny" });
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
        var local = await f.H.AgentCapabilities.GetLocalAsync();
        Assert.Contains(local.Providers, p => p.Id == "openrouter" && !p.Available && p.Status.Contains("OPENROUTER_API_KEY"));
        Assert.Contains(local.Jobs, j => j.JobId == "hello");
        Assert.NotNull(local.CSharp);
        Assert.Contains(local.Readiness!.Checks, c => c.Id == "agent-providers");
        Assert.Contains(local.Readiness.Checks, c => c.Id == "folder");
        f.H.Settings.AgentCSharpEnabled = false;
        var withoutCSharp = (await f.H.AgentCapabilities.GetLocalAsync()).CSharp!;
        f.H.Settings.AgentCSharpEnabled = true;
        Assert.Equal((false, "disabled"), (withoutCSharp.Available, withoutCSharp.Status));

        var remote = await f.A.Host.AgentCapabilities.GetPeerAsync(f.B.Id);
        Assert.Equal((f.B.Id, true), (remote.DeviceId, remote.Jobs.Single(j => j.JobId == "hello").Available));
        Assert.Same(remote, f.A.Host.AgentCapabilities.GetCachedPeer(f.B.Id)!.Snapshot);
    }

    [Fact]
    public async Task A_capability_query_with_a_bad_mac_or_a_replayed_nonce_gets_no_answer()
    {
        var remote = new IPEndPoint(IPAddress.Loopback, 0);
        CyriNixEnvelope Query(byte[] secret)
        {
            var envelope = new CyriNixEnvelope
            {
                Kind = EnvelopeKind.AgentCapabilityQuery, TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                Nonce = Guid.NewGuid().ToString("N"), SenderDeviceId = f.A.Id, SenderDisplayName = "A", Body = """{"requestId":"r1"}""",
            };
            EnvelopeCodec.Sign(envelope, secret);
            return envelope;
        }

        Assert.Null(await f.H.AgentCapabilities.HandleEnvelopeAsync(Query(RandomNumberGenerator.GetBytes(32)), remote, default));
        var query = Query(f.H.Peers.Get(f.A.Id)!.SharedSecret);
        Assert.NotNull(await f.H.AgentCapabilities.HandleEnvelopeAsync(query, remote, default));
        Assert.Null(await f.H.AgentCapabilities.HandleEnvelopeAsync(query, remote, default));
    }

    [Fact]
    public async Task A_device_order_runs_for_a_trusted_peer_only_an_api_model_or_with_no_provider_named_and_no_api_key_the_local_model_picks_its_action_from_the_goal_and_an_unknown_action_is_refused_with_the_list()
    {
        File.WriteAllText(Path.Combine(f.Folder, "left.tmp"), "x");
        var order = new SwarmWorkRequestBody { Goal = "Clean up", DeviceAction = FolderDevicePlatform.CleanActionId };
        Assert.Contains("is not trusted to run 'folder.clean'", (await f.AssignAsync(order)).LastError);
        Assert.True(File.Exists(Path.Combine(f.Folder, "left.tmp")));

        var peer = f.H.Peers.Get(f.A.Id)!;
        peer.TrustedForFileServe = true;
        f.H.Peers.Upsert(peer);
        foreach (var kind in new[] { "openai-chat-compatible", "anthropic" })
        {
            File.WriteAllText(Path.Combine(f.Folder, "left.tmp"), "x");
            var key = f.Profile(kind, kind);
            var done = await f.AssignAsync(new SwarmWorkRequestBody { Goal = "Clear the leftover files with folder.clean", ExecutionMode = "device", RequestedProviderId = kind });
            Assert.Equal(("Completed", $"Deleted 1 leftover file(s) from {f.Folder}."), (done.Status, done.LastReplyText));
            Assert.Contains(f.Api.Calls, c => c.Api == kind && c.Key == key && c.Prompt.Contains("folder.clean: Delete the leftover .tmp files"));
        }

        f.ResetProfiles();
        f.H.Settings.UpsertAgentProviderProfile(new AgentProviderProfile { Id = "ollama", DisplayName = "Ollama", Kind = "ollama", Endpoint = f.Api.BaseUrl, Model = "tiny" });
        File.WriteAllText(Path.Combine(f.Folder, "left.tmp"), "x");
        var local = await f.AssignAsync(new SwarmWorkRequestBody { Goal = "Clear the leftover files with folder.clean", ExecutionMode = "device" });
        Assert.Equal(("Completed", $"Deleted 1 leftover file(s) from {f.Folder}."), (local.Status, local.LastReplyText));
        Assert.Contains(f.Api.Calls, c => c.Api == "ollama" && c.Prompt.Contains("folder.clean"));

        var unknown = await f.AssignAsync(new SwarmWorkRequestBody { Goal = "Fly", DeviceAction = "drone.fly" });
        Assert.Contains("Unknown device action 'drone.fly'. Available actions: readiness.report, folder.clean.", unknown.LastError);
    }

    public sealed class Fixture : TwoHosts, IAsyncLifetime
    {
        private readonly string _run = Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

        public ModelApiServer Api { get; } = new();
        public CyriNixHost H => B.Host;
        public string Folder => Path.Combine(B.Root, "looked-after");

        protected override void Configure(CyriNixHostOptions options)
            => options.DevicePlatform = new FolderDevicePlatform(Directory.CreateDirectory(Path.Combine(options.DataDirectory, "..", "looked-after")).FullName);

        public new async Task InitializeAsync()
        {
            await base.InitializeAsync();
            H.Settings.AgentBridgeEnabled = true;
            H.ApplyAgentBridgeSetting();
            File.WriteAllText(H.Jobs.FilePath, $$"""
                [{ "id": "hello", "command": "/bin/echo hello", "allowArguments": true, "allowedPeerDeviceIds": ["{{A.Id}}"] },
                 { "id": "secret", "command": "/bin/echo secret", "allowedPeerDeviceIds": ["someone-else"] }]
                """);
        }

        private string KeyVariable(string id) => $"CYRINIX_TEST_{_run}_{id.Replace('-', '_').ToUpperInvariant()}";

        /// <summary>B back to the built-in profiles, none of the test's keys set.</summary>
        public void ResetProfiles()
        {
            H.Settings.AgentProviderProfiles = [];
            foreach (var name in Environment.GetEnvironmentVariables().Keys.Cast<string>().Where(n => n.StartsWith(KeyVariable(""))))
                Environment.SetEnvironmentVariable(name, null);
        }

        /// <summary>Points B's profile <paramref name="id"/> at the stand-in with a key in its own variable; returns the key.</summary>
        public string Profile(string id, string kind)
        {
            var key = "key-" + Guid.NewGuid().ToString("N");
            Environment.SetEnvironmentVariable(KeyVariable(id), key);
            H.Settings.UpsertAgentProviderProfile(new AgentProviderProfile
            {
                Id = id, DisplayName = id, Kind = kind, Endpoint = Api.BaseUrl, Model = "model-" + kind, Credential = "$" + KeyVariable(id),
            });
            return key;
        }

        /// <summary>A script in B's folder that runs the VendorCli stand-in as <paramref name="cli"/>, signed out.</summary>
        public string VendorCli(string cli)
        {
            var path = B.Write(cli, $"#!/bin/sh\nVENDOR_CLI_HOME='{B.Root}' exec '{Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet"}' '{Path.Combine(AppContext.BaseDirectory, "VendorCli.dll")}' {cli} \"$@\"\n");
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        /// <summary>Assigns the work from A to B and waits for A's ledger to finish it.</summary>
        public async Task<WorkAuditRecord> AssignAsync(SwarmWorkRequestBody request)
        {
            var handle = A.Host.Messaging.AssignWork(B.Id, request);
            WorkAuditRecord? record = null;
            await HostDevice.Until(() => (record = A.Host.WorkAudit.Get(handle.WorkId)) is { IsTerminal: true }, 60);
            return record!;
        }

        public new async Task DisposeAsync()
        {
            await base.DisposeAsync();
            Api.Dispose();
        }
    }
}
