/*
 * Runs this device's side of every sync group. That covers creating and reconfiguring groups,
 * answering peers' setup and change envelopes, watching active folders, and publishing per-file
 * change records that carry version maps. Incoming files are pulled into a private staging folder
 * and checked again under the state lock. They are then installed, kept as a conflict copy, or
 * moved to trash. Before a mapped group syncs, its owner gathers every device's manifest, applies
 * the chosen contents everywhere, and only then clears NeedsReview under a new revision. Store
 * writes, watchers and statuses change only under _stateGate, and network calls run outside it.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using SwarmCore.Abstractions.FileSync;
using SwarmCore.Abstractions.Storage;
using CyriNix.Core.FileTransfer;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Sync;

/// <summary>
/// Methods that touch the store, watchers or status map take _stateGate. Monitor locks are
/// reentrant, so helpers such as EnsureWatcher and SetStatus can be called from inside a section
/// that already holds the lock. A caller's SyncedRoot value can be older than the stored one.
/// IsActive and RequireReview compare the two, so work started under an earlier configuration
/// stops.
/// </summary>
public sealed class SyncedRootService : IAsyncDisposable
{
    /// <summary>
    /// IsInternal matches these three folder names on any path segment, so their contents are never
    /// scanned, watched or published. Each archive or staging operation makes a new GUID-named
    /// subfolder beneath the matching one inside the root's LocalPath.
    /// </summary>
    private const string ConflictDirectory = ".cyrinix-conflicts";
    private const string TrashDirectory = ".cyrinix-trash";
    private const string StagingDirectory = ".cyrinix-staging";
    /// <summary>
    /// PruneArchives keeps at most this many trash folders for each archived relative path, newest
    /// first by folder write time.
    /// </summary>
    private const int TrashVersionsPerFile = 10;
    /// <summary>
    /// PruneArchives removes staging folders older than one day and trash folders older than thirty
    /// days, and runs at most once an hour per root.
    /// </summary>
    private static readonly TimeSpan StagingRetention = TimeSpan.FromDays(1), TrashRetention = TimeSpan.FromDays(30), ArchivePruneInterval = TimeSpan.FromHours(1);
    private readonly SyncedRootStore _store;
    private readonly PairedPeerStore _peers;
    private readonly Protocol.LanClient _client;
    private readonly FileTransferService _transfers;
    private readonly ILogger<SyncedRootService> _logger;
    /// <summary>
    /// This is called on every use rather than once, so each membership check and version bump uses
    /// the current device id.
    /// </summary>
    private readonly Func<(string DeviceId, string DisplayName)> _localIdentity;
    /// <summary>
    /// Default parent folder for peers' groups when neither a mapped destination nor a trusted
    /// same-folder path applies. Start creates it.
    /// </summary>
    private readonly string _incomingRootDirectory;
    /// <summary>
    /// Maps an issued review token to the one file it may serve. ResolveSourcePath consults it when
    /// a peer pulls with that token, and entries expire fifteen minutes after issue.
    /// </summary>
    private readonly ConcurrentDictionary<string, ReviewExport> _reviewExports = new();
    private readonly SemaphoreSlim _reviewApplyGate = new(1, 1);
    /// <summary>
    /// For each root, holds the set of review snapshot folders handed out by
    /// DownloadReviewCopyAsync; the byte value is unused. PruneArchives skips these folders, and
    /// ApplyReviewAsync deletes them once the review is applied.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, byte>> _reviewSnapshotFolders = new();
    /// <summary>
    /// Caches the local manifest served to each requesting peer, so later pages of one listing come
    /// from the same snapshot. An entry is reused only at the same revision and within five
    /// minutes.
    /// </summary>
    private readonly ConcurrentDictionary<(string Root, string Peer), ManifestListing> _manifestListings = new();
    private bool _disposed;
    private readonly ConcurrentDictionary<string, FileSystemWatcher> _watchers = new();
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _debounces = new();
    private readonly SemaphoreSlim _reconcileGate = new(1, 1);
    private readonly object _stateGate = new();
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Latest state and detail per root and peer. Statuses returns these values, and SetStatus also
    /// writes them to the store.
    /// </summary>
    private readonly ConcurrentDictionary<(string Root, string Peer), SyncedRootPeerStatus> _statuses = new();
    /// <summary>
    /// Transfer handle of an in-flight pull per root and relative path. ApplyRemoteChangeAsync
    /// ignores further changes for that path while the transfer is not terminal, and CommitIncoming
    /// removes the entry when it finishes.
    /// </summary>
    private readonly ConcurrentDictionary<(string Root, string Path), string> _pending = new();
    /// <summary>
    /// Paths whose stored record ObserveFile replaced, so the next ScanAndPublishAsync publishes
    /// them even when it only publishes changes. Every method that reads or writes this plain set
    /// holds _stateGate.
    /// </summary>
    private readonly HashSet<(string Root, string Path)> _observedChanges = new();
    /// <summary>
    /// Time of the last archive prune per root; it limits PruneArchives to once per
    /// ArchivePruneInterval.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _lastArchivePrune = new(StringComparer.Ordinal);
    private Timer? _reconcileTimer;
    /// <summary>
    /// SetStatus raises this while still holding _stateGate; other callers raise it after releasing
    /// the lock.
    /// </summary>
    public event Action? RootsChanged;

    public SyncedRootService(
        SyncedRootStore store,
        PairedPeerStore peers,
        Protocol.LanClient client,
        FileTransferService transfers,
        ILogger<SyncedRootService> logger,
        Func<(string DeviceId, string DisplayName)> localIdentity,
        string incomingRootDirectory)
    {
        _store = store;
        _peers = peers;
        _client = client;
        _transfers = transfers;
        _logger = logger;
        _localIdentity = localIdentity;
        _incomingRootDirectory = incomingRootDirectory;
        // Lets the transfer service ask this class which local file, if any, a peer's synced-file
        // pull may read. Returning null refuses the pull.
        _transfers.SyncedRootPathResolver = ResolveSourcePath;
        // Restores saved statuses on startup. Any state other than Conflict or Paused becomes
        // Waiting, so no peer shows Connected or Synced before it has answered again.
        foreach (var status in _store.Statuses())
            _statuses[(status.RootId, status.PeerDeviceId)] = status with
            {
                State = status.State is "Conflict" or "Paused" ? status.State : "Waiting"
            };
    }

    public void Start()
    {
        // The fallback incoming folder must exist before peers' groups can be attached beneath it.
        Directory.CreateDirectory(_incomingRootDirectory);
        // Watchers are created only for roots that pass IsActive, so paused roots and roots under
        // review stay unwatched.
        foreach (var root in Roots()) EnsureWatcher(root);
        // ??= stops a second Start from adding another timer. The first full reconcile runs ten
        // seconds after start, then every 45 seconds. The callback discards the returned task;
        // ReconcileAsync catches its own failures, and overlapping ticks return at once on
        // _reconcileGate.
        _reconcileTimer ??= new Timer(_ => _ = ReconcileAsync(_lifetime.Token), null,
            TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(45));
    }

    public IReadOnlyList<SyncedRoot> Roots() => _store.Roots();
    public IReadOnlyList<SyncedRootPeerStatus> Statuses() => _statuses.Values.ToArray();

    /// <summary>
    /// Pausing removes the watcher and cancels any pending debounced scan, but leaves files, store
    /// records and tombstones in place. Resuming re-announces the group and publishes every file,
    /// not only changed ones, because edits made while paused were not watched.
    /// </summary>
    public async Task SetPausedAsync(string rootId, bool paused, CancellationToken ct)
    {
        SyncedRoot? root;
        lock (_stateGate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            _store.SetPaused(rootId, paused);
            root = _store.GetRoot(rootId);
            if (paused)
            {
                if (_watchers.TryRemove(rootId, out var watcher)) watcher.Dispose();
                // Cancel can hit a source that the debounce task already disposed in its finally
                // block, so that exception is swallowed.
                if (_debounces.TryRemove(rootId, out var debounce)) { try { debounce.Cancel(); } catch (ObjectDisposedException) { } }
            }
            else EnsureWatcher(root);
            // Every listed member still paired gets a status; SetStatus itself also forces Paused
            // while the stored root is paused.
            foreach (var peerId in root.PeerDeviceIds)
            {
                var peer = _peers.Get(peerId);
                if (peer is not null)
                    SetStatus(root, peer, paused ? "Paused" : "Waiting", paused
                        ? "Paused on this device; files are kept." : "Resuming sync.");
            }
        }
        RootsChanged?.Invoke();
        // Announcing and publishing run after the lock is released, so other callers are not
        // blocked while messages are sent.
        if (!paused)
        {
            await AnnounceRootAsync(root, ct).ConfigureAwait(false);
            await ScanAndPublishAsync(root, true, ct).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// AnnounceRootAsync compares this by exact text. A peer rejecting with this reason is shown as
    /// Removed rather than as an error, so the wording must be identical on every device.
    /// </summary>
    public const string RemovedReason = "Removed on this device.";

    /// <summary>
    /// Forgets all in-memory state for the group, then marks it removed in the store with the
    /// current time. AcceptRoot and AcceptConfiguration later refuse announcements for a removed
    /// id.
    /// </summary>
    public Task RemoveAsync(string rootId, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        lock (_stateGate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (_store.GetRoot(rootId) is null) throw new ArgumentException("Sync configuration not found.", nameof(rootId));
            if (_watchers.TryRemove(rootId, out var watcher)) watcher.Dispose();
            if (_debounces.TryRemove(rootId, out var debounce)) { try { debounce.Cancel(); } catch (ObjectDisposedException) { } }
            // Statuses and pending pulls are keyed by root, so entries are picked out by key
            // before removal.
            foreach (var key in _statuses.Keys.Where(k => k.Root == rootId).ToArray()) _statuses.TryRemove(key, out _);
            foreach (var key in _pending.Keys.Where(k => k.Root == rootId).ToArray()) _pending.TryRemove(key, out _);
            _observedChanges.RemoveWhere(k => k.Root == rootId);
            _lastArchivePrune.TryRemove(rootId, out _);
            _store.RemoveRoot(rootId, DateTimeOffset.UtcNow);
        }
        RootsChanged?.Invoke();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Drops the current watcher before saving; EnsureWatcher then recreates it only if the new
    /// configuration passes IsActive. A group put under review, or one that no longer lists this
    /// device, therefore ends up unwatched. Each member's status is reset to Needs review or
    /// Waiting to match.
    /// </summary>
    private void SaveConfiguration(SyncedRoot root)
    {
        if (_watchers.TryRemove(root.RootId, out var watcher)) watcher.Dispose();
        _store.UpsertRoot(root);
        foreach (var peerId in root.PeerDeviceIds)
        {
            var peer = _peers.Get(peerId);
            if (peer is not null)
                SetStatus(root, peer, root.NeedsReview ? "Needs review" : "Waiting", root.NeedsReview
                    ? "Compare existing copies and choose the starting contents before syncing." : "Connecting.");
        }
        EnsureWatcher(root);
    }

    /// <summary>
    /// True only when the stored root exists, is neither paused nor under review, has the same
    /// ConfigurationRevision as the caller's copy, and lists this device. Example: a scan that
    /// captured revision 3 stops publishing as soon as revision 4 is stored, even if nothing else
    /// changed.
    /// </summary>
    private bool IsActive(SyncedRoot root)
    {
        var current = _store.GetRoot(root.RootId);
        return current is not null && !current.IsPaused && !current.NeedsReview
            && current.ConfigurationRevision == root.ConfigurationRevision
            && current.PeerDeviceIds.Contains(_localIdentity().DeviceId);
    }

    /// <summary>
    /// No same-folder placement and no per-device destinations, so this creates an unrevisioned
    /// group.
    /// </summary>
    public Task<SyncedRoot> AddAsync(string sourcePath, IReadOnlyList<string> peerDeviceIds, CancellationToken ct)
        => AddAsync(sourcePath, peerDeviceIds, false, ct);

    /// <summary>
    /// With useSameFolderOnPeers, peers that trust this device place the group at the identical
    /// absolute path (see ResolveIncomingRoot).
    /// </summary>
    public async Task<SyncedRoot> AddAsync(
        string sourcePath, IReadOnlyList<string> peerDeviceIds, bool useSameFolderOnPeers, CancellationToken ct)
        => await AddCoreAsync(sourcePath, peerDeviceIds, useSameFolderOnPeers, new Dictionary<string, string>(), ct).ConfigureAwait(false);

    /// <summary>
    /// The mapping's keys become the member list. AddCoreAsync adds this device with its own folder
    /// as destination, and a new mapped group starts in review.
    /// </summary>
    public Task<SyncedRoot> AddMappedAsync(
        string sourcePath, IReadOnlyDictionary<string, string> destinationFolders, CancellationToken ct)
        => AddCoreAsync(sourcePath, destinationFolders.Keys.ToArray(), false, destinationFolders, ct);

    private async Task<SyncedRoot> AddCoreAsync(
        string sourcePath, IReadOnlyList<string> peerDeviceIds, bool useSameFolderOnPeers,
        IReadOnlyDictionary<string, string> destinationFolders, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(sourcePath)) throw new ArgumentException("Choose a file or folder to sync.", nameof(sourcePath));
        var full = Path.GetFullPath(sourcePath);
        var isFile = File.Exists(full);
        if (!isFile && !Directory.Exists(full)) throw new FileNotFoundException("The selected file or folder no longer exists.", full);
        // Single-file roots may not be symbolic links; the user is asked to pick the link's target
        // instead.
        if (isFile && (File.GetAttributes(full) & FileAttributes.ReparsePoint) != 0)
            throw new ArgumentException("Select the file this symbolic link points to, so syncing preserves the link.");
        var local = _localIdentity();
        // Blank or unpaired ids are dropped without error, this device is appended, and duplicates
        // are removed. Fewer than two entries means no paired remote device remains.
        var peers = peerDeviceIds.Where(id => !string.IsNullOrWhiteSpace(id) && _peers.Get(id) is not null)
            .Append(local.DeviceId).Distinct(StringComparer.Ordinal).ToArray();
        if (peers.Length < 2) throw new InvalidOperationException("Pair at least one other device before creating a synced root.");
        var mapped = new Dictionary<string, string>(destinationFolders, StringComparer.Ordinal);
        // Every destination is checked against the platform of the device that will use it, using
        // Windows rules when that peer reports "windows".
        foreach (var (id, destination) in mapped)
        {
            var peer = _peers.Get(id) ?? throw new ArgumentException("Select a paired device.");
            if (!SyncPathPolicy.IsValidDestination(destination, peer.Platform == "windows"))
                throw new ArgumentException($"Choose a valid folder for {peer.DisplayName} ({peer.Platform}). Use ~/ for that device's home folder.");
        }
        // A single file is synced through its containing folder, and SingleFileName restricts
        // which entry inside that folder counts.
        var localPath = isFile ? Path.GetDirectoryName(full)! : full;
        // In mapped groups this device's destination is its own folder, so DestinationFolders keys
        // equal PeerDeviceIds, which AcceptConfiguration on peers requires.
        if (mapped.Count > 0) mapped[local.DeviceId] = localPath;
        SyncedRoot root;
        lock (_stateGate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            // A group is identified by folder plus single-file name, so two different files in one
            // folder can each be their own group.
            var existing = Roots().FirstOrDefault(r => string.Equals(r.LocalPath, localPath, PathComparison) && string.Equals(r.SingleFileName, isFile ? Path.GetFileName(full) : null, PathComparison));
            if (existing is not null)
            {
                var membershipChanged = !existing.PeerDeviceIds.Order().SequenceEqual(peers.Order());
                // A change counts when members differ, when the same-folder flag differs in an
                // unmapped request, or when any remote destination differs. This device's own
                // destination is left out of the comparison.
                var accepted = membershipChanged || (mapped.Count == 0 && existing.UseSameFolderOnPeers != useSameFolderOnPeers)
                    || !SameDestinations(existing.DestinationFolders.Where(p => p.Key != local.DeviceId).ToDictionary(), mapped.Where(p => p.Key != local.DeviceId).ToDictionary());
                root = existing;
                // An owned mapped group still at revision 0 is also rewritten, which turns it into
                // a reviewed group even with no visible change.
                if (accepted || (mapped.Count > 0 && existing.ConfigurationRevision == 0 && existing.OwnerDeviceId == local.DeviceId))
                {
                    // Only the owner reconfigures, and only through the mapped form; an unmapped
                    // request that changes anything is refused.
                    if (existing.OwnerDeviceId != local.DeviceId) throw new InvalidOperationException("Change this sync group's devices and folders on the device that created it.");
                    if (mapped.Count == 0) throw new InvalidOperationException("This folder already syncs with other devices. Change them with Send to device… → Keep in sync at chosen folders on my devices.");
                    // Each accepted change moves to the next revision and back into review, and
                    // checked makes an overflowing revision throw instead of wrapping. Devices
                    // that were members before stay in PreviousPeerDeviceIds, so AnnounceRootAsync
                    // still reaches removed devices.
                    root = existing with
                    {
                        PeerDeviceIds = peers,
                        DestinationFolders = mapped,
                        UseSameFolderOnPeers = false,
                        ConfigurationRevision = checked(existing.ConfigurationRevision + 1),
                        NeedsReview = true,
                        PreviousPeerDeviceIds = existing.PreviousPeerDeviceIds.Union(existing.PeerDeviceIds).ToArray()
                    };
                    SaveConfiguration(root);
                }
            }
            else
            {
                // Mapped groups start at revision 1 under review. Unmapped groups start at
                // revision 0, which uses the attach protocol and begins syncing without review.
                root = new SyncedRoot
                {
                    DisplayName = Path.GetFileName(full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)),
                    LocalPath = localPath, SingleFileName = isFile ? Path.GetFileName(full) : null,
                    PeerDeviceIds = peers, UseSameFolderOnPeers = useSameFolderOnPeers,
                    DestinationFolders = mapped, OwnerDeviceId = local.DeviceId,
                    ConfigurationRevision = mapped.Count > 0 ? 1 : 0,
                    NeedsReview = mapped.Count > 0
                };
                // Throws if the new item is inside, contains or equals an existing synced item,
                // before anything is persisted.
                RejectOverlap(root);
                _store.UpsertRoot(root);
                EnsureWatcher(root);
            }
        }
        RootsChanged?.Invoke();
        // For a group under review IsActive fails, so ScanAndPublishAsync returns without scanning
        // and only the announcement takes effect.
        await AnnounceRootAsync(root, ct).ConfigureAwait(false);
        await ScanAndPublishAsync(root, true, ct).ConfigureAwait(false);
        return root;
    }

    /// <summary>
    /// Handles only sync-group envelopes and returns null for every other kind. The sender must be
    /// paired, the MAC must verify with that pair's secret, and RefreshExistingRoute must accept
    /// the sighting; otherwise the envelope is dropped silently. Review requests and setup messages
    /// get a signed reply, while change messages get none.
    /// </summary>
    public async Task<CyriNixEnvelope?> HandleEnvelopeAsync(CyriNixEnvelope envelope, CancellationToken ct)
    {
        if (envelope.Kind is not (EnvelopeKind.SyncedRootAttach or EnvelopeKind.SyncedRootConfigure
            or EnvelopeKind.SyncedRootReviewRequest or EnvelopeKind.SyncedRootChange or EnvelopeKind.SyncedRootMappingChange)) return null;
        var peer = _peers.Get(envelope.SenderDeviceId);
        if (peer is null || !EnvelopeCodec.VerifyMac(envelope, peer.SharedSecret)) return null;
        if (!_peers.RefreshExistingRoute(peer.DeviceId, peer.SharedSecret, host: null,
            authenticatedLastSeenUtc: DateTimeOffset.UtcNow)) return null;
        if (envelope.Kind == EnvelopeKind.SyncedRootReviewRequest)
        {
            var reply = await HandleReviewAsync(peer, envelope.Body, ct).ConfigureAwait(false);
            return SignedFor(peer, EnvelopeKind.SyncedRootReviewResponse, reply);
        }
        // Configure carries a revisioned setup and goes to AcceptConfiguration; Attach is the
        // revision-0 form handled by AcceptRoot. A body that cannot be parsed gets an Ok=false ack
        // with the reason "malformed".
        if (envelope.Kind is EnvelopeKind.SyncedRootAttach or EnvelopeKind.SyncedRootConfigure)
        {
            var attach = Deserialize<SyncedRootAttachBody>(envelope.Body);
            var ack = attach is null ? new SyncedRootAttachAckBody { Ok = false, Reason = "malformed" }
                : envelope.Kind == EnvelopeKind.SyncedRootConfigure ? AcceptConfiguration(peer, attach)
                : AcceptRoot(peer, attach);
            // The ack is rebuilt so it always advertises MappingVersion 2, which the sender's
            // AnnounceRootAsync compares against the version it needs.
            return SignedFor(peer, EnvelopeKind.SyncedRootAttachAck, new SyncedRootAttachAckBody
            {
                RootId = ack.RootId,
                Ok = ack.Ok,
                Reason = ack.Reason,
                MappingVersion = 2,
                ResolvedFolder = ack.ResolvedFolder
            });
        }
        if (envelope.Kind is EnvelopeKind.SyncedRootChange or EnvelopeKind.SyncedRootMappingChange)
        {
            // A change body that fails to parse is ignored.
            var change = Deserialize<SyncedRootChangeBody>(envelope.Body);
            if (change is not null)
                await ApplyRemoteChangeAsync(peer, change, ct).ConfigureAwait(false);
        }
        return null;
    }

    /// <summary>
    /// The transfer service calls this when a peer pulls a synced file; returning null refuses the
    /// pull. The peer must be a member of an unpaused group. A pull carrying a review token is
    /// checked by ResolveReviewSource instead. Otherwise the group must be out of review and, for
    /// revisioned groups, the request must name the current revision, so peers on an older
    /// configuration cannot read files.
    /// </summary>
    private string? ResolveSourcePath(PairedPeer peer, FilePullRequestBody request)
    {
        if (string.IsNullOrWhiteSpace(request.SyncRootId) || string.IsNullOrWhiteSpace(request.SyncRelativePath)) return null;
        var root = _store.GetRoot(request.SyncRootId);
        if (root is null || root.IsPaused || !root.PeerDeviceIds.Contains(peer.DeviceId, StringComparer.Ordinal)) return null;
        if (request.SyncReviewToken is not null) return ResolveReviewSource(root, peer, request);
        if (root.NeedsReview || (root.ConfigurationRevision > 0 && request.SyncConfigurationRevision != root.ConfigurationRevision)) return null;
        // The relative path is resolved with the same link and containment checks used for writes,
        // and only existing files are served.
        return TryResolveRelative(root, request.SyncRelativePath, out var path) && File.Exists(path) ? path : null;
    }

    /// <summary>
    /// Applies a revisioned configuration sent by a peer and returns the ack. Every rule failure
    /// becomes an Ok=false ack with a readable reason instead of an exception.
    /// </summary>
    private SyncedRootAttachAckBody AcceptConfiguration(PairedPeer peer, SyncedRootAttachBody attach)
    {
        SyncedRootAttachAckBody Reject(string reason) => new() { RootId = attach.RootId, Reason = reason };
        lock (_stateGate)
        {
            var local = _localIdentity().DeviceId;
            // A removed group stays removed; its id is refused before any other check.
            if (!string.IsNullOrWhiteSpace(attach.RootId) && _store.IsRemoved(attach.RootId))
                return Reject(RemovedReason);
            var existing = _store.GetRoot(attach.RootId);
            // Structural checks: revision at least 1, an id in GUID "N" form, an owner listed
            // among the members, a destination for exactly each member, and a single-file name
            // that normalizes to one path segment.
            if (_disposed || attach.ConfigurationRevision < 1 || !Guid.TryParseExact(attach.RootId, "N", out _)
                || attach.OwnerDeviceId is null || !attach.PeerDeviceIds.Contains(attach.OwnerDeviceId)
                || !attach.PeerDeviceIds.ToHashSet().SetEquals(attach.DestinationFolders.Keys)
                || (attach.SingleFileName is not null && (!TryNormalize(attach.SingleFileName, out var normalizedFile) || normalizedFile.Contains('/'))))
                return Reject("Invalid sync configuration.");
            if (existing is not null)
            {
                // Owner and single-file name are fixed for the life of a group.
                if (existing.OwnerDeviceId != attach.OwnerDeviceId || existing.SingleFileName != attach.SingleFileName)
                    return Reject("The sync owner or selected item cannot be changed by a peer.");
                // Older revisions are refused, so reordered or replayed setups cannot roll a group
                // back.
                if (attach.ConfigurationRevision < existing.ConfigurationRevision)
                    return Reject("This configuration is out of date.");
                // An identical revision is a re-announcement. It must match the stored group
                // exactly and come from a member, and the reply reports the current folder without
                // saving anything.
                if (attach.ConfigurationRevision == existing.ConfigurationRevision)
                {
                    if (!existing.PeerDeviceIds.Contains(peer.DeviceId) || !SameDestinations(existing.DestinationFolders, attach.DestinationFolders)
                        || existing.NeedsReview != attach.NeedsReview)
                        return Reject("Sync configuration does not match.");
                    return existing.IsPaused ? Reject("Sync is paused on this device.")
                        : new() { RootId = attach.RootId, Ok = true, ResolvedFolder = existing.LocalPath };
                }
            }
            // From here on the revision is newer, and only the owner may introduce it.
            if (attach.OwnerDeviceId != peer.DeviceId)
                return Reject("Waiting for the device that created this sync group.");
            // A group this device has never seen is accepted only in review, and only from a peer
            // trusted to choose destinations on this device.
            if (existing is null && (!attach.NeedsReview || !peer.TrustedForFileServe))
                return Reject("Authorize this device for the destination before reviewing a new sync group.");
            // When the new configuration leaves this device out, the group is stored in review
            // with the new members. That drops its watcher and stops syncing while local files
            // stay where they are, and the Ok reply's folder text tells the owner the files were
            // kept.
            if (!attach.PeerDeviceIds.Contains(local))
            {
                if (existing is null) return Reject("This device is not a member.");
                SaveConfiguration(existing with
                {
                    PeerDeviceIds = attach.PeerDeviceIds,
                    DestinationFolders = attach.DestinationFolders,
                    ConfigurationRevision = attach.ConfigurationRevision,
                    NeedsReview = true,
                    PreviousPeerDeviceIds = attach.PreviousPeerDeviceIds
                });
                return new() { RootId = attach.RootId, Ok = true, ResolvedFolder = "Removed from sync; local files are kept." };
            }
            // Path errors become a rejection with the exception text as the reason.
            string localPath; try { localPath = ResolveIncomingRoot(peer, attach, attach.DisplayName); }
            catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException) { return Reject(ex.Message); }
            // A different resolved folder means the group would move on this device, which needs
            // review and a trusted sender.
            var moved = existing is not null && !string.Equals(localPath, existing.LocalPath, PathComparison);
            if (moved && (!attach.NeedsReview || !peer.TrustedForFileServe))
                return Reject("The new destination needs authorization and review.");
            // A newer revision that changes members or destinations outside review is refused; one
            // that only raises the revision, as when the owner finishes a review, passes. Example:
            // stored revision 3 in review, incoming revision 4 with NeedsReview false and
            // identical members and folders passes here and starts syncing.
            if (existing is not null && !attach.NeedsReview
                && (!SameDestinations(existing.DestinationFolders, attach.DestinationFolders) || !existing.PeerDeviceIds.ToHashSet().SetEquals(attach.PeerDeviceIds)))
                return Reject("Review the changed configuration first.");
            // Built fresh from the message, keeping only the creation time from the stored copy.
            var root = new SyncedRoot
            {
                RootId = attach.RootId,
                DisplayName = attach.DisplayName,
                LocalPath = localPath,
                SingleFileName = attach.SingleFileName,
                OwnerDeviceId = attach.OwnerDeviceId,
                PeerDeviceIds = attach.PeerDeviceIds,
                DestinationFolders = attach.DestinationFolders,
                ConfigurationRevision = attach.ConfigurationRevision,
                NeedsReview = attach.NeedsReview,
                PreviousPeerDeviceIds = attach.PreviousPeerDeviceIds,
                CreatedUtc = existing?.CreatedUtc ?? DateTimeOffset.UtcNow
            };
            // Overlap with other groups is checked before the folder is created; failures are
            // returned as rejection reasons.
            try { RejectOverlap(root); Directory.CreateDirectory(localPath); }
            catch (Exception ex) when (ex is InvalidOperationException or IOException or UnauthorizedAccessException) { return Reject(ex.Message); }
            // After a move, the old file records describe another folder, so this group's manifest
            // is cleared.
            if (moved) _store.ClearManifest(root.RootId);
            SaveConfiguration(root);
            // Groups under review keep the Needs review status that SaveConfiguration set.
            if (!root.NeedsReview) SetStatus(root, peer, "Connected", localPath);
            RootsChanged?.Invoke();
            // When the previously stored group was paused, the reply reports the pause even though
            // the configuration was saved.
            return existing?.IsPaused == true ? Reject("Sync is paused on this device.")
                : new() { RootId = root.RootId, Ok = true, ResolvedFolder = localPath };
        }
    }

    /// <summary>
    /// Handles the revision-0 attach, using short reason codes except for pause, removal and path
    /// errors. It never changes an existing group: it either creates one or confirms that the
    /// stored one matches.
    /// </summary>
    private SyncedRootAttachAckBody AcceptRoot(PairedPeer peer, SyncedRootAttachBody attach)
    {
        lock (_stateGate)
        {
            if (_disposed) return new() { RootId = attach.RootId, Ok = false, Reason = "stopping" };
            if (!string.IsNullOrWhiteSpace(attach.RootId) && _store.IsRemoved(attach.RootId))
                return new() { RootId = attach.RootId, Ok = false, Reason = RemovedReason };
            var local = _localIdentity();
            // Both this device and the sender must be listed as members.
            if (string.IsNullOrWhiteSpace(attach.RootId) || !attach.PeerDeviceIds.Contains(local.DeviceId, StringComparer.Ordinal)
                || !attach.PeerDeviceIds.Contains(peer.DeviceId, StringComparer.Ordinal))
                return new() { RootId = attach.RootId, Ok = false, Reason = "not-a-member" };
            // Same id and file-name rules as AcceptConfiguration.
            if (!Guid.TryParseExact(attach.RootId, "N", out _) || (attach.SingleFileName is not null && (!TryNormalize(attach.SingleFileName, out var normalizedFile) || normalizedFile.Contains('/'))))
                return new() { RootId = attach.RootId, Ok = false, Reason = "invalid-root-or-file-name" };
            var mapping = attach.DestinationFolders.Count > 0;
            var existing = _store.GetRoot(attach.RootId);
            // With a mapping, this rejects when the group is new and the sender is not trusted,
            // when this device has no destination, or when the mapping's keys differ from the
            // members. Because && binds tighter than ||, the trust test applies only to new
            // groups.
            if (mapping && (existing is null && !peer.TrustedForFileServe || !attach.DestinationFolders.ContainsKey(local.DeviceId) || !attach.PeerDeviceIds.ToHashSet().SetEquals(attach.DestinationFolders.Keys)))
                return new() { RootId = attach.RootId, Ok = false, Reason = "destination-not-authorized" };
            // An attach never downgrades a group already in the revisioned protocol; the reason
            // asks the sender to update.
            if (existing?.ConfigurationRevision > 0) return new() { RootId = attach.RootId, Ok = false, Reason = "Update CyriNix for reviewed sync." };
            if (existing?.IsPaused == true) return new() { RootId = attach.RootId, Ok = false, Reason = "Sync is paused on this device." };
            // An existing group confirms only when members, destinations and single-file name all
            // match and the sender is a member.
            if (existing is not null && (!existing.PeerDeviceIds.Contains(peer.DeviceId, StringComparer.Ordinal) || !SameDestinations(existing.DestinationFolders, attach.DestinationFolders) || !existing.PeerDeviceIds.ToHashSet().SetEquals(attach.PeerDeviceIds) || existing.SingleFileName != attach.SingleFileName))
                return new() { RootId = attach.RootId, Ok = false, Reason = "root-configuration-mismatch" };
            if (existing is null)
            {
                // A new mapped group can only come from its owner.
                if (mapping && attach.OwnerDeviceId != peer.DeviceId)
                    return new() { RootId = attach.RootId, Ok = false, Reason = "awaiting-originating-device" };
                // An absolute same-folder path is honoured only from a trusted sender, and only
                // when fully qualified.
                if (!mapping && !string.IsNullOrWhiteSpace(attach.SameFolderPath)
                    && (!peer.TrustedForFileServe || !Path.IsPathFullyQualified(attach.SameFolderPath)))
                    return new() { RootId = attach.RootId, Ok = false, Reason = "same-folder-not-authorized" };
                // The display name is sanitized for use as a folder name, with a fixed fallback
                // when it is blank.
                var safeName = SafeFileNames.Sanitize(string.IsNullOrWhiteSpace(attach.DisplayName) ? "Synced item" : attach.DisplayName);
                string localPath; try { localPath = ResolveIncomingRoot(peer, attach, safeName); }
                catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException) { return new() { RootId = attach.RootId, Ok = false, Reason = ex.Message }; }
                existing = new SyncedRoot
                {
                    RootId = attach.RootId,
                    DisplayName = attach.DisplayName,
                    LocalPath = localPath,
                    SingleFileName = attach.SingleFileName,
                    PeerDeviceIds = attach.PeerDeviceIds,
                    UseSameFolderOnPeers = !mapping && !string.IsNullOrWhiteSpace(attach.SameFolderPath),
                    DestinationFolders = attach.DestinationFolders,
                    OwnerDeviceId = attach.OwnerDeviceId
                };
                try { RejectOverlap(existing); Directory.CreateDirectory(localPath); }
                catch (Exception ex) when (ex is InvalidOperationException or IOException or UnauthorizedAccessException) { return new() { RootId = attach.RootId, Ok = false, Reason = ex.Message }; }
                // Persisted and watched at once, since revision-0 groups sync without review.
                _store.UpsertRoot(existing); EnsureWatcher(existing); RootsChanged?.Invoke();
            }
            // The stored folder is returned so the sender can show, as the peer's status detail,
            // where the files landed.
            return new() { RootId = attach.RootId, Ok = true, MappingVersion = 1, ResolvedFolder = existing.LocalPath };
        }
    }

    /// <summary>
    /// Runs entirely under _stateGate and returns a completed task. A file is not downloaded here;
    /// it is queued with the transfer service, whose commit callback is CommitIncoming. Invalid,
    /// stale or unrelated changes are dropped without reply.
    /// </summary>
    private Task ApplyRemoteChangeAsync(PairedPeer peer, SyncedRootChangeBody change, CancellationToken ct)
    {
        string destination;
        lock (_stateGate)
        {
            if (_disposed) return Task.CompletedTask;
            var root = _store.GetRoot(change.RootId);
            // The change must match the stored revision, come from a member and resolve to a
            // permitted path. Mapped groups also refuse changes without a version map.
            if (root is null || !IsActive(root) || root.ConfigurationRevision != change.ConfigurationRevision
                || !root.PeerDeviceIds.Contains(peer.DeviceId, StringComparer.Ordinal)
                || (root.DestinationFolders.Count > 0 && change.Version.Count == 0)
                || !TryResolveRelative(root, change.RelativePath, out destination))
                return Task.CompletedTask;
            // While a pull for the same path is still running, later changes for it are ignored;
            // the sender's periodic full publish sends the latest state again.
            if (_pending.TryGetValue((root.RootId, change.RelativePath), out var id)
                && _transfers.GetTransfer(id) is { IsTerminal: false }) return Task.CompletedTask;
            // Records any local edit not yet seen by a scan, so the version comparisons below
            // include it.
            ObserveFile(root, change.RelativePath, destination);
            var existing = CurrentVersion(root.RootId, change.RelativePath);
            var known = _store.GetFile(root.RootId, change.RelativePath);
            // Local content already has the announced hash, so only the version maps are merged
            // and nothing is transferred.
            if (known is not null && FileMatches(destination, known) && string.Equals(known.Sha256Hex, change.Sha256Hex, StringComparison.OrdinalIgnoreCase))
            {
                SaveVersion(known, SyncVersion.Merge(existing, change.Version));
                SetStatus(root, peer, "Synced", destination);
                return Task.CompletedTask;
            }
            // A local version that dominates the incoming one makes the change obsolete.
            if (existing.Count > 0 && change.Version.Count > 0 && SyncVersion.Dominates(existing, change.Version))
                return Task.CompletedTask;
            string? staged = null;
            try
            {
                if (change.Deleted)
                {
                    // A deletion meets a local edit when the deletion's version does not dominate
                    // the local one and the file still exists. In that case the file stays, the
                    // merged version is stored so later messages compare against both histories,
                    // and the peer is marked Conflict.
                    if (existing.Count > 0 && !SyncVersion.Dominates(change.Version, existing) && File.Exists(destination))
                    {
                        SaveVersion(_store.GetFile(root.RootId, change.RelativePath), SyncVersion.Merge(existing, change.Version));
                        SetStatus(root, peer, "Conflict", "Kept a local edit that conflicts with a deletion on another device.");
                    }
                    else
                    {
                        // Otherwise the local file moves to a fresh trash folder, and the deletion
                        // is recorded as a tombstone with the sender's operation id and version,
                        // which this device's scans then publish as well.
                        if (File.Exists(destination)) PreserveFile(root, destination, TrashDirectory, change.RelativePath);
                        _store.Tombstone(new SyncedRootTombstone
                        {
                            RootId = root.RootId,
                            RelativePath = change.RelativePath,
                            OperationId = change.OperationId,
                            DeletedUtcMs = change.ModifiedUtcMs,
                            Version = change.Version
                        });
                    }
                }
                else
                {
                    // A non-deletion without a hash cannot be verified, so it is skipped.
                    if (string.IsNullOrWhiteSpace(change.Sha256Hex)) return Task.CompletedTask;
                    // The download goes to a private GUID folder inside the root, so installing is
                    // a move within the root rather than a copy from elsewhere.
                    staged = ReviewStagingFolder(root);
                    var handle = _transfers.PullSyncedFileAsync(peer.DeviceId, root.RootId,
                        change.RelativePath, staged,
                        committed => CommitIncoming(root, peer, change, committed, destination), ct,
                        root.ConfigurationRevision, null);
                    // The handle is remembered so the in-flight check above can find it.
                    _pending[(root.RootId, change.RelativePath)] = handle;
                }
            }
            catch (Exception ex)
            {
                // A failure before the transfer takes over removes the staging folder and shows
                // the error on the peer's status.
                if (staged is not null) DeleteStagingFolder(root, staged);
                SetStatus(root, peer, "Needs attention", ex.Message);
                _logger.LogDebug(ex, "Unable to pull changed synced file {Path} from {Peer}.", change.RelativePath, peer.DisplayName);
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Transfer commit callback for a pulled file, run under _stateGate. It returns the installed
    /// path or the conflict copy's path. Any exception marks the peer Needs attention and is
    /// rethrown to the transfer.
    /// </summary>
    private string? CommitIncoming(SyncedRoot root, PairedPeer peer, SyncedRootChangeBody change, string staged, string destination)
    {
        lock (_stateGate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            try
            {
                // Everything is checked again, because the group, the file or the destination may
                // have changed during the download.
                if (!IsActive(root)) throw new IOException("Sync is paused on this device; files are kept.");
                var info = new FileInfo(staged);
                // Size and SHA-256 must match the announcement. A mismatch means the sender's file
                // changed mid-transfer, and its newer change arrives as a separate message.
                if (info.Length != change.SizeBytes || !string.Equals(HashFile(staged), change.Sha256Hex, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("The source changed during transfer; waiting for its next update.");
                // Rebinds destination, so a folder replaced by a link during the transfer is
                // refused.
                if (!TryResolveRelative(root, change.RelativePath, out destination))
                    throw new IOException("The destination path changed or is a symbolic link.");
                ObserveFile(root, change.RelativePath, destination);
                var local = CurrentVersion(root.RootId, change.RelativePath);
                // A local edit recorded during the download that dominates the incoming version
                // cancels the install.
                if (local.Count > 0 && change.Version.Count > 0 && SyncVersion.Dominates(local, change.Version))
                    throw new IOException("A newer local version superseded this transfer.");
                // When neither history dominates, the downloaded copy goes to the conflict folder
                // and the local file is left as it is. The merged version is saved on the file
                // record, or on a new tombstone when the path has no record. Example: with neither
                // version map dominating the other, the local file stays, the download lands in a
                // new conflict subfolder, and that path is returned.
                if (local.Count > 0 && !SyncVersion.Dominates(change.Version, local))
                {
                    var copy = PreserveFile(root, staged, ConflictDirectory, change.RelativePath);
                    var merged = SyncVersion.Merge(local, change.Version);
                    var known = _store.GetFile(root.RootId, change.RelativePath);
                    if (known is not null) SaveVersion(known, merged);
                    else _store.Tombstone(new SyncedRootTombstone
                    {
                        RootId = root.RootId, RelativePath = change.RelativePath, OperationId = Guid.NewGuid().ToString("N"),
                        DeletedUtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Version = merged
                    });
                    SetStatus(root, peer, "Conflict",
                        "Both edits are preserved. Review .cyrinix-conflicts, then save the version you want in the synced file.");
                    return copy;
                }
                // Parent folders are created for new paths. An existing target is replaced, with
                // its old content moved to a new trash folder.
                Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                InstallStaged(staged, destination, () => ArchivePath(root, TrashDirectory, change.RelativePath));
                // The record takes the sender's operation id and version map; since the installed
                // content then matches it, the next scan does not treat the file as a local edit.
                _store.UpsertFile(new SyncedRootFile
                {
                    RootId = root.RootId, RelativePath = change.RelativePath, Sha256Hex = change.Sha256Hex,
                    SizeBytes = change.SizeBytes, ModifiedUtcMs = change.ModifiedUtcMs,
                    OperationId = change.OperationId, Version = change.Version
                });
                SetStatus(root, peer, "Synced", destination);
                return destination;
            }
            catch (Exception ex)
            {
                SetStatus(root, peer, "Needs attention", ex.Message);
                throw;
            }
            finally
            {
                // Runs on both success and failure: the path becomes pullable again and the
                // staging folder is deleted. A conflict copy was already moved out, so it
                // survives, and DeleteArchiveFolder only removes direct children of the staging
                // folder.
                _pending.TryRemove((root.RootId, change.RelativePath), out _);
                DeleteStagingFolder(root, Path.GetDirectoryName(staged)!);
            }
        }
    }

    /// <summary>
    /// Keeps one watcher per active root whose folder exists. Folder roots also watch subfolders,
    /// while single-file roots watch only their folder and ShouldObserve narrows events to the one
    /// file. Events never scan directly; they go through Debounce.
    /// </summary>
    private void EnsureWatcher(SyncedRoot root)
    {
        lock (_stateGate)
        {
            if (_disposed || !IsActive(root) || _watchers.ContainsKey(root.RootId) || !Directory.Exists(root.LocalPath)) return;
            var watcher = new FileSystemWatcher(root.LocalPath)
            {
                IncludeSubdirectories = string.IsNullOrWhiteSpace(root.SingleFileName),
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                               | NotifyFilters.Size | NotifyFilters.LastWrite,
                EnableRaisingEvents = true
            };
            FileSystemEventHandler handler = (_, e) => { if (ShouldObserve(root, e.FullPath)) Debounce(root.RootId); };
            watcher.Changed += handler; watcher.Created += handler; watcher.Deleted += handler;
            // A rename counts when either the old or the new name belongs to the root, so moving a
            // file in or out triggers a scan.
            watcher.Renamed += (_, e) => { if (ShouldObserve(root, e.FullPath) || ShouldObserve(root, e.OldFullPath)) Debounce(root.RootId); };
            // Only one watcher per root is kept; a duplicate is disposed.
            if (!_watchers.TryAdd(root.RootId, watcher)) watcher.Dispose();
        }
    }

    /// <summary>
    /// Coalesces watcher events into one scan per root: each event cancels the previous wait and
    /// starts a new one-second delay. Example: fifty writes within half a second give one scan
    /// about a second after the last write. That scan publishes only changed files, and _lifetime
    /// cancels pending waits at disposal.
    /// </summary>
    private void Debounce(string rootId)
    {
        if (_disposed) return;
        var next = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        var token = next.Token;  // cached before Run: the task must survive the handoff.
        if (_debounces.TryGetValue(rootId, out var previous))
            try { previous.Cancel(); } catch (ObjectDisposedException) { }
        _debounces[rootId] = next;
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(1), token).ConfigureAwait(false);
                // The stored root is read again, so the scan uses the current configuration and
                // IsActive decides whether to proceed.
                if (_store.GetRoot(rootId) is { } root)
                    await ScanAndPublishAsync(root, false, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { _logger.LogDebug(ex, "Synced-root scan failed."); }
            finally { next.Dispose(); }
        });
    }

    /// <summary>
    /// A full pass over all unpaused roots: recreate missing watchers, announce to peers, publish
    /// every file and tombstone, and prune archives. A failing root marks all its peers Needs
    /// attention and the pass moves on. Cancellation of ct leaves the loop and is logged by the
    /// outer catch.
    /// </summary>
    public async Task ReconcileAsync(CancellationToken ct)
    {
        // Never queue duplicate full scans.
        if (!await _reconcileGate.WaitAsync(0, ct).ConfigureAwait(false)) return;
        try
        {
            foreach (var root in Roots().Where(r => !r.IsPaused))
            {
                try
                {
                    EnsureWatcher(root);
                    var unreachable = await AnnounceRootAsync(root, ct).ConfigureAwait(false);
                    // Peers that did not answer the announcement are skipped when publishing, so
                    // they do not cost a timeout per file.
                    await ScanAndPublishAsync(root, true, ct, unreachable).ConfigureAwait(false);
                    PruneArchives(root, DateTime.UtcNow);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
                catch (Exception ex)
                {
                    foreach (var peerId in root.PeerDeviceIds)
                        if (_peers.Get(peerId) is { } peer)
                            SetStatus(root, peer, "Needs attention", ex.Message);
                    _logger.LogDebug(ex, "Could not reconcile synced root {Root}.", root.DisplayName);
                }
            }
        }
        catch (Exception ex) { _logger.LogDebug(ex, "Synced-root reconciliation failed."); }
        finally { _reconcileGate.Release(); }
    }

    /// <summary>
    /// Sends the current configuration to every other member; on the owner it also goes to former
    /// members, so removed devices learn they were dropped. Returns the peers that had no address,
    /// gave no valid reply, or threw. Stops early if the group was removed, paused or reconfigured
    /// while the loop waited on the network.
    /// </summary>
    private async Task<HashSet<string>> AnnounceRootAsync(
        SyncedRoot root, CancellationToken ct,
        IProgress<string>? progress = null)
    {
        var unreachable = new HashSet<string>(StringComparer.Ordinal);
        var local = _localIdentity();
        foreach (var peerId in root.PeerDeviceIds.Union(
            root.OwnerDeviceId == local.DeviceId ? root.PreviousPeerDeviceIds : Array.Empty<string>())
            .Where(id => id != local.DeviceId))
        {
            if (_disposed
                || _store.GetRoot(root.RootId) is not { } current
                || current.IsPaused
                || current.ConfigurationRevision != root.ConfigurationRevision)
                return unreachable;
            var peer = _peers.Get(peerId);
            if (peer is null) continue;
            // Progress text is reported only when a caller passes a reporter, as BeginReviewAsync
            // does.
            progress?.Report($"Checking sync support on {peer.DisplayName}…");
            // A peer without a known address cannot be contacted, so it counts as unreachable
            // until a route is learned.
            if (peer.LastKnownHost is null)
            {
                SetStatus(root, peer, "Waiting", "No peer address yet; will retry automatically.");
                unreachable.Add(peerId);
                continue;
            }
            var mapped = root.DestinationFolders.Count > 0;
            // SameFolderPath is sent only in the revision-0 protocol. A mapped group sends that
            // peer's destination, an unmapped same-folder group sends this device's path, and
            // revisioned groups rely on DestinationFolders alone.
            var body = new SyncedRootAttachBody
            {
                RootId = root.RootId,
                DisplayName = root.DisplayName,
                SingleFileName = root.SingleFileName,
                PeerDeviceIds = root.PeerDeviceIds,
                DestinationFolders = root.DestinationFolders,
                OwnerDeviceId = root.OwnerDeviceId,
                ConfigurationRevision = root.ConfigurationRevision,
                NeedsReview = root.NeedsReview,
                PreviousPeerDeviceIds = root.PreviousPeerDeviceIds,
                SameFolderPath = root.ConfigurationRevision > 0 ? null
                    : mapped ? root.DestinationFolders[peerId] : root.UseSameFolderOnPeers ? root.LocalPath : null
            };
            CyriNixEnvelope? reply;
            try
            {
                // Sends Configure for revisioned groups and Attach for revision 0, waiting up to
                // fifteen seconds for the reply.
                reply = await _client.SendAsync(
                    peer.LastKnownHost,
                    peer.LastKnownDataPort,
                    SignedFor(peer, root.ConfigurationRevision > 0 ? EnvelopeKind.SyncedRootConfigure
                        : EnvelopeKind.SyncedRootAttach, body),
                    waitForReply: true,
                    timeout: TimeSpan.FromSeconds(15),
                    ct: ct).ConfigureAwait(false);
                // Only an AttachAck from that same device, with a valid MAC and this root's id,
                // counts as an answer.
                var ack = reply?.Kind == EnvelopeKind.SyncedRootAttachAck
                    && reply.SenderDeviceId == peerId
                    && EnvelopeCodec.VerifyMac(reply, peer.SharedSecret)
                    ? Deserialize<SyncedRootAttachAckBody>(reply.Body) : null;
                if (ack is null || ack.RootId != root.RootId)
                {
                    unreachable.Add(peerId);
                    SetStatus(root, peer, "Waiting", "No verified sync setup reply. Update and restart CyriNix on this device, check that it is online, then refresh comparison.");
                    continue;
                }
                // Revisioned groups need MappingVersion 2 and mapped revision-0 groups need 1. An
                // older peer is marked Needs update but is not counted as unreachable.
                if (mapped && ack.MappingVersion < (root.ConfigurationRevision > 0 ? 2 : 1))
                {
                    SetStatus(root, peer, "Needs update", "Update CyriNix on this peer to support reviewed sync.");
                    continue;
                }
                if (!ack.Ok)
                {
                    // An exact RemovedReason means the peer removed the group itself and kept its
                    // files.
                    if (ack.Reason == RemovedReason)
                        SetStatus(root, peer, "Removed",
                            $"Removed on {peer.DisplayName}; its files were kept.");
                    else
                        SetStatus(root, peer, "Needs attention",
                            ack.Reason ?? "Sync setup was rejected.");
                    continue;
                }
                // A valid reply refreshes the peer's last-seen time; if the route cannot be
                // refreshed, the status is left unchanged.
                if (!_peers.RefreshExistingRoute(peer.DeviceId, peer.SharedSecret,
                    host: null, authenticatedLastSeenUtc: DateTimeOffset.UtcNow)) continue;
                // SetStatus does not let Connected replace an existing Conflict or Synced state.
                SetStatus(root, peer, root.NeedsReview ? "Needs review" : "Connected",
                    ack.ResolvedFolder ?? body.SameFolderPath ?? "CyriNix sync folder");
            }
            catch (Exception ex)
            {
                // Any exception, including a timeout, counts the peer as unreachable with a retry
                // message.
                unreachable.Add(peerId);
                SetStatus(root, peer, "Waiting", "Peer unavailable; will retry automatically.");
                _logger.LogDebug(ex, "Could not announce synced root {Root} to {Peer}.", root.DisplayName, peer.DisplayName);
            }
        }
        return unreachable;
    }

    /// <summary>
    /// Picks the local folder for a peer's group. First choice is this device's mapped destination,
    /// resolved against the user profile folder. Next is a trusted, fully qualified same-folder
    /// path. Otherwise the folder sits under the incoming root, named after the item plus the first
    /// eight characters of the root id. Example: display name Photos gives "Photos-" followed by
    /// those eight characters.
    /// </summary>
    private string ResolveIncomingRoot(PairedPeer peer, SyncedRootAttachBody attach, string safeName)
    {
        if (attach.DestinationFolders.TryGetValue(_localIdentity().DeviceId, out var mapped))
            return Path.GetFullPath(SyncPathPolicy.ResolveDestination(mapped, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), OperatingSystem.IsWindows()));
        if (peer.TrustedForFileServe && !string.IsNullOrWhiteSpace(attach.SameFolderPath)
            && Path.IsPathFullyQualified(attach.SameFolderPath))
        {
            var localPath = Path.GetFullPath(attach.SameFolderPath);
            Directory.CreateDirectory(localPath);
            return localPath;
        }
        return Path.Combine(_incomingRootDirectory, safeName + "-" + attach.RootId[..Math.Min(8, attach.RootId.Length)]);
    }

    /// <summary>
    /// Collects changes under _stateGate and sends them after releasing it. Every file on disk goes
    /// through ObserveFile, which records edits with a new operation id and an advanced version.
    /// Known files the scan no longer finds go through it too, which turns them into tombstones.
    /// With publishUnchanged every file is published; otherwise only files whose operation id
    /// changed in this scan or that ObserveFile flagged earlier. All tombstones go out on every
    /// scan.
    /// </summary>
    private async Task ScanAndPublishAsync(
        SyncedRoot root, bool publishUnchanged, CancellationToken ct,
        IReadOnlySet<string>? skipPeers = null)
    {
        var changes = new List<SyncedRootChangeBody>();
        lock (_stateGate)
        {
            if (_disposed || !IsActive(root) || !Directory.Exists(root.LocalPath)) return;
            var files = EnumerateFiles(root).ToArray();
            var previous = _store.Files(root.RootId).ToDictionary(f => f.RelativePath, PathComparer);
            var seen = new HashSet<string>(PathComparer);
            foreach (var file in files)
            {
                ct.ThrowIfCancellationRequested();
                var relative = NormalizeRelative(Path.GetRelativePath(root.LocalPath, file));
                if (IsInternal(relative)) continue;
                seen.Add(relative);
                if (!TryResolveRelative(root, relative, out var target)) continue;
                var before = _store.GetFile(root.RootId, relative);
                ObserveFile(root, relative, file);
                var after = _store.GetFile(root.RootId, relative);
                var observed = _observedChanges.Remove((root.RootId, relative));
                // Example: an unchanged file keeps its operation id, so a debounced scan skips it;
                // an edited file gets a new GUID from ObserveFile and is published. A path with no
                // record after observation is not published as a file.
                if (after is null || (!publishUnchanged && !observed && before?.OperationId == after.OperationId)) continue;
                changes.Add(ToChange(after, root.ConfigurationRevision));
            }
            // Known files absent from the scan are observed at their path, and ObserveFile
            // tombstones those that no longer exist.
            foreach (var file in previous.Values.Where(f => !seen.Contains(f.RelativePath)))
            {
                if (TryResolveRelative(root, file.RelativePath, out var target))
                    ObserveFile(root, file.RelativePath, target);
            }
            foreach (var tombstone in _store.Tombstones(root.RootId))
                changes.Add(new SyncedRootChangeBody
                {
                    RootId = root.RootId,
                    RelativePath = tombstone.RelativePath,
                    ConfigurationRevision = root.ConfigurationRevision,
                    OperationId = tombstone.OperationId,
                    ModifiedUtcMs = tombstone.DeletedUtcMs,
                    Deleted = true,
                    Version = tombstone.Version
                });
        }
        foreach (var change in changes)
            await BroadcastChangeAsync(root, change, ct, skipPeers).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends one change to every other member without waiting for replies. Failures are only
    /// logged, and the next full publish sends again. Stops at once if the group is no longer
    /// active.
    /// </summary>
    private async Task BroadcastChangeAsync(
        SyncedRoot root, SyncedRootChangeBody change, CancellationToken ct,
        IReadOnlySet<string>? skipPeers = null)
    {
        var local = _localIdentity();
        foreach (var peerId in root.PeerDeviceIds.Where(id => id != local.DeviceId))
        {
            if (_disposed || !IsActive(root)) return;
            if (skipPeers?.Contains(peerId) == true) continue;
            var peer = _peers.Get(peerId);
            if (peer?.LastKnownHost is null) continue;
            // In mapped groups a peer must have a status showing it accepted the configuration.
            // Peers with no status, or with Waiting, Needs attention or Needs update, are skipped.
            if (root.DestinationFolders.Count > 0 && (!_statuses.TryGetValue((root.RootId, peerId), out var status)
                || status.State is "Waiting" or "Needs attention" or "Needs update"))
                continue;
            try
            {
                await _client.SendAsync(peer.LastKnownHost, peer.LastKnownDataPort,
                    SignedFor(peer, root.ConfigurationRevision > 0 ? EnvelopeKind.SyncedRootMappingChange : EnvelopeKind.SyncedRootChange, change),
                    waitForReply: false, timeout: TimeSpan.FromSeconds(15), ct: ct).ConfigureAwait(false);
            }
            catch (Exception ex) { _logger.LogDebug(ex, "Could not publish synced change {Path} to {Peer}.", change.RelativePath, peer.DisplayName); }
        }
    }

    /// <summary>
    /// Each outgoing envelope gets a fresh nonce and timestamp, its body serialized as JSON, and a
    /// signature made with the receiving pair's shared secret.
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
            Body = JsonSerializer.Serialize(body)
        };
        EnvelopeCodec.Sign(envelope, peer.SharedSecret);
        return envelope;
    }

    /// <summary>
    /// Maps a relative path to an absolute path inside the root, or returns false. The path must
    /// normalize, lie outside the internal folders, match SingleFileName for single-file roots, and
    /// stay under LocalPath after Path.GetFullPath; a path such as ../x fails normalization or the
    /// containment check. No existing component between the file and the root may be a reparse
    /// point.
    /// </summary>
    private static bool TryResolveRelative(SyncedRoot root, string relative, out string path)
    {
        path = string.Empty;
        if (!TryNormalize(relative, out var normalized) || IsInternal(normalized)) return false;
        if (!string.IsNullOrWhiteSpace(root.SingleFileName) && !string.Equals(normalized, root.SingleFileName, PathComparison))
            return false;
        var candidate = Path.GetFullPath(Path.Combine(root.LocalPath, normalized.Replace('/', Path.DirectorySeparatorChar)));
        var parent = Path.GetFullPath(root.LocalPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        if (!candidate.StartsWith(parent + Path.DirectorySeparatorChar, PathComparison)
            && !string.Equals(candidate, parent, PathComparison)) return false;
        // Intermediate symbolic links could otherwise make a normalized relative path point outside the shared folder.
        for (var current = candidate; current is not null && !string.Equals(current, parent, PathComparison);
            current = Path.GetDirectoryName(current))
        {
            if ((File.Exists(current) || Directory.Exists(current))
                && (File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0) return false;
        }
        path = candidate;
        return true;
    }

    /// <summary>
    /// Folder roots are listed recursively without following reparse points. With
    /// IgnoreInaccessible false, an unreadable subfolder makes the enumeration throw. Because the
    /// listing is lazy, the error appears when the caller materializes it, and the whole scan
    /// fails.
    /// </summary>
    private static IEnumerable<string> EnumerateFiles(SyncedRoot root)
    {
        if (!string.IsNullOrWhiteSpace(root.SingleFileName))
        {
            var file = Path.Combine(root.LocalPath, root.SingleFileName);
            return File.Exists(file) ? new[] { file } : Array.Empty<string>();
        }
        return Directory.EnumerateFiles(root.LocalPath, "*", new EnumerationOptions
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = false,
            AttributesToSkip = FileAttributes.ReparsePoint
        });
    }

    /// <summary>
    /// Filters watcher paths, ignoring paths that fail normalization, internal folders and, for
    /// single-file roots, every other entry.
    /// </summary>
    private static bool ShouldObserve(SyncedRoot root, string path)
    {
        if (!TryNormalize(Path.GetRelativePath(root.LocalPath, path), out var relative)) return false;
        return !IsInternal(relative) && (string.IsNullOrWhiteSpace(root.SingleFileName)
            || string.Equals(relative, root.SingleFileName, PathComparison));
    }

    /// <summary>
    /// Splits on '/' because relative paths use forward slashes after normalization. A match on any
    /// segment excludes the whole subtree, and files ending in .pbpart are excluded too.
    /// </summary>
    private static bool IsInternal(string relative) =>
        relative.Split('/').Any(part => string.Equals(part, ConflictDirectory, PathComparison)
            || string.Equals(part, TrashDirectory, PathComparison)
            || string.Equals(part, StagingDirectory, PathComparison))
        || relative.EndsWith(".pbpart", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Starts or resumes a review on the owner. If the group is not already in review, or is at
    /// revision 0, the revision is raised and NeedsReview set. Saving drops the watcher, and the
    /// pause is cleared because RequireReview refuses paused groups. The announcement moves peers
    /// into review; then every device's manifest is read, with unreachable devices listed with
    /// their error instead of failing.
    /// </summary>
    public async Task<SyncReview> BeginReviewAsync(string rootId, CancellationToken ct, IProgress<string>? progress = null)
    {
        SyncedRoot root;
        lock (_stateGate)
        {
            root = _store.GetRoot(rootId) ?? throw new InvalidOperationException("Sync group not found.");
            if (root.OwnerDeviceId != _localIdentity().DeviceId)
                throw new InvalidOperationException("Review this group on the device that created it.");
            if (!root.NeedsReview || root.ConfigurationRevision == 0)
                root = root with { NeedsReview = true, ConfigurationRevision = checked(root.ConfigurationRevision + 1) };
            SaveConfiguration(root);
            _store.SetPaused(rootId, false);
        }
        await AnnounceRootAsync(root, ct, progress).ConfigureAwait(false);
        return await ReadReviewAsync(root, ct, allowUnavailable: true, progress).ConfigureAwait(false);
    }

    /// <summary>
    /// Guard used at each review step. The group must exist, be unpaused, be in review at exactly
    /// this revision and include this device; any failure is an IOException that the review flow
    /// reports.
    /// </summary>
    private SyncedRoot RequireReview(string rootId, long revision)
    {
        var root = _store.GetRoot(rootId);
        if (_disposed || root is null || root.IsPaused || !root.NeedsReview
            || root.ConfigurationRevision != revision || !root.PeerDeviceIds.Contains(_localIdentity().DeviceId))
            throw new IOException("This review is no longer current. Refresh the comparison.");
        return root;
    }

    /// <summary>
    /// This device's manifest for a review: the union of stored records, tombstones and files on
    /// disk, sorted ordinally so peers can page through it with an After cursor. Each path is
    /// observed first, so hashes and versions are current. A path that cannot be resolved aborts
    /// the whole manifest.
    /// </summary>
    private IReadOnlyList<SyncReviewCopy> LocalManifest(SyncedRoot root)
    {
        lock (_stateGate)
        {
            RequireReview(root.RootId, root.ConfigurationRevision);
            if (!Directory.Exists(root.LocalPath)) throw new IOException("The destination folder is unavailable.");
            var files = EnumerateFiles(root).ToArray();
            var knownPaths = _store.Files(root.RootId).Select(f => f.RelativePath)
                .Concat(_store.Tombstones(root.RootId).Select(f => f.RelativePath)).ToHashSet(StringComparer.Ordinal);
            foreach (var path in files)
            {
                var relative = NormalizeRelative(Path.GetRelativePath(root.LocalPath, path));
                if (!IsInternal(relative)) knownPaths.Add(relative);
            }
            var copies = new List<SyncReviewCopy>();
            foreach (var relative in knownPaths.Order(StringComparer.Ordinal))
            {
                if (!TryResolveRelative(root, relative, out var target))
                    throw new IOException("A selected path is a symbolic link or cannot be synced.");
                ObserveFile(root, relative, target);
                copies.Add(LocalCopy(root, relative));
            }
            // When any member runs Windows, two paths differing only by letter case would collide
            // there, so the manifest is refused until they are renamed.
            if (root.PeerDeviceIds.Any(id => id == _localIdentity().DeviceId ? OperatingSystem.IsWindows() : _peers.Get(id)?.Platform == "windows")
                && copies.Select(f => f.RelativePath).Distinct(StringComparer.OrdinalIgnoreCase).Count() != copies.Count)
                throw new IOException("Some filenames differ only by case. Rename them before syncing to Windows.");
            return copies;
        }
    }

    /// <summary>
    /// A request without a cursor (fresh) always rebuilds and caches the listing. Continuation
    /// requests reuse it while it is at the same revision and under five minutes old, so later
    /// pages come from the same snapshot as the first.
    /// </summary>
    private IReadOnlyList<SyncReviewCopy> ReviewManifest(SyncedRoot root, string peerId, bool fresh)
    {
        var key = (root.RootId, peerId);
        if (!fresh && _manifestListings.TryGetValue(key, out var listing)
            && listing.Revision == root.ConfigurationRevision
            && listing.Expires > DateTimeOffset.UtcNow)
            return listing.Files;
        var files = LocalManifest(root);
        _manifestListings[key] = new ManifestListing(
            root.ConfigurationRevision, files, DateTimeOffset.UtcNow.AddMinutes(5));
        return files;
    }

    /// <summary>
    /// A path without a file record yields a copy with no hash, size 0 and time 0, but still
    /// carries the version from its tombstone, if any.
    /// </summary>
    private SyncReviewCopy LocalCopy(SyncedRoot root, string relative)
    {
        if (!TryResolveRelative(root, relative, out var path)) throw new IOException("Invalid sync path.");
        ObserveFile(root, relative, path);
        var known = _store.GetFile(root.RootId, relative);
        return new SyncReviewCopy
        {
            RelativePath = relative, Sha256 = known?.Sha256Hex, SizeBytes = known?.SizeBytes ?? 0,
            ModifiedUtcMs = known?.ModifiedUtcMs ?? 0, Version = CurrentVersion(root.RootId, relative)
        };
    }

    /// <summary>
    /// Builds the comparison: the local manifest directly, remote ones page by page. With
    /// allowUnavailable, a peer whose status is not Needs review, or whose request fails with an IO
    /// or access error, is listed with an error and no files. Without it, any such failure throws.
    /// </summary>
    private async Task<SyncReview> ReadReviewAsync(
        SyncedRoot root, CancellationToken ct,
        bool allowUnavailable = false,
        IProgress<string>? progress = null)
    {
        var devices = new List<SyncReviewDevice>();
        foreach (var id in root.PeerDeviceIds)
        {
            ct.ThrowIfCancellationRequested();
            var name = id == _localIdentity().DeviceId ? _localIdentity().DisplayName
                : _peers.Get(id)?.DisplayName ?? id;
            progress?.Report($"Reading fingerprints from {name}…");
            try
            {
                if (id == _localIdentity().DeviceId) { devices.Add(new(id, name, LocalManifest(root), null)); continue; }
                var peer = _peers.Get(id) ?? throw new IOException("This selected device is no longer paired.");
                // The detail from the peer's last status becomes the error text when there is one.
                if (allowUnavailable && (!_statuses.TryGetValue((root.RootId, id), out var status)
                    || status.State != "Needs review"))
                    throw new IOException(status?.Detail
                        ?? "No verified sync setup response. Update CyriNix, bring the device online, then refresh comparison.");
                var files = new List<SyncReviewCopy>();
                string? after = null;
                do
                {
                    var response = await RequestReviewAsync(peer, new ReviewRequest
                    {
                        RootId = root.RootId,
                        Revision = root.ConfigurationRevision,
                        After = after
                    }, ct).ConfigureAwait(false);
                    files.AddRange(response.Files);
                    // Each continuation cursor must sort strictly after the previous one, so a
                    // peer cannot make this loop fetch the same page again. Example: cursors null,
                    // "m/x.txt", "z.txt" are accepted, while a repeated "m/x.txt" throws.
                    if (response.Next is not null && string.CompareOrdinal(response.Next, after) <= 0)
                        throw new IOException("Invalid manifest continuation.");
                    after = response.Next;
                } while (after is not null);
                devices.Add(new(id, peer.DisplayName, files, null));
                after = null;
            }
            catch (Exception ex) when (allowUnavailable && ex is IOException or UnauthorizedAccessException)
            {
                devices.Add(new(id, name, Array.Empty<SyncReviewCopy>(), ex.Message));
            }
        }
        var review = new SyncReview(root.RootId, root.ConfigurationRevision, devices);
        // Paths differing only by case across all devices are refused for every group, whatever
        // platforms are involved.
        if (review.Paths.Select(p => p).Distinct(StringComparer.OrdinalIgnoreCase).Count() != review.Paths.Count)
            throw new IOException("Rename files whose names differ only by case before syncing this group.");
        return review;
    }

    /// <summary>
    /// Sends one review request and waits up to two minutes. The reply must be a review response
    /// from that peer with a valid MAC and the same RequestId, and Ok must be true. Anything else
    /// becomes an IOException naming the peer.
    /// </summary>
    private async Task<ReviewReply> RequestReviewAsync(PairedPeer peer, ReviewRequest request, CancellationToken ct)
    {
        if (peer.LastKnownHost is null) throw new IOException($"{peer.DisplayName} is offline. Review requires every selected device.");
        var reply = await _client.SendAsync(peer.LastKnownHost, peer.LastKnownDataPort,
            SignedFor(peer, EnvelopeKind.SyncedRootReviewRequest, request), waitForReply: true,
            timeout: TimeSpan.FromMinutes(2), ct: ct).ConfigureAwait(false);
        if (reply?.Kind != EnvelopeKind.SyncedRootReviewResponse || reply.SenderDeviceId != peer.DeviceId
            || !EnvelopeCodec.VerifyMac(reply, peer.SharedSecret))
            throw new IOException($"{peer.DisplayName} did not return a verified review response. Update CyriNix on that device.");
        var response = Deserialize<ReviewReply>(reply.Body);
        if (response is null || response.RequestId != request.RequestId || !response.Ok)
            throw new IOException($"{peer.DisplayName}: {response?.Error ?? "Review failed."}");
        return response;
    }

    /// <summary>
    /// Serves review requests from another member of the group. A body that fails to parse becomes
    /// a default request, a manifest for an empty root id, which fails RequireReview and so returns
    /// an error reply. IO, argument and access exceptions become Ok=false replies with their
    /// message; other exceptions propagate.
    /// </summary>
    private async Task<ReviewReply> HandleReviewAsync(PairedPeer peer, string body, CancellationToken ct)
    {
        var request = Deserialize<ReviewRequest>(body) ?? new();
        try
        {
            foreach (var stale in _reviewExports.Where(p => p.Value.Expires < DateTimeOffset.UtcNow).ToArray())
                _reviewExports.TryRemove(stale.Key, out _);
            // At most 2048 export tokens may be live once expired ones are cleared.
            if (_reviewExports.Count >= 2048) throw new IOException("Too many active comparisons. Close old reviews and retry.");
            var root = RequireReview(request.RootId, request.Revision);
            if (!root.PeerDeviceIds.Contains(peer.DeviceId)) throw new IOException("This peer is not part of the sync group.");
            switch (request.Action)
            {
                case "manifest":
                {
                    // Pages hold 500 entries, and one extra entry is read to tell whether more
                    // remain. When it exists, Next is the 500th path, and the next request returns
                    // only paths after it. Example: 1,200 paths give pages of 500, 500 and 200,
                    // the last with Next null.
                    var page = ReviewManifest(root, peer.DeviceId, request.After is null)
                        .Where(f => request.After is null || string.CompareOrdinal(f.RelativePath, request.After) > 0)
                        .Take(501).ToArray();
                    return new ReviewReply
                    {
                        RequestId = request.RequestId,
                        Ok = true,
                        Files = page.Take(500).ToArray(),
                        Next = page.Length > 500 ? page[499].RelativePath : null
                    };
                }
                case "export":
                {
                    // Export: the requester names the snapshot it saw. A token is issued only if
                    // this device's copy still matches that snapshot, and it lets only this peer
                    // pull only that path.
                    var expected = request.Expected ?? throw new IOException("Missing snapshot.");
                    ct.ThrowIfCancellationRequested();
                    lock (_stateGate)
                    {
                        RequireReview(root.RootId, root.ConfigurationRevision);
                        if (!SyncReview.SameSnapshot(expected, LocalCopy(root, expected.RelativePath)))
                            throw new IOException("The file changed; refresh the comparison before choosing it.");
                        return new ReviewReply
                        {
                            RequestId = request.RequestId,
                            Ok = true,
                            Token = ExportReview(root, peer.DeviceId, expected.RelativePath,
                                Path.Combine(root.LocalPath, expected.RelativePath.Replace('/', Path.DirectorySeparatorChar)))
                        };
                    }
                }
                // Apply: a deletion or an unchanged hash is committed directly. Otherwise the
                // chosen content is pulled from the requester with its token into a staging
                // folder, then verified and committed inside the transfer's callback; the staging
                // folder is removed either way.
                case "apply":
                {
                    if (request.Expected is null || request.Result is null) throw new IOException("Missing snapshot.");
                    if (root.OwnerDeviceId != peer.DeviceId)
                        throw new IOException("Only the device that created this group can apply its review.");
                    if (request.Result.Sha256 is null || request.Result.Sha256 == request.Expected.Sha256)
                        CommitReviewed(root, request.Expected, request.Result, null);
                    else
                    {
                        var directory = ReviewStagingFolder(root);
                        try
                        {
                            await PullReviewAsync(root, peer, request.Result, request.Token, directory,
                                path => CommitReviewed(root, request.Expected!, request.Result!, path), ct).ConfigureAwait(false);
                        }
                        finally { DeleteStagingFolder(root, directory); }
                    }
                    return new ReviewReply { RequestId = request.RequestId, Ok = true };
                }
                default:
                    throw new IOException("Unknown review request.");
            }
        }
        catch (Exception ex) when (ex is IOException or ArgumentException or UnauthorizedAccessException)
        {
            return new() { RequestId = request.RequestId, Ok = false, Error = ex.Message };
        }
    }

    /// <summary>
    /// Tokens are random GUIDs bound to root, revision, peer, relative path and absolute path, and
    /// expire after fifteen minutes.
    /// </summary>
    private string ExportReview(SyncedRoot root, string peerId, string relative, string path)
    {
        foreach (var stale in _reviewExports.Where(p => p.Value.Expires < DateTimeOffset.UtcNow).ToArray())
            _reviewExports.TryRemove(stale.Key, out _);
        if (_reviewExports.Count >= 2048) throw new IOException("Too many active comparisons. Close old reviews and retry.");
        var token = Guid.NewGuid().ToString("N");
        _reviewExports[token] = new ReviewExport(root.RootId, root.ConfigurationRevision, peerId, relative, path, DateTimeOffset.UtcNow.AddMinutes(15));
        return token;
    }

    /// <summary>
    /// A token-based pull succeeds only while the group is still in review at the token's revision
    /// and the token's peer, path and expiry all match. The file must still exist under the root
    /// with no link in between. Tokens are not removed here, so one can serve repeated pulls until
    /// it expires or its issuer removes it.
    /// </summary>
    private string? ResolveReviewSource(SyncedRoot root, PairedPeer peer, FilePullRequestBody request)
    {
        if (!root.NeedsReview || request.SyncConfigurationRevision != root.ConfigurationRevision
            || !_reviewExports.TryGetValue(request.SyncReviewToken!, out var export)
            || export.RootId != root.RootId || export.Revision != root.ConfigurationRevision
            || export.PeerId != peer.DeviceId || export.RelativePath != request.SyncRelativePath
            || export.Expires <= DateTimeOffset.UtcNow || !IsUnlinkedChild(root, export.Path)
            || !File.Exists(export.Path)) return null;
        return export.Path;
    }

    /// <summary>
    /// Like TryResolveRelative but for an absolute path: true only for paths strictly below the
    /// root, with no existing component between them and the root being a reparse point.
    /// </summary>
    private static bool IsUnlinkedChild(SyncedRoot root, string path)
    {
        var file = Path.GetFullPath(path);
        var parent = Path.GetFullPath(root.LocalPath).TrimEnd(Path.DirectorySeparatorChar);
        if (!file.StartsWith(parent + Path.DirectorySeparatorChar, PathComparison)) return false;
        for (var current = file; current is not null && !string.Equals(current, parent, PathComparison); current = Path.GetDirectoryName(current))
            if ((File.Exists(current) || Directory.Exists(current)) &&
                (File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0) return false;
        return true;
    }

    private static string ReviewStagingFolder(SyncedRoot root) => CreatePrivateArchiveFolder(root, StagingDirectory);

    private void DeleteStagingFolder(SyncedRoot root, string folder) => DeleteArchiveFolder(root, StagingDirectory, folder);

    /// <summary>
    /// Deletes a folder only when it is a direct child of the given category folder inside the root
    /// and passes IsUnlinkedChild; anything else is left in place. IO and access errors are logged,
    /// not thrown.
    /// </summary>
    private void DeleteArchiveFolder(SyncedRoot root, string category, string folder)
    {
        try
        {
            var archives = Path.GetFullPath(Path.Combine(root.LocalPath, category));
            var path = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.Equals(Path.GetDirectoryName(path), archives, PathComparison) && IsUnlinkedChild(root, path) && Directory.Exists(path)) Directory.Delete(path, true);
        }
        catch (Exception cleanupEx) when (cleanupEx is IOException or UnauthorizedAccessException) { _logger.LogDebug(cleanupEx, "Could not remove sync folder {Folder}.", folder); }
    }

    /// <summary>
    /// Creates a new GUID-named folder under the category folder for the current user only. On
    /// Windows, inherited permissions are cut off and only the current user and LocalSystem get
    /// full control; elsewhere the mode is owner read, write and execute. The link check runs
    /// before anything is created.
    /// </summary>
    private static string CreatePrivateArchiveFolder(SyncedRoot root, string category)
    {
        var folder = Path.Combine(root.LocalPath, category, Guid.NewGuid().ToString("N"));
        if (!IsUnlinkedChild(root, folder)) throw new IOException("The staging folder is a symbolic link.");
        Directory.CreateDirectory(Path.GetDirectoryName(folder)!);
        if (OperatingSystem.IsWindows())
        {
            var security = new System.Security.AccessControl.DirectorySecurity();
            security.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);
            const System.Security.AccessControl.InheritanceFlags inheritance =
                System.Security.AccessControl.InheritanceFlags.ContainerInherit |
                System.Security.AccessControl.InheritanceFlags.ObjectInherit;
            using var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                identity.User!, System.Security.AccessControl.FileSystemRights.FullControl, inheritance,
                System.Security.AccessControl.PropagationFlags.None,
                System.Security.AccessControl.AccessControlType.Allow));
            security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalSystemSid, null),
                System.Security.AccessControl.FileSystemRights.FullControl, inheritance,
                System.Security.AccessControl.PropagationFlags.None,
                System.Security.AccessControl.AccessControlType.Allow));
            new DirectoryInfo(folder).Create(security);
        }
        else Directory.CreateDirectory(folder,
            UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return folder;
    }

    /// <summary>
    /// Pulls one reviewed file and returns whatever commit returns. The transfer calls back with
    /// the downloaded path; the callback checks size and hash against the expected copy, runs
    /// commit, and completes the task source. Meanwhile this method polls every 100 ms, fails if
    /// the transfer ends without calling back, and gives up after two minutes or at disposal.
    /// </summary>
    private async Task<string> PullReviewAsync(SyncedRoot root, PairedPeer peer, SyncReviewCopy copy,
        string? token, string directory, Func<string, string?> commit, CancellationToken ct)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct, _lifetime.Token);
        timeout.CancelAfter(TimeSpan.FromMinutes(2));
        // RunContinuationsAsynchronously keeps the awaiting code from running inline inside the
        // transfer's callback.
        var completed = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        var handle = _transfers.PullSyncedFileAsync(peer.DeviceId, root.RootId, copy.RelativePath, directory,
            path =>
            {
                try
                {
                    timeout.Token.ThrowIfCancellationRequested();
                    if (new FileInfo(path).Length != copy.SizeBytes || !string.Equals(HashFile(path), copy.Sha256, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("The file changed during download. Refresh the comparison.");
                    var committed = commit(path);
                    completed.TrySetResult(committed);
                    return committed;
                }
                catch (Exception ex) { completed.TrySetException(ex); throw; }
            }, timeout.Token, root.ConfigurationRevision, token);
        while (!completed.Task.IsCompleted)
        {
            var progress = _transfers.GetTransfer(handle);
            // The second IsCompleted check covers a callback that finished just before the
            // transfer reached its terminal state.
            if (progress is { IsTerminal: true } && !completed.Task.IsCompleted)
                throw new IOException($"The reviewed file could not be downloaded ({progress.State}).");
            await Task.WhenAny(completed.Task, Task.Delay(100, timeout.Token)).ConfigureAwait(false);
            timeout.Token.ThrowIfCancellationRequested();
        }
        return await completed.Task.ConfigureAwait(false);
    }

    /// <summary>
    /// Downloads one device's copy for the user to inspect. The folder is recorded for the root, so
    /// archive pruning keeps it and a successful apply deletes it.
    /// </summary>
    public async Task<string> DownloadReviewCopyAsync(SyncReview review, string deviceId, string relative, CancellationToken ct)
    {
        var root = RequireReview(review.RootId, review.Revision);
        var destination = await DownloadReviewSnapshotAsync(root, review, deviceId, relative, ct).ConfigureAwait(false);
        _reviewSnapshotFolders.GetOrAdd(root.RootId, _ => new(StringComparer.Ordinal))[
            Path.GetDirectoryName(destination)!] = 0;
        return destination;
    }

    /// <summary>
    /// Gets a private copy of one device's file. For a peer, an export token is requested and the
    /// file is pulled with a commit that only returns the path, so nothing is installed. For this
    /// device, the file is checked against the review, copied, and hashed again. Any failure
    /// deletes the staging folder.
    /// </summary>
    private async Task<string> DownloadReviewSnapshotAsync(SyncedRoot root, SyncReview review, string deviceId,
        string relative, CancellationToken ct)
    {
        var copy = review.Copy(deviceId, relative);
        if (copy.Sha256 is null) throw new IOException("There is no file on this device.");
        var directory = ReviewStagingFolder(root);
        try
        {
            if (deviceId != _localIdentity().DeviceId)
            {
                var peer = _peers.Get(deviceId) ?? throw new IOException("The device is no longer paired.");
                var reply = await RequestReviewAsync(peer, new ReviewRequest
                {
                    RootId = root.RootId, Revision = review.Revision, Action = "export", Expected = copy
                }, ct).ConfigureAwait(false);
                return await PullReviewAsync(root, peer, copy, reply.Token ?? throw new IOException("Missing snapshot token."),
                    directory, path => path, ct).ConfigureAwait(false);
            }
            lock (_stateGate)
            {
                if (!SyncReview.SameSnapshot(copy, LocalCopy(root, relative)))
                    throw new IOException("The local file changed. Refresh the comparison.");
                TryResolveRelative(root, relative, out var source);
                var destination = Path.Combine(directory, Path.GetFileName(source));
                File.Copy(source, destination);
                if (HashFile(destination) != copy.Sha256) throw new IOException("The local file changed during comparison.");
                return destination;
            }
        }
        catch { DeleteStagingFolder(root, directory); throw; }
    }

    /// <summary>
    /// Installs one reviewed outcome on this device under _stateGate. The local copy must still
    /// match what the review saw, and the result's version must dominate it. A result without a
    /// hash moves the file to the trash and records a tombstone. A different hash requires a staged
    /// file with that hash, which replaces the current file while the old content goes to the
    /// trash. Either non-delete case saves a record with a fresh operation id.
    /// </summary>
    private string CommitReviewed(SyncedRoot root, SyncReviewCopy expected, SyncReviewCopy result, string? staged)
    {
        lock (_stateGate)
        {
            RequireReview(root.RootId, root.ConfigurationRevision);
            if (!SyncReview.SameSnapshot(expected, LocalCopy(root, expected.RelativePath)))
                throw new IOException("A file changed after review. Both copies are kept; refresh the comparison.");
            if (!SyncVersion.Dominates(result.Version, expected.Version))
                throw new IOException("The reviewed history is out of date.");
            TryResolveRelative(root, expected.RelativePath, out var destination);
            if (result.Sha256 is null)
            {
                if (File.Exists(destination)) PreserveFile(root, destination, TrashDirectory, expected.RelativePath);
                _store.Tombstone(new SyncedRootTombstone
                {
                    RootId = root.RootId, RelativePath = result.RelativePath,
                    Version = result.Version, OperationId = Guid.NewGuid().ToString("N"),
                    DeletedUtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                });
            }
            else
            {
                if (result.Sha256 != expected.Sha256)
                {
                    if (staged is null || HashFile(staged) != result.Sha256) throw new IOException("The reviewed snapshot is unavailable.");
                    Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                    InstallStaged(staged, destination, () => ArchivePath(root, TrashDirectory, expected.RelativePath));
                }
                _store.UpsertFile(new SyncedRootFile
                {
                    RootId = root.RootId, RelativePath = result.RelativePath, Sha256Hex = result.Sha256,
                    SizeBytes = result.SizeBytes, ModifiedUtcMs = result.ModifiedUtcMs,
                    Version = result.Version, OperationId = Guid.NewGuid().ToString("N")
                });
            }
            return destination;
        }
    }

    /// <summary>
    /// Owner-only apply of the user's choices. It checks that every device was read, builds each
    /// path's outcome and source, and re-reads all devices to confirm nothing changed. It then
    /// sends apply requests to each peer and commits locally, and re-reads again to confirm every
    /// device holds the outcome. Finally it leaves review under the next revision and starts
    /// syncing. Only one apply runs at a time.
    /// </summary>
    public async Task ApplyReviewAsync(SyncReview review, IReadOnlyDictionary<string, SyncReviewChoice> choices, CancellationToken ct)
    {
        if (!review.IsComplete) throw new IOException("Every selected device must be reviewed (" + string.Join("; ",
            review.Devices.Where(d => !d.IsAvailable).Select(d => d.DisplayName + ": " + d.Error)) + "). Update or reconnect unavailable devices, then refresh the comparison before applying choices.");
        await _reviewApplyGate.WaitAsync(ct).ConfigureAwait(false);
        var applyFolders = new List<string>();
        SyncedRoot? root = null;
        try
        {
        root = RequireReview(review.RootId, review.Revision);
        var local = _localIdentity().DeviceId;
        if (root.OwnerDeviceId != local) throw new IOException("Review on the device that created this group.");
        // The devices in the review must be exactly the current members.
        if (!root.PeerDeviceIds.ToHashSet().SetEquals(review.Devices.Select(d => d.DeviceId)))
            throw new IOException("The selected devices changed.");
        var prepared = new List<(string Path, SyncReviewCopy Result, string? Staged, string? Source)>();
        foreach (var relative in review.Paths)
        {
            ct.ThrowIfCancellationRequested();
            // A path without a choice keeps this device's copy, which is allowed only when
            // review.Differs is false for that path.
            if (!choices.TryGetValue(relative, out var choice))
            {
                if (review.Differs(relative)) throw new IOException($"Choose the starting contents for {relative}.");
                choice = new SyncReviewChoice(local, null);
            }
            string? staged = null;
            string? sourcePath = null;
            SyncReviewCopy result;
            if (choice.MergedFile is not null)
            {
                // A merged file must be a review snapshot inside this root's staging folder, and
                // its hash, size and write time define the outcome.
                var merged = Path.GetFullPath(choice.MergedFile);
                var stagingPrefix = Path.Combine(root.LocalPath, StagingDirectory) + Path.DirectorySeparatorChar;
                if (!merged.StartsWith(stagingPrefix, PathComparison) || !IsUnlinkedChild(root, merged))
                    throw new IOException("Merged file must be a local review snapshot.");
                staged = sourcePath = merged;
                var info = new FileInfo(merged);
                result = new SyncReviewCopy
                {
                    RelativePath = relative, Sha256 = HashFile(merged), SizeBytes = info.Length,
                    ModifiedUtcMs = ToUnixTimeMs(info.LastWriteTimeUtc)
                };
            }
            else
            {
                result = review.Copy(choice.DeviceId ?? throw new IOException("Choose a device."), relative);
                // A source is needed only when the outcome has content and some device lacks it.
                // This device's own file is used when it already has that content; otherwise the
                // chosen device's copy is downloaded.
                if (result.Sha256 is not null && review.Devices.Any(d => !SameContent(review.Copy(d.DeviceId, relative), result)))
                {
                    if (SameContent(review.Copy(local, relative), result))
                        TryResolveRelative(root, relative, out sourcePath);
                    else
                    {
                        staged = sourcePath = await DownloadReviewSnapshotAsync(root, review, choice.DeviceId!, relative, ct).ConfigureAwait(false);
                        applyFolders.Add(Path.GetDirectoryName(staged)!);
                    }
                }
            }
            // The outcome carries the version from review.ResolutionVersion for this path and this
            // device, which CommitReviewed on every device checks against its expected copy.
            prepared.Add((relative, result with
            {
                Version = review.ResolutionVersion(relative, local)
            }, staged, sourcePath));
        }
        // Recheck every copy after downloads. A newer file is kept rather than silently overwritten.
        var before = await ReadReviewAsync(root, ct).ConfigureAwait(false);
        if (!review.Paths.SequenceEqual(before.Paths) || review.Paths.Any(path => review.Devices.Any(device =>
            !SyncReview.SameSnapshot(review.Copy(device.DeviceId, path), before.Copy(device.DeviceId, path)))))
            throw new IOException("Files changed while you were reviewing. Refresh the comparison before applying.");
        // Peers are updated before this device. Each peer gets its own token for the source, which
        // is removed after its request whether or not that request succeeded.
        foreach (var (relative, result, staged, source) in prepared)
        {
            foreach (var peer in review.Devices.Where(d => d.DeviceId != local))
            {
                var token = source is not null ? ExportReview(root, peer.DeviceId, relative, source) : null;
                try
                {
                    await RequestReviewAsync(_peers.Get(peer.DeviceId)!, new ReviewRequest
                    {
                        RootId = root.RootId,
                        Revision = review.Revision,
                        Action = "apply",
                        Expected = review.Copy(peer.DeviceId, relative),
                        Result = result,
                        Token = token
                    }, ct).ConfigureAwait(false);
                }
                finally { if (token is not null) _reviewExports.TryRemove(token, out _); }
            }
            // The local commit for each path comes last, after every peer has accepted it.
            CommitReviewed(root, review.Copy(local, relative), result, staged);
        }
        var after = await ReadReviewAsync(root, ct).ConfigureAwait(false);
        // Every device must now match the outcome's snapshot for every path; otherwise the group
        // stays in review.
        if (!after.Paths.SequenceEqual(review.Paths) || prepared.Any(p => after.Devices.Any(d => !SyncReview.SameSnapshot(
            after.Copy(d.DeviceId, p.Path), p.Result))))
            throw new IOException("A device changed during reconciliation. Copies are kept; review again before starting sync.");
        lock (_stateGate)
        {
            RequireReview(root.RootId, review.Revision);
            // Leaving review raises the revision again, and peers still at the review revision
            // accept it through AcceptConfiguration because only the revision changed. Example:
            // reviewed at revision 3, syncing resumes at 4.
            root = root with { NeedsReview = false, ConfigurationRevision = checked(root.ConfigurationRevision + 1) };
            SaveConfiguration(root);
        }
        // Snapshot folders downloaded for inspection are no longer needed.
        if (_reviewSnapshotFolders.TryRemove(root.RootId, out var snapshotFolders))
            foreach (var folder in snapshotFolders.Keys) DeleteStagingFolder(root, folder);
        await AnnounceRootAsync(root, ct).ConfigureAwait(false);
        await ScanAndPublishAsync(root, true, ct).ConfigureAwait(false);
        RootsChanged?.Invoke();
        }
        finally
        {
            // Staging folders of downloaded sources are removed on both success and failure.
            if (root is not null) foreach (var folder in applyFolders) DeleteStagingFolder(root, folder);
            _reviewApplyGate.Release();
        }
    }

    private static bool SameContent(SyncReviewCopy a, SyncReviewCopy b) =>
        string.Equals(a.Sha256, b.Sha256, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// RequestId defaults to a fresh GUID and must be echoed in the reply; Action defaults to
    /// "manifest".
    /// </summary>
    private sealed record ReviewRequest
    {
        public string RequestId { get; init; } = Guid.NewGuid().ToString("N");
        public string Action { get; init; } = "manifest";
        public string RootId { get; init; } = string.Empty;
        public long Revision { get; init; }
        public string? After { get; init; }
        public SyncReviewCopy? Expected { get; init; }
        public SyncReviewCopy? Result { get; init; }
        public string? Token { get; init; }
    }
    /// <summary>
    /// Files and Next carry one manifest page and Token an export token; Error is set when Ok is
    /// false.
    /// </summary>
    private sealed record ReviewReply
    {
        public string RequestId { get; init; } = string.Empty;
        public bool Ok { get; init; }
        public string? Error { get; init; }
        public IReadOnlyList<SyncReviewCopy> Files { get; init; } = Array.Empty<SyncReviewCopy>();
        public string? Next { get; init; }
        public string? Token { get; init; }
    }
    /// <summary>
    /// What a review export token grants, checked field by field in ResolveReviewSource.
    /// </summary>
    private sealed record ReviewExport(string RootId, long Revision, string PeerId, string RelativePath, string Path, DateTimeOffset Expires);
    /// <summary>
    /// One cached manifest per requesting peer, valid for its revision until Expires.
    /// </summary>
    private sealed record ManifestListing(long Revision, IReadOnlyList<SyncReviewCopy> Files, DateTimeOffset Expires);

    /// <summary>
    /// Compares size first, then the full SHA-256, so every match reads the whole file.
    /// </summary>
    private static bool FileMatches(string path, SyncedRootFile known)
    {
        try
        {
            var info = new FileInfo(path);
            return info.Length == known.SizeBytes && string.Equals(HashFile(path), known.Sha256Hex, StringComparison.OrdinalIgnoreCase);
        }
        catch { return false; }   // An unreadable concurrently-written file is reconsidered next event/scan.
    }

    /// <summary>
    /// Opens with ReadWrite and Delete sharing, so files in use by other programs can still be
    /// hashed. Convert.ToHexString yields uppercase hex, and most comparisons ignore case.
    /// </summary>
    private static string HashFile(string path)
    {
        using var stream = System.IO.File.Open(
            path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        return Convert.ToHexString(SHA256.HashData(stream));
    }

    /// <summary>
    /// SpecifyKind marks the value as UTC before conversion.
    /// </summary>
    private static long ToUnixTimeMs(DateTime utc) =>
        new DateTimeOffset(DateTime.SpecifyKind(utc, DateTimeKind.Utc)).ToUnixTimeMilliseconds();

    private static string NormalizeRelative(string value) => SyncPathPolicy.NormalizeRelative(value);

    /// <summary>
    /// Turns NormalizeRelative's ArgumentException into false with an empty result.
    /// </summary>
    private static bool TryNormalize(string value, out string normalized)
    {
        try { normalized = NormalizeRelative(value); return true; }
        catch (ArgumentException) { normalized = string.Empty; return false; }
    }

    /// <summary>
    /// Records this device's view of one file. A missing file with a record becomes a tombstone
    /// with this device's counter advanced; a missing file without a record changes nothing. An
    /// existing file whose size and hash match keeps its operation id and version. Any other
    /// existing file gets a new operation id and an advanced version, and is flagged in
    /// _observedChanges.
    /// </summary>
    private void ObserveFile(SyncedRoot root, string relative, string target)
    {
        var known = _store.GetFile(root.RootId, relative);
        if (!File.Exists(target))
        {
            if (known is not null)
                _store.Tombstone(new SyncedRootTombstone
                {
                    RootId = root.RootId,
                    RelativePath = relative,
                    OperationId = Guid.NewGuid().ToString("N"),
                    DeletedUtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    Version = SyncVersion.Next(known.Version, _localIdentity().DeviceId)
                });
            return;
        }
        if (known is not null && FileMatches(target, known))
        {
            // Only the local observation time changed; avoid making an unchanged file look newly
            // modified just because the local timestamp representation differs.
            var modified = ToUnixTimeMs(File.GetLastWriteTimeUtc(target));
            if (modified != known.ModifiedUtcMs)
                _store.UpsertFile(new SyncedRootFile
                {
                    RootId = known.RootId,
                    RelativePath = known.RelativePath,
                    Sha256Hex = known.Sha256Hex,
                    SizeBytes = known.SizeBytes,
                    ModifiedUtcMs = modified,
                    OperationId = known.OperationId,
                    Version = known.Version
                });
            return;
        }
        // The version advances from the file's record or, after a deletion, from its tombstone, so
        // a recreated file builds on the deletion's history.
        SaveFile(root, relative, target, Guid.NewGuid().ToString("N"),
            SyncVersion.Next(CurrentVersion(root.RootId, relative), _localIdentity().DeviceId));
        _observedChanges.Add((root.RootId, relative));
    }

    /// <summary>
    /// Returns the record's version, else the version of a tombstone for the path, else an empty
    /// map, which callers test with Count &gt; 0.
    /// </summary>
    private IReadOnlyDictionary<string, long> CurrentVersion(string rootId, string relative) =>
        _store.GetFile(rootId, relative)?.Version ?? _store.Tombstones(rootId)
            .FirstOrDefault(t => t.RelativePath == relative)?.Version
        ?? new Dictionary<string, long>();

    /// <summary>
    /// Hashes and stats the file as it is at this moment.
    /// </summary>
    private void SaveFile(SyncedRoot root, string relative, string target, string operation,
        IReadOnlyDictionary<string, long> version)
    {
        var info = new FileInfo(target);
        _store.UpsertFile(new SyncedRootFile
        {
            RootId = root.RootId,
            RelativePath = relative,
            Sha256Hex = HashFile(target),
            SizeBytes = info.Length,
            ModifiedUtcMs = ToUnixTimeMs(info.LastWriteTimeUtc),
            OperationId = operation,
            Version = version
        });
    }

    /// <summary>
    /// Rewrites only the version map, keeping hash, size, time and operation id.
    /// </summary>
    private void SaveVersion(SyncedRootFile file, IReadOnlyDictionary<string, long> version) =>
        _store.UpsertFile(new SyncedRootFile
        {
            RootId = file.RootId,
            RelativePath = file.RelativePath,
            Sha256Hex = file.Sha256Hex,
            SizeBytes = file.SizeBytes,
            ModifiedUtcMs = file.ModifiedUtcMs,
            OperationId = file.OperationId,
            Version = version
        });

    /// <summary>
    /// revision defaults to 0, the unrevisioned protocol.
    /// </summary>
    private static SyncedRootChangeBody ToChange(SyncedRootFile file, long revision = 0) => new()
    {
        ConfigurationRevision = revision,
        RootId = file.RootId,
        RelativePath = file.RelativePath,
        Sha256Hex = file.Sha256Hex,
        SizeBytes = file.SizeBytes,
        ModifiedUtcMs = file.ModifiedUtcMs,
        OperationId = file.OperationId,
        Version = file.Version
    };

    /// <summary>
    /// With an existing target, File.Replace swaps in the staged file and moves the old content to
    /// the archive path. archivePath is called only in that case, so no trash folder is made for
    /// new files. Both operations go through TransientFileLock.Retry, whose predicates hold while
    /// the source is still in place and the move has not yet happened.
    /// </summary>
    private static void InstallStaged(string staged, string target, Func<string> archivePath)
    {
        if (File.Exists(target))
        {
            var archive = archivePath();
            TransientFileLock.Retry(() => File.Replace(staged, target, archive), false,
                () => File.Exists(staged) && File.Exists(target) && !File.Exists(archive));
        }
        else TransientFileLock.Retry(() => File.Move(staged, target), false,
            () => File.Exists(staged) && !File.Exists(target));
    }

    /// <summary>
    /// The relative path is mirrored inside the new folder, so ArchivedRelativePath can later
    /// recover which file a trash folder holds.
    /// </summary>
    private static string ArchivePath(SyncedRoot root, string category, string relative)
    {
        var folder = CreatePrivateArchiveFolder(root, category);
        var archive = Path.Combine(folder, relative.Replace('/', Path.DirectorySeparatorChar));
        Directory.CreateDirectory(Path.GetDirectoryName(archive)!);
        return archive;
    }

    /// <summary>
    /// Runs at most once an hour per root. Staging folders older than a day are removed unless they
    /// hold inspection snapshots. Trash folders are grouped by the file they hold: the ten newest
    /// of each group are kept, and any older than thirty days are removed. Example: twelve trash
    /// copies of notes.txt, all a week old, lose the two oldest. A folder whose time cannot be read
    /// counts as newest and never expires.
    /// </summary>
    private void PruneArchives(SyncedRoot root, DateTime nowUtc)
    {
        if (_lastArchivePrune.TryGetValue(root.RootId, out var last) && nowUtc - last < ArchivePruneInterval) return;
        _lastArchivePrune[root.RootId] = nowUtc;
        _reviewSnapshotFolders.TryGetValue(root.RootId, out var protectedFolders);
        foreach (var folder in ArchiveFolders(root, StagingDirectory))
            if (nowUtc - LastWriteUtc(folder) > StagingRetention
                && protectedFolders?.ContainsKey(folder) != true) DeleteArchiveFolder(root, StagingDirectory, folder);
        var versions = ArchiveFolders(root, TrashDirectory)
            .Select(folder => (folder, LastWriteUtc(folder), ArchivedRelativePath(folder) ?? folder)).ToArray();
        foreach (var group in versions.GroupBy(version => version.Item3, PathComparer))
            foreach (var (version, index) in group.OrderByDescending(v => v.Item2).Select((version, index) => (version, index)))
                if (index >= TrashVersionsPerFile || nowUtc - version.Item2 > TrashRetention) DeleteArchiveFolder(root, TrashDirectory, version.folder);
    }

    /// <summary>
    /// Lists the category's subfolders as full paths. A missing, linked or unreadable category
    /// folder yields none.
    /// </summary>
    private static IReadOnlyList<string> ArchiveFolders(SyncedRoot root, string category)
    {
        try
        {
            var folder = Path.Combine(root.LocalPath, category);
            return Directory.Exists(folder) && IsUnlinkedChild(root, folder)
                ? Directory.EnumerateDirectories(folder).Select(Path.GetFullPath).ToArray()
                : Array.Empty<string>();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return Array.Empty<string>(); }
    }

    private static DateTime LastWriteUtc(string folder)
    {
        try { return Directory.GetLastWriteTimeUtc(folder); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return DateTime.MaxValue; }
    }

    /// <summary>
    /// The first file found is taken as the archived path. An empty folder gives null, and
    /// PruneArchives then groups it by its own path.
    /// </summary>
    private static string? ArchivedRelativePath(string folder)
    {
        try
        {
            var file = Directory.EnumerateFiles(folder, "*",
                new EnumerationOptions { RecurseSubdirectories = true, AttributesToSkip = FileAttributes.ReparsePoint }).FirstOrDefault();
            return file is null ? null : NormalizeRelative(Path.GetRelativePath(folder, file));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException) { return null; }
    }

    /// <summary>
    /// Moves the file into a new archive folder under its relative path and returns the new
    /// location.
    /// </summary>
    private static string PreserveFile(SyncedRoot root, string target, string category, string relative)
    {
        var archive = ArchivePath(root, category, relative);
        TransientFileLock.Retry(() => File.Move(target, archive), false,
            () => File.Exists(target) && !File.Exists(archive));
        return archive;
    }

    /// <summary>
    /// Exact comparison: same keys and ordinally equal folder strings, so two spellings of one
    /// location count as different.
    /// </summary>
    private static bool SameDestinations(IReadOnlyDictionary<string, string> a, IReadOnlyDictionary<string, string> b) =>
        a.Count == b.Count && a.All(p => b.TryGetValue(p.Key, out var other) && other == p.Value);

    /// <summary>
    /// An overlap is equal item paths, a new item inside an existing folder group, or an existing
    /// item inside a new folder group. Example: with a folder group at /data/docs, a single-file
    /// group for /data/docs/a.txt is refused. Two single-file groups for different files in /data
    /// are allowed.
    /// </summary>
    private void RejectOverlap(SyncedRoot candidate)
    {
        var candidatePath = Path.Combine(candidate.LocalPath, candidate.SingleFileName ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar);
        foreach (var existing in Roots().Where(r => r.RootId != candidate.RootId))
        {
            var path = Path.Combine(existing.LocalPath, existing.SingleFileName ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar);
            if (string.Equals(candidatePath, path, PathComparison)
                || (existing.SingleFileName is null && candidatePath.StartsWith(path + Path.DirectorySeparatorChar, PathComparison))
                || (candidate.SingleFileName is null && path.StartsWith(candidatePath + Path.DirectorySeparatorChar, PathComparison)))
                throw new InvalidOperationException("That destination overlaps an existing synced item. Use the existing sync configuration.");
        }
    }

    /// <summary>
    /// Central status update. A paused group always shows Paused, and Connected never overwrites
    /// Conflict or Synced. An unchanged state and detail writes nothing and raises no event.
    /// Example: repeated announcements that return the same folder store the status only once.
    /// </summary>
    private void SetStatus(SyncedRoot root, PairedPeer peer, string state, string detail)
    {
        lock (_stateGate)
        {
            if (_disposed) return;
            var current = _store.GetRoot(root.RootId);
            if (current is null) return;
            if (current.IsPaused) { state = "Paused"; detail = "Paused on this device; files are kept."; }
            if (state == "Connected" && _statuses.TryGetValue((root.RootId, peer.DeviceId), out var existing)
                && existing.State is "Conflict" or "Synced") return;
            if (_statuses.TryGetValue((root.RootId, peer.DeviceId), out var previous)
                && string.Equals(previous.State, state, StringComparison.Ordinal)
                && string.Equals(previous.Detail, detail, StringComparison.Ordinal)) return;
            var status = new SyncedRootPeerStatus(root.RootId, peer.DeviceId, state, detail);
            _statuses[(root.RootId, peer.DeviceId)] = status;
            _store.SaveStatus(status);
            RootsChanged?.Invoke();
        }
    }

    /// <summary>
    /// Windows compares paths without regard to case; other systems compare them case-sensitively.
    /// </summary>
    private static StringComparer PathComparer => OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
    private static StringComparison PathComparison => OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
    /// <summary>
    /// Malformed JSON gives default, which callers treat as a missing or malformed body.
    /// </summary>
    private static T? Deserialize<T>(string json) { try { return JsonSerializer.Deserialize<T>(json); } catch (JsonException) { return default; } }

    /// <summary>
    /// Under _stateGate, so no locked section runs at the same time, this marks the service
    /// disposed, cancels _lifetime, stops the timer and watchers, and disposes the store. Later
    /// locked calls either return quietly or throw ObjectDisposedException, depending on the
    /// method.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        lock (_stateGate)
        {
            _disposed = true;
            _lifetime.Cancel();
            _reconcileTimer?.Dispose();
            foreach (var watcher in _watchers.Values) watcher.Dispose();
            _store.Dispose();
        }
        return ValueTask.CompletedTask;
    }
}
