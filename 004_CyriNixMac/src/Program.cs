/*
 * Chooses one of four run modes from the command-line arguments, checked in a fixed order: the MCP
 * stdio bridge, a maintenance command, a launch smoke check that only prints a line, and otherwise
 * the AppKit app with its delegate. The first two modes and the bridge need a data directory,
 * which ResolveDataDirectory takes from the arguments, then the environment, then a default.
 */
using System;

namespace CyriNix.Mac;

public static class Program
{
    public static void Main(string[] args)
    {
        // The exact, case-sensitive flag is checked first, so it wins even when maintenance or
        // smoke arguments are also present.
        if (Array.Exists(args, arg => string.Equals(arg, "--mcp-stdio", StringComparison.Ordinal)))
        {
            CyriNix.McpBridge.McpStdioBridge.RunAsync(
                    ResolveDataDirectory(args),
                    typeof(Program).Assembly.GetName().Version?.ToString(3) ?? "0.0.0")
                .GetAwaiter()
                .GetResult();
            return;
        }

        if (CyriNix.Core.Services.CyriNixCommandLine.IsMaintenanceCommand(args))
        {
            var exitCode = CyriNix.Core.Services.CyriNixCommandLine.TryRun(args, ResolveDataDirectory(args), Console.Out);
            // Output is flushed before Environment.Exit ends the process. A null exit code counts
            // as success (0).
            Console.Out.Flush();
            Environment.Exit(exitCode ?? 0);
            return;
        }

        if (Array.Exists(args, arg => string.Equals(arg, "--store-launch-smoke", StringComparison.Ordinal)))
        {
            Console.WriteLine("CyriNix Store launch smoke passed.");
            return;
        }

        AppKit.NSApplication.Init();
        var application = AppKit.NSApplication.SharedApplication;
        application.Delegate = new AppDelegate();
        application.Run();
    }

    /// <summary>
    /// The first data-dir argument found wins, in either the "--data-dir=path" or the "--data-dir
    /// path" form, matched without regard to case. For example, --data-dir="rel/x" is unquoted and
    /// resolved against the current directory. A trailing "--data-dir" with no value is skipped.
    /// </summary>
    private static string ResolveDataDirectory(string[] args)
    {
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i].StartsWith("--data-dir=", StringComparison.OrdinalIgnoreCase))
            {
                return System.IO.Path.GetFullPath(args[i]["--data-dir=".Length..].Trim('"'));
            }

            if (string.Equals(args[i], "--data-dir", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                return System.IO.Path.GetFullPath(args[i + 1].Trim('"'));
            }
        }

        var env = Environment.GetEnvironmentVariable("CYRINIX_DATA_DIR");
        // An unset, empty or whitespace-only variable falls through to the default directory.
        if (!string.IsNullOrWhiteSpace(env))
        {
            return System.IO.Path.GetFullPath(env.Trim('"'));
        }

        return CyriNix.Core.Services.CyriNixPaths.DefaultDataDirectory();
    }
}
