/*
 * Wake-on-LAN for paired devices. A device reports its own hardware (MAC) addresses in its
 * capability catalogue; the other side remembers them per peer in PairedPeerStore's key-value
 * settings, or learns one from the ARP cache of the peer's last host. SendAsync sends each
 * address's magic packet (six 0xFF bytes, then the address sixteen times) to the target, by
 * default the broadcast address on UDP port 9. Addresses are kept as "AA:BB:CC:DD:EE:FF".
 */
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using CyriNix.Core.Pairing;

namespace CyriNix.Core.Discovery;

public static class WakeOnLan
{
    private const string SettingPrefix = "wake-addresses:";
    private const int CopiesPerAddress = 3;
    private static readonly Regex MacPattern = new(@"\b[0-9A-Fa-f]{1,2}([:-])(?:[0-9A-Fa-f]{1,2}\1){4}[0-9A-Fa-f]{1,2}\b");

    /// <summary>This machine's wakeable adapters: physical, non-loopback, with a 6-byte address.</summary>
    public static IReadOnlyList<string> LocalWakeAddresses() =>
        NetworkInterface.GetAllNetworkInterfaces()
            .Where(nic => nic.NetworkInterfaceType is not (NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel))
            .OrderBy(nic => nic.OperationalStatus == OperationalStatus.Up ? 0 : 1)
            .Select(nic => Normalize(Convert.ToHexString(nic.GetPhysicalAddress().GetAddressBytes())))
            .OfType<string>()
            .Distinct()
            .ToList();

    /// <summary>Replaces the peer's remembered addresses; an empty or invalid list keeps the old ones.</summary>
    public static void Remember(PairedPeerStore peers, string deviceId, IEnumerable<string> addresses)
    {
        var valid = addresses.Select(Normalize).OfType<string>().Distinct().ToList();
        if (valid.Count > 0) peers.SetSetting(SettingPrefix + deviceId, string.Join(",", valid));
    }

    public static IReadOnlyList<string> Remembered(PairedPeerStore peers, string deviceId) =>
        (peers.GetSetting(SettingPrefix + deviceId) ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries);

    public static void Forget(PairedPeerStore peers, string deviceId) => peers.DeleteSetting(SettingPrefix + deviceId);

    /// <summary>The hardware address the ARP cache holds for an IP host, or null.</summary>
    public static string? TryResolveFromArp(string? host)
    {
        if (!IPAddress.TryParse(host, out var ip)) return null;
        var text = ip.ToString();
        try
        {
            var table = File.Exists("/proc/net/arp") ? File.ReadAllText("/proc/net/arp") : RunArp(text);
            var line = table.Split('\n').FirstOrDefault(l =>
                l.Split(' ', StringSplitOptions.RemoveEmptyEntries).Any(field => field.Trim('(', ')') == text));
            var match = line is null ? null : MacPattern.Match(line);
            return match is { Success: true } ? Normalize(match.Value) : null;
        }
        catch (Exception ex) when (ex is IOException or System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Sends each valid address's magic packet a few times to the target (null: broadcast, port 9)
    /// and returns how many packets left.
    /// </summary>
    public static async Task<int> SendAsync(IReadOnlyList<string> addresses, CancellationToken ct = default, IPEndPoint? target = null)
    {
        var to = target ?? new IPEndPoint(IPAddress.Broadcast, 9);
        using var udp = new UdpClient(to.AddressFamily) { EnableBroadcast = true };
        var sent = 0;
        foreach (var address in addresses.Select(Normalize).OfType<string>())
        {
            var mac = Convert.FromHexString(address.Replace(":", string.Empty));
            var packet = new byte[6 + 16 * 6];
            packet.AsSpan(0, 6).Fill(0xFF);
            for (var i = 1; i <= 16; i++) mac.CopyTo(packet, i * 6);
            for (var copy = 0; copy < CopiesPerAddress; copy++)
            {
                try
                {
                    await udp.SendAsync(packet, to, ct).ConfigureAwait(false);
                    sent++;
                }
                catch (SocketException) { }
            }
        }
        return sent;
    }

    /// <summary>
    /// "aa-bb-cc-dd-ee-ff", "a:b:c:d:e:f" (macOS arp) or twelve hex digits become
    /// "AA:BB:CC:DD:EE:FF"; anything else, and the all-zero address, gives null.
    /// </summary>
    private static string? Normalize(string? address)
    {
        if (string.IsNullOrWhiteSpace(address)) return null;
        var parts = address.Trim().Split(':', '-');
        if (parts.Length == 1 && parts[0].Length == 12) parts = parts[0].Chunk(2).Select(c => new string(c)).ToArray();
        if (parts.Length != 6 || parts.Any(p => p.Length is 0 or > 2 || !p.All(Uri.IsHexDigit))) return null;
        var normalized = string.Join(":", parts.Select(p => p.PadLeft(2, '0').ToUpperInvariant()));
        return normalized == "00:00:00:00:00:00" ? null : normalized;
    }

    private static string RunArp(string ip)
    {
        using var arp = Process.Start(new ProcessStartInfo("arp", OperatingSystem.IsWindows() ? $"-a {ip}" : $"-n {ip}")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        });
        if (arp is null) return string.Empty;
        var output = arp.StandardOutput.ReadToEnd();
        arp.WaitForExit(2000);
        return output;
    }
}
