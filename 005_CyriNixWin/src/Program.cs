/*
 * Routes each launch by its arguments. Console maintenance commands run and exit before any UI or
 * instance lock, and the registration flag installs the scheduled tasks and exits; every other
 * launch competes for a single primary-instance lease. The launch that wins checks the license,
 * running an activation tray first if needed, then runs the tray context for the life of the
 * process. A launch that loses forwards its paths or a show request to the holder and exits.
 * Watchdog launches are throttled and never linger as second instances, and a desktop launch can
 * pull the lease from a headless boot-time holder.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CyriNix.Core.Licensing;
using CyriNix.Core.Services;
using CyriNix.Win;
using CyriNix.Win.Native;
using CyriNix.Win.Services;
using CyriNix.Win.Views;

/// <summary>
/// Main calls this once, before any form or tray icon exists, because the text rendering default
/// can only be set before the first window is created.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);
    }
}

namespace CyriNix.Win
{
    internal static class Program
    {
        /// <summary>
        /// Passing -1 attaches to the parent process's console, so a Windows-subsystem executable
        /// can write to the terminal that started it.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int processId);

        [STAThread]
        public static void Main(string[] args)
        {
            string message;
            // Scriptable maintenance — headless, no mutex, never enters the tray.
            if (CyriNixCommandLine.IsMaintenanceCommand(args))
            {
                // The result is ignored, so a launch without a parent console still runs the
                // command.
                AttachConsole(-1);
                var output = Console.Out;
                // A null result from TryRun is treated as success, exit code 0.
                var exitCode = CyriNixCommandLine.TryRun(args, ResolveDataDirectory(args), output);
                output.Flush();
                Environment.Exit(exitCode ?? 0);
                return;
            }

            if (args.Any(a => string.Equals(a, "--register-desktop-tray", StringComparison.OrdinalIgnoreCase)))
            {
                // Falls back to the executable name in the app directory when the runtime cannot
                // report the process path.
                var selfResolved = Environment.ProcessPath ?? Path.Combine(AppContext.BaseDirectory, "CyriNix.exe");
                var trayRegistered = DesktopTrayTask.EnsureRegistered(selfResolved, out message);
                var watchdogRegistered = KeepRunningWatchdog.EnsureRegistered(selfResolved, out message);
                // Both registrations always run; the exit code is 0 only if both succeeded.
                Environment.Exit(trayRegistered && watchdogRegistered ? 0 : 1);
                return;
            }
            var watchdogLaunch = KeepRunningWatchdog.IsWatchdogLaunch(args);
            // Watchdog launches that ShouldRestart turns down exit here, before any UI or lease
            // attempt.
            if (watchdogLaunch && !KeepRunningWatchdog.ShouldRestart())
            {
                return; // crash-loop brake
            }
            if (BootStartup.IsMaintenanceCommand(args))
            {
                AttachConsole(-1);
                var exitCode = BootStartup.RunMaintenance(args, Console.Out);
                Console.Out.Flush();
                Environment.Exit(exitCode);
                return;
            }

            ApplicationConfiguration.Initialize();
            var dataDirectory = ResolveDataDirectory(args);
            // Activation happens before the lease is taken, so a failed key shows its reason and
            // exits without disturbing a running instance.
            var key = CyriNixLicensing.TryGetActivationKey(args);
            if (key is not null)
            {
                var activationResult = CyriNixLicensing.Activate(
                    dataDirectory, key, CyriNixPaths.LegacyDataDirectory());
                if (!activationResult.IsValid)
                {
                    MessageBox.Show(activationResult.FailureReason, "CyriNix activation",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // Headless means an explicit flag, or a watchdog launch in session 0, which has no
            // interactive desktop.
            var headless = args.Any(a => string.Equals(a, "--headless", StringComparison.OrdinalIgnoreCase))
                || (watchdogLaunch && Process.GetCurrentProcess().SessionId == 0);
            var paths = SendToLauncher.ExtractPaths(args);
            var lease = SendToLauncher.TryBecomePrimary(waitForSecondaryExit: headless);
            if (lease is null && (watchdogLaunch || headless))
            {
                // A watchdog that finds someone already running is done — it must not enter the retry loop.
                return;
            }

            if (watchdogLaunch)
            {
                // Reached only by a watchdog launch that holds the lease, because one without it
                // returned above.
                KeepRunningWatchdog.NoteRestart();
            }

            // A headless watchdog owner hands over to the desktop tray task when the owner is
            // signed in. It releases the lease first so the tray started by the task can take it,
            // and reacquires it only if the task fails to start.
            if (lease is not null && watchdogLaunch && headless && WindowsSessions.IsOwnerSignedInToDesktop() && DesktopTrayTask.IsRegistered())
            {
                lease.Dispose();
                KeepRunningWatchdog.NoteRestartViaDesktopTask();
                if (DesktopTrayTask.Start(out _))
                {
                    return;
                }

                // No tray could be started — keep this headless process as the only instance rather than stranding the PC.
                lease = SendToLauncher.TryBecomePrimary(waitForSecondaryExit: headless);
                if (lease is null)
                {
                    return;
                }
            }

            // A desktop launch that lost to a headless primary gets up to 45 seconds to take over;
            // 500 ms only bounds the probe.
            if (lease is null && !headless && SendToLauncher.IsHeadlessPrimary(TimeSpan.FromMilliseconds(500)))
            {
                lease = TakeOverFromHeadlessOwner(TimeSpan.FromSeconds(45));
            }

            if (lease is null)
            {
                // The takeover failed while a headless primary still runs, so the user is warned
                // instead of a forward being sent to a process with no tray.
                if (!headless && SendToLauncher.IsHeadlessPrimary(TimeSpan.Zero))
                {
                    MessageBox.Show(
                        "CyriNix started in your desktop session, but its boot-time background " +
                        "process did not hand over the tray. This PC is still reachable from your " +
                        "other devices." + Environment.NewLine + Environment.NewLine +
                        "Restart the \"CyriNix (start at boot)\" task (or this PC) if the tray " +
                        "stays missing.",
                        "CyriNix tray did not start",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                if (args.Contains("--autostart") && paths.Count == 0)
                {
                    // Another instance already owns the lease — do not connect or show anything.
                    return;
                }

                var requestSync = args.Contains("--sync");
                // The second argument is true exactly when no paths were given. A failed forward
                // warns only when files were handed over; a bare launch fails silently.
                if (!SendToLauncher.TryForward(new SendToLauncher.Request(paths, paths.Count == 0, false, requestSync), TimeSpan.FromSeconds(5)))
                {
                    if (paths.Count > 0)
                    {
                        MessageBox.Show("CyriNix is running but did not respond. Quit it from the tray and try again.",
                            "CyriNix", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }

                return;
            }

            // Disposing the lease on every exit path, including the early returns below, lets the
            // next launch become primary.
            using (lease)
            {
                if (!headless)
                {
                    WindowsProtocolRegistration.EnsureRegistered();
                }

                // Headless launches with no license exit, because there is no desktop to show the
                // activation form on.
                if (!CyriNixLicensing.Evaluate(dataDirectory, false, CyriNixPaths.LegacyDataDirectory()).IsLicensed)
                {
                    if (headless)
                    {
                        // Nothing to show a license form on.
                        return;
                    }

                    var activation = new ActivationTrayContext(dataDirectory);
                    Application.Run(activation);
                    if (!activation.Activated)
                    {
                        return;
                    }
                }

                // Crashes from here on are spooled; the host sends them on its next start.
                CyriNixCrashReporter.InstallProcessHandlers(dataDirectory);
                // Blocks until the tray context ends its message loop; the lease is held until
                // then.
                Application.Run(new TrayAppContext(args, paths, headless));
            }
        }

        /// <summary>
        /// A desktop tray launch found the headless process holding the instance lease.
        /// Ask it to step aside and wait for that lease — bounded, and it never restarts anything,
        /// so it cannot flap or spin.
        /// </summary>
        private static SendToLauncher.PrimaryInstanceLease? TakeOverFromHeadlessOwner(TimeSpan timeout)
        {
            // Each round takes up to 2 s to forward and 5 s to wait, about 7 s. A 45 s timeout
            // therefore allows about six rounds, and since the deadline is checked only at the
            // top, the last round can overrun it by up to 7 s.
            var deadline = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < deadline)
            {
                SendToLauncher.TryForward(new SendToLauncher.Request([], false, true, false), TimeSpan.FromSeconds(2));
                var lease = SendToLauncher.WaitToBecomePrimary(TimeSpan.FromSeconds(5), abortWhenPrimaryIsHeadless: false);
                if (lease is not null)
                {
                    return lease;
                }

                // If the headless holder is gone, one non-waiting attempt is made, and its result,
                // even null, is returned.
                if (!SendToLauncher.IsHeadlessPrimary(TimeSpan.Zero))
                {
                    // Went away without a lease (crashed, or shut itself down as requested).
                    return SendToLauncher.TryBecomePrimary(waitForSecondaryExit: false);
                }
            }

            return null;
        }

        /// <summary>
        /// Accepts both --data-dir=path and --data-dir path, and the first match wins. Quotes are
        /// trimmed and a relative path resolves against the current directory, so --data-dir="D:\x"
        /// gives D:\x. A trailing --data-dir with no value is skipped, and the default is returned.
        /// </summary>
        internal static string ResolveDataDirectory(string[] args)
        {
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("--data-dir=", StringComparison.OrdinalIgnoreCase))
                {
                    return Path.GetFullPath(args[i]["--data-dir=".Length..].Trim('"'));
                }

                if (string.Equals(args[i], "--data-dir", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                {
                    return Path.GetFullPath(args[i + 1].Trim('"'));
                }
            }

            return CyriNixPaths.DefaultDataDirectory();
        }
    }
}
