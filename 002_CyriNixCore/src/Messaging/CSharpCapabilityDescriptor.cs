/*
 * The csharp entry of this device's capability catalogue (list_agent_capabilities): whether C# sent by paired
 * agents runs here now, the tier each kind of peer gets, the default limits, the saved scripts, and how to call it.
 */
namespace CyriNix.Core.Messaging;

/// <summary>Describes the C# lane for an agent choosing how to run work on this device.</summary>
public sealed class CSharpCapabilityDescriptor
{
    /// <summary>True when C# is turned on in settings and the runner is present.</summary>
    public bool Available { get; init; }

    /// <summary>"ready", "disabled", or why the runner cannot be used.</summary>
    public string Status { get; init; } = string.Empty;

    /// <summary>Tier a paired peer's program runs in.</summary>
    public string TierForPairedPeers { get; init; } = string.Empty;

    /// <summary>Tier a trusted ('Always allow') peer's program runs in.</summary>
    public string TierForTrustedPeers { get; init; } = string.Empty;

    /// <summary>Default hard deadline in minutes; 0 means none.</summary>
    public int TimeoutMinutes { get; init; }

    /// <summary>Default watchdog window: how long a program may print nothing and use no CPU.</summary>
    public int IdleTimeoutSeconds { get; init; }

    /// <summary>Names accepted as csharp_script.</summary>
    public IReadOnlyList<string> Scripts { get; init; } = [];

    /// <summary>How to send a program.</summary>
    public string Usage { get; init; } = string.Empty;
}
