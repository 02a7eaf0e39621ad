/*
 * Result records for release connection checks: SSH client and server readiness with a summary and
 * next steps, and an action's success and message.
 */
namespace CyriNix.Core.ReleaseJobs;

public sealed record ReleaseConnectionReadiness(
    bool SshClientAvailable,
    bool SshServerInstalled,
    bool SshServerRunning,
    bool CanEnableServer,
    string Summary,
    IReadOnlyList<string> NextSteps)
{
    public string? ConnectionDetails { get; init; }
}

public sealed record ReleaseConnectionActionResult(bool Succeeded, string Message);
