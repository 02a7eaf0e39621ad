/*
 * Discovery beacons and Wake-on-LAN packets on loopback: every target is 127.0.0.1, passed in as
 * the production code allows.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using CyriNix.Core.Discovery;
using CyriNix.Core.Pairing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyriNix.Tests;

public sealed class DiscoveryTests
{
    [Fact]
    public async Task A_beacon_is_seen_with_its_ports_and_pairable_flag_and_a_datagram_without_the_magic_is_ignored()
    {
        // B's own beacons go to the discard port on loopback.
        await using var b = new DiscoveryBeacon(NullLogger<DiscoveryBeacon>.Instance,
            () => new DiscoveryBeacon.Announcement { DeviceId = "device-b" }, listenPort: 0,
            target: new IPEndPoint(IPAddress.Loopback, 9));
        var seen = new TaskCompletionSource<DiscoveryBeacon.DiscoveredDevice>(TaskCreationOptions.RunContinuationsAsynchronously);
        b.PeerDiscovered += device => seen.TrySetResult(device);
        await b.StartAsync(CancellationToken.None);
        var bAddress = new IPEndPoint(IPAddress.Loopback, b.ActualPort);

        // Same length of prefix as the magic, but not the magic.
        byte[] unmarked = [.. "PBUDDY0"u8, .. JsonSerializer.SerializeToUtf8Bytes(new DiscoveryBeacon.Announcement { DeviceId = "rogue" })];
        using (var raw = new UdpClient()) await raw.SendAsync(unmarked, bAddress);

        await using var a = new DiscoveryBeacon(NullLogger<DiscoveryBeacon>.Instance, () => new DiscoveryBeacon.Announcement
        {
            DeviceId = "device-a",
            DisplayName = "A",
            Platform = "test",
            PairingPort = 41001,
            DataPort = 41002,
            IsPairable = true,
        }, listenPort: 0, target: bAddress);
        await a.StartAsync(CancellationToken.None);

        var found = await seen.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(("device-a", "A", "127.0.0.1", 41001, 41002, true),
            (found.DeviceId, found.DisplayName, found.Host, found.PairingPort, found.DataPort, found.IsPairable));
        Assert.Equal(new[] { "device-a" }, b.CurrentlyVisible().Select(d => d.DeviceId));
    }

    [Fact]
    public async Task Remembered_hardware_addresses_give_magic_packets_at_the_set_target()
    {
        var dir = Path.Combine(Path.GetTempPath(), "cyrinix-wol-" + Guid.NewGuid().ToString("N"));
        using var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        try
        {
            using (var peers = new PairedPeerStore(Path.Combine(dir, "peers.db")))
            {
                WakeOnLan.Remember(peers, "peer", new[] { "0a-1b-2c-3d-4e-5f", "not-a-mac" });
                var remembered = WakeOnLan.Remembered(peers, "peer");
                Assert.Equal(new[] { "0A:1B:2C:3D:4E:5F" }, remembered);

                var sent = await WakeOnLan.SendAsync(remembered, CancellationToken.None, (IPEndPoint)receiver.Client.LocalEndPoint!);
                Assert.True(sent > 0);
                for (var i = 0; i < sent; i++)
                {
                    var packet = (await receiver.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(5))).Buffer;
                    Assert.Equal(102, packet.Length);
                    Assert.All(packet.Take(6), x => Assert.Equal(0xFF, x));
                    Assert.All(packet.Skip(6).Chunk(6), mac => Assert.Equal(new byte[] { 0x0A, 0x1B, 0x2C, 0x3D, 0x4E, 0x5F }, mac));
                }

                WakeOnLan.Forget(peers, "peer");
                Assert.Empty(WakeOnLan.Remembered(peers, "peer"));
            }
        }
        finally
        {
            SqliteConnection.ClearAllPools();
            Directory.Delete(dir, recursive: true);
        }
    }
}
