using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SwarmCore.Abstractions.LlmRouting;
using SwarmCore.LlmRouting.Configuration;
using SwarmCore.LlmRouting.Services;
using CyriNix.Core.Services;

namespace CyriNix.Core.Messaging;

/// <summary>
/// One bridge subscription CyriNix brokers on this computer.
/// </summary>
public sealed record AgentSubscription(string ProfileId, string CliProvider, string DisplayName);

public sealed record AgentSubscriptionStatus(
    AgentSubscription Subscription,
    SubscriptionCliStage Stage,
    string? Detail,
    DateTimeOffset CheckedUtc)
{
    public string Summary => SubscriptionCliSetupService.StatusSummary(
        new SubscriptionCliStatus(Subscription.CliProvider, Stage, null, null, Detail));

    public bool IsReady => Stage == SubscriptionCliStage.Ready;
    public bool NeedsSignIn => Stage == SubscriptionCliStage.NeedsLogin;
}

/// <summary>
/// Keeps the agent bridge's subscriptions signed in.
///
/// The state is tracked per bridge subscription rather than as an app-level install flag.
///
/// The detection is done by <see cref="SubscriptionCliSetupService"/>; this class owns the
/// when — refreshing on demand, before a message is brokered, broadcasting a change — so
/// every caller reacts to the same state instead of each keeping a copy.
/// </summary>
public sealed class AgentSubscriptionService
{
    /// <summary>How long a "ready" answer is trusted for.</summary>
    private static readonly TimeSpan ReadyTtl = TimeSpan.FromMinutes(10);

    /// <summary>How long "not ready" is trusted for before asking again.</summary>
    private static readonly TimeSpan NotReadyTtl = TimeSpan.FromMinutes(2);

    /// <summary>How long to keep looking for a sign-in after starting one.</summary>
    private static readonly TimeSpan SignInWatchWindow = TimeSpan.FromMinutes(5);

    /// <summary>The most often a person is reminded about one subscription.</summary>
    private static readonly TimeSpan SignInPromptInterval = TimeSpan.FromHours(6);

    /// <summary>How long a reported run authentication failure is held against a subscription.</summary>
    private static readonly TimeSpan RunAuthFailureHold = TimeSpan.FromMinutes(30);

    private const int AuthFailureClassifyChars = 1500;
    private const string RunAuthFailureDetail = "The last agent run could not authenticate.";
    private const string ClaudeCodeCachedCredentialMissingMessage =
        "Claude Code cached OAuth credentials are expired or invalid until the CLI renews them. Run `claude` to refresh the subscription sign-in.";

    private readonly ConcurrentDictionary<string, AgentSubscriptionStatus> _status = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _gates = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, DateTimeOffset> _lastPrompt = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, DateTimeOffset> _runAuthFailedUntil = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _signInWatches = new(StringComparer.OrdinalIgnoreCase);

    private readonly AppSettings _settings;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger _logger;
    private readonly Func<IOptions<SubscriptionCliProviderOptions>, ISubscriptionCliSetupService> _setupFactory;
    private readonly Func<DateTimeOffset> _now;

    public AgentSubscriptionService(
        AppSettings settings,
        ILoggerFactory loggerFactory,
        Func<IOptions<SubscriptionCliProviderOptions>, ISubscriptionCliSetupService>? setupFactory = null,
        Func<DateTimeOffset>? now = null)
    {
        _settings = settings;
        _loggerFactory = loggerFactory;
        _logger = loggerFactory.CreateLogger<AgentSubscriptionService>();
        _setupFactory = setupFactory ?? (options => new SubscriptionCliSetupService(
            _loggerFactory.CreateLogger<SubscriptionCliSetupService>(), options));
        _now = now ?? (() => DateTimeOffset.UtcNow);
    }

    /// <summary>The subscriptions CyriNix can broker as agents: one per supported subscription CLI.</summary>
    public static IReadOnlyList<AgentSubscription> Known { get; } =
    [
        new AgentSubscription("claude", "ClaudeCode", "Claude"),
        new AgentSubscription("codex", "CodexCli", "ChatGPT (Codex)"),
        new AgentSubscription("gemini-cli", "GeminiCli", "Gemini"),
    ];

    /// <summary>
    /// The subscription a bridge profile runs on, by the CLI it launches — or by the model label that
    /// stands in for it. <c>null</c> when the profile is not a subscription bridge at all, in which
    /// case nothing here applies to it.
    /// </summary>
    public static AgentSubscription? ForProfile(AgentProviderProfile? profile)
    {
        if (profile is null || !string.Equals(profile.Kind, "command-line", StringComparison.Ordinal))
            return null;

        var known = Known.FirstOrDefault(s => profile.Matches(s.ProfileId));
        if (known is not null)
            return known;

        var provider = SwarmCore.Abstractions.LlmRouting.SubscriptionCliCatalog.ProviderForModel(profile.Model);
        return Known.FirstOrDefault(s => string.Equals(s.CliProvider, provider, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The Known subscription whose profile id, CLI provider or display name matches <paramref name="idOrProvider"/>.</summary>
    public static AgentSubscription? Find(string? idOrProvider)
    {
        if (string.IsNullOrWhiteSpace(idOrProvider))
            return null;

        return Known.FirstOrDefault(s =>
            string.Equals(s.ProfileId, idOrProvider.Trim(), StringComparison.OrdinalIgnoreCase)
            || string.Equals(s.CliProvider, idOrProvider.Trim(), StringComparison.OrdinalIgnoreCase)
            || string.Equals(s.DisplayName, idOrProvider.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Every subscription's last known state. Unchecked ones read as unknown so they are neither alarming nor assumed signed in.</summary>
    public IReadOnlyList<AgentSubscriptionStatus> Snapshot =>
        Known.Select(s => _status.TryGetValue(s.ProfileId, out var status)
            ? status
            : new AgentSubscriptionStatus(s, SubscriptionCliStage.Unknown, null, DateTimeOffset.MinValue)).ToArray();

    /// <summary>Raised whenever a subscription's stage changes.</summary>
    public event Action<AgentSubscriptionStatus>? Changed;

    /// <summary>Raised when a subscription needs a person's sign-in, at most once per reminder interval.</summary>
    public event Action<AgentSubscriptionStatus>? SignInNeeded;

    /// <summary>Checks every bridge subscription.</summary>
    public async Task<IReadOnlyList<AgentSubscriptionStatus>> CheckAllAsync(bool force, CancellationToken ct = default)
    {
        var results = new List<AgentSubscriptionStatus>();
        foreach (var subscription in Known)
            results.Add(await CheckAsync(subscription, force, ct).ConfigureAwait(false));
        return results;
    }

    /// <summary>
    /// Checks one subscription. A fresh answer is trusted instead of asking again unless
    /// <paramref name="force"/> is set.
    /// </summary>
    public async Task<AgentSubscriptionStatus> CheckAsync(
        AgentSubscription subscription,
        bool force,
        CancellationToken ct = default)
    {
        if (!force && Fresh(subscription) is { } cached)
            return cached;

        var gate = _gates.GetOrAdd(subscription.ProfileId, _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // The check that was waited on may have just answered it — never run two at once.
            if (!force && Fresh(subscription) is { } afterWait)
                return afterWait;

            SubscriptionCliStatus detection;
            try
            {
                detection = await _setupFactory(BuildOptions())
                    .DetectAsync(subscription.CliProvider, ct)
                    .ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogDebug(ex, "Subscription check for {Subscription} failed to run.", subscription.DisplayName);
                detection = new SubscriptionCliStatus(
                    subscription.CliProvider, SubscriptionCliStage.Unknown, null, null, null);
            }

            // A detection that could not tell keeps the stage that was last known.
            var previous = _status.TryGetValue(subscription.ProfileId, out var existing) ? existing : null;
            var stage = detection.Stage == SubscriptionCliStage.Unknown && previous is not null
                ? previous.Stage
                : detection.Stage;

            // The credential says ready but a recent run could not authenticate — report that instead.
            string? stageDetail = detection.DetectionDetail ?? previous?.Detail;
            if (stage == SubscriptionCliStage.Ready && HoldsRunAuthFailure(subscription))
            {
                stage = SubscriptionCliStage.NeedsLogin;
                stageDetail = RunAuthFailureDetail;
            }

            var status = new AgentSubscriptionStatus(subscription, stage, stageDetail, _now());
            Record(status, previous);
            return status;
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// Starts signing a subscription in through its provider. Returns whether the sign-in was started.
    /// </summary>
    public async Task<bool> StartSignInAsync(AgentSubscription subscription, CancellationToken ct = default)
    {
        bool started;
        try
        {
            started = await _setupFactory(BuildOptions()).StartLoginAsync(subscription.CliProvider, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Could not start {Subscription} sign-in.", subscription.DisplayName);
            return false;
        }

        // Sign-in clears a held authentication failure — a fresh credential is exactly what the hold
        // was waiting on the person for.
        if (started)
        {
            _runAuthFailedUntil.TryRemove(subscription.ProfileId, out _);
            StartSignInWatch(subscription);
        }
        return started;
    }

    private void StartSignInWatch(AgentSubscription subscription)
    {
        var cts = new CancellationTokenSource();
        _signInWatches.AddOrUpdate(subscription.ProfileId, cts, (_, old) =>
        {
            old.Cancel();
            return cts;
        });
        _ = Task.Run(() => WatchForSignInAsync(subscription, cts.Token), CancellationToken.None)
            .ContinueWith(_ =>
            {
                _signInWatches.TryRemove(new KeyValuePair<string, CancellationTokenSource>(subscription.ProfileId, cts));
                cts.Dispose();
            }, TaskScheduler.Default);
    }

    /// <summary>
    /// Installs a subscription's command-line tool, reporting progress as plain lines, then re-checks it.
    /// </summary>
    public async Task<SubscriptionCliInstallResult> InstallAsync(
        AgentSubscription subscription,
        IProgress<string>? progress = null,
        CancellationToken ct = default)
    {
        var result = await _setupFactory(BuildOptions()).InstallAsync(subscription.CliProvider, progress, ct).ConfigureAwait(false);
        await CheckAsync(subscription, force: true, ct).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// The bridge saw a provider reject its credentials. The subscription is held as needing sign-in
    /// for a while, and the person is reminded.
    /// </summary>
    public void ReportAuthFailure(AgentSubscription subscription, string? evidence = null)
    {
        // A Claude credential the CLI has not renewed yet reads like an authentication failure.
        // Re-check from a fresh read instead of asking the person to sign in.
        if (evidence?.Contains(
            ClaudeCodeCachedCredentialMissingMessage, StringComparison.Ordinal) == true)
        {
            _status.TryRemove(subscription.ProfileId, out _);
            _ = Task.Run(() => CheckAsync(subscription, force: true));
            return;
        }
        _runAuthFailedUntil[subscription.ProfileId] = _now() + RunAuthFailureHold;

        var previous = _status.TryGetValue(subscription.ProfileId, out var existing) ? existing : null;
        var status = new AgentSubscriptionStatus(
            subscription, SubscriptionCliStage.NeedsLogin, RunAuthFailureDetail, _now());
        Record(status, previous);
        MaybePromptSignIn(status);
    }

    /// <summary>Whether a recent run reported this subscription's authentication failing.</summary>
    private bool HoldsRunAuthFailure(AgentSubscription subscription)
    {
        if (!_runAuthFailedUntil.TryGetValue(subscription.ProfileId, out var heldUntil))
            return false;

        if (_now() < heldUntil)
            return true;

        _runAuthFailedUntil.TryRemove(subscription.ProfileId, out _);
        return false;
    }

    /// <summary>
    /// Whether an agent's error text says the provider rejected its credentials, as classified by
    /// <see cref="LlmErrorPolicy"/>. Only the first chunk of the message is classified.
    /// </summary>
    public static bool IsAuthFailure(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
            return false;

        var evidence = message.Length <= AuthFailureClassifyChars
            ? message
            : message[..AuthFailureClassifyChars];
        return SwarmCore.LlmRouting.Services.LlmErrorPolicy.Classify(evidence)
            == SwarmCore.Abstractions.LlmRouting.LlmFailureCategory.AuthenticationFailed;
    }

    /// <summary>The sentence a person is shown when a subscription has to be signed in again.</summary>
    public static string SignInGuidance(AgentSubscription subscription) =>
        $"{subscription.DisplayName} needs to be signed in again on this computer: open CyriNix → File sharing & MCP → Agent bridge and choose Sign in next to {subscription.DisplayName}.";

    /// <summary>
    /// Keeps checking for the sign-in completing until it does, the watch window runs out, or the
    /// watch is cancelled.
    /// </summary>
    private async Task WatchForSignInAsync(AgentSubscription subscription, CancellationToken ct)
    {
        var deadline = _now() + SignInWatchWindow;
        var interval = TimeSpan.FromSeconds(5);
        try
        {
            while (_now() < deadline)
            {
                await Task.Delay(interval, ct).ConfigureAwait(false);
                if ((await CheckAsync(subscription, force: true, ct).ConfigureAwait(false)).IsReady)
                    return;

                // The gaps between checks grow so a long wait does not turn into a busy one.
                if (interval < TimeSpan.FromSeconds(15))
                    interval += TimeSpan.FromSeconds(5);
            }
        }
        catch (OperationCanceledException)
        {
            return;
        }
        finally
        {
            if (_signInWatches.TryGetValue(subscription.ProfileId, out var cts) && cts.IsCancellationRequested)
                _signInWatches.TryRemove(subscription.ProfileId, out _);
        }
    }

    private AgentSubscriptionStatus? Fresh(AgentSubscription subscription)
    {
        if (!_status.TryGetValue(subscription.ProfileId, out var status))
            return null;

        var ttl = status.IsReady ? ReadyTtl : NotReadyTtl;
        return _now() - status.CheckedUtc < ttl ? status : null;
    }

    private void Record(AgentSubscriptionStatus status, AgentSubscriptionStatus? previous)
    {
        // A ready subscription whose recent run failed to authenticate is not actually ready.
        if (status.IsReady && HoldsRunAuthFailure(status.Subscription))
            status = status with { Stage = SubscriptionCliStage.NeedsLogin, Detail = RunAuthFailureDetail };

        _status[status.Subscription.ProfileId] = status;

        // An unchanged stage is not news.
        if (previous is not null && previous.Stage == status.Stage)
            return;

        _logger.LogInformation("{Subscription} subscription: {Status}.", status.Subscription.DisplayName, status.Summary);
        Changed?.Invoke(status);

        if (!status.NeedsSignIn)
            return;

        // Prompt when the need for sign-in is first seen or follows a ready state; prompts are rate-limited.
        if (previous is null || previous.IsReady)
            MaybePromptSignIn(status);
    }

    private void MaybePromptSignIn(AgentSubscriptionStatus status)
    {
        if (!_settings.AgentBridgeEnabled)
            return;

        var now = _now();
        if (_lastPrompt.TryGetValue(status.Subscription.ProfileId, out var last)
            && now - last < SignInPromptInterval)
        {
            return;
        }

        _lastPrompt[status.Subscription.ProfileId] = now;
        SignInNeeded?.Invoke(status);
    }

    private IOptions<SubscriptionCliProviderOptions> BuildOptions()
    {
        // Only the executable path carries over from the bridge profiles.
        var options = new SubscriptionCliProviderOptions();
        foreach (var profile in _settings.AgentProviderProfiles)
        {
            var subscription = ForProfile(profile);
            if (subscription is null)
                continue;

            var tokens = CommandLineAgentHandler.Tokenize(profile.Command);
            if (tokens.Count == 0 || !Path.IsPathFullyQualified(tokens[0]) || !File.Exists(tokens[0]))
                continue;

            switch (subscription.CliProvider)
            {
                case "ClaudeCode":
                    options.ClaudeCode.ExecutablePath ??= tokens[0];
                    break;
                case "CodexCli":
                    options.CodexCli.ExecutablePath ??= SwarmCore.LlmRouting.Services.CodexCliLaunchPath.Resolve(tokens[0]);
                    break;
                case "GeminiCli":
                    options.GeminiCli.ExecutablePath ??= tokens[0];
                    break;
            }
        }

        return Options.Create(options);
    }
}
