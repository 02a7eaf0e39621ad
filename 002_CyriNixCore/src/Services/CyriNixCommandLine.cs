/*
 * Handles the maintenance switches before normal startup: it opens the paired-peer database in the
 * data directory, then either prints the allowlisted checkouts or adds or merges one checkout
 * entry, and returns a process exit code. TryRun is the entry point. IsMaintenanceCommand decides
 * whether it acts at all. ValueAfter and ValuesAfter read switch values written either as "name
 * value" or as "name=value". Exit codes are 0 for success, 1 for any thrown exception, 2 for a bad
 * path or id, and 3 for unknown peers.
 */
using CyriNix.Core.Pairing;

namespace CyriNix.Core.Services;

/// <summary>
/// Small maintenance commands that are intentionally independent of SwarmCore.Runtime so CyriNix
/// can promise "no SwarmCore Runtime dependency".
/// These commands run before any DI/hosting setup and exit; they never start the scheduler/listener.
/// </summary>
public static class CyriNixCommandLine
{
    public const string AllowCheckoutSwitch = "--allow-checkout";
    public const string ListCheckoutsSwitch = "--list-checkouts";

    /// <summary>True when the args are a CyriNix maintenance command (i.e. not a normal startup request).</summary>
    public static bool IsMaintenanceCommand(string[] args) => args.Select(a => a.Split('=', 2)[0]).Any(name =>
        string.Equals(name, AllowCheckoutSwitch, StringComparison.OrdinalIgnoreCase)
        || string.Equals(name, ListCheckoutsSwitch, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Handles the maintenance commands. Returns null when the args don't name one (caller should continue
    /// to normal startup); otherwise returns the process exit code.
    /// </summary>
    public static int? TryRun(string[] args, string dataDirectory, TextWriter output)
    {
        // Returning null before any disk access means normal startup creates nothing here.
        if (!IsMaintenanceCommand(args)) return null;
        try
        {
            // Creates the folder first so that opening peers.db inside it works on a first run.
            Directory.CreateDirectory(dataDirectory);
            // The store is disposed on every exit path, including the catch block, because the
            // using declaration is scoped to the try block.
            using var peers = new PairedPeerStore(Path.Combine(dataDirectory, "peers.db"));
            var app = new AppSettings(peers);

            // Listing is checked before allowlisting, so when both switches are given only the
            // list is printed and nothing is written.
            if (args.Any(a => string.Equals(a, ListCheckoutsSwitch, StringComparison.OrdinalIgnoreCase)))
            {
                var checkouts = app.RepositoryUpdateTargets;
                if (checkouts.Count == 0) output.WriteLine("No checkouts are allowlisted on this device.");
                foreach (var c in checkouts)
                    output.WriteLine($"{c.Id}: {c.RepositoryPath} enabled={c.Enabled} peers=[{string.Join(", ", c.AllowedPeerDeviceIds)}] branches=[{string.Join(", ", c.AllowedBranches)}] job=repo-script-{c.Id}");
                return 0;
            }

            // If the switch is the last argument and has no "=value" form, this is null and the
            // command exits with 2.
            var rawPath = ValueAfter(args, AllowCheckoutSwitch);
            if (string.IsNullOrWhiteSpace(rawPath))
            {
                output.WriteLine("--allow-checkout needs the checkout path.");
                return 2;
            }
            // Trims whitespace and surrounding quotes, expands environment variables, then
            // resolves a relative path against the current directory. For example, "
            // \"C:\\src\\Repo\"  " becomes C:\src\Repo.
            var fullPath = Path.GetFullPath(Environment.ExpandEnvironmentVariables(rawPath.Trim().Trim('"')));
            if (!Directory.Exists(fullPath))
            {
                output.WriteLine($"Checkout not found: {fullPath}");
                return 2;
            }

            var id = ValueAfter(args, "--checkout-id");
            if (string.IsNullOrWhiteSpace(id))
                id = new string(Path.GetFileName(fullPath.TrimEnd('\\', '/')).ToLowerInvariant().Where(c => char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_').ToArray());
            if (string.IsNullOrWhiteSpace(id))
            {
                output.WriteLine("Could not derive a checkout id; pass --checkout-id.");
                return 2;
            }

            // Allowed peers: explicit device ids, or display names resolved against the paired-peer registry.
            var paired = peers.All();
            var peerIds = new List<string>();
            var unmatched = new List<string>();
            foreach (var wanted in ValuesAfter(args, "--allow-peer"))
            {
                var match = paired.FirstOrDefault(p => string.Equals(p.DeviceId, wanted, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(p.DisplayName, wanted, StringComparison.OrdinalIgnoreCase));
                if (match is null) unmatched.Add(wanted);
                else peerIds.Add(match.DeviceId);
            }
            // One unknown peer aborts the whole command with exit 3 before anything is written,
            // and the paired devices are listed to help the user.
            if (unmatched.Count > 0)
            {
                output.WriteLine($"Not paired with: {string.Join(", ", unmatched)}. Paired devices: {string.Join(", ", paired.Select(p => $"{p.DisplayName} ({p.DeviceId})"))}");
                return 3;
            }

            var branches = ValuesAfter(args, "--branch").ToList();
            // Used only when no --branch value was given at all.
            if (branches.Count == 0) branches.Add("master");

            // A target with the same id, ignoring case, is merged rather than replaced. Peer ids
            // are deduplicated ignoring case, but branches are deduplicated case-sensitively. For
            // example, existing [master] plus --branch main,master gives [master, main].
            var existing = app.RepositoryUpdateTargets.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
            var allowedPeers = (existing?.AllowedPeerDeviceIds ?? Array.Empty<string>()).Concat(peerIds).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var allowedBranches = (existing?.AllowedBranches ?? Array.Empty<string>()).Concat(branches).Distinct(StringComparer.Ordinal).ToList();

            // Keeps an existing non-empty display name, overwrites the path with the new one, and
            // forces Enabled to true, so rerunning the command on a disabled target turns it back
            // on. Without --allow-peer the peer list may stay empty.
            app.UpsertRepositoryUpdateTarget(new RepositoryUpdateTarget
            {
                Id = id,
                DisplayName = existing?.DisplayName is { Length: > 0 } n ? n : Path.GetFileName(fullPath.TrimEnd('\\', '/')),
                RepositoryPath = fullPath,
                Enabled = true,
                AllowedPeerDeviceIds = allowedPeers,
                AllowedBranches = allowedBranches,
            });
            output.WriteLine($"Allowlisted checkout '{id}' at {fullPath}; job repo-script-{id} is available to {allowedPeers.Count} peer(s) [{string.Join(", ", allowedPeers)}] for branches [{string.Join(", ", allowedBranches)}].");
            return 0;
        }
        catch (Exception ex)
        {
            // Only the exception message is printed, not the stack trace.
            output.WriteLine($"Maintenance command failed: {ex.Message}");
            return 1;
        }
    }

    /// <summary>
    /// Prefers the "name value" form: the loop stops one short of the end so a trailing switch has
    /// no value. The next argument is taken as-is, even if it starts with "--". Otherwise the "="
    /// form is used, so ["--checkout-id=web"] gives "web".
    /// </summary>
    static string? ValueAfter(string[] args, string name)
    {
        for (var i = 0; i < args.Length - 1; i++)
            if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase)) return args[i + 1];
        var direct = args.FirstOrDefault(a => a.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase));
        return direct?[(name.Length + 1)..];
    }

    /// <summary>
    /// Lazily yields values from every occurrence, split on commas, trimmed, with empty pieces
    /// dropped. For example, ["--branch", "main, dev", "--branch=rel"] yields main, dev, rel.
    /// </summary>
    static IEnumerable<string> ValuesAfter(string[] args, string name)
    {
        for (var i = 0; i < args.Length; i++)
        {
            if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                foreach (var v in args[i + 1].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) yield return v;
            }
            else if (args[i].StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var v in args[i][(name.Length + 1)..].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) yield return v;
            }
        }
    }
}
