/*
 * Stands in for SwarmCore.LlmRouting.Services.CodexCliLaunchPath of the maker's SwarmCore library (not
 * available). A Codex install found on disk is launched as is, except npm's Windows shim (codex.cmd,
 * which a process cannot start without a shell): that one is resolved to the native codex.exe the npm
 * package carries under vendor/<target>/codex/.
 */
namespace SwarmCore.LlmRouting.Services;

/// <summary>The launchable program behind a Codex path.</summary>
public static class CodexCliLaunchPath
{
    /// <summary>The program to start for <paramref name="path"/>; null when nothing is there.</summary>
    public static string? Resolve(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            return null;
        var full = Path.GetFullPath(path);
        if (!OperatingSystem.IsWindows() || !Path.GetExtension(full).Equals(".cmd", StringComparison.OrdinalIgnoreCase))
            return full;
        var vendor = Path.Combine(Path.GetDirectoryName(full)!, "node_modules", "@openai", "codex", "vendor");
        return Directory.Exists(vendor)
            ? Directory.EnumerateFiles(vendor, "codex.exe", SearchOption.AllDirectories).FirstOrDefault() ?? full
            : full;
    }
}
