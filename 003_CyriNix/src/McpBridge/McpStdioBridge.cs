/*
 * Runs an MCP server over standard input and output that exposes the CyriNix tools and relays
 * their calls to the tray app. The data directory comes from the command line or falls back to the
 * default, and a single ControlChannelClient bound to it is registered so the tools discovered in
 * the assembly can receive it through dependency injection. Logging goes only to standard error at
 * Warning and above, which leaves standard output to the protocol. RunAsync awaits the host until
 * it stops or the token is cancelled, then disposes it.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Protocol;
using CyriNix.Mcp;
using CyriNix.Mcp.Tools;
using CyriNix.Core.Services;

namespace CyriNix.McpBridge;

public static class McpStdioBridge
{
    /// <summary>
    /// Accepts both --data-dir=path and --data-dir path, and the first match wins. Quotes are
    /// trimmed and a relative path resolves against the current directory. A trailing --data-dir
    /// with no value is skipped, and the default data directory is returned.
    /// </summary>
    public static string ResolveDataDirectory(string[] args)
    {
        for (var i = 0; i < args.Length; i++)
        {
            // The prefix match ignores case, so --DATA-DIR=x is accepted as well.
            if (args[i].StartsWith("--data-dir=", StringComparison.OrdinalIgnoreCase))
            {
                return Path.GetFullPath(args[i]["--data-dir=".Length..].Trim('"'));
            }

            if (string.Equals(args[i], "--data-dir", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                return Path.GetFullPath(args[i + 1].Trim('"'));
            }
        }

        return CyriNixPaths.DefaultDataDirectory();
    }

    public static async Task RunAsync(string dataDirectory, string version, CancellationToken ct = default)
    {
        HostApplicationBuilder builder = Host.CreateApplicationBuilder();
        builder.Logging.ClearProviders();
        // Standard output carries the stdio MCP transport, so a threshold of Trace routes every
        // console log line to standard error and keeps protocol messages uncorrupted.
        builder.Logging.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace);
        // Only warnings and errors are written, which keeps standard error quiet during normal
        // tool traffic.
        builder.Logging.SetMinimumLevel(LogLevel.Warning);

        // One client serves the whole process, bound to the resolved data directory; because it
        // rereads the token on every call, a tray restart needs no bridge restart.
        builder.Services.AddSingleton(new ControlChannelClient(dataDirectory));
        builder.Services
            .AddMcpServer(options =>
            {
                options.ServerInfo = new Implementation { Name = "CyriNix", Version = version };
                // Sent to the MCP client during initialization as guidance on using the delegation
                // tools; nothing in this code parses or checks the text.
                options.ServerInstructions =
                    "Delegate an authorized remote outcome once with assign_work. Discover the peer's current\ncapabilities first; include the goal, constraints, source/artifact identities, success criteria,\nand expected evidence. Keep one remote owner responsible for execution, recovery and verification.\nDo not start a competing repair, deployment or restart while that owner may still be working.\n\nFor a background handoff, use continue_with_local_agent=true only after checking that the assigning\ndevice has a ready local agent and that a local follow-up is wanted. Completion or failure then\nstarts that device's configured agent in the CyriNix conversation; it does not resume the original\nexternal chat, and Blocked is not a terminal callback. Otherwise use wait_for_work with the last\nupdatedUtcMs as since. Heartbeats are not milestones; avoid repeated status messages and log-reading\nwork orders. Use send_message for necessary clarification, not step-by-step supervision. Messages\nto an active persistent conversation can queue behind its turn; they are not interrupts.\n\nPrefer advertised jobs for deterministic operations. Only jobs with a supported durable checkpoint\ncan use resume_after_restart. Persistent LLM sessions still have receiver-owned turn timeouts.\nBefore retrying a timeout or stale result, inspect the existing process, checkpoint and external\nstate; silence does not release ownership or prove that a write failed. Resume only unfinished\nwork, reuse evidence only when its identity and validity match, and preserve all required gates.\nThe worker should report milestones/blockers and complete_work with verification results, exact\nartifact paths/URLs and hashes where relevant, and any remaining limitation. The assigning side\nreviews that receipt and performs a proportionate independent check before claiming completion.";
            })
            .WithStdioServerTransport()
            .WithToolsFromAssembly(typeof(CyriNixMcpTools).Assembly);

        IHost host = builder.Build();
        // Disposal sits in finally so the host is released even when RunAsync ends by cancellation
        // or an exception.
        try { await host.RunAsync(ct).ConfigureAwait(false); }
        finally { host.Dispose(); }
    }
}
