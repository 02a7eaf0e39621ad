/*
 * LanClient against a real LanListener on loopback: a reply, one-way sends, several one-way
 * envelopes on one connection, a stream carrying several request/reply frames, and a refused
 * connection. Run inside a loopback-only network namespace, as .ci/run does.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Channels;
using CyriNix.Core.Protocol;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyriNix.Tests;

public sealed class LanClientTests : IAsyncLifetime
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    private readonly Channel<(CyriNixEnvelope Envelope, IPEndPoint Remote)> _received = Channel.CreateUnbounded<(CyriNixEnvelope, IPEndPoint)>();
    private readonly LanClient _client = new(NullLogger<LanClient>.Instance);
    private LanListener _listener = null!;

    public Task InitializeAsync()
    {
        // Pings get a pong echoing the body; every other kind is one-way.
        _listener = new LanListener(0, (env, remote, ct) =>
        {
            _received.Writer.TryWrite((env, remote));
            return Task.FromResult(env.Kind == EnvelopeKind.PingHeartbeat
                ? Envelope(EnvelopeKind.PongHeartbeat, "re:" + env.Body)
                : null);
        }, NullLogger<LanListener>.Instance, bindAddress: IPAddress.Loopback);
        return _listener.StartAsync(CancellationToken.None);
    }

    public async Task DisposeAsync() => await _listener.DisposeAsync();

    internal static CyriNixEnvelope Envelope(EnvelopeKind kind, string body) => new()
    {
        Kind = kind,
        Nonce = Guid.NewGuid().ToString("N"),
        SenderDeviceId = "test",
        Body = body,
    };

    private async Task<(CyriNixEnvelope Envelope, IPEndPoint Remote)> NextReceived()
    {
        using var cts = new CancellationTokenSource(Wait);
        return await _received.Reader.ReadAsync(cts.Token);
    }

    [Fact]
    public async Task SendAsync_and_SendWithOutcomeAsync_return_the_listeners_reply()
    {
        var reply = await _client.SendAsync("127.0.0.1", _listener.ActualPort, Envelope(EnvelopeKind.PingHeartbeat, "a"),
            waitForReply: true, Wait, CancellationToken.None);
        Assert.Equal(EnvelopeKind.PongHeartbeat, reply?.Kind);
        Assert.Equal("re:a", reply?.Body);

        var outcome = await _client.SendWithOutcomeAsync("127.0.0.1", _listener.ActualPort,
            Envelope(EnvelopeKind.PingHeartbeat, "b"), Wait, Wait);
        Assert.True(outcome.Written);
        Assert.Equal("re:b", outcome.Reply?.Body);
    }

    [Fact]
    public async Task One_way_sends_arrive_and_many_share_one_connection()
    {
        Assert.True(await _client.TrySendOneWayAsync("127.0.0.1", _listener.ActualPort,
            Envelope(EnvelopeKind.ClipboardItem, "single"), Wait));
        Assert.Equal("single", (await NextReceived()).Envelope.Body);

        var batch = new[] { "1", "2", "3" }.Select(b => Envelope(EnvelopeKind.ClipboardDelete, b)).ToList();
        Assert.True(await _client.TrySendManyOneWayAsync("127.0.0.1", _listener.ActualPort, batch, Wait, Wait));
        var got = new[] { await NextReceived(), await NextReceived(), await NextReceived() };
        Assert.Equal(new[] { "1", "2", "3" }, got.Select(g => g.Envelope.Body));
        Assert.Single(got.Select(g => g.Remote).Distinct());
    }

    [Fact]
    public async Task OpenStreamAsync_carries_several_frames_and_their_replies()
    {
        await using var stream = await _client.OpenStreamAsync("127.0.0.1", _listener.ActualPort, Wait);
        Assert.NotNull(stream);
        foreach (var body in new[] { "x", "y" })
        {
            await EnvelopeCodec.WriteFrameAsync(stream!, Envelope(EnvelopeKind.PingHeartbeat, body), CancellationToken.None);
            var reply = await EnvelopeCodec.ReadFrameAsync(stream!, CancellationToken.None);
            Assert.Equal("re:" + body, reply?.Body);
        }
    }

    [Fact]
    public async Task A_refused_connection_is_reported_not_thrown()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        var outcome = await _client.SendWithOutcomeAsync("127.0.0.1", closedPort, Envelope(EnvelopeKind.PingHeartbeat, "z"), Wait, Wait);
        Assert.False(outcome.Written);
        Assert.Null(outcome.Reply);
        Assert.NotNull(outcome.Error);
        Assert.Null(await _client.SendAsync("127.0.0.1", closedPort, Envelope(EnvelopeKind.PingHeartbeat, "z"), true, Wait));
        Assert.False(await _client.TrySendOneWayAsync("127.0.0.1", closedPort, Envelope(EnvelopeKind.ClipboardItem, "z"), Wait));
        Assert.Null(await _client.OpenStreamAsync("127.0.0.1", closedPort, Wait));
    }
}
