/*
 * Stands in for SwarmCore.Abstractions.FileSync.SwarmPath of the maker's SwarmCore library (not
 * available). A swarm path is how a peer names a file in another device's shared folders without
 * knowing its native layout: the shared folder's name, then '/'-separated segments ("Docs/a/b.txt").
 * Each shared folder is named after its last segment; a name that repeats gets " (2)", " (3)", ...
 * in list order.
 */
namespace SwarmCore.Abstractions.FileSync;

/// <summary>Wire paths relative to named shared folders.</summary>
public static class SwarmPath
{
    /// <summary>A shared folder (<paramref name="Path"/>, native) and its wire name.</summary>
    public sealed record NamedRoot(string Name, string Path);

    /// <summary>Names each non-blank root after its folder, making repeated names unique.</summary>
    public static IReadOnlyList<NamedRoot> NameRoots(IReadOnlyList<string> roots)
    {
        var named = new List<NamedRoot>();
        var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var root in roots.Where(r => !string.IsNullOrWhiteSpace(r)))
        {
            var trimmed = root.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            var baseName = System.IO.Path.GetFileName(trimmed);
            // A filesystem root ("/" or "C:\") has no folder name; its drive or "root" stands in.
            if (string.IsNullOrEmpty(baseName)) baseName = trimmed.TrimEnd(':') is { Length: > 0 } drive ? drive : "root";
            var name = baseName;
            for (var n = 2; !taken.Add(name); n++) name = $"{baseName} ({n})";
            named.Add(new NamedRoot(name, root));
        }
        return named;
    }

    /// <summary>True for a fully qualified path of this machine (not a swarm path).</summary>
    public static bool IsNativeAbsolute(string path) => System.IO.Path.IsPathFullyQualified(path);

    /// <summary>
    /// Resolves "Name/rest" against the named <paramref name="roots"/>. Fails for an unknown name
    /// and for "." or ".." segments, so the result always lies inside its shared folder.
    /// </summary>
    public static bool TryResolve(string swarmPath, IReadOnlyList<string> roots, out string nativePath)
    {
        nativePath = string.Empty;
        var segments = swarmPath.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length == 0 || segments.Any(s => s is "." or "..")) return false;
        var root = NameRoots(roots).FirstOrDefault(r => string.Equals(r.Name, segments[0], StringComparison.OrdinalIgnoreCase));
        if (root is null) return false;
        nativePath = System.IO.Path.Combine([root.Path, .. segments[1..]]);
        return true;
    }

    /// <summary>Joins a swarm path and a relative part with a single '/'.</summary>
    public static string Combine(string basePath, string relative)
    {
        var head = basePath.TrimEnd('/');
        var tail = relative.Replace('\\', '/').TrimStart('/');
        return tail.Length == 0 ? head : head.Length == 0 ? tail : head + "/" + tail;
    }
}
