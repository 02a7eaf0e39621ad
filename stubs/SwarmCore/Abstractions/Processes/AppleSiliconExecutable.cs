/*
 * Stands in for SwarmCore.Abstractions.Processes.AppleSiliconExecutable of the maker's SwarmCore
 * library (not available). On an Apple Silicon Mac a CLI found under the Intel Homebrew prefix
 * (/usr/local) runs under Rosetta or not at all; when the same program exists under the arm64
 * prefix (/opt/homebrew) that one is launched instead. Everywhere else the path is returned as given.
 */
using System.Runtime.InteropServices;

namespace SwarmCore.Abstractions.Processes;

/// <summary>Picks the native arm64 build of a command on Apple Silicon.</summary>
public static class AppleSiliconExecutable
{
    private const string IntelPrefix = "/usr/local/";
    private const string ArmPrefix = "/opt/homebrew/";

    /// <summary>
    /// The path to launch for <paramref name="path"/>; a relative path with a folder part is read
    /// against <paramref name="workingDirectory"/> when looking for its arm64 twin.
    /// </summary>
    public static string ResolveCompatiblePath(string path, string? workingDirectory)
    {
        if (!OperatingSystem.IsMacOS() || RuntimeInformation.OSArchitecture != Architecture.Arm64 || string.IsNullOrWhiteSpace(path))
            return path;
        var full = !Path.IsPathRooted(path) && path.Contains('/') && !string.IsNullOrWhiteSpace(workingDirectory)
            ? Path.GetFullPath(Path.Combine(workingDirectory, path))
            : path;
        if (!full.StartsWith(IntelPrefix, StringComparison.Ordinal)) return path;
        var native = ArmPrefix + full[IntelPrefix.Length..];
        return File.Exists(native) ? native : path;
    }
}
