/*
 * Receives signed agent envelopes from paired peers and sends messages and work orders back
 * through a durable outbox. Each inbound envelope passes nonce, sender, MAC and route checks
 * before its body is parsed and journalled in the store, which both deduplicates by message id and
 * holds the pollable inbox. Routing then splits by kind: cancels, status reports and acks update
 * the work audit, replies feed the inbox and continuations, new orders are recorded and queued for
 * the worker loop, and plain text goes straight to the handler. Outgoing traffic is built by
 * NewBody and handed to Enqueue, and the delivery loop sends it. Shared state is kept in
 * concurrent dictionaries keyed by message id or work id.
 */
namespace CyriNix.Core.Messaging;

using System.Collections.Concurrent;
using System.Net;
using System.Text.Json;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;

/// <summary>
/// Durable agent lane service: handles inbound agent messages, delivers outbound ones from a
/// durable journal with retries, dedups by message id, and keeps the accepted inbox for polling.
/// </summary>
public sealed partial class AgentMessagingService : IAsyncDisposable
{
    /// <summary>
    /// Upper bound on remembered envelope nonces. Once more than 4096 are held, RememberNonce
    /// evicts the oldest in arrival order, so an envelope older than that window is caught only by
    /// the store's message-id check.
    /// </summary>
    private const int MaxNonces = 4096;
    private readonly PairedPeerStore _peers;
    private readonly LanClient _client;
    private readonly ILogger<AgentMessagingService> _logger;
    /// <summary>
    /// Read each time an envelope is signed or a user-facing note is built, so a renamed device
    /// shows its current name in later traffic.
    /// </summary>
    private readonly Func<(string DeviceId, string DisplayName)> _localIdentity;
    /// <summary>
    /// Serializes writers of _handler. Readers copy the field into a local once, so a single
    /// routing decision always sees one handler, even if it is swapped meanwhile.
    /// </summary>
    private readonly object _handlerLock = new();
    private IInboundMessageHandler? _handler;

    /// <summary>
    /// Set of nonces already seen, paired with _nonceOrder below, which records their arrival order
    /// for eviction.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _recentNonces = new();
    private readonly ConcurrentQueue<string> _nonceOrder = new();

    // Durable journal backing the inbox and the outbox. Without a store, everything is kept in
    // memory.
    private readonly AgentMessageStore _store;
    /// <summary>
    /// True only when the constructor created the in-memory store itself. DisposeAsync then
    /// disposes it; a store passed in by the caller stays open.
    /// </summary>
    private readonly bool _ownsStore;
    /// <summary>
    /// Counting wake-up for the delivery loop. Each Kick releases it once. The loop also wakes
    /// every DeliveryIdleWake without a signal, so due retries are found even when nothing new is
    /// queued.
    /// </summary>
    private readonly SemaphoreSlim _deliverySignal = new(0);
    /// <summary>
    /// Unbounded on purpose: enqueueing never blocks the packet path, and WorkerLoopAsync limits
    /// how many orders actually run at once.
    /// </summary>
    private readonly Channel<InboundAgentMessage> _workQueue = Channel.CreateUnbounded<InboundAgentMessage>();
    /// <summary>
    /// Message ids currently queued or running. EnqueueWork adds to it and the worker removes the
    /// id when the run ends, so the same order cannot sit in the queue twice.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _queuedWork = new(StringComparer.Ordinal);
    /// <summary>
    /// Work ids already handed to ContinuationDispatcher. It lives only in memory, so the
    /// once-per-work rule holds only within one process lifetime.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _continued = new(StringComparer.Ordinal);
    /// <summary>
    /// Cancellation source for each run this process owns. CancelRunningWork cancels through it,
    /// and ReportLocalWorkProgress treats a missing entry as meaning the owned worker has already
    /// returned.
    /// </summary>
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _runningWork = new(StringComparer.Ordinal);
    /// <summary>
    /// Highest lane version each peer has sent. KnownPeerLaneVersion reads it to decide whether a
    /// cancel can be sent at all.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _peerLaneVersions = new(StringComparer.Ordinal);

    // Delivery tunables.
    private static readonly TimeSpan DeliveryConnectTimeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// After a connect, an ack that takes longer than this is treated as missing, and the row is
    /// marked sent-but-unconfirmed.
    /// </summary>
    private static readonly TimeSpan DeliveryReplyTimeout = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Longest time the delivery loop sleeps without a signal.
    /// </summary>
    private static readonly TimeSpan DeliveryIdleWake = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Age, counted from the row's creation time, after which a failing row is given up and its
    /// work order is failed.
    /// </summary>
    private static readonly TimeSpan UndeliverableAfter = TimeSpan.FromHours(24);
    /// <summary>
    /// Indexed by attempts − 1 and clamped to the last entry. Attempt 1 waits 5 s, attempt 3 waits
    /// 45 s, and attempt 7 or later waits 5 min.
    /// </summary>
    private static readonly TimeSpan[] Backoff =
    [
        TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(45),
        TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(5)
    ];

    /// <summary>
    /// With a 90-second lease, a running order renews about three times per lease, so one late
    /// heartbeat does not let the lease expire.
    /// </summary>
    private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Lease granted on every renewal. The lease sweep marks records stale once it passes without a
    /// heartbeat.
    /// </summary>
    private const int LeaseSeconds = 90;
    /// <summary>
    /// Maximum number of inbound orders whose handlers run at the same time.
    /// </summary>
    private const int WorkerConcurrency = 2;

    /// <summary>
    /// Cancelled by DisposeAsync to stop the delivery loop, the worker loop and the worker-run
    /// tasks linked to them.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private readonly object _startLock = new();
    /// <summary>
    /// Held for the whole check-then-enqueue sequence in AssignWorkOnce, so two concurrent calls
    /// with the same message id cannot both pass the identity checks.
    /// </summary>
    private readonly object _assignOnceLock = new();
    private Task? _deliveryLoop;
    private Task? _workerLoop;
    private Timer? _leaseSweep;
    /// <summary>
    /// Guarded by _startLock, so Start runs its body once.
    /// </summary>
    private bool _started;
    /// <summary>
    /// Incremented in the worker's finally block and read with Volatile through FinishedWorkRuns.
    /// </summary>
    private int _finishedWorkRuns;

    /// <summary>
    /// Raised on the routing thread. Only the work-order path catches subscriber exceptions; a
    /// throw elsewhere reaches HandleEnvelopeAsync's routing catch.
    /// </summary>
    public event Action<InboundAgentMessage>? MessageReceived;

    public AgentMessagingService(
        PairedPeerStore peers,
        LanClient client,
        ILogger<AgentMessagingService> logger,
        Func<(string DeviceId, string DisplayName)> localIdentity,
        WorkAuditStore? workAudit = null,
        AgentMessageStore? store = null)
    {
        _peers = peers;
        _client = client;
        _logger = logger;
        _localIdentity = localIdentity;
        _workAudit = workAudit;
        // Default to the in-memory journal so tests and the unpaired path keep working without
        // touching disk.
        _ownsStore = store is null;
        _store = store ?? AgentMessageStore.InMemory();
        // Calling Start here means recovery, delivery, the worker and the lease sweep are running
        // before any caller holds the instance. A later explicit Start is a no-op.
        Start();
    }

    /// <summary>
    /// Starts the durable delivery loop, the bounded work queue and the lease sweep. Idempotent.
    /// </summary>
    public void Start()
    {
        // Only the first caller sets _started and goes on. The rest of Start runs outside the
        // lock, after the flag is set.
        lock (_startLock)
        {
            if (_started)
            {
                return;
            }
            _started = true;
        }
        // Runs synchronously before the loops start, so records left Running by a previous process
        // are requeued or failed, and the store is pruned, before any delivery pass or worker
        // touches them.
        RecoverAfterRestart();
        _deliveryLoop = Task.Run(() => DeliveryLoopAsync(_cts.Token));
        _workerLoop = Task.Run(() => WorkerLoopAsync(_cts.Token));
        // First sweep after 15 s, then every 30 s. Each sweep expires leases that went 90 s
        // without renewal.
        _leaseSweep = new Timer(_ => SweepLeases(), null, TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// Installs (or clears) the inbound handler. Installing one re-queues parked durable work.
    /// </summary>
    public void SetInboundHandler(IInboundMessageHandler? handler)
    {
        lock (_handlerLock)
        {
            _handler = handler;
        }
        if (handler is not null)
        {
            // Runs outside the lock. EnqueueWork's message-id set keeps an order that is already
            // queued from being added a second time.
            RequeueParkedWork();
        }
    }

    public bool HasInboundHandler => _handler is not null;

    public WorkAuditStore? WorkAudit => _workAudit;

    public AgentMessageStore Store => _store;

    private readonly WorkAuditStore? _workAudit;

    /// <summary>Lines describing what this peer's inbound handler can actually run.</summary>
    public IReadOnlyList<string> HandlerDiagnosticLines
    {
        get
        {
            var lines = new List<string>();
            var handler = _handler;
            if (handler is null)
            {
                // Without a handler, inbound orders wait as Queued and plain messages stay visible
                // in the inbox.
                lines.Add("agent bridge disabled");
            }
            else if (handler is IInboundMessageHandlerDiagnostics diagnostics)
            {
                lines.AddRange(diagnostics.GetDiagnosticLines());
            }
            else
            {
                lines.Add($"agent bridge handler={handler.GetType().Name}");
            }
            // PendingOutbound is asked for 50 rows, and the "pending" figure below is the size of
            // that list, not PendingOutboundCount.
            var pending = _store.PendingOutbound(50);
            lines.Add($"outbox pending={pending.Count} inbox undrained={_store.UndrainedCount()} queued-work={_queuedWork.Count}");
            // The first few undelivered orders are the most actionable diagnosis.
            foreach (var outstanding in pending.Take(5))
            {
                lines.Add($"outbox {outstanding.Kind} to {outstanding.PeerDeviceId} attempts={outstanding.Attempts} lastError={outstanding.LastError ?? "-"}");
            }
            return lines;
        }
    }

    /// <summary>
    /// Sends a short (kind "text") message to a paired peer. The message is durable from this
    /// point: it is journalled, sent over the agent lane, and retried across reconnects until the
    /// peer acknowledges it.
    /// </summary>
    public AgentMessageHandle SendMessage(string peerDeviceId, string text, string? conversationId = null,
        string? correlationId = null, string kind = "text")
    {
        // Checking the pairing up front makes an unknown peer fail the caller at once instead of
        // becoming an outbox row that is later marked undeliverable.
        var peer = _peers.Get(peerDeviceId);
        if (peer is null) { throw new InvalidOperationException($"Not paired with {peerDeviceId}."); }
        // A null or empty conversation id gets a fresh one, so each new thread of messages has its
        // own id.
        var body = NewBody(text, conversationId, correlationId, kind);
        // A null work id keeps delivery failures of plain messages away from the work audit.
        Enqueue(peer, body, workId: null);
        return new AgentMessageHandle(body.MessageId, body.ConversationId);
    }

    /// <summary>
    /// Hands a remote agent a structured work order, durable like a text message. The returned
    /// handle lets the caller track it in <see cref="WorkAuditStore"/>; the result comes back as
    /// a reply sharing its conversation id.
    /// </summary>
    public SwarmWorkHandle AssignWork(string peerDeviceId, SwarmWorkRequestBody request, string? conversationId = null,
        bool continueWithLocalAgent = false)
    {
        var peer = _peers.Get(peerDeviceId);
        if (peer is null) { throw new InvalidOperationException($"Not paired with {peerDeviceId}."); }
        // Fills in a missing work id and creation time. It throws when resume-after-restart is
        // asked for on anything but job mode.
        var normalized = NormalizeWorkRequest(request);
        var body = NewBody(JsonSerializer.Serialize(normalized), conversationId, null,
            "swarm.work.v1");
        // The same work id, message id and conversation id go into the audit record and the outbox
        // row, which lets later acks and statuses be matched to the record.
        var handle = new SwarmWorkHandle(normalized.WorkId, body.MessageId, body.ConversationId);
        // A work id that is still active or already used elsewhere is refused, not reused.
        var priorOutcome = _workAudit?.RecordOutboundWork(
            peer, normalized, handle, continueWithLocalAgent);
        // With no work audit, priorOutcome is null and the order goes through without any
        // duplicate check.
        EnsureNewWork(priorOutcome, normalized.WorkId, peer.DisplayName);
        if (peer.LastKnownHost is null)
        {
            // Unreachable right now: the durable journal keeps the order and delivers it when
            // the peer reappears.
            _workAudit?.ApplyStatus(normalized.WorkId, "Assigned",
                $"{peer.DisplayName} has no known address yet; the order is queued and will be delivered when it is discovered.");
        }
        // The audit record exists before the outbox row, so a failed delivery attempt always has a
        // record whose status it can update.
        Enqueue(peer, body, normalized.WorkId);
        return handle;
    }

    /// <summary>
    /// Idempotently (re-)sends a durable work order under a caller-supplied message id. A first
    /// call journals the outbox row and creates the work-audit record; later calls with the same
    /// identity and content resume it, and a terminal record is returned without resending.
    /// Different content under an existing identity is refused.
    /// </summary>
    public SwarmWorkHandle AssignWorkOnce(
        string peerDeviceId,
        SwarmWorkRequestBody request,
        string messageId)
    {
        // Stable identity means the caller fixes the work id and creation time. Without them
        // NormalizeWorkRequest would invent new values, the serialized text would differ on every
        // call, and a retry would look like different content. The message id must be 32 hex
        // digits in Guid "N" form.
        if (_workAudit is null
            || !Guid.TryParseExact(messageId, "N", out _)
            || string.IsNullOrWhiteSpace(request.WorkId)
            || request.CreatedAtMs <= 0)
        {
            throw new ArgumentException("Persistent work audit and stable identities are required.");
        }
        // The lock covers the reads of the outbox and the audit as well as the enqueue, so two
        // calls with the same message id are checked and queued one after the other.
        lock (_assignOnceLock)
        {
            var peer = _peers.Get(peerDeviceId)
                ?? throw new InvalidOperationException("Business peer is no longer paired.");
            var normalized = NormalizeWorkRequest(request);
            // Exact wire text that an existing outbox row under this message id must match byte
            // for byte.
            var required = JsonSerializer.Serialize(normalized);
            // The message id also serves as the conversation id, which the outbox comparison below
            // checks.
            var handle = new SwarmWorkHandle(normalized.WorkId, messageId, messageId);
            // An existing outbox row is accepted only if peer, work id, text, conversation and
            // kind all match. Any difference means the message id is being reused for another
            // order.
            var existing = _store.GetOutbound(messageId);
            if (existing is not null
                && (existing.PeerDeviceId != peerDeviceId || existing.WorkId != normalized.WorkId
                    || existing.Body.Text != required || existing.ConversationId != messageId
                    || existing.Kind != "swarm.work.v1"))
            {
                throw new InvalidOperationException("Message identity already binds different content.");
            }
            var record = _workAudit.Get(normalized.WorkId);
            if (record is not null)
            {
                // The audit keeps a redacted, web-serialized copy of the request, so the
                // comparison builds the same form instead of using the wire text.
                var expectedJson = JsonSerializer.Serialize(
                    normalized.RedactedForAudit(),
                    new JsonSerializerOptions(JsonSerializerDefaults.Web));
                if (record.Direction != "Outbound"
                    || record.PeerDeviceId != peerDeviceId
                    || record.MessageId != messageId
                    || record.RequestJson != expectedJson)
                {
                    throw new InvalidOperationException(
                        "Work identity already binds different content.");
                }
                if (record.IsTerminal)
                {
                    // A duplicate call for an already-decided order is a no-op: the caller reads
                    // the result from the audit, nothing is resubmitted.
                    return handle;
                }
            }
            else
            {
                // First call for this work id: the audit record is created, and EnsureNewWork
                // turns a Duplicate or Conflict outcome into an exception.
                var outcome = _workAudit.RecordOutboundWork(
                    peer,
                    normalized,
                    handle,
                    continueWithLocalAgent: false);
                EnsureNewWork(outcome, normalized.WorkId, peer.DisplayName);
            }
            // An existing non-terminal record reaches this enqueue again under the same message
            // id. The body is rebuilt from the same inputs, so its text matches the original row.
            Enqueue(peer, new AgentMessageBody
            {
                MessageId = messageId,
                ConversationId = messageId,
                Kind = "swarm.work.v1",
                Text = required,
                CreatedAtMs = normalized.CreatedAtMs,
                LaneVersion = 3
            }, normalized.WorkId);
            return handle;
        }
    }

    /// <summary>
    /// Runs a work order on this computer through the given handler, tracked in the work audit
    /// like remote work.
    /// </summary>
    public SwarmWorkHandle AssignLocalWork(SwarmWorkRequestBody request, IInboundMessageHandler handler,
        string localDeviceId, string localDisplayName, string? conversationId = null)
    {
        // Local work has no wire message, so fresh message and conversation ids are generated to
        // give the audit record the same shape as remote work.
        var normalized = NormalizeWorkRequest(request);
        var messageId = Guid.NewGuid().ToString("N");
        var conversation = string.IsNullOrWhiteSpace(conversationId)
            ? Guid.NewGuid().ToString("N")
            : conversationId.Trim();
        var handle = new SwarmWorkHandle(normalized.WorkId, messageId, conversation);
        // A null outcome, when there is no audit, passes. Only Duplicate and Conflict throw.
        EnsureNewWork(_workAudit?.RecordLocalWork(localDeviceId, localDisplayName, normalized, handle),
            normalized.WorkId, localDisplayName);
        // The order is presented to the handler as if it came from the local device, so the
        // handler runs it exactly like a peer's order.
        var inbound = new InboundAgentMessage
        {
            PeerDeviceId = localDeviceId,
            PeerDisplayName = localDisplayName,
            MessageId = messageId,
            ConversationId = conversation,
            Kind = "swarm.work.v1",
            Text = JsonSerializer.Serialize(normalized),
            LaneVersion = 3
        };
        // Fire-and-forget: the handle comes back at once, and every outcome, including exceptions,
        // ends up in the audit.
        _ = Task.Run(async () =>
        {
            var sink = new LocalProgressSink(this, normalized.WorkId);
            // This source is not linked to the service's token, so disposing the service does not
            // stop a local run. Only CancelRunningWork does, through _runningWork.
            using var runCts = new CancellationTokenSource();
            _runningWork[normalized.WorkId] = runCts;
            try
            {
                // Marked running with the current process id and no lease seconds.
                // RecoverAfterRestart later uses the process id to tell whether the owner is still
                // alive.
                _workAudit?.MarkRunning(normalized.WorkId, null, Environment.ProcessId);
                RaiseWorkChanged(normalized.WorkId);
                var reply = await InvokeHandlerAsync(handler, inbound, sink, runCts.Token).ConfigureAwait(false);
                // CompleteLocalWork or a cancel may already have closed the record while the
                // handler ran. In that case the handler's return text is ignored.
                if (_workAudit?.Get(normalized.WorkId) is { IsTerminal: true })
                {
                    return;
                }
                FinishLocal(normalized.WorkId, reply);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Local agent work {WorkId} failed.", normalized.WorkId);
                // A failure is recorded only if nothing else closed the record first, so a cancel
                // is never overwritten by the exception it caused.
                if (_workAudit?.Get(normalized.WorkId) is not { IsTerminal: true })
                {
                    _workAudit?.MarkFailed(normalized.WorkId, ex.Message);
                    RaiseWorkChanged(normalized.WorkId);
                }
            }
            finally
            {
                // Removal in finally makes CancelRunningWork return false as soon as the run is
                // over.
                _runningWork.TryRemove(normalized.WorkId, out _);
            }
        });
        return handle;
    }

    /// <summary>The identity contract, as an exception for direct callers.</summary>
    private static void EnsureNewWork(WorkRecordOutcome? outcome, string workId, string peerName)
    {
        // A null outcome, when there is no audit, and Recorded both pass without throwing.
        if (outcome == WorkRecordOutcome.Duplicate)
        {
            throw new InvalidOperationException(
                $"Work {workId} is already assigned to {peerName} and still active. Wait for it or cancel it before assigning it again.");
        }
        if (outcome == WorkRecordOutcome.Conflict)
        {
            throw new InvalidOperationException(
                $"Work id {workId} already belongs to other or finished work. Assign it again with a new work id.");
        }
    }

    /// <summary>
    /// Records a local run's final reply according to its classified outcome.
    /// </summary>
    private void FinishLocal(string workId, string reply)
    {
        // Launched and Blocked leave the record open for later heartbeats or CompleteLocalWork.
        // The default branch closes it with the reply as its result.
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

    /// <summary>Returns undrained inbox messages whose conversation matches, oldest first.</summary>
    public IReadOnlyList<InboundAgentMessage> DrainInbox(string? conversationId = null) =>
        _store.DrainInbox(conversationId);

    /// <summary>Count of accepted messages no one has drained yet.</summary>
    public int InboxCount => _store.UndrainedCount();

    /// <summary>Outbound messages still waiting for the peer to come back.</summary>
    public int PendingOutboundCount => _store.PendingOutboundCount();

    /// <summary>
    /// A running local job's progress heartbeat. Returns false when the work is unknown,
    /// outbound or already finished.
    /// </summary>
    public bool ReportLocalWorkProgress(string workId, string status, string? note,
        int? progressPercent, IReadOnlyList<string>? artifacts)
    {
        // Only records that are Inbound or local and still open accept progress. Outbound work is
        // reported by its peer instead.
        var record = _workAudit?.Get(workId);
        if (record is null || record.Direction == "Outbound" || record.IsTerminal)
        {
            return false;
        }
        // Case-insensitive. Anything other than "blocked" or "running", including null, is treated
        // as generic progress.
        var wire = status?.ToLowerInvariant() switch
        {
            "blocked" => "blocked",
            "running" => "running",
            _ => "progress"
        };
        // Detached means the record says Launched or Blocked but no owned run is registered. For
        // example, a Launched record with no _runningWork entry and status "running" is sent as
        // "launched", so it stays Launched.
        var detached = (record.Status == "Launched" || record.Status == "Blocked")
            && !_runningWork.ContainsKey(workId);
        if (detached && wire != "blocked")
        {
            // The owned worker already returned; a heartbeat proves the detached process is
            // still alive. Preserve Blocked — a liveness ping must not clear handoff state.
            wire = "launched";
        }
        // The audit status is worked out from the final wire value, after the detached rewrite.
        var auditStatus = SwarmWorkStatusKinds.ToAuditStatus(wire);
        // A heartbeat from a run still owned here extends its lease; a detached run gets none.
        _workAudit!.ApplyStatus(workId, auditStatus, note, progressPercent, artifacts,
            leaseSeconds: detached ? null : LeaseSeconds);
        RaiseWorkChanged(workId);
        // Local records stop here. Only an order that came from a peer is reported back to that
        // peer.
        if (record.Direction == "Inbound")
        {
            // Blocked reports and real status changes go through the durable outbox. A report that
            // leaves the audit status unchanged, such as a second progress note while Running,
            // goes as a best-effort send.
            SendStatusToPeer(record, wire, note, progressPercent, artifacts, null,
                durable: wire == "blocked" || auditStatus != record.Status);
        }
        return true;
    }

    /// <summary>
    /// A running local job's final outcome, reported through the agent tooling. Sends the durable
    /// result to the work's owner.
    /// </summary>
    public bool CompleteLocalWork(string workId, bool success, string? summary, IReadOnlyList<string>? artifacts)
    {
        var record = _workAudit?.Get(workId);
        if (record is null || record.Direction == "Outbound" || record.IsTerminal)
        {
            return false;
        }
        var status = success ? "Completed" : "Failed";
        // A blank summary is replaced by a fixed text, so the peer and the audit always get a
        // non-empty result or error.
        var resultOrError = string.IsNullOrWhiteSpace(summary)
            ? (success ? "Completed." : "[agent error] Failed without details.")
            : summary;
        // If the audit rejects the final status, nothing is sent to the peer and the caller gets
        // false.
        if (!_workAudit!.ApplyStatus(workId, status, error: success ? null : resultOrError,
            artifacts: artifacts, resultText: resultOrError))
        {
            return false;
        }
        RaiseWorkChanged(workId);
        if (record.Direction == "Inbound")
        {
            // The peer receives the same text that was written to the audit as result or error.
            SendFinalToPeer(record, success ? "completed" : "failed",
                resultOrError, artifacts);
        }
        return true;
    }

    /// <summary>
    /// Returns the ack envelope to send back, or null for no reply. With no ack, the sender's
    /// outbox retries later. The checks run in a fixed order: kind, known sender, MAC, nonce, route
    /// refresh, then body parse.
    /// </summary>
    public Task<CyriNixEnvelope?> HandleEnvelopeAsync(CyriNixEnvelope envelope, IPEndPoint remote, CancellationToken ct)
    {
        if (envelope.Kind != EnvelopeKind.AgentMessage)
        {
            return Task.FromResult<CyriNixEnvelope?>(null);
        }
        var peer = _peers.Get(envelope.SenderDeviceId);
        if (peer is null)
        {
            _logger.LogWarning("Dropping agent message from unknown sender {Sender}.", envelope.SenderDeviceId);
            return Task.FromResult<CyriNixEnvelope?>(null);
        }
        // The MAC is checked with the secret shared with the claimed sender, so only the paired
        // peer can produce an accepted envelope under its device id.
        if (!EnvelopeCodec.VerifyMac(envelope, peer.SharedSecret))
        {
            _logger.LogWarning("Dropping agent message from {Sender}: HMAC mismatch.", envelope.SenderDeviceId);
            return Task.FromResult<CyriNixEnvelope?>(null);
        }
        // An empty or already seen nonce is dropped without an ack; only authenticated frames are
        // remembered, so others cannot evict real nonces.
        if (!RememberNonce(envelope.Nonce))
        {
            return Task.FromResult<CyriNixEnvelope?>(null);
        }
        // Drop the message when the peer's route could not be refreshed.
        if (!_peers.RefreshExistingRoute(peer.DeviceId, peer.SharedSecret,
            remote.Address.ToString(), DateTimeOffset.UtcNow))
        {
            return Task.FromResult<CyriNixEnvelope?>(null);
        }
        AgentMessageBody? body;
        try
        {
            // The body is parsed only after the MAC check passes.
            body = JsonSerializer.Deserialize<AgentMessageBody>(envelope.Body);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Malformed agent message from {Sender}.", envelope.SenderDeviceId);
            return Task.FromResult<CyriNixEnvelope?>(null);
        }
        // A body without a message id cannot be deduplicated or acked, so it is dropped.
        if (body is null || string.IsNullOrWhiteSpace(body.MessageId))
        {
            return Task.FromResult<CyriNixEnvelope?>(null);
        }
        var inbound = new InboundAgentMessage
        {
            PeerDeviceId = peer.DeviceId,
            PeerDisplayName = peer.DisplayName,
            MessageId = body.MessageId,
            ConversationId = body.ConversationId,
            CorrelationId = body.CorrelationId,
            Kind = body.Kind,
            Text = body.Text,
            LaneVersion = body.LaneVersion
        };
        // Remember the highest lane version this peer has spoken; never lower it.
        if (body.LaneVersion > 0)
        {
            // Example: a stored 3 and an incoming 2 keep 3. Versions of 0 or below never touch the
            // map.
            _peerLaneVersions.AddOrUpdate(peer.DeviceId, body.LaneVersion,
                (_, existing) => Math.Max(existing, body.LaneVersion));
        }

        // Visibility is decided before routing and stored with the message, so pollers never see
        // work traffic that only the audit consumes.
        var visible = IsVisibleToPollers(inbound);
        // False when this message id is already journalled: a redelivery after a lost ack.
        var accepted = _store.TryAddInbound(inbound, visible);
        // The ack is built before routing and says whether the message was a duplicate. A
        // redelivered message is answered without being routed again, so retries never rerun work.
        var ack = SignedFor(peer, EnvelopeKind.AgentMessageAck, new AgentMessageAckBody
        {
            MessageId = body.MessageId,
            Duplicate = !accepted
        });
        if (!accepted)
        {
            return Task.FromResult<CyriNixEnvelope?>(ack);
        }

        try
        {
            RouteInbound(peer, inbound);
        }
        catch (Exception ex)
        {
            // Routing is best-effort: the envelope is durable and stays drainable.
            _logger.LogWarning(ex, "Routing inbound agent message {Id} failed.", inbound.MessageId);
            if (string.Equals(inbound.Kind, "swarm.work.v1", StringComparison.Ordinal)
                && _workAudit?.GetByMessageId(inbound.MessageId, "Inbound") is null)
            {
                // No work record exists yet, so release the accepted tombstone: the sender's
                // retried delivery can then route the order again. Once the record exists the
                // tombstone must stay, or a redelivery would run the agent twice.
                try
                {
                    _store.RemoveInbound(inbound.MessageId);
                }
                catch (Exception releaseEx)
                {
                    _logger.LogWarning(releaseEx,
                        "Could not release inbound work {Id} for redelivery.", inbound.MessageId);
                }
                // Answering with no ack leaves the sender's outbox row due, and its next retry
                // finds the message id free again.
                return Task.FromResult<CyriNixEnvelope?>(null);
            }
        }
        // Other routing failures still ack. The message stays journalled and drainable.
        return Task.FromResult<CyriNixEnvelope?>(ack);
    }

    /// <summary>
    /// Whether an accepted message is visible to inbox pollers.
    /// </summary>
    private bool IsVisibleToPollers(InboundAgentMessage inbound)
    {
        // Cancels never reach the inbox. They only act on the audit.
        if (string.Equals(inbound.Kind, "swarm.work.cancel.v1", StringComparison.Ordinal)) { return false; }
        if (inbound.IsReply)
        {
            // Acks and status reports are audit-only. Other replies, including results, are shown
            // to pollers.
            return inbound.Kind != "swarm.work.ack.v1" && inbound.Kind != "swarm.work.status.v1";
        }
        // New non-reply messages are visible only when no handler will deal with them.
        return _handler is null;
    }

    private void RouteInbound(PairedPeer peer, InboundAgentMessage inbound)
    {
        // Checked before any IsReply test, because a cancel carries the assignment's message id as
        // its correlation id.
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
            // An ack correlates to our assignment's message id and moves that outbound record to
            // Running.
            var assignment = _workAudit?.GetByMessageId(inbound.CorrelationId, "Outbound");
            if (assignment is not null
                && string.Equals(assignment.PeerDeviceId, peer.DeviceId, StringComparison.Ordinal))
            {
                _workAudit?.MarkRunningForMessage(inbound.CorrelationId);
                RaiseWorkChanged(assignment.WorkId);
            }
            return;
        }
        if (inbound.IsReply)
        {
            // A reply to an assignment becomes the record's reply text, then may start the
            // follow-up continuation.
            var assigned = _workAudit?.GetByMessageId(inbound.CorrelationId, "Outbound");
            var fromAssignee = assigned is not null
                && string.Equals(assigned.PeerDeviceId, peer.DeviceId, StringComparison.Ordinal);
            if (fromAssignee)
            {
                _workAudit?.RecordReplyForCorrelation(inbound.CorrelationId, inbound.Text);
            }
            MessageReceived?.Invoke(inbound);
            var original = fromAssignee ? _workAudit?.GetByMessageId(inbound.CorrelationId, "Outbound") : null;
            if (original is not null)
            {
                RaiseWorkChanged(original.WorkId);
                MaybeContinue(original);
            }
            return;
        }

        // Snapshotted once, so the status sent, the first audit status and the enqueue decision
        // all agree even if the handler changes meanwhile.
        var handler = _handler;
        // A structured order is recorded durably whether or not a handler is installed; without
        // one it waits as Queued. Dispatch goes through the work queue, so the packet caller is
        // never blocked on the agent's runtime.
        if (string.Equals(inbound.Kind, "swarm.work.v1", StringComparison.Ordinal)
            && TryParseWorkRequest(inbound.Text) is { } request)
        {
            // Without a handler the order waits as Queued, and RequeueParkedWork later moves it to
            // Received and queues it.
            var firstStatus = handler is null ? "Queued" : "Received";
            // With no audit, the order is treated as newly recorded and runs without an id check.
            var outcome = _workAudit?.RecordInboundWork(peer, inbound, request, firstStatus)
                ?? WorkRecordOutcome.Recorded;
            if (outcome != WorkRecordOutcome.Recorded)
            {
                RefuseReusedWorkId(peer, inbound, request.WorkId, outcome);
                return;
            }
            RaiseWorkChanged(request.WorkId);
            try
            {
                // Peers that support status reports get a durable received or queued status. Older
                // peers get a plain ack message, and only when a handler will run the order.
                if (inbound.SupportsStatusReports)
                {
                    var wire = handler is null ? "queued" : "received";
                    var note = handler is null
                        ? $"{_localIdentity().DisplayName} stored the order, but its agent bridge is off. Enable Settings → File sharing & MCP → Agent bridge there, or a polling agent can pick it up."
                        : null;
                    SendStatus(peer, inbound.MessageId, inbound.ConversationId, request.WorkId, wire, note,
                        null, null, null, durable: true);
                }
                else if (handler is not null)
                {
                    SendMessage(peer.DeviceId, "received", inbound.ConversationId, inbound.MessageId,
                        "swarm.work.ack.v1");
                }
            }
            catch (Exception ex)
            {
                // A failed receipt does not stop the order: it is already recorded and is still
                // queued below.
                _logger.LogWarning(ex, "Could not send the receipt for work {WorkId}; the order is still queued.",
                    request.WorkId);
            }
            try
            {
                MessageReceived?.Invoke(inbound);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "A MessageReceived subscriber threw for {Id}.", inbound.MessageId);
            }
            if (handler is not null)
            {
                EnqueueWork(inbound);
            }
            return;
        }

        // Plain messages have no durable run record: the handler runs once, off the packet thread,
        // and its reply is sent as a correlated text message.
        MessageReceived?.Invoke(inbound);
        if (handler is not null)
        {
            _ = Task.Run(() => DispatchTextAsync(handler, peer, inbound));
        }
    }

    /// <summary>
    /// A work id already known here is never run a second time: an active duplicate is ignored,
    /// and an id that names other or finished work is answered with an error.
    /// </summary>
    private void RefuseReusedWorkId(PairedPeer peer, InboundAgentMessage inbound, string workId, WorkRecordOutcome outcome)
    {
        // Hidden so that a refused order never appears to pollers as a fresh message.
        _store.HideInbound(inbound.MessageId);
        // An active duplicate is usually a redelivery of the same order, so it is ignored without
        // sending anything back.
        if (outcome == WorkRecordOutcome.Duplicate)
        {
            _logger.LogInformation("Work {WorkId} from {Peer} is already active here; not running it twice.",
                workId, peer.DisplayName);
            return;
        }
        _logger.LogWarning("Refusing work {WorkId} from {Peer}: the id already names other or finished work here.",
            workId, peer.DisplayName);
        var error = $"[agent error] {_localIdentity().DisplayName} already has finished or unrelated work with id {workId}. Assign it again with a new work id.";
        if (inbound.SupportsStatusReports)
        {
            // The failure is reported with the error text as result, in the status form the peer
            // understands, so the peer's record closes as Failed.
            SendStatus(peer, inbound.MessageId, inbound.ConversationId, workId, "failed", null, null, null, null,
                durable: true, inbound.LaneVersion, error);
            return;
        }
        SendMessage(peer.DeviceId, error, inbound.ConversationId, inbound.MessageId, "text");
    }

    /// <summary>
    /// A status report from the peer running work we assigned. A terminal status is also placed
    /// in the inbox as a text reply.
    /// </summary>
    private void ApplyWorkStatusFromPeer(PairedPeer peer, InboundAgentMessage inbound)
    {
        SwarmWorkStatusBody? status;
        try
        {
            status = JsonSerializer.Deserialize<SwarmWorkStatusBody>(inbound.Text);
        }
        catch (JsonException)
        {
            status = null;
        }
        if (status is null || string.IsNullOrWhiteSpace(status.WorkId) || _workAudit is null)
        {
            return;
        }
        // Statuses are applied only to outbound records assigned to this same peer, so one peer
        // cannot change another peer's work.
        var record = _workAudit.Get(status.WorkId);
        if (record is null || record.Direction != "Outbound"
            || !string.Equals(record.PeerDeviceId, peer.DeviceId, StringComparison.Ordinal))
        {
            _logger.LogDebug("Ignoring work status for {WorkId} from {Peer}: not our outbound work.",
                status.WorkId, peer.DisplayName);
            return;
        }
        var auditStatus = SwarmWorkStatusKinds.ToAuditStatus(status.Status);
        // True when the record's lease is set and still in the future.
        var leaseLive = record.LeaseExpiresUtcMs is { } expires
            && expires > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // Example: a record that is Launched receives "running" with no lease seconds, so it stays
        // Launched. A Blocked record is moved the same way only when its lease has already run
        // out.
        if (auditStatus == "Running" && status.LeaseSeconds is null
            && (record.Status == "Launched" || (record.Status == "Blocked" && !leaseLive)))
        {
            // A lease-less running report for a detached run keeps it Launched.
            auditStatus = "Launched";
        }
        var terminal = WorkAuditStatuses.IsTerminal(auditStatus);
        var failed = auditStatus == "Failed";
        // The error text is filled in only for Failed, and lease seconds only while the status is
        // non-terminal. The sender's stamp, made by NextStatusStampMs, is passed along. A false
        // return stops all side effects.
        if (!_workAudit.ApplyStatus(record.WorkId, auditStatus, status.Note, status.ProgressPercent,
            status.Artifacts, status.ResultText, failed ? status.ResultText ?? status.Note : null,
            terminal ? null : status.LeaseSeconds, false, null, false, status.CreatedAtMs))
        {
            return;
        }
        RaiseWorkChanged(record.WorkId);
        if (terminal)
        {
            // Falls back to the note, then to a bracketed status name, so the inbox reply is never
            // empty.
            var text = status.ResultText ?? status.Note ?? "[work " + status.Status + "]";
            var reply = new InboundAgentMessage
            {
                PeerDeviceId = peer.DeviceId,
                PeerDisplayName = peer.DisplayName,
                MessageId = inbound.MessageId + ":reply",
                ConversationId = inbound.ConversationId,
                CorrelationId = inbound.CorrelationId,
                Kind = "text",
                Text = text,
                LaneVersion = inbound.LaneVersion
            };
            if (_store.TryAddInbound(reply, true))
            {
                MessageReceived?.Invoke(reply);
            }
            // Re-read after ApplyStatus, so the continuation sees the final status and result.
            MaybeContinue(_workAudit.Get(record.WorkId) ?? record);
        }
    }

    private void RaiseWorkChanged(string workId)
    {
        // Handlers always receive a fresh copy of the record, never the one the caller holds.
        var record = _workAudit?.Get(workId);
        if (record is not null)
        {
            WorkChanged?.Invoke(record);
        }
    }


    /// <summary>
    /// Stable shape for an outgoing work order: trimmed fields, with a work id and creation time
    /// filled in when missing.
    /// </summary>
    internal static SwarmWorkRequestBody NormalizeWorkRequest(SwarmWorkRequestBody request)
    {
        // Resolves the execution mode first, because the resume rule depends on it and the result
        // is stored on the normalized request.
        var executionMode = ProviderRoutingAgentHandler.EffectiveExecutionMode(request);
        if (request.ResumeAfterRestart && executionMode != "job")
        {
            throw new InvalidOperationException("Only deterministic job work may resume after a CyriNix restart.");
        }
        // Blank or whitespace-only values become null, and other values are trimmed.
        static string? cleanText(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        return new SwarmWorkRequestBody
        {
            SchemaVersion = request.SchemaVersion <= 0 ? 1 : request.SchemaVersion,
            WorkId = string.IsNullOrWhiteSpace(request.WorkId) ? Guid.NewGuid().ToString("N") : request.WorkId.Trim(),
            Title = request.Title?.Trim() ?? string.Empty,
            Goal = request.Goal?.Trim() ?? string.Empty,
            Context = cleanText(request.Context),
            SuccessCriteria = CleanList(request.SuccessCriteria),
            ExpectedArtifacts = CleanList(request.ExpectedArtifacts),
            HandoffName = cleanText(request.HandoffName),
            RequestedProviderId = cleanText(request.RequestedProviderId),
            RequestedModel = cleanText(request.RequestedModel),
            RequestedJobId = cleanText(request.RequestedJobId),
            JobArguments = (request.JobArguments ?? []).Where(a => a is not null).ToArray(),
            CSharpSource = string.IsNullOrWhiteSpace(request.CSharpSource) ? null : request.CSharpSource,
            CSharpScript = cleanText(request.CSharpScript),
            CSharpSaveAs = cleanText(request.CSharpSaveAs),
            DeviceAction = cleanText(request.DeviceAction),
            TimeoutSeconds = Math.Max(0, request.TimeoutSeconds),
            IdleTimeoutSeconds = Math.Max(0, request.IdleTimeoutSeconds),
            ResumeAfterRestart = request.ResumeAfterRestart,
            ReturnArtifactsToRequester = request.ReturnArtifactsToRequester,
            GroupId = cleanText(request.GroupId),
            ExecutionMode = executionMode == "default" ? null : executionMode,
            CreatedAtMs = request.CreatedAtMs <= 0 ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : request.CreatedAtMs
        };
    }

    /// <summary>
    /// Drops blank entries, trims the rest and removes exact duplicates, keeping first-seen order.
    /// Example: [" a", "a", ""] becomes ["a"].
    /// </summary>
    private static IReadOnlyList<string> CleanList(IEnumerable<string>? values) =>
        values?
        .Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.Trim())
        .Distinct(StringComparer.Ordinal).ToArray() ?? [];

    /// <summary>
    /// Invalid JSON yields null and the caller treats the text as an ordinary message.
    /// </summary>
    private static SwarmWorkRequestBody? TryParseWorkRequest(string text)
    {
        try { return JsonSerializer.Deserialize<SwarmWorkRequestBody>(text); }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// Every call mints a new message id. Repeated sends reuse the body already stored in the
    /// outbox, not a new one.
    /// </summary>
    private AgentMessageBody NewBody(string text, string? conversationId, string? correlationId, string kind) => new()
    {
        MessageId = Guid.NewGuid().ToString("N"),
        ConversationId = string.IsNullOrEmpty(conversationId) ? Guid.NewGuid().ToString("N") : conversationId,
        CorrelationId = correlationId,
        Kind = kind,
        Text = text,
        CreatedAtMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        LaneVersion = 3
    };

    /// <summary>
    /// Each call stamps a fresh nonce and timestamp. Every retry of one outbox row is therefore a
    /// new envelope that passes the receiver's nonce check, while the body's message id stays the
    /// same for deduplication.
    /// </summary>
    private CyriNixEnvelope SignedFor(PairedPeer peer, EnvelopeKind kind, object body)
    {
        var (deviceId, displayName) = _localIdentity();
        var envelope = new CyriNixEnvelope
        {
            Kind = kind,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = deviceId,
            SenderDisplayName = displayName,
            Body = JsonSerializer.Serialize(body)
        };
        EnvelopeCodec.Sign(envelope, peer.SharedSecret);
        return envelope;
    }

    /// <summary>
    /// Empty nonces are refused. A nonce is accepted only the first time it is seen within the
    /// window.
    /// </summary>
    private bool RememberNonce(string nonce)
    {
        if (string.IsNullOrEmpty(nonce))
        {
            return false;
        }
        if (!_recentNonces.TryAdd(nonce, 0))
        {
            return false;
        }
        _nonceOrder.Enqueue(nonce);
        // Example: the 4097th nonce is enqueued, then the oldest one is dequeued and removed,
        // which brings the count back to 4096.
        while (_nonceOrder.Count > MaxNonces && _nonceOrder.TryDequeue(out var oldest))
        {
            _recentNonces.TryRemove(oldest, out _);
        }
        return true;
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelling first makes both loops leave their waits. Completing the channel stops the
        // worker from reading new orders.
        _cts.Cancel();
        _workQueue.Writer.TryComplete();
        _leaseSweep?.Dispose();
        foreach (var loop in new[] { _deliveryLoop, _workerLoop })
        {
            if (loop is null)
            {
                continue;
            }
            // Each loop gets up to 2 s. A loop still running after that is left behind, and
            // disposal carries on.
            try { await loop.WaitAsync(TimeSpan.FromSeconds(2)).ConfigureAwait(false); }
            catch { /* stuck loop task; best-effort shutdown */ }
        }
        // Passing null clears the handler without requeueing anything.
        SetInboundHandler(null);
        if (_ownsStore)
        {
            // Only a store this instance created is disposed here. A caller-supplied store stays
            // open.
            _store.Dispose();
        }
        _cts.Dispose();
    }
}
