/*
 * Cancels work: stops a run owned by this process and, for outbound work, asks the peer running it
 * to stop. CancelWork first tries a local stop through _runningWork, then reads the audit record
 * and sends a durable cancel only to a paired peer at lane version 3 or higher.
 * ApplyWorkCancelFromPeer is the receiving side, reached from RouteInbound. It closes the record
 * and answers with a durable canceled status. CancelWorkAndRecord leaves a Canceled record whether
 * or not the peer could be told.
 */
namespace CyriNix.Core.Messaging;

using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;

/// <summary>
/// Cancelling work, here and on the peer that runs it.
/// </summary>
public sealed partial class AgentMessagingService
{
    public bool CancelRunningWork(string workId)
    {
        // The work id is trimmed before lookup. A blank id, or one with no registered run, returns
        // false.
        if (string.IsNullOrWhiteSpace(workId) || !_runningWork.TryGetValue(workId.Trim(), out var running)) { return false; }
        // The run may have ended and disposed its source after the lookup. That case also counts
        // as not stopped.
        try { running.Cancel(); return true; }
        catch (ObjectDisposedException) { return false; }
    }

    /// <summary>
    /// Stops a locally running handler for the work id and, for outbound work, asks the peer
    /// running it to stop. The result says what was stopped and whether the peer was told.
    /// </summary>
    public CancelWorkResult CancelWork(string workId, string? reason = null)
    {
        var id = workId?.Trim() ?? string.Empty;
        var stoppedHere = CancelRunningWork(id);
        var record = _workAudit?.Get(id);
        // A finished record that had no run still going here is left unchanged.
        if (record is not null && record.IsTerminal && !stoppedHere)
        {
            return new CancelWorkResult(false, false, record.PeerDisplayName,
                $"it had already {record.Status.ToLowerInvariant()}, so nothing was changed");
        }
        // Inbound, local or unknown work only has the local stop.
        if (record is null || record.Direction != "Outbound" || record.IsTerminal)
        {
            return new CancelWorkResult(stoppedHere, false, null,
                stoppedHere ? "the running handler was stopped" : "nothing was running under that id here");
        }
        var peer = _peers.Get(record.PeerDeviceId);
        if (peer is null)
        {
            return new CancelWorkResult(stoppedHere, false, record.PeerDisplayName,
                record.PeerDisplayName + " is no longer paired, so it could not be told");
        }
        // Combines the version stored with the record and the highest version this peer has sent,
        // for example stored 2 and seen 3 give 3.
        var knownLane = KnownPeerLaneVersion(peer.DeviceId, record.PeerLaneVersion);
        // A version of 0 means the peer has sent nothing yet. Versions 1 and 2 do not understand a
        // cancel message.
        if (knownLane < 3)
        {
            return new CancelWorkResult(stoppedHere, false, peer.DisplayName,
                knownLane == 0
                    ? peer.DisplayName + " has not answered yet, so it could not be told to stop; it will stop on its own when its watchdog fires"
                    : peer.DisplayName + " runs an older CyriNix that cannot be told to stop; it will finish or its watchdog will stop it");
        }
        var body = NewBody(JsonSerializer.Serialize(new SwarmWorkCancelBody
        {
            WorkId = id,
            Reason = reason
        }), record.ConversationId, record.MessageId, "swarm.work.cancel.v1");
        // The cancel goes through the outbox like any order and is retried until acked. Because
        // its kind is not swarm.work.v1, delivery failures never fail the work record.
        Enqueue(peer, body, id);
        _logger.LogInformation("Asked {Peer} to cancel work {WorkId}.", peer.DisplayName, id);
        return new CancelWorkResult(stoppedHere, true, peer.DisplayName,
            peer.DisplayName + " was asked to stop it");
    }

    /// <summary>
    /// Cancels the work and always leaves a terminal Canceled record behind, whether or not the
    /// peer could be told.
    /// </summary>
    public CancelWorkResult CancelWorkAndRecord(string workId, string reason)
    {
        var id = workId?.Trim() ?? string.Empty;
        var result = CancelWork(id, reason);
        // The event is raised only when the audit actually moved the record to Canceled.
        if (_workAudit?.MarkCanceled(id, $"Canceled: {result.Note}.") == true)
        {
            RaiseWorkChanged(id);
        }
        return result;
    }

    /// <summary>
    /// Cancel arriving from the peer that owns the work: stop anything still running here and
    /// mark the record canceled, unless it has already finished.
    /// </summary>
    private void ApplyWorkCancelFromPeer(PairedPeer peer, InboundAgentMessage inbound)
    {
        SwarmWorkCancelBody? cancel;
        try
        {
            cancel = JsonSerializer.Deserialize<SwarmWorkCancelBody>(inbound.Text);
        }
        catch (JsonException)
        {
            cancel = null;
        }
        if (cancel is null || string.IsNullOrWhiteSpace(cancel.WorkId))
        {
            return;
        }
        var record = _workAudit?.Get(cancel.WorkId);
        // An unknown work id is not refused. Any local run under that id is still stopped, and a
        // canceled status is still sent back.
        if (record is not null)
        {
            if (record.Direction != "Inbound"
                || !string.Equals(record.PeerDeviceId, peer.DeviceId, StringComparison.Ordinal))
            {
                _logger.LogDebug("Ignoring cancel for {WorkId} from {Peer}: not their order.",
                    cancel.WorkId, peer.DisplayName);
                return;
            }
            // Terminal work is immutable: a stale cancel must not reopen it.
            if (record.IsTerminal)
            {
                _logger.LogInformation("{Peer} asked to cancel work {WorkId}, which had already {Status}.",
                    peer.DisplayName, cancel.WorkId, record.Status);
                return;
            }
        }
        var cancelReason = $"Canceled at {peer.DisplayName}'s request.";
        // An audit that will not mark the record canceled ends the handling here: nothing is
        // stopped and nothing is answered.
        if (record is not null && _workAudit?.MarkCanceled(cancel.WorkId,
                string.IsNullOrWhiteSpace(cancel.Reason)
                    ? cancelReason : $"{cancelReason} {cancel.Reason.Trim()}") == false)
        {
            return;
        }
        // The record is closed before the run is stopped, so RunWorkAsync sees a terminal record
        // and reports nothing itself.
        var stoppedHere = CancelRunningWork(cancel.WorkId);
        RaiseWorkChanged(cancel.WorkId);
        _logger.LogInformation("{Peer} canceled work {WorkId} (running here: {Stopped}).", peer.DisplayName, cancel.WorkId, stoppedHere);
        // Answer on the same correlation id (which identifies the assignment): the owner's
        // UI then shows "Canceled at <peer>'s request".
        SendStatus(peer, inbound.CorrelationId ?? inbound.MessageId, inbound.ConversationId, cancel.WorkId,
            "canceled", cancelReason, null, null, null,
            durable: true, inbound.LaneVersion, cancelReason);
    }

    /// <summary>
    /// The highest lane version known for a peer: the recorded one or the newest it has sent.
    /// 0 until it has spoken.
    /// </summary>
    public int KnownPeerLaneVersion(string peerDeviceId, int recordedVersion = 0) =>
        Math.Max(recordedVersion, _peerLaneVersions.GetValueOrDefault(peerDeviceId ?? string.Empty));

    /// <summary>
    /// StoppedHere reports a local run that was cancelled. SentToPeer reports a cancel queued for
    /// the peer. Note is a readable explanation, which CancelWorkAndRecord puts into the record.
    /// </summary>
    public sealed record CancelWorkResult(bool StoppedHere, bool SentToPeer, string? PeerDisplayName, string Note);
}
