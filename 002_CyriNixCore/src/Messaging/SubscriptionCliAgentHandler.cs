/*
 * Runs one inbound agent message through an external CLI chosen by provider name ("ClaudeCode",
 * "GeminiCli" or "GrokCli"), and turns the configured command tokens plus the built prompt into
 * one process request. HandleAsync checks the working directory and command, BuildInvocation adds
 * per-provider flags and input, and RunOnceAsync runs the request through the process runner and
 * maps exit codes and parsed output to a reply string. If the first run could not launch, an
 * optional repair callback may name another executable for exactly one retry. A Grok temp prompt
 * file is shared by both attempts and deleted in HandleAsync's finally block. Failures come back
 * as bracketed reply text, while cancellation propagates.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SwarmCore.Abstractions.Diagnostics;
using SwarmCore.Abstractions.LlmRouting;
using SwarmCore.LlmRouting.Configuration;
using SwarmCore.LlmRouting.Providers;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Invokes the operator's own subscription-backed vendor CLI for inbound agent work.
/// The CLI still performs authentication, model selection, and inference.
/// </summary>
public sealed class SubscriptionCliAgentHandler : IInboundMessageHandler
{
    private readonly string _providerName;
    private readonly string _commandLine;
    private readonly string _model;
    private readonly string _workingDirectory;
    private readonly TimeSpan _timeout;
    private readonly ISubscriptionCliProcessRunner _runner;
    /// <summary>
    /// Maps the executable that failed to launch to a replacement path, or null; it is called only
    /// after a launch failure.
    /// </summary>
    private readonly Func<string, string?>? _repairExecutable;
    private readonly AgentMcpServer? _mcpServer;
    /// <summary>
    /// Passed to AntigravityCliProtocol.ResolveModelArgument when the Gemini stream-json branch
    /// adds --model.
    /// </summary>
    private readonly IReadOnlyList<string>? _discoveredModelSlugs;
    private readonly ILogger _logger;

    /// <summary>
    /// <paramref name="repairExecutable"/> is consulted once if the configured command cannot
    /// be started at all; it returns a corrected executable path or null when there is no
    /// repair to make. The invocation is then retried exactly once.
    /// </summary>
    public SubscriptionCliAgentHandler(
        string providerName,
        string commandLine,
        string model,
        string workingDirectory,
        TimeSpan timeout,
        ILoggerFactory loggerFactory,
        ISubscriptionCliProcessRunner? runner = null,
        Func<string, string?>? repairExecutable = null,
        AgentMcpServer? mcpServer = null,
        IReadOnlyList<string>? discoveredModelSlugs = null)
    {
        _mcpServer = mcpServer;
        _discoveredModelSlugs = discoveredModelSlugs;
        _providerName = providerName;
        _commandLine = commandLine;
        _model = model;
        // A blank value falls back to the current directory at construction time; HandleAsync
        // still checks that the directory exists on every message.
        _workingDirectory = string.IsNullOrWhiteSpace(workingDirectory) ? Environment.CurrentDirectory : workingDirectory.Trim();
        _timeout = timeout;
        _runner = runner ?? new DefaultSubscriptionCliProcessRunner(null, null);
        _repairExecutable = repairExecutable;
        _logger = loggerFactory.CreateLogger<SubscriptionCliAgentHandler>();
    }

    public async Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        // The directory can vanish after construction, so it is checked per message and reported
        // as a reply rather than thrown.
        if (!Directory.Exists(_workingDirectory))
            return $"[agent error] Working directory not found: {_workingDirectory}";

        // Token 0 is the executable and the remaining tokens are the configured arguments that
        // BuildInvocation extends.
        var tokens = CommandLineAgentHandler.Tokenize(_commandLine);
        if (tokens.Count == 0)
            return "[agent error] No agent command is configured.";

        var claude = _providerName.Equals("ClaudeCode", StringComparison.OrdinalIgnoreCase);
        var agyGemini = _providerName.Equals("GeminiCli", StringComparison.OrdinalIgnoreCase);
        var grok = _providerName.Equals("GrokCli", StringComparison.OrdinalIgnoreCase);
        // An unrecognised provider is rejected before any temp prompt file is written.
        if (!claude && !agyGemini && !grok)
            return $"[agent error] Unsupported agent CLI: {_providerName}";

        var configuredArgs = tokens.Skip(1).ToList();
        var prompt = CommandLineAgentHandler.BuildAgentPrompt(message);
        string? tempPromptPath = null;
        try
        {
            // Grok receives the prompt through a file unless --prompt-file is already configured,
            // in which case the prompt text is not otherwise passed to the process.
            if (grok && !Has(configuredArgs, "--prompt-file"))
                tempPromptPath = WriteTempPromptFile(prompt);

            // The invocation is rebuilt for the repaired executable below, because the Gemini
            // branch chooses its protocol from the executable name.
            var invocation = BuildInvocation(tokens[0], configuredArgs, prompt, tempPromptPath);
            if (invocation.ValidationError is not null)
                return invocation.ValidationError;
            var first = await RunOnceAsync(tokens[0], invocation, message, ct).ConfigureAwait(false);
            // Only launch failures are retried: a process that actually started has already done
            // its work, and running it again could repeat that work.
            if (!first.CouldNotLaunch || _repairExecutable is null)
                return first.Reply;

            string? repaired;
            try { repaired = _repairExecutable(tokens[0]); }
            catch (Exception exception)
            {
                // A repair that cannot even be computed is the same answer as no repair: the
                // launch failure stays the reply, recorded the usual way.
                _logger.LogDebug(exception, "Executable repair for '{Cmd}' threw.", tokens[0]);
                repaired = null;
            }

            // A repair that returns the same name, compared case-insensitively (e.g. "Gemini" for
            // "gemini"), counts as no repair and does not trigger an identical retry.
            if (string.IsNullOrWhiteSpace(repaired) || string.Equals(repaired, tokens[0], StringComparison.OrdinalIgnoreCase))
                return first.Reply;

            _logger.LogInformation(
                "Agent CLI {Provider} could not run from '{Old}'; repaired to '{New}' and retrying once.",
                _providerName, tokens[0], repaired);
            // Reuses the same temp prompt path, so the file has to outlive both attempts; that is
            // why deletion happens in finally.
            var repairedInvocation = BuildInvocation(repaired, configuredArgs, prompt, tempPromptPath);
            if (repairedInvocation.ValidationError is not null)
                return repairedInvocation.ValidationError;
            var retried = await RunOnceAsync(repaired, repairedInvocation, message, ct).ConfigureAwait(false);
            // The retry's reply is returned even if it also fails to launch; no second repair is
            // attempted.
            return retried.Reply;
        }
        finally
        {
            // Deletion errors are swallowed so that cleanup never replaces the reply.
            if (tempPromptPath is not null)
            {
                try { File.Delete(tempPromptPath); }
                catch { }
            }
        }
    }

    /// <summary>
    /// Each branch adds a flag only when Has finds no operator-supplied form of it, so configured
    /// arguments always take precedence. A non-null ValidationError stops HandleAsync before any
    /// process starts.
    /// </summary>
    private InvocationSpec BuildInvocation(
        string executable,
        IReadOnlyList<string> configuredArgs,
        string prompt,
        string? grokPromptPath)
    {
        var args = new List<string>(configuredArgs);
        var claude = _providerName.Equals("ClaudeCode", StringComparison.OrdinalIgnoreCase);
        var agyGemini = _providerName.Equals("GeminiCli", StringComparison.OrdinalIgnoreCase);
        var grok = _providerName.Equals("GrokCli", StringComparison.OrdinalIgnoreCase);

        if (claude)
        {
            if (!Has(args, "-p", "--print"))
                args.Add("--print");
            // Any of the three permission flags counts as an explicit operator choice, and that
            // choice is kept.
            if (!Has(args, "--permission-mode", "--dangerously-skip-permissions", "--permission-prompt-tool"))
                args.Add("--dangerously-skip-permissions");
            // Attach the CyriNix MCP channel before the binary launches. A config-file
            // write failure is logged and the invocation continues without the channel.
            if (_mcpServer is not null && !Has(args, "--mcp-config"))
            {
                try
                {
                    // The config file is rewritten on every Claude invocation, including the retry
                    // after a repair.
                    var configPath = _mcpServer.WriteClaudeMcpConfigFile();
                    args.Add("--mcp-config");
                    args.Add(configPath);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    _logger.LogWarning(ex, "Could not write the CyriNix MCP config for {Provider}.", _providerName);
                }
            }
            AppendSimpleModel(args, "claude-code");
            // Claude receives the prompt on standard input.
            return new InvocationSpec(args, prompt, false, false);
        }

        if (grok)
        {
            if (!Has(args, "--output-format"))
            {
                args.Add("--output-format");
                args.Add("json");
            }
            if (!Has(args, "--always-approve", "--permission-mode", "--deny", "--sandbox"))
                args.Add("--always-approve");
            if (!Has(args, "--prompt-file") && !string.IsNullOrWhiteSpace(grokPromptPath))
            {
                args.Add("--prompt-file");
                args.Add(grokPromptPath);
            }
            AppendSimpleModel(args, "grok-cli");
            // No standard input is sent; IsGrok makes RunOnceAsync try the JSON error and result
            // parsers on stdout.
            return new InvocationSpec(args, null, false, true);
        }

        // GeminiCli splits on the executable: only names that IsAntigravityExecutable accepts use
        // the stream-json protocol, and any other executable gets the plain flags further down.
        if (agyGemini && AntigravityCliProtocol.IsAntigravityExecutable(executable))
        {
            var promptBytes = Encoding.UTF8.GetByteCount(prompt);
            // The limit counts UTF-8 bytes, not characters: 90,001 copies of a two-byte character
            // come to 180,002 bytes and are rejected before launch.
            if (promptBytes > 180000)
            {
                return new InvocationSpec(
                    args,
                    null,
                    true,
                    false,
                    $"[agent error] Prompt is too long for Antigravity CLI ({promptBytes:N0} bytes exceeds safe limit of {180000:N0} bytes).");
            }

            // Removes the flags that belong only to the plain path, since this path sends the
            // prompt on stdin.
            args = StripStandaloneGeminiArguments(args);
            if (!Has(args, "--input-format"))
            {
                args.Add("--input-format");
                args.Add("stream-json");
            }
            if (!Has(args, "--output-format"))
            {
                args.Add("--output-format");
                args.Add("stream-json");
            }
            // Slash commands stay enabled only for a plan-mode run, given either as --mode=plan or
            // as --mode plan.
            if (!HasOptionValue(args, "--mode", "plan") && !Has(args, "--disable-slash-commands"))
                args.Add("--disable-slash-commands");
            // Any --mode value suppresses the added skip flag, so the operator's chosen mode is
            // kept unchanged.
            if (!Has(args, "--mode", "--dangerously-skip-permissions"))
                args.Add("--dangerously-skip-permissions");
            if (!Has(args, "--model", "-m"))
            {
                // If resolution yields a blank model, no --model is added and the CLI keeps its
                // own choice.
                var resolvedModel = AntigravityCliProtocol.ResolveModelArgument(_model, _discoveredModelSlugs);
                if (!string.IsNullOrWhiteSpace(resolvedModel))
                {
                    args.Add("--model");
                    args.Add(resolvedModel);
                }
            }

            // The prompt is wrapped in a user-input envelope and written to stdin.
            return new InvocationSpec(
                args,
                AntigravityCliProtocol.BuildUserInputEnvelope(prompt),
                true,
                false);
        }

        // A configured command ending in a bare --prompt or -p takes the prompt as that flag's
        // value: "gemini -p" becomes ["-p", prompt]; otherwise a new --prompt pair is appended.
        if (args.Count > 0 && (args[^1] == "--prompt" || args[^1] == "-p"))
            args.Add(prompt);
        else
        {
            args.Add("--prompt");
            args.Add(prompt);
        }
        if (!Has(args, "--approval-mode", "--yolo", "-y"))
            args.Add("--approval-mode=yolo");
        if (!Has(args, "--skip-trust"))
            args.Add("--skip-trust");
        AppendSimpleModel(args, "gemini-cli");
        return new InvocationSpec(args, null, false, false);
    }

    /// <summary>
    /// Removes a matching provider prefix before adding --model: "claude-code:opus" with the prefix
    /// "claude-code" gives "opus". A blank value or "default" adds nothing, and an existing --model
    /// or -m is kept. Because separator must be &gt; 0, a leading colon such as ":x" keeps the
    /// whole string.
    /// </summary>
    private void AppendSimpleModel(List<string> args, string expectedPrefix)
    {
        var model = _model.Trim();
        var separator = model.IndexOf(':');
        if (separator > 0 && model[..separator].Equals(expectedPrefix, StringComparison.OrdinalIgnoreCase))
            model = model[(separator + 1)..];
        if (!string.IsNullOrWhiteSpace(model)
            && !model.Equals("default", StringComparison.OrdinalIgnoreCase)
            && !Has(args, "--model", "-m"))
        {
            args.Add("--model");
            args.Add(model);
        }
    }

    /// <summary>
    /// Drops trust and approval flags and a trailing bare --prompt or -p; a --prompt in the middle
    /// of the list is kept together with its following value.
    /// </summary>
    internal static List<string> StripStandaloneGeminiArguments(IReadOnlyList<string> args)
    {
        var stripped = new List<string>(args.Count);
        for (var index = 0; index < args.Count; index++)
        {
            var arg = args[index];
            if (arg == "--skip-trust"
                || arg == "--yolo"
                || arg == "-y"
                || arg.StartsWith("--approval-mode=", StringComparison.Ordinal))
            {
                continue;
            }

            if (arg == "--approval-mode")
            {
                // A value is consumed only if the next token doesn't start with "-":
                // ["--approval-mode","yolo","--x"] keeps only "--x", while
                // ["--approval-mode","--x"] also keeps "--x".
                if (index + 1 < args.Count && !args[index + 1].StartsWith("-", StringComparison.Ordinal))
                    index++;
                continue;
            }

            if ((arg == "--prompt" || arg == "-p") && index == args.Count - 1)
            {
                continue;
            }

            stripped.Add(arg);
        }
        return stripped;
    }

    internal static string WriteTempPromptFile(string prompt)
    {
        // A random GUID in "N" format gives a unique name, and CreateNew below throws rather than
        // reuse an existing file.
        var path = Path.Combine(Path.GetTempPath(), $"cyrinix-grok-prompt-{Guid.NewGuid():N}.txt");
        // Outside Windows the file is created readable and writable by the owner only.
        if (!OperatingSystem.IsWindows())
        {
            try
            {
                using var stream = new FileStream(
                    path,
                    new FileStreamOptions
                    {
                        Mode = FileMode.CreateNew,
                        Access = FileAccess.Write,
                        Share = FileShare.None,
                        UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite,
                    });
                // Written without a byte-order mark, so the file starts with the prompt's first
                // character.
                using var writer = new StreamWriter(stream, new UTF8Encoding(false));
                writer.Write(prompt);
                return path;
            }
            catch (PlatformNotSupportedException)
            {
                // Non-POSIX platforms (or sandboxes) can lose Unix mode selection;
                // keep the one-shot path working instead of failing the message.
            }
        }

        // Used on Windows and as the fallback when Unix modes are unsupported; the file gets
        // default permissions.
        File.WriteAllText(path, prompt, new UTF8Encoding(false));
        return path;
    }

    /// <summary>
    /// Returns a RunAttempt for every outcome except cancellation. CouldNotLaunch is true for start
    /// exceptions and for exit codes that AgentPathResolution classes as launch failures.
    /// </summary>
    private async Task<RunAttempt> RunOnceAsync(
        string executable,
        InvocationSpec invocation,
        InboundAgentMessage message,
        CancellationToken ct)
    {
        try
        {
            var result = await _runner.RunAsync(
                new SubscriptionCliProcessRequest(
                    executable,
                    invocation.Arguments,
                    invocation.StandardInput,
                    _workingDirectory,
                    _timeout,
                    Provider: _providerName,
                    Operation: SubscriptionCliProcessOperation.Task),
                ct).ConfigureAwait(false);
            // Truncation is checked before the exit code, so a truncated failing run reports the
            // capture limit.
            if (result.OutputWasTruncated)
                return new RunAttempt("[agent error] Agent output exceeded the capture limit.", false);
            if (result.ExitCode != 0)
            {
                return new RunAttempt(
                    $"[agent error] {_providerName} exited with code {result.ExitCode}: {result.StandardError}\n{result.StandardOutput}",
                    AgentPathResolution.IsLaunchFailureExitCode(result.ExitCode));
            }
            if (invocation.IsAntigravity)
            {
                var parsed = AntigravityCliProtocol.ParseStreamJsonOutput(result.StandardOutput);
                if (!parsed.IsSuccess)
                {
                    // The error detail falls back in order: the parser's error, then trimmed
                    // stderr, then fixed text.
                    var detail = !string.IsNullOrWhiteSpace(parsed.Error)
                        ? parsed.Error!
                        : !string.IsNullOrWhiteSpace(result.StandardError)
                            ? result.StandardError.Trim()
                            : "Antigravity CLI exited without a result.";
                    return new RunAttempt($"[agent error] {_providerName}: {detail}", false);
                }
                return new RunAttempt(parsed.Text, false);
            }
            if (invocation.IsGrok)
            {
                // A JSON error is reported first; output that fails JSON parsing falls through to
                // the trimmed raw stdout.
                var jsonError = GrokCliLlmProvider.TryReadJsonError(result.StandardOutput);
                if (jsonError is not null)
                    return new RunAttempt($"[agent error] {_providerName}: {jsonError}", false);
                if (GrokCliLlmProvider.TryParseJsonOutput(result.StandardOutput, out var parsedResult, out _))
                    return new RunAttempt(parsedResult, false);
            }
            return new RunAttempt(result.StandardOutput.Trim(), false);
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or FileNotFoundException or DirectoryNotFoundException)
        {
            _logger.LogWarning(ex, "Agent CLI {Provider} could not be started for message {Id}.", _providerName, message.MessageId);
            return new RunAttempt($"[agent could not start: {ex.Message}] ({executable})", true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Agent CLI {Provider} failed for message {Id}.", _providerName, message.MessageId);
            return new RunAttempt($"[agent error] {ex.Message}", false);
        }
    }

    /// <summary>
    /// One invocation's outcome. <see cref="CouldNotLaunch"/> is the
    /// ENOENT-class failure — classified from the structured process failure or
    /// the exit code the child-side launch failure uses — which, unlike a
    /// completed-but-unsuccessful run, is worth one retry once an executable has
    /// been repaired: nothing that ran exists to duplicate.
    /// </summary>
    private sealed record RunAttempt(string Reply, bool CouldNotLaunch);

    /// <summary>
    /// A null StandardInput means nothing is written to stdin; a non-null ValidationError means the
    /// spec must not be run.
    /// </summary>
    private sealed record InvocationSpec(List<string> Arguments, string? StandardInput, bool IsAntigravity, bool IsGrok, string? ValidationError = null);

    /// <summary>
    /// Matches the exact flag or a "flag=value" form: "--model=x" matches "--model", but "--models"
    /// and "-mfoo" match nothing.
    /// </summary>
    private static bool Has(IEnumerable<string> args, params string[] flags)
        => args.Any(arg => flags.Any(flag => arg == flag || arg.StartsWith(flag + "=", StringComparison.Ordinal)));

    private static bool HasOptionValue(IReadOnlyList<string> args, string option, string value)
    {
        // Honor both `--mode=plan` and a following token so that wrapping a
        // read-only `plan` invocation does not silently widen the mode.
        for (var index = 0; index < args.Count; index++)
        {
            // The combined form ignores case, so "--MODE=PLAN" matches; in the split form only the
            // value ignores case, as in ["--mode","Plan"].
            if (args[index].Equals($"{option}={value}", StringComparison.OrdinalIgnoreCase))
                return true;
            if (args[index].Equals(option, StringComparison.Ordinal)
                && index + 1 < args.Count
                && args[index + 1].Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }
}
