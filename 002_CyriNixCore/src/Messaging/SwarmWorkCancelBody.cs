/*
 * Carries a work cancel request as JSON; when the JSON omits them, schemaVersion defaults to 1 and
 * workId to empty.
 */
using System.Text.Json.Serialization;

namespace CyriNix.Core.Messaging;

/// <summary>JSON body of a work cancel request.</summary>
public sealed class SwarmWorkCancelBody
{
    [JsonPropertyName("schemaVersion")]
    public int SchemaVersion { get; init; } = 1;

    [JsonPropertyName("workId")]
    public string WorkId { get; init; } = string.Empty;

    [JsonPropertyName("reason")]
    public string? Reason { get; init; }
}
