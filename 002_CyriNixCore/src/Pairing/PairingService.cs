/*
 * Pairs this device with another by a 4-digit code, over PairingRequest/PairingResponse envelopes
 * on the pairing port. The device that shows the code advertises; the other calls PairAsync with
 * its host, pairing port and the typed code. Two request/reply rounds make the exchange:
 *   hello:   the initiator sends its identity and a fresh salt; the responder answers with its own.
 *   confirm: both derive the shared secret from the code and both salts (PairingCrypto). The
 *            initiator sends its proof; only when that verifies does the responder store the
 *            initiator and answer with its own proof, which the initiator checks before storing.
 * A wrong code is refused and stores nothing, and the advertiser never reveals a proof for it.
 * A code works only while advertising and for one successful pairing.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.Pairing;

public sealed class PairingService
{
    private const string HelloStep = "hello";
    private const string ConfirmStep = "confirm";
    private const string InitiatorLabel = "initiator";
    private const string ResponderLabel = "responder";
    private static readonly TimeSpan ExchangeTimeout = TimeSpan.FromSeconds(20);

    private readonly PairedPeerStore _peers;
    private readonly LanClient _client;
    private readonly ILogger<PairingService> _logger;
    private readonly Func<(string DeviceId, string DisplayName, string Platform, int DataPort)> _senderInfo;
    private readonly object _gate = new();
    /// <summary>Hellos answered under the current code, keyed by the initiator's salt (hex).</summary>
    private readonly Dictionary<string, Pending> _pending = new(StringComparer.Ordinal);
    private string? _code;

    public PairingService(PairedPeerStore peers, LanClient client, ILogger<PairingService> logger,
        Func<(string DeviceId, string DisplayName, string Platform, int DataPort)> senderInfo)
    {
        _peers = peers;
        _client = client;
        _logger = logger;
        _senderInfo = senderInfo;
    }

    /// <summary>Raised on both sides once the other device is stored.</summary>
    public event Action<PairedPeer>? PeerPaired;

    public event Action? AdvertisingStarted;

    public bool IsAdvertising
    {
        get { lock (_gate) return _code is not null; }
    }

    /// <summary>Opens pairing under a new code and returns it for the user to type on the other device.</summary>
    public string StartAdvertising()
    {
        var code = PairingCrypto.NewPairingCode();
        lock (_gate)
        {
            _code = code;
            _pending.Clear();
        }
        AdvertisingStarted?.Invoke();
        return code;
    }

    public void StopAdvertising()
    {
        lock (_gate)
        {
            _code = null;
            _pending.Clear();
        }
    }

    /// <summary>
    /// Pairs with the advertising device at host:pairingPort. Throws InvalidOperationException
    /// with a user-facing message when the other side refuses, IOException when it does not answer.
    /// </summary>
    public async Task<PairedPeer> PairAsync(string host, int pairingPort, string code, CancellationToken ct = default)
    {
        var salt = PairingCrypto.NewSalt();
        var (helloReply, hello) = await ExchangeAsync(host, pairingPort,
            new PairingMessage { Step = HelloStep, Salt = Convert.ToHexString(salt) }, ct).ConfigureAwait(false);
        var responderSalt = FromHex(hello.Salt)
            ?? throw new InvalidOperationException("The other device sent an invalid pairing answer.");
        var secret = PairingCrypto.DeriveSecret(code.Trim(), salt, responderSalt);
        var localId = _senderInfo().DeviceId;
        var (_, confirm) = await ExchangeAsync(host, pairingPort, new PairingMessage
        {
            Step = ConfirmStep,
            Salt = Convert.ToHexString(salt),
            Proof = PairingCrypto.ComputeProof(secret, InitiatorLabel, localId, salt),
        }, ct).ConfigureAwait(false);
        var expected = PairingCrypto.ComputeProof(secret, ResponderLabel, helloReply.SenderDeviceId, responderSalt);
        if (!PairingCrypto.VerifyProof(expected, confirm.Proof ?? string.Empty))
        {
            throw new InvalidOperationException("The other device could not prove it knows the code.");
        }

        return Store(helloReply, hello, secret, host);
    }

    /// <summary>Answers one pairing envelope on the pairing port; null for anything else.</summary>
    public CyriNixEnvelope? HandlePairingRequest(CyriNixEnvelope envelope, IPEndPoint remote)
    {
        if (envelope.Kind != EnvelopeKind.PairingRequest) return null;
        var message = Read(envelope.Body);
        var initiatorSalt = FromHex(message?.Salt);
        if (message is null || initiatorSalt is null || string.IsNullOrWhiteSpace(envelope.SenderDeviceId)) return null;

        string? code;
        lock (_gate) code = _code;
        if (code is null)
        {
            return Response(new PairingMessage { Error = "This device is not showing a pairing code. Open Pair on it first." });
        }

        if (message.Step == HelloStep)
        {
            var responderSalt = PairingCrypto.NewSalt();
            var secret = PairingCrypto.DeriveSecret(code, initiatorSalt, responderSalt);
            lock (_gate)
            {
                // Advertising may have stopped or restarted while the secret was derived.
                if (_code != code) return Response(new PairingMessage { Error = "Pairing was closed on this device." });
                _pending[message.Salt] = new Pending(envelope.SenderDeviceId, secret, responderSalt);
            }
            return Response(new PairingMessage { Step = HelloStep, Salt = Convert.ToHexString(responderSalt) });
        }

        // One confirm per hello: a wrong proof uses up the hello.
        Pending? pending;
        lock (_gate) _pending.Remove(message.Salt, out pending);
        if (pending is null || pending.DeviceId != envelope.SenderDeviceId ||
            !PairingCrypto.VerifyProof(
                PairingCrypto.ComputeProof(pending.Secret, InitiatorLabel, envelope.SenderDeviceId, initiatorSalt),
                message.Proof ?? string.Empty))
        {
            _logger.LogWarning("Refused pairing from {Remote}: the code did not match.", remote);
            return Response(new PairingMessage { Error = "The code did not match. Check the code shown on the other device." });
        }

        var reply = Response(new PairingMessage
        {
            Step = ConfirmStep,
            Salt = Convert.ToHexString(pending.ResponderSalt),
            Proof = PairingCrypto.ComputeProof(pending.Secret, ResponderLabel, _senderInfo().DeviceId, pending.ResponderSalt),
        });
        StopAdvertising();
        Store(envelope, message, pending.Secret, remote.Address.ToString());
        return reply;
    }

    private PairedPeer Store(CyriNixEnvelope from, PairingMessage message, byte[] secret, string host)
    {
        var peer = new PairedPeer
        {
            DeviceId = from.SenderDeviceId,
            DisplayName = string.IsNullOrWhiteSpace(from.SenderDisplayName) ? from.SenderDeviceId : from.SenderDisplayName,
            Platform = message.Platform,
            SharedSecret = secret,
            LastKnownHost = host,
            LastKnownDataPort = message.DataPort > 0 ? message.DataPort : CyriNixProtocol.DataPort,
        };
        _peers.Upsert(peer);
        _logger.LogInformation("Paired with {Peer} ({Platform}) at {Host}.", peer.DisplayName, peer.Platform, host);
        PeerPaired?.Invoke(peer);
        return peer;
    }

    private async Task<(CyriNixEnvelope Envelope, PairingMessage Message)> ExchangeAsync(string host, int port,
        PairingMessage message, CancellationToken ct)
    {
        var reply = await _client.SendAsync(host, port, Envelope(EnvelopeKind.PairingRequest, message),
            waitForReply: true, ExchangeTimeout, ct).ConfigureAwait(false);
        var answer = reply?.Kind == EnvelopeKind.PairingResponse ? Read(reply.Body) : null;
        if (answer is null) throw new IOException($"No pairing answer from {host}:{port}.");
        if (answer.Error is not null) throw new InvalidOperationException(answer.Error);
        return (reply!, answer);
    }

    private CyriNixEnvelope Response(PairingMessage message) => Envelope(EnvelopeKind.PairingResponse, message);

    /// <summary>Stamps this device's identity, platform and data port on every pairing envelope.</summary>
    private CyriNixEnvelope Envelope(EnvelopeKind kind, PairingMessage message)
    {
        var local = _senderInfo();
        message.Platform = local.Platform;
        message.DataPort = local.DataPort;
        return new CyriNixEnvelope
        {
            Kind = kind,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = local.DeviceId,
            SenderDisplayName = local.DisplayName,
            Body = JsonSerializer.Serialize(message),
        };
    }

    private static PairingMessage? Read(string body)
    {
        try { return JsonSerializer.Deserialize<PairingMessage>(body); }
        catch (JsonException) { return null; }
    }

    /// <summary>Null for a missing, empty or malformed salt.</summary>
    private static byte[]? FromHex(string? hex)
    {
        try { return string.IsNullOrEmpty(hex) ? null : Convert.FromHexString(hex); }
        catch (FormatException) { return null; }
    }

    private sealed record Pending(string DeviceId, byte[] Secret, byte[] ResponderSalt);

    /// <summary>Body of both pairing kinds; Error set means refused.</summary>
    private sealed class PairingMessage
    {
        public string Step { get; set; } = string.Empty;
        public string Salt { get; set; } = string.Empty;
        public string? Proof { get; set; }
        public string Platform { get; set; } = string.Empty;
        public int DataPort { get; set; }
        public string? Error { get; set; }
    }
}
