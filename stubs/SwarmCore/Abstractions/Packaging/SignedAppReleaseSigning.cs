/*
 * Stands in for SwarmCore.Abstractions.Packaging.SignedAppReleaseSigning of the maker's SwarmCore
 * library (not available). Checks a release manifest against the publisher's public key before
 * anything in it is trusted. The signed bytes are the manifest serialized as JSON with web defaults
 * (camelCase) and its signature set to null; the signature is ECDSA P-256 over their SHA-256.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace SwarmCore.Abstractions.Packaging;

/// <summary>Verifies signed release manifests and reads the install plan out of them.</summary>
public static class SignedAppReleaseSigning
{
    private static readonly JsonSerializerOptions SignedJson = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// The package and installer script for <paramref name="platform"/> when the manifest carries a
    /// valid signature by the key in <paramref name="publisherPublicKeyPem"/>; otherwise null and why.
    /// </summary>
    public static SignedAppReleaseInstallPlan? TryBuildInstallPlan(
        SignedAppReleaseManifest manifest,
        SignedAppReleasePlatform platform,
        string publisherPublicKeyPem,
        out string error)
    {
        if (string.IsNullOrWhiteSpace(manifest.Signature))
        {
            error = "The release manifest is not signed.";
            return null;
        }
        if (!VerifySignature(manifest, publisherPublicKeyPem))
        {
            error = "The release manifest's signature does not match the publisher key. It may have been tampered with.";
            return null;
        }
        var asset = manifest.Assets.FirstOrDefault(a => a.Platform == platform);
        var installer = manifest.Installers.FirstOrDefault(i => i.Platform == platform);
        if (asset is null || installer is null)
        {
            error = $"The signed release has no package for {platform}.";
            return null;
        }
        if (!Uri.TryCreate(installer.ScriptUrl, UriKind.Absolute, out var scriptUrl))
        {
            error = "The signed release names no valid installer script address.";
            return null;
        }
        error = string.Empty;
        return new SignedAppReleaseInstallPlan(scriptUrl, installer.ScriptSha256, asset);
    }

    /// <summary>True for 64 hexadecimal digits.</summary>
    public static bool LooksLikeSha256(string? value) =>
        value is { Length: 64 } && value.All(char.IsAsciiHexDigit);

    private static bool VerifySignature(SignedAppReleaseManifest manifest, string publisherPublicKeyPem)
    {
        try
        {
            using var key = ECDsa.Create();
            key.ImportFromPem(publisherPublicKeyPem);
            var signed = JsonSerializer.SerializeToUtf8Bytes(manifest with { Signature = null }, SignedJson);
            return key.VerifyData(signed, Convert.FromBase64String(manifest.Signature!.Trim()), HashAlgorithmName.SHA256);
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException or CryptographicException)
        {
            return false;
        }
    }
}
