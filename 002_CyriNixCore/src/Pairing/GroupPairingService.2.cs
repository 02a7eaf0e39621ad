/*
 * Joins a newly paired peer to every other stored peer, and accepts such joins when they arrive
 * from a peer. On the sending side, ExpandAfterPairAsync draws one fresh 32-byte secret per pair
 * and gives it to both members through SendIntroductionAsync. Each attempt is signed with the
 * recipient's own stored secret, and the sender waits for an acknowledgement naming the introduced
 * device. On the receiving side, HandleEnvelopeAsync drops reused nonces and checks the MAC
 * against the sender's stored secret. It then stores the introduced device as a new peer and
 * answers with SignedAck. RememberNonce keeps the shared nonce dictionary and queue bounded.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.Pairing;

/// <summary>
/// Expands an already-succeeded private-network pairing into a fully connected
/// trusted group. A new peer is sent one signed candidate at a time and must
/// acknowledge it.
/// </summary>
public sealed class GroupPairingService
{
    private readonly PairedPeerStore _peers;
    private readonly LanClient _client;
    private readonly ILogger<GroupPairingService> _logger;
    /// <summary>
    /// Called on each use rather than cached, so every envelope carries the local ID and name
    /// current at that moment.
    /// </summary>
    private readonly Func<(string DeviceId, string DisplayName)> _identity;
    /// <summary>
    /// Acts as a set of accepted nonces, and the byte value is ignored. _nonceOrder records the
    /// same nonces in arrival order so the oldest can be evicted.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _recentNonces = new();
    private readonly ConcurrentQueue<string> _nonceOrder = new();
    /// <summary>
    /// Once more nonces than this have been remembered, the oldest are forgotten, and a forgotten
    /// nonce would pass RememberNonce again.
    /// </summary>
    private const int MaxNonces = 4096;

    public GroupPairingService(
        PairedPeerStore peers,
        LanClient client,
        ILogger<GroupPairingService> logger,
        Func<(string DeviceId, string DisplayName)> identity)
    {
        _peers = peers; _client = client; _logger = logger; _identity = identity;
    }

    public async Task ExpandAfterPairAsync(PairedPeer newPeer, CancellationToken ct = default)
    {
        // Takes a snapshot of the store without the new peer itself, so the loop never introduces
        // a device to itself.
        var existingPeers = _peers.All().Where(peer => peer.DeviceId != newPeer.DeviceId).ToList();
        foreach (var existingPeer in existingPeers)
        {
            ct.ThrowIfCancellationRequested();
            // Each side is sent the other's host and port, and each must be reachable to receive
            // its own introduction, so both routes are required.
            if (!HasRoute(newPeer) || !HasRoute(existingPeer))
            {
                _logger.LogWarning("Could not introduce {NewPeer} and {ExistingPeer}: one peer has no reachable route.",
                    newPeer.DisplayName, existingPeer.DisplayName);
                continue;
            }

            // Same independent pair-specific secret for both directions. It is
            // separate from both original pairing secrets and from old relationships.
            var relationshipSecret = RandomNumberGenerator.GetBytes(32);
            try
            {
                // The new peer is told first. If that throws, the existing peer is not told. If
                // only the second send fails, the new peer holds the relationship and the existing
                // peer does not.
                await SendIntroductionAsync(newPeer, existingPeer, relationshipSecret, ct).ConfigureAwait(false);
                await SendIntroductionAsync(existingPeer, newPeer, relationshipSecret, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogWarning(ex, "Could not introduce {NewPeer} and {ExistingPeer}.",
                    newPeer.DisplayName, existingPeer.DisplayName);
            }
        }
    }

    public Task<CyriNixEnvelope?> HandleEnvelopeAsync(
        CyriNixEnvelope envelope, IPEndPoint remote, CancellationToken ct)
    {
        // A null result means no reply. Other envelope kinds, blank nonces and nonces already seen
        // are all dropped here.
        if (envelope.Kind != EnvelopeKind.GroupPeerIntroduction || !RememberNonce(envelope.Nonce)) return Task.FromResult<CyriNixEnvelope?>(null);
        var sender = _peers.Get(envelope.SenderDeviceId);
        // The sender must already be a stored peer, and the MAC must verify with that peer's
        // secret.
        if (sender is null || !EnvelopeCodec.VerifyMac(envelope, sender.SharedSecret))
        {
            _logger.LogWarning("Dropping unauthenticated group introduction from {Sender}.", envelope.SenderDeviceId);
            return Task.FromResult<CyriNixEnvelope?>(null);
        }

        Introduction? introduction;
        try { introduction = JsonSerializer.Deserialize<Introduction>(envelope.Body); }
        catch (JsonException) { introduction = null; }
        var local = _identity();
        // Rejects bodies that fail to parse, carry no device ID, or introduce this device to
        // itself.
        if (introduction is null || string.IsNullOrWhiteSpace(introduction.DeviceId) ||
            introduction.DeviceId == local.DeviceId)
            return Task.FromResult<CyriNixEnvelope?>(null);

        // A known device is acknowledged without touching its stored secret, so a resent
        // introduction keeps the first secret.
        if (_peers.Get(introduction.DeviceId) is not null)
        {
            // Idempotent retry after a lost acknowledgement.
            return Task.FromResult<CyriNixEnvelope?>(SignedAck(sender, introduction.DeviceId));
        }

        byte[] secret;
        try { secret = Convert.FromBase64String(introduction.SharedSecretBase64); }
        catch (FormatException) { return Task.FromResult<CyriNixEnvelope?>(null); }
        // Only 32-byte secrets are accepted, matching what ExpandAfterPairAsync generates.
        if (secret.Length != 32) return Task.FromResult<CyriNixEnvelope?>(null);
        // Records the introducer's packet source address as its host, leaving the port unchanged.
        // This happens only while its row still holds the same secret. If no row matches that ID
        // and secret, the introduction is dropped before anything is stored.
        if (!_peers.RefreshExistingRoute(
                sender.DeviceId,
                sender.SharedSecret,
                remote.Address.ToString(),
                DateTimeOffset.UtcNow))
            return Task.FromResult<CyriNixEnvelope?>(null);

        // A blank display name falls back to the device ID. Host and port are taken as the
        // introducer sent them.
        _peers.Upsert(new PairedPeer
        {
            DeviceId = introduction.DeviceId,
            DisplayName = string.IsNullOrWhiteSpace(introduction.DisplayName)
                ? introduction.DeviceId : introduction.DisplayName,
            Platform = introduction.Platform,
            SharedSecret = secret,
            LastKnownHost = introduction.Host,
            LastKnownDataPort = introduction.DataPort
        });
        _logger.LogInformation("Added trusted group member {Peer} introduced by {Introducer}.",
            introduction.DisplayName, sender.DisplayName);
        return Task.FromResult<CyriNixEnvelope?>(SignedAck(sender, introduction.DeviceId));
    }

    private async Task SendIntroductionAsync(
        PairedPeer recipient, PairedPeer introducedPeer, byte[] relationshipSecret, CancellationToken ct)
    {
        // The body is built once and reused. Each attempt gets a fresh timestamp and nonce, so a
        // retry is not rejected by the receiver's nonce check.
        var introduction = new Introduction
        {
            DeviceId = introducedPeer.DeviceId,
            DisplayName = introducedPeer.DisplayName,
            Platform = introducedPeer.Platform,
            Host = introducedPeer.LastKnownHost,
            DataPort = introducedPeer.LastKnownDataPort,
            SharedSecretBase64 = Convert.ToBase64String(relationshipSecret)
        };
        var local = _identity();

        // Up to three attempts, with a wait of 250 ms after the first and 500 ms after the second,
        // and no wait after the last.
        for (var attempt = 1; attempt <= 3; attempt++)
        {
            var envelope = new CyriNixEnvelope
            {
                Kind = EnvelopeKind.GroupPeerIntroduction,
                TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                Nonce = Guid.NewGuid().ToString("N"),
                SenderDeviceId = local.DeviceId,
                SenderDisplayName = local.DisplayName,
                Body = JsonSerializer.Serialize(introduction)
            };
            EnvelopeCodec.Sign(envelope, recipient.SharedSecret);
            // The host is non-null here because ExpandAfterPairAsync checked HasRoute for both
            // peers before calling.
            var response = await _client.SendAsync(
                recipient.LastKnownHost!, recipient.LastKnownDataPort, envelope,
                true, TimeSpan.FromSeconds(10), ct).ConfigureAwait(false);
            // A null response counts as a failed attempt. The acknowledgement must be the ack
            // kind, verify under the recipient's secret, and name exactly this introduced device,
            // so an ack for another introduction does not count.
            if (response?.Kind == EnvelopeKind.GroupPeerIntroductionAck &&
                EnvelopeCodec.VerifyMac(response, recipient.SharedSecret) &&
                string.Equals(response.Body, introducedPeer.DeviceId, StringComparison.Ordinal))
                return;
            if (attempt < 3) await Task.Delay(TimeSpan.FromMilliseconds(250 * attempt), ct).ConfigureAwait(false);
        }
        throw new IOException(recipient.DisplayName + " did not acknowledge the trusted-group introduction.");
    }

    /// <summary>
    /// The body is only the introduced device ID, signed with the introducer's secret, which is
    /// what SendIntroductionAsync checks.
    /// </summary>
    private CyriNixEnvelope SignedAck(PairedPeer recipient, string introducedDeviceId)
    {
        var local = _identity();
        var ack = new CyriNixEnvelope
        {
            Kind = EnvelopeKind.GroupPeerIntroductionAck,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = local.DeviceId,
            SenderDisplayName = local.DisplayName,
            Body = introducedDeviceId
        };
        EnvelopeCodec.Sign(ack, recipient.SharedSecret);
        return ack;
    }

    private static bool HasRoute(PairedPeer peer) =>
        !string.IsNullOrWhiteSpace(peer.LastKnownHost) && peer.LastKnownDataPort is > 0;

    /// <summary>
    /// Returns false for a blank or repeated nonce. For example, when the 4097th distinct nonce is
    /// added, the first one is dequeued and removed from the set.
    /// </summary>
    private bool RememberNonce(string nonce)
    {
        if (string.IsNullOrWhiteSpace(nonce) || !_recentNonces.TryAdd(nonce, 0)) return false;
        _nonceOrder.Enqueue(nonce);
        while (_nonceOrder.Count > MaxNonces && _nonceOrder.TryDequeue(out var oldNonce))
            _recentNonces.TryRemove(oldNonce, out _);
        return true;
    }

    public sealed class Introduction
    {
        public string DeviceId { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string Platform { get; set; } = string.Empty;
        public string? Host { get; set; }
        /// <summary>
        /// Used when the JSON body omits DataPort.
        /// </summary>
        public int DataPort { get; set; } = 43225;
        public string SharedSecretBase64 { get; set; } = string.Empty;
    }
}
