/*
 * What IPairingConfirmationService shows the user: the pairing code to compare and the device
 * asking to pair.
 */
namespace CyriNix.Core.Services;

public sealed record PairingConfirmationRequest(string Code, string PeerDeviceId, string PeerDisplayName, string PeerPlatform);
