using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Description of the bundled agent-mcp helper as a CLI process to spawn —
/// the runner's own executable plus <c>--data-dir</c>. Pure data + helpers so
/// the composition layer owns process spawning (and shuts it down) while this
/// assembly stays config-agnostic.
/// </summary>
public sealed record AgentMcpServer(string Command, IReadOnlyList<string> Arguments)
{
    /// <summary>
    /// The MCP server name registered in Claude's/Codex's config — also the
    /// namespace prefix of the tools they expose (<c>mcp__cyrinix__…</c> /
    /// <c>mcp.cyrinix.…</c>).
    /// </summary>
    public const string ServerName = "cyrinix";

    /// <summary>
    /// Directory to persist agent MCP config into (creatable, and comfortably
    /// outside the repository the agent works in). When null the helper falls
    /// back to the system temp directory.
    /// </summary>
    public string? ConfigDirectory { get; init; }

    /// <summary>
    /// Describes this runner's own executable serving <c>swarm agent-mcp</c>.
    /// Returns null when the executable can't be located as a standalone file
    /// (e.g. running unbundled via <c>dotnet …</c>) — agent chat then degrades
    /// to plain headless chat without the Swarm messaging tools.
    /// </summary>
    public static AgentMcpServer? ForBundledHelper(string dataDirectory)
    {
        var command = CSharpAgentHandler.LocateRunner();
        if (string.IsNullOrWhiteSpace(command) ||
            command.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        return new AgentMcpServer(command, new[] { "--data-dir", dataDirectory })
        {
            ConfigDirectory = System.IO.Path.Combine(dataDirectory, "agent-mcp"),
        };
    }

    /// <summary>
    /// The Claude Code <c>--mcp-config</c> document registering the server —
    /// passed per turn, since Claude reads MCP servers from its own config
    /// files.
    /// </summary>
    public string ClaudeMcpConfigJson() => JsonSerializer.Serialize(new Dictionary<string, object?>
    {
        ["mcpServers"] = new Dictionary<string, object?>
        {
            [ServerName] = new Dictionary<string, object?>
            {
                ["command"] = Command,
                ["args"] = Arguments,
            },
        },
    });

    /// <summary>
    /// Writes the Claude MCP config JSON to a STABLE, runner-owned file and
    /// returns its path. Passing the document inline (as a quoted <c>--mcp-config
    /// '{"mcpServers":…}'</c> argument) is mangled by cmd.exe's argument parsing
    /// on Windows — the JSON quotes/backslashes round-trip badly, Claude exits 1
    /// with no usable output, and the device flips to Failed. A stable path under
    /// the encrypted data dir is quoteless, avoids cmd parsing, and (being fixed
    /// per config) also keeps the provider's per-turn launch line stable so its
    /// session-resume detection still works.
    /// </summary>
    /// <param name="directory">Override the config directory (tests); defaults to
    /// <see cref="ConfigDirectory"/>, falling back to the temp directory.</param>
    public string WriteClaudeMcpConfigFile(string? directory = null)
    {
        var json = ClaudeMcpConfigJson();
        // Content-addressed name: stable per distinct config (so resume works)
        // and a later/custom server command gets a fresh file rather than
        // overwriting one an in-flight turn may still be reading.
        var digest = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(json)))[..16];
        var dir = directory
            ?? ConfigDirectory
            ?? Path.Combine(Path.GetTempPath(), "cyrinix-agent-mcp");
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, $"claude-mcp-{digest}.json");

        // Already present with the same content (the digest names the content).
        if (File.Exists(path))
        {
            try
            {
                if (File.ReadAllText(path) == json)
                {
                    return path;
                }
            }
            catch (IOException) { /* lost a race; rewrite below */ }
            catch (UnauthorizedAccessException) { /* lost a race; rewrite below */ }
        }

        // Atomic publish (#36): stage a UNIQUE-named temp file and move it into
        // place. A per-turn worker on the same data dir can reach this
        // concurrently; the old shared "<digest>.json.tmp" let one worker's Move
        // step on another's temp → FileNotFoundException and the turn failed
        // before spawn. Unique temp names + rename-based publish make this safe.
        var tempPath = $"{path}.{Guid.NewGuid():N}.tmp";
        try
        {
            File.WriteAllText(tempPath, json);
            File.Move(tempPath, path, overwrite: true);
        }
        finally
        {
            if (File.Exists(tempPath))
            {
                try { File.Delete(tempPath); }
                catch (IOException) { /* best-effort cleanup */ }
                catch (UnauthorizedAccessException) { /* best-effort cleanup */ }
            }
        }
        return path;
    }

    /// <summary>
    /// CLI overrides registering the server with a Codex session for a single
    /// turn (<c>-c key=value</c>, no global config mutation).
    /// </summary>
    public IReadOnlyList<string> CodexConfigOverrides()
    {
        return new[]
        {
            "-c", $"mcp_servers.cyrinix.command={TomlString(Command)}",
            "-c", $"mcp_servers.{ServerName}.args=[{string.Join(",", Arguments.Select(TomlString))}]",
        };
    }

    internal static string TomlString(string value)
    {
        var builder = new StringBuilder("\"");
        foreach (var ch in value)
        {
            switch (ch)
            {
                case '\\': builder.Append("\\\\"); break;
                case '"': builder.Append("\\\""); break;
                case '\n': builder.Append("\\n"); break;
                case '\r': builder.Append("\\r"); break;
                case '\t': builder.Append("\\t"); break;
                default:
                    if (char.IsControl(ch))
                    {
                        builder.Append($"\\u{(int)ch:X4}");
                    }
                    else
                    {
                        builder.Append(ch);
                    }

                    break;
            }
        }

        return builder.Append('"').ToString();
    }
}
