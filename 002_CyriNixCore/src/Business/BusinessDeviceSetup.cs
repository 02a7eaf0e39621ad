/*
 * Immutable positional records that hold setup values, one for a device account and one for HTTPS.
 */
namespace CyriNix.Core.Business;
/// <summary>
/// Omitted trailing arguments default to Enabled true, DailyLimit 5 and ExpectedRevision 0.
/// </summary>
public sealed record BusinessDeviceAccountSetup(
    string AccountId,
    string OwnerUserId,
    string Sender,
    string PeerDeviceId,
    IReadOnlyList<string> AllowedJobIds,
    string Credential,
    DateTimeOffset ExpiresAtUtc,
    bool Enabled = true,
    int DailyLimit = 5,
    int ExpectedRevision = 0);
/// <summary>
/// Port falls back to 43228 when the caller passes only a thumbprint.
/// </summary>
public sealed record BusinessDeviceHttpsSetup(
    string CertificateThumbprint,
    int Port = 43228);
