/*
 * The licence gate the tray apps pass before they create the host. A key ("PL1." followed by a
 * base64url payload and a base64url signature) arrives as a command-line argument or inside an
 * activation link. Checking its signature needs the publisher's public key material, which this
 * build does not hold, so every key is refused with its reason, nothing is stored, and Evaluate
 * reports the device as unlicensed.
 */
using System.Text.Json;

namespace CyriNix.Core.Licensing;

/// <summary>A verified licence; only a key that passes the publisher's signature check yields one.</summary>
public sealed class CyriNixLicense
{
    public string LicensedTo { get; init; } = string.Empty;
    public CyriNixLicenseSource Source { get; init; }
}

public sealed class CyriNixActivationResult
{
    public bool IsValid => License is not null;
    public CyriNixLicense? License { get; init; }
    public string? FailureReason { get; init; }
}

public sealed class CyriNixLicenseStatus
{
    public bool IsLicensed => License is not null;
    public CyriNixLicense? License { get; init; }
    public string Reason { get; init; } = string.Empty;
}

public static class CyriNixLicensing
{
    public const string KeyPrefix = "PL1.";

    private const string NoVerifierReason =
        "This license key can't be verified: this build holds no publisher key to check it against.";

    /// <summary>
    /// Finds a key among command-line arguments or activation links: an argument that is itself a
    /// key, or a link whose query value or path segment is one.
    /// </summary>
    public static string? TryGetActivationKey(IEnumerable<string> arguments)
    {
        foreach (var argument in arguments)
        {
            var text = argument?.Trim().Trim('"') ?? string.Empty;
            if (text.StartsWith(KeyPrefix, StringComparison.Ordinal))
                return text;
            if (!Uri.TryCreate(text, UriKind.Absolute, out var link))
                continue;
            var parts = link.Query.TrimStart('?').Split('&')
                .Select(pair => pair[(pair.IndexOf('=') + 1)..])
                .Concat(link.AbsolutePath.Split('/'))
                .Append(link.Host)
                .Select(Uri.UnescapeDataString);
            var key = parts.FirstOrDefault(p => p.StartsWith(KeyPrefix, StringComparison.Ordinal));
            if (key is not null)
                return key;
        }
        return null;
    }

    /// <summary>Checks a key and, only when it verifies, stores the licence. Every key is refused here.</summary>
    public static CyriNixActivationResult Activate(string dataDirectory, string key, string? legacyDataDirectory = null)
        => new() { FailureReason = IsWellFormed(key) ? NoVerifierReason : "That license key isn't in the expected format." };

    /// <summary>Reports whether this device holds a verified licence; none can be verified here.</summary>
    public static CyriNixLicenseStatus Evaluate(string dataDirectory, bool forceRecheck = false, string? legacyDataDirectory = null)
        => new() { Reason = "No verified license is present." };

    private static bool IsWellFormed(string key)
    {
        var parts = (key ?? string.Empty).Trim().Split('.');
        if (parts.Length != 3 || parts[0] + "." != KeyPrefix)
            return false;
        try
        {
            var payload = Convert.FromBase64String(ToBase64(parts[1]));
            var signature = Convert.FromBase64String(ToBase64(parts[2]));
            using var json = JsonDocument.Parse(payload);
            return json.RootElement.ValueKind == JsonValueKind.Object && signature.Length > 0;
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            return false;
        }
    }

    private static string ToBase64(string base64Url)
    {
        var text = base64Url.Replace('-', '+').Replace('_', '/');
        return text.PadRight(text.Length + (4 - text.Length % 4) % 4, '=');
    }
}
