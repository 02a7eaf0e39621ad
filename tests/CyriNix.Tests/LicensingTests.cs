using System.Text;
using CyriNix.Core.Licensing;
using Xunit;

namespace CyriNix.Tests;

public class LicensingTests
{
    private static string B64(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    [Fact]
    public void Finds_a_key_in_an_argument_or_an_activation_link_only()
    {
        Assert.Equal("PL1.abc.def", CyriNixLicensing.TryGetActivationKey(["--headless", "PL1.abc.def"]));
        Assert.Equal("PL1.abc.def", CyriNixLicensing.TryGetActivationKey(["cyrinix://activate?key=PL1.abc.def"]));
        Assert.Null(CyriNixLicensing.TryGetActivationKey(["--data-dir", "/tmp/x", "https://example.com/?q=1"]));
    }

    [Fact]
    public void Refuses_every_key_stores_nothing_and_stays_unlicensed()
    {
        var dataDir = Directory.CreateTempSubdirectory("cyrinix-lic-").FullName;
        try
        {
            var malformed = CyriNixLicensing.Activate(dataDir, "PL1.not-a-key");
            var wellFormed = CyriNixLicensing.Activate(dataDir,
                "PL1." + B64(Encoding.UTF8.GetBytes("{\"licensedTo\":\"Test\"}")) + "." + B64(new byte[64]));

            Assert.False(malformed.IsValid);
            Assert.Contains("format", malformed.FailureReason);
            Assert.False(wellFormed.IsValid);
            Assert.Contains("verified", wellFormed.FailureReason);
            Assert.Empty(Directory.EnumerateFileSystemEntries(dataDir));
            Assert.False(CyriNixLicensing.Evaluate(dataDir).IsLicensed);
        }
        finally
        {
            Directory.Delete(dataDir, true);
        }
    }
}
