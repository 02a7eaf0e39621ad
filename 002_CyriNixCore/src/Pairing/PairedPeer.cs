/*
 * Describes one paired device: its fixed id and shared secret, its editable name, platform and
 * last known route, and its pairing and last-seen times, both of which default to when the record
 * was created.
 */
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Pairing;

public sealed class PairedPeer
{
    public required string DeviceId { get; init; }

    public required string DisplayName { get; set; }

    public required string Platform { get; set; }

    public required byte[] SharedSecret { get; init; }

    public string? LastKnownHost { get; set; }

    /// <summary>
    /// 43225 is the same value as CyriNixProtocol.DataPort.
    /// </summary>
    public int LastKnownDataPort { get; set; } = 43225;

    public DateTimeOffset PairedAtUtc { get; init; } = DateTimeOffset.UtcNow;

    public DateTimeOffset LastSeenUtc { get; set; } = DateTimeOffset.UtcNow;

    public bool TrustedForFileServe { get; set; }
}
