/*
 * Runs an HTTP/1.1 control endpoint on an IPv4 loopback TcpListener. Each accepted socket is
 * served once on its own task: HttpMini parses the request, RouteAsync checks the bearer token and
 * picks a handler by method and path, and the (status, JSON body) pair is written back before the
 * socket closes. Handlers pass work to the injected services and convert their records to DTOs.
 * The wait endpoints long-poll the WorkAuditStore, combining its Changed event with a
 * once-per-second re-read. StartAsync must run before requests can be authorized, and DisposeAsync
 * stops the loop and deletes the persisted token.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.FileTransfer;
using CyriNix.Core.Messaging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Discovery;
using CyriNix.Core.Business;
using CyriNix.Core.Services;
using CyriNix.Core.Sync;
using CyriNix.Core.RemoteControl;

namespace CyriNix.Core.Control;

/// <summary>
/// Local HTTP control API for agents and GUI clients. It is bound to IPv4 loopback only and requires
/// a bearer token that is persisted under the data directory.
/// </summary>
public sealed class LocalControlServer : IAsyncDisposable
{
    /// <summary>
    /// Tried first by StartAsync. If another process already holds this port, the server binds an
    /// ephemeral port instead, so clients must read Port or the persisted token rather than assume
    /// this value.
    /// </summary>
    public const int DefaultPort = 43227;

    /// <summary>
    /// Root for the persisted control token, the business receiver's state and its
    /// "business-https.json" settings file.
    /// </summary>
    private readonly string _dataDirectory;
    private readonly FileTransferService _transfer;
    private readonly AgentMessagingService _messaging;
    private readonly PairedPeerStore _peers;
    /// <summary>
    /// Optional. When null, every work listing, wait and progress route answers 404 or an empty
    /// list, and the business receiver is never created.
    /// </summary>
    private readonly WorkAuditStore? _workAudit;
    private readonly Func<AgentBridgeDiagnosticsDto>? _agentBridgeDiagnostics;
    /// <summary>
    /// Called again on each use rather than cached, so health, diagnostics and local-target
    /// matching always reflect the current identity.
    /// </summary>
    private readonly Func<(string DeviceId, string DisplayName, string Platform)> _localIdentity;
    private readonly Func<IReadOnlyList<string>> _sharedFolders;
    private readonly ILogger<LocalControlServer> _logger;
    private readonly PeerSettingsService? _peerSettings;
    /// <summary>
    /// Each nullable delegate or service below switches its routes off. Those routes answer 501
    /// with an "...-unavailable" error instead of throwing.
    /// </summary>
    private readonly Func<CancellationToken, Task<AgentCapabilitySnapshot>>? _localCapabilities;
    private readonly Func<string, CancellationToken, Task<AgentCapabilitySnapshot>>? _peerCapabilities;
    /// <summary>
    /// Runs work on this device. Both /v1/work/local and the local items of a fan-out use it.
    /// </summary>
    private readonly Func<SwarmWorkRequestBody, string?, SwarmWorkHandle>? _localWork;
    private readonly RepositoryUpdateService? _repositoryUpdates;
    private readonly RemoteControlService? _remoteControl;
    private readonly SyncedRootService? _syncedRoots;
    /// <summary>
    /// Set only by StartAsync. The accept loop dereferences it without a null check, so the loop
    /// must never start before binding succeeds.
    /// </summary>
    private TcpListener? _listener;
    private CancellationTokenSource? _cts;
    private Task? _acceptLoop;
    /// <summary>
    /// Stays empty until StartAsync persists a token. IsAuthorized rejects every request while it
    /// is empty, so an unstarted server authorizes nothing.
    /// </summary>
    private string _token = string.Empty;

    public LocalControlServer(
        string dataDirectory,
        FileTransferService transfer,
        AgentMessagingService messaging,
        PairedPeerStore peers,
        WorkAuditStore? workAudit,
        Func<AgentBridgeDiagnosticsDto>? agentBridgeDiagnostics,
        Func<(string DeviceId, string DisplayName, string Platform)> localIdentity,
        Func<IReadOnlyList<string>> sharedFolders,
        ILogger<LocalControlServer> logger,
        PeerSettingsService? peerSettings = null,
        Func<CancellationToken, Task<AgentCapabilitySnapshot>>? localCapabilities = null,
        Func<string, CancellationToken, Task<AgentCapabilitySnapshot>>? peerCapabilities = null,
        Func<SwarmWorkRequestBody, string?, SwarmWorkHandle>? localWork = null,
        RepositoryUpdateService? repositoryUpdates = null,
        SyncedRootService? syncedRoots = null,
        RemoteControlService? remoteControl = null)
    {
        _remoteControl = remoteControl;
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
    /// Guards only the lazy creation of _businessReceiver on /v1/business/ routes, because several
    /// connection tasks can reach that code at once.
    /// </summary>
    private readonly object _businessReceiverLock = new();
    /// <summary>
    /// Created either by StartAsync from a saved HTTPS configuration or on the first business
    /// route. It is disposed first in DisposeAsync.
    /// </summary>
    private BusinessDeviceReceiver? _businessReceiver;

    /// <summary>
    /// The port actually bound. It is 0 until StartAsync runs and is also reported in the activity
    /// and diagnostics DTOs.
    /// </summary>
    public int Port { get; private set; }
    public string Token => _token;

    /// <summary>Wakes a paired peer, waiting up to the given time.</summary>
    public Func<string, TimeSpan, CancellationToken, Task<PeerWakeResult>>? WakePeer { get; init; }

    /// <summary>Removes one paired peer.</summary>
    public Func<string, CancellationToken, Task<string>>? ForgetPeer { get; init; }

    /// <summary>
    /// The linked source lets either the caller's token or DisposeAsync stop the accept loop and
    /// every in-flight connection.
    /// </summary>
    public Task StartAsync(CancellationToken ct)
    {
        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // Prefer the well-known port; fall back to an ephemeral port if it is already taken.
        _listener = TryBind(DefaultPort)
            ?? TryBind(0)
            ?? throw new InvalidOperationException("Could not bind a loopback port for the control server.");
        // Read back from the listener because binding port 0 lets the OS choose the number.
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;

        // Start the optional business HTTPS receiver before the control token is written to disk.
        var httpsConfigPath = Path.Combine(_dataDirectory, "business-https.json");
        // The receiver needs peer capabilities and the work audit store. Without them, a saved
        // configuration is ignored at startup.
        if (File.Exists(httpsConfigPath) && _peerCapabilities is not null && _workAudit is not null)
        {
            try
            {
                var json = File.ReadAllText(httpsConfigPath);
                var setup = Deserialize<BusinessDeviceHttpsSetup>(json);
                if (setup is not null)
                {
                    // A failure here is only logged, so a bad certificate or port never prevents
                    // the control server itself from starting.
                    _businessReceiver = new BusinessDeviceReceiver(_dataDirectory, _localIdentity().DeviceId, _messaging, _peers, _peerCapabilities);
                    _businessReceiver.StartHttps(setup);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Optional business HTTPS receiver could not start; inspect its configured certificate and port.");
            }
        }

        // The token is tied to the bound port. Only after this line does _token become non-empty
        // and IsAuthorized start accepting requests.
        var token = LocalControlToken.CreateAndPersist(_dataDirectory, Port);
        _token = token.Token;

        _logger.LogInformation("CyriNix control server listening on 127.0.0.1:{Port}", Port);
        // The loop runs in the background and StartAsync returns at once. Accept failures surface
        // only in the debug log.
        _acceptLoop = Task.Run(() => AcceptLoopAsync(_cts.Token), _cts.Token);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns null only for SocketException, for example when the port is in use. Any other
    /// exception propagates out of StartAsync.
    /// </summary>
    private static TcpListener? TryBind(int port)
    {
        try
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            return listener;
        }
        catch (SocketException)
        {
            return null;
        }
    }

    /// <summary>
    /// Loops until cancellation and hands each accepted client to a new task without awaiting it. A
    /// slow request therefore never blocks the next accept.
    /// </summary>
    private async Task AcceptLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                // Cancellation ends the loop through the OperationCanceledException branch. Any
                // other accept error is logged and the loop tries again.
                client = await _listener!.AcceptTcpClientAsync(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogDebug(ex, "Control accept failed.");
                continue;
            }

            // This is fire-and-forget: HandleConnectionAsync catches everything itself, so no
            // exception can be left unobserved on this task.
            _ = Task.Run(() => HandleConnectionAsync(client, ct), ct);
        }
    }

    /// <summary>
    /// Serves exactly one request per connection. The reply is written, and the finally block
    /// always disposes the client, so keep-alive is never honored.
    /// </summary>
    private async Task HandleConnectionAsync(TcpClient client, CancellationToken ct)
    {
        try
        {
            client.NoDelay = true;
            await using var stream = client.GetStream();
            HttpMini.Request? request;
            // Bound only how long reading the request may take; handling the request is not covered by
            // this timeout.
            using (var readTimeout = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // Example: a client that opens a socket and sends nothing is cut off after 30
                // seconds. A long wait route still runs for its full timeout, because only the
                // read uses this token.
                readTimeout.CancelAfter(TimeSpan.FromSeconds(30));
                request = await HttpMini.ReadRequestAsync(stream, readTimeout.Token).ConfigureAwait(false);
            }
            // A null request, such as from a closed or malformed stream, closes the socket without
            // any response.
            if (request is null)
                return;
            if (request.Expect100Continue)
            {
                // Real clients can wait for this interim response before sending their request body.
                await stream.WriteAsync(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), ct)
                    .ConfigureAwait(false);
            }
            // Routing errors become status codes inside RouteAsync. Only socket or write failures
            // reach the catch below.
            var (status, body) = await RouteAsync(request, ct).ConfigureAwait(false);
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
    /// Dispatches on the method and the path, which is matched by ordinal, case-sensitive
    /// comparison. The first matching block returns. A request that matches nothing, including an
    /// unknown suffix under a known prefix, ends in the final 404 "not-found". Any exception from a
    /// handler is turned into an error status at the bottom.
    /// </summary>
    private async Task<(int Status, string Body)> RouteAsync(HttpMini.Request req, CancellationToken ct)
    {
        // Authorization comes before any parsing or routing, so an unauthenticated caller only
        // ever sees 401 and learns nothing about which routes exist.
        if (!IsAuthorized(req))
            return (401, Serialize(new ErrorDto("unauthorized")));

        try
        {
            var path = req.Path;

            // Optional business-device transport, isolated under its own prefix.
            if (path.StartsWith("/v1/business/", StringComparison.Ordinal))
            {
                if (_peerCapabilities is null || _workAudit is null)
                    return (501, Serialize(new ErrorDto("business-receiver-unavailable")));
                // Whichever caller gets here first creates the receiver. StartAsync may already
                // have created one from the saved HTTPS settings.
                lock (_businessReceiverLock)
                    _businessReceiver ??= new BusinessDeviceReceiver(_dataDirectory, _localIdentity().DeviceId, _messaging, _peers, _peerCapabilities);
                // A /v1/business/ path that matches none of these four routes falls through to the
                // general routes below and ends in 404.
                if (req.Method == "GET" && path == "/v1/business/accounts")
                    return (200, Serialize(_businessReceiver.Accounts()));
                if (req.Method == "POST" && path == "/v1/business/accounts")
                {
                    var setup = Deserialize<BusinessDeviceAccountSetup>(req.Body);
                    if (setup is null) return (400, Serialize(new ErrorDto("invalid-business-account")));
                    try
                    {
                        // ConfigureAsync signals a rejected account setup with
                        // InvalidOperationException, which becomes 409 with that message. Other
                        // exceptions fall to the generic mapping at the end.
                        await _businessReceiver.ConfigureAsync(setup, ct).ConfigureAwait(false);
                    }
                    catch (InvalidOperationException ex)
                    {
                        return (409, Serialize(new ErrorDto(ex.Message)));
                    }
                    return (200, Serialize(_businessReceiver.Accounts()));
                }
                if (req.Method == "POST" && path == "/v1/business/https")
                {
                    var setup = Deserialize<BusinessDeviceHttpsSetup>(req.Body);
                    if (setup is null) return (400, Serialize(new ErrorDto("https-certificate-required")));
                    try
                    {
                        // The certificate settings are saved only after StartHttps succeeds, so a
                        // setup that fails here is never reloaded on the next StartAsync.
                        _businessReceiver.StartHttps(setup);
                    }
                    catch (InvalidOperationException ex)
                    {
                        return (422, Serialize(new ErrorDto(ex.Message)));
                    }
                    var configPath = Path.Combine(_dataDirectory, "business-https.json");
                    // Writing a temporary file and then moving it over the target means StartAsync
                    // never reads a half-written settings file.
                    File.WriteAllText(configPath + ".tmp", Serialize(setup));
                    File.Move(configPath + ".tmp", configPath, overwrite: true);
                    return (200, Serialize(new { port = _businessReceiver.Port, certificateThumbprint = _businessReceiver.CertificateThumbprint, endpoint = $"https://localhost:{_businessReceiver.Port}/business/v1/" }));
                }
                // A receiver that is not listening reports Port 0. "running" is derived from that,
                // and endpoint is null in that case.
                if (req.Method == "GET" && path == "/v1/business/https")
                    return (200, Serialize(new { running = _businessReceiver.Port > 0, port = _businessReceiver.Port, certificateThumbprint = _businessReceiver.CertificateThumbprint, endpoint = _businessReceiver.Port > 0 ? $"https://localhost:{_businessReceiver.Port}/business/v1/" : null }));
            }

            if (req.Method == "GET" && path == "/v1/health")
            {
                var local = _localIdentity();
                return (200, Serialize(new HealthDto
                {
                    DeviceId = local.DeviceId,
                    DisplayName = local.DisplayName,
                    Platform = local.Platform,
                }));
            }

            if (req.Method == "GET" && path == "/v1/peers")
                return (200, Serialize(_peers.All().Select(ToPeerDto).ToList()));

            if (req.Method == "POST" && path == "/v1/peers/forget")
            {
                if (ForgetPeer is null) return (501, Serialize(new ErrorDto("forget-unavailable")));
                // This route reuses the wake request DTO and reads only PeerDeviceId from it.
                var request = Deserialize<WakePeerRequestDto>(req.Body);
                if (request is null || string.IsNullOrWhiteSpace(request.PeerDeviceId))
                    return (400, Serialize(new ErrorDto("peerDeviceId-required")));
                var summary = await ForgetPeer(request.PeerDeviceId, ct).ConfigureAwait(false);
                return (200, Serialize(new { summary }));
            }

            if (req.Method == "POST" && path == "/v1/peers/wake")
            {
                if (WakePeer is null) return (501, Serialize(new ErrorDto("wake-unavailable")));
                var request = Deserialize<WakePeerRequestDto>(req.Body);
                if (request is null || string.IsNullOrWhiteSpace(request.PeerDeviceId))
                    return (400, Serialize(new ErrorDto("peerDeviceId-required")));

                var result = await WakePeer(
                    request.PeerDeviceId,
                    TimeSpan.FromSeconds(Math.Clamp(request.WaitSeconds, 0, 600)),
                    ct).ConfigureAwait(false);
                return (200, Serialize(result));
            }

            if (req.Method == "GET" && path == "/v1/shared-folders")
                return (200, Serialize(_sharedFolders().ToList()));

            if (req.Method == "GET" && path == "/v1/file-sync")
                return _syncedRoots is null
                    ? (501, Serialize(new ErrorDto("file-sync-unavailable")))
                    : (200, Serialize(new { roots = _syncedRoots.Roots(), statuses = _syncedRoots.Statuses() }));

            if (req.Method == "POST" && path == "/v1/file-sync")
            {
                if (_syncedRoots is null) return (501, Serialize(new ErrorDto("file-sync-unavailable")));
                var request = Deserialize<ConfigureFileSyncRequestDto>(req.Body);
                // A body with no destination folders is rejected before any peer is resolved or
                // any sync root is touched.
                if (request is null || request.DestinationFolders.Count == 0)
                    return (400, Serialize(new ErrorDto("Choose a source and peer destination folders.")));
                var resolved = new Dictionary<string, string>();
                // Every peer is resolved before AddMappedAsync runs, so a single unknown name
                // fails the whole request with nothing added. If two entries resolve to the same
                // device, for example a display name and its device id, the later folder replaces
                // the earlier one.
                foreach (var (peerId, folder) in request.DestinationFolders)
                {
                    var resolvedPeer = ResolvePeerId(peerId);
                    if (resolvedPeer is null) return UnresolvedPeer(peerId);
                    resolved[resolvedPeer] = folder;
                }
                var root = await _syncedRoots.AddMappedAsync(request.SourcePath, resolved, ct).ConfigureAwait(false);
                // Only the statuses of the newly added root are returned, filtered by its RootId.
                return (200, Serialize(new { root, statuses = _syncedRoots.Statuses().Where(s => s.RootId == root.RootId) }));
            }

            if (req.Method == "POST" && path == "/v1/file-sync/pause")
            {
                if (_syncedRoots is null) return (501, Serialize(new ErrorDto("file-sync-unavailable")));
                var request = Deserialize<SetFileSyncPausedRequestDto>(req.Body);
                if (request is null || string.IsNullOrWhiteSpace(request.RootId)) return (400, Serialize(new ErrorDto("Choose a sync configuration.")));
                await _syncedRoots.SetPausedAsync(request.RootId, request.Paused, ct).ConfigureAwait(false);
                return (200, Serialize(new { roots = _syncedRoots.Roots(), statuses = _syncedRoots.Statuses() }));
            }

            if (req.Method == "POST" && path == "/v1/file-sync/remove")
            {
                if (_syncedRoots is null) return (501, Serialize(new ErrorDto("file-sync-unavailable")));
                var request = Deserialize<RemoveFileSyncRequestDto>(req.Body);
                if (request is null || string.IsNullOrWhiteSpace(request.RootId)) return (400, Serialize(new ErrorDto("Choose a sync configuration.")));
                // The existence check comes before RemoveAsync, so an unknown RootId gets 404 and
                // RemoveAsync is never called with it.
                if (!_syncedRoots.Roots().Any(r => r.RootId == request.RootId)) return (404, Serialize(new ErrorDto("Sync configuration not found.")));
                await _syncedRoots.RemoveAsync(request.RootId, ct).ConfigureAwait(false);
                return (200, Serialize(new { roots = _syncedRoots.Roots(), statuses = _syncedRoots.Statuses() }));
            }

            if (req.Method == "GET" && path == "/v1/activity")
                return (200, Serialize(ToActivityDto()));

            if (req.Method == "GET" && path == "/v1/diagnostics")
                return (200, Serialize(ToDiagnosticsDto()));

            if (req.Method == "GET" && path == "/v1/agent-capabilities")
            {
                if (_localCapabilities is null) return (501, Serialize(new ErrorDto("agent-capabilities-unavailable")));
                return (200, Serialize(await _localCapabilities(ct).ConfigureAwait(false)));
            }

            if (req.Method == "POST" && path == "/v1/remote/agent-capabilities")
            {
                if (_peerCapabilities is null) return (501, Serialize(new ErrorDto("agent-capabilities-unavailable")));
                var request = Deserialize<AgentCapabilitiesRequestDto>(req.Body);
                if (request is null) return (400, Serialize(new ErrorDto("bad-request")));
                // ResolvePeerId accepts either a device id or a unique display name. Every peer
                // route below resolves the same way and reports failure through UnresolvedPeer.
                var peerId = ResolvePeerId(request.PeerDeviceId);
                if (peerId is null) return UnresolvedPeer(request.PeerDeviceId);
                return (200, Serialize(await _peerCapabilities(peerId, ct).ConfigureAwait(false)));
            }

            if (req.Method == "POST" && path == "/v1/remote/list")
            {
                var request = Deserialize<RemoteListRequestDto>(req.Body);
                if (request is null)
                    return (400, Serialize(new ErrorDto("bad-request")));
                var peerId = ResolvePeerId(request.PeerDeviceId);
                if (peerId is null)
                    return UnresolvedPeer(request.PeerDeviceId);
                // The listing is returned with Ok and Reason as they arrive, so a refusal from the
                // peer still arrives with status 200.
                var listing = await _transfer.ListRemoteDirectoryAsync(peerId, request.Path, ct).ConfigureAwait(false);
                return (200, Serialize(ToDirListingDto(listing)));
            }

            if (req.Method == "POST" && path == "/v1/pull")
            {
                var request = Deserialize<PullRequestDto>(req.Body);
                if (request is null)
                    return (400, Serialize(new ErrorDto("bad-request")));
                var peerId = ResolvePeerId(request.PeerDeviceId);
                if (peerId is null)
                    return UnresolvedPeer(request.PeerDeviceId);
                // Returns right away: the requester polls progress to wait for completion.
                var transferId = _transfer.PullFileAsync(peerId, request.RemotePath, request.LocalDest, ct);
                return (200, Serialize(new TransferHandleDto
                {
                    TransferId = transferId,
                }));
            }

            if (req.Method == "POST" && path == "/v1/send")
            {
                var request = Deserialize<SendRequestDto>(req.Body);
                if (request is null)
                    return (400, Serialize(new ErrorDto("bad-request")));
                var peerId = ResolvePeerId(request.PeerDeviceId);
                if (peerId is null)
                    return UnresolvedPeer(request.PeerDeviceId);
                // A folder fans out to one transfer per file, so it gets one id per file; poll each to
                // wait for them all.
                if (Directory.Exists(request.LocalPath))
                {
                    var ids = _transfer.SendFolderAsync(peerId, request.LocalPath, ct);
                    // An empty folder gives an empty id list, so TransferId falls back to the
                    // empty string.
                    return (200, Serialize(new TransferHandleDto { TransferId = ids.FirstOrDefault() ?? string.Empty, TransferIds = ids }));
                }
                var transferId = _transfer.SendFileAsync(peerId, request.LocalPath, ct);
                // The single-file case also fills TransferIds, so clients can always poll through
                // the list.
                return (200, Serialize(new TransferHandleDto { TransferId = transferId, TransferIds = new[] { transferId } }));
            }

            if (req.Method == "POST" && path == "/v1/handoff/send")
            {
                var request = Deserialize<SendHandoffRequestDto>(req.Body);
                if (request is null)
                    return (400, Serialize(new ErrorDto("bad-request")));
                var peerId = ResolvePeerId(request.PeerDeviceId);
                if (peerId is null)
                    return UnresolvedPeer(request.PeerDeviceId);
                var transferId = _transfer.SendFileToHandoffAsync(peerId, request.LocalPath, request.HandoffName, ct);
                return (200, Serialize(new TransferHandleDto
                {
                    TransferId = transferId,
                }));
            }

            if (req.Method == "POST" && path == "/v1/remote/handoff")
            {
                var request = Deserialize<PrepareRemoteHandoffRequestDto>(req.Body);
                if (request is null)
                    return (400, Serialize(new ErrorDto("bad-request")));
                var peerId = ResolvePeerId(request.PeerDeviceId);
                if (peerId is null)
                    return UnresolvedPeer(request.PeerDeviceId);
                var result = await _transfer.PrepareRemoteHandoffAsync(
                    peerId,
                    request.RemotePaths,
                    request.HandoffName,
                    ct).ConfigureAwait(false);
                return (200, Serialize(result));
            }

            if (req.Method == "POST" && path == "/v1/messages/send")
            {
                var request = Deserialize<SendMessageRequestDto>(req.Body);
                if (request is null)
                    return (400, Serialize(new ErrorDto("bad-request")));
                var peerId = ResolvePeerId(request.PeerDeviceId);
                if (peerId is null)
                    return UnresolvedPeer(request.PeerDeviceId);
                var handle = _messaging.SendMessage(peerId, request.Text, request.ConversationId);
                return (200, Serialize(new MessageHandleDto
                {
                    MessageId = handle.MessageId,
                    ConversationId = handle.ConversationId,
                }));
            }

            if (req.Method == "POST" && path == "/v1/peer-settings")
            {
                if (_peerSettings is null)
                    return (501, Serialize(new ErrorDto("peer-settings-unavailable")));
                var request = Deserialize<PeerSettingsUpdateRequestDto>(req.Body);
                // An empty settings map is rejected before the peer is resolved.
                if (request is null || request.Settings.Count == 0)
                    return (400, Serialize(new ErrorDto("settings are required")));
                var peerId = ResolvePeerId(request.PeerDeviceId);
                if (peerId is null)
                    return UnresolvedPeer(request.PeerDeviceId);
                var result = await _peerSettings.UpdatePeerAsync(peerId, request.Settings, ct).ConfigureAwait(false);
                return (200, Serialize(result));
            }

            if (req.Method == "POST" && path.StartsWith("/v1/remote-control/", StringComparison.Ordinal))
            {
                if (_remoteControl is null) return (501, Serialize(new ErrorDto("remote-control-unavailable")));
                var request = Deserialize<RemoteControlRequestDto>(req.Body);
                if (request is null) return (400, Serialize(new ErrorDto("bad-request")));
                var peerId = ResolvePeerId(request.PeerDeviceId);
                if (peerId is null) return UnresolvedPeer(request.PeerDeviceId);
                // The action is the path text after the prefix. Only execute, start and poll are
                // handled. Any other suffix leaves the switch and ends in the final 404. The body
                // has already been parsed and the peer resolved by then, so an unknown peer still
                // reports first.
                switch (path["/v1/remote-control/".Length..])
                {
                    case "execute":
                        if (string.IsNullOrWhiteSpace(request.Script)) return (400, Serialize(new ErrorDto("script is required")));
                        // Only the script is passed. Other optional ExecuteAsync parameters keep
                        // their defaults.
                        var result = await _remoteControl.ExecuteAsync(peerId, request.Script, ct: ct).ConfigureAwait(false);
                        return (200, Serialize(result));
                    case "start":
                        if (string.IsNullOrWhiteSpace(request.Script)) return (400, Serialize(new ErrorDto("script is required")));
                        var started = await _remoteControl.StartAsync(peerId, request.Script, ct).ConfigureAwait(false);
                        return (200, Serialize(started));
                    case "poll":
                        if (string.IsNullOrWhiteSpace(request.RunId)) return (400, Serialize(new ErrorDto("runId is required")));
                        // After, WaitMs and Cancel are forwarded unchanged. Any clamping of the
                        // wait is up to PollAsync.
                        var polled = await _remoteControl.PollAsync(peerId, request.RunId, request.After, request.WaitMs, request.Cancel, ct).ConfigureAwait(false);
                        return (200, Serialize(polled));
                }
            }

            if (req.Method == "POST" && path == "/v1/repository-updates/request")
            {
                if (_repositoryUpdates is null) return (501, Serialize(new ErrorDto("repository-updates-unavailable")));
                var request = Deserialize<RepositoryUpdateRequestDto>(req.Body);
                // TargetId and Branch are required. ExpectedCommit may be null and is forwarded as
                // given.
                if (request is null || string.IsNullOrWhiteSpace(request.TargetId) || string.IsNullOrWhiteSpace(request.Branch))
                    return (400, Serialize(new ErrorDto("targetId and branch are required")));
                var peerId = ResolvePeerId(request.PeerDeviceId);
                if (peerId is null) return UnresolvedPeer(request.PeerDeviceId);
                var result = await _repositoryUpdates.RequestUpdateAsync(
                    peerId,
                    request.TargetId,
                    request.Branch,
                    request.ExpectedCommit,
                    ct).ConfigureAwait(false);
                return (200, Serialize(result));
            }

            if (req.Method == "POST" && path == "/v1/work/assign")
            {
                var request = Deserialize<AssignWorkRequestDto>(req.Body);
                if (request is null)
                    return (400, Serialize(new ErrorDto("bad-request")));
                if (string.IsNullOrWhiteSpace(request.Goal))
                    return (400, Serialize(new ErrorDto("goal is required")));
                var peerId = ResolvePeerId(request.PeerDeviceId);
                if (peerId is null)
                    return UnresolvedPeer(request.PeerDeviceId);
                // A single assignment uses the GroupId from the request, if any, so it can join a
                // group started by an earlier fan-out.
                var handle = _messaging.AssignWork(peerId, ToWorkRequest(request, request.GroupId), request.ConversationId, request.ContinueWithLocalAgent);
                return (200, Serialize(new WorkHandleDto
                {
                    WorkId = handle.WorkId,
                    MessageId = handle.MessageId,
                    ConversationId = handle.ConversationId,
                }));
            }

            // Unlike /v1/work/assign, a failing item does not fail the request. Each item gets its
            // own result entry, and the response is always 200 once at least one item was given.
            if (req.Method == "POST" && path == "/v1/work/fanout")
            {
                var request = Deserialize<FanoutWorkRequestDto>(req.Body);
                if (request is null || request.Items.Count == 0)
                    return (400, Serialize(new ErrorDto("items are required")));
                // Every item in this call shares one group id: the caller's, trimmed, or a fresh
                // 32-hex-digit GUID in "N" format. The group routes use it to track them together.
                var groupId = !string.IsNullOrWhiteSpace(request.GroupId) ? request.GroupId.Trim() : Guid.NewGuid().ToString("N");
                var results = new List<FanoutWorkItemResultDto>();
                foreach (var item in request.Items)
                {
                    if (string.IsNullOrWhiteSpace(item.Goal))
                    {
                        results.Add(new FanoutWorkItemResultDto
                        {
                            Peer = item.PeerDeviceId,
                            Title = item.Title,
                            Error = "goal is required",
                        });
                        continue;
                    }
                    // A blank peer, "local", or this device's own id or display name runs the item
                    // here through _localWork instead of messaging a peer.
                    if (IsLocalTarget(item.PeerDeviceId))
                    {
                        if (_localWork is null)
                        {
                            results.Add(new FanoutWorkItemResultDto
                            {
                                Peer = item.PeerDeviceId,
                                Title = item.Title,
                                Error = "local-agent-work-unavailable",
                            });
                            continue;
                        }

                        try
                        {
                            // Exceptions from local or remote assignment are caught per item and
                            // recorded as that item's Error, so later items are still attempted.
                            var local = _localWork(ToWorkRequest(item, groupId), item.ConversationId);
                            results.Add(new FanoutWorkItemResultDto
                            {
                                Peer = item.PeerDeviceId,
                                Title = item.Title,
                                WorkId = local.WorkId,
                                MessageId = local.MessageId,
                                ConversationId = local.ConversationId,
                            });
                        }
                        catch (Exception ex)
                        {
                            results.Add(new FanoutWorkItemResultDto
                            {
                                Peer = item.PeerDeviceId,
                                Title = item.Title,
                                Error = ex.Message,
                            });
                        }
                        continue;
                    }

                    var peerId = ResolvePeerId(item.PeerDeviceId);
                    if (peerId is null)
                    {
                        results.Add(new FanoutWorkItemResultDto
                        {
                            Peer = item.PeerDeviceId,
                            Title = item.Title,
                            Error = UnresolvedPeerMessage(item.PeerDeviceId),
                        });
                        continue;
                    }
                    try
                    {
                        var handle = _messaging.AssignWork(peerId, ToWorkRequest(item, groupId), item.ConversationId, item.ContinueWithLocalAgent);
                        results.Add(new FanoutWorkItemResultDto
                        {
                            Peer = item.PeerDeviceId,
                            Title = item.Title,
                            WorkId = handle.WorkId,
                            MessageId = handle.MessageId,
                            ConversationId = handle.ConversationId,
                        });
                    }
                    catch (Exception ex)
                    {
                        results.Add(new FanoutWorkItemResultDto
                        {
                            Peer = item.PeerDeviceId,
                            Title = item.Title,
                            Error = ex.Message,
                        });
                    }
                }
                // The counts come only from whether WorkId is set. Example: three items, one with
                // a blank goal, give Assigned 2 and FailedToAssign 1.
                return (200, Serialize(new FanoutWorkResultDto
                {
                    GroupId = groupId,
                    Items = results,
                    Assigned = results.Count(r => r.WorkId is not null),
                    FailedToAssign = results.Count(r => r.WorkId is null),
                }));
            }

            // This block must come before the generic /v1/work/ handler. Otherwise a GET of
            // /v1/work/group/abc would be read as a lookup of work id "group/abc".
            if (path.StartsWith("/v1/work/group/", StringComparison.Ordinal) && req.Method == "GET")
            {
                var rest = path["/v1/work/group/".Length..];
                var query = req.Query;
                var isWait = rest.EndsWith("/wait", StringComparison.Ordinal);
                // The group id is percent-decoded after the optional "/wait" suffix is removed.
                // Example: "/v1/work/group/a%2Fb/wait" gives group id "a/b".
                var groupId = Uri.UnescapeDataString(isWait ? rest[..^"/wait".Length] : rest);
                // A group with no audit records counts as nonexistent. A group therefore exists
                // only once at least one of its items has been recorded.
                if (_workAudit is null || _workAudit.ByGroup(groupId).Count == 0)
                    return (404, Serialize(new ErrorDto("no such work group")));
                if (isWait)
                {
                    // The timeout is in seconds, defaults to 60, and is clamped to 1–110. Example:
                    // timeout=500 waits at most 110 seconds, and timeout=abc waits 60.
                    var timeout = Math.Clamp(QueryInt(query, "timeout", 60), 1, 110);
                    var since = QueryLong(query, "since", 0);
                    var waited = await WaitForGroupChangeAsync(groupId, since, TimeSpan.FromSeconds(timeout), ct).ConfigureAwait(false);
                    return (200, Serialize(waited));
                }
                return (200, Serialize(ToGroupDto(groupId)));
            }

            if (req.Method == "POST" && path == "/v1/work/local")
            {
                if (_localWork is null)
                    return (501, Serialize(new ErrorDto("local-agent-work-unavailable")));
                var request = Deserialize<AssignWorkRequestDto>(req.Body);
                if (request is null)
                    return (400, Serialize(new ErrorDto("bad-request")));
                if (string.IsNullOrWhiteSpace(request.Goal))
                    return (400, Serialize(new ErrorDto("goal is required")));
                // Work submitted here never belongs to a group, even when the body carries a
                // GroupId.
                var handle = _localWork(ToWorkRequest(request, null), request.ConversationId);
                return (200, Serialize(new WorkHandleDto
                {
                    WorkId = handle.WorkId,
                    MessageId = handle.MessageId,
                    ConversationId = handle.ConversationId,
                }));
            }

            if (req.Method == "GET" && path == "/v1/messages/inbox")
            {
                // A conversationId query value is passed through, and null is passed when it is
                // absent.
                var messages = _messaging.DrainInbox(QueryValue(req.Query, "conversationId"))
                    .Select(ToInboundMessageDto)
                    .ToList();
                return (200, Serialize(messages));
            }

            if (req.Method == "GET" && path == "/v1/transfers")
                return (200, Serialize(CurrentTransferDtos()));

            if (req.Method == "GET" && path == "/v1/work")
            {
                var now = DateTimeOffset.UtcNow;
                // At most 200 records are requested. Without an audit store the list is empty
                // rather than an error.
                return (200, Serialize((_workAudit?.List(200) ?? Array.Empty<WorkAuditRecord>()).Select(r => ToWorkAuditDto(r, now)).ToList()));
            }

            if (path.StartsWith("/v1/work/", StringComparison.Ordinal))
            {
                var rest = path["/v1/work/".Length..];
                var query = req.Query;
                // The sub-route is chosen by suffix, and the work id is whatever comes before it,
                // percent-decoded. Example: "/v1/work/ab%20c/progress" reports progress for "ab
                // c".
                if (req.Method == "POST" && rest.EndsWith("/progress", StringComparison.Ordinal))
                {
                    var workId = Uri.UnescapeDataString(rest[..^"/progress".Length]);
                    // An empty or invalid JSON body becomes a default request rather than 400, and
                    // a missing Status is sent as "progress".
                    var request = Deserialize<WorkProgressRequestDto>(req.Body) ?? new WorkProgressRequestDto();
                    if (_workAudit?.Get(workId) is null) return (404, Serialize(new ErrorDto("no such work item")));
                    // A false return means the item exists but is not local or inbound active
                    // work, so the reply is 409 rather than 404.
                    if (!_messaging.ReportLocalWorkProgress(
                        workId,
                        request.Status ?? "progress",
                        request.Note,
                        request.ProgressPercent,
                        request.Artifacts))
                    {
                        return (409, Serialize(new ErrorDto("progress can only be reported for inbound or local work that is still active")));
                    }
                    // The record is read again after the update so the response shows the state
                    // just written.
                    return (200, Serialize(ToWorkAuditDto(_workAudit.Get(workId)!, DateTimeOffset.UtcNow)));
                }

                if (req.Method == "POST" && rest.EndsWith("/complete", StringComparison.Ordinal))
                {
                    var workId = Uri.UnescapeDataString(rest[..^"/complete".Length]);
                    // As with progress, a missing body defaults, so Success, Summary and Artifacts
                    // take the DTO's defaults.
                    var request = Deserialize<CompleteWorkRequestDto>(req.Body) ?? new CompleteWorkRequestDto();
                    if (_workAudit?.Get(workId) is null) return (404, Serialize(new ErrorDto("no such work item")));
                    if (!_messaging.CompleteLocalWork(workId, request.Success, request.Summary, request.Artifacts))
                        return (409, Serialize(new ErrorDto("only inbound or local work that is still active can be completed; outbound work is completed by the peer")));
                    return (200, Serialize(ToWorkAuditDto(_workAudit.Get(workId)!, DateTimeOffset.UtcNow)));
                }

                if (req.Method == "GET" && rest.EndsWith("/wait", StringComparison.Ordinal))
                {
                    var workId = Uri.UnescapeDataString(rest[..^"/wait".Length]);
                    var current = _workAudit?.Get(workId);
                    if (current is null)
                        return (404, Serialize(new ErrorDto("no such work item")));
                    var timeout = Math.Clamp(QueryInt(query, "timeout", 60), 1, 110);
                    var since = QueryLong(query, "since", 0);
                    // The current record goes in as the fallback result and the starting point for
                    // the wait.
                    var waited = await WaitForWorkChangeAsync(workId, current, since, TimeSpan.FromSeconds(timeout), ct)
                        .ConfigureAwait(false);
                    return (200, Serialize(ToWorkAuditDto(waited, DateTimeOffset.UtcNow)));
                }

                if (req.Method == "POST" && rest.EndsWith("/cancel", StringComparison.Ordinal))
                {
                    var workId = Uri.UnescapeDataString(rest[..^"/cancel".Length]);
                    if (_workAudit?.Get(workId) is null)
                        return (404, Serialize(new ErrorDto("no such work item")));
                    // Cancellation is recorded through messaging. The record is then read again so
                    // the response shows the state it left behind.
                    _messaging.CancelWorkAndRecord(workId, "Canceled by local control API.");
                    var canceled = _workAudit.Get(workId)!;
                    return (200, Serialize(ToWorkAuditDto(canceled, DateTimeOffset.UtcNow)));
                }

                // A plain GET treats the whole remainder as the work id. A POST with an unknown
                // suffix falls through and ends in 404.
                if (req.Method == "GET")
                {
                    var workId = Uri.UnescapeDataString(rest);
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
                    // Unlike work ids, the transfer id is not percent-decoded. The reply is always
                    // { ok: true }, whatever Cancel did with the id.
                    var id = rest[..^"/cancel".Length];
                    _transfer.Cancel(id);
                    return (200, Serialize(new { ok = true }));
                }

                if (req.Method == "GET")
                {
                    // Sweep runs before the lookup, as it does before every transfer listing in
                    // CurrentTransferDtos.
                    _transfer.Sweep();
                    var progress = _transfer.GetTransfer(rest);
                    return progress is null
                        ? (404, Serialize(new ErrorDto("no such transfer")))
                        : (200, Serialize(ToTransferDto(progress)));
                }
            }

            return (404, Serialize(new ErrorDto("not-found")));
        }
        catch (Exception ex)
        {
            // Exceptions map to statuses by type. Missing files or folders give 404, bad arguments
            // or formats 400, and access denial 403. Everything else, including cancellation when
            // the server stops, gives 500, always with the exception message as the error.
            var status = ex switch
            {
                FileNotFoundException or DirectoryNotFoundException => 404,
                ArgumentException or FormatException => 400,
                UnauthorizedAccessException => 403,
                _ => 500,
            };
            return (status, Serialize(new ErrorDto(ex.Message)));
        }
    }

    /// <summary>
    /// Long-polls one work item until it changes or the timeout passes. A change means it becomes
    /// terminal, its UpdatedUtcMs passes the baseline, or its Status differs from the starting
    /// status. If the item is already terminal, or already newer than the caller's since value, it
    /// returns at once without waiting.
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

        // With since=0 the baseline is the record's current update time, so only a later update
        // ends the wait. Example: since 0 and UpdatedUtcMs 1000 means an update stamped 1005
        // returns it.
        var baseline = sinceUpdatedUtcMs > 0 ? sinceUpdatedUtcMs : current.UpdatedUtcMs;
        var baselineStatus = current.Status;
        // RunContinuationsAsynchronously keeps this method's continuation off the thread that
        // raises Changed, so the store's event raiser never runs the wait loop inline.
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The handler captures the tcs variable, not its current value. After tcs is replaced
        // below, later events complete the new source.
        void OnChanged(string changed)
        {
            if (string.Equals(changed, workId, StringComparison.Ordinal))
                tcs.TrySetResult(true);
        }
        // The subscription is made before the first check, so a change that lands between the
        // check and the await still completes tcs.
        _workAudit.Changed += OnChanged;
        try
        {
            var deadline = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < deadline)
            {
                ct.ThrowIfCancellationRequested();
                // If the record is no longer found, the last known record is kept instead of
                // returning null.
                var record = _workAudit.Get(workId) ?? current;
                if (record.IsTerminal || record.UpdatedUtcMs > baseline || record.Status != baselineStatus) return record;
                var remaining = deadline - DateTime.UtcNow;
                if (remaining <= TimeSpan.Zero) break;
                // Each pass waits at most one second. This re-read catches changes that raised no
                // event, and it caps how far the loop can overrun the deadline.
                var delay = TimeSpan.FromMilliseconds(Math.Min(1000, remaining.TotalMilliseconds));
                // When ct is canceled, the delay task ends canceled and WhenAny returns it without
                // throwing. The next loop pass then throws through ThrowIfCancellationRequested.
                var winner = await Task.WhenAny(tcs.Task, Task.Delay(delay, ct)).ConfigureAwait(false);
                if (winner == tcs.Task)
                {
                    // A completed source stays completed, so a fresh one is needed. Otherwise
                    // every later WhenAny would return immediately and the loop would spin.
                    tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                }
            }
            return _workAudit.Get(workId) ?? current;
        }
        finally
        {
            // Removing the handler in finally keeps the store from holding on to finished waits,
            // whether they returned, timed out or were canceled.
            _workAudit.Changed -= OnChanged;
        }
    }

    /// <summary>
    /// Blank text fields become null and most are trimmed. CSharpSource is kept untrimmed, because
    /// only blank is mapped to null. Negative timeouts become 0 and a null JobArguments becomes an
    /// empty array. Example: Provider "  " gives null, and TimeoutSeconds -10 gives 0.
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
        JobArguments = body.JobArguments ?? Array.Empty<string>(),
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
    /// Respects an explicitly selected execution mode; otherwise infers the C#, job or device mode from
    /// the fields that were set on <see cref="AssignWorkRequestDto"/>.
    /// </summary>
    internal static string? InferExecutionMode(AssignWorkRequestDto body)
    {
        // Any normalized mode other than "default" is returned as it is, so an explicit choice
        // wins over the fields set below.
        var selected = AgentExecutionModes.Normalize(body.ExecutionMode);
        if (selected != "default")
            return selected;
        // Inference order is C#, then job, then device. Example: a body with both CSharpScript and
        // Job set, and no explicit mode, becomes "csharp".
        if (!string.IsNullOrWhiteSpace(body.CSharpSource) || !string.IsNullOrWhiteSpace(body.CSharpScript))
            return "csharp";
        if (!string.IsNullOrWhiteSpace(body.Job))
            return "job";
        if (!string.IsNullOrWhiteSpace(body.DeviceAction))
            return "device";
        // When nothing can be inferred, the raw mode is returned trimmed, or null when it is
        // blank.
        return string.IsNullOrWhiteSpace(body.ExecutionMode) ? null : body.ExecutionMode.Trim();
    }

    /// <summary>
    /// Builds the group summary from the audit store. An empty group gives AllTerminal false and
    /// UpdatedUtcMs 0, so a wait on it never ends early as "done". Artifacts are prefixed with the
    /// peer's display name, so "out.zip" from "Desk" appears as "Desk: out.zip".
    /// </summary>
    private WorkGroupDto ToGroupDto(string groupId)
    {
        var now = DateTimeOffset.UtcNow;
        var records = _workAudit?.ByGroup(groupId) ?? Array.Empty<WorkAuditRecord>();
        return new WorkGroupDto
        {
            GroupId = groupId,
            Items = records.Select(r => ToWorkAuditDto(r, now)).ToList(),
            AllTerminal = records.Count > 0 && records.All(r => r.IsTerminal),
            AnyFailed = records.Any(r => r.Status is "Failed" or "Canceled"),
            AnyBlockedOrStale = records.Any(r => r.Status is "Blocked" or "Stale"),
            UpdatedUtcMs = records.Count == 0 ? 0 : records.Max(r => r.UpdatedUtcMs),
            Artifacts = records.SelectMany(r => r.Artifacts.Select(a => $"{r.PeerDisplayName}: {a}")).ToList(),
        };
    }

    /// <summary>
    /// Works like WaitForWorkChangeAsync but for a whole group. It returns when every item is
    /// terminal or the newest UpdatedUtcMs in the group passes the baseline. Status changes alone
    /// are not tracked.
    /// </summary>
    private async Task<WorkGroupDto> WaitForGroupChangeAsync(
        string groupId,
        long sinceUpdatedUtcMs,
        TimeSpan timeout,
        CancellationToken ct)
    {
        var current = ToGroupDto(groupId);
        if (_workAudit is null || current.AllTerminal || (sinceUpdatedUtcMs > 0 && current.UpdatedUtcMs > sinceUpdatedUtcMs))
            return current;

        var baseline = sinceUpdatedUtcMs > 0 ? sinceUpdatedUtcMs : current.UpdatedUtcMs;
        // Membership is fixed when the wait starts. Events from items added to the group later
        // don't wake the wait, but the once-per-second rebuild of the group DTO still notices
        // their timestamps.
        var members = new HashSet<string>(current.Items.Select(i => i.WorkId), StringComparer.Ordinal);
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        void OnChanged(string changed)
        {
            if (members.Contains(changed))
                tcs.TrySetResult(true);
        }
        _workAudit.Changed += OnChanged;
        try
        {
            var deadline = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < deadline)
            {
                ct.ThrowIfCancellationRequested();
                // The group DTO is rebuilt on every pass, so a timeout returns the latest summary
                // rather than the starting one.
                var group = ToGroupDto(groupId);
                if (group.AllTerminal || group.UpdatedUtcMs > baseline)
                    return group;
                var remaining = deadline - DateTime.UtcNow;
                if (remaining <= TimeSpan.Zero) break;
                var winner = await Task.WhenAny(tcs.Task, Task.Delay(TimeSpan.FromMilliseconds(Math.Min(1000, remaining.TotalMilliseconds)), ct))
                    .ConfigureAwait(false);
                if (winner == tcs.Task)
                {
                    // A fresh source is needed for the same reason as in the single-item wait: a
                    // completed one would make WhenAny return at once forever.
                    tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                }
            }
            return ToGroupDto(groupId);
        }
        finally
        {
            _workAudit.Changed -= OnChanged;
        }
    }

    /// <summary>
    /// A missing, empty or non-numeric value falls back. Example: "timeout=abc" gives 60, and so
    /// does a bare "timeout".
    /// </summary>
    private static int QueryInt(string query, string name, int fallback) =>
        int.TryParse(QueryValue(query, name), out var value) ? value : fallback;

    private static long QueryLong(string query, string name, long fallback) =>
        long.TryParse(QueryValue(query, name), out var value) ? value : fallback;

    private static string? QueryValue(string query, string name)
    {
        // Keys match case-insensitively and the first match wins. A key without "=" yields the
        // empty string, and an absent key yields null. Only the value is percent-decoded; the key
        // is compared as sent.
        foreach (var part in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = part.IndexOf('=');
            var key = separator < 0 ? part : part[..separator];
            if (!string.Equals(key, name, StringComparison.OrdinalIgnoreCase)) continue;
            return separator < 0 ? string.Empty : Uri.UnescapeDataString(part[(separator + 1)..]);
        }
        return null;
    }

    /// <summary>
    /// The scheme must be exactly "Bearer " with that capitalization. Surrounding spaces in the
    /// presented token are trimmed before comparison.
    /// </summary>
    private bool IsAuthorized(HttpMini.Request req)
    {
        if (string.IsNullOrEmpty(_token))
            return false;
        if (!req.Headers.TryGetValue("authorization", out var header))
            return false;
        if (!header.StartsWith("Bearer ", StringComparison.Ordinal))
            return false;
        var presented = header["Bearer ".Length..].Trim();
        // FixedTimeEquals compares equal-length inputs in time that does not depend on where the
        // first difference lies. A token of a different length simply fails.
        return System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
            System.Text.Encoding.ASCII.GetBytes(presented),
            System.Text.Encoding.ASCII.GetBytes(_token));
    }

    /// <summary>
    /// A blank target counts as local. A fan-out item with no peer therefore runs on this device.
    /// Names match case-insensitively against "local", this device's id and its display name.
    /// </summary>
    private bool IsLocalTarget(string? idOrName)
    {
        if (string.IsNullOrWhiteSpace(idOrName))
            return true;
        var target = idOrName.Trim();
        if (string.Equals(target, "local", StringComparison.OrdinalIgnoreCase))
            return true;

        var local = _localIdentity();
        return string.Equals(target, local.DeviceId, StringComparison.OrdinalIgnoreCase)
            || (!string.IsNullOrWhiteSpace(local.DisplayName)
                && string.Equals(target, local.DisplayName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// An id match, case-insensitive, wins over a name match. A display name resolves only when
    /// exactly one paired peer carries it, so two peers named "Desk" make "Desk" unresolvable.
    /// </summary>
    private string? ResolvePeerId(string? idOrName)
    {
        if (string.IsNullOrWhiteSpace(idOrName))
            return null;
        var peers = _peers.All();
        var byId = peers.FirstOrDefault(p => string.Equals(p.DeviceId, idOrName, StringComparison.OrdinalIgnoreCase));
        if (byId is not null)
            return byId.DeviceId;
        var byName = peers.Where(p => string.Equals(p.DisplayName, idOrName, StringComparison.OrdinalIgnoreCase)).ToList();
        return byName.Count == 1 ? byName[0].DeviceId : null;
    }

    /// <summary>
    /// Ambiguity gives 400 because the request can be fixed by using the device id. A name that
    /// matches nothing gives 404.
    /// </summary>
    private (int Status, string Body) UnresolvedPeer(string? idOrName) => (
        IsAmbiguousPeerName(idOrName) ? 400 : 404,
        Serialize(new ErrorDto(UnresolvedPeerMessage(idOrName))));

    private string UnresolvedPeerMessage(string? idOrName) =>
        IsAmbiguousPeerName(idOrName)
            ? $"several paired devices are named '{idOrName}'; use the device id"
            : $"no paired device matching '{idOrName}'";

    /// <summary>
    /// The peer list is read again here, separately from ResolvePeerId, just to choose the status
    /// and message.
    /// </summary>
    private bool IsAmbiguousPeerName(string? idOrName) =>
        !string.IsNullOrWhiteSpace(idOrName) && _peers.All().Count(p => string.Equals(p.DisplayName, idOrName, StringComparison.OrdinalIgnoreCase)) > 1;

    private static PeerDto ToPeerDto(PairedPeer p) => new PeerDto
    {
        DeviceId = p.DeviceId,
        DisplayName = p.DisplayName,
        Platform = p.Platform,
        Online = p.LastKnownHost is not null && DateTimeOffset.UtcNow - p.LastSeenUtc < TimeSpan.FromMinutes(2),
        TrustedForFileServe = p.TrustedForFileServe,
        LastHost = p.LastKnownHost,
        DataPort = p.LastKnownDataPort,
    };

    private ActivityDto ToActivityDto()
    {
        // One timestamp is shared by every DTO in this snapshot, so all of its ages are measured
        // from the same instant.
        var now = DateTimeOffset.UtcNow;
        var transferDtos = CurrentTransferDtos(now);
        var workDtos = (_workAudit?.Active() ?? Array.Empty<WorkAuditRecord>()).Select(r => ToWorkAuditDto(r, now)).ToList();
        return new ActivityDto
        {
            GeneratedUtcMs = now.ToUnixTimeMilliseconds(),
            InboxCount = _messaging.InboxCount,
            AgentBridgeActive = _messaging.HasInboundHandler,
            ControlPort = Port,
            Peers = _peers.All().Select(ToPeerDto).ToList(),
            Transfers = transferDtos,
            ActiveWork = workDtos,
            DiagnosticNotes = BuildDiagnosticNotes(workDtos, transferDtos, _messaging.HandlerDiagnosticLines),
        };
    }

    private DiagnosticsDto ToDiagnosticsDto()
    {
        var now = DateTimeOffset.UtcNow;
        var local = _localIdentity();
        var transferDtos = CurrentTransferDtos(now);
        var workDtos = (_workAudit?.Active() ?? Array.Empty<WorkAuditRecord>()).Select(r => ToWorkAuditDto(r, now)).ToList();
        // The handler lines are read once, so the diagnostics list and the notes built from it
        // always agree.
        var handlerDiagnostics = _messaging.HandlerDiagnosticLines;
        return new DiagnosticsDto
        {
            GeneratedUtcMs = now.ToUnixTimeMilliseconds(),
            DeviceId = local.DeviceId,
            DisplayName = local.DisplayName,
            Platform = local.Platform,
            DataDirectory = _dataDirectory,
            InboxCount = _messaging.InboxCount,
            AgentBridgeActive = _messaging.HasInboundHandler,
            ControlPort = Port,
            Peers = _peers.All().Select(ToPeerDto).ToList(),
            Transfers = transferDtos,
            ActiveWork = workDtos,
            HandlerDiagnostics = handlerDiagnostics,
            AgentBridge = _agentBridgeDiagnostics?.Invoke(),
            DiagnosticNotes = BuildDiagnosticNotes(workDtos, transferDtos, handlerDiagnostics),
        };
    }

    private IReadOnlyList<TransferDto> CurrentTransferDtos() => CurrentTransferDtos(DateTimeOffset.UtcNow);

    /// <summary>
    /// Sweep runs before every listing, so activity, diagnostics and the transfer list all see the
    /// same transfer set.
    /// </summary>
    private IReadOnlyList<TransferDto> CurrentTransferDtos(DateTimeOffset now)
    {
        _transfer.Sweep();
        return _transfer.GetTransfers().Select(p => ToTransferDto(p, now)).ToList();
    }

    private static WorkAuditDto ToWorkAuditDto(WorkAuditRecord r) => ToWorkAuditDto(r, DateTimeOffset.UtcNow);

    private static WorkAuditDto ToWorkAuditDto(WorkAuditRecord r, DateTimeOffset now)
    {
        var created = DateTimeOffset.FromUnixTimeMilliseconds(r.CreatedUtcMs);
        var updated = DateTimeOffset.FromUnixTimeMilliseconds(r.UpdatedUtcMs);
        // RunSeconds runs from start to completion, or from start to now while the item is
        // unfinished. It is null if the item never started. Example: started 5 minutes ago and
        // still running gives 300, which triggers the long-running note.
        double? run = r.StartedUtcMs is { } started
            ? ((r.CompletedUtcMs is { } completed ? DateTimeOffset.FromUnixTimeMilliseconds(completed) : now) - DateTimeOffset.FromUnixTimeMilliseconds(started)).TotalSeconds
            : (double?)null;
        return new WorkAuditDto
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
            RunSeconds = run is null ? null : Math.Max(0, run.Value),
            DiagnosticNotes = BuildWorkDiagnosticNotes(r, now, run),
            RequestJson = r.RequestJson,
            LastReplyText = r.LastReplyText,
            LastError = r.LastError,
            IsTerminal = r.IsTerminal,
            IsActive = WorkAuditStatuses.IsActive(r.Status),
            ProgressPercent = r.ProgressPercent,
            LastNote = r.LastNote,
            Artifacts = r.Artifacts,
            LeaseExpiresUtcMs = r.LeaseExpiresUtcMs,
            LeaseRemainingSeconds = r.LeaseExpiresUtcMs is { } lease
                ? (DateTimeOffset.FromUnixTimeMilliseconds(lease) - now).TotalSeconds
                : null,
            ContinueWithLocalAgent = r.ContinueWithLocalAgent,
            ResumeAfterRestart = r.ResumeAfterRestart,
            ReturnArtifactsToRequester = r.ReturnArtifactsToRequester,
        };
    }

    /// <summary>
    /// Copies the listing as is, including Ok and Reason, so clients see a refusal from the peer in
    /// the body rather than as an HTTP error.
    /// </summary>
    private static DirListingDto ToDirListingDto(DirListResponseBody b) => new DirListingDto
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
            SwarmPath = e.SwarmPath,
        }).ToList(),
    };

    private static TransferDto ToTransferDto(FileTransferProgress p) => ToTransferDto(p, DateTimeOffset.UtcNow);

    private static TransferDto ToTransferDto(FileTransferProgress p, DateTimeOffset now) => new TransferDto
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
        RemoteDestinationFileName = p.RemoteDestinationFileName,
    };

    /// <summary>
    /// Returns zero or more notes, in a fixed order, from status, mode and elapsed time. Example: a
    /// Running item with RunSeconds 300 or more gets the long-run note. An Assigned item untouched
    /// for 60 seconds gets the no-reply note. A recorded LastError is always added last.
    /// </summary>
    internal static IReadOnlyList<string> BuildWorkDiagnosticNotes(WorkAuditRecord r, DateTimeOffset now, double? runSeconds)
    {
        var notes = new List<string>();
        var updated = DateTimeOffset.FromUnixTimeMilliseconds(r.UpdatedUtcMs);
        var updatedAge = Math.Max(0, (now - updated).TotalSeconds);

        // With a null runSeconds the lifted comparison is false, so an item that never started
        // gets no long-run note.
        if (string.Equals(r.Status, "Running", StringComparison.OrdinalIgnoreCase) && runSeconds >= 300)
        {
            notes.Add($"Running for {runSeconds.Value:F0}s. Persistent/headless agent turns are bounded by the local bridge timeout; for long builds, start a detached script and poll its log.");
        }

        if (r.ResumeAfterRestart && string.Equals(r.Status, "Launched", StringComparison.OrdinalIgnoreCase))
        {
            // Before 30 seconds without an update, a launched restart continuation is reported as
            // pending. After that it is reported as probably not triggered.
            notes.Add(updatedAge < 30
                ? "The restart continuation is registered and awaiting its first checkpoint update."
                : $"The restart continuation has remained launched for {updatedAge:F0}s. If the app never stopped, the OS continuation likely did not trigger or failed before updating its checkpoint; inspect the job log and platform task scheduler.");
        }

        // The visible-session wait note applies only without restart resumption. A restart-safe
        // launch gets the continuation note above instead.
        if (!r.ResumeAfterRestart
            && string.Equals(r.ExecutionMode, "visible", StringComparison.OrdinalIgnoreCase)
            && string.Equals(r.Status, "Launched", StringComparison.OrdinalIgnoreCase))
        {
            notes.Add(updatedAge < 30
                ? "The visible agent session opened and is waiting for its first progress or completion update."
                : $"The visible agent session opened {updatedAge:F0}s ago without a progress or completion update. Check the peer's Codex window for a command approval, browser sign-in, or prompt waiting in the composer; finish it there before retrying this work.");
        }

        if (string.Equals(r.ExecutionMode, "visible", StringComparison.OrdinalIgnoreCase)
            && string.Equals(r.Status, "Blocked", StringComparison.OrdinalIgnoreCase))
        {
            notes.Add("The visible agent session needs attention. Open Codex on the executing computer, click Send if the prompt is still in the composer, and resolve sign-in or command approval requests there.");
        }

        if (string.Equals(r.Status, "Assigned", StringComparison.OrdinalIgnoreCase) && updatedAge >= 60)
        {
            notes.Add($"Assigned for {updatedAge:F0}s with no reply recorded. Verify the peer is reachable, its agent bridge is enabled, and the request was accepted by the remote handler.");
        }

        // Queued and Received both mean not yet running. Restart-safe items also get a second note
        // about resuming after recovery.
        if (string.Equals(r.Status, "Queued", StringComparison.OrdinalIgnoreCase)
            || string.Equals(r.Status, "Received", StringComparison.OrdinalIgnoreCase))
        {
            notes.Add("Work is not running yet. If the agent bridge is disabled on this device, the request will sit in the inbox until an agent polls it.");
            if (r.ResumeAfterRestart)
            {
                notes.Add("The app recovered this restart-safe work, but its handler has not resumed it yet. Verify that the agent bridge is enabled and inspect the restart checkpoint if it stays queued.");
            }
        }

        if (!string.IsNullOrWhiteSpace(r.LastError))
            notes.Add("Last error: " + r.LastError);

        return notes;
    }

    private static IReadOnlyList<string> BuildTransferDiagnosticNotes(FileTransferProgress p, DateTimeOffset now)
    {
        var notes = new List<string>();
        var updatedAge = Math.Max(0, (now - p.UpdatedUtc).TotalSeconds);

        // The else-if gives each transfer at most one idle note. The stall note wins once the
        // stall timeout is reached, and otherwise 60 seconds without progress gets the milder
        // note.
        if (!p.IsTerminal && updatedAge >= FileTransferProtocol.StallTimeout.TotalSeconds)
        {
            notes.Add($"No transfer progress for {updatedAge:F0}s; this transfer is stale and may be canceled/retried.");
        }
        else if (!p.IsTerminal && updatedAge >= 60)
        {
            notes.Add($"No transfer progress for {updatedAge:F0}s. It may be waiting on peer approval, disk IO, or a retry.");
        }

        // A finished outgoing transfer with no known destination path gets a hint on how to find
        // where the file landed.
        if (p.Direction == FileTransferDirection.Outgoing && p.IsTerminal && string.IsNullOrWhiteSpace(p.DestinationPath))
        {
            notes.Add("Outgoing transfers do not always know the peer destination path. For release handoffs, ask the peer to list its Agent Handoff or Downloads/CyriNix folder.");
        }

        return notes;
    }

    /// <summary>
    /// Builds summary notes for the activity and diagnostics views, at most one per condition,
    /// however many items match. The thresholds repeat the per-item ones: 300 seconds of running,
    /// 60 seconds assigned, and the transfer stall timeout.
    /// </summary>
    private static IReadOnlyList<string> BuildDiagnosticNotes(
        IReadOnlyList<WorkAuditDto> work,
        IReadOnlyList<TransferDto> transfers,
        IReadOnlyList<string> handlerDiagnostics)
    {
        var notes = new List<string>();
        if (work.Any(w => string.Equals(w.Status, "Running", StringComparison.OrdinalIgnoreCase) && w.RunSeconds >= 300))
            notes.Add("One or more work items have been running longer than the local agent timeout. Prefer detached scripts plus log polling for release builds.");
        if (work.Any(w => string.Equals(w.Status, "Assigned", StringComparison.OrdinalIgnoreCase) && w.UpdatedAgeSeconds >= 60))
            notes.Add("One or more outbound assignments have not received a reply. Check remote agent-bridge status and peer reachability.");
        if (transfers.Any(t => !t.IsTerminal && t.UpdatedAgeSeconds >= FileTransferProtocol.StallTimeout.TotalSeconds))
            notes.Add("One or more transfers are stale. Cancel and retry if the peer has already completed a duplicate transfer.");
        // This matches any handler diagnostic line containing "disabled", case-insensitively.
        if (handlerDiagnostics.Any(line => line.Contains("disabled", StringComparison.OrdinalIgnoreCase)))
            notes.Add("The local agent bridge is disabled, so inbound agent requests queue instead of auto-running.");
        return notes;
    }

    private static InboundMessageDto ToInboundMessageDto(InboundAgentMessage m) => new InboundMessageDto
    {
        PeerDeviceId = m.PeerDeviceId,
        PeerDisplayName = m.PeerDisplayName,
        MessageId = m.MessageId,
        ConversationId = m.ConversationId,
        CorrelationId = m.CorrelationId,
        IsReply = m.IsReply,
        Kind = m.Kind,
        Text = m.Text,
        ReceivedUtcMs = m.ReceivedUtc.ToUnixTimeMilliseconds(),
    };

    /// <summary>
    /// The web defaults give camelCase property names and case-insensitive matching when reading
    /// request bodies.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private static string Serialize(object value) => JsonSerializer.Serialize(value, Json);

    /// <summary>
    /// A JsonException becomes null, so malformed bodies follow each route's 400 or defaulting path
    /// instead of the generic 500.
    /// </summary>
    private static T? Deserialize<T>(string json)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(json, Json);
        }
        catch (JsonException)
        {
            return default;
        }
    }

    /// <summary>
    /// The business receiver is disposed first. Cancellation comes before stopping the listener, so
    /// the accept loop exits on cancellation rather than treating a stopped listener as an accept
    /// failure. Errors during shutdown are swallowed, and the token file is deleted last, after the
    /// loop has ended.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_businessReceiver is not null)
            await _businessReceiver.DisposeAsync().ConfigureAwait(false);
        try { _cts?.Cancel(); } catch { }
        try { _listener?.Stop(); } catch { }
        if (_acceptLoop is not null)
        {
            try { await _acceptLoop.ConfigureAwait(false); } catch { }
        }
        _cts?.Dispose();
        LocalControlToken.Delete(_dataDirectory);
    }
}
