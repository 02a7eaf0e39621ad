using CyriNix.Core.Maintenance;
using CyriNix.StandIns;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using Decision = CyriNix.Core.Maintenance.MaintenancePolicies.TrayHandoffDecision;

namespace CyriNix.Tests;

public class MaintenanceTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("cyrinix-maint-").FullName;
    private readonly DeviceMaintenanceService _service;

    public MaintenanceTests()
    {
        // Built as CyriNixHost builds it, with the stand-in platform and one optional probe.
        _service = new DeviceMaintenanceService(
            new FolderDevicePlatform(_folder),
            () => new DeviceMaintenanceContext(Headless: true, ActiveWork: false, DataDirectory: _folder, Uptime: TimeSpan.FromMinutes(1)),
            NullLogger<DeviceMaintenanceService>.Instance,
            optionalProbes: [new FixedProbe()]);
    }

    public void Dispose() => Directory.Delete(_folder, true);

    private sealed class FixedProbe : IDeviceReadinessProbe
    {
        public IEnumerable<DeviceReadinessCheck> Check(DeviceMaintenanceContext context)
        {
            yield return new DeviceReadinessCheck { Id = "agent-providers", State = "attention", Summary = "No provider.", Remediation = "Sign in." };
        }
    }

    [Fact]
    public async Task Report_lists_every_probe_and_an_action_by_id_fixes_what_it_reports()
    {
        File.WriteAllText(Path.Combine(_folder, "a.tmp"), "x");
        File.WriteAllText(Path.Combine(_folder, "keep.txt"), "x");

        var before = _service.GetReport();
        Assert.Equal(["agent-providers", "folder", "disk"], before.Checks.Select(c => c.Id));
        Assert.Equal(FolderDevicePlatform.CleanActionId, before.Checks[1].ActionId);
        Assert.False(before.Ready);

        var result = await _service.RunActionAsync(FolderDevicePlatform.CleanActionId, CancellationToken.None);
        Assert.True(result.Succeeded);
        Assert.Contains("Deleted 1", result.Summary);
        Assert.Equal(["keep.txt"], Directory.GetFiles(_folder).Select(Path.GetFileName));
        Assert.Equal("ready", _service.GetReport().Checks[1].State);

        var report = await _service.RunActionAsync(DeviceMaintenanceService.ReadinessReportActionId, CancellationToken.None);
        Assert.Contains("agent-providers: attention. No provider. Remediation: Sign in.", report.Summary);
    }

    [Fact]
    public void Watchdog_restarts_only_in_the_expected_boot_and_brakes_a_crash_loop()
    {
        var boot = KeepRunningPolicy.CurrentBoot(DateTimeOffset.UtcNow, TimeSpan.FromHours(3));
        var stored = KeepRunningPolicy.TryParseBoot(KeepRunningPolicy.FormatBoot(boot.AddSeconds(20)));

        Assert.True(KeepRunningPolicy.ShouldRestart(stored, boot, 0));
        Assert.False(KeepRunningPolicy.ShouldRestart(stored, boot, KeepRunningPolicy.MaxRestartsPerBoot));
        Assert.False(KeepRunningPolicy.ShouldRestart(boot.AddHours(-5), boot, 0));
        Assert.False(KeepRunningPolicy.ShouldRestart(null, boot, 0));
    }

    [Theory]
    [InlineData(false, true, false, 60, null, false, Decision.NotNeeded)]
    [InlineData(true, false, false, 60, null, false, Decision.NoSignedInUser)]
    [InlineData(true, true, true, 60, null, true, Decision.InboundWorkActive)]
    [InlineData(true, true, false, 60, 1, false, Decision.Backoff)]
    [InlineData(true, true, false, 0, null, false, Decision.TooYoungForAutomatic)]
    [InlineData(true, true, false, 0, null, true, Decision.Launch)]
    [InlineData(true, true, false, 60, 30, false, Decision.Launch)]
    public void Tray_handoff_decision(bool headless, bool signedIn, bool work, int uptimeMin, int? lastAttemptMinAgo, bool manual, Decision expected)
    {
        var now = DateTimeOffset.UtcNow;
        DateTimeOffset? lastAttempt = lastAttemptMinAgo is { } ago ? now.AddMinutes(-ago) : null;
        Assert.Equal(expected, MaintenancePolicies.DecideTrayHandoff(
            headless, signedIn, work, TimeSpan.FromMinutes(uptimeMin), lastAttempt, now, manual));
    }
}
