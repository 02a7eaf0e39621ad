/*
 * Runs a loopback-only HTTP server that lets local scripts and tools query device status and drive
 * transfers, messaging, file sync, work assignment and the business receiver. StartAsync binds the
 * listener, may restart a saved business HTTPS receiver, persists a fresh bearer token and only
 * then starts the accept loop. Each accepted client gets its own task that reads one request with
 * HttpMini, checks the token, routes it by method and path in RouteAsync, writes one response and
 * closes the connection. Handlers share the token, the lazily created business receiver (guarded
 * by a lock) and the injected services. The work and group wait endpoints subscribe to
 * WorkAuditStore.Changed and also re-read the store each second. DisposeAsync reverses startup and
 * deletes the persisted token.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.FileTransfer;
using CyriNix.Core.Discovery;
using CyriNix.Core.Business;
using CyriNix.Core.Messaging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Services;
using CyriNix.Core.Sync;

namespace CyriNix.Core.Control;

/// <summary>
/// Loopback HTTP control surface: read-only device status for tray/automation, plus action
/// endpoints so scripts and agents can move files and dispatch messages without the tray UI.
/// Every endpoint requires an Authorization: Bearer token persisted by LocalControlToken.
/// </summary>
public sealed class LocalControlServer : IAsyncDisposable
{
    /// <summary>
    /// Preferred port only: StartAsync falls back to an OS-chosen port when this one cannot be
    /// bound, so callers must read Port (which is also handed to
    /// LocalControlToken.CreateAndPersist) rather than assume this value.
    /// </summary>
    public const int DefaultPort = 43227;
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive property matching, and apply
    /// to both request bodies and response bodies.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly string _dataDirectory;
    private readonly FileTransferService _transfer;
    private readonly AgentMessagingService _messaging;
    private readonly PairedPeerStore _peers;
    /// <summary>
    /// Optional. When null, every work-id and group lookup answers 404, GET /v1/work lists nothing,
    /// the business routes answer 501 and no saved HTTPS receiver is started.
    /// </summary>
    private readonly WorkAuditStore? _workAudit;
    /// <summary>
    /// Read through ?.Invoke in ToDiagnosticsDto, and its result may be null, in which case the
    /// diagnostics carry no agent-bridge section.
    /// </summary>
    private readonly Func<AgentBridgeDiagnosticsDto?> _agentBridgeDiagnostics;
    /// <summary>
    /// Invoked on each health and diagnostics request and whenever a business receiver is built, so
    /// the current identity is read each time instead of once.
    /// </summary>
    private readonly Func<(string DeviceId, string DisplayName, string Platform)> _localIdentity;
    private readonly Func<IReadOnlyList<string>> _sharedFolders;
    private readonly ILogger<LocalControlServer> _logger;
    private readonly PeerSettingsService? _peerSettings;
    /// <summary>
    /// When null, GET /v1/agent-capabilities answers 501.
    /// </summary>
    private readonly Func<CancellationToken, Task<AgentCapabilitySnapshot>>? _localCapabilities;
    /// <summary>
    /// Also a prerequisite for the business receiver: without it the /v1/business/ routes answer
    /// 501 and the saved HTTPS setup is ignored at startup.
    /// </summary>
    private readonly Func<string, CancellationToken, Task<AgentCapabilitySnapshot>>? _peerCapabilities;
    /// <summary>
    /// Runs work on this device for POST /v1/work/local; when null that route answers 501.
    /// </summary>
    private readonly Func<SwarmWorkRequestBody, string?, SwarmWorkHandle>? _localWork;
    private readonly RepositoryUpdateService? _repositoryUpdates;
    private readonly SyncedRootService? _syncedRoots;

    /// <summary>
    /// Assigned in StartAsync, which runs before the accept loop that uses it with the
    /// null-forgiving operator.
    /// </summary>
    private TcpListener? _listener;
    private CancellationTokenSource? _cts;
    private Task? _acceptLoop;
    /// <summary>
    /// Stays empty until StartAsync persists a token; IsAuthorized rejects every request while it
    /// is empty.
    /// </summary>
    private string _token = string.Empty;
    /// <summary>
    /// Created either in StartAsync from a saved HTTPS setup or lazily by the first /v1/business/
    /// request; once set it is reused for the server's lifetime.
    /// </summary>
    private BusinessDeviceReceiver? _businessReceiver;
    /// <summary>
    /// Connections are handled concurrently, so the lazy ??= creation in RouteAsync runs under this
    /// lock to keep two requests from building two receivers.
    /// </summary>
    private readonly object _businessReceiverLock = new();

    public int Port { get; private set; }
    public string Token => _token;
    /// <summary>
    /// Init-only hook; when null, POST /v1/peers/wake answers 501.
    /// </summary>
    public Func<string, TimeSpan, CancellationToken, Task<PeerWakeResult>>? WakePeer { get; init; }
    /// <summary>
    /// Init-only hook returning the forgotten peer's display name; when null, POST /v1/peers/forget
    /// answers 501.
    /// </summary>
    public Func<string, CancellationToken, Task<string>>? ForgetPeer { get; init; }

    /// <summary>
    /// Only stores its dependencies; no socket, file or token work happens until StartAsync.
    /// </summary>
    public LocalControlServer(
        string dataDirectory,
        FileTransferService transfer,
        AgentMessagingService messaging,
        PairedPeerStore peers,
        WorkAuditStore? workAudit,
        Func<AgentBridgeDiagnosticsDto?> agentBridgeDiagnostics,
        Func<(string DeviceId, string DisplayName, string Platform)> localIdentity,
        Func<IReadOnlyList<string>> sharedFolders,
        ILogger<LocalControlServer> logger,
        PeerSettingsService? peerSettings = null,
        Func<CancellationToken, Task<AgentCapabilitySnapshot>>? localCapabilities = null,
        Func<string, CancellationToken, Task<AgentCapabilitySnapshot>>? peerCapabilities = null,
        Func<SwarmWorkRequestBody, string?, SwarmWorkHandle>? localWork = null,
        RepositoryUpdateService? repositoryUpdates = null,
        SyncedRootService? syncedRoots = null)
    {
        _dataDirectory = dataDirectory;
        _transfer = transfer;
        _messaging = messaging;
        _peers = peers;
        _workAudit = workAudit;
        _agentBridgeDiagnostics = agentBridgeDiagnostics;
        _localIdentity = localIdentity;
        _sharedFolders = sharedFolders;
        _logger = logger;
        _peerSettings = peerSettings;
        _localCapabilities = localCapabilities;
        _peerCapabilities = peerCapabilities;
        _localWork = localWork;
        _repositoryUpdates = repositoryUpdates;
        _syncedRoots = syncedRoots;
    }

    /// <summary>
    /// Order matters: the port must be known before the token is persisted with it, and the token
    /// must be set before the accept loop begins handling requests. Connections that arrive after
    /// the bind but before the loop starts wait in the listener's backlog, so none are routed while
    /// the token is empty. The method finishes synchronously and returns a completed task while the
    /// loop runs in the background.
    /// </summary>
    public Task StartAsync(CancellationToken ct)
    {
        // A linked source lets either the caller's token or DisposeAsync stop the accept loop and
        // every handler that received this token.
        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // Tries the preferred port and then port 0, which asks the OS for any free port; TryBind
        // turns a SocketException such as "address in use" into null so the fallback can run, and
        // only when both attempts fail does startup throw.
        _listener = TryBind(DefaultPort) ?? TryBind(0) ?? throw new InvalidOperationException("Could not bind a loopback port for the control server.");
        // Reads back the bound port because port 0 may have been requested.
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        var httpsPath = Path.Combine(_dataDirectory, "business-https.json");
        // Uses the same prerequisites as the /v1/business/ routes, so a receiver never starts at
        // launch when those routes could not serve it.
        if (File.Exists(httpsPath) && _peerCapabilities != null && _workAudit != null)
        {
            try
            {
                // Deserialize returns null for malformed JSON, so an unreadable file is skipped
                // quietly here, while read or startup exceptions reach the catch below.
                var setup = Deserialize<BusinessDeviceHttpsSetup>(File.ReadAllText(httpsPath));
                if (setup != null)
                {
                    _businessReceiver = new BusinessDeviceReceiver(_dataDirectory,
                        _localIdentity().DeviceId,
                        _messaging, _peers, _peerCapabilities);
                    // If StartHttps throws, the receiver object has already been stored, so later
                    // /v1/business/ requests reuse it instead of creating a new one.
                    _businessReceiver.StartHttps(setup);
                }
            }
            catch (Exception)
            {
                // HTTP control remains available for settings repair.
                _logger.LogWarning("Optional business HTTPS receiver could not start; inspect its configured certificate and port.");
            }
        }
        // A new token is created on every start and persisted together with the bound port;
        // clients must re-read it after each restart.
        var handle = LocalControlToken.CreateAndPersist(_dataDirectory, Port);
        _token = handle.Token;
        _logger.LogInformation("CyriNix control server listening on 127.0.0.1:{Port}", Port);
        // The loop receives the linked token, so cancelling the caller's token or disposing the
        // server ends it.
        _acceptLoop = Task.Run(() => AcceptLoopAsync(_cts.Token), _cts.Token);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Binds only to the IPv4 loopback address, so the listener is not reachable through other
    /// network interfaces. Only SocketException is mapped to null; any other exception propagates
    /// to StartAsync.
    /// </summary>
    private static TcpListener? TryBind(int port)
    {
        try
        {
            var l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            return l;
        }
        catch (SocketException)
        {
            return null;
        }
    }

    /// <summary>
    /// Cancellation surfaces from AcceptTcpClientAsync as OperationCanceledException and ends the
    /// loop; any other accept error is logged at debug level and the loop keeps accepting.
    /// </summary>
    private async Task AcceptLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener!.AcceptTcpClientAsync(ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { break; }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Control accept failed.");
                continue;
            }
            // Not awaited, so a slow handler such as a long-poll wait never blocks further
            // accepts; HandleConnectionAsync catches its own exceptions, so the discarded task
            // does not fault.
            _ = Task.Run(() => HandleConnectionAsync(client, ct), ct);
        }
    }

    /// <summary>
    /// Serves exactly one request per connection: the client is disposed in finally after the
    /// single response, so clients must reconnect for every call.
    /// </summary>
    private async Task HandleConnectionAsync(TcpClient client, CancellationToken ct)
    {
        try
        {
            client.NoDelay = true;
            await using var stream = client.GetStream();
            var req = await HttpMini.ReadRequestAsync(stream, ct).ConfigureAwait(false);
            // A null request ends the connection without writing any response.
            if (req is null)
            {
                return;
            }

            // Writes the interim 100 status line before routing so the final response follows it
            // on the same stream.
            if (req.Expect100Continue)
            {
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), ct).ConfigureAwait(false);
            }

            // RouteAsync maps handler exceptions to status codes itself, so exceptions reaching
            // the catch below come from reading the request or writing the response.
            var (status, body) = await RouteAsync(req, ct).ConfigureAwait(false);
            await HttpMini.WriteResponseAsync(stream, status, body, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Control connection failed.");
        }
        finally
        {
            client.Dispose();
        }
    }

    /// <summary>
    /// Authorization is checked before any path matching, so an unauthenticated caller gets 401
    /// even for unknown paths. Routes form one ordered if-chain, and order matters: exact paths
    /// such as /v1/work/assign, /v1/work/fanout, /v1/work/local and /v1/work/group/ are tested
    /// before the generic /v1/work/ prefix, and /v1/transfers before /v1/transfers/, or they would
    /// be misread as ids. Unmatched requests fall through to 404.
    /// </summary>
    private async Task<(int Status, string Body)> RouteAsync(HttpMini.Request req, CancellationToken ct)
    {
        if (!IsAuthorized(req))
        {
            return (401, Serialize(new ErrorDto("unauthorized")));
        }

        try
        {
            var path = req.Path;
            // A /v1/business/ path that matches none of the four business routes falls out of this
            // block and ends in the final 404.
            if (path.StartsWith("/v1/business/", StringComparison.Ordinal))
            {
                if (_peerCapabilities == null || _workAudit == null)
                {
                    return (501, Serialize(new ErrorDto("business-receiver-unavailable")));
                }
                // The lock covers only creation; the receiver's own methods are called outside it.
                lock (_businessReceiverLock)
                {
                    _businessReceiver ??= new BusinessDeviceReceiver(_dataDirectory,
                        _localIdentity().DeviceId,
                        _messaging, _peers, _peerCapabilities);
                }
                if (req.Method == "GET" && path == "/v1/business/accounts")
                {
                    return (200, Serialize(_businessReceiver.Accounts()));
                }
                if (req.Method == "POST" && path == "/v1/business/accounts")
                {
                    // Malformed JSON yields null and a 400; a valid setup is applied and the
                    // response lists the accounts afterwards.
                    var setup = Deserialize<BusinessDeviceAccountSetup>(req.Body);
                    if (setup == null) return (400, Serialize(new ErrorDto("invalid-business-account")));
                    await _businessReceiver.ConfigureAsync(setup, ct).ConfigureAwait(false);
                    return (200, Serialize(_businessReceiver.Accounts()));
                }
                // Starts HTTPS first and persists the setup only if that succeeds; a throw from
                // StartHttps skips the write and becomes an error status through the catch at the
                // end of RouteAsync.
                if (req.Method == "POST" && path == "/v1/business/https")
                {
                    var setup = Deserialize<BusinessDeviceHttpsSetup>(req.Body);
                    if (setup == null) return (400, Serialize(new ErrorDto("https-certificate-required")));
                    _businessReceiver.StartHttps(setup);
                    var configPath = Path.Combine(_dataDirectory, "business-https.json");
                    // Writes to a temporary file and moves it over the target with overwrite, so
                    // the next StartAsync reads either the previous setup or the complete new one,
                    // never a partly written file.
                    File.WriteAllText(configPath + ".tmp", Serialize(setup));
                    File.Move(configPath + ".tmp", configPath, overwrite: true);
                    return (200, Serialize(new {
                        port = _businessReceiver.Port,
                        certificateThumbprint = _businessReceiver.CertificateThumbprint,
                        baseUrl = $"https://localhost:{_businessReceiver.Port}/business/v1/"
                    }));
                }
                // "enabled" is derived from the receiver having a positive port; with port 0 the
                // base URL is reported as null.
                if (req.Method == "GET" && path == "/v1/business/https")
                {
                    return (200, Serialize(new {
                        enabled = _businessReceiver.Port > 0,
                        port = _businessReceiver.Port,
                        certificateThumbprint = _businessReceiver.CertificateThumbprint,
                        baseUrl = _businessReceiver.Port > 0
                            ? $"https://localhost:{_businessReceiver.Port}/business/v1/"
                            : null as string
                    }));
                }
            }
            if (req.Method == "GET" && path == "/v1/health")
            {
                var id = _localIdentity();
                return (200, Serialize(new HealthDto
                {
                    DeviceId = id.DeviceId,
                    DisplayName = id.DisplayName,
                    Platform = id.Platform
                }));
            }
            if (req.Method == "GET" && path == "/v1/peers")
            {
                // Online status in each entry is computed from the last-seen time at the moment of
                // this request; see ToPeerDto.
                var dtos = _peers.All().Select(ToPeerDto).ToList();
                return (200, Serialize(dtos));
            }
            // Reuses the wake request shape and reads only PeerDeviceId. The value is passed to
            // ForgetPeer as given, without ResolvePeerId, so display names are not translated
            // here.
            if (req.Method == "POST" && path == "/v1/peers/forget")
            {
                if (ForgetPeer is null) return (501, Serialize(new ErrorDto("forget-unavailable")));
                var body = Deserialize<WakePeerRequestDto>(req.Body);
                if (body is null || string.IsNullOrWhiteSpace(body.PeerDeviceId))
                    return (400, Serialize(new ErrorDto("peerDeviceId-required")));
                var peerName = await ForgetPeer(body.PeerDeviceId, ct).ConfigureAwait(false);
                return (200, Serialize(new { peerDisplayName = peerName }));
            }
            if (req.Method == "POST" && path == "/v1/peers/wake")
            {
                if (WakePeer is null) return (501, Serialize(new ErrorDto("wake-unavailable")));
                var body = Deserialize<WakePeerRequestDto>(req.Body);
                if (body is null || string.IsNullOrWhiteSpace(body.PeerDeviceId))
                    return (400, Serialize(new ErrorDto("peerDeviceId-required")));
                // WaitSeconds is clamped to 0–600: for example 900 becomes 600 seconds and -5
                // becomes 0. The device id is passed as given, without name resolution.
                var result = await WakePeer(
                    body.PeerDeviceId,
                    TimeSpan.FromSeconds(Math.Clamp(body.WaitSeconds, 0, 600)),
                    ct).ConfigureAwait(false);
                return (200, Serialize(result));
            }
            if (req.Method == "GET" && path == "/v1/shared-folders")
            {
                // Returns a copy of the folder list as it is at this call.
                return (200, Serialize(_sharedFolders().ToList()));
            }
            if (req.Method == "GET" && path == "/v1/file-sync")
            {
                if (_syncedRoots == null) return (501, Serialize(new ErrorDto("file-sync-unavailable")));
                return (200, Serialize(new { roots = _syncedRoots.Roots(), statuses = _syncedRoots.Statuses() }));
            }
            if (req.Method == "POST" && path == "/v1/file-sync")
            {
                if (_syncedRoots == null) return (501, Serialize(new ErrorDto("file-sync-unavailable")));
                var body = Deserialize<ConfigureFileSyncRequestDto>(req.Body);
                // A null body or an empty DestinationFolders map is rejected before any peer is
                // resolved.
                if (body == null || body.DestinationFolders.Count == 0)
                    return (400, Serialize(new ErrorDto("Choose a source and peer destination folders.")));
                var peerFolders = new Dictionary<string, string>();
                // Each key may be a device id or a unique display name. The first key that does
                // not resolve aborts with 404 before AddMappedAsync runs, so nothing is added.
                // When two keys resolve to the same peer, the later one's remote folder overwrites
                // the earlier one.
                foreach (var (peerReference, remote) in body.DestinationFolders)
                {
                    var resolvedPeerId = ResolvePeerId(peerReference);
                    if (resolvedPeerId == null)
                    {
                        return (404, Serialize(new ErrorDto(
                            "No paired device matching '" + peerReference + "'.")));
                    }
                    peerFolders[resolvedPeerId] = remote;
                }
                var root = await _syncedRoots.AddMappedAsync(body.SourcePath, peerFolders, ct).ConfigureAwait(false);
                // Only the statuses whose RootId matches the new root are returned with it.
                return (200, Serialize(new { root, peerStatuses = _syncedRoots.Statuses().Where(s => s.RootId == root.RootId) }));
            }
            if (req.Method == "POST" && path == "/v1/file-sync/pause")
            {
                if (_syncedRoots == null) return (501, Serialize(new ErrorDto("file-sync-unavailable")));
                var body = Deserialize<SetFileSyncPausedRequestDto>(req.Body);
                if (body == null || string.IsNullOrWhiteSpace(body.RootId))
                    return (400, Serialize(new ErrorDto("Choose a sync configuration.")));
                // Returns all roots and statuses after the change so the caller sees the whole
                // sync configuration.
                await _syncedRoots.SetPausedAsync(body.RootId, body.Paused, ct).ConfigureAwait(false);
                return (200, Serialize(new { roots = _syncedRoots.Roots(), statuses = _syncedRoots.Statuses() }));
            }
            if (req.Method == "GET" && path == "/v1/activity")
            {
                return (200, Serialize(ToActivityDto()));
            }
            if (req.Method == "GET" && path == "/v1/diagnostics")
            {
                return (200, Serialize(ToDiagnosticsDto()));
            }
            if (req.Method == "GET" && path == "/v1/agent-capabilities")
            {
                if (_localCapabilities is null) return (501, Serialize(new ErrorDto("agent-capabilities-unavailable")));
                // Awaits the capability snapshot on the server-wide token, so stopping the server
                // cancels a pending call.
                var snapshot = await _localCapabilities(ct).ConfigureAwait(false);
                return (200, Serialize(snapshot));
            }
            if (req.Method == "POST" && path == "/v1/remote/agent-capabilities")
            {
                if (_peerCapabilities is null) return (501, Serialize(new ErrorDto("agent-capabilities-unavailable")));
                var body = Deserialize<AgentCapabilitiesRequestDto>(req.Body);
                if (body is null) return (400, Serialize(new ErrorDto("bad-request")));
                // Every peer-targeted route resolves the reference with ResolvePeerId and answers
                // 404 with the reference as typed when it is unknown or matches several peers by
                // name.
                var peerId = ResolvePeerId(body.PeerDeviceId);
                if (peerId is null) return (404, Serialize(new ErrorDto($"no paired device matching '{body.PeerDeviceId}'")));
                var snapshot = await _peerCapabilities(peerId, ct).ConfigureAwait(false);
                return (200, Serialize(snapshot));
            }
            if (req.Method == "POST" && path == "/v1/remote/list")
            {
                var body = Deserialize<RemoteListRequestDto>(req.Body);
                if (body is null) return (400, Serialize(new ErrorDto("bad-request")));
                var peerId = ResolvePeerId(body.PeerDeviceId);
                if (peerId is null) return (404, Serialize(new ErrorDto($"no paired device matching '{body.PeerDeviceId}'")));
                // The listing is converted to DTOs, so the response carries only the fields copied
                // in ToDirListingDto.
                var listing = await _transfer.ListRemoteDirectoryAsync(peerId, body.Path, ct).ConfigureAwait(false);
                return (200, Serialize(ToDirListingDto(listing)));
            }
            if (req.Method == "POST" && path == "/v1/pull")
            {
                var body = Deserialize<PullRequestDto>(req.Body);
                if (body is null) return (400, Serialize(new ErrorDto("bad-request")));
                var peerId = ResolvePeerId(body.PeerDeviceId);
                if (peerId is null) return (404, Serialize(new ErrorDto($"no paired device matching '{body.PeerDeviceId}'")));
                // Not awaited: the call returns a transfer id at once, and the caller follows
                // progress through GET /v1/transfers/{id}.
                var transferId = _transfer.PullFileAsync(peerId, body.RemotePath, body.LocalDest, ct);
                return (200, Serialize(new TransferHandleDto { TransferId = transferId }));
            }
            if (req.Method == "POST" && path == "/v1/send")
            {
                var body = Deserialize<SendRequestDto>(req.Body);
                if (body is null) return (400, Serialize(new ErrorDto("bad-request")));
                var peerId = ResolvePeerId(body.PeerDeviceId);
                if (peerId is null) return (404, Serialize(new ErrorDto($"no paired device matching '{body.PeerDeviceId}'")));
                // An existing directory is sent as a folder and yields one id per transfer;
                // TransferId is the first of them, or empty when the folder produced none. Any
                // other path is handed to SendFileAsync as a single file.
                if (Directory.Exists(body.LocalPath))
                {
                    var folderIds = _transfer.SendFolderAsync(peerId, body.LocalPath, ct);
                    return (200, Serialize(new TransferHandleDto { TransferId = folderIds.FirstOrDefault() ?? string.Empty, TransferIds = folderIds }));
                }
                var transferId = _transfer.SendFileAsync(peerId, body.LocalPath, ct);
                return (200, Serialize(new TransferHandleDto { TransferId = transferId, TransferIds = new[] { transferId } }));
            }
            if (req.Method == "POST" && path == "/v1/handoff/send")
            {
                var body = Deserialize<SendHandoffRequestDto>(req.Body);
                if (body is null) return (400, Serialize(new ErrorDto("bad-request")));
                var peerId = ResolvePeerId(body.PeerDeviceId);
                if (peerId is null) return (404, Serialize(new ErrorDto($"no paired device matching '{body.PeerDeviceId}'")));
                // Sends one local file into the peer's handoff location under HandoffName and
                // returns its transfer id without waiting.
                var transferId = _transfer.SendFileToHandoffAsync(peerId, body.LocalPath, body.HandoffName, ct);
                return (200, Serialize(new TransferHandleDto { TransferId = transferId }));
            }
            if (req.Method == "POST" && path == "/v1/remote/handoff")
            {
                var body = Deserialize<PrepareRemoteHandoffRequestDto>(req.Body);
                if (body is null) return (400, Serialize(new ErrorDto("bad-request")));
                var peerId = ResolvePeerId(body.PeerDeviceId);
                if (peerId is null) return (404, Serialize(new ErrorDto($"no paired device matching '{body.PeerDeviceId}'")));
                // Unlike the send routes, this one is awaited and returns the prepared request
                // object from the peer.
                var request = await _transfer.PrepareRemoteHandoffAsync(peerId, body.RemotePaths, body.HandoffName, ct).ConfigureAwait(false);
                return (200, Serialize(request));
            }
            if (req.Method == "POST" && path == "/v1/messages/send")
            {
                var body = Deserialize<SendMessageRequestDto>(req.Body);
                if (body is null) return (400, Serialize(new ErrorDto("bad-request")));
                var peerId = ResolvePeerId(body.PeerDeviceId);
                if (peerId is null) return (404, Serialize(new ErrorDto($"no paired device matching '{body.PeerDeviceId}'")));
                // ConversationId may be null; the messaging service returns the conversation id it
                // used, which goes back to the caller.
                var handle = _messaging.SendMessage(peerId, body.Text, body.ConversationId);
                return (200, Serialize(new MessageHandleDto
                {
                    MessageId = handle.MessageId,
                    ConversationId = handle.ConversationId
                }));
            }
            if (req.Method == "POST" && path == "/v1/peer-settings")
            {
                if (_peerSettings is null) return (501, Serialize(new ErrorDto("peer-settings-unavailable")));
                var body = Deserialize<PeerSettingsUpdateRequestDto>(req.Body);
                // A missing body or an empty Settings map is rejected before peer resolution, so
                // an empty update never reaches UpdatePeerAsync.
                if (body is null || body.Settings.Count == 0) return (400, Serialize(new ErrorDto("settings are required")));
                var peerId = ResolvePeerId(body.PeerDeviceId);
                if (peerId is null) return (404, Serialize(new ErrorDto($"no paired device matching '{body.PeerDeviceId}'")));
                var result = await _peerSettings.UpdatePeerAsync(peerId, body.Settings, ct).ConfigureAwait(false);
                return (200, Serialize(result));
            }
            if (req.Method == "POST" && path == "/v1/repository-updates/request")
            {
                if (_repositoryUpdates is null) return (501, Serialize(new ErrorDto("repository-updates-unavailable")));
                var body = Deserialize<RepositoryUpdateRequestDto>(req.Body);
                // TargetId and Branch must be non-blank; ExpectedCommit is optional and passed
                // through unchanged.
                if (body is null || string.IsNullOrWhiteSpace(body.TargetId) || string.IsNullOrWhiteSpace(body.Branch))
                    return (400, Serialize(new ErrorDto("targetId and branch are required")));
                var peerId = ResolvePeerId(body.PeerDeviceId);
                if (peerId is null) return (404, Serialize(new ErrorDto($"no paired device matching '{body.PeerDeviceId}'")));
                var result = await _repositoryUpdates.RequestUpdateAsync(
                    peerId, body.TargetId, body.Branch, body.ExpectedCommit, ct).ConfigureAwait(false);
                return (200, Serialize(result));
            }
            if (req.Method == "POST" && path == "/v1/work/assign")
            {
                var body = Deserialize<AssignWorkRequestDto>(req.Body);
                if (body is null) return (400, Serialize(new ErrorDto("bad-request")));
                if (string.IsNullOrWhiteSpace(body.Goal)) return (400, Serialize(new ErrorDto("goal is required")));
                var peerId = ResolvePeerId(body.PeerDeviceId);
                if (peerId is null) return (404, Serialize(new ErrorDto($"no paired device matching '{body.PeerDeviceId}'")));
                // The request's own GroupId is passed through, so a single assignment can join an
                // existing work group.
                var handle = _messaging.AssignWork(peerId, ToWorkRequest(body, body.GroupId), body.ConversationId, body.ContinueWithLocalAgent);
                return (200, Serialize(new WorkHandleDto { WorkId = handle.WorkId, MessageId = handle.MessageId, ConversationId = handle.ConversationId }));
            }
            if (req.Method == "POST" && path == "/v1/work/fanout")
            {
                var body = Deserialize<FanoutWorkRequestDto>(req.Body);
                // Each item is handled independently: an unknown peer, a blank goal or an
                // AssignWork exception is recorded for that item and the loop goes on. The
                // response is always 200 with counts; for example three items where one peer is
                // unknown and one assignment throws give Assigned 1 and FailedToAssign 2.
                if (body is null || body.Items.Count == 0) return (400, Serialize(new ErrorDto("items are required")));
                // One shared group id ties the parallel slices together so the lead can pull
                // one aggregate status instead of polling each peer separately.
                var groupId = !string.IsNullOrWhiteSpace(body.GroupId) ? body.GroupId.Trim() : Guid.NewGuid().ToString("N");
                var results = new List<FanoutWorkItemResultDto>();
                foreach (var item in body.Items)
                {
                    var peerId = ResolvePeerId(item.PeerDeviceId);
                    if (peerId is null)
                    {
                        results.Add(new FanoutWorkItemResultDto { Peer = item.PeerDeviceId, Title = item.Title, Error = $"no paired device matching '{item.PeerDeviceId}'" });
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(item.Goal))
                    {
                        results.Add(new FanoutWorkItemResultDto { Peer = item.PeerDeviceId, Title = item.Title, Error = "goal is required" });
                        continue;
                    }
                    try
                    {
                        var handle = _messaging.AssignWork(peerId, ToWorkRequest(item, groupId), item.ConversationId, item.ContinueWithLocalAgent);
                        results.Add(new FanoutWorkItemResultDto { Peer = item.PeerDeviceId, Title = item.Title, WorkId = handle.WorkId, MessageId = handle.MessageId, ConversationId = handle.ConversationId });
                    }
                    catch (Exception ex)
                    {
                        results.Add(new FanoutWorkItemResultDto { Peer = item.PeerDeviceId, Title = item.Title, Error = ex.Message });
                    }
                }
                return (200, Serialize(new FanoutWorkResultDto
                {
                    GroupId = groupId,
                    Items = results,
                    Assigned = results.Count(r => r.WorkId is not null),
                    FailedToAssign = results.Count(r => r.WorkId is null)
                }));
            }
            // req.Path still carries the query string, so it is split off by hand. For example
            // "/v1/work/group/a%20b/wait?timeout=200&since=5" gives the group id "a b", waiting
            // mode, a timeout clamped to 110 and since 5. Only GET is handled; other methods fall
            // through to the generic /v1/work/ block.
            if (path.StartsWith("/v1/work/group/", StringComparison.Ordinal) && req.Method == "GET")
            {
                var groupPath = path["/v1/work/group/".Length..];
                var queryText = string.Empty;
                var queryStart = groupPath.IndexOf('?');
                if (queryStart >= 0) { queryText = groupPath[(queryStart + 1)..]; groupPath = groupPath[..queryStart]; }
                var groupWaiting = groupPath.EndsWith("/wait", StringComparison.Ordinal);
                var groupIdText = Uri.UnescapeDataString(groupWaiting ? groupPath[..^"/wait".Length] : groupPath);
                // A group exists only through its audit records, so a group with no members is
                // reported as not found.
                if (_workAudit is null || _workAudit.ByGroup(groupIdText).Count == 0)
                    return (404, Serialize(new ErrorDto("no such work group")));
                if (groupWaiting)
                {
                    // The timeout defaults to 60 seconds and is clamped to 1–110; since defaults
                    // to 0, meaning "compare against the current state".
                    var groupTimeout = Math.Clamp(QueryInt(queryText, "timeout", 60), 1, 110);
                    var groupSince = QueryLong(queryText, "since", 0L);
                    var group = await WaitForGroupChangeAsync(groupIdText, groupSince, TimeSpan.FromSeconds(groupTimeout), ct).ConfigureAwait(false);
                    return (200, Serialize(group));
                }
                return (200, Serialize(ToGroupDto(groupIdText)));
            }
            if (req.Method == "POST" && path == "/v1/work/local")
            {
                if (_localWork is null) return (501, Serialize(new ErrorDto("local-agent-work-unavailable")));
                var body = Deserialize<AssignWorkRequestDto>(req.Body);
                if (body is null) return (400, Serialize(new ErrorDto("bad-request")));
                if (string.IsNullOrWhiteSpace(body.Goal)) return (400, Serialize(new ErrorDto("goal is required")));
                // Local work never joins a group: null is passed as the group id.
                var handle = _localWork(ToWorkRequest(body, null), body.ConversationId);
                return (200, Serialize(new WorkHandleDto { WorkId = handle.WorkId, MessageId = handle.MessageId, ConversationId = handle.ConversationId }));
            }
            if (req.Method == "GET" && path == "/v1/messages/inbox")
            {
                // Returns whatever DrainInbox hands back at this moment, converted to DTOs with
                // millisecond timestamps.
                var drained = _messaging.DrainInbox().Select(ToInboundMessageDto).ToList();
                return (200, Serialize(drained));
            }
            if (req.Method == "GET" && path == "/v1/transfers")
            {
                return (200, Serialize(CurrentTransferDtos()));
            }
            if (req.Method == "GET" && path == "/v1/work")
            {
                var now = DateTimeOffset.UtcNow;
                // At most 200 records are requested from the store; without a store the list is
                // empty.
                var dtos = (_workAudit?.List(200) ?? Array.Empty<WorkAuditRecord>())
                    .Select(r => ToWorkAuditDto(r, now)).ToList();
                return (200, Serialize(dtos));
            }
            // Generic work routes: the suffix decides the action, checked in the order progress,
            // complete, wait, cancel, then a plain GET of the id. Any other method and suffix
            // combination falls through to the final 404. Work ids are URL-unescaped, so "a%2Fb"
            // looks up "a/b".
            if (path.StartsWith("/v1/work/", StringComparison.Ordinal))
            {
                var workPath = path["/v1/work/".Length..];
                var queryText = string.Empty;
                var queryStart = workPath.IndexOf('?');
                if (queryStart >= 0) { queryText = workPath[(queryStart + 1)..]; workPath = workPath[..queryStart]; }
                if (req.Method == "POST" && workPath.EndsWith("/progress", StringComparison.Ordinal))
                {
                    var workId = Uri.UnescapeDataString(workPath[..^"/progress".Length]);
                    // A missing or malformed body becomes an empty DTO, so the status falls back
                    // to "progress" and the remaining fields go through as sent.
                    var progress = Deserialize<WorkProgressRequestDto>(req.Body) ?? new WorkProgressRequestDto();
                    // Existence is checked first so an unknown id yields 404, leaving 409 for a
                    // record that exists but may not be reported on.
                    if (_workAudit?.Get(workId) is null) return (404, Serialize(new ErrorDto("no such work item")));
                    if (!_messaging.ReportLocalWorkProgress(
                            workId, progress.Status ?? "progress", progress.Note,
                            progress.ProgressPercent, progress.Artifacts))
                        return (409, Serialize(new ErrorDto("progress can only be reported for inbound or local work that is still active")));
                    // The record is read again after the update so the response shows the new
                    // state; the null-forgiving operator relies on the record found a moment
                    // earlier.
                    return (200, Serialize(ToWorkAuditDto(_workAudit.Get(workId)!, DateTimeOffset.UtcNow)));
                }
                if (req.Method == "POST" && workPath.EndsWith("/complete", StringComparison.Ordinal))
                {
                    var workId = Uri.UnescapeDataString(workPath[..^"/complete".Length]);
                    // Missing or malformed bodies fall back to a default completion DTO, so
                    // Success and Summary take that type's defaults.
                    var completion = Deserialize<CompleteWorkRequestDto>(req.Body) ?? new CompleteWorkRequestDto();
                    if (_workAudit?.Get(workId) is null) return (404, Serialize(new ErrorDto("no such work item")));
                    if (!_messaging.CompleteLocalWork(workId, completion.Success, completion.Summary, completion.Artifacts))
                        return (409, Serialize(new ErrorDto("only inbound or local work that is still active can be completed; outbound work is completed by the peer")));
                    return (200, Serialize(ToWorkAuditDto(_workAudit.Get(workId)!, DateTimeOffset.UtcNow)));
                }
                if (req.Method == "GET" && workPath.EndsWith("/wait", StringComparison.Ordinal))
                {
                    var workId = Uri.UnescapeDataString(workPath[..^"/wait".Length]);
                    var current = _workAudit?.Get(workId);
                    if (current is null) return (404, Serialize(new ErrorDto("no such work item")));
                    // Same limits as the group wait: a default of 60 seconds, clamped to 1–110.
                    var seconds = Math.Clamp(QueryInt(queryText, "timeout", 60), 1, 110);
                    var since = QueryLong(queryText, "since", 0L);
                    // Passes the record already read so the wait can return at once when it is
                    // terminal or newer than since.
                    var result = await WaitForWorkChangeAsync(workId, current, since, TimeSpan.FromSeconds(seconds), ct).ConfigureAwait(false);
                    return (200, Serialize(ToWorkAuditDto(result, DateTimeOffset.UtcNow)));
                }
                if (req.Method == "POST" && workPath.EndsWith("/cancel", StringComparison.Ordinal))
                {
                    var workId = Uri.UnescapeDataString(workPath[..^"/cancel".Length]);
                    if (_workAudit?.Get(workId) is null) return (404, Serialize(new ErrorDto("no such work item")));
                    // The audit record is marked canceled after CancelWork returns, with the note
                    // from its result embedded in the reason.
                    var result = _messaging.CancelWork(workId, "Canceled by local control API.");
                    _workAudit.MarkCanceled(workId, $"Canceled: {result.Note}.");
                    var updated = _workAudit.Get(workId);
                    return (200, Serialize(ToWorkAuditDto(updated!, DateTimeOffset.UtcNow)));
                }
                if (req.Method == "GET")
                {
                    var workId = Uri.UnescapeDataString(workPath);
                    var record = _workAudit?.Get(workId);
                    return record is null
                        ? (404, Serialize(new ErrorDto("no such work item")))
                        : (200, Serialize(ToWorkAuditDto(record, DateTimeOffset.UtcNow)));
                }
            }
            if (path.StartsWith("/v1/transfers/", StringComparison.Ordinal))
            {
                var rest = path["/v1/transfers/".Length..];
                if (req.Method == "POST" && rest.EndsWith("/cancel", StringComparison.Ordinal))
                {
                    // Transfer ids are used as they appear in the path, without URL-unescaping,
                    // unlike work ids.
                    var transferId = rest[..^"/cancel".Length];
                    _transfer.Cancel(transferId);
                    // Answers ok after calling Cancel, with no lookup of whether the id existed.
                    return (200, Serialize(new { ok = true }));
                }
                if (req.Method == "GET")
                {
                    // Sweep runs before the lookup so the result reflects its housekeeping.
                    _transfer.Sweep();
                    var progress = _transfer.GetTransfer(rest);
                    return progress is null
                        ? (404, Serialize(new ErrorDto("no such transfer")))
                        : (200, Serialize(ToTransferDto(progress, DateTimeOffset.UtcNow)));
                }
            }

            return (404, Serialize(new ErrorDto("not-found")));
        }
        catch (Exception ex)
        {
            // Exceptions map by type: file or directory not found gives 404, ArgumentException
            // (including its null and out-of-range subtypes) or FormatException gives 400,
            // UnauthorizedAccessException gives 403, and anything else, including cancellation,
            // gives 500. The exception message becomes the error text.
            var status = ex is FileNotFoundException or DirectoryNotFoundException ? 404
                : ex is ArgumentException or FormatException ? 400
                : ex is UnauthorizedAccessException ? 403
                : 500;
            return (status, Serialize(new ErrorDto(ex.Message)));
        }
    }

    /// <summary>
    /// Long-poll for one work item. It returns at once when the record is terminal or already newer
    /// than since. Otherwise the baseline is since, or the record's own update time when since is
    /// 0, and the loop returns when the record turns terminal, passes the baseline or changes
    /// status. For example, with since 0 and an update time of 1000, an update to 1500 raises
    /// Changed, the loop re-reads and returns. On timeout it returns the latest record as it
    /// stands.
    /// </summary>
    private async Task<WorkAuditRecord?> WaitForWorkChangeAsync(
        string workId,
        WorkAuditRecord current,
        long sinceUpdatedUtcMs,
        TimeSpan timeout,
        CancellationToken ct)
    {
        if (_workAudit is null) return current;
        if (current.IsTerminal || (sinceUpdatedUtcMs > 0 && current.UpdatedUtcMs > sinceUpdatedUtcMs)) return current;
        var baseline = sinceUpdatedUtcMs > 0 ? sinceUpdatedUtcMs : current.UpdatedUtcMs;
        var baselineStatus = current.Status;
        // RunContinuationsAsynchronously keeps the store's Changed callback from running this
        // wait's continuation inline on the thread that raised the event.
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The event carries only the id of the record that changed; events for other records are
        // ignored.
        Action<string> observer = changed =>
        {
            if (string.Equals(changed, workId, StringComparison.Ordinal)) tcs.TrySetResult(true);
        };
        // Subscribed before the first read, so a change that lands between the read and the wait
        // still completes the task; the finally block always unsubscribes.
        _workAudit.Changed += observer;
        try
        {
            var deadline = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < deadline)
            {
                // Falls back to the earlier record if the store no longer returns one.
                var record = _workAudit.Get(workId) ?? current;
                if (record.IsTerminal || record.UpdatedUtcMs > baseline || record.Status != baselineStatus) return record;
                var remaining = deadline - DateTime.UtcNow;
                if (remaining <= TimeSpan.Zero) break;
                // Bound each wait and pick up changes from other processes/manual repairs.
                if (ReferenceEquals(await Task.WhenAny(tcs.Task, Task.Delay(TimeSpan.FromMilliseconds(Math.Min(1000, remaining.TotalMilliseconds)), ct)).ConfigureAwait(false), tcs.Task))
                    tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            return _workAudit.Get(workId) ?? current;
        }
        finally
        {
            _workAudit.Changed -= observer;
        }
    }

    /// <summary>
    /// Copies the request into the swarm work shape. Blank optional strings become null and the
    /// rest are trimmed, except CSharpSource, which is kept verbatim. Negative timeouts become 0, a
    /// null JobArguments becomes empty, and a blank group id becomes null.
    /// </summary>
    internal static SwarmWorkRequestBody ToWorkRequest(AssignWorkRequestDto body, string? groupId) => new()
    {
        Title = body.Title,
        Goal = body.Goal,
        Context = body.Context,
        SuccessCriteria = body.SuccessCriteria,
        ExpectedArtifacts = body.ExpectedArtifacts,
        HandoffName = body.HandoffName,
        RequestedProviderId = string.IsNullOrWhiteSpace(body.Provider) ? null : body.Provider.Trim(),
        RequestedModel = string.IsNullOrWhiteSpace(body.Model) ? null : body.Model.Trim(),
        ExecutionMode = InferExecutionMode(body),
        RequestedJobId = string.IsNullOrWhiteSpace(body.Job) ? null : body.Job.Trim(),
        JobArguments = body.JobArguments ?? [],
        CSharpSource = string.IsNullOrWhiteSpace(body.CSharpSource) ? null : body.CSharpSource,
        CSharpScript = string.IsNullOrWhiteSpace(body.CSharpScript) ? null : body.CSharpScript.Trim(),
        CSharpSaveAs = string.IsNullOrWhiteSpace(body.CSharpSaveAs) ? null : body.CSharpSaveAs.Trim(),
        DeviceAction = string.IsNullOrWhiteSpace(body.DeviceAction) ? null : body.DeviceAction.Trim(),
        TimeoutSeconds = Math.Max(0, body.TimeoutSeconds),
        IdleTimeoutSeconds = Math.Max(0, body.IdleTimeoutSeconds),
        ResumeAfterRestart = body.ResumeAfterRestart,
        ReturnArtifactsToRequester = body.ReturnArtifactsToRequester,
        GroupId = string.IsNullOrWhiteSpace(groupId) ? null : groupId,
    };

    /// <summary>
    /// An explicit mode wins unless Normalize yields "default". In that case the mode is inferred
    /// from the fields present, checked in the order C# code, job, device action; for example a
    /// body with both Job and DeviceAction set becomes "job". With none of them set, the trimmed
    /// raw mode is returned, or null when it is blank.
    /// </summary>
    internal static string? InferExecutionMode(AssignWorkRequestDto body)
    {
        var normalized = AgentExecutionModes.Normalize(body.ExecutionMode);
        if (normalized != "default") return normalized;
        if (!string.IsNullOrWhiteSpace(body.CSharpSource) || !string.IsNullOrWhiteSpace(body.CSharpScript)) return "csharp";
        if (!string.IsNullOrWhiteSpace(body.Job)) return "job";
        if (!string.IsNullOrWhiteSpace(body.DeviceAction)) return "device";
        return string.IsNullOrWhiteSpace(body.ExecutionMode) ? null : body.ExecutionMode.Trim();
    }

    /// <summary>
    /// Builds the group summary from every audit record tagged with the id, stamping all members
    /// with one shared time. AllTerminal is false for an empty group, because All over no items
    /// would be true. Canceled counts as failed. UpdatedUtcMs is the newest member's time, or 0
    /// with no members. Artifacts are prefixed with the member's peer name, for example "Laptop:
    /// out.zip".
    /// </summary>
    private WorkGroupDto ToGroupDto(string groupId)
    {
        var now = DateTimeOffset.UtcNow;
        var members = _workAudit?.ByGroup(groupId) ?? Array.Empty<WorkAuditRecord>();
        return new WorkGroupDto
        {
            GroupId = groupId,
            Items = members.Select(r => ToWorkAuditDto(r, now)).ToList(),
            AllTerminal = members.Count > 0 && members.All(r => r.IsTerminal),
            AnyFailed = members.Any(r => r.Status is "Failed" or "Canceled"),
            AnyBlockedOrStale = members.Any(r => r.Status is "Blocked" or "Stale"),
            UpdatedUtcMs = members.Count == 0 ? 0 : members.Max(r => r.UpdatedUtcMs),
            Artifacts = members.SelectMany(r => r.Artifacts.Select(a => $"{r.PeerDisplayName}: {a}")).ToList()
        };
    }

    /// <summary>
    /// Long-poll for a group, returning when every member is terminal or the newest member update
    /// passes the baseline. Unlike the single-item wait, a status change alone without a newer
    /// timestamp does not end it.
    /// </summary>
    private async Task<WorkGroupDto> WaitForGroupChangeAsync(
        string groupId, long sinceUpdatedUtcMs, TimeSpan timeout, CancellationToken ct)
    {
        var initial = ToGroupDto(groupId);
        if (_workAudit is null || initial.AllTerminal || (sinceUpdatedUtcMs > 0 && initial.UpdatedUtcMs > sinceUpdatedUtcMs))
            return initial;
        var baseline = sinceUpdatedUtcMs > 0 ? sinceUpdatedUtcMs : initial.UpdatedUtcMs;
        // The member set is fixed at the start, so records that join the group later do not raise
        // the wake-up, but the per-second re-read still picks them up.
        var members = new HashSet<string>(initial.Items.Select(i => i.WorkId), StringComparer.Ordinal);
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        Action<string> observer = changed =>
        {
            if (members.Contains(changed)) tcs.TrySetResult(true);
        };
        _workAudit.Changed += observer;
        try
        {
            var deadline = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < deadline)
            {
                var current = ToGroupDto(groupId);
                if (current.AllTerminal || current.UpdatedUtcMs > baseline) return current;
                var remaining = deadline - DateTime.UtcNow;
                if (remaining <= TimeSpan.Zero) break;
                // Wake on any member change; cap each wait so long fanouts still reflect
                // changes observed by other processes and the tool timeout stays bounded.
                if (ReferenceEquals(await Task.WhenAny(tcs.Task, Task.Delay(TimeSpan.FromMilliseconds(Math.Min(1000, remaining.TotalMilliseconds)), ct)).ConfigureAwait(false), tcs.Task))
                    tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            // On timeout the current summary is returned even when nothing changed, so callers
            // compare UpdatedUtcMs themselves.
            return ToGroupDto(groupId);
        }
        finally
        {
            _workAudit.Changed -= observer;
        }
    }

    /// <summary>
    /// A missing or unparsable value yields the fallback; for example "timeout=abc" gives 60 in the
    /// wait routes.
    /// </summary>
    private static int QueryInt(string query, string name, int fallback) =>
        int.TryParse(QueryValue(query, name), out var value) ? value : fallback;

    private static long QueryLong(string query, string name, long fallback) =>
        long.TryParse(QueryValue(query, name), out var value) ? value : fallback;

    /// <summary>
    /// Scans the &amp;-separated pairs for the first key that matches case-insensitively. A key
    /// without '=' yields an empty string, which then fails integer parsing and so falls back. Only
    /// the value is URL-unescaped, not the key. Returns null when no pair matches.
    /// </summary>
    private static string? QueryValue(string query, string name)
    {
        foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = pair.IndexOf('=');
            var key = separator < 0 ? pair : pair[..separator];
            if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase))
                return separator < 0 ? string.Empty : Uri.UnescapeDataString(pair[(separator + 1)..]);
        }
        return null;
    }

    /// <summary>
    /// Requires a persisted token, an authorization header and the case-sensitive "Bearer " prefix;
    /// the rest is trimmed and compared as ASCII bytes. FixedTimeEquals returns false for differing
    /// lengths and otherwise compares every byte without stopping at the first mismatch.
    /// </summary>
    private bool IsAuthorized(HttpMini.Request request)
    {
        if (string.IsNullOrEmpty(_token)) return false;
        if (!request.Headers.TryGetValue("authorization", out var value)) return false;
        if (!value.StartsWith("Bearer ", StringComparison.Ordinal)) return false;
        var candidate = value["Bearer ".Length..].Trim();
        var a = Encoding.ASCII.GetBytes(candidate);
        var b = Encoding.ASCII.GetBytes(_token);
        return CryptographicOperations.FixedTimeEquals(a, b);
    }

    /// <summary>Maps a device id or case-insensitive exact display name to a peer id.
    /// Returns null for no match OR an ambiguous match.</summary>
    private string? ResolvePeerId(string idOrName)
    {
        if (string.IsNullOrWhiteSpace(idOrName)) return null;
        var all = _peers.All();
        var byId = all.FirstOrDefault(p => string.Equals(p.DeviceId, idOrName, StringComparison.OrdinalIgnoreCase));
        if (byId is not null) return byId.DeviceId;
        var byName = all.Where(p =>
            string.Equals(p.DisplayName, idOrName, StringComparison.OrdinalIgnoreCase)).ToList();
        return byName.Count == 1 ? byName[0].DeviceId : null;
    }

    /// <summary>
    /// A peer counts as online only when a last host is known and it was seen less than two minutes
    /// ago: seen 90 seconds ago means online, three minutes ago means offline.
    /// </summary>
    private static PeerDto ToPeerDto(PairedPeer p) => new()
    {
        DeviceId = p.DeviceId,
        DisplayName = p.DisplayName,
        Platform = p.Platform,
        Online = p.LastKnownHost is not null && DateTimeOffset.UtcNow - p.LastSeenUtc < TimeSpan.FromMinutes(2),
        TrustedForFileServe = p.TrustedForFileServe,
        LastHost = p.LastKnownHost,
        DataPort = p.LastKnownDataPort
    };

    /// <summary>
    /// One timestamp is shared by all the work and transfer DTOs so their ages are consistent
    /// within a response; the transfer list is swept before it is read.
    /// </summary>
    private ActivityDto ToActivityDto()
    {
        var now = DateTimeOffset.UtcNow;
        var transfers = CurrentTransferDtos(now);
        var active = (_workAudit?.Active() ?? Array.Empty<WorkAuditRecord>())
            .Select(r => ToWorkAuditDto(r, now)).ToList();
        return new ActivityDto
        {
            GeneratedUtcMs = now.ToUnixTimeMilliseconds(),
            InboxCount = _messaging.InboxCount,
            AgentBridgeActive = _messaging.HasInboundHandler,
            ControlPort = Port,
            Peers = _peers.All().Select(ToPeerDto).ToList(),
            Transfers = transfers,
            ActiveWork = active,
            DiagnosticNotes = BuildDiagnosticNotes(active, transfers, _messaging.HandlerDiagnosticLines)
        };
    }

    /// <summary>
    /// Carries the same data as the activity view plus identity, the data directory, the handler
    /// lines and the agent-bridge diagnostics. The handler lines are read once and reused for both
    /// the output and the notes.
    /// </summary>
    private DiagnosticsDto ToDiagnosticsDto()
    {
        var now = DateTimeOffset.UtcNow;
        var id = _localIdentity();
        var transfers = CurrentTransferDtos(now);
        var active = (_workAudit?.Active() ?? Array.Empty<WorkAuditRecord>())
            .Select(r => ToWorkAuditDto(r, now)).ToList();
        var handlerDiagnostics = _messaging.HandlerDiagnosticLines;
        return new DiagnosticsDto
        {
            GeneratedUtcMs = now.ToUnixTimeMilliseconds(),
            DeviceId = id.DeviceId,
            DisplayName = id.DisplayName,
            Platform = id.Platform,
            DataDirectory = _dataDirectory,
            InboxCount = _messaging.InboxCount,
            AgentBridgeActive = _messaging.HasInboundHandler,
            ControlPort = Port,
            Peers = _peers.All().Select(ToPeerDto).ToList(),
            Transfers = transfers,
            ActiveWork = active,
            HandlerDiagnostics = handlerDiagnostics,
            AgentBridge = _agentBridgeDiagnostics?.Invoke(),
            DiagnosticNotes = BuildDiagnosticNotes(active, transfers, handlerDiagnostics)
        };
    }

    private IReadOnlyList<TransferDto> CurrentTransferDtos() => CurrentTransferDtos(DateTimeOffset.UtcNow);

    /// <summary>
    /// Sweep runs before every listing, so both /v1/transfers and the activity and diagnostics
    /// views see the same housekeeping.
    /// </summary>
    private IReadOnlyList<TransferDto> CurrentTransferDtos(DateTimeOffset now)
    {
        _transfer.Sweep();
        return _transfer.GetTransfers().Select(p => ToTransferDto(p, now)).ToList();
    }

    private static WorkAuditDto ToWorkAuditDto(WorkAuditRecord r) =>
        ToWorkAuditDto(r, DateTimeOffset.UtcNow);

    /// <summary>
    /// RunSeconds is measured from start to completion, or to now while the item is still open, and
    /// is null if it never started. For example, a start at 10:00:00 that is not completed by
    /// 10:05:30 gives 330, enough for the long-running note. Ages are clamped at 0 in case of clock
    /// skew; the lease remaining time is not clamped and goes negative after expiry.
    /// </summary>
    private static WorkAuditDto ToWorkAuditDto(WorkAuditRecord r, DateTimeOffset now)
    {
        var created = DateTimeOffset.FromUnixTimeMilliseconds(r.CreatedUtcMs);
        var updated = DateTimeOffset.FromUnixTimeMilliseconds(r.UpdatedUtcMs);
        double? runSeconds = r.StartedUtcMs is long started
            ? ((r.CompletedUtcMs is long completed ? DateTimeOffset.FromUnixTimeMilliseconds(completed) : now)
                - DateTimeOffset.FromUnixTimeMilliseconds(started)).TotalSeconds
            : null;
        var dto = new WorkAuditDto
        {
            WorkId = r.WorkId,
            Direction = r.Direction,
            Status = r.Status,
            PeerDeviceId = r.PeerDeviceId,
            PeerDisplayName = r.PeerDisplayName,
            Title = r.Title,
            Goal = r.Goal,
            Context = r.Context,
            SuccessCriteria = r.SuccessCriteria,
            ExpectedArtifacts = r.ExpectedArtifacts,
            HandoffName = r.HandoffName,
            ExecutionMode = r.ExecutionMode,
            MessageId = r.MessageId,
            ConversationId = r.ConversationId,
            CorrelationId = r.CorrelationId,
            CreatedUtcMs = r.CreatedUtcMs,
            UpdatedUtcMs = r.UpdatedUtcMs,
            StartedUtcMs = r.StartedUtcMs,
            CompletedUtcMs = r.CompletedUtcMs,
            AgeSeconds = Math.Max(0, (now - created).TotalSeconds),
            UpdatedAgeSeconds = Math.Max(0, (now - updated).TotalSeconds),
            RunSeconds = runSeconds is null ? null : Math.Max(0, runSeconds.Value),
            DiagnosticNotes = BuildWorkDiagnosticNotes(r, now, runSeconds),
            RequestJson = r.RequestJson,
            LastReplyText = r.LastReplyText,
            LastError = r.LastError,
            IsTerminal = r.IsTerminal,
            IsActive = WorkAuditStatuses.IsActive(r.Status),
            ProgressPercent = r.ProgressPercent,
            LastNote = r.LastNote,
            Artifacts = r.Artifacts,
            LeaseExpiresUtcMs = r.LeaseExpiresUtcMs,
            LeaseRemainingSeconds = r.LeaseExpiresUtcMs is long lease
                ? (DateTimeOffset.FromUnixTimeMilliseconds(lease) - now).TotalSeconds
                : null,
            ContinueWithLocalAgent = r.ContinueWithLocalAgent,
            ResumeAfterRestart = r.ResumeAfterRestart,
            ReturnArtifactsToRequester = r.ReturnArtifactsToRequester,
        };
        return dto;
    }

    /// <summary>
    /// Copies a remote directory listing into response DTOs entry by entry, keeping each entry's
    /// swarm path.
    /// </summary>
    private static DirListingDto ToDirListingDto(DirListResponseBody b) => new()
    {
        Ok = b.Ok,
        Reason = b.Reason,
        Path = b.Path,
        SwarmPath = b.SwarmPath,
        Platform = b.Platform,
        Entries = b.Entries.Select(e => new DirEntryDto
        {
            Name = e.Name,
            IsDirectory = e.IsDirectory,
            SizeBytes = e.SizeBytes,
            ModifiedUtcMs = e.ModifiedUtcMs,
            SwarmPath = e.SwarmPath
        }).ToList()
    };

    private static TransferDto ToTransferDto(FileTransferProgress p) =>
        ToTransferDto(p, DateTimeOffset.UtcNow);

    /// <summary>
    /// Enum values are written as their names, and ages are clamped at 0 against clock skew.
    /// </summary>
    private static TransferDto ToTransferDto(FileTransferProgress p, DateTimeOffset now) => new()
    {
        TransferId = p.TransferId,
        Direction = p.Direction.ToString(),
        PeerDeviceId = p.PeerDeviceId,
        PeerDisplayName = p.PeerDisplayName,
        FileName = p.FileName,
        TotalBytes = p.TotalBytes,
        TransferredBytes = p.TransferredBytes,
        PercentComplete = p.PercentComplete,
        State = p.State.ToString(),
        Error = p.Error,
        StartedUtcMs = p.StartedUtc.ToUnixTimeMilliseconds(),
        UpdatedUtcMs = p.UpdatedUtc.ToUnixTimeMilliseconds(),
        AgeSeconds = Math.Max(0, (now - p.StartedUtc).TotalSeconds),
        UpdatedAgeSeconds = Math.Max(0, (now - p.UpdatedUtc).TotalSeconds),
        IsTerminal = p.IsTerminal,
        DiagnosticNotes = BuildTransferDiagnosticNotes(p, now),
        DestinationPath = p.DestinationPath,
        SourcePath = p.SourcePath,
        RemoteDestinationFileName = p.RemoteDestinationFileName
    };

    /// <summary>
    /// Notes are independent, so several can appear together, and status and mode checks ignore
    /// case. The thresholds are 300 seconds of running, 30 seconds after launch and 60 seconds of
    /// assignment without an update; for example, "Assigned" with its last update 75 seconds ago
    /// produces the "Assigned for 75s" note. A recorded last error is always appended at the end.
    /// </summary>
    internal static IReadOnlyList<string> BuildWorkDiagnosticNotes(WorkAuditRecord r, DateTimeOffset now, double? runSeconds)
    {
        var notes = new List<string>();
        var updated = DateTimeOffset.FromUnixTimeMilliseconds(r.UpdatedUtcMs);
        var updatedAge = Math.Max(0, (now - updated).TotalSeconds);
        if (string.Equals(r.Status, "Running", StringComparison.OrdinalIgnoreCase)
            && runSeconds is >= 300d)
            notes.Add($"Running for {runSeconds.Value:F0}s. Persistent/headless agent turns are bounded by the local bridge timeout; for long builds, start a detached script and poll its log.");
        if (r.ResumeAfterRestart && string.Equals(r.Status, "Launched", StringComparison.OrdinalIgnoreCase))
            notes.Add(updatedAge < 30
                ? "The restart continuation is registered and awaiting its first checkpoint update."
                : $"The restart continuation has remained launched for {updatedAge:F0}s. If the app never stopped, the OS continuation likely did not trigger or failed before updating its checkpoint; inspect the job log and platform task scheduler.");
        if (!r.ResumeAfterRestart
            && string.Equals(r.ExecutionMode, "visible", StringComparison.OrdinalIgnoreCase)
            && string.Equals(r.Status, "Launched", StringComparison.OrdinalIgnoreCase))
            notes.Add(updatedAge < 30
                ? "The visible agent session opened and is waiting for its first progress or completion update."
                : $"The visible agent session opened {updatedAge:F0}s ago without a progress or completion update. Check the peer's Codex window for a command approval, browser sign-in, or prompt waiting in the composer; finish it there before retrying this work.");
        if (string.Equals(r.ExecutionMode, "visible", StringComparison.OrdinalIgnoreCase)
            && string.Equals(r.Status, "Blocked", StringComparison.OrdinalIgnoreCase))
            notes.Add("The visible agent session needs attention. Open Codex on the executing computer, click Send if the prompt is still in the composer, and resolve sign-in or command approval requests there.");
        if (string.Equals(r.Status, "Assigned", StringComparison.OrdinalIgnoreCase)
            && updatedAge >= 60)
            notes.Add($"Assigned for {updatedAge:F0}s with no reply recorded. Verify the peer is reachable, its agent bridge is enabled, and the request was accepted by the remote handler.");
        // Queued and Received both mean the work has not started; restart-safe work gets an extra
        // note about its recovery.
        if (string.Equals(r.Status, "Queued", StringComparison.OrdinalIgnoreCase)
            || string.Equals(r.Status, "Received", StringComparison.OrdinalIgnoreCase))
        {
            notes.Add("Work is not running yet. If the agent bridge is disabled on this device, the request will sit in the inbox until an agent polls it.");
            if (r.ResumeAfterRestart)
                notes.Add("The app recovered this restart-safe work, but its handler has not resumed it yet. Verify that the agent bridge is enabled and inspect the restart checkpoint if it stays queued.");
        }
        if (!string.IsNullOrWhiteSpace(r.LastError))
            notes.Add("Last error: " + r.LastError);
        return notes;
    }

    /// <summary>
    /// The stall check comes first and the 60-second note is an else-branch, so an unfinished
    /// transfer gets at most one of the two progress notes.
    /// </summary>
    private static IReadOnlyList<string> BuildTransferDiagnosticNotes(FileTransferProgress p, DateTimeOffset now)
    {
        var notes = new List<string>();
        var updatedAge = Math.Max(0, (now - p.UpdatedUtc).TotalSeconds);
        if (!p.IsTerminal && updatedAge >= FileTransferProtocol.StallTimeout.TotalSeconds)
            notes.Add($"No transfer progress for {updatedAge:F0}s; this transfer is stale and may be canceled/retried.");
        else if (!p.IsTerminal && updatedAge >= 60)
            notes.Add($"No transfer progress for {updatedAge:F0}s. It may be waiting on peer approval, disk IO, or a retry.");
        // Finished outgoing transfers with no known destination path get a pointer on where the
        // peer may have stored the file.
        if (p.Direction == FileTransferDirection.Outgoing && p.IsTerminal && string.IsNullOrWhiteSpace(p.DestinationPath))
            notes.Add("Outgoing transfers do not always know the peer destination path. For release handoffs, ask the peer to list its Agent Handoff or Downloads/CyriNix folder.");
        return notes;
    }

    /// <summary>
    /// Summarizes across all items: each condition adds a single note however many items match,
    /// using the same 300-second, 60-second and stall thresholds as the per-item notes. Any handler
    /// line containing "disabled", in any case, adds the bridge-disabled note.
    /// </summary>
    private static IReadOnlyList<string> BuildDiagnosticNotes(
        IReadOnlyList<WorkAuditDto> work,
        IReadOnlyList<TransferDto> transfers,
        IReadOnlyList<string> handlerDiagnostics)
    {
        var notes = new List<string>();
        if (work.Any(w => string.Equals(w.Status, "Running", StringComparison.OrdinalIgnoreCase)
                          && w.RunSeconds is >= 300d))
            notes.Add("One or more work items have been running longer than the local agent timeout. Prefer detached scripts plus log polling for release builds.");
        if (work.Any(w => string.Equals(w.Status, "Assigned", StringComparison.OrdinalIgnoreCase)
                          && w.UpdatedAgeSeconds >= 60))
            notes.Add("One or more outbound assignments have not received a reply. Check remote agent-bridge status and peer reachability.");
        if (transfers.Any(t => !t.IsTerminal && t.UpdatedAgeSeconds >= FileTransferProtocol.StallTimeout.TotalSeconds))
            notes.Add("One or more transfers are stale. Cancel and retry if the peer has already completed a duplicate transfer.");
        if (handlerDiagnostics.Any(line => line.Contains("disabled", StringComparison.OrdinalIgnoreCase)))
            notes.Add("The local agent bridge is disabled, so inbound agent requests queue instead of auto-running.");
        return notes;
    }

    /// <summary>
    /// Copies one inbound agent message into a response DTO, turning its received time into Unix
    /// milliseconds.
    /// </summary>
    private static InboundMessageDto ToInboundMessageDto(InboundAgentMessage m) => new()
    {
        PeerDeviceId = m.PeerDeviceId,
        PeerDisplayName = m.PeerDisplayName,
        MessageId = m.MessageId,
        ConversationId = m.ConversationId,
        CorrelationId = m.CorrelationId,
        IsReply = m.IsReply,
        Kind = m.Kind,
        Text = m.Text,
        ReceivedUtcMs = m.ReceivedUtc.ToUnixTimeMilliseconds()
    };

    /// <summary>
    /// Serializing as object makes the serializer use the runtime type, so anonymous objects and
    /// DTOs write all their public properties instead of nothing.
    /// </summary>
    private static string Serialize(object value) => JsonSerializer.Serialize<object>(value, Json);

    /// <summary>
    /// Only JsonException is caught, so malformed JSON and the literal "null" both give default,
    /// which routes turn into 400 or a default DTO; other exceptions reach RouteAsync's catch.
    /// </summary>
    private static T? Deserialize<T>(string body)
    {
        try { return JsonSerializer.Deserialize<T>(body, Json); }
        catch (JsonException) { return default; }
    }

    /// <summary>
    /// Tears down in order: the business receiver, then cancellation, then stopping the listener so
    /// the pending accept ends, then awaiting the loop with its errors swallowed. Finally the token
    /// file is deleted so clients stop finding stale credentials. Null-conditional calls let it run
    /// even when StartAsync never ran, and the token is deleted in that case too.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_businessReceiver is not null) await _businessReceiver.DisposeAsync().ConfigureAwait(false);
        try { _cts?.Cancel(); } catch { }
        try { _listener?.Stop(); } catch { }
        if (_acceptLoop is not null)
        {
            try { await _acceptLoop.ConfigureAwait(false); }
            catch { }
        }
        _cts?.Dispose();
        LocalControlToken.Delete(_dataDirectory);
    }
}
