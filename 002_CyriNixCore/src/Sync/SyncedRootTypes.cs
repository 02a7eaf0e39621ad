namespace CyriNix.Core.Sync;

/// <summary>Per-peer consent status for a synced root.</summary>
/// <param name="RootId">The imported root identifier.</param>
/// <param name="PeerDeviceId">The remote device.</param>
/// <param name="State">The peer's consent state.</param>
/// <param name="Detail">Human-readable detail.</param>
public sealed record SyncedRootPeerStatus(string RootId, string PeerDeviceId, string State, string Detail);

/// <summary>One reviewer's choice on a conflict — pick a device's copy (<see cref="MergedFile"/> null) or the merged file.</summary>
public sealed record SyncReviewChoice(string DeviceId, string? MergedFile = null);
