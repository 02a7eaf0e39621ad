using System.Collections.Concurrent;
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using SwarmCore.LlmRouting;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Peer-to-peer inbox carrying messages for the external MCP agents on each side.
///
/// Every outbound message is journalled and handed to a delivery loop that keeps attempting
/// it until the peer answers, so a message for an offline machine is queued, not lost.
/// Senders authenticate with an HMAC over the body using the pair's shared secret.
///
/// The reply is the acknowledgement: <see cref="EnvelopeKind.AgentMessageAck"/> is sent back
/// once the peer has recorded the message. No receipt, no retry stop — so a message is
/// delivered at least once and lands in the recipient's inbox exactly once.
/// </summary>
public sealed class AgentMessagingService : IAsyncDisposable
{
    private static readonly TimeSpan DeliveryConnectTimeout = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan DeliveryReplyTimeout = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan[] Backoff =
    [
        TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(45),
        TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(5),
    ];
    private static readonly TimeSpan DeliveryIdleWake = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan UndeliverableAfter = TimeSpan.FromHours(24);
    private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(30);
    /// <summary>Generous enough for a running agent handler; short enough that a crash frees
    /// the lane. Every lease-aware message refreshes it.</summary>
    private const int LeaseSeconds = 90;
    /// <summary>Orders run in parallel up to two at a time, so a handler that calls back into
    /// the bridge still leaves one lane free for that callback.</summary>
    private const int WorkerConcurrency = 2;

    private readonly object _handlerLock = new();
    private readonly PairedPeerStore _peers;
    private readonly LanClient _client;
    private readonly ILogger<AgentMessagingService> _logger;
    private readonly Func<(string DeviceId, string DisplayName)> _localIdentity;
    private readonly WorkAuditStore? _workAudit;
    private readonly AgentMessageStore _store;
    private readonly bool _ownsStore;

    private IInboundMessageHandler? _handler;

    /// <summary>Replay guard, memory-bounded so a flood of distinct garbage nonces cannot
    /// grow the set without limit.</summary>
    private const int MaxNonces = 4096;
    private readonly ConcurrentDictionary<string, byte> _recentNonces = new();
    private readonly ConcurrentQueue<string> _nonceOrder = new();
    private Task? _deliveryLoop;
    private Task? _workerLoop;
    private Timer? _leaseSweep;
    private readonly SemaphoreSlim _deliverySignal = new(0, int.MaxValue);
    private readonly System.Threading.Channels.Channel<InboundAgentMessage> _workQueue
        = System.Threading.Channels.Channel.CreateUnbounded<InboundAgentMessage>();
    private readonly ConcurrentDictionary<string, byte> _queuedWork = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, byte> _continued = new(StringComparer.Ordinal);
    private readonly CancellationTokenSource _cts = new();
    private readonly object _startLock = new();
    private readonly object _assignOnceLock = new();
    // Cancellation sources of the work running here, so a cancel also stops the handler doing it.
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _runningWork
        = new(StringComparer.Ordinal);
    // The lane version each paired peer has proven to run, learned from any message it sent.
    private readonly ConcurrentDictionary<string, int> _peerLaneVersions
        = new(StringComparer.Ordinal);

    public event Action<InboundAgentMessage>? MessageReceived;
    public event Action<WorkAuditRecord>? WorkChanged;
    /// <summary>Starts the follow-up work when a result-handling order finishes.</summary>
    public Func<SwarmWorkRequestBody, string, SwarmWorkHandle>? ContinuationDispatcher { get; set; }

    /// <param name="localIdentity">Supplies the *current* local device id and display name.
    /// They are read on every send rather than captured once, because the id is only known
    /// after startup has finished and a rename changes the display name mid-run; capturing a
    /// snapshot would silently sign messages with a stale identity.</param>
    public AgentMessagingService(PairedPeerStore peers, LanClient client, ILogger<AgentMessagingService> logger,
        Func<(string DeviceId, string DisplayName)> localIdentity, WorkAuditStore? workAudit = null,
        AgentMessageStore? store = null)
    {
        _peers = peers;
        _client = client;
        _logger = logger;
        _localIdentity = localIdentity;
        _workAudit = workAudit;
        _ownsStore = store is null;
        _store = store ?? AgentMessageStore.InMemory();
        Start();
    }

    public void Start()
    {
        lock (_startLock)
        {
            if (_started) return;
            _started = true;
        }
        RecoverAfterRestart();
        _deliveryLoop = Task.Run(() => DeliveryLoopAsync(_cts.Token));
        _workerLoop = Task.Run(() => WorkerLoopAsync(_cts.Token));
        _leaseSweep = new Timer(_ => SweepLeases(), null, TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(30));
    }
    private bool _started;

    public void SetInboundHandler(IInboundMessageHandler? handler)
    {
        IInboundMessageHandler? old;
        lock (_handlerLock)
        {
            old = _handler;
            _handler = handler;
        }

        if (!ReferenceEquals(old, handler) && old is IDisposable disposable)
        {
            try { disposable.Dispose(); }
            catch { /* ignored */ }
        }

        if (handler is not null)
            RequeueParkedWork();
    }

    public bool HasInboundHandler => _handler is not null;

    public WorkAuditStore? WorkAudit => _workAudit;
    public AgentMessageStore Store => _store;

    /// <summary>Work owned by an earlier process cannot be resumed once a fresh bridge starts.</summary>
    private void RecoverAfterRestart()
    {
        if (_workAudit is null)
            return;
        foreach (var record in _workAudit.InboundRunning().Concat(_workAudit.InboundRestartableLaunched()))
        {
            if (record.OwnerProcessId is { } pid && pid != Environment.ProcessId && IsProcessAlive(pid))
            {
                _logger.LogInformation("Work {WorkId} is still running in CyriNix process {Pid}; not failing it.",
                    record.WorkId, pid);
                continue; // a second CyriNix instance legitimately owns it
            }

            if (record.ResumeAfterRestart)
            {
                _workAudit.ApplyStatus(record.WorkId, "Queued",
                    "CyriNix restarted during a restart-safe job; resuming from its durable handoff checkpoint.",
                    clearLease: true, force: true);
                RaiseWorkChanged(record.WorkId);
                SendStatusToPeer(record, "received",
                    "CyriNix restarted during a restart-safe job; resuming from its durable handoff checkpoint.",
                    record.ProgressPercent, record.Artifacts, null, durable: true);
                continue;
            }
            _workAudit.MarkFailed(record.WorkId,
                "CyriNix restarted while this work was running; the agent process did not survive. Re-assign it.");
            RaiseWorkChanged(record.WorkId);
            SendFinalToPeer(record, "failed", "[agent error] CyriNix restarted while this work was running; the agent process did not survive. Re-assign it.", null);
        }
        // A week of a record is plenty for an inbox-style store and keeps it small.
        _store.Prune(TimeSpan.FromDays(7));
    }

    private static bool IsProcessAlive(int pid)
    {
        try
        {
            using var process = System.Diagnostics.Process.GetProcessById(pid);
            return !process.HasExited;
        }
        catch
        {
            return false;
        }
    }

    private async Task WorkerLoopAsync(CancellationToken ct)
    {
        using var gate = new SemaphoreSlim(WorkerConcurrency);
        try
        {
            await foreach (var inbound in _workQueue.Reader.ReadAllAsync(ct).ConfigureAwait(false))
            {
                await gate.WaitAsync(ct).ConfigureAwait(false);
                _ = Task.Run(async () =>
                {
                    try { await RunWorkAsync(inbound, ct).ConfigureAwait(false); }
                    finally
                    {
                        _queuedWork.TryRemove(inbound.MessageId, out _);
                        gate.Release();
                    }
                }, ct);
            }
        }
        catch (OperationCanceledException) { }
    }

    private async Task RunWorkAsync(InboundAgentMessage inbound, CancellationToken ct)
    {
        var handler = _handler;
        var peer = _peers.Get(inbound.PeerDeviceId);
        var request = TryParseWorkRequest(inbound.Text);
        var workId = request?.WorkId ?? inbound.MessageId;
        if (peer is null) return;
        if (handler is null)
        {
            _workAudit?.ApplyStatus(workId, "Queued", "Agent bridge was disabled before this order ran.");
            RaiseWorkChanged(workId);
            return;
        }

        // Never run work that was canceled while it was still queued.
        var current = _workAudit?.Get(workId);
        if (current is not null && current.IsTerminal) return;

        _workAudit?.MarkRunning(workId, LeaseSeconds, ownerProcessId: Environment.ProcessId);
        RaiseWorkChanged(workId);
        SendStatus(peer, inbound.MessageId, inbound.ConversationId, workId,
            "running", null, null, LeaseSeconds, null, durable: false, inbound.LaneVersion);

        using var workCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        _runningWork[workId] = workCts;
        using var heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(workCts.Token);
        var heartbeat = Task.Run(async () =>
        {
            try
            {
                while (!heartbeatCts.IsCancellationRequested)
                {
                    await Task.Delay(HeartbeatInterval, heartbeatCts.Token).ConfigureAwait(false);
                    // The lease stays fresh while the handler runs; a settled record ends the heartbeat.
                    var latest = _workAudit?.Get(workId);
                    if (latest is not null && latest.IsTerminal) break;
                    var heartbeatStatus = latest?.Status == "Blocked" ? "blocked" : "running";
                    _workAudit?.ApplyStatus(workId, SwarmWorkStatusKinds.ToAuditStatus(heartbeatStatus), leaseSeconds: LeaseSeconds);
                    SendStatus(peer, inbound.MessageId, inbound.ConversationId, workId,
                        heartbeatStatus, null, null, LeaseSeconds, null, durable: false, inbound.LaneVersion);
                }
            }
            catch (OperationCanceledException) { }
        }, heartbeatCts.Token);

        var sink = new PeerProgressSink(this, peer, inbound, workId);
        string reply;
        try
        {
            reply = await InvokeHandlerAsync(handler, inbound, sink, workCts.Token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Inbound work handler threw for {WorkId} from {Peer}.", workId, peer.DisplayName);
            reply = "[agent error] " + ex.Message;
        }
        finally
        {
            heartbeatCts.Cancel();
            try { await heartbeat.ConfigureAwait(false); } catch { /* ignored */ }
            _runningWork.TryRemove(workId, out _);
        }

        current = _workAudit?.Get(workId);
        if (current is not null && current.IsTerminal)
        {
            _logger.LogInformation("Work {WorkId} was completed explicitly before its handler returned; handler text ignored.", workId);
            return;
        }

        var record = _workAudit?.Get(workId);
        switch (WorkOutcome.Classify(reply))
        {
            case WorkOutcomeKind.Launched:
                _workAudit?.ApplyStatus(workId, "Launched", reply);
                RaiseWorkChanged(workId);
                if (inbound.SupportsStatusReports)
                    SendStatus(peer, inbound.MessageId, inbound.ConversationId, workId, "launched", reply, null, null, null, durable: true, 3);
                else if (!string.IsNullOrEmpty(reply))
                    SendMessage(peer.DeviceId, reply, inbound.ConversationId, inbound.MessageId, kind: "text");
                return;
            case WorkOutcomeKind.Blocked:
                _workAudit?.ApplyStatus(workId, "Blocked", reply);
                RaiseWorkChanged(workId);
                if (inbound.SupportsStatusReports)
                    SendStatus(peer, inbound.MessageId, inbound.ConversationId, workId, "blocked", reply, null, null, null, durable: true, 3);
                else if (!string.IsNullOrEmpty(reply))
                    SendMessage(peer.DeviceId, reply, inbound.ConversationId, inbound.MessageId, kind: "text");
                return;
            case WorkOutcomeKind.Failed:
                _workAudit?.MarkFailed(workId, reply);
                RaiseWorkChanged(workId);
                SendFinalToPeer(record, peer, inbound, workId, "failed", reply, null);
                return;
            default:
                _workAudit?.MarkCompleted(workId, reply);
                RaiseWorkChanged(workId);
                SendFinalToPeer(record, peer, inbound, workId, "completed", reply, null);
                return;
        }
    }

    private async Task DispatchTextAsync(IInboundMessageHandler handler, PairedPeer peer, InboundAgentMessage inbound)
    {
        try
        {
            var reply = await handler.HandleAsync(inbound, CancellationToken.None).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(reply))
                SendMessage(peer.DeviceId, reply, inbound.ConversationId, inbound.MessageId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Inbound message handler threw for message {Id} from {Peer}.", inbound.MessageId, peer.DisplayName);
            try
            {
                SendMessage(peer.DeviceId, "[agent error] " + ex.Message, inbound.ConversationId, inbound.MessageId);
            }
            catch
            {
                // The message is already journalled inbound; a failed reply is recoverable.
            }
        }
    }

    /// <summary>Handlers that understand progress get a way to report it; the rest just run.</summary>
    private static Task<string> InvokeHandlerAsync(IInboundMessageHandler handler, InboundAgentMessage inbound,
        IWorkProgressSink sink, CancellationToken ct)
        => handler is IProgressAwareInboundMessageHandler aware
            ? aware.HandleAsync(inbound, sink, ct)
            : handler.HandleAsync(inbound, ct);

    /// <summary>Status travels as a new message that *correlates* to the request. Durable
    /// statuses are journalled and retried; best-effort ones are one shot and may be lost.
    /// Peers on lane versions below 2 do not know this message kind and get nothing.</summary>
    private void SendStatus(PairedPeer peer, string requestMessageId, string? conversationId, string workId,
        string wire, string? note, int? percent, int? leaseSeconds, IReadOnlyList<string>? artifacts, bool durable, int laneVersion = 3, string? resultText = null)
    {
        if (laneVersion < 2) return; // the peer does not know this message kind
        var body = NewBody(JsonSerializer.Serialize(new SwarmWorkStatusBody
        {
            WorkId = workId, Status = wire, Note = note, ProgressPercent = percent,
            LeaseSeconds = leaseSeconds, Artifacts = artifacts ?? [], ResultText = resultText,
            CreatedAtMs = NextStatusStampMs(),
        }), conversationId, correlationId: requestMessageId, kind: "swarm.work.status.v1");
        if (durable)
        {
            Enqueue(peer, body, workId);
            return;
        }
        _ = Task.Run(async () =>
        {
            if (peer.LastKnownHost is null) return;
            try
            {
                await _client.SendAsync(peer.LastKnownHost, peer.LastKnownDataPort,
                        SignedFor(peer, EnvelopeKind.AgentMessage, body), expectReply: true,
                        TimeSpan.FromSeconds(5))
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Best-effort status to {Peer} failed.", peer.DisplayName);
            }
        });
    }

    private static long s_lastStatusStampMs;

    /// <summary>Status `CreatedAtMs` values are a monotonic clock: the peer orders statuses by
    /// which one is newer, and two status calls issued inside one millisecond would otherwise
    /// stamp the same value. Every status stamp is therefore forced strictly increasing.</summary>
    private static long NextStatusStampMs()
    {
        long observed, stamp;
        do
        {
            observed = Interlocked.Read(ref s_lastStatusStampMs);
            stamp = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), observed + 1);
        }
        while (Interlocked.CompareExchange(ref s_lastStatusStampMs, stamp, observed) != observed);
        return stamp;
    }

    private void SendStatusToPeer(WorkAuditRecord record, string wire, string? note, int? percent,
        IReadOnlyList<string>? artifacts, string? resultText, bool durable)
    {
        var peer = _peers.Get(record.PeerDeviceId);
        if (peer is null) return;
        SendStatus(peer, record.MessageId, record.ConversationId, record.WorkId, wire, note, percent, null, artifacts, durable, record.PeerLaneVersion, resultText);
    }

    private void SendFinalToPeer(WorkAuditRecord record, string wire, string resultText, IReadOnlyList<string>? artifacts)
    {
        var peer = _peers.Get(record.PeerDeviceId);
        if (peer is null) return;
        // Reconstruct the minimal inbound needed to pick the modern path.
        var inbound = new InboundAgentMessage
        {
            PeerDeviceId = record.PeerDeviceId, PeerDisplayName = record.PeerDisplayName,
            MessageId = record.MessageId, ConversationId = record.ConversationId,
            Kind = "swarm.work.v1", Text = record.RequestJson,
            LaneVersion = record.PeerLaneVersion,
        };
        SendFinalToPeer(record, peer, inbound, record.WorkId, wire, resultText, artifacts);
    }

    private void SendFinalToPeer(WorkAuditRecord? record, PairedPeer peer, InboundAgentMessage inbound,
        string workId, string wire, string? resultText, IReadOnlyList<string>? artifacts)
    {
        // The lane wants a non-null result even on early failures.
        var result = resultText ?? string.Empty;
        if (inbound.SupportsStatusReports)
        {
            var mergedArtifacts = (record?.Artifacts ?? Array.Empty<string>())
                .Concat(artifacts ?? Array.Empty<string>()).Distinct(StringComparer.Ordinal).ToList();
            SendStatus(peer, inbound.MessageId, inbound.ConversationId, workId,
                wire, null, null, null, mergedArtifacts, durable: true, 3, result);
        }
        else if (!string.IsNullOrEmpty(result))
        {
            SendMessage(peer.DeviceId, result, inbound.ConversationId, inbound.MessageId, kind: "text");
        }
    }

    /// <summary>Diagnostic lines describing the agent bridge and the outbox.</summary>
    public IReadOnlyList<string> HandlerDiagnosticLines
    {
        get
        {
            var lines = new List<string>();
            var handler = _handler;
            if (handler is null)
                lines.Add("agent bridge disabled");
            else if (handler is IInboundMessageHandlerDiagnostics diagnostics)
                lines.AddRange(diagnostics.GetDiagnosticLines());
            else
                lines.Add($"agent bridge handler={handler.GetType().Name}");
            var pending = _store.PendingOutbound(limit: 50);
            lines.Add($"outbox pending={pending.Count} inbox undrained={_store.UndrainedCount()} queued-work={_queuedWork.Count}");
            foreach (var message in pending.Take(5))
                lines.Add($"outbox {message.Kind} to {message.PeerDeviceId} attempts={message.Attempts} lastError={message.LastError ?? "-"}");
            return lines;
        }
    }

    /// <summary>Queue a message for a paired peer. Returns once it is journalled — delivery
    /// proceeds in the background and is retried across disconnects.</summary>
    public AgentMessageHandle SendMessage(string peerDeviceId, string text,
        string? conversationId = null, string? correlationId = null, string kind = "text")
    {
        var peer = _peers.Get(peerDeviceId) ?? throw new InvalidOperationException($"Not paired with {peerDeviceId}.");
        var body = NewBody(text, conversationId, correlationId, kind);
        Enqueue(peer, body, workId: null);
        return new AgentMessageHandle(body.MessageId, body.ConversationId);
    }

    /// <summary>Queue a work order for a peer, with an audit row the UI can poll.</summary>
    public SwarmWorkHandle AssignWork(string peerDeviceId, SwarmWorkRequestBody request,
        string? conversationId = null, bool continueWithLocalAgent = false)
    {
        var peer = _peers.Get(peerDeviceId) ?? throw new InvalidOperationException($"Not paired with {peerDeviceId}.");
        var normalized = NormalizeWorkRequest(request);
        var body = NewBody(JsonSerializer.Serialize(normalized), conversationId, correlationId: null, kind: "swarm.work.v1");
        var handle = new SwarmWorkHandle(normalized.WorkId, body.MessageId, body.ConversationId);
        _workAudit?.RecordOutboundWork(peer, normalized, handle, continueWithLocalAgent);
        // An order assigned before this machine ever saw its peer cannot be delivered yet —
        // say so rather than letting the record sit "Assigned" with no hint why nothing happens.
        if (peer.LastKnownHost is null)
            _workAudit?.ApplyStatus(normalized.WorkId, "Assigned", $"{peer.DisplayName} has no known address yet; the order is queued and will be delivered when it is discovered.");
        Enqueue(peer, body, workId: normalized.WorkId);
        return handle;
    }

    /// <summary>Retry-safe fixed-id variant. The ledger and the durable outbox are checked
    /// together before either is written, so a lost ACK or a crash between writes never
    /// creates a second order. Reusing an id for materially different content is a
    /// conflict rather than a silently ignored rewrite.</summary>
    public SwarmWorkHandle AssignWorkOnce(string peerDeviceId, SwarmWorkRequestBody request, string messageId)
    {
        if (_workAudit is null || !Guid.TryParseExact(messageId, "N", out _)
            || string.IsNullOrWhiteSpace(request.WorkId) || request.CreatedAtMs <= 0)
            throw new ArgumentException("Persistent work audit and stable identities are required.");

        lock (_assignOnceLock)
        {
            var peer = _peers.Get(peerDeviceId)
                ?? throw new InvalidOperationException("Business peer is no longer paired.");
            var normalized = NormalizeWorkRequest(request);
            var requestJson = JsonSerializer.Serialize(normalized);
            var handle = new SwarmWorkHandle(normalized.WorkId, messageId, messageId);
            var existingMessage = _store.GetOutbound(messageId);
            if (existingMessage is not null &&
                (existingMessage.PeerDeviceId != peerDeviceId || existingMessage.WorkId != normalized.WorkId
                 || existingMessage.Body.Text != requestJson || existingMessage.ConversationId != messageId
                 || existingMessage.Kind != "swarm.work.v1"))
                throw new InvalidOperationException("Message identity already binds different content.");

            var existing = _workAudit.Get(normalized.WorkId);
            if (existing is not null)
            {
                if (existing.Direction != "Outbound" || existing.PeerDeviceId != peerDeviceId
                    || existing.MessageId != messageId
                    || existing.RequestJson != JsonSerializer.Serialize(normalized.RedactedForAudit(),
                        new JsonSerializerOptions(JsonSerializerDefaults.Web)))
                    throw new InvalidOperationException("Work identity already binds different content.");
                if (existing.IsTerminal) return handle; // stop; never redispatch
            }
            else
            {
                _workAudit.RecordOutboundWork(peer, normalized, handle, continueWithLocalAgent: false);
            }

            var body = new AgentMessageBody
            {
                MessageId = messageId,
                ConversationId = messageId,
                Kind = "swarm.work.v1",
                Text = requestJson,
                CreatedAtMs = normalized.CreatedAtMs,
                LaneVersion = 3,
            };
            Enqueue(peer, body, normalized.WorkId);
            return handle;
        }
    }

    /// <summary>Executes a validated order on this machine through the given handler and
    /// records its outcome in the local ledger. The work can be canceled like any other.</summary>
    public SwarmWorkHandle AssignLocalWork(SwarmWorkRequestBody request, IInboundMessageHandler handler,
        string localDeviceId, string localDisplayName, string? conversationId = null)
    {
        var normalized = NormalizeWorkRequest(request);
        var messageId = Guid.NewGuid().ToString("N");
        var conversation = string.IsNullOrWhiteSpace(conversationId) ? Guid.NewGuid().ToString("N") : conversationId.Trim();
        var handle = new SwarmWorkHandle(normalized.WorkId, messageId, conversation);
        _workAudit?.RecordLocalWork(localDeviceId, localDisplayName, normalized, handle);
        var inbound = new InboundAgentMessage
        {
            PeerDeviceId = localDeviceId,
            PeerDisplayName = localDisplayName,
            MessageId = messageId,
            ConversationId = conversation,
            Kind = "swarm.work.v1",
            Text = JsonSerializer.Serialize(normalized),
            LaneVersion = 3,
        };
        _ = Task.Run(async () =>
        {
            var sink = new LocalProgressSink(this, normalized.WorkId);
            using var workCts = new CancellationTokenSource();
            _runningWork[normalized.WorkId] = workCts;
            try
            {
                _workAudit?.MarkRunning(normalized.WorkId, null, ownerProcessId: Environment.ProcessId);
                RaiseWorkChanged(normalized.WorkId);
                var reply = await InvokeHandlerAsync(handler, inbound, sink, workCts.Token).ConfigureAwait(false);
                var settled = _workAudit?.Get(normalized.WorkId);
                if (settled is not null && settled.IsTerminal) return;
                FinishLocal(normalized.WorkId, reply);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Local agent work {WorkId} failed.", normalized.WorkId);
                var settled = _workAudit?.Get(normalized.WorkId);
                if (settled is null || !settled.IsTerminal)
                {
                    _workAudit?.MarkFailed(normalized.WorkId, ex.Message);
                    RaiseWorkChanged(normalized.WorkId);
                }
            }
            finally
            {
                _runningWork.TryRemove(normalized.WorkId, out _);
            }
        });
        return handle;
    }

    private void FinishLocal(string workId, string reply)
    {
        switch (WorkOutcome.Classify(reply))
        {
            case WorkOutcomeKind.Launched:
                _workAudit?.ApplyStatus(workId, "Launched", reply);
                break;
            case WorkOutcomeKind.Blocked:
                _workAudit?.ApplyStatus(workId, "Blocked", reply);
                break;
            default:
                _workAudit?.MarkCompleted(workId, reply);
                break;
        }
        RaiseWorkChanged(workId);
    }

    public IReadOnlyList<InboundAgentMessage> DrainInbox() => _store.DrainInbox();
    public int InboxCount => _store.UndrainedCount();
    public int PendingOutboundCount => _store.PendingOutboundCount();

    /// <summary>Worker side: report progress on a local order and deliver it to its requester.</summary>
    public bool ReportLocalWorkProgress(string workId, string status, string? note, int? progressPercent,
        IReadOnlyList<string>? artifacts)
    {
        var record = _workAudit?.Get(workId);
        if (record is null || record.Direction == "Outbound" || record.IsTerminal) return false;
        var wire = status?.ToLowerInvariant() switch { "blocked" => "blocked", "running" => "running", _ => "progress" };
        _workAudit!.ApplyStatus(workId, SwarmWorkStatusKinds.ToAuditStatus(wire), note, progressPercent, artifacts, leaseSeconds: LeaseSeconds);
        RaiseWorkChanged(workId);
        if (record.Direction == "Inbound") SendStatusToPeer(record, wire, note, progressPercent, artifacts, null, durable: wire == "blocked");
        return true;
    }

    /// <summary>Worker side: finish a local order: send its final result to the real requester.</summary>
    public bool CompleteLocalWork(string workId, bool success, string? summary, IReadOnlyList<string>? artifacts)
    {
        var record = _workAudit?.Get(workId);
        if (record is null || record.Direction == "Outbound" || record.IsTerminal) return false;
        var status = success ? "Completed" : "Failed";
        var text = string.IsNullOrWhiteSpace(summary) ? (success ? "Completed." : "[agent error] Failed without details.") : summary;
        if (!_workAudit!.ApplyStatus(workId, status, resultText: text, artifacts: artifacts,
            lastError: success ? null : text))
            return false;
        RaiseWorkChanged(workId);
        if (record.Direction == "Inbound") SendFinalToPeer(record, success ? "completed" : "failed", text, artifacts);
        return true;
    }

    /// <summary>The lane handler. Returns a signed ack to send back, or null to drop silently
    /// (unknown sender, bad signature, replayed nonce).</summary>
    public Task<CyriNixEnvelope?> HandleEnvelopeAsync(CyriNixEnvelope envelope, IPEndPoint remote, CancellationToken ct)
    {
        if (envelope.Kind != EnvelopeKind.AgentMessage) return Task.FromResult<CyriNixEnvelope?>(null);
        // Nonce first: a replayed envelope is dropped before anything else looks at it.
        if (!RememberNonce(envelope.Nonce)) return Task.FromResult<CyriNixEnvelope?>(null);
        var peer = _peers.Get(envelope.SenderDeviceId);
        if (peer is null)
        {
            _logger.LogWarning("Dropping agent message from unknown sender {Sender}.", envelope.SenderDeviceId);
            return Task.FromResult<CyriNixEnvelope?>(null);
        }
        if (!EnvelopeCodec.VerifyMac(envelope, peer.SharedSecret))
        {
            _logger.LogWarning("Dropping agent message from {Sender}: HMAC mismatch.", envelope.SenderDeviceId);
            return Task.FromResult<CyriNixEnvelope?>(null);
        }

        // Refresh lastSeen before handling so the peer looks reachable for the work it is
        // currently awaiting a result for.
        if (!_peers.RefreshExistingRoute(peer.DeviceId, peer.SharedSecret, remote.Address.ToString(),
                DateTimeOffset.UtcNow))
        {
            // The peer was unpaired between lookup and refresh: don't persist a message, raise
            // work events or dispatch an order from a device that's no longer trusted.
            return Task.FromResult<CyriNixEnvelope?>(null);
        }

        AgentMessageBody? body;
        try
        {
            body = JsonSerializer.Deserialize<AgentMessageBody>(envelope.Body);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Malformed agent message from {Sender}.", envelope.SenderDeviceId);
            return Task.FromResult<CyriNixEnvelope?>(null);
        }
        if (body is null || string.IsNullOrWhiteSpace(body.MessageId)) return Task.FromResult<CyriNixEnvelope?>(null);

        var inbound = new InboundAgentMessage
        {
            PeerDeviceId = peer.DeviceId,
            PeerDisplayName = peer.DisplayName,
            MessageId = body.MessageId,
            ConversationId = body.ConversationId,
            CorrelationId = body.CorrelationId,
            Kind = body.Kind,
            Text = body.Text,
            LaneVersion = body.LaneVersion,
        };

        if (body.LaneVersion > 0) _peerLaneVersions[peer.DeviceId] = Math.Max(body.LaneVersion, _peerLaneVersions.GetValueOrDefault(peer.DeviceId));
        var visible = IsVisibleToPollers(inbound);
        var added = _store.TryAddInbound(inbound, visible);
        // Ack regardless of `added`: a duplicate still needs to stop the sender retrying.
        var ack = SignedFor(peer, EnvelopeKind.AgentMessageAck, new AgentMessageAckBody { MessageId = body.MessageId, Duplicate = !added });
        if (!added) return Task.FromResult<CyriNixEnvelope?>(ack);

        try
        {
            RouteInbound(peer, inbound);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Routing inbound agent message {Id} failed.", inbound.MessageId);
            if (string.Equals(inbound.Kind, "swarm.work.v1", StringComparison.Ordinal)
                && _workAudit?.GetByMessageId(inbound.MessageId, "Inbound") is null)
            {
                // Release the fresh message so the peer's retry is dispatched instead of
                // being treated as a duplicate and acknowledged without any work.
                try { _store.RemoveInbound(inbound.MessageId); }
                catch (Exception removeEx)
                {
                    _logger.LogWarning(removeEx, "Could not release inbound work {Id} for redelivery.", inbound.MessageId);
                }
                return Task.FromResult<CyriNixEnvelope?>(null);
            }
        }

        return Task.FromResult<CyriNixEnvelope?>(ack);
    }

    /// <summary>Decides whether an inbound message is readable by inbox polls. Cancels never
    /// are; replies are, except work acks and statuses; anything else only when no handler
    /// claims it.</summary>
    private bool IsVisibleToPollers(InboundAgentMessage inbound)
    {
        if (string.Equals(inbound.Kind, "swarm.work.cancel.v1", StringComparison.Ordinal))
            return false; // directed to the lane handler that receives it, never an inbox read

        if (inbound.IsReply)
        {
            // Work acks and statuses are handled by RouteInbound, not read from the inbox.
            var kind = inbound.Kind;
            return kind is not ("swarm.work.ack.v1" or "swarm.work.status.v1");
        }

        // A message to us: readable by polls only when no handler is registered to claim it.
        return _handler is null;
    }

    private void RouteInbound(PairedPeer peer, InboundAgentMessage inbound)
    {
        if (string.Equals(inbound.Kind, "swarm.work.cancel.v1", StringComparison.Ordinal))
        {
            ApplyWorkCancelFromPeer(peer, inbound);
            return;
        }
        if (inbound.IsReply && string.Equals(inbound.Kind, "swarm.work.status.v1", StringComparison.Ordinal))
        {
            ApplyWorkStatusFromPeer(peer, inbound);
            return;
        }

        if (inbound.IsReply && string.Equals(inbound.Kind, "swarm.work.ack.v1", StringComparison.Ordinal))
        {
            _workAudit?.MarkRunningForMessage(inbound.CorrelationId);
            var record = _workAudit?.GetByMessageId(inbound.CorrelationId, "Outbound");
            if (record is not null)
                RaiseWorkChanged(record.WorkId);
            return;
        }
        if (inbound.IsReply)
        {
            _workAudit?.RecordReplyForCorrelation(inbound.CorrelationId, inbound.Text);
            MessageReceived?.Invoke(inbound);
            // A reply may settle an order assigned from here; its continuation starts on this side.
            var record = _workAudit?.GetByMessageId(inbound.CorrelationId, "Outbound");
            if (record is not null)
            {
                RaiseWorkChanged(record.WorkId);
                MaybeContinue(record);
            }
            return;
        }

        var handler = _handler;
        if (string.Equals(inbound.Kind, "swarm.work.v1", StringComparison.Ordinal)
            && TryParseWorkRequest(inbound.Text) is { } request)
        {
            // When the bridge is off, park the work as "Queued" instead of swallowing it;
            // enabling the bridge reclaims it through RequeueParkedWork.
            var initialStatus = handler is null ? "Queued" : "Received";
            _workAudit?.RecordInboundWork(peer, inbound, request, initialStatus);
            RaiseWorkChanged(request.WorkId);
            try
            {
                if (inbound.SupportsStatusReports)
                {
                    var wire = handler is null ? "queued" : "received";
                    // A note only when work is actually disabled.
                    var note = handler is null
                        ? _localIdentity().DisplayName + " stored the order, but its agent bridge is off. Enable Settings → File sharing & MCP → Agent bridge there, or a polling agent can pick it up."
                        : null;
                    SendStatus(peer, inbound.MessageId, inbound.ConversationId, request.WorkId,
                        wire, note, null, null, null, durable: true,
                        laneVersion: 3);
                }
                else if (handler is not null)
                {
                    // Peers without status reports get a plain-text receipt.
                    SendMessage(peer.DeviceId, "received", inbound.ConversationId,
                        inbound.MessageId, kind: "swarm.work.ack.v1");
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not send the receipt for work {WorkId}; the order is still queued.", request.WorkId);
            }
            // The order is already durable, so a throwing subscriber must not stop it from running.
            try { MessageReceived?.Invoke(inbound); }
            catch (Exception ex) { _logger.LogDebug(ex, "A MessageReceived subscriber threw for {Id}.", inbound.MessageId); }
            if (handler is not null)
                EnqueueWork(inbound);
            // Without a handler the order stays parked until RequeueParkedWork reclaims it.
            return;
        }

        MessageReceived?.Invoke(inbound);

        if (handler is not null)
            _ = Task.Run(() => DispatchTextAsync(handler, peer, inbound));
    }

    /// <summary>The worker reports completion: update the requester's ledger directly.</summary>
    private void ApplyWorkStatusFromPeer(PairedPeer peer, InboundAgentMessage inbound)
    {
        SwarmWorkStatusBody? body;
        try { body = JsonSerializer.Deserialize<SwarmWorkStatusBody>(inbound.Text); }
        catch (JsonException) { body = null; }
        if (body is null || string.IsNullOrWhiteSpace(body.WorkId) || _workAudit is null) return;
        var record = _workAudit.Get(body.WorkId);
        if (record is null || record.Direction != "Outbound" || !string.Equals(record.PeerDeviceId, peer.DeviceId, StringComparison.Ordinal))
        {
            // A status for a work we don't own (or none at all) is dropped rather than
            // invented into a record we never sent.
            _logger.LogDebug("Ignoring work status for {WorkId} from {Peer}: not our outbound work.", body.WorkId, peer.DisplayName);
            return;
        }
        var status = SwarmWorkStatusKinds.ToAuditStatus(body.Status);
        var terminal = WorkAuditStatuses.IsTerminal(status);
        var failure = status == "Failed";
        if (_workAudit.ApplyStatus(record.WorkId, status, note: body.Note,
            progressPercent: body.ProgressPercent, artifacts: body.Artifacts, resultText: body.ResultText,
            lastError: failure ? (body.ResultText ?? body.Note) : null,
            leaseSeconds: terminal ? null : body.LeaseSeconds ?? (status == "Running" ? (int?)LeaseSeconds : null),
            clearLease: false, peerLaneVersion: null, force: false, createdAtMs: body.CreatedAtMs))
        {
            RaiseWorkChanged(record.WorkId);
            // A settled order is also delivered as a text reply to whatever polls the conversation.
            if (terminal)
            {
                var text = body.ResultText ?? body.Note ?? "[work " + body.Status + "]";
                var completion = new InboundAgentMessage
                {
                    PeerDeviceId = peer.DeviceId, PeerDisplayName = peer.DisplayName,
                    MessageId = inbound.MessageId + ":reply", ConversationId = inbound.ConversationId,
                    CorrelationId = inbound.CorrelationId, Kind = "text", Text = text,
                    LaneVersion = inbound.LaneVersion,
                };
                if (_store.TryAddInbound(completion, visibleToPolls: true))
                    MessageReceived?.Invoke(completion);
            }
            if (terminal)
                MaybeContinue(_workAudit.Get(record.WorkId) ?? record);
        }
    }

    private void MaybeContinue(WorkAuditRecord record)
    {
        if (!record.ContinueWithLocalAgent || !record.IsTerminal) return;
        var dispatch = ContinuationDispatcher;
        if (dispatch is null || !_continued.TryAdd(record.WorkId, 0)) return;
        var result = record.LastReplyText ?? record.LastError ?? "(no result text)";
        var artifacts = record.Artifacts.Count == 0 ? "none reported" : string.Join(", ", record.Artifacts);
        try
        {
            _ = dispatch(new SwarmWorkRequestBody
            {
                Title = "Follow up: " + record.Title,
                Goal = $"The work \"{record.Title}\" you assigned to {record.PeerDisplayName} finished with status {record.Status}. Review its completion receipt against the original success criteria and perform a proportionate independent check. Report the verified outcome or concrete blocker. Do not repeat completed external actions. Before any retry, inspect existing work, checkpoints and external state; a timeout does not prove a detached process stopped. Keep one remote owner and resume only unfinished work within the original authority and constraints.",
                Context = $"Original goal:\n{record.Goal}\n\nOriginal context and constraints:\n{record.Context}\n\nResult from {record.PeerDisplayName}:\n{result}\n\nArtifacts on {record.PeerDisplayName}: {artifacts}\nConversation id: {record.ConversationId}\nOriginal work id: {record.WorkId}",
                SuccessCriteria = record.SuccessCriteria,
                ExpectedArtifacts = record.ExpectedArtifacts,
            }, record.ConversationId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Continuation for work {WorkId} could not be dispatched.", record.WorkId);
        }
    }

    private void EnqueueWork(InboundAgentMessage inbound)
    {
        if (!_queuedWork.TryAdd(inbound.MessageId, 0)) return;   // already queued or running
        _workQueue.Writer.TryWrite(inbound);
    }

    /// <summary>Reclaim orders parked while the bridge was off, in arrival order.</summary>
    private void RequeueParkedWork()
    {
        if (_workAudit is null) return;
        foreach (var record in _workAudit.InboundAwaitingDispatch())
        {
            var peer = _peers.Get(record.PeerDeviceId);
            var inbound = new InboundAgentMessage
            {
                PeerDeviceId = record.PeerDeviceId, PeerDisplayName = record.PeerDisplayName,
                MessageId = record.MessageId, ConversationId = record.ConversationId,
                Kind = "swarm.work.v1", Text = record.RequestJson,
                LaneVersion = record.PeerLaneVersion,
            };
            // The record is being reclaimed — without this the still-"Queued" order looked
            // stuck even though it is dispatching.
            if (record.Status == "Queued")
            {
                _workAudit.ApplyStatus(record.WorkId, "Received", "Agent bridge enabled; dispatching.");
                RaiseWorkChanged(record.WorkId);
                if (peer is not null && inbound.SupportsStatusReports)
                    SendStatus(peer, record.MessageId, record.ConversationId, record.WorkId, "received",
                        "Agent bridge enabled; dispatching.", null, null, null, durable: true, laneVersion: 3);
            }
            EnqueueWork(inbound);
        }
    }

    private sealed class PeerProgressSink : IWorkProgressSink
    {
        private readonly AgentMessagingService _owner;
        private readonly PairedPeer _peer;
        private readonly InboundAgentMessage _inbound;
        private readonly string _workId;

        public PeerProgressSink(AgentMessagingService owner, PairedPeer peer, InboundAgentMessage inbound, string workId)
        { _owner = owner; _peer = peer; _inbound = inbound; _workId = workId; }

        public void Report(string status, string? note, int? progressPercent = null,
            IReadOnlyList<string>? artifacts = null)
        {
            // The sink's status words are mapped onto the lane's vocabulary.
            var wire = status switch { "blocked" => "blocked", "launched" => "launched", "running" => "running", _ => "progress" };
            var durable = wire is "blocked" or "launched";
            var lease = wire == "launched" ? null : (int?)LeaseSeconds;
            _owner._workAudit?.ApplyStatus(_workId, SwarmWorkStatusKinds.ToAuditStatus(wire), note,
                progressPercent, artifacts, leaseSeconds: lease);
            _owner.RaiseWorkChanged(_workId);
            _owner.SendStatus(_peer, _inbound.MessageId, _inbound.ConversationId, _workId,
                wire, note, progressPercent, lease, artifacts, durable, _inbound.LaneVersion);
        }
    }

    /// <summary>Progress for an order this machine executes itself: the local ledger is the only
    /// audience.</summary>
    private sealed class LocalProgressSink : IWorkProgressSink
    {
        private readonly AgentMessagingService _owner;
        private readonly string _workId;

        public LocalProgressSink(AgentMessagingService owner, string workId)
        { _owner = owner; _workId = workId; }

        public void Report(string status, string? note, int? progressPercent = null,
            IReadOnlyList<string>? artifacts = null)
        {
            var auditStatus = status switch { "blocked" => "Blocked", "launched" => "Launched", _ => "Running" };
            _owner._workAudit?.ApplyStatus(_workId, auditStatus, note, progressPercent, artifacts);
            _owner.RaiseWorkChanged(_workId);
        }
    }

    /// <summary>The single choke point every accepted order passes through: trims values, fills
    /// in defaults, and refuses restart-resume for anything but deterministic job work.</summary>
    internal static SwarmWorkRequestBody NormalizeWorkRequest(SwarmWorkRequestBody request)
    {
        var executionMode = ProviderRoutingAgentHandler.EffectiveExecutionMode(request);
        if (request.ResumeAfterRestart && executionMode != "job")
            throw new InvalidOperationException("Only deterministic job work may resume after a CyriNix restart.");

        return new()
        {
            SchemaVersion = request.SchemaVersion <= 0 ? 1 : request.SchemaVersion,
            WorkId = string.IsNullOrWhiteSpace(request.WorkId) ? Guid.NewGuid().ToString("N") : request.WorkId.Trim(),
            Title = request.Title?.Trim() ?? string.Empty,
            Goal = request.Goal?.Trim() ?? string.Empty,
            Context = string.IsNullOrWhiteSpace(request.Context) ? null : request.Context.Trim(),
            SuccessCriteria = CleanList(request.SuccessCriteria),
            ExpectedArtifacts = CleanList(request.ExpectedArtifacts),
            HandoffName = string.IsNullOrWhiteSpace(request.HandoffName) ? null : request.HandoffName.Trim(),
            RequestedProviderId = string.IsNullOrWhiteSpace(request.RequestedProviderId) ? null : request.RequestedProviderId.Trim(),
            RequestedModel = string.IsNullOrWhiteSpace(request.RequestedModel) ? null : request.RequestedModel.Trim(),
            RequestedJobId = string.IsNullOrWhiteSpace(request.RequestedJobId) ? null : request.RequestedJobId.Trim(),
            JobArguments = (request.JobArguments ?? []).Where(a => a is not null).ToArray(),
            CSharpSource = string.IsNullOrWhiteSpace(request.CSharpSource) ? null : request.CSharpSource,
            CSharpScript = string.IsNullOrWhiteSpace(request.CSharpScript) ? null : request.CSharpScript.Trim(),
            CSharpSaveAs = string.IsNullOrWhiteSpace(request.CSharpSaveAs) ? null : request.CSharpSaveAs.Trim(),
            DeviceAction = string.IsNullOrWhiteSpace(request.DeviceAction) ? null : request.DeviceAction.Trim(),
            TimeoutSeconds = Math.Max(0, request.TimeoutSeconds),
            IdleTimeoutSeconds = Math.Max(0, request.IdleTimeoutSeconds),
            ResumeAfterRestart = request.ResumeAfterRestart,
            ReturnArtifactsToRequester = request.ReturnArtifactsToRequester,
            GroupId = string.IsNullOrWhiteSpace(request.GroupId) ? null : request.GroupId.Trim(),
            ExecutionMode = executionMode == "default" ? null : executionMode,
            CreatedAtMs = request.CreatedAtMs <= 0 ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : request.CreatedAtMs,
        };
    }

    private static IReadOnlyList<string> CleanList(IEnumerable<string>? values)
        => values?.Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.Trim()).Distinct(StringComparer.Ordinal).ToArray()
           ?? [];

    private static SwarmWorkRequestBody? TryParseWorkRequest(string text)
    {
        try { return JsonSerializer.Deserialize<SwarmWorkRequestBody>(text); }
        catch (JsonException) { return null; }
    }

    // ---- job cancellation (initiator → executor) ------------------------------------------------

    public sealed record CancelWorkResult(
        bool StoppedHere,
        bool SentToPeer,
        string? PeerDisplayName,
        string Note);

    /// <summary>Stops work running here through the linked token its handler observes.</summary>
    public bool CancelRunningWork(string workId)
    {
        if (string.IsNullOrWhiteSpace(workId) || !_runningWork.TryGetValue(workId.Trim(), out var cts))
            return false;
        try
        {
            cts.Cancel();
            return true;
        }
        catch (ObjectDisposedException)
        {
            return false;   // the work just finished on its own
        }
    }

    /// <summary>Cancel an order: stops it here if it runs here, and asks the executing peer to
    /// stop an order this machine assigned.</summary>
    public CancelWorkResult CancelWork(string workId, string? reason = null)
    {
        var id = workId?.Trim() ?? string.Empty;
        var localStopped = CancelRunningWork(id);

        var record = _workAudit?.Get(id);
        if (record is null || record.Direction != "Outbound" || record.IsTerminal)
            return new(localStopped, false, null,
                localStopped ? "the running handler was stopped" : "nothing was running under that id here");

        var peer = _peers.Get(record.PeerDeviceId);
        if (peer is null)
            return new(localStopped, false, record.PeerDisplayName,
                $"{record.PeerDisplayName} is no longer paired, so it could not be told");

        var peerLaneVersion = KnownPeerLaneVersion(peer.DeviceId, record.PeerLaneVersion);
        if (peerLaneVersion < 3)
            return new(localStopped, false, peer.DisplayName,
                peerLaneVersion == 0
                    ? $"{peer.DisplayName} has not answered yet, so it could not be told to stop; it will stop on its own when its watchdog fires"
                    : $"{peer.DisplayName} runs an older CyriNix that cannot be told to stop; it will finish or its watchdog will stop it");

        var message = NewBody(
            System.Text.Json.JsonSerializer.Serialize(new SwarmWorkCancelBody
            {
                WorkId = id,
                Reason = reason,
            }),
            conversationId: record.ConversationId,
            correlationId: record.MessageId,
            kind: "swarm.work.cancel.v1");

        // Enqueue's durable journal, same as every order: a cancel sent while the peer is
        // unreachable still lands the moment it is discovered.
        Enqueue(peer, message, workId: id);
        _logger.LogInformation("Asked {Peer} to cancel work {WorkId}.", peer.DisplayName, id);
        return new(localStopped, true, peer.DisplayName,
            $"{peer.DisplayName} was asked to stop it");
    }

    /// <summary>The lane version this machine has proven a peer runs, from any message it has
    /// sent — but never lower than what the record holds.</summary>
    public int KnownPeerLaneVersion(string peerDeviceId, int recordedVersion = 0)
        => Math.Max(recordedVersion, _peerLaneVersions.GetValueOrDefault(peerDeviceId ?? string.Empty));

    /// <summary>The peer's <c>swarm.work.cancel.v1</c>, honoured for orders that peer sent.</summary>
    private void ApplyWorkCancelFromPeer(PairedPeer peer, InboundAgentMessage inbound)
    {
        SwarmWorkCancelBody? body;
        try { body = JsonSerializer.Deserialize<SwarmWorkCancelBody>(inbound.Text); }
        catch (JsonException) { body = null; }
        if (body is null || string.IsNullOrWhiteSpace(body.WorkId)) return;

        var record = _workAudit?.Get(body.WorkId);
        if (record is not null && (record.Direction != "Inbound"
            || !string.Equals(record.PeerDeviceId, peer.DeviceId, StringComparison.Ordinal)))
        {
            _logger.LogDebug("Ignoring cancel for {WorkId} from {Peer}: not their order.", body.WorkId, peer.DisplayName);
            return;
        }

        var stopped = CancelRunningWork(body.WorkId);
        var note = stopped
            ? $"Stopped at {peer.DisplayName}'s request."
            : $"Canceled at {peer.DisplayName}'s request before it started.";
        _workAudit?.MarkCanceled(body.WorkId, string.IsNullOrWhiteSpace(body.Reason)
            ? note : note + " " + body.Reason!.Trim());
        RaiseWorkChanged(body.WorkId);
        _logger.LogInformation("{Peer} canceled work {WorkId} (running here: {Stopped}).",
            peer.DisplayName, body.WorkId, stopped);

        // Settle the coordinating side's record. Durable, because the peer may be unreachable.
        SendStatus(peer, inbound.CorrelationId ?? inbound.MessageId, inbound.ConversationId,
            body.WorkId, "canceled", note, null, null, null, durable: true, laneVersion: inbound.LaneVersion,
            resultText: note);
    }

    private void RaiseWorkChanged(string workId)
    {
        var record = _workAudit?.Get(workId);
        if (record is not null) WorkChanged?.Invoke(record);
    }

    private AgentMessageBody NewBody(string text, string? conversationId, string? correlationId, string kind)
        => new()
        {
            MessageId = Guid.NewGuid().ToString("N"),
            ConversationId = string.IsNullOrEmpty(conversationId) ? Guid.NewGuid().ToString("N") : conversationId,
            CorrelationId = correlationId,
            Kind = kind,
            Text = text,
            CreatedAtMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            LaneVersion = 3,
        };

    /// <summary>Builds an envelope signed with the shared secret of the peer it is for.</summary>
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

    private void Enqueue(PairedPeer peer, AgentMessageBody body, string? workId)
    {
        _store.EnqueueOutbound(peer.DeviceId, body, workId);
        Kick();
    }

    private void Kick()
    {
        try { _deliverySignal.Release(); }
        catch (SemaphoreFullException) { /* a pass is already pending */ }
    }

    private async Task DeliveryLoopAsync(CancellationToken ct)
    {
        Task? wake = null;
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await DeliverDueAsync(ct).ConfigureAwait(false);

                // Reuse one pending signal wait across idle wakes instead of starting a new
                // WaitAsync every pass.
                wake ??= _deliverySignal.WaitAsync(ct);
                await Task.WhenAny(wake, Task.Delay(DeliveryIdleWake, ct)).ConfigureAwait(false);
                if (wake.IsCompleted)
                    wake = null;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Agent lane delivery pass failed; will retry.");
                try { await Task.Delay(DeliveryIdleWake, ct).ConfigureAwait(false); }
                catch (OperationCanceledException) { break; }
            }
        }
    }

    private async Task DeliverDueAsync(CancellationToken ct)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var due = _store.DueOutbound(now, 200);
        if (due.Count == 0) return;

        // Messages are grouped per peer, so a peer going unreachable mid-pass only stops
        // its own queue for this pass.
        foreach (var group in due.GroupBy(m => m.PeerDeviceId))
        {
            var peer = _peers.Get(group.Key);
            foreach (var message in group)
            {
                ct.ThrowIfCancellationRequested();
                if (peer is null)
                {
                    _store.MarkUndeliverable(message.MessageId, "peer is no longer paired");
                    FailWorkForUndeliverable(message, "The paired device was removed before the order could be delivered.");
                    continue;
                }
                if (peer.LastKnownHost is null)
                {
                    _store.MarkAttemptFailed(message.MessageId, message.Attempts + 1, now + 30_000, "no known address for peer");
                    if (ExpireIfTooOld(message, now, "peer never became reachable"))
                        continue;
                    break; // no point trying the rest of this peer's queue either
                }

                var outcome = await _client.SendWithOutcomeAsync(peer.LastKnownHost, peer.LastKnownDataPort,
                    SignedFor(peer, EnvelopeKind.AgentMessage, message.Body),
                    DeliveryConnectTimeout, DeliveryReplyTimeout, ct).ConfigureAwait(false);

                if (!outcome.Written)
                {
                    var attempts = message.Attempts + 1;
                    if (ExpireIfTooOld(message, now, outcome.Error ?? "unreachable"))
                        continue;
                    var wait = Backoff[Math.Min(attempts - 1, Backoff.Length - 1)];
                    _store.MarkAttemptFailed(message.MessageId, attempts, now + (long)wait.TotalMilliseconds, outcome.Error ?? "unreachable");
                    if (message.WorkId is not null && message.Kind == "swarm.work.v1")
                    {
                        _workAudit?.ApplyStatus(message.WorkId, "Assigned",
                            $"Delivery attempt {attempts} to {peer.DisplayName} failed ({outcome.Error}); retrying in {wait.TotalSeconds:F0}s.");
                        RaiseWorkChanged(message.WorkId);
                    }
                    _logger.LogDebug("Agent message {Id} to {Peer} not delivered (attempt {Attempts}): {Error}",
                        message.MessageId, peer.DisplayName, attempts, outcome.Error);
                    break; // peer is unreachable now; the rest of its queue will fail the same way
                }

                // Only a signed ack confirms delivery; anything else leaves the message
                // `sent_unconfirmed` for redelivery, and the receiver dedups.
                var confirmation = outcome.Reply;
                if (confirmation is not null && confirmation.Kind == EnvelopeKind.AgentMessageAck
                    && EnvelopeCodec.VerifyMac(confirmation, peer.SharedSecret))
                {
                    _store.MarkDelivered(message.MessageId);
                    // Any sign of life from the peer: refresh lastSeen so the record stops
                    // claiming the machine is hours stale while it is demonstrably answering.
                    _peers.RefreshExistingRoute(peer.DeviceId, peer.SharedSecret, null, DateTimeOffset.UtcNow);
                }
                else
                {
                    _store.MarkSentUnconfirmed(message.MessageId);
                }
            }
        }
    }

    /// <summary>Messages to a peer that never comes back must not be retried forever. Expired
    /// work orders are reported as failed, so the requester gets an answer rather than a
    /// ledger row that reads "Assigned" indefinitely.</summary>
    private bool ExpireIfTooOld(AgentMessageStore.OutboundMessage message, long now, string reason)
    {
        if (now - message.CreatedUtcMs < UndeliverableAfter.TotalMilliseconds) return false;
        _store.MarkUndeliverable(message.MessageId, $"gave up after {UndeliverableAfter.TotalHours:F0}h: {reason}");
        FailWorkForUndeliverable(message, $"Could not deliver the order for {UndeliverableAfter.TotalHours:F0} hours ({reason}).");
        return true;
    }

    private void FailWorkForUndeliverable(AgentMessageStore.OutboundMessage message, string reason)
    {
        if (message.WorkId is null || message.Kind != "swarm.work.v1") return;
        _workAudit?.MarkFailed(message.WorkId, "[agent error] " + reason);
        RaiseWorkChanged(message.WorkId);
    }

    private void SweepLeases()
    {
        if (_workAudit is null) return;
        try
        {
            var stale = _workAudit.ExpireLeases(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            foreach (var record in stale)
            {
                _logger.LogWarning("Work {WorkId} on {Peer} went stale: no heartbeat before the lease expired.",
                    record.WorkId, record.PeerDisplayName);
                RaiseWorkChanged(record.WorkId);
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Lease sweep failed.");
        }
    }

    private bool RememberNonce(string nonce)
    {
        if (string.IsNullOrEmpty(nonce)) return false;
        if (!_recentNonces.TryAdd(nonce, 0)) return false;  // already seen — replay

        _nonceOrder.Enqueue(nonce);
        while (_nonceOrder.Count > MaxNonces && _nonceOrder.TryDequeue(out var old))
            _recentNonces.TryRemove(old, out _);
        return true;
    }

    public async ValueTask DisposeAsync()
    {
        _cts.Cancel();
        _workQueue.Writer.TryComplete();
        _leaseSweep?.Dispose();
        foreach (var loop in new[] { _deliveryLoop, _workerLoop }) if (loop is not null)
        {
            try { await loop.WaitAsync(TimeSpan.FromSeconds(2)).ConfigureAwait(false); }
            catch { /* best-effort */ }
        }
        SetInboundHandler(null);      // handler owns resources; disposed alongside messaging
        if (_ownsStore) _store.Dispose();
        _cts.Dispose();
    }
}
