/*
 * The platform-neutral rules behind the Windows keep-running and desktop-handoff code, kept here
 * so they can be tested without Windows. KeepRunningPolicy estimates the boot a process runs in
 * (wall clock minus uptime), stores it as round-trip text, and brakes a crash loop: the watchdog
 * restarts CyriNix only in the boot it was last expected to run in, and at most
 * MaxRestartsPerBoot times there. MaintenancePolicies decides whether the boot-time copy may hand
 * over to the signed-in desktop now, and turns a PowerShell lookup into a readiness check.
 * CommandResolution finds a command on PATH and tells a Store package's alias from a standard
 * install.
 */
using System.Globalization;

namespace CyriNix.Core.Maintenance;

public static class KeepRunningPolicy
{
    /// <summary>How often the watchdog task runs.</summary>
    public static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(5);

    /// <summary>Boot estimates taken in one boot differ by clock drift; farther apart means another boot.</summary>
    public static readonly TimeSpan BootTolerance = TimeSpan.FromMinutes(2);

    /// <summary>Restarts allowed in one boot before the watchdog gives up (a crash loop).</summary>
    public const int MaxRestartsPerBoot = 3;

    public static DateTimeOffset CurrentBoot(DateTimeOffset utcNow, TimeSpan uptime) => utcNow - uptime;

    public static string FormatBoot(DateTimeOffset boot) => boot.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture);

    public static DateTimeOffset? TryParseBoot(string? value)
        => DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed) ? parsed : null;

    /// <summary>
    /// True when CyriNix was expected to be running in this boot (the mark is cleared on a chosen
    /// exit) and fewer than <see cref="MaxRestartsPerBoot"/> restarts were spent in it.
    /// </summary>
    public static bool ShouldRestart(DateTimeOffset? expectedRunningBoot, DateTimeOffset currentBoot, int restartsThisBoot)
        => expectedRunningBoot is { } expected
           && (expected - currentBoot).Duration() <= BootTolerance
           && restartsThisBoot < MaxRestartsPerBoot;
}

public static class MaintenancePolicies
{
    /// <summary>Wait between automatic handoff attempts.</summary>
    public static readonly TimeSpan HandoffBackoff = TimeSpan.FromMinutes(5);

    /// <summary>An automatic handoff waits this long after the host starts, so the owner's own logon start can win.</summary>
    public static readonly TimeSpan MinimumUptimeForAutomaticHandoff = TimeSpan.FromMinutes(2);

    public enum TrayHandoffDecision
    {
        NotNeeded,
        NoSignedInUser,
        InboundWorkActive,
        Backoff,
        TooYoungForAutomatic,
        Launch,
    }

    /// <summary>Whether the headless boot-time copy should start CyriNix in the owner's desktop now.</summary>
    public static TrayHandoffDecision DecideTrayHandoff(
        bool headless,
        bool ownerSignedInToDesktop,
        bool hasActiveInboundWork,
        TimeSpan hostUptime,
        DateTimeOffset? lastAttempt,
        DateTimeOffset now,
        bool manual)
    {
        if (!headless) return TrayHandoffDecision.NotNeeded;
        if (!ownerSignedInToDesktop) return TrayHandoffDecision.NoSignedInUser;
        if (hasActiveInboundWork) return TrayHandoffDecision.InboundWorkActive;
        if (lastAttempt is { } last && now - last < HandoffBackoff) return TrayHandoffDecision.Backoff;
        if (!manual && hostUptime < MinimumUptimeForAutomaticHandoff) return TrayHandoffDecision.TooYoungForAutomatic;
        return TrayHandoffDecision.Launch;
    }

    /// <summary>
    /// PowerShell 7 is ready when installed for all users; a Store package is per-user and its
    /// alias does not run for the boot-time copy or scheduled tasks.
    /// </summary>
    public static DeviceReadinessCheck PowerShellCheck(CommandResolution pwsh, string actionId) => pwsh.Kind switch
    {
        PowerShellInstallKind.Standard => new DeviceReadinessCheck
        {
            Id = "powershell",
            State = "ready",
            Summary = $"PowerShell 7 is installed at {pwsh.Path}.",
        },
        PowerShellInstallKind.StorePackage => new DeviceReadinessCheck
        {
            Id = "powershell",
            State = "attention",
            Summary = $"PowerShell 7 is only the Microsoft Store package ({pwsh.Path}), which background and boot-time work cannot run.",
            Remediation = $"Run the {actionId} action to install PowerShell 7 for all users.",
            ActionId = actionId,
        },
        _ => new DeviceReadinessCheck
        {
            Id = "powershell",
            State = "attention",
            Summary = "PowerShell 7 (pwsh) is not installed, so scripts and jobs that need it cannot run.",
            Remediation = $"Run the {actionId} action to install PowerShell 7 for all users.",
            ActionId = actionId,
        },
    };
}

/// <summary>Where a command resolves on PATH, and what kind of install that is.</summary>
public sealed record CommandResolution(string Command, string? Path, PowerShellInstallKind Kind)
{
    public static CommandResolution Resolve(string command)
    {
        var extensions = OperatingSystem.IsWindows()
            ? (Environment.GetEnvironmentVariable("PATHEXT") ?? ".EXE").Split(';', StringSplitOptions.RemoveEmptyEntries)
            : [""];
        var found = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
            .Split(System.IO.Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .SelectMany(dir => extensions.Select(ext => System.IO.Path.Combine(dir.Trim('"'), command + ext)))
            .FirstOrDefault(File.Exists);
        if (found is null)
        {
            return new CommandResolution(command, null, PowerShellInstallKind.Missing);
        }

        // The Store's app execution aliases live under ...\Microsoft\WindowsApps.
        return new CommandResolution(command, found,
            found.Contains(@"\WindowsApps\", StringComparison.OrdinalIgnoreCase)
                ? PowerShellInstallKind.StorePackage
                : PowerShellInstallKind.Standard);
    }
}
