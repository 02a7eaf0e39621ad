/*
 * Stands in for SwarmCore.Abstractions.FileSync.SyncVersion of the maker's SwarmCore library (not
 * available). A synced file's version is a version vector: per device id, how many changes that
 * device made. A device that changes the file raises its own counter (Next); two histories join by
 * taking each counter's larger value (Merge); one version has seen everything another has when
 * none of its counters is smaller (Dominates). When neither dominates, the edits were concurrent.
 */
namespace SwarmCore.Abstractions.FileSync;

/// <summary>Version vectors for synced files.</summary>
public static class SyncVersion
{
    /// <summary><paramref name="version"/> with <paramref name="deviceId"/>'s counter raised by one.</summary>
    public static IReadOnlyDictionary<string, long> Next(IReadOnlyDictionary<string, long>? version, string deviceId)
    {
        var next = new Dictionary<string, long>(version ?? new Dictionary<string, long>(), StringComparer.Ordinal);
        next[deviceId] = next.GetValueOrDefault(deviceId) + 1;
        return next;
    }

    /// <summary>Each device's larger counter from <paramref name="a"/> and <paramref name="b"/>.</summary>
    public static IReadOnlyDictionary<string, long> Merge(IReadOnlyDictionary<string, long>? a, IReadOnlyDictionary<string, long>? b)
    {
        var merged = new Dictionary<string, long>(a ?? new Dictionary<string, long>(), StringComparer.Ordinal);
        foreach (var (device, counter) in b ?? new Dictionary<string, long>())
            merged[device] = Math.Max(merged.GetValueOrDefault(device), counter);
        return merged;
    }

    /// <summary>True when <paramref name="a"/> has every counter of <paramref name="b"/> at least as high (equal versions dominate each other).</summary>
    public static bool Dominates(IReadOnlyDictionary<string, long>? a, IReadOnlyDictionary<string, long>? b)
        => (b ?? new Dictionary<string, long>()).All(entry => (a?.GetValueOrDefault(entry.Key) ?? 0) >= entry.Value);
}
