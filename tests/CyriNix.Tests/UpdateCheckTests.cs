using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CyriNix.Core.Services;
using SwarmCore.Abstractions.Packaging;
using Xunit;

namespace CyriNix.Tests;

/// <summary>The update check against a release feed served on loopback, signed with a key the test makes.</summary>
public class UpdateCheckTests
{
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    [Fact]
    public async Task Signed_manifest_reports_the_update_and_prepares_its_pinned_script_unsigned_or_tampered_is_refused()
    {
        using var publisher = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var script = Encoding.UTF8.GetBytes("#!/bin/bash\necho installing\n");
        var served = new Dictionary<string, byte[]> { ["/install.sh"] = script };
        using var feed = new LoopbackHttp(path => served.TryGetValue(path, out var body) ? (200, body) : (404, []));
        var manifest = new SignedAppReleaseManifest
        {
            AppName = "CyriNix",
            Assets = [new(SignedAppReleasePlatform.Mac, "2.1.0", feed.BaseUrl + "/CyriNix-2.1.0.dmg", new string('a', 64), "CyriNix-2.1.0.dmg", "dmg")],
            Installers = [new(SignedAppReleasePlatform.Mac, feed.BaseUrl + "/install.sh", Convert.ToHexStringLower(SHA256.HashData(script)))],
        };
        var signed = manifest with
        {
            Signature = Convert.ToBase64String(publisher.SignData(JsonSerializer.SerializeToUtf8Bytes(manifest, Web), HashAlgorithmName.SHA256)),
        };
        served["/latest"] = JsonSerializer.SerializeToUtf8Bytes(signed, Web);
        served["/unsigned"] = JsonSerializer.SerializeToUtf8Bytes(manifest, Web);
        served["/tampered"] = JsonSerializer.SerializeToUtf8Bytes(
            signed with { Assets = [signed.Assets[0] with { DownloadUrl = feed.BaseUrl + "/other.dmg" }] }, Web);
        var updates = new CyriNixUpdateService(publisherPublicKeyPem: publisher.ExportSubjectPublicKeyInfoPem());

        var result = await updates.CheckForUpdateAsync(CyriNixUpdatePlatform.Mac, "2.0.3", feed.BaseUrl + "/latest");
        Assert.True(result.UpdateAvailable, result.Error);
        Assert.Equal("2.1.0", result.LatestVersion);
        var prepared = await updates.PrepareUpdateAsync(result.Plan!);
        try
        {
            Assert.Equal(script, File.ReadAllBytes(prepared.ScriptPath));
            Assert.Contains("--asset-url", CyriNixUpdateService.CreateUpdaterStartInfo(prepared).ArgumentList);
        }
        finally { Directory.Delete(Path.GetDirectoryName(prepared.ScriptPath)!, true); }

        // The same version is no update; the installer script must match its signed checksum.
        Assert.False((await updates.CheckForUpdateAsync(CyriNixUpdatePlatform.Mac, "2.1.0", feed.BaseUrl + "/latest")).UpdateAvailable);
        served["/install.sh"] = Encoding.UTF8.GetBytes("#!/bin/bash\necho swapped\n");
        var swapped = await Assert.ThrowsAsync<InvalidOperationException>(() => updates.PrepareUpdateAsync(result.Plan!));
        Assert.Contains("tampered", swapped.Message);

        var unsigned = await updates.CheckForUpdateAsync(CyriNixUpdatePlatform.Mac, "2.0.3", feed.BaseUrl + "/unsigned");
        Assert.False(unsigned.UpdateAvailable);
        Assert.Null(unsigned.Plan);
        Assert.Contains("not signed", unsigned.Error);
        var tampered = await updates.CheckForUpdateAsync(CyriNixUpdatePlatform.Mac, "2.0.3", feed.BaseUrl + "/tampered");
        Assert.Null(tampered.Plan);
        Assert.Contains("signature does not match", tampered.Error);
        // The key built into the app is not the test's, so the same signed feed is refused without the parameter.
        Assert.Contains("signature does not match", (await new CyriNixUpdateService().CheckForUpdateAsync(
            CyriNixUpdatePlatform.Mac, "2.0.3", feed.BaseUrl + "/latest")).Error);
    }
}
