/*
 * Turns synced roots, per-peer sync statuses and paired peers into sorted dashboard rows, each
 * with one state label, a readable multi-line description and a JSON dump. BuildRows does all the
 * joining: it resolves device names, keeps only statuses from remote peers still listed on the
 * root, and picks the state by a fixed precedence. Matches filters rows by search text, and
 * Summary counts rows for a heading line. Nothing is kept between calls.
 */
using CyriNix.Core.Pairing;
using CyriNix.Core.Sync;

namespace CyriNix.Core.Services;

public sealed record SyncedFilesDashboardRow(
    SyncedRoot Root,
    string State,
    string LocalItemPath,
    string Devices,
    string Readable,
    string RawJson,
    bool CanReview,
    bool CanPause);

/// <summary>Pure presentation/model code for the CyriNix → Synced files dashboard.</summary>
public static class SyncedFilesDashboard
{
    public static IReadOnlyList<SyncedFilesDashboardRow> BuildRows(
        IReadOnlyList<SyncedRoot> roots,
        IReadOnlyList<SyncedRootPeerStatus> statuses,
        IReadOnlyList<PairedPeer> peers,
        string localDeviceId,
        string localDisplayName)
    {
        // This device shows its own name with a suffix; an unknown peer falls back to
        // CyriNixDashboard.ShortId(id, 10).
        string PeerName(string id) => id == localDeviceId
            ? localDisplayName + " (this device)"
            : peers.FirstOrDefault(p => p.DeviceId == id)?.DisplayName ?? CyriNixDashboard.ShortId(id, 10);

        // Rows are ordered by display name ignoring case, with the root id breaking ties so the
        // order is stable.
        return roots.OrderBy(r => r.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(r => r.RootId)
            .Select(root =>
            {
                bool localEnrolled = root.PeerDeviceIds.Contains(localDeviceId);
                // Remote ids exclude this device and duplicates, so statuses from devices no
                // longer in the root are dropped below.
                string[] remoteIds = root.PeerDeviceIds.Where(id => id != localDeviceId).Distinct().ToArray();
                SyncedRootPeerStatus[] currentStatuses = statuses
                    .Where(s => s.RootId == root.RootId && remoteIds.Contains(s.PeerDeviceId))
                    .ToArray();
                // The first matching test wins. Example: enrolled, not paused, no review, no
                // conflict, two remote peers where one has no status yet gives "Waiting". Mixed
                // states such as "Connected" plus another label also end in "Waiting".
                string state = !localEnrolled ? "Removed here"
                    : root.IsPaused ? "Paused here"
                    : root.NeedsReview ? "Needs review"
                    : currentStatuses.Any(s => s.State == "Conflict") ? "Conflict"
                    : currentStatuses.Any(s => s.State is "Needs attention" or "Needs update") ? "Needs attention"
                    : remoteIds.Length == 0 ? "No peers"
                    : remoteIds.Any(id => !currentStatuses.Any(s => s.PeerDeviceId == id)
                        || !peers.Any(p => p.DeviceId == id && CyriNixDashboard.IsOnline(p))) ? "Waiting"
                    : currentStatuses.All(s => s.State == "Synced") ? "Synced"
                    : currentStatuses.All(s => s.State is "Connected" or "Synced") ? "Monitoring"
                    : "Waiting";
                string local = root.SingleFileName is null ? root.LocalPath : Path.Combine(root.LocalPath, root.SingleFileName);
                // Only an enrolled owner device may review; this becomes CanReview, while CanPause
                // is just enrollment.
                bool owner = localEnrolled && root.OwnerDeviceId == localDeviceId;
                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"Status: {state}");
                sb.AppendLine($"{(root.SingleFileName is not null ? "File" : "Folder")}: {local}");
                sb.AppendLine("Changes sync in both directions after the copies have been reviewed.");
                if (root.NeedsReview)
                    sb.AppendLine("Automatic updates are held until review establishes matching copies.");
                if (root.IsPaused)
                    sb.AppendLine("Sync is paused on this device. Files are kept.");
                if (!localEnrolled)
                    sb.AppendLine("This device was removed from the group. Local files are kept.");
                sb.AppendLine();
                sb.AppendLine("Devices and destination folders:");
                foreach (string id in root.PeerDeviceIds.Distinct())
                {
                    var status = currentStatuses.FirstOrDefault(s => s.PeerDeviceId == id);
                    // Destination order: the local path for this device, then an explicit
                    // destination, then the same path if peers share it, else a generic label.
                    string copy = id == localDeviceId
                        ? root.LocalPath
                        : root.DestinationFolders.GetValueOrDefault(id)
                            ?? (root.UseSameFolderOnPeers ? root.LocalPath : "Managed sync folder on that device");
                    sb.AppendLine($"{PeerName(id)}: {copy}");
                    if (id != localDeviceId)
                    {
                        var peer = peers.FirstOrDefault(p => p.DeviceId == id);
                        sb.AppendLine($"  {(peer is not null && CyriNixDashboard.IsOnline(peer) ? "Online" : "Offline / not reachable")} | {status?.State ?? "Waiting"}");
                        if (!string.IsNullOrWhiteSpace(status?.Detail)) sb.AppendLine($"  {status!.Detail}");
                    }
                }
                sb.AppendLine();
                // With an owner, review is pointed to that device by name.
                sb.AppendLine(root.OwnerDeviceId is { } ownerId ? $"Review copies and edit destinations on {PeerName(ownerId)}." : "Use Keep in sync from the file manager to configure reviewed destinations.");
                sb.AppendLine("Concurrent edits are preserved for review; the newest timestamp alone does not choose a winner.");
                // Devices lists remote peers only, and the JSON holds the root with its filtered
                // statuses.
                return new SyncedFilesDashboardRow(root, state, local, string.Join(", ", remoteIds.Select(PeerName)), sb.ToString().TrimEnd(), CyriNixDashboard.ToJson(new { root, status = currentStatuses }), owner, localEnrolled);
            })
            .ToArray();
    }

    /// <summary>
    /// A blank needle matches every row; otherwise either text must contain it, ignoring case.
    /// </summary>
    public static bool Matches(SyncedFilesDashboardRow row, string needle)
        => string.IsNullOrWhiteSpace(needle)
            || row.Readable.Contains(needle, StringComparison.OrdinalIgnoreCase)
            || row.Root.DisplayName.Contains(needle, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Counts come from the root flags, not the state label, so a removed root that is paused still
    /// counts as paused.
    /// </summary>
    public static string Summary(IReadOnlyList<SyncedFilesDashboardRow> rows)
        => rows.Count == 0
            ? "No synced files yet — choose Keep in sync from the file manager."
            : $"{rows.Count} files / folders | {rows.Count(r => r.Root.NeedsReview)} need review | {rows.Count(r => r.Root.IsPaused)} paused here";
}
