using System.Text.Json.Serialization;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Typed DTOs for the agent-messaging control lane, serialized at the sync
/// boundary.
/// </summary>
public sealed class AgentMessageBody
{
    [JsonPropertyName("messageId")]
    public string MessageId { get; init; } = string.Empty;

    [JsonPropertyName("conversationId")]
    public string ConversationId { get; init; } = string.Empty;

    [JsonPropertyName("correlationId")]
    public string? CorrelationId { get; init; }

    [JsonPropertyName("kind")]
    public string Kind { get; init; } = "text";

    [JsonPropertyName("text")]
    public string Text { get; init; } = string.Empty;

    [JsonPropertyName("createdAtMs")]
    public long CreatedAtMs { get; init; }

    /// <summary>
    /// Lane/envelope protocol version the sender emitted (#37); 0 on messages
    /// predating versioning. Newer lanes (#14 structured statuses, #15 cancel,
    /// #36 web relay) gate on this so mixed old/new devices degrade by
    /// capability rather than by guarding individual affordances.
    /// </summary>
    [JsonPropertyName("laneVersion")]
    public int LaneVersion { get; init; }
}

/// <summary>
/// Structured receipt body. The sender waits for the matching
/// <c>messageId</c> and uses <see cref="Duplicate"/> to mark idempotent retries.
/// </summary>
public sealed class AgentMessageAckBody
{
    [JsonPropertyName("messageId")]
    public string MessageId { get; init; } = string.Empty;

    /// <summary>True for an idempotent redelivery / store conflict.</summary>
    [JsonPropertyName("duplicate")]
    public bool Duplicate { get; init; }

    /// <summary>Lane version the receiver supports (#37).</summary>
    [JsonPropertyName("laneVersion")]
    public int LaneVersion { get; init; } = 3;
}

/// <summary>Sent-message handle returned to the MCP tool caller.</summary>
public sealed record AgentMessageHandle(string MessageId, string ConversationId);

/// <summary>
/// An inbound peer message handed to the running <c>swarm agent</c> wrapping the
/// receiving coding session. Raised on <see cref="AgentTransportHost.MessageReceived"/>
/// and consumed by the runner's <c>await_peer_message</c> poller.
/// </summary>
public sealed class InboundAgentMessage
{
    public required string PeerDeviceId { get; init; }
    public required string PeerDisplayName { get; init; }
    public required string MessageId { get; init; }
    public required string ConversationId { get; init; }
    public string? CorrelationId { get; init; }
    public required string Kind { get; init; }
    public required string Text { get; init; }
    public DateTimeOffset ReceivedUtc { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Sender lane version (#37), or 0 when the message predates versioning.
    /// Receivers gate newer affordances on this; mixed old/new devices mean new
    /// lanes query the peer's version and fall back (see #14/#15/#36).
    /// </summary>
    public int LaneVersion { get; init; }

    /// <summary>True when the sender speaks lane 2+ (structured status reports, #14).</summary>
    public bool SupportsStatusReports => LaneVersion >= 2;

    /// <summary>True when the sender speaks lane 3+ (remote stop/cancel, #15).</summary>
    public bool SupportsRemoteCancel => LaneVersion >= 3;

    /// <summary>True when this inbound is an answer bound to one of our prompts.</summary>
    public bool IsReply => !string.IsNullOrEmpty(CorrelationId);
}
