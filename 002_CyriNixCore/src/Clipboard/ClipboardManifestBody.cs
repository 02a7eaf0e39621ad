using System.Text.Json.Serialization;

namespace CyriNix.Core.Clipboard;

/// <summary>
/// Body of a <c>clipboard.manifest</c> envelope. The sender streams one of these before any
/// <c>clipboard.chunk</c> frames so the receiver can preallocate a buffer of exactly
/// <see cref="TotalBytes"/> and track which chunk indexes have landed.
/// </summary>
public sealed class ClipboardManifestBody
{
    [JsonPropertyName("itemId")] public string ItemId { get; init; } = string.Empty;
    [JsonPropertyName("originDeviceId")] public string OriginDeviceId { get; init; } = string.Empty;
    [JsonPropertyName("originDeviceName")] public string OriginDeviceName { get; init; } = string.Empty;
    [JsonPropertyName("kind")] public ClipboardKind Kind { get; init; }
    [JsonPropertyName("createdAtMs")] public long CreatedAtMs { get; init; }
    [JsonPropertyName("totalBytes")] public long TotalBytes { get; init; }
    [JsonPropertyName("totalChunks")] public int TotalChunks { get; init; }
    /// <summary>Optional file names for file kind (one per file when multi-file is enabled).</summary>
    [JsonPropertyName("fileNames")] public IReadOnlyList<string>? FileNames { get; init; }
    [JsonPropertyName("preview")] public string Preview { get; init; } = string.Empty;
    /// <summary>SHA-256 hex of the full assembled bytes for integrity check on the receiver.</summary>
    [JsonPropertyName("sha256")] public string Sha256Hex { get; init; } = string.Empty;
}
