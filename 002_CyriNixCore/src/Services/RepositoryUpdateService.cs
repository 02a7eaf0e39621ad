/*
 * Lets one paired device ask another to fast-forward a configured git checkout to an allowed
 * branch, and also serves such requests from peers. The sending side signs a request with the
 * peer's shared secret, sends it and waits up to two minutes for a signed reply carrying the same
 * request id. The receiving side checks the MAC, freshness, a one-time nonce and the peer's route,
 * then runs the target, peer and branch allow-lists. Only after those pass does it run a fixed
 * series of git commands. The nonce dictionary and queue are shared by every incoming request.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.Services;

public sealed class RepositoryUpdateRequest
{
    public string RequestId { get; init; } = string.Empty;
    public string TargetId { get; init; } = string.Empty;
    public string Branch { get; init; } = string.Empty;
    /// <summary>
    /// When set, this has passed NormalizeCommit on the sending side; null means no commit check is
    /// made.
    /// </summary>
    public string? ExpectedCommit { get; init; }
}

public sealed class RepositoryUpdateResult
{
    public string RequestId { get; init; } = string.Empty;
    public bool Ok { get; init; }
    public string Detail { get; init; } = string.Empty;
    public string? Commit { get; init; }
}

public sealed class RepositoryUpdateTarget
{
    public string Id { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string RepositoryPath { get; init; } = string.Empty;
    public bool Enabled { get; init; }
    public IReadOnlyList<string> AllowedPeerDeviceIds { get; init; } = [];
    public IReadOnlyList<string> AllowedBranches { get; init; } = [];

    /// <summary>
    /// Returns a canonical copy or null, for example " Web_App " becomes id "web_app", and
    /// DisplayName falls back to that id when blank.
    /// </summary>
    public static RepositoryUpdateTarget? Normalize(RepositoryUpdateTarget? target)
    {
        if (target is null || string.IsNullOrWhiteSpace(target.Id) || string.IsNullOrWhiteSpace(target.RepositoryPath)) return null;
        var id = target.Id.Trim().ToLowerInvariant();
        // Ids are limited to 64 ASCII letters, digits, '-' or '_' after lowercasing, so lookups
        // elsewhere can compare them ignoring case.
        if (id.Length > 64 || id.Any(c => !char.IsAsciiLetterOrDigit(c) && c is not '-' and not '_')) return null;
        string path;
        // GetFullPath throws on empty or malformed paths, and any such failure rejects the whole
        // target.
        try { path = Path.GetFullPath(target.RepositoryPath.Trim()); }
        catch { return null; }
        return new RepositoryUpdateTarget
        {
            Id = id,
            DisplayName = string.IsNullOrWhiteSpace(target.DisplayName) ? id : target.DisplayName.Trim(),
            RepositoryPath = path,
            Enabled = target.Enabled,
            AllowedPeerDeviceIds = (target.AllowedPeerDeviceIds ?? []).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
            AllowedBranches = (target.AllowedBranches ?? []).Where(IsSafeBranch).Select(x => x.Trim()).Distinct(StringComparer.Ordinal).ToArray()
        };
    }

    /// <summary>
    /// Allows only ASCII letters, digits, '-', '_', '.' and '/', up to 255 chars, with no leading
    /// '-' and no "..". For example "release/1.2" passes, while "-f" and "a..b" fail.
    /// </summary>
    public static bool IsSafeBranch(string? branch)
    {
        if (string.IsNullOrWhiteSpace(branch) || branch.Length > 255 || branch.StartsWith('-') || branch.Contains("..", StringComparison.Ordinal)) return false;
        return branch.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_' or '.' or '/');
    }
}

/// <summary>Authenticated helper for a fixed repository checkout. It never exposes a shell here.</summary>
public sealed class RepositoryUpdateService
{
    private readonly PairedPeerStore _peers;
    private readonly LanClient _client;
    private readonly AppSettings _settings;
    private readonly ILogger<RepositoryUpdateService> _logger;
    private readonly Func<(string DeviceId, string DisplayName)> _localIdentity;
    /// <summary>
    /// The dictionary answers "seen before?", while the queue keeps arrival order so the oldest
    /// nonce can be evicted once more than MaxNonces are held.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _recentNonces = new();
    private readonly ConcurrentQueue<string> _nonceOrder = new();
    private const int MaxNonces = 4096;

    public RepositoryUpdateService(PairedPeerStore peers, LanClient client, AppSettings settings, ILogger<RepositoryUpdateService> logger, Func<(string DeviceId, string DisplayName)> localIdentity)
    {
        _peers = peers;
        _client = client;
        _settings = settings;
        _logger = logger;
        _localIdentity = localIdentity;
    }

    /// <summary>
    /// Throws before any traffic when the branch is unsafe, the peer is unknown or no host is
    /// known. A missing, wrong-kind or unverified reply comes back as a failed result with Detail
    /// "no-response".
    /// </summary>
    public async Task<RepositoryUpdateResult> RequestUpdateAsync(string peerDeviceId, string targetId, string branch, string? expectedCommit, CancellationToken ct)
    {
        if (!RepositoryUpdateTarget.IsSafeBranch(branch)) throw new ArgumentException("The branch name is invalid.", nameof(branch));
        var peer = _peers.Get(peerDeviceId) ?? throw new InvalidOperationException($"Not paired with {peerDeviceId}.");
        if (peer.LastKnownHost is null) throw new InvalidOperationException($"{peer.DisplayName} is not currently reachable.");
        // NormalizeCommit turns a malformed expected commit into null rather than rejecting it, so
        // "abc" means the remote skips the commit check.
        var request = new RepositoryUpdateRequest { RequestId = Guid.NewGuid().ToString("N"), TargetId = targetId, Branch = branch.Trim(), ExpectedCommit = NormalizeCommit(expectedCommit) };
        var response = await _client.SendAsync(peer.LastKnownHost, peer.LastKnownDataPort, SignedFor(peer, EnvelopeKind.RepositoryUpdateRequest, request), waitForReply: true, TimeSpan.FromMinutes(2), ct).ConfigureAwait(false);
        if (response is null || response.Kind != EnvelopeKind.RepositoryUpdateResult || !EnvelopeCodec.VerifyMac(response, peer.SharedSecret))
            return new RepositoryUpdateResult { RequestId = request.RequestId, Ok = false, Detail = "no-response" };
        var result = Deserialize<RepositoryUpdateResult>(response.Body);
        // A reply that does not parse, or that echoes a different RequestId, is reported as
        // "bad-response".
        return result?.RequestId == request.RequestId ? result : new RepositoryUpdateResult { RequestId = request.RequestId, Ok = false, Detail = "bad-response" };
    }

    /// <summary>
    /// Returns null, meaning no reply, for other envelope kinds and for any request failing the
    /// checks below. Otherwise it always returns a signed result, whether the update succeeded or
    /// not.
    /// </summary>
    public async Task<CyriNixEnvelope?> HandleEnvelopeAsync(CyriNixEnvelope envelope, IPEndPoint remote, CancellationToken ct)
    {
        if (envelope.Kind != EnvelopeKind.RepositoryUpdateRequest) return null;
        var peer = _peers.Get(envelope.SenderDeviceId);
        if (peer is null || !EnvelopeCodec.VerifyMac(envelope, peer.SharedSecret)) return null;
        // The nonce is stored only after the MAC and freshness checks pass, so rejected envelopes
        // do not take nonce slots.
        if (!EnvelopeCodec.IsFresh(envelope) || !RememberNonce(envelope.Nonce)) return null;
        if (!_peers.RefreshExistingRoute(peer.DeviceId, peer.SharedSecret, remote.Address.ToString(), DateTimeOffset.UtcNow, null)) return null;
        var request = Deserialize<RepositoryUpdateRequest>(envelope.Body);
        if (request is null || string.IsNullOrWhiteSpace(request.RequestId)) return null;
        var result = await ApplyAsync(peer, request, ct).ConfigureAwait(false);
        return SignedFor(peer, EnvelopeKind.RepositoryUpdateResult, result);
    }

    /// <summary>
    /// Each check returns a short failure code at the first step that fails. Git runs only after
    /// the target, peer and branch allow-lists pass, and the branch is re-validated because it
    /// comes from the remote body.
    /// </summary>
    private async Task<RepositoryUpdateResult> ApplyAsync(PairedPeer peer, RepositoryUpdateRequest request, CancellationToken ct)
    {
        var target = _settings.RepositoryUpdateTargets.FirstOrDefault(x => x.Enabled && string.Equals(x.Id, request.TargetId, StringComparison.OrdinalIgnoreCase));
        RepositoryUpdateResult Fail(string detail) => new() { RequestId = request.RequestId, Ok = false, Detail = detail };
        if (!RepositoryUpdateTarget.IsSafeBranch(request.Branch)) return Fail("invalid-branch");
        if (target is null) return Fail("target-not-enabled");
        if (!target.AllowedPeerDeviceIds.Contains(peer.DeviceId, StringComparer.OrdinalIgnoreCase)) return Fail("peer-not-allowed");
        if (!target.AllowedBranches.Contains(request.Branch, StringComparer.Ordinal)) return Fail("branch-not-allowed");
        if (!Directory.Exists(Path.Combine(target.RepositoryPath, ".git"))) return Fail("not-a-git-checkout");
        // Any porcelain output means tracked files are modified, so the update is refused instead
        // of overwriting local changes.
        var status = await GitAsync(target.RepositoryPath, ct, "status", "--porcelain", "--untracked-files=no").ConfigureAwait(false);
        if (!status.Ok) return Fail("git-status-failed");
        if (!string.IsNullOrWhiteSpace(status.Output)) return Fail("checkout-dirty");
        var fetch = await GitAsync(target.RepositoryPath, ct, "fetch", "origin", request.Branch).ConfigureAwait(false);
        if (!fetch.Ok) return Fail("fetch-failed");
        var remoteHead = await GitAsync(target.RepositoryPath, ct, "rev-parse", "origin/" + request.Branch).ConfigureAwait(false);
        // The remote tip is compared before switching, so a mismatch leaves the working tree
        // untouched. A failed rev-parse also counts as a mismatch when a commit is expected.
        if (!string.IsNullOrWhiteSpace(request.ExpectedCommit) && (!remoteHead.Ok || !string.Equals(remoteHead.Output.Trim(), request.ExpectedCommit, StringComparison.OrdinalIgnoreCase))) return Fail("unexpected-commit");
        var checkout = await GitAsync(target.RepositoryPath, ct, "switch", "--quiet", request.Branch).ConfigureAwait(false);
        // The plain switch fails when no local branch exists, so the second attempt creates one
        // tracking origin/<branch>.
        if (!checkout.Ok) checkout = await GitAsync(target.RepositoryPath, ct, "switch", "--quiet", "--track", "-c", request.Branch, "origin/" + request.Branch).ConfigureAwait(false);
        if (!checkout.Ok) return Fail("switch-failed");
        // --ff-only refuses diverged local history and never creates a merge commit.
        var merge = await GitAsync(target.RepositoryPath, ct, "merge", "--ff-only", "origin/" + request.Branch).ConfigureAwait(false);
        if (!merge.Ok) return Fail("fast-forward-failed");
        var head = await GitAsync(target.RepositoryPath, ct, "rev-parse", "HEAD").ConfigureAwait(false);
        var commit = head.Ok ? head.Output.Trim() : null;
        // HEAD is checked again after the merge, and a failed rev-parse gives a null commit that
        // fails this check. Without an expected commit, Ok can be true with a null Commit.
        if (!string.IsNullOrWhiteSpace(request.ExpectedCommit) && !string.Equals(commit, request.ExpectedCommit, StringComparison.OrdinalIgnoreCase)) return Fail("unexpected-commit");
        return new RepositoryUpdateResult { RequestId = request.RequestId, Ok = true, Detail = "fast-forwarded", Commit = commit };
    }

    /// <summary>
    /// Runs git directly with each argument as its own ArgumentList entry, so nothing passes
    /// through shell parsing. Ok means exit code 0, and Output is stdout followed by stderr.
    /// </summary>
    private static async Task<(bool Ok, string Output)> GitAsync(string repoPath, CancellationToken ct, params string[] arguments)
    {
        using var process = new Process { StartInfo = CyriNix.Core.Messaging.ProcessStreamEncoding.ApplyUtf8(new ProcessStartInfo("git") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true, WorkingDirectory = repoPath }) };
        foreach (var arg in arguments) process.StartInfo.ArgumentList.Add(arg);
        process.Start();
        // Cancellation kills the whole process tree, and kill errors, such as the process having
        // already exited, are ignored.
        using var registration = ct.Register(() => { try { process.Kill(entireProcessTree: true); } catch { } });
        // Both streams are read at the same time before waiting for exit, so git cannot stall on a
        // full stderr pipe while stdout is read.
        var outputTask = process.StandardOutput.ReadToEndAsync(ct);
        var errorTask = process.StandardError.ReadToEndAsync(ct);
        var output = await outputTask.ConfigureAwait(false);
        var error = await errorTask.ConfigureAwait(false);
        await process.WaitForExitAsync(ct).ConfigureAwait(false);
        return (process.ExitCode == 0, output + error);
    }

    /// <summary>
    /// Each envelope gets a new timestamp and nonce and a JSON body, and is signed with this peer's
    /// secret. The local identity is read from the delegate on each call.
    /// </summary>
    private CyriNixEnvelope SignedFor(PairedPeer peer, EnvelopeKind kind, object body)
    {
        var local = _localIdentity();
        var envelope = new CyriNixEnvelope { Kind = kind, TimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Nonce = Guid.NewGuid().ToString("N"), SenderDeviceId = local.DeviceId, SenderDisplayName = local.DisplayName, Body = JsonSerializer.Serialize(body) };
        EnvelopeCodec.Sign(envelope, peer.SharedSecret);
        return envelope;
    }

    private bool RememberNonce(string nonce)
    {
        // Empty and repeated nonces return false, and the caller drops those envelopes as replays.
        if (string.IsNullOrWhiteSpace(nonce) || !_recentNonces.TryAdd(nonce, 0)) return false;
        _nonceOrder.Enqueue(nonce);
        while (_nonceOrder.Count > MaxNonces && _nonceOrder.TryDequeue(out var old)) _recentNonces.TryRemove(old, out _);
        return true;
    }

    /// <summary>
    /// Malformed JSON yields default instead of throwing, and callers treat that as a rejected
    /// message.
    /// </summary>
    private static T? Deserialize<T>(string json) { try { return JsonSerializer.Deserialize<T>(json); } catch (JsonException) { return default; } }
    /// <summary>
    /// Accepts 7 to 64 hex characters after trimming, so " ABC1234 " becomes "ABC1234" while
    /// "xyz1234" becomes null.
    /// </summary>
    private static string? NormalizeCommit(string? value) => string.IsNullOrWhiteSpace(value) || value.Trim().Length is < 7 or > 64 || !value.Trim().All(char.IsAsciiHexDigit) ? null : value.Trim();
}
