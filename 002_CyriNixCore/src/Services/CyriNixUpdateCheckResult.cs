/*
 * Carries an update check's outcome: whether a newer version exists, both versions, an optional
 * plan and an error text.
 */
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace CyriNix.Core.Services;

public sealed record CyriNixUpdateCheckResult(
    bool UpdateAvailable,
    string CurrentVersion,
    string LatestVersion,
    CyriNixUpdatePlan? Plan,
    string Error)
{
    /// <summary>
    /// Builds a result with no update, empty latest version and no plan.
    /// </summary>
    public static CyriNixUpdateCheckResult Unavailable(string currentVersion, string error)
        => new(false, currentVersion, string.Empty, null, error);
}
