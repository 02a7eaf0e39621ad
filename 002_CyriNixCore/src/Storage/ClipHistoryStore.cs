/*
 * Keeps a capped, SQLite-backed history of clipboard items, plus a table of tombstones recording
 * which item ids were deleted and when. The constructor opens one connection, switches it to WAL
 * and creates or widens the schema, and every method after that takes the same lock on that
 * connection. Upsert writes an item and, in the same transaction, trims the oldest unpinned rows
 * beyond MaxItems; Read maps the shared fifteen-column SELECT order back into ClipboardItem. Some
 * delete paths write tombstones, which IsTombstoned consults and SweepTombstones expires, while
 * the silent paths leave no trace. Pinned rows are exempt from every bulk deletion and from the
 * cap.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;
using CyriNix.Core.Clipboard;

namespace CyriNix.Core.Storage;

/// <summary>
/// SQLite-backed clipboard history. Stays small (one row per relay event),
/// schema is forward-compatible via simple ALTER-on-init pattern.
/// </summary>
public sealed class ClipHistoryStore : IDisposable
{
    /// <summary>
    /// The single connection used by every method; all access to it is serialized through _gate.
    /// </summary>
    private readonly SqliteConnection _connection;
    /// <summary>
    /// Set once by Dispose under _gate; each data method checks it through ThrowIfDisposed before
    /// touching the connection.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Caps unpinned rows only, so pinned rows are not counted. A change takes effect at the next
    /// Upsert or an explicit TrimToCurrentMax, not immediately.
    /// </summary>
    public int MaxItems { get; set; } = 5_000;
    /// <summary>
    /// Guards the connection and _disposed. C# locks are reentrant, which DeleteIfUnpinned relies
    /// on when it calls Delete while already holding this lock.
    /// </summary>
    private readonly object _gate = new();

    /// <summary>
    /// How long a tombstone survives, measured from its deleted_at_ms, before SweepTombstones
    /// removes it.
    /// </summary>
    public TimeSpan TombstoneRetention { get; set; } = TimeSpan.FromDays(14);

    public ClipHistoryStore(string dbPath)
    {
        // Creates the parent folder so SQLite can create the file; a bare file name has no
        // directory part, so this step is skipped.
        var dir = Path.GetDirectoryName(dbPath);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = dbPath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Shared,
        };
        _connection = new SqliteConnection(builder.ToString());
        _connection.Open();
        using var cmd = _connection.CreateCommand();
        // WAL lets readers and a writer proceed without blocking each other. synchronous=NORMAL
        // lowers fsync cost in WAL mode, at the risk of losing the last commits on power loss
        // rather than corrupting the file.
        cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;";
        cmd.ExecuteNonQuery();
        // Runs right after Open, so the schema exists before any public method can be called.
        EnsureSchema();
    }

    private void EnsureSchema()
    {
        using var cmd = _connection.CreateCommand();
        // CREATE ... IF NOT EXISTS leaves an existing table unchanged, so a database made with
        // fewer columns keeps its old shape here and is widened by the ALTER blocks below. The
        // second index matches the ORDER BY used by Recent and RecentMetadata.
        cmd.CommandText = @"
CREATE TABLE IF NOT EXISTS clip_items (
    id              TEXT PRIMARY KEY NOT NULL,
    origin_device   TEXT NOT NULL,
    origin_name     TEXT NOT NULL,
    kind            INTEGER NOT NULL,
    created_at_ms   INTEGER NOT NULL,
    text            TEXT NULL,
    bytes           BLOB NULL,
    files_json      TEXT NULL,
    preview         TEXT NOT NULL,
    size_bytes      INTEGER NOT NULL,
    pinned          INTEGER NOT NULL DEFAULT 0,
    file_name       TEXT NULL,
    signals_json    TEXT NULL,
    suggested_action TEXT NULL,
    html            TEXT NULL
);
CREATE INDEX IF NOT EXISTS ix_clip_items_created ON clip_items(created_at_ms DESC);
CREATE INDEX IF NOT EXISTS ix_clip_items_pinned_created ON clip_items(pinned DESC, created_at_ms DESC);
CREATE TABLE IF NOT EXISTS clip_tombstones (
    id              TEXT PRIMARY KEY NOT NULL,
    deleted_at_ms   INTEGER NOT NULL
);
";
        cmd.ExecuteNonQuery();

        // Best-effort upgrade for v1 rows that lack the file_name column.
        try
        {
            using var alter = _connection.CreateCommand();
            alter.CommandText = "ALTER TABLE clip_items ADD COLUMN file_name TEXT NULL";
            alter.ExecuteNonQuery();
        }
        catch (SqliteException) { /* column already exists */ }

        // Each later column gets the same add-if-missing block. A new column needs both an entry
        // in CREATE TABLE for fresh files and a block like this for existing ones.
        try
        {
            using var alter = _connection.CreateCommand();
            alter.CommandText = "ALTER TABLE clip_items ADD COLUMN signals_json TEXT NULL";
            alter.ExecuteNonQuery();
        }
        catch (SqliteException) { /* column already exists */ }

        try
        {
            using var alter = _connection.CreateCommand();
            alter.CommandText = "ALTER TABLE clip_items ADD COLUMN suggested_action TEXT NULL";
            alter.ExecuteNonQuery();
        }
        catch (SqliteException) { /* column already exists */ }

        try
        {
            using var alter = _connection.CreateCommand();
            alter.CommandText = "ALTER TABLE clip_items ADD COLUMN html TEXT NULL";
            alter.ExecuteNonQuery();
        }
        catch (SqliteException) { /* column already exists */ }
    }

    /// <summary>Returns true if a new row was inserted (false if duplicate id).</summary>
    public bool Upsert(ClipboardItem item)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            // The existence check, the write and the trim share one transaction, so the returned
            // flag matches what was committed and the cap holds after commit.
            using var tx = _connection.BeginTransaction();
            // First check whether the id already exists so we can report insertion vs. update.
            using (var existsCmd = _connection.CreateCommand())
            {
                existsCmd.Transaction = tx;
                existsCmd.CommandText = "SELECT 1 FROM clip_items WHERE id = $id";
                existsCmd.Parameters.AddWithValue("$id", item.Id);
                // ExecuteScalar yields null when no row matches, so a non-null result means the id
                // is already stored.
                var existed = existsCmd.ExecuteScalar() is not null;

                using var cmd = _connection.CreateCommand();
                cmd.Transaction = tx;
                // The UPDATE does not set pinned, so re-upserting a pinned item keeps it pinned.
                // The INSERT omits pinned too, so new rows start unpinned through the column
                // default.
                cmd.CommandText = existed
                    ? "UPDATE clip_items SET origin_device=$od, origin_name=$on, kind=$k, created_at_ms=$ts, text=$tx, bytes=$by, files_json=$fj, preview=$pv, size_bytes=$sz, file_name=$fn, signals_json=$sig, suggested_action=$act, html=$html WHERE id=$id"
                    : @"INSERT INTO clip_items (id, origin_device, origin_name, kind, created_at_ms, text, bytes, files_json, preview, size_bytes, file_name, signals_json, suggested_action, html)
                    VALUES ($id, $od, $on, $k, $ts, $tx, $by, $fj, $pv, $sz, $fn, $sig, $act, $html)";
                cmd.Parameters.AddWithValue("$id", item.Id);
                cmd.Parameters.AddWithValue("$od", item.OriginDeviceId);
                cmd.Parameters.AddWithValue("$on", item.OriginDeviceName);
                cmd.Parameters.AddWithValue("$k", (int)item.Kind);
                cmd.Parameters.AddWithValue("$ts", item.CreatedAtMs);
                // Null members are bound as DBNull.Value so the column stores SQL NULL.
                cmd.Parameters.AddWithValue("$tx", (object?)item.Text ?? DBNull.Value);
                cmd.Parameters.AddWithValue("$by", (object?)item.Bytes ?? DBNull.Value);
                // Files is stored as a JSON array. An empty list is written as [] and reads back
                // as an empty list, while null reads back as null.
                cmd.Parameters.AddWithValue("$fj", item.Files is null ? DBNull.Value : JsonSerializer.Serialize(item.Files));
                cmd.Parameters.AddWithValue("$pv", item.Preview);
                cmd.Parameters.AddWithValue("$sz", item.SizeBytes);
                cmd.Parameters.AddWithValue("$fn", (object?)item.FileName ?? DBNull.Value);
                // Signals is written only when it has at least one entry, so an empty list is
                // stored as NULL and comes back from Read as null rather than empty.
                cmd.Parameters.AddWithValue("$sig", item.Signals is { Count: > 0 } ? JsonSerializer.Serialize(item.Signals) : DBNull.Value);
                cmd.Parameters.AddWithValue("$act", (object?)item.SuggestedAction ?? DBNull.Value);
                cmd.Parameters.AddWithValue("$html", (object?)item.Html ?? DBNull.Value);
                cmd.ExecuteNonQuery();

                // Runs after the write so an inserted row counts toward the cap. An inserted row
                // whose created_at_ms is older than MaxItems other unpinned rows is deleted by
                // this trim, even though the method still returns true.
                TrimToMax(tx);
                tx.Commit();
                return !existed;
            }
        }
    }

    /// <summary>
    /// The caller supplies the open transaction; this method neither commits nor rolls back.
    /// </summary>
    private void TrimToMax(SqliteTransaction tx)
    {
        using var cmd = _connection.CreateCommand();
        cmd.Transaction = tx;
        // OFFSET $max skips the newest MaxItems unpinned rows, and LIMIT -1 means no upper bound,
        // so every older unpinned row is selected. Example: MaxItems 5000 with 5003 unpinned rows
        // deletes the 3 oldest; with 4999 rows nothing is deleted.
        cmd.CommandText = @"
DELETE FROM clip_items
WHERE pinned = 0
  AND id IN (
    SELECT id FROM clip_items
    WHERE pinned = 0
    ORDER BY created_at_ms DESC
    LIMIT -1 OFFSET $max
  )";
        cmd.Parameters.AddWithValue("$max", MaxItems);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Checks live rows only; an id that was deleted with a tombstone shows up through IsTombstoned
    /// instead.
    /// </summary>
    public bool Contains(string id)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "SELECT 1 FROM clip_items WHERE id = $id LIMIT 1";
            cmd.Parameters.AddWithValue("$id", id);
            return cmd.ExecuteScalar() is not null;
        }
    }

    /// <summary>
    /// Returns null when no row matches; otherwise returns the full row, including bytes and html.
    /// </summary>
    public ClipboardItem? Get(string id)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            // The column order here must match the ordinals used in Read.
            cmd.CommandText = "SELECT id, origin_device, origin_name, kind, created_at_ms, text, bytes, files_json, preview, size_bytes, file_name, pinned, signals_json, suggested_action, html FROM clip_items WHERE id = $id";
            cmd.Parameters.AddWithValue("$id", id);
            using var reader = cmd.ExecuteReader();
            if (!reader.Read()) return null;
            return Read(reader);
        }
    }

    /// <summary>
    /// Returns pinned rows first, then newest first. limit must not be negative, because Math.Min
    /// would then pass a negative capacity to List, which throws.
    /// </summary>
    public IReadOnlyList<ClipboardItem> Recent(int limit)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            // Capacity is capped at 256 so a large limit does not preallocate a big list before
            // any rows are read.
            var list = new List<ClipboardItem>(System.Math.Min(limit, 256));
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "SELECT id, origin_device, origin_name, kind, created_at_ms, text, bytes, files_json, preview, size_bytes, file_name, pinned, signals_json, suggested_action, html FROM clip_items ORDER BY pinned DESC, created_at_ms DESC LIMIT $lim";
            cmd.Parameters.AddWithValue("$lim", limit);
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) list.Add(Read(reader));
            return list;
        }
    }

    /// <summary>
    /// Same ordering and column positions as Recent, but bytes and html are selected as NULL, so
    /// returned items have null Bytes and Html while text, files and preview are still loaded.
    /// </summary>
    public IReadOnlyList<ClipboardItem> RecentMetadata(int limit)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            var list = new List<ClipboardItem>(System.Math.Min(limit, 256));
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "SELECT id, origin_device, origin_name, kind, created_at_ms, text, NULL AS bytes, files_json, preview, size_bytes, file_name, pinned, signals_json, suggested_action, NULL AS html FROM clip_items ORDER BY pinned DESC, created_at_ms DESC LIMIT $lim";
            cmd.Parameters.AddWithValue("$lim", limit);
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) list.Add(Read(reader));
            return list;
        }
    }

    /// <summary>
    /// Removes the row whether or not it is pinned. In the same transaction it writes or refreshes
    /// a tombstone, even when no row existed.
    /// </summary>
    public void Delete(string id)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var tx = _connection.BeginTransaction();
            using (var del = _connection.CreateCommand())
            {
                del.Transaction = tx;
                del.CommandText = "DELETE FROM clip_items WHERE id = $id";
                del.Parameters.AddWithValue("$id", id);
                del.ExecuteNonQuery();
            }
            using (var ins = _connection.CreateCommand())
            {
                ins.Transaction = tx;
                // On conflict, the existing tombstone's time moves to now, which restarts its
                // retention period.
                ins.CommandText = @"
INSERT INTO clip_tombstones (id, deleted_at_ms) VALUES ($id, $ts)
ON CONFLICT(id) DO UPDATE SET deleted_at_ms = excluded.deleted_at_ms";
                ins.Parameters.AddWithValue("$id", id);
                ins.Parameters.AddWithValue("$ts", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                ins.ExecuteNonQuery();
            }
            tx.Commit();
        }
    }

    /// <summary>
    /// Atomic delete-by-id that respects the pinned flag. Returns true only if the row existed and
    /// was unpinned.
    /// </summary>
    public bool DeleteIfUnpinned(string id)
    {
        // Holding _gate across the check and the Delete stops another caller of this store from
        // pinning the row in between; Delete re-enters the same lock on this thread. No tombstone
        // is written when false is returned.
        lock (_gate)
        {
            ThrowIfDisposed();
            using (var select = _connection.CreateCommand())
            {
                select.CommandText = "SELECT pinned FROM clip_items WHERE id = $id";
                select.Parameters.AddWithValue("$id", id);
                var scalar = select.ExecuteScalar();
                if (scalar is null) return false;
                // Converting to long compares the stored flag with 0 whatever boxed integer type
                // the provider returns.
                if (System.Convert.ToInt64(scalar) != 0) return false;
            }
            Delete(id);
            return true;
        }
    }

    /// <summary>
    /// Delete every unpinned row, tombstoning each. Leaves pinned rows untouched.
    /// </summary>
    public IReadOnlyList<string> ClearAllUnpinned()
    {
        // The ids are read first so each one can be tombstoned and returned. The lock keeps other
        // calls on this store from adding or pinning rows between the read and the delete. When
        // nothing is unpinned, it returns the empty list without opening a transaction.
        lock (_gate)
        {
            ThrowIfDisposed();
            var ids = new List<string>();
            using (var sel = _connection.CreateCommand())
            {
                sel.CommandText = "SELECT id FROM clip_items WHERE pinned = 0";
                using var rdr = sel.ExecuteReader();
                while (rdr.Read()) ids.Add(rdr.GetString(0));
            }
            if (ids.Count == 0) return ids;

            using var tx = _connection.BeginTransaction();
            using (var del = _connection.CreateCommand())
            {
                del.Transaction = tx;
                del.CommandText = "DELETE FROM clip_items WHERE pinned = 0";
                del.ExecuteNonQuery();
            }
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            using (var ins = _connection.CreateCommand())
            {
                ins.Transaction = tx;
                ins.CommandText = @"
INSERT INTO clip_tombstones (id, deleted_at_ms) VALUES ($id, $ts)
ON CONFLICT(id) DO UPDATE SET deleted_at_ms = excluded.deleted_at_ms";
                // One command is prepared with typed parameters and rerun for each id, with only
                // $id changing, so all tombstones share the same timestamp.
                var pId = ins.Parameters.Add("$id", Microsoft.Data.Sqlite.SqliteType.Text);
                ins.Parameters.Add("$ts", Microsoft.Data.Sqlite.SqliteType.Integer).Value = now;
                foreach (var id in ids)
                {
                    pId.Value = id;
                    ins.ExecuteNonQuery();
                }
            }
            tx.Commit();
            return ids;
        }
    }

    /// <summary>
    /// Delete rows older than <paramref name="maxAge"/> based on CreatedAtMs. Skips pinned rows.
    /// Does NOT tombstone (used for silent local cleanup); caller decides whether to broadcast.
    /// </summary>
    public int PurgeOlderThan(TimeSpan maxAge)
    {
        // Age is judged from the item's stored created_at_ms, not from when it was inserted here.
        // Example: a maxAge of 7 days deletes unpinned rows stamped more than 7 days before now,
        // and the method returns how many rows were removed.
        var cutoffMs = DateTimeOffset.UtcNow.Subtract(maxAge).ToUnixTimeMilliseconds();
        lock (_gate)
        {
            ThrowIfDisposed();
            using var del = _connection.CreateCommand();
            del.CommandText = "DELETE FROM clip_items WHERE pinned = 0 AND created_at_ms < $cutoff";
            del.Parameters.AddWithValue("$cutoff", cutoffMs);
            return del.ExecuteNonQuery();
        }
    }

    /// <summary>Silent purge of all unpinned rows without tombstones. Pinned preserved.</summary>
    public int ClearAllUnpinnedSilent()
    {
        // Unlike ClearAllUnpinned, it writes no tombstones and returns only a count, not the ids.
        lock (_gate)
        {
            ThrowIfDisposed();
            using var del = _connection.CreateCommand();
            del.CommandText = "DELETE FROM clip_items WHERE pinned = 0";
            return del.ExecuteNonQuery();
        }
    }

    /// <summary>Re-run the row-count cap after MaxItems was lowered.</summary>
    public int TrimToCurrentMax()
    {
        // Runs the same statement as TrimToMax, but in its own implicit transaction, and returns
        // how many rows were removed.
        lock (_gate)
        {
            ThrowIfDisposed();
            using var del = _connection.CreateCommand();
            del.CommandText = @"
DELETE FROM clip_items
WHERE pinned = 0
  AND id IN (
    SELECT id FROM clip_items
    WHERE pinned = 0
    ORDER BY created_at_ms DESC
    LIMIT -1 OFFSET $max
  )";
            del.Parameters.AddWithValue("$max", MaxItems);
            return del.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Returns true only while the tombstone survives; once SweepTombstones removes it, this
    /// reports false for that id again.
    /// </summary>
    public bool IsTombstoned(string id)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "SELECT 1 FROM clip_tombstones WHERE id = $id LIMIT 1";
            cmd.Parameters.AddWithValue("$id", id);
            return cmd.ExecuteScalar() is not null;
        }
    }

    public void SweepTombstones()
    {
        // Example: with the default 14 days, a tombstone written 15 days ago is removed and one
        // written 13 days ago stays.
        var cutoffMs = DateTimeOffset.UtcNow.Subtract(TombstoneRetention).ToUnixTimeMilliseconds();
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "DELETE FROM clip_tombstones WHERE deleted_at_ms < $cutoff";
            cmd.Parameters.AddWithValue("$cutoff", cutoffMs);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Does nothing and raises nothing when the id is not stored. Pinned rows are spared by
    /// TrimToMax, TrimToCurrentMax, PurgeOlderThan and both clear methods, but not by Delete.
    /// </summary>
    public void SetPinned(string id, bool pinned)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "UPDATE clip_items SET pinned = $p WHERE id = $id";
            cmd.Parameters.AddWithValue("$p", pinned ? 1 : 0);
            cmd.Parameters.AddWithValue("$id", id);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Reads by ordinal, so it depends on the fixed column order of the SELECTs in Get, Recent and
    /// RecentMetadata. Files and Signals are parsed back from JSON, and NULL columns become null
    /// members.
    /// </summary>
    private static ClipboardItem Read(SqliteDataReader r)
    {
        var filesJson = r.IsDBNull(7) ? null : r.GetString(7);
        var filesList = filesJson is null
            ? null
            : JsonSerializer.Deserialize<List<string>>(filesJson);
        var signalsJson = r.IsDBNull(12) ? null : r.GetString(12);
        var signals = signalsJson is null
            ? null
            : JsonSerializer.Deserialize<List<string>>(signalsJson);
        return new ClipboardItem
        {
            Id = r.GetString(0),
            OriginDeviceId = r.GetString(1),
            OriginDeviceName = r.GetString(2),
            Kind = (ClipboardKind)r.GetInt32(3),
            CreatedAtMs = r.GetInt64(4),
            Text = r.IsDBNull(5) ? null : r.GetString(5),
            Bytes = r.IsDBNull(6) ? null : (byte[])r.GetValue(6),
            Files = filesList,
            Preview = r.GetString(8),
            SizeBytes = r.GetInt32(9),
            FileName = r.IsDBNull(10) ? null : r.GetString(10),
            Pinned = r.GetInt32(11) != 0,
            Signals = signals,
            SuggestedAction = r.IsDBNull(13) ? null : r.GetString(13),
            Html = r.IsDBNull(14) ? null : r.GetString(14),
        };
    }

    /// <summary>
    /// Called at the start of each data method; MaxItems and TombstoneRetention can still be set
    /// after disposal.
    /// </summary>
    private void ThrowIfDisposed() => ObjectDisposedException.ThrowIf(_disposed, this);

    /// <summary>
    /// Repeated calls return at once. Taking _gate makes it wait for any method running on another
    /// thread to finish before the connection is closed.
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
