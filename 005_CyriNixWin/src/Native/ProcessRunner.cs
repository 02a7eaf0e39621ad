/*
 * Runs a command-line tool without a window and returns its exit code, with stdout and stderr
 * captured as one trimmed string. Both the wait for exit and the wait for the output pipes are
 * bounded, so no caller can hang on a tool.
 */
using System.Diagnostics;

namespace CyriNix.Win.Native;

/// <summary>Runs a system tool without a window and with its output captured.</summary>
internal static class ProcessRunner
{
    /// <summary>Longest a tool may run before being reported rather than waited on forever.</summary>
    private const int ExitTimeoutMs = 60_000;

    /// <summary>
    /// Longest to wait for pipe EOF once a process is known to have exited normally. A child that
    /// keeps a duplicated stdout/stderr handle open would otherwise park the caller forever even
    /// though the tool itself finished — bounded this way the method degrades into reporting the
    /// result with whatever text was already drained instead of blocking the setup path.
    /// </summary>
    private const int DrainTimeoutMs = 5_000;

    /// <returns>The process exit code, or -1 when it could not be started or did not finish
    /// within the timeout.</returns>
    public static int Run(string fileName, string arguments, out string output)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            })
            ?? throw new InvalidOperationException("could not start " + fileName);

            // Both streams are drained concurrently from the start. Reading them only after the
            // exit wait could deadlock once a full pipe buffer blocks the tool.
            var stdout = process.StandardOutput.ReadToEndAsync();
            var stderr = process.StandardError.ReadToEndAsync();

            // Bounded so a wedged tool cannot hang a maintenance command. A tool that did not
            // finish is reported as -1, and the drain is bounded as well, so pipes held open by
            // leftover child processes cannot turn the timeout itself into a hang.
            var exited = process.WaitForExit(ExitTimeoutMs);
            try
            {
                // After a timeout the wait is 0, so this only collects reads that have already
                // finished.
                Task.WaitAll(new Task[] { stdout, stderr }, exited ? DrainTimeoutMs : 0);
            }
            catch (AggregateException)
            {
                // Unreadable output is not fatal; the exit code is what callers key off.
            }

            // stdout comes before stderr, and empty parts are dropped, so a tool that printed
            // nothing yields an empty string.
            output = string.Join(Environment.NewLine, new[] { Completed(stdout), Completed(stderr) }
                    .Where(s => !string.IsNullOrWhiteSpace(s)))
                .Trim();

            if (!exited)
            {
                // Any captured text is kept; if there was none, the message names the tool and the
                // 60-second limit.
                output = string.IsNullOrEmpty(output) ? $"{fileName} did not finish within {ExitTimeoutMs / 1000} seconds" : output;
                return -1;
            }

            // ExitCode is read only after a confirmed exit, because reading it from a process that
            // is still running throws.
            return process.ExitCode;
        }
        catch (Exception ex)
        {
            // A process that never started has nothing to wait for; just report the failure.
            output = ex.Message;
            return -1;
        }
    }

    /// <summary>
    /// Reads a pipe drain observed to have completed, treating one left open by a child process
    /// (bounded-drain timeout) as empty rather than failing the report of the tool's exit code.
    /// </summary>
    private static string Completed(Task<string> read) =>
        read.IsCompletedSuccessfully ? read.Result : string.Empty;
}
