/*
 * Runs one command, streams its output into a log, and applies a single time limit that covers
 * both the process exit and the draining of its output. On timeout it kills the whole process tree
 * and throws TimeoutException; otherwise it returns the exit code, even when that code is nonzero.
 */
using System.Diagnostics;

namespace CyriNix.Core.ReleaseJobs;

public static class ReleaseJobProcessRunner
{
    private static readonly TimeSpan OutputDrainAfterKill = TimeSpan.FromSeconds(30);

    public static async Task<int> RunAsync(ProcessStartInfo startInfo, TextWriter log, TimeSpan timeout)
    {
        ArgumentNullException.ThrowIfNull(startInfo);
        ArgumentNullException.ThrowIfNull(log);
        // Overwrites these settings on the caller's start info, since output can only be read
        // through redirected pipes.
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = true;
        startInfo.UseShellExecute = false;
        var synchronizedLog = TextWriter.Synchronized(log);
        using var process = new Process { StartInfo = startInfo };
        process.Start();
        // Both streams are read as soon as the process starts so a full pipe cannot stall the
        // child; the synchronized writer serializes their concurrent writes.
        Task[] output = {
            PumpAsync(process.StandardOutput, synchronizedLog),
            PumpAsync(process.StandardError, synchronizedLog)
        };
        Task drained = Task.WhenAll(output);
        using var deadline = new CancellationTokenSource(timeout);
        try
        {
            await process.WaitForExitAsync(deadline.Token).ConfigureAwait(false);
            await drained.WaitAsync(deadline.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (deadline.IsCancellationRequested)
        {
            try { if (!process.HasExited) process.Kill(entireProcessTree: true); } catch { }
            // Waits at most 30 seconds for the remaining output, and ignores kill and drain
            // failures so the timeout is what gets thrown.
            try { await drained.WaitAsync(OutputDrainAfterKill).ConfigureAwait(false); } catch { }
            throw new TimeoutException($"The command did not finish within {timeout}.");
        }
        return process.ExitCode;
    }

    private static async Task PumpAsync(StreamReader reader, TextWriter log)
    {
        while (await reader.ReadLineAsync().ConfigureAwait(false) is { } line)
        {
            await log.WriteLineAsync(line).ConfigureAwait(false);
        }
    }
}
