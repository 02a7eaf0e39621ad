/*
 * Contracts for device maintenance: a platform exposes readiness probes and runnable actions, and
 * each is given a shared DeviceMaintenanceContext.
 */
namespace CyriNix.Core.Maintenance;

/// <summary>
/// Missing is listed first, so it takes the default value 0.
/// </summary>
public enum PowerShellInstallKind
{
    Missing,
    StorePackage,
    Standard,
}

public interface IDeviceReadinessProbe
{
    IEnumerable<DeviceReadinessCheck> Check(DeviceMaintenanceContext context);
}

public interface IDeviceAction
{
    DeviceActionDescriptor Descriptor { get; }
    Task<DeviceActionResult> RunAsync(DeviceMaintenanceContext context, CancellationToken ct);
}

public interface IDevicePlatform
{
    IReadOnlyList<IDeviceReadinessProbe> Probes { get; }
    IReadOnlyList<IDeviceAction> Actions { get; }
}
