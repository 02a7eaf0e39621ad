using System.Globalization;
using System.Text;

namespace CyriNix.Core.Clipboard;

/// <summary>
/// The cross-app HTML clipboard envelope ("CF_HTML"). Rich-text editors and browsers put HTML on
/// the clipboard wrapped in a small ASCII header carrying byte offsets into the payload:
///
/// <code>
/// Version:0.9
/// StartHTML:000000105
/// EndHTML:000000179
/// StartFragment:000000141
/// EndFragment:000000163
/// &lt;html&gt;&lt;body&gt;&lt;!--StartFragment--&gt;…&lt;!--EndFragment--&gt;&lt;/body&gt;&lt;/html&gt;
/// </code>
///
/// Every place that syncs or stores that string must speak the wrapper; pasting the bare fragment
/// renders nothing downstream. Pure string/byte logic; the Windows clipboard IO itself lives in the
/// desktop host.
/// </summary>
public static class CfHtml
{
    private const string StartHtmlKey = "StartHTML:";
    private const string EndHtmlKey = "EndHTML:";
    private const string StartFragmentKey = "StartFragment:";
    private const string EndFragmentKey = "EndFragment:";
    private const string StartFragmentMarker = "<!--StartFragment-->";
    private const string EndFragmentMarker = "<!--EndFragment-->";

    /// <summary>Wrap an HTML fragment in a spec-conformant CF_HTML envelope.</summary>
    public static string Encode(string html)
    {
        // A caller may already hand us a full document (have <html…>); do not double-wrap it.
        var hasRoot = html.Contains("<html", StringComparison.OrdinalIgnoreCase);
        var prefix = hasRoot ? string.Empty : "<html><body>";
        var suffix = hasRoot ? string.Empty : "</body></html>";

        const string template =
            "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";

        // The header reports offsets in BYTES, so measure UTF-8 — a bogus em-dash-sized guess is
        // exactly what makes paste render an empty string in Word/Outlook.
        var headerBytes = Encoding.UTF8.GetByteCount(string.Format(CultureInfo.InvariantCulture,
            template, 0, 0, 0, 0));

        var preBytes = Encoding.UTF8.GetByteCount(prefix);
        var startFragmentMarkerBytes = Encoding.UTF8.GetByteCount(StartFragmentMarker);
        var htmlBytes = Encoding.UTF8.GetByteCount(html);
        var endFragmentMarkerBytes = Encoding.UTF8.GetByteCount(EndFragmentMarker);
        var postBytes = Encoding.UTF8.GetByteCount(suffix);

        var startHtml = headerBytes;
        var startFragment = startHtml + preBytes + startFragmentMarkerBytes;
        var endFragment = startFragment + htmlBytes;
        var endHtml = endFragment + endFragmentMarkerBytes + postBytes;

        var builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, template, startHtml, endHtml, startFragment, endFragment);
        builder.Append(prefix).Append(StartFragmentMarker).Append(html).Append(EndFragmentMarker).Append(suffix);
        return builder.ToString();
    }

    /// <summary>
    /// Extract the fragment from a CF_HTML string. Offset-based first (the byte contract), then the
    /// in-band markers, then — for a producer with unusable offsets — just the tag run. Returns
    /// <c>false</c> when nothing markup-shaped is present.
    /// </summary>
    public static bool TryDecode(string cfHtml, out string html)
    {
        html = string.Empty;
        if (string.IsNullOrWhiteSpace(cfHtml)) return false;

        var utf8 = Encoding.UTF8.GetBytes(cfHtml);

        if (TryReadOffset(cfHtml, StartFragmentKey, out var startFragment) &&
            TryReadOffset(cfHtml, EndFragmentKey, out var endFragment) &&
            TrySlice(utf8, startFragment, endFragment, out html)) return true;

        var markerStart = cfHtml.IndexOf(StartFragmentMarker, StringComparison.Ordinal);
        var markerEnd = cfHtml.LastIndexOf(EndFragmentMarker, StringComparison.Ordinal);
        if (markerStart >= 0 && markerEnd > markerStart)
        {
            html = cfHtml[(markerStart + StartFragmentMarker.Length)..markerEnd];
            return true;
        }

        if (TryReadOffset(cfHtml, StartHtmlKey, out var startHtml) &&
            TryReadOffset(cfHtml, EndHtmlKey, out var endHtml) &&
            TrySlice(utf8, startHtml, endHtml, out html)) return true;

        var tagStart = cfHtml.IndexOf('<');
        if (tagStart >= 0 && cfHtml.IndexOf('>', tagStart) > tagStart)
        {
            html = cfHtml[tagStart..];
            return true;
        }

        return false;
    }

    private static bool TryReadOffset(string payload, string key, out int value)
    {
        value = -1;
        var index = payload.IndexOf(key, StringComparison.OrdinalIgnoreCase);
        if (index < 0) return false;

        var digitsStart = index + key.Length;
        var digitsEnd = digitsStart;
        while (digitsEnd < payload.Length && (char.IsDigit(payload[digitsEnd]) || payload[digitsEnd] == '-'))
            digitsEnd++;

        return int.TryParse(payload[digitsStart..digitsEnd], NumberStyles.Integer, CultureInfo.InvariantCulture,
                   out value) && value >= 0;
    }

    /// <summary>Byte-offset slice → string, rejecting inverted or out-of-range spans.</summary>
    private static bool TrySlice(byte[] utf8, int start, int end, out string html)
    {
        html = string.Empty;
        if (start < 0 || end <= start || end > utf8.Length) return false;
        html = Encoding.UTF8.GetString(utf8, start, end - start);
        return html.Length > 0;
    }
}
