/*
 * The host's readiness probe for the agent lane: with the agent bridge on, each local provider
 * whose launcher failed and each subscription CLI that needs signing in again is one check needing
 * attention, with the guidance those services give; otherwise one ready check. It reads only the
 * latest known states, so a report never starts a CLI process.
 */
using CyriNix.Core.Messaging;
using CyriNix.Core.Services;

namespace CyriNix.Core.Maintenance;

public sealed class AgentProviderReadinessProbe(
    AppSettings settings,
    AgentSubscriptionService subscriptions,
    AgentProviderHealth health) : IDeviceReadinessProbe
{
    public IEnumerable<DeviceReadinessCheck> Check(DeviceMaintenanceContext context)
    {
        if (!settings.AgentBridgeEnabled)
        {
            return [new DeviceReadinessCheck { Id = "agent-providers", Summary = "The agent bridge is off, so no agent provider is needed." }];
        }

        var checks = health.Issues.Select(issue => new DeviceReadinessCheck
        {
            Id = "agent-provider:" + issue.ProfileId,
            State = "attention",
            Summary = issue.Summary,
            Remediation = issue.Remediation,
        }).Concat(subscriptions.Snapshot.Where(status => status.NeedsSignIn).Select(status => new DeviceReadinessCheck
        {
            Id = "agent-provider:" + status.Subscription.ProfileId,
            State = "attention",
            Summary = $"{status.Subscription.DisplayName}: {status.Summary}.",
            Remediation = AgentSubscriptionService.SignInGuidance(status.Subscription),
        })).ToList();
        return checks.Count > 0
            ? checks
            : [new DeviceReadinessCheck { Id = "agent-providers", Summary = "The agent providers have no known problem." }];
    }
}
