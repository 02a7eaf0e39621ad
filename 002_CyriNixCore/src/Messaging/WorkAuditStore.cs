/*
 * Keeps one SQLite table of work records, one row per work id, shared by outbound requests sent to
 * peers, inbound requests received from them, and local jobs. The Record methods insert a row
 * through Insert, which never overwrites an existing id. Every later change goes through
 * ApplyStatus, which reads the current row and drops echoes, late peer reports and updates to
 * finished work before it writes one UPDATE and raises Changed. Queries build records through the
 * shared SelectColumns list and Read, whose ordinals must stay in step. One lock serializes all
 * use of the connection, and Dispose closes it for every later call.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using CyriNix.Core.Pairing;

namespace CyriNix.Core.Messaging;

/// <summary>Durable lifecycle ledger for agent-to-agent work (SQLite, WAL mode).</summary>
public sealed class WorkAuditStore : IDisposable
{
    /// <summary>
    /// Column order here is the ordinal contract for Read, so inserting or moving a name shifts
    /// every later index there. last_peer_report_ms is left out, so records never carry it and only
    /// LastPeerReportMs reads it.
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
    /// Web defaults give camelCase names and case-insensitive reading. The same options write list
    /// columns and request JSON and read them back in ReadList, so changing them changes the stored
    /// text.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    /// <summary>How long a launched inbound handoff that may resume after a restart still
    /// counts as in flight.</summary>
    internal static readonly TimeSpan RestartSafeJobWindow = TimeSpan.FromHours(2);
    /// <summary>How long a received or queued inbound row still counts as in flight.</summary>
    internal static readonly TimeSpan QueuedWorkWindow = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Matches text that begins with blocked and is followed either by a colon or dash, or by
    /// whitespace and one of on, by, until, because or waiting as a whole word. So "Blocked: no
    /// token" and "blocked until tomorrow" match, while "blockedness" and "not blocked" do not.
    /// </summary>
    private static readonly Regex BlockedOutcome = new(@"\Ablocked(\s*[:\-–—]|\s+(on|by|until|because|waiting)\b)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// One connection lasts for the store's lifetime, and every command on it runs inside _gate
    /// because a single SqliteConnection must not be used from two threads at once.
    /// </summary>
    private readonly SqliteConnection _connection;
    private readonly object _gate = new();
    /// <summary>
    /// Dispose sets this once under _gate, and ThrowIfDisposed checks it inside the same lock
    /// before any command runs.
    /// </summary>
    private bool _disposed;

    /// <summary>Raised with the work id after a record is inserted or its status is updated.</summary>
    public event Action<string>? Changed;

    /// <summary>
    /// Opens or creates the database file and brings its schema up to date before returning, so no
    /// other method ever sees a table without the added columns.
    /// </summary>
    public WorkAuditStore(string dbPath)
    {
        var dir = Path.GetDirectoryName(dbPath);
        // A bare file name has no directory part, so creation is skipped and the file is resolved
        // against the working directory.
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = dbPath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Shared,
        };
        _connection = new SqliteConnection(builder.ToString());
        _connection.Open();
        using (var pragma = _connection.CreateCommand())
        {
            // WAL lets readers on other connections proceed while this one writes. With
            // synchronous=NORMAL, a commit may be lost on power failure, but the file stays
            // consistent.
            pragma.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;";
            pragma.ExecuteNonQuery();
        }
        EnsureSchema();
    }

    /// <summary>
    /// Creates the base table shape, then adds each further column only if it is absent. An
    /// existing file is upgraded in place, and a new file ends up with the same columns.
    /// </summary>
    private void EnsureSchema()
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = """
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
        cmd.ExecuteNonQuery();
        // execution_mode is already in the CREATE statement, so this adds it only to a table that
        // lacks it and is a no-op otherwise.
        EnsureColumn("work_audit", "execution_mode", "TEXT NULL");
        EnsureColumn("work_audit", "lease_expires_utc_ms", "INTEGER NULL");
        EnsureColumn("work_audit", "progress_percent", "INTEGER NULL");
        EnsureColumn("work_audit", "last_note", "TEXT NULL");
        EnsureColumn("work_audit", "artifacts_json", "TEXT NULL");
        // A NOT NULL column needs a DEFAULT so that ALTER TABLE can fill rows that already exist.
        // Read treats the stored 0 as false.
        EnsureColumn("work_audit", "continue_with_local_agent", "INTEGER NOT NULL DEFAULT 0");
        EnsureColumn("work_audit", "peer_lane_version", "INTEGER NOT NULL DEFAULT 0");
        EnsureColumn("work_audit", "owner_process_id", "INTEGER NULL");
        EnsureColumn("work_audit", "group_id", "TEXT NULL");
        EnsureColumn("work_audit", "resume_after_restart", "INTEGER NOT NULL DEFAULT 0");
        EnsureColumn("work_audit", "return_artifacts_to_requester", "INTEGER NOT NULL DEFAULT 0");
        EnsureColumn("work_audit", "last_peer_report_ms", "INTEGER NULL");
        using var idx = _connection.CreateCommand();
        // This index must be created after group_id has been ensured, because on a table lacking
        // that column the statement would fail.
        idx.CommandText = "CREATE INDEX IF NOT EXISTS ix_work_audit_group ON work_audit(group_id)";
        idx.ExecuteNonQuery();
    }

    /// <summary>
    /// Scans the table's column list and returns on a case-insensitive name match, otherwise it
    /// alters the table. Table, column and definition are spliced into SQL text, so they come only
    /// from the constant arguments in EnsureSchema.
    /// </summary>
    private void EnsureColumn(string table, string column, string definition)
    {
        using var check = _connection.CreateCommand();
        check.CommandText = $"PRAGMA table_info({table})";
        using (var reader = check.ExecuteReader())
        {
            while (reader.Read())
            {
                if (string.Equals(reader.GetString(1), column, StringComparison.OrdinalIgnoreCase))
                    return;
            }
        }
        using var alter = _connection.CreateCommand();
        alter.CommandText = $"ALTER TABLE {table} ADD COLUMN {column} {definition}";
        alter.ExecuteNonQuery();
    }

    /// <summary>
    /// Logs work this device sends to a peer, starting at Assigned. It returns Insert's outcome:
    /// Recorded for a new id, Duplicate when the same id, direction and peer are still open,
    /// and Conflict otherwise.
    /// </summary>
    public WorkRecordOutcome RecordOutboundWork(PairedPeer peer, SwarmWorkRequestBody request, SwarmWorkHandle handle, bool continueWithLocalAgent = false)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // CreatedUtcMs keeps the requester's timestamp when it is positive, so ByGroup and Where
        // order rows by request time rather than insert time. A CreatedAtMs of 0 or less falls
        // back to now. RequestJson stores the redacted form of the request.
        return Insert(new WorkAuditRecord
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
            ReturnArtifactsToRequester = request.ReturnArtifactsToRequester,
        });
    }

    /// <summary>Every work record (inbound, outbound or local) in one group, oldest first.</summary>
    public IReadOnlyList<WorkAuditRecord> ByGroup(string groupId)
    {
        var rows = new List<WorkAuditRecord>();
        // A blank group id returns the empty list without touching the connection, so this path
        // does not throw even after Dispose.
        if (string.IsNullOrWhiteSpace(groupId)) return rows;
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            // Rows that share a created_utc_ms value come back in no fixed order relative to each
            // other.
            cmd.CommandText = "SELECT " + SelectColumns + " FROM work_audit WHERE group_id = $group ORDER BY created_utc_ms ASC";
            cmd.Parameters.AddWithValue("$group", groupId);
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) rows.Add(Read(reader));
            return rows;
        }
    }

    /// <summary>
    /// Logs work a peer sent to this device, with the status the caller chooses. The message's
    /// correlation id and lane version are kept, while group id and continue-with-local-agent stay
    /// unset.
    /// </summary>
    public WorkRecordOutcome RecordInboundWork(PairedPeer peer, InboundAgentMessage message, SwarmWorkRequestBody request, string status)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        return Insert(new WorkAuditRecord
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
            ReturnArtifactsToRequester = request.ReturnArtifactsToRequester,
        });
    }

    /// <summary>
    /// Logs work run on this device itself, starting at Queued. The peer columns hold this device's
    /// own id and name so the row fits the same schema.
    /// </summary>
    public WorkRecordOutcome RecordLocalWork(string deviceId, string displayName, SwarmWorkRequestBody request, SwarmWorkHandle handle)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        return Insert(new WorkAuditRecord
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
            GroupId = request.GroupId,
            ResumeAfterRestart = request.ResumeAfterRestart,
            ReturnArtifactsToRequester = request.ReturnArtifactsToRequester,
        });
    }

    /// <summary>
    /// Single path for every status change after insert. It returns true only when a row was
    /// updated, and only then raises Changed. Unless force is set, it refuses terminal rows, phase
    /// echoes and out-of-order peer reports. Null optional arguments keep the stored values, so a
    /// heartbeat carrying only a lease leaves note, progress and reply as they were.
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
        if (string.IsNullOrWhiteSpace(workId)) return false;
        // A report time of zero or less is treated as absent, so it never enters the ordering
        // check or the stored maximum.
        if (peerReportedAtMs is <= 0) peerReportedAtMs = null;
        bool affected;
        lock (_gate)
        {
            ThrowIfDisposed();
            // Get takes _gate again on this thread. Monitor locks are re-entrant, so the read and
            // the later UPDATE stay one step that other threads cannot interleave.
            var current = Get(workId);
            if (current is null) return false;
            // Once a row is terminal it changes only with force. MarkCanceled passes this false
            // through to report work that has already finished.
            if (!force && current.IsTerminal) return false;
            // An echo of an earlier phase arriving after the work has already moved past it
            // (e.g. a late "Received" ack after "Running").
            if (!force
                && status is "Received" or "Queued" or "Assigned"
                && current.Status is "Running" or "Launched" or "Blocked" or "Stale")
                return false;
            // A peer report older than one already applied must not overwrite newer state;
            // terminal statuses still land.
            if (!force && peerReportedAtMs is { } reported
                && !WorkAuditStatuses.IsTerminal(status)
                && LastPeerReportMs(workId) is { } last
                && reported < last)
                return false;
            // Artifacts accumulate: the recorded set is the union of earlier and new ones.
            var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var terminal = WorkAuditStatuses.IsTerminal(status);
            // These three statuses count as started. started_utc_ms is set on the first of them,
            // and the COALESCE in the update keeps it from moving afterwards.
            var markRunning = status is "Running" or "Launched" or "Blocked";
            // A visible session that is launched or blocked and does not resume after a restart is
            // no longer tracked by lease or owner process. Both are cleared below, and no new
            // lease is granted.
            var visibleSessionHandedOff = status is "Launched" or "Blocked"
                && string.Equals(current.ExecutionMode, "visible", StringComparison.OrdinalIgnoreCase)
                && !current.ResumeAfterRestart;
            // A null leaseSeconds compares false, so no lease is computed and the SQL keeps the
            // stored expiry. For example, leaseSeconds 30 at now 1,000,000 ms gives an expiry of
            // 1,030,000.
            var renewLease = leaseSeconds > 0 && !terminal && !visibleSessionHandedOff;
            // Blank entries are dropped and exact duplicates removed, keeping first-seen order.
            // The whole list is rewritten on every call, so null artifacts rewrite the stored set
            // unchanged.
            var merged = current.Artifacts
                .Concat(artifacts ?? Array.Empty<string>())
                .Where(a => !string.IsNullOrWhiteSpace(a))
                .Distinct(StringComparer.Ordinal)
                .ToList();
            using var cmd = _connection.CreateCommand();
            // COALESCE keeps the first start and completion times. Lease and owner are nulled for
            // terminal rows or handed-off visible sessions. last_peer_report_ms only rises, so a
            // terminal report at 4000 arriving after one at 5000 still lands but leaves 5000
            // stored.
            cmd.CommandText = """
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
            cmd.Parameters.AddWithValue("$workId", workId);
            cmd.Parameters.AddWithValue("$reportedAt", (object?)peerReportedAtMs ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$owner", (object?)ownerProcessId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$clearOwner", clearOwnerProcess ? 1 : 0);
            cmd.Parameters.AddWithValue("$status", status);
            cmd.Parameters.AddWithValue("$updated", nowMs);
            cmd.Parameters.AddWithValue("$started", markRunning ? nowMs : DBNull.Value);
            cmd.Parameters.AddWithValue("$terminal", terminal ? 1 : 0);
            cmd.Parameters.AddWithValue("$visibleSessionHandedOff", visibleSessionHandedOff ? 1 : 0);
            // Seconds are widened to long before multiplying, so a large lease cannot overflow int
            // arithmetic.
            cmd.Parameters.AddWithValue("$lease", renewLease ? nowMs + (leaseSeconds!.Value * 1000L) : DBNull.Value);
            cmd.Parameters.AddWithValue("$progress", (object?)progressPercent ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$note", (object?)note ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$artifacts", JsonSerializer.Serialize(merged, Json));
            cmd.Parameters.AddWithValue("$reply", (object?)resultText ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$error", (object?)error ?? DBNull.Value);
            affected = cmd.ExecuteNonQuery() > 0;
        }
        // The result is taken under the lock, but the event fires after release so handlers do not
        // hold up other callers.
        if (affected) Changed?.Invoke(workId);
        return affected;
    }

    /// <summary>
    /// Reads the one column that records and Read do not carry. An unknown id or a NULL value both
    /// give null, which skips the ordering check. The caller must already hold _gate.
    /// </summary>
    private long? LastPeerReportMs(string workId)
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = "SELECT last_peer_report_ms FROM work_audit WHERE work_id = $id";
        cmd.Parameters.AddWithValue("$id", workId);
        return cmd.ExecuteScalar() is long value ? value : null;
    }

    /// <summary>
    /// Record the peer's observed execution mode without changing its lifecycle status.
    /// The default mode is ignored and terminal work is left untouched.
    /// </summary>
    public void RecordExecutionMode(string workId, string executionMode)
    {
        // Normalization runs before the check, so any spelling that normalizes to default is
        // ignored.
        var normalized = AgentExecutionModes.Normalize(executionMode);
        if (string.IsNullOrWhiteSpace(workId) || normalized == "default") return;
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            // Unlike ApplyStatus, this neither bumps updated_utc_ms nor raises Changed, and an
            // unknown work id silently updates nothing. Only these three names are excluded, so a
            // Stale row still takes the new mode.
            cmd.CommandText = """
                UPDATE work_audit SET execution_mode = $mode
                WHERE work_id = $workId AND status NOT IN ($completed, $failed, $canceled)
                """;
            cmd.Parameters.AddWithValue("$mode", normalized);
            cmd.Parameters.AddWithValue("$workId", workId);
            cmd.Parameters.AddWithValue("$completed", "Completed");
            cmd.Parameters.AddWithValue("$failed", "Failed");
            cmd.Parameters.AddWithValue("$canceled", "Canceled");
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Start time, owner and lease are handled by ApplyStatus. Without leaseSeconds, the existing
    /// expiry stays.
    /// </summary>
    public void MarkRunning(string workId, int? leaseSeconds = null, int? ownerProcessId = null)
        => ApplyStatus(workId, "Running", leaseSeconds: leaseSeconds, ownerProcessId: ownerProcessId);

    public void MarkCompleted(string workId, string reply)
    {
        // The reply text decides the outcome. A reply such as "Blocked: missing key" becomes
        // Failed with the reply copied into last_error, and any other reply becomes Completed with
        // no error.
        var terminal = LooksLikeAgentFailure(reply) ? "Failed" : "Completed";
        ApplyStatus(workId, terminal, resultText: reply, error: terminal == "Failed" ? reply : null);
    }

    public void MarkRunningForMessage(string messageId)
    {
        // Only outbound rows match. A request still in one of its opening phases moves to Running,
        // while later phases are left alone, so a late delivery signal cannot pull Blocked or
        // Stale work back to Running.
        var record = GetByMessageId(messageId, "Outbound");
        if (record is null) return;
        if (record.Status is "Assigned" or "Received" or "Queued")
            ApplyStatus(record.WorkId, "Running");
    }

    /// <summary>
    /// The ApplyStatus result, false for missing or terminal rows, is discarded here.
    /// </summary>
    public void MarkFailed(string workId, string error)
        => ApplyStatus(workId, "Failed", error: error);

    /// <returns>False when the row is missing or already terminal.</returns>
    public bool MarkCanceled(string workId, string reason)
        => ApplyStatus(workId, "Canceled", error: reason);

    public void RecordReplyForCorrelation(string correlationId, string reply)
    {
        if (string.IsNullOrWhiteSpace(correlationId)) return;
        // A reply's correlation id is matched against the message id of the outbound request that
        // started the work, so replies to unknown or inbound messages are ignored.
        var record = GetByMessageId(correlationId, "Outbound");
        if (record is null) return;
        // Uses the same failure heuristic as MarkCompleted, so a blocked or agent-error reply
        // closes the work as Failed.
        var terminal = LooksLikeAgentFailure(reply) ? "Failed" : "Completed";
        ApplyStatus(record.WorkId, terminal, resultText: reply, error: terminal == "Failed" ? reply : null);
    }

    /// <summary>
    /// Outbound work whose lease ran out without a terminal result: the executor died mid-run
    /// (crash, network loss). With leases, "still working" has to mean "still refreshing",
    /// so the silence is recorded as staleness instead of lingering as Running forever.
    /// </summary>
    public IReadOnlyList<WorkAuditRecord> ExpireLeases(long nowUtcMs)
    {
        var stale = new List<WorkAuditRecord>();
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            // Only outbound Running rows with an expiry in the past qualify. Launched or Blocked
            // rows, and rows that never got a lease, are never expired here.
            cmd.CommandText = "SELECT " + SelectColumns + " FROM work_audit"
                + " WHERE direction = $direction AND status = $running"
                + "   AND lease_expires_utc_ms IS NOT NULL AND lease_expires_utc_ms < $now";
            cmd.Parameters.AddWithValue("$direction", "Outbound");
            cmd.Parameters.AddWithValue("$running", "Running");
            cmd.Parameters.AddWithValue("$now", nowUtcMs);
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) stale.Add(Read(reader));
        }
        // Updates run after the read lock is released, each through ApplyStatus, which re-reads
        // the row. A row that reached a terminal status in between is left as it is.
        foreach (var record in stale)
        {
            // For example, now 100,000 ms and a lease of 40,000 ms gives 60 s overdue. Math.Max
            // keeps a backwards clock step from printing a negative value.
            var overdue = TimeSpan.FromMilliseconds(Math.Max(0, nowUtcMs - (record.LeaseExpiresUtcMs ?? nowUtcMs)));
            ApplyStatus(record.WorkId, "Stale",
                note: $"No heartbeat from {record.PeerDisplayName} since the lease expired {overdue.TotalSeconds:F0}s ago. The worker may have died or lost the network; re-assign or cancel.");
        }
        // The returned records are the snapshots read before the update, so they still show
        // Running.
        return stale;
    }

    public IReadOnlyList<WorkAuditRecord> List(int limit = 200)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            var rows = new List<WorkAuditRecord>();
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "SELECT " + SelectColumns + " FROM work_audit ORDER BY updated_utc_ms DESC LIMIT $limit";
            // Clamps the request to between 1 and 1000 rows, so 0 gives 1 row and 5000 gives 1000.
            cmd.Parameters.AddWithValue("$limit", Math.Clamp(limit, 1, 1000));
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) rows.Add(Read(reader));
            return rows;
        }
    }

    public IReadOnlyList<WorkAuditRecord> Active()
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            var rows = new List<WorkAuditRecord>();
            using var cmd = _connection.CreateCommand();
            // Stale stays in this set, so expired work remains listed as active until another
            // status replaces it.
            cmd.CommandText = "SELECT " + SelectColumns + " FROM work_audit"
                + " WHERE status IN ('Assigned', 'Received', 'Queued', 'Running', 'Launched', 'Blocked', 'Stale')"
                + " ORDER BY updated_utc_ms DESC";
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) rows.Add(Read(reader));
            return rows;
        }
    }

    /// <summary>
    /// True when any inbound work on this host still counts as in flight
    /// (see <see cref="IsInFlight"/>).
    /// </summary>
    public bool HasInboundInFlight()
    {
        // Blocked and Stale rows are not fetched, so they never make this true.
        var inbound = Where("Inbound", "Running", "Launched", "Received", "Queued");
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // One clock reading judges every row at the same instant. For example, a Queued row
        // updated 11 minutes ago falls outside the 10-minute window, and a Running row owned by
        // another process counts only while its lease lies in the future.
        return inbound.Any(record => IsInFlight(record, Environment.ProcessId, now));
    }

    /// <summary>
    /// In-flight test for one inbound record. Device-mode work never counts. Extracted from
    /// <see cref="HasInboundInFlight"/> so the staleness rules are unit-testable.
    /// </summary>
    internal static bool IsInFlight(WorkAuditRecord record, int currentProcessId, long nowUtcMs) =>
        !string.Equals(record.ExecutionMode, "device", StringComparison.OrdinalIgnoreCase)
        &&
        record.Status switch
        {
            "Running" => record.OwnerProcessId == currentProcessId
                || (record.LeaseExpiresUtcMs is { } lease && lease > nowUtcMs),
            // A launched handoff counts only when it may resume after a restart and is recent.
            "Launched" => record.ResumeAfterRestart && (nowUtcMs - record.UpdatedUtcMs) < RestartSafeJobWindow.TotalMilliseconds,
            // A row that has not progressed within the queued window no longer counts as busy.
            "Received" or "Queued" =>
                (nowUtcMs - record.UpdatedUtcMs) < QueuedWorkWindow.TotalMilliseconds,
            _ => false,
        };

    /// <summary>Inbound work that was received or queued but not yet dispatched, oldest first.</summary>
    public IReadOnlyList<WorkAuditRecord> InboundAwaitingDispatch() =>
        Where("Inbound", "Received", "Queued");

    /// <summary>Inbound work still marked <c>Running</c>, oldest first.</summary>
    public IReadOnlyList<WorkAuditRecord> InboundRunning() => Where("Inbound", "Running");

    /// <summary>Local work still marked <c>Running</c>, oldest first.</summary>
    public IReadOnlyList<WorkAuditRecord> LocalRunning() => Where("Local", "Running");

    /// <summary>Launched inbound handoffs that opted into resuming after a restart.</summary>
    public IReadOnlyList<WorkAuditRecord> InboundRestartableLaunched() =>
        Where("Inbound", "Launched").Where(r => r.ResumeAfterRestart).ToArray();

    /// <summary>
    /// Shared filter for the direction-and-status helpers. Each status becomes its own parameter
    /// ($s0, $s1 and so on), so status values are never spliced into the SQL. Rows come back oldest
    /// created first.
    /// </summary>
    private IReadOnlyList<WorkAuditRecord> Where(string direction, params string[] statuses)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            var rows = new List<WorkAuditRecord>();
            using var cmd = _connection.CreateCommand();
            var placeholders = string.Join(", ", statuses.Select((_, i) => $"$s{i}"));
            cmd.CommandText = $"SELECT {SelectColumns} FROM work_audit WHERE direction = $direction AND status IN ({placeholders}) ORDER BY created_utc_ms ASC";
            cmd.Parameters.AddWithValue("$direction", direction);
            for (var i = 0; i < statuses.Length; i++) cmd.Parameters.AddWithValue($"$s{i}", statuses[i]);
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) rows.Add(Read(reader));
            return rows;
        }
    }

    /// <summary>
    /// Looks up by primary key and returns null for an unknown id. ApplyStatus and Insert call this
    /// while already inside _gate.
    /// </summary>
    public WorkAuditRecord? Get(string workId)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "SELECT " + SelectColumns + " FROM work_audit WHERE work_id = $id";
            cmd.Parameters.AddWithValue("$id", workId);
            using var reader = cmd.ExecuteReader();
            return reader.Read() ? Read(reader) : null;
        }
    }

    public WorkAuditRecord? GetByMessageId(string messageId, string? direction = null)
    {
        // A blank message id returns null before the lock is taken.
        if (string.IsNullOrWhiteSpace(messageId)) return null;
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            // If several rows share the message id, LIMIT 1 without ORDER BY returns whichever row
            // SQLite reads first.
            cmd.CommandText = direction is null
                ? "SELECT " + SelectColumns + " FROM work_audit WHERE message_id = $id LIMIT 1"
                : "SELECT " + SelectColumns + " FROM work_audit WHERE message_id = $id AND direction = $direction LIMIT 1";
            cmd.Parameters.AddWithValue("$id", messageId);
            if (direction is not null) cmd.Parameters.AddWithValue("$direction", direction);
            using var reader = cmd.ExecuteReader();
            return reader.Read() ? Read(reader) : null;
        }
    }

    /// <summary>
    /// The single insert path. A duplicate work id never overwrites the stored row. Instead, the
    /// existing row is compared to tell a repeated delivery of the same open work, with the same
    /// direction and peer device, from a clash with finished or foreign work. owner_process_id and
    /// last_peer_report_ms are not inserted, so new rows start with them NULL.
    /// </summary>
    private WorkRecordOutcome Insert(WorkAuditRecord record)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = """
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
                ON CONFLICT(work_id) DO NOTHING
                """;
            AddRecordParameters(cmd, record);
            // Zero affected rows means ON CONFLICT skipped the insert, and Changed is not raised
            // on that path.
            if (cmd.ExecuteNonQuery() == 0)
            {
                var existing = Get(record.WorkId);
                return existing is not null
                    && !existing.IsTerminal
                    && existing.Direction == record.Direction
                    && string.Equals(existing.PeerDeviceId, record.PeerDeviceId, StringComparison.Ordinal)
                    ? WorkRecordOutcome.Duplicate
                    : WorkRecordOutcome.Conflict;
            }
        }
        // Raised outside the lock, and only for a row that was actually inserted.
        Changed?.Invoke(record.WorkId);
        return WorkRecordOutcome.Recorded;
    }

    /// <summary>
    /// Parameter names must match the VALUES list in Insert. Nullable fields map to DBNull so
    /// SQLite stores NULL, and booleans become 0 or 1.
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
        // List fields are stored as JSON text and turned back into lists by ReadList.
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
    /// Ordinals follow SelectColumns. Columns added by EnsureColumn are read behind null guards,
    /// and a flag is true for any nonzero integer.
    /// </summary>
    private static WorkAuditRecord Read(SqliteDataReader r) => new()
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
        Artifacts = r.IsDBNull(25) ? Array.Empty<string>() : ReadList(r.GetString(25)),
        ContinueWithLocalAgent = !r.IsDBNull(26) && r.GetInt64(26) != 0,
        PeerLaneVersion = r.IsDBNull(27) ? 0 : r.GetInt32(27),
        OwnerProcessId = r.IsDBNull(28) ? null : r.GetInt32(28),
        GroupId = r.IsDBNull(29) ? null : r.GetString(29),
        ResumeAfterRestart = !r.IsDBNull(30) && r.GetInt64(30) != 0,
        ReturnArtifactsToRequester = !r.IsDBNull(31) && r.GetInt64(31) != 0,
    };

    private static IReadOnlyList<string> ReadList(string json)
    {
        // Malformed JSON yields an empty list instead of an exception, so one damaged value does
        // not break a whole query. A JSON null also yields an empty list.
        try { return JsonSerializer.Deserialize<List<string>>(json, Json) ?? new List<string>(); }
        catch (JsonException) { return Array.Empty<string>(); }
    }

    /// <summary>
    /// Leading whitespace is ignored before checking. A reply counts as failure if it begins with
    /// "[agent ", matches BlockedOutcome, begins with "unable to start:", or contains "command host
    /// is unavailable" anywhere, all case-insensitively. Null or blank replies never count as
    /// failures.
    /// </summary>
    internal static bool LooksLikeAgentFailure(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;
        var trimmed = text.TrimStart();
        return trimmed.StartsWith("[agent ", StringComparison.OrdinalIgnoreCase)
            || BlockedOutcome.IsMatch(trimmed)
            || trimmed.StartsWith("unable to start:", StringComparison.OrdinalIgnoreCase)
            || trimmed.Contains("command host is unavailable", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Every public query and write calls this inside _gate, so a call after Dispose throws
    /// ObjectDisposedException instead of using a closed connection.
    /// </summary>
    private void ThrowIfDisposed() => ObjectDisposedException.ThrowIf(_disposed, this);

    public void Dispose()
    {
        // Taking _gate waits for any running command to finish before the connection closes. A
        // second call returns without effect.
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            _connection.Dispose();
        }
    }
}
