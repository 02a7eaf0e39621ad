/*
 * Keeps a local directory, or one selected file inside it, in step with the same relative tree on
 * a group of paired devices. Local edits reach peers through a FileSystemWatcher, Debounce and
 * ScanAndPublishAsync: ObserveFile records a hash and a bumped version vector in the store, and
 * BroadcastChangeAsync sends signed change envelopes. Incoming envelopes enter through
 * HandleEnvelopeAsync, which checks the MAC and then routes to AcceptRoot, AcceptConfiguration,
 * HandleReviewAsync or ApplyRemoteChangeAsync; the last one pulls bytes into a private staging
 * folder, and CommitIncoming installs them or archives them as a conflict. Groups with mapped
 * destination folders first pass a review (BeginReviewAsync, then ApplyReviewAsync) before
 * IsActive lets them sync. Store access, the status map and _observedChanges are guarded by
 * _stateGate, and Start must run after construction to create watchers and the reconcile timer.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json;
using SwarmCore.Abstractions.FileSync;
using Microsoft.Extensions.Logging;
using CyriNix.Core.FileTransfer;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.Sync;

/// <summary>
/// Keeps one local directory convergent across every paired device in a symmetric group.
/// Native peers exchange exact metadata and stream bytes directly through CyriNix; the
/// application supplies only a directory path. Conflicts and tombstones are contained inside
/// the shared directory, and a deleted or paused side never erases the last known-good copy.
/// </summary>
public sealed class SyncedRootService : IAsyncDisposable
{
    /// <summary>
    /// These three folder names mark the private areas inside every root. IsInternal rejects any
    /// relative path that has one of them as a path segment, so conflict copies, trashed files and
    /// staged downloads are never scanned, published or resolved as sync targets.
    /// </summary>
    private const string ConflictDirectory = ".cyrinix-conflicts";
    private const string TrashDirectory = ".cyrinix-trash";
    private const string StagingDirectory = ".cyrinix-staging";
    /// <summary>
    /// Persistent store for roots, per-file records, tombstones, manifests and peer statuses. All
    /// reads and writes that must agree with each other happen under _stateGate.
    /// </summary>
    private readonly SyncedRootStore _store;
    private readonly PairedPeerStore _peers;
    private readonly LanClient _client;
    private readonly FileTransferService _transfers;
    private readonly ILogger<SyncedRootService> _logger;
    /// <summary>
    /// Invoked on every use rather than cached, so each check sees the current device id and
    /// display name.
    /// </summary>
    private readonly Func<(string DeviceId, string DisplayName)> _localIdentity;
    /// <summary>
    /// Base folder for incoming roots that have neither a mapped destination nor an authorized
    /// same-folder path. Start creates it.
    /// </summary>
    private readonly string _incomingRootDirectory;
    /// <summary>
    /// Set only in DisposeAsync under _stateGate. Most entry points check it inside that lock and
    /// return or throw instead of touching the disposed store.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// JSON body of a SyncedRootReviewRequest envelope. Action selects the "manifest", "export" or
    /// "apply" branch of HandleReviewAsync. Each new instance gets a fresh RequestId, and
    /// RequestReviewAsync rejects any reply that does not echo it.
    /// </summary>
    private sealed record ReviewRequest
    {
        public string RequestId { get; init; } = Guid.NewGuid().ToString("N");
        public string Action { get; init; } = "manifest";
        public string RootId { get; init; } = string.Empty;
        /// <summary>
        /// The configuration revision the requester is reviewing. The receiving side passes it to
        /// RequireReview, so a request for an older revision fails.
        /// </summary>
        public long Revision { get; init; }
        /// <summary>
        /// Paging cursor for manifests. Only paths ordinally greater than this value are returned,
        /// and null means start from the first path.
        /// </summary>
        public string? After { get; init; }
        /// <summary>
        /// Expected is the snapshot the requester believes the receiving device holds. Result is
        /// the copy chosen for that path; its null Sha256 means delete.
        /// </summary>
        public SyncReviewCopy? Expected { get; init; }
        public SyncReviewCopy? Result { get; init; }
        /// <summary>
        /// An export token issued by ExportReview. The receiver passes it with its file pull so
        /// that ResolveReviewSource can find the staged bytes.
        /// </summary>
        public string? Token { get; init; }
    }

    /// <summary>
    /// Reply to a ReviewRequest. Ok is false whenever Error is set. Next holds the last path of a
    /// full manifest page and is null on the final page.
    /// </summary>
    private sealed record ReviewReply
    {
        public string RequestId { get; init; } = string.Empty;
        public bool Ok { get; init; }
        public string? Error { get; init; }
        public IReadOnlyList<SyncReviewCopy> Files { get; init; } = [];
        public string? Next { get; init; }
        public string? Token { get; init; }
    }

    /// <summary>
    /// Bookkeeping for one file offered to one peer under a token. ResolveReviewSource honors the
    /// token only if root, revision, peer and relative path all match and Expires has not passed.
    /// </summary>
    private sealed record ReviewExport(
        string RootId, long Revision, string PeerId,
        string RelativePath, string Path, DateTimeOffset Expires);
    /// <summary>
    /// Keyed by export token. ExportReview prunes expired entries and caps the count, and
    /// ApplyReviewAsync removes its own tokens once each apply request returns.
    /// </summary>
    private readonly ConcurrentDictionary<string, ReviewExport> _reviewExports = new();
    /// <summary>
    /// Serializes ApplyReviewAsync, so two reviews of any roots can never push results at the same
    /// time.
    /// </summary>
    private readonly SemaphoreSlim _reviewApplyGate = new(1, 1);
    /// <summary>
    /// At most one watcher per root id. EnsureWatcher adds one, and SaveConfiguration,
    /// SetPausedAsync and DisposeAsync dispose them.
    /// </summary>
    private readonly ConcurrentDictionary<string, FileSystemWatcher> _watchers = new();
    /// <summary>
    /// Holds the most recent debounce token source per root. A newer event cancels the older one,
    /// so only the last scan in a burst runs.
    /// </summary>
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _debounces = new();
    /// <summary>
    /// Used with a zero timeout in ReconcileAsync, so a timer tick that arrives while a pass is
    /// still running returns at once instead of queuing.
    /// </summary>
    private readonly SemaphoreSlim _reconcileGate = new(1, 1);
    /// <summary>
    /// A Monitor lock, which is reentrant. SaveConfiguration, EnsureWatcher and SetStatus take it
    /// again while their callers already hold it without deadlocking.
    /// </summary>
    private readonly object _stateGate = new();
    /// <summary>
    /// Cancelled by DisposeAsync. Debounce scans, review pulls and timer-driven reconciliation are
    /// linked to it.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// In-memory copy of the per-peer statuses, written through by SetStatus. HandleReviewAsync and
    /// BroadcastChangeAsync read it to decide whether a peer may review or receive changes.
    /// </summary>
    private readonly ConcurrentDictionary<(string RootId, string PeerId), SyncedRootPeerStatus> _statuses = new();
    /// <summary>
    /// Transfer handle of the in-flight pull for each root and path. ApplyRemoteChangeAsync ignores
    /// new notifications for a path while its handle is not terminal, and CommitIncoming removes
    /// the entry.
    /// </summary>
    private readonly ConcurrentDictionary<(string RootId, string Path), string> _pending = new();
    /// <summary>
    /// Paths whose content ObserveFile found changed since the last scan. A plain HashSet is enough
    /// because every caller of ObserveFile and ScanAndPublishAsync's read of this set run under
    /// _stateGate.
    /// </summary>
    private readonly HashSet<(string RootId, string Path)> _observedChanges = [];
    /// <summary>
    /// Created once by Start. It is disposed with the service.
    /// </summary>
    private Timer? _reconcileTimer;

    /// <summary>Occurs after remote changes are applied. Consumers must not mutate roots inside the handler.</summary>
    public event Action? RootsChanged;

    public SyncedRootService(
        SyncedRootStore store,
        PairedPeerStore peers,
        LanClient client,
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
        // Gives the transfer service this class's resolver, so pull requests that name a sync root
        // are answered through ResolveSourcePath's membership, revision and token checks.
        _transfers.SyncedRootPathResolver = ResolveSourcePath;
        // Loads the persisted statuses. Only Conflict and Paused survive a restart; a stored
        // "Connected" or "Synced" comes back as "Waiting" until AnnounceRootAsync or a change
        // refreshes it.
        foreach (var status in _store.Statuses())
        {
            // A process death must not leave sync permanently "running" or hide a problem.
            _statuses[(status.RootId, status.PeerDeviceId)] = status with
            {
                State = status.State is "Conflict" or "Paused" ? status.State : "Waiting",
            };
        }
    }

    public IReadOnlyList<SyncedRoot> Roots() => _store.Roots();

    /// <summary>
    /// Persists a changed configuration and restarts its watcher. Every shown caller holds
    /// _stateGate. EnsureWatcher creates a new watcher only when IsActive holds, so a root left
    /// paused or needing review ends up with no watcher after this call.
    /// </summary>
    private void SaveConfiguration(SyncedRoot root)
    {
        // A watcher owns its root location. Never replace one in place.
        if (_watchers.TryRemove(root.RootId, out var oldWatcher))
            oldWatcher.Dispose();
        // The old watcher is removed before the upsert so EnsureWatcher below cannot find a stale
        // entry and skip watching the new LocalPath.
        _store.UpsertRoot(root);
        foreach (var peer in root.PeerDeviceIds)
        {
            // Members that are no longer paired get no status entry. SetStatus needs a PairedPeer
            // for its key.
            var known = _peers.Get(peer);
            if (known is not null)
                SetStatus(root, known, root.NeedsReview ? "Needs review" : "Waiting",
                    root.NeedsReview ? "Compare existing copies and choose the starting contents before syncing." : "Connecting.");
        }
        EnsureWatcher(root);
    }

    public IReadOnlyList<SyncedRootPeerStatus> Statuses() => _statuses.Values.ToArray();

    /// <summary>
    /// Handles SyncedRootConfigure from a peer for reviewed groups, whose revision is at least 1.
    /// Checks run cheapest first: structure, then the stored copy, then ownership, trust and
    /// membership. Each failure returns an ack with Ok false and a reason instead of throwing, and
    /// the whole decision runs under _stateGate so two configurations for one root cannot
    /// interleave.
    /// </summary>
    private SyncedRootAttachAckBody AcceptConfiguration(PairedPeer peer, SyncedRootAttachBody attach)
    {
        SyncedRootAttachAckBody Reject(string reason)
            => new() { RootId = attach.RootId, Reason = reason };

        lock (_stateGate)
        {
            // The receiver's own id. It decides below whether this device is still a member.
            var local = _localIdentity().DeviceId;
            var existing = _store.GetRoot(attach.RootId);
            // Structural checks: the revision is at least 1, RootId is a 32-hex-digit GUID in "N"
            // form, the owner is a member, the destination map has exactly one key per member, and
            // a single file name normalizes to one segment with no '/'.
            if (_disposed || attach.ConfigurationRevision < 1 || !Guid.TryParseExact(attach.RootId, "N", out _) ||
                attach.OwnerDeviceId is null || !attach.PeerDeviceIds.Contains(attach.OwnerDeviceId) ||
                !attach.PeerDeviceIds.ToHashSet().SetEquals(attach.DestinationFolders.Keys) ||
                attach.SingleFileName is not null &&
                    (!TryNormalize(attach.SingleFileName, out var selectedChild) || selectedChild.Contains('/')))
                return Reject("Invalid sync configuration.");

            // For a known root, the owner and the selected item are fixed for the group's life.
            // Revisions may only move forward.
            if (existing is not null)
            {
                if (existing.OwnerDeviceId != attach.OwnerDeviceId ||
                    existing.SingleFileName != attach.SingleFileName)
                    return Reject("The sync owner or selected item cannot be changed by a peer.");
                if (attach.ConfigurationRevision < existing.ConfigurationRevision)
                    return Reject("This configuration is out of date.");
                // An equal revision is a re-announcement. With a stored revision of 3, an attach
                // at 2 is out of date, one at 3 is acknowledged only if it matches exactly, and
                // one at 4 falls through to the full checks below.
                if (attach.ConfigurationRevision == existing.ConfigurationRevision)
                {
                    if (!existing.PeerDeviceIds.Contains(peer.DeviceId) ||
                        !SameDestinations(existing.DestinationFolders, attach.DestinationFolders) ||
                        existing.NeedsReview != attach.NeedsReview)
                        return Reject("Sync configuration does not match.");
                    return !existing.IsPaused
                        ? new SyncedRootAttachAckBody
                        {
                            RootId = attach.RootId,
                            Ok = true,
                            ResolvedFolder = existing.LocalPath,
                        }
                        : Reject("Sync is paused on this device.");
                }
            }

            // Only the owner may introduce a new revision. Any other member is told to wait for
            // it.
            if (attach.OwnerDeviceId != peer.DeviceId)
                return Reject("Waiting for the device that created this sync group.");
            // First contact for an unknown group needs both a peer trusted for file serving and a
            // group that starts in review, so no new group can sync before someone reviews it.
            if (existing is null && (!attach.NeedsReview || !peer.TrustedForFileServe))
                return Reject("Authorize this device for the destination before reviewing a new sync group.");
            // The local device has been dropped from the group. The root is kept with NeedsReview
            // set, which makes IsActive false and stops watching and syncing while every local
            // file stays in place.
            if (!attach.PeerDeviceIds.Contains(local))
            {
                if (existing is null)
                    return Reject("This device is not a member.");
                SaveConfiguration(existing with
                {
                    PeerDeviceIds = attach.PeerDeviceIds,
                    DestinationFolders = attach.DestinationFolders,
                    ConfigurationRevision = attach.ConfigurationRevision,
                    NeedsReview = true,
                    PreviousPeerDeviceIds = attach.PreviousPeerDeviceIds,
                });
                return new SyncedRootAttachAckBody
                {
                    RootId = attach.RootId,
                    Ok = true,
                    ResolvedFolder = "Removed from sync; local files are kept.",
                };
            }

            string destination;
            // Resolution errors such as an invalid destination become the rejection reason sent
            // back to the owner.
            try { destination = ResolveIncomingRoot(peer, attach, attach.DisplayName); }
            catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException)
            { return Reject(ex.Message); }

            // Compared with the platform path rule, so on Windows a change in letter case alone is
            // not a move.
            var destinationChanged = existing is not null &&
                !string.Equals(destination, existing.LocalPath, PathComparison);
            // Moving the local destination needs the same trust and review as a new group.
            if (destinationChanged && (!attach.NeedsReview || !peer.TrustedForFileServe))
                return Reject("The new destination needs authorization and review.");
            // A revision without review must keep the same members and destinations. Only a
            // reviewing revision may change them.
            if (existing is not null && !attach.NeedsReview &&
                (!SameDestinations(existing.DestinationFolders, attach.DestinationFolders) ||
                 !existing.PeerDeviceIds.ToHashSet().SetEquals(attach.PeerDeviceIds)))
                return Reject("Review the changed configuration first.");

            // Keeps the original CreatedUtc, and every other field comes from the owner's attach.
            // The local LocalPath is the only value this device supplies.
            var root = new SyncedRoot
            {
                RootId = attach.RootId,
                DisplayName = attach.DisplayName,
                LocalPath = destination,
                SingleFileName = attach.SingleFileName,
                OwnerDeviceId = attach.OwnerDeviceId,
                PeerDeviceIds = attach.PeerDeviceIds,
                DestinationFolders = attach.DestinationFolders,
                ConfigurationRevision = attach.ConfigurationRevision,
                NeedsReview = attach.NeedsReview,
                PreviousPeerDeviceIds = attach.PreviousPeerDeviceIds,
                CreatedUtc = existing?.CreatedUtc ?? DateTimeOffset.UtcNow,
            };
            try
            {
                // Checked before the folder is created, so an overlapping destination is never
                // created on disk.
                RejectOverlap(root);
                Directory.CreateDirectory(destination);
            }
            catch (Exception ex) when (ex is InvalidOperationException or IOException or UnauthorizedAccessException)
            { return Reject(ex.Message); }
            // Only a moved destination clears the root's stored manifest. An unchanged folder
            // keeps its file records and versions.
            if (destinationChanged)
                _store.ClearManifest(root.RootId);
            SaveConfiguration(root);
            // A reviewing root gets its "Needs review" status from SaveConfiguration. Only an
            // active one is reported as Connected.
            if (!root.NeedsReview)
                SetStatus(root, peer, "Connected", destination);
            RootsChanged?.Invoke();
            // A paused root still stores the new configuration, but the owner is told it cannot
            // sync yet.
            return existing?.IsPaused == true
                ? Reject("Sync is paused on this device.")
                : new SyncedRootAttachAckBody { RootId = root.RootId, Ok = true, ResolvedFolder = destination };
        }
    }

    /// <summary>
    /// Starts a review on the owner device. The revision is bumped only when the root is not
    /// already reviewing or is a revision-0 group: a root at revision 0 becomes revision 1, while
    /// one already reviewing at 4 stays at 4 so peers that accepted 4 still match. The call also
    /// unpauses the root, announces the revision to peers, and returns a comparison in which
    /// unreachable devices carry an error instead of failing the call.
    /// </summary>
    public async Task<SyncReview> BeginReviewAsync(
        string rootId, CancellationToken ct,
        IProgress<string>? progress = null)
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
        // Announcement comes first, because peers only answer manifest requests once they record
        // this device as "Needs review".
        await AnnounceRootAsync(root, ct, progress).ConfigureAwait(false);
        return await ReadReviewAsync(root, ct, allowUnavailable: true, progress).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the current root if it is still reviewing exactly this revision with the local
    /// device as a member. Otherwise it throws the same IOException for every case, such as a root
    /// that was removed, paused, finished or moved to another revision.
    /// </summary>
    private SyncedRoot RequireReview(string rootId, long revision)
    {
        var root = _store.GetRoot(rootId);
        if (_disposed || root is null || root.IsPaused || !root.NeedsReview ||
            root.ConfigurationRevision != revision ||
            !root.PeerDeviceIds.Contains(_localIdentity().DeviceId))
            throw new IOException("This review is no longer current. Refresh the comparison.");
        return root;
    }

    /// <summary>
    /// Builds this device's side of the comparison. It takes the union of recorded files,
    /// tombstones and files now on disk, so a deleted file still appears, with a null hash. Each
    /// path passes through ObserveFile first, so edits made since the last scan get a new version
    /// before they are reported.
    /// </summary>
    private IReadOnlyList<SyncReviewCopy> LocalManifest(SyncedRoot root)
    {
        lock (_stateGate)
        {
            RequireReview(root.RootId, root.ConfigurationRevision);
            if (!Directory.Exists(root.LocalPath))
                throw new IOException("The destination folder is unavailable.");
            var files = EnumerateFiles(root).ToArray();
            var paths = new HashSet<string>(_store.Files(root.RootId).Select(f => f.RelativePath), StringComparer.Ordinal);
            paths.UnionWith(_store.Tombstones(root.RootId).Select(f => f.RelativePath));
            foreach (var path in files)
            {
                var relative = NormalizeRelative(Path.GetRelativePath(root.LocalPath, path));
                if (!IsInternal(relative)) paths.Add(relative);
            }
            var result = new List<SyncReviewCopy>();
            // Ordinal order is what the manifest paging relies on, because After and Next are
            // compared with CompareOrdinal.
            foreach (var relative in paths.Order(StringComparer.Ordinal))
            {
                // Any one unresolvable path, such as one under a symbolic link, fails the whole
                // manifest rather than hiding the file from the review.
                if (!TryResolveRelative(root, relative, out var target))
                    throw new IOException("A selected path is a symbolic link or cannot be synced.");
                ObserveFile(root, relative, target);
                result.Add(LocalCopy(root, relative));
            }
            // Runs only when some member is Windows, judged by this OS for the local device and by
            // Platform for peers. For example, "Readme.md" beside "README.md" would collide on
            // such a member and is refused here.
            if (root.PeerDeviceIds.Any(id => id == _localIdentity().DeviceId
                    ? OperatingSystem.IsWindows() : _peers.Get(id)?.Platform == "windows") &&
                result.Select(f => f.RelativePath).Distinct(StringComparer.OrdinalIgnoreCase).Count() != result.Count)
                throw new IOException("Some filenames differ only by case. Rename them before syncing to Windows.");
            return result;
        }
    }

    /// <summary>
    /// Snapshot of one path as the store now records it, after ObserveFile has refreshed that
    /// record. With no file record, Sha256 is null and the size and time are 0, while Version may
    /// still come from a tombstone through CurrentVersion.
    /// </summary>
    private SyncReviewCopy LocalCopy(SyncedRoot root, string relative)
    {
        if (!TryResolveRelative(root, relative, out var path)) throw new IOException("Invalid sync path.");
        ObserveFile(root, relative, path);
        var file = _store.GetFile(root.RootId, relative);
        return new SyncReviewCopy
        {
            RelativePath = relative,
            Sha256 = file?.Sha256Hex,
            SizeBytes = file?.SizeBytes ?? 0,
            ModifiedUtcMs = file?.ModifiedUtcMs ?? 0,
            Version = CurrentVersion(root.RootId, relative),
        };
    }

    /// <summary>
    /// Collects every member's copy list for one revision. With allowUnavailable, a device that
    /// fails or has not acknowledged the review is added with an error and no files, so the caller
    /// can show a partial comparison. With the default false, as in ApplyReviewAsync, the first
    /// failure throws.
    /// </summary>
    private async Task<SyncReview> ReadReviewAsync(
        SyncedRoot root, CancellationToken ct,
        bool allowUnavailable = false, IProgress<string>? progress = null)
    {
        var devices = new List<SyncReviewDevice>();
        foreach (var id in root.PeerDeviceIds)
        {
            ct.ThrowIfCancellationRequested();
            // Unpaired ids fall back to the raw id as their name, so progress text and error rows
            // still name the device.
            var name = id == _localIdentity().DeviceId
                ? _localIdentity().DisplayName : _peers.Get(id)?.DisplayName ?? id;
            progress?.Report("Reading fingerprints from " + name + "…");
            try
            {
                if (id == _localIdentity().DeviceId)
                { devices.Add(new SyncReviewDevice(id, name, LocalManifest(root))); continue; }
                var peer = _peers.Get(id) ?? throw new IOException("This selected device is no longer paired.");
                // During setup the peer is contacted only if this device already recorded it as
                // "Needs review". Otherwise the stored status detail, or a generic hint, becomes
                // that device's error.
                if (allowUnavailable && (!_statuses.TryGetValue((root.RootId, id), out var known) ||
                    known.State != "Needs review"))
                    throw new IOException(known?.Detail ?? "No verified sync setup response. Update CyriNix, bring the device online, then refresh comparison.");
                var files = new List<SyncReviewCopy>();
                string? after = null;
                do
                {
                    var reply = await RequestReviewAsync(peer, new ReviewRequest
                    {
                        RootId = root.RootId,
                        Revision = root.ConfigurationRevision,
                        After = after,
                    }, ct).ConfigureAwait(false);
                    files.AddRange(reply.Files);
                    // Every continuation must be ordinally greater than the previous cursor, so a
                    // peer cannot loop the client forever. The first Next is always accepted,
                    // because CompareOrdinal ranks any string above null.
                    if (reply.Next is not null && string.CompareOrdinal(reply.Next, after) <= 0)
                        throw new IOException("Invalid manifest continuation.");
                    after = reply.Next;
                } while (after is not null);
                devices.Add(new SyncReviewDevice(id, peer.DisplayName, files));
            }
            catch (Exception ex) when (allowUnavailable && ex is IOException or UnauthorizedAccessException)
            { devices.Add(new SyncReviewDevice(id, name, [], ex.Message)); }
        }
        var review = new SyncReview(root.RootId, root.ConfigurationRevision, devices);
        // Applies to all platforms and across devices: two devices holding "a.txt" and "A.txt"
        // also fail here.
        if (review.Paths.Distinct(StringComparer.OrdinalIgnoreCase).Count() != review.Paths.Count)
            throw new IOException("Rename files whose names differ only by case before syncing this group.");
        return review;
    }

    /// <summary>
    /// Sends one review request and returns a reply only if it is a review response, comes from
    /// that peer, carries a valid MAC, echoes the RequestId and has Ok set. Every failure becomes
    /// an IOException that names the peer.
    /// </summary>
    private async Task<ReviewReply> RequestReviewAsync(
        PairedPeer peer, ReviewRequest request, CancellationToken ct)
    {
        // Without a known address the peer cannot be reached. A review needs every member.
        if (peer.LastKnownHost is null)
            throw new IOException(peer.DisplayName + " is offline. Review requires every selected device.");
        var response = await _client.SendAsync(
            peer.LastKnownHost, peer.LastKnownDataPort,
            SignedFor(peer, EnvelopeKind.SyncedRootReviewRequest, request),
            expectResponse: true, TimeSpan.FromMinutes(2), ct).ConfigureAwait(false);
        if (response?.Kind != EnvelopeKind.SyncedRootReviewResponse ||
            response.SenderDeviceId != peer.DeviceId ||
            !EnvelopeCodec.VerifyMac(response, peer.SharedSecret))
            throw new IOException(peer.DisplayName + " did not return a verified review response. Update CyriNix on that device.");
        var reply = Deserialize<ReviewReply>(response.Body);
        if (reply is null || reply.RequestId != request.RequestId || !reply.Ok)
            throw new IOException(peer.DisplayName + ": " + (reply?.Error ?? "Review failed."));
        return reply;
    }

    /// <summary>
    /// Answers a review request from a peer, whose MAC HandleEnvelopeAsync has already checked.
    /// Every exception inside the switch becomes an error reply rather than escaping the envelope
    /// handler.
    /// </summary>
    private async Task<ReviewReply> HandleReviewAsync(
        PairedPeer peer, string body, CancellationToken ct)
    {
        ReviewRequest request;
        // A body that does not parse becomes a default request with a fresh id, action "manifest"
        // and an empty RootId. It then fails the status lookup below and gets an error reply.
        try { request = JsonSerializer.Deserialize<ReviewRequest>(body) ?? new(); }
        catch (JsonException) { request = new ReviewRequest(); }
        if (request.RequestId.Length == 0)
            return new ReviewReply { Error = "Malformed review request." };
        try
        {
            switch (request.Action)
            {
                case "manifest":
                    // The requester's status here is "Needs review" only after this device
                    // accepted its reviewing configuration, through SaveConfiguration, so a
                    // manifest is served only for a review this device has agreed to.
                    if (!_statuses.TryGetValue((request.RootId, peer.DeviceId), out var known) ||
                        known.State is not ("Needs review" or "Needs update"))
                        throw new IOException("A configuration review has not been initiated on this device.");
                    var all = LocalManifest(_store.GetRoot(request.RootId)
                        ?? throw new InvalidOperationException("Unknown sync root."));
                    // Pages of 256 paths. With 600 paths the pages hold 256, 256 and 88. With
                    // exactly 512 the third request returns an empty page with Next null.
                    var page = all.Where(f => request.After is null ||
                            string.CompareOrdinal(f.RelativePath, request.After) > 0)
                        .Take(256).ToArray();
                    return new ReviewReply
                    {
                        RequestId = request.RequestId,
                        Ok = true,
                        Files = page,
                        Next = page.Length == 256 ? page[^1].RelativePath : null,
                    };

                case "export":
                {
                    // Export hands out bytes only for the exact snapshot the owner reviewed, taken
                    // again under the lock.
                    if (request.Expected is null)
                        throw new IOException("No expected file snapshot.");
                    var root = _store.GetRoot(request.RootId)
                        ?? throw new InvalidOperationException("Unknown sync root.");
                    SyncReviewCopy current;
                    lock (_stateGate)
                        current = LocalCopy(root, request.Expected.RelativePath);
                    if (!SyncReview.SameSnapshot(current, request.Expected))
                        throw new IOException("The local file changed. Refresh the comparison.");
                    // Resolved again after the snapshot check, so the token records the current
                    // absolute path of this path.
                    if (!TryResolveRelative(root, request.Expected.RelativePath, out var exported))
                        throw new IOException("Invalid sync path.");
                    return new ReviewReply
                    {
                        RequestId = request.RequestId,
                        Ok = true,
                        Token = ExportReview(root, peer.DeviceId,
                            request.Expected.RelativePath, exported),
                    };
                }

                case "apply":
                {
                    // The chosen result must be for the same path as the expected local copy.
                    if (request.Expected is null || request.Result is null ||
                        request.Expected.RelativePath != request.Result.RelativePath)
                        throw new IOException("Invalid review result.");
                    var root = _store.GetRoot(request.RootId)
                        ?? throw new InvalidOperationException("Unknown sync root.");
                    // Only the owner, and only while it is still a member, may overwrite files
                    // here.
                    if (root.OwnerDeviceId != peer.DeviceId ||
                        !root.PeerDeviceIds.Contains(peer.DeviceId, StringComparer.Ordinal))
                        throw new IOException("Only the device that created this group can apply its review.");
                    // Checks that this device is still reviewing the revision named in the
                    // request, and replaces the stored root reference with the current one.
                    root = RequireReview(request.RootId, request.Revision);
                    if (request.Result.Sha256 is null)
                        CommitReviewed(root, request.Expected, request.Result, null);
                    else
                    {
                        if (request.Token is null)
                            throw new IOException("The chosen file has no review snapshot.");
                        // Pulls the chosen bytes from the owner using its export token, then
                        // commits inside the transfer callback so nothing is installed before the
                        // size and hash checks in PullReviewAsync pass.
                        await PullReviewAsync(
                            root, peer, request.Result, request.Token,
                            path => CommitReviewed(root, request.Expected!, request.Result!, path), ct).ConfigureAwait(false);
                    }
                    return new ReviewReply { RequestId = request.RequestId, Ok = true };
                }

                default:
                    return new ReviewReply { RequestId = request.RequestId, Error = "Unknown review action." };
            }
        }
        catch (Exception ex)
        { return new ReviewReply { RequestId = request.RequestId, Error = ex.Message }; }
    }

    /// <summary>
    /// Issues a one-file download token for a peer. Expired tokens are dropped first. Past 2048
    /// live tokens the call throws, and each new token lasts 15 minutes.
    /// </summary>
    private string ExportReview(
        SyncedRoot root, string peerId, string relative, string path)
    {
        foreach (var entry in _reviewExports.Where(p => p.Value.Expires < DateTimeOffset.UtcNow))
            _reviewExports.TryRemove(entry.Key, out _);
        if (_reviewExports.Count >= 2048)
            throw new IOException("Too many active comparisons. Close old reviews and retry.");
        var token = Guid.NewGuid().ToString("N");
        _reviewExports[token] = new ReviewExport(
            root.RootId, root.ConfigurationRevision, peerId, relative, path,
            DateTimeOffset.UtcNow.AddMinutes(15));
        return token;
    }

    /// <summary>
    /// Resolves a pull that carries a review token. The token must have been issued for this root,
    /// revision, requesting peer and relative path, must not be expired, and its file must still
    /// exist under the root with no link in its path. Any mismatch returns null, which refuses the
    /// pull.
    /// </summary>
    private string? ResolveReviewSource(
        SyncedRoot root, PairedPeer peer, FilePullRequestBody request)
    {
        if (!root.NeedsReview || request.SyncConfigurationRevision != root.ConfigurationRevision ||
            !_reviewExports.TryGetValue(request.SyncReviewToken!, out var export) ||
            export.RootId != root.RootId || export.Revision != root.ConfigurationRevision ||
            export.PeerId != peer.DeviceId || export.RelativePath != request.SyncRelativePath ||
            export.Expires <= DateTimeOffset.UtcNow ||
            !IsUnlinkedChild(root, export.Path) || !File.Exists(export.Path))
            return null;
        return export.Path;
    }

    /// <summary>
    /// True only for a path strictly inside the root folder, never the root itself, where no
    /// existing component between the path and the root is a reparse point. For example, root "/s"
    /// and path "/s/a/b" pass unless "/s/a" or "/s/a/b" is a link. Components that do not exist yet
    /// are skipped.
    /// </summary>
    private static bool IsUnlinkedChild(SyncedRoot root, string path)
    {
        var full = Path.GetFullPath(path);
        var folder = Path.GetFullPath(root.LocalPath).TrimEnd(Path.DirectorySeparatorChar);
        if (!full.StartsWith(folder + Path.DirectorySeparatorChar, PathComparison)) return false;
        for (string? cur = full; cur is not null && !string.Equals(cur, folder, PathComparison);
            cur = Path.GetDirectoryName(cur))
            if ((File.Exists(cur) || Directory.Exists(cur)) &&
                (File.GetAttributes(cur) & FileAttributes.ReparsePoint) != 0)
                return false;
        return true;
    }

    private static string ReviewStagingFolder(SyncedRoot root)
        => CreatePrivateArchiveFolder(root, StagingDirectory);

    /// <summary>
    /// Creates a fresh GUID-named folder under the category folder for one staging or archive use.
    /// On Windows it gets an explicit ACL that inherits nothing and grants full control only to the
    /// current user and LocalSystem. Elsewhere it is created with owner-only read, write and
    /// execute. The category parent is created with default permissions.
    /// </summary>
    private static string CreatePrivateArchiveFolder(SyncedRoot root, string category)
    {
        var folder = Path.Combine(root.LocalPath, category, Guid.NewGuid().ToString("N"));
        // Checked before creation. The new folder does not exist yet, so this tests whether the
        // category folder itself is a link.
        if (!IsUnlinkedChild(root, folder)) throw new IOException("The staging folder is a symbolic link.");
        Directory.CreateDirectory(Path.GetDirectoryName(folder)!);
        if (OperatingSystem.IsWindows())
        {
            var acl = new DirectorySecurity();
            acl.SetAccessRuleProtection(true, false);
            var inherit = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
            using var identity = WindowsIdentity.GetCurrent();
            acl.AddAccessRule(new FileSystemAccessRule(identity.User!,
                FileSystemRights.FullControl, inherit, PropagationFlags.None, AccessControlType.Allow));
            acl.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                FileSystemRights.FullControl, inherit, PropagationFlags.None, AccessControlType.Allow));
            new DirectoryInfo(folder).Create(acl);
        }
        else
            Directory.CreateDirectory(folder, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return folder;
    }

    /// <summary>
    /// Downloads one reviewed file into a new staging folder, checks its size and SHA-256 against
    /// the reviewed copy, and returns whatever commit returns. For a plain download that is the
    /// staged path; for an apply it is the installed target. The whole attempt is limited to two
    /// minutes and also ends when the service is disposed.
    /// </summary>
    private async Task<string> PullReviewAsync(
        SyncedRoot root, PairedPeer peer, SyncReviewCopy copy, string token,
        Func<string, string> commit, CancellationToken ct)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct, _lifetime.Token);
        timeout.CancelAfter(TimeSpan.FromMinutes(2));
        var staging = ReviewStagingFolder(root);
        // Continuations run asynchronously, so the transfer thread that runs the callback does not
        // go on to run this method's await continuation.
        var completed = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var handle = _transfers.PullSyncedFileAsync(
            peer.DeviceId, root.RootId, copy.RelativePath, staging,
            path =>
            {
                // Compared case-insensitively because the reviewed hash may come from another
                // device's record.
                timeout.Token.ThrowIfCancellationRequested();
                if (new FileInfo(path).Length != copy.SizeBytes ||
                    !string.Equals(HashFile(path), copy.Sha256, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("The file changed during download. Refresh the comparison.");
                // If the check or commit throws, completed is never set. The loop below then ends
                // only through a terminal transfer state or the timeout.
                var committed = commit(path);
                completed.TrySetResult(committed);
                return committed;
            }, timeout.Token, root.ConfigurationRevision, token);
        while (!completed.Task.IsCompleted)
        {
            var transfer = _transfers.GetTransfer(handle);
            // A terminal transfer with no result means the callback failed or the transfer was
            // refused.
            if (transfer is { IsTerminal: true } && !completed.Task.IsCompleted)
                throw new IOException($"The reviewed file could not be downloaded ({transfer.State}).");
            // Polls every 100 ms. When the delay is cancelled, WhenAny does not throw, so the
            // explicit cancellation check below turns the timeout into OperationCanceledException.
            await Task.WhenAny(completed.Task, Task.Delay(100, timeout.Token)).ConfigureAwait(false);
            // Avoid Task.WaitAsync: when the transfer finishes first, its old timer keeps the app alive for 2 minutes.
            timeout.Token.ThrowIfCancellationRequested();
        }
        return await completed.Task.ConfigureAwait(false);
    }

    /// <summary>
    /// Returns a private staged copy of one reviewed file for any member. A remote copy is exported
    /// by its device and pulled with an identity commit, and a local copy is re-checked and copied
    /// under the lock. ApplyReviewAsync uses these staged files, and merged files supplied to it
    /// must also live under the staging folder.
    /// </summary>
    public async Task<string> DownloadReviewCopyAsync(
        SyncReview review, string deviceId, string relative, CancellationToken ct)
    {
        var root = RequireReview(review.RootId, review.Revision);
        var copy = review.Copy(deviceId, relative);
        // A null hash means that device has no file at this path, so there is nothing to download.
        if (copy.Sha256 is null) throw new IOException("There is no file on this device.");
        if (deviceId != _localIdentity().DeviceId)
        {
            var peer = _peers.Get(deviceId) ?? throw new IOException("The device is no longer paired.");
            var reply = await RequestReviewAsync(peer, new ReviewRequest
            {
                RootId = root.RootId, Revision = review.Revision, Action = "export", Expected = copy,
            }, ct).ConfigureAwait(false);
            return await PullReviewAsync(root, peer, copy, reply.Token
                ?? throw new IOException("Missing snapshot token."), p => p, ct).ConfigureAwait(false);
        }
        lock (_stateGate)
        {
            if (!SyncReview.SameSnapshot(copy, LocalCopy(root, relative)))
                throw new IOException("The local file changed. Refresh the comparison.");
            if (!TryResolveRelative(root, relative, out var source)) throw new IOException("Invalid sync path.");
            // Each copy gets its own new staging folder, so keeping the source file name cannot
            // collide with an earlier copy.
            var destination = Path.Combine(ReviewStagingFolder(root), Path.GetFileName(source));
            File.Copy(source, destination);
            // The hash is taken after copying, so an edit made during the copy is caught here.
            if (HashFile(destination) != copy.Sha256)
                throw new IOException("The local file changed during comparison.");
            return destination;
        }
    }

    /// <summary>
    /// Install only one complete, SHA-verified reviewed result. A temporary
    /// <c>.pbpart</c> file is never a valid source.
    /// </summary>
    private string CommitReviewed(
        SyncedRoot root, SyncReviewCopy expected, SyncReviewCopy result, string? staged)
    {
        // Everything is rechecked under the lock, because the review may be minutes old. That
        // includes the revision, the local snapshot, the version order and the path.
        lock (_stateGate)
        {
            RequireReview(root.RootId, root.ConfigurationRevision);
            if (!SyncReview.SameSnapshot(expected, LocalCopy(root, expected.RelativePath)))
                throw new IOException("A file changed after review. Both copies are kept; refresh the comparison.");
            // The result must carry a version that dominates what this device holds, otherwise a
            // stale resolution could replace newer history.
            if (!SyncVersion.Dominates(result.Version, expected.Version))
                throw new IOException("The reviewed history is out of date.");
            if (!TryResolveRelative(root, expected.RelativePath, out var target))
                throw new IOException("The reviewed file is no longer inside the sync folder.");
            if (result.Sha256 is null)
            {
                // The chosen result is a deletion; the local copy is moved to the private trash.
                if (File.Exists(target)) PreserveFile(root, target, TrashDirectory, expected.RelativePath);
                _store.Tombstone(new SyncedRootTombstone
                {
                    RootId = root.RootId,
                    RelativePath = result.RelativePath,
                    Version = result.Version,
                    OperationId = Guid.NewGuid().ToString("N"),
                    DeletedUtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                });
            }
            else
            {
                // Bytes are installed only when the content differs. A same-hash choice updates
                // just the record and version, leaving the file untouched.
                if (result.Sha256 != expected.Sha256)
                {
                    // The staged hash is recomputed here, so a staged file altered after the
                    // earlier check is refused.
                    if (staged is null || HashFile(staged) != result.Sha256)
                        throw new IOException("The reviewed snapshot is unavailable.");
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    // The replaced copy is kept in the private trash archive.
                    InstallStaged(staged, target, () => ArchivePath(root, TrashDirectory, expected.RelativePath));
                }
                // Records the result's metadata rather than re-reading the file, so every device
                // stores identical size, time and version for this path.
                _store.UpsertFile(new SyncedRootFile
                {
                    RootId = root.RootId,
                    RelativePath = result.RelativePath,
                    Sha256Hex = result.Sha256,
                    SizeBytes = result.SizeBytes,
                    ModifiedUtcMs = result.ModifiedUtcMs,
                    Version = result.Version,
                    OperationId = Guid.NewGuid().ToString("N"),
                });
            }
            return target;
        }
    }

    /// <summary>
    /// Applies the owner's chosen contents across the whole group. First every path gets a result
    /// and staged bytes. Then a fresh read must match the reviewed snapshots, and each result is
    /// pushed to every peer before it is committed locally. Finally a second read must show every
    /// device holding the result, and only then does the root leave review at a new revision and
    /// start syncing.
    /// </summary>
    public async Task ApplyReviewAsync(
        SyncReview review, IReadOnlyDictionary<string, SyncReviewChoice> choices, CancellationToken ct)
    {
        if (!review.IsComplete)
        {
            var unavailable = string.Join("; ", review.Devices
                .Where(d => !d.IsAvailable).Select(d => d.DisplayName + ": " + d.Error));
            throw new IOException("Every selected device must be reviewed (" + unavailable + "). Update or reconnect unavailable devices, then refresh the comparison before applying choices.");
        }
        // Taken after the completeness check, so an incomplete review fails fast without waiting
        // for another apply.
        await _reviewApplyGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var root = RequireReview(review.RootId, review.Revision);
            var local = _localIdentity().DeviceId;
            if (root.OwnerDeviceId != local) throw new IOException("Review on the device that created this group.");
            // The set of reviewed devices must still equal the group's members.
            if (!root.PeerDeviceIds.ToHashSet().SetEquals(review.Devices.Select(d => d.DeviceId)))
                throw new IOException("The selected devices changed.");
            var prepared = new List<(string RelativePath, SyncReviewCopy Result, string? Staged)>();
            foreach (var relative in review.Paths)
            {
                ct.ThrowIfCancellationRequested();
                if (!choices.TryGetValue(relative, out var choice))
                {
                    // A path may be left unchosen only if all devices already agree on it. It then
                    // defaults to the first device's copy.
                    if (review.Differs(relative))
                        throw new IOException("Choose the starting contents for " + relative + ".");
                    choice = new SyncReviewChoice(review.Devices[0].DeviceId);
                }
                string? staged = null;
                SyncReviewCopy result;
                // A merged file is accepted only from this root's staging folder and with no links
                // on its path. Its hash, size and write time are read now.
                if (choice.MergedFile is not null)
                {
                    var mergedPath = Path.GetFullPath(choice.MergedFile);
                    var stagingPrefix = Path.Combine(root.LocalPath, StagingDirectory) + Path.DirectorySeparatorChar;
                    if (!mergedPath.StartsWith(stagingPrefix, PathComparison) ||
                        !IsUnlinkedChild(root, mergedPath))
                        throw new IOException("Merged file must be a local review snapshot.");
                    staged = mergedPath;
                    var mergedFile = new FileInfo(mergedPath);
                    result = new SyncReviewCopy
                    {
                        RelativePath = relative,
                        Sha256 = HashFile(mergedPath),
                        SizeBytes = mergedFile.Length,
                        ModifiedUtcMs = ToUnixTimeMs(mergedFile.LastWriteTimeUtc),
                    };
                }
                else
                {
                    result = review.Copy(
                        choice.DeviceId ?? throw new IOException("Choose a device."), relative);
                    // A deletion choice, with a null hash, has nothing to stage.
                    if (result.Sha256 is not null)
                        staged = await DownloadReviewCopyAsync(
                            review, choice.DeviceId!, relative, ct).ConfigureAwait(false);
                }
                // Every result gets the version SyncReview.ResolutionVersion computes for the path
                // and the local device. CommitReviewed requires that version to dominate each
                // device's expected version.
                prepared.Add((relative, result with
                {
                    Version = review.ResolutionVersion(relative, local),
                }, staged));
            }

            // All bytes are staged and hash-checked. Refuse to start a partial group operation
            // if anything changed while reviewing. This is optimistic, but its window is tiny.
            var before = await ReadReviewAsync(root, ct).ConfigureAwait(false);
            // The paths and every device's copy must be identical to the reviewed ones. Otherwise
            // nothing is pushed at all.
            if (!review.Paths.SequenceEqual(before.Paths) || review.Paths.Any(path =>
                    review.Devices.Any(d => !SyncReview.SameSnapshot(
                        review.Copy(d.DeviceId, path), before.Copy(d.DeviceId, path)))))
                throw new IOException("Files changed while you were reviewing. Refresh the comparison before applying.");
            foreach (var file in prepared)
            {
                var relative = file.RelativePath;
                var result = file.Result;
                var staged = file.Staged;
                foreach (var peer in review.Devices.Where(d => d.DeviceId != local))
                {
                    // A separate token is made for each peer and path, so a peer can only pull the
                    // file it is being asked to apply.
                    var token = staged is null ? null : ExportReview(root, peer.DeviceId, relative, staged);
                    try
                    {
                        var request = new ReviewRequest
                        {
                            RootId = root.RootId,
                            Revision = review.Revision,
                            Action = "apply",
                            Expected = review.Copy(peer.DeviceId, relative),
                            Result = result,
                            Token = token,
                        };
                        var peerObject = _peers.Get(peer.DeviceId)!;
                        await RequestReviewAsync(peerObject, request, ct).ConfigureAwait(false);
                    }
                    finally
                    {
                        // The token is withdrawn whether the apply succeeded or not, so it cannot
                        // be reused after this request.
                        if (token is not null) _reviewExports.TryRemove(token, out _);
                    }
                }
                // The owner commits each path only after every peer has accepted it.
                CommitReviewed(root, review.Copy(local, relative), result, staged);
            }
            var after = await ReadReviewAsync(root, ct).ConfigureAwait(false);
            // Every device must now report, for every prepared path, the same snapshot as the
            // chosen result. Otherwise the root stays in review and sync does not start.
            if (!after.Paths.SequenceEqual(review.Paths) ||
                prepared.Any(p => after.Devices.Any(d =>
                    !SyncReview.SameSnapshot(after.Copy(d.DeviceId, p.RelativePath), p.Result))))
                throw new IOException("A device changed during reconciliation. Copies are kept; review again before starting sync.");
            lock (_stateGate)
            {
                RequireReview(root.RootId, review.Revision);
                // For example, a review at revision 3 finishes as active revision 4. Changes still
                // tagged 3 are then ignored by ApplyRemoteChangeAsync, and peers accept 4 through
                // AcceptConfiguration because it keeps the same members and destinations.
                root = root with { NeedsReview = false, ConfigurationRevision = checked(root.ConfigurationRevision + 1) };
                SaveConfiguration(root);
            }
            // Announcing carries NeedsReview false to the peers, and publishing with
            // publishUnchanged sends every file once under the new revision.
            await AnnounceRootAsync(root, ct).ConfigureAwait(false);
            await ScanAndPublishAsync(root, publishUnchanged: true, ct).ConfigureAwait(false);
            RootsChanged?.Invoke();
        }
        finally { _reviewApplyGate.Release(); }
    }

    /// <summary>
    /// Pauses or resumes one root on this device only. Pausing disposes the watcher and cancels a
    /// pending debounce scan. Resuming restores the watcher, announces the root again and publishes
    /// every file so peers catch up.
    /// </summary>
    public async Task SetPausedAsync(string rootId, bool paused, CancellationToken ct)
    {
        SyncedRoot root;
        lock (_stateGate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            _store.SetPaused(rootId, paused);
            root = _store.GetRoot(rootId)!;
            if (paused)
            {
                if (_watchers.TryRemove(rootId, out var watcher)) watcher.Dispose();
                if (_debounces.TryRemove(rootId, out var pending))
                {
                    // The debounce task may already have disposed its token source. Cancel then
                    // throws ObjectDisposedException, and there is nothing left to cancel.
                    try { pending.Cancel(); } catch (ObjectDisposedException) { }
                }
            }
            else
            {
                EnsureWatcher(root);
            }
            foreach (var peerId in root.PeerDeviceIds)
            {
                var peer = _peers.Get(peerId);
                if (peer is not null)
                    SetStatus(root, peer, paused ? "Paused" : "Waiting",
                        paused ? "Paused on this device; files are kept." : "Resuming sync.");
            }
        }
        RootsChanged?.Invoke();
        if (!paused)
        {
            await AnnounceRootAsync(root, ct).ConfigureAwait(false);
            await ScanAndPublishAsync(root, publishUnchanged: true, ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Judges a root snapshot against the latest stored copy. A snapshot taken at revision 3 stops
    /// being active as soon as the store holds revision 4, or the root is paused, put in review, or
    /// drops this device.
    /// </summary>
    private bool IsActive(SyncedRoot root)
    {
        var current = _store.GetRoot(root.RootId);
        return current is not null && !current.IsPaused && !current.NeedsReview &&
            current.ConfigurationRevision == root.ConfigurationRevision &&
            current.PeerDeviceIds.Contains(_localIdentity().DeviceId);
    }

    /// <summary>Starts watching known folders after the core node is running.</summary>
    public void Start()
    {
        // The fallback folder must exist before any incoming root is placed inside it.
        Directory.CreateDirectory(_incomingRootDirectory);
        foreach (var root in Roots())
            EnsureWatcher(root);
        // First pass after 10 seconds, then every 45 seconds. ??= keeps a second Start from
        // creating a second timer, and the returned task is discarded because ReconcileAsync logs
        // its own failures.
        _reconcileTimer ??= new Timer(_ => _ = ReconcileAsync(_lifetime.Token),
            null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(45));
    }

    /// <summary>
    /// Creates a symmetric sync root and invites already-paired selected peers. Every device keeps
    /// its own local path, while its relative tree is reconciled automatically.
    /// </summary>
    public Task<SyncedRoot> AddAsync(string sourcePath, IReadOnlyList<string> peerDeviceIds, CancellationToken ct)
        => AddAsync(sourcePath, peerDeviceIds, useSameFolderOnPeers: false, ct);

    /// <summary>
    /// Unmapped creation path. Each peer decides its own folder, or reuses the same path if it was
    /// asked to and has authorized this device.
    /// </summary>
    public async Task<SyncedRoot> AddAsync(
        string sourcePath, IReadOnlyList<string> peerDeviceIds,
        bool useSameFolderOnPeers, CancellationToken ct)
        => await AddCoreAsync(sourcePath, peerDeviceIds, useSameFolderOnPeers, new Dictionary<string, string>(), ct).ConfigureAwait(false);

    /// <summary>Creates an unhidden shared tree with an explicit folder on every device, including this one.</summary>
    public Task<SyncedRoot> AddMappedAsync(
        string sourcePath, IReadOnlyDictionary<string, string> destinationFolders, CancellationToken ct)
        => AddCoreAsync(sourcePath, destinationFolders.Keys.ToArray(), false, destinationFolders, ct);

    /// <summary>
    /// Creates a sync group or reconfigures an existing one at the same location. An unmapped group
    /// starts at revision 0 and syncs at once. A mapped group starts at revision 1 in review. An
    /// existing group changes members or folders only on its owner, and only with mapped folders.
    /// </summary>
    private async Task<SyncedRoot> AddCoreAsync(
        string sourcePath,
        IReadOnlyList<string> peerDeviceIds,
        bool useSameFolderOnPeers,
        IReadOnlyDictionary<string, string> destinationFolders,
        CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(sourcePath))
            throw new ArgumentException("Choose a file or folder to sync.", nameof(sourcePath));
        // A selected file syncs as a single-file root whose LocalPath is its containing folder.
        var full = Path.GetFullPath(sourcePath);
        var isFile = File.Exists(full);
        if (!isFile && !Directory.Exists(full))
            throw new FileNotFoundException("The selected file or folder no longer exists.", full);
        if (isFile && (File.GetAttributes(full) & FileAttributes.ReparsePoint) != 0)
            throw new ArgumentException("Select the file this symbolic link points to, so syncing preserves the link.");
        var local = _localIdentity();
        // Blank and unpaired ids are dropped, the local device is added, and duplicates are
        // removed. For example, ["", "A", "A", "unknown"] becomes ["A", local], which still meets
        // the two-device minimum.
        var peerIds = peerDeviceIds
            .Where(id => !string.IsNullOrWhiteSpace(id) && _peers.Get(id) is not null)
            .Append(local.DeviceId)
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        if (peerIds.Length < 2) throw new InvalidOperationException("Pair at least one other device before creating a synced root.");

        var folders = new Dictionary<string, string>(destinationFolders, StringComparer.Ordinal);
        foreach (var (deviceId, folder) in folders)
        {
            var peer = _peers.Get(deviceId) ?? throw new ArgumentException("Select a paired device.");
            // Each mapped folder is validated against the target device's own platform rules.
            if (!SyncPathPolicy.IsValidDestination(folder, peer.Platform == "windows"))
                throw new ArgumentException($"Choose a valid folder for {peer.DisplayName} ({peer.Platform}). Use ~/ for that device's home folder.");
        }
        // The host path is the authoritative local choice; it cannot be left to a remote ~/ value.
        var localPath = isFile ? Path.GetDirectoryName(full)! : full;
        // Set only for mapped groups, so every member, including this one, has an entry.
        if (folders.Count > 0) folders[local.DeviceId] = localPath;
        SyncedRoot root;
        lock (_stateGate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            // An existing root counts as the same item only if both the folder and the single file
            // name, or the absence of one, match.
            var existingRoot = Roots().FirstOrDefault(candidate =>
                string.Equals(candidate.LocalPath, localPath, PathComparison) &&
                string.Equals(candidate.SingleFileName, isFile ? Path.GetFileName(full) : null, PathComparison));
            if (existingRoot is not null)
            {
                // The local device's own entry is left out because this call always overwrites it
                // with the current path.
                var membershipChanged = !existingRoot.PeerDeviceIds.Order().SequenceEqual(peerIds.Order()) ||
                    (folders.Count == 0 && existingRoot.UseSameFolderOnPeers != useSameFolderOnPeers) ||
                    !SameDestinations(
                        existingRoot.DestinationFolders.Where(p => p.Key != local.DeviceId).ToDictionary(),
                        folders.Where(p => p.Key != local.DeviceId).ToDictionary());
                root = existingRoot;
                // A legacy unreviewed group created here is upgraded to a reviewed configuration
                // once folders are mapped.
                if (membershipChanged ||
                    (folders.Count > 0 && existingRoot is { ConfigurationRevision: 0, OwnerDeviceId: var legacyOwner } &&
                    legacyOwner == local.DeviceId))
                {
                    if (folders.Count == 0 || existingRoot.OwnerDeviceId != local.DeviceId)
                        throw new InvalidOperationException(
                            "Change this sync group's devices and folders on the device that created it.");
                    // Previous members accumulate, so AnnounceRootAsync on the owner also tells
                    // removed devices about the new configuration.
                    root = existingRoot with
                    {
                        PeerDeviceIds = peerIds,
                        DestinationFolders = folders,
                        UseSameFolderOnPeers = false,
                        ConfigurationRevision = checked(existingRoot.ConfigurationRevision + 1),
                        NeedsReview = true,
                        PreviousPeerDeviceIds = existingRoot.PreviousPeerDeviceIds
                            .Union(existingRoot.PeerDeviceIds, StringComparer.Ordinal)
                            .ToArray(),
                    };
                    SaveConfiguration(root);
                }
            }
            else
            {
                root = new SyncedRoot
                {
                    DisplayName = Path.GetFileName(full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)),
                    LocalPath = localPath,
                    SingleFileName = isFile ? Path.GetFileName(full) : null,
                    PeerDeviceIds = peerIds,
                    UseSameFolderOnPeers = useSameFolderOnPeers,
                    DestinationFolders = folders,
                    OwnerDeviceId = local.DeviceId,
                    ConfigurationRevision = folders.Count > 0 ? 1 : 0,
                    NeedsReview = folders.Count > 0,
                };
                // Runs under the lock with the store, so two concurrent additions cannot both pass
                // the overlap test.
                RejectOverlap(root);
                _store.UpsertRoot(root);
                EnsureWatcher(root);
            }
        }
        RootsChanged?.Invoke();
        await AnnounceRootAsync(root, ct).ConfigureAwait(false);
        // For a root that needs review, ScanAndPublishAsync returns at once because IsActive is
        // false.
        await ScanAndPublishAsync(root, publishUnchanged: true, ct).ConfigureAwait(false);
        return root;
    }

    /// <summary>Handles sync and review envelopes addressed directly to this device.</summary>
    public async Task<CyriNixEnvelope?> HandleEnvelopeAsync(CyriNixEnvelope envelope, CancellationToken ct)
    {
        // Other envelope kinds get null, which tells the caller this service does not handle them.
        if (envelope.Kind is not (EnvelopeKind.SyncedRootAttach or EnvelopeKind.SyncedRootChange or
            EnvelopeKind.SyncedRootConfigure or EnvelopeKind.SyncedRootChangeV2 or EnvelopeKind.SyncedRootReviewRequest))
            return null;
        var peer = _peers.Get(envelope.SenderDeviceId);
        // Unpaired senders and bad MACs are dropped silently, with no reply.
        if (peer is null || !EnvelopeCodec.VerifyMac(envelope, peer.SharedSecret)) return null;
        // A revoked peer may still have an old challenge. It cannot reattach a fresh file stream.
        if (!_peers.RefreshExistingRoute(peer.DeviceId, peer.SharedSecret, lastSeenUtc: DateTimeOffset.UtcNow))
            return null;
        if (envelope.Kind is EnvelopeKind.SyncedRootReviewRequest)
        {
            var review = await HandleReviewAsync(peer, envelope.Body, ct).ConfigureAwait(false);
            return SignedFor(peer, EnvelopeKind.SyncedRootReviewResponse, review);
        }
        // Both attach kinds answer with the same ack shape. The outgoing ack always advertises
        // mapping version 2, whichever handler produced it.
        if (envelope.Kind is EnvelopeKind.SyncedRootAttach or EnvelopeKind.SyncedRootConfigure)
        {
            var attach = Deserialize<SyncedRootAttachBody>(envelope.Body);
            var ack = attach is null
                ? new SyncedRootAttachAckBody { Ok = false, Reason = "malformed" }
                : envelope.Kind == EnvelopeKind.SyncedRootConfigure
                    ? AcceptConfiguration(peer, attach) : AcceptRoot(peer, attach);
            return SignedFor(peer, EnvelopeKind.SyncedRootAttachAck,
                new SyncedRootAttachAckBody { RootId = ack.RootId, Ok = ack.Ok, Reason = ack.Reason, MappingVersion = 2, ResolvedFolder = ack.ResolvedFolder });
        }
        else
        {
            var change = Deserialize<SyncedRootChangeBody>(envelope.Body);
            // Change notifications get no reply. A body that does not parse is ignored.
            if (change is not null) await ApplyRemoteChangeAsync(peer, change, ct).ConfigureAwait(false);
        }
        return null;
    }

    // Files are pulled over the same signed control envelope, but without loading megabytes into
    // the control buffer. The source advertises only a known root-relative path and revision here.
    private string? ResolveSourcePath(PairedPeer peer, FilePullRequestBody request)
    {
        if (string.IsNullOrWhiteSpace(request.SyncRootId) || string.IsNullOrWhiteSpace(request.SyncRelativePath)) return null;
        var root = _store.GetRoot(request.SyncRootId);
        if (root is null || root.IsPaused || !root.PeerDeviceIds.Contains(peer.DeviceId, StringComparer.Ordinal))
            return null;
        if (request.SyncReviewToken is not null) return ResolveReviewSource(root, peer, request);
        if (root.NeedsReview || (root.ConfigurationRevision > 0 && request.SyncConfigurationRevision != root.ConfigurationRevision))
            return null;
        return TryResolveRelative(root, request.SyncRelativePath, out var path) && File.Exists(path) ? path : null;
    }

    // A group can introduce a second peer before the first side's file exists. Preserve that
    // side's chosen empty/non-empty folder rather than auto-selecting either peer.
    private SyncedRootAttachAckBody AcceptRoot(PairedPeer peer, SyncedRootAttachBody attach)
    {
        lock (_stateGate)
        {
            if (_disposed)
                return new SyncedRootAttachAckBody { RootId = attach.RootId, Ok = false, Reason = "stopping" };
            var local = _localIdentity();
            // A placeholder fallback could write synchronized relative paths outside the selected group.
            if (string.IsNullOrWhiteSpace(attach.RootId) ||
                !attach.PeerDeviceIds.Contains(local.DeviceId, StringComparer.Ordinal) ||
                !attach.PeerDeviceIds.Contains(peer.DeviceId, StringComparer.Ordinal))
                return new SyncedRootAttachAckBody { RootId = attach.RootId, Ok = false, Reason = "not-a-member" };
            if (!Guid.TryParseExact(attach.RootId, "N", out _) ||
                (attach.SingleFileName is not null &&
                    (!TryNormalize(attach.SingleFileName, out var selectedChild) || selectedChild.Contains('/'))))
                return new SyncedRootAttachAckBody { RootId = attach.RootId, Ok = false, Reason = "invalid-root-or-file-name" };

            // A crafted signed envelope must not map an arbitrary existing relation into our tree.
            var mapped = attach.DestinationFolders.Count > 0;
            var existingRoot = _store.GetRoot(attach.RootId);
            // && binds tighter than ||. The check fails when an unknown group comes from an
            // untrusted peer, when the map lacks this device, or when its keys differ from the
            // member set.
            if (mapped && (existingRoot is null && !peer.TrustedForFileServe ||
                !attach.DestinationFolders.ContainsKey(local.DeviceId) ||
                !attach.PeerDeviceIds.ToHashSet().SetEquals(attach.DestinationFolders.Keys)))
                return new SyncedRootAttachAckBody { RootId = attach.RootId, Ok = false, Reason = "destination-not-authorized" };
            // Reviewed roots are only reconfigured through SyncedRootConfigure, so a legacy attach
            // never downgrades them.
            if (existingRoot?.ConfigurationRevision > 0)
                return new SyncedRootAttachAckBody { RootId = attach.RootId, Ok = false, Reason = "Update CyriNix for reviewed sync." };

            if (existingRoot?.IsPaused == true)
                return new SyncedRootAttachAckBody { RootId = attach.RootId, Ok = false, Reason = "Sync is paused on this device." };
            // A repeated attach must match the stored group exactly in members, destinations and
            // selected file.
            if (existingRoot is not null && (!existingRoot.PeerDeviceIds.Contains(peer.DeviceId, StringComparer.Ordinal) ||
                !SameDestinations(existingRoot.DestinationFolders, attach.DestinationFolders) ||
                !existingRoot.PeerDeviceIds.ToHashSet().SetEquals(attach.PeerDeviceIds) ||
                existingRoot.SingleFileName != attach.SingleFileName))
                return new SyncedRootAttachAckBody { RootId = attach.RootId, Ok = false, Reason = "root-configuration-mismatch" };
            if (existingRoot is null)
            {
                if (mapped && attach.OwnerDeviceId != peer.DeviceId)
                    return new SyncedRootAttachAckBody { RootId = attach.RootId, Ok = false, Reason = "awaiting-originating-device" };
                if (!mapped && !string.IsNullOrWhiteSpace(attach.SameFolderPath))
                {
                    // Reusing the sender's absolute path needs a peer trusted for file serving.
                    if (!peer.TrustedForFileServe || !Path.IsPathFullyQualified(attach.SameFolderPath))
                        return new SyncedRootAttachAckBody { RootId = attach.RootId, Ok = false, Reason = "same-folder-not-authorized" };
                }
                // The sanitized name only names the fallback folder inside the incoming root
                // directory.
                var safeName = SafeFileNames.Sanitize(string.IsNullOrWhiteSpace(attach.DisplayName) ? "Synced item" : attach.DisplayName);
                string destination;
                try { destination = ResolveIncomingRoot(peer, attach, safeName); }
                catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException)
                { return new SyncedRootAttachAckBody { RootId = attach.RootId, Ok = false, Reason = ex.Message }; }
                existingRoot = new SyncedRoot
                {
                    RootId = attach.RootId,
                    DisplayName = attach.DisplayName,
                    LocalPath = destination,
                    SingleFileName = attach.SingleFileName,
                    PeerDeviceIds = attach.PeerDeviceIds,
                    // Record only the receiver's own legacy same-folder choice. A remote sender can
                    // never make this device write into its native home/Live Sync folder.
                    UseSameFolderOnPeers = !mapped && !string.IsNullOrWhiteSpace(attach.SameFolderPath),
                    DestinationFolders = attach.DestinationFolders,
                    OwnerDeviceId = attach.OwnerDeviceId,
                };
                try
                {
                    RejectOverlap(existingRoot);
                    Directory.CreateDirectory(destination);
                }
                catch (Exception ex) when (ex is InvalidOperationException or IOException or UnauthorizedAccessException)
                { return new SyncedRootAttachAckBody { RootId = attach.RootId, Ok = false, Reason = ex.Message }; }
                _store.UpsertRoot(existingRoot);
                EnsureWatcher(existingRoot);
                RootsChanged?.Invoke();
            }
            // An existing matching root just reports its stored folder.
            return new SyncedRootAttachAckBody
            {
                RootId = attach.RootId,
                Ok = true,
                MappingVersion = 1,
                ResolvedFolder = existingRoot.LocalPath,
            };
        }
    }

    /// <summary>
    /// Reacts to a peer's change notice for one path. Under the lock it drops notices for inactive
    /// roots, other revisions, non-members and bad paths, along with duplicates of an in-flight
    /// pull, notices whose version this device already dominates, and content it already holds.
    /// Deletions apply here directly, and new content is pulled asynchronously with CommitIncoming
    /// as the transfer callback.
    /// </summary>
    private async Task ApplyRemoteChangeAsync(PairedPeer peer, SyncedRootChangeBody change, CancellationToken ct)
    {
        SyncedRoot root;
        string target;
        lock (_stateGate)
        {
            if (_disposed) return;
            // Capture the exact group; future pairings must not change its conflict identity.
            root = _store.GetRoot(change.RootId)!;
            // Paused and reviewing devices deliberately reject them without adopting the sender's
            // configuration. Conversely, an old root cannot receive a newly reviewed revision.
            if (root is null || !IsActive(root) || root.ConfigurationRevision != change.ConfigurationRevision ||
                !root.PeerDeviceIds.Contains(peer.DeviceId, StringComparer.Ordinal) ||
                (root.DestinationFolders.Count > 0 && change.Version.Count == 0) ||
                !TryResolveRelative(root, change.RelativePath, out target))
                return;
            // A second notice for a path whose pull is still running is dropped. Reconcile passes
            // republish every file, so a later notice arrives anyway.
            if (_pending.TryGetValue((root!.RootId, change.RelativePath), out var transferHandle))
            {
                var transfer = _transfers.GetTransfer(transferHandle);
                if (transfer is not null && !transfer.IsTerminal) return;
            }
            // A local browser saves directly into this ordinary file. Detect that edit before
            // false-dominant remote bookkeeping can overwrite it. A prior change made locally may
            // already be newer and must not be replaced by an older retained notification.
            ObserveFile(root, change.RelativePath, target);
            var current = CurrentVersion(root.RootId, change.RelativePath);
            var known = _store.GetFile(root.RootId, change.RelativePath);
            // Same bytes on disk and same hash: only the version vectors are merged, and nothing
            // is transferred.
            if (known is not null && FileMatches(target, known) &&
                string.Equals(known.Sha256Hex, change.Sha256Hex, StringComparison.OrdinalIgnoreCase))
            {
                SaveVersion(known, SyncVersion.Merge(current, change.Version));
                SetStatus(root, peer, "Synced", target);
                return;
            }
            // A local version that dominates the incoming one means the notice is stale.
            if (current.Count > 0 && change.Version.Count > 0 && SyncVersion.Dominates(current, change.Version)) return;
            try
            {
                if (change.Deleted)
                {
                    // A deletion that does not dominate a local edit keeps the file. Its version
                    // becomes the merge of both vectors, and the peer is marked Conflict.
                    if (current.Count > 0 && !SyncVersion.Dominates(change.Version, current) && File.Exists(target))
                    {
                        SaveVersion(_store.GetFile(root.RootId, change.RelativePath)!,
                            SyncVersion.Merge(current, change.Version));
                        SetStatus(root, peer, "Conflict", "Kept a local edit that conflicts with a deletion on another device.");
                    }
                    else
                    {
                        // A dominating deletion moves the local file into a private trash folder
                        // and records the sender's tombstone version.
                        if (File.Exists(target)) PreserveFile(root, target, TrashDirectory, change.RelativePath);
                        _store.Tombstone(new SyncedRootTombstone
                        {
                            RootId = root.RootId,
                            RelativePath = change.RelativePath,
                            OperationId = change.OperationId,
                            DeletedUtcMs = change.ModifiedUtcMs,
                            Version = change.Version,
                        });
                    }
                }
                else if (!string.IsNullOrWhiteSpace(change.Sha256Hex))
                {
                    // Each pull gets its own private staging folder, created under the lock.
                    var staging = ReviewStagingFolder(root);
                    var handle = _transfers.PullSyncedFileAsync(
                        peer.DeviceId, root.RootId, change.RelativePath, staging,
                        committed => CommitIncoming(root, peer, change, committed, target),
                        ct, root.ConfigurationRevision);
                    // Recorded after the pull starts, so later notices for this path wait for it
                    // to finish.
                    _pending[(root.RootId, change.RelativePath)] = handle;
                }
            }
            catch (Exception ex)
            {
                SetStatus(root, peer, "Needs attention", ex.Message);
                _logger.LogDebug(ex, "Unable to pull changed synced file {Path} from {Peer}.", change.RelativePath, peer.DisplayName);
            }
        }
        // Transfer callback performs verification and atomic replacement.
        return;
    }

    /// <summary>
    /// Transfer callback for an incoming file. Under the lock it checks that the root is still
    /// active, that the staged bytes match the notice, and that the path still resolves. A
    /// concurrent local version keeps the local file and moves the incoming bytes into a conflicts
    /// folder. Otherwise the bytes replace the target and the notice's record is stored.
    /// </summary>
    private string CommitIncoming(
        SyncedRoot root, PairedPeer peer, SyncedRootChangeBody change, string staged, string target)
    {
        lock (_stateGate)
        {
            // Throwing after disposal stops the transfer before the disposed store is touched.
            ObjectDisposedException.ThrowIf(_disposed, this);
            try
            {
                if (!IsActive(root)) throw new IOException("Sync is paused on this device; files are kept.");
                if (new FileInfo(staged).Length != change.SizeBytes ||
                    !string.Equals(HashFile(staged), change.Sha256Hex, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("The source changed during transfer; waiting for its next update.");
                // The target is resolved again, because links or the root may have changed since
                // the notice arrived.
                if (!TryResolveRelative(root, change.RelativePath, out target))
                    throw new IOException("The destination path changed or is a symbolic link.");
                ObserveFile(root, change.RelativePath, target);
                var current = CurrentVersion(root.RootId, change.RelativePath);
                if (current.Count > 0 && change.Version.Count > 0 && SyncVersion.Dominates(current, change.Version))
                    throw new IOException("A newer local version superseded this transfer.");
                // Neither dominance holds, so the edits are concurrent. The incoming copy goes
                // into the conflicts folder and the merged vector is saved, on the file record or,
                // when the local file is gone, on a new tombstone.
                if (current.Count > 0 && !SyncVersion.Dominates(change.Version, current))
                {
                    var archived = PreserveFile(root, staged, ConflictDirectory, change.RelativePath);
                    var merged = SyncVersion.Merge(current, change.Version);
                    var knownFile = _store.GetFile(root.RootId, change.RelativePath);
                    if (knownFile is not null) SaveVersion(knownFile, merged);
                    else _store.Tombstone(new SyncedRootTombstone
                    {
                        RootId = root.RootId,
                        RelativePath = change.RelativePath,
                        OperationId = Guid.NewGuid().ToString("N"),
                        DeletedUtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                        Version = merged,
                    });
                    SetStatus(root, peer, "Conflict", "Both edits are preserved. Review .cyrinix-conflicts, then save the version you want in the synced file.");
                    return archived;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                // An existing target is replaced, and the old copy is moved into a fresh private
                // trash folder.
                InstallStaged(staged, target, () => ArchivePath(root, TrashDirectory, change.RelativePath));
                _store.UpsertFile(new SyncedRootFile
                {
                    RootId = root.RootId,
                    RelativePath = change.RelativePath,
                    Sha256Hex = change.Sha256Hex,
                    SizeBytes = change.SizeBytes,
                    ModifiedUtcMs = change.ModifiedUtcMs,
                    OperationId = change.OperationId,
                    Version = change.Version,
                });
                SetStatus(root, peer, "Synced", target);
                return target;
            }
            catch (Exception ex)
            {
                // Keep the peer's per-watch status current even if the callback itself fails.
                SetStatus(root, peer, "Needs attention", ex.Message);
                // Rethrown so the transfer service sees the failure, with the status already
                // updated.
                throw;
            }
            finally
            {
                _pending.TryRemove((root.RootId, change.RelativePath), out _);
                // After a successful install the staged file has moved, so only leftover or
                // conflicted input is deleted here.
                if (File.Exists(staged)) File.Delete(staged);
            }
        }
    }

    /// <summary>
    /// Starts at most one watcher per active root whose folder exists. A single-file root watches
    /// only its folder's top level, and events outside the selected file or inside internal folders
    /// are ignored by ShouldObserve before any debounce.
    /// </summary>
    private void EnsureWatcher(SyncedRoot root)
    {
        lock (_stateGate)
        {
            if (_disposed || !IsActive(root) || _watchers.ContainsKey(root.RootId) ||
                !Directory.Exists(root.LocalPath))
                return;
            var watcher = new FileSystemWatcher(root.LocalPath)
        {
            IncludeSubdirectories = string.IsNullOrWhiteSpace(root.SingleFileName),
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite,
            EnableRaisingEvents = true,
        };
        FileSystemEventHandler changed = (_, e) =>
        {
            if (ShouldObserve(root, e.FullPath)) Debounce(root.RootId);
        };
        RenamedEventHandler renamed = (_, e) =>
        {
            // A rename into or out of the synced set both count. For example, saving via "a.tmp"
            // renamed to "a.txt" triggers a scan.
            if (ShouldObserve(root, e.FullPath) || ShouldObserve(root, e.OldFullPath)) Debounce(root.RootId);
        };
        watcher.Changed += changed;
        watcher.Created += changed;
        watcher.Deleted += changed;
        watcher.Renamed += renamed;
            // If another watcher won the race for this root, the new one is disposed.
            if (!_watchers.TryAdd(root.RootId, watcher)) watcher.Dispose();
        }
    }

    /// <summary>
    /// Collapses a burst of file events into one scan, about a second after the last event. Each
    /// event cancels the previous waiting task, so five events within a second lead to a single
    /// ScanAndPublishAsync with publishUnchanged false.
    /// </summary>
    private void Debounce(string rootId)
    {
        if (_disposed) return;
        var next = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        var token = next.Token;
        if (_debounces.TryGetValue(rootId, out var old))
            try { old.Cancel(); } catch (ObjectDisposedException) { }
        _debounces[rootId] = next;
        _ = Task.Run(async () =>
        {
            try
            {
                // Editors and browsers often write through temporary/rename sequences. Debounce
                // their internal churn, then publish the final file as one convergent operation.
                await Task.Delay(TimeSpan.FromSeconds(1), token).ConfigureAwait(false);
                // The root is read fresh, so a scan after pausing or reconfiguring sees the
                // current configuration.
                var root = _store.GetRoot(rootId);
                if (root is not null) await ScanAndPublishAsync(root, publishUnchanged: false, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Another change supersedes this notification.
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Synced-root scan failed.");
            }
            finally { next.Dispose(); }
        });
    }

    /// <summary>Periodically heals dropped watcher notifications. Calls coalesce in-process.</summary>
    public async Task ReconcileAsync(CancellationToken ct)
    {
        // A zero timeout makes overlapping ticks return at once instead of queuing behind the
        // running pass.
        if (!await _reconcileGate.WaitAsync(0, ct).ConfigureAwait(false)) return;
        try
        {
            foreach (var root in Roots().Where(r => !r.IsPaused))
            {
                try
                {
                    EnsureWatcher(root);
                    await AnnounceRootAsync(root, ct).ConfigureAwait(false);
                    await ScanAndPublishAsync(root, publishUnchanged: true, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
                catch (Exception ex)
                {
                    foreach (var peerId in root.PeerDeviceIds)
                    {
                        var peer = _peers.Get(peerId);
                        if (peer is not null) SetStatus(root, peer, "Needs attention", ex.Message);
                    }
                    _logger.LogDebug(ex, "Could not reconcile synced root {Root}.", root.DisplayName);
                }
            }
        }
        catch (Exception ex) { _logger.LogDebug(ex, "Synced-root reconciliation failed."); }
        finally { _reconcileGate.Release(); }
    }

    /// <summary>
    /// Sends this device's configuration to every other member, plus previous members when this
    /// device is the owner, and records each reply as a status. It stops as soon as the stored root
    /// is paused, removed or moved to another revision, so an old configuration is never announced
    /// after a newer one.
    /// </summary>
    private async Task AnnounceRootAsync(
        SyncedRoot root, CancellationToken ct, IProgress<string>? progress = null)
    {
        var local = _localIdentity();
        // A configuration can remove a device, so its creator also tells that removed device.
        var recipients = root.PeerDeviceIds.Union(root.OwnerDeviceId == local.DeviceId
            ? root.PreviousPeerDeviceIds
            : Array.Empty<string>());
        foreach (var peerId in recipients.Where(id => id != local.DeviceId))
        {
            if (_disposed) return;
            // Stop once the configuration being announced is no longer current.
            var latest = _store.GetRoot(root.RootId);
            if (latest is null || latest.IsPaused || latest.ConfigurationRevision != root.ConfigurationRevision)
                return;
            var peer = _peers.Get(peerId);
            if (peer is null) continue;
            progress?.Report("Checking sync support on " + peer.DisplayName + "…");
            // No known address yet: marked Waiting and retried on the next reconcile.
            if (peer.LastKnownHost is null)
            { SetStatus(root, peer, "Waiting", "No peer address yet; will retry automatically."); continue; }
            var mapped = root.DestinationFolders.Count > 0;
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
                SameFolderPath = root.ConfigurationRevision > 0 ? null :
                    mapped ? root.DestinationFolders[peerId] : root.UseSameFolderOnPeers ? root.LocalPath : null,
            };
            try
            {
                var response = await _client.SendAsync(
                    peer.LastKnownHost,
                    peer.LastKnownDataPort,
                    SignedFor(peer, root.ConfigurationRevision > 0
                        ? EnvelopeKind.SyncedRootConfigure : EnvelopeKind.SyncedRootAttach, body),
                    expectResponse: true,
                    TimeSpan.FromSeconds(15),
                    ct).ConfigureAwait(false);
                // Only a signed ack from that exact peer counts. Anything else is treated as no
                // reply.
                var ack = response?.Kind == EnvelopeKind.SyncedRootAttachAck &&
                    response.SenderDeviceId == peerId && EnvelopeCodec.VerifyMac(response, peer.SharedSecret)
                    ? Deserialize<SyncedRootAttachAckBody>(response.Body) : null;
                if (ack is null || ack.RootId != root.RootId)
                {
                    SetStatus(root, peer, "Waiting", "No verified sync setup reply. Update and restart CyriNix on this device, check that it is online, then refresh comparison.");
                    continue;
                }
                // Revisioned mapped roots need acks that advertise mapping version 2, and legacy
                // mapped roots need version 1. HandleEnvelopeAsync always advertises 2.
                if (mapped && ack.MappingVersion < (root.ConfigurationRevision > 0 ? 2 : 1))
                { SetStatus(root, peer, "Needs update", "Update CyriNix on this peer to support reviewed sync."); continue; }
                if (!ack.Ok)
                    { SetStatus(root, peer, "Needs attention", ack.Reason ?? "Sync setup was rejected."); continue; }
                if (!_peers.RefreshExistingRoute(peer.DeviceId, peer.SharedSecret, lastSeenUtc: DateTimeOffset.UtcNow))
                    continue;
                // A plain "Connected" does not overwrite an existing Conflict or Synced status.
                SetStatus(root, peer, root.NeedsReview ? "Needs review" : "Connected",
                    ack.ResolvedFolder ?? body.SameFolderPath ?? "CyriNix sync folder");
            }
            catch (Exception ex)
            {
                SetStatus(root, peer, "Waiting", "Peer unavailable; will retry automatically.");
                _logger.LogDebug(ex, "Could not announce synced root {Root} to {Peer}.", root.DisplayName, peer.DisplayName);
            }
        }
    }

    // Mapped setup uses only this device's selected folder. Optional reuse of a native Live Sync
    // folder is an explicit receiver-side compatibility choice, never a remote sender's request.
    private string ResolveIncomingRoot(PairedPeer peer, SyncedRootAttachBody attach, string safeName)
    {
        if (attach.DestinationFolders.TryGetValue(_localIdentity().DeviceId, out var destination))
            return Path.GetFullPath(SyncPathPolicy.ResolveDestination(
                destination, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), OperatingSystem.IsWindows()));
        if (peer.TrustedForFileServe && !string.IsNullOrWhiteSpace(attach.SameFolderPath) &&
            Path.IsPathFullyQualified(attach.SameFolderPath))
        {
            var path = Path.GetFullPath(attach.SameFolderPath);
            Directory.CreateDirectory(path);
            return path;
        }
        return Path.Combine(
            _incomingRootDirectory,
            safeName + "-" + attach.RootId[..Math.Min(8, attach.RootId.Length)]);
    }

    /// <summary>
    /// Records local edits and deletions under the lock, then sends the resulting notices outside
    /// it. With publishUnchanged false, only files whose operation id changed in this scan or that
    /// ObserveFile flagged are sent. Every stored tombstone is resent on each scan either way.
    /// </summary>
    private async Task ScanAndPublishAsync(SyncedRoot root, bool publishUnchanged, CancellationToken ct)
    {
        var changes = new List<SyncedRootChangeBody>();
        lock (_stateGate)
        {
            if (_disposed || !IsActive(root) || !Directory.Exists(root.LocalPath)) return;
            var files = EnumerateFiles(root).ToArray();
            var known = _store.Files(root.RootId).ToDictionary(f => f.RelativePath, PathComparer);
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
                var current = _store.GetFile(root.RootId, relative);
                // Removing the flag here means a change is only counted once, even if a later scan
                // sees the file unchanged.
                var observed = _observedChanges.Remove((root.RootId, relative));
                if (current is null || (!publishUnchanged && !observed &&
                    before?.OperationId == current.OperationId))
                    continue;
                changes.Add(ToChange(current, root.ConfigurationRevision));
            }
            // A recorded file missing from disk is passed to ObserveFile, which tombstones it. The
            // loop below then publishes that tombstone in the same scan.
            foreach (var deleted in known.Values.Where(f => !seen.Contains(f.RelativePath)))
            {
                if (TryResolveRelative(root, deleted.RelativePath, out var deletedTarget))
                    ObserveFile(root, deleted.RelativePath, deletedTarget);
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
                    Version = tombstone.Version,
                });
        }
        // Sending happens outside the lock, so slow peers do not block watchers or incoming
        // commits.
        foreach (var change in changes)
            await BroadcastChangeAsync(root, change, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends one notice to each other member with a known address, without waiting for replies.
    /// Mapped groups skip peers with no status or with status Waiting, Needs attention or Needs
    /// update. The loop stops if the root becomes inactive between sends.
    /// </summary>
    private async Task BroadcastChangeAsync(SyncedRoot root, SyncedRootChangeBody change, CancellationToken ct)
    {
        var local = _localIdentity();
        foreach (var peerId in root.PeerDeviceIds.Where(id => id != local.DeviceId))
        {
            if (_disposed || !IsActive(root)) return;
            var peer = _peers.Get(peerId);
            if (peer?.LastKnownHost is null) continue;
            if (root.DestinationFolders.Count > 0)
            {
                if (!_statuses.TryGetValue((root.RootId, peerId), out var status)) continue;
                if (status.State is "Waiting" or "Needs attention" or "Needs update") continue;
            }
            try
            {
                await _client.SendAsync(
                    peer.LastKnownHost,
                    peer.LastKnownDataPort,
                    SignedFor(peer, root.ConfigurationRevision > 0 ? EnvelopeKind.SyncedRootChangeV2
                        : EnvelopeKind.SyncedRootChange, change),
                    expectResponse: false,
                    TimeSpan.FromSeconds(15),
                    ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Could not publish synced change {Path} to {Peer}.", change.RelativePath, peer.DisplayName);
            }
        }
    }

    /// <summary>
    /// Wraps a body in an envelope with a fresh nonce and timestamp and signs it with that peer's
    /// shared secret. Serializing as object uses the body's runtime type, so every property of a
    /// private record is written.
    /// </summary>
    private CyriNixEnvelope SignedFor<T>(PairedPeer peer, EnvelopeKind kind, T body)
    {
        var identity = _localIdentity();
        var envelope = new CyriNixEnvelope
        {
            Kind = kind,
            TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Nonce = Guid.NewGuid().ToString("N"),
            SenderDeviceId = identity.DeviceId,
            SenderDisplayName = identity.DisplayName,
            Body = JsonSerializer.Serialize<object?>(body),
        };
        EnvelopeCodec.Sign(envelope, peer.SharedSecret);
        return envelope;
    }

    /// <summary>
    /// Maps a relative path to an absolute target inside the root, or returns false. Internal
    /// paths, paths other than the selected file of a single-file root, paths that escape the root
    /// after full-path resolution, and paths with an existing link component are all refused. For
    /// example, root "/s" and "docs/a.txt" give "/s/docs/a.txt".
    /// </summary>
    private static bool TryResolveRelative(SyncedRoot root, string relative, out string path)
    {
        path = string.Empty;
        if (!TryNormalize(relative, out var normalized) || IsInternal(normalized)) return false;
        if (!string.IsNullOrWhiteSpace(root.SingleFileName) && !string.Equals(normalized, root.SingleFileName, PathComparison))
            return false;
        var full = Path.GetFullPath(Path.Combine(root.LocalPath, normalized.Replace('/', Path.DirectorySeparatorChar)));
        var folder = Path.GetFullPath(root.LocalPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        // Unlike IsUnlinkedChild, the root folder itself is also accepted here.
        if (!full.StartsWith(folder + Path.DirectorySeparatorChar, PathComparison) &&
            !string.Equals(full, folder, PathComparison)) return false;
        // Protect receiving devices too: an already linked destination component must not redirect a write.
        for (string? cur = full; cur is not null && !string.Equals(cur, folder, PathComparison);
            cur = Path.GetDirectoryName(cur))
        {
            if (File.Exists(cur) || Directory.Exists(cur))
            {
                var attr = File.GetAttributes(cur);
                if ((attr & FileAttributes.ReparsePoint) != 0) return false;
            }
        }
        path = full;
        return true;
    }

    /// <summary>
    /// Lists candidate files. A single-file root yields only its selected file, if present. A tree
    /// skips reparse points, and with IgnoreInaccessible false an unreadable folder makes the lazy
    /// enumeration throw when iterated.
    /// </summary>
    private static IEnumerable<string> EnumerateFiles(SyncedRoot root)
    {
        if (!string.IsNullOrWhiteSpace(root.SingleFileName))
        {
            var only = Path.Combine(root.LocalPath, root.SingleFileName);
            return File.Exists(only) ? [only] : [];
        }
        return Directory.EnumerateFiles(root.LocalPath, "*", new EnumerationOptions
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = false,
            AttributesToSkip = FileAttributes.ReparsePoint,
        });
    }

    /// <summary>
    /// Filters watcher events down to paths that normalize, are not internal and, for a single-file
    /// root, name that file.
    /// </summary>
    private static bool ShouldObserve(SyncedRoot root, string path)
    {
        if (!TryNormalize(Path.GetRelativePath(root.LocalPath, path), out var relative)) return false;
        return !IsInternal(relative) && (string.IsNullOrWhiteSpace(root.SingleFileName) ||
            string.Equals(relative, root.SingleFileName, PathComparison));
    }

    /// <summary>
    /// Matches the private folders as any path segment, so "x/.cyrinix-trash/y" is internal.
    /// Partial downloads ending in ".pbpart", in any letter case, are internal too.
    /// </summary>
    private static bool IsInternal(string relative) =>
        relative.Split('/').Any(part => string.Equals(part, ConflictDirectory, PathComparison) ||
            string.Equals(part, TrashDirectory, PathComparison) ||
            string.Equals(part, StagingDirectory, PathComparison)) ||
        relative.EndsWith(".pbpart", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The size is compared first so most changed files skip hashing. Any exception, such as a
    /// locked or vanished file, counts as a mismatch.
    /// </summary>
    private static bool FileMatches(string path, SyncedRootFile known)
    {
        try
        {
            var file = new FileInfo(path);
            return file.Length == known.SizeBytes &&
                string.Equals(HashFile(path), known.Sha256Hex, StringComparison.OrdinalIgnoreCase);
        }
        catch { return false; }
    }

    private static string HashFile(string path)
    {
        // Sharing read, write and delete lets hashing run while an editor still holds the file
        // open.
        using var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        // Produces uppercase hex. Comparisons with hashes from other devices in this class are
        // case-insensitive.
        return Convert.ToHexString(SHA256.HashData(stream));
    }

    private static long ToUnixTimeMs(DateTime utc)
        => new DateTimeOffset(DateTime.SpecifyKind(utc, DateTimeKind.Utc)).ToUnixTimeMilliseconds();

    private static string NormalizeRelative(string value)
        => SyncPathPolicy.NormalizeRelative(value);

    /// <summary>
    /// Turns the ArgumentException thrown by SyncPathPolicy.NormalizeRelative into false with an
    /// empty result.
    /// </summary>
    private static bool TryNormalize(string value, out string normalized)
    {
        try { normalized = NormalizeRelative(value); return true; }
        catch (ArgumentException) { normalized = string.Empty; return false; }
    }

    /// <summary>
    /// Core local change detection, called only under _stateGate. A present file whose size and
    /// hash differ from its record gets a new operation id and SyncVersion.Next for the local
    /// device, and is flagged for the next scan. A missing file with a record gets a tombstone with
    /// the next version. A missing file with no record changes nothing.
    /// </summary>
    private void ObserveFile(SyncedRoot root, string relative, string target)
    {
        var current = _store.GetFile(root.RootId, relative);
        if (File.Exists(target))
        {
            if (current is not null && FileMatches(target, current))
                return;
            SaveFile(root, relative, target, Guid.NewGuid().ToString("N"),
                SyncVersion.Next(CurrentVersion(root.RootId, relative), _localIdentity().DeviceId));
            _observedChanges.Add((root.RootId, relative));
            return;
        }
        if (current is not null)
            _store.Tombstone(new SyncedRootTombstone
            {
                RootId = root.RootId,
                RelativePath = relative,
                OperationId = Guid.NewGuid().ToString("N"),
                DeletedUtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                Version = SyncVersion.Next(current.Version, _localIdentity().DeviceId),
            });
    }

    /// <summary>
    /// The live file record is looked up first, then a tombstone with the same path, matched by
    /// ordinal string equality. With neither, an empty vector is returned, which several callers
    /// treat as "no local history".
    /// </summary>
    private IReadOnlyDictionary<string, long> CurrentVersion(string rootId, string relative)
        => _store.GetFile(rootId, relative)?.Version
            ?? _store.Tombstones(rootId).FirstOrDefault(t => t.RelativePath == relative)?.Version
            ?? new Dictionary<string, long>();

    /// <summary>
    /// Hashes and measures the file now, so the stored record describes the bytes actually on disk.
    /// </summary>
    private void SaveFile(SyncedRoot root, string relative, string target, string operation, IReadOnlyDictionary<string, long> version)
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
            Version = version,
        });
    }

    /// <summary>
    /// Only the version changes. The operation id is kept, so ScanAndPublishAsync does not treat a
    /// version merge as a new local edit.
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
            Version = version,
        });

    /// <summary>
    /// The revision defaults to 0 for legacy groups. ScanAndPublishAsync passes the root's current
    /// revision.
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
        Version = file.Version,
    };

    /// <summary>
    /// Moves staged bytes onto the target. An existing target is swapped out with File.Replace into
    /// a fresh trash path, created only in that case. A new target is a plain move. Both calls go
    /// through TransientFileLock.Retry, whose conclude checks describe the untouched starting
    /// state.
    /// </summary>
    private static void InstallStaged(string staged, string target, Func<string> archivePath)
    {
        if (File.Exists(target))
        {
            // Replace is atomic on supported platforms; a brief lock is not an attack by itself.
            var archive = archivePath();
            SwarmCore.Abstractions.Storage.TransientFileLock.Retry(
                () => File.Replace(staged, target, archive),
                restoreBackupOnException: false,
                conclude: () => File.Exists(staged) && File.Exists(target) && !File.Exists(archive));
        }
        else
        {
            SwarmCore.Abstractions.Storage.TransientFileLock.Retry(
                () => File.Move(staged, target),
                restoreBackupOnException: false,
                conclude: () => File.Exists(staged) && !File.Exists(target));
        }
    }

    /// <summary>
    /// Builds "&lt;root&gt;/&lt;category&gt;/&lt;new GUID&gt;/&lt;relative path&gt;" and creates
    /// its parent folders. Each call uses a new private folder, so archived copies never overwrite
    /// each other.
    /// </summary>
    private static string ArchivePath(SyncedRoot root, string category, string relative)
    {
        var archive = Path.Combine(CreatePrivateArchiveFolder(root, category),
            relative.Replace('/', Path.DirectorySeparatorChar));
        Directory.CreateDirectory(Path.GetDirectoryName(archive)!);
        return archive;
    }

    /// <summary>
    /// Moves a file into a new archive path and returns that path, retrying through
    /// TransientFileLock if the file is briefly locked.
    /// </summary>
    private static string PreserveFile(SyncedRoot root, string target, string category, string relative)
    {
        var archive = ArchivePath(root, category, relative);
        SwarmCore.Abstractions.Storage.TransientFileLock.Retry(
            () => File.Move(target, archive),
            restoreBackupOnException: false,
            conclude: () => File.Exists(target) && !File.Exists(archive));
        return archive;
    }

    /// <summary>
    /// Values are compared ordinally and keys through b's own comparer. {A:"~/x"} and {A:"~/X"}
    /// therefore differ.
    /// </summary>
    private static bool SameDestinations(IReadOnlyDictionary<string, string> a, IReadOnlyDictionary<string, string> b) =>
        a.Count == b.Count && a.All(p => b.TryGetValue(p.Key, out var other) && other == p.Value);

    /// <summary>
    /// Refuses a root whose location equals, contains or lies inside another root. Folder "/d/A"
    /// blocks "/d/A/B" and a single file "/d/A/x.txt", and a single file "/d/A/x.txt" also blocks a
    /// new folder root "/d". Two single files in one folder with different names are allowed.
    /// </summary>
    private void RejectOverlap(SyncedRoot candidate)
    {
        var basePath = Path.Combine(candidate.LocalPath, candidate.SingleFileName ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar);
        foreach (var existing in Roots().Where(r => r.RootId != candidate.RootId))
        {
            var existingPath = Path.Combine(existing.LocalPath, existing.SingleFileName ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar);
            if (string.Equals(basePath, existingPath, PathComparison) ||
                (existing.SingleFileName is null && basePath.StartsWith(existingPath + Path.DirectorySeparatorChar, PathComparison)) ||
                (candidate.SingleFileName is null && existingPath.StartsWith(basePath + Path.DirectorySeparatorChar, PathComparison)))
                throw new InvalidOperationException("That destination overlaps an existing synced item. Use the existing sync configuration.");
        }
    }

    /// <summary>
    /// Records and persists one peer's status, then raises RootsChanged. A paused root always
    /// reports Paused. "Connected" never overwrites Conflict or Synced, so a routine announcement
    /// cannot hide them.
    /// </summary>
    private void SetStatus(SyncedRoot root, PairedPeer peer, string state, string? detail)
    {
        lock (_stateGate)
        {
            if (_disposed) return;
            if (_store.GetRoot(root.RootId)?.IsPaused == true)
                (state, detail) = ("Paused", "Paused on this device; files are kept.");
            // Refreshing a healthy peer as "Connected" would hide a conflict or a completed sync.
            // A later successful publish or receive observes a change and can report it.
            if (state == "Connected" &&
                _statuses.TryGetValue((root.RootId, peer.DeviceId), out var old) &&
                old.State is "Conflict" or "Synced")
                return;
            var status = new SyncedRootPeerStatus(root.RootId, peer.DeviceId, state, detail);
            _statuses[(root.RootId, peer.DeviceId)] = status;
            _store.SaveStatus(status);
            RootsChanged?.Invoke();
        }
    }

    /// <summary>
    /// Windows paths compare without regard to case, and paths on other platforms are
    /// case-sensitive. PathComparison below follows the same rule.
    /// </summary>
    private static StringComparer PathComparer =>
        OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

    private static StringComparison PathComparison =>
        OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

    /// <summary>
    /// Malformed JSON yields default, and callers treat it as a missing or malformed body.
    /// </summary>
    private static T? Deserialize<T>(string json)
    {
        try { return JsonSerializer.Deserialize<T>(json); }
        catch (JsonException) { return default; }
    }

    /// <summary>
    /// Runs under _stateGate, so no locked section can still be using the store once it is
    /// disposed. Cancelling _lifetime also cancels debounce scans and review pulls, since their
    /// token sources are linked to it.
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
            return ValueTask.CompletedTask;
        }
    }
}
