using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace CyriNix.Core.Clipboard;

/// <summary>Filterable category of a clip, mirroring the overlay's filter tabs.</summary>
public enum ClipListFilter
{
    All,
    Text,
    Links,
    Images,
    Files,
    Pinned,
}

/// <summary>
/// Content identity and classification for clipboard items. Kept free of UI and wire concerns so
/// the host and overlay agree on what counts as "the same content", how a clip is labelled, and
/// how the common in-clip actions are derived from its bytes.
/// </summary>
public static class ClipboardContent
{
    /// <summary>
    /// A stable content fingerprint, NOT the item id. Every machine stamps its own id on a copy,
    /// so identity-by-id cannot say two clips hold the same content; and a producer can re-emit a
    /// clip with a fresh id, which is exactly what each layer here did obliviously. Media is
    /// hashed over its bytes (the PNG is deterministic for one capture).
    ///
    /// The preview is the last resort — it alone is ambiguous ("This PC" surfaces forty different
    /// clips under that preview), so reaching it means the clip carries no content to hash at all.
    /// </summary>
    public static string Fingerprint(ClipboardItem item)
    {
        switch (item.Kind)
        {
            case ClipboardKind.Text:
            case ClipboardKind.Html:
                return "t:" + Hash(Encoding.UTF8.GetBytes(NormalizeText(item.Text)));
            case ClipboardKind.ImagePng:
            case ClipboardKind.File:
                if (item.Bytes is { Length: > 0 } bytes) return "b:" + Hash(bytes);
                break;
            case ClipboardKind.FileList:
                // Every entry, in order: two sets sharing a first path are not the same copy.
                return "f:" + string.Join("|", item.Files ?? Array.Empty<string>());
        }

        return $"o:{(int)item.Kind}:{item.Preview}:{item.FileName}:{item.SizeBytes}";
    }

    /// <summary>
    /// Which clips in a list are redundant: a second copy of content a newer clip already holds.
    /// Identity by id — the fingerprint's old job — is useless here, because two machines stamp
    /// different ids on the one clip and a producer can stamp a third. The item with the greatest
    /// timestamp wins its group and is never named (ties keep the earlier entry in the list), and a
    /// pinned item is never named: pinning is a promise to keep it.
    ///
    /// Pure, so the surface can apply the verdict while rendering instead of mutating the list
    /// every copy re-sorts, and so what gets collapsed is testable without standing up a store.
    /// </summary>
    public static IReadOnlyList<string> FindRedundantDuplicates(IEnumerable<ClipboardItem> items)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var redundant = new List<string>();

        foreach (var item in items.OrderByDescending(item => item.CreatedAtMs))
        {
            // Only a clip with readable content can be one. Metadata-only media and mirrored
            // stubs all fingerprint to the same degenerate "o:…" key, which would name every one
            // of them as a surplus copy and silently delete them.
            if (!HasComparableContent(item)) continue;
            if (seen.Add(Fingerprint(item))) continue;
            if (!item.Pinned) redundant.Add(item.Id);
        }

        return redundant;
    }

    /// <summary>Whether a clip carries bytes at least two copies may prove equal.</summary>
    public static bool HasComparableContent(ClipboardItem item) => item.Kind switch
    {
        ClipboardKind.ImagePng or ClipboardKind.File => item.Bytes is { Length: > 0 },
        _ => true,
    };

    /// <summary>
    /// The readable text of a clip, for surfaces that show, search, count or inspect it, so there
    /// is exactly ONE definition of it.
    ///
    /// <c>null</c> means the clip is not displayable text at all (an image or metadata-only
    /// stub). Preview is deliberately no fallback: it is a one-line digest of the same string.
    /// </summary>
    public static string? FullText(ClipboardItem item) =>
        item.Kind == ClipboardKind.FileList
            ? item.Files is { Count: > 0 } files ? string.Join(Environment.NewLine, files) : null
            : string.IsNullOrEmpty(item.Text) ? null : item.Text;

    /// <summary>Human label for a clip's measurable shape, shown on the timeline chips.</summary>
    public static string DisplayKind(ClipboardItem item) => item.Kind switch
    {
        ClipboardKind.Text => IsLink(item) ? "Link" : "Text",
        ClipboardKind.Html => IsLink(item) ? "Link" : "Rich text",
        ClipboardKind.ImagePng => "Image",
        ClipboardKind.FileList => "Files",
        ClipboardKind.File => "File",
        _ => "Other",
    };

    /// <summary>
    /// Bucket a timestamp into a day-group heading: "Today", "Yesterday", a weekday name for the
    /// last week, otherwise a full date. A pure function of its inputs so a snapshot diff can
    /// carry headings and the host stays deterministic under test.
    /// </summary>
    public static string DayGroup(long createdAtMs, DateTime nowLocal)
    {
        var day = DateTimeOffset.FromUnixTimeMilliseconds(createdAtMs).LocalDateTime.Date;
        var today = nowLocal.Date;
        if (day >= today) return "Today";
        if (day == today.AddDays(-1)) return "Yesterday";
        if (day > today.AddDays(-7)) return day.ToString("dddd");
        return day.ToString("MMMM d, yyyy");
    }

    /// <summary>Tab order shared by every view so the header reads identically everywhere.</summary>
    public static IReadOnlyList<(ClipListFilter Filter, string Label)> Filters { get; } =
    [
        (ClipListFilter.All, "All"),
        (ClipListFilter.Text, "Text"),
        (ClipListFilter.Links, "Links"),
        (ClipListFilter.Images, "Images"),
        (ClipListFilter.Files, "Files"),
        (ClipListFilter.Pinned, "Pinned"),
    ];

    public static bool MatchesFilter(ClipboardItem item, ClipListFilter filter) => filter switch
    {
        ClipListFilter.Text => item.Kind is ClipboardKind.Text or ClipboardKind.Html && !IsLink(item),
        ClipListFilter.Links => IsLink(item) || item.Signals?.Contains("url") == true,
        ClipListFilter.Images => item.Kind == ClipboardKind.ImagePng,
        ClipListFilter.Files => item.Kind is ClipboardKind.FileList or ClipboardKind.File,
        ClipListFilter.Pinned => item.Pinned,
        _ => true,
    };

    /// <summary>
    /// The surface's section heading for a clip: pinned items sit in their own pile, everything
    /// else in its day bucket. One definition, because the overlay composes the same grouping
    /// from two different places and they must never disagree about which pile a clip is in.
    /// </summary>
    public static string ListGroup(ClipboardItem item, DateTime nowLocal) =>
        item.Pinned ? "Pinned" : DayGroup(item.CreatedAtMs, nowLocal);

    /// <summary>
    /// Who a surface credits a clip to. A machine's own copy and a peer's look identical until
    /// attributed, which is exactly the ambiguity the feed exists to remove.
    /// </summary>
    public static string OriginLabel(ClipboardItem item, string localDeviceId, string localLabel) =>
        string.Equals(item.OriginDeviceId, localDeviceId, StringComparison.Ordinal)
            ? localLabel
            : item.OriginDeviceName;

    /// <summary>
    /// A STABLE palette slot for a device. Derived arithmetically over the id's chars rather than
    /// via string.GetHashCode, which is randomized per process (on by default on .NET) and would
    /// reshuffle every device's stripe colour on each restart — a colour that goes meaningless
    /// the moment it stops being consistent. Returns -1 for an empty id or palette.
    /// </summary>
    public static int DeviceColorIndex(string deviceId, int paletteSize)
    {
        if (string.IsNullOrEmpty(deviceId) || paletteSize <= 0) return -1;
        var hash = 0;
        foreach (var c in deviceId) unchecked { hash = hash * 31 + c; }
        return (hash & int.MaxValue) % paletteSize;
    }

    /// <summary>
    /// Line, word and character count of a text clip. Measured on demand — never stored — so a
    /// copy of 40 MB of compiler output cannot blow the clip row out of its cache.
    /// </summary>
    public static string TextStats(string text)
    {
        var lines = text.Length == 0 ? 0 : text.Split('\n').Length;
        var words = text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;
        return $"{lines:N0} {(lines == 1 ? "line" : "lines")} · {words:N0} {(words == 1 ? "word" : "words")} · {text.Length:N0} characters";
    }

    private static bool IsLink(ClipboardItem item)
    {
        var text = item.Text?.Trim();
        return !string.IsNullOrEmpty(text) &&
               !text.Contains(' ') &&
               !text.Contains('\n') &&
               (text.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                text.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
    }

    // Collapse the two clipboard encodings (Windows CRLF, others LF) and drop the NUL terminator
    // native APIs still return: those differences are incidental, not a different clip.
    private static string NormalizeText(string? text) =>
        (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').TrimEnd('\0');

    private static string Hash(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes))[..32];
}
