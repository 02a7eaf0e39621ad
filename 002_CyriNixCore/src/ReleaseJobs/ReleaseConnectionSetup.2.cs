/*
 * Checks whether this computer can accept incoming SSH release jobs, and helps turn the SSH server
 * on, for Windows and macOS. InspectAsync and EnableSshServerAsync run small external tools
 * through ProbeAsync, which returns the exit code plus merged stdout and stderr, and judge the
 * machine's state from those codes and that text. CreateReadiness turns the client, installed and
 * running flags into a status message and a to-do list. On macOS, EnableSshServerAsync calls
 * InspectAsync afterwards to confirm the change, while the Windows path leaves that to a later
 * refresh. The class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace CyriNix.Core.ReleaseJobs;

public static class ReleaseConnectionSetup
{
    public static async Task<ReleaseConnectionReadiness> InspectAsync(CancellationToken cancellationToken = default)
    {
        // Both 0 and 255 from ssh -V count as a present client below; ProbeAsync reports -1 when
        // ssh cannot be launched at all, which fails that test.
        var client = await ProbeAsync("ssh", ["-V"], cancellationToken).ConfigureAwait(false);
        if (OperatingSystem.IsWindows())
        {
            var service = await ProbeAsync("sc.exe", ["query", "sshd"], cancellationToken).ConfigureAwait(false);
            // Exit code 0 from the service query is taken as installed, and running also needs the
            // word RUNNING somewhere in the captured text.
            var installed = service.ExitCode == 0;
            var running = installed && service.Output.Contains("RUNNING", StringComparison.OrdinalIgnoreCase);
            // canEnableServer is true here because EnableSshServerAsync has a Windows path.
            return CreateReadiness(client.ExitCode == 0 || client.ExitCode == 255, installed, running, true, "Windows");
        }

        if (OperatingSystem.IsMacOS())
        {
            var serviceState = await ProbeAsync(
                "/bin/launchctl",
                ["print-disabled", "system"],
                cancellationToken).ConfigureAwait(false);
            var serverPort = await ProbeAsync(
                "/usr/bin/nc",
                ["-z", "-w", "2", "127.0.0.1", "22"],
                cancellationToken).ConfigureAwait(false);
            // Installed means launchctl lists com.openssh.sshd as enabled. Running means nc opened
            // TCP port 22 on loopback within its two-second wait. An open port therefore also
            // counts as installed, even when the launchctl text does not match.
            var installed = serviceState.Output.Contains(
                "\"com.openssh.sshd\" => enabled",
                StringComparison.OrdinalIgnoreCase);
            var running = serverPort.ExitCode == 0;
            var readiness = CreateReadiness(
                client.ExitCode == 0 || client.ExitCode == 255,
                installed || running,
                running,
                true,
                "macOS");
            // Host name and fingerprint are only gathered when the port answered; otherwise the
            // readiness goes back without connection details.
            if (!running)
            {
                return readiness;
            }

            var hostname = await ProbeAsync("/bin/hostname", [], cancellationToken).ConfigureAwait(false);
            var fingerprint = await ProbeAsync(
                "/usr/bin/ssh-keygen",
                ["-lf", "/etc/ssh/ssh_host_ed25519_key.pub"],
                cancellationToken).ConfigureAwait(false);
            // Both probes return stdout and stderr joined, so only the first non-empty trimmed
            // line of each is kept.
            var computerName = ReadFirstLine(hostname.Output);
            var fingerprintText = ReadFirstLine(fingerprint.Output);
            // Without a host name no user@host hint can be formed, so the plain readiness is
            // returned.
            if (string.IsNullOrWhiteSpace(computerName))
            {
                return readiness;
            }

            // The with expression copies the readiness and sets only ConnectionDetails. For
            // example, user release on host mac01 gives the line ssh release@mac01.
            return readiness with
            {
                ConnectionDetails =
                    $"Give the other PC this bootstrap command: ssh {Environment.UserName}@{computerName}\n" +
                    $"Host-key fingerprint to verify: {fingerprintText}\n" +
                    "For release jobs, create a dedicated release account and add that PC's public key before using it."
            };
        }

        // On other systems, installed, running and canEnableServer are all false, so only the
        // client check reflects the machine.
        return CreateReadiness(client.ExitCode == 0 || client.ExitCode == 255, false, false, false, "this operating system");
    }

    public static async Task<ReleaseConnectionActionResult> EnableSshServerAsync(CancellationToken cancellationToken = default)
    {
        if (OperatingSystem.IsWindows())
        {
            try
            {
                // UseShellExecute with the runas verb asks Windows for elevation. The script adds
                // the OpenSSH Server capability, sets sshd to start automatically and starts it.
                // It creates the inbound TCP 22 allow rule only if no rule with that display name
                // exists. ErrorActionPreference Stop makes a failing step end the script.
                var startInfo = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments =
                        "-NoProfile -ExecutionPolicy Bypass -Command \"$ErrorActionPreference = 'Stop'; " +
                        "Add-WindowsCapability -Online -Name OpenSSH.Server~~~~0.0.1.0; " +
                        "Set-Service -Name sshd -StartupType Automatic; " +
                        "Start-Service sshd; " +
                        "if (-not (Get-NetFirewallRule -DisplayName 'OpenSSH Server (sshd)' -ErrorAction SilentlyContinue)) { " +
                        "New-NetFirewallRule -Name 'OpenSSH-Server-In-TCP' -DisplayName 'OpenSSH Server (sshd)' -Enabled True -Direction Inbound -Protocol TCP -Action Allow -LocalPort 22 }\"",
                    UseShellExecute = true,
                    Verb = "runas"
                };
                // Process.Start can return null when shell execute starts no new process, and that
                // is reported as a failure.
                using var process = Process.Start(startInfo);
                if (process is null)
                {
                    return new ReleaseConnectionActionResult(false, "Windows could not start the SSH setup request.");
                }

                // With shell execute nothing is captured, so the exit code alone picks the
                // message. Even on success the service state is not rechecked here, hence the
                // request to refresh.
                await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
                return process.ExitCode == 0
                    ? new ReleaseConnectionActionResult(true, "OpenSSH Server is enabled. Select Refresh to confirm it is running.")
                    : new ReleaseConnectionActionResult(false, "Windows did not finish SSH setup. You may have declined the administrator prompt.");
            }
            catch (Win32Exception)
            {
                // Declining the elevation prompt surfaces as a Win32Exception from Process.Start,
                // which is mapped to this cancellation message.
                return new ReleaseConnectionActionResult(false, "SSH setup was cancelled before Windows administrator approval was granted.");
            }
        }

        if (OperatingSystem.IsMacOS())
        {
            // osascript runs systemsetup as a shell script with administrator privileges, which
            // raises the macOS password prompt. ProbeAsync captures any error text for
            // DescribeFailure.
            var result = await ProbeAsync(
                "/usr/bin/osascript",
                ["-e", "do shell script \"/usr/sbin/systemsetup -setremotelogin on\" with administrator privileges"],
                cancellationToken).ConfigureAwait(false);
            if (result.ExitCode != 0)
            {
                return new ReleaseConnectionActionResult(
                    false,
                    "macOS did not enable Remote Login. " +
                    DescribeFailure(result.Output, "Check the administrator prompt, then try again."));
            }

            // A zero exit does not prove Remote Login is on, so readiness is measured again.
            // Success depends on SshServerRunning, which comes from the port 22 check.
            var readiness = await InspectAsync(cancellationToken).ConfigureAwait(false);
            return readiness.SshServerRunning
                ? new ReleaseConnectionActionResult(true, "Remote Login is enabled and SSH is running.")
                : new ReleaseConnectionActionResult(
                    false,
                    "macOS accepted the request, but Remote Login is still off. Open Sharing settings to enable it manually, then select Refresh.");
        }

        return new ReleaseConnectionActionResult(
            false,
            "Guided SSH setup is currently available on macOS and Windows only.");
    }

    /// <summary>
    /// Opens the platform's settings page without waiting or reporting an outcome; on other systems
    /// it does nothing.
    /// </summary>
    public static void OpenSystemSshSettings()
    {
        if (OperatingSystem.IsWindows())
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "ms-settings:optionalfeatures",
                UseShellExecute = true
            });
            return;
        }

        if (OperatingSystem.IsMacOS())
        {
            // The settings URL is passed through ArgumentList to open, without a shell.
            Process.Start(new ProcessStartInfo
            {
                FileName = "open",
                ArgumentList = { "x-apple.systempreferences:com.apple.Sharing-Settings.extension" },
                UseShellExecute = false
            });
        }
    }

    /// <summary>
    /// Only when client, installed and running are all true does it return the ready message with
    /// three follow-up steps; otherwise the list is built from the gaps. Example: on Windows with
    /// client true, installed true and running false, the list is the start-server step followed by
    /// the account and known-hosts steps.
    /// </summary>
    internal static ReleaseConnectionReadiness CreateReadiness(
        bool client,
        bool installed,
        bool running,
        bool canEnableServer,
        string platform)
    {
        if (client && installed && running)
        {
            return new ReleaseConnectionReadiness(
                client,
                installed,
                running,
                canEnableServer,
                "This computer is ready to receive an SSH release job.",
                [
                    "Create or select the dedicated release account.",
                    "Add the other release computer's public key to this account.",
                    "Verify the other computer's host key before its first job."
                ]);
        }

        var requirements = new List<string>();
        if (!client)
        {
            requirements.Add("Install or repair the OpenSSH client.");
        }
        // On macOS the Sharing steps are listed whenever anything is missing, even if only the
        // client is, and the installed and running branches are skipped. platform appears only in
        // the enable step of the other branch.
        if (OperatingSystem.IsMacOS())
        {
            requirements.Add("In System Settings, open General > Sharing, then turn on Remote Login.");
            requirements.Add("Approve the macOS administrator prompt, then return to CyriNix — it will check SSH automatically.");
        }
        else if (!installed)
        {
            requirements.Add($"Enable the SSH server for {platform}.");
        }
        else if (!running)
        {
            requirements.Add("Start the SSH server, then select Refresh.");
        }
        // These two steps end every not-ready list.
        requirements.Add("Use a dedicated release account and approve the other computer's public key.");
        requirements.Add("Keep a verified known-hosts entry on the computer that starts release jobs.");

        return new ReleaseConnectionReadiness(
            client,
            installed,
            running,
            canEnableServer,
            "This computer is not ready to receive SSH release jobs yet.",
            requirements);
    }

    /// <summary>
    /// Arguments go in one by one through ArgumentList, so no quoting is needed, and no window is
    /// shown.
    /// </summary>
    private static async Task<ProcessResult> ProbeAsync(
        string fileName,
        IReadOnlyList<string> arguments,
        CancellationToken cancellationToken)
    {
        try
        {
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };
            foreach (var argument in arguments)
            {
                process.StartInfo.ArgumentList.Add(argument);
            }

            process.Start();
            // Both streams are read while waiting for exit, so a child that fills one pipe buffer
            // cannot stall the wait. Cancellation is not caught here and reaches the caller.
            var outputTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
            var errorTask = process.StandardError.ReadToEndAsync(cancellationToken);
            await Task.WhenAll(process.WaitForExitAsync(cancellationToken), outputTask, errorTask).ConfigureAwait(false);
            // Output is stdout, a newline, then stderr, so text checks and first-line reads see
            // both streams.
            return new ProcessResult(process.ExitCode, outputTask.Result + Environment.NewLine + errorTask.Result);
        }
        catch (Exception exception) when (
            exception is Win32Exception or InvalidOperationException)
        {
            // Launch failures, such as a missing executable, become exit code -1 with the
            // exception message as output, so callers treat them as an ordinary failed probe.
            return new ProcessResult(-1, exception.Message);
        }
    }

    /// <summary>
    /// Splitting on both CR and LF with empty entries removed handles CRLF output. Returns the
    /// first trimmed line, or the fallback when the output has none.
    /// </summary>
    private static string DescribeFailure(string output, string fallback)
    {
        var firstLine = output.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault();
        return string.IsNullOrWhiteSpace(firstLine) ? fallback : firstLine;
    }

    /// <summary>
    /// Same split as DescribeFailure but falls back to an empty string, which InspectAsync treats
    /// as no host name.
    /// </summary>
    private static string ReadFirstLine(string output)
    {
        return output.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// ProbeAsync uses ExitCode -1 for a process that could not be started.
    /// </summary>
    private sealed record ProcessResult(int ExitCode, string Output);
}
