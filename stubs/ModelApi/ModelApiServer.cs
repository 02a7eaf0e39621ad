/*
 * Stands in for the model vendors' HTTP APIs that CyriNix's agent providers call: OpenAI responses
 * (POST {base}/responses) and chat completions ({base}/chat/completions, as OpenRouter and xAI serve
 * them), Anthropic messages ({base}/v1/messages), Gemini generateContent
 * ({base}/models/{model}:generateContent?key=) and Ollama chat ({base}/api/chat, with tool calls). It
 * listens on 127.0.0.1 only, on a free port. Each request is recorded (API, model, the key it carried,
 * the last user message). The answer is made from that message: "<api> <model>: " and the goal the
 * prompt states (its first line when it states none), in capitals. On Ollama chat with tools, a user
 * message naming an offered tool followed by a JSON object is answered with that tool call, and a tool
 * result is answered with "<api> <model>: done: " and the result. A keyed API asked without a key
 * answers 401.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace CyriNix.StandIns;

/// <summary>One request the stand-in answered.</summary>
public sealed record ModelApiCall(string Api, string Model, string? Key, string Prompt);

public sealed class ModelApiServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly List<ModelApiCall> _calls = [];

    public ModelApiServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        _listener.Prefixes.Add(BaseUrl + "/");
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public string BaseUrl { get; }

    public IReadOnlyList<ModelApiCall> Calls { get { lock (_calls) return _calls.ToList(); } }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException) { return; }
            var request = context.Request;
            var body = request.HasEntityBody ? JsonNode.Parse(await new StreamReader(request.InputStream).ReadToEndAsync()) : null;
            var (status, answer) = Answer(request.Url!.AbsolutePath, request.Headers, request.QueryString["key"], body);
            var bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    private (int, JsonNode) Answer(string path, System.Collections.Specialized.NameValueCollection headers, string? queryKey, JsonNode? body)
    {
        var bearer = headers["Authorization"] is { } auth && auth.StartsWith("Bearer ", StringComparison.Ordinal) ? auth[7..] : null;
        var (api, key, messages) = path switch
        {
            _ when path.EndsWith("/responses") => ("openai-responses", bearer, body?["input"]),
            _ when path.EndsWith("/chat/completions") => ("openai-chat-compatible", bearer, body?["messages"]),
            _ when path.EndsWith("/v1/messages") => ("anthropic", headers["x-api-key"], body?["messages"]),
            _ when path.EndsWith(":generateContent") => ("gemini", queryKey, body?["contents"]),
            _ when path.EndsWith("/api/chat") => ("ollama", null, body?["messages"]),
            _ => (null, null, null),
        };
        if (api is null || body is null)
            return (404, new JsonObject { ["error"] = $"nothing is served at {path}" });
        if (api != "ollama" && string.IsNullOrEmpty(key))
            return (401, new JsonObject { ["error"] = new JsonObject { ["message"] = "401 Unauthorized: no API key was sent." } });

        var model = api == "gemini" ? Uri.UnescapeDataString(path.Split("/models/")[1].Split(':')[0]) : (string?)body["model"] ?? string.Empty;
        var last = messages?.AsArray().LastOrDefault();
        var text = (string?)last?["content"] ?? (string?)last?["parts"]?[0]?["text"] ?? string.Empty;
        lock (_calls) _calls.Add(new ModelApiCall(api, model, key, text));

        if (api == "ollama")
        {
            var tools = (body["tools"] as JsonArray ?? []).Select(t => (string?)t?["function"]?["name"]).OfType<string>().ToList();
            var call = Regex.Match(text, @"(\w+)\s*(\{.*\})", RegexOptions.Singleline);
            var message = (string?)last?["role"] == "tool"
                ? new JsonObject { ["role"] = "assistant", ["content"] = $"{api} {model}: done: {text.Trim()}" }
                : (string?)last?["role"] == "user" && call.Success && tools.Contains(call.Groups[1].Value)
                    ? new JsonObject
                    {
                        ["role"] = "assistant", ["content"] = string.Empty,
                        ["tool_calls"] = new JsonArray(new JsonObject { ["function"] = new JsonObject { ["name"] = call.Groups[1].Value, ["arguments"] = JsonNode.Parse(call.Groups[2].Value) } }),
                    }
                    : new JsonObject { ["role"] = "assistant", ["content"] = Reply(api, model, text) };
            return (200, new JsonObject { ["model"] = model, ["message"] = message, ["done"] = true });
        }

        var reply = Reply(api, model, text);
        return (200, api switch
        {
            "openai-responses" => new JsonObject { ["output"] = new JsonArray(new JsonObject { ["type"] = "message", ["content"] = new JsonArray(new JsonObject { ["type"] = "output_text", ["text"] = reply }) }) },
            "openai-chat-compatible" => new JsonObject { ["choices"] = new JsonArray(new JsonObject { ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = reply } }) },
            "anthropic" => new JsonObject { ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = reply }) },
            _ => new JsonObject { ["candidates"] = new JsonArray(new JsonObject { ["content"] = new JsonObject { ["role"] = "model", ["parts"] = new JsonArray(new JsonObject { ["text"] = reply }) } }) },
        });
    }

    /// <summary>"api model: " and the prompt's goal (the line after "Goal:", else its first line), in capitals.</summary>
    private static string Reply(string api, string model, string prompt)
    {
        var lines = prompt.Split('\n', StringSplitOptions.TrimEntries);
        var goal = Array.IndexOf(lines, "Goal:") is var i and >= 0 && i + 1 < lines.Length ? lines[i + 1] : lines[0];
        return $"{api} {model}: {goal.ToUpperInvariant()}";
    }

    public void Dispose() => _listener.Close();
}
