using Microsoft.Extensions.Logging;
using CyriNix.Core.Maintenance;

namespace CyriNix.Win.Native;

/// <summary>Windows probes, actions, and session/task classification.</summary>
internal sealed class WindowsDevicePlatform : IDevicePlatform
{
    public const string TrayRelaunchActionId = "tray.relaunch";
    public const string PowerShellInstallActionId = "powershell.install";

    public WindowsDevicePlatform(ILogger logger)
    {
        Probes =
        [
            new SessionProbe(),
            new PowerShellProbe(),
            new BackgroundTaskProbe(),
        ];
        Actions = [new TrayRelaunchAction(logger), new PowerShellInstallAction()];
    }

    public IReadOnlyList<IDeviceReadinessProbe> Probes { get; }
    public IReadOnlyList<IDeviceAction> Actions { get; }

    private sealed class SessionProbe : IDeviceReadinessProbe
    {
        public IEnumerable<DeviceReadinessCheck> Check(DeviceMaintenanceContext context)
        {
            if (!context.Headless)
            {
                yield return new DeviceReadinessCheck
                {
                    Id = "session",
                    State = "ready",
                    Summary = "CyriNix is running in the signed-in desktop.",
                };
                yield break;
            }
            if (WindowsSessions.IsOwnerSignedInToDesktop())
            {
                yield return new DeviceReadinessCheck
                {
                    Id = "session",
                    State = "attention",
                    Summary = "The owner is signed in, but CyriNix is still the boot-time copy in session 0, so visible work and desktop apps are unavailable.",
                    // Inbound work never moves to the desktop copy mid-task, so the
                    // handoff runs only once idle.
                    Remediation = "Start CyriNix in the desktop session; CyriNix does this itself once no inbound work is running.",
                    ActionId = TrayRelaunchActionId,
                };
            }
            else
            {
                yield return new DeviceReadinessCheck
                {
                    Id = "session",
                    State = "attention",
                    Summary = "Nobody is signed in; CyriNix is running before sign-in, so only headless work can run.",
                    Remediation = "Sign in to this computer for visible work.",
                };
            }
        }
    }

    private sealed class PowerShellProbe : IDeviceReadinessProbe
    {
        public IEnumerable<DeviceReadinessCheck> Check(DeviceMaintenanceContext context)
        {
            yield return MaintenancePolicies.PowerShellCheck(
                CommandResolution.Resolve("pwsh"), PowerShellInstallActionId);
        }
    }

    private sealed class BackgroundTaskProbe : IDeviceReadinessProbe
    {
        private static readonly TimeSpan CacheFor = TimeSpan.FromMinutes(1);
        private static (DateTime AtUtc, DeviceReadinessCheck Check)? _cached;

        public IEnumerable<DeviceReadinessCheck> Check(DeviceMaintenanceContext context)
        {
            if (_cached is { } cached && DateTime.UtcNow - cached.AtUtc < CacheFor)
            {
                yield return cached.Check;
                yield break;
            }

            bool bootStart = BootStartup.IsRegistered(out _);
            bool tray = DesktopTrayTask.IsRegistered();
            bool admin = AdminMaintenanceTasks.IsRegistered();
            DeviceReadinessCheck check;
            if (!bootStart)
            {
                check = new DeviceReadinessCheck
                {
                    Id = "background",
                    State = "attention",
                    Summary = "CyriNix does not start at boot, so this computer leaves the swarm after a reboot until someone signs in.",
                    Remediation = "Run \"CyriNix.exe --elevated-setup\" as an administrator, or approve CyriNix's setup prompt.",
                };
            }
            else if (!tray)
            {
                check = new DeviceReadinessCheck
                {
                    Id = "background",
                    State = "attention",
                    Summary = "The desktop-tray task is missing, so the boot-time copy cannot move itself into a signed-in desktop.",
                    Remediation = "Run the tray.relaunch action or update CyriNix; both register the task.",
                    ActionId = TrayRelaunchActionId,
                };
            }
            else if (!admin)
            {
                check = new DeviceReadinessCheck
                {
                    Id = "background",
                    State = "attention",
                    Summary = "The owner has not pre-approved CyriNix's administrator maintenance, so fixes such as installing PowerShell need a person.",
                    Remediation = "Accept CyriNix's setup notification once, or run \"CyriNix.exe --elevated-setup\" as an administrator.",
                };
            }
            else
            {
                check = new DeviceReadinessCheck
                {
                    Id = "background",
                    State = "ready",
                    Summary = "CyriNix starts at boot before sign-in and can move itself into the desktop when someone signs in.",
                };
            }
            _cached = (DateTime.UtcNow, check);
            yield return check;
        }
    }

    private sealed class PowerShellInstallAction : IDeviceAction
    {
        public DeviceActionDescriptor Descriptor { get; } = new()
        {
            Id = PowerShellInstallActionId,
            Description = "Install PowerShell 7.6.6 for all users from Microsoft's release, through the task the owner pre-approved during CyriNix's administrator setup. Does nothing if it is already installed.",
            ChangesDevice = true,
        };

        public async Task<DeviceActionResult> RunAsync(DeviceMaintenanceContext context, CancellationToken ct)
        {
            var (succeeded, summary) = await AdminMaintenanceTasks
                .RunPowerShellInstallAsync(ct)
                .ConfigureAwait(false);
            return new DeviceActionResult
            {
                ActionId = PowerShellInstallActionId,
                Succeeded = succeeded,
                Summary = summary,
            };
        }
    }

    private sealed class TrayRelaunchAction(ILogger logger) : IDeviceAction
    {
        public DeviceActionDescriptor Descriptor { get; } = new()
        {
            Id = TrayRelaunchActionId,
            Description = "Start CyriNix in the signed-in desktop so it takes over from the boot-time copy. Refuses while inbound work is running.",
            ChangesDevice = true,
        };

        public Task<DeviceActionResult> RunAsync(DeviceMaintenanceContext context, CancellationToken ct)
        {
            var result = DesktopTrayHandoff.TryLaunch(context, manual: true, lastAttempt: null, logger, out _);
            return Task.FromResult(result);
        }
    }
}

/// <summary>
/// Registration and start of the logon-time "CyriNix (desktop tray)" task — the
/// runtime twin of the --register-desktop-tray switch the setup installer runs —
/// so already-installed computers gain the handoff without a reinstall.
/// </summary>
internal static class DesktopTrayTask
{
    public const string TaskName = "CyriNix (desktop tray)";
    public const string RegisterSwitch = "--register-desktop-tray";

    public static bool IsRegistered()
    {
        return Run("schtasks.exe", $"/Query /TN \"{TaskName}\"", out _) == 0;
    }

    public static bool EnsureRegistered(string exePath, out string detail)
    {
        var script = "$action = New-ScheduledTaskAction -Execute '" + Escape(exePath) + "' -Argument '--autostart'; " +
                     "$principal = New-ScheduledTaskPrincipal -UserId ($env:USERDOMAIN + '\\' + $env:USERNAME) -LogonType Interactive -RunLevel Limited; " +
                     "$settings = New-ScheduledTaskSettingsSet -AllowStartIfOnBatteries -DontStopIfGoingOnBatteries -ExecutionTimeLimit ([TimeSpan]::Zero) -MultipleInstances IgnoreNew; " +
                     "Register-ScheduledTask -TaskName '" + Escape(TaskName) + "' -Action $action -Principal $principal -Settings $settings -Force | Out-Null";
        return Run("powershell.exe", "-NoProfile -ExecutionPolicy Bypass -Command \"" + script + "\"", out detail) == 0;
    }

    /// <summary>Starts the task now, rather than waiting for the owner's next logon.</summary>
    public static bool Start(out string detail)
    {
        return Run("schtasks.exe", $"/Run /TN \"{TaskName}\"", out detail) == 0;
    }

    private static string Escape(string value) => value.Replace("'", "''");

    private static int Run(string fileName, string arguments, out string output)
    {
        try
        {
            var psi = new System.Diagnostics.ProcessStartInfo(fileName, arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            using var process = System.Diagnostics.Process.Start(psi);
            if (process is null)
            {
                output = $"could not start {fileName}";
                return -1;
            }
            var stdoutTask = process.StandardOutput.ReadToEndAsync();
            var stderrTask = process.StandardError.ReadToEndAsync();
            var exited = process.WaitForExit(60_000);
            if (!exited)
            {
                process.Kill(entireProcessTree: true);
            }
            var stdout = stdoutTask.GetAwaiter().GetResult();
            var stderr = stderrTask.GetAwaiter().GetResult();
            output = string.Join(Environment.NewLine, new[] { stdout, stderr }.Where(s => !string.IsNullOrWhiteSpace(s))).Trim();
            return exited ? process.ExitCode : -1;
        }
        catch (Exception ex)
        {
            output = ex.Message;
            return -1;
        }
    }
}

/// <summary>
/// The session-0 → desktop handoff decision, shared by the `tray.relaunch`
/// maintenance action and the boot-time attempt. The owner's logon task may not
/// be registered yet, so it is registered before it is started.
/// </summary>
internal static class DesktopTrayHandoff
{
    private static MaintenancePolicies.TrayHandoffDecision? _lastLogged;

    /// <summary>
    /// Evaluates the handoff and, when it is allowed, registers the logon task if
    /// needed and starts it.
    /// </summary>
    public static DeviceActionResult TryLaunch(DeviceMaintenanceContext context, bool manual, DateTimeOffset? lastAttempt, ILogger logger, out bool attempted)
    {
        attempted = false;
        var decision = MaintenancePolicies.DecideTrayHandoff(
            context.Headless,
            context.Headless && WindowsSessions.IsOwnerSignedInToDesktop(),
            context.ActiveWork,
            context.Uptime,
            lastAttempt,
            DateTimeOffset.UtcNow,
            manual);
        if (decision != _lastLogged)
        {
            _lastLogged = decision;
            logger.LogInformation("Desktop tray handoff decision: {Decision}.", decision);
        }
        switch (decision)
        {
            case MaintenancePolicies.TrayHandoffDecision.NotNeeded:
                return new DeviceActionResult { ActionId = WindowsDevicePlatform.TrayRelaunchActionId, Succeeded = true, Summary = "CyriNix is already running in the signed-in desktop." };
            case MaintenancePolicies.TrayHandoffDecision.NoSignedInUser:
                return new DeviceActionResult { ActionId = WindowsDevicePlatform.TrayRelaunchActionId, Succeeded = false, Summary = "Nobody is signed in to this computer's desktop, so there is no session to start CyriNix in." };
            case MaintenancePolicies.TrayHandoffDecision.InboundWorkActive:
                return new DeviceActionResult { ActionId = WindowsDevicePlatform.TrayRelaunchActionId, Succeeded = false, Summary = "Inbound work is running in the boot-time copy; CyriNix moves to the desktop after it finishes." };
            case MaintenancePolicies.TrayHandoffDecision.Backoff:
            case MaintenancePolicies.TrayHandoffDecision.TooYoungForAutomatic:
                // Preconditions for an automatic attempt, not a failure.
                return new DeviceActionResult { ActionId = WindowsDevicePlatform.TrayRelaunchActionId, Succeeded = false, Summary = "Waiting before the next automatic attempt." };
        }

        attempted = true;
        bool ok;
        string detail;
        if (!DesktopTrayTask.IsRegistered())
        {
            if (!DesktopTrayTask.EnsureRegistered(Environment.ProcessPath
                    ?? Path.Combine(AppContext.BaseDirectory, "CyriNix.exe"), out var registerDetail))
            {
                logger.LogWarning("Could not register the {Task} task: {Detail}", DesktopTrayTask.TaskName, registerDetail);
            }
        }
        ok = DesktopTrayTask.Start(out detail);
        detail = ok
            ? "Started CyriNix in the signed-in desktop; it takes over from the boot-time copy within a minute."
            : $"Could not start the \"{DesktopTrayTask.TaskName}\" task: {detail}";
        logger.Log(ok ? LogLevel.Information : LogLevel.Warning, "Desktop tray handoff: {Summary}", detail);
        return new DeviceActionResult { ActionId = WindowsDevicePlatform.TrayRelaunchActionId, Succeeded = ok, Summary = detail };
    }
}

internal static class WindowsSessions
{
    private const int WTSActive = 0;
    private const int WTSUserName = 5;
    private const int WTSDomainName = 7;

    [System.Runtime.InteropServices.DllImport("wtsapi32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern bool WTSEnumerateSessions(nint server, int reserved, int version, out nint sessions, out int count);

    [System.Runtime.InteropServices.DllImport("wtsapi32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern bool WTSQuerySessionInformation(nint server, int sessionId, int infoClass, out nint buffer, out int bytes);

    [System.Runtime.InteropServices.DllImport("wtsapi32.dll")]
    private static extern void WTSFreeMemory(nint memory);

    /// <summary>True if a real desktop session is active and it belongs to the owner.</summary>
    public static bool IsOwnerSignedInToDesktop()
    {
        var owner = Environment.UserName;
        var ownerDomain = Environment.UserDomainName;
        if (!WTSEnumerateSessions(nint.Zero, reserved: 0, version: 1, out var sessions, out var count))
        {
            return false;
        }
        try
        {
            var size = System.Runtime.InteropServices.Marshal.SizeOf<WTS_SESSION_INFO>();
            for (var i = 0; i < count; i++)
            {
                var info = System.Runtime.InteropServices.Marshal.PtrToStructure<WTS_SESSION_INFO>(sessions + i * size);
                if (info.SessionId == 0 || info.State != WTSActive)
                {
                    continue;
                }
                if (string.Equals(Query(info.SessionId, WTSUserName), owner, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(Query(info.SessionId, WTSDomainName), ownerDomain, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        finally
        {
            WTSFreeMemory(sessions);
        }
    }

    private static string? Query(int sessionId, int infoClass)
    {
        if (!WTSQuerySessionInformation(nint.Zero, sessionId, infoClass, out var buffer, out _))
        {
            return null;
        }
        try
        {
            return System.Runtime.InteropServices.Marshal.PtrToStringUni(buffer);
        }
        finally
        {
            WTSFreeMemory(buffer);
        }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private struct WTS_SESSION_INFO
    {
        public int SessionId;
        public nint WinStationName;
        public int State;
    }
}
