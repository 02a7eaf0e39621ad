using System.Text.Json.Serialization;

namespace CyriNix.Core.Clipboard;

/// <summary>
/// Body of a <c>clipboard.delete</c> envelope. Either names one history item by
/// <see cref="ItemId"/> or, with <see cref="ClearAll"/> set, asks the receiver to wipe its whole
/// history. The initiating device and an operation id travel along with the request.
/// </summary>
public sealed class ClipboardDeleteBody
{
    [JsonPropertyName("itemId")] public string? ItemId { get; init; }
    [JsonPropertyName("clearAll")] public bool ClearAll { get; init; }
    [JsonPropertyName("initiatorDeviceId")] public string InitiatorDeviceId { get; init; } = string.Empty;
    [JsonPropertyName("opId")] public string OperationId { get; init; } = string.Empty;
}
