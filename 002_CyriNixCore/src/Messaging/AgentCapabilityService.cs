/*
 * Serves both sides of the capability exchange with paired peers. Outgoing, GetPeerAsync signs a
 * query with the peer's shared secret, sends it over the LAN client, and checks the reply's kind,
 * MAC and echoed request id. It then records the peer's wake addresses and caches the snapshot.
 * Incoming, HandleEnvelopeAsync checks the sender's pairing and MAC, drops repeated nonces, parses
 * the request, refreshes the sender's route and returns a signed snapshot built for that peer.
 * Snapshot building runs the hardware and provider probes in parallel and wraps every optional
 * source so that a missing or failing source yields null or an empty list instead of failing the
 * snapshot. The nonce set and the peer snapshot cache are concurrent collections shared by all
 * callers.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using SwarmCore.Abstractions.Compute;
using SwarmCore.LlmRouting.LocalRuntime;
using CyriNix.Core.Discovery;
using CyriNix.Core.Maintenance;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;
using CyriNix.Core.Services;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Each optional delegate or service may be null, and the snapshot then reports null or an empty
/// list for that part.
/// </summary>
public sealed class AgentCapabilityService
{
    private readonly PairedPeerStore _peers;
    private readonly LanClient _client;
    private readonly LocalAgentProviderManager _providers;
    /// <summary>
    /// Called afresh for every snapshot and every signed envelope, so identity changes appear
    /// without rebuilding the service.
    /// </summary>
    private readonly Func<(string DeviceId, string DisplayName, string Platform)> _localIdentity;
    private readonly Func<bool> _agentBridgeEnabled;
    private readonly Func<string> _defaultProviderId;
    private readonly Func<string> _defaultExecutionMode;
    private readonly ILogger<AgentCapabilityService> _logger;
    /// <summary>
    /// _jobs is the catalog peers see, _localJobs is preferred for local callers and falls back to
    /// _jobs, and _jobsForPeer takes priority whenever a specific peer asks.
    /// </summary>
    private readonly Func<IReadOnlyList<JobCapabilityDescriptor>>? _jobs;
    private readonly Func<IReadOnlyList<JobCapabilityDescriptor>>? _localJobs;
    private readonly Func<string, IReadOnlyList<JobCapabilityDescriptor>>? _jobsForPeer;
    private readonly Func<CSharpCapabilityDescriptor>? _csharp;

    // Best-effort replay guard.
    private const int MaxNonces = 4096;
    /// <summary>
    /// The dictionary gives fast duplicate lookup, and the queue keeps insertion order so the
    /// oldest nonce is evicted once more than 4096 are held. A replay older than the last 4096
    /// accepted queries is therefore accepted again.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _recentNonces = new();
    private readonly ConcurrentQueue<string> _nonceOrder = new();

    private readonly PeerHardwareProbe _hardware = new();

    /// <summary>In-memory cache of each paired peer's last successfully fetched snapshot.</summary>
    private readonly ConcurrentDictionary<string, CachedPeerSnapshot> _peerSnapshots = new(StringComparer.Ordinal);

    /// <summary>
    /// When null, snapshots carry no readiness report and an empty device action list.
    /// </summary>
    private readonly DeviceMaintenanceService? _maintenance;

    public AgentCapabilityService(
        PairedPeerStore peers,
        LanClient client,
        LocalAgentProviderManager providers,
        Func<(string DeviceId, string DisplayName, string Platform)> localIdentity,
        Func<bool> agentBridgeEnabled,
        Func<string> defaultProviderId,
        Func<string> defaultExecutionMode,
        ILogger<AgentCapabilityService> logger,
        Func<IReadOnlyList<JobCapabilityDescriptor>>? jobs = null,
        Func<CSharpCapabilityDescriptor>? csharp = null,
        Func<IReadOnlyList<JobCapabilityDescriptor>>? localJobs = null,
        DeviceMaintenanceService? maintenance = null,
        Func<string, IReadOnlyList<JobCapabilityDescriptor>>? jobsForPeer = null)
    {
        _maintenance = maintenance;
        _jobsForPeer = jobsForPeer;
        _csharp = csharp;
        _peers = peers;
        _client = client;
        _providers = providers;
        _localIdentity = localIdentity;
        _agentBridgeEnabled = agentBridgeEnabled;
        _defaultProviderId = defaultProviderId;
        _defaultExecutionMode = defaultExecutionMode;
        _logger = logger;
        _jobs = jobs;
        _localJobs = localJobs;
    }

    /// <summary>
    /// Local callers get local-only jobs and no peer scoping.
    /// </summary>
    public Task<AgentCapabilitySnapshot> GetLocalAsync(CancellationToken ct = default)
        => BuildSnapshotAsync(includeLocalOnlyJobs: true, requestingPeerDeviceId: null, ct);

    /// <summary>Builds the snapshot answered across the mesh for a paired peer.</summary>
    internal Task<AgentCapabilitySnapshot> BuildSnapshotForPeerAsync(string peerDeviceId, CancellationToken ct = default)
        => BuildSnapshotAsync(includeLocalOnlyJobs: false, requestingPeerDeviceId: peerDeviceId, ct);

    /// <summary>
    /// If either the hardware probe or the provider query throws, WhenAll rethrows and no snapshot
    /// is returned. The optional sources never throw because the Safe helpers catch their failures.
    /// </summary>
    private async Task<AgentCapabilitySnapshot> BuildSnapshotAsync(bool includeLocalOnlyJobs, string? requestingPeerDeviceId, CancellationToken ct)
    {
        var local = _localIdentity();
        var visibleSession = _providers.GetVisibleSessionAvailability();
        var configuredDefaultMode = AgentExecutionModes.Normalize(_defaultExecutionMode());
        // Both tasks start before either is awaited so they run concurrently, and reading Result
        // after WhenAll does not block.
        var hardwareTask = _hardware.GetAsync(ct);
        var providersTask = _providers.GetCapabilitiesAsync(ct);
        await Task.WhenAll(hardwareTask, providersTask).ConfigureAwait(false);
        // The default mode is downgraded when it cannot be honoured. A configured "visible" with
        // no visible session available is reported as "headless", and any other normalized mode
        // passes through unchanged.
        return new AgentCapabilitySnapshot
        {
            DeviceId = local.DeviceId,
            DisplayName = local.DisplayName,
            Platform = local.Platform,
            Architecture = RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant(),
            Hardware = hardwareTask.Result,
            AgentBridgeEnabled = _agentBridgeEnabled(),
            DefaultProviderId = _defaultProviderId(),
            DefaultExecutionMode = configuredDefaultMode == "visible"
                && !visibleSession.Available
                    ? "headless"
                    : configuredDefaultMode,
            VisibleSession = visibleSession,
            GeneratedUtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Providers = providersTask.Result,
            Jobs = SafeJobs(includeLocalOnlyJobs, requestingPeerDeviceId),
            CSharp = SafeCSharp(),
            LaneVersion = 3,
            AppVersion = CyriNixUpdateService.GetCurrentVersion(),
            Readiness = SafeReadiness(),
            // A peer that wants to wake us learns our NIC MACs here and keeps
            // them in its own peer record.
            WakeAddresses = WakeOnLan.LocalWakeAddresses(),
            DeviceActions = _maintenance?.DescribeActions() ?? Array.Empty<DeviceActionDescriptor>(),
        };
    }

    /// <summary>
    /// Every failure surfaces as InvalidOperationException: not paired, no known host, no reply,
    /// wrong kind or MAC, malformed JSON, or a mismatched request id.
    /// </summary>
    public async Task<AgentCapabilitySnapshot> GetPeerAsync(string peerDeviceId, CancellationToken ct = default)
    {
        var peer = _peers.Get(peerDeviceId)
            ?? throw new InvalidOperationException($"Not paired with {peerDeviceId}.");
        if (peer.LastKnownHost is null)
            throw new InvalidOperationException($"{peer.DisplayName} is not currently reachable.");

        // A fresh id is echoed by the peer and compared on return, so a reply meant for a
        // different query is rejected.
        var requestId = Guid.NewGuid().ToString("N");
        var request = SignedFor(peer, EnvelopeKind.AgentCapabilityQuery, new AgentCapabilityQueryRequest
        {
            RequestId = requestId,
        });
        // Waits up to 15 seconds. A null result means nothing came back in that time.
        var response = await _client.SendAsync(
            peer.LastKnownHost,
            peer.LastKnownDataPort,
            request,
            waitForReply: true,
            timeout: TimeSpan.FromSeconds(15),
            ct).ConfigureAwait(false);
        if (response is null)
            throw new InvalidOperationException($"{peer.DisplayName} did not answer the capability query. It may need a newer CyriNix build.");
        // The reply must be the result kind and carry a MAC made with this peer's shared secret,
        // the same secret used to sign the query.
        if (response.Kind != EnvelopeKind.AgentCapabilityQueryResult
            || !EnvelopeCodec.VerifyMac(response, peer.SharedSecret))
            throw new InvalidOperationException($"{peer.DisplayName} returned an invalid capability response.");

        AgentCapabilityQueryResponse? result;
        try
        {
            result = JsonSerializer.Deserialize<AgentCapabilityQueryResponse>(response.Body);
        }
        catch (JsonException ex)
        {
            throw new InvalidOperationException($"{peer.DisplayName} returned malformed capability JSON.", ex);
        }
        if (result is null || !string.Equals(result.RequestId, requestId, StringComparison.Ordinal))
            throw new InvalidOperationException($"{peer.DisplayName} returned a mismatched capability response.");
        // Wake addresses are stored before caching. RememberWakeAddresses swallows its own
        // failures, so a valid snapshot is still cached and returned.
        RememberWakeAddresses(peer, result.Snapshot);
        RememberPeerSnapshot(peer.DeviceId, result.Snapshot);
        return result.Snapshot;
    }

    /// <summary>Caches the last successfully fetched snapshot for a peer (overwrites on
    /// every fresh fetch).</summary>
    internal void RememberPeerSnapshot(string peerDeviceId, AgentCapabilitySnapshot snapshot)
        => _peerSnapshots[peerDeviceId] = new CachedPeerSnapshot(snapshot, DateTimeOffset.UtcNow);

    /// <summary>The last fetched snapshot for a peer, or null if they were never reachable
    /// this session (cache, not a promise — check <see cref="CachedPeerSnapshot.ReceivedUtc"/>).</summary>
    public CachedPeerSnapshot? GetCachedPeer(string peerDeviceId)
        => _peerSnapshots.TryGetValue(peerDeviceId, out var entry) ? entry : null;

    /// <summary>Best-effort background refresh: fetches every paired, recently seen
    /// peer's snapshot and caches it.</summary>
    public async Task RefreshReachablePeersAsync(CancellationToken ct)
    {
        // Only peers with a known host that were seen within the last 10 minutes are queried. A
        // peer last seen 11 minutes ago is skipped. Peers are queried one at a time, so each
        // unresponsive peer can hold the loop for up to 15 seconds.
        foreach (var peer in _peers.All().Where(p => p.LastKnownHost is not null
            && DateTimeOffset.UtcNow - p.LastSeenUtc < TimeSpan.FromMinutes(10)))
        {
            // Cancellation is checked between peers, and the catch below excludes
            // OperationCanceledException so a cancel ends the whole refresh instead of being
            // logged.
            ct.ThrowIfCancellationRequested();
            try
            {
                await GetPeerAsync(peer.DeviceId, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogDebug(ex, "Capability refresh for {Peer} failed.", peer.DisplayName);
            }
        }
    }

    /// <summary>
    /// Returns null both for other envelope kinds and for every rejected query. A rejected sender
    /// therefore gets no reply and sees a null response.
    /// </summary>
    public async Task<CyriNixEnvelope?> HandleEnvelopeAsync(CyriNixEnvelope envelope, IPEndPoint remote, CancellationToken ct)
    {
        if (envelope.Kind != EnvelopeKind.AgentCapabilityQuery)
            return null;

        var peer = _peers.Get(envelope.SenderDeviceId);
        if (peer is null || !EnvelopeCodec.VerifyMac(envelope, peer.SharedSecret))
        {
            _logger.LogWarning("Dropping unauthenticated capability query from {Sender}.", envelope.SenderDeviceId);
            return null;
        }
        // The nonce is recorded only after the MAC passes, so unauthenticated envelopes cannot
        // fill or evict the nonce set. A repeated nonce, or a frame dated outside
        // EnvelopeCodec.MaxAge, is dropped silently.
        if (!EnvelopeCodec.IsFresh(envelope) || !RememberNonce(envelope.Nonce))
            return null;

        AgentCapabilityQueryRequest? request;
        try
        {
            request = JsonSerializer.Deserialize<AgentCapabilityQueryRequest>(envelope.Body);
        }
        catch (JsonException)
        {
            request = null;
        }
        // A missing, blank or unparseable request id means there is nothing to echo back, so no
        // answer is built.
        if (request is null || string.IsNullOrWhiteSpace(request.RequestId))
            return null;

        // The sender's current address is stored as its route before answering. If the store
        // refuses the update, the query is dropped.
        if (!_peers.RefreshExistingRoute(peer.DeviceId, peer.SharedSecret, remote.Address.ToString(), DateTimeOffset.UtcNow, null, null, null))
            return null;

        var response = new AgentCapabilityQueryResponse
        {
            RequestId = request.RequestId,
            Snapshot = await BuildSnapshotForPeerAsync(peer.DeviceId, ct).ConfigureAwait(false),
        };
        // The answer gets its own new nonce and timestamp and is signed with the same per-peer
        // secret that verified the query.
        return SignedFor(peer, EnvelopeKind.AgentCapabilityQueryResult, response);
    }

    /// <summary>
    /// Prefers addresses the peer reported itself. Otherwise it tries an ARP lookup of the peer's
    /// last host, and an empty list is passed on when neither yields anything.
    /// </summary>
    private void RememberWakeAddresses(PairedPeer peer, AgentCapabilitySnapshot snapshot)
    {
        try
        {
            IReadOnlyList<string> addresses;
            if (snapshot.WakeAddresses.Count > 0)
            {
                addresses = snapshot.WakeAddresses;
            }
            else
            {
                var arp = WakeOnLan.TryResolveFromArp(peer.LastKnownHost);
                addresses = arp is not null ? new[] { arp } : Array.Empty<string>();
            }
            WakeOnLan.Remember(_peers, peer.DeviceId, addresses);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Could not remember wake addresses for {Peer}.", peer.DisplayName);
        }
    }

    /// <summary>
    /// Null when maintenance is not configured or when the report throws.
    /// </summary>
    private DeviceReadinessReport? SafeReadiness()
    {
        if (_maintenance is null) return null;
        try { return _maintenance.GetReport(); }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Readiness could not be described for the capability snapshot.");
            return null;
        }
    }

    /// <summary>
    /// Null when no C# descriptor source was given or when it throws.
    /// </summary>
    private CSharpCapabilityDescriptor? SafeCSharp()
    {
        if (_csharp is null)
            return null;
        try { return _csharp(); }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "C# lane could not be described for the capability snapshot.");
            return null;
        }
    }

    /// <summary>
    /// For a peer query with _jobsForPeer set, the peer-scoped catalog is used. A peer query
    /// without it falls back to _jobs. A local call uses _localJobs, or _jobs when _localJobs is
    /// null. Any throwing source yields an empty list.
    /// </summary>
    private IReadOnlyList<JobCapabilityDescriptor> SafeJobs(bool includeLocalOnlyJobs, string? requestingPeerDeviceId)
    {
        if (!includeLocalOnlyJobs && !string.IsNullOrWhiteSpace(requestingPeerDeviceId) && _jobsForPeer is not null)
        {
            try { return _jobsForPeer(requestingPeerDeviceId); }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Peer-scoped job catalog could not be read for the capability snapshot.");
                return Array.Empty<JobCapabilityDescriptor>();
            }
        }
        var catalog = includeLocalOnlyJobs ? _localJobs ?? _jobs : _jobs;
        if (catalog is null)
            return Array.Empty<JobCapabilityDescriptor>();
        try { return catalog(); }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Job catalog could not be read for the capability snapshot.");
            return Array.Empty<JobCapabilityDescriptor>();
        }
    }

    /// <summary>
    /// The body is serialized to a JSON string before signing, so the MAC covers exactly the text
    /// the receiver deserializes.
    /// </summary>
    private CyriNixEnvelope SignedFor(PairedPeer peer, EnvelopeKind kind, object body)
    {
        var local = _localIdentity();
        var envelope = new CyriNixEnvelope
        {
            Kind = kind,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = local.DeviceId,
            SenderDisplayName = local.DisplayName,
            Body = JsonSerializer.Serialize(body),
        };
        EnvelopeCodec.Sign(envelope, peer.SharedSecret);
        return envelope;
    }

    /// <summary>
    /// Returns false for a blank or already seen nonce, and true after recording a new one.
    /// </summary>
    private bool RememberNonce(string nonce)
    {
        if (string.IsNullOrWhiteSpace(nonce) || !_recentNonces.TryAdd(nonce, 0))
            return false;
        _nonceOrder.Enqueue(nonce);
        // Concurrent callers can each enqueue before trimming, so the set may briefly hold a few
        // more than 4096 entries until the next trim.
        while (_nonceOrder.Count > MaxNonces && _nonceOrder.TryDequeue(out var old))
            _recentNonces.TryRemove(old, out _);
        return true;
    }

    /// <summary>
    /// ReceivedUtc is the local time the snapshot arrived, not the peer's GeneratedUtcMs.
    /// </summary>
    public sealed record CachedPeerSnapshot(AgentCapabilitySnapshot Snapshot, DateTimeOffset ReceivedUtc);
}
