/*
 * Forwards requests to the locally running tray app over HTTP and returns a JSON string instead of
 * throwing for ordinary failures. Each call rereads the port and bearer token from the data
 * directory, builds a fresh request and sends it through one shared HttpClient. A 401 answer
 * triggers a short wait, a fresh token read and one retry. Caller cancellation propagates, while
 * an expired per-call timeout, an unreachable endpoint or a missing token each become an error
 * object the MCP side can pass on.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using CyriNix.Core.Control;

namespace CyriNix.Mcp;

/// <summary>
/// Thin HTTP client over the local control channel of the running CyriNix tray app.
/// </summary>
public sealed class ControlChannelClient
{
    /// <summary>
    /// Returned as the response body whenever no usable token exists or the connection fails, so
    /// callers get the same shape as a server error.
    /// </summary>
    public const string NotRunningJson = "{\"error\":\"CyriNix is not running. Start the CyriNix tray app on this machine and try again.\"}";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Outer limit for every request; a per-call timeout longer than 150 s is still cut short here.
    /// </summary>
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(150) };

    private readonly string _dataDirectory;

    public ControlChannelClient(string dataDirectory) => _dataDirectory = dataDirectory;

    private (string BaseUrl, string Token)? Resolve()
    {
        LocalControlToken? token = LocalControlToken.Read(_dataDirectory);
        // A missing token file, an empty token or a non-positive port all count as not running.
        if (token is null || string.IsNullOrEmpty(token.Token) || token.Port <= 0) return null;
        return ($"http://127.0.0.1:{token.Port}", token.Token);
    }

    private HttpRequestMessage Build(HttpMethod method, string path, object? body, string token)
    {
        HttpRequestMessage request = new(method, path);
        request.Headers.Authorization = new("Bearer", token);
        if (body is not null) request.Content = JsonContent.Create(body, options: Json);
        return request;
    }

    public async Task<string> SendAsync(HttpMethod method, string path, object? body, CancellationToken ct, TimeSpan? timeout = null)
    {
        var resolved = Resolve();
        if (resolved is null) return NotRunningJson;

        // Kept before ct is swapped for the linked token, because the linked token also cancels on
        // timeout and could not tell the two causes apart in the catch filters.
        var callerToken = ct;
        using CancellationTokenSource timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        try
        {
            if (timeout is not null)
            {
                timeoutCts.CancelAfter(timeout.Value);
                ct = timeoutCts.Token;
            }
            using var response = await SendOnceAsync(method, path, body, resolved.Value, ct).ConfigureAwait(false);
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // The control token can change while the control plane restarts.
                // Wait briefly only for a request rejected by authentication.
                await Task.Delay(100, ct).ConfigureAwait(false);
                // Rereads the token file so a token rewritten during a restart is picked up; if
                // the file is now unusable, the original 401 body is returned below.
                resolved = Resolve();
                if (resolved is not null)
                {
                    using var retry = await SendOnceAsync(method, path, body, resolved.Value, ct).ConfigureAwait(false);
                    return await retry.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                }
            }
            return await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (callerToken.IsCancellationRequested)
        {
            // MCP cancellation remains distinct from a finite protocol wait.
            throw;
        }
        catch (OperationCanceledException) when (timeout is not null)
        {
            // With the 30 s wrapper timeout the message says within 30 s; a TaskCanceledException
            // from HttpClient's own 150 s limit also lands here whenever a timeout was given.
            return JsonSerializer.Serialize(
                new { error = $"CyriNix did not answer {path} within {timeout.Value.TotalSeconds:F0} s. The tray is running; the request may still be in progress." });
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or System.IO.IOException)
        {
            return NotRunningJson;
        }
    }

    private async Task<HttpResponseMessage> SendOnceAsync(
        HttpMethod method,
        string path,
        object? body,
        (string BaseUrl, string Token) resolved,
        CancellationToken ct)
    {
        using var request = Build(method, resolved.BaseUrl + path, body, resolved.Token);
        return await _http.SendAsync(request, ct).ConfigureAwait(false);
    }

    public Task<string> GetAsync(string path, CancellationToken ct)
        => SendAsync(HttpMethod.Get, path, null, ct, TimeSpan.FromSeconds(30));

    public Task<string> GetAsync(string path, TimeSpan timeout, CancellationToken ct)
        => SendAsync(HttpMethod.Get, path, null, ct, timeout);

    public Task<string> PostAsync(string path, object? body, CancellationToken ct)
        => SendAsync(HttpMethod.Post, path, body, ct, TimeSpan.FromSeconds(30));

    public Task<string> PostAsync(string path, object? body, TimeSpan timeout, CancellationToken ct)
        => SendAsync(HttpMethod.Post, path, body, ct, timeout);
}
