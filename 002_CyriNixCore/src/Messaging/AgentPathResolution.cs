using System.Runtime.InteropServices;
using System.Text;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Platform-aware path and directory resolution for spawned agent CLIs.
/// </summary>
public static class AgentPathResolution
{
    /// <summary>Expand home, environment variables, and Unix-style path separators for the current OS.</summary>
    public static string ExpandPath(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        var expanded = value.Trim().Trim('"', '\'');

        // ~/... or bare ~ (cross-platform; GetFolderPath works on all targets)
        if (expanded == "~" ||
            expanded.StartsWith("~/", StringComparison.Ordinal) ||
            expanded.StartsWith("~\\", StringComparison.Ordinal))
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            expanded = expanded.Length == 1
                ? home
                : Path.Combine(home, expanded[2..]);
        }

        // %VAR% style variables
        expanded = Environment.ExpandEnvironmentVariables(expanded);

        expanded = ExpandPosixVariables(expanded);

        // Normalize '/' vs '\' for the host — Unix binaries reject backslash paths.
        expanded = OperatingSystem.IsWindows()
            ? expanded.Replace('/', Path.DirectorySeparatorChar)
            : expanded.Replace('\\', Path.DirectorySeparatorChar);

        if (Path.IsPathRooted(expanded))
        {
            try { expanded = Path.GetFullPath(expanded); }
            catch { /* malformed path — caller will see it does not exist */ }
        }

        var root = Path.GetPathRoot(expanded);
        if (expanded.Length > (root?.Length ?? 0))
            expanded = expanded.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        return expanded;
    }

    /// <summary>
    /// Expand a configured working directory for the host OS.
    /// @return a directory that exists, or null (caller should report why).
    /// Note: If null, note explains the failure.
    /// </summary>
    public static string? ResolveExistingDirectory(string? configured, out string? note)
    {
        note = null;
        if (string.IsNullOrWhiteSpace(configured))
            return null; // process default — no check needed

        var expanded = ExpandPath(configured);
        if (Directory.Exists(expanded))
        {
            if (!string.Equals(expanded, configured.Trim(), StringComparison.Ordinal))
                note = $"working directory '{configured.Trim()}' resolved to '{expanded}'";
            return expanded;
        }

        // A configured leaf may differ only in case from the directory on a case-sensitive host.
        var parent = Path.GetDirectoryName(expanded);
        var leaf = Path.GetFileName(expanded);
        if (!string.IsNullOrEmpty(parent) && !string.IsNullOrEmpty(leaf) && Directory.Exists(parent))
        {
            var match = Directory.EnumerateDirectories(parent)
                .FirstOrDefault(d => string.Equals(Path.GetFileName(d), leaf, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                note = $"working directory '{configured.Trim()}' resolved to '{match}' (case differs)";
                return match;
            }
        }

        note = $"working directory '{configured.Trim()}' (expanded '{expanded}') does not exist";
        return null;
    }

    /// <summary>
    /// True when the agent stderr suggests the binary itself is missing or cannot run on this OS.
    /// </summary>
    public static bool LooksLikeExecutableNotFound(int exitCode, string? stderr)
    {
        // 126 cannot execute, 127 not found (POSIX); 9009 not found (Windows).
        if (IsLaunchFailureExitCode(exitCode))
            return true;

        if (string.IsNullOrWhiteSpace(stderr))
            return false;

        return stderr.Contains("not recognized as an internal or external command", StringComparison.OrdinalIgnoreCase)
            || stderr.Contains("command not found", StringComparison.OrdinalIgnoreCase)
            || stderr.Contains("No such file or directory", StringComparison.OrdinalIgnoreCase)
            || stderr.Contains("ENOENT", StringComparison.Ordinal)
            || stderr.Contains("cannot execute binary file", StringComparison.OrdinalIgnoreCase)
            || stderr.Contains("Bad CPU type in executable", StringComparison.OrdinalIgnoreCase)
            || stderr.Contains("is not a valid Win32 application", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Shell/launcher "executable cannot be started" exit codes (POSIX 126/127, Windows 9009).</summary>
    public static bool IsLaunchFailureExitCode(int exitCode)
        => exitCode is 126 or 127 or 9009;

    /// <summary>True when the agent entity's own reply text reports a process-launch failure.</summary>
    public static bool LooksLikeLaunchFailureReply(string? reply)
    {
        if (string.IsNullOrWhiteSpace(reply))
            return false;

        if (reply.StartsWith("[agent could not start", StringComparison.Ordinal))
            return true;

        var match = System.Text.RegularExpressions.Regex.Match(
            reply,
            @"^\[agent (?:error\] \S+ )?exited with code (?<code>-?\d+)");
        return match.Success
            && int.TryParse(match.Groups["code"].Value, out var code)
            && IsLaunchFailureExitCode(code);
    }

    public static string LocalPlatformLabel()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return "macOS";
        if (OperatingSystem.IsWindows())
            return "Windows";
        return "this device";
    }

    /// <summary>Expand $VAR and ${VAR} using POSIX rules (safe on every desktop target).</summary>
    private static string ExpandPosixVariables(string path)
    {
        if (path.IndexOf('$') < 0)
            return path;

        var sb = new StringBuilder(path.Length);
        for (var i = 0; i < path.Length; i++)
        {
            var c = path[i];
            if (c != '$' || i + 1 >= path.Length)
            {
                sb.Append(c);
                continue;
            }

            var braced = path[i + 1] == '{';
            var start = braced ? i + 2 : i + 1;
            var end = start;
            while (end < path.Length && (char.IsLetterOrDigit(path[end]) || path[end] == '_'))
                end++;

            if (end == start || (braced && (end >= path.Length || path[end] != '}')))
            {
                sb.Append(c);
                continue;
            }

            var name = path[start..end];
            var replacement = Environment.GetEnvironmentVariable(name);
            if (name == "HOME" && string.IsNullOrEmpty(replacement))
                replacement = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            sb.Append(replacement ?? string.Empty);
            i = braced ? end : end - 1; // loop ++ moves past '}' or last var char
        }

        return sb.ToString();
    }

}

/// <summary>
/// One local provider whose launcher could not start. Cleared by a later successful run.
/// </summary>
public sealed record AgentProviderIssue(
    string ProfileId,
    string DisplayName,
    string Detail,
    DateTimeOffset SinceUtc)
{
    /// <summary>Short surface sentence.</summary>
    public string Summary => $"{DisplayName} could not be started on this computer.";

    /// <summary>Next-step guidance, including other-provider fallback.</summary>
    public string Remediation =>
        $"Install or update {DisplayName}'s command-line tool, then open CyriNix → File sharing & MCP → Agent bridge and choose Re-check. Work runs through another available provider meanwhile.";
}

/// <summary>
/// Holds the current launch issue per local provider and debounces notifications
/// so a repeatedly failing agent cannot notify every turn.
/// </summary>
public sealed class AgentProviderHealth
{
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, AgentProviderIssue> _issues =
        new(StringComparer.OrdinalIgnoreCase);
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, DateTimeOffset> _lastNotified =
        new(StringComparer.OrdinalIgnoreCase);
    private readonly Func<DateTimeOffset> _now;

    private static readonly TimeSpan NotifyInterval = TimeSpan.FromHours(6);

    public AgentProviderHealth(Func<DateTimeOffset>? now = null) => _now = now ?? (() => DateTimeOffset.UtcNow);

    /// <summary>Fires only when a notification is due (first for a profile, then at most once per interval).</summary>
    public event Action<AgentProviderIssue>? IssueRaised;

    /// <summary>Fires when a previously failing provider completes real work again.</summary>
    public event Action<string>? IssueCleared;

    public IReadOnlyList<AgentProviderIssue> Issues =>
        _issues.Values.OrderBy(i => i.DisplayName, StringComparer.OrdinalIgnoreCase).ToArray();

    public void ReportLaunchFailure(string profileId, string displayName, string detail)
    {
        var now = _now();
        var issue = _issues.AddOrUpdate(
            profileId,
            _ => new AgentProviderIssue(profileId, displayName, detail, now),
            (_, existing) => existing with { Detail = detail });

        while (true)
        {
            if (_lastNotified.TryGetValue(profileId, out var last))
            {
                if (now - last < NotifyInterval)
                    return;
                if (_lastNotified.TryUpdate(profileId, now, last))
                    break;
            }
            else if (_lastNotified.TryAdd(profileId, now))
            {
                break;
            }
        }
        IssueRaised?.Invoke(issue);
    }

    public void ReportSucceeded(string profileId)
    {
        if (!_issues.TryRemove(profileId, out _))
            return;

        _lastNotified.TryRemove(profileId, out _);
        IssueCleared?.Invoke(profileId);
    }
}
