/*
 * Keeps a per-device record of peers that stopped answering, keyed by device id and tied to the
 * host and port that failed. While a peer is dormant at that same route, background probes are
 * allowed only once per interval. A route change or MarkOnline lifts the pause. The concurrent
 * dictionary lets probing, offline reports and incoming traffic update it from different threads.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Protocol;

public sealed class PeerReachabilityTracker
{
    internal static readonly TimeSpan DefaultDormantProbeInterval = TimeSpan.FromMinutes(30);

    private readonly ILogger<PeerReachabilityTracker>? _logger;
    private readonly TimeSpan _dormantProbeInterval;
    private readonly ConcurrentDictionary<string, DormantEndpoint> _dormant = new(StringComparer.Ordinal);

    public PeerReachabilityTracker(ILogger<PeerReachabilityTracker>? logger = null, TimeSpan? dormantProbeInterval = null)
    {
        _logger = logger;
        _dormantProbeInterval = dormantProbeInterval ?? DefaultDormantProbeInterval;
    }

    /// <summary>
    /// A peer counts as dormant only when it is recorded and the given host and port match the
    /// route that failed. Invalid input is never dormant.
    /// </summary>
    public bool IsDormant(string deviceId, string host, int port)
    {
        if (string.IsNullOrWhiteSpace(deviceId) || string.IsNullOrWhiteSpace(host) || port <= 0)
        {
            return false;
        }

        return _dormant.TryGetValue(deviceId, out var endpoint) && endpoint.Matches(host, port);
    }

    public bool ShouldBackgroundProbe(string deviceId, string host, int port, DateTimeOffset nowUtc)
    {
        if (string.IsNullOrWhiteSpace(deviceId) || string.IsNullOrWhiteSpace(host) || port <= 0)
        {
            return false;
        }

        // An unknown device, or one reached through a different route than the one that failed, is
        // always probed.
        if (!_dormant.TryGetValue(deviceId, out var endpoint) || !endpoint.Matches(host, port))
        {
            return true;
        }

        if (nowUtc < endpoint.NextBackgroundProbeUtc)
        {
            return false;
        }

        // Allowing a probe pushes the next one a full interval ahead. With the default 30 minutes,
        // a probe allowed at T sets the next one for T+30min.
        var updated = endpoint with { NextBackgroundProbeUtc = nowUtc + _dormantProbeInterval };
        _dormant.TryUpdate(deviceId, updated, endpoint);
        return true;
    }

    public void MarkOnline(string deviceId)
    {
        if (string.IsNullOrWhiteSpace(deviceId))
        {
            return;
        }

        if (_dormant.TryRemove(deviceId, out var endpoint))
        {
            _logger?.LogDebug("Peer {DeviceId} ({Host}:{Port}) marked active; clearing dormant state.",
                deviceId, endpoint.Host, endpoint.Port);
        }
    }

    public void MarkOffline(string deviceId, string host, int port, string? reason = null)
    {
        if (string.IsNullOrWhiteSpace(deviceId) || string.IsNullOrWhiteSpace(host) || port <= 0)
        {
            return;
        }

        // The host is trimmed before it is stored. Matches also trims and ignores case, so " Host
        // " and "host" are treated as the same route.
        var normalizedHost = host.Trim();
        var nextProbe = DateTimeOffset.UtcNow + _dormantProbeInterval;
        var isNew = true;
        _dormant.AddOrUpdate(
            deviceId,
            _ => new DormantEndpoint(normalizedHost, port, nextProbe),
            (_, existing) =>
            {
                // Marking the same route offline again only moves the next probe time and does not
                // log again. A different route replaces the record and is logged as new.
                if (existing.Matches(normalizedHost, port))
                {
                    isNew = false;
                    return existing with { NextBackgroundProbeUtc = nextProbe };
                }

                return new DormantEndpoint(normalizedHost, port, nextProbe);
            });

        if (isNew)
        {
            _logger?.LogDebug("Peer {DeviceId} ({Host}:{Port}) marked dormant ({Reason}); background probes paused until it pokes us or route changes.",
                deviceId, normalizedHost, port, reason ?? "unreachable");
        }
    }

    public void ClearAll() => _dormant.Clear();

    private sealed record DormantEndpoint(string Host, int Port, DateTimeOffset NextBackgroundProbeUtc)
    {
        public bool Matches(string host, int port) =>
            Port == port && string.Equals(Host, host.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
