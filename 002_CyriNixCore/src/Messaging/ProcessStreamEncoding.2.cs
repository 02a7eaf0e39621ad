using System.Diagnostics;
using System.Text;

namespace CyriNix.Core.Messaging;

/// <summary>
/// <see cref="ProcessStartInfo.RedirectStandardOutput"/> defaults to the console output encoding on Windows,
/// which mojibakes UTF-8 model responses in <see cref="Process.StandardOutput"/>.
/// </summary>
public static class ProcessStreamEncoding
{
    public static readonly Encoding Utf8NoBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

    public static ProcessStartInfo ApplyUtf8(ProcessStartInfo start)
    {
        ArgumentNullException.ThrowIfNull(start);
        if (start.RedirectStandardOutput)
        {
            start.StandardOutputEncoding = Utf8NoBom;
        }

        if (start.RedirectStandardError)
        {
            start.StandardErrorEncoding = Utf8NoBom;
        }

        if (start.RedirectStandardInput)
        {
            start.StandardInputEncoding = Utf8NoBom;
        }

        return start;
    }
}
