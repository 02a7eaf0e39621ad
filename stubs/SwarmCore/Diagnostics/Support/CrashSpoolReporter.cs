/*
 * Stands in for SwarmCore.Diagnostics.Support.CrashSpoolReporter of the maker's SwarmCore library
 * (not available). A crash is written at once as one JSON file in a spool folder (nothing leaves the
 * device then); later, when automatic reporting is on and a support-form address is configured, each
 * pending report is posted to that form (application/x-www-form-urlencoded: app, version, platform,
 * subject, description) and removed once the form accepts it (2xx, or the 3xx a form answers before
 * its thank-you page). Home-folder paths in messages and stack traces become "~" before spooling.
 * A report that cannot be read is removed and counted as discarded.
 */
using System.Net.Http;
using System.Text.Json;

namespace SwarmCore.Diagnostics.Support;

/// <summary>What to dispatch and where.</summary>
public sealed record CrashSpoolDispatchOptions(
    string SpoolDirectory,
    string AppName,
    string AppVersion,
    string Platform,
    string? SupportFormUrl,
    bool AutomaticReportingEnabled);

/// <summary>Counts of one dispatch: reports found, submitted, failed (kept for next time), discarded (unreadable).</summary>
public sealed record CrashSpoolDispatchResult(int Pending, int Submitted, int Failed, int Discarded);

/// <summary>Spools crash reports and dispatches them to the vendor's support form.</summary>
public static class CrashSpoolReporter
{
    private const string Extension = ".crash.json";

    private sealed record CrashReport(string Id, DateTimeOffset Utc, string Context, string Type, string Message, string Details);

    /// <summary>Writes <paramref name="exception"/> with its context as a new report in <paramref name="spoolDirectory"/>.</summary>
    public static void SpoolException(string spoolDirectory, Exception exception, string context)
    {
        try
        {
            Directory.CreateDirectory(spoolDirectory);
            var now = DateTimeOffset.UtcNow;
            var id = $"{now:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}";
            var report = new CrashReport(id, now, context, exception.GetType().FullName ?? "Exception",
                Anonymize(exception.Message), Anonymize(exception.ToString()));
            File.WriteAllText(Path.Combine(spoolDirectory, id + Extension), JsonSerializer.Serialize(report));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Spooling runs inside crash handlers; a full disk must not raise a second failure.
        }
    }

    /// <summary>"1.2.3" from "v1.2.3.0", "1.2" or "1.2.3+build"; "0.0.0" when there is no version.</summary>
    public static string NormalizeAppVersion(string? version)
    {
        var trimmed = (version ?? string.Empty).Trim().TrimStart('v', 'V');
        var end = trimmed.IndexOfAny(['-', '+', ' ']);
        if (end >= 0) trimmed = trimmed[..end];
        return Version.TryParse(trimmed.Contains('.') ? trimmed : trimmed + ".0", out var parsed)
            ? $"{parsed.Major}.{parsed.Minor}.{Math.Max(parsed.Build, 0)}"
            : "0.0.0";
    }

    /// <summary>Posts each pending report to the support form; reports stay spooled while reporting is off or no form is set.</summary>
    public static async Task<CrashSpoolDispatchResult> DispatchPendingAsync(
        CrashSpoolDispatchOptions options, HttpClient httpClient, CancellationToken ct)
    {
        var files = Directory.Exists(options.SpoolDirectory)
            ? Directory.GetFiles(options.SpoolDirectory, "*" + Extension).Order(StringComparer.Ordinal).ToArray()
            : [];
        if (files.Length == 0 || !options.AutomaticReportingEnabled
            || !Uri.TryCreate(options.SupportFormUrl, UriKind.Absolute, out var form)
            || (form.Scheme != Uri.UriSchemeHttps && form.Scheme != Uri.UriSchemeHttp))
            return new CrashSpoolDispatchResult(files.Length, 0, 0, 0);

        int submitted = 0, failed = 0, discarded = 0;
        foreach (var file in files)
        {
            CrashReport? report;
            try { report = JsonSerializer.Deserialize<CrashReport>(await File.ReadAllTextAsync(file, ct).ConfigureAwait(false)); }
            catch (JsonException) { report = null; }
            if (report is null)
            {
                File.Delete(file);
                discarded++;
                continue;
            }
            using var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["app"] = options.AppName,
                ["version"] = options.AppVersion,
                ["platform"] = options.Platform,
                ["subject"] = $"{options.AppName} {options.AppVersion} crash: {report.Type}",
                ["description"] = $"{report.Context}\n{report.Utc:O}\n{report.Details}",
            });
            try
            {
                using var response = await httpClient.PostAsync(form, content, ct).ConfigureAwait(false);
                if ((int)response.StatusCode is >= 200 and < 400)
                {
                    File.Delete(file);
                    submitted++;
                }
                else failed++;
            }
            catch (HttpRequestException) { failed++; }
            catch (TaskCanceledException) when (!ct.IsCancellationRequested) { failed++; }
        }
        return new CrashSpoolDispatchResult(files.Length, submitted, failed, discarded);
    }

    private static string Anonymize(string text)
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        return string.IsNullOrEmpty(home) ? text : text.Replace(home, "~", StringComparison.OrdinalIgnoreCase);
    }
}
