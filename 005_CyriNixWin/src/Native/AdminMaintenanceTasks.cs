using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace CyriNix.Win.Native;

/// <summary>
/// The owner's pre-approved administrator action: installing PowerShell 7
/// for all users.
///
/// The scheduled task below is registered once with elevation, and after that
/// CyriNix starts it on demand. It runs as SYSTEM with a fixed command line
/// (msiexec on Microsoft's release MSI). The task's security descriptor also
/// grants the owner read and execute rights, so the owner can start exactly
/// this install and nothing else.
/// </summary>
internal static class AdminMaintenanceTasks
{
    public const string PowerShellTaskName = @"CyriNix\Install PowerShell 7";

    private const string PowerShellTaskLeafName = "Install PowerShell 7";

    /// <summary>The version CyriNix draws from Microsoft's GitHub releases.</summary>
    public const string PowerShellVersion = "7.6.6";

    public static string PowerShellMsiUrl(Architecture architecture) =>
        "https://github.com/PowerShell/PowerShell/releases/download/" +
        $"v{PowerShellVersion}/PowerShell-{PowerShellVersion}-win-" +
        $"{(architecture == Architecture.Arm64 ? "arm64" : "x64")}.msi";

    public static string MachinePowerShellPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
        "PowerShell", "7", "pwsh.exe");

    /// <summary>True when the pre-approved install task is registered.</summary>
    public static bool IsRegistered()
    {
        try
        {
            dynamic scheduler = NewScheduler();
            scheduler.Connect();
            scheduler.GetFolder("\\CyriNix").GetTask(PowerShellTaskLeafName);
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// Register the install task. Needs the rights to create tasks, so CyriNix
    /// runs it from the elevated one-time setup. A failure is reported in
    /// <paramref name="detail"/> instead of thrown.
    /// </summary>
    public static bool Register(out string detail, string? ownerSid = null)
    {
        try
        {
            string sid = ownerSid
                ?? WindowsIdentity.GetCurrent().User?.Value
                ?? throw new InvalidOperationException("the current user has no SID");
            dynamic scheduler = NewScheduler();
            scheduler.Connect();
            dynamic library = scheduler.GetFolder("\\");
            dynamic folder;
            try { folder = scheduler.GetFolder("\\CyriNix"); }
            catch { folder = library.CreateFolder("CyriNix"); }

            dynamic definition = scheduler.NewTask(0);
            definition.RegistrationInfo.Description =
                "Installs PowerShell 7.6.6 for all users from Microsoft's GitHub release. Registered by " +
                "CyriNix's administrator setup; only the owner can start it.";
            definition.Settings.Enabled = true;
            definition.Settings.AllowDemandStart = true;
            definition.Settings.StartWhenAvailable = false;
            definition.Settings.DisallowStartIfOnBatteries = false;
            definition.Settings.StopIfGoingOnBatteries = false;
            definition.Settings.ExecutionTimeLimit = "PT30M";
            definition.Settings.MultipleInstances = 2; // refuse a second copy
            definition.Principal.RunLevel = 1;         // highest privileges
            dynamic action = definition.Actions.Create(0); // ACTION_TYPE_EXEC
            action.Path = Path.Combine(Environment.SystemDirectory, "msiexec.exe");
            action.Arguments = "/i \"" + PowerShellMsiUrl(RuntimeInformation.OSArchitecture) +
                "\" /qn /norestart ADD_PATH=1 REGISTER_MANIFEST=1";

            // Run as SYSTEM (silent per-machine MSI install), with this owner
            // holding GENERIC_READ|GENERIC_EXECUTE on the task (read and run)
            // alongside full control for Administrators (BA) and SYSTEM (SY).
            string sddl = $"D:(A;;FA;;;BA)(A;;FA;;;SY)(A;;GRGX;;;{sid})";
            folder.RegisterTaskDefinition(PowerShellTaskLeafName, definition, 6 /* create|update */, "SYSTEM", null, 5, sddl);
            detail = $"Pre-approved: install PowerShell {PowerShellVersion} for all users when a job needs it.";
            return true;
        }
        catch (Exception ex)
        {
            detail = "the PowerShell install task could not be registered: " + ex.Message;
            return false;
        }
    }

    public static bool Unregister(out string detail)
    {
        try
        {
            dynamic scheduler = NewScheduler();
            scheduler.Connect();
            dynamic root = scheduler.GetFolder("\\CyriNix");
            root.DeleteTask(PowerShellTaskLeafName, 0);
            try { dynamic library = scheduler.GetFolder("\\"); library.DeleteFolder("CyriNix", 0); }
            catch { /* keep the folder if other tasks live in it */ }
            detail = "Removed the pre-approved PowerShell install task.";
            return true;
        }
        catch (Exception ex)
        {
            detail = "the PowerShell install task could not be removed: " + ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Start the install task and wait up to ten minutes for pwsh to appear.
    /// </summary>
    public static async Task<(bool Success, string Detail)> RunPowerShellInstallAsync(CancellationToken ct)
    {
        if (File.Exists(MachinePowerShellPath))
            return (true, "PowerShell 7 is already installed for all users (" + MachinePowerShellPath + ").");
        if (!IsRegistered())
            return (false, "Installing PowerShell needs the owner's one-time administrator approval: " +
                "accept CyriNix's setup notification, or run \"CyriNix.exe --elevated-setup\" as an administrator.");
        try
        {
            dynamic scheduler = NewScheduler();
            scheduler.Connect();
            dynamic task = scheduler.GetFolder("\\CyriNix").GetTask(PowerShellTaskLeafName);
            task.Run(null);
        }
        catch (Exception ex)
        {
            return (false, "The pre-approved install task could not be started: " + ex.Message);
        }

        DateTime deadline = DateTime.UtcNow + TimeSpan.FromMinutes(10);
        while (DateTime.UtcNow < deadline)
        {
            await Task.Delay(TimeSpan.FromSeconds(5), ct).ConfigureAwait(false);
            if (File.Exists(MachinePowerShellPath))
                return (true, $"Installed PowerShell {PowerShellVersion} for all users. Jobs find it right away, without restarting CyriNix.");
        }
        return (false, "The install started but PowerShell did not appear within 10 minutes; check " +
            "the \"" + PowerShellTaskName + "\" task's last result in Task Scheduler.");
    }

    private static dynamic NewScheduler() =>
        Activator.CreateInstance(Type.GetTypeFromProgID("Schedule.Service")
            ?? throw new PlatformNotSupportedException("Task Scheduler is unavailable."))!;
}
