/*
 * Saves crash exceptions to a "crashes" folder under the data directory and later forwards pending
 * reports through CrashSpoolReporter using the app's support settings. InstallProcessHandlers
 * hooks process-wide unhandled and unobserved-task exceptions into Spool. DispatchPendingAsync is
 * called separately to send whatever has been spooled, sharing one HttpClient unless a caller
 * passes its own. Dispatch throws only for caller-requested cancellation; any other failure
 * returns an all-zero result.
 */
using Microsoft.Extensions.Logging;
using SwarmCore.Diagnostics.Support;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace CyriNix.Core.Services;

public static class CyriNixCrashReporter
{
    /// <summary>
    /// Read by the handlers when they fire, not when they are attached.
    /// </summary>
    static string? _registeredDataDirectory;
    /// <summary>
    /// Lazy, so no client is built when callers always pass their own. Redirects are off and each
    /// request times out after 30 seconds.
    /// </summary>
    static readonly Lazy<HttpClient> SharedHttpClient = new(() => new HttpClient(new HttpClientHandler
    {
        AllowAutoRedirect = false
    })
    {
        Timeout = TimeSpan.FromSeconds(30)
    });

    public static string GetSpoolDirectory(string dataDirectory) =>
        Path.Combine(dataDirectory, "crashes");

    public static void InstallProcessHandlers(string dataDirectory)
    {
        if (string.IsNullOrWhiteSpace(dataDirectory)) return;
        // Exchange stores the new directory on every call but returns the previous one. Handlers
        // are therefore attached only once, while later calls change which directory they spool
        // to.
        if (Interlocked.Exchange(ref _registeredDataDirectory, dataDirectory) is not null) return;

        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            if (args.ExceptionObject is Exception exception && _registeredDataDirectory is { } directory)
                Spool(directory, exception, "CyriNix unhandled AppDomain exception");
        };
        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            if (_registeredDataDirectory is { } directory)
                Spool(directory, args.Exception, "CyriNix unobserved task exception");
        };
    }

    public static void Spool(string dataDirectory, Exception exception, string context)
    {
        // A blank directory or null exception is silently ignored rather than throwing from inside
        // a crash handler.
        if (string.IsNullOrWhiteSpace(dataDirectory) || exception is null) return;
        CrashSpoolReporter.SpoolException(GetSpoolDirectory(dataDirectory), exception, context);
    }

    public static async Task<CrashSpoolDispatchResult> DispatchPendingAsync(
        string dataDirectory,
        AppSettings settings,
        string? appVersion = null,
        string? platform = null,
        HttpClient? httpClient = null,
        ILogger? logger = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(settings);
        if (string.IsNullOrWhiteSpace(dataDirectory))
            return new CrashSpoolDispatchResult(0, 0, 0, 0);

        var version = appVersion ?? typeof(CyriNixHost).Assembly.GetName().Version?.ToString();
        var normalizedVersion = CrashSpoolReporter.NormalizeAppVersion(version);
        // For example, 64-bit Windows gives "windows-x64" and Arm64 macOS gives "mac-arm64". Any
        // other OS is reported as linux.
        var hostPlatform = string.IsNullOrWhiteSpace(platform) ? CurrentPlatform() : platform.Trim();
        try
        {
            var result = await CrashSpoolReporter.DispatchPendingAsync(
                new CrashSpoolDispatchOptions(
                    GetSpoolDirectory(dataDirectory),
                    "CyriNix",
                    normalizedVersion,
                    hostPlatform,
                    settings.VendorSupportFormUrl,
                    settings.AutomaticCrashReportingEnabled),
                httpClient ?? SharedHttpClient.Value,
                ct).ConfigureAwait(false);
            if (result.Submitted > 0)
                logger?.LogInformation("Submitted {Count} anonymous CyriNix crash ticket(s).", result.Submitted);
            return result;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Logged at Debug only, so dispatch failures stay quiet at normal log levels.
            logger?.LogDebug(ex, "CyriNix crash dispatch skipped cleanly.");
            return new CrashSpoolDispatchResult(0, 0, 0, 0);
        }
    }

    static string CurrentPlatform() =>
        (OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsMacOS() ? "mac" : "linux")
        + "-" + RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
}
