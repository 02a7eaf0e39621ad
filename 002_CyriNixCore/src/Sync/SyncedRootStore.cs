/*
 * Persists sync configuration in a SQLite database: one row per synced root, a manifest of known
 * files per root, deletion tombstones, a per-peer status per root, and the ids of roots that were
 * removed. The constructor creates the tables, adds later columns, and rewrites stored backslash
 * paths to forward slashes, so the schema is ready before any other call. Every public method
 * takes `_gate` and runs its commands on the one shared connection, so calls from different
 * threads run one after another. `UpsertFile` and `Tombstone` each delete the matching row from
 * the other table, so a path moves between the live and deleted states.
 */
using Microsoft.Data.Sqlite;
using System.Text.Json;

namespace CyriNix.Core.Sync;

public sealed class SyncedRootStore : IDisposable
{
    /// <summary>
    /// The single connection opened in the constructor; every command in this class is created on
    /// it while `_gate` is held.
    /// </summary>
    private readonly SqliteConnection _connection;
    /// <summary>
    /// Lock taken by every public method, including `Dispose`, so the connection is never closed
    /// while a command on it is running.
    /// </summary>
    private readonly object _gate = new();

    public SyncedRootStore(string path)
    {
        // Makes sure the folder that will hold the database file exists before SQLite is asked to
        // create the file there.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // ReadWriteCreate creates the database file on first use instead of failing when it is
        // absent.
        _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadWriteCreate, Cache = SqliteCacheMode.Shared }.ToString());
        _connection.Open();
        using var command = _connection.CreateCommand();
        // Every statement uses IF NOT EXISTS, so this batch runs on each open without harming
        // existing data; the composite keys allow one file row, one tombstone and one status per
        // root and path or peer.
        command.CommandText = """
PRAGMA journal_mode=WAL;
CREATE TABLE IF NOT EXISTS synced_roots (
 root_id TEXT PRIMARY KEY NOT NULL, display_name TEXT NOT NULL, local_path TEXT NOT NULL,
 single_file_name TEXT NULL, peers_json TEXT NOT NULL, created_utc_ms INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS synced_root_files (
 root_id TEXT NOT NULL, relative_path TEXT NOT NULL, sha256 TEXT NOT NULL, size_bytes INTEGER NOT NULL,
 modified_utc_ms INTEGER NOT NULL, operation_id TEXT NOT NULL, PRIMARY KEY(root_id, relative_path));
CREATE TABLE IF NOT EXISTS synced_root_tombstones (
 root_id TEXT NOT NULL, relative_path TEXT NOT NULL, operation_id TEXT NOT NULL, deleted_utc_ms INTEGER NOT NULL,
 PRIMARY KEY(root_id, relative_path));
CREATE TABLE IF NOT EXISTS synced_root_peer_status (
 root_id TEXT NOT NULL, peer_id TEXT NOT NULL, state TEXT NOT NULL, detail TEXT NOT NULL,
 PRIMARY KEY(root_id, peer_id));
CREATE TABLE IF NOT EXISTS synced_root_removed (root_id TEXT PRIMARY KEY NOT NULL, removed_utc_ms INTEGER NOT NULL);
""";
        command.ExecuteNonQuery();
        // Columns added after the base tables; every ALTER runs on each open, and the defaults
        // give older rows values that the readers below can parse, such as an empty JSON object.
        string[] migrations = [
            "ALTER TABLE synced_roots ADD COLUMN same_folder_on_peers INTEGER NOT NULL DEFAULT 0",
            "ALTER TABLE synced_roots ADD COLUMN destinations_json TEXT NOT NULL DEFAULT '{}'",
            "ALTER TABLE synced_roots ADD COLUMN owner_device_id TEXT NULL",
            "ALTER TABLE synced_roots ADD COLUMN is_paused INTEGER NOT NULL DEFAULT 0",
            "ALTER TABLE synced_roots ADD COLUMN review_config_json TEXT NOT NULL DEFAULT '{}'",
            "ALTER TABLE synced_root_files ADD COLUMN version_json TEXT NOT NULL DEFAULT '{}'",
            "ALTER TABLE synced_root_tombstones ADD COLUMN version_json TEXT NOT NULL DEFAULT '{}'"
        ];
        foreach (string migration in migrations)
        {
            try
            {
                using var alter = _connection.CreateCommand();
                alter.CommandText = migration;
                alter.ExecuteNonQuery();
            }
            catch (SqliteException ex) when (ex.SqliteErrorCode == 1 && ex.Message.Contains("duplicate column", StringComparison.OrdinalIgnoreCase)) { }
        }
        using var legacy = _connection.CreateCommand();
        // Char 92 is the backslash. UPDATE OR IGNORE skips a row whose converted path already
        // exists under the same root, and the DELETE then drops those leftover backslash rows.
        // Example: with both "a\b.txt" and "a/b.txt" stored, the update is ignored for the first,
        // which is then deleted, leaving only "a/b.txt".
        legacy.CommandText = "UPDATE OR IGNORE synced_root_files SET relative_path=replace(relative_path,char(92),'/') WHERE instr(relative_path,char(92))>0;DELETE FROM synced_root_files WHERE instr(relative_path,char(92))>0;UPDATE OR IGNORE synced_root_tombstones SET relative_path=replace(relative_path,char(92),'/') WHERE instr(relative_path,char(92))>0;DELETE FROM synced_root_tombstones WHERE instr(relative_path,char(92))>0;";
        legacy.ExecuteNonQuery();
    }

    /// <summary>
    /// Returns all roots, oldest first by creation time.
    /// </summary>
    public IReadOnlyList<SyncedRoot> Roots()
    {
        lock (_gate)
        {
            using var command = _connection.CreateCommand();
            // The column order here must match the indexes that `ReadRoot` reads.
            command.CommandText = "SELECT root_id, display_name, local_path, single_file_name, peers_json, created_utc_ms, same_folder_on_peers, destinations_json, owner_device_id, is_paused, review_config_json FROM synced_roots ORDER BY created_utc_ms";
            using var reader = command.ExecuteReader();
            var roots = new List<SyncedRoot>();
            while (reader.Read()) roots.Add(ReadRoot(reader));
            return roots;
        }
    }

    /// <summary>
    /// Returns null when no row has this id; it does not consult the removed-roots table.
    /// </summary>
    public SyncedRoot? GetRoot(string rootId)
    {
        lock (_gate)
        {
            using var command = _connection.CreateCommand();
            command.CommandText = "SELECT root_id, display_name, local_path, single_file_name, peers_json, created_utc_ms, same_folder_on_peers, destinations_json, owner_device_id, is_paused, review_config_json FROM synced_roots WHERE root_id=$id";
            command.Parameters.AddWithValue("$id", rootId);
            using var reader = command.ExecuteReader();
            return reader.Read() ? ReadRoot(reader) : null;
        }
    }

    /// <summary>
    /// Inserts a new root or updates an existing one by id. `is_paused` is neither inserted nor
    /// updated, so new roots start unpaused by the column default and an existing pause state is
    /// kept; `created_utc_ms` is also left out of the update, so a root keeps its first creation
    /// time.
    /// </summary>
    public void UpsertRoot(SyncedRoot root)
    {
        lock (_gate)
        {
            using var command = _connection.CreateCommand();
            command.CommandText = """
INSERT INTO synced_roots(root_id,display_name,local_path,single_file_name,peers_json,created_utc_ms,same_folder_on_peers,destinations_json,owner_device_id,review_config_json)
VALUES($id,$name,$path,$single,$peers,$created,$sameFolder,$destinations,$owner,$review)
ON CONFLICT(root_id) DO UPDATE SET display_name=excluded.display_name, local_path=excluded.local_path,
single_file_name=excluded.single_file_name, peers_json=excluded.peers_json, same_folder_on_peers=excluded.same_folder_on_peers,
destinations_json=excluded.destinations_json, owner_device_id=excluded.owner_device_id, review_config_json=excluded.review_config_json
""";
            command.Parameters.AddWithValue("$id", root.RootId);
            command.Parameters.AddWithValue("$name", root.DisplayName);
            command.Parameters.AddWithValue("$path", root.LocalPath);
            command.Parameters.AddWithValue("$single", (object?)root.SingleFileName ?? DBNull.Value);
            command.Parameters.AddWithValue("$peers", JsonSerializer.Serialize(root.PeerDeviceIds));
            command.Parameters.AddWithValue("$created", root.CreatedUtc.ToUnixTimeMilliseconds());
            command.Parameters.AddWithValue("$sameFolder", root.UseSameFolderOnPeers ? 1 : 0);
            command.Parameters.AddWithValue("$destinations", JsonSerializer.Serialize(root.DestinationFolders));
            command.Parameters.AddWithValue("$owner", (object?)root.OwnerDeviceId ?? DBNull.Value);
            // The revision, review flag and previous peer list are packed into one JSON column and
            // unpacked by `ReadRoot`.
            command.Parameters.AddWithValue("$review", JsonSerializer.Serialize(new ReviewConfig(root.ConfigurationRevision, root.NeedsReview, root.PreviousPeerDeviceIds)));
            command.ExecuteNonQuery();
        }
    }
    /// <summary>
    /// Changes only the pause flag; if no row has this id the update touches zero rows and an
    /// ArgumentException is thrown.
    /// </summary>
    public void SetPaused(string rootId, bool paused)
    {
        lock (_gate)
        {
            using var command = _connection.CreateCommand();
            command.CommandText = "UPDATE synced_roots SET is_paused=$paused WHERE root_id=$id";
            command.Parameters.AddWithValue("$id", rootId);
            command.Parameters.AddWithValue("$paused", paused ? 1 : 0);
            if (command.ExecuteNonQuery() != 1) throw new ArgumentException("Sync configuration not found.", nameof(rootId));
        }
    }


    /// <summary>
    /// Deletes the root with its file records, tombstones and statuses, and remembers its id so a
    /// peer's later setup for it can be refused. Files on disk are left alone.
    /// </summary>
    public void RemoveRoot(string rootId, DateTimeOffset removedUtc)
    {
        lock (_gate)
        {
            using var command = _connection.CreateCommand();
            // The removal record is an upsert, so removing the same id twice just moves its
            // removal time forward.
            command.CommandText = "DELETE FROM synced_roots WHERE root_id=$id; DELETE FROM synced_root_files WHERE root_id=$id; DELETE FROM synced_root_tombstones WHERE root_id=$id; DELETE FROM synced_root_peer_status WHERE root_id=$id; INSERT INTO synced_root_removed VALUES($id,$removed) ON CONFLICT(root_id) DO UPDATE SET removed_utc_ms=excluded.removed_utc_ms";
            command.Parameters.AddWithValue("$id", rootId);
            command.Parameters.AddWithValue("$removed", removedUtc.ToUnixTimeMilliseconds());
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Stays true after removal: nothing in this class deletes from `synced_root_removed`, and
    /// `UpsertRoot` does not consult it.
    /// </summary>
    public bool IsRemoved(string rootId)
    {
        lock (_gate)
        {
            using var command = _connection.CreateCommand();
            command.CommandText = "SELECT 1 FROM synced_root_removed WHERE root_id=$id";
            command.Parameters.AddWithValue("$id", rootId);
            return command.ExecuteScalar() is not null;
        }
    }

    /// <summary>
    /// Returns the manifest rows for one root in no set order; an unknown root gives an empty list.
    /// </summary>
    public IReadOnlyList<SyncedRootFile> Files(string rootId)
    {
        lock (_gate)
        {
            using var command = _connection.CreateCommand();
            command.CommandText = "SELECT root_id,relative_path,sha256,size_bytes,modified_utc_ms,operation_id,version_json FROM synced_root_files WHERE root_id=$id";
            command.Parameters.AddWithValue("$id", rootId);
            using var reader = command.ExecuteReader();
            var files = new List<SyncedRootFile>();
            while (reader.Read()) files.Add(new() { RootId=reader.GetString(0), RelativePath=reader.GetString(1), Sha256Hex=reader.GetString(2), SizeBytes=reader.GetInt64(3), ModifiedUtcMs=reader.GetInt64(4), OperationId=reader.GetString(5), Version=JsonSerializer.Deserialize<Dictionary<string, long>>(reader.GetString(6))! });
            return files;
        }
    }

    public SyncedRootFile? GetFile(string rootId, string relativePath)
    {
        lock (_gate)
        {
            using var command = _connection.CreateCommand();
            command.CommandText = "SELECT root_id,relative_path,sha256,size_bytes,modified_utc_ms,operation_id,version_json FROM synced_root_files WHERE root_id=$id AND relative_path=$path";
            command.Parameters.AddWithValue("$id", rootId);
            command.Parameters.AddWithValue("$path", relativePath);
            using var reader = command.ExecuteReader();
            // Unlike `Files`, a version column holding JSON null becomes an empty map here instead
            // of null.
            return reader.Read() ? new() { RootId=reader.GetString(0), RelativePath=reader.GetString(1), Sha256Hex=reader.GetString(2), SizeBytes=reader.GetInt64(3), ModifiedUtcMs=reader.GetInt64(4), OperationId=reader.GetString(5), Version=JsonSerializer.Deserialize<Dictionary<string, long>>(reader.GetString(6)) ?? [] } : null;
        }
    }

    /// <summary>
    /// Records a live file, replacing any earlier hash, size, time, operation and version for the
    /// same path, then deletes its tombstone so the path is no longer treated as deleted.
    /// </summary>
    public void UpsertFile(SyncedRootFile file)
    {
        lock (_gate)
        {
            using var command = _connection.CreateCommand();
            command.CommandText = "INSERT INTO synced_root_files(root_id,relative_path,sha256,size_bytes,modified_utc_ms,operation_id,version_json)\nVALUES($root,$path,$sha,$size,$modified,$op,$version)\nON CONFLICT(root_id,relative_path) DO UPDATE SET sha256=excluded.sha256,size_bytes=excluded.size_bytes,\nmodified_utc_ms=excluded.modified_utc_ms,operation_id=excluded.operation_id,version_json=excluded.version_json";
            command.Parameters.AddWithValue("$root", file.RootId); command.Parameters.AddWithValue("$path", file.RelativePath); command.Parameters.AddWithValue("$sha", file.Sha256Hex); command.Parameters.AddWithValue("$size", file.SizeBytes); command.Parameters.AddWithValue("$modified", file.ModifiedUtcMs); command.Parameters.AddWithValue("$op", file.OperationId); command.Parameters.AddWithValue("$version", JsonSerializer.Serialize(file.Version)); command.ExecuteNonQuery();
            using var delete = _connection.CreateCommand(); delete.CommandText = "DELETE FROM synced_root_tombstones WHERE root_id=$root AND relative_path=$path"; delete.Parameters.AddWithValue("$root", file.RootId); delete.Parameters.AddWithValue("$path", file.RelativePath); delete.ExecuteNonQuery();
        }
    }


    /// <summary>
    /// Marks a path as deleted: first drops its manifest row, then inserts or refreshes the
    /// tombstone with the new operation, time and version.
    /// </summary>
    public void Tombstone(SyncedRootTombstone tombstone)
    {
        lock (_gate)
        {
            using var delete = _connection.CreateCommand();
            delete.CommandText = "DELETE FROM synced_root_files WHERE root_id=$root AND relative_path=$path";
            delete.Parameters.AddWithValue("$root", tombstone.RootId);
            delete.Parameters.AddWithValue("$path", tombstone.RelativePath);
            delete.ExecuteNonQuery();
            using var command = _connection.CreateCommand();
            command.CommandText = "INSERT INTO synced_root_tombstones(root_id,relative_path,operation_id,deleted_utc_ms,version_json)\nVALUES($root,$path,$op,$deleted,$version) ON CONFLICT(root_id,relative_path) DO UPDATE SET operation_id=excluded.operation_id,deleted_utc_ms=excluded.deleted_utc_ms,version_json=excluded.version_json";
            command.Parameters.AddWithValue("$root", tombstone.RootId); command.Parameters.AddWithValue("$path", tombstone.RelativePath); command.Parameters.AddWithValue("$op", tombstone.OperationId); command.Parameters.AddWithValue("$deleted", tombstone.DeletedUtcMs); command.Parameters.AddWithValue("$version", JsonSerializer.Serialize(tombstone.Version)); command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Lists the deletion records for one root; `RootId` is filled from the argument because the
    /// query does not select that column.
    /// </summary>
    public IReadOnlyList<SyncedRootTombstone> Tombstones(string rootId)
    {
        lock (_gate)
        {
            using var command = _connection.CreateCommand(); command.CommandText = "SELECT relative_path,operation_id,deleted_utc_ms,version_json FROM synced_root_tombstones WHERE root_id=$root"; command.Parameters.AddWithValue("$root", rootId);
            using var reader = command.ExecuteReader(); var tombstones = new List<SyncedRootTombstone>(); while (reader.Read()) tombstones.Add(new() { RootId = rootId, RelativePath = reader.GetString(0), OperationId = reader.GetString(1), DeletedUtcMs = reader.GetInt64(2), Version = JsonSerializer.Deserialize<Dictionary<string, long>>(reader.GetString(3))! }); return tombstones;
        }
    }

    /// <summary>
    /// Builds a root from a row laid out as in the SELECTs of `Roots` and `GetRoot`. A row still
    /// holding the default '{}' review JSON yields revision 0, no review needed and an empty
    /// previous-peer list, because missing JSON properties take the record's parameter defaults.
    /// </summary>
    private static SyncedRoot ReadRoot(SqliteDataReader reader)
    {
        var peers = JsonSerializer.Deserialize<string[]>(reader.GetString(4)) ?? [];
        var review = JsonSerializer.Deserialize<ReviewConfig>(reader.GetString(10))!;
        return new SyncedRoot { RootId = reader.GetString(0), DisplayName = reader.GetString(1), LocalPath = reader.GetString(2), SingleFileName = reader.IsDBNull(3) ? null : reader.GetString(3), PeerDeviceIds = peers, CreatedUtc = DateTimeOffset.FromUnixTimeMilliseconds(reader.GetInt64(5)), UseSameFolderOnPeers = reader.GetInt64(6) != 0, DestinationFolders = JsonSerializer.Deserialize<Dictionary<string, string>>(reader.GetString(7))!, OwnerDeviceId = reader.IsDBNull(8) ? null : reader.GetString(8), IsPaused = reader.GetInt64(9) != 0, ConfigurationRevision = review.Revision, NeedsReview = review.NeedsReview, PreviousPeerDeviceIds = review.PreviousPeers ?? [] };
    }
    /// <summary>
    /// Forgets every file and tombstone for the root while keeping the root row and its peer
    /// statuses, so the next scan starts from an empty manifest.
    /// </summary>
    public void ClearManifest(string rootId)
    {
        lock (_gate)
        {
            using var command = _connection.CreateCommand();
            command.CommandText = "DELETE FROM synced_root_files WHERE root_id=$id; DELETE FROM synced_root_tombstones WHERE root_id=$id";
            command.Parameters.AddWithValue("$id", rootId);
            command.ExecuteNonQuery();
        }
    }

    public void SaveStatus(SyncedRootPeerStatus status)
    {
        lock (_gate)
        {
            using var command = _connection.CreateCommand();
            // The column-less INSERT depends on the table's column order: root_id, peer_id, state,
            // detail. Saving a second status for the same root and peer overwrites the first.
            command.CommandText = "INSERT INTO synced_root_peer_status VALUES($root,$peer,$state,$detail) ON CONFLICT(root_id,peer_id) DO UPDATE SET state=excluded.state,detail=excluded.detail";
            command.Parameters.AddWithValue("$root", status.RootId); command.Parameters.AddWithValue("$peer", status.PeerDeviceId); command.Parameters.AddWithValue("$state", status.State); command.Parameters.AddWithValue("$detail", status.Detail);
            command.ExecuteNonQuery();
        }
    }
    /// <summary>
    /// Returns the statuses of every root and peer in no set order.
    /// </summary>
    public IReadOnlyList<SyncedRootPeerStatus> Statuses()
    {
        lock (_gate)
        {
            using var command = _connection.CreateCommand();
            command.CommandText = "SELECT root_id,peer_id,state,detail FROM synced_root_peer_status";
            using var reader = command.ExecuteReader();
            var values = new List<SyncedRootPeerStatus>();
            while (reader.Read()) values.Add(new(reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetString(3)));
            return values;
        }
    }

    /// <summary>
    /// JSON shape of `review_config_json`; the parameter defaults supply values for properties
    /// missing from older rows.
    /// </summary>
    private sealed record ReviewConfig(long Revision = 0, bool NeedsReview = false, IReadOnlyList<string>? PreviousPeers = null);
    /// <summary>
    /// Waits for any running command before closing the connection; calls made after this fail on
    /// the disposed connection.
    /// </summary>
    public void Dispose() { lock (_gate) _connection.Dispose(); }
}
