using System.ComponentModel;
using Microsoft.Extensions.Logging;
using SwarmCore.LlmRouting.Providers;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Answers a mesh message by running a subscription AI CLI that has been launched on this host
/// (<c>claude</c> from Claude Code, <c>gemini</c> from Gemini CLI) and relaying its reply.
///
/// <para>This is the delegation engine for a headless mesh node. Machine A sends the node work over the mesh;
/// this handler runs the local CLI from a verified working directory with a bounded timeout; and the node sends
/// the CLI's output back. The reply returns through the existing send-result queue, so nothing on the node needs
/// to know how the (single-writer) canonical queue works.</para>
///
/// <para>Inbound text is passed to an allow-listed executable as an argument vector, never through a shell.</para>
/// </summary>
public sealed class SubscriptionCliAgentHandler : IInboundMessageHandler
{
    private readonly string _providerName;
    private readonly string _commandLine;
    private readonly string _model;
    private readonly string _workingDirectory;
    private readonly TimeSpan _timeout;
    private readonly ISubscriptionCliProcessRunner _runner;
    private readonly ILogger _logger;
    private readonly Func<string, string>? _repairExecutable;
    private readonly AgentMcpServer? _mcpServer;

    public SubscriptionCliAgentHandler(string providerName, string commandLine, string model, string workingDirectory, TimeSpan timeout, ILoggerFactory loggerFactory,
        ISubscriptionCliProcessRunner? runner = null, Func<string, string>? repairExecutable = null, AgentMcpServer? mcpServer = null)
    {
        _mcpServer = mcpServer;
        _providerName = providerName;
        _commandLine = commandLine;
        _model = model;
        _workingDirectory = string.IsNullOrWhiteSpace(workingDirectory) ? Environment.CurrentDirectory : workingDirectory.Trim();
        _timeout = timeout;
        _runner = runner ?? new DefaultSubscriptionCliProcessRunner();
        _repairExecutable = repairExecutable;
        _logger = loggerFactory.CreateLogger<SubscriptionCliAgentHandler>();
    }

    public async Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        if (!Directory.Exists(_workingDirectory))
        {
            return "[agent error] Working directory not found: " + _workingDirectory;
        }

        var tokens = CommandLineAgentHandler.Tokenize(_commandLine);
        if (tokens.Count == 0)
        {
            return "[agent error] No agent command is configured.";
        }

        // tokens[0] is the executable (resolved to an absolute path upstream); the rest are the CLI's own flags.
        var args = tokens.Skip(1).ToList();
        var prompt = CommandLineAgentHandler.BuildAgentPrompt(message);
        string? stdin = prompt;
        var isClaude = _providerName.Equals("ClaudeCode", StringComparison.OrdinalIgnoreCase);
        var isGemini = _providerName.Equals("GeminiCli", StringComparison.OrdinalIgnoreCase);
        if (!isClaude && !isGemini)
        {
            return "[agent error] Unsupported agent CLI: " + _providerName;
        }

        // The receiving node may hand us a wrapper that was resolved on its machine (npm's extensionless
        // 'gemini'/'claude' shell scripts, or a package that ships no bin at all). Launching it directly then
        // fails at the OS even though the provider is logged in and healthy. When the first attempt cannot
        // start the process at all, ask the node to substitute a real executable and run the SAME CLI once
        // more. An ordinary non-zero exit is deliberately not retried: by then the CLI did its work or emitted
        // output, and running it again could duplicate a side effect or an opened session.
        if (isClaude)
        {
            if (!Has(args, "-p", "--print")) args.Add("--print");
            // The managed CLI runs non-interactively; without an explicit grant it stalls on the first
            // permission prompt and returns nothing. The caller already authorized this agent, so honour its
            // local configuration instead of refusing or escalating on every request.
            if (!Has(args, "--permission-mode", "--dangerously-skip-permissions", "--permission-prompt-tool")) args.Add("--dangerously-skip-permissions");
            // Give the CLI Swarm's MCP tools so it can act ON the node (open the app, screenshot, use the
            // browser) instead of hallucinating that it cannot. Only when an explicit --mcp-config was not
            // supplied in the template, so a custom configuration is never overridden.
            if (_mcpServer != null && !Has(args, "--mcp-config"))
            {
                try { var cfg = _mcpServer.WriteClaudeMcpConfigFile(); args.Add("--mcp-config"); args.Add(cfg); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    _logger.LogWarning(ex, "Could not write the CyriNix MCP config for {Provider}.", _providerName);
                }
            }
        }
        else
        {
            // Gemini's documented headless form is `--prompt TEXT`; inbound text then travels as an
            // argument VECTOR (no shell), and stdin is left closed so the CLI never waits for input.
            if (args.Count > 0 && args[^1] is "--prompt" or "-p") args.Add(prompt);
            else { args.Add("--prompt"); args.Add(prompt); }
            if (!Has(args, "--approval-mode", "--yolo", "-y")) args.Add("--approval-mode=yolo");
            // A headless run has no terminal to answer the workspace-trust prompt, so an untrusted
            // working directory would block the turn. Trust the configured launch directory explicitly.
            if (!Has(args, "--skip-trust")) args.Add("--skip-trust");
            stdin = null;
        }

        // The profile's MODEL (an id the CLI reported in its inventory, not our registry) goes through the
        // tool's documented `--model` flag. "default" (or an empty value) keeps the CLI's own default, and a
        // caller-supplied `--model` in the configured command line always wins.
        var model = _model.Trim();
        // A launchable id may travel as <tool>:<native>; the tool prefix is stripped.
        var modelPrefixSeparator = model.IndexOf(':');
        if (modelPrefixSeparator > 0 && model[..modelPrefixSeparator] is "claude-code" or "gemini-cli")
            model = model[(modelPrefixSeparator + 1)..];
        if (!string.IsNullOrWhiteSpace(model) && !model.Equals("default", StringComparison.OrdinalIgnoreCase) && !Has(args, "--model", "-m"))
        {
            args.Add("--model");
            args.Add(model);
        }

        var firstAttempt = await RunOnceAsync(tokens[0], args, stdin, message, ct).ConfigureAwait(false);
        if (!firstAttempt.CouldNotLaunch || _repairExecutable is null) return firstAttempt.Reply;

        string? repaired;
        try
        {
            repaired = _repairExecutable(tokens[0]);
        }
        catch (Exception repairFailure)
        {
            _logger.LogDebug(repairFailure, "Executable repair for '{Cmd}' threw.", tokens[0]);
            repaired = null;
        }
        if (string.IsNullOrWhiteSpace(repaired) || string.Equals(repaired, tokens[0], StringComparison.OrdinalIgnoreCase))
            return firstAttempt.Reply;

        _logger.LogInformation("Agent CLI {Provider} could not run from '{Old}'; repaired to '{New}' and retrying once.", _providerName, tokens[0], repaired);
        return (await RunOnceAsync(repaired, args, stdin, message, ct).ConfigureAwait(false)).Reply;
    }

    private async Task<RunAttempt> RunOnceAsync(
        string executable,
        List<string> args,
        string? stdin,
        InboundAgentMessage message,
        CancellationToken ct)
    {
        try
        {
            var process = await _runner.RunAsync(new SubscriptionCliProcessRequest(
                executable,
                args,
                stdin,
                _workingDirectory,
                _timeout,
                ProviderName: _providerName), ct).ConfigureAwait(false);

            if (process.OutputWasTruncated)
            {
                // Agent command output is a local memory boundary, not an external capability ceiling.
                return new RunAttempt("[agent error] Agent output exceeded the capture limit.", false);
            }

            if (process.ExitCode != 0)
            {
                return new RunAttempt(
                    $"[agent error] {_providerName} exited with code {process.ExitCode}: {process.StandardError}\n{process.StandardOutput}",
                    AgentPathResolution.IsLaunchFailureExitCode(process.ExitCode));
            }

            return new RunAttempt(process.StandardOutput.Trim(), false);
        }
        catch (Exception ex) when (ex is Win32Exception or FileNotFoundException or DirectoryNotFoundException)
        {
            _logger.LogWarning(ex, "Agent CLI {Provider} could not be started for message {Id}.", _providerName, message.MessageId);
            return new RunAttempt($"[agent could not start: {ex.Message}] ({executable})", true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Agent CLI {Provider} failed for message {Id}.", _providerName, message.MessageId);
            return new RunAttempt("[agent error] " + ex.Message, false);
        }
    }

    // True when any of the given flags is already present in the (possibly user-edited) command line, so a
    // caller-supplied value always wins over an injected one. Matches both `--model X` (separate tokens) and
    // `--model=X` (one token, which Tokenize preserves verbatim).
    private static bool Has(IEnumerable<string> args, params string[] flags)
        => args.Any(arg => flags.Any(flag => arg == flag || arg.StartsWith(flag + "=", StringComparison.Ordinal)));

    /// <summary>One execution of the CLI: its reply text and whether that reply came from a failed launch.</summary>
    private sealed record RunAttempt(string Reply, bool CouldNotLaunch);
}
