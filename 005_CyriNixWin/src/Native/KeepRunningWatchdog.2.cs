using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using CyriNix.Core.Maintenance;

namespace CyriNix.Win.Native;

/// <summary>
/// Keeps CyriNix running through a repeating scheduled task that launches this executable with
/// the watchdog switch. The watchdog's state (whether the UI is expected to be running, restart
/// notes and the per-boot restart count) lives under the current user's registry key, and the
/// decisions themselves are made by <see cref="KeepRunningPolicy"/>.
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

    public static bool IsWatchdogLaunch(string[] args)
        => args.Any(a => string.Equals(a, Switch, StringComparison.OrdinalIgnoreCase));

    /// <summary>The current boot's epoch, derived from the wall clock and the system uptime.</summary>
    private static DateTimeOffset CurrentBoot()
        => KeepRunningPolicy.CurrentBoot(DateTimeOffset.UtcNow, TimeSpan.FromMilliseconds(Environment.TickCount64));

    /// <summary>Marks that the UI believes the swarm is up, so a later silent exit reads as a crash.</summary>
    public static void MarkExpectedRunning()
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(StateKey);
            key.SetValue(ExpectedRunningValue, KeepRunningPolicy.FormatBoot(CurrentBoot()), RegistryValueKind.String);
        }
        catch
        {
            // Protects against respawning a UI the operator chose to close, not correctness.
        }
    }

    /// <summary>Clears the flag only when the UI chose to stop (close or Quit kept-running), since a
    /// clear would otherwise erase "CyriNix's own restart succeeded" the moment the new UI polls.</summary>
    public static void ClearExpectedRunning()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(StateKey, writable: true);
            key?.DeleteValue(ExpectedRunningValue, throwOnMissingValue: false);
        }
        catch
        {
        }
    }

    /// <summary>Records that CyriNix itself asked for a restart, so the watchdog can let the
    /// following respawn through. The timestamp is only checked for recency.</summary>
    public static void NoteRestartViaDesktopTask()
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(StateKey);
            key.SetValue(RestartNoteValue, DateTimeOffset.UtcNow.ToString("O"), RegistryValueKind.String);
        }
        catch
        {
            // Protects against keeping CyriNix down after its own update restart, not correctness.
        }
    }

    /// <summary>Reads and clears the restart note; true only when one exists and is recent, so a
    /// stale note from an earlier incident decays rather than permanently dismantling the need to
    /// respawn a UI the operator intended to close.</summary>
    public static bool TakeRestartNote()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(StateKey, writable: true);
            if (key?.GetValue(RestartNoteValue) is not string raw)
            {
                return false;
            }

            key.DeleteValue(RestartNoteValue, throwOnMissingValue: false);
            return KeepRunningPolicy.TryParseBoot(raw) is { } noted
                   && DateTimeOffset.UtcNow - noted < TimeSpan.FromMinutes(2);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Whether a missing UI afterwards is worth respawning.</summary>
    public static bool ShouldRestart()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(StateKey);
            var now = CurrentBoot();
            var marked = KeepRunningPolicy.TryParseBoot(key?.GetValue(ExpectedRunningValue) as string);
            return KeepRunningPolicy.ShouldRestart(marked, now, RestartsThisBoot(key, now));
        }
        catch
        {
            return false;
        }
    }

    /// <summary>The loop cap's counter, but only for the boot it was counted in: values left by
    /// an earlier boot would otherwise deny this boot's legitimate recovery.</summary>
    private static int RestartsThisBoot(RegistryKey? key, DateTimeOffset boot)
    {
        if (key is null)
        {
            return 0;
        }

        var counted = KeepRunningPolicy.TryParseBoot(key.GetValue(RestartCountBootValue) as string);
        if (counted is null || (counted.Value - boot).Duration() > KeepRunningPolicy.BootTolerance)
        {
            return 0;
        }

        return key.GetValue(RestartCountValue) is int count ? count : 0;
    }

    /// <summary>Counts this supervisor-initiated restart for the current boot.</summary>
    public static void NoteRestart()
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(StateKey);
            var boot = CurrentBoot();
            var next = RestartsThisBoot(key, boot) + 1;
            // Storing the boot leaves a later boot reading the count as 0.
            key.SetValue(RestartCountBootValue, KeepRunningPolicy.FormatBoot(boot), RegistryValueKind.String);
            key.SetValue(RestartCountValue, next, RegistryValueKind.DWord);
        }
        catch
        {
        }
    }

    /// <summary>A healthy supervisor means the next restart episode is a fresh failure, not a loop.</summary>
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

    private static string Escape(string value) => value.Replace("'", "''");

    /// <summary>
    /// Registers the repeating supervisor task unless an enabled one already runs this executable
    /// with the watchdog switch, so a healthy task keeps its run history and is not rewritten at
    /// every sign-in.
    /// </summary>
    public static bool EnsureRegistered(string exePath, out string detail)
    {
        var escapedPath = Escape(exePath);
        var interval = (int)KeepRunningPolicy.CheckInterval.TotalMinutes;
        var script =
            $"$t = Get-ScheduledTask -TaskName '{Escape(TaskName)}' -ErrorAction SilentlyContinue; " +
            $"if ($t -and $t.State -ne 'Disabled' -and $t.Actions.Count -eq 1 " +
            $"-and $t.Actions[0].Execute -eq '{escapedPath}' -and $t.Actions[0].Arguments -eq '{Switch}') {{ exit 0 }}; " +
            $"$action = New-ScheduledTaskAction -Execute '{escapedPath}' -Argument '{Switch}'; " +
            $"$trigger = New-ScheduledTaskTrigger -Once -At (Get-Date) -RepetitionInterval (New-TimeSpan -Minutes {interval}); " +
            // LogonType S4U = run whether or not the user is logged on, without storing any password: the
            // user's own (non-admin) security token, so it can restart the UI and reach its own loopback
            // port — unlike SYSTEM. Falls back to Interactive (the plain sign-in-only behavior) when S4U
            // is unavailable, e.g. on machines whose logon policy forbids it.
            "$settings = New-ScheduledTaskSettingsSet -AllowStartIfOnBatteries -DontStopIfGoingOnBatteries " +
            "-StartWhenAvailable -ExecutionTimeLimit ([TimeSpan]::Zero) -MultipleInstances IgnoreNew; " +
            "$user = $env:USERDOMAIN + '\\' + $env:USERNAME; " +
            $"try {{ Register-ScheduledTask -TaskName '{Escape(TaskName)}' -Action $action -Trigger $trigger " +
            $"-Settings $settings -Principal (New-ScheduledTaskPrincipal -UserId $user -LogonType S4U -RunLevel Limited) " +
            $"-Force -ErrorAction Stop | Out-Null }} catch {{ Register-ScheduledTask -TaskName '{Escape(TaskName)}' " +
            $"-Action $action -Trigger $trigger -Settings $settings " +
            $"-Principal (New-ScheduledTaskPrincipal -UserId $user -LogonType Interactive -RunLevel Limited) " +
            $"-Force -ErrorAction Stop | Out-Null }}";

        return RunProcess("powershell.exe", $"-NoProfile -ExecutionPolicy Bypass -Command \"{script}\"", out detail) == 0;
    }

    /// <summary>Removes the supervisor task, so an explicit Quit is not respawned by it.</summary>
    public static bool Unregister(out string detail)
        => RunProcess("schtasks.exe", $"/Delete /TN \"{TaskName}\" /F", out detail) == 0;

    private static int RunProcess(string fileName, string arguments, out string output)
    {
        try
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            using var process = Process.Start(startInfo);
            if (process is null)
            {
                output = "could not start " + fileName;
                return -1;
            }

            var stderrTask = process.StandardError.ReadToEndAsync();
            var stdout = process.StandardOutput.ReadToEnd();
            var stderr = stderrTask.Result;
            process.WaitForExit(60_000);

            output = string.Join(Environment.NewLine, new[] { stdout, stderr }.Where(s => !string.IsNullOrWhiteSpace(s))).Trim();
            return process.HasExited ? process.ExitCode : -1;
        }
        catch (Exception ex)
        {
            output = ex.Message;
            return -1;
        }
    }
}
