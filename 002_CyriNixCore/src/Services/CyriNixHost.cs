/*
 * Builds and owns every service of this device. It opens the database stores in the data
 * directory, makes the saved settings agree with what this build permits, and connects each
 * service to one shared LAN client and to the local identity. Envelopes arriving on the data port
 * go through a fixed chain of handlers, heartbeats first and clipboard sync last, and the first
 * non-null reply is returned. Peer presence combines two sources: unsigned discovery beacons,
 * which may only move a stored route, and signed heartbeats, which also stamp the last-seen time;
 * a reachability tracker decides which peers background passes probe. StartAsync must follow
 * construction to start the listeners, discovery, the optional control server and four timers, and
 * DisposeAsync stops them and closes the stores last.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using CyriNix.Core.Abstractions;
using CyriNix.Core.Control;
using CyriNix.Core.Clipboard;
using CyriNix.Core.Discovery;
using CyriNix.Core.FileTransfer;
using CyriNix.Core.Maintenance;
using CyriNix.Core.Messaging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;
using CyriNix.Core.Storage;
using CyriNix.Core.RemoteControl;
using CyriNix.Core.Sync;
using SwarmCore.Diagnostics.Support;
using SwarmCore.LlmRouting;
using SwarmCore.Secrets;

namespace CyriNix.Core.Services;

/// <summary>
/// Top-level coordinator that wires together the clipboard monitor,
/// the file/text synchronisation path and the agent messaging path.
/// Keeps platform UI code free of direct network responsibilities.
/// </summary>
public sealed class CyriNixHost : IAsyncDisposable
{
    /// <summary>
    /// Scope name given to the Windows key store built by DefaultCredentialKeyStore; it is public,
    /// so other code can build a store with the same scope.
    /// </summary>
    public const string CredentialKeyScope = "CyriNix.AgentProviders";

    // Tunables for peer-presence reliability:
    // refresh predictably, keep authenticated TCP routes fresh, and require consecutive
    // misses before changing a paired peer's online state.
    private static readonly TimeSpan PeerPresenceTouchInterval = TimeSpan.FromSeconds(45);
    /// <summary>
    /// RefreshActivePeerPresenceAsync only probes peers last seen at least this long ago. Example:
    /// a peer stamped 60 s ago is skipped, while one stamped 80 s ago is probed if the reachability
    /// tracker also allows it. Because it is longer than the 45 s timer period, a peer answering
    /// every pass is not probed on every tick.
    /// </summary>
    private static readonly TimeSpan PeerKeepaliveThreshold = TimeSpan.FromSeconds(75);
    /// <summary>
    /// OnPeerDiscovered starts at most one discovery-triggered probe per peer in this window,
    /// unless the peer's route changed, which always probes.
    /// </summary>
    private static readonly TimeSpan DiscoveryPokeCooldown = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Timeout passed with each heartbeat that ProbePeerRouteAsync sends. Refresh passes run all
    /// probes at once through Task.WhenAll, so one pass waits roughly one timeout, not one per
    /// peer.
    /// </summary>
    private static readonly TimeSpan PeerReachabilityProbeTimeout = TimeSpan.FromSeconds(2);
    /// <summary>
    /// Handed to the local agent handler as its execution limit.
    /// </summary>
    private static readonly TimeSpan AgentBridgeExecutionTimeout = TimeSpan.FromMinutes(30);

    private readonly ILoggerFactory _loggerFactory;
    /// <summary>Where WakePeerAsync sends its packets (CyriNixHostOptions.WakeOnLanTarget).</summary>
    private readonly System.Net.IPEndPoint? _wakeOnLanTarget;
    private readonly LanClient _lanClient;
    /// <summary>
    /// Fixed for the life of the host. The constructor and later setting changes never let the
    /// saved agent-bridge setting outrank it.
    /// </summary>
    private readonly bool _allowAgentExecution;
    /// <summary>
    /// Fixed for the life of the host, like the flag above, but for the MCP control bridge and its
    /// discovery token.
    /// </summary>
    private readonly bool _allowMcpBridge;
    /// <summary>
    /// Built only when agent execution is allowed, so it stays null otherwise;
    /// ApplyAgentBridgeSetting installs it or null as the inbound handler.
    /// </summary>
    private readonly ProviderRoutingAgentHandler? _localAgentHandler;
    /// <summary>
    /// The agent message store given to Messaging. It is owned here and disposed last among the
    /// agent parts, with its errors ignored.
    /// </summary>
    private readonly AgentMessageStore? _agentLane;
    /// <summary>
    /// Guards reads and swaps of ControlServer. Only creation and detachment happen under it;
    /// starting and disposal run after the lock is released.
    /// </summary>
    private readonly object _controlLock = new();
    /// <summary>
    /// Device id mapped to the Environment.TickCount64 milliseconds of the last discovery-triggered
    /// probe. NotifySystemWoke clears it so peers can be probed again right after wake.
    /// </summary>
    private readonly ConcurrentDictionary<string, long> _lastDiscoveryPokeTick = new(StringComparer.Ordinal);
    /// <summary>
    /// Each timer is null until its Start method creates it. The null check in those methods keeps
    /// a second StartAsync from adding a second timer.
    /// </summary>
    private System.Threading.Timer? _fileTransferSweepTimer;
    private System.Threading.Timer? _peerPresenceRefreshTimer;
    private System.Threading.Timer? _subscriptionSweepTimer;
    private System.Threading.Timer? _peerHealthTimer;
    /// <summary>
    /// 0 or 1, set with Interlocked.Exchange: 1 while a capability refresh runs, so a timer tick
    /// that lands during a slow refresh is skipped rather than stacked.
    /// </summary>
    private int _peerHealthRefreshing;
    /// <summary>
    /// Shared by the presence timer and NotifySystemWoke, so only one of them runs a refresh at a
    /// time. The public RefreshPeerPresenceAsync does not take this flag.
    /// </summary>
    private int _peerPresenceRefreshInFlight;
    /// <summary>
    /// Set to 1 by the first presence timer pass and never reset, so only that first pass does the
    /// full broadcast-and-probe refresh.
    /// </summary>
    private int _initialPresenceProbeDone;

    /// <summary>
    /// Both properties report the build-time permissions, not the user's current settings.
    /// </summary>
    public bool AllowsAgentExecution => _allowAgentExecution;
    public bool AllowsMcpBridge => _allowMcpBridge;

    /// <summary>
    /// Without an approver, FileTransfer receives a DenyAllFileTransferApprover.
    /// </summary>
    public CyriNixHost(
        CyriNixHostOptions options,
        IClipboardMonitor monitor,
        ILoggerFactory loggerFactory)
        : this(options, monitor, loggerFactory, approver: null)
    {
    }

    /// <summary>
    /// The OS credential store behind the default protected agent-provider keys:
    /// machine-scope Windows DPAPI on Windows, no key store elsewhere.
    /// </summary>
    private static IOsKeyStore DefaultCredentialKeyStore(ILoggerFactory loggerFactory)
        => OperatingSystem.IsWindows()
            ? new WindowsDpapiKeyStore(
                loggerFactory.CreateLogger<WindowsDpapiKeyStore>(),
                CredentialKeyScope,
                null,
                DataProtectionScope.LocalMachine)
            : new NoOpKeyStore();

    /// <summary>
    /// Construction order matters. The data directory must exist before any store opens, Peers must
    /// exist before the device id and Settings, and Settings must be fully reconciled before the
    /// services that read it. Several lambdas here read DataListener, LocalDisplayName or Settings
    /// when they are called, not when they are created; DataListener is assigned near the end, so
    /// those lambdas give correct values only once construction has finished.
    /// </summary>
    public CyriNixHost(
        CyriNixHostOptions options,
        IClipboardMonitor monitor,
        ILoggerFactory loggerFactory,
        IFileTransferApprover? approver)
    {
        _loggerFactory = loggerFactory;
        _allowAgentExecution = options.AllowAgentExecution;
        _allowMcpBridge = options.AllowMcpBridge;
        _wakeOnLanTarget = options.WakeOnLanTarget;
        // Migration runs only for the default data directory; a custom directory from the options
        // is used as it is.
        if (IsDefaultDataDirectory(options.DataDirectory))
        {
            // Bring data forward from the historical data directory the first time the
            // canonical store is used.
            CyriNixPaths.MigrateLegacyDataIfNeeded();
        }
        // Does nothing if the directory already exists. It must run before the stores below open
        // files inside it.
        Directory.CreateDirectory(options.DataDirectory);
        DataDirectory = options.DataDirectory;
        History = new ClipHistoryStore(Path.Combine(options.DataDirectory, "clip-history.db"));
        Peers = new PairedPeerStore(Path.Combine(options.DataDirectory, "peers.db"));
        // Created once and stored in the peers database, so the id stays the same across restarts
        // while that file survives.
        LocalDeviceId = Peers.GetOrCreateLocalDeviceId();
        LocalDisplayName = Peers.GetOrCreateLocalDisplayName(options.DefaultDisplayName);
        LocalPlatform = options.Platform;
        FileDropFolder = options.FileDropFolder;
        Directory.CreateDirectory(FileDropFolder);

        // Settings are saved through the peers store. Credentials are protected with the key store
        // from the options or, failing that, the platform default chosen by
        // DefaultCredentialKeyStore.
        Settings = new AppSettings(Peers, options.DefaultSharedFolder, new EnvelopeSecretProtector(
            options.CredentialKeyStore ?? DefaultCredentialKeyStore(loggerFactory),
            loggerFactory.CreateLogger<EnvelopeSecretProtector>()));
        // Runs on every start, so credentials saved before protection existed are handled as well.
        Settings.ProtectStoredCredentials();
        // One-time step: the default provider is set to "auto" once and then marked done, so a
        // later user choice is not overwritten on the next launch.
        if (!Settings.AutomaticProviderDefaultMigrated)
        {
            Settings.DefaultAgentProviderId = "auto";
            Settings.MarkAutomaticProviderDefaultMigrated();
        }
        // Turns the agent bridge on by default only if three things hold: the build allows it, the
        // options ask for it, and no preference has been stored.
        if (_allowAgentExecution && options.EnableAgentBridgeByDefault && !Settings.HasAgentBridgePreference)
        {
            Settings.AgentBridgeEnabled = true;
        }
        if (_allowMcpBridge && options.EnableMcpBridgeByDefault && !Settings.HasMcpBridgePreference)
        {
            // Keep an explicit user choice, but turn the bridge on by default for fresh or
            // legacy settings.
            Settings.McpBridgeEnabled = true;
        }
        // These downgrades run after the defaulting steps, so the build permission always wins.
        // Example: settings saved with both bridges on, loaded by a build that allows neither, end
        // up with both off before any service reads them.
        if (!_allowAgentExecution && Settings.AgentBridgeEnabled)
        {
            Settings.AgentBridgeEnabled = false;
        }
        if (!_allowMcpBridge && Settings.McpBridgeEnabled)
        {
            Settings.McpBridgeEnabled = false;
        }
        // Placed after the two downgrades, so the token is also deleted when the MCP bridge was
        // switched off just above.
        if (!Settings.McpBridgeEnabled)
        {
            // AI tools discover the running app from this token, so it must not
            // survive while the bridge is disabled or unsupported.
            LocalControlToken.Delete(DataDirectory);
        }
        // Sets the initial limit; the Settings.Changed handler below keeps it current afterwards.
        History.MaxItems = Settings.MaxHistoryItems;

        // One LanClient is shared by all services and by the probes in this class.
        _lanClient = new LanClient(_loggerFactory.CreateLogger<LanClient>());
        Reachability = new PeerReachabilityTracker(
            _loggerFactory.CreateLogger<PeerReachabilityTracker>());
        Assembler = new ChunkAssembler(_loggerFactory.CreateLogger<ChunkAssembler>());
        // The sender-info lambda reads DataListener.ActualPort each time it is called, so
        // clipboard envelopes advertise the port actually bound.
        Sync = new ClipSyncService(
            monitor,
            History,
            Peers,
            _lanClient,
            _loggerFactory.CreateLogger<ClipSyncService>(),
            localIdentity: () => (LocalDeviceId, LocalDisplayName, LocalPlatform, DataListener.ActualPort),
            assembler: Assembler,
            reachability: Reachability)
        {
            FileDropFolder = FileDropFolder,
            AutoApplyRemoteToOsClipboard = Settings.AutoApplyRemoteToOsClipboard,
        };
        // Runs on every settings change, whichever setting changed. Trimming right away means that
        // lowering the limit, for example from 500 to 100, drops the excess unpinned history at
        // once instead of waiting for new items. The handler is never removed; it lives as long as
        // Settings.
        Settings.Changed += () =>
        {
            History.MaxItems = Settings.MaxHistoryItems;
            History.TrimToCurrentMax();
            Sync.AutoApplyRemoteToOsClipboard = Settings.AutoApplyRemoteToOsClipboard;
        };
        // Reads Settings.SharedFolders through a delegate, so edits to the folder list take effect
        // without rebuilding the policy.
        SharedFolders = new SharedFolderPolicy(() => Settings.SharedFolders);
        WorkAudit = new WorkAuditStore(Path.Combine(options.DataDirectory, "work-audit.db"));
        // Every folder is passed as a delegate and read again on each use. The approver falls back
        // to deny-all, so without one no inbound request that needs approval is granted.
        FileTransfer = new FileTransferService(
            Peers,
            _lanClient,
            _loggerFactory,
            SharedFolders,
            approver ?? new DenyAllFileTransferApprover(),
            () => (LocalDeviceId, LocalDisplayName),
            () => FileDropFolder,
            () => Settings.AgentHandoffFolder,
            () => Settings.SyncFolder)
        {
            LocalPlatform = LocalPlatform,
        };
        SyncLists = new SyncListService(Settings, FileTransfer, _loggerFactory.CreateLogger<SyncListService>());

        // Folder sync between paired peers, with its own persistent store.
        SyncedRoots = new SyncedRootService(
            new SyncedRootStore(Path.Combine(options.DataDirectory, "synced-roots.db")),
            Peers,
            _lanClient,
            FileTransfer,
            _loggerFactory.CreateLogger<SyncedRootService>(),
            () => (LocalDeviceId, LocalDisplayName),
            options.SyncedRootFolder);

        // Runs only at construction, so folders added later are not created here.
        foreach (var folder in Settings.SharedFolders)
        {
            // Best effort; a missing folder is reported when a peer tries to use it.
            try { System.IO.Directory.CreateDirectory(folder); } catch { }
        }

        // The same store instance is kept in _agentLane so DisposeAsync can close it.
        _agentLane = new AgentMessageStore(Path.Combine(options.DataDirectory, "agent-lane.db"));
        Messaging = new AgentMessagingService(
            Peers,
            _lanClient,
            _loggerFactory.CreateLogger<AgentMessagingService>(),
            () => (LocalDeviceId, LocalDisplayName),
            WorkAudit,
            _agentLane);
        // The repositoryTargets delegate reads RepositoryUpdateTargets from settings on each call.
        Jobs = new JobCatalog(
            Path.Combine(options.DataDirectory, "jobs.json"),
            _loggerFactory.CreateLogger<JobCatalog>(),
            repositoryTargets: () => Settings.RepositoryUpdateTargets);
        // The requester check is an exact ordinal comparison with this device's id.
        CSharpScripts = new CSharpScriptLibrary(
            Path.Combine(options.DataDirectory, "csharp-scripts"),
            _loggerFactory.CreateLogger<CSharpScriptLibrary>(),
            beginningVersion: () => Settings.RepositoryUpdateTargets,
            isLocalDevice: requester => string.Equals(requester, LocalDeviceId, StringComparison.Ordinal));
        Subscriptions = new AgentSubscriptionService(Settings, _loggerFactory);
        AgentProviders = new LocalAgentProviderManager(
            Settings,
            _loggerFactory.CreateLogger<LocalAgentProviderManager>(),
            subscriptions: Subscriptions);
        AgentHealth = new AgentProviderHealth();

        // Calling this public, settable delegate gives null whenever MCP is not allowed. The agent
        // handler reaches it through the property each time, so a replacement assigned later is
        // used.
        AgentMcpServerProvider = () =>
        {
            if (!_allowMcpBridge)
            {
                return null;
            }

            return AgentMcpServer.ForBundledHelper(DataDirectory);
        };

        // Started here, so maintenance uptime counts from construction, not from StartAsync.
        var hostStarted = Stopwatch.StartNew();
        // The context delegate runs on each query, so ActiveWork always reflects the inbound work
        // in flight at that moment.
        Maintenance = new DeviceMaintenanceService(
                options.DevicePlatform,
                () => new DeviceMaintenanceContext(
                    Headless: options.Headless,
                    ActiveWork: WorkAudit.HasInboundInFlight(),
                    DataDirectory: options.DataDirectory,
                    Uptime: hostStarted.Elapsed),
                _loggerFactory.CreateLogger<DeviceMaintenanceService>(),
                optionalProbes: new[]
                {
                    new AgentProviderReadinessProbe(Settings, Subscriptions, AgentHealth),
                });
        // bridgeEnabled requires both the setting and the build permission. The three job
        // delegates return empty arrays when execution is not allowed, so peers see no jobs from
        // such a build.
        AgentCapabilities = new AgentCapabilityService(
            Peers,
            _lanClient,
            AgentProviders,
            localIdentity: () => (LocalDeviceId, LocalDisplayName, LocalPlatform),
            agentBridgeEnabled: () => Settings.AgentBridgeEnabled && _allowAgentExecution,
            defaultProviderId: () => Settings.DefaultAgentProviderId,
            defaultExecutionMode: () => Settings.DefaultAgentExecutionMode,
            loggerFactory.CreateLogger<AgentCapabilityService>(),
            jobs: () => _allowAgentExecution
                ? Jobs.Describe()
                : Array.Empty<JobCapabilityDescriptor>(),
            csharp: DescribeCSharpLane,
            localJobs: () => _allowAgentExecution
                ? Jobs.Describe(includeLocalOnly: true)
                : Array.Empty<JobCapabilityDescriptor>(),
            maintenance: Maintenance,
            jobsForPeer: peerDeviceId => _allowAgentExecution
                ? Jobs.Describe(forPeerDeviceId: peerDeviceId)
                : Array.Empty<JobCapabilityDescriptor>());
        // Lets a paired peer change this device's name and bridge settings through callbacks into
        // this host.
        PeerSettings = new PeerSettingsService(
            Peers,
            _lanClient,
            Settings,
            loggerFactory.CreateLogger<PeerSettingsService>(),
            () => (LocalDeviceId, LocalDisplayName),
            setDisplayName: name => SetDisplayName(name),
            applyAgentBridge: ApplyAgentBridgeSetting,
            setMcpBridgeEnabledAsync: async enabled =>
            {
                // On a build without MCP, a remote request can only force the stored setting off;
                // it can never start the server.
                if (!_allowMcpBridge)
                {
                    if (Settings.McpBridgeEnabled)
                    {
                        Settings.McpBridgeEnabled = false;
                    }
                    return;
                }

                // Start and stop each update McpBridgeEnabled themselves, so this callback does
                // not write the setting.
                if (enabled)
                {
                    await StartControlServerAsync(default).ConfigureAwait(false);
                }
                else
                {
                    await StopControlServerAsync().ConfigureAwait(false);
                }
            });
        RepositoryUpdates = new RepositoryUpdateService(
            Peers,
            _lanClient,
            Settings,
            loggerFactory.CreateLogger<RepositoryUpdateService>(),
            () => (LocalDeviceId, LocalDisplayName));
        // Screen captures are stored under a subfolder of the data directory.
        RemoteControl = new RemoteControlService(
            Peers,
            _lanClient,
            loggerFactory.CreateLogger<RemoteControlService>(),
            () => (LocalDeviceId, LocalDisplayName),
            options.DesktopAutomationFactory,
            Path.Combine(options.DataDirectory, "remote-control-captures"));
        // Without this permission no handler exists and no continuation dispatcher is set, so
        // AssignLocalWork is never reached from Messaging.
        if (_allowAgentExecution)
        {
            _localAgentHandler = new ProviderRoutingAgentHandler(
                Settings,
                AgentProviders,
                AgentBridgeExecutionTimeout,
                _loggerFactory,
                Jobs,
                () => Settings.AgentHandoffFolder,
                CSharpScripts,
                isPeerTrusted: IsPeerTrustedForCSharpWrites,
                artifactReturner: new FileTransferWorkArtifactReturner(FileTransfer),
                isLocalExecution: peerId => string.Equals(peerId, LocalDeviceId, StringComparison.Ordinal),
                maintenance: Maintenance,
                subscriptions: Subscriptions,
                health: AgentHealth,
                mcpServer: () => AgentMcpServerProvider());
            // Follow-up work that Messaging dispatches runs through AssignLocalWork, which repeats
            // the permission check.
            Messaging.ContinuationDispatcher = AssignLocalWork;
        }
        // Must come after the handler is built; called earlier, it would always install null.
        ApplyAgentBridgeSetting();
        Pairing = new PairingService(
            Peers,
            _lanClient,
            _loggerFactory.CreateLogger<PairingService>(),
            senderInfo: () => (LocalDeviceId, LocalDisplayName, LocalPlatform, DataListener.ActualPort));
        // After a successful pairing, ask the new peer about its own paired peers.
        GroupPairing = new GroupPairingService(
            Peers,
            _lanClient,
            _loggerFactory.CreateLogger<GroupPairingService>(),
            () => (LocalDeviceId, LocalDisplayName));
        // Expansion runs on the thread pool so the pairing reply is not held up. Failures are
        // logged as warnings and never reach the pairing path.
        Pairing.PeerPaired += peer =>
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                try { await GroupPairing.ExpandAfterPairAsync(peer).ConfigureAwait(false); }
                catch (Exception ex)
                {
                    _loggerFactory.CreateLogger<GroupPairingService>().LogWarning(
                        ex,
                        "Trusted group expansion after pairing with {Peer} failed.",
                        peer.DisplayName);
                }
            });
        // The pairing handler is synchronous and wrapped in a completed task. The 30000 ms read
        // timeout bounds how long one pairing connection may take to deliver a request.
        PairingListener = new LanListener(
            43224,
            (env, remote, ct) => System.Threading.Tasks.Task.FromResult<CyriNixEnvelope?>(
                Pairing.HandlePairingRequest(env, remote)),
            _loggerFactory.CreateLogger<LanListener>(),
            idleReadTimeoutMs: 30000);
        // Order of the chain below: each handler returns null for envelopes it does not handle,
        // and the first non-null reply is sent back. Clipboard sync comes last and never replies.
        DataListener = new LanListener(
            43225,
            handler: async (env, remote, ct) =>
            {
                var heartbeatReply = HandleHeartbeatEnvelope(env, remote);
                // A heartbeat always stops here, even when the reply is null. Example: a ping from
                // an unpaired device, or one with a bad MAC, gets no answer and is not passed on
                // to later handlers.
                if (heartbeatReply is not null || IsHeartbeatKind(env.Kind))
                {
                    return heartbeatReply;
                }
                if (env.Kind == EnvelopeKind.GroupPeerIntroduction)
                {
                    // Group introductions go to GroupPairing, whose result is returned as it is,
                    // even when null.
                    return await GroupPairing.HandleEnvelopeAsync(env, remote, ct).ConfigureAwait(false);
                }

                if (env.Kind == EnvelopeKind.PeerForget)
                {
                    // This peer removed us; drop our record of it too.
                    return HandlePeerForget(env);
                }

                // Every handler from here on is awaited in sequence, so an envelope that no
                // earlier handler claims passes through all of them before clipboard sync.
                var fileReply = await FileTransfer.HandleEnvelopeAsync(env, remote, ct).ConfigureAwait(false);
                if (fileReply is not null)
                {
                    return fileReply;
                }

                var folderSyncReply = await SyncedRoots.HandleEnvelopeAsync(env, ct).ConfigureAwait(false);
                if (folderSyncReply is not null)
                {
                    return folderSyncReply;
                }

                var capabilityReply = await AgentCapabilities.HandleEnvelopeAsync(env, remote, ct).ConfigureAwait(false);
                if (capabilityReply is not null)
                {
                    return capabilityReply;
                }

                var peerSettingsReply = await PeerSettings.HandleEnvelopeAsync(env, remote, ct).ConfigureAwait(false);
                if (peerSettingsReply is not null)
                {
                    return peerSettingsReply;
                }

                var repositoryUpdateReply = await RepositoryUpdates.HandleEnvelopeAsync(env, remote, ct).ConfigureAwait(false);
                if (repositoryUpdateReply is not null)
                {
                    return repositoryUpdateReply;
                }

                var remoteControlReply = await RemoteControl.HandleEnvelopeAsync(env, remote, ct).ConfigureAwait(false);
                if (remoteControlReply is not null)
                {
                    return remoteControlReply;
                }

                var messageReply = await Messaging.HandleEnvelopeAsync(env, remote, ct).ConfigureAwait(false);
                if (messageReply is not null)
                {
                    return messageReply;
                }

                // Clipboard envelopes are fire-and-forget: the listener always gets null back.
                await Sync.HandleEnvelopeAsync(env, remote, ct).ConfigureAwait(false);
                return null;
            },
            _loggerFactory.CreateLogger<LanListener>(),
            // Transfer chunks and folder indexes can take a while to arrive: give the data port
            // twice the file-transfer stall timeout so a slow but progressing body is not dropped.
            idleReadTimeoutMs: (int)(FileTransferProtocol.StallTimeout.TotalMilliseconds * 2));

        // The announcement is built on every broadcast. If a listener has not bound yet
        // (ActualPort is 0 or less), its configured port is advertised instead; StartAsync starts
        // both listeners before discovery, so normally the real ports go out.
        Discovery = new DiscoveryBeacon(_loggerFactory.CreateLogger<DiscoveryBeacon>(), () => new DiscoveryBeacon.Announcement
        {
            DeviceId = LocalDeviceId,
            DisplayName = LocalDisplayName,
            Platform = LocalPlatform,
            PairingPort = PairingListener.ActualPort > 0 ? PairingListener.ActualPort : 43224,
            DataPort = DataListener.ActualPort > 0 ? DataListener.ActualPort : 43225,
            IsPairable = Pairing.IsAdvertising,
        }, target: options.DiscoveryTarget);
        // Broadcasts at once so nearby devices see that pairing is open, without waiting for the
        // next periodic beacon. The returned task is discarded.
        Pairing.AdvertisingStarted += () => _ = Discovery.BroadcastNowAsync();
    }

    /// <summary>
    /// True when the given data directory is the canonical default data directory.
    /// </summary>
    private static bool IsDefaultDataDirectory(string dataDirectory)
    {
        // Windows paths are compared case-insensitively, so "C:\Data" and "c:\data" count as the
        // same directory.
        var comparison = OperatingSystem.IsWindows()
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;
        return string.Equals(NormalizePath(dataDirectory),
            NormalizePath(CyriNixPaths.DefaultDataDirectory()), comparison);
    }

    /// <summary>
    /// Resolves relative segments and drops trailing separators. Example: "/home/u/data/" and
    /// "/home/u/data" both become "/home/u/data".
    /// </summary>
    private static string NormalizePath(string path)
        => Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

    public ClipHistoryStore History { get; }
    public PairedPeerStore Peers { get; }
    public PeerReachabilityTracker Reachability { get; }
    public PairingService Pairing { get; }
    public GroupPairingService GroupPairing { get; }
    public ClipSyncService Sync { get; }
    public ChunkAssembler Assembler { get; }
    public FileTransferService FileTransfer { get; }
    public SyncListService SyncLists { get; }
    public SyncedRootService SyncedRoots { get; }
    public AgentMessagingService Messaging { get; }
    public JobCatalog Jobs { get; }
    public CSharpScriptLibrary CSharpScripts { get; }
    public LocalAgentProviderManager AgentProviders { get; }
    /// <summary>
    /// Subscription state of the local agent providers.
    /// </summary>
    public AgentSubscriptionService Subscriptions { get; }
    public AgentProviderHealth AgentHealth { get; }
    /// <summary>
    /// Creates the local-only MCP server for an agent process, or null when the MCP bridge
    /// is not available.
    /// </summary>
    public Func<AgentMcpServer?>? AgentMcpServerProvider { get; set; }
    public AgentCapabilityService AgentCapabilities { get; }
    /// <summary>
    /// Host-implemented readiness gate for built-in maintenance work items.
    /// </summary>
    public DeviceMaintenanceService Maintenance { get; }
    public PeerSettingsService PeerSettings { get; }
    public RepositoryUpdateService RepositoryUpdates { get; }
    public RemoteControlService RemoteControl { get; }
    public WorkAuditStore WorkAudit { get; }
    public SharedFolderPolicy SharedFolders { get; }
    public DiscoveryBeacon Discovery { get; }
    /// <summary>
    /// The bound port is read lazily by announcements, heartbeats and sender-info lambdas.
    /// </summary>
    public LanListener DataListener { get; }
    public LanListener PairingListener { get; }
    public AppSettings Settings { get; }
    public string LocalDeviceId { get; }
    public string LocalDisplayName { get; private set; }

    /// <summary>
    /// The in-memory name changes before the stored one. Lambdas read LocalDisplayName on each
    /// call, so the next envelope already carries the new name.
    /// </summary>
    public void SetDisplayName(string name)
    {
        LocalDisplayName = name;
        Peers.SetLocalDisplayName(name);
    }

    /// <summary>
    /// Public, and also handed to PeerSettings, so a bridge toggle takes effect at once. The
    /// handler is installed only when both the permission and the setting are on; otherwise inbound
    /// work has no handler.
    /// </summary>
    public void ApplyAgentBridgeSetting()
        => Messaging.SetInboundHandler(
            _allowAgentExecution && Settings.AgentBridgeEnabled ? _localAgentHandler : null);

    /// <summary>
    /// A write-tier C# program needs the requesting peer to be trusted for file serving on
    /// this device. The local device always passes.
    /// </summary>
    private bool IsPeerTrustedForCSharpWrites(string peerDeviceId)
    {
        if (string.Equals(peerDeviceId, LocalDeviceId, StringComparison.Ordinal))
        {
            return true;
        }

        // Any exception from the store counts as untrusted, so a lookup failure only lowers the
        // peer to the read-only tier.
        try
        {
            return Peers.Get(peerDeviceId) is { TrustedForFileServe: true };
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The scripted C# lane for this device, or null when agent execution is not available.
    /// The runner availability and status are computed per query so the capability view
    /// shows whether the lane is usable right now.
    /// </summary>
    private CSharpCapabilityDescriptor? DescribeCSharpLane()
    {
        // Returning null removes the C# lane from the capability view entirely.
        if (!_allowAgentExecution)
        {
            return null;
        }

        // The runner is located on every query, so installing or removing it shows up without a
        // restart.
        var runnerPath = CSharpAgentHandler.LocateRunner();
        var enabled = Settings.AgentCSharpEnabled;
        // Available needs both the setting and a located runner. Status reads "disabled" whenever
        // the setting is off, even if a runner exists.
        return new CSharpCapabilityDescriptor
        {
            Available = enabled && runnerPath is not null,
            Status = !enabled ? "disabled" : CSharpAgentHandler.DescribeStatus(runnerPath),
            TierForPairedPeers = "read-only",
            TierForTrustedPeers = "read-write",
            TimeoutMinutes = 0,
            IdleTimeoutSeconds = 300,
            Scripts = CSharpScripts.List(),
            Usage = "assign_work(peer, title, goal, " +
                    "csharp_source = \"<C# top-level statements>\", job_arguments = [...], " +
                    "csharp_save_as = \"name\") or csharp_script = \"name\". The program gets a " +
                    "Swarm class: Swarm.Args, Swarm.ArtifactDir, Swarm.Artifact(path) to stage an " +
                    "output file, Swarm.Progress(note). Read-only tier: compute, read files, " +
                    "print. Read-write tier (trusted peers): also write files and use the " +
                    "network. Never: processes, code loading, private reflection, native " +
                    "interop, registry, environment. There is no arbitrary time limit: a program " +
                    "runs while it prints or uses CPU, and is stopped once it has done neither " +
                    "for idleTimeoutSeconds. Pass timeout_seconds for a hard deadline or " +
                    "idle_timeout_seconds for a different watchdog window."
        };
    }

    /// <summary>
    /// Order of startup: history clean-up runs before the listeners, so peers never see history
    /// that is about to be purged.
    /// </summary>
    public async Task StartAsync(CancellationToken ct)
    {
        ApplyAutoDeleteAtStartup();
        History.SweepTombstones();

        // Both listeners bind before discovery starts, so the first announcement carries the ports
        // actually bound.
        await PairingListener.StartAsync(ct).ConfigureAwait(false);
        await DataListener.StartAsync(ct).ConfigureAwait(false);
        // Attached only after the data listener is up, so remote clipboard replies have a port to
        // reach.
        Sync.Attach();
        SyncedRoots.Start();

        // Subscribed before discovery starts, so devices found on the first beacon are not missed.
        Discovery.PeerDiscovered += OnPeerDiscovered;
        await Discovery.StartAsync(ct).ConfigureAwait(false);

        // The server starts only when both the build permission and the setting allow it; a
        // setting left on by an older build is switched off in the constructor.
        if (_allowMcpBridge && Settings.McpBridgeEnabled)
        {
            await StartControlServerAsync(ct).ConfigureAwait(false);
        }

        // Each Start method returns early if its timer exists, so calling StartAsync again adds no
        // timers.
        StartFileTransferSweepTimer();
        StartPeerPresenceRefreshTimer();
        StartSubscriptionSweepTimer();
        StartPeerHealthTimer();
        // Crash reports are sent in the background, so startup does not wait for them; the
        // returned task is discarded.
        _ = Task.Run(() => CyriNixCrashReporter.DispatchPendingAsync(
            DataDirectory,
            Settings,
            platform: LocalPlatform,
            logger: _loggerFactory.CreateLogger("CyriNixCrashReporter")));
    }

    /// <summary>
    /// The first tick comes 20 s after start, then every 30 minutes. Builds without agent execution
    /// never create this timer.
    /// </summary>
    private void StartSubscriptionSweepTimer()
    {
        if (_subscriptionSweepTimer is not null || !_allowAgentExecution)
        {
            return;
        }

        _subscriptionSweepTimer = new Timer(_ =>
        {
            // The bridge setting is read on each tick, so turning the bridge off pauses the sweeps
            // without stopping the timer.
            if (!Settings.AgentBridgeEnabled)
            {
                return;
            }
            // This sweep has no overlap guard, unlike the health timer; the 30-minute period is
            // the only spacing between sweeps.
            _ = Task.Run(async () =>
            {
                try
                {
                    await Subscriptions.CheckAllAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _loggerFactory.CreateLogger<CyriNixHost>().LogDebug(
                        ex, "Subscription sweep failed.");
                }
            });
        }, null, TimeSpan.FromSeconds(20), TimeSpan.FromMinutes(30));
    }

    /// <summary>
    /// First pass 45 s after start, then every 5 minutes. Each pass is capped at 2 minutes by its
    /// own token.
    /// </summary>
    private void StartPeerHealthTimer()
    {
        if (_peerHealthTimer is not null)
        {
            return;
        }

        _peerHealthTimer = new Timer(_ =>
        {
            // If the previous refresh is still running, this tick is dropped, so at most one
            // capability refresh runs at a time.
            if (Interlocked.Exchange(ref _peerHealthRefreshing, 1) == 1)
            {
                return;
            }

            _ = Task.Run(async () =>
            {
                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2));
                    await AgentCapabilities.RefreshReachablePeersAsync(cts.Token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _loggerFactory.CreateLogger<CyriNixHost>().LogDebug(
                        ex, "Peer health refresh failed.");
                }
                finally
                {
                    // Cleared in finally, so a failed or timed-out refresh does not block later
                    // ticks.
                    Interlocked.Exchange(ref _peerHealthRefreshing, 0);
                }
            });
        }, null, TimeSpan.FromSeconds(45), TimeSpan.FromMinutes(5));
    }

    /// <summary>
    /// Runs every 30 s, starting 30 s after start. The two sweeps have separate try blocks, so a
    /// failure in one does not skip the other.
    /// </summary>
    private void StartFileTransferSweepTimer()
    {
        if (_fileTransferSweepTimer is not null)
        {
            return;
        }

        _fileTransferSweepTimer = new Timer(_ =>
        {
            try
            {
                FileTransfer.Sweep();
            }
            catch (Exception ex)
            {
                _loggerFactory.CreateLogger<CyriNixHost>().LogDebug(
                    ex, "File-transfer stale sweep failed.");
            }

            try
            {
                Assembler.Sweep();
            }
            catch (Exception ex)
            {
                _loggerFactory.CreateLogger<CyriNixHost>().LogDebug(
                    ex, "Chunk-assembler stale sweep failed.");
            }
        }, null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// The first tick fires at once, then every 45 s.
    /// </summary>
    private void StartPeerPresenceRefreshTimer()
    {
        if (_peerPresenceRefreshTimer is not null)
        {
            return;
        }

        _peerPresenceRefreshTimer = new Timer(_ =>
        {
            // A tick that finds a refresh in flight, whether from the timer or from
            // NotifySystemWoke, is skipped, not queued.
            if (Interlocked.Exchange(ref _peerPresenceRefreshInFlight, 1) != 0)
            {
                return;
            }

            _ = RefreshPeerPresenceOnTimerAsync();
        }, null, TimeSpan.Zero, PeerPresenceTouchInterval);
    }

    /// <summary>
    /// Runs outside the timer callback. The in-flight flag is cleared in finally, so an exception
    /// cannot stop later passes.
    /// </summary>
    private async Task RefreshPeerPresenceOnTimerAsync()
    {
        try
        {
            // The first pass runs a full refresh; later passes only probe stale peers.
            if (Interlocked.Exchange(ref _initialPresenceProbeDone, 1) == 0)
            {
                await RefreshPeerPresenceAsync().ConfigureAwait(false);
            }
            else
            {
                await RefreshActivePeerPresenceAsync().ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _loggerFactory.CreateLogger<CyriNixHost>().LogDebug(
                ex, "Periodic peer reachability refresh failed.");
        }
        finally
        {
            Interlocked.Exchange(ref _peerPresenceRefreshInFlight, 0);
        }
    }

    /// <summary>
    /// Wake from sleep is when a peer that was reachable a moment ago has moved to a
    /// new address and our cached route is dead. Re-derive presence at that moment
    /// instead of waiting for the background timer or the next UI poll to cover it.
    /// </summary>
    public void NotifySystemWoke()
    {
        // Verdicts recorded while networking was down describe a world that no longer exists.
        Reachability.ClearAll();
        // Clearing the cooldowns lets discovery probe a peer at once after wake, even if it was
        // probed just before sleep.
        _lastDiscoveryPokeTick.Clear();
        // If a refresh is already running, only the clearing above takes effect; that running pass
        // finishes with the old routes.
        if (Interlocked.Exchange(ref _peerPresenceRefreshInFlight, 1) != 0)
        {
            return;
        }

        _ = Task.Run(async () =>
        {
            try
            {
                await RefreshPeerPresenceAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _loggerFactory.CreateLogger<CyriNixHost>().LogDebug(ex, "Post-wake peer poke failed.");
            }
            finally
            {
                Interlocked.Exchange(ref _peerPresenceRefreshInFlight, 0);
            }
        });
    }

    /// <summary>
    /// Raised with the device id after a peer is removed by either side. Exceptions from
    /// subscribers are swallowed, so they never undo or interrupt the removal.
    /// </summary>
    public event Action<string>? PeerForgotten;

    /// <summary>
    /// Throws when MCP is not allowed. The server is created under the lock, but only the call that
    /// created it starts it, outside the lock, so a second call finds the existing server and does
    /// not start it again. Either way the stored setting ends up true.
    /// </summary>
    public async Task StartControlServerAsync(CancellationToken ct)
    {
        if (!_allowMcpBridge)
        {
            throw new NotSupportedException("The MCP bridge is not available in this distribution channel.");
        }

        LocalControlServer? server = null;
        lock (_controlLock)
        {
            if (ControlServer is null)
            {
                ControlServer = new LocalControlServer(
                    DataDirectory,
                    FileTransfer,
                    Messaging,
                    Peers,
                    WorkAudit,
                    () => BuildAgentBridgeDiagnostics(),
                    () => (LocalDeviceId, LocalDisplayName, LocalPlatform),
                    () => Settings.SharedFolders,
                    _loggerFactory.CreateLogger<LocalControlServer>(),
                    peerSettings: PeerSettings,
                    localCapabilities: AgentCapabilities.GetLocalAsync,
                    peerCapabilities: AgentCapabilities.GetPeerAsync,
                    localWork: AssignLocalWork,
                    repositoryUpdates: RepositoryUpdates,
                    syncedRoots: SyncedRoots,
                    remoteControl: RemoteControl)
                {
                    WakePeer = WakePeerAsync,
                    ForgetPeer = ForgetPeerAsync,
                };
                server = ControlServer;
            }
        }

        if (server is not null)
        {
            await server.StartAsync(ct).ConfigureAwait(false);
        }

        if (!Settings.McpBridgeEnabled)
        {
            Settings.McpBridgeEnabled = true;
        }
    }

    /// <summary>
    /// A paired computer's own "removed this computer" notice, verified with the shared
    /// secret and dated.
    /// </summary>
    internal CyriNixEnvelope? HandlePeerForget(CyriNixEnvelope envelope)
    {
        var peer = Peers.Get(envelope.SenderDeviceId);
        // The peer must be known, the MAC must verify with that peer's shared secret, and the
        // notice must be within EnvelopeCodec.MaxAge of this clock, either way. An unknown sender
        // gets no reply, the same as a bad signature.
        if (peer is null
            || !EnvelopeCodec.VerifyMac(envelope, peer.SharedSecret)
            || !EnvelopeCodec.IsFresh(envelope))
        {
            _loggerFactory.CreateLogger<CyriNixHost>().LogWarning(
                "Ignoring an unverified request to remove paired device {Sender}.", envelope.SenderDeviceId);
            return null;
        }

        // Removes the pairing and its remembered hardware addresses, so wake requests to it stop
        // too.
        Peers.Delete(peer.DeviceId);
        WakeOnLan.Forget(Peers, peer.DeviceId);
        _loggerFactory.CreateLogger<CyriNixHost>().LogInformation(
            "{Peer} removed this computer; removed it here too.", peer.DisplayName);
        try { PeerForgotten?.Invoke(peer.DeviceId); } catch { }
        // The acknowledgement is signed with the secret kept in the peer record read before the
        // deletion, so the sender can verify it although this side no longer stores the secret.
        var ack = new CyriNixEnvelope
        {
            Kind = EnvelopeKind.PeerForgetAck,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = LocalDeviceId,
            SenderDisplayName = LocalDisplayName,
            Body = "{}",
        };
        EnvelopeCodec.Sign(ack, peer.SharedSecret);
        return ack;
    }

    /// <summary>
    /// Removes a paired computer here, then asks that computer to remove this one too.
    /// The shared secret of the pairing authenticates the request, so only a genuinely
    /// paired computer can ask to be removed.
    /// </summary>
    public async Task<string> ForgetPeerAsync(string peerIdOrName, CancellationToken ct)
    {
        var peer = ResolvePairedPeer(peerIdOrName);

        CyriNixEnvelope? notification = null;
        // Without a known host and a positive data port, no notice is sent and the result asks for
        // manual removal on the other device.
        if (!string.IsNullOrWhiteSpace(peer.LastKnownHost) && peer.LastKnownDataPort > 0)
        {
            notification = new CyriNixEnvelope
            {
                Kind = EnvelopeKind.PeerForget,
                TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                Nonce = Guid.NewGuid().ToString("N"),
                SenderDeviceId = LocalDeviceId,
                SenderDisplayName = LocalDisplayName,
                Body = "{}",
            };
            EnvelopeCodec.Sign(notification, peer.SharedSecret);
        }

        // Deletion happens before the send, so cancelling during the send still leaves the peer
        // removed here.
        Peers.Delete(peer.DeviceId);
        WakeOnLan.Forget(Peers, peer.DeviceId);
        _loggerFactory.CreateLogger<CyriNixHost>().LogInformation(
            "Removed paired device {Peer} ({DeviceId}).", peer.DisplayName, peer.DeviceId);
        try { PeerForgotten?.Invoke(peer.DeviceId); } catch { }

        if (notification is null)
        {
            return $"Removed {peer.DisplayName}. It was not reachable, so remove this computer on {peer.DisplayName} too.";
        }

        LanClient.SendOutcome outcome;
        try
        {
            // Two 5 s timeouts go with the send, and no envelope is retried.
            outcome = await _lanClient.SendWithOutcomeAsync(
                    peer.LastKnownHost,
                    peer.LastKnownDataPort,
                    notification,
                    // The outcome distinguishes "never written" from "written but
                    // unconfirmed", so the answer below can say what actually happened.
                    TimeSpan.FromSeconds(5),
                    TimeSpan.FromSeconds(5),
                    ct)
                .ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Transport errors become an unwritten outcome; only cancellation is rethrown.
            outcome = new(false, null, ex.Message);
        }

        if (!outcome.Written)
        {
            return $"Removed {peer.DisplayName}. It did not answer ({outcome.Error}), so remove this computer on {peer.DisplayName} too.";
        }

        // Full confirmation needs all three: a PeerForgetAck, sent by that same device id, whose
        // MAC verifies with the old shared secret. Any other reply falls through to the
        // unconfirmed message.
        if (outcome.Reply is { Kind: EnvelopeKind.PeerForgetAck } ack
            && string.Equals(ack.SenderDeviceId, peer.DeviceId, StringComparison.Ordinal)
            && EnvelopeCodec.VerifyMac(ack, peer.SharedSecret))
        {
            return $"Removed {peer.DisplayName} on both computers.";
        }

        // The notice reached it but its reply is missing or unverifiable.
        return $"Removed {peer.DisplayName} here and asked it to remove this computer, but it did not confirm. If {peer.DisplayName} still lists this computer, remove it there too.";
    }

    /// <summary>
    /// Tries an exact device-id lookup first, then a case-insensitive display-name match. Example:
    /// with two peers both named "laptop", the error lists both ids, so the caller can retry with
    /// one.
    /// </summary>
    private PairedPeer ResolvePairedPeer(string peerIdOrName)
    {
        // Accept a device id (stable, unambiguous) or a display name (convenient).
        var peer = Peers.Get(peerIdOrName);
        if (peer is not null)
        {
            return peer;
        }

        var matches = Peers.All()
            .Where(p => string.Equals(p.DisplayName, peerIdOrName, StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (matches.Count == 0)
        {
            throw new InvalidOperationException($"Not paired with {peerIdOrName}.");
        }

        if (matches.Count > 1)
        {
            throw new InvalidOperationException(
                $"More than one paired device is named {peerIdOrName}; use its device id ({string.Join(", ", matches.Select(p => p.DeviceId))}).");
        }

        return matches[0];
    }

    /// <summary>
    /// Sends Wake-on-LAN packets to a paired computer, then waits up to the given time
    /// for it to be seen on the network again and returns a summary of the result.
    /// </summary>
    public async Task<PeerWakeResult> WakePeerAsync(string peerIdOrName, TimeSpan wait, CancellationToken ct)
    {
        var peer = ResolvePairedPeer(peerIdOrName);

        // Use the remembered hardware addresses of the peer.
        var addresses = WakeOnLan.Remembered(Peers, peer.DeviceId);
        // Remembered addresses come first. The ARP fallback is used only when none are stored, and
        // a successful lookup is saved for later wakes.
        if (addresses.Count == 0)
        {
            // Fall back to the ARP cache entry of the last known host.
            var learnt = WakeOnLan.TryResolveFromArp(peer.LastKnownHost);
            if (learnt is not null)
            {
                WakeOnLan.Remember(Peers, peer.DeviceId, new[] { learnt });
                addresses = new[] { learnt };
            }
        }

        // With no address to target, nothing is sent and the result gives a summary only.
        if (addresses.Count == 0)
        {
            return new PeerWakeResult
            {
                PeerDeviceId = peer.DeviceId,
                DisplayName = peer.DisplayName,
                Summary = $"{peer.DisplayName}'s hardware address is not known yet. " +
                          $"CyriNix learns it the next time this computer queries {peer.DisplayName} while it is awake.",
            };
        }

        // Taken before sending, so only a sighting after the packets left counts as the peer
        // waking.
        var sentAt = DateTimeOffset.UtcNow;
        var packets = await WakeOnLan.SendAsync(addresses, ct, _wakeOnLanTarget).ConfigureAwait(false);
        _loggerFactory.CreateLogger<CyriNixHost>().LogInformation(
            "Sent {Packets} Wake-on-LAN packets to {Peer}.", packets, peer.DisplayName);

        var deadline = DateTimeOffset.UtcNow + wait;
        var online = false;
        // Polls the store every 3 s until the deadline. Example: with a 10 s wait, checks happen
        // at about 3, 6, 9 and 12 s. With a zero wait, no check runs and Online stays false. Only
        // authenticated contact stamps LastSeenUtc, so a discovery beacon alone does not count as
        // online.
        while (!online && DateTimeOffset.UtcNow < deadline)
        {
            await Task.Delay(TimeSpan.FromSeconds(3), ct).ConfigureAwait(false);
            var refreshed = Peers.Get(peer.DeviceId);
            online = refreshed is not null
                     && refreshed.LastKnownHost is not null
                     && refreshed.LastSeenUtc > sentAt;
        }

        return new PeerWakeResult
        {
            PeerDeviceId = peer.DeviceId,
            DisplayName = peer.DisplayName,
            Addresses = addresses,
            PacketsSent = packets,
            Online = online,
            Summary = online
                ? $"{peer.DisplayName} woke up and is back on the network."
                : wait <= TimeSpan.Zero
                    ? $"Sent Wake-on-LAN packets to {peer.DisplayName}."
                    : $"Sent Wake-on-LAN packets, but {peer.DisplayName} was not seen within " +
                      $"{wait.TotalSeconds:0} seconds. Its network adapter may not allow wake from sleep " +
                      "(common on Wi-Fi), or it may be shut down rather than asleep.",
        };
    }

    /// <summary>
    /// Repeats the permission check, because the control server and Messaging can call this
    /// whatever the current settings.
    /// </summary>
    private SwarmWorkHandle AssignLocalWork(SwarmWorkRequestBody request, string conversationId)
    {
        if (!_allowAgentExecution
            || _localAgentHandler is null)
        {
            throw new InvalidOperationException("Local agent execution is not available in this distribution channel.");
        }

        // Work runs under this device's id and name, so it appears as work from the local device
        // in the conversation.
        return Messaging.AssignLocalWork(request, _localAgentHandler, LocalDeviceId, LocalDisplayName, conversationId);
    }

    /// <summary>
    /// The server is detached under the lock and disposed outside it. A concurrent
    /// StartControlServerAsync then builds a new server rather than reusing the one being disposed.
    /// The stored setting always ends up false.
    /// </summary>
    public async Task StopControlServerAsync()
    {
        LocalControlServer? existing;
        lock (_controlLock)
        {
            existing = ControlServer;
            ControlServer = null;
        }

        if (existing is not null)
        {
            await existing.DisposeAsync().ConfigureAwait(false);
        }

        if (Settings.McpBridgeEnabled)
        {
            Settings.McpBridgeEnabled = false;
        }
    }

    public LocalControlServer? ControlServer { get; private set; }

    /// <summary>
    /// Re-verifies paired peers on demand. Uses the same broadcast and authenticated-heartbeat
    /// mechanisms as the periodic refresh but with a caller-owned cancellation token so the UI
    /// can time-out a manual refresh. Safe to call concurrently with the periodic refresh; both
    /// only write through the same route-guarded peer store methods.
    /// </summary>
    public async Task<PeerPresenceRefreshResult> RefreshPeerPresenceAsync(CancellationToken ct = default)
    {
        // A genuine refresh re-earns every verdict.
        Reachability.ClearAll();
        // A failed broadcast is logged and the refresh continues; cancellation still propagates.
        try
        {
            await Discovery.BroadcastNowAsync(ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _loggerFactory.CreateLogger<CyriNixHost>().LogDebug(ex, "Manual discovery broadcast failed.");
        }

        // Writes routes for every paired device visible in discovery. These unsigned sources do
        // not stamp last-seen time.
        var discoveryRefreshed = RefreshPeerPresenceFromDiscovery();
        // Only peers with a stored host and a positive port can be probed; the rest count in
        // neither total.
        var peers = Peers.All()
            .Where(p => !string.IsNullOrWhiteSpace(p.LastKnownHost) && p.LastKnownDataPort > 0)
            .ToList();
        var probeResults = await Task.WhenAll(peers.Select(p => ProbePeerRouteAsync(p, ct))).ConfigureAwait(false);
        // Gives three counts: routes refreshed from discovery, peers probed, and probes that got a
        // verified pong.
        return new PeerPresenceRefreshResult(discoveryRefreshed, peers.Count, probeResults.Count(ok => ok));
    }

    /// <summary>
    /// Sends a lightweight authenticated heartbeat only for actionable paired peers whose
    /// cached route has gone stale and whose reachability state still permits a probe.
    /// </summary>
    internal async Task<PeerPresenceRefreshResult> RefreshActivePeerPresenceAsync(CancellationToken ct = default)
    {
        var now = DateTimeOffset.UtcNow;
        // A peer is probed only if it has a route, has not been seen for at least
        // PeerKeepaliveThreshold, and the tracker permits a background probe for that exact host
        // and port.
        var peers = Peers.All()
            .Where(p => !string.IsNullOrWhiteSpace(p.LastKnownHost)
                        && p.LastKnownDataPort > 0
                        && now - p.LastSeenUtc >= PeerKeepaliveThreshold
                        && Reachability.ShouldBackgroundProbe(
                            p.DeviceId, p.LastKnownHost, p.LastKnownDataPort, now))
            .ToList();
        if (peers.Count == 0)
        {
            // With nothing stale, no network traffic is sent. Discovery is not used on this path,
            // so its count is always 0.
            return new PeerPresenceRefreshResult(0, 0, 0);
        }

        var results = await Task.WhenAll(peers.Select(p => ProbePeerRouteAsync(p, ct))).ConfigureAwait(false);
        return new PeerPresenceRefreshResult(0, peers.Count, results.Count(ok => ok));
    }

    /// <summary>
    /// Tests an already paired peer without writing a clipboard event or adding a history entry.
    /// Checks both LAN reachability and the authenticated file-transfer service used by the
    /// Shared Files page.
    /// </summary>
    public async Task<PeerConnectionTestResult> TestPeerConnectionAsync(
        string peerDeviceId,
        CancellationToken ct = default)
    {
        var started = Stopwatch.StartNew();
        var peer = Peers.Get(peerDeviceId);
        if (peer is null)
        {
            return new PeerConnectionTestResult(
                peerDeviceId, false, false, 0, started.Elapsed,
                "This device is no longer paired.",
                "Pair it again before testing the connection.");
        }

        // A failed probe also marks the peer offline in the tracker, which affects later
        // background passes.
        if (!await ProbePeerRouteAsync(peer, ct).ConfigureAwait(false))
        {
            // If discovery still sees the device, the network works but the heartbeat failed, so
            // the advice is to pair again rather than to check connectivity.
            var discovered = Discovery.CurrentlyVisible().Any(device =>
                string.Equals(device.DeviceId, peer.DeviceId, StringComparison.Ordinal));
            return new PeerConnectionTestResult(
                peer.DeviceId, false, false, 0, started.Elapsed,
                "No authenticated response from this device.",
                discovered
                    ? "The device is visible on the network, but its pairing credentials do not match. Open Pair on both devices and pair them again."
                    : "Make sure CyriNix is running on both devices and that they are on the same network.");
        }

        // Lists the empty path, the shared roots, with a 5 s limit, to check the authenticated
        // file service separately from the heartbeat.
        var listing = await FileTransfer
            .ListRemoteDirectoryAsync(peer.DeviceId, string.Empty, ct, TimeSpan.FromSeconds(5))
            .ConfigureAwait(false);
        if (!listing.Ok)
        {
            var reason = string.IsNullOrWhiteSpace(listing.Reason) ? "unknown" : listing.Reason;
            return new PeerConnectionTestResult(
                peer.DeviceId, true, false, 0, started.Elapsed,
                "The device is reachable, but its file service did not respond.",
                $"Reason: {reason}. Update CyriNix on both devices, then test again.");
        }

        // Each entry at the root is one shared location. Example: 1 gives "1 shared location", and
        // 3 gives "3 shared locations".
        var roots = listing.Entries.Count;
        return new PeerConnectionTestResult(
            peer.DeviceId, true, true, roots, started.Elapsed, "Connection ready.",
            $"Authenticated peer and file service responded. {roots} shared location{(roots == 1 ? string.Empty : "s")} available.");
    }

    /// <summary>
    /// Builds a redacted, support-oriented view of local agent provider configuration. This
    /// deliberately does not spawn provider commands; it only inspects static configuration and
    /// local filesystem/environment facts.
    /// </summary>
    private AgentBridgeDiagnosticsDto BuildAgentBridgeDiagnostics()
    {
        // The profiles list is built fresh on each call, so it reflects the current settings.
        return new AgentBridgeDiagnosticsDto
        {
            Enabled = Settings.AgentBridgeEnabled,
            DefaultProviderId = Settings.DefaultAgentProviderId,
            DefaultExecutionMode = Settings.DefaultAgentExecutionMode,
            Profiles = Settings.AgentProviderProfiles
                .Select(ToAgentProviderDiagnostics)
                .ToList(),
        };
    }

    private static AgentProviderDiagnosticsDto ToAgentProviderDiagnostics(AgentProviderProfile profile)
    {
        // Only the first token of each command line is resolved; arguments are ignored.
        var commandExecutable = CommandExecutable(profile.Command);
        var persistentExecutable = CommandExecutable(profile.PersistentSessionCommand);
        // CredentialKind takes one of three values. No credential gives "none", a credential
        // without a variable name gives "inline-redacted", and one with a name gives
        // "environment". The credential value itself never goes into the result.
        var credentialEnv = profile.CredentialEnvironmentVariable;

        return new AgentProviderDiagnosticsDto
        {
            Id = profile.Id,
            DisplayName = profile.DisplayName,
            Kind = profile.Kind,
            Endpoint = profile.Endpoint,
            Model = profile.Model,
            DefaultExecutionMode = profile.DefaultExecutionMode,
            Command = profile.Command,
            CommandExecutable = commandExecutable,
            CommandResolvedPath = ResolveExecutable(commandExecutable),
            WorkingDirectory = profile.WorkingDirectory,
            WorkingDirectoryExists = string.IsNullOrWhiteSpace(profile.WorkingDirectory)
                ? null
                : Directory.Exists(profile.WorkingDirectory),
            VisibleLaunchTemplateConfigured = !string.IsNullOrWhiteSpace(profile.VisibleLaunchTemplate),
            PersistentSessionCommand = profile.PersistentSessionCommand,
            PersistentSessionExecutable = persistentExecutable,
            PersistentSessionResolvedPath = ResolveExecutable(persistentExecutable),
            CredentialKind = string.IsNullOrWhiteSpace(profile.Credential)
                ? "none"
                : string.IsNullOrWhiteSpace(credentialEnv) ? "inline-redacted" : "environment",
            CredentialEnvironmentVariable = credentialEnv,
            CredentialEnvironmentVariablePresent = string.IsNullOrWhiteSpace(credentialEnv)
                ? null
                : !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(credentialEnv)),
            UpdatedUtcMs = profile.UpdatedUtcMs,
        };
    }

    /// <summary>
    /// An empty or blank command line yields no tokens and returns the empty string, which
    /// ResolveExecutable maps to null.
    /// </summary>
    private static string CommandExecutable(string commandLine)
    {
        var tokens = CommandLineAgentHandler.Tokenize(commandLine);
        return tokens.Count == 0 ? string.Empty : tokens[0];
    }

    private static string? ResolveExecutable(string executable)
    {
        if (string.IsNullOrWhiteSpace(executable))
        {
            return null;
        }

        // A rooted path, or a name containing a separator, is checked as given; the PATH search is
        // skipped.
        if (Path.IsPathRooted(executable)
            || executable.Contains(Path.DirectorySeparatorChar)
            || executable.Contains(Path.AltDirectorySeparatorChar))
        {
            return File.Exists(executable) ? executable : null;
        }

        // Searches PATH directories in order and, within each directory, the extensions in order.
        // Example: on Windows with no PATHEXT, "node" is tried as node.EXE, node.CMD, node.BAT,
        // node.COM in the first directory before the second. Elsewhere only the bare name is
        // tried, and only file existence is checked.
        var path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
        var extensions = OperatingSystem.IsWindows()
            ? (Environment.GetEnvironmentVariable("PATHEXT") ?? ".EXE;.CMD;.BAT;.COM").Split(';', StringSplitOptions.RemoveEmptyEntries)
            : new[] { string.Empty };
        foreach (var dir in path.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
        {
            foreach (var extension in extensions)
            {
                var candidate = Path.Combine(dir, executable + extension);
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
        }

        return null;
    }

    private void ApplyAutoDeleteAtStartup()
    {
        try
        {
            // Any exception is logged as a warning, so a failed purge never stops startup.
            switch (Settings.AutoDeleteMode)
            {
                case AutoDeleteMode.OnLaunch:
                    {
                        // Pinned items are kept; only unpinned history is cleared.
                        var clearedLaunch = History.ClearAllUnpinnedSilent();
                        if (clearedLaunch > 0)
                        {
                            _loggerFactory.CreateLogger<CyriNixHost>().LogInformation(
                                "Cleared {N} clipboard items on launch (per AutoDeleteMode setting).",
                                clearedLaunch);
                        }

                        break;
                    }
                case AutoDeleteMode.AfterDay:
                case AutoDeleteMode.After10Days:
                case AutoDeleteMode.After30Days:
                case AutoDeleteMode.After90Days:
                    {
                        var age = Settings.AutoDeleteAge();
                        // If AutoDeleteAge returns null for one of these modes, nothing is purged.
                        if (age is TimeSpan window)
                        {
                            var purged = History.PurgeOlderThan(window);
                            if (purged > 0)
                            {
                                _loggerFactory.CreateLogger<CyriNixHost>().LogInformation(
                                    "Purged {N} items older than {Age} on launch.", purged, window);
                            }
                        }

                        break;
                    }
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            _loggerFactory.CreateLogger<CyriNixHost>().LogWarning(ex, "Auto-delete startup pass failed.");
        }
    }

    private void OnPeerDiscovered(DiscoveryBeacon.DiscoveredDevice device)
    {
        // Beacons from devices that are not paired are ignored here.
        var peer = Peers.Get(device.DeviceId);
        if (peer is null)
        {
            return;
        }
        var routeChanged = peer.LastKnownHost != device.Host || peer.LastKnownDataPort != device.DataPort;
        // Captured before the touch below can change the answer: discovery seeing a peer that
        // was written off as offline is a cheap recovery signal.
        var wasConsideredOffline =
            Reachability.IsDormant(peer.DeviceId, peer.LastKnownHost, peer.LastKnownDataPort)
            || !CyriNixDashboard.IsOnline(peer);
        // Passes force false and authenticated false, so a write happens only if the route
        // changed, and the beacon never stamps last-seen time.
        TouchKnownPeerRoute(device.DeviceId, device.Host, device.DataPort, force: false, authenticated: false);
        if (routeChanged)
        {
            // The address changed, so whatever old attempt we cached is a fact about a
            // different socket.
            Reachability.MarkOnline(device.DeviceId);
        }

        // Only a peer that reappeared at a new route, or that is recorded as offline, gets an
        // immediate authenticated probe; steady-state announcements at the same route do not.
        if (routeChanged || wasConsideredOffline)
        {
            // Cooldown arithmetic uses Environment.TickCount64 milliseconds. Example: last poke at
            // 10,000 and now at 40,000 gives 30,000, which is under 60,000, so no probe unless the
            // route changed. A route change always records the new tick and probes.
            var nowTick = Environment.TickCount64;
            var cooldownMs = (long)DiscoveryPokeCooldown.TotalMilliseconds;
            var shouldPoke = true;
            _lastDiscoveryPokeTick.AddOrUpdate(
                device.DeviceId,
                nowTick,
                (_, previousTick) =>
                {
                    if (!routeChanged && nowTick - previousTick < cooldownMs)
                    {
                        // Rapid repeated broadcasts with no route or state change can overlap; keep
                        // at most one poke per peer in any cooldown window.
                        shouldPoke = false;
                        return previousTick;
                    }
                    return nowTick;
                });

            if (shouldPoke)
            {
                _ = Task.Run(async () =>
                {
                    // Reads the peer again so the probe uses the route written just above, not the
                    // one from before the beacon.
                    var current = Peers.Get(device.DeviceId);
                    if (current is not null)
                    {
                        await ProbePeerRouteAsync(current, CancellationToken.None).ConfigureAwait(false);
                    }
                });
            }
        }
    }

    private int RefreshPeerPresenceFromDiscovery()
    {
        var refreshed = 0;
        foreach (var device in Discovery.CurrentlyVisible())
        {
            // force true makes every visible paired device write its route, even an unchanged one;
            // the count is the number of writes the store accepted.
            if (TouchKnownPeerRoute(device.DeviceId, device.Host, device.DataPort, force: true, authenticated: false))
            {
                refreshed++;
            }
        }
        return refreshed;
    }

    /// <summary>
    /// Refreshes the stored route of a paired peer. Only authenticated sources update its
    /// last-seen time, display name and platform.
    /// </summary>
    private bool TouchKnownPeerRoute(
        string deviceId,
        string host,
        int dataPort,
        bool force,
        bool authenticated = true,
        string? displayName = null,
        string? platform = null,
        byte[]? verifiedSecret = null)
    {
        var existing = Peers.Get(deviceId);
        if (existing is null || string.IsNullOrWhiteSpace(host))
        {
            return false;
        }

        var now = DateTimeOffset.UtcNow;
        var routeChanged = existing.LastKnownHost != host || existing.LastKnownDataPort != dataPort;
        var nameChanged = authenticated
            && !string.IsNullOrWhiteSpace(displayName)
            && !string.Equals(existing.DisplayName, displayName, StringComparison.Ordinal);
        var platformChanged = authenticated
            && !string.IsNullOrWhiteSpace(platform)
            && !string.Equals(existing.Platform, platform, StringComparison.Ordinal);
        // Unauthenticated LAN chatter must not stamp LastSeenUtc, or it could keep a
        // departed peer "online" indefinitely.
        var presenceDue = authenticated && now - existing.LastSeenUtc >= PeerPresenceTouchInterval;
        // Without force, a write needs some real change. Example: an unsigned beacon at the same
        // host and port, with no name or platform change, returns false and touches nothing.
        if (!force && !routeChanged && !nameChanged && !platformChanged && !presenceDue)
        {
            return false;
        }

        // Null arguments leave stored values unchanged. A port of 0 or less keeps the old port,
        // unsigned calls pass no last-seen time, and a blank name or platform is not written.
        return Peers.RefreshExistingRoute(
            existing.DeviceId,
            verifiedSecret ?? existing.SharedSecret,
            host,
            authenticatedLastSeenUtc: authenticated ? now : null,
            dataPort: dataPort > 0 ? dataPort : null,
            displayName: authenticated && !string.IsNullOrWhiteSpace(displayName) ? displayName : null,
            platform: authenticated && !string.IsNullOrWhiteSpace(platform) ? platform : null);
    }

    private async Task<bool> ProbePeerRouteAsync(PairedPeer peer, CancellationToken ct)
    {
        // A peer with no usable route is reported as unreachable without any network call.
        if (string.IsNullOrWhiteSpace(peer.LastKnownHost) || peer.LastKnownDataPort <= 0)
        {
            return false;
        }

        try
        {
            var heartbeat = BuildHeartbeatEnvelope(peer, EnvelopeKind.PingHeartbeat);
            var reply = await _lanClient.SendAsync(
                peer.LastKnownHost,
                peer.LastKnownDataPort,
                heartbeat,
                waitForReply: true,
                timeout: PeerReachabilityProbeTimeout,
                ct).ConfigureAwait(false);
            // A reply counts only if it is a pong from the same device id with a MAC verified by
            // this pairing's secret. Anything else, including no reply, marks that exact host and
            // port offline.
            if (reply is null
                || reply.Kind != EnvelopeKind.PongHeartbeat
                || !string.Equals(reply.SenderDeviceId, peer.DeviceId, StringComparison.Ordinal)
                || !EnvelopeCodec.VerifyMac(reply, peer.SharedSecret))
            {
                Reachability.MarkOffline(
                    peer.DeviceId, peer.LastKnownHost, peer.LastKnownDataPort, "heartbeat-no-reply");
                return false;
            }

            Reachability.MarkOnline(peer.DeviceId);
            var replyBody = ReadHeartbeatBody(reply.Body);
            // The port from the reply body wins when it is positive, so a peer that moved its
            // listener is followed. The return value is whether the store accepted the write, not
            // just whether the heartbeat succeeded.
            return TouchKnownPeerRoute(
                peer.DeviceId,
                peer.LastKnownHost,
                replyBody?.DataPort is > 0 ? replyBody.DataPort : peer.LastKnownDataPort,
                force: true,
                authenticated: true,
                displayName: reply.SenderDisplayName,
                platform: replyBody?.Platform,
                verifiedSecret: peer.SharedSecret);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            Reachability.MarkOffline(
                peer.DeviceId, peer.LastKnownHost, peer.LastKnownDataPort, ex.Message);
            _loggerFactory.CreateLogger<CyriNixHost>().LogDebug(
                ex, "Peer reachability probe failed for {Peer}.", peer.DisplayName);
            return false;
        }
    }

    /// <summary>
    /// The route stored comes from the address the connection actually came from, so a signed ping
    /// teaches this side the peer's current address, even after it changes networks.
    /// </summary>
    private CyriNixEnvelope? HandleHeartbeatEnvelope(CyriNixEnvelope envelope, System.Net.IPEndPoint remote)
    {
        if (!IsHeartbeatKind(envelope.Kind))
        {
            return null;
        }

        var peer = Peers.Get(envelope.SenderDeviceId);
        if (peer is null || !EnvelopeCodec.VerifyMac(envelope, peer.SharedSecret))
        {
            return null;
        }

        Reachability.MarkOnline(peer.DeviceId);

        var body = ReadHeartbeatBody(envelope.Body);
        if (!TouchKnownPeerRoute(
                peer.DeviceId,
                remote.Address.ToString(),
                body?.DataPort is > 0 ? body.DataPort : peer.LastKnownDataPort,
                force: true,
                authenticated: true,
                displayName: envelope.SenderDisplayName,
                platform: body?.Platform,
                verifiedSecret: peer.SharedSecret))
        {
            // If the store does not accept the route, no pong is sent, so the sender records this
            // attempt as failed.
            return null;
        }

        // Only a ping gets an answer, so two devices never exchange pongs in a loop.
        return envelope.Kind == EnvelopeKind.PingHeartbeat
            ? BuildHeartbeatEnvelope(peer, EnvelopeKind.PongHeartbeat)
            : null;
    }

    private CyriNixEnvelope BuildHeartbeatEnvelope(PairedPeer peer, EnvelopeKind kind)
    {
        var envelope = new CyriNixEnvelope
        {
            Kind = kind,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = LocalDeviceId,
            SenderDisplayName = LocalDisplayName,
            // The body carries this side's bound data port, or the configured one if it is not bound
            // yet, plus the platform, so the receiver can correct its stored route.
            Body = JsonSerializer.Serialize(
                new HeartbeatBody
                {
                    DataPort = DataListener.ActualPort > 0 ? DataListener.ActualPort : 43225,
                    Platform = LocalPlatform,
                }),
        };
        // Signed with the shared secret of the peer it is addressed to; a pong is verified by the
        // sender against that same secret.
        EnvelopeCodec.Sign(envelope, peer.SharedSecret);
        return envelope;
    }

    private static HeartbeatBody? ReadHeartbeatBody(string body)
    {
        try
        {
            // Malformed JSON gives null, and callers then fall back to the stored data port and
            // leave the platform unchanged.
            return JsonSerializer.Deserialize<HeartbeatBody>(body);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Property names are serialized with the default System.Text.Json settings, so both devices
    /// must use the same names for the port and platform to be read.
    /// </summary>
    private sealed class HeartbeatBody
    {
        public int DataPort { get; set; }
        public string Platform { get; set; } = string.Empty;
    }

    private static bool IsHeartbeatKind(EnvelopeKind kind)
        => kind == EnvelopeKind.PingHeartbeat || kind == EnvelopeKind.PongHeartbeat;

    public string LocalPlatform { get; }
    public string FileDropFolder { get; }
    public string DataDirectory { get; }

    /// <summary>
    /// Order of shutdown: clipboard and folder sync stop first, then the timers, so no tick starts
    /// new work. The control server, discovery and listeners follow, so no new envelopes arrive.
    /// The messaging handler is cleared before Messaging is disposed, and the stores close last,
    /// once nothing can still write to them.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Sync.Detach();
        SyncLists.Dispose();
        await SyncedRoots.DisposeAsync().ConfigureAwait(false);
        _fileTransferSweepTimer?.Dispose();
        _fileTransferSweepTimer = null;
        _peerPresenceRefreshTimer?.Dispose();
        _peerPresenceRefreshTimer = null;
        _subscriptionSweepTimer?.Dispose();
        _subscriptionSweepTimer = null;
        _peerHealthTimer?.Dispose();
        _peerHealthTimer = null;
        LocalControlServer? controlToDispose;
        lock (_controlLock)
        {
            controlToDispose = ControlServer;
            ControlServer = null;
        }

        if (controlToDispose is not null)
        {
            await controlToDispose.DisposeAsync().ConfigureAwait(false);
        }

        // Unsubscribed before discovery is disposed, so a late beacon cannot start a probe against
        // stores that are about to close.
        Discovery.PeerDiscovered -= OnPeerDiscovered;
        await Discovery.DisposeAsync().ConfigureAwait(false);
        await DataListener.DisposeAsync().ConfigureAwait(false);
        await PairingListener.DisposeAsync().ConfigureAwait(false);
        Messaging.SetInboundHandler(null);
        // Errors from disposing Messaging and the agent store are swallowed, so the history and
        // peer stores below still close.
        try { await Messaging.DisposeAsync().ConfigureAwait(false); } catch { }
        _localAgentHandler?.Dispose();
        try { _agentLane?.Dispose(); } catch { }
        WorkAudit.Dispose();
        History.Dispose();
        Peers.Dispose();
    }
}
