using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;
using CyriNix.Core.Maintenance;
using CyriNix.Core.RemoteControl;

namespace CyriNix.Core.Services;

public sealed class CyriNixHostOptions
{
    public string DataDirectory { get; set; } = CyriNixPaths.DefaultDataDirectory();
    public string Platform { get; set; } = "other";
    public string DefaultDisplayName { get; set; } = SwarmCore.Abstractions.Computer.HostComputerName.Get();
    public string FileDropFolder { get; set; } = CyriNixPaths.DefaultFileDropFolder();
    public string DefaultSharedFolder { get; set; }
    public bool AllowAgentExecution { get; set; } = true;
    public bool AllowMcpBridge { get; set; } = true;

    public bool EnableMcpBridgeByDefault { get; set; }

    public bool EnableAgentBridgeByDefault { get; set; }

    /// <summary>
    /// True when the host is running without a console.
    /// </summary>
    public bool Headless { get; set; }

    /// <summary>
    /// Optional platform-specific device implementation supplied by the host.
    /// </summary>
    public IDevicePlatform? DevicePlatform { get; set; }

    /// <summary>
    /// Creates the desktop automation a remote-control run drives; null when the host supplies none,
    /// and then this device refuses remote control.
    /// </summary>
    public Func<IDesktopAutomation>? DesktopAutomationFactory { get; set; }
}
