using System.Net;
using System.Net.Sockets;

namespace CyriNix.Tests;

/// <summary>
/// A web server on 127.0.0.1 for the tests (run them inside `unshare -n`): answers each request from
/// the given function and records what was asked (method, path, body).
/// </summary>
public sealed class LoopbackHttp : IDisposable
{
    private readonly HttpListener _listener = new();
    public List<(string Method, string Path, string Body)> Requests { get; } = [];
    public string BaseUrl { get; }

    public LoopbackHttp(Func<string, (int Status, byte[] Body)> respond)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseUrl = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(BaseUrl + "/");
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); } catch { return; }
                var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                var path = context.Request.Url!.AbsolutePath;
                lock (Requests) Requests.Add((context.Request.HttpMethod, path, body));
                var (status, bytes) = respond(path);
                context.Response.StatusCode = status;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();
}
