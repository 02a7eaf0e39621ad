/*
 * Stands in for SwarmCore.Agent.BusinessDispatch of the maker's SwarmCore library (not available):
 * the messages a business adapter and a device receiver exchange. The adapter sends an operation
 * (an action plus its fingerprint); the receiver answers with its identity and, per operation, a
 * receipt. The fingerprint is the SHA-256 of the action's JSON, so a changed action under the same
 * operation id can be told apart from a retry.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SwarmCore.Agent.BusinessDispatch;

/// <summary>Who answers for an account, and whether it can take operations now.</summary>
public sealed record BusinessAdapterIdentity(
    string ReceiverId, string AccountId, string Sender, string Channel, bool Authenticated, bool Dispatchable);

/// <summary>One request from a business system, addressed to a target on a channel.</summary>
public sealed record BusinessAdapterAction
{
    public string MessageId { get; init; } = string.Empty;
    public string Channel { get; init; } = string.Empty;
    public string AccountId { get; init; } = string.Empty;
    public string OwnerUserId { get; init; } = string.Empty;
    public string Sender { get; init; } = string.Empty;
    public string Target { get; init; } = string.Empty;
    public string Subject { get; init; } = string.Empty;
    public string Body { get; init; } = string.Empty;
}

/// <summary>An action sent under an operation id, with the fingerprint of that action.</summary>
public sealed record BusinessAdapterOperation
{
    public string OperationId { get; init; } = string.Empty;
    public string Fingerprint { get; init; } = string.Empty;
    public BusinessAdapterAction? Action { get; init; }
}

/// <summary>The receiver's record of an operation: accepted, and whether its work succeeded.</summary>
public sealed record BusinessAdapterReceipt(
    string OperationId, string Fingerprint, string AccountId, string ReceiverId, bool Accepted, bool Success, string Reference);

public static class BusinessAdapterWire
{
    /// <summary>Lower-case hex SHA-256 of the action's JSON (web naming).</summary>
    public static string Fingerprint(BusinessAdapterAction action) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            JsonSerializer.Serialize(action, JsonSerializerOptions.Web)))).ToLowerInvariant();
}
