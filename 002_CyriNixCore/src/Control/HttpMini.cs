/*
 * A minimal HTTP/1.1 reader and writer for one request per connection, used by the loopback
 * control channel and the business receiver (plain or over an SslStream). It reads the request
 * line, the headers and a Content-Length or chunked body, and writes a JSON response that closes the
 * connection.
 */
using System.Text;

namespace CyriNix.Core.Control;

public static class HttpMini
{
    private const int MaxHeaderBytes = 64 * 1024;
    private const int MaxBodyBytes = 16 * 1024 * 1024;

    public sealed class Request
    {
        public string Method { get; init; } = string.Empty;
        /// <summary>The path without the query string.</summary>
        public string Path { get; init; } = string.Empty;
        /// <summary>The raw query string without the leading '?'.</summary>
        public string Query { get; init; } = string.Empty;
        /// <summary>Header names match case-insensitively.</summary>
        public IReadOnlyDictionary<string, string> Headers { get; init; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body { get; init; } = string.Empty;
        public bool Expect100Continue { get; init; }
    }

    /// <summary>
    /// Reads one request. A closed stream, an oversized head or body, or a malformed request line
    /// or header gives null.
    /// </summary>
    public static async Task<Request?> ReadRequestAsync(Stream stream, CancellationToken ct)
    {
        // The head is read line by line, a byte at a time, so nothing of the body is consumed
        // before its length is known. It ends at the first empty line.
        var lines = new List<string>();
        var headBytes = 0;
        for (var line = await ReadLineAsync(stream, ct).ConfigureAwait(false); line != string.Empty;
             line = await ReadLineAsync(stream, ct).ConfigureAwait(false))
        {
            if (line is null || (headBytes += line.Length + 2) > MaxHeaderBytes)
                return null;
            lines.Add(line);
        }
        if (lines.Count == 0)
            return null;

        var requestLine = lines[0].Split(' ');
        if (requestLine.Length != 3 || !requestLine[2].StartsWith("HTTP/1.", StringComparison.Ordinal))
            return null;

        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var line in lines.Skip(1))
        {
            var colon = line.IndexOf(':');
            if (colon <= 0) return null;
            headers[line[..colon].Trim()] = line[(colon + 1)..].Trim();
        }

        byte[]? body;
        if (headers.TryGetValue("Transfer-Encoding", out var encoding) && encoding.Equals("chunked", StringComparison.OrdinalIgnoreCase))
        {
            body = await ReadChunkedAsync(stream, ct).ConfigureAwait(false);
        }
        else
        {
            var length = 0;
            if (headers.TryGetValue("Content-Length", out var lengthText)
                && (!int.TryParse(lengthText, out length) || length < 0 || length > MaxBodyBytes))
                return null;
            body = await ReadExactAsync(stream, length, ct).ConfigureAwait(false);
        }
        if (body is null) return null;

        var target = requestLine[1];
        var question = target.IndexOf('?');
        return new Request
        {
            Method = requestLine[0].ToUpperInvariant(),
            Path = question < 0 ? target : target[..question],
            Query = question < 0 ? string.Empty : target[(question + 1)..],
            Headers = headers,
            Body = Encoding.UTF8.GetString(body),
            Expect100Continue = headers.TryGetValue("Expect", out var expect)
                && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase),
        };
    }

    /// <summary>Reads exactly <paramref name="length"/> bytes; null when the stream ends first.</summary>
    private static async Task<byte[]?> ReadExactAsync(Stream stream, int length, CancellationToken ct)
    {
        var bytes = new byte[length];
        var read = 0;
        while (read < length)
        {
            var n = await stream.ReadAsync(bytes.AsMemory(read), ct).ConfigureAwait(false);
            if (n == 0) return null;
            read += n;
        }
        return bytes;
    }

    /// <summary>
    /// Reads a chunked body (what HttpClient sends for JSON content of unknown length): hex size
    /// lines, each chunk followed by CRLF, up to the zero chunk and its trailer. Null when malformed
    /// or over the body limit.
    /// </summary>
    private static async Task<byte[]?> ReadChunkedAsync(Stream stream, CancellationToken ct)
    {
        var body = new MemoryStream();
        while (true)
        {
            var line = await ReadLineAsync(stream, ct).ConfigureAwait(false);
            if (line is null || !int.TryParse(line.Split(';')[0].Trim(), System.Globalization.NumberStyles.HexNumber, null, out var size)
                || size < 0 || body.Length + size > MaxBodyBytes)
                return null;
            if (size == 0) break;
            var chunk = await ReadExactAsync(stream, size, ct).ConfigureAwait(false);
            if (chunk is null || await ReadLineAsync(stream, ct).ConfigureAwait(false) != string.Empty) return null;
            body.Write(chunk);
        }
        // Trailer lines, if any, end with an empty line.
        for (var line = await ReadLineAsync(stream, ct).ConfigureAwait(false); line != string.Empty;
             line = await ReadLineAsync(stream, ct).ConfigureAwait(false))
        {
            if (line is null) return null;
        }
        return body.ToArray();
    }

    /// <summary>One CRLF-ended line, read a byte at a time; null when the stream ends or the line is too long.</summary>
    private static async Task<string?> ReadLineAsync(Stream stream, CancellationToken ct)
    {
        var line = new List<byte>();
        var one = new byte[1];
        while (line.Count < 2 || line[^2] != '\r' || line[^1] != '\n')
        {
            if (line.Count >= MaxHeaderBytes || await stream.ReadAsync(one, ct).ConfigureAwait(false) == 0) return null;
            line.Add(one[0]);
        }
        return Encoding.ASCII.GetString(line.ToArray(), 0, line.Count - 2);
    }

    /// <summary>Writes a JSON response with the given status and closes the exchange.</summary>
    public static async Task WriteResponseAsync(Stream stream, int status, string body, CancellationToken ct)
    {
        var payload = Encoding.UTF8.GetBytes(body);
        var head = $"HTTP/1.1 {status} {Reason(status)}\r\nContent-Type: application/json; charset=utf-8\r\n" +
                   $"Content-Length: {payload.Length}\r\nConnection: close\r\n\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(head), ct).ConfigureAwait(false);
        await stream.WriteAsync(payload, ct).ConfigureAwait(false);
        await stream.FlushAsync(ct).ConfigureAwait(false);
    }

    private static string Reason(int status) => status switch
    {
        200 => "OK",
        400 => "Bad Request",
        401 => "Unauthorized",
        403 => "Forbidden",
        404 => "Not Found",
        409 => "Conflict",
        422 => "Unprocessable Entity",
        429 => "Too Many Requests",
        501 => "Not Implemented",
        _ => status >= 500 ? "Internal Server Error" : "Status",
    };
}
