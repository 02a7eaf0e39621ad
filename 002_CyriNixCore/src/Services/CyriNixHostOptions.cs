using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;
using CyriNix.Core.Maintenance;
using CyriNix.Core.RemoteControl;
using System.Net;
using SwarmCore.Secrets;

namespace CyriNix.Core.Services;

public sealed class CyriNixHostOptions
{
    public string DataDirectory { get; set; } = CyriNixPaths.DefaultDataDirectory();
    public string Platform { get; set; } = "other";
    public string DefaultDisplayName { get; set; } = SwarmCore.Abstractions.Computer.HostComputerName.Get();
    public string FileDropFolder { get; set; } = CyriNixPaths.DefaultFileDropFolder();
    public string DefaultSharedFolder { get; set; }
    /// <summary>Where folders synced from peers are placed when their setup names no folder.</summary>
    public string SyncedRootFolder { get; set; } = CyriNixPaths.DefaultSyncedRootFolder();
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

    /// <summary>
    /// OS key store that protects stored agent-provider credentials; null takes the platform default.
    /// </summary>
    public IOsKeyStore? CredentialKeyStore { get; set; }

    /// <summary>
    /// Where discovery beacons go; null sends to the broadcast address on the discovery port.
    /// </summary>
    public IPEndPoint? DiscoveryTarget { get; set; }

    /// <summary>
    /// Where Wake-on-LAN packets go; null sends to the broadcast address on port 9.
    /// </summary>
    public IPEndPoint? WakeOnLanTarget { get; set; }
}
