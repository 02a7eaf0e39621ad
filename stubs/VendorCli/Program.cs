/*
 * Stands in for the vendor command-line agents CyriNix launches on the user's own subscription: OpenAI
 * `codex` (`exec PROMPT` and the `app-server` JSON-RPC session), Anthropic `claude` (-p, prompt on stdin),
 * Google `gemini` (--prompt TEXT), Antigravity `agy` (stream-json in and out) and `grok`
 * (--prompt-file, JSON out). The first argument names the CLI to act as (a wrapper script named like the
 * CLI passes it); the rest are the CLI's own arguments.
 * Sign-in lives in $VENDOR_CLI_HOME/<cli>.signin, holding the time it expires: `codex login` /
 * `<cli> auth login` signs in (after a short pause, as a browser round-trip takes), `codex login status` /
 * `<cli> auth status` reports it (exit 0 when signed in), and a task without a valid sign-in fails with a
 * 401 as the real CLIs do. Every invocation's arguments are appended to $VENDOR_CLI_HOME/<cli>.calls.
 * The answer is made from the prompt: the CLI's name, the model asked for, and the goal the prompt states
 * (its first line when it states none).
 */
using System.Text.Json;
using System.Text.Json.Nodes;

var cli = args[0];
var rest = args.Skip(1).ToList();
var home = Environment.GetEnvironmentVariable("VENDOR_CLI_HOME")
           ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".vendor-cli");
Directory.CreateDirectory(home);
File.AppendAllText(Path.Combine(home, cli + ".calls"), JsonSerializer.Serialize(rest) + "\n");
var signInFile = Path.Combine(home, cli + ".signin");
DateTimeOffset? expires = File.Exists(signInFile) ? DateTimeOffset.Parse(File.ReadAllText(signInFile).Trim()) : null;
var signedIn = expires > DateTimeOffset.UtcNow;
var login = cli == "codex" ? "codex login" : $"{cli} auth login";
var authError = expires is null
    ? $"401 Unauthorized: not logged in. Run `{login}`."
    : $"401 Unauthorized: your OAuth token has expired. Please sign in again with `{login}`.";
string? Option(string name) => rest.IndexOf(name) is var i and >= 0 && i + 1 < rest.Count ? rest[i + 1] : null;

var command = string.Join(' ', rest.Take(2));
if (command is "login status" or "auth status")
{
    Console.WriteLine(signedIn ? "Logged in using a subscription" : authError);
    return signedIn ? 0 : 1;
}

if (command is "login" or "auth login")
{
    Thread.Sleep(1000);
    File.WriteAllText(signInFile, DateTimeOffset.UtcNow.AddDays(30).ToString("O"));
    Console.WriteLine("Successfully logged in");
    return 0;
}

// Codex takes `-c key=value` overrides before its subcommand.
if (cli == "codex" && rest.Contains("app-server"))
    return AppServer();

string prompt;
switch (cli)
{
    case "codex" when rest.Contains("exec") && rest[^1] != "exec":
        prompt = rest[^1];
        break;
    case "claude" when rest.Contains("--print") || rest.Contains("-p"):
        prompt = Console.In.ReadToEnd();
        break;
    case "gemini" when Option("--prompt") is { } text:
        prompt = text;
        break;
    case "agy" when Option("--input-format") == "stream-json" && Option("--output-format") == "stream-json":
        var envelope = JsonNode.Parse(Console.In.ReadLine() ?? "{}");
        prompt = (string?)envelope?["message"]?["content"]?[0]?["text"] ?? string.Empty;
        break;
    case "grok" when Option("--prompt-file") is { } file && Option("--output-format") == "json":
        prompt = File.ReadAllText(file);
        break;
    default:
        Console.Error.WriteLine($"{cli}: unsupported arguments: {string.Join(' ', rest)}");
        return 2;
}

if (!signedIn)
{
    Console.Error.WriteLine(authError);
    return 1;
}

var answer = Answer(Option("--model") ?? Option("-m"), prompt);
switch (cli)
{
    case "agy":
        Console.WriteLine(new JsonObject { ["type"] = "system", ["subtype"] = "init" }.ToJsonString());
        Console.WriteLine(new JsonObject { ["type"] = "assistant", ["message"] = new JsonObject { ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = answer }) } }.ToJsonString());
        Console.WriteLine(new JsonObject { ["type"] = "result", ["subtype"] = "success", ["is_error"] = false, ["result"] = answer }.ToJsonString());
        break;
    case "grok":
        Console.WriteLine(new JsonObject { ["result"] = answer, ["session_id"] = Guid.NewGuid().ToString() }.ToJsonString());
        break;
    default:
        Console.WriteLine(answer);
        break;
}

return 0;

string Answer(string? model, string text)
{
    var lines = text.Split('\n').Select(l => l.Trim()).ToList();
    var goal = lines.IndexOf("Goal:") is var g and >= 0 && g + 1 < lines.Count ? lines[g + 1] : lines[0];
    return $"{cli}{(model is null ? "" : $" ({model})")} did: {goal}";
}

// Codex's app-server: newline-delimited JSON-RPC on stdin/stdout. A `-c sandbox_mode=...` override on
// the command line stands for a managed requirement that pins the sandbox whatever a thread asks for.
int AppServer()
{
    var pinnedSandbox = rest.Select(a => a.StartsWith("sandbox_mode=", StringComparison.Ordinal) ? a["sandbox_mode=".Length..] : null)
        .LastOrDefault(a => a is not null);
    var threads = new Dictionary<string, int>();
    void Send(JsonObject message) => Console.WriteLine(message.ToJsonString());
    while (Console.ReadLine() is { } line)
    {
        var request = JsonNode.Parse(line)!;
        var id = request["id"]?.DeepClone();
        var parameters = request["params"];
        switch ((string?)request["method"])
        {
            case "initialize":
                Send(new JsonObject { ["id"] = id, ["result"] = new JsonObject { ["userAgent"] = "codex-stand-in" } });
                break;
            case "thread/start":
                var threadId = Guid.NewGuid().ToString("N");
                threads[threadId] = 0;
                var sandbox = pinnedSandbox ?? (string?)parameters?["sandbox"] ?? "read-only";
                var sandboxType = string.Concat(sandbox.Split('-').Select((w, i) => i == 0 ? w : char.ToUpperInvariant(w[0]) + w[1..]));
                Send(new JsonObject
                {
                    ["id"] = id,
                    ["result"] = new JsonObject
                    {
                        ["thread"] = new JsonObject { ["id"] = threadId },
                        ["model"] = parameters?["model"]?.DeepClone(),
                        ["approvalPolicy"] = parameters?["approvalPolicy"]?.DeepClone(),
                        ["sandbox"] = new JsonObject { ["type"] = sandboxType },
                    },
                });
                break;
            case "turn/start":
                var thread = (string?)parameters?["threadId"] ?? string.Empty;
                if (!threads.TryGetValue(thread, out var turns))
                {
                    Send(new JsonObject { ["id"] = id, ["error"] = new JsonObject { ["code"] = -32602, ["message"] = $"unknown thread {thread}" } });
                    break;
                }

                threads[thread] = ++turns;
                var turnId = $"{thread}-{turns}";
                Send(new JsonObject { ["id"] = id, ["result"] = new JsonObject { ["turn"] = new JsonObject { ["id"] = turnId, ["status"] = "inProgress" } } });
                var reply = signedIn
                    ? $"[thread {thread} turn {turns}] " + Answer((string?)parameters?["model"], (string?)parameters?["input"]?[0]?["text"] ?? string.Empty)
                    : null;
                foreach (var word in (reply ?? string.Empty).Split(' '))
                    Send(new JsonObject { ["method"] = "item/agentMessage/delta", ["params"] = new JsonObject { ["delta"] = word + " " } });
                Send(new JsonObject
                {
                    ["method"] = "turn/completed",
                    ["params"] = new JsonObject
                    {
                        ["turn"] = reply is null
                            ? new JsonObject { ["id"] = turnId, ["status"] = "failed", ["error"] = new JsonObject { ["message"] = authError } }
                            : new JsonObject { ["id"] = turnId, ["status"] = "completed" },
                    },
                });
                break;
        }
    }

    return 0;
}
