/*
 * The values device maintenance passes around: the context every probe and action reads (taken
 * fresh from the host on each query), one readiness check, the report that gathers them, and an
 * action's descriptor and result. Reports and descriptors travel to peers inside capability
 * snapshots.
 */
namespace CyriNix.Core.Maintenance;

/// <summary>The host's state at the moment of a readiness query or action run.</summary>
/// <param name="Headless">True when the host runs without a desktop (the boot-time copy).</param>
/// <param name="ActiveWork">True while inbound work from a peer is in flight.</param>
/// <param name="DataDirectory">The host's data directory.</param>
/// <param name="Uptime">Time since the host was constructed.</param>
public sealed record DeviceMaintenanceContext(bool Headless, bool ActiveWork, string DataDirectory, TimeSpan Uptime);

/// <summary>One readiness finding: "ready", or "attention" with a remediation and, when one fixes it, an action id.</summary>
public sealed class DeviceReadinessCheck
{
    public string Id { get; init; } = string.Empty;
    public string State { get; init; } = "ready";
    public string Summary { get; init; } = string.Empty;
    public string? Remediation { get; init; }
    public string? ActionId { get; init; }
}

/// <summary>Every probe's checks, in probe order.</summary>
public sealed class DeviceReadinessReport
{
    public IReadOnlyList<DeviceReadinessCheck> Checks { get; init; } = [];

    /// <summary>True when no check needs attention.</summary>
    public bool Ready => Checks.All(check => check.State == "ready");
}

/// <summary>What a device action does, and whether it changes the device (such actions need a trusted peer).</summary>
public sealed class DeviceActionDescriptor
{
    public string Id { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public bool ChangesDevice { get; init; }
}

public sealed class DeviceActionResult
{
    public string ActionId { get; init; } = string.Empty;
    public bool Succeeded { get; init; }
    public string Summary { get; init; } = string.Empty;
}
