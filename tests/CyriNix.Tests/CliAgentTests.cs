/*
 * Command-line agents, vendor CLI subscriptions and persistent Codex sessions, run through the provider
 * router wired as CyriNixHost wires it, against the VendorCli stand-in (stubs/VendorCli) launched by
 * wrapper scripts named like the real CLIs. Each test has its own folder: bin/ for the scripts, state/
 * for the stand-in's sign-ins and call log, and the peers.db the settings live in.
 */
using System.Text.RegularExpressions;
using System.Text.Json;
using CyriNix.Core.Messaging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Services;
using Microsoft.Extensions.Logging.Abstractions;
using SwarmCore.LlmRouting.Services;
using Xunit;

namespace CyriNix.Tests;

public class CliAgentTests : IDisposable
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
    private readonly string _root = Directory.CreateTempSubdirectory("cyrinix-cli-").FullName;
    private readonly PairedPeerStore _store;
    private readonly AppSettings _settings;
    private readonly AgentSubscriptionService _subscriptions;
    private readonly AgentProviderHealth _health = new();
    private readonly ProviderRoutingAgentHandler _router;

    public CliAgentTests()
    {
        Directory.CreateDirectory(Path.Combine(_root, "bin"));
        _store = new PairedPeerStore(Path.Combine(_root, "peers.db"));
        _settings = new AppSettings(_store, Path.Combine(_root, "Shared")) { AgentBridgeEnabled = true };
        _subscriptions = new AgentSubscriptionService(_settings, NullLoggerFactory.Instance);
        _router = new ProviderRoutingAgentHandler(
            _settings,
            new LocalAgentProviderManager(_settings, NullLogger<LocalAgentProviderManager>.Instance, subscriptions: _subscriptions),
            Timeout,
            NullLoggerFactory.Instance,
            handoffFolder: () => _root,
            subscriptions: _subscriptions,
            health: _health);
    }

    public void Dispose()
    {
        _router.Dispose();
        _store.Dispose();
        Directory.Delete(_root, true);
    }

    private string State(string file) => Path.Combine(_root, "state", file);

    /// <summary>Writes bin/NAME running the stand-in as NAME, signed in until now + <paramref name="signedInFor"/> (none: signed out).</summary>
    private string Cli(string name, TimeSpan? signedInFor = null)
    {
        Directory.CreateDirectory(State(string.Empty));
        if (signedInFor is { } span)
            File.WriteAllText(State(name + ".signin"), DateTimeOffset.UtcNow.Add(span).ToString("O"));
        return Script(name, $"VENDOR_CLI_HOME='{State(string.Empty)}' exec '{Dotnet}' '{Path.Combine(AppContext.BaseDirectory, "VendorCli.dll")}' {name} \"$@\"");
    }

    private string Script(string name, string body)
    {
        var path = Path.Combine(_root, "bin", name);
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    private static string Dotnet => Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";

    /// <summary>The arguments the stand-in was last launched with as <paramref name="cli"/>.</summary>
    private string[] LastCall(string cli) =>
        JsonSerializer.Deserialize<string[]>(File.ReadLines(State(cli + ".calls")).Last())!;

    private void Profile(string id, string command, string model = "", string? persistent = null) =>
        _settings.UpsertAgentProviderProfile(new AgentProviderProfile
        {
            Id = id, DisplayName = id, Kind = "command-line", Command = command, Model = model,
            PersistentSessionCommand = persistent ?? string.Empty, WorkingDirectory = _root,
        });

    private Task<string> Run(string goal, string? provider = null, string? mode = null) =>
        _router.HandleAsync(Work(goal, provider, mode), default);

    private static InboundAgentMessage Work(string goal, string? provider = null, string? mode = null) => new()
    {
        PeerDeviceId = "dev-a", PeerDisplayName = "Desk", MessageId = Guid.NewGuid().ToString("N"), ConversationId = "c1",
        Kind = "swarm.work.v1",
        Text = JsonSerializer.Serialize(new SwarmWorkRequestBody
        {
            WorkId = "w-" + goal.Length, Goal = goal, RequestedProviderId = provider, ExecutionMode = mode,
        }),
    };

    [Fact]
    public async Task Command_line_profile_runs_its_command_with_the_prompt_and_work_environment_but_no_api_keys()
    {
        var agent = Script("agent", """
            printf 'work=%s peer=%s key=%s\n' "$CYRINIX_WORK_ID" "$CYRINIX_PEER_DISPLAY_NAME" "${GROK_API_KEY:-none}"
            printf '%s\n' "$1" | grep -A1 '^Goal:'
            """);

        Profile("agent", agent);
        var saved = Environment.GetEnvironmentVariable("GROK_API_KEY");
        Environment.SetEnvironmentVariable("GROK_API_KEY", "sk-must-not-reach-the-agent");

        try { Assert.Equal("work=w-14 peer=Desk key=none\nGoal:\ntidy the notes", await Run("tidy the notes", "agent")); }
        finally { Environment.SetEnvironmentVariable("GROK_API_KEY", saved); }
    }

    [Fact]
    public async Task Command_that_cannot_start_gives_the_launch_failure_reply_and_is_reported()
    {
        var missing = Path.Combine(_root, "gone", "gone-agent");
        Profile("broken", missing);

        Assert.StartsWith("[agent could not start:", await Run("anything", "broken"));
        Assert.Equal("broken", Assert.Single(_health.Issues).ProfileId);
    }

    [Theory]
    [InlineData("claude", "claude", " -p", "claude-code:opus", "--dangerously-skip-permissions", "claude (opus)")]
    [InlineData("gemini", "gemini", "", "gemini-cli:gemini-2.5-pro", "--approval-mode=yolo", "gemini (gemini-2.5-pro)")]
    [InlineData("agy", "gemini-cli", "", "gemini-cli:default", "stream-json", "agy")]
    [InlineData("grok", "grok-cli", "", "grok-cli:grok-4", "--always-approve", "grok (grok-4)")]
    public async Task Subscription_profile_runs_its_cli_with_the_handlers_arguments_and_returns_the_parsed_answer(
        string cli, string profileId, string arguments, string model, string expectedArgument, string answeredBy)
    {
        Profile(profileId, Cli(cli, TimeSpan.FromDays(1)) + arguments, model);

        Assert.Equal($"{answeredBy} did: summarise the log", await Run("summarise the log", profileId));
        Assert.Contains(expectedArgument, LastCall(cli));
    }

    [Fact]
    public async Task Expired_sign_in_is_reported_and_the_automatic_choice_moves_on()
    {
        Profile("claude", Cli("claude", TimeSpan.FromHours(-1)) + " -p", "claude-code:default");
        Profile("grok-cli", Cli("grok", TimeSpan.FromDays(1)), "grok-cli:default");
        var signInNeeded = new List<string>();
        _subscriptions.SignInNeeded += status => signInNeeded.Add(status.Subscription.ProfileId);

        var reply = await Run("rename the files");

        Assert.StartsWith("grok did: rename the files\n\nNote: Claude needs to be signed in again", reply);
        Assert.Equal(["claude"], signInNeeded);
    }

    [Fact]
    public async Task Persistent_codex_keeps_one_app_server_thread_and_refuses_without_unattended_permissions()
    {
        var codex = Cli("codex", TimeSpan.FromDays(1));
        Profile("codex", codex + " exec", "codex-cli:default", codex + " app-server");

        var first = Regex.Match(await Run("first step", "codex", "persistent"), @"^\[thread (\w+) turn (\d)\] codex \(gpt-5.3-codex\) did: first step$");
        var second = Regex.Match(await Run("second step", "codex", "persistent"), @"^\[thread (\w+) turn (\d)\] codex \(gpt-5.3-codex\) did: second step$");

        Assert.True(first.Success && second.Success);
        Assert.Equal(first.Groups[1].Value, second.Groups[1].Value);
        Assert.Equal(("1", "2"), (first.Groups[2].Value, second.Groups[2].Value));

        // A managed requirement pins a read-only sandbox: the handler starts no task.
        Profile("codex-managed", codex + " exec", "codex-cli:default", codex + " app-server -c sandbox_mode=read-only");
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => Run("third step", "codex-managed", "persistent"));
        Assert.Contains("sandbox=readOnly", refused.Message);
    }

    [Fact]
    public async Task Subscription_check_reports_ready_sign_in_required_and_not_installed_and_sign_in_makes_it_ready()
    {
        Profile("claude", Cli("claude", TimeSpan.FromDays(1)) + " -p");
        Profile("codex", Cli("codex", TimeSpan.FromDays(-1)) + " exec");
        Profile("gemini-cli", Cli("agy"));
        Profile("grok-cli", Path.Combine(_root, "bin", "grok"));
        var signInNeeded = new List<string>();
        _subscriptions.SignInNeeded += status => signInNeeded.Add(status.Subscription.ProfileId);

        var stages = (await _subscriptions.CheckAllAsync()).ToDictionary(s => s.Subscription.ProfileId, s => s.Stage);

        Assert.Equal(SubscriptionCliStage.Ready, stages["claude"]);
        Assert.Equal(SubscriptionCliStage.SignInRequired, stages["codex"]);
        Assert.Equal(SubscriptionCliStage.SignInRequired, stages["gemini-cli"]);
        Assert.Equal(SubscriptionCliStage.NotInstalled, stages["grok-cli"]);
        Assert.Equal(["codex", "gemini-cli"], signInNeeded);

        // Sign-in runs agy's own login; the watch sees it become Ready.
        var ready = new TaskCompletionSource<AgentSubscriptionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
        _subscriptions.Changed += status => { if (status.IsReady) ready.TrySetResult(status); };
        Assert.True(await _subscriptions.StartSignInAsync(AgentSubscriptionService.Find("agy")!));
        Assert.Equal("gemini-cli", (await ready.Task.WaitAsync(Timeout)).Subscription.ProfileId);
        Assert.Contains("""["auth","login"]""", File.ReadLines(State("agy.calls")));
    }
}
