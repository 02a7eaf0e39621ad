/*
 * Introduces a newly paired device to every other paired device, so that each pair ends up
 * trusting one another directly. For every pair, the sender creates a new 32-byte secret and sends
 * it to both sides, signing each message with that recipient's own stored secret. On the receiving
 * side, HandleEnvelopeAsync checks the signature, rejects replayed nonces, and checks the payload.
 * Only then does it store the introduced peer, and it answers with a signed ack naming that peer.
 * The sender's retry loop waits for that ack.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.Pairing;

/// <summary>Server-mediates "I know these neighbors" into trusted bidirectional peers.</summary>
public sealed class GroupPairingService
{
    private readonly PairedPeerStore _peers;
    private readonly LanClient _client;
    private readonly ILogger<GroupPairingService> _logger;
    private readonly Func<(string DeviceId, string DisplayName)> _identity;
    private const int MaxNonces = 4096;
    /// <summary>
    /// _recentNonces gives fast duplicate lookup, while _nonceOrder records arrival order so the
    /// oldest entries can be evicted once the cap is reached.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _recentNonces = new(StringComparer.Ordinal);
    private readonly ConcurrentQueue<string> _nonceOrder = new();

    public GroupPairingService(PairedPeerStore peers, LanClient client, ILogger<GroupPairingService> logger,
        Func<(string DeviceId, string DisplayName)> identity)
    {
        _peers = peers;
        _client = client;
        _logger = logger;
        _identity = identity;
    }

    public async Task ExpandAfterPairAsync(PairedPeer newPeer, CancellationToken ct = default)
    {
        // Leaves out the new peer's own record so that it is never introduced to itself.
        var existingPeers = _peers.All().Where(peer => peer.DeviceId != newPeer.DeviceId).ToList();
        foreach (var existingPeer in existingPeers)
        {
            // Introductions run one after another. An unacknowledged one is logged, and peers later
            // in the list are still introduced.
            ct.ThrowIfCancellationRequested();
            if (!HasRoute(newPeer) || !HasRoute(existingPeer))
            {
                _logger.LogWarning("Could not introduce {NewPeer} and {ExistingPeer}: one peer has no reachable route.",
                    newPeer.DisplayName, existingPeer.DisplayName);
                continue;
            }

            // Both directions carry the same fresh secret, so the two peers share one key that
            // differs from the secrets they share with this device.
            var relationshipSecret = RandomNumberGenerator.GetBytes(32);
            try
            {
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

    public Task<CyriNixEnvelope?> HandleEnvelopeAsync(CyriNixEnvelope envelope, IPEndPoint remote, CancellationToken ct)
    {
        if (envelope.Kind != EnvelopeKind.GroupPeerIntroduction)
        {
            return Task.FromResult<CyriNixEnvelope?>(null);
        }

        // The MAC is checked with the secret shared with the claimed sender, so only an already
        // paired device can introduce anyone.
        var introducer = _peers.Get(envelope.SenderDeviceId);
        if (introducer is null || !EnvelopeCodec.VerifyMac(envelope, introducer.SharedSecret))
        {
            _logger.LogWarning("Dropping unauthenticated group introduction from {Sender}.", envelope.SenderDeviceId);
            return Task.FromResult<CyriNixEnvelope?>(null);
        }

        // The nonce is recorded before the body is parsed, so a rejected payload still uses up its
        // nonce. A frame dated outside EnvelopeCodec.MaxAge is dropped as a replay.
        if (!EnvelopeCodec.IsFresh(envelope) || !RememberNonce(envelope.Nonce))
        {
            return Task.FromResult<CyriNixEnvelope?>(null);
        }

        Introduction? introduction;
        try
        {
            introduction = JsonSerializer.Deserialize<Introduction>(envelope.Body);
        }
        catch (JsonException)
        {
            introduction = null;
        }

        var identity = _identity();
        if (introduction is null || string.IsNullOrWhiteSpace(introduction.DeviceId) || introduction.DeviceId == identity.DeviceId)
        {
            return Task.FromResult<CyriNixEnvelope?>(null);
        }

        // For a peer that is already known, the stored record and secret are kept. The ack is
        // still sent so the introducer's retry loop ends successfully.
        if (_peers.Get(introduction.DeviceId) is not null)
        {
            return Task.FromResult<CyriNixEnvelope?>(SignedAck(introducer, introduction.DeviceId));
        }

        byte[] sharedSecret;
        try
        {
            sharedSecret = Convert.FromBase64String(introduction.SharedSecretBase64);
        }
        catch (FormatException)
        {
            return Task.FromResult<CyriNixEnvelope?>(null);
        }

        if (sharedSecret.Length != 32)
        {
            return Task.FromResult<CyriNixEnvelope?>(null);
        }

        // Refresh the introducer's own route only after the introduction has been
        // parsed and accepted locally. A malformed or duplicate-device payload
        // must not repoint routing for a trusted sender.
        if (!_peers.RefreshExistingRoute(
                introducer.DeviceId,
                introducer.SharedSecret,
                remote.Address.ToString(),
                DateTimeOffset.UtcNow))
        {
            return Task.FromResult<CyriNixEnvelope?>(null);
        }

        // The new peer takes its route from the introduction body. The introducer's route has
        // already been updated from the connection's source address.
        _peers.Upsert(new PairedPeer
        {
            DeviceId = introduction.DeviceId,
            DisplayName = string.IsNullOrWhiteSpace(introduction.DisplayName) ? introduction.DeviceId : introduction.DisplayName,
            Platform = introduction.Platform,
            SharedSecret = sharedSecret,
            LastKnownHost = introduction.Host,
            LastKnownDataPort = introduction.DataPort
        });
        _logger.LogInformation("Added trusted group member {Peer} introduced by {Introducer}.", introduction.DisplayName, introducer.DisplayName);
        return Task.FromResult<CyriNixEnvelope?>(SignedAck(introducer, introduction.DeviceId));
    }

    private async Task SendIntroductionAsync(PairedPeer recipient, PairedPeer introducedPeer, byte[] relationshipSecret, CancellationToken ct)
    {
        var introduction = new Introduction
        {
            DeviceId = introducedPeer.DeviceId,
            DisplayName = introducedPeer.DisplayName,
            Platform = introducedPeer.Platform,
            Host = introducedPeer.LastKnownHost,
            DataPort = introducedPeer.LastKnownDataPort,
            SharedSecretBase64 = Convert.ToBase64String(relationshipSecret)
        };
        var identity = _identity();
        var body = JsonSerializer.Serialize(introduction);
        // Each attempt gets a fresh nonce and timestamp and is signed again, waiting 250 ms and then
        // 500 ms between attempts. After the third failure, IOException is thrown.
        for (var attempt = 1; attempt <= 3; attempt++)
        {
            var envelope = new CyriNixEnvelope
            {
                Kind = EnvelopeKind.GroupPeerIntroduction,
                TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                Nonce = Guid.NewGuid().ToString("N"),
                SenderDeviceId = identity.DeviceId,
                SenderDisplayName = identity.DisplayName,
                Body = body
            };
            EnvelopeCodec.Sign(envelope, recipient.SharedSecret);
            var response = await _client.SendAsync(recipient.LastKnownHost!, recipient.LastKnownDataPort, envelope, true,
                TimeSpan.FromSeconds(10), ct).ConfigureAwait(false);
            // The ack must have the right kind, verify under the recipient's secret, and name the
            // introduced device. This ties it to this particular introduction and not to some
            // other ack.
            if (response?.Kind == EnvelopeKind.GroupPeerIntroductionAck &&
                EnvelopeCodec.VerifyMac(response, recipient.SharedSecret) &&
                string.Equals(response.Body, introducedPeer.DeviceId, StringComparison.Ordinal))
            {
                return;
            }

            if (attempt < 3)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(250 * attempt), ct).ConfigureAwait(false);
            }
        }

        throw new IOException(recipient.DisplayName + " did not acknowledge the trusted-group introduction.");
    }

    /// <summary>
    /// The ack body is just the introduced device id, signed with the introducer's secret, which
    /// matches what SendIntroductionAsync checks for.
    /// </summary>
    private CyriNixEnvelope SignedAck(PairedPeer recipient, string introducedDeviceId)
    {
        var identity = _identity();
        var ack = new CyriNixEnvelope
        {
            Kind = EnvelopeKind.GroupPeerIntroductionAck,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = identity.DeviceId,
            SenderDisplayName = identity.DisplayName,
            Body = introducedDeviceId
        };
        EnvelopeCodec.Sign(ack, recipient.SharedSecret);
        return ack;
    }

    /// <summary>
    /// A route needs a non-blank host and a positive port. SendIntroductionAsync depends on this
    /// when it dereferences LastKnownHost.
    /// </summary>
    private static bool HasRoute(PairedPeer peer) => !string.IsNullOrWhiteSpace(peer.LastKnownHost) && peer.LastKnownDataPort > 0;

    /// <summary>
    /// Returns false for a blank or already seen nonce. Once more than 4096 are held, the oldest
    /// are evicted from both collections, so the 4097th nonce drops the first one, which could then
    /// be accepted again.
    /// </summary>
    private bool RememberNonce(string nonce)
    {
        if (string.IsNullOrWhiteSpace(nonce) || !_recentNonces.TryAdd(nonce, 0))
        {
            return false;
        }

        _nonceOrder.Enqueue(nonce);
        while (_nonceOrder.Count > MaxNonces && _nonceOrder.TryDequeue(out var stale))
        {
            _recentNonces.TryRemove(stale, out _);
        }

        return true;
    }

    public sealed class Introduction
    {
        public string DeviceId { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string Platform { get; set; } = string.Empty;
        public string? Host { get; set; }

        /// <summary>
        /// A body without DataPort falls back to the protocol's data port.
        /// </summary>
        public int DataPort { get; set; } = CyriNixProtocol.DataPort;
        public string SharedSecretBase64 { get; set; } = string.Empty;
    }
}
