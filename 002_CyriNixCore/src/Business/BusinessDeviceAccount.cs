/*
 * Immutable record of a business device account: its ids, allowed job ids, credential hash and
 * expiry, defaulting to enabled, limit 5, revision 1.
 */
using System.Security.Cryptography;
using System.Text.Json;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.Business;

public sealed record BusinessDeviceAccount(
    string AccountId,
    string OwnerUserId,
    string Sender,
    string ReceiverId,
    string PeerDeviceId,
    IReadOnlyList<string> AllowedJobIds,
    string CredentialHash,
    DateTimeOffset ExpiresAtUtc,
    bool Enabled = true,
    int DailyLimit = 5,
    int Revision = 1);
