using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;
using CyriNix.Core.RemoteControl;
using CyriNix.StandIns;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyriNix.Tests;

/// <summary>Devices A and B, paired on loopback as CyriNixHost pairs them: B's data listener hands
/// envelopes to B's RemoteControlService, whose host supplies the in-memory desktop.</summary>
public class RemoteControlTests : IAsyncLifetime
{
    private const string A = "device-a", B = "device-b";
    private static readonly CancellationToken Ct = CancellationToken.None;
    private readonly string _dir = Directory.CreateTempSubdirectory("cyrinix-rc-").FullName;
    private readonly byte[] _secret = RandomNumberGenerator.GetBytes(32);
    private readonly InMemoryDesktop _desktop = new();
    private PairedPeerStore _peersA = null!, _peersB = null!;
    private LanListener _listenerB = null!;
    private RemoteControlService _a = null!, _b = null!;

    private string CapturesB => Path.Combine(_dir, "b", "remote-control-captures");

    public async Task InitializeAsync()
    {
        _peersA = Store("a");
        _peersB = Store("b");
        _b = Service(_peersB, B, () => _desktop);
        _listenerB = new LanListener(0, (env, remote, ct) => _b.HandleEnvelopeAsync(env, remote, ct),
            NullLogger<LanListener>.Instance, bindAddress: IPAddress.Loopback);
        await _listenerB.StartAsync(Ct);
        _a = Service(_peersA, A, null);
        _peersA.Upsert(new PairedPeer { DeviceId = B, DisplayName = "B", Platform = "linux", SharedSecret = _secret, LastKnownHost = "127.0.0.1", LastKnownDataPort = _listenerB.ActualPort });
        _peersB.Upsert(new PairedPeer { DeviceId = A, DisplayName = "A", Platform = "linux", SharedSecret = _secret, LastKnownHost = "127.0.0.1" });
    }

    public async Task DisposeAsync()
    {
        await _listenerB.DisposeAsync();
        _peersA.Dispose();
        _peersB.Dispose();
        Directory.Delete(_dir, true);
    }

    private PairedPeerStore Store(string device) =>
        new(Path.Combine(Directory.CreateDirectory(Path.Combine(_dir, device)).FullName, "peers.db"));

    private RemoteControlService Service(PairedPeerStore peers, string id, Func<IDesktopAutomation>? desktop) =>
        new(peers, new LanClient(NullLogger<LanClient>.Instance), NullLogger<RemoteControlService>.Instance,
            () => (id, id.ToUpperInvariant()), desktop, Path.Combine(_dir, id[^1..], "remote-control-captures"));

    [Fact]
    public async Task The_peer_keeps_a_capture_in_the_runs_folder()
    {
        var result = await _a.ExecuteAsync(B, "capture shot", ct: Ct);

        var capture = Path.Combine(CapturesB, result.RunId!, "shot.txt");
        Assert.Equal([new(1, "captured " + capture)], result.Output);
        Assert.True(File.Exists(capture));
    }

    [Fact]
    public async Task Poll_returns_only_what_is_new_and_cancel_ends_the_run()
    {
        var started = await _a.StartAsync(B, "click 1 1\nwait 1000\nkey enter\nwait 60000\nkey tab", Ct);
        Assert.Equal(RemoteControlStates.Running, started.State);

        var first = await _a.PollAsync(B, started.RunId!, 0, 5000, false, Ct);
        var second = await _a.PollAsync(B, started.RunId!, first.Last, 5000, false, Ct);
        var canceled = await _a.PollAsync(B, started.RunId!, second.Last, 5000, true, Ct);

        Assert.Equal([new(1, "clicked at 1,1")], first.Output);
        Assert.Equal(new RemoteControlOutput(2, "waited 1000 ms"), second.Output[0]);
        Assert.Equal(RemoteControlStates.Canceled, canceled.State);
        Assert.DoesNotContain("tab", _desktop.Keys);
    }

    [Fact]
    public async Task Refusals_carry_their_reason_and_an_untrusted_sender_gets_no_run()
    {
        var badScript = await _a.StartAsync(B, "click 1 1\njump 3", Ct);
        Assert.Equal((RemoteControlStates.Refused, "line 2: 'jump 3' is not a script step"), (badScript.State, badScript.Error));

        _b = Service(_peersB, B, null);
        var noDesktop = await _a.ExecuteAsync(B, "click 1 1", ct: Ct);
        Assert.Equal(RemoteControlStates.Refused, noDesktop.State);
        Assert.StartsWith("no-desktop-automation", noDesktop.Error);

        // An unpaired device, and A signing with a secret that is not the pairing secret.
        _b = Service(_peersB, B, () => _desktop);
        foreach (var sender in new[] { "device-c", A })
        {
            var env = new CyriNixEnvelope { Kind = EnvelopeKind.RemoteControlRequest, Nonce = Guid.NewGuid().ToString("N"), SenderDeviceId = sender, Body = JsonSerializer.Serialize(new RemoteControlRequestBody { RequestId = "r", Script = "click 3 3" }) };
            EnvelopeCodec.Sign(env, RandomNumberGenerator.GetBytes(32));
            Assert.Null(await _b.HandleEnvelopeAsync(env, new IPEndPoint(IPAddress.Loopback, 1), Ct));
        }
        Assert.Equal(0, _desktop.Clicks);
    }
}
