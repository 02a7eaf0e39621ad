/*
 * Announces this device on the LAN and notes the devices that announce themselves. Every few
 * seconds, and at once on BroadcastNowAsync, one UDP datagram goes to the target (by default the
 * broadcast address on the discovery port): the magic CyriNixProtocol.DiscoveryMagic followed by the
 * JSON announcement built fresh by the caller's function. A receive loop on the discovery port
 * turns each datagram that starts with the magic into a DiscoveredDevice, whose host is the
 * datagram's source address. Beacons are unsigned: they only say where a device claims to be.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.Discovery;

public sealed class DiscoveryBeacon : IAsyncDisposable
{
    private static readonly byte[] Magic = Encoding.UTF8.GetBytes(CyriNixProtocol.DiscoveryMagic);
    private static readonly TimeSpan BeaconInterval = TimeSpan.FromSeconds(5);
    /// <summary>A device counts as visible for this long after its last beacon.</summary>
    private static readonly TimeSpan VisibleFor = TimeSpan.FromSeconds(20);

    private readonly ILogger<DiscoveryBeacon> _logger;
    private readonly Func<Announcement> _announcement;
    private readonly int _listenPort;
    private readonly IPEndPoint _target;
    private readonly ConcurrentDictionary<string, (DiscoveredDevice Device, DateTimeOffset SeenUtc)> _seen = new(StringComparer.Ordinal);
    private UdpClient? _udp;
    private CancellationTokenSource? _cts;
    private Task? _loops;

    /// <summary>
    /// listenPort 0 takes an ephemeral port (see ActualPort). A null target sends to the
    /// broadcast address on the discovery port.
    /// </summary>
    public DiscoveryBeacon(ILogger<DiscoveryBeacon> logger, Func<Announcement> announcement,
        int listenPort = CyriNixProtocol.DiscoveryPort, IPEndPoint? target = null)
    {
        _logger = logger;
        _announcement = announcement;
        _listenPort = listenPort;
        _target = target ?? new IPEndPoint(IPAddress.Broadcast, CyriNixProtocol.DiscoveryPort);
    }

    public event Action<DiscoveredDevice>? PeerDiscovered;

    public int ActualPort { get; private set; }

    /// <summary>Binds the discovery port (shared with other sockets) and starts receiving and beaconing.</summary>
    public Task StartAsync(CancellationToken ct)
    {
        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var udp = new UdpClient { EnableBroadcast = true };
        udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        udp.Client.Bind(new IPEndPoint(IPAddress.Any, _listenPort));
        _udp = udp;
        ActualPort = ((IPEndPoint)udp.Client.LocalEndPoint!).Port;
        _loops = Task.WhenAll(
            Task.Run(() => ReceiveLoopAsync(udp, _cts.Token)),
            Task.Run(() => BeaconLoopAsync(_cts.Token)));
        return Task.CompletedTask;
    }

    /// <summary>Sends one announcement now. Does nothing before StartAsync; a send error is only logged.</summary>
    public async Task BroadcastNowAsync(CancellationToken ct = default)
    {
        var udp = _udp;
        if (udp is null) return;
        byte[] payload = [.. Magic, .. JsonSerializer.SerializeToUtf8Bytes(_announcement())];
        try
        {
            await udp.SendAsync(payload, _target, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
        {
            _logger.LogDebug(ex, "Discovery beacon to {Target} failed.", _target);
        }
    }

    /// <summary>Devices heard from recently, newest beacon per device.</summary>
    public IEnumerable<DiscoveredDevice> CurrentlyVisible()
    {
        var since = DateTimeOffset.UtcNow - VisibleFor;
        return _seen.Values.Where(seen => seen.SeenUtc >= since).Select(seen => seen.Device).ToList();
    }

    private async Task BeaconLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            await BroadcastNowAsync(ct).ConfigureAwait(false);
            try { await Task.Delay(BeaconInterval, ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { break; }
        }
    }

    private async Task ReceiveLoopAsync(UdpClient udp, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            UdpReceiveResult datagram;
            try
            {
                datagram = await udp.ReceiveAsync(ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException)
            {
                break;
            }
            catch (SocketException ex)
            {
                _logger.LogDebug(ex, "Discovery receive failed; continuing.");
                continue;
            }

            var device = Parse(datagram.Buffer, datagram.RemoteEndPoint);
            // Our own broadcasts come back to us and are skipped.
            if (device is null || device.DeviceId == _announcement().DeviceId) continue;
            _seen[device.DeviceId] = (device, DateTimeOffset.UtcNow);
            try { PeerDiscovered?.Invoke(device); }
            catch (Exception ex) { _logger.LogWarning(ex, "PeerDiscovered handler failed for {Device}.", device.DisplayName); }
        }
    }

    private static DiscoveredDevice? Parse(byte[] datagram, IPEndPoint from)
    {
        if (!datagram.AsSpan().StartsWith(Magic)) return null;
        Announcement? announcement;
        try { announcement = JsonSerializer.Deserialize<Announcement>(datagram.AsSpan(Magic.Length)); }
        catch (JsonException) { return null; }
        if (announcement is null || string.IsNullOrWhiteSpace(announcement.DeviceId)) return null;
        return new DiscoveredDevice
        {
            DeviceId = announcement.DeviceId,
            DisplayName = announcement.DisplayName,
            Platform = announcement.Platform,
            Host = from.Address.ToString(),
            PairingPort = announcement.PairingPort,
            DataPort = announcement.DataPort,
            IsPairable = announcement.IsPairable,
        };
    }

    public async ValueTask DisposeAsync()
    {
        try { _cts?.Cancel(); } catch { }
        _udp?.Dispose();
        if (_loops is not null) { try { await _loops.ConfigureAwait(false); } catch { } }
        _cts?.Dispose();
    }

    /// <summary>What this device says about itself in each beacon.</summary>
    public sealed class Announcement
    {
        public string DeviceId { get; init; } = string.Empty;
        public string DisplayName { get; init; } = string.Empty;
        public string Platform { get; init; } = string.Empty;
        public int PairingPort { get; init; }
        public int DataPort { get; init; }
        public bool IsPairable { get; init; }
    }

    /// <summary>A device heard on the network, at the address its beacon came from.</summary>
    public sealed class DiscoveredDevice
    {
        public string DeviceId { get; init; } = string.Empty;
        public string DisplayName { get; init; } = string.Empty;
        public string Platform { get; init; } = string.Empty;
        public string Host { get; init; } = string.Empty;
        public int PairingPort { get; init; }
        public int DataPort { get; init; }
        public bool IsPairable { get; init; }
    }
}
