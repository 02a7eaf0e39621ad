/*
 * Runs a TCP server that reads framed envelopes from each connection and passes them to a
 * caller-supplied handler, then writes back any reply it returns. StartAsync binds a socket and
 * starts a background accept loop. Each accepted client gets its own task that reads frames until
 * the stream ends, a frame is bad, or the client goes idle. DisposeAsync shares the same
 * cancellation source with these loops and uses it to wind them down.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Protocol;

public sealed class LanListener : IAsyncDisposable
{
    private readonly EnvelopeHandler _handler;
    private readonly ILogger<LanListener> _logger;
    private readonly int _preferredPort;
    private readonly IPAddress _bindAddress;
    private readonly int _idleReadTimeoutMs;

    private TcpListener? _listener;
    private CancellationTokenSource? _cts;
    private Task? _acceptLoop;

    public int ActualPort { get; private set; }
    internal IPEndPoint? BoundEndpoint => _listener?.Server.LocalEndPoint as IPEndPoint;

    /// <summary>
    /// A null bindAddress means every local interface. idleReadTimeoutMs bounds the wait for each
    /// single frame, not the life of the connection.
    /// </summary>
    public LanListener(int preferredPort, EnvelopeHandler handler, ILogger<LanListener> logger, int idleReadTimeoutMs = 30_000, IPAddress? bindAddress = null)
    {
        _preferredPort = preferredPort;
        _bindAddress = bindAddress ?? IPAddress.Any;
        _handler = handler;
        _logger = logger;
        _idleReadTimeoutMs = idleReadTimeoutMs;
    }

    /// <summary>
    /// Binding happens synchronously, so a bind failure throws here instead of inside the
    /// background loop. The returned task is already complete once the accept loop has been queued.
    /// </summary>
    public Task StartAsync(CancellationToken ct)
    {
        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        _listener = TryBind(_preferredPort);
        if (_listener is null)
        {
            throw new InvalidOperationException("Could not bind any TCP port for LanListener.");
        }

        // The port is read back from the bound socket because the fallback in TryBind may have
        // picked a different port than the preferred one.
        ActualPort = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _logger.LogInformation("CyriNix LAN listener started on port {Port}", ActualPort);

        _acceptLoop = Task.Run(() => AcceptLoopAsync(_cts.Token), _cts.Token);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Tries the preferred port first. On a SocketException, such as the port already being in use,
    /// it binds port 0 so the OS assigns a free ephemeral port. It returns null only if both
    /// attempts fail.
    /// </summary>
    private TcpListener? TryBind(int preferred)
    {
        try
        {
            var l = new TcpListener(_bindAddress, preferred);
            l.Start();
            return l;
        }
        catch (SocketException ex)
        {
            _logger.LogWarning(ex, "CyriNix LAN listener could not bind preferred port {Port}; falling back to ephemeral.", preferred);
        }

        try
        {
            var l = new TcpListener(_bindAddress, 0);
            l.Start();
            return l;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "CyriNix LAN listener could not bind any ephemeral port.");
            return null;
        }
    }

    private async Task AcceptLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                // Cancellation ends the loop. Any other accept error is logged and retried, which
                // is why DisposeAsync cancels before it stops the listener.
                client = await _listener!.AcceptTcpClientAsync(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Accept failed; will retry.");
                continue;
            }

            // Each client runs on its own untracked task, so one slow peer does not block
            // accepting others. DisposeAsync does not wait for these tasks.
            _ = Task.Run(() => HandleClientAsync(client, ct), ct);
        }
    }

    private async Task HandleClientAsync(TcpClient client, CancellationToken ct)
    {
        // When the remote endpoint is unavailable, IPAddress.None with port 0 is used so that
        // logging and the handler always get a non-null endpoint.
        var remote = (IPEndPoint)(client.Client.RemoteEndPoint ?? new IPEndPoint(IPAddress.None, 0));
        try
        {
            await using var stream = client.GetStream();
            while (!ct.IsCancellationRequested)
            {
                CyriNixEnvelope? env;
                try
                {
                    // A fresh linked source per frame restarts the idle timer for every read. With
                    // the default 30_000, a peer silent for 30 seconds between frames is
                    // disconnected.
                    using var idle = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    idle.CancelAfter(_idleReadTimeoutMs);
                    env = await EnvelopeCodec.ReadFrameAsync(stream, idle.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                {
                    _logger.LogTrace("Closing idle connection from {Remote}.", remote);
                    break;
                }

                // A null frame ends this connection's loop.
                if (env is null) break;

                CyriNixEnvelope? reply = null;
                try
                {
                    // A handler exception is logged and yields no reply, but the connection stays
                    // open for further frames.
                    reply = await _handler(env, remote, ct).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Envelope handler failed for kind {Kind} from {Remote}", env.Kind, remote);
                }

                if (reply is not null)
                {
                    try
                    {
                        await EnvelopeCodec.WriteFrameAsync(stream, reply, ct).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to write reply envelope to {Remote}", remote);
                    }
                }
            }
        }
        catch (EndOfStreamException)
        {
        }
        catch (InvalidDataException ex)
        {
            _logger.LogWarning(ex, "Bad frame from {Remote}", remote);
        }
        catch (Exception ex) when (ex is IOException or SocketException)
        {
            _logger.LogDebug(ex, "Connection from {Remote} dropped.", remote);
        }
        finally
        {
            client.Dispose();
        }
    }

    /// <summary>
    /// Returning null means the handler has nothing to send back, and the loop then just reads the
    /// next frame.
    /// </summary>
    public delegate Task<CyriNixEnvelope?> EnvelopeHandler(CyriNixEnvelope envelope, IPEndPoint remote, CancellationToken ct);

    public async ValueTask DisposeAsync()
    {
        // Each step is guarded so that a failure in one still lets the others run. Cancelling
        // first stops the accept loop from treating the listener's shutdown as a retryable error.
        try { _cts?.Cancel(); } catch { }
        try { _listener?.Stop(); } catch { }
        if (_acceptLoop is not null) { try { await _acceptLoop.ConfigureAwait(false); } catch { } }
        _cts?.Dispose();
    }
}
