/*
 * Stands in for SwarmCore.LlmRouting.Providers.GrokCliLlmProvider of the maker's SwarmCore library (not
 * available): the reading of the Grok CLI's `--output-format json` answer, one JSON object (all of stdout,
 * else its last JSON line) with the reply in "result" and the session in "session_id", or an "error" that is
 * either a message or an object with one.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SwarmCore.LlmRouting.Providers;

/// <summary>Reads grok's JSON output.</summary>
public static class GrokCliLlmProvider
{
    /// <summary>The error the output reports, or null.</summary>
    public static string? TryReadJsonError(string stdout) =>
        LastJsonObject(stdout)?["error"] switch
        {
            JsonValue value => value.ToString(),
            JsonObject error => (string?)error["message"] ?? error.ToJsonString(),
            _ => null,
        };

    /// <summary>True with the reply text (and session id) when the output is a grok answer.</summary>
    public static bool TryParseJsonOutput(string stdout, out string text, out string? sessionId)
    {
        var answer = LastJsonObject(stdout);
        text = (string?)answer?["result"] ?? string.Empty;
        sessionId = (string?)answer?["session_id"];
        return answer?["result"] is JsonValue;
    }

    private static JsonObject? LastJsonObject(string stdout)
    {
        var lines = stdout.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var line in lines.Reverse().Prepend(stdout))
        {
            try
            {
                if (JsonNode.Parse(line) is JsonObject found)
                    return found;
            }
            catch (JsonException)
            {
            }
        }

        return null;
    }
}
