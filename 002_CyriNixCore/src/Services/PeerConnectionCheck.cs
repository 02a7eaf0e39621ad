using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace CyriNix.Core.Services;

/// <summary>
/// Outcome of a manual / on-demand peer connection check.
/// </summary>
/// <param name="PeerDeviceId">Roster <c>deviceId</c> of the checked peer.</param>
/// <param name="RouteReady">True when the peer's route was reachable.</param>
/// <param name="FileServiceReady">True when the peer's file service was reachable.</param>
/// <param name="SharedRootCount">
/// Number of advertised shared roots the peer exposes to this host.
/// </param>
/// <param name="Duration">Duration of the check.</param>
/// <param name="Summary">Single-line summary for logs and dashboard status.</param>
/// <param name="Detail">Operator-facing detail.</param>
public sealed record PeerConnectionTestResult(
    string PeerDeviceId,
    bool RouteReady,
    bool FileServiceReady,
    int SharedRootCount,
    TimeSpan Duration,
    string Summary,
    string Detail)
{
    /// <summary>
    /// True when both <see cref="RouteReady"/> and <see cref="FileServiceReady"/> are true.
    /// </summary>
    public bool Succeeded => RouteReady && FileServiceReady;
}

/// <summary>
/// Summary of a peer presence refresh cycle.
/// </summary>
/// <param name="DiscoveryPeersRefreshed">Successfully completed discovery refreshes.</param>
/// <param name="RouteProbesAttempted">Route probes attempted.</param>
/// <param name="RouteProbesSucceeded">Route probes that succeeded.</param>
public sealed record PeerPresenceRefreshResult(
    int DiscoveryPeersRefreshed,
    int RouteProbesAttempted,
    int RouteProbesSucceeded);
