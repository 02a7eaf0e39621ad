/*
 * Stands in for the output capture of the maker's SwarmCore library (SwarmCore.Abstractions.Diagnostics,
 * not available): reads a child process's stream to its end, keeping at most a fixed number of
 * characters and noting whether more came.
 */
using System.Text;

namespace SwarmCore.Abstractions.Diagnostics;

/// <summary>A size-capped capture of one text stream.</summary>
public sealed class BoundedTextCapture(int maxChars)
{
    private readonly StringBuilder _text = new();

    /// <summary>True when the stream held more than the cap.</summary>
    public bool Truncated { get; private set; }

    public string Text => _text.ToString();

    /// <summary>Reads <paramref name="reader"/> to its end; what passes the cap is read and dropped.</summary>
    public async Task DrainAsync(TextReader reader)
    {
        var buffer = new char[8192];
        int read;
        while ((read = await reader.ReadAsync(buffer).ConfigureAwait(false)) > 0)
        {
            var keep = Math.Min(read, maxChars - _text.Length);
            if (keep > 0)
                _text.Append(buffer, 0, keep);
            Truncated |= keep < read;
        }
    }
}
