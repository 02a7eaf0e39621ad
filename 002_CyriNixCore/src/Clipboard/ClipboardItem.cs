using System.Text.Json.Serialization;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.Clipboard;

/// <summary>
/// A normalized clipboard payload, built from the user's real local clipboard (for sending) or
/// from a remote device's <c>clipboard.updated</c> envelope (for display / paste). Text, links,
/// and code normalize to <see cref="Text"/>; full HTML keeps its markup separate; images carry
/// PNG bytes; files carry a list of local paths or names. Every item carries a short preview used
/// by the Nearby Clipboard UI so the user doesn't have to expand bytes to see what's incoming.
/// </summary>
public sealed class ClipboardItem
{
    /// <summary>Hard ceiling for HTML stored at capture or stream time.</summary>
    public const int MaxHtmlChars = 512 * 1024;

    [JsonPropertyName("id")] public string Id { get; init; } = Guid.NewGuid().ToString("N");
    [JsonPropertyName("originDeviceId")] public string OriginDeviceId { get; init; } = string.Empty;
    [JsonPropertyName("originDeviceName")] public string OriginDeviceName { get; init; } = string.Empty;
    [JsonPropertyName("kind")] public ClipboardKind Kind { get; init; }
    [JsonPropertyName("createdAtMs")] public long CreatedAtMs { get; init; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    [JsonPropertyName("text")] public string? Text { get; init; }
    /// <summary>HTML fragment when <see cref="Kind"/> is HTML; null for all other kinds.</summary>
    [JsonPropertyName("html")] public string? Html { get; init; }
    /// <summary>Raw PNG bytes for image items. Null for non-image items or when chunked-streaming.</summary>
    [JsonPropertyName("bytes")] public byte[]? Bytes { get; init; }
    /// <summary>Absolute file paths for files(kind) items, or distinct display names for remote files.</summary>
    [JsonPropertyName("files")] public IReadOnlyList<string>? Files { get; init; }
    /// <summary>Single-file display name for file(kind) items.</summary>
    [JsonPropertyName("fileName")] public string? FileName { get; init; }
    /// <summary>Small UI-only preview. NEVER the full text — populated by <c>ClipboardTextClassifier</c>.</summary>
    [JsonPropertyName("preview")] public string Preview { get; init; } = string.Empty;
    /// <summary>Conservative signals derived from short text, e.g. <c>url</c>, <c>email</c>, <c>code</c>, <c>password</c>, <c>json</c>.</summary>
    [JsonPropertyName("signals")] public IReadOnlyList<string>? Signals { get; init; }
    /// <summary>Concrete in-app action name, e.g. <c>open_url</c>, mirrors <see cref="ClipboardActionKind"/>.</summary>
    [JsonPropertyName("suggestedAction")] public string? SuggestedAction { get; init; }
    /// <summary>Sender size hint so consumers can refuse > ceilings without unpacking the payload.</summary>
    [JsonPropertyName("sizeBytes")] public int SizeBytes { get; init; }
    /// <summary>History-only: marks the item as persisted for later recall instead of a transient snapshot.</summary>
    [JsonIgnore] public bool Pinned { get; init; }

    /// <summary>
    /// First-line summary used by the daemon when cloning a snapshot into the ring. Single-line,
    /// trimmed to a fixed cap so a 4 KB draft doesn't blow the preview cell.
    /// </summary>
    public static string BuildTextPreview(string text)
    {
        var collapsed = text.Replace('\r', ' ').Replace('\n', ' ').Trim();
        return collapsed.Length > 120 ? collapsed[..117] + "…" : collapsed;
    }
}
