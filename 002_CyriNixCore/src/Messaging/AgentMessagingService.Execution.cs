/*
 * Queues inbound orders for a fixed number of workers, requeues parked and restart-safe orders,
 * and starts follow-up work for the local agent. EnqueueWork deduplicates by message id before
 * writing to the channel. WorkerLoopAsync holds a semaphore slot for each RunWorkAsync call, so
 * only two orders run at once. RecoverAfterRestart runs once from Start: it settles the records a
 * stopped process left running and prunes the store. MaybeContinue is called when an outbound
 * order's terminal reply or status arrives.
 */
namespace CyriNix.Core.Messaging;

using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;

/// <summary>
/// Inbound work queue, follow-up continuations and recovery after a restart.
/// </summary>
public sealed partial class AgentMessagingService
{
    // ---- Structured work orders -------------------------------------------------------------

    public event Action<WorkAuditRecord>? WorkChanged;

    /// <summary>Dispatches a follow-up order to the local agent once continued work finishes.</summary>
    public Func<SwarmWorkRequestBody, string, SwarmWorkHandle>? ContinuationDispatcher { get; set; }

    /// <summary>
    /// Read with Volatile because worker tasks increment it on other threads.
    /// </summary>
    internal int FinishedWorkRuns => Volatile.Read(ref _finishedWorkRuns);

    internal int QueuedWorkCount => _queuedWork.Count;

    /// <summary>
    /// Hands finished work that asked for it back to the local agent as a follow-up order, once
    /// per work id.
    /// </summary>
    private void MaybeContinue(WorkAuditRecord record)
    {
        // Only terminal records whose assignment asked for local continuation are handed on.
        if (!record.ContinueWithLocalAgent || !record.IsTerminal)
        {
            return;
        }
        var dispatcher = ContinuationDispatcher;
        // With no dispatcher installed, nothing is marked. A dispatcher set later can still
        // continue the work.
        if (dispatcher is null || !_continued.TryAdd(record.WorkId, 0))
        {
            return;
        }
        // Prefers the reply text, then the last error, so a failed order still passes its error to
        // the follow-up.
        var result = record.LastReplyText ?? record.LastError ?? "(no result text)";
        var artifacts = record.Artifacts.Count == 0 ? "none reported" : string.Join(", ", record.Artifacts);
        try
        {
            // The follow-up keeps the original conversation id and success criteria, so its own
            // result can be checked against the same goal.
            dispatcher(new SwarmWorkRequestBody
            {
                Title = "Follow up: " + record.Title,
                Goal = $"The work \"{record.Title}\" you assigned to {record.PeerDisplayName} finished with status {record.Status}. Review its completion receipt against the original success criteria and perform a proportionate independent check. Report the verified outcome or concrete blocker. Do not repeat completed external actions. Before any retry, inspect existing work, checkpoints and external state; a timeout does not prove a detached process stopped. Keep one remote owner and resume only unfinished work within the original authority and constraints.",
                Context = $"Original goal:\n{record.Goal}\n\nOriginal context and constraints:\n{record.Context}\n\nResult from {record.PeerDisplayName}:\n{result}\n\nArtifacts on {record.PeerDisplayName}: {artifacts}\nConversation id: {record.ConversationId}\nOriginal work id: {record.WorkId}",
                SuccessCriteria = record.SuccessCriteria,
                ExpectedArtifacts = record.ExpectedArtifacts
            }, record.ConversationId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Continuation for work {WorkId} could not be dispatched.", record.WorkId);
        }
    }

    private void EnqueueWork(InboundAgentMessage inbound)
    {
        // A message id already queued or running is skipped.
        if (!_queuedWork.TryAdd(inbound.MessageId, 0))
        {
            return;
        }
        _workQueue.Writer.TryWrite(inbound);
    }

    /// <summary>Queues inbound work that was waiting for a handler.</summary>
    private void RequeueParkedWork()
    {
        if (_workAudit is null)
        {
            return;
        }
        // Covers Queued orders that waited for a handler and others still awaiting dispatch. Only
        // the Queued ones are moved to Received and reported.
        foreach (var record in _workAudit.InboundAwaitingDispatch())
        {
            var peer = _peers.Get(record.PeerDeviceId);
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
            if (record.Status == "Queued")
            {
                _workAudit.ApplyStatus(record.WorkId, "Received", "Agent bridge enabled; dispatching.");
                RaiseWorkChanged(record.WorkId);
                // The received status goes only to a peer that is still paired and supports status
                // reports.
                if (peer is not null && inbound.SupportsStatusReports)
                {
                    SendStatus(peer, record.MessageId, record.ConversationId, record.WorkId, "received",
                        "Agent bridge enabled; dispatching.", null, null, null, durable: true);
                }
            }
            EnqueueWork(inbound);
        }
    }

    /// <summary>
    /// Work that was running when this process stopped: restart-safe inbound jobs are queued
    /// again, the rest is failed unless another live process still owns it.
    /// </summary>
    private void RecoverAfterRestart()
    {
        if (_workAudit is null)
        {
            return;
        }
        foreach (var record in _workAudit.InboundRunning()
            .Concat(_workAudit.InboundRestartableLaunched())
            .Concat(_workAudit.LocalRunning()))
        {
            // Another live process with the recorded process id still owns the run, so the record
            // is left alone.
            if (record.OwnerProcessId is { } pid && pid != Environment.ProcessId && IsProcessAlive(pid))
            {
                _logger.LogInformation("Work {WorkId} is still running in CyriNix process {Pid}; not failing it.",
                    record.WorkId, pid);
                continue;
            }
            // Only inbound orders flagged restart-safe are queued again. Everything else,
            // including local runs, is failed.
            if (record.ResumeAfterRestart && record.Direction == "Inbound")
            {
                _workAudit.ApplyStatus(record.WorkId, "Queued",
                    "CyriNix restarted during a restart-safe job; resuming from its durable handoff checkpoint.",
                    null, null, null, null, null, true, null, true);
                RaiseWorkChanged(record.WorkId);
                SendStatusToPeer(record, "received",
                    "CyriNix restarted during a restart-safe job; resuming from its durable handoff checkpoint.",
                    record.ProgressPercent, record.Artifacts, null, true);
            }
            else
            {
                _workAudit.MarkFailed(record.WorkId,
                    "CyriNix restarted while this work was running; the agent process did not survive. Re-assign it.");
                RaiseWorkChanged(record.WorkId);
                if (record.Direction == "Inbound")
                {
                    // The order's owner is told about the failure with a final result, so its
                    // record closes too.
                    SendFinalToPeer(record, "failed",
                        "[agent error] CyriNix restarted while this work was running; the agent process did not survive. Re-assign it.",
                        null);
                }
            }
        }
        // Journal entries older than seven days are pruned once per start.
        _store.Prune(TimeSpan.FromDays(7));
    }

    private static bool IsProcessAlive(int pid)
    {
        try
        {
            // GetProcessById throws when no such process exists, which the catch turns into false.
            using var process = Process.GetProcessById(pid);
            return !process.HasExited;
        }
        catch
        {
            return false;
        }
    }

    // At most WorkerConcurrency inbound orders run at the same time.
    private async Task WorkerLoopAsync(CancellationToken ct)
    {
        using var gate = new SemaphoreSlim(WorkerConcurrency);
        try
        {
            await foreach (var inbound in _workQueue.Reader.ReadAllAsync(ct).ConfigureAwait(false))
            {
                // A slot is taken before the task starts, so while two orders run the loop stops
                // reading the channel.
                await gate.WaitAsync(ct).ConfigureAwait(false);
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await RunWorkAsync(inbound, ct).ConfigureAwait(false);
                    }
                    finally
                    {
                        // Releases the message id and the slot even when RunWorkAsync throws.
                        _queuedWork.TryRemove(inbound.MessageId, out _);
                        Interlocked.Increment(ref _finishedWorkRuns);
                        gate.Release();
                    }
                }, ct);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
