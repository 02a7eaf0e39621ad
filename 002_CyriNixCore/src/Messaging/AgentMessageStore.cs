/*
 * Keeps a device's outgoing and incoming agent messages in SQLite so a sending loop and a polling
 * agent can work from the same rows across restarts. Outgoing rows are inserted as pending by
 * EnqueueOutbound and returned by DueOutbound once next_attempt_ms has passed. MarkAttemptFailed
 * reschedules a row, one of the other Mark methods settles it, and Prune later deletes settled
 * rows older than a retention window. Incoming rows enter through TryAddInbound, whose primary-key
 * insert doubles as duplicate detection, and leave the unread set through DrainInbox or
 * HideInbound. The constructor opens the single connection and creates the schema, and Dispose
 * closes that connection.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Durable store backing the federated agent mailbox. It has two halves:
///
/// 1. <b>Outbox</b> (<c>agent_outbox</c>) — messages this device wants to
///    deliver to peers. Every enqueue is persisted here first, so queued
///    sends survive a crash or restart. A message stays <c>pending</c> until
///    some peer confirms it (<c>delivered</c>), or a peer is observed
///    receiving it without confirming (<c>sent</c>), or it exhausts its retry
///    budget (<c>failed</c>).
///
/// 2. <b>Inbox</b> (<c>agent_inbox</c>) — messages received from peers that
///    have not yet been read by their recipient agent through
///    <c>cyrinix_agent_poll</c>.
///
/// All access goes through one <see cref="SqliteConnection"/>; WAL
/// journaling keeps readers responsive while a writer holds the lock. All
/// public operations hold <c>_writeLock</c> for their whole duration — every
/// table here is small and every query is indexed, so non-blocking reads are
/// not worth a connection pool.
/// </summary>
public sealed class AgentMessageStore : IDisposable
{
    /// <summary>
    /// These strings are what the state column holds. Only pending rows are returned by DueOutbound
    /// and PendingOutbound or updated by MarkAttemptFailed; Prune may delete rows in any of the
    /// other three states.
    /// </summary>
    public const string StatePending = "pending";
    public const string StateDelivered = "delivered";

    /// <summary>A peer observed this message on the wire but never confirmed
    /// it. Exactly-once delivery to a busy Claude session is impossible in
    /// general, so the store deliberately prefers "sent" over retrying
    /// forever when a peer goes silent after pulling a message.</summary>
    public const string StateSentUnconfirmed = "sent";
    public const string StateFailed = "failed";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly SqliteConnection _connection;
    private readonly object _writeLock = new();
    private bool _disposed;

    /// <summary>
    /// Opens the connection and creates any missing tables, so the store can be used as soon as
    /// construction returns.
    /// </summary>
    public AgentMessageStore(string dbPath)
    {
        // Only the exact, case-sensitive string ":memory:" selects in-memory mode; any other value
        // is treated as a file path.
        var inMemory = string.Equals(dbPath, ":memory:", StringComparison.Ordinal);

        if (!inMemory)
        {
            // For a bare file name such as "agents.db", GetDirectoryName returns an empty string
            // and no directory is created; CreateDirectory does nothing when the directory already
            // exists.
            var dir = Path.GetDirectoryName(dbPath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        // ReadWriteCreate creates the database file on first use instead of failing when it is
        // missing.
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = dbPath,
            Mode = inMemory ? SqliteOpenMode.Memory : SqliteOpenMode.ReadWriteCreate,
            Cache = inMemory ? SqliteCacheMode.Shared : SqliteCacheMode.Private,
        };
        _connection = new SqliteConnection(builder.ToString());
        _connection.Open();

        // WAL only on a real file: an in-memory database has no WAL to switch to.
        if (!inMemory)
        {
            using var pragma = _connection.CreateCommand();
            // With WAL, synchronous=NORMAL skips the sync on each commit, so a power loss can drop
            // the most recent commits without corrupting the file.
            pragma.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;";
            pragma.ExecuteNonQuery();
        }

        // Every statement uses IF NOT EXISTS, so reopening an existing file keeps its rows and
        // adds nothing twice.
        EnsureSchema();
    }

    /// <summary>
    /// Opens a store with no backing file, so its rows are not written to disk.
    /// </summary>
    public static AgentMessageStore InMemory() => new(":memory:");

    private void EnsureSchema()
    {
        using var cmd = _connection.CreateCommand();
        // ix_agent_outbox_due covers DueOutbound's state and next_attempt_ms filter. In
        // agent_inbox, drained is 0 while a message is unread and 1 once it has been drained or
        // hidden.
        cmd.CommandText = """

            CREATE TABLE IF NOT EXISTS agent_outbox (
                message_id        TEXT PRIMARY KEY NOT NULL,
                peer_device_id    TEXT NOT NULL,
                body_json         TEXT NOT NULL,
                kind              TEXT NOT NULL,
                conversation_id   TEXT NOT NULL,
                correlation_id    TEXT NULL,
                work_id           TEXT NULL,
                created_utc_ms    INTEGER NOT NULL,
                attempts          INTEGER NOT NULL DEFAULT 0,
                next_attempt_ms   INTEGER NOT NULL,
                state             TEXT NOT NULL,
                last_error        TEXT NULL
            );
            CREATE INDEX IF NOT EXISTS ix_agent_outbox_due ON agent_outbox(state, next_attempt_ms);
            CREATE INDEX IF NOT EXISTS ix_agent_outbox_peer ON agent_outbox(peer_device_id, created_utc_ms);

            CREATE TABLE IF NOT EXISTS agent_inbox (
                message_id        TEXT PRIMARY KEY NOT NULL,
                peer_device_id    TEXT NOT NULL,
                peer_display_name TEXT NOT NULL,
                conversation_id   TEXT NOT NULL,
                correlation_id    TEXT NULL,
                kind              TEXT NOT NULL,
                text              TEXT NOT NULL,
                lane_version      INTEGER NOT NULL DEFAULT 0,
                received_utc_ms   INTEGER NOT NULL,
                drained           INTEGER NOT NULL DEFAULT 0
            );
            CREATE INDEX IF NOT EXISTS ix_agent_inbox_drained ON agent_inbox(drained, received_utc_ms);

            """;
        cmd.ExecuteNonQuery();
    }

    // ------------------------------------------------------------------
    // Outbox
    // ------------------------------------------------------------------

    public void EnqueueOutbound(string peerDeviceId, AgentMessageBody body, string? workId)
    {
        // All outbound message fields come from the body except the peer and the optional work id.
        lock (_writeLock)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            using var cmd = _connection.CreateCommand();
            // INSERT OR IGNORE on the message_id key makes a repeated enqueue of the same
            // MessageId a silent no-op that keeps the first row's state and attempts.
            // next_attempt_ms starts equal to created_utc_ms, so a new row is due at once.
            cmd.CommandText = """

                INSERT OR IGNORE INTO agent_outbox
                    (message_id, peer_device_id, body_json, kind, conversation_id, correlation_id, work_id, created_utc_ms, attempts, next_attempt_ms, state, last_error)
                VALUES ($id, $peer, $body, $kind, $conversation, $correlation, $work, $created, 0, $created, $state, NULL)
                """;
            cmd.Parameters.AddWithValue("$id", body.MessageId);
            cmd.Parameters.AddWithValue("$peer", peerDeviceId);
            // The whole body is stored as JSON with default serializer options, which the Body
            // property reads back with the same defaults. Kind, conversation and correlation are
            // also copied into their own columns for querying.
            cmd.Parameters.AddWithValue("$body", JsonSerializer.Serialize(body));
            cmd.Parameters.AddWithValue("$kind", body.Kind);
            cmd.Parameters.AddWithValue("$conversation", body.ConversationId);
            cmd.Parameters.AddWithValue("$correlation", (object?)body.CorrelationId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$work", (object?)workId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$created", now);
            cmd.Parameters.AddWithValue("$state", StatePending);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// The caller supplies the clock, so a row whose next_attempt_ms equals nowUtcMs already counts
    /// as due. Rows come back oldest first.
    /// </summary>
    public IReadOnlyList<OutboundMessage> DueOutbound(long nowUtcMs, int limit = 200)
    {
        lock (_writeLock)
        {
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = """

                SELECT message_id, peer_device_id, body_json, kind, conversation_id, correlation_id, work_id, created_utc_ms, attempts, next_attempt_ms, state, last_error
                FROM agent_outbox
                WHERE state = $pending AND next_attempt_ms <= $now
                ORDER BY created_utc_ms ASC
                LIMIT $limit
                """;
            cmd.Parameters.AddWithValue("$pending", StatePending);
            cmd.Parameters.AddWithValue("$now", nowUtcMs);
            // The limit is forced into 1 to 1000: a limit of 0 returns at most one row, and 5000
            // returns at most 1000.
            cmd.Parameters.AddWithValue("$limit", Math.Clamp(limit, 1, 1000));
            return ReadOutbound(cmd);
        }
    }

    /// <summary>
    /// Unlike DueOutbound, this ignores next_attempt_ms, so rows still waiting out a retry delay
    /// are included.
    /// </summary>
    public IReadOnlyList<OutboundMessage> PendingOutbound(int limit = 200)
    {
        lock (_writeLock)
        {
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = """

                SELECT message_id, peer_device_id, body_json, kind, conversation_id, correlation_id, work_id, created_utc_ms, attempts, next_attempt_ms, state, last_error
                FROM agent_outbox
                WHERE state = $pending
                ORDER BY created_utc_ms ASC
                LIMIT $limit
                """;
            cmd.Parameters.AddWithValue("$pending", StatePending);
            cmd.Parameters.AddWithValue("$limit", Math.Clamp(limit, 1, 1000));
            return ReadOutbound(cmd);
        }
    }

    /// <summary>
    /// Returns the row in any state, or null when no row has that id.
    /// </summary>
    public OutboundMessage? GetOutbound(string messageId)
    {
        lock (_writeLock)
        {
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = """

                SELECT message_id, peer_device_id, body_json, kind, conversation_id, correlation_id, work_id, created_utc_ms, attempts, next_attempt_ms, state, last_error
                FROM agent_outbox WHERE message_id = $id
                """;
            cmd.Parameters.AddWithValue("$id", messageId);
            return ReadOutbound(cmd).FirstOrDefault();
        }
    }

    /// <summary>
    /// Includes pending rows whose retry time has not yet come.
    /// </summary>
    public int PendingOutboundCount()
    {
        lock (_writeLock)
        {
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM agent_outbox WHERE state = $pending";
            cmd.Parameters.AddWithValue("$pending", StatePending);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }
    }

    /// <summary>
    /// These three setters go through SetOutboundState, which writes the new state whatever the
    /// row's current state is. Delivered and sent clear last_error to NULL.
    /// </summary>
    public void MarkDelivered(string messageId)
    {
        SetOutboundState(messageId, StateDelivered, null);
    }

    public void MarkSentUnconfirmed(string messageId)
    {
        SetOutboundState(messageId, StateSentUnconfirmed, null);
    }

    public void MarkUndeliverable(string messageId, string error)
    {
        SetOutboundState(messageId, StateFailed, error);
    }

    /// <summary>
    /// The store does not count attempts itself: the caller passes the new total and the next due
    /// time. For example, attempts 2 and a next time of now plus 30000 keeps the row pending but
    /// out of DueOutbound for 30 seconds. The state = pending condition means a late failure report
    /// for a row that is already settled changes nothing.
    /// </summary>
    public void MarkAttemptFailed(string messageId, int attempts, long nextAttemptUtcMs, string error)
    {
        lock (_writeLock)
        {
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = """

                UPDATE agent_outbox
                SET attempts = $attempts, next_attempt_ms = $next, last_error = $error
                WHERE message_id = $id AND state = $pending
                """;
            cmd.Parameters.AddWithValue("$attempts", attempts);
            cmd.Parameters.AddWithValue("$next", nextAttemptUtcMs);
            cmd.Parameters.AddWithValue("$error", error);
            cmd.Parameters.AddWithValue("$id", messageId);
            cmd.Parameters.AddWithValue("$pending", StatePending);
            cmd.ExecuteNonQuery();
        }
    }

    private void SetOutboundState(string messageId, string state, string? error)
    {
        lock (_writeLock)
        {
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "UPDATE agent_outbox SET state = $state, last_error = $error WHERE message_id = $id";
            cmd.Parameters.AddWithValue("$state", state);
            cmd.Parameters.AddWithValue("$error", (object?)error ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$id", messageId);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// The column ordinals below depend on the SELECT lists in DueOutbound, PendingOutbound and
    /// GetOutbound, which all share one column order.
    /// </summary>
    private static List<OutboundMessage> ReadOutbound(SqliteCommand cmd)
    {
        var result = new List<OutboundMessage>();
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            result.Add(new OutboundMessage(
                MessageId: reader.GetString(0),
                PeerDeviceId: reader.GetString(1),
                BodyJson: reader.GetString(2),
                Kind: reader.GetString(3),
                ConversationId: reader.GetString(4),
                CorrelationId: reader.IsDBNull(5) ? null : reader.GetString(5),
                WorkId: reader.IsDBNull(6) ? null : reader.GetString(6),
                CreatedUtcMs: reader.GetInt64(7),
                Attempts: reader.GetInt32(8),
                NextAttemptUtcMs: reader.GetInt64(9),
                State: reader.GetString(10),
                LastError: reader.IsDBNull(11) ? null : reader.GetString(11)));
        }
        return result;
    }

    public sealed record OutboundMessage(
        string MessageId,
        string PeerDeviceId,
        string BodyJson,
        string Kind,
        string ConversationId,
        string? CorrelationId,
        string? WorkId,
        long CreatedUtcMs,
        int Attempts,
        long NextAttemptUtcMs,
        string State,
        string? LastError)
    {
        /// <summary>
        /// The body is deserialized again on every read of this property. A stored JSON null yields
        /// null.
        /// </summary>
        public AgentMessageBody? Body => JsonSerializer.Deserialize<AgentMessageBody>(BodyJson);
    }

    // ------------------------------------------------------------------
    // Inbox
    // ------------------------------------------------------------------

    /// <summary>
    /// Records an incoming message. Returns false when the message id has
    /// already been seen (redelivery) so callers can treat accepts/ACKs as
    /// idempotent.
    /// </summary>
    public bool TryAddInbound(InboundAgentMessage message, bool visibleToPollers = true)
    {
        // ExecuteNonQuery returns 0 when the insert is ignored because the id already exists,
        // which turns into false. This happens even when the earlier copy was hidden or drained.
        lock (_writeLock)
        {
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = """

                INSERT OR IGNORE INTO agent_inbox
                    (message_id, peer_device_id, peer_display_name, conversation_id, correlation_id, kind, text, lane_version, received_utc_ms, drained)
                VALUES ($id, $peer, $peerName, $conversation, $correlation, $kind, $text, $lane, $received, $drained)
                """;
            // With visibleToPollers false, the row is stored already drained, so it acts as a
            // de-duplication tombstone from the start and DrainInbox never returns it.
            cmd.Parameters.AddWithValue("$drained", visibleToPollers ? 0 : 1);
            cmd.Parameters.AddWithValue("$id", message.MessageId);
            cmd.Parameters.AddWithValue("$peer", message.PeerDeviceId);
            cmd.Parameters.AddWithValue("$peerName", message.PeerDisplayName);
            cmd.Parameters.AddWithValue("$conversation", message.ConversationId);
            cmd.Parameters.AddWithValue("$correlation", (object?)message.CorrelationId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$kind", message.Kind);
            cmd.Parameters.AddWithValue("$text", message.Text);
            cmd.Parameters.AddWithValue("$lane", message.LaneVersion);
            cmd.Parameters.AddWithValue("$received", message.ReceivedUtc.ToUnixTimeMilliseconds());
            return cmd.ExecuteNonQuery() > 0;
        }
    }

    /// <summary>
    /// This deletes the row outright, unlike HideInbound. A later redelivery with the same id is
    /// therefore accepted by TryAddInbound as new.
    /// </summary>
    public void RemoveInbound(string messageId)
    {
        lock (_writeLock)
        {
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "DELETE FROM agent_inbox WHERE message_id = $id";
            cmd.Parameters.AddWithValue("$id", messageId);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Keeps a refused message as a de-duplication tombstone but hides it from
    /// pollers, so a redelivery is still recognised and never shown as new.
    /// </summary>
    public void HideInbound(string messageId)
    {
        // An unknown id matches no row and changes nothing.
        lock (_writeLock)
        {
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "UPDATE agent_inbox SET drained = 1 WHERE message_id = $id";
            cmd.Parameters.AddWithValue("$id", messageId);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Returns and marks drained every message not yet read by an agent, in
    /// arrival order. "Drained" is the durable read marker, so a message is
    /// handed out to pollers only once. A conversation id limits both to that
    /// conversation; null means every conversation.
    /// </summary>
    public IReadOnlyList<InboundAgentMessage> DrainInbox(string? conversationId = null)
    {
        // The SELECT and the UPDATE run under the same lock. Because of this, no insert through
        // this store can land between them, and the UPDATE marks the same set of rows that was
        // just read.
        lock (_writeLock)
        {
            var rows = new List<InboundAgentMessage>();
            using (var read = _connection.CreateCommand())
            {
                read.CommandText = """

                    SELECT message_id, peer_device_id, peer_display_name, conversation_id, correlation_id, kind, text, lane_version, received_utc_ms
                    FROM agent_inbox WHERE drained = 0 ORDER BY received_utc_ms ASC
                    """;
                // Filtering by conversation replaces the whole query text rather than appending to
                // it.
                if (conversationId is not null)
                {
                    read.CommandText = """
                        SELECT message_id, peer_device_id, peer_display_name, conversation_id, correlation_id, kind, text, lane_version, received_utc_ms
                        FROM agent_inbox WHERE drained = 0 AND conversation_id = $conversation ORDER BY received_utc_ms ASC
                        """;
                    read.Parameters.AddWithValue("$conversation", conversationId);
                }
                using var reader = read.ExecuteReader();
                while (reader.Read())
                {
                    rows.Add(new InboundAgentMessage
                    {
                        MessageId = reader.GetString(0),
                        PeerDeviceId = reader.GetString(1),
                        PeerDisplayName = reader.GetString(2),
                        ConversationId = reader.GetString(3),
                        CorrelationId = reader.IsDBNull(4) ? null : reader.GetString(4),
                        Kind = reader.GetString(5),
                        Text = reader.GetString(6),
                        LaneVersion = reader.GetInt32(7),
                        ReceivedUtc = DateTimeOffset.FromUnixTimeMilliseconds(reader.GetInt64(8)),
                    });
                }
            }

            // When nothing was read, there is nothing to mark, so the UPDATE is skipped.
            if (rows.Count > 0)
            {
                using var mark = _connection.CreateCommand();
                // The UPDATE repeats the SELECT's filter instead of listing the ids that were
                // read. This only matches the returned rows because both statements run inside one
                // lock.
                mark.CommandText = "UPDATE agent_inbox SET drained = 1 WHERE drained = 0";
                if (conversationId is not null)
                {
                    mark.CommandText = "UPDATE agent_inbox SET drained = 1 WHERE drained = 0 AND conversation_id = $conversation";
                    mark.Parameters.AddWithValue("$conversation", conversationId);
                }
                mark.ExecuteNonQuery();
            }

            return rows;
        }
    }

    /// <summary>
    /// Counts unread rows across all conversations. Hidden rows and rows added with
    /// visibleToPollers false are stored drained, so they are not counted.
    /// </summary>
    public int UndrainedCount()
    {
        lock (_writeLock)
        {
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM agent_inbox WHERE drained = 0";
            return Convert.ToInt32(cmd.ExecuteScalar());
        }
    }

    // ------------------------------------------------------------------
    // Maintenance
    // ------------------------------------------------------------------

    /// <summary>
    /// Drops settled rows (drained inbox entries and terminal outbox entries)
    /// older than <paramref name="keep"/>. Pending outbox entries are left
    /// alone — they are the queue, not history.
    /// </summary>
    public void Prune(TimeSpan keep)
    {
        // Example: keep of 7 days gives a cutoff of now minus 604800000 ms. A negative keep moves
        // the cutoff into the future, so every settled row is deleted.
        lock (_writeLock)
        {
            var cutoff = DateTimeOffset.UtcNow.Subtract(keep).ToUnixTimeMilliseconds();
            using var cmd = _connection.CreateCommand();
            // Outbox rows are judged by creation time, not by when they settled, so a row
            // delivered a minute ago can still be deleted. Deleting drained inbox rows also
            // removes their de-duplication tombstones, so a redelivery after pruning is accepted
            // as new.
            cmd.CommandText = """

                DELETE FROM agent_inbox WHERE drained = 1 AND received_utc_ms < $cutoff;
                DELETE FROM agent_outbox WHERE state <> $pending AND created_utc_ms < $cutoff;
                """;
            cmd.Parameters.AddWithValue("$cutoff", cutoff);
            cmd.Parameters.AddWithValue("$pending", StatePending);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// The _disposed flag makes a second Dispose call do nothing. Taking the lock makes disposal
    /// wait for any operation already in progress.
    /// </summary>
    public void Dispose()
    {
        lock (_writeLock)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _connection.Dispose();
        }
    }
}
