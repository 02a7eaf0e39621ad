/*
 * Checks a signed release manifest for a newer CyriNix build, downloads and verifies its installer
 * script, and builds the process launch for it. CheckForUpdateAsync fetches the manifest, has
 * SignedAppReleaseSigning verify it against the publisher key, and returns a CyriNixUpdatePlan.
 * PrepareUpdateAsync then downloads the script, compares its SHA-256 with the plan, and writes it
 * to a fresh temp folder. CreateUpdaterStartInfo turns the prepared result into a PowerShell or
 * bash launch that passes the pinned asset fields as arguments. Every public step re-runs
 * TryValidatePinnedPlan, so a plan edited between calls is rejected.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using SwarmCore.Abstractions.Packaging;

namespace CyriNix.Core.Services;

public sealed class CyriNixUpdateService
{
    /// <summary>
    /// Used whenever the caller passes a null or whitespace manifest URL to CheckForUpdateAsync.
    /// </summary>
    public const string DefaultManifestUrl = "https://updates.example/api/cyrinix/releases/latest";
    /// <summary>
    /// Cap of 1,048,576 bytes on the downloaded installer script, checked against both the
    /// Content-Length header and the bytes actually read.
    /// </summary>
    private const int MaxInstallerScriptBytes = 1024 * 1024;
    /// <summary>
    /// Web defaults give camelCase, case-insensitive property matching when the manifest JSON is
    /// read.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
	    /// <summary>
	    /// Shared by the manifest and script downloads; the service never disposes it, whether it
	    /// was supplied or created here.
	    /// </summary>
	    private readonly HttpClient _httpClient;
	    /// <summary>
	    /// PEM public key handed to SignedAppReleaseSigning when it checks the manifest; the
	    /// embedded key applies when none is supplied.
	    /// </summary>
	    private readonly string _publisherPublicKeyPem;

	    public CyriNixUpdateService(HttpClient? httpClient = null, string? publisherPublicKeyPem = null)
	    {
	        // A supplied client keeps its own timeout; only the client created here gets 10
	        // seconds.
	        _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
	        _publisherPublicKeyPem = string.IsNullOrWhiteSpace(publisherPublicKeyPem)
	            ? "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEIDAk61AZ3hMo2Ro7SQcocSIwoTNx\n2s1JuZnSzlN8ZXAB0Hqb7iA+qxEhb/XT0VMsuNL5ivlPFfaHrK5wJehybg==\n-----END PUBLIC KEY-----"
	            : publisherPublicKeyPem;
	    }

    /// <summary>
    /// Turns every failure into an Unavailable result carrying a message rather than throwing, so
    /// callers only have to check the result.
    /// </summary>
    public async Task<CyriNixUpdateCheckResult> CheckForUpdateAsync(
        CyriNixUpdatePlatform platform,
        string currentVersion,
        string? manifestUrl = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            using var response = await _httpClient.GetAsync(
                string.IsNullOrWhiteSpace(manifestUrl) ? DefaultManifestUrl : manifestUrl,
                cancellationToken);
            response.EnsureSuccessStatusCode();

            await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
            var manifest = await JsonSerializer.DeserializeAsync<SignedAppReleaseManifest>(stream, JsonOptions, cancellationToken);
            if (manifest == null)
            {
                return CyriNixUpdateCheckResult.Unavailable(currentVersion, "The update manifest was empty.");
            }

            // The name check is ordinal and case-sensitive, so "cyrinix" is rejected.
            if (!string.Equals(manifest.AppName, "CyriNix", StringComparison.Ordinal))
            {
                return CyriNixUpdateCheckResult.Unavailable(currentVersion, "The signed release manifest is not for CyriNix.");
            }

            var signedPlatform = ToSignedPlatform(platform);
            // A null plan means verification or platform lookup failed, and installPlanError holds
            // the reason.
            var installPlan = SignedAppReleaseSigning.TryBuildInstallPlan(manifest, signedPlatform, _publisherPublicKeyPem, out var installPlanError);
            if (installPlan == null)
            {
                return CyriNixUpdateCheckResult.Unavailable(currentVersion, installPlanError);
            }

            // The with expression copies the asset record, so the plan holds its own instance.
            var plan = new CyriNixUpdatePlan(platform, installPlan.ScriptUrl, installPlan.ScriptSha256, installPlan.Asset with { });
            if (!TryValidatePinnedPlan(plan, out var validationError))
            {
                return CyriNixUpdateCheckResult.Unavailable(currentVersion, validationError);
            }

            // Compares the release version in the manifest with the running version; an equal or
            // older release still returns a plan, with updateAvailable false.
            var updateAvailable = IsNewerVersion(plan.Asset.Version, currentVersion);
            return new CyriNixUpdateCheckResult(updateAvailable, currentVersion, plan.Asset.Version, plan, null);
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            return CyriNixUpdateCheckResult.Unavailable(currentVersion, ex.Message);
        }
    }

    /// <summary>
    /// Throws rather than returning a result: an invalid plan gives InvalidOperationException, and
    /// download or HTTP errors come from DownloadInstallerScriptAsync.
    /// </summary>
    public async Task<CyriNixPreparedUpdate> PrepareUpdateAsync(CyriNixUpdatePlan plan, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        if (!TryValidatePinnedPlan(plan, out var validationError))
        {
            throw new InvalidOperationException(validationError);
        }

        var scriptBytes = await DownloadInstallerScriptAsync(plan.ScriptUrl, cancellationToken);
        var actualScriptSha256 = PublisherSigning.Sha256Hex(scriptBytes);
        // The script is written to disk only after this hash check passes, so a mismatched
        // download never reaches the file system.
        if (!PublisherSigning.HashesMatch(plan.ScriptSha256, actualScriptSha256))
        {
            throw new InvalidOperationException(
                "The downloaded CyriNix updater does not match the publisher-signed checksum. It may have been tampered with — not installing.");
        }

        var scriptPath = await WriteInstallerScriptAsync(plan.Platform, scriptBytes, cancellationToken);
        return new CyriNixPreparedUpdate(plan, scriptPath);
    }

    /// <summary>
    /// Checks the script file and the plan again, because the prepared record may have been built
    /// or changed outside PrepareUpdateAsync.
    /// </summary>
    public static ProcessStartInfo CreateUpdaterStartInfo(CyriNixPreparedUpdate prepared)
    {
        ArgumentNullException.ThrowIfNull(prepared);
        if (string.IsNullOrWhiteSpace(prepared.ScriptPath) || !File.Exists(prepared.ScriptPath))
        {
            throw new FileNotFoundException("The verified local updater script is missing.", prepared.ScriptPath);
        }

        if (!TryValidatePinnedPlan(prepared.Plan, out var validationError))
        {
            throw new InvalidOperationException(validationError);
        }

        var asset = prepared.Plan.Asset;
        // Every platform that is not one of the two Windows values, including Mac, runs the script
        // through /bin/bash.
        var startInfo = prepared.Plan.Platform switch
        {
            CyriNixUpdatePlatform.Windows or CyriNixUpdatePlatform.WindowsArm64 => new ProcessStartInfo
            {
                FileName = "powershell.exe",
                UseShellExecute = false,
                CreateNoWindow = true
            },
            _ => new ProcessStartInfo
            {
                FileName = "/bin/bash",
                UseShellExecute = false
            }
        };

        if (prepared.Plan.Platform is CyriNixUpdatePlatform.Windows or CyriNixUpdatePlatform.WindowsArm64)
        {
            // NoProfile and ExecutionPolicy Bypass keep user profiles and the local policy from
            // changing whether or how the downloaded .ps1 runs.
            startInfo.ArgumentList.Add("-NoProfile");
            startInfo.ArgumentList.Add("-ExecutionPolicy");
            startInfo.ArgumentList.Add("Bypass");
            startInfo.ArgumentList.Add("-File");
            startInfo.ArgumentList.Add(prepared.ScriptPath);
            AddPinnedAssetArguments(startInfo, asset, windows: true);
        }
        else
        {
            // The script file is given only owner read and write, so bash runs it as an argument
            // rather than as an executable.
            startInfo.ArgumentList.Add(prepared.ScriptPath);
            AddPinnedAssetArguments(startInfo, asset, windows: false);
        }

        return startInfo;
    }

    public static string GetCurrentVersion()
    {
        // The entry assembly can be null under some hosts, so the service's own assembly is the
        // fallback.
        var assembly = Assembly.GetEntryAssembly() ?? typeof(CyriNixUpdateService).Assembly;
        var informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        // For example, an informational version "1.4.2+abc123" normalizes to "1.4.2"; with no
        // version attributes the result is "0.0.0".
        return NormalizeDisplayVersion(FirstNonEmpty(informationalVersion, assembly.GetName().Version?.ToString(), "0.0.0"));
    }

    /// <summary>
    /// Only x64 and Arm64 map to a platform; x86 and any other architecture throw.
    /// </summary>
    public static CyriNixUpdatePlatform ResolveWindowsPlatform(Architecture processArchitecture)
    {
        return processArchitecture switch
        {
            Architecture.X64 => CyriNixUpdatePlatform.Windows,
            Architecture.Arm64 => CyriNixUpdatePlatform.WindowsArm64,
            _ => throw new PlatformNotSupportedException($"Windows updates are published only for x64 and ARM64 processes, not {processArchitecture}.")
        };
    }

    private async Task<byte[]> DownloadInstallerScriptAsync(Uri scriptUrl, CancellationToken cancellationToken)
    {
        using var response = await _httpClient.GetAsync(scriptUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();
        // Rejects early when the server declares a size over the cap; a missing header leaves
        // ContentLength null, which is not greater than the cap, so the loop below does the
        // limiting.
        if (response.Content.Headers.ContentLength > MaxInstallerScriptBytes)
        {
            throw new InvalidOperationException("The updater script was unexpectedly large — not installing.");
        }
        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        using var buffer = new MemoryStream();
        var chunk = new byte[8192];
        int read;
        while ((read = await stream.ReadAsync(chunk.AsMemory(0, chunk.Length), cancellationToken)) > 0)
        {
            // Checked before writing each chunk, so the buffer never holds more than the cap; a
            // body of 1,048,577 bytes throws on its last chunk.
            if (buffer.Length + read > MaxInstallerScriptBytes)
            {
                throw new InvalidOperationException("The updater script was unexpectedly large — not installing.");
            }
            buffer.Write(chunk, 0, read);
        }
        return buffer.ToArray();
    }

    private static async Task<string> WriteInstallerScriptAsync(CyriNixUpdatePlatform platform, byte[] scriptBytes, CancellationToken cancellationToken)
    {
        // The "n" format gives 32 hex digits with no hyphens, so each update gets its own folder.
        var directory = Path.Combine(Path.GetTempPath(), $"cyrinix-update-{Guid.NewGuid():n}");
        if (OperatingSystem.IsWindows())
        {
            Directory.CreateDirectory(directory);
        }
        else
        {
            // On Unix the folder is owner-only (700).
            Directory.CreateDirectory(directory, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        var isWindows = platform is CyriNixUpdatePlatform.Windows or CyriNixUpdatePlatform.WindowsArm64;
        var scriptPath = Path.Combine(directory, isWindows ? "install.ps1" : "install.sh");

        await File.WriteAllBytesAsync(scriptPath, scriptBytes, cancellationToken);
        if (!OperatingSystem.IsWindows())
        {
            // Leaves the script owner read/write (600) and not executable.
            File.SetUnixFileMode(scriptPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }

        return scriptPath;
    }

    private static void AddPinnedAssetArguments(ProcessStartInfo startInfo, SignedAppReleaseAsset asset, bool windows)
    {
        // Option names and values are paired by index, so both arrays must keep the same five
        // entries in the same order.
        var optionNames = windows
            ? new[] { "-AssetUrl", "-AssetSha256", "-AssetVersion", "-AssetFileName", "-AssetPackageType" }
            : new[] { "--asset-url", "--asset-sha256", "--asset-version", "--asset-file-name", "--asset-package-type" };
        var values = new[] { asset.DownloadUrl, asset.Sha256, asset.Version, asset.FileName, asset.PackageType };
        for (var index = 0; index < optionNames.Length; index++)
        {
            startInfo.ArgumentList.Add(optionNames[index]);
            // ArgumentList passes each value as one argument, so spaces in a URL or file name need
            // no manual quoting.
            startInfo.ArgumentList.Add(values[index]);
        }
    }

    private static bool TryValidatePinnedPlan(CyriNixUpdatePlan plan, out string error)
    {
        error = string.Empty;
        // The script URL must be HTTPS, or HTTP to a loopback host, and carry a SHA-256 checksum.
        if (!IsHttpsOrLoopback(plan.ScriptUrl) || !SignedAppReleaseSigning.LooksLikeSha256(plan.ScriptSha256))
        {
            error = "The signed CyriNix release does not include a valid, checksummed installer script.";
            return false;
        }

        var asset = plan.Asset;
        if (string.IsNullOrWhiteSpace(asset.Version)
            || !Uri.TryCreate(asset.DownloadUrl, UriKind.Absolute, out var assetUri)
            || !IsHttpsOrLoopback(assetUri)
            || !SignedAppReleaseSigning.LooksLikeSha256(asset.Sha256)
            || string.IsNullOrWhiteSpace(asset.FileName)
            || !string.Equals(Path.GetFileName(asset.FileName), asset.FileName, StringComparison.Ordinal))
        {
            error = "The signed CyriNix release does not include complete pinned installer metadata for this platform.";
            return false;
        }

        // Mac accepts only "dmg"; every other platform accepts "exe" or "msi", with case ignored.
        var allowedPackageTypes = plan.Platform == CyriNixUpdatePlatform.Mac
            ? new[] { "dmg" }
            : new[] { "exe", "msi" };
        if (!allowedPackageTypes.Contains(asset.PackageType, StringComparer.OrdinalIgnoreCase))
        {
            error = $"The signed CyriNix release uses unsupported package type '{asset.PackageType}' for this platform.";
            return false;
        }

        return true;
    }

    private static bool IsHttpsOrLoopback(Uri uri)
    {
        // Plain HTTP passes only for loopback hosts such as localhost or 127.0.0.1.
        return uri.Scheme == Uri.UriSchemeHttps || (uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback);
    }

    /// <summary>
    /// Platforms without a signed-release counterpart throw ArgumentOutOfRangeException, which
    /// CheckForUpdateAsync turns into an Unavailable result.
    /// </summary>
    private static SignedAppReleasePlatform ToSignedPlatform(CyriNixUpdatePlatform platform)
    {
        return platform switch
        {
            CyriNixUpdatePlatform.Windows => SignedAppReleasePlatform.Windows,
            CyriNixUpdatePlatform.WindowsArm64 => SignedAppReleasePlatform.WindowsArm64,
            CyriNixUpdatePlatform.Mac => SignedAppReleasePlatform.Mac,
            _ => throw new ArgumentOutOfRangeException(nameof(platform))
        };
    }

    private static string FirstNonEmpty(params string[]? values)
    {
        // Returns the first value that is not null or whitespace, or an empty string when none is.
        return values?.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value)) ?? string.Empty;
    }

    /// <summary>
    /// Compares numerically when both versions parse, so "1.10.0" beats "1.9.0"; otherwise it falls
    /// back to comparing the raw strings, ordinal and case-insensitive.
    /// </summary>
    private static bool IsNewerVersion(string candidate, string current)
    {
        var normalizedCandidate = NormalizeVersion(candidate);
        var normalizedCurrent = NormalizeVersion(current);
        if (Version.TryParse(normalizedCandidate, out var candidateVersion)
            && Version.TryParse(normalizedCurrent, out var currentVersion))
        {
            return candidateVersion > currentVersion;
        }

        return string.Compare(candidate, current, StringComparison.OrdinalIgnoreCase) > 0;
    }

    private static string NormalizeDisplayVersion(string version)
    {
        return Version.TryParse(NormalizeVersion(version), out var parsed) ? parsed.ToString(3) : version;
    }

    private static string NormalizeVersion(string version)
    {
        // Strips leading 'v' or 'V' and cuts at the first '-' or '+', so "v1.2-beta+5" becomes
        // "1.2".
        var trimmed = version.Trim().TrimStart('v', 'V');
        var prefixEnd = trimmed.IndexOfAny(['-', '+']);
        if (prefixEnd >= 0)
        {
            trimmed = trimmed[..prefixEnd];
        }

        var parts = trimmed.Split('.', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length switch
        {
            0 => "0.0.0",
            1 => $"{parts[0]}.0.0",
            2 => $"{parts[0]}.{parts[1]}.0",
            _ => string.Join('.', parts.Take(4))
        };
    }
}

/// <summary>
/// The checked result of CheckForUpdateAsync, naming the installer script, its expected SHA-256 and
/// the release asset whose fields are passed to that script.
/// </summary>
public sealed record CyriNixUpdatePlan(CyriNixUpdatePlatform Platform, Uri ScriptUrl, string ScriptSha256, SignedAppReleaseAsset Asset);

/// <summary>
/// A plan together with the local path of its hash-verified script, as produced by
/// PrepareUpdateAsync.
/// </summary>
public sealed record CyriNixPreparedUpdate(CyriNixUpdatePlan Plan, string ScriptPath);
