/*
 * Keeps a durable SQLite audit of work items that this hub sends to peers, receives from peers, or
 * queues locally, and tracks each item's status as it moves through its lifecycle. The Record
 * methods create or refresh a row through Upsert. ApplyStatus, and the Mark and reply helpers
 * built on it, move a row forward while refusing regressions, late reports and edits to finished
 * work. The query methods and ExpireLeases read rows back through Read, which relies on the fixed
 * column order. All database access goes through one connection guarded by _gate, and Changed is
 * raised after the lock is released.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;
using CyriNix.Core.Pairing;

namespace CyriNix.Core.Messaging;

public sealed class WorkAuditStore : IDisposable
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reads for the JSON lists stored in
    /// text columns.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// The single connection is opened in the constructor and closed only by Dispose, and every use
    /// of it happens while _gate is held.
    /// </summary>
    private readonly SqliteConnection _connection;
    /// <summary>
    /// Monitor locks are reentrant, so ApplyStatus can call Get while it already holds this lock.
    /// </summary>
    private readonly object _gate = new();
    private bool _disposed;

    /// <summary>
    /// Used by IsInFlight: Launched work marked to resume after a restart still counts as in flight
    /// if it was updated less than two hours ago.
    /// </summary>
    internal static readonly TimeSpan RestartSafeJobWindow = TimeSpan.FromHours(2);
    /// <summary>
    /// Used by IsInFlight: Received or Queued work counts as in flight only if it was updated less
    /// than ten minutes ago.
    /// </summary>
    internal static readonly TimeSpan QueuedWorkWindow = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Every reader indexes columns by position, so this list and the copies written out in
    /// ExpireLeases, List and Active must stay in the order Read expects. last_peer_report_ms is
    /// left out because only LastPeerReportMs reads it.
    /// </summary>
    private const string SelectColumns = """

work_id, direction, status, peer_device_id, peer_display_name, title, goal, context,
success_criteria_json, expected_artifacts_json, handoff_name, execution_mode,
message_id, conversation_id, correlation_id, created_utc_ms, updated_utc_ms,
started_utc_ms, completed_utc_ms, request_json, last_reply_text, last_error,
lease_expires_utc_ms, progress_percent, last_note, artifacts_json, continue_with_local_agent, peer_lane_version, owner_process_id, group_id,
resume_after_restart, return_artifacts_to_requester
""";

    /// <summary>
    /// Opening the store creates the parent folder, opens or creates the file, switches it to WAL
    /// journaling and brings the schema up to date, so the instance is ready to use as soon as it
    /// is built.
    /// </summary>
    public WorkAuditStore(string dbPath)
    {
        var directory = Path.GetDirectoryName(dbPath);
        // A bare file name has no directory part, so creation is skipped and the file opens
        // relative to the working directory.
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);

        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = dbPath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Shared
        };
        _connection = new SqliteConnection(builder.ToString());
        _connection.Open();

        using var wal = _connection.CreateCommand();
        // WAL lets readers run alongside a writer, and synchronous=NORMAL makes fewer disk syncs
        // per commit than FULL.
        wal.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;";
        wal.ExecuteNonQuery();

        EnsureSchema();
    }

    /// <summary>Fired (on a worker thread) after a work row changes, so the
    /// hub can push the change to the tray without the tray polling.</summary>
    public event Action<string>? Changed;

    /// <summary>
    /// Creates the base table and indexes if they are missing, then adds each later column one by
    /// one, so an older database file is upgraded in place without losing rows.
    /// </summary>
    private void EnsureSchema()
    {
        using var command = _connection.CreateCommand();
        command.CommandText = """
            CREATE TABLE IF NOT EXISTS work_audit (
                work_id                 TEXT PRIMARY KEY NOT NULL,
                direction               TEXT NOT NULL,
                status                  TEXT NOT NULL,
                peer_device_id          TEXT NOT NULL,
                peer_display_name       TEXT NOT NULL,
                title                   TEXT NOT NULL,
                goal                    TEXT NOT NULL,
                context                 TEXT NULL,
                success_criteria_json   TEXT NOT NULL,
                expected_artifacts_json TEXT NOT NULL,
                handoff_name            TEXT NULL,
                execution_mode          TEXT NULL,
                message_id              TEXT NOT NULL,
                conversation_id         TEXT NOT NULL,
                correlation_id          TEXT NULL,
                created_utc_ms          INTEGER NOT NULL,
                updated_utc_ms          INTEGER NOT NULL,
                started_utc_ms          INTEGER NULL,
                completed_utc_ms        INTEGER NULL,
                request_json            TEXT NOT NULL,
                last_reply_text         TEXT NULL,
                last_error              TEXT NULL
            );
            CREATE INDEX IF NOT EXISTS ix_work_audit_message_id ON work_audit(message_id);
            CREATE INDEX IF NOT EXISTS ix_work_audit_conversation_id ON work_audit(conversation_id);
            CREATE INDEX IF NOT EXISTS ix_work_audit_updated ON work_audit(updated_utc_ms DESC);
            """;
        command.ExecuteNonQuery();

        // On a freshly created table this column already exists and the call does nothing, but an
        // older file lacking it still gets it.
        EnsureColumn("work_audit", "execution_mode", "TEXT NULL");
        EnsureColumn("work_audit", "lease_expires_utc_ms", "INTEGER NULL");
        EnsureColumn("work_audit", "progress_percent", "INTEGER NULL");
        EnsureColumn("work_audit", "last_note", "TEXT NULL");
        EnsureColumn("work_audit", "artifacts_json", "TEXT NULL");
        // Flag columns are NOT NULL DEFAULT 0 so rows written before the column existed read as
        // false.
        EnsureColumn("work_audit", "continue_with_local_agent", "INTEGER NOT NULL DEFAULT 0");
        EnsureColumn("work_audit", "peer_lane_version", "INTEGER NOT NULL DEFAULT 0");
        EnsureColumn("work_audit", "owner_process_id", "INTEGER NULL");
        EnsureColumn("work_audit", "group_id", "TEXT NULL");
        EnsureColumn("work_audit", "resume_after_restart", "INTEGER NOT NULL DEFAULT 0");
        EnsureColumn("work_audit", "return_artifacts_to_requester", "INTEGER NOT NULL DEFAULT 0");
        EnsureColumn("work_audit", "last_peer_report_ms", "INTEGER NULL");
        // The group index is built only after EnsureColumn has added group_id, because it cannot
        // be created on a table that lacks the column.
        using (var index = _connection.CreateCommand())
        {
            index.CommandText = "CREATE INDEX IF NOT EXISTS ix_work_audit_group ON work_audit(group_id)";
            index.ExecuteNonQuery();
        }
    }

    private void EnsureColumn(string table, string column, string definition)
    {
        using var pragma = _connection.CreateCommand();
        pragma.CommandText = $"PRAGMA table_info({table})";
        using var reader = pragma.ExecuteReader();
        while (reader.Read())
            if (string.Equals(reader.GetString(1), column, StringComparison.OrdinalIgnoreCase))
                return;
        using var alter = _connection.CreateCommand();
        alter.CommandText = $"ALTER TABLE {table} ADD COLUMN {column} {definition}";
        alter.ExecuteNonQuery();
    }

    /// <summary>
    /// Records work this hub assigned to a peer, with status Assigned. A zero or negative
    /// CreatedAtMs falls back to the current time. The stored request JSON is whatever
    /// RedactedForAudit returns, serialized with the web options.
    /// </summary>
    public void RecordOutboundWork(
        PairedPeer peer,
        SwarmWorkRequestBody request,
        SwarmWorkHandle handle,
        bool continueWithLocalAgent = false)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        Upsert(new WorkAuditRecord
        {
            WorkId = request.WorkId,
            Direction = "Outbound",
            Status = "Assigned",
            PeerDeviceId = peer.DeviceId,
            PeerDisplayName = peer.DisplayName,
            Title = request.Title,
            Goal = request.Goal,
            Context = request.Context,
            SuccessCriteria = request.SuccessCriteria,
            ExpectedArtifacts = request.ExpectedArtifacts,
            HandoffName = request.HandoffName,
            ExecutionMode = request.ExecutionMode,
            MessageId = handle.MessageId,
            ConversationId = handle.ConversationId,
            CreatedUtcMs = request.CreatedAtMs <= 0 ? now : request.CreatedAtMs,
            UpdatedUtcMs = now,
            RequestJson = JsonSerializer.Serialize(request.RedactedForAudit(), Json),
            ContinueWithLocalAgent = continueWithLocalAgent,
            GroupId = request.GroupId,
            ResumeAfterRestart = request.ResumeAfterRestart,
            ReturnArtifactsToRequester = request.ReturnArtifactsToRequester
        });
    }

    /// <summary>The mesh work in <paramref name="groupId"/>, in dispatch order.</summary>
    public IReadOnlyList<WorkAuditRecord> ByGroup(string groupId)
    {
        var results = new List<WorkAuditRecord>();
        // A blank group id returns an empty list before the lock is taken, so it never touches the
        // database and never throws, even after disposal.
        if (string.IsNullOrWhiteSpace(groupId)) return results;
        lock (_gate)
        {
            ThrowIfDisposed();
            using var command = _connection.CreateCommand();
            command.CommandText = $"SELECT {SelectColumns} FROM work_audit WHERE group_id = $group ORDER BY created_utc_ms ASC";
            command.Parameters.AddWithValue("$group", groupId);
            using var reader = command.ExecuteReader();
            while (reader.Read()) results.Add(Read(reader));
            return results;
        }
    }

    /// <summary>
    /// Records work a peer gave this hub, with the status chosen by the caller. It is the only
    /// recorder that fills CorrelationId and PeerLaneVersion from the incoming message.
    /// </summary>
    public void RecordInboundWork(PairedPeer peer, InboundAgentMessage message, SwarmWorkRequestBody request, string status)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        Upsert(new WorkAuditRecord
        {
            WorkId = request.WorkId,
            Direction = "Inbound",
            Status = status,
            PeerDeviceId = peer.DeviceId,
            PeerDisplayName = peer.DisplayName,
            Title = request.Title,
            Goal = request.Goal,
            Context = request.Context,
            SuccessCriteria = request.SuccessCriteria,
            ExpectedArtifacts = request.ExpectedArtifacts,
            HandoffName = request.HandoffName,
            ExecutionMode = request.ExecutionMode,
            MessageId = message.MessageId,
            ConversationId = message.ConversationId,
            CorrelationId = message.CorrelationId,
            CreatedUtcMs = request.CreatedAtMs <= 0 ? now : request.CreatedAtMs,
            UpdatedUtcMs = now,
            RequestJson = JsonSerializer.Serialize(request.RedactedForAudit(), Json),
            PeerLaneVersion = message.LaneVersion,
            ResumeAfterRestart = request.ResumeAfterRestart,
            ReturnArtifactsToRequester = request.ReturnArtifactsToRequester
        });
    }

    /// <summary>
    /// Records work run on this device, with status Queued. The caller's device id and display name
    /// fill the peer columns. GroupId is left null, so on a re-record Upsert keeps any group the
    /// row already had.
    /// </summary>
    public void RecordLocalWork(string deviceId, string displayName, SwarmWorkRequestBody request, SwarmWorkHandle handle)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        Upsert(new WorkAuditRecord
        {
            WorkId = request.WorkId,
            Direction = "Local",
            Status = "Queued",
            PeerDeviceId = deviceId,
            PeerDisplayName = displayName,
            Title = request.Title,
            Goal = request.Goal,
            Context = request.Context,
            SuccessCriteria = request.SuccessCriteria,
            ExpectedArtifacts = request.ExpectedArtifacts,
            HandoffName = request.HandoffName,
            ExecutionMode = request.ExecutionMode,
            MessageId = handle.MessageId,
            ConversationId = handle.ConversationId,
            CreatedUtcMs = request.CreatedAtMs <= 0 ? now : request.CreatedAtMs,
            UpdatedUtcMs = now,
            RequestJson = JsonSerializer.Serialize(request.RedactedForAudit(), Json),
            ResumeAfterRestart = request.ResumeAfterRestart,
            ReturnArtifactsToRequester = request.ReturnArtifactsToRequester
        });
    }

    /// <summary>
    /// Apply an explicit status update by WorkId. Returns false if the work is
    /// unknown or already terminal (unless forced or being canceled).
    /// </summary>
    public bool ApplyStatus(
        string workId,
        string status,
        string? note = null,
        int? progressPercent = null,
        IReadOnlyList<string>? artifacts = null,
        string? resultText = null,
        string? error = null,
        int? leaseSeconds = null,
        bool force = false,
        int? ownerProcessId = null,
        bool clearOwnerProcess = false,
        long? peerReportedAtMs = null)
    {
        // A blank id is rejected before any lock or query, so it returns false without raising
        // Changed.
        if (string.IsNullOrWhiteSpace(workId)) return false;
        // A zero or negative report time is treated as absent, so the update goes through as a
        // neutral one and skips the ordering check below.
        if (peerReportedAtMs is <= 0) peerReportedAtMs = null;

        bool changed;
        lock (_gate)
        {
            ThrowIfDisposed();
            // Get takes _gate again on the same thread, which is allowed because the lock is
            // reentrant.
            var existing = Get(workId);
            if (existing is null) return false;
            // Canceled may still overwrite a finished row even without force. Any other status on
            // a terminal row is refused unless forced.
            if (!force && existing.IsTerminal && status != "Canceled") return false;

            // Crash-safety / dedup: a Queued/Assigned status must never erase
            // progress that already happened. Do not regress a work that is past
            // Queued -- a copied message file or a redelivered status would
            // otherwise drag Running work back to Queued.
            var flowing = !force && (status is "Received" or "Queued" or "Assigned")
                && existing.Status is "Running" or "Launched" or "Blocked" or "Stale";
            if (flowing) return false;

            // Reports carry the report's creation time so out-of-order
            // redeliveries can never drag progress backwards. Neutral
            // dispatch/local updates omit it.
            if (!force && peerReportedAtMs.HasValue && !WorkAuditStatuses.IsTerminal(status))
            {
                // Example: if the last stored report time is 7000 and a redelivered report arrives
                // stamped 5000, it returns false. A report stamped 7000 is accepted, since only
                // strictly older reports are dropped. Terminal statuses skip this check.
                var last = LastPeerReportMs(workId);
                if (last.HasValue && peerReportedAtMs.Value < last.Value) return false;
            }

            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var terminal = WorkAuditStatuses.IsTerminal(status);
            // Only these statuses stamp started_utc_ms, and the COALESCE in the update keeps the
            // first start time once one is set.
            var startsExecution = status is "Running" or "Launched" or "Blocked";
            // A visible-mode session that reaches Launched or Blocked without resume-after-restart
            // has its lease and owner process cleared in the update, so lease expiry and process
            // ownership no longer apply to it.
            var visibleSessionHandedOff = status is "Launched" or "Blocked"
                && string.Equals(existing.ExecutionMode, "visible", StringComparison.OrdinalIgnoreCase)
                && !existing.ResumeAfterRestart;
            // Existing artifacts come first, followed by new ones, with blanks dropped and exact
            // duplicates removed. Example: existing ["a.txt"] plus ["a.txt", " ", "b.txt"] gives
            // ["a.txt", "b.txt"].
            var mergedArtifacts = existing.Artifacts.Concat(artifacts ?? [])
                .Where(a => !string.IsNullOrWhiteSpace(a)).Distinct(StringComparer.Ordinal).ToList();

            using var command = _connection.CreateCommand();
            // Nullable inputs use COALESCE, so passing null keeps the stored value rather than
            // erasing it. completed_utc_ms is set once on the first terminal status. The lease is
            // cleared on terminal or handoff, replaced if a new one is given, and otherwise kept.
            // last_peer_report_ms only ever increases.
            command.CommandText = """
UPDATE work_audit
SET status = $status,
    updated_utc_ms = $updated,
    started_utc_ms = COALESCE(started_utc_ms, $started),
    completed_utc_ms = CASE WHEN $terminal = 1 THEN COALESCE(completed_utc_ms, $updated) ELSE completed_utc_ms END,
    lease_expires_utc_ms = CASE WHEN $terminal = 1 OR $visibleSessionHandedOff = 1 THEN NULL WHEN $lease IS NOT NULL THEN $lease ELSE lease_expires_utc_ms END,
    progress_percent = COALESCE($progress, progress_percent),
    last_note = COALESCE($note, last_note),
    artifacts_json = $artifacts,
    last_reply_text = COALESCE($reply, last_reply_text),
    last_error = COALESCE($error, last_error),
    owner_process_id = CASE WHEN $clearOwner = 1 OR $visibleSessionHandedOff = 1 THEN NULL ELSE COALESCE($owner, owner_process_id) END,
    last_peer_report_ms = CASE WHEN $reportedAt IS NULL THEN last_peer_report_ms ELSE MAX(COALESCE(last_peer_report_ms, 0), $reportedAt) END
WHERE work_id = $workId
""";
            command.Parameters.AddWithValue("$workId", workId);
            command.Parameters.AddWithValue("$reportedAt", (object?)peerReportedAtMs ?? DBNull.Value);
            command.Parameters.AddWithValue("$owner", (object?)ownerProcessId ?? DBNull.Value);
            command.Parameters.AddWithValue("$clearOwner", clearOwnerProcess ? 1 : 0);
            command.Parameters.AddWithValue("$status", status);
            command.Parameters.AddWithValue("$updated", now);
            command.Parameters.AddWithValue("$started", startsExecution ? now : DBNull.Value);
            command.Parameters.AddWithValue("$terminal", terminal ? 1 : 0);
            command.Parameters.AddWithValue("$visibleSessionHandedOff", visibleSessionHandedOff ? 1 : 0);
            // Example: leaseSeconds 30 at now 1,000,000 gives an expiry of 1,030,000. Zero,
            // negative or null passes NULL, which keeps the stored lease unless the row is
            // terminal or handed off.
            command.Parameters.AddWithValue("$lease", leaseSeconds is > 0 ? (object)(now + leaseSeconds.Value * 1000L) : DBNull.Value);
            command.Parameters.AddWithValue("$progress", (object?)progressPercent ?? DBNull.Value);
            command.Parameters.AddWithValue("$note", (object?)note ?? DBNull.Value);
            command.Parameters.AddWithValue("$artifacts", JsonSerializer.Serialize(mergedArtifacts, Json));
            command.Parameters.AddWithValue("$reply", (object?)resultText ?? DBNull.Value);
            command.Parameters.AddWithValue("$error", (object?)error ?? DBNull.Value);
            // Zero affected rows, for example when the row was deleted after Get read it, counts
            // as unchanged and suppresses Changed.
            changed = command.ExecuteNonQuery() > 0;
        }

        if (changed) Changed?.Invoke(workId); // pushed to the tray - no polling
        return changed;
    }

    /// <summary>Timestamp of the newest peer-originated report for this work.</summary>
    private long? LastPeerReportMs(string workId)
    {
        using var command = _connection.CreateCommand();
        command.CommandText = "SELECT last_peer_report_ms FROM work_audit WHERE work_id = $id";
        command.Parameters.AddWithValue("$id", workId);
        // Both a missing row and a NULL column yield null, which the caller treats as no earlier
        // report.
        return command.ExecuteScalar() is long value ? value : null;
    }

    /// <summary>
    /// Any result from ApplyStatus is discarded, so a call on an unknown, terminal or guarded row
    /// is silently ignored.
    /// </summary>
    public void MarkRunning(string workId, int? leaseSeconds = null, int? ownerProcessId = null)
        => ApplyStatus(workId, "Running", leaseSeconds: leaseSeconds, ownerProcessId: ownerProcessId);

    /// <summary>
    /// The same reply becomes both the result text and, when it looks like a failure, the error.
    /// The row is marked Failed in that case and Completed otherwise.
    /// </summary>
    public void MarkCompleted(string workId, string reply)
    {
        // Inspect the reply for member-agent failure markers (`[agent X ...]`,
        // `blocked:`, etc.) so the tray can distinguish a true success
        // from a run that finished with the wrong answer.
        var isFailureReply = LooksLikeAgentFailure(reply);
        ApplyStatus(workId,
            status: isFailureReply ? "Failed" : "Completed",
            resultText: reply,
            error: isFailureReply ? reply : null);
    }

    /// <summary>
    /// Only an Outbound row is matched, and only one still in a pre-execution state is promoted.
    /// Running, Stale and finished rows are left as they are.
    /// </summary>
    public void MarkRunningForMessage(string messageId)
    {
        var record = GetByMessageId(messageId, "Outbound");
        if (record is null) return;
        if (record.Status is "Assigned" or "Received" or "Queued")
            ApplyStatus(record.WorkId, "Running");
    }

    public void MarkFailed(string workId, string error) =>
        ApplyStatus(workId, "Failed", error: error);

    /// <summary>
    /// force bypasses every guard in ApplyStatus, so a cancel always applies to a row that exists,
    /// even one already finished or one whose peer reports would be newer.
    /// </summary>
    public void MarkCanceled(string workId, string reason) =>
        ApplyStatus(workId, "Canceled", error: reason, force: true);

    /// <summary>
    /// Scan a reply for failure markers and set the state of the outbound work
    /// it answers accordingly, so the audit table reflects the actual outcome
    /// instead of assuming every reply is a success.
    /// </summary>
    public void RecordReplyForCorrelation(string correlationId, string reply)
    {
        if (string.IsNullOrWhiteSpace(correlationId)) return;
        // A reply's correlation id is matched against the message id of the outbound row that sent
        // the request.
        var record = GetByMessageId(correlationId, "Outbound");
        if (record is null) return;
        var isFailure = LooksLikeAgentFailure(reply);
        ApplyStatus(record.WorkId,
            status: isFailure ? "Failed" : "Completed",
            resultText: reply,
            error: isFailure ? reply : null);
    }

    /// <summary>
    /// Reconcile leases: a Running outbound whose lease ran out becomes Stale
    /// (never invented back to Running -- the peer may have finished).
    /// </summary>
    public IReadOnlyList<WorkAuditRecord> ExpireLeases(long nowUtcMs)
    {
        // Expired rows are gathered under the lock, but each one is marked Stale through
        // ApplyStatus after the lock is released. ApplyStatus re-checks the row, so a heartbeat
        // that arrives in between can still win.
        var expired = new List<WorkAuditRecord>();
        lock (_gate)
        {
            ThrowIfDisposed();
            using var command = _connection.CreateCommand();
            command.CommandText = """
SELECT 
work_id, direction, status, peer_device_id, peer_display_name, title, goal, context,
success_criteria_json, expected_artifacts_json, handoff_name, execution_mode,
message_id, conversation_id, correlation_id, created_utc_ms, updated_utc_ms,
started_utc_ms, completed_utc_ms, request_json, last_reply_text, last_error,
lease_expires_utc_ms, progress_percent, last_note, artifacts_json, continue_with_local_agent, peer_lane_version, owner_process_id, group_id,
resume_after_restart, return_artifacts_to_requester FROM work_audit
WHERE direction = $direction AND status = $running
  AND lease_expires_utc_ms IS NOT NULL AND lease_expires_utc_ms < $now
""";
            command.Parameters.AddWithValue("$direction", "Outbound");
            command.Parameters.AddWithValue("$running", "Running");
            command.Parameters.AddWithValue("$now", nowUtcMs);
            using var reader = command.ExecuteReader();
            while (reader.Read()) expired.Add(Read(reader));
        }
        foreach (var record in expired)
        {
            // Example: a lease that expired at 1,000 with now at 46,000 is 45 s overdue and reads
            // "45s ago". The null fallback and Math.Max keep the figure at zero or above.
            var overdue = TimeSpan.FromMilliseconds(Math.Max(0, nowUtcMs - (record.LeaseExpiresUtcMs ?? nowUtcMs)));
            ApplyStatus(record.WorkId, "Stale",
                note: $"No heartbeat from {record.PeerDisplayName} since the lease expired {overdue.TotalSeconds:F0}s ago. " +
                      "The worker may have died or lost the network; re-assign or cancel.");
        }

        // The returned records are the snapshots read before the update, so their Status is still
        // Running.
        return expired;
    }

    public IReadOnlyList<WorkAuditRecord> List(int limit = 200)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            var results = new List<WorkAuditRecord>();
            using var command = _connection.CreateCommand();
            command.CommandText = $"""
SELECT 
work_id, direction, status, peer_device_id, peer_display_name, title, goal, context,
success_criteria_json, expected_artifacts_json, handoff_name, execution_mode,
message_id, conversation_id, correlation_id, created_utc_ms, updated_utc_ms,
started_utc_ms, completed_utc_ms, request_json, last_reply_text, last_error,
lease_expires_utc_ms, progress_percent, last_note, artifacts_json, continue_with_local_agent, peer_lane_version, owner_process_id, group_id,
resume_after_restart, return_artifacts_to_requester FROM work_audit ORDER BY updated_utc_ms DESC LIMIT $limit
""";
            // Out-of-range limits are pinned. For example, 0 becomes 1 and 5000 becomes 1000.
            command.Parameters.AddWithValue("$limit", Math.Clamp(limit, 1, 1000));
            using var reader = command.ExecuteReader();
            while (reader.Read()) results.Add(Read(reader));
            return results;
        }
    }

    public IReadOnlyList<WorkAuditRecord> Active()
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            var results = new List<WorkAuditRecord>();
            using var command = _connection.CreateCommand();
            // Returns all non-finished rows in any direction, newest update first, with no limit.
            command.CommandText = $"""
SELECT 
work_id, direction, status, peer_device_id, peer_display_name, title, goal, context,
success_criteria_json, expected_artifacts_json, handoff_name, execution_mode,
message_id, conversation_id, correlation_id, created_utc_ms, updated_utc_ms,
started_utc_ms, completed_utc_ms, request_json, last_reply_text, last_error,
lease_expires_utc_ms, progress_percent, last_note, artifacts_json, continue_with_local_agent, peer_lane_version, owner_process_id, group_id,
resume_after_restart, return_artifacts_to_requester FROM work_audit
WHERE status IN ('Assigned', 'Received', 'Queued', 'Running', 'Launched', 'Blocked', 'Stale')
ORDER BY updated_utc_ms DESC
""";
            using var reader = command.ExecuteReader();
            while (reader.Read()) results.Add(Read(reader));
            return results;
        }
    }

    /// <summary>True when this hub is still actively working on a request handed
    /// to it by a peer. Used by the shutdown path to warn before the
    /// app exits underneath an in-flight task.</summary>
    public bool HasInboundInFlight()
    {
        // Blocked is not queried because IsInFlight would return false for it anyway. The decision
        // per row is made in IsInFlight against this process id and the current time.
        var records = Where("Inbound", "Running", "Launched", "Received", "Queued");
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        return records.Any(record => IsInFlight(record, Environment.ProcessId, now));
    }

    /// <summary>
    /// Kept static and fed the process id and time as arguments, so it depends only on its inputs
    /// and can be tested directly.
    /// </summary>
    internal static bool IsInFlight(WorkAuditRecord record, int currentProcessId, long nowUtcMs)
    {
        // Device-owned lanes are never counted as in flight. Everything else is
        // judged on its status and the age of its latest update.
        if (string.Equals(record.ExecutionMode, "device", StringComparison.OrdinalIgnoreCase)) return false;
        // A timestamp later than now is clamped to an age of zero instead of going negative.
        var age = TimeSpan.FromMilliseconds(Math.Max(0, nowUtcMs - record.UpdatedUtcMs));
        return record.Status switch
        {
            // Owned by this process, or held by a lease that has not expired yet.
            "Running" => record.OwnerProcessId == currentProcessId
                || record.LeaseExpiresUtcMs is { } lease && lease > nowUtcMs,
            "Launched" => record.ResumeAfterRestart && age < RestartSafeJobWindow,
            // Newly queued work has no process to lease yet; it counts only
            // within a short window.
            "Received" or "Queued" => age < QueuedWorkWindow,
            _ => false
        };
    }

    /// <summary>Work a peer gave this hub that is still waiting to be dispatched:
    /// received or queued.</summary>
    public IReadOnlyList<WorkAuditRecord> InboundAwaitingDispatch() =>
        Where("Inbound", "Received", "Queued");

    public IReadOnlyList<WorkAuditRecord> InboundRunning() => Where("Inbound", "Running");

    /// <summary>Launched inbound work that was marked to resume after a restart.</summary>
    public IReadOnlyList<WorkAuditRecord> InboundRestartableLaunched() =>
        Where("Inbound", "Launched").Where(record => record.ResumeAfterRestart).ToArray();

    /// <summary>
    /// Builds one numbered parameter per status, so ("Received", "Queued") yields "IN ($s0, $s1)".
    /// Results come oldest-created first, so the order of dispatch and resume follows arrival.
    /// </summary>
    private IReadOnlyList<WorkAuditRecord> Where(string direction, params string[] statuses)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            var results = new List<WorkAuditRecord>();
            using var command = _connection.CreateCommand();
            var placeholders = string.Join(", ", statuses.Select((_, i) => $"$s{i}"));
            command.CommandText = $"SELECT {SelectColumns} FROM work_audit WHERE direction = $direction AND status IN ({placeholders}) ORDER BY created_utc_ms ASC";
            command.Parameters.AddWithValue("$direction", direction);
            for (var i = 0; i < statuses.Length; i++) command.Parameters.AddWithValue($"$s{i}", statuses[i]);
            using var reader = command.ExecuteReader();
            while (reader.Read()) results.Add(Read(reader));
            return results;
        }
    }

    public WorkAuditRecord? Get(string workId)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var command = _connection.CreateCommand();
            // work_id is the primary key, so at most one row matches.
            command.CommandText = $"SELECT {SelectColumns} FROM work_audit WHERE work_id = $id";
            command.Parameters.AddWithValue("$id", workId);
            using var reader = command.ExecuteReader();
            return reader.Read() ? Read(reader) : null;
        }
    }

    public WorkAuditRecord? GetByMessageId(string messageId, string? direction = null)
    {
        if (string.IsNullOrWhiteSpace(messageId)) return null;
        lock (_gate)
        {
            ThrowIfDisposed();
            using var command = _connection.CreateCommand();
            // message_id is not unique and the query has no ORDER BY, so if several rows share it
            // the row returned is not fixed. Passing a direction narrows the match.
            command.CommandText = direction is null
                ? $"SELECT {SelectColumns} FROM work_audit WHERE message_id = $id LIMIT 1"
                : $"SELECT {SelectColumns} FROM work_audit WHERE message_id = $id AND direction = $direction LIMIT 1";
            command.Parameters.AddWithValue("$id", messageId);
            if (direction is not null) command.Parameters.AddWithValue("$direction", direction);
            using var reader = command.ExecuteReader();
            return reader.Read() ? Read(reader) : null;
        }
    }

    /// <summary>
    /// On an existing work_id the row's descriptive fields, status and flags are overwritten. Its
    /// created time, start and completion times, lease, progress, note, artifacts, reply, error and
    /// owner process are kept. group_id keeps its old value when the new one is null.
    /// </summary>
    private void Upsert(WorkAuditRecord record)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var command = _connection.CreateCommand();
            command.CommandText = """
INSERT INTO work_audit (
    work_id, direction, status, peer_device_id, peer_display_name, title, goal, context,
    success_criteria_json, expected_artifacts_json, handoff_name, execution_mode, message_id, conversation_id,
    correlation_id, created_utc_ms, updated_utc_ms, started_utc_ms, completed_utc_ms,
    request_json, last_reply_text, last_error,
    lease_expires_utc_ms, progress_percent, last_note, artifacts_json, continue_with_local_agent, peer_lane_version, group_id,
    resume_after_restart, return_artifacts_to_requester)
VALUES (
    $workId, $direction, $status, $peerDeviceId, $peerDisplayName, $title, $goal, $context,
    $successCriteria, $expectedArtifacts, $handoffName, $executionMode, $messageId, $conversationId,
    $correlationId, $created, $updated, $started, $completed,
    $requestJson, $reply, $error,
    $lease, $progress, $note, $artifacts, $continue, $laneVersion, $groupId,
    $resumeAfterRestart, $returnArtifactsToRequester)
ON CONFLICT(work_id) DO UPDATE SET
    direction = excluded.direction,
    status = excluded.status,
    peer_device_id = excluded.peer_device_id,
    peer_display_name = excluded.peer_display_name,
    title = excluded.title,
    goal = excluded.goal,
    context = excluded.context,
    success_criteria_json = excluded.success_criteria_json,
    expected_artifacts_json = excluded.expected_artifacts_json,
    handoff_name = excluded.handoff_name,
    execution_mode = excluded.execution_mode,
    message_id = excluded.message_id,
    conversation_id = excluded.conversation_id,
    correlation_id = excluded.correlation_id,
    updated_utc_ms = excluded.updated_utc_ms,
    request_json = excluded.request_json,
    continue_with_local_agent = excluded.continue_with_local_agent,
    peer_lane_version = excluded.peer_lane_version,
    group_id = COALESCE(excluded.group_id, work_audit.group_id),
    resume_after_restart = excluded.resume_after_restart,
    return_artifacts_to_requester = excluded.return_artifacts_to_requester
""";
            AddRecordParameters(command, record);
            command.ExecuteNonQuery();
        }

        // Raised after every upsert, including one that leaves the status unchanged, and outside
        // the lock.
        Changed?.Invoke(record.WorkId); // upserts carry status changes -> push
    }

    /// <summary>
    /// List fields are stored as JSON text. Absent optional values become DBNull so the columns
    /// hold SQL NULL, and bool flags are written as 0 or 1.
    /// </summary>
    private static void AddRecordParameters(SqliteCommand cmd, WorkAuditRecord record)
    {
        cmd.Parameters.AddWithValue("$workId", record.WorkId);
        cmd.Parameters.AddWithValue("$direction", record.Direction);
        cmd.Parameters.AddWithValue("$status", record.Status);
        cmd.Parameters.AddWithValue("$peerDeviceId", record.PeerDeviceId);
        cmd.Parameters.AddWithValue("$peerDisplayName", record.PeerDisplayName);
        cmd.Parameters.AddWithValue("$title", record.Title);
        cmd.Parameters.AddWithValue("$goal", record.Goal);
        cmd.Parameters.AddWithValue("$context", (object?)record.Context ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$successCriteria", JsonSerializer.Serialize(record.SuccessCriteria, Json));
        cmd.Parameters.AddWithValue("$expectedArtifacts", JsonSerializer.Serialize(record.ExpectedArtifacts, Json));
        cmd.Parameters.AddWithValue("$handoffName", (object?)record.HandoffName ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$executionMode", (object?)record.ExecutionMode ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$messageId", record.MessageId);
        cmd.Parameters.AddWithValue("$conversationId", record.ConversationId);
        cmd.Parameters.AddWithValue("$correlationId", (object?)record.CorrelationId ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$created", record.CreatedUtcMs);
        cmd.Parameters.AddWithValue("$updated", record.UpdatedUtcMs);
        cmd.Parameters.AddWithValue("$started", (object?)record.StartedUtcMs ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$completed", (object?)record.CompletedUtcMs ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$requestJson", record.RequestJson);
        cmd.Parameters.AddWithValue("$reply", (object?)record.LastReplyText ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$error", (object?)record.LastError ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$lease", (object?)record.LeaseExpiresUtcMs ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$progress", (object?)record.ProgressPercent ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$note", (object?)record.LastNote ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$artifacts", JsonSerializer.Serialize(record.Artifacts, Json));
        cmd.Parameters.AddWithValue("$continue", record.ContinueWithLocalAgent ? 1 : 0);
        cmd.Parameters.AddWithValue("$laneVersion", record.PeerLaneVersion);
        cmd.Parameters.AddWithValue("$groupId", (object?)record.GroupId ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$resumeAfterRestart", record.ResumeAfterRestart ? 1 : 0);
        cmd.Parameters.AddWithValue("$returnArtifactsToRequester", record.ReturnArtifactsToRequester ? 1 : 0);
    }

    /// <summary>
    /// Ordinals 0 to 31 follow the SelectColumns order. Columns added by EnsureColumn are read as
    /// NULL-tolerant, with defaults of empty, 0 or false.
    /// </summary>
    private static WorkAuditRecord Read(SqliteDataReader r) =>
        new()
        {
            WorkId = r.GetString(0),
            Direction = r.GetString(1),
            Status = r.GetString(2),
            PeerDeviceId = r.GetString(3),
            PeerDisplayName = r.GetString(4),
            Title = r.GetString(5),
            Goal = r.GetString(6),
            Context = r.IsDBNull(7) ? null : r.GetString(7),
            SuccessCriteria = ReadList(r.GetString(8)),
            ExpectedArtifacts = ReadList(r.GetString(9)),
            HandoffName = r.IsDBNull(10) ? null : r.GetString(10),
            ExecutionMode = r.IsDBNull(11) ? null : r.GetString(11),
            MessageId = r.GetString(12),
            ConversationId = r.GetString(13),
            CorrelationId = r.IsDBNull(14) ? null : r.GetString(14),
            CreatedUtcMs = r.GetInt64(15),
            UpdatedUtcMs = r.GetInt64(16),
            StartedUtcMs = r.IsDBNull(17) ? null : r.GetInt64(17),
            CompletedUtcMs = r.IsDBNull(18) ? null : r.GetInt64(18),
            RequestJson = r.GetString(19),
            LastReplyText = r.IsDBNull(20) ? null : r.GetString(20),
            LastError = r.IsDBNull(21) ? null : r.GetString(21),
            LeaseExpiresUtcMs = r.IsDBNull(22) ? null : r.GetInt64(22),
            ProgressPercent = r.IsDBNull(23) ? null : r.GetInt32(23),
            LastNote = r.IsDBNull(24) ? null : r.GetString(24),
            Artifacts = r.IsDBNull(25) ? [] : ReadList(r.GetString(25)),
            ContinueWithLocalAgent = !r.IsDBNull(26) && r.GetInt64(26) != 0,
            PeerLaneVersion = r.IsDBNull(27) ? 0 : r.GetInt32(27),
            OwnerProcessId = r.IsDBNull(28) ? null : r.GetInt32(28),
            GroupId = r.IsDBNull(29) ? null : r.GetString(29),
            ResumeAfterRestart = !r.IsDBNull(30) && r.GetInt64(30) != 0,
            ReturnArtifactsToRequester = !r.IsDBNull(31) && r.GetInt64(31) != 0
        };

    /// <summary>
    /// Malformed JSON, or the literal null, yields an empty list rather than an exception, so one
    /// bad cell cannot break a whole query.
    /// </summary>
    private static IReadOnlyList<string> ReadList(string json)
    {
        try { return JsonSerializer.Deserialize<List<string>>(json, Json) ?? []; }
        catch (JsonException) { return Array.Empty<string>(); }
    }

    /// <summary>
    /// Leading whitespace is trimmed and matching ignores case. Examples: "  [agent reviewer]
    /// crashed" and "Build blocked: missing SDK" both count as failures, while "All tests pass" and
    /// blank text do not.
    /// </summary>
    internal static bool LooksLikeAgentFailure(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;
        var trimmed = text.TrimStart();
        return trimmed.StartsWith("[agent ", StringComparison.OrdinalIgnoreCase)
            || trimmed.Contains("blocked:", StringComparison.OrdinalIgnoreCase)
            || trimmed.StartsWith("blocked", StringComparison.OrdinalIgnoreCase)
            || trimmed.Contains("unable to start:", StringComparison.OrdinalIgnoreCase)
            || trimmed.Contains("command host is unavailable", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Every public query and update checks this while holding _gate, so calls made after Dispose
    /// throw ObjectDisposedException.
    /// </summary>
    private void ThrowIfDisposed() => ObjectDisposedException.ThrowIf(_disposed, this);

    /// <summary>
    /// Disposing twice is harmless. Taking the lock means Dispose waits for any call already
    /// holding _gate to finish before closing the connection.
    /// </summary>
    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            _connection.Dispose();
        }
    }
}
