/*
 * Stands in for SwarmCore.Abstractions.FileSync.SyncPathPolicy of the maker's SwarmCore library (not
 * available). Rules for the paths of two-way sync: relative paths inside a synced folder travel as
 * '/'-separated segments with no "." or ".." and no absolute or drive part; a destination folder
 * chosen for a device is either absolute on that device's platform or "~" / "~/..." for its home.
 */
namespace SwarmCore.Abstractions.FileSync;

/// <summary>Path rules for synced folders.</summary>
public static class SyncPathPolicy
{
    /// <summary>
    /// True when <paramref name="destination"/> can name a folder on a device: "~" or "~/rest", or a
    /// fully qualified path for that device (a drive or UNC path for Windows, "/..." elsewhere),
    /// without "." or ".." segments or control characters.
    /// </summary>
    public static bool IsValidDestination(string destination, bool windows)
    {
        if (string.IsNullOrWhiteSpace(destination) || destination.Any(char.IsControl)) return false;
        var d = destination.Trim();
        string rest;
        if (d == "~") return true;
        if (d.StartsWith("~/", StringComparison.Ordinal) || (windows && d.StartsWith("~\\", StringComparison.Ordinal))) rest = d[2..];
        else if (windows && d.Length >= 3 && char.IsAsciiLetter(d[0]) && d[1] == ':' && d[2] is '\\' or '/') rest = d[3..];
        else if (windows && d.StartsWith(@"\\", StringComparison.Ordinal)) rest = d[2..];
        else if (!windows && d.StartsWith('/')) rest = d[1..];
        else return false;
        var segments = rest.Split(windows ? ['/', '\\'] : ['/'], StringSplitOptions.RemoveEmptyEntries);
        if (segments.Any(s => s is "." or "..")) return false;
        return !windows || segments.All(s => s.IndexOfAny(['<', '>', ':', '"', '|', '?', '*']) < 0);
    }

    /// <summary>The native folder for a destination: "~" and "~/rest" under <paramref name="home"/>, anything else as given.</summary>
    public static string ResolveDestination(string destination, string home, bool windows)
    {
        var d = destination.Trim();
        if (d == "~") return home;
        if (d.StartsWith("~/", StringComparison.Ordinal) || (windows && d.StartsWith("~\\", StringComparison.Ordinal)))
            return Path.Combine([home, .. d[2..].Split(['/', '\\'], StringSplitOptions.RemoveEmptyEntries)]);
        return d;
    }

    /// <summary>
    /// The wire form of a path relative to a synced folder: native separators become '/', empty
    /// segments drop out. Throws ArgumentException for an empty, absolute or drive-qualified path,
    /// a "." or ".." segment, or a control character.
    /// </summary>
    public static string NormalizeRelative(string relative)
    {
        if (string.IsNullOrWhiteSpace(relative) || relative.Any(char.IsControl))
            throw new ArgumentException("The relative path is empty or holds control characters.", nameof(relative));
        var unified = relative.Replace('\\', '/');
        if (unified.StartsWith('/') || Path.IsPathRooted(relative) || (unified.Length >= 2 && unified[1] == ':'))
            throw new ArgumentException($"Not a relative path: {relative}", nameof(relative));
        var segments = unified.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length == 0 || segments.Any(s => s is "." or ".."))
            throw new ArgumentException($"The relative path leaves its folder: {relative}", nameof(relative));
        return string.Join('/', segments);
    }
}
