/*
 * Delegates name sanitising and reserved-name checks to PortableFileNames. It adds ResolveUnique,
 * which probes the file system for a free name beside the desired one so an incoming file never
 * replaces an existing file.
 */
using SwarmCore.Abstractions.FileSync;

namespace CyriNix.Core.FileTransfer;

/// <summary>
/// Sanitisation and collision handling for *incoming* file transfer: sanitise a
/// peer-supplied destination file name, then pick a non-clobbering path to write it at.
///
/// <para>The portable naming rules themselves live in <c>SwarmCore.Abstractions.FileSync.
/// PortableFileNames</c>.</para>
/// </summary>
public static class SafeFileNames
{
    /// <summary>
    /// Sanitises a peer-supplied destination file name into a safe <em>base name</em> (no
    /// path components).
    /// </summary>
    public static string Sanitize(string? name) => PortableFileNames.Sanitize(name);

    /// <inheritdoc cref="PortableFileNames.IsWindowsReservedName"/>
    public static bool IsWindowsReservedName(string name) => PortableFileNames.IsWindowsReservedName(name);

    /// <summary>
    /// Resolves <paramref name="desired"/> to a path that does not already exist, appending
    /// <c> (2)</c>, <c> (3)</c>, … (matching Windows Explorer's convention) before the
    /// extension until a free name is found. Never overwrites an existing file.
    /// </summary>
    public static string ResolveUnique(string desired)
    {
        // The desired path comes back as-is when nothing exists there, so the common case costs
        // one existence check.
        if (!File.Exists(desired)) return desired;

        var dir = Path.GetDirectoryName(desired) ?? string.Empty;
        var fileName = Path.GetFileNameWithoutExtension(desired);
        // A name with no extension gets an empty ext, so notes becomes notes (2).
        var ext = Path.GetExtension(desired);

        // Tries suffixes 2 through 999. For example, with report.pdf and report (2).pdf present,
        // the first free candidate is report (3).pdf.
        for (var i = 2; i < 1000; i++)
        {
            var candidate = Path.Combine(dir, $"{fileName} ({i}){ext}");
            if (!File.Exists(candidate)) return candidate;
        }

        // Pathologically many collisions — fall back to a random suffix so we never fail.
        return Path.Combine(dir, $"{fileName}-{Guid.NewGuid():N}{ext}");
    }
}
