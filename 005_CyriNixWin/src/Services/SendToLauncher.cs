/*
 * One primary instance per user and a local channel to it. The primary holds a named mutex; the
 * mutex and the pipe are named after the user's SID and span sessions, because the headless
 * boot-time instance runs in session 0 while the tray that takes over from it runs on the desktop.
 * A later launch sends its request as one JSON line over the pipe and reads a one-line answer:
 * "ok" for a forwarded request, "headless" or "desktop" for the probe line. The primary's tray
 * context runs ListenAsync for as long as it holds the lease.
 */
using System.IO.Pipes;
using System.Security.Principal;
using System.Text.Json;

namespace CyriNix.Win.Services;

/// <summary>Single-instance lease and the forward of launch requests to the instance holding it.</summary>
internal static class SendToLauncher
{
    private const string ProbeLine = "probe";
    private static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(2);
    private static readonly string UserSid = WindowsIdentity.GetCurrent().User!.Value;
    private static readonly string MutexName = "CyriNix.Primary." + UserSid;
    private static readonly string PipeName = "CyriNix.SendTo." + UserSid;

    /// <summary>
    /// What a later launch asks of the primary: take these paths, show its window, step aside (a
    /// headless holder ends so the desktop tray can take the lease), and sync the paths.
    /// </summary>
    public sealed record Request(IReadOnlyList<string> Paths, bool Show, bool StepAside, bool Sync);

    /// <summary>Held by the primary instance; disposing it lets the next launch become primary.</summary>
    public sealed class PrimaryInstanceLease : IDisposable
    {
        private Mutex? _mutex;

        internal PrimaryInstanceLease(Mutex mutex) => _mutex = mutex;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _mutex, null) is { } mutex)
            {
                mutex.ReleaseMutex();
                mutex.Dispose();
            }
        }
    }

    /// <summary>The files and folders named on the command line, as full paths; switches and the --data-dir value are skipped.</summary>
    public static IReadOnlyList<string> ExtractPaths(string[] args) =>
        args.Where((a, i) => !a.StartsWith("--", StringComparison.Ordinal)
                && (i == 0 || !string.Equals(args[i - 1], "--data-dir", StringComparison.OrdinalIgnoreCase)))
            .Select(a => a.Trim('"'))
            .Where(a => File.Exists(a) || Directory.Exists(a))
            .Select(Path.GetFullPath)
            .ToList();

    /// <summary>
    /// Takes the lease if nobody holds it. With waitForSecondaryExit a holder that is on its way
    /// out gets a few seconds to release it.
    /// </summary>
    public static PrimaryInstanceLease? TryBecomePrimary(bool waitForSecondaryExit) =>
        Acquire(waitForSecondaryExit ? TimeSpan.FromSeconds(5) : TimeSpan.Zero);

    /// <summary>
    /// Waits up to timeout for the lease; with abortWhenPrimaryIsHeadless it gives up as soon as
    /// the holder answers that it is headless.
    /// </summary>
    public static PrimaryInstanceLease? WaitToBecomePrimary(TimeSpan timeout, bool abortWhenPrimaryIsHeadless)
    {
        var deadline = DateTime.UtcNow + timeout;
        while (true)
        {
            var slice = deadline - DateTime.UtcNow;
            var lease = Acquire(slice < TimeSpan.FromMilliseconds(250) ? slice : TimeSpan.FromMilliseconds(250));
            if (lease is not null || DateTime.UtcNow >= deadline
                || (abortWhenPrimaryIsHeadless && IsHeadlessPrimary(TimeSpan.Zero)))
            {
                return lease;
            }
        }
    }

    /// <summary>True when a primary answers within probeTimeout that it runs headless.</summary>
    public static bool IsHeadlessPrimary(TimeSpan probeTimeout) => Exchange(ProbeLine, probeTimeout) == "headless";

    /// <summary>Hands the request to the primary; true once it has acknowledged it.</summary>
    public static bool TryForward(Request request, TimeSpan timeout) =>
        Exchange(JsonSerializer.Serialize(request), timeout) == "ok";

    /// <summary>
    /// Serves the channel until cancelled: answers probes with the headless flag and acknowledges
    /// each forwarded request before handing it to onRequest, on a pool thread.
    /// </summary>
    public static async Task ListenAsync(bool headless, Action<Request> onRequest, CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await using var server = new NamedPipeServerStream(PipeName, PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
                await server.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);
                using var reader = new StreamReader(server, leaveOpen: true);
                await using var writer = new StreamWriter(server, leaveOpen: true) { AutoFlush = true };
                var line = await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false);
                var request = line is null or ProbeLine ? null : JsonSerializer.Deserialize<Request>(line);
                await writer.WriteLineAsync(request is not null ? "ok" : headless ? "headless" : "desktop").ConfigureAwait(false);
                server.WaitForPipeDrain(); // closing before the client has read would discard the answer
                if (request is not null)
                {
                    onRequest(request);
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex) when (ex is IOException or JsonException)
            {
                // A client that hung up or sent garbage; serve the next one.
            }
        }
    }

    private static PrimaryInstanceLease? Acquire(TimeSpan timeout)
    {
        var mutex = new Mutex(false, MutexName, new NamedWaitHandleOptions { CurrentSessionOnly = false }, out _);
        try
        {
            if (mutex.WaitOne(timeout))
            {
                return new PrimaryInstanceLease(mutex);
            }
        }
        catch (AbandonedMutexException)
        {
            // The previous holder died without releasing it; the wait still granted ownership.
            return new PrimaryInstanceLease(mutex);
        }

        mutex.Dispose();
        return null;
    }

    /// <summary>Sends one line and returns the one-line answer, or null when no primary answered.</summary>
    private static string? Exchange(string line, TimeSpan connectTimeout)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut,
                PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
            client.Connect((int)connectTimeout.TotalMilliseconds);
            using var reply = new CancellationTokenSource(ReplyTimeout);
            using var writer = new StreamWriter(client, leaveOpen: true) { AutoFlush = true };
            using var reader = new StreamReader(client, leaveOpen: true);
            writer.WriteLine(line);
            return reader.ReadLineAsync(reply.Token).AsTask().GetAwaiter().GetResult();
        }
        catch (Exception ex) when (ex is IOException or TimeoutException or UnauthorizedAccessException or OperationCanceledException)
        {
            return null;
        }
    }
}
