/*
 * The host's readiness gate for built-in maintenance work. It joins the platform's probes and
 * actions (none on a platform that supplies no IDevicePlatform) with the host's own: optional
 * probes the host passes in, a disk probe for the drive holding the data directory, and the
 * readiness.report action, which changes nothing. The context comes from the host's delegate on
 * every query, so each report and run sees the state of that moment. An action is run by its id;
 * an unknown id is refused with the list of actions.
 */
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Maintenance;

public sealed class DeviceMaintenanceService
{
    public const string ReadinessReportActionId = "readiness.report";

    /// <summary>Free space below this on the data directory's drive needs attention.</summary>
    private const long LowDiskBytes = 1L << 30;

    private readonly Func<DeviceMaintenanceContext> _context;
    private readonly ILogger _logger;
    private readonly IReadOnlyList<IDeviceReadinessProbe> _probes;
    private readonly IReadOnlyList<IDeviceAction> _actions;

    public DeviceMaintenanceService(
        IDevicePlatform? platform,
        Func<DeviceMaintenanceContext> context,
        ILogger logger,
        IDeviceReadinessProbe[]? optionalProbes = null)
    {
        _context = context;
        _logger = logger;
        _probes = [.. optionalProbes ?? [], .. platform?.Probes ?? [], new DiskProbe()];
        _actions = [new ReadinessReportAction(this), .. platform?.Actions ?? []];
    }

    /// <summary>Runs every probe against the current context.</summary>
    public DeviceReadinessReport GetReport()
    {
        var context = _context();
        return new DeviceReadinessReport { Checks = _probes.SelectMany(probe => probe.Check(context)).ToList() };
    }

    public IReadOnlyList<DeviceActionDescriptor> DescribeActions()
        => _actions.Select(action => action.Descriptor).ToList();

    /// <summary>Runs the action with this id; an unknown id gets a failed result naming the actions there are.</summary>
    public async Task<DeviceActionResult> RunActionAsync(string actionId, CancellationToken ct)
    {
        var id = actionId?.Trim() ?? string.Empty;
        var action = _actions.FirstOrDefault(a => string.Equals(a.Descriptor.Id, id, StringComparison.OrdinalIgnoreCase));
        if (action is null)
        {
            return new DeviceActionResult
            {
                ActionId = id,
                Succeeded = false,
                Summary = $"Unknown device action '{id}'. Available actions: {string.Join(", ", _actions.Select(a => a.Descriptor.Id))}.",
            };
        }

        _logger.LogInformation("Running device action {ActionId}.", action.Descriptor.Id);
        var result = await action.RunAsync(_context(), ct).ConfigureAwait(false);
        _logger.LogInformation("Device action {ActionId} {Outcome}: {Summary}",
            action.Descriptor.Id, result.Succeeded ? "succeeded" : "failed", result.Summary);
        return result;
    }

    private sealed class ReadinessReportAction(DeviceMaintenanceService service) : IDeviceAction
    {
        public DeviceActionDescriptor Descriptor { get; } = new()
        {
            Id = ReadinessReportActionId,
            Description = "Report this computer's readiness checks with their remediation. Changes nothing.",
        };

        public Task<DeviceActionResult> RunAsync(DeviceMaintenanceContext context, CancellationToken ct)
        {
            var report = service.GetReport();
            var lines = report.Checks.Select(c =>
                $"{c.Id}: {c.State}. {c.Summary}"
                + (c.Remediation is null ? "" : $" Remediation: {c.Remediation}")
                + (c.ActionId is null ? "" : $" (action {c.ActionId})"));
            return Task.FromResult(new DeviceActionResult
            {
                ActionId = ReadinessReportActionId,
                Succeeded = true,
                Summary = string.Join(Environment.NewLine, lines),
            });
        }
    }

    private sealed class DiskProbe : IDeviceReadinessProbe
    {
        public IEnumerable<DeviceReadinessCheck> Check(DeviceMaintenanceContext context)
        {
            var root = Path.GetPathRoot(Path.GetFullPath(context.DataDirectory));
            if (string.IsNullOrEmpty(root))
            {
                yield break;
            }

            var free = new DriveInfo(root).AvailableFreeSpace;
            var gb = $"{free / (double)(1L << 30):0.0} GB";
            yield return free < LowDiskBytes
                ? new DeviceReadinessCheck
                {
                    Id = "disk",
                    State = "attention",
                    Summary = $"Only {gb} is free on the drive holding CyriNix's data; transfers and work output may fail.",
                    Remediation = $"Free up space on {root}.",
                }
                : new DeviceReadinessCheck
                {
                    Id = "disk",
                    State = "ready",
                    Summary = $"{gb} free on the drive holding CyriNix's data.",
                };
        }
    }
}
