/*
 * Groups a platform's readiness probes and maintenance actions. Each probe reads the shared
 * maintenance context and yields zero or more checks.
 */
using System.Security.Cryptography;

namespace CyriNix.Core.Maintenance;

public interface IDevicePlatform
{
    IReadOnlyList<IDeviceReadinessProbe> Probes { get; }

    IReadOnlyList<IDeviceAction> Actions { get; }
}

public interface IDeviceReadinessProbe
{
    IEnumerable<DeviceReadinessCheck> Check(DeviceMaintenanceContext context);
}

public enum PowerShellInstallKind
{
    Missing,
    StorePackage,
    Standard
}
