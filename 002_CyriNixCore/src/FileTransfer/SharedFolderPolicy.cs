/*
 * Decides what a paired peer may fetch or list by comparing requested paths against the current
 * shared folders. ResolveRequestedPath turns a request into a native path, and ResolveRealPath
 * canonicalises it by following links through every ancestor. IsContained then applies a
 * separator-bounded prefix test. EvaluateFileRequest and EvaluateDirRequest combine that scope
 * test with the peer's trust flag into a decision record carrying the canonical path. The
 * shared-folder list is re-read on every call, and nothing is cached between requests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SwarmPath = SwarmCore.Abstractions.FileSync.SwarmPath;

namespace CyriNix.Core.FileTransfer;

/// <summary>
/// Turns the Shared folders (native absolute paths) into the roots a peer may address.
/// <see cref="SwarmPath"/> names each folder for the wire; this class turns a request back
/// into a native path to open, turns a native path into its wire name, decides whether a
/// given path is inside a shared folder at all, and decides how file and directory requests
/// from a peer are handled.
/// </summary>
public sealed class SharedFolderPolicy
{
    /// <summary>
    /// Invoked on each call rather than captured once, so edits to the shared folders apply to the
    /// next request. IsInScope and EvaluateDirRequest skip blank entries.
    /// </summary>
    private readonly Func<IReadOnlyList<string>> _sharedRoots;

    public SharedFolderPolicy(Func<IReadOnlyList<string>> sharedRoots)
        => _sharedRoots = sharedRoots;

    /// <summary>The shared folders, named for the wire (see <see cref="SwarmPath.NameRoots"/>).</summary>
    public IReadOnlyList<SwarmPath.NamedRoot> NamedRoots() => SwarmPath.NameRoots(_sharedRoots());

    /// <summary>
    /// Turns a requested path into a native path. Native absolute paths come back untouched;
    /// wire paths are resolved against the shared folders. <c>null</c> means the path was
    /// empty or could not be resolved.
    /// </summary>
    public string? ResolveRequestedPath(string? requestedPath)
    {
        if (string.IsNullOrWhiteSpace(requestedPath)) return null;
        // An absolute native path skips the shared-folder lookup entirely; whether it may be
        // served is left to the scope and trust checks that follow.
        if (SwarmPath.IsNativeAbsolute(requestedPath)) return requestedPath;
        // Anything else is treated as a wire path relative to a shared folder's name. Failing to
        // resolve yields null, which the Evaluate methods turn into a PathDenied denial.
        return SwarmPath.TryResolve(requestedPath, _sharedRoots(), out var native) ? native : null;
    }

    /// <summary>
    /// The wire name of <paramref name="nativePath"/>: the root's name, or the root's name
    /// joined with the '/'-separated path relative to it. <c>null</c> if the path is empty or
    /// not inside any shared folder.
    /// </summary>
    public string? ToSwarmPath(string nativePath)
    {
        if (string.IsNullOrWhiteSpace(nativePath)) return null;
        var canonical = ResolveRealPath(nativePath);
        // Roots are tried in NamedRoots order and the first one containing the path supplies the
        // name, which matters when shared folders nest.
        foreach (var named in NamedRoots())
        {
            var root = ResolveRealPath(named.Path);
            if (!IsContained(canonical, root)) continue;
            if (string.Equals(TrimSep(canonical), TrimSep(root), PathComparison)) return named.Name;
            // Native separators become '/' so the wire form is the same on every platform. For
            // example, root /home/u/Docs named Docs and path /home/u/Docs/a/b.txt give the
            // relative part a/b.txt, which SwarmPath.Combine joins to Docs.
            var relative = Path.GetRelativePath(root, canonical)
                .Replace(Path.DirectorySeparatorChar, '/')
                .Replace(Path.AltDirectorySeparatorChar, '/');
            return SwarmPath.Combine(named.Name, relative);
        }
        return null;
    }

    /// <summary>
    /// True if <paramref name="requestedPath"/> is inside one of the configured shared
    /// roots. Used to decide whether a request from a peer can be served automatically.
    /// </summary>
    public bool IsInScope(string? requestedPath)
    {
        var resolved = ResolveRequestedPath(requestedPath);
        if (resolved is null) return false;
        // Both the path and each root are canonicalised, so a root that is itself a link still
        // contains the files under its target.
        var canonical = ResolveRealPath(resolved);
        foreach (var root in _sharedRoots())
        {
            if (string.IsNullOrWhiteSpace(root)) continue;
            if (IsContained(canonical, ResolveRealPath(root))) return true;
        }
        return false;
    }

    /// <summary>
    /// Decides what to do with a file request: serve it automatically (it's under a shared
    /// root, or the peer is trusted), hold it for approval (outside the roots and the peer
    /// isn't trusted), or deny it outright (the path can't be resolved).
    /// <paramref name="requestedPath"/> is a native absolute path or a wire path relative to
    /// a root name, exactly as the peer supplied it.
    /// </summary>
    public FileDecision EvaluateFileRequest(string? requestedPath, bool peerTrusted)
    {
        var resolved = ResolveRequestedPath(requestedPath);
        if (resolved is null)
            return new FileDecision(FileAccess.Deny, string.Empty, FileRejectReason.PathDenied);
        // Reassigning to the native form means IsInScope receives an absolute path, which
        // ResolveRequestedPath passes straight through instead of resolving it again.
        requestedPath = resolved;
        // The canonical path, not the requested one, goes into the decision, so the file opened is
        // the real link target that the scope check judged.
        var canonical = ResolveRealPath(requestedPath);
        // In scope is served outright; outside the roots, an untrusted peer's request is held
        // for the local user to approve and a trusted peer's is served.
        if (IsInScope(requestedPath)) return new FileDecision(FileAccess.AutoServe, canonical);
        if (!peerTrusted) return new FileDecision(FileAccess.NeedsApproval, canonical);
        return new FileDecision(FileAccess.AutoServe, canonical);
    }

    /// <summary>
    /// Decides what to do with a request to list a directory on this machine. Empty/whitespace
    /// <paramref name="requestedPath"/> means "list the configured shared roots themselves":
    /// always allowed, needs no trust. Any other path is allowed inside those roots; outside
    /// them it is allowed only for a trusted peer.
    /// </summary>
    public DirDecision EvaluateDirRequest(string? requestedPath, bool peerTrusted)
    {
        // Blank entries are dropped once here and the list travels in every DirDecision, so a
        // caller told ListRoots can enumerate exactly these folders.
        var roots = _sharedRoots().Where(r => !string.IsNullOrWhiteSpace(r)).ToList();
        if (string.IsNullOrWhiteSpace(requestedPath))
            return new DirDecision(DirAccess.Allow, string.Empty, ListRoots: true, roots);
        var resolved = ResolveRequestedPath(requestedPath);
        if (resolved is null)
            return new DirDecision(DirAccess.Deny, requestedPath, ListRoots: false, roots, FileRejectReason.PathDenied);
        requestedPath = resolved;
        var canonical = ResolveRealPath(requestedPath);
        // Outside the shared roots, an untrusted peer is denied; a trusted one may browse.
        if (IsInScope(requestedPath)) return new DirDecision(DirAccess.Allow, canonical, ListRoots: false, roots);
        // Unlike file requests, directory listings have no approval step: outside the roots, an
        // untrusted peer is refused with NotTrusted.
        if (!peerTrusted) return new DirDecision(DirAccess.Deny, canonical, ListRoots: false, roots, FileRejectReason.NotTrusted);
        return new DirDecision(DirAccess.Allow, canonical, ListRoots: false, roots);
    }

    /// <summary>
    /// Separator-bounded containment, not byte-wise prefix containment: the root's own path
    /// must end exactly at a separator boundary. <c>child.StartsWith(root)</c> alone would
    /// treat <c>/park/a/bogus</c> as under <c>/park/a/bo</c>.
    /// </summary>
    private static bool IsContained(string child, string root)
    {
        var c = TrimSep(child);
        var r = TrimSep(root);
        // Filesystem-root case: a root such as "/" or "C:\" trims to (almost) nothing, so
        // a prefix test would never match. Under a filesystem root, "inside" means on the
        // same root as the root itself.
        var rootPathRoot = Path.GetPathRoot(root);
        // Example: root C:\ trims to C:, and its path root also trims to C:, so any child whose
        // own path root is C:\ counts as contained while D:\x does not. On Unix, root / contains
        // every absolute path.
        if (!string.IsNullOrEmpty(rootPathRoot) && string.Equals(r, TrimSep(rootPathRoot), PathComparison))
        {
            var childPathRoot = Path.GetPathRoot(child);
            return !string.IsNullOrEmpty(childPathRoot) && string.Equals(TrimSep(childPathRoot), TrimSep(rootPathRoot), PathComparison);
        }
        if (r.Length == 0) return false;
        if (string.Equals(c, r, PathComparison)) return true;
        // Both separator kinds are accepted so a child written with either form matches, while
        // /park/a/bogus fails both tests against /park/a/bo.
        return c.StartsWith(r + Path.DirectorySeparatorChar, PathComparison)
            || c.StartsWith(r + Path.AltDirectorySeparatorChar, PathComparison);
    }

    private static string TrimSep(string p) => p.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

    // Case-insensitive on Windows; exact match elsewhere.
    private static readonly StringComparison PathComparison =
        OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

    /// <summary>The outcome of evaluating a file request against the configured shared roots.</summary>
    public enum FileAccess
    {
        /// <summary>Inside a shared root, or the peer is trusted — serve it automatically.</summary>
        AutoServe,
        /// <summary>Outside the roots and the peer isn't trusted — hold it for approval.</summary>
        NeedsApproval,
        /// <summary>Not permitted — <see cref="FileDecision.Reason"/> says why.</summary>
        Deny,
    }

    /// <summary>See <see cref="EvaluateFileRequest"/>.</summary>
    public sealed record FileDecision(FileAccess Access, string CanonicalPath, FileRejectReason? Reason = null);

    /// <summary>The outcome of evaluating a directory-listing request. See <see cref="EvaluateDirRequest"/>.</summary>
    public enum DirAccess
    {
        /// <summary>Allowed.</summary>
        Allow,
        /// <summary>Not permitted — <see cref="DirDecision.Reason"/> says why.</summary>
        Deny,
    }

    /// <summary>See <see cref="EvaluateDirRequest"/>.</summary>
    public sealed record DirDecision(
        DirAccess Access,
        string CanonicalPath,
        bool ListRoots,
        IReadOnlyList<string> Roots,
        FileRejectReason? Reason = null);

    /// <summary>
    /// Canonical form of a path for containment/scope checks: normalised and resolved through
    /// symlinks and reparse points, node by node. An entry that is itself a link resolves to
    /// what it points at, and a linked ancestor of a not-yet-existing path is still followed.
    /// </summary>
    internal static string ResolveRealPath(string path) => ResolveRealPath(path, 0);

    /// <summary>
    /// depth rises by one per ancestor step and per link followed, so the limit of 64 bounds both
    /// path nesting and link chains.
    /// </summary>
    private static string ResolveRealPath(string path, int depth)
    {
        // A pathological/cyclic link chain terminates rather than spinning forever.
        if (depth > 64) return Path.GetFullPath(path);
        string full;
        // Path.GetFullPath throws on malformed input, and such a path is returned exactly as
        // given.
        try { full = Path.GetFullPath(path); } catch { return path; }
        full = TrimSep(full);
        if (full.Length == 0) return Path.GetFullPath(path);

        // The drive/filesystem root ends the recursion and is returned unresolved.
        var root = Path.GetPathRoot(full);
        // Reaching the root stops the recursion, and it is returned with its separator, for example
        // C:\ rather than C:, so a child combined under it stays absolute; IsContained trims both.
        if (!string.IsNullOrEmpty(root) && string.Equals(full, TrimSep(root), PathComparison))
            return root;

        // Resolve the PARENT first, then address this entry through that resolution, so an
        // ancestor that is itself a link is followed (and so is this entry's own link, below).
        var parent = Path.GetDirectoryName(full);
        if (string.IsNullOrEmpty(parent)) return full; // drive/filesystem root

        // Example: with /a/link pointing to /b, resolving /a/link/f first turns the parent into /b
        // and then checks /b/f for a link of its own.
        var under = Path.Combine(ResolveRealPath(parent, depth + 1), Path.GetFileName(full));
        try
        {
            // A path that exists as neither a directory nor a file yields null here, so a
            // not-yet-created leaf keeps its name under the resolved parent.
            var target = Directory.Exists(under) ? (FileSystemInfo)new DirectoryInfo(under)
                       : File.Exists(under) ? new FileInfo(under)
                       : null;
            // LinkTarget is non-null only when the entry itself is a symlink or reparse point;
            // ordinary entries skip resolution.
            if (target?.LinkTarget is not null)
            {
                // returnFinalTarget follows a chain of links to its end, and the result is
                // resolved again so the target's own ancestors are followed too.
                var resolved = target.ResolveLinkTarget(returnFinalTarget: true);
                if (resolved is not null) return ResolveRealPath(resolved.FullName, depth + 1);
            }
        }
        catch { /* unreadable metadata — fall through to the unresolved path */ }
        return under;
    }
}
