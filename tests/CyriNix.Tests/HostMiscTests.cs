/*
 * The host's remaining MCP tools end to end through the CyriNix.Mcp program against two paired
 * hosts: changing a peer's settings, fast-forwarding a peer's allowlisted git checkout, waking a
 * peer (its Wake-on-LAN target is a loopback UDP socket), live activity and diagnostics. Opens
 * sockets: run inside `unshare -n`.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using CyriNix.Core.Discovery;
using CyriNix.Core.Messaging;
using CyriNix.Core.Protocol;
using CyriNix.Core.Services;
using Xunit;

namespace CyriNix.Tests;

/// <summary>Two hosts whose Wake-on-LAN packets go to a loopback socket of the test's own.</summary>
public sealed class WakeHosts : TwoHosts, IAsyncLifetime
{
    public UdpClient WakeReceiver { get; } = new(new IPEndPoint(IPAddress.Loopback, 0));

    protected override void Configure(CyriNixHostOptions options) =>
        options.WakeOnLanTarget = (IPEndPoint)WakeReceiver.Client.LocalEndPoint!;

    public new async Task DisposeAsync()
    {
        await base.DisposeAsync();
        WakeReceiver.Dispose();
    }
}

public class HostMiscTests(WakeHosts hosts) : IClassFixture<WakeHosts>
{
    private HostDevice A => hosts.A;
    private HostDevice B => hosts.B;

    [Fact]
    public async Task Changes_a_peers_display_name()
    {
        var settings = new Dictionary<string, string> { ["display-name"] = "B-renamed", ["max-history-items"] = "many" };
        var answer = await A.CallAsync("update_peer_settings", new() { ["peer"] = B.Id, ["settings"] = settings });
        Assert.Equal("B-renamed", B.Host.LocalDisplayName);
        Assert.Equal("display-name", Assert.Single(answer.GetProperty("applied").EnumerateArray()).GetString());
        Assert.Equal("must-be-an-integer", HostDevice.Text(answer.GetProperty("rejected"), "max-history-items"));

        // A frame that fails its MAC does not use up its nonce, and a patch dated beyond the freshness
        // window is dropped.
        CyriNixEnvelope Patch(string name, string nonce, byte[] secret, TimeSpan age)
        {
            var env = new CyriNixEnvelope { Kind = EnvelopeKind.PeerSettingsPatch, Nonce = nonce, SenderDeviceId = A.Id,
                TimestampMs = (DateTimeOffset.UtcNow - age).ToUnixTimeMilliseconds(),
                Body = System.Text.Json.JsonSerializer.Serialize(new PeerSettingsPatchRequest { RequestId = nonce, Changes = new Dictionary<string, string> { ["display-name"] = name } }) };
            EnvelopeCodec.Sign(env, secret);
            return env;
        }
        var (secret, nonce, from) = (B.Host.Peers.Get(A.Id)!.SharedSecret, Guid.NewGuid().ToString("N"), new IPEndPoint(IPAddress.Loopback, 1));
        Assert.Null(await B.Host.PeerSettings.HandleEnvelopeAsync(Patch("B-forged", nonce, new byte[32], TimeSpan.Zero), from, default));
        Assert.NotNull(await B.Host.PeerSettings.HandleEnvelopeAsync(Patch("B-again", nonce, secret, TimeSpan.Zero), from, default));
        Assert.Null(await B.Host.PeerSettings.HandleEnvelopeAsync(Patch("B-old", Guid.NewGuid().ToString("N"), secret, TimeSpan.FromHours(1)), from, default));
        Assert.Equal("B-again", B.Host.LocalDisplayName);
    }

    [Fact]
    public async Task Fast_forwards_an_allowlisted_checkout_and_refuses_another_branch()
    {
        var root = Directory.CreateTempSubdirectory("cyrinix-repo-").FullName;
        try
        {
            string Git(string dir, params string[] args)
            {
                var start = new ProcessStartInfo("git") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
                foreach (var a in (string[])["-c", "user.name=t", "-c", "user.email=t@t", .. args]) start.ArgumentList.Add(a);
                using var git = Process.Start(start)!;
                var output = git.StandardOutput.ReadToEnd() + git.StandardError.ReadToEnd();
                git.WaitForExit();
                Assert.True(git.ExitCode == 0, output);
                return output.Trim();
            }
            Git(root, "init", "--quiet", "--bare", "-b", "main", "origin.git");
            Git(root, "clone", "--quiet", "origin.git", "work");
            var work = Path.Combine(root, "work");
            File.WriteAllText(Path.Combine(work, "a.txt"), "one");
            Git(work, "add", "a.txt");
            Git(work, "commit", "--quiet", "-m", "one");
            Git(work, "push", "--quiet", "origin", "main");
            Git(root, "clone", "--quiet", "origin.git", "checkout");
            var checkout = Path.Combine(root, "checkout");
            File.WriteAllText(Path.Combine(work, "a.txt"), "two");
            Git(work, "commit", "--quiet", "-am", "two");
            Git(work, "push", "--quiet", "origin", "main");
            var head = Git(work, "rev-parse", "HEAD");

            Assert.Equal(0, CyriNixCommandLine.TryRun(["--allow-checkout", checkout, "--allow-peer", "A", "--branch", "main"], B.DataDirectory, new StringWriter()));
            var refused = await A.CallAsync("request_repository_update", new() { ["peer"] = B.Id, ["target_id"] = "checkout", ["branch"] = "dev" });
            Assert.Equal("branch-not-allowed", HostDevice.Text(refused, "detail"));
            // A remote head other than the expected commit leaves the checkout as it was.
            var first = Git(checkout, "rev-parse", "HEAD");
            var unexpected = await A.CallAsync("request_repository_update", new() { ["peer"] = B.Id, ["target_id"] = "checkout", ["branch"] = "main", ["expected_commit"] = first });
            Assert.Equal(("unexpected-commit", "one"), (HostDevice.Text(unexpected, "detail"), File.ReadAllText(Path.Combine(checkout, "a.txt"))));
            var updated = await A.CallAsync("request_repository_update", new() { ["peer"] = B.Id, ["target_id"] = "checkout", ["branch"] = "main" });
            Assert.Equal(("fast-forwarded", head), (HostDevice.Text(updated, "detail"), HostDevice.Text(updated, "commit")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(checkout, "a.txt")));
        }
        finally { Directory.Delete(root, recursive: true); }
    }

    [Fact]
    public async Task Wakes_a_peer_at_its_remembered_address()
    {
        var unknown = await A.CallAsync("wake_peer", new() { ["peer"] = B.Id, ["wait_seconds"] = 0 });
        Assert.Equal(0, unknown.GetProperty("packetsSent").GetInt32());
        Assert.Contains("not known yet", HostDevice.Text(unknown, "summary"));

        WakeOnLan.Remember(A.Host.Peers, B.Id, ["aa-bb-cc-dd-ee-01"]);
        var sent = await A.CallAsync("wake_peer", new() { ["peer"] = B.Id, ["wait_seconds"] = 0 });
        Assert.Equal(3, sent.GetProperty("packetsSent").GetInt32());
        Assert.StartsWith("Sent Wake-on-LAN packets to ", HostDevice.Text(sent, "summary"));
        var packet = (await hosts.WakeReceiver.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(5))).Buffer;
        Assert.Equal([.. Enumerable.Repeat((byte)0xFF, 6), .. Enumerable.Repeat<byte[]>([0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0x01], 16).SelectMany(m => m)], packet);
    }

    [Fact]
    public async Task Shows_activity_and_diagnostics_without_credentials()
    {
        var activity = await A.CallAsync("live_activity");
        Assert.Contains(B.Id, activity.GetProperty("peers").EnumerateArray().Select(p => HostDevice.Text(p, "deviceId")));

        A.Host.Settings.UpsertAgentProviderProfile(A.Host.Settings.ResolveAgentProviderProfile("openai").WithCredential("sk-inline-secret-42"));
        var diagnostics = await A.CallAsync("diagnostics");
        Assert.DoesNotContain("sk-inline-secret-42", diagnostics.ToString());
        var profile = diagnostics.GetProperty("agentBridge").GetProperty("profiles").EnumerateArray().Single(p => HostDevice.Text(p, "id") == "openai");
        Assert.Equal("inline-redacted", HostDevice.Text(profile, "credentialKind"));
    }
}
