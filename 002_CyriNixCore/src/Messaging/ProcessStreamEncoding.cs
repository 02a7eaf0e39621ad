/*
 * Sets UTF-8 without a byte-order mark on every standard stream that a ProcessStartInfo redirects.
 * It returns the same instance, so the call can sit inline before the process is started.
 */
using System.Diagnostics;
using System.Text;

namespace CyriNix.Core.Messaging;

/// <summary>Sets UTF-8 encoding on subprocesses that CyriNix reads rather than streams to the console.</summary>
public static class ProcessStreamEncoding
{
    /// <summary>UTF-8 without byte-order mark. .NET defaults to OEM code pages (437/cp1252) on Windows.</summary>
    public static readonly Encoding Utf8NoBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

    /// <summary>
    /// Applies UTF-8 to stdout/stderr redirection before <see cref="Process.Start(ProcessStartInfo)"/>.
    /// The playbook workspace logs arrows and checkmarks; 0x2192 mis-decodes as cp1252 trailing 0x92 when unset.
    /// </summary>
    public static ProcessStartInfo ApplyUtf8(ProcessStartInfo start)
    {
        if (start is null)
            throw new ArgumentNullException(nameof(start));

        // Each encoding is set only when its stream is redirected. For example, a start info that
        // redirects only stdout keeps its existing encoding settings for stderr and stdin.
        if (start.RedirectStandardOutput)
            start.StandardOutputEncoding = Utf8NoBom;
        if (start.RedirectStandardError)
            start.StandardErrorEncoding = Utf8NoBom;
        if (start.RedirectStandardInput)
            start.StandardInputEncoding = Utf8NoBom;

        return start;
    }
}
