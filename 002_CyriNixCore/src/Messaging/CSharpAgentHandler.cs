/*
 * Runs the C# program of a work order: its csharp_source (saved first under csharp_save_as when given) or a saved
 * csharp_script. The program goes as one JSON CSharpProgramRequest on standard input to the bundled runner,
 * `CyriNix.Mcp --run-csharp` (through dotnet when only CyriNix.Mcp.dll is present), which compiles it, enforces the
 * tier and stops it at its idle timeout or deadline. Paired peers get the read-only tier, trusted peers read-write.
 * Output streams to csharp.log in the order's Agent Handoff folder, which is also the program's artifact folder;
 * CYRINIX_PROGRESS lines become progress notes, CYRINIX_ARTIFACT lines the work's artifacts, and the reply carries
 * the exit code, the log path, the artifacts and the output tail.
 */
using System.Diagnostics;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.FileTransfer;
using SwarmCore.Scripting;

namespace CyriNix.Core.Messaging;

/// <summary>Runs the C# program of an inbound work order through the bundled runner.</summary>
public sealed class CSharpAgentHandler(
    CSharpScriptLibrary scripts,
    string handoffFolder,
    Func<string?> runnerLocator,
    Func<string, bool> isPeerTrusted,
    ILogger<CSharpAgentHandler> logger) : IProgressAwareInboundMessageHandler
{
    private const string RunnerName = "CyriNix.Mcp";
    private const int TailLines = 20;

    /// <summary>The CyriNix.Mcp program beside the running app (its .dll when unbundled), or null.</summary>
    public static string? LocateRunner()
        => new[] { RunnerName + (OperatingSystem.IsWindows() ? ".exe" : string.Empty), RunnerName + ".dll" }
            .Select(file => Path.Combine(AppContext.BaseDirectory, file))
            .FirstOrDefault(File.Exists);

    /// <summary>Status of the lane for a located runner path.</summary>
    public static string DescribeStatus(string? runnerPath) => runnerPath is null ? "runner-missing" : "ready";

    public Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
        => HandleAsync(message, NullWorkProgressSink.Instance, ct);

    public async Task<string> HandleAsync(InboundAgentMessage message, IWorkProgressSink progress, CancellationToken ct)
    {
        var request = SwarmWorkRequestBody.TryParse(message);
        var source = request?.CSharpSource;
        var name = request?.CSharpScript?.Trim();
        if (!string.IsNullOrWhiteSpace(source))
        {
            name = request!.CSharpSaveAs?.Trim();
            if (!string.IsNullOrEmpty(name) && !scripts.Save(name, source))
                return $"[agent error] '{name}' is not a valid C# script name; use lowercase letters, digits and hyphens.";
        }
        else if (string.IsNullOrEmpty(name))
            return "[agent error] C# work needs csharp_source or csharp_script.";
        else if ((source = scripts.Load(name, message.PeerDeviceId)) is null)
            return $"[agent error] No C# script named '{name}' is saved on this computer; list_agent_capabilities shows csharp.scripts.";
        var runner = runnerLocator();
        if (runner is null)
            return $"[agent error] The C# runner ({RunnerName}) was not found beside CyriNix on this computer.";

        var title = string.IsNullOrEmpty(name) ? "C# program" : $"C# script '{name}'";
        var tier = isPeerTrusted(message.PeerDeviceId) ? CSharpProgramRequest.ReadWriteTier : CSharpProgramRequest.ReadOnlyTier;
        var artifactDirectory = Path.Combine(handoffFolder,
            SafeFileNames.Sanitize(string.IsNullOrWhiteSpace(request?.HandoffName) ? name ?? "csharp" : request.HandoffName));
        Directory.CreateDirectory(artifactDirectory);
        var logPath = Path.Combine(artifactDirectory, "csharp.log");
        var dll = runner.EndsWith(".dll", StringComparison.OrdinalIgnoreCase);
        var start = new ProcessStartInfo(dll ? "dotnet" : runner)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        };
        if (dll)
            start.ArgumentList.Add(runner);
        start.ArgumentList.Add("--run-csharp");
        ProcessStreamEncoding.ApplyUtf8(start);

        var artifacts = new List<string>();
        var tail = new Queue<string>();
        using var log = new StreamWriter(logPath, append: false, ProcessStreamEncoding.Utf8NoBom) { AutoFlush = true };
        void OnLine(string? line)
        {
            if (line is null)
                return;
            lock (log)
            {
                log.WriteLine(line);
                if (line.StartsWith(CSharpProgramRunner.ArtifactMarker, StringComparison.Ordinal))
                    artifacts.Add(line[CSharpProgramRunner.ArtifactMarker.Length..].Trim());
                else if (line.StartsWith(CSharpProgramRunner.ProgressMarker, StringComparison.Ordinal))
                    progress.Report("progress", line[CSharpProgramRunner.ProgressMarker.Length..]);
                else
                {
                    tail.Enqueue(line);
                    if (tail.Count > TailLines)
                        tail.Dequeue();
                }
            }
        }

        using var process = new Process { StartInfo = start };
        process.OutputDataReceived += (_, e) => OnLine(e.Data);
        process.ErrorDataReceived += (_, e) => OnLine(e.Data);
        try
        {
            process.Start();
        }
        catch (Exception ex)
        {
            return $"[agent error] The C# runner could not start: {ex.Message}";
        }
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        logger.LogInformation("{Title} started for {Peer} in the {Tier} tier (pid {Pid}); log at {Log}.",
            title, message.PeerDisplayName, tier, process.Id, logPath);
        progress.Report("running", $"{title} started in the {tier} tier; output goes to {logPath}.");

        var elapsed = Stopwatch.StartNew();
        try
        {
            await process.StandardInput.WriteAsync(JsonSerializer.Serialize(new CSharpProgramRequest
            {
                Source = source,
                Arguments = request?.JobArguments ?? [],
                ArtifactDirectory = artifactDirectory,
                Tier = tier,
                TimeoutSeconds = request?.TimeoutSeconds ?? 0,
                IdleTimeoutSeconds = request?.IdleTimeoutSeconds ?? 0
            }, CSharpProgramRunner.JsonOptions).AsMemory(), ct).ConfigureAwait(false);
            process.StandardInput.Close();
            await process.WaitForExitAsync(ct).ConfigureAwait(false);
        }
        finally
        {
            if (!process.HasExited)
            {
                try { process.Kill(entireProcessTree: true); }
                catch (Exception ex) { logger.LogDebug(ex, "Could not stop the C# runner."); }
            }
        }

        if (artifacts.Count > 0)
            progress.Report("progress", $"{title} staged {artifacts.Count} artifact(s).", null, artifacts);
        var summary = process.ExitCode switch
        {
            0 => $"{title} finished in {elapsed.Elapsed.TotalSeconds:0.#} s.",
            CSharpProgramRunner.RefusedExitCode => $"[agent error] {title} was refused in the {tier} tier.",
            CSharpProgramRunner.StoppedExitCode => $"[agent error] {title} was stopped.",
            _ => $"[agent error] {title} exited with code {process.ExitCode}."
        };
        var staged = artifacts.Count == 0 ? string.Empty : "\nArtifacts: " + string.Join(", ", artifacts);
        return $"{summary}\nExit code: {process.ExitCode}\nLog: {logPath}{staged}\n{string.Join('\n', tail)}".TrimEnd();
    }
}
