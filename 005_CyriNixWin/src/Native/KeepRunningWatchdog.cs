/*
 * Keeps per-user watchdog state in the registry and registers the repeating task that launches
 * this executable with --watchdog. The running app records the boot it expects to be running in. A
 * watchdog tick asks ShouldRestart, which passes that record, the current boot estimate and the
 * restarts already spent in this boot to KeepRunningPolicy. NoteRestart counts each attempt, and
 * MarkHealthy clears the count after a good launch. NoteRestartViaDesktopTask and TakeRestartNote
 * pass a short-lived, one-time note from a restart request to the next tick. All registry access
 * swallows errors, so this bookkeeping never throws into its caller.
 */
using System.Diagnostics;
using Microsoft.Win32;
using CyriNix.Core.Maintenance;

namespace CyriNix.Win.Native;

/// <summary>
/// Restarts a stopped instance from a repeating scheduled task.
///
/// State lives in HKCU because the watchdog runs as the user.
///
/// The restart counter is scoped to the boot it was recorded in, so attempts spent in an earlier
/// boot do not use up the allowance of the current one.
/// </summary>
internal static class KeepRunningWatchdog
{
    public const string TaskName = "CyriNix (restart if stopped)";
    public const string Switch = "--watchdog";
    private const string StateKey = @"Software\CyriNix\Watchdog";
    private const string ExpectedRunningValue = "ExpectedRunningInBoot";
    private const string RestartNoteValue = "RestartRequestedUtc";
    private const string RestartCountValue = "RestartsThisBoot";
    private const string RestartCountBootValue = "RestartsThisBootFor";

    public static bool IsWatchdogLaunch(string[] args) =>
        args.Any(a => string.Equals(a, Switch, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// KeepRunningPolicy derives the boot estimate from the current UTC time and the system uptime
    /// in Environment.TickCount64. Estimates taken in the same boot are compared within
    /// BootTolerance, not for exact equality.
    /// </summary>
    private static DateTimeOffset CurrentBoot() =>
        KeepRunningPolicy.CurrentBoot(DateTimeOffset.UtcNow, TimeSpan.FromMilliseconds(Environment.TickCount64));

    /// <summary>Records that CyriNix is expected to be running in the current boot.</summary>
    public static void MarkExpectedRunning()
    {
        try
        {
            // CreateSubKey opens the key or creates it, so the first call needs no prior setup.
            using var key = Registry.CurrentUser.CreateSubKey(StateKey);
            key.SetValue(ExpectedRunningValue, KeepRunningPolicy.FormatBoot(CurrentBoot()), RegistryValueKind.String);
        }
        catch
        {
        }
    }

    public static void ClearExpectedRunning()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(StateKey, writable: true);
            // OpenSubKey returns null when the key was never created, in which case there is
            // nothing to clear.
            key?.DeleteValue(ExpectedRunningValue, throwOnMissingValue: false);
        }
        catch
        {
        }
    }

    /// <summary>Records the time a restart was requested, for the next watchdog tick to take.</summary>
    public static void NoteRestartViaDesktopTask()
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(StateKey);
            // The round-trip "O" format keeps the UTC offset, so the note reads back as an
            // absolute time.
            key.SetValue(RestartNoteValue, DateTimeOffset.UtcNow.ToString("O"), RegistryValueKind.String);
        }
        catch
        {
        }
    }

    /// <summary>True when a restart note from the last two minutes was present; consumes it.</summary>
    public static bool TakeRestartNote()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(StateKey, writable: true);
            var noted = key?.GetValue(RestartNoteValue) as string;
            if (noted is null)
            {
                return false;
            }

            // The note is deleted before its age is checked, so a stale or unparseable note is
            // consumed too, and any one note yields true at most once. For example, a note written
            // 90 seconds ago gives true; one written 3 minutes ago gives false.
            key!.DeleteValue(RestartNoteValue, throwOnMissingValue: false);
            return KeepRunningPolicy.TryParseBoot(noted) is { } at
                   && DateTimeOffset.UtcNow - at < TimeSpan.FromMinutes(2);
        }
        catch
        {
            return false;
        }
    }

    public static bool ShouldRestart()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(StateKey);
            var boot = CurrentBoot();
            // A missing key or value reaches the policy as a null boot or a zero count. Any
            // exception means no restart.
            return KeepRunningPolicy.ShouldRestart(
                KeepRunningPolicy.TryParseBoot(key?.GetValue(ExpectedRunningValue) as string),
                boot,
                RestartsThisBoot(key, boot));
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Restart attempts already spent in the boot estimated by <paramref name="boot"/>. A count
    /// with no recorded boot, or recorded in a boot farther away than the tolerance, no longer applies.
    /// </summary>
    private static int RestartsThisBoot(RegistryKey? key, DateTimeOffset boot)
    {
        if (key is null)
        {
            return 0;
        }

        var recorded = KeepRunningPolicy.TryParseBoot(key.GetValue(RestartCountBootValue) as string);
        // For example, a count stamped with a boot estimate that differs from the current one by
        // more than BootTolerance belongs to an earlier boot and reads as 0, whatever its stored
        // value.
        if (recorded is not { } previous
            || (previous - boot).Duration() > KeepRunningPolicy.BootTolerance)
        {
            return 0;
        }

        // The count is stored as a DWord, so it reads back as an int; a value of any other type
        // reads as 0.
        return key.GetValue(RestartCountValue) is int count ? count : 0;
    }

    /// <summary>Records one more watchdog restart attempt in the current boot.</summary>
    public static void NoteRestart()
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(StateKey);
            var boot = CurrentBoot();
            // The count is read through RestartsThisBoot, so one left over from an earlier boot
            // starts again at 1 instead of continuing. The boot stamp is rewritten alongside it.
            var count = RestartsThisBoot(key, boot) + 1;
            key.SetValue(RestartCountBootValue, KeepRunningPolicy.FormatBoot(boot), RegistryValueKind.String);
            key.SetValue(RestartCountValue, count, RegistryValueKind.DWord);
        }
        catch
        {
        }
    }

    /// <summary>Clears the restart allowance once a launch has been healthy.</summary>
    public static void MarkHealthy()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(StateKey, writable: true);
            key?.DeleteValue(RestartCountValue, throwOnMissingValue: false);
            key?.DeleteValue(RestartCountBootValue, throwOnMissingValue: false);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Registers the watchdog. An existing task is kept when it is not disabled and runs this
    /// executable with the watchdog switch as its only action; otherwise it is registered anew.
    /// </summary>
    public static bool EnsureRegistered(string exePath, out string detail)
    {
        var escapedPath = Escape(exePath);
        // The cast truncates KeepRunningPolicy.CheckInterval to whole minutes; for example, 90
        // seconds becomes 1.
        var repetitionMinutes = (int)KeepRunningPolicy.CheckInterval.TotalMinutes;
        // The early exit leaves a matching, enabled task untouched, so calling this on every
        // launch does not re-register it. Doubled braces are literal braces in the interpolated
        // string. IgnoreNew skips a tick while an earlier watchdog run is still going, and $user
        // is the account running the script.
        var script =
            $"$t = Get-ScheduledTask -TaskName '{Escape(TaskName)}' -ErrorAction SilentlyContinue; " +
            $"if ($t -and $t.State -ne 'Disabled' -and $t.Actions.Count -eq 1 -and $t.Actions[0].Execute -eq '{escapedPath}' -and $t.Actions[0].Arguments -eq '{Switch}') {{ exit 0 }}; " +
            $"$action = New-ScheduledTaskAction -Execute '{escapedPath}' -Argument '{Switch}'; " +
            $"$trigger = New-ScheduledTaskTrigger -Once -At (Get-Date) -RepetitionInterval (New-TimeSpan -Minutes {repetitionMinutes}); " +
            "$settings = New-ScheduledTaskSettingsSet -AllowStartIfOnBatteries -DontStopIfGoingOnBatteries -StartWhenAvailable -ExecutionTimeLimit ([TimeSpan]::Zero) -MultipleInstances IgnoreNew; " +
            "$user = $env:USERDOMAIN + '\\' + $env:USERNAME; " +
            // S4U runs the task whether or not the user is logged on, with no stored credential;
            // when that registration fails, an interactive principal is registered instead.
            $"try {{ Register-ScheduledTask -TaskName '{Escape(TaskName)}' -Action $action -Trigger $trigger -Settings $settings -Principal (New-ScheduledTaskPrincipal -UserId $user -LogonType S4U -RunLevel Limited) -Force -ErrorAction Stop | Out-Null }} " +
            $"catch {{ Register-ScheduledTask -TaskName '{Escape(TaskName)}' -Action $action -Trigger $trigger -Settings $settings -Principal (New-ScheduledTaskPrincipal -UserId $user -LogonType Interactive -RunLevel Limited) -Force -ErrorAction Stop | Out-Null }}";
        var exitCode = ProcessRunner.Run("powershell.exe",
            $"-NoProfile -ExecutionPolicy Bypass -Command \"{script}\"", out detail);
        return exitCode == 0;
    }

    public static bool Unregister(out string detail)
    {
        // /F deletes without a confirmation prompt; a nonzero exit covers both a missing task and
        // a refusal.
        var exitCode = ProcessRunner.Run("schtasks.exe", $"/Delete /TN \"{TaskName}\" /F", out detail);
        return exitCode == 0;
    }

    private static string Escape(string value) => value.Replace("'", "''");
}
