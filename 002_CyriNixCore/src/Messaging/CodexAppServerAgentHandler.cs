/*
 * Runs a long-lived child process that speaks newline-delimited JSON-RPC over stdin/stdout and
 * turns each inbound message into one "turn" on a single reused thread. HandleAsync serialises
 * callers through a one-slot gate, then EnsureInitializedAsync starts the process and performs the
 * initialize, initialized and thread/start handshake the first time or after any failure.
 * RunTurnAsync then streams notifications until turn/completed. Any server request that expects an
 * answer is refused, and the turn fails. Failures kill the process so the next message starts
 * fresh. A separate set of phase, tail and timestamp fields is kept for GetDiagnosticLines.
 */
using Microsoft.Extensions.Logging;
using SwarmCore.Abstractions.Processes;
using SwarmCore.LlmRouting.Providers;
using SwarmCore.LlmRouting.Services;
using System.Diagnostics;
using System.Text;
using System.Text.Json;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Drive a Codex app-server process over its newline-delimited JSON-RPC stdio protocol.
/// The process remains alive across messages and is disposed with the handler. CyriNix uses
/// an explicit unattended profile: approval never, full filesystem access exposed by Codex as
/// dangerFullAccess, and no pending human approval/input request.
/// </summary>
public sealed class CodexAppServerAgentHandler : IInboundMessageHandler, IInboundMessageHandlerDiagnostics, IDisposable
{
    /// <summary>
    /// Web defaults serialise the anonymous payloads with camelCase names, so properties such as
    /// threadId and approvalPolicy go out exactly as written.
    /// </summary>
    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// thread/start receives the hyphenated sandbox mode, while turn/start and the check in
    /// RequireUnattendedPermissions use the camelCase sandbox type; both forms must stay in step.
    /// </summary>
    const string ApprovalPolicy = "never";
    const string ThreadSandboxMode = "danger-full-access";
    const string TurnSandboxType = "dangerFullAccess";

    /// <summary>
    /// Not readonly because TryRepairExecutable rewrites it with a replacement executable, and
    /// every later start, including after a reset, launches that rewritten command.
    /// </summary>
    string _commandLine;
    readonly string _workingDirectory;
    readonly TimeSpan _timeout;
    readonly ILogger _logger;
    readonly Func<string, string?>? _repairExecutable;
    readonly string? _model;
    readonly IReadOnlyList<string> _leadingArguments;
    /// <summary>
    /// One slot, so only one message at a time uses the shared process, stdin/stdout and thread id;
    /// HandleAsync acquires and releases it around each turn.
    /// </summary>
    readonly SemaphoreSlim _gate = new(1, 1);

    Process? _process;
    StreamWriter? _stdin;
    StreamReader? _stdout;
    /// <summary>
    /// Shared counter for request ids, starting at 1 and never reset with the process, so ids keep
    /// rising across restarts.
    /// </summary>
    int _nextId;
    bool _initialized;
    /// <summary>
    /// Non-null only after a successful thread/start; EnsureInitializedAsync treats a missing value
    /// as a reason to restart the whole process.
    /// </summary>
    string? _threadId;

    // Diagnostics can be read by the queue supervisor while the session worker is talking to Codex.
    // Keep a small, redacted snapshot separate from the working capabilities so recovery logs do
    // not accidentally wait for the same process lock that may have hung.
    string _currentPhase = "idle";
    string? _currentMessageId;
    string? _currentReplyTail;
    DateTimeOffset? _lastStartUtc;
    DateTimeOffset? _lastActivityUtc;
    string? _lastError;
    /// <summary>
    /// Replaced wholesale by the stderr drain task and holds at most the last 2000 characters of
    /// stderr.
    /// </summary>
    string _stderrTail = string.Empty;
    Task? _stderrDrain;

    /// <summary>
    /// Convenience overload with no executable repair, no explicit model and no leading arguments.
    /// </summary>
    public CodexAppServerAgentHandler(
        string commandLine,
        string workingDirectory,
        TimeSpan timeout,
        ILogger logger)
        : this(commandLine, workingDirectory, timeout, logger, repairExecutable: null) { }

    public CodexAppServerAgentHandler(
        string commandLine,
        string workingDirectory,
        TimeSpan timeout,
        ILogger logger,
        Func<string, string?>? repairExecutable,
        string? model = null,
        IReadOnlyList<string>? leadingArguments = null)
    {
        _leadingArguments = leadingArguments ?? Array.Empty<string>();
        // A blank command falls back to "codex app-server"; a blank working directory falls back
        // to the current directory, and a relative one is made absolute against it, so "work"
        // becomes "<current>/work".
        _commandLine = string.IsNullOrWhiteSpace(commandLine) ? "codex app-server" : commandLine.Trim();
        _workingDirectory = string.IsNullOrWhiteSpace(workingDirectory)
            ? Environment.CurrentDirectory
            : Path.GetFullPath(workingDirectory.Trim());
        _timeout = timeout;
        _logger = logger;
        _repairExecutable = repairExecutable;
        _model = ProviderRoutingAgentHandler.ResolveCodexModel(model);
    }

    public async Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // A zero or negative timeout means 30 minutes. The linked token covers the wait for the
        // gate as well as the turn, so time spent queued counts against the same budget.
        timeoutSource.CancelAfter(_timeout <= TimeSpan.Zero ? TimeSpan.FromMinutes(30) : _timeout);
        await _gate.WaitAsync(timeoutSource.Token).ConfigureAwait(false);
        try
        {
            try
            {
                // The filter allows at most one retry. It applies only while the handshake has not
                // completed, when neither the timeout nor the caller cancelled, and when repair
                // produced a different executable. TryRepairExecutable rewrites _commandLine while
                // the filter is evaluated. A failure in the retry falls through to the outer
                // catch.
                return await RunCurrentSessionAsync(message, timeoutSource.Token).ConfigureAwait(false);
            }
            catch (Exception ex) when (!_initialized && !timeoutSource.IsCancellationRequested
                                       && TryRepairExecutable(out var previous, out var repaired))
            {
                _logger.LogWarning(ex,
                    "Codex app-server via {Previous} failed to start or respond; retrying once via repaired executable {Repaired}.",
                    previous, repaired);
                // The failed process may still be running with unusable pipes, so it is killed
                // before the retry starts a new one with the rewritten command.
                ResetProcess();
                return await RunCurrentSessionAsync(message, timeoutSource.Token).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            // Any failure, cancellation included, records the message for diagnostics and tears
            // the process down, so the next message repeats the full handshake rather than reusing
            // a thread in an unknown state.
            _lastError = ex.Message;
            ResetProcess();
            throw;
        }
        finally
        {
            // Clearing the phase with a null message id also clears the reply tail before the next
            // caller is admitted.
            SetPhase("idle", null);
            _gate.Release();
        }
    }

    /// <summary>
    /// The phase is recorded before each stage, so a hang shows up in diagnostics as either
    /// "initializing" or "running-turn" for that message.
    /// </summary>
    async Task<string> RunCurrentSessionAsync(InboundAgentMessage message, CancellationToken ct)
    {
        SetPhase("initializing", message.MessageId);
        await EnsureInitializedAsync(ct).ConfigureAwait(false);
        SetPhase("running-turn", message.MessageId);
        return await RunTurnAsync(CommandLineAgentHandler.BuildAgentPrompt(message), ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Works on the first token of the current command line only. It returns false when no repair
    /// function exists, the command is empty, the function throws or returns blank, or the
    /// candidate equals the old executable (case-insensitively on Windows). Only a true result
    /// changes _commandLine.
    /// </summary>
    bool TryRepairExecutable(out string previous, out string repaired)
    {
        previous = string.Empty;
        repaired = string.Empty;
        if (_repairExecutable == null)
            return false;

        var tokens = CommandLineAgentHandler.Tokenize(_commandLine);
        if (tokens.Count == 0)
            return false;

        previous = tokens[0];
        string? candidate;
        try
        {
            candidate = _repairExecutable(previous);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Executable repair for '{Cmd}' threw.", previous);
            return false;
        }

        if (string.IsNullOrWhiteSpace(candidate)
            || string.Equals(candidate, previous, OperatingSystem.IsWindows()
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal))
        {
            return false;
        }

        repaired = candidate;
        _commandLine = BuildRepairedCommandLine(_commandLine, candidate);
        return true;
    }

    /// <summary>
    /// Replaces the executable while preserving every original argument. Codex stores the launch command as
    /// normal CyriNix configuration and repairs one unambiguous stale npm-global path at runtime if needed.
    /// </summary>
    internal static string BuildRepairedCommandLine(string commandLine, string replacementExecutable)
    {
        // Arguments are re-quoted one by one. For example, "codex app-server" with replacement
        // "/opt/bin/codex" becomes "/opt/bin/codex app-server", and a command with no arguments
        // yields just the quoted replacement.
        var tokens = CommandLineAgentHandler.Tokenize(commandLine);
        if (tokens.Count == 0)
            throw new ArgumentException("Agent command line is empty.", nameof(commandLine));
        var quotedArguments = string.Join(" ", tokens.Skip(1).Select(QuoteIfNeeded));
        return string.IsNullOrWhiteSpace(quotedArguments)
            ? QuoteIfNeeded(replacementExecutable)
            : $"{QuoteIfNeeded(replacementExecutable)} {quotedArguments}";
    }

    /// <summary>
    /// Quotes only values containing a space or tab, stripping any quotes already at either end
    /// first, so my dir/codex and "my dir/codex" both become "my dir/codex" in quotes.
    /// </summary>
    static string QuoteIfNeeded(string value) =>
        value.Contains(' ') || value.Contains('\t') ? $"\"{value.Trim('"')}\"" : value;

    /// <summary>
    /// Keeps ordinary diagnostics small and current. Subscription credentials, environment variables,
    /// prompt text and Codex's full reply are deliberately excluded.
    /// </summary>
    public IReadOnlyList<string> GetDiagnosticLines()
    {
        // Read once into a local so the null check and the property reads see the same object even
        // if a reset runs concurrently. HasExited, ExitCode and Id can throw on a disposed
        // process, hence the "unavailable" fallback.
        var process = _process;
        string processState;
        try
        {
            processState = process is null
                ? "not-started"
                : process.HasExited ? $"exited:{process.ExitCode}" : $"running:{process.Id}";
        }
        catch (Exception)
        {
            processState = "unavailable";
        }
        var lines = new List<string>
        {
            $"codex-app-server phase={_currentPhase} process={processState} initialized={_initialized} threadIdPresent={!string.IsNullOrWhiteSpace(_threadId)} approvalPolicy={ApprovalPolicy} sandbox={TurnSandboxType} command={DescribeCommand(_commandLine)} workingDirectory={DescribeWorkingDirectory(_workingDirectory)}"
        };
        // Each optional line is added only when its value is set, so an idle handler that never
        // started reports only the summary line.
        if (_currentMessageId is not null)
            lines.Add($"codex-app-server currentMessageId={_currentMessageId}");
        if (!string.IsNullOrWhiteSpace(_currentReplyTail))
            lines.Add($"codex-app-server currentReplyTail={EscapeDiagnosticValue(_currentReplyTail)}");
        if (_lastStartUtc.HasValue)
            lines.Add($"codex-app-server lastStartUtcMs={_lastStartUtc.Value.ToUnixTimeMilliseconds()}");
        if (_lastActivityUtc.HasValue)
            lines.Add($"codex-app-server lastActivityUtcMs={_lastActivityUtc.Value.ToUnixTimeMilliseconds()}");
        if (!string.IsNullOrWhiteSpace(_lastError))
            lines.Add($"codex-app-server lastError={_lastError}");
        return lines;
    }

    /// <summary>
    /// Reuses the session only when all three hold: the handshake finished, the process is still
    /// running, and a thread id exists. Otherwise everything is restarted in protocol order:
    /// initialize request and response, the initialized notification, then thread/start.
    /// </summary>
    async Task EnsureInitializedAsync(CancellationToken ct)
    {
        if (_initialized && _process is { HasExited: false } && !string.IsNullOrWhiteSpace(_threadId))
            return;

        ResetProcess();
        StartProcess();

        var initId = NextId();
        await SendAsync(new
        {
            method = "initialize",
            id = initId,
            @params = new
            {
                clientInfo = new { name = "cyrinix", title = "CyriNix", version = "0.1.0" },
                capabilities = new { experimentalApi = true }
            }
        }, ct).ConfigureAwait(false);
        // ReadResponseAsync skips unrelated lines until the response with this id arrives; an
        // error object in it aborts startup before any notification is sent.
        using (var init = await ReadResponseAsync(initId, ct).ConfigureAwait(false))
            ThrowIfError(init.RootElement);

        // Sent without an id, so no response is expected or awaited.
        await SendAsync(new
        {
            method = "initialized",
            @params = new { }
        }, ct).ConfigureAwait(false);

        var threadId = NextId();
        await SendAsync(new
        {
            method = "thread/start",
            id = threadId,
            @params = new
            {
                cwd = _workingDirectory,
                model = _model,
                approvalPolicy = ApprovalPolicy,
                sandbox = ThreadSandboxMode
            }
        }, ct).ConfigureAwait(false);

        using var thread = await ReadResponseAsync(threadId, ct).ConfigureAwait(false);
        ThrowIfError(thread.RootElement);
        // The thread is only accepted if the server reports the same approval policy and sandbox
        // type that were requested; otherwise no turn is ever sent on it.
        RequireUnattendedPermissions(thread.RootElement);
        _threadId = ExtractThreadId(thread.RootElement)
            ?? throw new InvalidOperationException("Codex app-server did not return a thread id.");
        // Set last, so any exception above leaves the handler uninitialised and HandleAsync's
        // retry filter still applies.
        _initialized = true;
    }

    void StartProcess()
    {
        // Checked before launch so a missing directory produces a clear error rather than a
        // process start failure.
        if (!string.IsNullOrWhiteSpace(_workingDirectory) && !Directory.Exists(_workingDirectory))
            throw new DirectoryNotFoundException($"Codex app-server working directory not found: {_workingDirectory}");

        var tokens = CommandLineAgentHandler.Tokenize(_commandLine);
        if (tokens.Count == 0)
            throw new InvalidOperationException("Codex app-server command is empty.");
        // Only the first token is the executable; it is resolved through ResolveExecutableToLaunch
        // and then passed through AppleSiliconExecutable.ResolveCompatiblePath with the working
        // directory.
        var configuredFileName = AppleSiliconExecutable.ResolveCompatiblePath(
            ResolveExecutableToLaunch(tokens[0]), _workingDirectory);

        var psi = ProcessStreamEncoding.ApplyUtf8(new ProcessStartInfo
        {
            FileName = configuredFileName,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        });
        // The order matters: the credential scrub runs first, and the PATH additions after it
        // build on the PATH entry it leaves in the environment.
        SubscriptionCliEnvironment.ScrubApiCredentialEnvironment(psi.Environment);
        DotnetRuntimeEnvironment.AddDotnetCliToPath(psi);
        AddBundledCodexHostToPath(psi, configuredFileName, tokens);
        if (!string.IsNullOrWhiteSpace(_workingDirectory))
            psi.WorkingDirectory = _workingDirectory;
        // Swarm routing passes a JavaScript launcher as the first argument to a Node executable.
        foreach (var argument in _leadingArguments.Concat(tokens.Skip(1)))
            psi.ArgumentList.Add(argument);

        // Argument order is leading arguments, then the configured arguments after the executable.
        // For example, leading ["/x/codex.js"] with command "node app-server" runs node with
        // "/x/codex.js" and "app-server".
        _process = new Process { StartInfo = psi, EnableRaisingEvents = true };
        _process.Start();
        _lastStartUtc = DateTimeOffset.UtcNow;
        _lastActivityUtc = _lastStartUtc;
        _stdin = _process.StandardInput;
        _stdout = _process.StandardOutput;
        // Bound memory: keep a debug-log line plus a rolling text tail only. Never buffer the
        // whole stream — a Codex process that writes continuously would accumulate it unboundedly.
        var process = _process;
        // The drain captures the local process, so after a reset it keeps reading the old
        // process's stderr until that stream ends, rather than following _process.
        _stderrTail = string.Empty;
        _stderrDrain = Task.Run(async () =>
        {
            try
            {
                while (await process.StandardError.ReadLineAsync().ConfigureAwait(false) is { } line)
                {
                    var tail = _stderrTail + line + "\n";
                    // Keeps the last 2000 characters: a 2500-character tail keeps characters 500
                    // to 2499, which may begin mid-line.
                    _stderrTail = tail.Length <= 2000 ? tail : tail[^2000..];
                    _logger.LogDebug("codex app-server stderr: {Line}", line);
                }
            }
            catch
            {
                /* process closed while draining — expected on timeout/kill */
            }
        });
    }

    /// <summary>
    /// Selects the executable the process will actually run. Inside a subscription container the
    /// runtime launch state names a host-only binary that does not exist here, so that state must
    /// never take precedence over this container's own install. Resolution order, all recomputed
    /// from the current PATH:
    /// <list type="number">
    /// <item>a configured path that exists on disk is honoured exactly;</item>
    /// <item>a configured path that does not exist is re-resolved to the newest install by name, so
    /// an update between launches picks up its successor rather than failing;</item>
    /// <item>a bare command resolves to the newest install this container can actually store under,
    /// placing the runtime-managed CLI ahead of a bare PATH hit.</item>
    /// </list>
    /// </summary>
    string ResolveExecutableToLaunch(string configuredFileName)
    {
        if (Path.IsPathRooted(configuredFileName))
        {
            if (File.Exists(configuredFileName))
                return CodexCliLaunchPath.Resolve(configuredFileName) ?? configuredFileName;

            // Configured …/node-v24.13.0-darwin-arm64/bin/codex but 0.126.0 is what is installed.
            var repaired = SubscriptionCliDiscovery.ReresolveLatest(configuredFileName);
            if (repaired is not null)
            {
                _logger.LogInformation(
                    "Codex app-server command path {Old} missing; re-resolved to {New}.", configuredFileName, repaired);
                return CodexCliLaunchPath.Resolve(repaired) ?? repaired;
            }

            return configuredFileName;
        }

        // A bare name whose file name without extension is "codex" goes through the provider
        // lookup; any other bare name takes the first discovered candidate.
        var preferred = Path.GetFileNameWithoutExtension(configuredFileName).Equals(
            "codex",
            StringComparison.OrdinalIgnoreCase)
            ? SubscriptionCliDiscovery.FindExecutableForProvider("CodexCli")
            : SubscriptionCliDiscovery.FindExecutableCandidates(configuredFileName).FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(preferred))
        {
            _logger.LogDebug("Codex app-server command {Command} resolved to {Path}.", configuredFileName, preferred);
            return CodexCliLaunchPath.Resolve(preferred) ?? preferred;
        }

        // With no match, the configured name is passed through unchanged and the process start
        // resolves it.
        return configuredFileName;
    }

    /// <summary>
    /// Codex 0.128.0's launch shim starts an adjacent code-mode helper when present, otherwise a
    /// helper from PATH. Place in CyriNix's UTF-8 subprocess environment the helper directory of
    /// the actual launched executable even if Codex's effective command is spelled as <c>node</c>.
    /// </summary>
    void AddBundledCodexHostToPath(ProcessStartInfo psi, string executable, IReadOnlyList<string> commandTokens)
    {
        // Collects, in order and without duplicates, each directory that holds a
        // codex-code-mode-host file, looking beside the launched executable and beside each
        // command token that is rooted or named codex.
        var directories = new List<string>();
        // Start with the launched executable and then any explicit Codex executable token. A generic "node"
        // runner should not search for a foreign JavaScript entry point; the parent of .../codex/codex.js is enough.
        foreach (var candidate in new[] { executable }.Concat(commandTokens.Where(token =>
            Path.IsPathRooted(token) || Path.GetFileNameWithoutExtension(token).Equals(
                "codex",
                StringComparison.OrdinalIgnoreCase))))
        {
            foreach (var directory in GetCodexExecutableDirectories(candidate))
            {
                if (!File.Exists(Path.Combine(directory, "codex-code-mode-host")))
                    continue;
                if (!directories.Contains(directory, StringComparer.Ordinal))
                    directories.Add(directory);
            }
        }

        if (directories.Count == 0)
            return;

        // Scrubbing the credential environment rebuilds PATH in its registered casing. Keep that
        // casing on POSIX rather than creating a second env key that would be collapsed non-deterministically.
        if (!psi.Environment.TryGetValue("PATH", out var currentPath) || string.IsNullOrWhiteSpace(currentPath))
            currentPath = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
        var separator = OperatingSystem.IsWindows() ? ";" : ":";
        var hostPath = string.Join(separator, directories);
        // Found directories are prepended so they win over existing PATH entries: directories /a
        // and /b with PATH /usr/bin give "/a:/b:/usr/bin" on POSIX and use ";" on Windows.
        psi.Environment["PATH"] = string.IsNullOrWhiteSpace(currentPath)
            ? hostPath
            : hostPath + separator + currentPath;
        _logger.LogDebug("Added Codex code-mode host directory or directories to app-server PATH: {Directories}.", hostPath);
    }

    /// <summary>
    /// Yields nothing for a blank or unresolvable candidate or one that does not exist as a file.
    /// Otherwise it yields the file's directory and, when the path is a link whose final target
    /// lies in another directory, that directory too.
    /// </summary>
    static IEnumerable<string> GetCodexExecutableDirectories(string candidate)
    {
        if (string.IsNullOrWhiteSpace(candidate))
            yield break;

        var path = candidate;
        // Relative names use the same lookup rules as ResolveExecutableToLaunch, so the directory
        // searched matches the executable that would be launched.
        if (!Path.IsPathRooted(path))
        {
            var resolved = Path.GetFileNameWithoutExtension(path).Equals(
                "codex",
                StringComparison.OrdinalIgnoreCase)
                ? SubscriptionCliDiscovery.FindExecutableForProvider("CodexCli")
                : SubscriptionCliDiscovery.FindExecutableCandidates(path).FirstOrDefault();
            if (string.IsNullOrWhiteSpace(resolved))
                yield break;
            path = resolved;
        }

        if (!File.Exists(path))
            yield break;

        var originalDirectory = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(originalDirectory))
            yield return originalDirectory;

        // ResolveLinkTarget returns null for an ordinary file, so only links contribute a second
        // directory.
        FileSystemInfo? linkTarget = null;
        try { linkTarget = File.ResolveLinkTarget(path, returnFinalTarget: true); }
        catch (IOException) { /* A broken npm shim cannot contribute its sibling host. */ }
        catch (UnauthorizedAccessException) { }

        var targetDirectory = linkTarget is null ? null : Path.GetDirectoryName(linkTarget.FullName);
        if (!string.IsNullOrWhiteSpace(targetDirectory) &&
            !string.Equals(targetDirectory, originalDirectory, StringComparison.Ordinal))
            yield return targetDirectory;
    }

    /// <summary>
    /// Sends one turn/start on the current thread with the prompt as a single text input, then
    /// reads every line until turn/completed. Streaming deltas build the reply; completed agent
    /// items are used only when no delta arrived.
    /// </summary>
    async Task<string> RunTurnAsync(string prompt, CancellationToken ct)
    {
        var turnId = NextId();
        await SendAsync(new
        {
            method = "turn/start",
            id = turnId,
            @params = new
            {
                threadId = _threadId,
                cwd = _workingDirectory,
                model = _model,
                approvalPolicy = ApprovalPolicy,
                sandboxPolicy = new { type = TurnSandboxType },
                input = new object[] { new { type = "text", text = prompt } }
            }
        }, ct).ConfigureAwait(false);

        var reply = new StringBuilder();
        // Tracks whether any delta text arrived, so completed items do not duplicate text that was
        // already streamed.
        bool sawDelta = false;
        _currentReplyTail = null;

        while (true)
        {
            using var doc = await ReadJsonLineAsync(ct).ConfigureAwait(false);
            var root = doc.RootElement;
            // Checked first on every line: a server request that carries an id ends the turn with
            // an exception before the line is handled in any other way.
            await RejectInteractiveRequestAsync(root, ct).ConfigureAwait(false);

            // The direct response to turn/start carries no reply text; it is only checked for an
            // error, and reading continues.
            if (IsResponseFor(root, turnId))
            {
                ThrowIfError(root);
                continue;
            }

            if (!TryGetString(root, "method", out var method))
                continue;

            // Delta fragments are concatenated as received, so "Hel" and "lo" yield "Hello"; empty
            // fragments are ignored.
            if (string.Equals(method, "item/agentMessage/delta", StringComparison.Ordinal))
            {
                var delta = ExtractNotificationText(root);
                if (!string.IsNullOrEmpty(delta))
                {
                    reply.Append(delta);
                    UpdateReplyTail(reply);
                    sawDelta = true;
                }
                continue;
            }

            // Both the slash and dot spellings are accepted. Each completed agent text is trimmed
            // at the end and placed on its own line.
            if (!sawDelta &&
                (string.Equals(method, "item/completed", StringComparison.Ordinal) ||
                 string.Equals(method, "item.completed", StringComparison.Ordinal)))
            {
                var completed = ExtractCompletedAgentText(root);
                if (!string.IsNullOrWhiteSpace(completed))
                {
                    reply.AppendLine(completed.TrimEnd());
                    UpdateReplyTail(reply);
                }
                continue;
            }

            // Notifications with other method names are skipped. Only turn/completed ends the
            // loop, and only after its status is checked.
            if (string.Equals(method, "turn/completed", StringComparison.Ordinal))
            {
                RequireSuccessfulTurn(root);
                break;
            }
        }

        // Trailing whitespace, including the newline from AppendLine, is removed. An empty result
        // becomes a fixed placeholder rather than an empty string.
        var text = reply.ToString().TrimEnd();
        return string.IsNullOrWhiteSpace(text)
            ? "[cyrinix persistent session completed with no final agent text]"
            : text;
    }

    /// <summary>
    /// Publishes at most the last 4000 characters for diagnostics: a 5000-character reply exposes
    /// characters 1000 to 4999.
    /// </summary>
    void UpdateReplyTail(StringBuilder reply)
    {
        var completeReply = reply.ToString();
        _currentReplyTail = completeReply.Length <= 4000
            ? completeReply
            : completeReply[^4000..];
    }

    /// <summary>
    /// Each payload is one JSON line, flushed immediately so the server sees it without waiting for
    /// buffer pressure.
    /// </summary>
    async Task SendAsync(object payload, CancellationToken ct)
    {
        if (_stdin is null)
            throw new InvalidOperationException("Codex app-server stdin is not available.");
        var json = JsonSerializer.Serialize(payload, Json);
        await _stdin.WriteLineAsync(json.AsMemory(), ct).ConfigureAwait(false);
        await _stdin.FlushAsync(ct).ConfigureAwait(false);
        _lastActivityUtc = DateTimeOffset.UtcNow;
    }

    /// <summary>
    /// Returns the first document whose id matches and leaves it to the caller to dispose.
    /// Notifications and other responses read on the way are disposed and discarded.
    /// </summary>
    async Task<JsonDocument> ReadResponseAsync(int id, CancellationToken ct)
    {
        while (true)
        {
            var doc = await ReadJsonLineAsync(ct).ConfigureAwait(false);
            try
            {
                await RejectInteractiveRequestAsync(doc.RootElement, ct).ConfigureAwait(false);
                if (IsResponseFor(doc.RootElement, id))
                    return doc;
            }
            catch
            {
                doc.Dispose();
                throw;
            }
            doc.Dispose();
        }
    }

    /// <summary>
    /// A message with both a method and a string or numeric id is a server request that expects an
    /// answer. It gets a JSON-RPC internal error (-32603) carrying the same id, and then the
    /// current wait fails with the same text. Notifications have no id and pass through.
    /// </summary>
    async Task RejectInteractiveRequestAsync(JsonElement root, CancellationToken ct)
    {
        if (!TryGetString(root, "method", out var method) ||
            !root.TryGetProperty("id", out var id) ||
            id.ValueKind is not (JsonValueKind.String or JsonValueKind.Number))
        {
            return;
        }

        var error = "Codex requires interactive input via " + method +
                    ". CyriNix's unattended bridge cannot answer it; resolve the receiver's policy or missing input, or use a visible session.";
        await SendAsync(new
        {
            id = id.Clone(),
            error = new { code = -32603, message = error }
        }, ct).ConfigureAwait(false);
        throw new InvalidOperationException(error);
    }

    /// <summary>
    /// Reads result.approvalPolicy and result.sandbox.type from the thread/start response. A
    /// missing or non-string value counts as "not reported" and fails the check just as a different
    /// value would.
    /// </summary>
    static void RequireUnattendedPermissions(JsonElement root)
    {
        var approvalPolicy = "not reported";
        var sandboxType = "not reported";

        if (root.TryGetProperty("result", out var result) && result.ValueKind == JsonValueKind.Object)
        {
            if (TryGetString(result, "approvalPolicy", out var policy))
                approvalPolicy = policy;
            if (result.TryGetProperty("sandbox", out var sandbox) && sandbox.ValueKind == JsonValueKind.Object &&
                TryGetString(sandbox, "type", out var type))
            {
                sandboxType = type;
            }
        }

        if (!string.Equals(approvalPolicy, ApprovalPolicy, StringComparison.Ordinal) ||
            !string.Equals(sandboxType, TurnSandboxType, StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                $"Codex did not apply CyriNix's unattended permissions (approvalPolicy={approvalPolicy}, sandbox={sandboxType}). " +
                "Check the receiver's Codex version and managed requirements; no task was started.");
        }
    }

    /// <summary>
    /// A missing params.turn.status is an error. Any status other than "completed" throws with the
    /// status, plus ": " and turn.error.message when that is present.
    /// </summary>
    static void RequireSuccessfulTurn(JsonElement root)
    {
        if (!root.TryGetProperty("params", out var parameters) ||
            !parameters.TryGetProperty("turn", out var turn) ||
            !TryGetString(turn, "status", out var status))
            throw new InvalidOperationException("Codex completed a turn without reporting its terminal status.");

        if (string.Equals(status, "completed", StringComparison.Ordinal))
            return;

        var error = turn.TryGetProperty("error", out var turnError)
                    && turnError.ValueKind == JsonValueKind.Object
                    && TryGetString(turnError, "message", out var message)
            ? ": " + message
            : string.Empty;
        throw new InvalidOperationException("Codex turn " + status + error);
    }

    /// <summary>
    /// Before each read it checks whether the process has exited. Blank lines are skipped. Lines
    /// that are not valid JSON are logged at debug level and skipped, so stray text on stdout does
    /// not end the session; end of stream throws.
    /// </summary>
    async Task<JsonDocument> ReadJsonLineAsync(CancellationToken ct)
    {
        if (_stdout is null)
            throw new InvalidOperationException("Codex app-server stdout is not available.");
        while (true)
        {
            if (_process is { HasExited: true })
                throw new InvalidOperationException($"Codex app-server exited with code {_process.ExitCode}.");
            var line = await _stdout.ReadLineAsync(ct).ConfigureAwait(false);
            if (line is null)
                throw new InvalidOperationException("Codex app-server closed stdout.");
            if (string.IsNullOrWhiteSpace(line))
                continue;
            _lastActivityUtc = DateTimeOffset.UtcNow;
            try
            {
                return JsonDocument.Parse(line);
            }
            catch (JsonException ex)
            {
                _logger.LogDebug(ex, "Ignoring non-JSON app-server output: {Line}", line);
            }
        }
    }

    /// <summary>
    /// Atomic increment, so the first id is 1 and ids stay unique even if two calls overlap.
    /// </summary>
    int NextId() => Interlocked.Increment(ref _nextId);

    /// <summary>
    /// Matches the id whether the server echoes it as a number or a string: id 3 matches both
    /// {"id":3} and {"id":"3"}.
    /// </summary>
    static bool IsResponseFor(JsonElement root, int id) =>
        root.TryGetProperty("id", out var responseId) &&
        responseId.ValueKind switch
        {
            JsonValueKind.String => string.Equals(responseId.GetString(), id.ToString(), StringComparison.Ordinal),
            JsonValueKind.Number => responseId.TryGetInt32(out var n) && n == id,
            _ => false
        };

    /// <summary>
    /// Any non-null error property throws; its message is used when present, otherwise the raw JSON
    /// of the error value.
    /// </summary>
    static void ThrowIfError(JsonElement root)
    {
        if (root.TryGetProperty("error", out var error) && error.ValueKind != JsonValueKind.Null)
        {
            var message = error.TryGetProperty("message", out var msg) ? msg.GetString() : error.ToString();
            throw new InvalidOperationException(message ?? "Codex app-server returned an error.");
        }
    }

    /// <summary>
    /// Looks only at result.thread.id; a missing path yields null, which EnsureInitializedAsync
    /// turns into an exception.
    /// </summary>
    static string? ExtractThreadId(JsonElement root)
    {
        if (root.TryGetProperty("result", out var result) &&
            result.TryGetProperty("thread", out var thread) &&
            thread.TryGetProperty("id", out var id))
        {
            return id.GetString();
        }
        return null;
    }

    /// <summary>
    /// Tries params.delta first, then params.text, then params.item.text, and returns the first
    /// string found.
    /// </summary>
    static string? ExtractNotificationText(JsonElement root)
    {
        if (!root.TryGetProperty("params", out var parameters))
            return null;
        if (TryGetString(parameters, "delta", out var delta))
            return delta;
        if (TryGetString(parameters, "text", out var text))
            return text;
        if (parameters.TryGetProperty("item", out var item) && TryGetString(item, "text", out var itemText))
            return itemText;
        return null;
    }

    static string? ExtractCompletedAgentText(JsonElement root)
    {
        if (!root.TryGetProperty("params", out var parameters) || !parameters.TryGetProperty("item", out var item))
            return null;
        // An item with a type other than agent_message or agentMessage (case-insensitive) is
        // ignored; an item with no type but with text is accepted.
        if (TryGetString(item, "type", out var type) &&
            !string.Equals(type, "agent_message", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(type, "agentMessage", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        if (!TryGetString(item, "text", out var text))
            return null;
        return text;
    }

    /// <summary>
    /// Only JSON strings count; a number, null or missing property returns false with an empty
    /// value.
    /// </summary>
    static bool TryGetString(JsonElement root, string name, out string value)
    {
        value = string.Empty;
        if (!root.TryGetProperty(name, out var prop) || prop.ValueKind != JsonValueKind.String)
            return false;
        value = prop.GetString() ?? string.Empty;
        return true;
    }

    /// <summary>
    /// Clears session state first, then kills the whole process tree if it is still running and
    /// disposes it. Errors from either step are swallowed so a reset never masks the exception that
    /// caused it.
    /// </summary>
    void ResetProcess()
    {
        _initialized = false;
        _threadId = null;
        try
        {
            if (_process is { HasExited: false })
                _process.Kill(entireProcessTree: true);
        }
        catch { }
        try { _process?.Dispose(); } catch { }
        _process = null;
        _stdin = null;
        _stdout = null;
    }

    /// <summary>
    /// A null message id marks the end of a message and also clears the reply tail.
    /// </summary>
    void SetPhase(string phase, string? messageId)
    {
        _currentPhase = phase;
        _currentMessageId = messageId;
        if (messageId is null)
            _currentReplyTail = null;
        _lastActivityUtc = DateTimeOffset.UtcNow;
    }

    /// <summary>
    /// Backslashes are escaped first, so the later \r and \n escapes stay distinguishable from
    /// literal backslashes and the tail stays on one diagnostic line.
    /// </summary>
    static string EscapeDiagnosticValue(string value) =>
        value.Replace(@"\", @"\\", StringComparison.Ordinal)
             .Replace("\r", @"\r", StringComparison.Ordinal)
             .Replace("\n", @"\n", StringComparison.Ordinal);

    /// <summary>
    /// Reports only the executable token, so arguments never appear in diagnostics.
    /// </summary>
    static string DescribeCommand(string commandLine)
    {
        var tokens = CommandLineAgentHandler.Tokenize(commandLine);
        return tokens.Count == 0 ? "(empty)" : tokens[0];
    }

    static string DescribeWorkingDirectory(string workingDirectory) =>
        string.IsNullOrWhiteSpace(workingDirectory)
            ? Environment.CurrentDirectory
            : workingDirectory;

    /// <summary>
    /// Kills the process before disposing the gate.
    /// </summary>
    public void Dispose()
    {
        ResetProcess();
        _gate.Dispose();
    }
}
