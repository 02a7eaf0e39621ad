/*
 * Describes a maintenance action as a descriptor plus a cancellable asynchronous run that returns
 * a result.
 */
using System.Runtime.Versioning;

namespace CyriNix.Core.Maintenance;

public interface IDeviceAction
{
    DeviceActionDescriptor Descriptor { get; }

    Task<DeviceActionResult> RunAsync(DeviceMaintenanceContext context, CancellationToken ct);
}
