/*
 * Stands in for a platform's IDevicePlatform (005's WindowsDevicePlatform, whose probes and
 * actions need Windows sessions, scheduled tasks and an installer). It looks after one folder:
 * its probe reports leftover *.tmp files there, and its action deletes them.
 */
using CyriNix.Core.Maintenance;

namespace CyriNix.StandIns;

public sealed class FolderDevicePlatform : IDevicePlatform
{
    public const string CleanActionId = "folder.clean";

    public FolderDevicePlatform(string folder)
    {
        Probes = [new LeftoverProbe(folder)];
        Actions = [new CleanAction(folder)];
    }

    public IReadOnlyList<IDeviceReadinessProbe> Probes { get; }
    public IReadOnlyList<IDeviceAction> Actions { get; }

    private sealed class LeftoverProbe(string folder) : IDeviceReadinessProbe
    {
        public IEnumerable<DeviceReadinessCheck> Check(DeviceMaintenanceContext context)
        {
            var count = Directory.GetFiles(folder, "*.tmp").Length;
            yield return count == 0
                ? new DeviceReadinessCheck { Id = "folder", State = "ready", Summary = $"{folder} holds no leftover files." }
                : new DeviceReadinessCheck
                {
                    Id = "folder",
                    State = "attention",
                    Summary = $"{folder} holds {count} leftover .tmp file(s).",
                    Remediation = "Run the folder.clean action.",
                    ActionId = CleanActionId,
                };
        }
    }

    private sealed class CleanAction(string folder) : IDeviceAction
    {
        public DeviceActionDescriptor Descriptor { get; } = new()
        {
            Id = CleanActionId,
            Description = "Delete the leftover .tmp files in the looked-after folder.",
            ChangesDevice = true,
        };

        public Task<DeviceActionResult> RunAsync(DeviceMaintenanceContext context, CancellationToken ct)
        {
            var files = Directory.GetFiles(folder, "*.tmp");
            foreach (var file in files)
            {
                File.Delete(file);
            }
            return Task.FromResult(new DeviceActionResult
            {
                ActionId = CleanActionId,
                Succeeded = true,
                Summary = $"Deleted {files.Length} leftover file(s) from {folder}.",
            });
        }
    }
}
