/*
 * Reports whether this machine can accept SSH release jobs and tries to turn on its SSH server.
 * The public `InspectAsync` runs small command-line probes through `ProbeAsync` and turns their
 * exit codes and output into a readiness record with next steps through `CreateReadiness`.
 * `EnableSshServerAsync` asks for administrator approval on Windows or macOS. On macOS it then
 * calls `InspectAsync` again, so the result reflects the live port state. `OpenSystemSshSettings`
 * opens the matching system settings page instead.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace CyriNix.Core.ReleaseJobs;

/// <summary>
/// Holds the probe flags, a summary line and the next steps to show; `CanEnableServer` is true only
/// on Windows and macOS.
/// </summary>
public sealed record ReleaseConnectionReadiness(
    bool SshClientAvailable,
    bool SshServerInstalled,
    bool SshServerRunning,
    bool CanEnableServer,
    string Summary,
    IReadOnlyList<string> NextSteps)
{
    /// <summary>
    /// Stays null unless the platform is macOS, port 22 answered and a host name was read; it is
    /// set through a `with` copy.
    /// </summary>
    public string? ConnectionDetails { get; init; }
}
public sealed record ReleaseConnectionActionResult(bool Succeeded, string Message);
/// <summary>
/// `Output` is stdout, a newline, then stderr; `ExitCode` is -1 when the process could not be
/// started at all.
/// </summary>
internal sealed record ReleaseProbeResult(int ExitCode, string Output);

public static class ReleaseConnectionSetup
{
    /// <summary>
    /// Wires the real process runner and the detected platform into the overload that takes a
    /// probe.
    /// </summary>
    public static Task<ReleaseConnectionReadiness> InspectAsync(CancellationToken cancellationToken = default)
        => InspectAsync(ProbeAsync, CurrentPlatform, cancellationToken);

    private static ReleaseHostPlatform CurrentPlatform
        => OperatingSystem.IsWindows() ? ReleaseHostPlatform.Windows
            : OperatingSystem.IsMacOS() ? ReleaseHostPlatform.MacOS
            : ReleaseHostPlatform.Other;

    /// <summary>
    /// The client probe always runs first; each platform branch then adds its own server probes,
    /// and other platforms stop after the client check.
    /// </summary>
    internal static async Task<ReleaseConnectionReadiness> InspectAsync(
        ReleaseProbe probe,
        ReleaseHostPlatform platform,
        CancellationToken cancellationToken)
    {
        var client = await probe("ssh", ["-V"], cancellationToken).ConfigureAwait(false);
        if (platform == ReleaseHostPlatform.Windows)
        {
            // `sc.exe` exits 0 only when the service exists, so a zero exit code means installed;
            // "RUNNING" in the state text means started.
            var server = await probe("sc.exe", ["query", "sshd"], cancellationToken).ConfigureAwait(false);
            var installed = server.ExitCode == 0;
            var running = installed && server.Output.Contains("RUNNING", StringComparison.OrdinalIgnoreCase);
            // `ssh` exits 255 on its own errors, which still proves the binary launched; a start
            // failure from `ProbeAsync` gives -1 and counts as missing.
            var clientAvailable = client.ExitCode is 0 or 255;
            return CreateReadiness(clientAvailable, installed, running, true, platform);
        }

        if (platform == ReleaseHostPlatform.MacOS)
        {
            var serviceState = await probe("/bin/launchctl", ["print-disabled", "system"], cancellationToken).ConfigureAwait(false);
            var port = await probe("/usr/bin/nc", ["-z", "-w", "2", "127.0.0.1", "22"], cancellationToken).ConfigureAwait(false);
            // The server counts as installed only when `launchctl` lists the service as explicitly
            // enabled.
            var installed = serviceState.Output.Contains("\"com.openssh.sshd\" => enabled", StringComparison.OrdinalIgnoreCase);
            // `nc -z` with a two-second timeout exits 0 only if something accepts a connection on
            // local port 22.
            var running = port.ExitCode == 0;
            var clientAvailable = client.ExitCode is 0 or 255;
            // A listening port also counts as installed, even when the enabled entry is absent
            // from the `launchctl` output.
            var readiness = CreateReadiness(clientAvailable, installed || running, running, true, platform);
            if (!running)
            {
                return readiness;
            }

            // Host details are gathered only when the server is running, so a stopped server never
            // shows a command to share.
            var hostname = await probe("/bin/hostname", [], cancellationToken).ConfigureAwait(false);
            var fingerprint = await probe(
                "/usr/bin/ssh-keygen",
                ["-lf", "/etc/ssh/ssh_host_ed25519_key.pub"],
                cancellationToken).ConfigureAwait(false);
            var host = ReadFirstLine(hostname.Output);
            // Because output includes stderr, a failed `ssh-keygen` leaves its first error line
            // here instead of a fingerprint.
            var fingerprintText = ReadFirstLine(fingerprint.Output);
            // Without a host name no usable `ssh user@host` command can be built, so the plain
            // readiness is returned.
            if (string.IsNullOrWhiteSpace(host))
            {
                return readiness;
            }

            return readiness with
            {
                ConnectionDetails = $"Give the other PC this bootstrap command: ssh {Environment.UserName}@{host}\n" +
                    $"Host-key fingerprint to verify: {fingerprintText}\n" +
                    "For release jobs, create a dedicated release account and add that PC's public key before using it."
            };
        }

        // Server flags and `CanEnableServer` are all false here, so only client problems and
        // general advice appear.
        return CreateReadiness(client.ExitCode is 0 or 255, false, false, false, platform);
    }

    public static async Task<ReleaseConnectionActionResult> EnableSshServerAsync(CancellationToken cancellationToken = default)
    {
        if (OperatingSystem.IsWindows())
        {
            try
            {
                // Shell execute with the "runas" verb is what triggers the elevation prompt;
                // output cannot be redirected that way, so the exit code is the only signal. The
                // script adds the firewall rule only when no rule with that display name exists.
                using var process = Process.Start(new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-NoProfile -ExecutionPolicy Bypass -Command \"$ErrorActionPreference = 'Stop'; Add-WindowsCapability -Online -Name OpenSSH.Server~~~~0.0.1.0; Set-Service -Name sshd -StartupType Automatic; Start-Service sshd; if (-not (Get-NetFirewallRule -DisplayName 'OpenSSH Server (sshd)' -ErrorAction SilentlyContinue)) { New-NetFirewallRule -Name 'OpenSSH-Server-In-TCP' -DisplayName 'OpenSSH Server (sshd)' -Enabled True -Direction Inbound -Protocol TCP -Action Allow -LocalPort 22 }\"",
                    UseShellExecute = true,
                    Verb = "runas"
                });
                // With shell execute, `Process.Start` can return null instead of a process.
                if (process is null)
                {
                    return new ReleaseConnectionActionResult(false, "Windows could not start the SSH setup request.");
                }

                // Cancellation throws out of this method, because only `Win32Exception` is caught
                // below.
                await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
                return process.ExitCode == 0
                    ? new ReleaseConnectionActionResult(true, "OpenSSH Server is enabled. Select Refresh to confirm it is running.")
                    : new ReleaseConnectionActionResult(false, "Windows did not finish SSH setup. You may have declined the administrator prompt.");
            }
            catch (Win32Exception)
            {
                // `Process.Start` throws `Win32Exception` when the user declines the elevation
                // prompt.
                return new ReleaseConnectionActionResult(false, "SSH setup was cancelled before Windows administrator approval was granted.");
            }
        }

        if (OperatingSystem.IsMacOS())
        {
            // The osascript `with administrator privileges` form shows the macOS password prompt.
            // Running it through `ProbeAsync` captures any error text.
            var setup = await ProbeAsync(
                "/usr/bin/osascript",
                ["-e", "do shell script \"/usr/sbin/systemsetup -setremotelogin on\" with administrator privileges"],
                cancellationToken).ConfigureAwait(false);
            if (setup.ExitCode != 0)
            {
                // The first non-empty output line, usually osascript's error message, explains the
                // failure; blank output falls back to the generic hint.
                return new ReleaseConnectionActionResult(false, "macOS did not enable Remote Login. " +
                    DescribeFailure(setup.Output, "Check the administrator prompt, then try again."));
            }

            // A zero exit code does not prove Remote Login started, so the real probes re-check
            // port 22.
            var readiness = await InspectAsync(cancellationToken).ConfigureAwait(false);
            return readiness.SshServerRunning
                ? new ReleaseConnectionActionResult(true, "Remote Login is enabled and SSH is running.")
                : new ReleaseConnectionActionResult(false, "macOS accepted the request, but Remote Login is still off. Open Sharing settings to enable it manually, then select Refresh.");
        }

        return new ReleaseConnectionActionResult(false, "Guided SSH setup is currently available on macOS and Windows only.");
    }

    /// <summary>
    /// Starts the settings page without waiting or checking the result; other platforms do nothing.
    /// </summary>
    public static void OpenSystemSshSettings()
    {
        if (OperatingSystem.IsWindows())
        {
            Process.Start(new ProcessStartInfo { FileName = "ms-settings:optionalfeatures", UseShellExecute = true });
            return;
        }

        if (OperatingSystem.IsMacOS())
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "open",
                ArgumentList = { "x-apple.systempreferences:com.apple.Sharing-Settings.extension" },
                UseShellExecute = false
            });
        }
    }

    /// <summary>
    /// Turns probe flags into text. Example: Windows with client true, installed true and running
    /// false gives the "Start the SSH server" step plus the two standing advice steps, three steps
    /// in all.
    /// </summary>
    internal static ReleaseConnectionReadiness CreateReadiness(
        bool client,
        bool installed,
        bool running,
        bool canEnableServer,
        ReleaseHostPlatform platform)
    {
        var platformName = platform switch
        {
            ReleaseHostPlatform.Windows => "Windows",
            ReleaseHostPlatform.MacOS => "macOS",
            _ => "this operating system"
        };

        if (client && installed && running)
        {
            return new ReleaseConnectionReadiness(
                client, installed, running, canEnableServer,
                "This computer is ready to receive an SSH release job.",
                [
                    "Create or select the dedicated release account.",
                    "Add the other release computer's public key to this account.",
                    "Verify the other computer's host key before its first job."
                ]);
        }

        var steps = new List<string>();
        if (!client)
        {
            steps.Add("Install or repair the OpenSSH client.");
        }

        // macOS always gets the Remote Login steps, whatever the installed and running flags say.
        if (platform == ReleaseHostPlatform.MacOS)
        {
            steps.Add("In System Settings, open General > Sharing, then turn on Remote Login.");
            steps.Add("Approve the macOS administrator prompt, then return to CyriNix — it will check SSH automatically.");
        }
        else if (!installed)
        {
            steps.Add($"Enable the SSH server for {platformName}.");
        }
        else if (!running)
        {
            steps.Add("Start the SSH server, then select Refresh.");
        }

        // These two steps end every not-ready list, including when only the client is missing.
        steps.Add("Use a dedicated release account and approve the other computer's public key.");
        steps.Add("Keep a verified known-hosts entry on the computer that starts release jobs.");
        return new ReleaseConnectionReadiness(
            client, installed, running, canEnableServer,
            "This computer is not ready to receive SSH release jobs yet.", steps);
    }

    private static async Task<ReleaseProbeResult> ProbeAsync(
        string fileName, IReadOnlyList<string> arguments, CancellationToken cancellationToken)
    {
        try
        {
            // Without a shell, each `ArgumentList` entry reaches the program as one argument with
            // no quoting rules to apply.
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
            // Both streams are read while the process runs, so a full pipe buffer cannot block the
            // child before it exits.
            var outputTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
            var errorTask = process.StandardError.ReadToEndAsync(cancellationToken);
            await Task.WhenAll(process.WaitForExitAsync(cancellationToken), outputTask, errorTask).ConfigureAwait(false);
            return new ReleaseProbeResult(process.ExitCode, await outputTask + Environment.NewLine + await errorTask);
        }
        catch (Exception exception) when (exception is Win32Exception or InvalidOperationException)
        {
            // A missing executable or bad start is returned as exit code -1 with the exception
            // message as output. Callers therefore only see cancellation as an exception.
            return new ReleaseProbeResult(-1, exception.Message);
        }
    }

    private static string DescribeFailure(string output, string fallback)
    {
        // Splits on CR and LF, trims, and drops empty pieces, so "\r\n  denied \n" yields
        // "denied".
        var line = output.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault();
        return string.IsNullOrWhiteSpace(line) ? fallback : line;
    }

    /// <summary>
    /// Works the same way as `DescribeFailure` but returns an empty string instead of a fallback,
    /// so callers can test it with `IsNullOrWhiteSpace`.
    /// </summary>
    private static string ReadFirstLine(string output)
        => output.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault() ?? string.Empty;
}
