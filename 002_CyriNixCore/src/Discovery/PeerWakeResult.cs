/*
 * The answer to a Wake-on-LAN request for a paired device: which hardware addresses were targeted,
 * how many packets left, whether the device was seen again within the wait, and a sentence for
 * the user.
 */
namespace CyriNix.Core.Discovery;

public sealed class PeerWakeResult
{
    public string PeerDeviceId { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string Summary { get; init; } = string.Empty;
    public IReadOnlyList<string> Addresses { get; init; } = Array.Empty<string>();
    public int PacketsSent { get; init; }
    public bool Online { get; init; }
}
