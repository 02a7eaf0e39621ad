/*
 * Code pairing and group introduction between devices on loopback, each wired as CyriNixHost
 * wires it: its own temp data directory and PairedPeerStore, a pairing LanListener handing every
 * envelope to PairingService.HandlePairingRequest, and a data LanListener handing introductions to
 * GroupPairingService, which expands the group whenever PairingService raises PeerPaired.
 */
using System.Net;
using CyriNix.Core.Pairing;
using CyriNix.Core.Protocol;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyriNix.Tests;

public sealed class PairingTests
{
    [Fact]
    public async Task Two_devices_pair_by_code_and_store_each_other_with_one_secret()
    {
        await using var a = await LanDevice.StartAsync("A");
        await using var b = await LanDevice.StartAsync("B");

        var code = a.Pairing.StartAdvertising();
        var paired = await b.PairWithAsync(a, code);

        var aSeesB = a.Peers.Get(b.Id)!;
        var bSeesA = b.Peers.Get(a.Id)!;
        Assert.Equal(a.Id, paired.DeviceId);
        Assert.Equal("B", aSeesB.DisplayName);
        Assert.Equal(32, bSeesA.SharedSecret.Length);
        Assert.Equal(aSeesB.SharedSecret, bSeesA.SharedSecret);
        Assert.Equal(("127.0.0.1", a.DataListener.ActualPort), (bSeesA.LastKnownHost, bSeesA.LastKnownDataPort));
        Assert.Equal(("127.0.0.1", b.DataListener.ActualPort), (aSeesB.LastKnownHost, aSeesB.LastKnownDataPort));
    }

    [Fact]
    public async Task A_wrong_code_or_a_closed_pairing_is_refused_and_stores_nothing()
    {
        await using var a = await LanDevice.StartAsync("A");
        await using var b = await LanDevice.StartAsync("B");

        var code = a.Pairing.StartAdvertising();
        var wrong = ((int.Parse(code) + 1) % 10000).ToString("D4");
        await Assert.ThrowsAsync<InvalidOperationException>(() => b.PairWithAsync(a, wrong));
        Assert.Empty(a.Peers.All());
        Assert.Empty(b.Peers.All());

        a.Pairing.StopAdvertising();
        Assert.False(a.Pairing.IsAdvertising);
        await Assert.ThrowsAsync<InvalidOperationException>(() => b.PairWithAsync(a, code));
        Assert.Empty(a.Peers.All());
        Assert.Empty(b.Peers.All());
    }

    [Fact]
    public async Task A_third_device_pairing_with_A_is_introduced_to_B()
    {
        await using var a = await LanDevice.StartAsync("A");
        await using var b = await LanDevice.StartAsync("B");
        await using var c = await LanDevice.StartAsync("C");
        // A group member that is offline is introduced first and does not stop the others.
        a.Peers.Upsert(new PairedPeer { DeviceId = "offline", DisplayName = "D", Platform = "test", SharedSecret = new byte[32], LastKnownHost = "127.0.0.1", LastKnownDataPort = 9 });

        await b.PairWithAsync(a, a.Pairing.StartAdvertising());
        await c.PairWithAsync(a, a.Pairing.StartAdvertising());

        // A's first introduction can reach C before C has stored A from the pairing answer; C then
        // sends no ack, and A retries once its 10-second wait for one has run out.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while ((b.Peers.Get(c.Id) is null || c.Peers.Get(b.Id) is null) && DateTime.UtcNow < deadline)
        {
            await Task.Delay(50);
        }
        var bSeesC = b.Peers.Get(c.Id);
        var cSeesB = c.Peers.Get(b.Id);
        Assert.NotNull(bSeesC);
        Assert.NotNull(cSeesB);
        Assert.Equal(bSeesC.SharedSecret, cSeesB.SharedSecret);
        Assert.NotEqual(a.Peers.Get(b.Id)!.SharedSecret, bSeesC.SharedSecret);
        Assert.Equal(c.DataListener.ActualPort, bSeesC.LastKnownDataPort);
        Assert.Equal(b.DataListener.ActualPort, cSeesB.LastKnownDataPort);
    }
}

/// <summary>One device's pairing pieces on loopback, in its own temp data directory.</summary>
internal sealed class LanDevice : IAsyncDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "cyrinix-lan-" + Guid.NewGuid().ToString("N"));

    public PairedPeerStore Peers { get; }
    public string Id { get; }
    public PairingService Pairing { get; }
    public GroupPairingService Group { get; }
    public LanListener PairingListener { get; }
    public LanListener DataListener { get; }

    private LanDevice(string name)
    {
        Peers = new PairedPeerStore(Path.Combine(_dir, "peers.db"));
        Id = Peers.GetOrCreateLocalDeviceId();
        var client = new LanClient(NullLogger<LanClient>.Instance);
        Pairing = new PairingService(Peers, client, NullLogger<PairingService>.Instance,
            senderInfo: () => (Id, name, "test", DataListener!.ActualPort));
        Group = new GroupPairingService(Peers, client, NullLogger<GroupPairingService>.Instance, () => (Id, name));
        Pairing.PeerPaired += peer => _ = Task.Run(() => Group.ExpandAfterPairAsync(peer));
        PairingListener = new LanListener(0, (env, remote, ct) => Task.FromResult(Pairing.HandlePairingRequest(env, remote)),
            NullLogger<LanListener>.Instance, idleReadTimeoutMs: 30000, bindAddress: IPAddress.Loopback);
        DataListener = new LanListener(0, (env, remote, ct) => env.Kind == EnvelopeKind.GroupPeerIntroduction
                ? Group.HandleEnvelopeAsync(env, remote, ct)
                : Task.FromResult<CyriNixEnvelope?>(null),
            NullLogger<LanListener>.Instance, bindAddress: IPAddress.Loopback);
    }

    public static async Task<LanDevice> StartAsync(string name)
    {
        var device = new LanDevice(name);
        await device.PairingListener.StartAsync(CancellationToken.None);
        await device.DataListener.StartAsync(CancellationToken.None);
        return device;
    }

    public Task<PairedPeer> PairWithAsync(LanDevice other, string code) =>
        Pairing.PairAsync("127.0.0.1", other.PairingListener.ActualPort, code);

    public async ValueTask DisposeAsync()
    {
        await PairingListener.DisposeAsync();
        await DataListener.DisposeAsync();
        Peers.Dispose();
        SqliteConnection.ClearAllPools();
        try { Directory.Delete(_dir, recursive: true); } catch (IOException) { }
    }
}
