/*
 * Stands in for SwarmCore.Abstractions.Processes.DotnetRuntimeEnvironment of the maker's SwarmCore
 * library (not available). Child processes (agent CLIs that build or run .NET code) get the folder of
 * the dotnet host this process runs on at the front of PATH, and DOTNET_ROOT when it is not set.
 */
using System.Diagnostics;

namespace SwarmCore.Abstractions.Processes;

/// <summary>Lets a child process find the same dotnet CLI as this process.</summary>
public static class DotnetRuntimeEnvironment
{
    /// <summary>Puts the dotnet root on the child's PATH (once) and sets its DOTNET_ROOT if missing.</summary>
    public static void AddDotnetCliToPath(ProcessStartInfo startInfo)
    {
        var root = DotnetRoot();
        if (root is null) return;
        var env = startInfo.Environment;
        var path = env.TryGetValue("PATH", out var p) ? p ?? string.Empty : string.Empty;
        var comparison = OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        if (!path.Split(Path.PathSeparator).Any(entry => string.Equals(entry.TrimEnd(Path.DirectorySeparatorChar), root, comparison)))
            env["PATH"] = path.Length == 0 ? root : root + Path.PathSeparator + path;
        if (!env.TryGetValue("DOTNET_ROOT", out var existing) || string.IsNullOrEmpty(existing))
            env["DOTNET_ROOT"] = root;
    }

    /// <summary>DOTNET_ROOT, else the folder holding shared/Microsoft.NETCore.App/&lt;version&gt; of the running runtime.</summary>
    private static string? DotnetRoot()
    {
        var fromEnv = Environment.GetEnvironmentVariable("DOTNET_ROOT");
        if (!string.IsNullOrWhiteSpace(fromEnv) && Directory.Exists(fromEnv)) return fromEnv.TrimEnd(Path.DirectorySeparatorChar);
        var runtimeDir = Path.GetDirectoryName(typeof(object).Assembly.Location);
        var root = runtimeDir is null ? null : Path.GetFullPath(Path.Combine(runtimeDir, "..", "..", ".."));
        var host = root is null ? null : Path.Combine(root, OperatingSystem.IsWindows() ? "dotnet.exe" : "dotnet");
        return host is not null && File.Exists(host) ? root!.TrimEnd(Path.DirectorySeparatorChar) : null;
    }
}
