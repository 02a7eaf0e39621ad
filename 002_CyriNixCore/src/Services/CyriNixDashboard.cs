/*
 * Shared presentation helpers for the Control Center dashboards: whether a paired device counts as
 * online (a known route and authenticated contact within two minutes, the rule the control
 * channel's peer list uses), a shortened id for display, and the indented JSON shown as a row's raw
 * detail.
 */
using System.Text.Json;
using CyriNix.Core.Pairing;

namespace CyriNix.Core.Services;

/// <summary>Presentation helpers shared by the dashboard models.</summary>
public static class CyriNixDashboard
{
    private static readonly TimeSpan OnlineWindow = TimeSpan.FromMinutes(2);
    private static readonly JsonSerializerOptions RawJsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    /// <summary>True when the peer has a known route and was last seen less than two minutes ago.</summary>
    public static bool IsOnline(PairedPeer peer) =>
        peer.LastKnownHost is not null && DateTimeOffset.UtcNow - peer.LastSeenUtc < OnlineWindow;

    /// <summary>The first <paramref name="length"/> characters of <paramref name="id"/>.</summary>
    public static string ShortId(string id, int length) =>
        string.IsNullOrEmpty(id) || id.Length <= length ? id ?? string.Empty : id[..length];

    /// <summary>Indented camelCase JSON of <paramref name="value"/>.</summary>
    public static string ToJson(object value) => JsonSerializer.Serialize(value, RawJsonOptions);
}
