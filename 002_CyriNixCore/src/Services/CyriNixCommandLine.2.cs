/*
 * Runs headless maintenance commands against the peer store in the data directory. One lists the
 * allowlisted checkouts; the other adds a checkout entry, or merges into an existing one, with its
 * allowed peers and branches. TryRun returns null when no maintenance switch is present, so the
 * caller can go on with normal startup; otherwise it returns an exit code. The settings object is
 * built over the same store that supplies the paired peers, and that store is disposed when TryRun
 * leaves its try block.
 */
using System.IO;
using CyriNix.Core.Pairing;

namespace CyriNix.Core.Services;

/// <summary>
/// Headless maintenance commands for CyriNix. The first is deliberately
/// boring: turn a checkout path into an active repo-script allowlist entry
/// without involving a remote model, bearer token prompt, or update protocol.
/// </summary>
public static class CyriNixCommandLine
{
    public const string AllowCheckoutSwitch = "--allow-checkout";
    public const string ListCheckoutsSwitch = "--list-checkouts";

    /// <summary>
    /// Matches either switch anywhere in args, case-insensitively, without checking whether a value
    /// follows it.
    /// </summary>
    public static bool IsMaintenanceCommand(string[] args) =>
        args.Any(a => string.Equals(a, AllowCheckoutSwitch, StringComparison.OrdinalIgnoreCase)
            || string.Equals(a, ListCheckoutsSwitch, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Exit codes are 0 on success, 1 on any exception, 2 for a missing or bad path or id, and 3
    /// for an unpaired peer.
    /// </summary>
    public static int? TryRun(string[] args, string dataDirectory, TextWriter output)
    {
        if (!IsMaintenanceCommand(args)) return null;
        try
        {
            Directory.CreateDirectory(dataDirectory);
            using var peers = new PairedPeerStore(Path.Combine(dataDirectory, "peers.db"));
            var settings = new AppSettings(peers);

            // When both switches are given, listing wins and nothing is written.
            if (args.Any(a => string.Equals(a, ListCheckoutsSwitch, StringComparison.OrdinalIgnoreCase)))
            {
                var targets = settings.RepositoryUpdateTargets;
                if (targets.Count == 0)
                {
                    output.WriteLine("No checkouts are allowlisted on this device.");
                }
                foreach (var t in targets)
                {
                    output.WriteLine($"{t.Id}: {t.RepositoryPath} enabled={t.Enabled} peers=[{string.Join(", ", t.AllowedPeerDeviceIds)}] branches=[{string.Join(", ", t.AllowedBranches)}] job=repo-script-{t.Id}");
                }
                return 0;
            }

            var rawPath = ValueAfter(args, AllowCheckoutSwitch);
            if (string.IsNullOrWhiteSpace(rawPath))
            {
                output.WriteLine("--allow-checkout needs the checkout path.");
                return 2;
            }
            // Trims whitespace and then surrounding quotes, expands environment variables, and
            // resolves the result against the current directory.
            var repositoryPath = Path.GetFullPath(Environment.ExpandEnvironmentVariables(rawPath.Trim().Trim('"')));
            if (!Directory.Exists(repositoryPath))
            {
                output.WriteLine($"Checkout not found: {repositoryPath}");
                return 2;
            }

            var id = ValueAfter(args, "--checkout-id");
            if (string.IsNullOrWhiteSpace(id))
            {
                var folder = Path.GetFileName(repositoryPath.TrimEnd('\\', '/'));
                // For example, "C:\src\My Repo.v2\" loses its trailing separator, giving the
                // folder "My Repo.v2", then "my repo.v2", and keeping only ASCII letters, digits,
                // '-' and '_' yields "myrepov2".
                id = new string(folder.ToLowerInvariant().Where(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_').ToArray());
            }
            // A folder name made only of other characters leaves an empty id, so the caller must
            // pass one.
            if (string.IsNullOrWhiteSpace(id))
            {
                output.WriteLine("Could not derive a checkout id; pass --checkout-id.");
                return 2;
            }

            // Unknown peers fail loudly: a typo should not silently create
            // an entry that can never match the real peer.
            var paired = peers.All();
            var peerIds = new List<string>();
            var unknown = new List<string>();
            foreach (var wanted in ValuesAfter(args, "--allow-peer"))
            {
                // A peer can be named by device id or by display name, but only its DeviceId is
                // stored; if several peers share a display name, the first match is used.
                var peer = paired.FirstOrDefault(p => string.Equals(p.DeviceId, wanted, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(p.DisplayName, wanted, StringComparison.OrdinalIgnoreCase));
                if (peer is null) unknown.Add(wanted);
                else peerIds.Add(peer.DeviceId);
            }
            if (unknown.Count > 0)
            {
                output.WriteLine($"Not paired with: {string.Join(", ", unknown)}. " +
                    $"Paired devices: {string.Join(", ", paired.Select(p => $"{p.DisplayName} ({p.DeviceId})"))}");
                return 3;
            }

            var branches = ValuesAfter(args, "--branch").ToList();
            // The "master" default is merged like any other branch, so re-running without --branch
            // adds master to an entry that lacks it.
            if (branches.Count == 0) branches.Add("master");

            var existing = settings.RepositoryUpdateTargets.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
            // Merging keeps every existing peer and branch, so re-running never removes access.
            // Peers are deduplicated ignoring case, branches with case.
            var allowedPeers = (existing?.AllowedPeerDeviceIds ?? []).Concat(peerIds).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var allowedBranches = (existing?.AllowedBranches ?? []).Concat(branches).Distinct(StringComparer.Ordinal).ToList();
            // The path is overwritten and Enabled is forced to true; an existing non-empty display
            // name is kept, otherwise the folder name is used.
            settings.UpsertRepositoryUpdateTarget(new RepositoryUpdateTarget
            {
                Id = id,
                DisplayName = existing?.DisplayName is { Length: > 0 } name ? name : Path.GetFileName(repositoryPath.TrimEnd('\\', '/')),
                RepositoryPath = repositoryPath,
                Enabled = true,
                AllowedPeerDeviceIds = allowedPeers,
                AllowedBranches = allowedBranches,
            });
            output.WriteLine($"Allowlisted checkout '{id}' at {repositoryPath}; job repo-script-{id} is available to {allowedPeers.Count} peer(s) [{string.Join(", ", allowedPeers)}] for branches [{string.Join(", ", allowedBranches)}].");
            return 0;
        }
        catch (Exception exc)
        {
            // Failures such as an unopenable store or a failed upsert are reported by message
            // only.
            output.WriteLine($"Maintenance command failed: {exc.Message}");
            return 1;
        }
    }

    /// <summary>
    /// The first "name value" pair wins. The loop stops before the last argument, so a trailing
    /// bare switch falls through to the "name=value" form, where "--checkout-id=foo" gives "foo".
    /// It returns null when neither form is present.
    /// </summary>
    private static string? ValueAfter(string[] args, string name)
    {
        for (var i = 0; i < args.Length - 1; i++)
        {
            if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
            {
                return args[i + 1];
            }
        }
        var joined = args.FirstOrDefault(a => a.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase));
        return joined is null ? null : joined[(name.Length + 1)..];
    }

    /// <summary>
    /// Collects every occurrence in both forms and splits each value on commas, trimming and
    /// dropping empties, so "--allow-peer a,b --allow-peer=c" yields a, b and c.
    /// </summary>
    private static IEnumerable<string> ValuesAfter(string[] args, string name)
    {
        for (var i = 0; i < args.Length; i++)
        {
            if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
            {
                if (i + 1 >= args.Length) yield break;
                foreach (var part in args[i + 1].Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)) yield return part;
            }
            else if (args[i].StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var part in args[i][(name.Length + 1)..].Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)) yield return part;
            }
        }
    }
}
