/*
 * Stands in for SwarmCore.LlmRouting.Services.SubscriptionCliDiscovery of the maker's SwarmCore library
 * (not available). It finds the vendor CLIs (codex, claude, agy or gemini, grok) on PATH and in the
 * folders their installers use that a tray app started from the desktop often lacks on PATH; finds the
 * newest install when a configured path has gone (a Node or CLI update moved it); and recognises the
 * texts and paths that mean "upgrade Codex" or "this is a desktop app's own packaged copy".
 */
using System.Text.RegularExpressions;

namespace SwarmCore.LlmRouting.Services;

/// <summary>Finds subscription CLIs on this computer.</summary>
public static class SubscriptionCliDiscovery
{
    private static readonly Dictionary<string, string[]> ProviderCommands = new(StringComparer.OrdinalIgnoreCase)
    {
        ["CodexCli"] = ["codex"],
        ["ClaudeCode"] = ["claude"],
        ["GeminiCli"] = ["agy", "gemini"],
        ["GrokCli"] = ["grok"],
    };

    private static readonly Regex UpgradeText = new(
        @"\b(upgrade|outdated|out of date|newer version|no longer supported|update to the latest)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static StringComparer PathComparer =>
        OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

    /// <summary>Installer folders (npm global, ~/.local/bin, Homebrew) that exist here.</summary>
    public static IEnumerable<string> WellKnownDirectories()
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        string[] folders = OperatingSystem.IsWindows()
            ? [Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "npm"), Path.Combine(home, ".local", "bin")]
            : [Path.Combine(home, ".local", "bin"), Path.Combine(home, ".npm-global", "bin"), Path.Combine(home, ".claude", "local"), "/opt/homebrew/bin", "/usr/local/bin"];
        return folders.Where(Directory.Exists);
    }

    /// <summary>Every executable named <paramref name="commandName"/>, PATH order first.</summary>
    public static IReadOnlyList<string> FindExecutableCandidates(string commandName)
    {
        string[] names = OperatingSystem.IsWindows() && !Path.HasExtension(commandName)
            ? [commandName + ".exe", commandName + ".cmd", commandName + ".bat"]
            : [commandName];
        return (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Concat(WellKnownDirectories())
            .SelectMany(folder => names.Select(name => Path.Combine(folder, name)))
            .Where(IsExecutableFile)
            .Distinct(PathComparer)
            .ToList();
    }

    /// <summary>The CLI this provider ("CodexCli", "ClaudeCode", "GeminiCli", "GrokCli") runs, if installed.</summary>
    public static string? FindExecutableForProvider(string provider) =>
        ProviderCommands.TryGetValue(provider, out var commands)
            ? commands.SelectMany(FindExecutableCandidates).FirstOrDefault()
            : null;

    /// <summary>
    /// The newest install of a CLI whose configured path no longer exists: the same relative path under
    /// a sibling of the nearest folder that does (…/node-v24.13.0/bin/codex → …/node-v24.14.0/bin/codex),
    /// else the first one found by name.
    /// </summary>
    public static string? ReresolveLatest(string missingAbsolutePath)
    {
        var options = new EnumerationOptions { IgnoreInaccessible = true };
        for (var folder = Path.GetDirectoryName(missingAbsolutePath); folder is not null; folder = Path.GetDirectoryName(folder))
        {
            var parent = Path.GetDirectoryName(folder);
            if (parent is null || !Directory.Exists(parent))
                continue;
            var tail = Path.GetRelativePath(folder, missingAbsolutePath);
            var newest = Directory.EnumerateDirectories(parent, "*", options)
                .Select(sibling => Path.Combine(sibling, tail))
                .Where(IsExecutableFile)
                .OrderByDescending(File.GetLastWriteTimeUtc)
                .FirstOrDefault();
            if (newest is not null)
                return newest;
            if (Directory.Exists(folder))
                break;
        }

        return FindExecutableCandidates(Path.GetFileName(missingAbsolutePath)).FirstOrDefault();
    }

    /// <summary>True when a Codex run's output says the installed Codex is too old.</summary>
    public static bool LooksLikeCodexCliUpgradeRequired(string output) =>
        output.Contains("codex", StringComparison.OrdinalIgnoreCase) && UpgradeText.IsMatch(output);

    /// <summary>
    /// True for a CLI inside a desktop app's protected package (a Store app under WindowsApps, a macOS
    /// .app bundle), which other programs cannot launch directly.
    /// </summary>
    public static bool IsProtectedDesktopPackageCli(string? exe) =>
        !string.IsNullOrWhiteSpace(exe)
        && (exe.Contains(@"\WindowsApps\", StringComparison.OrdinalIgnoreCase)
            || exe.Contains(".app/Contents/", StringComparison.Ordinal));

    internal static bool IsExecutableFile(string path) =>
        File.Exists(path)
        && (OperatingSystem.IsWindows()
            || (File.GetUnixFileMode(path) & (UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute)) != 0);
}
