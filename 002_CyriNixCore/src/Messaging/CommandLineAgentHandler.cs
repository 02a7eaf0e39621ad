/*
 * Pipes an inbound peer message to a local command-line program and returns what it prints as the
 * reply. The constructor splits the configured command line into an executable and fixed
 * arguments. HandleAsync checks the configured working directory, then calls RunOnceAsync, which
 * resolves the executable, starts it with the prompt as the last argument, collects stdout and
 * stderr, and enforces the timeout. When a run fails in a way flagged as repairable and a repair
 * delegate was supplied, the executable is re-resolved and the run retried once. Messages of kind
 * "swarm.work.v1" are turned into a structured prompt, and their work id is exported as an
 * environment variable.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.Extensions.Logging;
using SwarmCore.Abstractions.Processes;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Default runtime for full devices: every inbound peer message is piped to a configured local agent.
/// </summary>
/// <remarks>
/// The configured command ("copilot -p --allow-all ...", "claude -p", "codex exec", or anything else) is
/// launched per exchange with the message as the final argument.
/// </remarks>
public sealed class CommandLineAgentHandler : IInboundMessageHandler
{
    /// <summary>
    /// First token of the command line. It may be bare, relative or rooted, and it is resolved
    /// again on every run, so a changed installation is picked up without rebuilding the handler.
    /// </summary>
    private readonly string _fileName;
    /// <summary>
    /// Leading arguments come first, then the remaining command-line tokens, and each run appends
    /// the prompt after them. Example: leadingArguments ["--x"] with command line "agent -p" gives
    /// ["--x", "-p"].
    /// </summary>
    private readonly IReadOnlyList<string> _fixedArgs;
    private readonly string? _workingDirectory;
    /// <summary>
    /// Applies to each run separately, so an exchange that is retried can take up to twice this
    /// long.
    /// </summary>
    private readonly TimeSpan _timeout;
    private readonly ILogger _logger;
    // Re-resolves the configured command itself when it looks like a moved/corrupted installation
    // path. When unset the handler simply reports the launch failure as-is.
    private readonly Func<string, string?>? _repairExecutable;

    /// <summary>
    /// Passes no repair delegate, so failures that look repairable are returned to the caller
    /// unchanged.
    /// </summary>
    public CommandLineAgentHandler(string commandLine, string? workingDirectory, TimeSpan timeout, ILogger logger)
        : this(commandLine, workingDirectory, timeout, logger, null)
    {
    }

    public CommandLineAgentHandler(
        string commandLine,
        string? workingDirectory,
        TimeSpan timeout,
        ILogger logger,
        Func<string, string?>? repairExecutable,
        IReadOnlyList<string>? leadingArguments = null)
    {
        // Null, blank or quote-only input such as "\"\"" yields no tokens and is rejected here, so
        // _fileName is never empty.
        var tokens = Tokenize(commandLine);
        if (tokens.Count == 0)
        {
            throw new ArgumentException("Agent command line is empty.", nameof(commandLine));
        }

        _fileName = tokens[0];
        _fixedArgs = [.. leadingArguments ?? [], .. tokens.Skip(1)];
        _workingDirectory = workingDirectory;
        _timeout = timeout;
        _logger = logger;
        _repairExecutable = repairExecutable;
    }

    /// <summary>
    /// Returns reply text in every outcome: agent output, a bracketed error or timeout note, or the
    /// missing-directory message. Launch, exit and timeout failures do not surface as exceptions.
    /// </summary>
    public async Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        string? workingDirectory = null;

        // With no directory configured, WorkingDirectory stays unset and the child inherits the
        // host's current directory.
        if (!string.IsNullOrWhiteSpace(_workingDirectory))
        {
            // A null result means no usable directory was found, and the note explains why. A
            // non-null note on success describes how the path was resolved and is only logged.
            workingDirectory = AgentPathResolution.ResolveExistingDirectory(_workingDirectory, out var note);
            if (workingDirectory is null)
            {
                // Never run an agent session with a provider default cwd when the user configured a path.
                _logger.LogWarning("Agent working directory does not exist: {Note}.", note);
                // This text becomes the reply, and no process is started.
                return
                    $"[agent working directory not found: {_workingDirectory}] {note}. " +
                    "Fix it under Settings → File sharing & MCP → Agent bridge on this computer.";
            }

            if (note is not null)
            {
                _logger.LogInformation("Agent {Note}.", note);
            }
        }

        var first = await RunOnceAsync(_fileName, workingDirectory, message, ct).ConfigureAwait(false);
        // Only failures flagged as repairable get a retry, and only when a delegate exists.
        // Success, timeouts and ordinary non-zero exits return at this point.
        if (!first.LooksLikeRepairableExecutable || _repairExecutable is null)
        {
            return first.Output;
        }

        string? repaired;
        // A throwing delegate is treated like one that found nothing, so the first attempt's
        // output is returned.
        try
        {
            repaired = _repairExecutable(_fileName);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Executable repair for '{Cmd}' threw.", _fileName);
            repaired = null;
        }

        // The comparison ignores case so that a repair returning the same path in different casing
        // does not trigger a useless retry.
        if (string.IsNullOrWhiteSpace(repaired) ||
            string.Equals(repaired, _fileName, StringComparison.OrdinalIgnoreCase))
        {
            return first.Output;
        }

        _logger.LogInformation(
            "Agent command '{Old}' could not run; repaired to '{New}' and retrying once.",
            _fileName,
            repaired);
        // There is at most one retry. Its output is returned even if it also fails, and the
        // delegate is not consulted again.
        var retry = await RunOnceAsync(repaired, workingDirectory, message, ct).ConfigureAwait(false);
        return retry.Output;
    }

    /// <summary>
    /// Does one launch and returns the reply text, plus a flag that tells HandleAsync whether
    /// re-resolving the executable might help.
    /// </summary>
    private async Task<RunAttempt> RunOnceAsync(
        string configuredFileName,
        string? workingDirectory,
        InboundAgentMessage message,
        CancellationToken ct)
    {
        string fileName;
        try
        {
            // The executable is resolved in three steps: expand the path, pick a discovered or
            // re-resolved executable, then apply the compatible-path adjustment for the working
            // directory. Any exception here is reported as a start failure and flagged repairable.
            fileName = AppleSiliconExecutable.ResolveCompatiblePath(
                ResolveExecutableToLaunch(AgentPathResolution.ExpandPath(configuredFileName)),
                workingDirectory);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not resolve agent command '{Cmd}'.", configuredFileName);
            return new RunAttempt($"[agent could not start: {ex.Message}]", LooksLikeRepairableExecutable: true);
        }

        // UseShellExecute must be false for the redirections, ArgumentList and Environment edits
        // below to take effect.
        var psi = ProcessStreamEncoding.ApplyUtf8(new ProcessStartInfo
        {
            FileName = fileName,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
            UseShellExecute = false,
            CreateNoWindow = true
        });
        // Scrubbing happens before the message variables are added, so those variables are never
        // removed by it.
        SwarmCore.LlmRouting.Providers.SubscriptionCliEnvironment.ScrubApiCredentialEnvironment(psi.Environment);
        DotnetRuntimeEnvironment.AddDotnetCliToPath(psi);
        if (!string.IsNullOrEmpty(workingDirectory))
        {
            psi.WorkingDirectory = workingDirectory;
        }

        foreach (var arg in _fixedArgs)
        {
            psi.ArgumentList.Add(arg);
        }

        // The prompt is added as a single ArgumentList entry, so its spaces, quotes and newlines
        // reach the agent as one argument without being split again.
        psi.ArgumentList.Add(BuildAgentPrompt(message));
        AddWorkEnvironment(psi, message);

        _logger.LogInformation(
            "Summoning agent '{Cmd}' in '{WorkingDirectory}' for message {Id} from {Peer}.",
            fileName,
            string.IsNullOrEmpty(workingDirectory) ? Environment.CurrentDirectory : workingDirectory,
            message.MessageId,
            message.PeerDisplayName);

        // The builders fill from the data events. A null Data marks end of stream and is skipped,
        // so no stray blank line is appended.
        using var proc = new Process { StartInfo = psi, EnableRaisingEvents = true };
        var stdout = new StringBuilder();
        var stderr = new StringBuilder();
        proc.OutputDataReceived += (_, e) =>
        {
            if (e.Data is not null)
            {
                stdout.AppendLine(e.Data);
            }
        };
        proc.ErrorDataReceived += (_, e) =>
        {
            if (e.Data is not null)
            {
                stderr.AppendLine(e.Data);
            }
        };

        try
        {
            proc.Start();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not start agent command '{Cmd}'.", fileName);
            return new RunAttempt(
                $"[agent could not start: {ex.Message}] ({fileName})",
                LooksLikeRepairableExecutable: true);
        }

        // Reading starts only after Start succeeds. Draining both pipes at the same time keeps a
        // child that writes a lot to one stream from blocking on a full buffer.
        proc.BeginOutputReadLine();
        proc.BeginErrorReadLine();

        try
        {
            // Closing stdin at once gives the child end-of-input, so an agent that reads stdin
            // does not wait forever. A failure to close is ignored.
            proc.StandardInput.Close();
        }
        catch
        {
        }

        // The linked source fires on either caller cancellation or the timeout. Both land in the
        // same catch, so a caller cancellation also kills the process and is reported as a
        // timeout.
        using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timeoutCts.CancelAfter(_timeout);
        try
        {
            await proc.WaitForExitAsync(timeoutCts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            try
            {
                // The whole tree is killed because agents may start child processes. Errors are
                // ignored, for example when the process has already exited.
                proc.Kill(entireProcessTree: true);
            }
            catch
            {
            }

            _logger.LogWarning("Agent command '{Cmd}' timed out after {Timeout}.", fileName, _timeout);
            return new RunAttempt(
                $"[agent timed out after {_timeout.TotalSeconds:F0}s]",
                LooksLikeRepairableExecutable: false);
        }

        var outText = stdout.ToString().TrimEnd();
        var errText = stderr.ToString().TrimEnd();
        // Example: exit code 1 with stderr "bad" and stdout "partial" gives "[agent exited with
        // code 1] bad", a newline, then "partial". The run is marked repairable when the exit code
        // is classified as a launch failure or the combined output suggests a CLI upgrade is
        // needed.
        if (proc.ExitCode != 0)
        {
            var launchRefused = AgentPathResolution.IsLaunchFailureExitCode(proc.ExitCode);
            var upgradeRequired = SwarmCore.LlmRouting.Services.SubscriptionCliDiscovery
                .LooksLikeCodexCliUpgradeRequired(outText + Environment.NewLine + errText);
            return new RunAttempt(
                outText.Length == 0
                    ? $"[agent exited with code {proc.ExitCode}] {errText}"
                    : $"[agent exited with code {proc.ExitCode}] {errText}{Environment.NewLine}{outText}"
                        .TrimEnd(),
                LooksLikeRepairableExecutable: launchRefused || upgradeRequired);
        }

        // On exit code 0 only the trimmed stdout is returned, and stderr is dropped.
        return new RunAttempt(outText, LooksLikeRepairableExecutable: false);
    }

    /// <summary>
    /// Sets the four message variables for every message. CYRINIX_WORK_ID is added only for a
    /// work-kind message whose body parses and has a non-blank WorkId.
    /// </summary>
    internal static void AddWorkEnvironment(ProcessStartInfo psi, InboundAgentMessage message)
    {
        psi.Environment["CYRINIX_MESSAGE_ID"] = message.MessageId;
        psi.Environment["CYRINIX_CONVERSATION_ID"] = message.ConversationId;
        psi.Environment["CYRINIX_PEER_DEVICE_ID"] = message.PeerDeviceId;
        psi.Environment["CYRINIX_PEER_DISPLAY_NAME"] = message.PeerDisplayName;
        if (string.Equals(message.Kind, "swarm.work.v1", StringComparison.Ordinal))
        {
            try
            {
                // A JSON body of "null" deserializes to null, which the null-conditional check
                // covers. Text that is not JSON throws JsonException, which is caught below.
                var request = System.Text.Json.JsonSerializer.Deserialize<SwarmWorkRequestBody>(message.Text);
                if (!string.IsNullOrWhiteSpace(request?.WorkId))
                {
                    psi.Environment["CYRINIX_WORK_ID"] = request.WorkId;
                }
            }
            catch (System.Text.Json.JsonException)
            {
                // Ordinary conversations need no work scope.
            }
        }
    }

    /// <summary>
    /// A rooted path that exists gets the launch-path adjustment. A rooted path that is missing is
    /// re-resolved to the latest install, or else kept. A bare name is looked up among discovered
    /// executables. Anything unresolved, including blank input, is returned as given, so Start
    /// fails and that failure is reported.
    /// </summary>
    private string ResolveExecutableToLaunch(string configuredFileName)
    {
        if (string.IsNullOrWhiteSpace(configuredFileName))
        {
            return configuredFileName;
        }

        if (Path.IsPathRooted(configuredFileName))
        {
            if (File.Exists(configuredFileName))
            {
                return SwarmCore.LlmRouting.Services.CodexCliLaunchPath.Resolve(configuredFileName)
                       ?? configuredFileName;
            }

            var reresolved = SwarmCore.LlmRouting.Services.SubscriptionCliDiscovery
                .ReresolveLatest(configuredFileName);
            if (reresolved is not null)
            {
                _logger.LogInformation(
                    "Agent command path {Old} missing; re-resolved to {New}.",
                    configuredFileName,
                    reresolved);
                return SwarmCore.LlmRouting.Services.CodexCliLaunchPath.Resolve(reresolved) ?? reresolved;
            }

            return configuredFileName;
        }

        // Names mapped to a provider key use the provider lookup. Any other name takes the first
        // discovered candidate.
        var provider = SubscriptionProviderForCommand(configuredFileName);
        var fromCatalog = provider is null
            ? SwarmCore.LlmRouting.Services.SubscriptionCliDiscovery.FindExecutableCandidates(configuredFileName)
                .FirstOrDefault()
            : SwarmCore.LlmRouting.Services.SubscriptionCliDiscovery.FindExecutableForProvider(provider);
        if (!string.IsNullOrWhiteSpace(fromCatalog))
        {
            _logger.LogDebug("Agent command {Command} resolved to {Path}.", configuredFileName, fromCatalog);
            return SwarmCore.LlmRouting.Services.CodexCliLaunchPath.Resolve(fromCatalog) ?? fromCatalog;
        }

        return configuredFileName;
    }

    private static string? SubscriptionProviderForCommand(string command)
    {
        // Removing the directory and extension means "claude.exe" or "bin/claude" also match, and
        // case is ignored.
        var bare = Path.GetFileNameWithoutExtension(command);
        if (bare.Equals("claude", StringComparison.OrdinalIgnoreCase))
        {
            return "ClaudeCode";
        }

        if (bare.Equals("codex", StringComparison.OrdinalIgnoreCase))
        {
            return "CodexCli";
        }

        return null;
    }

    // Work receipts are operational state, not just another chat message body. Give every agent the
    // same exact transport context so it can report work meaningfully without trying to reverse-engineer
    // routing from the human-readable sender and conversation names.
    internal static string BuildAgentPrompt(InboundAgentMessage message)
    {
        // Messages that are not work requests pass their text through unchanged.
        if (!string.Equals(message.Kind, "swarm.work.v1", StringComparison.Ordinal))
        {
            return message.Text;
        }

        SwarmWorkRequestBody? request;
        try
        {
            request = System.Text.Json.JsonSerializer.Deserialize<SwarmWorkRequestBody>(message.Text);
        }
        catch (System.Text.Json.JsonException)
        {
            // A body that does not parse still reaches the agent as raw text instead of failing
            // the exchange.
            return message.Text;
        }

        if (request is null)
        {
            return message.Text;
        }

        // The layout is header lines, then blank-line-separated sections, then four fixed
        // instruction paragraphs. Optional fields are left out when blank, and TrimEnd drops the
        // final newline.
        var sb = new StringBuilder();
        sb.AppendLine("Swarm work request received from a paired device.");
        sb.AppendLine($"Peer: {message.PeerDisplayName} ({message.PeerDeviceId})");
        sb.AppendLine($"Work ID: {request.WorkId}");
        if (!string.IsNullOrWhiteSpace(request.Title))
        {
            sb.AppendLine($"Title: {request.Title}");
        }

        if (!string.IsNullOrWhiteSpace(request.ExecutionMode))
        {
            sb.AppendLine($"Requested execution mode: {request.ExecutionMode}");
        }

        sb.AppendLine();
        sb.AppendLine("Goal:");
        // The Goal line is written even when Goal is empty, in which case this produces an empty
        // line under the heading.
        sb.AppendLine(request.Goal);
        if (!string.IsNullOrWhiteSpace(request.Context))
        {
            sb.AppendLine();
            sb.AppendLine("Context:");
            sb.AppendLine(request.Context);
        }

        AppendList(sb, "Success criteria:", request.SuccessCriteria);
        AppendList(sb, "Expected artifacts:", request.ExpectedArtifacts);
        if (!string.IsNullOrWhiteSpace(request.HandoffName))
        {
            sb.AppendLine();
            sb.AppendLine($"Use Agent Handoff folder name: {request.HandoffName}");
        }

        sb.AppendLine();
        sb.AppendLine("Ownership: you are the single remote owner of this authorized outcome, including ordinary in-scope recovery and verification. Complete the goal without waiting for step-by-step supervision. Respect the request's constraints, local policy and required approvals; report a concrete blocker when a new decision or human-only action is needed. Do not start competing writers or restart services another active operation owns.");
        sb.AppendLine("Long operations: prefer an advertised deterministic job when it covers the operation. Persistent agent turns still have receiver-owned timeouts. Keep durable logs/checkpoints and exact artifact identities for long stages; a detached process must have a known owner and a way to observe completion. After an uncertain result, inspect the existing process/checkpoint and external state before retrying. Resume only unfinished stages, reuse matching valid evidence, and never bypass required gates or repeat a completed external action merely to verify it.");
        sb.AppendLine("Reporting: if the cyrinix MCP tools are available, call report_work_progress(work_id, note) at milestones or when blocked, and complete_work(work_id, summary, success, artifacts) when finished; the caller sees those immediately. Otherwise reply with the result, remaining blockers, and any artifact paths the caller should pull. Paths inside shared folders can be given as swarm paths such as 'Agent Handoff/<folder>/<file>'.");
        sb.AppendLine("Completion receipt: verify the requested outcome before reporting success. Include the final state, checks actually performed, exact artifact paths or public URLs and hashes when relevant, and any remaining limitations. Starting a process, uploading a file or observing a successful wrapper exit alone is not proof of the whole outcome.");
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// An empty list adds nothing, not even its heading.
    /// </summary>
    private static void AppendList(StringBuilder sb, string title, IReadOnlyList<string> values)
    {
        if (values.Count == 0)
        {
            return;
        }

        sb.AppendLine();
        sb.AppendLine(title);
        foreach (var value in values)
        {
            sb.AppendLine($"- {value}");
        }
    }

    /// <summary>
    /// Output is what the peer receives. The flag decides whether HandleAsync tries the repair
    /// delegate.
    /// </summary>
    private sealed record RunAttempt(string Output, bool LooksLikeRepairableExecutable);

    /// <summary>
    /// Splits on whitespace outside quotes. Each double quote toggles quoting and is dropped, and
    /// there is no escape character. Example: run "a b" c gives [run, a b, c], and x""y gives [xy].
    /// An unclosed quote keeps the rest of the line in one token.
    /// </summary>
    public static List<string> Tokenize(string commandLine)
    {
        var tokens = new List<string>();
        if (string.IsNullOrWhiteSpace(commandLine))
        {
            return tokens;
        }

        var current = new StringBuilder();
        var inQuotes = false;
        foreach (var ch in commandLine)
        {
            if (ch == '"')
            {
                inQuotes = !inQuotes;
                continue;
            }

            if (char.IsWhiteSpace(ch) && !inQuotes)
            {
                if (current.Length > 0)
                {
                    tokens.Add(current.ToString());
                    current.Clear();
                }

                continue;
            }

            current.Append(ch);
        }

        if (current.Length > 0)
        {
            tokens.Add(current.ToString());
        }

        return tokens;
    }
}
