/*
 * Sends outbox rows to peers and runs orders received from them. Enqueue journals a row and
 * signals the delivery loop, which wakes on that signal or every few seconds, groups due rows by
 * peer, and sends them in order with backoff. A row counts as delivered only when the reply is a
 * MAC-verified ack. RunWorkAsync, called by the worker loop, marks an order running, renews its
 * lease with heartbeats, runs the handler with a PeerProgressSink, and reports the classified
 * outcome. SendStatus decides between a durable outbox row and a single best-effort send.
 */
namespace CyriNix.Core.Messaging;

using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;

/// <summary>
/// Outbox delivery, inbound work execution and status replies of the durable agent lane.
/// </summary>
public sealed partial class AgentMessagingService
{
    // ---- Delivery: outbox worker -----------------------------------------------------------

    private void Enqueue(PairedPeer peer, AgentMessageBody body, string? workId)
    {
        // The row is written before the signal is released, so the pass woken by the signal always
        // finds it.
        _store.EnqueueOutbound(peer.DeviceId, body, workId);
        Kick();
    }

    private void Kick()
    {
        try
        {
            // Each release wakes at most one pass. Many kicks in a row only make later passes run
            // back to back.
            _deliverySignal.Release();
        }
        catch (SemaphoreFullException)
        {
        }
    }

    private async Task DeliveryLoopAsync(CancellationToken ct)
    {
        // One signal wait is carried across passes. Starting a new wait on every pass would leave
        // old waits pending, each of which would consume a later release.
        Task? wake = null;
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await DeliverDueAsync(ct).ConfigureAwait(false);
                // Keep one pending signal wait across passes; recreate it only once it completed.
                wake ??= _deliverySignal.WaitAsync(ct);
                // Woken either by a Kick or by the idle timeout, whichever comes first.
                await Task.WhenAny(wake, Task.Delay(DeliveryIdleWake, ct)).ConfigureAwait(false);
                if (wake.IsCompleted) { wake = null; }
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

    /// <summary>
    /// Push scheduled sends for due messages: one attempt each, with the next schedule already
    /// recorded. Peers are processed independently; within one peer a failed send blocks that
    /// peer's later messages for this pass.
    /// </summary>
    private async Task DeliverDueAsync(CancellationToken ct)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // At most 200 due rows per pass. Any others are found on a later pass.
        var due = _store.DueOutbound(now, 200);
        if (due.Count == 0)
        {
            return;
        }
        // Peers are processed independently, and within one peer the rows keep the order the store
        // returned.
        foreach (var lane in due.GroupBy(m => m.PeerDeviceId))
        {
            var peer = _peers.Get(lane.Key);
            foreach (var message in lane)
            {
                ct.ThrowIfCancellationRequested();
                // An unpaired peer makes every one of its rows undeliverable, and work orders
                // among them are failed at once.
                if (peer is null)
                {
                    _store.MarkUndeliverable(message.MessageId, "peer is no longer paired");
                    FailWorkForUndeliverable(message, "The paired device was removed before the order could be delivered.");
                    continue;
                }
                if (peer.LastKnownHost is null)
                {
                    // No channel to even open: record the stall and move on to the next peer.
                    _store.MarkAttemptFailed(message.MessageId, message.Attempts + 1,
                        now + 30_000, "no known address for peer");
                    // Unless the row has just expired, the loop leaves this peer, so its later
                    // rows keep their order.
                    if (!ExpireIfTooOld(message, now, "peer never became reachable"))
                    {
                        break;
                    }
                    continue;
                }
                // A fresh signed envelope for each attempt, with a 10 s connect limit and a 5 s
                // limit on the reply.
                var attempt = await _client.SendWithOutcomeAsync(peer.LastKnownHost, peer.LastKnownDataPort,
                    SignedFor(peer, EnvelopeKind.AgentMessage, message.Body), DeliveryConnectTimeout,
                    DeliveryReplyTimeout, ct).ConfigureAwait(false);
                if (!attempt.Written)
                {
                    var attempts = message.Attempts + 1;
                    // Age is checked before backoff. For example, a row created 25 h ago that
                    // fails again becomes undeliverable instead of being rescheduled.
                    if (ExpireIfTooOld(message, now, attempt.Error ?? "unreachable"))
                    {
                        continue;
                    }
                    // Example: the third failure gives attempts 3, so the row waits 45 s. The
                    // ninth is clamped to index 4 and waits 5 min.
                    var delay = Backoff[Math.Min(attempts - 1, Backoff.Length - 1)];
                    _store.MarkAttemptFailed(message.MessageId, attempts, now + (long)delay.TotalMilliseconds,
                        attempt.Error ?? "unreachable");
                    // Only the work order row updates the audit. Status and cancel rows tied to
                    // the same work id leave it alone.
                    if (message.WorkId is not null &&
                        message.Kind == "swarm.work.v1")
                    {
                        _workAudit?.ApplyStatus(message.WorkId, "Assigned",
                            $"Delivery attempt {attempts} to {peer.DisplayName} failed ({attempt.Error}); retrying in {delay.TotalSeconds:F0}s.");
                        RaiseWorkChanged(message.WorkId);
                    }
                    _logger.LogDebug("Agent message {Id} to {Peer} not delivered (attempt {Attempts}): {Error}",
                        message.MessageId, peer.DisplayName, attempts, attempt.Error);
                    // Keep this peer's order: its later messages wait for the next pass.
                    break;
                }
                var reply = attempt.Reply;
                if (reply is not null &&
                    reply.Kind == EnvelopeKind.AgentMessageAck &&
                    EnvelopeCodec.VerifyMac(reply, peer.SharedSecret))
                {
                    // Only a MAC-verified ack marks the row delivered and refreshes the peer's
                    // route.
                    _store.MarkDelivered(message.MessageId);
                    _peers.RefreshExistingRoute(peer.DeviceId, peer.SharedSecret, null,
                        DateTimeOffset.UtcNow);
                }
                else
                {
                    // No reply, a reply of another kind, or a bad MAC: the row is recorded as sent
                    // but unconfirmed instead of delivered.
                    _store.MarkSentUnconfirmed(message.MessageId);
                }
            }
        }
    }

    private bool ExpireIfTooOld(AgentMessageStore.OutboundMessage message, long now, string reason)
    {
        // Example: a row created 23 h ago returns false and keeps retrying. One created 24 h or
        // more ago is given up.
        if (now - message.CreatedUtcMs < (long)UndeliverableAfter.TotalMilliseconds)
        {
            return false;
        }
        _store.MarkUndeliverable(message.MessageId, $"gave up after {UndeliverableAfter.TotalHours:F0}h: {reason}");
        FailWorkForUndeliverable(message,
            $"Could not deliver the order for {UndeliverableAfter.TotalHours:F0} hours ({reason}).");
        return true;
    }

    /// <summary>
    /// An order that can no longer be delivered fails its work record, so the owner's audit does
    /// not keep reporting it as being delivered.
    /// </summary>
    private void FailWorkForUndeliverable(AgentMessageStore.OutboundMessage message, string reason)
    {
        // Only swarm.work.v1 rows fail a work record. Status and cancel rows share the work id but
        // leave the record as it is.
        if (message.WorkId is null ||
            message.Kind != "swarm.work.v1")
        {
            return;
        }
        _workAudit?.MarkFailed(message.WorkId, "[agent error] " + reason);
        RaiseWorkChanged(message.WorkId);
    }

    private void SweepLeases()
    {
        if (_workAudit is null)
        {
            return;
        }
        // The callback runs on a timer thread, so every exception is caught here and logged at
        // debug level.
        try
        {
            foreach (var record in _workAudit.ExpireLeases(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()))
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

    // ---- Delivery: receiving side (remote work execution) ----------------------------------

    /// <summary>
    /// Runs one inbound structured work order through the local agent with a progress sink that
    /// reports to the remote owner, then answers with the classified outcome.
    /// </summary>
    private async Task RunWorkAsync(InboundAgentMessage inbound, CancellationToken ct)
    {
        var handler = _handler;
        var peer = _peers.Get(inbound.PeerDeviceId);
        var request = TryParseWorkRequest(inbound.Text);
        // Without a parseable request, the message id serves as the work id for status reporting.
        var workId = request?.WorkId ?? inbound.MessageId;
        if (peer is null)
        {
            // If the peer was unpaired while the order waited, the order is closed as Canceled
            // instead of being run.
            var record = _workAudit?.Get(workId);
            if (record is not null && !record.IsTerminal)
            {
                _workAudit!.ApplyStatus(workId, "Canceled",
                    error: $"{inbound.PeerDisplayName} is no longer paired with this computer, so its order was not run.");
                RaiseWorkChanged(workId);
            }
            return;
        }
        if (handler is null)
        {
            // The handler was removed while the order waited, so it goes back to Queued. The next
            // SetInboundHandler call requeues it.
            _workAudit?.ApplyStatus(workId, "Queued",
                "Agent bridge was disabled before this order ran.");
            RaiseWorkChanged(workId);
            return;
        }
        // Last chance to back out: the order may have been canceled while it waited for dispatch.
        if (_workAudit?.Get(workId) is { IsTerminal: true })
        {
            return;
        }
        // The lease and the process id are recorded before any status is sent. RecoverAfterRestart
        // uses the process id to find orphaned runs.
        _workAudit?.MarkRunning(workId, LeaseSeconds, Environment.ProcessId);
        RaiseWorkChanged(workId);
        // First report to the remote: the run is underway.
        SendStatus(peer, inbound.MessageId, inbound.ConversationId, workId, "running",
            null, null, LeaseSeconds, null, durable: false, inbound.LaneVersion);

        // Linked to the worker token, so both service disposal and CancelRunningWork stop the
        // handler.
        using var runCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        _runningWork[workId] = runCts;
        using var heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(runCts.Token);
        // Renews the lease every 30 s, and stops as soon as the record turns terminal or the run
        // ends.
        var heartbeat = Task.Run(async () =>
        {
            // Renew the lease while the handler runs.
            try
            {
                while (!heartbeatCts.IsCancellationRequested)
                {
                    await Task.Delay(HeartbeatInterval, heartbeatCts.Token).ConfigureAwait(false);
                    var current = _workAudit?.Get(workId);
                    if (current is not null && current.IsTerminal)
                    {
                        break;
                    }
                    // A Launched record has been handed off and carries no lease to renew.
                    if (current?.Status == "Launched")
                    {
                        continue;
                    }
                    // A Blocked record stays Blocked. A heartbeat only proves the run is alive and
                    // must not clear the handoff state.
                    var running = current?.Status == "Blocked" ? "blocked" : "running";
                    _workAudit?.ApplyStatus(workId, SwarmWorkStatusKinds.ToAuditStatus(running),
                        leaseSeconds: LeaseSeconds);
                    SendStatus(peer, inbound.MessageId, inbound.ConversationId, workId,
                        running, null, null, LeaseSeconds, null, durable: false, inbound.LaneVersion);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }, heartbeatCts.Token);
        var progress = new PeerProgressSink(this, peer, inbound, workId);
        string reply;
        try
        {
            // Checked again after registration. A cancel that arrived before _runningWork held
            // this run has no source to cancel, but it has already closed the record.
            if (runCts.IsCancellationRequested || _workAudit?.Get(workId) is { IsTerminal: true })
            {
                return;
            }
            try
            {
                reply = await InvokeHandlerAsync(handler, inbound, progress, runCts.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Inbound work handler threw for {WorkId} from {Peer}.", workId, peer.DisplayName);
                // The exception text becomes the reply, and its "[agent error]" prefix is what the
                // outcome classification below sees.
                reply = "[agent error] " + ex.Message;
            }
        }
        finally
        {
            // The heartbeat is stopped and awaited before any final status is sent, so no renewal
            // can follow the final report.
            heartbeatCts.Cancel();
            try { await heartbeat.ConfigureAwait(false); }
            catch { }
            _runningWork.TryRemove(workId, out _);
        }

        // An explicit completion or a cancel during the run takes precedence over the handler's
        // return text.
        if (_workAudit?.Get(workId) is { IsTerminal: true })
        {
            _logger.LogInformation("Work {WorkId} was completed explicitly before its handler returned; handler text ignored.",
                workId);
            return;
        }
        // Read before the final ApplyStatus. Its artifacts are merged into the final status that
        // goes to the peer.
        var finalRecord = _workAudit?.Get(workId);
        switch (WorkOutcome.Classify(reply))
        {
            case WorkOutcomeKind.Launched:
                _workAudit?.ApplyStatus(workId, "Launched", reply);
                RaiseWorkChanged(workId);
                if (inbound.SupportsStatusReports)
                {
                    // Launched and Blocked are non-terminal, so they go durably. An older peer
                    // gets the reply as plain text instead.
                    SendStatus(peer, inbound.MessageId, inbound.ConversationId, workId, "launched", reply,
                        null, null, null, durable: true);
                }
                else if (!string.IsNullOrEmpty(reply))
                {
                    SendMessage(peer.DeviceId, reply, inbound.ConversationId, inbound.MessageId, "text");
                }
                break;
            case WorkOutcomeKind.Blocked:
                _workAudit?.ApplyStatus(workId, "Blocked", reply);
                RaiseWorkChanged(workId);
                if (inbound.SupportsStatusReports)
                {
                    SendStatus(peer, inbound.MessageId, inbound.ConversationId, workId, "blocked", reply,
                        null, null, null, durable: true);
                }
                else if (!string.IsNullOrEmpty(reply))
                {
                    SendMessage(peer.DeviceId, reply, inbound.ConversationId, inbound.MessageId, "text");
                }
                break;
            case WorkOutcomeKind.Failed:
                if (_workAudit is not null
                    && !_workAudit.ApplyStatus(workId, "Failed", resultText: reply, error: reply))
                {
                    return;
                }
                RaiseWorkChanged(workId);
                SendFinalToPeer(finalRecord, peer, inbound, workId, "failed", reply, null);
                break;
            default:
                if (_workAudit is not null
                    && !_workAudit.ApplyStatus(workId, "Completed", resultText: reply))
                {
                    return;
                }
                RaiseWorkChanged(workId);
                SendFinalToPeer(finalRecord, peer, inbound, workId, "completed", reply, null);
                break;
        }
    }

    private async Task DispatchTextAsync(IInboundMessageHandler handler, PairedPeer peer, InboundAgentMessage inbound)
    {
        try
        {
            // Runs with no cancellation and no concurrency limit. A non-empty reply is sent as a
            // text message correlated to the incoming one.
            var reply = await handler.HandleAsync(inbound, CancellationToken.None).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(reply))
            {
                SendMessage(peer.DeviceId, reply, inbound.ConversationId, inbound.MessageId);
            }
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
                // Best effort: route-level failures must not trigger cascading sends.
            }
        }
    }

    private static Task<string> InvokeHandlerAsync(IInboundMessageHandler handler, InboundAgentMessage inbound,
        IWorkProgressSink sink, CancellationToken ct)
    {
        // Handlers that accept a progress sink receive one. Others get only the message and the
        // token.
        if (handler is IProgressAwareInboundMessageHandler progressAware)
        {
            return progressAware.HandleAsync(inbound, sink, ct);
        }
        return handler.HandleAsync(inbound, ct);
    }

    // Status and final messages for a work record go to the peer that owns it; an unpaired peer
    // is skipped.
    private void SendStatusToPeer(WorkAuditRecord record, string wire, string? note, int? percent,
        IReadOnlyList<string>? artifacts, string? resultText, bool durable)
    {
        if (_peers.Get(record.PeerDeviceId) is { } peer)
        {
            // Uses the lane version stored on the record, so a status is not dropped just because
            // the peer has not spoken since this process started.
            SendStatus(peer, record.MessageId, record.ConversationId, record.WorkId, wire,
                note, percent, null, artifacts, durable, record.PeerLaneVersion, resultText);
        }
    }

    private void SendFinalToPeer(WorkAuditRecord record, string wire, string? resultText,
        IReadOnlyList<string>? artifacts)
    {
        if (_peers.Get(record.PeerDeviceId) is not { } peer)
        {
            return;
        }
        // Rebuilds the original order from the audit record, so a final result can be sent after a
        // restart, when the original message is gone.
        var inbound = new InboundAgentMessage
        {
            PeerDeviceId = record.PeerDeviceId,
            PeerDisplayName = record.PeerDisplayName,
            MessageId = record.MessageId,
            ConversationId = record.ConversationId,
            Kind = "swarm.work.v1",
            Text = record.RequestJson,
            LaneVersion = record.PeerLaneVersion
        };
        SendFinalToPeer(record, peer, inbound, record.WorkId, wire, resultText, artifacts);
    }

    private void SendFinalToPeer(WorkAuditRecord? record, PairedPeer peer, InboundAgentMessage inbound, string workId,
        string wire, string? resultText, IReadOnlyList<string>? artifacts)
    {
        var text = resultText ?? string.Empty;
        if (inbound.SupportsStatusReports)
        {
            // The final status carries the recorded and the newly reported artifacts.
            var merged = (record?.Artifacts ?? []).Concat(artifacts ?? []).Distinct(StringComparer.Ordinal).ToList();
            SendStatus(peer, inbound.MessageId, inbound.ConversationId, workId, wire,
                null, null, null, merged, durable: true, resultText: text);
        }
        else if (!string.IsNullOrEmpty(text))
        {
            // A peer without status reports gets the result as a plain text reply.
            SendMessage(peer.DeviceId, text, inbound.ConversationId, inbound.MessageId);
        }
    }

    /// <summary>
    /// Sends a work status to the peer: durable ones through the outbox, others best-effort
    /// straight to the peer without an outbox row.
    /// </summary>
    private void SendStatus(PairedPeer peer, string? requestMessageId, string? conversationId, string workId,
        string wire, string? note, int? percent, int? leaseSeconds, IReadOnlyList<string>? artifacts,
        bool durable, int laneVersion = 3, string? resultText = null)
    {
        // Peers below lane version 2 receive no status bodies at all.
        if (laneVersion < 2)
        {
            // v1 speaks only text messages: status updates would just add noise to its inbox.
            return;
        }
        var status = new SwarmWorkStatusBody
        {
            WorkId = workId,
            Status = wire,
            Note = note,
            ProgressPercent = percent,
            LeaseSeconds = leaseSeconds,
            Artifacts = artifacts ?? [],
            ResultText = resultText,
            CreatedAtMs = NextStatusStampMs()
        };
        // The correlation id is the order's message id, which is how the owner finds its record
        // from this status.
        var body = NewBody(JsonSerializer.Serialize(status), conversationId, requestMessageId,
            "swarm.work.status.v1");
        if (durable)
        {
            Enqueue(peer, body, workId);
            return;
        }
        // Non-durable statuses get no outbox row and exactly one attempt. If there is no known
        // host, or the send fails, the status is lost and the failure is only logged.
        _ = Task.Run(async () =>
        {
            if (peer.LastKnownHost is null)
            {
                return;
            }
            try
            {
                await _client.SendAsync(peer.LastKnownHost, peer.LastKnownDataPort,
                    SignedFor(peer, EnvelopeKind.AgentMessage, body),
                    true, TimeSpan.FromSeconds(5),
                    CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Best-effort status to {Peer} failed.", peer.DisplayName);
            }
        });
    }

    // Strictly increasing wall-clock stamps so status updates keep their order even within one
    // clock tick.
    private static long s_lastStatusStampMs;

    private static long NextStatusStampMs()
    {
        long previous, stamp;
        do
        {
            previous = Interlocked.Read(ref s_lastStatusStampMs);
            // Example: previous 1000 and a clock reading of 1000 give 1001. A clock reading of
            // 1005 gives 1005.
            stamp = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), previous + 1);
        }
        while (Interlocked.CompareExchange(ref s_lastStatusStampMs, stamp, previous) != previous);
        return stamp;
    }

    /// <summary>Reports a remote order's progress to the audit and to the order's owner.</summary>
    private sealed class PeerProgressSink : IWorkProgressSink
    {
        private readonly AgentMessagingService _owner;
        private readonly PairedPeer _peer;
        private readonly InboundAgentMessage _inbound;
        private readonly string _workId;

        public PeerProgressSink(AgentMessagingService owner, PairedPeer peer, InboundAgentMessage inbound, string workId)
        {
            _owner = owner;
            _peer = peer;
            _inbound = inbound;
            _workId = workId;
        }

        public void Report(string status, string? note, int? progressPercent = null, IReadOnlyList<string>? artifacts = null)
        {
            // Any status other than the three named ones becomes progress.
            var wire = status == "blocked" ? "blocked"
                : status == "launched" ? "launched"
                : status == "running" ? "running"
                : "progress";
            // Blocked and Launched are handoff states the owner must not miss, so they go through
            // the outbox. Other reports are best-effort.
            var durable = wire == "blocked" || wire == "launched";
            // Launched carries no lease: the run has been handed off and will not be renewed by
            // heartbeats.
            int? lease = wire == "launched" ? null : LeaseSeconds;
            _owner._workAudit?.ApplyStatus(_workId, SwarmWorkStatusKinds.ToAuditStatus(wire), note, progressPercent,
                artifacts, leaseSeconds: lease);
            _owner.RaiseWorkChanged(_workId);
            _owner.SendStatus(_peer, _inbound.MessageId, _inbound.ConversationId, _workId, wire, note,
                progressPercent, lease, artifacts, durable, _inbound.LaneVersion);
        }

        public void ReportExecutionMode(string executionMode)
        {
            _owner._workAudit?.RecordExecutionMode(_workId, executionMode);
        }
    }

    /// <summary>Reports a local run's progress to the audit only.</summary>
    private sealed class LocalProgressSink : IWorkProgressSink
    {
        private readonly AgentMessagingService _owner;
        private readonly string _workId;

        public LocalProgressSink(AgentMessagingService owner, string workId)
        {
            _owner = owner;
            _workId = workId;
        }

        public void Report(string status, string? note, int? progressPercent = null, IReadOnlyList<string>? artifacts = null)
        {
            // Local runs get no lease and no peer report. Any status other than blocked or
            // launched is recorded as Running.
            var auditStatus = status == "blocked" ? "Blocked" : status == "launched" ? "Launched" : "Running";
            _owner._workAudit?.ApplyStatus(_workId, auditStatus, note, progressPercent, artifacts);
            _owner.RaiseWorkChanged(_workId);
        }

        public void ReportExecutionMode(string executionMode)
        {
            _owner._workAudit?.RecordExecutionMode(_workId, executionMode);
        }
    }
}
