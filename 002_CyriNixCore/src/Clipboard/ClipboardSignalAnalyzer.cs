/*
 * Chooses the text to inspect from a clipboard item, tests it against a fixed series of keyword
 * and regex checks, and maps the resulting signal list to one suggested action by a fixed
 * priority. Enrich ties these steps together and returns a rebuilt item only when the signals or
 * action differ from what the item already carries. The patterns are static, compiled once and
 * shared by every call, and the class keeps no other state.
 */
using System.Text.RegularExpressions;
using System.Linq;

namespace CyriNix.Core.Clipboard;

/// <summary>
/// Adds privacy-safe suggestions to clipboard records before they leave the
/// device. The detector looks for task, receipt, meeting, contact, tracking,
/// and error signals without storing derived data outside the clipboard item.
/// </summary>
public static class ClipboardSignalAnalyzer
{
    /// <summary>
    /// These values are stored on items and compared ordinally, so renaming one makes previously
    /// enriched items look changed.
    /// </summary>
    public const string SignalSensitive = "sensitive";
    /// <summary>
    /// Also used as a literal search word in LooksLikeReceipt, so changing this value changes
    /// receipt detection.
    /// </summary>
    public const string SignalReceipt = "receipt";
    public const string SignalDeadline = "deadline";
    public const string SignalMeeting = "meeting";
    public const string SignalErrorLog = "error-log";
    public const string SignalTracking = "tracking";
    public const string SignalContact = "contact";
    public const string SignalUrl = "url";

    /// <summary>
    /// A match runs until whitespace, an angle bracket or a parenthesis, so a URL wrapped in
    /// parentheses ends before the closing one.
    /// </summary>
    private static readonly Regex UrlRegex = new(
        @"\bhttps?://[^\s<>()]+",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex EmailRegex = new(
        @"\b[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,}\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Matches ten-digit numbers with an optional +1 prefix and space, dot or dash separators, e.g.
    /// 555-123-4567.
    /// </summary>
    private static readonly Regex PhoneRegex = new(
        @"\b(?:\+?1[\s.-]?)?(?:\(?\d{3}\)?[\s.-]?)\d{3}[\s.-]?\d{4}\b",
        RegexOptions.Compiled);

    /// <summary>
    /// Accepts either a dollar-sign amount such as "$1,299.00" or a number followed by USD or
    /// dollars such as "40 dollars".
    /// </summary>
    private static readonly Regex MoneyRegex = new(
        @"(?:USD\s*)?\$\s?\d{1,6}(?:,\d{3})*(?:\.\d{2})?|\b\d{1,6}(?:,\d{3})*(?:\.\d{2})?\s?(?:USD|dollars)\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Each alternative needs a fixed prefix plus at least 20 token characters, except the AKIA
    /// form, which needs exactly 16 uppercase letters or digits.
    /// </summary>
    private static readonly Regex ApiKeyRegex = new(
        @"\b(?:sk-[A-Za-z0-9_-]{20,}|ghp_[A-Za-z0-9_]{20,}|xox[baprs]-[A-Za-z0-9-]{20,}|AKIA[0-9A-Z]{16})\b",
        RegexOptions.Compiled);

    /// <summary>
    /// Case-insensitive through the inline (?i); a date needs the "by" form, e.g. "by 3/14", while
    /// a bare "3/14" does not match.
    /// </summary>
    private static readonly Regex AssignmentRegex = new(
        @"(?i)\b(deadline|due|follow up|follow-up|todo|to do|remind me|by (?:monday|tuesday|wednesday|thursday|friday|saturday|sunday|tomorrow|today|\d{1,2}/\d{1,2}))\b",
        RegexOptions.Compiled);

    private static readonly Regex ErrorRegex = new(
        @"(?i)\b(exception|stack trace|traceback|error:|failed to|nullreferenceexception|invalidoperationexception|segmentation fault|exit code \d+)\b",
        RegexOptions.Compiled);

    /// <summary>
    /// Either a carrier keyword or a tracking-number shape is enough on its own to raise the
    /// tracking signal.
    /// </summary>
    private static readonly Regex TrackingRegex = new(
        @"(?i)\b(tracking|shipment|ups|fedex|usps|dhl)\b|\b(?:1Z[0-9A-Z]{16}|9\d{21,33}|[A-Z]{2}\d{9}US)\b",
        RegexOptions.Compiled);

    private static readonly Regex MeetingRegex = new(
        @"(?i)\b(zoom\.us|meet\.google\.com|teams\.microsoft\.com|webex\.com|calendar invite|meeting link)\b",
        RegexOptions.Compiled);

    /// <summary>
    /// Only text-like and file kinds are analysed; the same instance comes back whenever nothing
    /// would change, so repeated enrichment does not allocate.
    /// </summary>
    public static ClipboardItem Enrich(ClipboardItem item)
    {
        if (item.Kind is not (ClipboardKind.Text or ClipboardKind.Url or ClipboardKind.File or ClipboardKind.FileDrop))
        {
            return item;
        }

        var candidate = CandidateText(item);
        // With nothing to inspect, any signals already on the item are kept rather than cleared.
        if (string.IsNullOrWhiteSpace(candidate))
        {
            return item;
        }

        var signals = DetectSignals(candidate);
        var action = ChooseSuggestedAction(signals);
        // Because DetectSignals always emits signals in the same order, an item enriched earlier
        // compares equal here and is returned as is.
        if (SequenceEqual(item.Signals, signals) && string.Equals(item.SuggestedAction, action, StringComparison.Ordinal))
        {
            return item;
        }

        // Every property is copied by hand, so a property left out of this initializer takes its
        // default on the copy; an empty signal list is stored as null, which SequenceEqual treats
        // as empty.
        return new ClipboardItem
        {
            Id = item.Id,
            OriginDeviceId = item.OriginDeviceId,
            OriginDeviceName = item.OriginDeviceName,
            Kind = item.Kind,
            CreatedAtMs = item.CreatedAtMs,
            Text = item.Text,
            Html = item.Html,
            Bytes = item.Bytes,
            Files = item.Files,
            FileName = item.FileName,
            Preview = item.Preview,
            Signals = signals.Count == 0 ? null : signals,
            SuggestedAction = action,
            SizeBytes = item.SizeBytes,
            Pinned = item.Pinned,
        };
    }

    /// <summary>
    /// Every check runs independently and can add its signal, so one text may carry several.
    /// Example: "Invoice total $42.00 due by friday" yields receipt and deadline, in that order.
    /// </summary>
    public static IReadOnlyList<string> DetectSignals(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return [];
        }

        // The capacity is only a starting size; the list grows if more than four checks match.
        var signals = new List<string>(4);
        AddIf(signals, SignalSensitive, LooksSensitive(text));
        AddIf(signals, SignalReceipt, LooksLikeReceipt(text));
        AddIf(signals, SignalDeadline, AssignmentRegex.IsMatch(text));
        AddIf(signals, SignalMeeting, MeetingRegex.IsMatch(text));
        AddIf(signals, SignalErrorLog, ErrorRegex.IsMatch(text));
        AddIf(signals, SignalTracking, TrackingRegex.IsMatch(text));
        AddIf(signals, SignalContact, EmailRegex.IsMatch(text) || PhoneRegex.IsMatch(text));
        AddIf(signals, SignalUrl, UrlRegex.IsMatch(text));
        return signals;
    }

    /// <summary>
    /// The first signal in this fixed priority wins regardless of list order, so a sensitive text
    /// always gets the redact action; unknown signal strings fall through to null.
    /// </summary>
    public static string? ChooseSuggestedAction(IReadOnlyList<string>? signals)
    {
        if (signals is null || signals.Count == 0)
        {
            return null;
        }

        if (signals.Contains(SignalSensitive))
        {
            return "Redact before pasting";
        }
        if (signals.Contains(SignalReceipt))
        {
            return "Send to Talavine as receipt";
        }
        if (signals.Contains(SignalDeadline))
        {
            return "Turn into task";
        }
        if (signals.Contains(SignalMeeting))
        {
            return "Create calendar draft";
        }
        if (signals.Contains(SignalErrorLog))
        {
            return "Draft issue from this";
        }
        if (signals.Contains(SignalTracking))
        {
            return "Track shipment";
        }
        if (signals.Contains(SignalContact))
        {
            return "Update contact";
        }
        if (signals.Contains(SignalUrl))
        {
            return "Ask Talavine";
        }

        return null;
    }

    /// <summary>
    /// Precedence is Text, then FileName, then all file paths joined by newlines, then Preview,
    /// which may itself be null or blank.
    /// </summary>
    private static string? CandidateText(ClipboardItem item)
    {
        if (!string.IsNullOrWhiteSpace(item.Text))
        {
            return item.Text;
        }

        if (!string.IsNullOrWhiteSpace(item.FileName))
        {
            return item.FileName;
        }

        if (item.Files is { Count: > 0 })
        {
            return string.Join('\n', item.Files);
        }

        return item.Preview;
    }

    /// <summary>
    /// Beyond token shapes, plain case-insensitive phrases count; "bearer " needs its trailing
    /// space, so "bearers" alone does not match.
    /// </summary>
    private static bool LooksSensitive(string text)
    {
        if (ApiKeyRegex.IsMatch(text))
        {
            return true;
        }

        return text.Contains("password", StringComparison.OrdinalIgnoreCase)
            || text.Contains("api key", StringComparison.OrdinalIgnoreCase)
            || text.Contains("secret key", StringComparison.OrdinalIgnoreCase)
            || text.Contains("access token", StringComparison.OrdinalIgnoreCase)
            || text.Contains("bearer ", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// All three tests must pass. Because these are substring checks, "Subtotal $5.00" passes on
    /// its own: "subtotal" supplies the receipt word, the "total" inside it supplies the total
    /// word, and $5.00 is money.
    /// </summary>
    private static bool LooksLikeReceipt(string text)
    {
        var receiptWord = text.Contains(SignalReceipt, StringComparison.OrdinalIgnoreCase)
            || text.Contains("invoice", StringComparison.OrdinalIgnoreCase)
            || text.Contains("order", StringComparison.OrdinalIgnoreCase)
            || text.Contains("subtotal", StringComparison.OrdinalIgnoreCase);
        var totalWord = text.Contains("total", StringComparison.OrdinalIgnoreCase)
            || text.Contains("amount paid", StringComparison.OrdinalIgnoreCase)
            || text.Contains("balance due", StringComparison.OrdinalIgnoreCase);
        return receiptWord && totalWord && MoneyRegex.IsMatch(text);
    }

    private static void AddIf(List<string> signals, string signal, bool condition)
    {
        if (condition)
        {
            signals.Add(signal);
        }
    }

    /// <summary>
    /// A null current list is treated as empty, so null and an empty next list are equal.
    /// </summary>
    private static bool SequenceEqual(IReadOnlyList<string>? current, IReadOnlyList<string> next)
    {
        if ((current?.Count ?? 0) != next.Count)
        {
            return false;
        }

        // Reaching here with a null list means the counts already matched at zero.
        if (current is null)
        {
            return next.Count == 0;
        }

        for (var index = 0; index < current.Count; index++)
        {
            if (!string.Equals(current[index], next[index], StringComparison.Ordinal))
            {
                return false;
            }
        }

        return true;
    }
}
