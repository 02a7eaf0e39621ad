/*
 * Lets one paired device change a fixed set of settings on another, and applies such changes when
 * they arrive. On the sending side UpdatePeerAsync normalizes the requested changes, signs a
 * PeerSettingsPatch envelope with the peer's shared secret through SignedFor, and waits for a
 * reply. It accepts only a MAC-verified PeerSettingsPatchResult that echoes its request id; any
 * other outcome becomes a result whose single rejection is keyed "request". On the receiving side
 * HandleEnvelopeAsync checks pairing, MAC, freshness, nonce novelty and route refresh, in that
 * order, before ApplyAsync changes settings and the per-key outcome is signed back. The nonce
 * dictionary and queue are the only mutable state shared between concurrent handlers.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.Services;

/// <summary>
/// Remote app/agent configuration over the signed LAN protocol. Requests and
/// responses are framed like clipboard envelopes and HMAC-authenticated with
/// the existing symmetric pairing secret; no additional listener or pairing
/// step is introduced.
/// </summary>
public sealed class PeerSettingsService
{
    private readonly PairedPeerStore _peers;
    private readonly LanClient _client;
    private readonly AppSettings _settings;
    private readonly ILogger<PeerSettingsService> _logger;
    /// <summary>
    /// Called on every SignedFor, so each envelope carries the current device id and display name,
    /// including one just changed by a display-name patch.
    /// </summary>
    private readonly Func<(string DeviceId, string DisplayName)> _localIdentity;
    /// <summary>
    /// When this is null, display-name patches are rejected as not supported. When the next two
    /// callbacks are null, agent and MCP values are still stored in settings but nothing applies
    /// them live.
    /// </summary>
    private readonly Action<string>? _setDisplayName;
    private readonly Action? _applyAgentBridge;
    private readonly Func<bool, Task>? _setMcpBridgeEnabledAsync;
    private const int MaxNonces = 4096;
    /// <summary>
    /// The dictionary answers "seen before?" in constant time, and the queue keeps insertion order
    /// so that the oldest nonce is evicted first.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _recentNonces = new(StringComparer.Ordinal);
    private readonly ConcurrentQueue<string> _nonceOrder = new();

    public PeerSettingsService(
        PairedPeerStore peers,
        LanClient client,
        AppSettings settings,
        ILogger<PeerSettingsService> logger,
        Func<(string DeviceId, string DisplayName)> localIdentity,
        Action<string>? setDisplayName = null,
        Action? applyAgentBridge = null,
        Func<bool, Task>? setMcpBridgeEnabledAsync = null)
    {
        _peers = peers;
        _client = client;
        _settings = settings;
        _logger = logger;
        _localIdentity = localIdentity;
        _setDisplayName = setDisplayName;
        _applyAgentBridge = applyAgentBridge;
        _setMcpBridgeEnabledAsync = setMcpBridgeEnabledAsync;
    }

    /// <summary>
    /// ApplyAsync matches keys with its own switch rather than this list, so a key added here takes
    /// effect only with a matching case there.
    /// </summary>
    public static readonly IReadOnlyList<string> SupportedSettingKeys =
    [
        "display-name",
        "max-history-items",
        "auto-delete-mode",
        "shared-folders",
        "mcp-bridge-enabled",
        "agent-bridge-enabled",
        "agent-csharp-enabled",
        "default-agent-provider-id",
        "default-agent-execution-mode",
    ];

    /// <summary>
    /// Throws InvalidOperationException before any network call if the peer is unknown or has no
    /// last known host. Missing or unusable replies come back as a result, not as an exception.
    /// </summary>
    public async Task<PeerSettingsPatchResult> UpdatePeerAsync(
        string peerDeviceId,
        IReadOnlyDictionary<string, string> changes,
        CancellationToken ct = default)
    {
        var peer = _peers.Get(peerDeviceId)
                   ?? throw new InvalidOperationException($"Not paired with {peerDeviceId}.");
        if (peer.LastKnownHost is null)
            throw new InvalidOperationException($"{peer.DisplayName} is not currently reachable.");
        var requestId = Guid.NewGuid().ToString("N");
        var request = new PeerSettingsPatchRequest
        {
            RequestId = requestId,
            Changes = NormalizeChanges(changes),
        };
        var envelope = SignedFor(peer, EnvelopeKind.PeerSettingsPatch, request);
        var response = await _client.SendAsync(
            peer.LastKnownHost!,
            peer.LastKnownDataPort,
            envelope,
            waitForReply: true,
            // One request applies a small bounded set of settings. This is
            // deliberately longer than ordinary clipboard delivery because an
            // MCP toggle may rebind the local loopback transport, but it still
            // gives the user a prompt result when a peer is unavailable.
            timeout: TimeSpan.FromSeconds(30),
            ct).ConfigureAwait(false);
        // A missing reply, a reply of the wrong kind and a reply that fails the MAC check are all
        // reported as "no-response". To the caller, a forged answer looks the same as silence.
        if (response is null
            || response.Kind != EnvelopeKind.PeerSettingsPatchResult
            || !EnvelopeCodec.VerifyMac(response, peer.SharedSecret))
        {
            return new PeerSettingsPatchResult
            {
                RequestId = requestId,
                Rejected = new Dictionary<string, string> { ["request"] = "no-response" },
            };
        }
        try
        {
            var result = JsonSerializer.Deserialize<PeerSettingsPatchResult>(response.Body);
            // The id check stops a validly signed reply to some other request from being taken as
            // the answer to this one.
            return result is not null && string.Equals(result.RequestId, requestId, StringComparison.Ordinal)
                ? result
                : new PeerSettingsPatchResult
                {
                    RequestId = requestId,
                    Rejected = new Dictionary<string, string> { ["request"] = "bad-response" },
                };
        }
        catch (JsonException)
        {
            return new PeerSettingsPatchResult
            {
                RequestId = requestId,
                Rejected = new Dictionary<string, string> { ["request"] = "bad-response" },
            };
        }
    }

    public async Task<CyriNixEnvelope?> HandleEnvelopeAsync(
        CyriNixEnvelope envelope,
        System.Net.IPEndPoint remote,
        CancellationToken ct)
    {
        // Null is returned for every envelope this service does not handle or refuses. Only a
        // request that reaches ApplyAsync produces a signed reply.
        if (envelope.Kind != EnvelopeKind.PeerSettingsPatch) return null;
        var peer = _peers.Get(envelope.SenderDeviceId);
        if (peer is null || !EnvelopeCodec.VerifyMac(envelope, peer.SharedSecret))
        {
            _logger.LogWarning("Dropping peer settings update from unpaired or unauthenticated sender {Sender}.", envelope.SenderDeviceId);
            return null;
        }
        // Settings patches keep their own replay set, so a PeerSettingsPatch
        // nonce cannot suppress other traffic from the same peer. Only
        // authenticated frames reach it, and only those dated within
        // EnvelopeCodec.MaxAge.
        if (!EnvelopeCodec.IsFresh(envelope) || !RememberNonce(envelope.Nonce)) return null;
        // A freshly-rebooted peer may only know our new port after this
        // authenticated settings request. Refreshing the reply route is safe
        // because the request has already passed the MAC check above.
        if (!_peers.RefreshExistingRoute(
                peer.DeviceId,
                peer.SharedSecret,
                remote.Address.ToString(),
                DateTimeOffset.UtcNow))
        {
            // The nonce was recorded just above, so a request dropped here has still used up its
            // nonce and cannot be replayed later.
            return null;
        }

        PeerSettingsPatchRequest? request;
        try { request = JsonSerializer.Deserialize<PeerSettingsPatchRequest>(envelope.Body); }
        catch (JsonException) { return null; }
        // A blank RequestId is dropped because the sender matches the reply by that id and could
        // never accept it.
        if (request is null || string.IsNullOrWhiteSpace(request.RequestId)) return null;
        // Awaited before signing, so the reply reports only what has actually been applied,
        // including any MCP rebind.
        var result = await ApplyAsync(request, ct).ConfigureAwait(false);
        return SignedFor(peer, EnvelopeKind.PeerSettingsPatchResult, result);
    }

    private async Task<PeerSettingsPatchResult> ApplyAsync(
        PeerSettingsPatchRequest request,
        CancellationToken ct)
    {
        var applied = new List<string>();
        var rejected = new Dictionary<string, string>(StringComparer.Ordinal);
        // Bridge effects are only noted inside the loop and run once after it. Several related
        // keys in one patch therefore trigger a single refresh.
        var agentBridgeChanged = false;
        bool? mcpBridgeEnabled = null;
        // Keys are normalized again on receipt, so " Display-Name " from any sender is matched as
        // "display-name".
        foreach (var (key, value) in NormalizeChanges(request.Changes))
        {
            try
            {
                switch (key)
                {
                    case "display-name":
                        // A whitespace-only name is rejected, and a valid one is stored trimmed.
                        if (string.IsNullOrWhiteSpace(value)) { rejected[key] = "must-not-be-empty"; break; }
                        if (_setDisplayName is null) { rejected[key] = "not-supported-on-this-host"; break; }
                        _setDisplayName(value.Trim());
                        applied.Add(key);
                        break;
                    case "max-history-items":
                        // Any Int32 passes this parse, including zero and negatives. For example,
                        // "50" sets 50, while "abc" or "9999999999" is rejected.
                        if (!int.TryParse(value, out var max)) { rejected[key] = "must-be-an-integer"; break; }
                        _settings.MaxHistoryItems = max;
                        applied.Add(key);
                        break;
                    case "auto-delete-mode":
                        // Names match case-insensitively. Enum.TryParse also accepts numeric text
                        // such as "1".
                        if (!Enum.TryParse<AutoDeleteMode>(value, ignoreCase: true, out var mode))
                        {
                            rejected[key] = "invalid-auto-delete-mode";
                            break;
                        }
                        _settings.AutoDeleteMode = mode;
                        applied.Add(key);
                        break;
                    case "shared-folders":
                        // The value must be JSON such as ["C:\\a","D:\\b"]. The literal null
                        // yields null and is rejected here, while malformed JSON throws and is
                        // caught below with the same reason.
                        var folders = JsonSerializer.Deserialize<List<string>>(value);
                        if (folders is null) { rejected[key] = "must-be-a-json-string-array"; break; }
                        _settings.SharedFolders = folders;
                        applied.Add(key);
                        break;
                    case "mcp-bridge-enabled":
                        if (!TryParseBoolean(value, out var mcpEnabled))
                        {
                            rejected[key] = "must-be-true-or-false";
                            break;
                        }
                        _settings.McpBridgeEnabled = mcpEnabled;
                        // Only the last accepted value is kept, and it is applied after the loop
                        // through the async callback.
                        mcpBridgeEnabled = mcpEnabled;
                        applied.Add(key);
                        break;
                    case "agent-bridge-enabled":
                        if (!TryParseBoolean(value, out var enabled))
                        {
                            rejected[key] = "must-be-true-or-false";
                            break;
                        }
                        _settings.AgentBridgeEnabled = enabled;
                        agentBridgeChanged = true;
                        applied.Add(key);
                        break;
                    case "agent-csharp-enabled":
                        if (!TryParseBoolean(value, out var csharp))
                        {
                            rejected[key] = "must-be-true-or-false";
                            break;
                        }
                        _settings.AgentCSharpEnabled = csharp;
                        applied.Add(key);
                        break;
                    case "default-agent-provider-id":
                        // Stored as given, without validation. A null value has already become an
                        // empty string in NormalizeChanges.
                        _settings.DefaultAgentProviderId = value;
                        agentBridgeChanged = true;
                        applied.Add(key);
                        break;
                    case "default-agent-execution-mode":
                        _settings.DefaultAgentExecutionMode = value;
                        applied.Add(key);
                        break;
                    default:
                        rejected[key] = "unsupported-setting";
                        break;
                }
            }
            catch (JsonException)
            {
                // Only the shared-folders case deserializes JSON, so this reason names that
                // format.
                rejected[key] = "must-be-a-json-string-array";
            }
            catch (Exception ex)
            {
                // Other failures, for example from a setter or the display-name callback, are
                // logged and recorded per key. Later keys are still processed, so a patch can be
                // partly applied.
                _logger.LogWarning(ex, "Could not apply peer setting {Setting}.", key);
                rejected[key] = "apply-failed";
            }
        }
        if (agentBridgeChanged)
            _applyAgentBridge?.Invoke();
        // The host can write sensitive local-transport settings only after
        // this already-authenticated peer request has been accepted. A
        // listener rebind is intentionally awaited instead of fire-and-forget
        // so the peer can only observe a result once the requested MCP
        // lifecycle state has actually been reached locally.
        if (mcpBridgeEnabled is { } enableMcpBridge && _setMcpBridgeEnabledAsync is not null)
            await _setMcpBridgeEnabledAsync(enableMcpBridge).ConfigureAwait(false);
        // Echoes the request id so that the sender's id check in UpdatePeerAsync passes.
        return new PeerSettingsPatchResult
        {
            RequestId = request.RequestId,
            Applied = applied,
            Rejected = rejected,
        };
    }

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
            Body = JsonSerializer.Serialize(body),
        };
        // Signing comes last, once every field including the serialized Body is set.
        EnvelopeCodec.Sign(envelope, peer.SharedSecret);
        return envelope;
    }

    /// <summary>
    /// Keys are trimmed and lowercased and values default to empty. Two keys that differ only in
    /// case or surrounding spaces, such as "A" and "a ", collide, and ToDictionary throws
    /// ArgumentException.
    /// </summary>
    private static Dictionary<string, string> NormalizeChanges(
        IReadOnlyDictionary<string, string>? changes) =>
        (changes ?? new Dictionary<string, string>())
        .Where(pair => !string.IsNullOrWhiteSpace(pair.Key))
        .ToDictionary(
            pair => pair.Key.Trim().ToLowerInvariant(),
            pair => pair.Value ?? string.Empty,
            StringComparer.Ordinal);

    /// <summary>
    /// Bounded replay defence scoped to settings patches only; the oldest
    /// remembered nonces are forgotten once the set exceeds its limit.
    /// </summary>
    private bool RememberNonce(string nonce)
    {
        // A blank nonce or one already present is refused, so an exact replay of an accepted
        // request is dropped.
        if (string.IsNullOrWhiteSpace(nonce) || !_recentNonces.TryAdd(nonce, 0))
            return false;
        _nonceOrder.Enqueue(nonce);
        // Eviction is oldest first. For example, the 4097th stored nonce evicts the first, which
        // keeps the set near MaxNonces.
        while (_nonceOrder.Count > MaxNonces && _nonceOrder.TryDequeue(out var expired))
            _recentNonces.TryRemove(expired, out _);
        return true;
    }

    /// <summary>
    /// bool.TryParse accepts "true" or "False" in any case and with surrounding whitespace. Only
    /// the exact strings "1" and "0" are accepted in addition, and "yes" is rejected.
    /// </summary>
    private static bool TryParseBoolean(string value, out bool parsed)
    {
        if (bool.TryParse(value, out parsed)) return true;
        if (value == "1") { parsed = true; return true; }
        if (value == "0") { parsed = false; return true; }
        parsed = false;
        return false;
    }
}

/// <summary>
/// The JSON body of a PeerSettingsPatch envelope. SchemaVersion defaults to 1 and is not checked by
/// the handler above.
/// </summary>
public sealed class PeerSettingsPatchRequest
{
    public int SchemaVersion { get; init; } = 1;
    public string RequestId { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to empty, so a body without Changes applies nothing and returns empty lists.
    /// </summary>
    public IReadOnlyDictionary<string, string> Changes { get; init; } = new Dictionary<string, string>();
}

/// <summary>
/// The JSON body of the reply. Rejected maps each key to a reason code, and the sender adds a
/// "request" entry when no usable reply arrived.
/// </summary>
public sealed class PeerSettingsPatchResult
{
    public string RequestId { get; init; } = string.Empty;
    public IReadOnlyList<string> Applied { get; init; } = Array.Empty<string>();
    public IReadOnlyDictionary<string, string> Rejected { get; init; } = new Dictionary<string, string>();
}
