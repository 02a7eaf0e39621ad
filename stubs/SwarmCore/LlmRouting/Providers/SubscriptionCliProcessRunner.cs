/*
 * Stands in for the process runner of the maker's SwarmCore library (SwarmCore.LlmRouting.Providers:
 * ISubscriptionCliProcessRunner, DefaultSubscriptionCliProcessRunner and their request/result types; not
 * available). It runs one vendor CLI invocation to its end: a bare command is found through
 * SubscriptionCliDiscovery, the environment is scrubbed of API keys, standard input is written and
 * closed, stdout/stderr are read as UTF-8 up to a cap, and a run past its timeout is killed with its
 * children. A program that cannot be started throws (Win32Exception), as Process.Start does.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.Extensions.Logging;
using SwarmCore.Abstractions.Diagnostics;
using SwarmCore.LlmRouting.Services;

namespace SwarmCore.LlmRouting.Providers;

/// <summary>Why a CLI is being run.</summary>
public enum SubscriptionCliProcessOperation
{
    /// <summary>A task (prompt) on the user's subscription.</summary>
    Task,

    /// <summary>A sign-in status probe.</summary>
    Status,

    /// <summary>Installing the CLI.</summary>
    Install,
}

/// <summary>One CLI invocation.</summary>
public sealed record SubscriptionCliProcessRequest(
    string Executable,
    IReadOnlyList<string> Arguments,
    string? StandardInput,
    string WorkingDirectory,
    TimeSpan Timeout,
    string? Provider = null,
    SubscriptionCliProcessOperation Operation = SubscriptionCliProcessOperation.Task);

/// <summary>What an invocation printed and how it ended.</summary>
public sealed record SubscriptionCliProcessResult(int ExitCode, string StandardOutput, string StandardError, bool OutputWasTruncated);

/// <summary>Runs vendor CLI invocations.</summary>
public interface ISubscriptionCliProcessRunner
{
    Task<SubscriptionCliProcessResult> RunAsync(SubscriptionCliProcessRequest request, CancellationToken ct);
}

/// <summary>Runs each invocation as a child process.</summary>
public sealed class DefaultSubscriptionCliProcessRunner(ILogger? logger, int? maxOutputChars) : ISubscriptionCliProcessRunner
{
    private readonly int _maxOutputChars = maxOutputChars ?? 4_000_000;

    public async Task<SubscriptionCliProcessResult> RunAsync(SubscriptionCliProcessRequest request, CancellationToken ct)
    {
        using var process = new Process { StartInfo = CreateStartInfo(request.Executable, request.Arguments, request.WorkingDirectory, redirect: true) };
        process.Start();
        var stdout = new BoundedTextCapture(_maxOutputChars);
        var stderr = new BoundedTextCapture(_maxOutputChars);
        var reading = Task.WhenAll(stdout.DrainAsync(process.StandardOutput), stderr.DrainAsync(process.StandardError));
        try
        {
            if (request.StandardInput is not null)
                await process.StandardInput.WriteAsync(request.StandardInput.AsMemory(), ct).ConfigureAwait(false);
            process.StandardInput.Close();
        }
        catch (IOException)
        {
            // The CLI exited without reading its input; its exit code and output tell why.
        }

        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timeout.CancelAfter(request.Timeout);
        try
        {
            await process.WaitForExitAsync(timeout.Token).ConfigureAwait(false);
            // A grandchild that keeps the pipes open must not hold the result back.
            await reading.WaitAsync(TimeSpan.FromSeconds(5), CancellationToken.None).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            try { process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
            ct.ThrowIfCancellationRequested();
            throw new TimeoutException($"{request.Provider ?? request.Executable} did not finish within {request.Timeout.TotalSeconds:F0}s.");
        }
        catch (TimeoutException)
        {
        }

        logger?.LogDebug("{Provider} {Operation} exited with code {Code}.", request.Provider, request.Operation, process.ExitCode);
        return new SubscriptionCliProcessResult(process.ExitCode, stdout.Text, stderr.Text, stdout.Truncated || stderr.Truncated);
    }

    /// <summary>
    /// A start for <paramref name="executable"/> (a bare name is looked up like a CLI) with the API keys
    /// scrubbed and UTF-8 streams.
    /// </summary>
    public static ProcessStartInfo CreateStartInfo(string executable, IEnumerable<string> arguments, string? workingDirectory, bool redirect)
    {
        var fileName = Path.IsPathRooted(executable) || executable.Contains(Path.DirectorySeparatorChar)
            ? executable
            : SubscriptionCliDiscovery.FindExecutableCandidates(executable).FirstOrDefault() ?? executable;
        var utf8 = new UTF8Encoding(false);
        var psi = new ProcessStartInfo(fileName, arguments)
        {
            UseShellExecute = false,
            CreateNoWindow = redirect,
            RedirectStandardInput = redirect,
            RedirectStandardOutput = redirect,
            RedirectStandardError = redirect,
            StandardInputEncoding = redirect ? utf8 : null,
            StandardOutputEncoding = redirect ? utf8 : null,
            StandardErrorEncoding = redirect ? utf8 : null,
        };
        if (!string.IsNullOrWhiteSpace(workingDirectory))
            psi.WorkingDirectory = workingDirectory;
        SubscriptionCliEnvironment.ScrubApiCredentialEnvironment(psi.Environment);
        return psi;
    }
}
