/*
 * Keeps a cached readiness stage for each known coding-agent subscription, keyed
 * case-insensitively by profile id, and refreshes it through a setup service built from the app's
 * configured agent profiles. CheckAsync is the only path that runs detection. It returns a fresh
 * cached status, or else takes a per-subscription semaphore, detects, merges the result with the
 * previous status and passes it to Record. Record stores the status, raises Changed when the stage
 * changes and may raise SignInNeeded through MaybePromptSignIn, which throttles prompts per
 * subscription. A run failure reported through ReportAuthFailure is held in a timed map that
 * overrides a detected Ready until it expires or a sign-in starts. StartSignInAsync launches a
 * background poll that forces rechecks until the subscription is Ready or the watch window ends.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SwarmCore.Abstractions.LlmRouting;
using SwarmCore.LlmRouting.Configuration;
using SwarmCore.LlmRouting.Services;
using CyriNix.Core.Services;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Knows which coding agents this device has, turns "this subscription's CLI is installed and
/// signed in" into a status, and tells the user when there is one thing only they can do:
/// sign the CLI in.
/// </summary>
public sealed class AgentSubscriptionService
{
    /// <summary>How long a determination is trusted before re-asking the CLI.</summary>
    private static readonly TimeSpan ReadyTtl = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Shorter, because "not ready" here is usually "not signed in" and the user has just been
    /// asked to do exactly that — they should not have to wait ten minutes to find out.
    /// </summary>
    private static readonly TimeSpan NotReadyTtl = TimeSpan.FromMinutes(2);

    /// <summary>Long enough for a slow sign-in in a browser.</summary>
    private static readonly TimeSpan SignInWatchWindow = TimeSpan.FromMinutes(5);

    /// <summary>How long a device waits before it is asked again.</summary>
    private static readonly TimeSpan SignInPromptInterval = TimeSpan.FromHours(6);

    /// <summary>
    /// How long a run's authentication failure is believed before the bare CLI is believed again.
    /// </summary>
    private static readonly TimeSpan RunAuthFailureHold = TimeSpan.FromMinutes(30);

    /// <summary>How many leading characters of a failure message are classified.</summary>
    private const int AuthFailureClassifyChars = 1500;

    /// <summary>Sent in place of the path-bearing note the stream carried.</summary>
    private const string RunAuthFailureDetail = "The last agent run could not authenticate.";

    private readonly AppSettings _settings;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger _logger;
    private readonly Func<IOptions<SubscriptionCliProviderOptions>, ISubscriptionCliSetupService> _setupFactory;
    /// <summary>
    /// The clock used for every TTL, hold and prompt-interval comparison in this class; a supplied
    /// function replaces UtcNow for all of them.
    /// </summary>
    private readonly Func<DateTimeOffset> _now;
    /// <summary>
    /// The last recorded status per profile id, written only by Record and removed only by
    /// ReportAuthFailure; Snapshot, Fresh and CheckAsync read it.
    /// </summary>
    private readonly ConcurrentDictionary<string, AgentSubscriptionStatus> _status = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// One semaphore per profile id, created on the first check that gets past the cache and never
    /// removed.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _gates = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// When SignInNeeded was last raised for each profile id; MaybePromptSignIn reads and writes
    /// it.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTimeOffset> _lastPrompt = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Expiry time of a held run authentication failure per profile id, removed when it is read
    /// after expiry or when a sign-in starts.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTimeOffset> _runAuthFailedUntil = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The at most one sign-in watch per subscription. A second sign-in supersedes the first
    /// watch rather than running two overlapping polling loops.
    /// </summary>
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _signInWatches = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The coding agents this product integrates, in the order they are presented.</summary>
    public static IReadOnlyList<AgentSubscription> Known { get; } =
    [
        new("claude", "ClaudeCode", "Claude"),
        new("codex", "CodexCli", "ChatGPT (Codex)"),
        new("gemini-cli", "GeminiCli", "Gemini (Antigravity)"),
        new("grok-cli", "GrokCli", "Grok"),
    ];

    /// <summary>
    /// The setup factory is called again for every detection, install and sign-in, each time with
    /// options rebuilt from the current settings, so edited profiles take effect on the next call.
    /// </summary>
    public AgentSubscriptionService(
        AppSettings settings,
        ILoggerFactory loggerFactory,
        Func<IOptions<SubscriptionCliProviderOptions>, ISubscriptionCliSetupService>? setupFactory = null,
        Func<DateTimeOffset>? now = null)
    {
        _settings = settings;
        _loggerFactory = loggerFactory;
        _logger = loggerFactory.CreateLogger<AgentSubscriptionService>();
        _setupFactory = setupFactory ?? (options =>
            new SubscriptionCliSetupService(loggerFactory.CreateLogger<SubscriptionCliSetupService>(), options));
        _now = now ?? (() => DateTimeOffset.UtcNow);
    }

    /// <summary>The subscription a provider profile drives, if it drives one.</summary>
    /// <remarks>
    /// Matched by profile id or display name first, then by the names the Antigravity and Grok
    /// profiles go by, and last by the provider the configured model belongs to.
    /// </remarks>
    public static AgentSubscription? ForProfile(AgentProviderProfile? profile)
    {
        // The Kind comparison is ordinal and case-sensitive, so only the exact text "command-line"
        // can map to a subscription; a null profile or any other kind returns null.
        if (profile is null || !string.Equals(profile.Kind, "command-line", StringComparison.Ordinal))
        {
            return null;
        }

        // The order of Known decides ties: the first entry whose profile id or display name
        // matches the profile wins.
        var known = Known.FirstOrDefault(s => profile.Matches(s.ProfileId) || profile.Matches(s.DisplayName));
        if (known is not null)
        {
            return known;
        }

        // Accept the profile names the Antigravity CLI goes by, even though its configured
        // model may not name it.
        if (profile.Matches("gemini") || profile.Matches("agy") ||
            profile.Matches("antigravity") || profile.Matches("antigravity-cli"))
        {
            return Find("gemini-cli");
        }

        if (profile.Matches("grok") || profile.Matches("grok-build"))
        {
            return Find("grok-cli");
        }

        // Last resort: the catalog names a provider for the configured model, which is compared
        // case-insensitively with CliProvider; a null or unlisted provider matches nothing, so the
        // method returns null.
        var provider = SubscriptionCliCatalog.ProviderForModel(profile.Model);
        return Known.FirstOrDefault(s => string.Equals(s.CliProvider, provider, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The subscription for either a provider name this app writes into config or one of its
    /// display names. Accepts the common spellings a user might type.
    /// </summary>
    public static AgentSubscription? Find(string idOrProvider)
    {
        // Null, empty or whitespace input returns null before any lookup.
        if (string.IsNullOrWhiteSpace(idOrProvider))
        {
            return null;
        }

        // The trimmed key is compared case-insensitively with the id, the provider name and the
        // display name, so " CODEX " trims to "CODEX" and matches the "codex" id.
        var key = idOrProvider.Trim();
        var exact = Known.FirstOrDefault(s =>
            string.Equals(s.ProfileId, key, StringComparison.OrdinalIgnoreCase)
            || string.Equals(s.CliProvider, key, StringComparison.OrdinalIgnoreCase)
            || string.Equals(s.DisplayName, key, StringComparison.OrdinalIgnoreCase));
        if (exact is not null)
        {
            return exact;
        }

        // Aliases are compared after lowercasing, so "Grok Build" becomes "grok build" and
        // resolves to the grok-cli entry; any unlisted text returns null.
        return key.ToLowerInvariant() switch
        {
            "claude-code" or "claude code" or "claude-cli" => Known.FirstOrDefault(s => s.ProfileId == "claude"),
            "chatgpt" or "codex-cli" or "codex cli" => Known.FirstOrDefault(s => s.ProfileId == "codex"),
            "antigravity" or "gemini cli" or "gemini" or "agy" or
            "antigravity-cli" or "antigravity cli" =>
                Known.FirstOrDefault(s => s.ProfileId == "gemini-cli"),
            "grok-build" or "grok build" or "grok" or "grok cli" or "grok build cli" =>
                Known.FirstOrDefault(s => s.ProfileId == "grok-cli"),
            _ => null,
        };
    }

    /// <summary>The latest determination for each known subscription, without checking anything.</summary>
    /// <remarks>
    /// Checking here would block the caller on CLI processes.
    /// </remarks>
    public IReadOnlyList<AgentSubscriptionStatus> Snapshot =>
        Known.Select(s => _status.TryGetValue(s.ProfileId, out var status)
            ? status
            : new AgentSubscriptionStatus(s, SubscriptionCliStage.NotInstalled, null, DateTimeOffset.MinValue))
            .ToArray();

    /// <summary>
    /// Determinations are expensive — each is a small chain of CLI processes — so a fresh one is
    /// reused and a stale one is refreshed.
    /// </summary>
    public async Task<IReadOnlyList<AgentSubscriptionStatus>> CheckAllAsync(
        bool force = false,
        CancellationToken ct = default)
    {
        // Sequential on purpose: probing several CLIs at once would start their processes
        // side by side.
        var results = new List<AgentSubscriptionStatus>();
        // Results follow the order of Known. When force is false, each CheckAsync may return a
        // cached status, so only stale subscriptions start CLI processes.
        foreach (var subscription in Known)
        {
            results.Add(await CheckAsync(subscription, force, ct).ConfigureAwait(false));
        }

        return results;
    }

    /// <summary>
    /// Determines one subscription, single-flighted per subscription and coalesced across callers.
    /// </summary>
    /// <remarks>
    /// Caching the answer turns a bad reading into a calm one for ReadyTtl/NotReadyTtl rather
    /// than a fresh bad one on every call. The per-subscription gate means the second caller waits
    /// for the first and then reads its answer instead of starting a second detection.
    /// </remarks>
    public async Task<AgentSubscriptionStatus> CheckAsync(
        AgentSubscription subscription,
        bool force,
        CancellationToken ct = default)
    {
        // Fast path without the gate. A Ready status checked 9 minutes ago is returned as is,
        // while a non-ready status checked 3 minutes ago falls through to detection.
        if (!force && Fresh(subscription) is { } cached)
        {
            return cached;
        }

        // The semaphore has one slot, so a profile id never has two detections running at once,
        // while different subscriptions can be detected in parallel. If ct cancels this wait, the
        // exception is thrown before the try block, so the finally block does not release a slot
        // that was never taken.
        var gate = _gates.GetOrAdd(subscription.ProfileId, _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Re-checked under the gate: while this caller was waiting, another one may already
            // have stored the answer.
            if (!force && Fresh(subscription) is { } cachedAfterWait)
            {
                return cachedAfterWait;
            }

            // The options are rebuilt for each detection so that they reflect the current
            // profiles.
            var service = _setupFactory(BuildOptions());
            SubscriptionCliStatus detection;
            try
            {
                detection = await service.DetectAsync(subscription.CliProvider, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Any failure other than cancellation is logged at Debug level and read as
                // NotInstalled. A cancellation propagates after the finally block releases the
                // gate.
                _logger.LogDebug(ex, "Subscription check for {Subscription} failed to run.", subscription.DisplayName);
                detection = new SubscriptionCliStatus(
                    subscription.CliProvider, SubscriptionCliStage.NotInstalled, null, null, null);
            }

            // previous is null only when this subscription has never been recorded, or when its
            // entry was removed by ReportAuthFailure.
            var previous = _status.TryGetValue(subscription.ProfileId, out var prior) ? prior : null;

            // When detection finds nothing, keep the last evidence rather than falsely removing
            // a known subscription.
            var stage = detection.Stage == SubscriptionCliStage.NotInstalled && previous is not null
                ? previous.Stage
                : detection.Stage;
            // The stage and detail are merged with the previous status. For example, a previous
            // SignInRequired with a detection of NotInstalled stays SignInRequired, and a null
            // detection detail keeps the old detail. As a result, NotInstalled is recorded only
            // when there is no previous status.
            var detail = detection.DetectionDetail ?? previous?.Detail;

            // A held run failure turns a detected Ready into SignInRequired with the fixed detail;
            // Record applies the same override again for statuses from other paths.
            if (stage == SubscriptionCliStage.Ready && HoldsRunAuthFailure(subscription))
            {
                stage = SubscriptionCliStage.SignInRequired;
                detail = RunAuthFailureDetail;
            }

            // CheckedUtc is set to now, so this status stays fresh for the TTL of its stage.
            var status = new AgentSubscriptionStatus(subscription, stage, detail, _now());
            Record(status, previous);
            return status;
        }
        finally
        {
            // The gate is released in the finally block so that a failed or cancelled detection
            // cannot block later callers.
            gate.Release();
        }
    }

    /// <summary>
    /// Starts the CLI's own sign-in flow and then watches for the CLI to notice the new login.
    /// </summary>
    public async Task<bool> StartSignInAsync(AgentSubscription subscription, CancellationToken ct = default)
    {
        bool started;
        try
        {
            // A new setup service is built from the current options, as it is for every detection.
            started = await _setupFactory(BuildOptions())
                .StartLoginAsync(subscription.CliProvider, ct)
                .ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // A launch that throws is logged at Warning level and reported as false. No watch
            // starts and any held run failure stays in place.
            _logger.LogWarning(ex, "Could not start {Subscription} sign-in.", subscription.DisplayName);
            return false;
        }

        if (started)
        {
            // A starting sign-in is permission to try again. Holding the previous failure now
            // would keep the subscription short for up to thirty minutes.
            _runAuthFailedUntil.TryRemove(subscription.ProfileId, out _);
            // The watch starts only when the setup service reports that the sign-in flow began.
            StartSignInWatch(subscription);
        }

        return started;
    }

    /// <summary>
    /// Begins the sign-in poll for one subscription, superseding any poll already running for it.
    /// </summary>
    /// <remarks>
    /// Fire-and-forget by design: awaiting it would keep the caller waiting for the whole
    /// browser round-trip.
    /// </remarks>
    private void StartSignInWatch(AgentSubscription subscription)
    {
        var cts = new CancellationTokenSource();

        // If a watch already exists for this id, it is cancelled and replaced by the new source.
        // Otherwise the new source is added. The old source may already have been disposed by its
        // own finishing watch, and that exception is ignored.
        _signInWatches.AddOrUpdate(
            subscription.ProfileId,
            cts,
            (_, old) =>
            {
                // A second sign-in supersedes the first rather than running two polls against one CLI.
                try
                {
                    old.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }

                return cts;
            });

        // The watch runs on the thread pool and its task is discarded, so this method returns as
        // soon as the watch is queued. Only its own token source can stop it.
        _ = Task.Run(() => WatchForSignInAsync(subscription, cts), CancellationToken.None);
    }

    /// <summary>
    /// Installs the CLI and re-determines, since installing is exactly what moves a device out
    /// of "not installed".
    /// </summary>
    public async Task<SubscriptionCliInstallResult> InstallAsync(
        AgentSubscription subscription,
        IProgress<string>? progress = null,
        CancellationToken ct = default)
    {
        // An install that throws propagates, and no re-check follows. After a completed install,
        // the forced check replaces the cached status before the install result is returned.
        var result = await _setupFactory(BuildOptions()).InstallAsync(subscription.CliProvider, progress, ct)
            .ConfigureAwait(false);
        await CheckAsync(subscription, true, ct).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// A run for this subscription just failed the provider's sign-in.
    /// </summary>
    /// <param name="evidence">
    /// The failure text, when known. Claude's expired cached credentials only drop the cached
    /// status and re-check the CLI.
    /// </param>
    public void ReportAuthFailure(AgentSubscription subscription, string? evidence = null)
    {
        // Expired cached credentials are renewed by the CLI itself: ask the CLI again rather
        // than holding a sign-in failure.
        if (evidence is not null
            && evidence.Contains("Claude Code cached OAuth credentials are expired or invalid until the CLI renews them. Run `claude` to refresh the subscription sign-in."))
        {
            // Removing the cached status makes the background recheck record with no previous
            // status. Unless another check records first, that recheck raises Changed and, when
            // sign-in is needed, may prompt. The recheck runs without a cancellation token.
            _ = _status.TryRemove(subscription.ProfileId, out _);
            _ = Task.Run(() => CheckAsync(subscription, force: true));

            return;
        }
        // The failure is held until 30 minutes after now. A repeated report moves the expiry to 30
        // minutes after the new report.
        _runAuthFailedUntil[subscription.ProfileId] = _now() + RunAuthFailureHold;

        // Record the failure now, so the status does not wait for the next poll.
        var baseline = _status.TryGetValue(subscription.ProfileId, out var priorStatus) ? priorStatus : null;
        // The status passed to Record uses the old status as the baseline. If that status was
        // already SignInRequired, Record stores it and returns without raising Changed. If it was
        // Ready, Record raises Changed and prompts itself, and the throttle then absorbs the call
        // below.
        var detected = new AgentSubscriptionStatus(
            subscription, SubscriptionCliStage.SignInRequired, RunAuthFailureDetail, _now());
        Record(detected, baseline);

        // This prompt is attempted even when the stage did not change; the six-hour interval in
        // MaybePromptSignIn limits how often the user is actually asked.
        MaybePromptSignIn(detected);
    }

    /// <summary>Whether a run's authentication failure still grounds the status read.</summary>
    private bool HoldsRunAuthFailure(AgentSubscription subscription)
    {
        if (!_runAuthFailedUntil.TryGetValue(subscription.ProfileId, out var failedUntil))
        {
            return false;
        }

        // The comparison is strictly less-than. A failure reported at time t is held at t plus 29
        // minutes, but at exactly t plus 30 minutes the entry is removed and the method returns
        // false.
        if (_now() < failedUntil)
        {
            return true;
        }

        // Expired entries are cleaned up only here, when they are read.
        _ = _runAuthFailedUntil.TryRemove(subscription.ProfileId, out _);
        return false;
    }

    /// <summary>True when a turn failure looks like the provider CLI's own expired sign-in.</summary>
    /// <remarks>
    /// Built on LlmErrorPolicy.Classify rather than a phrase list of its own, over the first
    /// AuthFailureClassifyChars characters of the message.
    /// </remarks>
    public static bool IsAuthFailure(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return false;
        }

        // Only the leading part of the message is classified. A 4000-character message is cut to
        // its first 1500 characters, and a 900-character message is used whole.
        var text = message.Length <= AuthFailureClassifyChars
            ? message
            : message[..AuthFailureClassifyChars];
        // The result is true only when the classifier's category is Authentication; every other
        // category, including unknown ones, gives false.
        return LlmErrorPolicy.Classify(text) == LlmFailureCategory.Authentication;
    }

    /// <summary>The words that tell a user what to do, as a Settings notice.</summary>
    /// <remarks>
    /// Deliberately no terminal content: the caller attaches the Sign in action itself, and the
    /// reason is the thing that is safe to show.
    /// </remarks>
    public static string SignInGuidance(AgentSubscription subscription)
        => $"{subscription.DisplayName} needs to be signed in again on this computer: open CyriNix → File sharing & MCP → Agent bridge and choose Sign in next to {subscription.DisplayName}.";

    /// <summary>
    /// Polls until the subscription reads Ready, the five-minute window passes or the watch is
    /// superseded. Each poll is a forced CheckAsync, so a stage change is recorded and raises
    /// Changed as soon as it is seen.
    /// </summary>
    private async Task WatchForSignInAsync(AgentSubscription subscription, CancellationTokenSource watch)
    {
        var ct = watch.Token;
        // The deadline comes from the injected clock, but Task.Delay waits in real time.
        var deadline = _now() + SignInWatchWindow;

        // Starts at 5 s because a fresh sign-in flips Ready within seconds of the browser
        // finishing. It then backs off to 15 s for a login that genuinely takes minutes.
        var interval = TimeSpan.FromSeconds(5);
        try
        {
            // The deadline is tested before each delay, so the delays run 5 s, 10 s, 15 s and then
            // 15 s each time. The last delay and check can finish shortly after the window closes.
            while (_now() < deadline)
            {
                // Cancellation by a superseding sign-in throws here or inside CheckAsync, and the
                // catch below swallows it.
                await Task.Delay(interval, ct).ConfigureAwait(false);
                // The check goes through the same gate and Record path as every other check.
                // StartSignInAsync cleared the held run failure, so a detected Ready is not
                // overridden, unless a new failure has been reported since.
                var status = await CheckAsync(subscription, force: true, ct).ConfigureAwait(false);
                if (status.IsReady)
                {
                    return;
                }

                // The interval grows by 5 s per unready poll until it reaches 15 s and then stays
                // there.
                if (interval < TimeSpan.FromSeconds(15))
                {
                    interval += TimeSpan.FromSeconds(5);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // The key-and-value overload removes the entry only if it still maps to this source,
            // so a superseded watch that finishes late leaves its replacement registered.
            _ = _signInWatches.TryRemove(new KeyValuePair<string, CancellationTokenSource>(subscription.ProfileId, watch));
            // The source is disposed only after its entry is removed; AddOrUpdate ignores the
            // ObjectDisposedException if it cancels a source already disposed here.
            watch.Dispose();
        }
    }

    private AgentSubscriptionStatus? Fresh(AgentSubscription subscription)
    {
        // A subscription with no stored entry is never fresh; the placeholder that Snapshot builds
        // is not stored.
        if (!_status.TryGetValue(subscription.ProfileId, out var status))
        {
            return null;
        }

        // Ready statuses use the ten-minute TTL and every other stage uses two minutes.
        var ttl = status.IsReady ? ReadyTtl : NotReadyTtl;
        // A status checked 90 seconds ago with a non-ready stage is fresh, while one checked 150
        // seconds ago is stale and triggers detection.
        return _now() - status.CheckedUtc < ttl ? status : null;
    }

    private void Record(AgentSubscriptionStatus status, AgentSubscriptionStatus? previous)
    {
        // Detection's Ready says nothing about whether a run can authenticate, so a held run
        // failure applies on every path that records a status.
        if (status.IsReady && HoldsRunAuthFailure(status.Subscription))
        {
            // The record is copied with the stage and detail replaced, so the status passed in by
            // the caller is not changed.
            status = status with
            {
                Stage = SubscriptionCliStage.SignInRequired,
                Detail = RunAuthFailureDetail,
            };
        }

        // The status is stored before the stage comparison, so a recheck with an unchanged stage
        // still refreshes CheckedUtc and the detail.
        _status[status.Subscription.ProfileId] = status;
        // Only a change of stage counts. A new detail with the same stage raises no event and no
        // prompt.
        if (previous?.Stage == status.Stage)
        {
            return;
        }

        _logger.LogInformation("{Subscription} subscription: {Status}.", status.Subscription.DisplayName, status.Summary);
        // Handlers run synchronously on whichever thread recorded the status, which may be a
        // thread-pool thread from a sign-in watch or from a background recheck.
        Changed?.Invoke(status);

        // Ask the user only when sign-in is newly needed: on the first determination, or after
        // the subscription was ready.
        if (status.NeedsSignIn)
        {
            // A move from Ready to a stage that needs sign-in prompts, and so does the first
            // determination. A move to that stage from NotInstalled or another non-ready stage
            // does not prompt through this path.
            if (previous is null || previous.IsReady)
            {
                MaybePromptSignIn(status);
            }
        }
    }

    /// <summary>
    /// Raised for every stage change, including one onto a non-ready stage.
    /// </summary>
    public event Action<AgentSubscriptionStatus>? Changed;

    /// <summary>
    /// Raised when the user should sign a CLI in. Guarded against re-asking within
    /// SignInPromptInterval, and only while the agent bridge is enabled.
    /// </summary>
    public event Action<AgentSubscriptionStatus>? SignInNeeded;

    private void MaybePromptSignIn(AgentSubscriptionStatus status)
    {
        // While the bridge is disabled, nothing is prompted and _lastPrompt is not updated, so
        // once it is enabled the next need can prompt at once.
        if (!_settings.AgentBridgeEnabled)
        {
            return;
        }

        var now = _now();
        // A prompt at time t blocks further prompts for that subscription until t plus 6 hours; a
        // request at t plus 5 hours returns silently.
        if (_lastPrompt.TryGetValue(status.Subscription.ProfileId, out var last) && now - last < SignInPromptInterval)
        {
            return;
        }

        // The time is stored before the event is raised, so a handler that triggers another prompt
        // for this subscription is throttled.
        _lastPrompt[status.Subscription.ProfileId] = now;
        SignInNeeded?.Invoke(status);
    }

    private IOptions<SubscriptionCliProviderOptions> BuildOptions()
    {
        // A new options object is built each time, so settings removed from the profiles do not
        // carry over between calls.
        var options = new SubscriptionCliProviderOptions();
        foreach (var profile in _settings.AgentProviderProfiles)
        {
            var subscription = ForProfile(profile);
            if (subscription is null)
            {
                continue;
            }

            // Only a first command token that is a fully qualified path to an existing file is
            // used; a bare command name, a relative path or a missing file leaves that provider's
            // default discovery in place.
            var command = CommandLineAgentHandler.Tokenize(profile.Command);
            var configured = command.Count > 0 && System.IO.Path.IsPathFullyQualified(command[0])
                && System.IO.File.Exists(command[0])
                    ? command[0]
                    : null;
            if (configured is null)
            {
                continue;
            }

            switch (subscription.CliProvider)
            {
                case "ClaudeCode":
                    var claude = options.ClaudeCode;
                    // ??= keeps the first value set, so when several profiles map to one provider,
                    // the earliest in AgentProviderProfiles wins.
                    claude.ExecutablePath ??= configured;
                    break;
                case "CodexCli":
                    var codex = options.CodexCli;
                    // The path stored for this provider is the value CodexCliLaunchPath.Resolve
                    // returns for the configured path, not the configured path itself.
                    codex.ExecutablePath ??= SwarmCore.LlmRouting.Services.CodexCliLaunchPath.Resolve(configured);
                    break;
                case "GeminiCli":
                    // Only reuse the configured path when it is the Antigravity executable, or
                    // when no agy executable is found.
                    if (SwarmCore.LlmRouting.Providers.AntigravityCliProtocol
                            .IsAntigravityExecutable(configured)
                        || SwarmCore.LlmRouting.Services.SubscriptionCliDiscovery.FindExecutableCandidates(
                            "agy").Count == 0)
                    {
                        // When neither condition holds, this provider's executable path is left
                        // unset and discovery decides.
                        var gemini = options.GeminiCli;
                        gemini.ExecutablePath ??= configured;
                    }
                    break;
                case "GrokCli":
                    var grok = options.GrokCli;
                    grok.ExecutablePath ??= configured;
                    break;
            }
        }

        // The options are wrapped in IOptions because the setup factory takes that type.
        return Options.Create(options);
    }
}
