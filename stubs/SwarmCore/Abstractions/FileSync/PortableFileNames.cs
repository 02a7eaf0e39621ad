/*
 * Stands in for SwarmCore.Abstractions.FileSync.PortableFileNames of the maker's SwarmCore library
 * (not available). The naming rules that keep a file name valid on Windows, macOS and Linux alike:
 * no folder part, none of the characters Windows forbids, no control characters, no trailing dot or
 * space, and none of the DOS device names (CON, NUL, COM1, ...), with or without an extension.
 */
namespace SwarmCore.Abstractions.FileSync;

/// <summary>File-name rules that hold on every platform CyriNix runs on.</summary>
public static class PortableFileNames
{
    private const string Fallback = "file";
    private static readonly char[] Forbidden = ['<', '>', ':', '"', '/', '\\', '|', '?', '*'];
    private static readonly string[] DeviceNames = ["CON", "PRN", "AUX", "NUL", "CONIN$", "CONOUT$"];

    /// <summary>
    /// A safe base name for <paramref name="name"/>: only its last path segment, forbidden and
    /// control characters replaced by '_', trailing dots and spaces trimmed, a device name prefixed
    /// with '_', and "file" for what is left empty (or "." / "..").
    /// </summary>
    public static string Sanitize(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return Fallback;
        var lastSep = name.LastIndexOfAny(['/', '\\']);
        var baseName = lastSep >= 0 ? name[(lastSep + 1)..] : name;
        var chars = baseName.Select(c => char.IsControl(c) || Forbidden.Contains(c) ? '_' : c).ToArray();
        var clean = new string(chars).Trim().TrimEnd('.', ' ');
        if (clean.Length == 0 || clean.All(c => c == '.')) return Fallback;
        return IsWindowsReservedName(clean) ? "_" + clean : clean;
    }

    /// <summary>True for CON, PRN, AUX, NUL, COM0-9, LPT0-9 (also ¹²³) and the console names, ignoring case and any extension.</summary>
    public static bool IsWindowsReservedName(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return false;
        var stem = name.Split('.')[0].TrimEnd(' ');
        if (DeviceNames.Contains(stem, StringComparer.OrdinalIgnoreCase)) return true;
        return stem.Length == 4
            && (stem.StartsWith("COM", StringComparison.OrdinalIgnoreCase) || stem.StartsWith("LPT", StringComparison.OrdinalIgnoreCase))
            && (char.IsAsciiDigit(stem[3]) || stem[3] is '¹' or '²' or '³');
    }
}
