/*
 * Stands in for the release-manifest records of SwarmCore.Abstractions.Packaging in the maker's
 * SwarmCore library (not available). A release feed answers one JSON manifest (web casing): the app
 * it is for, per platform the package to install and the installer script that installs it (each
 * pinned by SHA-256), and the publisher's signature over all of that (see SignedAppReleaseSigning).
 */
using System.Text.Json.Serialization;

namespace SwarmCore.Abstractions.Packaging;

/// <summary>Platforms a release publishes packages for.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<SignedAppReleasePlatform>))]
public enum SignedAppReleasePlatform
{
    Windows,
    WindowsArm64,
    Mac,
}

/// <summary>One platform's package, pinned by SHA-256.</summary>
public sealed record SignedAppReleaseAsset(
    SignedAppReleasePlatform Platform,
    string Version,
    string DownloadUrl,
    string Sha256,
    string FileName,
    string PackageType);

/// <summary>One platform's installer script, pinned by SHA-256.</summary>
public sealed record SignedAppReleaseInstaller(SignedAppReleasePlatform Platform, string ScriptUrl, string ScriptSha256);

/// <summary>The signed release manifest a feed serves.</summary>
public sealed record SignedAppReleaseManifest
{
    public string AppName { get; init; } = string.Empty;
    public IReadOnlyList<SignedAppReleaseAsset> Assets { get; init; } = [];
    public IReadOnlyList<SignedAppReleaseInstaller> Installers { get; init; } = [];

    /// <summary>Base64 ECDSA P-256 / SHA-256 signature (IEEE P1363 r|s) by the publisher; null when unsigned.</summary>
    public string? Signature { get; init; }
}

/// <summary>What a verified manifest says to install on one platform.</summary>
public sealed record SignedAppReleaseInstallPlan(Uri ScriptUrl, string ScriptSha256, SignedAppReleaseAsset Asset);
