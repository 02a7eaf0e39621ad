/*
 * The comparison a sync group's owner reviews before syncing starts. Each member device reports
 * one SyncReviewCopy per path it knows (with no hash for an absent or deleted file); SyncReview
 * puts them side by side, in ordinal path order, and tells which paths differ in content. It also
 * gives the version each chosen outcome carries, which is newer than every device's history.
 */
using SwarmCore.Abstractions.FileSync;

namespace CyriNix.Core.Sync;

/// <summary>One device's view of one path: a null Sha256 means the file is absent or deleted there.</summary>
public sealed record SyncReviewCopy
{
    public string RelativePath { get; init; } = string.Empty;
    public string? Sha256 { get; init; }
    public long SizeBytes { get; init; }
    public long ModifiedUtcMs { get; init; }
    public IReadOnlyDictionary<string, long> Version { get; init; } = new Dictionary<string, long>();
}

/// <summary>One member's manifest, or the error that kept it from being read.</summary>
public sealed record SyncReviewDevice(string DeviceId, string DisplayName, IReadOnlyList<SyncReviewCopy> Files, string? Error = null)
{
    public bool IsAvailable => Error is null;
}

/// <summary>Every member's manifest for one group at one configuration revision.</summary>
public sealed class SyncReview
{
    public SyncReview(string rootId, long revision, IReadOnlyList<SyncReviewDevice> devices)
    {
        RootId = rootId;
        Revision = revision;
        Devices = devices;
        Paths = devices.SelectMany(d => d.Files).Select(f => f.RelativePath)
            .Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).ToArray();
    }

    public string RootId { get; }
    public long Revision { get; }
    public IReadOnlyList<SyncReviewDevice> Devices { get; }
    /// <summary>Every path any device listed, sorted ordinally, so two reads of unchanged devices compare equal.</summary>
    public IReadOnlyList<string> Paths { get; }
    /// <summary>True when every device's manifest was read.</summary>
    public bool IsComplete => Devices.All(d => d.IsAvailable);

    /// <summary>True when the devices hold different contents for the path (absent counts as a content).</summary>
    public bool Differs(string path) =>
        Devices.Select(d => Copy(d.DeviceId, path).Sha256?.ToUpperInvariant()).Distinct().Count() > 1;

    /// <summary>The device's copy of the path; a device that does not list it gets an absent copy.</summary>
    public SyncReviewCopy Copy(string deviceId, string path) =>
        (Devices.FirstOrDefault(d => d.DeviceId == deviceId) ?? throw new ArgumentException("That device is not part of this review.", nameof(deviceId)))
        .Files.FirstOrDefault(f => f.RelativePath == path) ?? new SyncReviewCopy { RelativePath = path };

    /// <summary>
    /// Every device's history for the path merged, then advanced for the resolving device, so the
    /// outcome is newer than each copy it replaces.
    /// </summary>
    public IReadOnlyDictionary<string, long> ResolutionVersion(string path, string localDeviceId) =>
        SyncVersion.Next(Devices.Aggregate((IReadOnlyDictionary<string, long>)new Dictionary<string, long>(),
            (merged, d) => SyncVersion.Merge(merged, Copy(d.DeviceId, path).Version)), localDeviceId);

    /// <summary>
    /// Same path, content, size and history. The modified time is left out: installing a chosen
    /// copy on another device gives it that device's own write time.
    /// </summary>
    public static bool SameSnapshot(SyncReviewCopy a, SyncReviewCopy b) =>
        a.RelativePath == b.RelativePath && string.Equals(a.Sha256, b.Sha256, StringComparison.OrdinalIgnoreCase)
        && a.SizeBytes == b.SizeBytes && a.Version.Count == b.Version.Count
        && a.Version.All(p => b.Version.TryGetValue(p.Key, out var v) && v == p.Value);
}
