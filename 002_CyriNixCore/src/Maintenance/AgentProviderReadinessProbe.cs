/*
 * The readiness check for the agent lane: whether any agent provider can take work here without
 * running anything (a signed-in subscription CLI, or an API profile whose key is set), and each
 * provider whose CLI could not be started lately, with what to do about it.
 */
using CyriNix.Core.Messaging;
using CyriNix.Core.Services;

namespace CyriNix.Core.Maintenance;

public sealed class AgentProviderReadinessProbe(AppSettings settings, AgentSubscriptionService subscriptions, AgentProviderHealth health)
    : IDeviceReadinessProbe
{
    public IEnumerable<DeviceReadinessCheck> Check(DeviceMaintenanceContext context)
    {
        var ready = subscriptions.Snapshot.Where(s => s.IsReady).Select(s => s.Subscription.DisplayName)
            .Concat(settings.AgentProviderProfiles.Where(p => p.Kind is not ("command-line" or "ollama") && LocalAgentProviderManager.KeyProblem(p) is null)
                .Select(p => p.DisplayName))
            .ToList();
        var signIn = subscriptions.Snapshot.Where(s => s.NeedsSignIn).Select(s => s.Subscription.DisplayName).ToList();
        yield return ready.Count > 0
            ? new DeviceReadinessCheck { Id = "agent-providers", State = "ready", Summary = "Agent providers ready: " + string.Join(", ", ready) + "." }
            : new DeviceReadinessCheck
            {
                Id = "agent-providers",
                State = "attention",
                Summary = "No agent provider is ready on this computer.",
                Remediation = signIn.Count > 0
                    ? $"Sign in to {string.Join(" or ", signIn)} under CyriNix → File sharing & MCP → Agent bridge."
                    : "Install and sign in to a coding-agent CLI, or set an API key for an API provider, under CyriNix → File sharing & MCP → Agent bridge.",
            };
        foreach (var issue in health.Issues)
            yield return new DeviceReadinessCheck { Id = "agent-provider:" + issue.ProfileId, State = "attention", Summary = issue.Summary, Remediation = issue.Remediation };
    }
}
