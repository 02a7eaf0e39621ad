using System.Security.Cryptography;
using CyriNix.Core.Messaging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Services;
using Microsoft.Extensions.Logging.Abstractions;
using SwarmCore.Secrets;
using Xunit;

namespace CyriNix.Tests;

/// <summary>Maintenance command line, settings in peers.db, credentials at rest, crash reports.</summary>
public class SettingsTests : IDisposable
{
    private readonly string _dataDir = Directory.CreateTempSubdirectory("cyrinix-settings-").FullName;

    public void Dispose() => Directory.Delete(_dataDir, true);

    private PairedPeerStore OpenStore() => new(Path.Combine(_dataDir, "peers.db"));

    /// <summary>An OS key store for the test: AES-GCM under a key held in memory.</summary>
    private sealed class MemoryKeyStore : IOsKeyStore
    {
        private readonly byte[] _key = RandomNumberGenerator.GetBytes(32);
        public bool IsAvailable => true;
        public byte[] Wrap(byte[] data)
        {
            var sealedData = new byte[28 + data.Length];
            RandomNumberGenerator.Fill(sealedData.AsSpan(0, 12));
            using var aes = new AesGcm(_key, 16);
            aes.Encrypt(sealedData.AsSpan(0, 12), data, sealedData.AsSpan(28), sealedData.AsSpan(12, 16));
            return sealedData;
        }
        public byte[] Unwrap(byte[] sealedData)
        {
            var data = new byte[sealedData.Length - 28];
            using var aes = new AesGcm(_key, 16);
            aes.Decrypt(sealedData.AsSpan(0, 12), sealedData.AsSpan(28), sealedData.AsSpan(12, 16), data);
            return data;
        }
    }

    private int? Run(StringWriter output, params string[] args) => CyriNixCommandLine.TryRun(args, _dataDir, output);

    [Fact]
    public void Allow_checkout_allowlists_merges_on_rerun_and_lists()
    {
        using (var store = OpenStore())
            store.Upsert(new PairedPeer { DeviceId = "dev-laptop", DisplayName = "Laptop", Platform = "windows", SharedSecret = new byte[32] });
        var repo = Directory.CreateDirectory(Path.Combine(_dataDir, "Repo")).FullName;
        var output = new StringWriter();

        Assert.Null(Run(output, "--minimized"));
        Assert.Equal(0, Run(output, "--allow-checkout", repo, "--allow-peer", "Laptop", "--branch", "main"));
        Assert.Equal(0, Run(output, "--allow-checkout=" + repo, "--branch=dev,main"));
        Assert.Equal(0, Run(output = new StringWriter(), "--list-checkouts"));
        Assert.Equal($"repo: {repo} enabled=True peers=[dev-laptop] branches=[main, dev] job=repo-script-repo", output.ToString().Trim());

        // A missing checkout exits 2; an unknown peer exits 3 and writes nothing.
        Assert.Equal(2, Run(output, "--allow-checkout", Path.Combine(_dataDir, "missing")));
        Assert.Equal(2, Run(output, "--allow-checkout"));
        var other = Directory.CreateDirectory(Path.Combine(_dataDir, "Other")).FullName;
        Assert.Equal(3, Run(output = new StringWriter(), "--allow-checkout", other, "--allow-peer", "Laptop,Phone"));
        Assert.Contains("Not paired with: Phone. Paired devices: Laptop (dev-laptop)", output.ToString());
        using (var store = OpenStore())
            Assert.Equal(["repo"], new AppSettings(store).RepositoryUpdateTargets.Select(t => t.Id));
    }

    [Fact]
    public void Settings_survive_a_reopen_and_inline_credentials_are_kept_protected()
    {
        using (var store = OpenStore())
        {
            // The Linux host's default: no OS key store, so inline credentials are kept as marked plaintext.
            var settings = new AppSettings(store);
            settings.MaxHistoryItems = 250;
            settings.AutoDeleteMode = AutoDeleteMode.After30Days;
            settings.DefaultAgentExecutionMode = "default";
            settings.VendorSupportFormUrl = " http://127.0.0.1:9/form ";
            settings.UpsertAgentProviderProfile(settings.ResolveAgentProviderProfile("openai").WithCredential("sk-inline-123"));
            settings.UpsertAgentProviderProfile(settings.ResolveAgentProviderProfile("claude-api").WithCredential("$MY_ANTHROPIC_KEY"));
            Assert.Contains("\"pt:sk-inline-123\"", store.GetSetting("agent_provider_profiles"));
            Assert.Equal(0, settings.ProtectStoredCredentials());
        }

        var keyStore = new MemoryKeyStore();
        using (var store = OpenStore())
        {
            var settings = new AppSettings(store, null, new EnvelopeSecretProtector(keyStore, NullLogger<EnvelopeSecretProtector>.Instance));
            Assert.Equal(250, settings.MaxHistoryItems);
            Assert.Equal(AutoDeleteMode.After30Days, settings.AutoDeleteMode);
            Assert.Equal("headless", settings.DefaultAgentExecutionMode);
            Assert.Equal("http://127.0.0.1:9/form", settings.VendorSupportFormUrl);
            // With a key store, as on Windows at host start, the stored plaintext is sealed.
            Assert.Equal(1, settings.ProtectStoredCredentials());
            var raw = store.GetSetting("agent_provider_profiles")!;
            Assert.DoesNotContain("sk-inline-123", raw);
            Assert.Contains("\"v1:", raw);
            Assert.Contains("\"$MY_ANTHROPIC_KEY\"", raw);
        }

        using (var store = OpenStore())
        {
            var settings = new AppSettings(store, null, new EnvelopeSecretProtector(keyStore, NullLogger<EnvelopeSecretProtector>.Instance));
            Assert.Equal("sk-inline-123", settings.ResolveAgentProviderProfile("openai").Credential);
            // A profile saved with the empty placeholder keeps its sealed credential.
            settings.UpsertAgentProviderProfile(settings.ResolveAgentProviderProfile("openai").WithCredential(""));
            Assert.Equal("sk-inline-123", settings.ResolveAgentProviderProfile("openai").Credential);
            Assert.Equal("MY_ANTHROPIC_KEY", settings.ResolveAgentProviderProfile("claude-api").CredentialEnvironmentVariable);
            // Without the key store the sealed credential cannot be read.
            Assert.ThrowsAny<CryptographicException>(() => new AppSettings(store).AgentProviderProfiles);
        }
    }

    [Fact]
    public async Task A_crash_is_spooled_under_the_data_directory_and_dispatched_to_the_support_form()
    {
        using var form = new LoopbackHttp(_ => (200, []));
        using var store = OpenStore();
        var settings = new AppSettings(store) { VendorSupportFormUrl = form.BaseUrl + "/support/form" };
        CyriNixCrashReporter.Spool(_dataDir, new InvalidOperationException("the tray crashed"), "CyriNix test");
        var spool = Path.Combine(_dataDir, "crashes");
        Assert.Single(Directory.GetFiles(spool));

        // Reporting switched off keeps the report here and sends nothing.
        settings.AutomaticCrashReportingEnabled = false;
        Assert.Equal(0, (await CyriNixCrashReporter.DispatchPendingAsync(_dataDir, settings, "1.4.2.0", "linux-x64")).Submitted);
        Assert.Empty(form.Requests);

        settings.AutomaticCrashReportingEnabled = true;
        var result = await CyriNixCrashReporter.DispatchPendingAsync(_dataDir, settings, "1.4.2.0", "linux-x64");
        Assert.Equal(1, result.Submitted);
        var (method, path, body) = Assert.Single(form.Requests);
        Assert.Equal(("POST", "/support/form"), (method, path));
        Assert.Contains("the+tray+crashed", body);
        Assert.Contains("version=1.4.2", body);
        Assert.Empty(Directory.GetFiles(spool));
    }
}
