/*
 * Picks one of two stdio modes from the command-line arguments. If the run flag appears, one JSON
 * request is read from standard input under a character cap and deserialized with the runner's
 * JSON options. It is then passed to CSharpProgramRunner, whose integer result becomes the exit
 * code. Otherwise the bridge serves with a data directory resolved from the arguments and the
 * assembly version, and the process exits with 0 once it returns.
 */
using CyriNix.Mcp;
using CyriNix.McpBridge;
using System.Reflection;

// CyriNix.mcp — the project's own MCP server.
//
// Two modes over stdio, one binary:
//   (default)                      JSON-RPC MCP server, served by the
//                                  McpStdioBridge.
//   --run-csharp                   compile-and-run helper: reads one JSON
//                                  request (CSharpProgramRequest) from stdin,
//                                  runs it with CSharpProgramRunner, writes
//                                  its output to stdout.

if (CSharpRunnerMode.IsRequested(args))
{
    return await CSharpRunnerMode.RunAsync();
}

var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.0";
await McpStdioBridge.RunAsync(McpStdioBridge.ResolveDataDirectory(args), version);
return 0;

namespace CyriNix.Mcp
{
    using System.Linq;
    using System.Text;
    using System.Text.Json;
    using System.Text.Json.Nodes;
    using SwarmCore.Scripting;

    internal static class CSharpRunnerMode
    {
        public const string Flag = "--run-csharp";

        public static bool IsRequested(string[] args)
        {
            // Matches anywhere in the arguments and ignores case, so "--RUN-CSHARP" also selects
            // runner mode.
            return args.Any(a => string.Equals(a, Flag, StringComparison.OrdinalIgnoreCase));
        }

        public static async Task<int> RunAsync(CancellationToken ct = default)
        {
            CSharpProgramRequest? request;
            // Oversized input, empty input and malformed JSON all end in this catch with exit code
            // 64.
            try
            {
                using var stdin = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
                var raw = await ReadBoundedAsync(stdin, 2_000_000).ConfigureAwait(false);
                request = JsonSerializer.Deserialize<CSharpProgramRequest>(raw, CSharpProgramRunner.JsonOptions);
            }
            catch (Exception ex)
            {
                await Console.Error.WriteLineAsync("[csharp] could not read the request: " + ex.Message).ConfigureAwait(false);
                return 64;
            }
            // The JSON literal null deserializes to null without throwing, so it needs its own
            // check.
            if (request == null)
            {
                await Console.Error.WriteLineAsync("[csharp] the request was empty.").ConfigureAwait(false);
                return 64;
            }

            // AutoFlush pushes every write through at once, since these writers are never flushed
            // or disposed afterwards.
            var stdout = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
            var stderr = new StreamWriter(Console.OpenStandardError(), new UTF8Encoding(false)) { AutoFlush = true };
            return await CSharpProgramRunner.RunAsync(request, stdout, stderr, ct).ConfigureAwait(false);
        }

        private static async Task<string> ReadBoundedAsync(TextReader reader, int maxCharacters)
        {
            var buffer = new char[8192];
            var builder = new StringBuilder();
            while (true)
            {
                var read = await reader.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                // A zero-length read means standard input has ended.
                if (read == 0)
                {
                    return builder.ToString();
                }
                // The cap is checked before appending, so the text never exceeds maxCharacters:
                // 1,995,000 held plus an 8,192 read is 2,003,192, which throws.
                if (builder.Length + read > maxCharacters)
                {
                    throw new InvalidDataException($"request exceeded {maxCharacters} characters");
                }
                builder.Append(buffer, 0, read);
            }
        }
    }

}
