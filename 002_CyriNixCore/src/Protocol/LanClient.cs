/*
 * The client side of LanListener. Each call opens a TCP connection to a peer's port, writes one or
 * more framed envelopes with EnvelopeCodec and, when asked, reads one reply frame before closing.
 * Connection failures, bad frames and timeouts never throw: SendAsync gives null, the TrySend
 * helpers give false, and SendWithOutcomeAsync says whether the envelope was written at all. Only
 * the caller's own cancellation is rethrown. OpenStreamAsync hands the open connection itself to
 * callers such as FileStreamSender, which frame, sign and read envelopes on it.
 */
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Protocol;

public sealed class LanClient
{
    private readonly ILogger<LanClient> _logger;

    public LanClient(ILogger<LanClient> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Written is false when the envelope never reached the peer's socket. Reply is null when the
    /// peer closed or went silent after it was written; Error then says why.
    /// </summary>
    public sealed record SendOutcome(bool Written, CyriNixEnvelope? Reply, string? Error);

    /// <summary>
    /// Sends one envelope and, with waitForReply, returns the first frame that comes back. The
    /// timeout bounds the whole exchange; null means no reply within it (or nothing was asked).
    /// </summary>
    public async Task<CyriNixEnvelope?> SendAsync(string host, int port, CyriNixEnvelope envelope, bool waitForReply,
        TimeSpan timeout, CancellationToken ct = default) =>
        (await ExchangeAsync(host, port, [envelope], waitForReply, timeout, null, ct).ConfigureAwait(false)).Reply;

    /// <summary>
    /// connectTimeout bounds the connect; replyTimeout then bounds the write and the reply.
    /// </summary>
    public Task<SendOutcome> SendWithOutcomeAsync(string host, int port, CyriNixEnvelope envelope,
        TimeSpan connectTimeout, TimeSpan replyTimeout, CancellationToken ct = default) =>
        ExchangeAsync(host, port, [envelope], true, connectTimeout, replyTimeout, ct);

    /// <summary>True once the envelope has been written; no reply is read.</summary>
    public async Task<bool> TrySendOneWayAsync(string host, int port, CyriNixEnvelope envelope, TimeSpan timeout,
        CancellationToken ct = default) =>
        (await ExchangeAsync(host, port, [envelope], false, timeout, null, ct).ConfigureAwait(false)).Written;

    /// <summary>
    /// Writes every envelope, in order, on one connection. True only if all of them were written
    /// within totalTimeout after connecting.
    /// </summary>
    public async Task<bool> TrySendManyOneWayAsync(string host, int port, IEnumerable<CyriNixEnvelope> envelopes,
        TimeSpan connectTimeout, TimeSpan totalTimeout, CancellationToken ct = default) =>
        (await ExchangeAsync(host, port, envelopes, false, connectTimeout, totalTimeout, ct).ConfigureAwait(false)).Written;

    /// <summary>
    /// Connects and returns the connection's stream, which closes the socket when disposed. The
    /// listener handles every frame written on it and writes its replies back on it. Null when
    /// the peer cannot be reached within the connect timeout.
    /// </summary>
    public async Task<Stream?> OpenStreamAsync(string host, int port, TimeSpan connectTimeout, CancellationToken ct = default)
    {
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
        limit.CancelAfter(connectTimeout);
        var client = new TcpClient();
        try
        {
            await client.ConnectAsync(host, port, limit.Token).ConfigureAwait(false);
            return new NetworkStream(client.Client, ownsSocket: true);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested && ex is OperationCanceledException or SocketException or IOException)
        {
            client.Dispose();
            _logger.LogDebug(ex, "Could not open a stream to {Host}:{Port}.", host, port);
            return null;
        }
        catch
        {
            client.Dispose();
            throw;
        }
    }

    /// <summary>
    /// connectTimeout bounds the connect. After it, timeout (when given) restarts the clock for
    /// the writes and the reply; otherwise the connect limit runs on over the whole exchange.
    /// </summary>
    private async Task<SendOutcome> ExchangeAsync(string host, int port, IEnumerable<CyriNixEnvelope> envelopes,
        bool waitForReply, TimeSpan connectTimeout, TimeSpan? timeout, CancellationToken ct)
    {
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
        limit.CancelAfter(connectTimeout);
        var written = false;
        try
        {
            using var client = new TcpClient();
            await client.ConnectAsync(host, port, limit.Token).ConfigureAwait(false);
            if (timeout is { } rest) limit.CancelAfter(rest);
            var stream = client.GetStream();
            foreach (var envelope in envelopes)
            {
                await EnvelopeCodec.WriteFrameAsync(stream, envelope, limit.Token).ConfigureAwait(false);
            }
            written = true;
            if (!waitForReply) return new SendOutcome(true, null, null);
            var reply = await EnvelopeCodec.ReadFrameAsync(stream, limit.Token).ConfigureAwait(false);
            return new SendOutcome(true, reply, reply is null ? "closed without a reply" : null);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            return new SendOutcome(written, null, written ? "no reply in time" : "timed out connecting");
        }
        catch (Exception ex) when (ex is SocketException or IOException or InvalidDataException or InvalidOperationException)
        {
            _logger.LogDebug(ex, "LAN send to {Host}:{Port} failed.", host, port);
            return new SendOutcome(written, null, ex.Message);
        }
    }
}
