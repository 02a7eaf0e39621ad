/*
 * Persists paired peers and local identity settings in a SQLite file. The constructor creates the
 * folder and database, switches journaling to WAL, and makes sure both tables and the file-serve
 * trust column exist. All public methods work through one connection under one lock, and most
 * check disposal first. Upsert writes peer rows in full. RefreshExistingRoute updates them in
 * part, and only when the caller presents the stored secret. Read maps rows back to PairedPeer.
 * The local_identity key-value table holds the device ID, the display name and its mode, and
 * generic settings, all under one key space.
 */
using Microsoft.Data.Sqlite;

namespace CyriNix.Core.Pairing;

public sealed class PairedPeerStore : IDisposable
{
    /// <summary>
    /// Keys in local_identity. The automatic mode is written by GetOrCreateLocalDisplayName and the
    /// custom mode by SetLocalDisplayName. Only custom stops the fallback from replacing the name.
    /// </summary>
    private const string DisplayNameKey = "display_name";
    private const string DisplayNameModeKey = "display_name_mode";
    private const string LegacyDisplayNameBackupKey = "legacy_display_name_backup";
    private const string AutomaticDisplayNameMode = "automatic";
    private const string CustomDisplayNameMode = "custom";

    private readonly SqliteConnection _connection;
    /// <summary>
    /// Serialises every use of the single connection and of the disposed flag.
    /// </summary>
    private readonly object _gate = new();
    private bool _disposed;

    public PairedPeerStore(string dbPath)
    {
        var dir = Path.GetDirectoryName(dbPath);
        // A bare file name yields an empty directory, and then no folder is created.
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = dbPath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Shared
        };
        _connection = new SqliteConnection(builder.ToString());
        _connection.Open();
        using var pragma = _connection.CreateCommand();
        // WAL lets readers run alongside a writer. NORMAL syncs to disk less often than FULL.
        pragma.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;";
        pragma.ExecuteNonQuery();
        EnsureSchema();
    }

    private void EnsureSchema()
    {
        using (var cmd = _connection.CreateCommand())
        {
            // IF NOT EXISTS makes repeated startups harmless. Times are stored as Unix seconds.
            cmd.CommandText = @"
CREATE TABLE IF NOT EXISTS paired_peers (
    device_id        TEXT PRIMARY KEY NOT NULL,
    display_name     TEXT NOT NULL,
    platform         TEXT NOT NULL,
    shared_secret    BLOB NOT NULL,
    last_host        TEXT NULL,
    last_data_port   INTEGER NOT NULL,
    paired_at_utc    INTEGER NOT NULL,
    last_seen_utc    INTEGER NOT NULL
);
CREATE TABLE IF NOT EXISTS local_identity (
    k TEXT PRIMARY KEY NOT NULL,
    v TEXT NOT NULL
);
";
            cmd.ExecuteNonQuery();
            // Adds the trust column to a table that lacks it. The default of 0 leaves those rows
            // untrusted.
            EnsureColumn("paired_peers", "trusted_for_file_serve", "INTEGER NOT NULL DEFAULT 0");
        }
    }

    private void EnsureColumn(string table, string column, string definition)
    {
        using (var probe = _connection.CreateCommand())
        {
            // table_info yields one row per column with the name at ordinal 1, matched
            // case-insensitively. The table name is concatenated and is only ever a fixed string
            // here.
            probe.CommandText = "PRAGMA table_info(" + table + ")";
            using var reader = probe.ExecuteReader();
            while (reader.Read())
                if (string.Equals(reader.GetString(1), column, StringComparison.OrdinalIgnoreCase))
                    return;
        }
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = $"ALTER TABLE {table} ADD COLUMN {column} {definition}";
        cmd.ExecuteNonQuery();
    }

    public void Upsert(PairedPeer peer)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            // On conflict, every field except paired_at_utc is replaced, including the secret and
            // the trust flag, so the original pairing time survives.
            cmd.CommandText = @"
INSERT INTO paired_peers (device_id, display_name, platform, shared_secret, last_host, last_data_port, paired_at_utc, last_seen_utc, trusted_for_file_serve)
VALUES ($id, $n, $pf, $s, $h, $p, $pa, $ls, $tfs)
ON CONFLICT(device_id) DO UPDATE SET
    display_name = excluded.display_name,
    platform = excluded.platform,
    shared_secret = excluded.shared_secret,
    last_host = excluded.last_host,
    last_data_port = excluded.last_data_port,
    last_seen_utc = excluded.last_seen_utc,
    trusted_for_file_serve = excluded.trusted_for_file_serve";
            cmd.Parameters.AddWithValue("$id", peer.DeviceId);
            cmd.Parameters.AddWithValue("$n", peer.DisplayName);
            cmd.Parameters.AddWithValue("$pf", peer.Platform);
            cmd.Parameters.AddWithValue("$s", peer.SharedSecret);
            cmd.Parameters.AddWithValue("$h", (object?)peer.LastKnownHost ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$p", peer.LastKnownDataPort);
            cmd.Parameters.AddWithValue("$pa", peer.PairedAtUtc.ToUnixTimeSeconds());
            cmd.Parameters.AddWithValue("$ls", peer.LastSeenUtc.ToUnixTimeSeconds());
            cmd.Parameters.AddWithValue("$tfs", peer.TrustedForFileServe ? 1 : 0);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Refreshes an existing relationship only when the transport peer proves it
    /// knows that relationship's secret. This is intentionally not upsert: an
    /// unauthenticated AUTH_HELLO or group sponsor must never create a durable
    /// paired-peer identity merely because it can reach the listener.
    /// </summary>
    public bool RefreshExistingRoute(
        string deviceId, byte[] expectedSecret, string host, DateTimeOffset? authenticatedLastSeenUtc,
        int? dataPort = null, string? displayName = null, string? platform = null)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            // Host and port are replaced when supplied and either no time was given or the stored
            // last-seen time is not newer. Name and platform change only when a time is given.
            // Last-seen only moves forward. For example, with stored last-seen 100 and a supplied
            // time of 90, nothing visible changes, but the row still counts as matched.
            cmd.CommandText =
                "UPDATE paired_peers SET " +
                "last_host = CASE WHEN $h IS NOT NULL AND ($ls IS NULL OR last_seen_utc <= $ls) THEN $h ELSE last_host END, " +
                "last_data_port = CASE WHEN $p IS NOT NULL AND ($ls IS NULL OR last_seen_utc <= $ls) THEN $p ELSE last_data_port END, " +
                "display_name = CASE WHEN $ls IS NOT NULL AND last_seen_utc <= $ls THEN COALESCE($n, display_name) ELSE display_name END, " +
                "platform = CASE WHEN $ls IS NOT NULL AND last_seen_utc <= $ls THEN COALESCE($pf, platform) ELSE platform END, " +
                "last_seen_utc = CASE WHEN $ls IS NULL THEN last_seen_utc ELSE MAX(last_seen_utc, $ls) END " +
                "WHERE device_id = $id AND shared_secret = $s";
            cmd.Parameters.AddWithValue("$id", deviceId);
            cmd.Parameters.AddWithValue("$s", expectedSecret);
            cmd.Parameters.AddWithValue("$h", (object?)host ?? DBNull.Value);
            // Missing optional values become DBNull, so the SQL IS NULL tests treat them as not
            // supplied.
            cmd.Parameters.AddWithValue("$ls", (object?)authenticatedLastSeenUtc?.ToUnixTimeSeconds() ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$p", (object?)dataPort ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$n", (object?)displayName ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$pf", (object?)platform ?? DBNull.Value);
            // device_id is the primary key, so at most one row matches. True means the ID and the
            // exact secret bytes both matched, even if no value changed.
            return cmd.ExecuteNonQuery() == 1;
        }
    }

    public PairedPeer? Get(string deviceId)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "SELECT device_id, display_name, platform, shared_secret, last_host, last_data_port, paired_at_utc, last_seen_utc, trusted_for_file_serve FROM paired_peers WHERE device_id = $id";
            cmd.Parameters.AddWithValue("$id", deviceId);
            using var r = cmd.ExecuteReader();
            // Null when no row has this ID.
            return r.Read() ? Read(r) : null;
        }
    }

    public IReadOnlyList<PairedPeer> All()
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            var list = new List<PairedPeer>();
            using var cmd = _connection.CreateCommand();
            // There is no ORDER BY, so rows come back in whatever order SQLite returns them.
            cmd.CommandText = "SELECT device_id, display_name, platform, shared_secret, last_host, last_data_port, paired_at_utc, last_seen_utc, trusted_for_file_serve FROM paired_peers";
            using var r = cmd.ExecuteReader();
            while (r.Read()) list.Add(Read(r));
            return list;
        }
    }

    public void Delete(string deviceId)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "DELETE FROM paired_peers WHERE device_id = $id";
            cmd.Parameters.AddWithValue("$id", deviceId);
            // Deleting an unknown ID changes nothing and raises no error.
            cmd.ExecuteNonQuery();
        }
    }

    public string GetOrCreateLocalDeviceId()
    {
        // The lock makes the read-then-insert a single step for this instance, so two callers
        // cannot create two IDs.
        lock (_gate)
        {
            using (var existing = _connection.CreateCommand())
            {
                existing.CommandText = "SELECT v FROM local_identity WHERE k = 'device_id'";
                if (existing.ExecuteScalar() is string existingId && !string.IsNullOrEmpty(existingId))
                    return existingId;
            }
            // A 32-character hex GUID, stored once and returned on every later call.
            var id = Guid.NewGuid().ToString("N");
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "INSERT INTO local_identity (k, v) VALUES ('device_id', $v)";
            cmd.Parameters.AddWithValue("$v", id);
            cmd.ExecuteNonQuery();
            return id;
        }
    }

    /// <summary>
    /// Returns the user-visible display name used in pairing and trust material.
    /// An explicit user-selected name is kept. Otherwise the supplied fallback
    /// initializes a new installation and replaces any earlier automatic value.
    /// </summary>
    public string GetOrCreateLocalDisplayName(string fallback)
    {
        // A blank fallback throws before the lock is taken.
        ArgumentException.ThrowIfNullOrWhiteSpace(fallback);
        lock (_gate)
        {
            var current = ReadIdentityValue(DisplayNameKey);
            var mode = ReadIdentityValue(DisplayNameModeKey);
            if (string.Equals(mode, CustomDisplayNameMode, StringComparison.Ordinal) &&
                !string.IsNullOrWhiteSpace(current))
                return current;

            // Preserve the earlier identity exactly once for diagnostics/recovery,
            // then adopt the fallback.
            if (mode is null && !string.IsNullOrWhiteSpace(current) &&
                !string.Equals(current, fallback, StringComparison.Ordinal))
                WriteIdentityValue(LegacyDisplayNameBackupKey, current);

            // These two writes run on every non-custom call. For example, a stored name of Desk
            // with no mode and a fallback of Laptop backs up Desk, then stores Laptop with
            // automatic mode.
            WriteIdentityValue(DisplayNameKey, fallback);
            WriteIdentityValue(DisplayNameModeKey, AutomaticDisplayNameMode);
            return fallback;
        }
    }

    /// <summary>
    /// Marking the name custom makes later GetOrCreateLocalDisplayName calls return it instead of
    /// their fallback.
    /// </summary>
    public void SetLocalDisplayName(string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        lock (_gate)
        {
            ThrowIfDisposed();
            WriteIdentityValue(DisplayNameKey, name);
            WriteIdentityValue(DisplayNameModeKey, CustomDisplayNameMode);
        }
    }

    /// <summary>
    /// Takes no lock, so callers must already hold _gate. A missing key makes ExecuteScalar return
    /// null, so the result is null.
    /// </summary>
    private string? ReadIdentityValue(string key)
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = "SELECT v FROM local_identity WHERE k = $k";
        cmd.Parameters.AddWithValue("$k", key);
        return cmd.ExecuteScalar() as string;
    }

    /// <summary>
    /// Takes no lock either, and overwrites any existing value for the key.
    /// </summary>
    private void WriteIdentityValue(string key, string value)
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = "INSERT INTO local_identity (k, v) VALUES ($k, $v) ON CONFLICT(k) DO UPDATE SET v = excluded.v";
        cmd.Parameters.AddWithValue("$k", key);
        cmd.Parameters.AddWithValue("$v", value);
        cmd.ExecuteNonQuery();
    }

    /// <summary>Retrieves a generic key-value setting.</summary>
    public string? GetSetting(string key)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "SELECT v FROM local_identity WHERE k = $k";
            cmd.Parameters.AddWithValue("$k", key);
            return cmd.ExecuteScalar() as string;
        }
    }

    /// <summary>
    /// Settings share the local_identity table, so this can also remove identity keys such as
    /// display_name.
    /// </summary>
    public void DeleteSetting(string key)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "DELETE FROM local_identity WHERE k = $k";
            cmd.Parameters.AddWithValue("$k", key);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>Stores a generic key-value setting.</summary>
    public void SetSetting(string key, string value)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = "INSERT INTO local_identity (k, v) VALUES ($k, $v) ON CONFLICT(k) DO UPDATE SET v = excluded.v";
            cmd.Parameters.AddWithValue("$k", key);
            cmd.Parameters.AddWithValue("$v", value);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>Retrieves an integer setting, returning default if not found or invalid.</summary>
    public int GetSettingInt(string key, int @default)
    {
        var val = GetSetting(key);
        // For example, a stored value of 12 gives 12, while abc or a missing key gives the
        // default.
        return int.TryParse(val, out var parsed) ? parsed : @default;
    }

    /// <summary>Updates only the file-serve trust flag for an already paired peer.</summary>
    public void SetTrustedForFileServe(string deviceId, bool trusted)
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            using var cmd = _connection.CreateCommand();
            // An unknown device ID updates no row and raises no error.
            cmd.CommandText = "UPDATE paired_peers SET trusted_for_file_serve = $t WHERE device_id = $id";
            cmd.Parameters.AddWithValue("$t", trusted ? 1 : 0);
            cmd.Parameters.AddWithValue("$id", deviceId);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// The ordinals follow the column order of the SELECT in Get and All. A null or zero trust
    /// value reads as false.
    /// </summary>
    private static PairedPeer Read(SqliteDataReader r) => new()
    {
        DeviceId = r.GetString(0),
        DisplayName = r.GetString(1),
        Platform = r.GetString(2),
        SharedSecret = (byte[])r.GetValue(3),
        LastKnownHost = r.IsDBNull(4) ? null : r.GetString(4),
        LastKnownDataPort = r.GetInt32(5),
        PairedAtUtc = DateTimeOffset.FromUnixTimeSeconds(r.GetInt64(6)),
        LastSeenUtc = DateTimeOffset.FromUnixTimeSeconds(r.GetInt64(7)),
        TrustedForFileServe = !r.IsDBNull(8) && r.GetInt64(8) != 0
    };

    private void ThrowIfDisposed() => ObjectDisposedException.ThrowIf(_disposed, this);

    /// <summary>
    /// Repeated calls return early. Afterwards, every method that calls ThrowIfDisposed throws
    /// ObjectDisposedException.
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
