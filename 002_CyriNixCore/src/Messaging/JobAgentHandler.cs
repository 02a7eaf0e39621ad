/*
 * Runs one allowlisted jobs.json job for a work order, as JobCatalog.ExampleJson describes it. The
 * requester must be allowed by the job. The command is tokenized and started without a shell;
 * caller arguments are appended only when the job allows them and within its limit, and with a
 * script folder the first one names the script to run. Output streams to job.log in the job's
 * Agent Handoff folder, where the listed artifacts and every announced CYRINIX_ARTIFACT=<path> are
 * copied afterwards and, when the order asks, sent back to the requester. The run is stopped when
 * it shows no sign of life (output, file growth, CPU) for the idle timeout, or at its deadline.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using CyriNix.Core.FileTransfer;

namespace CyriNix.Core.Messaging;

/// <summary>Runs one catalogued job for an inbound work order and answers with its outcome.</summary>
public sealed partial class JobAgentHandler(
    JobDefinition job,
    string handoffFolder,
    ILogger<JobAgentHandler> logger,
    IWorkArtifactReturner? artifactReturner = null,
    Func<string, bool>? isLocalExecution = null) : IProgressAwareInboundMessageHandler
{
    private const string ArtifactPrefix = "CYRINIX_ARTIFACT=";
    private const int DefaultIdleTimeoutSeconds = 300;
    private const int TailLines = 20;

    /// <summary>Extension of the scripts a job's script folder offers: .ps1 on Windows, .sh elsewhere.</summary>
    public static string ScriptExtension => OperatingSystem.IsWindows() ? ".ps1" : ".sh";

    /// <summary>A script name a caller may pass: a plain file name without extension or folder.</summary>
    public static Regex ScriptNamePattern { get; } = ScriptName();

    [GeneratedRegex("^[A-Za-z0-9][A-Za-z0-9._-]{0,99}$")]
    private static partial Regex ScriptName();

    public Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
        => HandleAsync(message, NullWorkProgressSink.Instance, ct);

    public async Task<string> HandleAsync(InboundAgentMessage message, IWorkProgressSink progress, CancellationToken ct)
    {
        var request = SwarmWorkRequestBody.TryParse(message);
        var name = string.IsNullOrWhiteSpace(job.DisplayName) ? job.Id : job.DisplayName;
        var isLocal = isLocalExecution?.Invoke(message.PeerDeviceId) == true;
        if (!job.IsAllowedFor(message.PeerDeviceId, isLocal))
            return $"[agent error] {message.PeerDisplayName} is not allowed to run job '{job.Id}' on this computer.";
        var callerArguments = (request?.JobArguments ?? []).ToList();
        if (callerArguments.Count > 0 && !job.AllowArguments)
            return $"[agent error] Job '{job.Id}' does not accept arguments.";
        if (callerArguments.Count > job.MaxArguments)
            return $"[agent error] Job '{job.Id}' accepts at most {job.MaxArguments} arguments; {callerArguments.Count} were given.";
        var command = CommandLineAgentHandler.Tokenize(job.Command).Select(AgentPathResolution.ExpandPath).ToList();
        if (command.Count == 0)
            return $"[agent error] Job '{job.Id}' has no command.";
        string? workingDirectory = null;
        if (!string.IsNullOrWhiteSpace(job.WorkingDirectory)
            && (workingDirectory = AgentPathResolution.ResolveExistingDirectory(job.WorkingDirectory, out _)) is null)
            return $"[agent error] The working directory of job '{job.Id}' does not exist on this computer.";
        var baseDirectory = workingDirectory ?? Environment.CurrentDirectory;
        if (!string.IsNullOrWhiteSpace(job.ScriptDirectory))
        {
            // The first caller argument names the script, which the fixed command then runs.
            var script = callerArguments.FirstOrDefault() is { } first && ScriptNamePattern.IsMatch(first)
                ? Path.Combine(baseDirectory, job.ScriptDirectory.Replace('/', Path.DirectorySeparatorChar), first + ScriptExtension)
                : null;
            if (script is null || !File.Exists(script))
                return $"[agent error] Job '{job.Id}' needs its first argument to name a script in {job.ScriptDirectory}.";
            callerArguments[0] = script;
        }

        // Named as FileTransferService names a handoff folder, so returned files land under the same name.
        var handoffName = SafeFileNames.Sanitize(string.IsNullOrWhiteSpace(request?.HandoffName) ? job.Id : request.HandoffName);
        var outputDirectory = Path.Combine(handoffFolder, handoffName);
        Directory.CreateDirectory(outputDirectory);
        var logPath = Path.Combine(outputDirectory, "job.log");
        // The order's own limits win; otherwise the job's, with 300 s idle and no deadline by default.
        var idle = TimeSpan.FromSeconds(request is { IdleTimeoutSeconds: > 0 } ? request.IdleTimeoutSeconds
            : job.IdleTimeoutSeconds > 0 ? job.IdleTimeoutSeconds : DefaultIdleTimeoutSeconds);
        TimeSpan? deadline = request is { TimeoutSeconds: > 0 } ? TimeSpan.FromSeconds(request.TimeoutSeconds)
            : job.TimeoutMinutes > 0 ? TimeSpan.FromMinutes(job.TimeoutMinutes) : null;

        var start = new ProcessStartInfo(command[0])
        {
            WorkingDirectory = baseDirectory,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        };
        foreach (var argument in command.Skip(1).Concat(callerArguments))
            start.ArgumentList.Add(argument);
        CommandLineAgentHandler.AddWorkEnvironment(start, message);
        ProcessStreamEncoding.ApplyUtf8(start);

        var announced = new List<string>();
        var tail = new Queue<string>();
        var lastSign = Environment.TickCount64;
        using var log = new StreamWriter(logPath, append: false, ProcessStreamEncoding.Utf8NoBom) { AutoFlush = true };
        void OnLine(string? line)
        {
            if (line is null)
                return;
            lock (log)
            {
                log.WriteLine(line);
                if (line.StartsWith(ArtifactPrefix, StringComparison.Ordinal))
                    announced.Add(line[ArtifactPrefix.Length..].Trim());
                tail.Enqueue(line);
                if (tail.Count > TailLines)
                    tail.Dequeue();
            }
            Volatile.Write(ref lastSign, Environment.TickCount64);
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
            return $"[agent error] Job '{job.Id}' could not start {command[0]}: {ex.Message}";
        }
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        logger.LogInformation("Job {Job} started for {Peer} (pid {Pid}); log at {Log}.", job.Id, message.PeerDisplayName, process.Id, logPath);
        progress.Report("running", $"Job '{name}' started; output goes to {logPath}.");

        var elapsed = Stopwatch.StartNew();
        string? stoppedBecause = null;
        var exit = process.WaitForExitAsync(CancellationToken.None);
        try
        {
            var cpu = TimeSpan.Zero;
            var size = 0L;
            while (!exit.IsCompleted)
            {
                await Task.WhenAny(exit, Task.Delay(500, ct)).ConfigureAwait(false);
                ct.ThrowIfCancellationRequested();
                if (exit.IsCompleted)
                    break;
                // CPU use and growing files in the handoff folder count as signs of life, like output.
                var nowCpu = ProcessorTime(process);
                var nowSize = FolderSize(outputDirectory);
                if (nowCpu != cpu || nowSize != size)
                {
                    (cpu, size) = (nowCpu, nowSize);
                    Volatile.Write(ref lastSign, Environment.TickCount64);
                }
                if (deadline is { } limit && elapsed.Elapsed > limit)
                    stoppedBecause = $"it reached its deadline of {limit.TotalSeconds:0} seconds";
                else if (Environment.TickCount64 - Volatile.Read(ref lastSign) > idle.TotalMilliseconds)
                    stoppedBecause = $"it showed no sign of life for {idle.TotalSeconds:0} seconds";
                if (stoppedBecause is not null)
                    break;
            }
        }
        finally
        {
            if (!process.HasExited)
            {
                try { process.Kill(entireProcessTree: true); }
                catch (Exception ex) { logger.LogDebug(ex, "Could not stop job {Job}.", job.Id); }
            }
        }
        // Lets the last output arrive; a left-over child holding the pipe open does not hold up the answer.
        await Task.WhenAny(exit, Task.Delay(TimeSpan.FromSeconds(10), CancellationToken.None)).ConfigureAwait(false);

        var copied = new List<string>();
        var notes = new List<string>();
        List<string> wanted;
        lock (log)
            wanted = job.Artifacts.Concat(announced).Where(p => !string.IsNullOrWhiteSpace(p)).Distinct().ToList();
        foreach (var artifact in wanted)
        {
            var source = Path.GetFullPath(Path.Combine(baseDirectory, AgentPathResolution.ExpandPath(artifact)));
            if (!File.Exists(source))
            {
                notes.Add($"artifact {artifact} was not found");
                continue;
            }
            var target = Path.Combine(outputDirectory, Path.GetFileName(source));
            if (!string.Equals(source, target, StringComparison.Ordinal))
                File.Copy(source, target, overwrite: true);
            copied.Add(target);
        }
        if (copied.Count > 0)
            progress.Report("progress", $"Job '{name}' produced {copied.Count} artifact(s).", null, copied);
        if (request?.ReturnArtifactsToRequester == true && artifactReturner is not null && !isLocal)
        {
            foreach (var path in copied)
            {
                var returned = await artifactReturner.ReturnAsync(message.PeerDeviceId, path, handoffName, ct).ConfigureAwait(false);
                notes.Add(returned.Succeeded
                    ? $"{Path.GetFileName(path)} was sent to {message.PeerDisplayName}"
                    : $"{Path.GetFileName(path)} could not be sent to {message.PeerDisplayName}: {returned.Error}");
            }
        }

        string output;
        lock (log)
            output = string.Join('\n', tail);
        var summary = stoppedBecause is not null
            ? $"[agent error] Job '{name}' was stopped because {stoppedBecause}."
            : process.ExitCode != 0
                ? $"[agent error] Job '{name}' exited with code {process.ExitCode}."
                : $"Job '{name}' finished in {elapsed.Elapsed.TotalSeconds:0.#} s.";
        var artifacts = copied.Count == 0 ? string.Empty : "\nArtifacts: " + string.Join(", ", copied);
        var extra = notes.Count == 0 ? string.Empty : "\nNotes: " + string.Join("; ", notes);
        return $"{summary}\nLog: {logPath}{artifacts}{extra}\n{output}".TrimEnd();
    }

    private static TimeSpan ProcessorTime(Process process)
    {
        try
        {
            process.Refresh();
            return process.TotalProcessorTime;
        }
        catch (Exception)
        {
            return TimeSpan.Zero;
        }
    }

    private static long FolderSize(string folder)
    {
        try
        {
            return new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
        }
        catch (Exception)
        {
            return 0;
        }
    }
}
