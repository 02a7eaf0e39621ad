/*
 * Stands in for SwarmCore.LlmRouting.Providers.AntigravityCliProtocol of the maker's SwarmCore library
 * (not available): the headless protocol of the Antigravity CLI (agy). The prompt goes in on stdin as a
 * stream-json user message; the answer comes back as stream-json lines: "assistant" messages with text
 * parts, then one "result" line that says whether the run succeeded and carries the final text.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SwarmCore.LlmRouting.Providers;

/// <summary>The outcome read from agy's stream-json output.</summary>
public sealed record AntigravityStreamResult(bool IsSuccess, string Text, string? Error);

/// <summary>Talks agy's stream-json.</summary>
public static class AntigravityCliProtocol
{
    private static readonly string[] ModelPrefixes = ["gemini-cli:", "antigravity:", "agy:"];

    /// <summary>True when <paramref name="path"/> names the agy (Antigravity) executable.</summary>
    public static bool IsAntigravityExecutable(string path) =>
        Path.GetFileNameWithoutExtension(path.Trim('"')) is var name
        && (name.Equals("agy", StringComparison.OrdinalIgnoreCase) || name.Equals("antigravity", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The --model value for a profile model: its provider prefix removed, none for "default", and,
    /// when the CLI's model list is known, only a slug the CLI offers (spelled as it spells it).
    /// </summary>
    public static string? ResolveModelArgument(string model, IReadOnlyList<string>? discoveredSlugs)
    {
        var value = (model ?? string.Empty).Trim();
        var prefix = ModelPrefixes.FirstOrDefault(p => value.StartsWith(p, StringComparison.OrdinalIgnoreCase));
        if (prefix is not null)
            value = value[prefix.Length..];
        if (value.Length == 0 || value.Equals("default", StringComparison.OrdinalIgnoreCase))
            return null;
        return discoveredSlugs is not { Count: > 0 }
            ? value
            : discoveredSlugs.FirstOrDefault(slug => slug.Equals(value, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The stdin line that hands agy one user prompt.</summary>
    public static string BuildUserInputEnvelope(string prompt) =>
        new JsonObject
        {
            ["type"] = "user",
            ["message"] = new JsonObject
            {
                ["role"] = "user",
                ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = prompt }),
            },
        }.ToJsonString() + "\n";

    /// <summary>Reads agy's stream-json stdout; lines that are not JSON are skipped.</summary>
    public static AntigravityStreamResult ParseStreamJsonOutput(string stdout)
    {
        var assistant = new StringBuilder();
        JsonNode? result = null;
        foreach (var line in stdout.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            JsonNode? node;
            try { node = JsonNode.Parse(line); }
            catch (JsonException) { continue; }
            switch ((string?)node?["type"])
            {
                case "assistant" when (node!["message"]?["content"]) is JsonArray parts:
                    foreach (var part in parts.Where(p => (string?)p?["type"] == "text"))
                        assistant.Append((string?)part!["text"]);
                    break;
                case "result":
                    result = node;
                    break;
            }
        }

        if (result is null)
            return new AntigravityStreamResult(false, assistant.ToString(), null);
        var text = (string?)result["result"] ?? assistant.ToString();
        return result["is_error"]?.GetValue<bool>() == true || (string?)result["subtype"] is { } subtype && subtype != "success"
            ? new AntigravityStreamResult(false, string.Empty, (string?)result["error"] ?? text)
            : new AntigravityStreamResult(true, text, null);
    }
}
