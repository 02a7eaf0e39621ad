/*
 * Provides the per-user folders the app uses and a one-time copy of data from the older PasteBuddy
 * locations into them. Each folder getter builds on the profile folder and falls back to a
 * subfolder of the local application-data directory when no profile path is reported.
 * MigrateLegacyDataIfNeeded copies only into an empty target. It copies the two databases with
 * their sidecar files, the first-run flag, and the shared and drop folders. It then rewrites the
 * stored "shared_folders" setting in the copied peers database so its paths and names point at the
 * new locations.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace CyriNix.Core.Services;

public static class CyriNixPaths
{
    public const string AppName = "CyriNix";
    private const string LegacyAppName = "PasteBuddy";

    public static string DefaultDataDirectory()
        => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), AppName);

    public static string LegacyDataDirectory()
        => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), LegacyAppName);

    /// <summary>
    /// Falls back to "drops" under the data directory when the profile folder is empty, so the
    /// result is never a relative path.
    /// </summary>
    public static string DefaultFileDropFolder()
    {
        var userProfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
        return string.IsNullOrEmpty(userProfile)
            ? Path.Combine(DefaultDataDirectory(), "drops")
            : Path.Combine(userProfile, "Downloads", AppName);
    }

    public static string LegacyFileDropFolder()
    {
        var userProfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
        return string.IsNullOrEmpty(userProfile)
            ? Path.Combine(LegacyDataDirectory(), "drops")
            : Path.Combine(userProfile, "Downloads", LegacyAppName);
    }

    public static string DefaultSharedFolder()
    {
        var userProfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
        return string.IsNullOrEmpty(userProfile)
            ? Path.Combine(DefaultDataDirectory(), "Shared")
            : Path.Combine(userProfile, "CyriNix Shared");
    }

    public static string DefaultSyncedRootFolder()
    {
        var userProfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
        return string.IsNullOrEmpty(userProfile)
            ? Path.Combine(DefaultDataDirectory(), "Synced")
            : Path.Combine(userProfile, "Documents", AppName, "Synced");
    }

    public static string LegacySharedFolder()
    {
        var userProfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
        return string.IsNullOrEmpty(userProfile)
            ? Path.Combine(LegacyDataDirectory(), "Shared")
            : Path.Combine(userProfile, "PasteBuddy Shared");
    }

    /// <summary>
    /// Returns false without touching anything when there is no legacy directory or the target
    /// already holds any entry, so data created under the new name is never overwritten. It returns
    /// true once copying ran, even if some legacy files were absent or the settings rewrite failed.
    /// </summary>
    public static bool MigrateLegacyDataIfNeeded(LegacyCyriNixMigrationPaths? paths = null)
    {
        paths ??= LegacyCyriNixMigrationPaths.Default();
        if (!Directory.Exists(paths.LegacyDataDirectory)) return false;
        if (Directory.Exists(paths.TargetDataDirectory) && Directory.EnumerateFileSystemEntries(paths.TargetDataDirectory).Any()) return false;

        Directory.CreateDirectory(paths.TargetDataDirectory);

        // Each database is copied with its "-wal" and "-shm" files, because in SQLite's WAL mode
        // recent commits can still sit in the "-wal" file and copying the main file alone could
        // lose them.
        CopyLegacyFileSet(paths, "peers.db");
        CopyLegacyFileSet(paths, "clip-history.db");
        CopyIfExists(
            Path.Combine(paths.LegacyDataDirectory, "first-run-complete.flag"),
            Path.Combine(paths.TargetDataDirectory, "first-run-complete.flag"));
        CopyDirectoryContentsIfNeeded(paths.LegacySharedFolder, paths.TargetSharedFolder);
        CopyDirectoryContentsIfNeeded(paths.LegacyFileDropFolder, paths.TargetFileDropFolder);
        // Must run after the copies, because it edits the target copy of peers.db, not the legacy
        // one.
        RewriteLegacySettings(paths);
        return true;
    }

    private static void CopyLegacyFileSet(LegacyCyriNixMigrationPaths paths, string fileName)
    {
        CopyIfExists(
            Path.Combine(paths.LegacyDataDirectory, fileName),
            Path.Combine(paths.TargetDataDirectory, fileName));
        CopyIfExists(
            Path.Combine(paths.LegacyDataDirectory, fileName + "-wal"),
            Path.Combine(paths.TargetDataDirectory, fileName + "-wal"));
        CopyIfExists(
            Path.Combine(paths.LegacyDataDirectory, fileName + "-shm"),
            Path.Combine(paths.TargetDataDirectory, fileName + "-shm"));
    }

    /// <summary>
    /// Skips when the source is missing or the destination already exists, and copies without
    /// overwrite. Repeated or overlapping copies therefore keep whatever file reached the
    /// destination first.
    /// </summary>
    private static void CopyIfExists(string source, string destination)
    {
        if (!File.Exists(source) || File.Exists(destination)) return;
        var directory = Path.GetDirectoryName(destination);
        if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
        File.Copy(source, destination, overwrite: false);
    }

    /// <summary>
    /// Does nothing when the source is missing or resolves to the destination, so a folder never
    /// copies into itself.
    /// </summary>
    private static void CopyDirectoryContentsIfNeeded(string source, string destination)
    {
        if (!Directory.Exists(source) || SamePath(source, destination)) return;
        Directory.CreateDirectory(destination);
        // The directory tree is recreated before any files are copied, so empty subfolders survive
        // the copy as well.
        foreach (var directory in Directory.EnumerateDirectories(source, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(source, directory);
            Directory.CreateDirectory(Path.Combine(destination, relative));
        }

        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(source, file);
            CopyIfExists(file, Path.Combine(destination, relative));
        }
    }

    private static void RewriteLegacySettings(LegacyCyriNixMigrationPaths paths)
    {
        var peersPath = Path.Combine(paths.TargetDataDirectory, "peers.db");
        if (!File.Exists(peersPath)) return;

        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = peersPath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Shared
        };

        // A SqliteException is swallowed, so a missing table or a locked or corrupt database
        // leaves the setting unchanged without failing the migration.
        try
        {
            using var conn = new SqliteConnection(builder.ToString());
            conn.Open();
            RewriteSetting(conn, "shared_folders", value => RewriteLegacyPaths(value, paths));
        }
        catch (SqliteException) { }
    }

    private static void RewriteSetting(SqliteConnection connection, string key, System.Func<string, string> rewrite)
    {
        using var read = connection.CreateCommand();
        read.CommandText = "SELECT v FROM local_identity WHERE k = $k";
        read.Parameters.AddWithValue("$k", key);
        // Returns without writing when the row is missing, when its value is not a string, or when
        // the value is empty.
        if (read.ExecuteScalar() is not string value || string.IsNullOrEmpty(value)) return;

        var rewritten = rewrite(value);
        // Skips the UPDATE when the rewrite found nothing to replace.
        if (string.Equals(value, rewritten, System.StringComparison.Ordinal)) return;

        using var write = connection.CreateCommand();
        write.CommandText = "UPDATE local_identity SET v = $v WHERE k = $k";
        write.Parameters.AddWithValue("$k", key);
        write.Parameters.AddWithValue("$v", rewritten);
        write.ExecuteNonQuery();
    }

    /// <summary>
    /// Replaces the JSON-escaped forms of each path before the raw forms. On Windows a stored JSON
    /// path such as C:\\Users\\a\\PasteBuddy keeps doubled backslashes, which a raw
    /// C:\Users\a\PasteBuddy would not match. The data directory is replaced before the shared and
    /// drop folders, so the profile-less fallbacks under it are already moved along with it. Path
    /// replacements ignore case only on Windows, and the final fixed-name replacements are always
    /// case-sensitive.
    /// </summary>
    private static string RewriteLegacyPaths(string value, LegacyCyriNixMigrationPaths paths)
        => value
            .Replace(JsonEscaped(paths.LegacyDataDirectory), JsonEscaped(paths.TargetDataDirectory), System.StringComparison.Ordinal)
            .Replace(JsonEscaped(paths.LegacySharedFolder), JsonEscaped(paths.TargetSharedFolder), System.StringComparison.Ordinal)
            .Replace(JsonEscaped(paths.LegacyFileDropFolder), JsonEscaped(paths.TargetFileDropFolder), System.StringComparison.Ordinal)
            .Replace(paths.LegacyDataDirectory, paths.TargetDataDirectory, PathComparison)
            .Replace(paths.LegacySharedFolder, paths.TargetSharedFolder, PathComparison)
            .Replace(paths.LegacyFileDropFolder, paths.TargetFileDropFolder, PathComparison)
            .Replace("/Applications/PasteBuddy.app", "/Applications/CyriNix.app", System.StringComparison.Ordinal)
            .Replace("PasteBuddy.Mcp", "CyriNix.Mcp", System.StringComparison.Ordinal)
            .Replace("PasteBuddy.Mac", "CyriNix.Mac", System.StringComparison.Ordinal)
            .Replace("PasteBuddy.ClaudeCodeLatest", "CyriNix.ClaudeCodeLatest", System.StringComparison.Ordinal);

    /// <summary>
    /// Serializes the path as a JSON string and strips the surrounding quotes, giving the form it
    /// takes inside a stored JSON value.
    /// </summary>
    private static string JsonEscaped(string value)
        => JsonSerializer.Serialize(value).Trim('"');

    /// <summary>
    /// Compares absolute paths with trailing separators removed, so "C:\x\" and "C:\x" count as the
    /// same.
    /// </summary>
    private static bool SamePath(string left, string right)
        => string.Equals(
            Path.GetFullPath(left).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
            Path.GetFullPath(right).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
            PathComparison);

    private static System.StringComparison PathComparison
        => System.OperatingSystem.IsWindows()
            ? System.StringComparison.OrdinalIgnoreCase
            : System.StringComparison.Ordinal;
}

/// <summary>
/// Holds each legacy folder paired with its target. Callers can migrate between other roots, and
/// Default supplies the real per-user locations.
/// </summary>
public sealed record LegacyCyriNixMigrationPaths(
    string LegacyDataDirectory,
    string TargetDataDirectory,
    string LegacySharedFolder,
    string TargetSharedFolder,
    string LegacyFileDropFolder,
    string TargetFileDropFolder)
{
    public static LegacyCyriNixMigrationPaths Default()
        => new(
            CyriNixPaths.LegacyDataDirectory(),
            CyriNixPaths.DefaultDataDirectory(),
            CyriNixPaths.LegacySharedFolder(),
            CyriNixPaths.DefaultSharedFolder(),
            CyriNixPaths.LegacyFileDropFolder(),
            CyriNixPaths.DefaultFileDropFolder());
}
