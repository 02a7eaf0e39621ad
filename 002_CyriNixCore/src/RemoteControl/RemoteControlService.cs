/*
 * Runs desktop-automation scripts on a paired device over the signed LAN protocol. The caller
 * sends a RemoteControlRequest (100) with the script and gets a RemoteControlResult (101) holding
 * the new run's id; it then sends RemoteControlPoll (102) with the last output number it has seen,
 * and the reply holds only what came after it, waiting up to WaitMs for something new (or, when the
 * poll cancels the run, for its end). ExecuteAsync starts a run and polls until it ends. Every
 * envelope is signed with the peer's pairing secret; the receiver checks the MAC, then the nonce,
 * and drops anything from an unpaired or unauthenticated sender. A device whose host supplies no
 * desktop automation refuses every script with that reason. The receiving device keeps each run's
 * output in memory (an hour after it ends) and its captures under capturesDirectory/<runId>.
 *
 * Script format: one step per line; blank lines and lines starting with # are skipped.
 *   click X Y      click at screen point X,Y
 *   type TEXT      type the rest of the line
 *   key NAME       press a named key (enter, tab, ctrl+c, ...)
 *   wait MS        pause for MS milliseconds
 *   capture NAME   capture the screen (NAME: letters, digits, - and _)
 * Each step adds one numbered output line. A script that does not parse is refused before any
 * step runs; a step that throws ends the run as failed.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.RemoteControl;

public sealed class RemoteControlService
{
    /// <summary>The longest a poll waits on the peer for new output.</summary>
    public const int MaxWaitMs = 30_000;
    private const int MaxNonces = 4096;
    private static readonly TimeSpan ReplyAllowance = TimeSpan.FromSeconds(15);
    private static readonly TimeSpan DefaultExecuteTimeout = TimeSpan.FromMinutes(10);
    private static readonly TimeSpan RunRetention = TimeSpan.FromHours(1);

    private readonly PairedPeerStore _peers;
    private readonly LanClient _client;
    private readonly ILogger<RemoteControlService> _logger;
    private readonly Func<(string DeviceId, string DisplayName)> _localIdentity;
    private readonly Func<IDesktopAutomation>? _desktopAutomationFactory;
    private readonly string _capturesDirectory;
    private readonly ConcurrentDictionary<string, Run> _runs = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, byte> _recentNonces = new(StringComparer.Ordinal);
    private readonly ConcurrentQueue<string> _nonceOrder = new();

    public RemoteControlService(
        PairedPeerStore peers,
        LanClient client,
        ILogger<RemoteControlService> logger,
        Func<(string DeviceId, string DisplayName)> localIdentity,
        Func<IDesktopAutomation>? desktopAutomationFactory,
        string capturesDirectory)
    {
        _peers = peers;
        _client = client;
        _logger = logger;
        _localIdentity = localIdentity;
        _desktopAutomationFactory = desktopAutomationFactory;
        _capturesDirectory = capturesDirectory;
    }

    /// <summary>Runs the script on the peer and returns all its output once the run has ended.
    /// A run still going after the timeout (10 minutes by default) is canceled.</summary>
    public async Task<RemoteControlRunResult> ExecuteAsync(string peerId, string script, TimeSpan? timeout = null, CancellationToken ct = default)
    {
        var deadline = DateTimeOffset.UtcNow + (timeout ?? DefaultExecuteTimeout);
        var result = await StartAsync(peerId, script, ct).ConfigureAwait(false);
        var output = new List<RemoteControlOutput>(result.Output);
        while (result.State == RemoteControlStates.Running)
        {
            var left = deadline - DateTimeOffset.UtcNow;
            var cancel = left <= TimeSpan.Zero;
            result = await PollAsync(peerId, result.RunId!, result.Last,
                cancel ? MaxWaitMs : (int)Math.Min(left.TotalMilliseconds, MaxWaitMs), cancel, ct).ConfigureAwait(false);
            output.AddRange(result.Output);
        }
        return result with { Output = output };
    }

    /// <summary>Starts the script on the peer; the result carries the run id to poll.</summary>
    public Task<RemoteControlRunResult> StartAsync(string peerId, string script, CancellationToken ct) =>
        SendAsync(peerId, EnvelopeKind.RemoteControlRequest,
            new RemoteControlRequestBody { RequestId = Guid.NewGuid().ToString("N"), Script = script }, ReplyAllowance, ct);

    /// <summary>Returns the run's output numbered after <paramref name="after"/>, waiting up to
    /// <paramref name="waitMs"/> (at most <see cref="MaxWaitMs"/>) for some; <paramref name="cancel"/> stops the run first.</summary>
    public Task<RemoteControlRunResult> PollAsync(string peerId, string runId, long after, int waitMs, bool cancel, CancellationToken ct)
    {
        waitMs = Math.Clamp(waitMs, 0, MaxWaitMs);
        var body = new RemoteControlRequestBody { RequestId = Guid.NewGuid().ToString("N"), RunId = runId, After = after, WaitMs = waitMs, Cancel = cancel };
        return SendAsync(peerId, EnvelopeKind.RemoteControlPoll, body, TimeSpan.FromMilliseconds(waitMs) + ReplyAllowance, ct);
    }

    public async Task<CyriNixEnvelope?> HandleEnvelopeAsync(CyriNixEnvelope envelope, IPEndPoint remote, CancellationToken ct)
    {
        if (envelope.Kind is not (EnvelopeKind.RemoteControlRequest or EnvelopeKind.RemoteControlPoll)) return null;
        var peer = _peers.Get(envelope.SenderDeviceId);
        if (peer is null || !EnvelopeCodec.VerifyMac(envelope, peer.SharedSecret))
        {
            _logger.LogWarning("Refusing remote control from unpaired or unauthenticated sender {Sender}.", envelope.SenderDeviceId);
            return null;
        }
        if (!EnvelopeCodec.IsFresh(envelope) || !RememberNonce(envelope.Nonce))
        {
            _logger.LogWarning("Refusing a replayed remote control envelope from {Peer}.", peer.DisplayName);
            return null;
        }
        _peers.RefreshExistingRoute(peer.DeviceId, peer.SharedSecret, remote.Address.ToString(), DateTimeOffset.UtcNow);
        var request = Deserialize<RemoteControlRequestBody>(envelope.Body);
        if (request is null || string.IsNullOrWhiteSpace(request.RequestId)) return null;
        var result = envelope.Kind == EnvelopeKind.RemoteControlRequest
            ? StartRun(peer, request)
            : await PollRunAsync(peer, request, ct).ConfigureAwait(false);
        return SignedFor(peer, EnvelopeKind.RemoteControlResult, result);
    }

    /// <summary>Reads a script in the format described at the top of this file.</summary>
    /// <exception cref="FormatException">A line is not a step, or there is no step at all.</exception>
    public static IReadOnlyList<RemoteControlStep> ParseScript(string script)
    {
        var steps = new List<RemoteControlStep>();
        var lines = script.Split('\n');
        for (var i = 0; i < lines.Length; i++)
        {
            var line = lines[i].Trim();
            if (line.Length == 0 || line[0] == '#') continue;
            var space = line.IndexOf(' ');
            var step = new RemoteControlStep(i + 1, (space < 0 ? line : line[..space]).ToLowerInvariant(),
                space < 0 ? string.Empty : line[(space + 1)..].Trim());
            var valid = step.Verb switch
            {
                "click" => step.TryPoint(out _, out _),
                "type" or "key" => step.Argument.Length > 0,
                "wait" => int.TryParse(step.Argument, out var ms) && ms >= 0,
                "capture" => step.Argument.Length is > 0 and <= 64
                             && step.Argument.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_'),
                _ => false,
            };
            if (!valid) throw new FormatException($"line {i + 1}: '{line}' is not a script step");
            steps.Add(step);
        }
        return steps.Count > 0 ? steps : throw new FormatException("the script has no steps");
    }

    private RemoteControlRunResult StartRun(PairedPeer peer, RemoteControlRequestBody request)
    {
        if (_desktopAutomationFactory is null)
            return Refused(request.RequestId, "no-desktop-automation: this device's host supplies no desktop automation");
        IReadOnlyList<RemoteControlStep> steps;
        try { steps = ParseScript(request.Script ?? string.Empty); }
        catch (FormatException ex) { return Refused(request.RequestId, ex.Message); }
        foreach (var (id, old) in _runs)
        {
            if (old.EndedUtc < DateTimeOffset.UtcNow - RunRetention) _runs.TryRemove(id, out _);
        }
        var run = new Run(Guid.NewGuid().ToString("N"), peer.DeviceId);
        _runs[run.Id] = run;
        _logger.LogInformation("{Peer} started remote control run {RunId} ({Steps} steps).", peer.DisplayName, run.Id, steps.Count);
        _ = Task.Run(() => RunAsync(run, _desktopAutomationFactory(), steps));
        return run.Snapshot(request.RequestId, 0);
    }

    private async Task RunAsync(Run run, IDesktopAutomation desktop, IReadOnlyList<RemoteControlStep> steps)
    {
        var ct = run.Cancellation.Token;
        var line = 0;
        try
        {
            foreach (var step in steps)
            {
                ct.ThrowIfCancellationRequested();
                line = step.Line;
                string text;
                switch (step.Verb)
                {
                    case "wait":
                        await Task.Delay(int.Parse(step.Argument), ct).ConfigureAwait(false);
                        text = $"waited {step.Argument} ms";
                        break;
                    case "capture":
                        var folder = Directory.CreateDirectory(Path.Combine(_capturesDirectory, run.Id)).FullName;
                        text = "captured " + await desktop.CaptureAsync(folder, step.Argument, ct).ConfigureAwait(false);
                        break;
                    default:
                        text = await desktop.PerformAsync(step, ct).ConfigureAwait(false);
                        break;
                }
                run.Add(text);
            }
            run.Finish(RemoteControlStates.Completed, null);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            run.Finish(RemoteControlStates.Canceled, null);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Remote control run {RunId} failed at line {Line}.", run.Id, line);
            run.Finish(RemoteControlStates.Failed, $"line {line}: {ex.Message}");
        }
    }

    private async Task<RemoteControlRunResult> PollRunAsync(PairedPeer peer, RemoteControlRequestBody request, CancellationToken ct)
    {
        // A run is only visible to the device that started it.
        if (request.RunId is null || !_runs.TryGetValue(request.RunId, out var run) || run.OwnerId != peer.DeviceId)
            return Refused(request.RequestId, "unknown-run");
        if (request.Cancel) run.Cancellation.Cancel();
        var deadline = Task.Delay(Math.Clamp(request.WaitMs, 0, MaxWaitMs), ct);
        while (true)
        {
            Task changed;
            lock (run)
            {
                if (run.State != RemoteControlStates.Running || deadline.IsCompleted
                    || (!request.Cancel && run.Output.Count > request.After))
                    return run.Snapshot(request.RequestId, request.After);
                changed = run.Changed.Task;
            }
            await Task.WhenAny(changed, deadline).ConfigureAwait(false);
        }
    }

    private async Task<RemoteControlRunResult> SendAsync(string peerId, EnvelopeKind kind, RemoteControlRequestBody body, TimeSpan timeout, CancellationToken ct)
    {
        var peer = _peers.Get(peerId) ?? throw new InvalidOperationException($"Not paired with {peerId}.");
        if (peer.LastKnownHost is null) throw new InvalidOperationException($"{peer.DisplayName} is not currently reachable.");
        var reply = await _client.SendAsync(peer.LastKnownHost, peer.LastKnownDataPort, SignedFor(peer, kind, body),
            waitForReply: true, timeout, ct).ConfigureAwait(false);
        if (reply is null || reply.Kind != EnvelopeKind.RemoteControlResult || !EnvelopeCodec.VerifyMac(reply, peer.SharedSecret))
            return Refused(body.RequestId, "no-response");
        var result = Deserialize<RemoteControlRunResult>(reply.Body);
        return result?.RequestId == body.RequestId ? result : Refused(body.RequestId, "bad-response");
    }

    private static RemoteControlRunResult Refused(string requestId, string reason) =>
        new() { RequestId = requestId, State = RemoteControlStates.Refused, Error = reason };

    private CyriNixEnvelope SignedFor(PairedPeer peer, EnvelopeKind kind, object body)
    {
        var identity = _localIdentity();
        var envelope = new CyriNixEnvelope
        {
            Kind = kind,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = identity.DeviceId,
            SenderDisplayName = identity.DisplayName,
            Body = JsonSerializer.Serialize(body),
        };
        EnvelopeCodec.Sign(envelope, peer.SharedSecret);
        return envelope;
    }

    private static T? Deserialize<T>(string json) where T : class
    {
        try { return JsonSerializer.Deserialize<T>(json); }
        catch (JsonException) { return null; }
    }

    /// <summary>Bounded replay defence for remote control envelopes; the oldest nonces are forgotten first.</summary>
    private bool RememberNonce(string nonce)
    {
        if (string.IsNullOrWhiteSpace(nonce) || !_recentNonces.TryAdd(nonce, 0)) return false;
        _nonceOrder.Enqueue(nonce);
        while (_nonceOrder.Count > MaxNonces && _nonceOrder.TryDequeue(out var expired))
            _recentNonces.TryRemove(expired, out _);
        return true;
    }

    /// <summary>A run on this device. Its fields change under its own lock; each change completes Changed and replaces it.</summary>
    private sealed class Run(string id, string ownerId)
    {
        public string Id { get; } = id;
        public string OwnerId { get; } = ownerId;
        public CancellationTokenSource Cancellation { get; } = new();
        public List<RemoteControlOutput> Output { get; } = [];
        public string State { get; private set; } = RemoteControlStates.Running;
        public DateTimeOffset? EndedUtc { get; private set; }
        public TaskCompletionSource Changed { get; private set; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private string? _error;

        public void Add(string text) => Update(() => Output.Add(new RemoteControlOutput(Output.Count + 1, text)));

        public void Finish(string state, string? error) => Update(() => (State, _error, EndedUtc) = (state, error, DateTimeOffset.UtcNow));

        private void Update(Action change)
        {
            TaskCompletionSource changed;
            lock (this)
            {
                change();
                changed = Changed;
                Changed = new(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            changed.TrySetResult();
        }

        public RemoteControlRunResult Snapshot(string requestId, long after)
        {
            lock (this)
            {
                var skip = (int)Math.Clamp(after, 0, Output.Count);
                return new RemoteControlRunResult
                {
                    RequestId = requestId,
                    RunId = Id,
                    State = State,
                    Error = _error,
                    Output = Output.Skip(skip).ToArray(),
                    Last = Output.Count,
                };
            }
        }
    }
}

public static class RemoteControlStates
{
    public const string Running = "running";
    public const string Completed = "completed";
    public const string Failed = "failed";
    public const string Canceled = "canceled";
    /// <summary>No run was started or found; Error says why.</summary>
    public const string Refused = "refused";
}

/// <summary>One output line of a run, numbered from 1.</summary>
public sealed record RemoteControlOutput(long Seq, string Text);

/// <summary>What execute, start and poll return: the run's state and the output after the polled number.</summary>
public sealed record RemoteControlRunResult
{
    public string RequestId { get; init; } = string.Empty;
    public string? RunId { get; init; }
    public string State { get; init; } = RemoteControlStates.Refused;
    public string? Error { get; init; }
    public IReadOnlyList<RemoteControlOutput> Output { get; init; } = [];
    /// <summary>The number of the last output line so far; pass it as After to get only what comes next.</summary>
    public long Last { get; init; }
}

/// <summary>The body of RemoteControlRequest (Script) and RemoteControlPoll (RunId, After, WaitMs, Cancel).</summary>
public sealed class RemoteControlRequestBody
{
    public string RequestId { get; init; } = string.Empty;
    public string? Script { get; init; }
    public string? RunId { get; init; }
    public long After { get; init; }
    public int WaitMs { get; init; }
    public bool Cancel { get; init; }
}
