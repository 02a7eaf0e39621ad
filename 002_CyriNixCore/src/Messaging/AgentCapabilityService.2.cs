/*
 * Builds this device's capability snapshot and exchanges snapshots with paired peers over
 * envelopes signed with each pair's shared secret. GetPeerAsync sends a signed query through
 * LanClient, checks the reply's kind, MAC and request id, then stores the peer's wake addresses
 * and caches its snapshot. HandleEnvelopeAsync is the answering side: it rejects repeated nonces
 * and unauthenticated senders before building a peer-scoped snapshot and signing it back. Both
 * directions go through SignedFor, and the nonce set, nonce queue and snapshot cache are
 * concurrent collections shared by every call. The jobs, C# and readiness lookups are wrapped so
 * their failures leave that part of the snapshot empty or null.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Discovery;
using CyriNix.Core.Maintenance;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;
using CyriNix.Core.Services;

namespace CyriNix.Core.Messaging;

public sealed class AgentCapabilityService
{
    private readonly PairedPeerStore _peers;
    private readonly LanClient _client;
    private readonly LocalAgentProviderManager _providers;
    /// <summary>
    /// Invoked on every snapshot and every signed envelope, so a changed identity takes effect on
    /// the next call.
    /// </summary>
    private readonly Func<(string DeviceId, string DisplayName, string Platform)> _localIdentity;
    private readonly Func<bool> _agentBridgeEnabled;
    private readonly Func<string> _defaultProviderId;
    private readonly Func<string> _defaultExecutionMode;
    private readonly ILogger<AgentCapabilityService> _logger;
    /// <summary>
    /// The peer-visible job catalog; it is also the fallback for local snapshots when _localJobs is
    /// not supplied.
    /// </summary>
    private readonly Func<IReadOnlyList<JobCapabilityDescriptor>>? _jobs;
    /// <summary>
    /// Local catalog that also carries this device's private jobs; only consulted for
    /// GetLocalAsync.
    /// </summary>
    private readonly Func<IReadOnlyList<JobCapabilityDescriptor>>? _localJobs;
    /// <summary>
    /// Takes the requesting peer's device id; when present it replaces _jobs for peer snapshots.
    /// </summary>
    private readonly Func<string, IReadOnlyList<JobCapabilityDescriptor>>? _jobsForPeer;
    private readonly Func<CSharpCapabilityDescriptor>? _csharp;
    private readonly DeviceMaintenanceService? _maintenance;
    /// <summary>
    /// Works with _nonceOrder: the dictionary gives an atomic duplicate check, while the queue
    /// keeps arrival order so the oldest nonce can be evicted. The byte value is always 0 and
    /// unused.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _recentNonces = new();
    private readonly ConcurrentQueue<string> _nonceOrder = new();
    /// <summary>
    /// Keyed by device id with ordinal comparison; each entry is replaced whole, so the latest
    /// snapshot recorded wins.
    /// </summary>
    private readonly ConcurrentDictionary<string, CachedPeerSnapshot> _peerSnapshots = new(StringComparer.Ordinal);
    /// <summary>
    /// When the 4097th distinct nonce arrives, the earliest one is evicted and would no longer be
    /// recognised as a repeat.
    /// </summary>
    private const int MaxNonces = 4096;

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
    /// The local view includes private jobs and has no requesting peer, so the peer-scoped catalog
    /// is never used here.
    /// </summary>
    public Task<AgentCapabilitySnapshot> GetLocalAsync(CancellationToken ct = default)
        => BuildSnapshotAsync(includeLocalOnlyJobs: true, requestingPeerDeviceId: null, ct);

    /// <summary>
    /// Used when answering a peer: private jobs are excluded and the peer id is passed so
    /// _jobsForPeer can apply.
    /// </summary>
    internal Task<AgentCapabilitySnapshot> BuildSnapshotForPeerAsync(
        string peerDeviceId,
        CancellationToken ct = default)
        => BuildSnapshotAsync(
            includeLocalOnlyJobs: false,
            peerDeviceId,
            ct);

    private async Task<AgentCapabilitySnapshot> BuildSnapshotAsync(
        bool includeLocalOnlyJobs,
        string? requestingPeerDeviceId,
        CancellationToken ct)
    {
        var identity = _localIdentity();
        var visibleSubstrate = _providers.GetVisibleSessionAvailability();
        // The advertised default is downgraded when the visible session is unavailable, e.g. a
        // normalized mode of Visible with no available substrate is reported as Headless.
        var executionMode = AgentExecutionModes.Normalize(_defaultExecutionMode());
        var snapshot = new AgentCapabilitySnapshot
        {
            DeviceId = identity.DeviceId,
            DisplayName = identity.DisplayName,
            Platform = identity.Platform,
            Architecture = RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant(),
            AgentBridgeEnabled = _agentBridgeEnabled(),
            DefaultProviderId = _defaultProviderId(),
            DefaultExecutionMode = executionMode == AgentExecutionModes.Visible && !visibleSubstrate.Available
                ? AgentExecutionModes.Headless
                : executionMode,
            VisibleSession = visibleSubstrate,
            GeneratedUtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        };
        // Unlike the Safe* helpers, a failure or cancellation here propagates and no snapshot is
        // returned.
        snapshot.Providers = await _providers.GetCapabilitiesAsync(ct).ConfigureAwait(false);
        snapshot.Jobs = SafeJobs(includeLocalOnlyJobs, requestingPeerDeviceId);
        snapshot.CSharp = SafeCSharp();

        // Lane 3 = agent cells: Worker fields, Sequence, AwaitDevice, and
        // foreign cells. Lane 4 added redacted per-cell sku/display labels so a
        // phone can present supported foreign cells without trusting executable
        // metadata. Lane 5 adds signed per-control availability. Older peers
        // omit LaneVersion and are accepted unchanged as Lane 0.
        snapshot.LaneVersion = 5;
        snapshot.AppVersion = CyriNixUpdateService.GetCurrentVersion();
        snapshot.Readiness = SafeReadiness();
        snapshot.WakeAddresses = WakeOnLan.LocalWakeAddresses();
        // An empty list when no maintenance service is configured.
        snapshot.DeviceActions = _maintenance?.DescribeActions() ?? [];
        return snapshot;
    }

    /// <summary>
    /// Asks one paired peer for its capability snapshot, authenticated both ways
    /// with the pair's shared secret. Throws with a readable message when the peer
    /// is unknown, unreachable, or does not answer — never a generic "failed".
    /// </summary>
    public async Task<AgentCapabilitySnapshot> GetPeerAsync(string peerDeviceId, CancellationToken ct = default)
    {
        // Lookup failures surface as readable messages rather than a null result.
        var peer = _peers.Get(peerDeviceId)
            ?? throw new InvalidOperationException($"Not paired with {peerDeviceId}.");
        // Without a last known host no packet is sent at all.
        if (peer.LastKnownHost is null)
            throw new InvalidOperationException($"{peer.DisplayName} is not currently reachable.");

        // A fresh 32-hex-digit id that the peer must echo back; it ties the reply to this
        // particular query.
        var requestId = Guid.NewGuid().ToString("N");
        var envelope = SignedFor(peer, EnvelopeKind.AgentCapabilityQuery,
            new AgentCapabilityQueryRequest { RequestId = requestId });

        // Waits up to 15 seconds for a reply; a null result means the peer sent nothing back in
        // that window.
        var reply = await _client.SendAsync(peer.LastKnownHost, peer.LastKnownDataPort, envelope,
            expectReply: true, timeout: TimeSpan.FromSeconds(15), ct).ConfigureAwait(false);

        if (reply is null)
            throw new InvalidOperationException(
                $"{peer.DisplayName} did not answer the capability query. It may need a newer CyriNix build.");

        // The kind and MAC are checked with the same shared secret before the body is parsed, so
        // unverified JSON is never deserialized.
        if (reply.Kind != EnvelopeKind.AgentCapabilityQueryResult || !EnvelopeCodec.VerifyMac(reply, peer.SharedSecret))
            throw new InvalidOperationException($"{peer.DisplayName} returned an invalid capability response.");

        AgentCapabilityQueryResponse? response;
        try
        {
            response = JsonSerializer.Deserialize<AgentCapabilityQueryResponse>(reply.Body);
        }
        catch (JsonException ex)
        {
            throw new InvalidOperationException($"{peer.DisplayName} returned malformed capability JSON.", ex);
        }

        // Ordinal comparison: the echoed id must match exactly, including case.
        if (response is null || !string.Equals(response.RequestId, requestId, StringComparison.Ordinal))
            throw new InvalidOperationException($"{peer.DisplayName} returned a mismatched capability response.");

        // RememberWakeAddresses catches its own failures, so a wake-address problem cannot prevent
        // the snapshot from being cached and returned.
        RememberWakeAddresses(peer, response.Snapshot);
        RememberPeerSnapshot(peer.DeviceId, response.Snapshot);
        return response.Snapshot;
    }

    /// <summary>A paired peer's last verified capability snapshot; <c>null</c>
    /// before this machine has ever asked it.</summary>
    public sealed record CachedPeerSnapshot(AgentCapabilitySnapshot Snapshot, DateTimeOffset ReceivedUtc);

    /// <summary>
    /// Records a capability snapshot a peer supplied unprompted — call-home
    /// announces carry one — so the job list stops lagging a running build.
    /// </summary>
    internal void RememberPeerSnapshot(string peerDeviceId, AgentCapabilitySnapshot snapshot)
        => _peerSnapshots[peerDeviceId] = new CachedPeerSnapshot(snapshot, DateTimeOffset.UtcNow);

    /// <summary>
    /// Null when no snapshot has been recorded for that id, whether by query or by an unprompted
    /// announce.
    /// </summary>
    public CachedPeerSnapshot? GetCachedPeer(string peerDeviceId)
        => _peerSnapshots.TryGetValue(peerDeviceId, out var snapshot) ? snapshot : null;

    /// <summary>
    /// Asks every reachable paired peer for fresh capabilities, importing any
    /// wake address the peer volunteers. Best-effort per peer: a single machine
    /// that is offline or reinstalled must not stop the others.
    /// </summary>
    public async Task RefreshReachablePeersAsync(CancellationToken ct)
    {
        // Only peers with a known host seen within the last ten minutes are queried, e.g. one last
        // seen eleven minutes ago is skipped. Peers are queried one after another, not in
        // parallel.
        foreach (var peer in _peers.All().Where(p =>
                     p.LastKnownHost is not null && DateTimeOffset.UtcNow - p.LastSeenUtc < TimeSpan.FromMinutes(10)))
        {
            // Checked between peers so a cancelled refresh stops before the next 15-second query.
            ct.ThrowIfCancellationRequested();
            try
            {
                await GetPeerAsync(peer.DeviceId, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // The exception filter lets cancellation escape the loop; every other failure is
                // logged and the next peer is tried.
                _logger.LogDebug(ex, "Capability refresh for {Peer} failed.", peer.DisplayName);
            }
        }
    }

    public async Task<CyriNixEnvelope?> HandleEnvelopeAsync(CyriNixEnvelope envelope, IPEndPoint remote, CancellationToken ct)
    {
        // Any other envelope kind gets no reply from this handler.
        if (envelope.Kind != EnvelopeKind.AgentCapabilityQuery)
            return null;
        // The nonce is recorded before the MAC check, so a blank or repeated nonce is dropped
        // without reply or log.
        if (!RememberNonce(envelope.Nonce))
            return null;

        var peer = _peers.Get(envelope.SenderDeviceId);
        // An unknown sender and a failed MAC are treated alike: logged and left unanswered.
        if (peer is null || !EnvelopeCodec.VerifyMac(envelope, peer.SharedSecret))
        {
            _logger.LogWarning("Dropping unauthenticated capability query from {Sender}.", envelope.SenderDeviceId);
            return null;
        }

        AgentCapabilityQueryRequest? request;
        try
        {
            // Malformed JSON, a null body or a blank request id all end in silence rather than an
            // error reply.
            request = JsonSerializer.Deserialize<AgentCapabilityQueryRequest>(envelope.Body);
        }
        catch (JsonException)
        {
            return null;
        }

        if (request is null || string.IsNullOrWhiteSpace(request.RequestId))
            return null;

        // The route is refreshed only after authentication and a valid request, recording the
        // sender's IP address as its current host.
        _peers.RefreshExistingRoute(peer.DeviceId, peer.SharedSecret, remote.Address.ToString(), DateTimeOffset.UtcNow);
        var response = new AgentCapabilityQueryResponse
        {
            RequestId = request.RequestId,
            Snapshot = await BuildSnapshotForPeerAsync(peer.DeviceId, ct).ConfigureAwait(false),
        };
        // Signed with the same pair secret the requester will verify in GetPeerAsync.
        return SignedFor(peer, EnvelopeKind.AgentCapabilityQueryResult, response);
    }

    private void RememberWakeAddresses(PairedPeer peer, AgentCapabilitySnapshot snapshot)
    {
        try
        {
            // Addresses the peer advertises win; the ARP lookup is used only when that list is
            // empty, and if it yields nothing an empty list is passed on to Remember.
            IReadOnlyList<string> addresses = snapshot.WakeAddresses.Count > 0
                ? snapshot.WakeAddresses
                // Windows hides the NIC from remote machines until something
                // transmits a wake packet at it. Asking our own ARP cache for the
                // host we just reached is how the phone learns the address before
                // there has ever been a usable wake path.
                : WakeOnLan.TryResolveFromArp(peer.LastKnownHost) is { } derived
                    ? [derived]
                    : [];

            WakeOnLan.Remember(_peers, peer.DeviceId, addresses);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Could not remember wake addresses for {Peer}.", peer.DisplayName);
        }
    }

    private DeviceReadinessReport? SafeReadiness()
    {
        if (_maintenance is null)
            return null;
        try
        {
            return _maintenance.GetReport();
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Readiness could not be described for the capability snapshot.");
            return null;
        }
    }

    private CSharpCapabilityDescriptor? SafeCSharp()
    {
        if (_csharp is null)
            return null;
        try
        {
            return _csharp();
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "C# lane could not be described for the capability snapshot.");
            return null;
        }
    }

    /// <summary>
    /// The exchange's job list is the shared, peer-visible file; the local list
    /// adds this device's own private jobs. When a requesting peer is known,
    /// the peer-scoped catalog is used instead.
    /// </summary>
    private IReadOnlyList<JobCapabilityDescriptor> SafeJobs(bool includeLocalOnlyJobs, string? requestingPeerDeviceId)
    {
        // The peer-scoped path needs all three: a peer request, a non-blank id and the delegate.
        // If it throws, the result is empty and _jobs is not tried.
        if (!includeLocalOnlyJobs && !string.IsNullOrWhiteSpace(requestingPeerDeviceId)
            && _jobsForPeer is not null)
        {
            try
            {
                return _jobsForPeer(requestingPeerDeviceId);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Peer-scoped job catalog could not be read for the capability snapshot.");
                return [];
            }
        }

        // Local snapshots prefer _localJobs and fall back to _jobs; peer snapshots use _jobs only.
        // For example, a local call with only _jobs configured returns the shared list.
        var provider = includeLocalOnlyJobs ? _localJobs ?? _jobs : _jobs;
        if (provider is null)
            return [];
        try
        {
            return provider();
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Job catalog could not be read for the capability snapshot.");
            return [];
        }
    }

    /// <summary>
    /// Every outgoing envelope gets a fresh nonce and the current timestamp, and its body is the
    /// JSON of the given object. Signing happens last, after all fields are set.
    /// </summary>
    private CyriNixEnvelope SignedFor(PairedPeer peer, EnvelopeKind kind, object body)
    {
        var identity = _localIdentity();
        var envelope = new CyriNixEnvelope
        {
            Kind = kind,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = identity.DeviceId,
            SenderDisplayName = identity.DisplayName,
            Body = JsonSerializer.Serialize(body)
        };
        EnvelopeCodec.Sign(envelope, peer.SharedSecret);
        return envelope;
    }

    private bool RememberNonce(string nonce)
    {
        // TryAdd is atomic, so two concurrent arrivals of the same nonce cannot both be accepted.
        if (string.IsNullOrWhiteSpace(nonce) || !_recentNonces.TryAdd(nonce, 0))
            return false;

        _nonceOrder.Enqueue(nonce);
        // Trims oldest-first until at most MaxNonces remain; concurrent callers may briefly push
        // the count past the limit before one of them trims it.
        while (_nonceOrder.Count > MaxNonces && _nonceOrder.TryDequeue(out var oldest))
            _recentNonces.TryRemove(oldest, out _);
        return true;
    }
}
