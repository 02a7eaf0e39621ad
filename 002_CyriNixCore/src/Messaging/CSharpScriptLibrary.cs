/*
 * The C# programs this device keeps by name for the csharp lane: a work order's csharp_save_as stores its
 * csharp_source here as <name>.cs, and a later csharp_script = "<name>" runs it. Like the repo-script jobs of
 * JobCatalog, every enabled checkout allowlisted under Peer updates also offers the .cs files in its CyriNix/jobs
 * folder, as "<checkout id>/<name>", to the peers that checkout allows and always to this device.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Services;

namespace CyriNix.Core.Messaging;

/// <summary>Saved C# programs that paired agents run by name.</summary>
public sealed partial class CSharpScriptLibrary(
    string folder,
    ILogger<CSharpScriptLibrary> logger,
    Func<IReadOnlyList<RepositoryUpdateTarget>>? beginningVersion = null,
    Func<string, bool>? isLocalDevice = null)
{
    private const string Extension = ".cs";

    /// <summary>A name a program may be saved under: lowercase letters, digits and hyphens.</summary>
    [GeneratedRegex("^[a-z0-9][a-z0-9-]{0,63}$")]
    public static partial Regex NamePattern();

    /// <summary>Saves (or replaces) a program under <paramref name="name"/>; false when the name is not allowed.</summary>
    public bool Save(string name, string source)
    {
        if (!NamePattern().IsMatch(name))
            return false;
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, name + Extension), source, ProcessStreamEncoding.Utf8NoBom);
        logger.LogInformation("Saved C# script {Name}.", name);
        return true;
    }

    /// <summary>The source of the named program that <paramref name="requesterDeviceId"/> may run, or null.</summary>
    public string? Load(string name, string requesterDeviceId)
    {
        var path = NamePattern().IsMatch(name)
            ? Path.Combine(folder, name + Extension)
            : CheckoutScripts(requesterDeviceId).FirstOrDefault(s => s.Name == name).Path;
        return path is not null && File.Exists(path) ? File.ReadAllText(path) : null;
    }

    /// <summary>Names of the saved programs and of the checkout scripts.</summary>
    public IReadOnlyList<string> List()
    {
        var saved = Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder, "*" + Extension).Select(Path.GetFileNameWithoutExtension).OfType<string>().Where(n => NamePattern().IsMatch(n))
            : [];
        return saved.Order(StringComparer.Ordinal).Concat(CheckoutScripts(null).Select(s => s.Name)).ToList();
    }

    // A null requester lists every enabled checkout's scripts.
    private IEnumerable<(string Name, string Path)> CheckoutScripts(string? requesterDeviceId)
    {
        IReadOnlyList<RepositoryUpdateTarget> targets;
        try
        {
            targets = beginningVersion?.Invoke() ?? [];
        }
        catch (Exception error)
        {
            logger.LogDebug(error, "Repository targets unavailable for C# scripts.");
            return [];
        }
        return targets
            .Where(t => t.Enabled && (requesterDeviceId is null || t.AllowedPeerDeviceIds.Count == 0
                || t.AllowedPeerDeviceIds.Contains(requesterDeviceId, StringComparer.OrdinalIgnoreCase)
                || isLocalDevice?.Invoke(requesterDeviceId) == true))
            .SelectMany(t =>
            {
                var directory = Path.Combine(t.RepositoryPath, JobCatalog.RepoScriptDirectory.Replace('/', Path.DirectorySeparatorChar));
                return Directory.Exists(directory)
                    ? Directory.EnumerateFiles(directory, "*" + Extension).Order(StringComparer.Ordinal)
                        .Select(p => ($"{t.Id}/{Path.GetFileNameWithoutExtension(p)}", p))
                    : [];
            });
    }
}
