/*
 * Routes a dragged set of paths either to clipboard sync or to the file-transfer lane. Decide
 * removes blanks and duplicates, keeps only paths that exist as a folder or file, and sums the
 * file sizes. Any folder or a total above the size cap sends the drop to a device. The
 * one-argument overload binds the real file system; the other takes the three probes as delegates.
 */
namespace CyriNix.Core.Clipboard;

/// <summary>
/// Decides how a dragged set of paths should enter Quick Paste.
/// </summary>
public static class QuickPasteDropPolicy
{
    /// <summary>
    /// 64 × 1024 × 1024 = 67,108,864 bytes; the product fits in an int before being widened to
    /// long.
    /// </summary>
    public const long MaxClipboardDropBytes = 64 * 1024 * 1024;

    public static Decision Decide(IReadOnlyList<string> paths)
        => Decide(
            paths,
            File.Exists,
            Directory.Exists,
            path => new FileInfo(path).Length);

    public static Decision Decide(
        IReadOnlyList<string> paths,
        Func<string, bool> fileExists,
        Func<string, bool> directoryExists,
        Func<string, long> fileLength)
    {
        // Duplicate detection ignores case on Windows only, so "A.txt" and "a.txt" collapse there
        // but not elsewhere.
        var comparer = OperatingSystem.IsWindows()
            ? StringComparer.OrdinalIgnoreCase
            : StringComparer.Ordinal;
        var normalized = new HashSet<string>(comparer);
        var accepted = new List<string>();
        var totalFileBytes = 0L;
        var hasFolders = false;

        foreach (var raw in paths)
        {
            // Paths that are neither a folder nor an existing file are dropped silently without
            // affecting the route.
            if (string.IsNullOrWhiteSpace(raw) || !normalized.Add(raw))
            {
                continue;
            }

            if (directoryExists(raw))
            {
                hasFolders = true;
                accepted.Add(raw);
                continue;
            }

            if (fileExists(raw))
            {
                long length;
                try
                {
                    // A negative length counts as 0, and a size that cannot be read also counts as
                    // 0, so the file is still accepted and can ride the clipboard route.
                    length = Math.Max(0, fileLength(raw));
                }
                catch (IOException)
                {
                    length = 0;
                }
                catch (UnauthorizedAccessException)
                {
                    length = 0;
                }

                totalFileBytes += length;
                accepted.Add(raw);
            }
        }

        // A total of exactly 64 MiB still syncs; an empty or fully filtered input yields
        // ClipboardSync with no paths.
        if (!hasFolders && totalFileBytes <= MaxClipboardDropBytes)
        {
            return new Decision(Route.ClipboardSync, accepted, totalFileBytes, HasFolders: false);
        }

        return new Decision(Route.SendToDevice, accepted, totalFileBytes, hasFolders);
    }

    public enum Route
    {
        ClipboardSync,
        SendToDevice,
    }

    public sealed record Decision(
        Route Route,
        IReadOnlyList<string> Paths,
        long TotalFileBytes,
        bool HasFolders)
    {
        /// <summary>
        /// Null for clipboard sync; otherwise folders take precedence, so a large drop containing a
        /// folder reports the folder message.
        /// </summary>
        public string? Reason => Route == Route.SendToDevice
            ? HasFolders
                ? "Folders are sent with the file-transfer lane."
                : $"Drops over {MaxClipboardDropBytes / (1024L * 1024L)} MB are sent with the file-transfer lane."
            : null;
    }
}
