/*
 * Normalizes Sync List entries and, for each enabled list that has peers, watches its file or
 * folder and sends each change to every peer through the transfer service. Watcher events pass
 * through QueueFromEvent into Queue. Queue keys pending work by list id and relative path, and a
 * newer request cancels the older one, so a burst of events within 750 ms ends in one send or
 * delete. Rebuild runs at construction and again whenever settings raise Changed, replacing every
 * watcher. SyncNow skips the delay and queues every current file, and Dispose unhooks settings and
 * cancels pending work.
 */
using System.Collections.Concurrent;
using CyriNix.Core.FileTransfer;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Services;

/// <summary>File or folder watched through Files \u2192 Sync List.</summary>
public sealed class SyncListDefinition
{
    public string Id { get; init; } = Guid.NewGuid().ToString("N");
    public string Name { get; init; } = string.Empty;
    public string SourcePath { get; init; } = string.Empty;
    public bool IsFolder { get; init; }
    public bool Enabled { get; init; } = true;
    public IReadOnlyList<string> PeerDeviceIds { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Returns null for a null item, a blank path, or a path that cannot be made absolute;
    /// otherwise returns a new copy with a canonical id, a name and a cleaned peer list.
    /// </summary>
    public static SyncListDefinition? Normalize(SyncListDefinition? item)
    {
        if (item == null || string.IsNullOrWhiteSpace(item.SourcePath)) return null;
        string source = item.SourcePath.Trim();
        try { source = Path.GetFullPath(source); } catch { return null; }

        // The id is kept only if it parses in 32-digit "N" form; a hyphenated GUID fails the parse
        // and gets a fresh id.
        string id = Guid.TryParseExact(item.Id, "N", out Guid parsed) ? parsed.ToString("N") : Guid.NewGuid().ToString("N");
        // Without a name, the last path segment after trailing separators are trimmed is used, so
        // "/data/docs/" gives "docs"; "/" trims to empty and falls back to "Sync list".
        string name = !string.IsNullOrWhiteSpace(item.Name) ? item.Name.Trim() : Path.GetFileName(source.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)) is { Length: > 0 } leaf ? leaf : "Sync list";
        return new SyncListDefinition {
            Id = id,
            Name = name,
            SourcePath = source,
            IsFolder = item.IsFolder,
            Enabled = item.Enabled,
            PeerDeviceIds = (item.PeerDeviceIds ?? Array.Empty<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToArray()
        };
    }
}

/// <summary>
/// Watches selected local files/folders and starts transfers to selected paired PCs.
/// </summary>
public sealed class SyncListService : IDisposable
{
    private readonly AppSettings _settings;
    private readonly FileTransferService _transfer;
    private readonly ILogger<SyncListService> _logger;
    private readonly ConcurrentDictionary<string, FileSystemWatcher> _watchers = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Maps "listId|relative" to the token of the one pending transfer for that key; replacing the
    /// token cancels the earlier request.
    /// </summary>
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _pending = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _gate = new();
    private bool _disposed;

    public SyncListService(AppSettings settings, FileTransferService transfer, ILogger<SyncListService> logger)
    {
        _settings = settings; _transfer = transfer; _logger = logger;
        _settings.Changed += Rebuild;
        Rebuild();
    }

    public void SyncNow(string listId)
    {
        // Peer count is not checked here; a list with no peers still enumerates its files, but
        // Queue's peer loop sends nothing.
        var list = _settings.SyncLists.FirstOrDefault(x => string.Equals(x.Id, listId, StringComparison.OrdinalIgnoreCase));
        if (list is null || !list.Enabled) return;
        // immediate: true bypasses the 750 ms debounce.
        foreach (var file in EnumerateFiles(list)) Queue(list, file.Source, file.Relative, false, immediate: true);
    }

    public void SyncAllNow()
    {
        foreach (var list in _settings.SyncLists.Where(x => x.Enabled)) SyncNow(list.Id);
    }

    private void Rebuild()
    {
        lock (_gate)
        {
            // All watchers are torn down and rebuilt from current settings, so removed or disabled
            // lists stop being watched.
            foreach (var watcher in _watchers.Values) watcher.Dispose();
            _watchers.Clear();
            foreach (var list in _settings.SyncLists.Where(x => x.Enabled && x.PeerDeviceIds.Count > 0))
            {
                try
                {
                    // A single file is watched through its parent directory with the file name as
                    // the filter; a folder is watched recursively with "*".
                    string root = list.IsFolder ? list.SourcePath : Path.GetDirectoryName(list.SourcePath)!;
                    if (string.IsNullOrWhiteSpace(root) || !Directory.Exists(root)) continue;
                    var watcher = new FileSystemWatcher(root) {
                        IncludeSubdirectories = list.IsFolder,
                        Filter = list.IsFolder ? "*" : Path.GetFileName(list.SourcePath),
                        NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                        EnableRaisingEvents = true
                    };
                    watcher.Changed += (_, e) => QueueFromEvent(list.Id, e.FullPath, false);
                    watcher.Created += (_, e) => QueueFromEvent(list.Id, e.FullPath, false);
                    watcher.Deleted += (_, e) => QueueFromEvent(list.Id, e.FullPath, true);
                    // A rename is sent as a delete of the old relative path followed by a send of
                    // the new one.
                    watcher.Renamed += (_, e) => { QueueFromEvent(list.Id, e.OldFullPath, true); QueueFromEvent(list.Id, e.FullPath, false); };
                    watcher.Error += (_, e) => _logger.LogWarning(e.GetException(), "Sync List watcher failed for {List}.", list.Name);
                    _watchers[list.Id] = watcher;
                }
                catch (Exception ex) { _logger.LogWarning(ex, "Could not watch Sync List {List}.", list.Name); }
            }
        }
    }

    private void QueueFromEvent(string listId, string path, bool deleted)
    {
        // The list is looked up again by id, so events from a list that has since been disabled or
        // removed are dropped.
        var list = _settings.SyncLists.FirstOrDefault(x => x.Enabled && string.Equals(x.Id, listId, StringComparison.OrdinalIgnoreCase));
        if (list is null || !TryRelative(list, path, out var relative)) return;
        // Changes to directories themselves are skipped; only files are sent, while deletions pass
        // through whatever they name.
        if (!deleted && Directory.Exists(path)) return;
        Queue(list, path, relative, deleted, false);
    }

    private void Queue(SyncListDefinition list, string path, string relative, bool deleted, bool immediate)
    {
        // For list id "abc" and relative "sub/a.txt", the key is "abc|sub/a.txt".
        string key = list.Id + "|" + relative;
        if (_pending.TryRemove(key, out var old)) { old.Cancel(); old.Dispose(); }
        var cts = new CancellationTokenSource();
        _pending[key] = cts;
        _ = Task.Run(async () =>
        {
            try
            {
                // If a newer request cancels this token during the delay, the
                // OperationCanceledException is caught below and nothing is sent.
                if (!immediate) await Task.Delay(TimeSpan.FromMilliseconds(750), cts.Token).ConfigureAwait(false);
                // A file that vanished during the delay is sent to peers as a delete.
                if (!deleted && !File.Exists(path)) deleted = true;
                foreach (var peerId in list.PeerDeviceIds)
                {
                    try
                    {
                        // A failure for one peer is logged at debug level and does not stop the
                        // other peers.
                        if (deleted) await _transfer.DeleteSyncFileAsync(peerId, list.Id, list.Name, relative, cts.Token).ConfigureAwait(false);
                        else await _transfer.SendSyncFileAsync(peerId, path, list.Id, list.Name, relative, cts.Token).ConfigureAwait(false);
                    }
                    catch (Exception ex) { _logger.LogDebug(ex, "Sync List {List} could not reach peer {Peer}.", list.Name, peerId); }
                }            }
            catch (OperationCanceledException) { }
            finally { if (_pending.TryRemove(new KeyValuePair<string, CancellationTokenSource>(key, cts))) cts.Dispose(); }
        });
    }


    private static IEnumerable<(string Source, string Relative)> EnumerateFiles(SyncListDefinition list)
    {
        if (!list.IsFolder) { if (File.Exists(list.SourcePath)) yield return (list.SourcePath, Path.GetFileName(list.SourcePath)); yield break; }
        if (!Directory.Exists(list.SourcePath)) yield break;
        // Reparse points such as symbolic links are skipped during recursion.
        foreach (var path in Directory.EnumerateFiles(list.SourcePath, "*", new EnumerationOptions { RecurseSubdirectories = true, AttributesToSkip = FileAttributes.ReparsePoint }))
            if (TryRelative(list, path, out var relative)) yield return (path, relative);
    }

    private static bool TryRelative(SyncListDefinition list, string path, out string relative)
    {
        relative = string.Empty;
        try
        {
            if (!list.IsFolder)
            {
                // A single-file list matches only its own full path, ignoring case on Windows.
                if (!string.Equals(Path.GetFullPath(path), list.SourcePath, OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)) return false;
                relative = Path.GetFileName(list.SourcePath);
                return !string.IsNullOrWhiteSpace(relative);
            }
            relative = Path.GetRelativePath(list.SourcePath, path);
            // Rejects the root itself and paths outside it: with root "/data", "/other/x" becomes
            // "../other/x" and is refused; a rooted result means a different volume.
            return !Path.IsPathRooted(relative) && relative is not "." and not ".." && !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }
        catch { return false; }
    }

    public void Dispose()
    {
        // A second call returns at once.
        if (_disposed) return;
        _disposed = true;
        _settings.Changed -= Rebuild;
        foreach (var watcher in _watchers.Values) watcher.Dispose();
        foreach (var cts in _pending.Values) { cts.Cancel(); cts.Dispose(); }
        _watchers.Clear(); _pending.Clear();
    }
}
