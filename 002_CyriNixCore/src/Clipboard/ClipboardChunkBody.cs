using System.Text.Json.Serialization;

namespace CyriNix.Core.Clipboard;

/// <summary>
/// Body of a <c>clipboard.chunk</c> envelope: one base64-encoded slice of a transfer announced by
/// a <see cref="ClipboardManifestBody"/>, tagged with its zero-based index.
/// </summary>
public sealed class ClipboardChunkBody
{
    [JsonPropertyName("itemId")] public string ItemId { get; init; } = string.Empty;
    [JsonPropertyName("index")] public int Index { get; init; }
    [JsonPropertyName("data")] public string DataBase64 { get; init; } = string.Empty;
}
