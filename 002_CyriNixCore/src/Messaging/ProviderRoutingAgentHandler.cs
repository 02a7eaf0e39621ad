using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Maintenance;
using CyriNix.Core.Services;
using SwarmCore.LlmRouting.ProviderPacks;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Routes a work request to a C# runner, device maintenance, a catalogued job, or a selected agent
/// provider (HTTPS API, local agent CLI, or direct local model), falling back to the next provider
/// when an automatically chosen one cannot authenticate or be launched.
/// </summary>
public sealed class ProviderRoutingAgentHandler : IProgressAwareInboundMessageHandler, IInboundMessageHandlerDiagnostics, IDisposable
{
    private readonly AppSettings _settings;
    private readonly LocalAgentProviderManager _providerManager;
    private readonly TimeSpan _timeout;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger _logger;
    private readonly JobCatalog? _jobs;
    private readonly Func<string>? _handoffFolder;
    private readonly CSharpScriptLibrary? _csharpScripts;
    private readonly Func<string, bool>? _isPeerTrusted;
    private readonly IWorkArtifactReturner? _artifactReturner;
    private readonly Func<string, bool>? _isLocalExecution;
    private readonly DeviceMaintenanceService? _maintenance;
    private readonly AgentSubscriptionService? _subscriptions;
    private readonly AgentProviderHealth? _health;
    private readonly Func<AgentMcpServer?>? _mcpServer;
    private readonly ConcurrentDictionary<string, PersistentHandlerEntry> _persistentHandlers = new(StringComparer.Ordinal);

    public ProviderRoutingAgentHandler(
        AppSettings settings,
        LocalAgentProviderManager providerManager,
        TimeSpan timeout,
        ILoggerFactory loggerFactory,
        JobCatalog? jobs = null,
        Func<string>? handoffFolder = null,
        CSharpScriptLibrary? csharpScripts = null,
        Func<string, bool>? isPeerTrusted = null,
        IWorkArtifactReturner? artifactReturner = null,
        Func<string, bool>? isLocalExecution = null,
        DeviceMaintenanceService? maintenance = null,
        AgentSubscriptionService? subscriptions = null,
        AgentProviderHealth? health = null,
        Func<AgentMcpServer?>? mcpServer = null)
    {
        _health = health;
        _mcpServer = mcpServer;
        _maintenance = maintenance;
        _subscriptions = subscriptions;
        _settings = settings;
        _providerManager = providerManager;
        _timeout = timeout;
        _loggerFactory = loggerFactory;
        _logger = loggerFactory.CreateLogger<ProviderRoutingAgentHandler>();
        _jobs = jobs;
        _handoffFolder = handoffFolder;
        _csharpScripts = csharpScripts;
        _isPeerTrusted = isPeerTrusted;
        _artifactReturner = artifactReturner;
        _isLocalExecution = isLocalExecution;
    }

    /// <summary>
    /// Which execution surface a work request uses. An explicit <see cref="SwarmWorkRequestBody.ExecutionMode"/>
    /// wins; otherwise the body's payload implies the surface so callers that only set a script, job, or
    /// device action still execute. Bodies carrying nothing fall through to "default" (agent routing).
    /// </summary>
    internal static string EffectiveExecutionMode(SwarmWorkRequestBody? request)
    {
        var normalized = AgentExecutionModes.Normalize(request?.ExecutionMode);
        if (normalized != "default")
            return normalized;

        if (!string.IsNullOrWhiteSpace(request?.CSharpSource) || !string.IsNullOrWhiteSpace(request?.CSharpScript))
            return "csharp";
        if (!string.IsNullOrWhiteSpace(request?.RequestedJobId))
            return "job";
        if (!string.IsNullOrWhiteSpace(request?.DeviceAction))
            return "device";

        return "default";
    }

    public Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        return HandleAsync(message, NullWorkProgressSink.Instance, ct);
    }

    public async Task<string> HandleAsync(InboundAgentMessage message, IWorkProgressSink progress, CancellationToken ct)
    {
        var request = TryParseWorkRequest(message);
        var requestSurface = EffectiveExecutionMode(request);
        if (requestSurface == "csharp")
        {
            if (!_settings.AgentCSharpEnabled)
                return "[agent error] This computer does not run C# for paired devices (Settings → File sharing & MCP → Agent bridge → 'Compile and run C# sent by paired agents').";
            if (_csharpScripts is null)
                return "[agent error] C# execution is not available in this distribution channel.";

            var handoffFolder = _handoffFolder?.Invoke() ?? _settings.AgentHandoffFolder;

            _logger.LogInformation("Routing inbound work {WorkId} from {Peer} to the C# runner.",
                request?.WorkId ?? message.MessageId, message.PeerDisplayName);
            return await new CSharpAgentHandler(
                _csharpScripts,
                handoffFolder,
                runnerLocator: CSharpAgentHandler.LocateRunner,
                isPeerTrusted: _isPeerTrusted ?? (_ => false),
                _loggerFactory.CreateLogger<CSharpAgentHandler>()).HandleAsync(message, progress, ct).ConfigureAwait(false);
        }

        if (requestSurface == "device")
        {
            if (_maintenance is null)
                return "[agent error] Device actions are not available on this computer.";

            _logger.LogInformation("Routing inbound work {WorkId} from {Peer} to device maintenance.",
                request?.WorkId ?? message.MessageId, message.PeerDisplayName);
            return await new DeviceAgentHandler(
                _maintenance,
                isPeerTrusted: _isPeerTrusted ?? (_ => false),
                resolveModel: ResolveDeviceAgentModel,
                _loggerFactory.CreateLogger<DeviceAgentHandler>()).HandleAsync(message, ct).ConfigureAwait(false);
        }

        if (requestSurface == "job")
        {
            var requestedId = request?.RequestedJobId ?? request?.RequestedProviderId;
            var job = _jobs?.Find(requestedId);
            if (job is null)
            {
                return string.IsNullOrWhiteSpace(requestedId)
                    ? "[agent error] Job execution mode requires a job id; call list_agent_capabilities for this device's job catalog."
                    : $"[agent error] Job '{requestedId.Trim()}' is not advertised on this computer. Edit jobs.json under Settings → File sharing & MCP → Agent bridge → Edit jobs there, or allowlist a checkout under Peer updates to get its repo-script job.";
            }

            var handoffFolder = _handoffFolder?.Invoke() ?? _settings.AgentHandoffFolder;

            _logger.LogInformation("Routing inbound work {WorkId} from {Peer} to job {Job}.",
                request?.WorkId ?? message.MessageId, message.PeerDisplayName, job.Id);
            return await new JobAgentHandler(
                job,
                handoffFolder,
                _loggerFactory.CreateLogger<JobAgentHandler>(),
                _artifactReturner,
                _isLocalExecution).HandleAsync(message, progress, ct).ConfigureAwait(false);
        }

        var requestedProviderId = request?.RequestedProviderId;
        var automatic = AgentProviderIds.IsAutomatic(requestedProviderId);
        var profile = automatic
            ? _settings.ResolveAgentProviderProfile(null)
            : _settings.AgentProviderProfiles
                .FirstOrDefault(candidate => candidate.Matches(request!.RequestedProviderId!));

        if (profile is null)
            return automatic
                ? "[agent error] No agent provider is configured on this computer."
                : $"[agent error] Agent provider '{request!.RequestedProviderId!.Trim()}' is not advertised on this computer.";

        // A work request may pin its own execution surface.
        var requestedMode = automatic
            ? AgentExecutionModes.Normalize(request?.ExecutionMode)
            : ResolveExecutionMode(request, profile);
        var tried = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var signInNotes = new List<string>();

        while (true)
        {
            AgentProviderProfile resolved;

            try
            {
                resolved = await _providerManager.ResolveForExecutionAsync(
                    automatic ? null : profile.Id,
                    request?.RequestedModel,
                    requestedMode,
                    ct,
                    tried).ConfigureAwait(false);
                profile = resolved;
            }
            catch (InvalidOperationException exception)
            {
                return WithSignInNotes("[agent error] " + exception.Message, signInNotes);
            }

            if (!tried.Add(profile.Id))
                return WithSignInNotes("[agent error] No other agent provider is available on this computer.", signInNotes);

            var executionMode = ResolveExecutionMode(request, profile);
            if (automatic && requestedMode == "default" &&
                !SupportsExecutionMode(profile, executionMode))
            {
                // Unpinned Automatic work is a task, not a request for a live window: fall back to the
                // headless reply. A window is still opened when one was asked for explicitly.
                _logger.LogInformation("Provider {Provider} does not support {Mode} here; running unpinned work headless.",
                    profile.DisplayName, executionMode);
                executionMode = "headless";
            }

            _logger.LogInformation("Routing inbound work {WorkId} from {Peer} through provider {Provider} ({Kind}, {Mode}).",
                request?.WorkId ?? message.MessageId, message.PeerDisplayName, profile.DisplayName, profile.Kind, executionMode);

            var handler = CreateHandler(profile, executionMode, message);
            string reply = handler is IProgressAwareInboundMessageHandler progressHandler
                ? await progressHandler.HandleAsync(message, progress, ct).ConfigureAwait(false)
                : await handler.HandleAsync(message, ct).ConfigureAwait(false);

            var authFailureReply = ReportAuthFailure(profile, reply);
            if (authFailureReply is null)
            {
                // Nothing authenticated to report, so record what the launch actually did.
                var launchFailed = AgentPathResolution.LooksLikeLaunchFailureReply(reply);
                if (launchFailed)
                {
                    _health?.ReportLaunchFailure(profile.Id, profile.DisplayName, FirstLine(reply));
                }
                else if (reply != null && !reply.StartsWith("[agent", StringComparison.Ordinal))
                {
                    _health?.ReportSucceeded(profile.Id);
                }
            }

            var launchProblem = authFailureReply is null && AgentPathResolution.LooksLikeLaunchFailureReply(reply);
            if (authFailureReply is null && !launchProblem)
                return WithSignInNotes(reply, signInNotes);

            // A specific provider was pinned: what it actually returned is the only answer anyone can act on.
            if (!automatic)
                return authFailureReply is not null ? reply + "\n" + authFailureReply : reply;

            _logger.LogWarning(
                "Provider {Provider} could not {Reason} for work {WorkId}; trying the next available provider.",
                profile.DisplayName,
                authFailureReply is null ? "be launched" : "authenticate",
                request?.WorkId ?? message.MessageId);
            signInNotes.Add(authFailureReply ??
                $"{profile.DisplayName} could not be started on this computer: {FirstLine(reply)}");
        }
    }

    private static string FirstLine(string? text)
    {
        var line = (text ?? string.Empty).Trim().Split('\n')[0].Trim();
        return line.Length > 200 ? line[..200] + "…" : line;
    }

    private static string? WithSignInNotes(string? reply, IReadOnlyList<string> notes)
    {
        if (notes.Count == 0 || reply is null)
            return reply;

        return reply + "\n\nNote: " + string.Join(" ", notes);
    }

    /// <summary>
    /// When a provider reply is a sign-in rejection, marks the provider's subscription as needing
    /// sign-in and returns the guidance line to append to the reply (null when the reply is not an
    /// authentication failure). Safe when no tracker is attached.
    /// </summary>
    private string? ReportAuthFailure(AgentProviderProfile profile, string? reply)
    {
        if (reply == null || !reply.StartsWith("[agent", StringComparison.Ordinal))
            return null;

        var subscription = AgentSubscriptionService.ForProfile(profile);
        if (subscription is null || !AgentSubscriptionService.IsAuthFailure(reply))
            return null;

        _subscriptions?.ReportAuthFailure(subscription, reply);
        return AgentSubscriptionService.SignInGuidance(subscription);
    }

    public IReadOnlyList<string> GetDiagnosticLines()
    {
        var visibleSession = _providerManager.GetVisibleSessionAvailability();
        var lines = new List<string>
        {
            $"provider-router defaultProvider={_settings.DefaultAgentProviderId} defaultMode={_settings.DefaultAgentExecutionMode} timeoutSeconds={_timeout.TotalSeconds:F0} persistentHandlers={_persistentHandlers.Count}",
            $"visible-session available={visibleSession.Available} hostMode={visibleSession.HostMode} processId={visibleSession.ProcessId} windowsSessionId={visibleSession.WindowsSessionId?.ToString() ?? "n/a"} userInteractive={visibleSession.UserInteractive} status={visibleSession.Status}",
        };

        foreach (var handler in _persistentHandlers.Values.Select(entry => entry.Handler))
        {
            if (handler is IInboundMessageHandlerDiagnostics diagnostics)
            {
                foreach (var line in diagnostics.GetDiagnosticLines())
                    lines.Add($"persistent {line}");
            }
            else
            {
                lines.Add($"persistent handler={handler.GetType().Name}");
            }
        }

        return lines;
    }

    private string ResolveExecutionMode(SwarmWorkRequestBody? request, AgentProviderProfile profile)
    {
        var explicitMode = AgentExecutionModes.Normalize(request?.ExecutionMode);
        if (explicitMode != "default")
            return explicitMode;

        var profileMode = AgentExecutionModes.Normalize(profile.DefaultExecutionMode);
        if (profileMode != "default")
            return profileMode;

        return _settings.DefaultAgentExecutionMode;
    }

    private bool SupportsExecutionMode(AgentProviderProfile profile, string mode)
    {
        if (string.Equals(mode, "visible", StringComparison.Ordinal))
        {
            return !string.IsNullOrWhiteSpace(profile.VisibleLaunchTemplate) &&
                _providerManager.GetVisibleSessionAvailability().Available;
        }

        if (string.Equals(mode, "persistent", StringComparison.Ordinal))
        {
            return !string.IsNullOrWhiteSpace(profile.PersistentSessionCommand) ||
                (profile.Matches("codex") && !string.IsNullOrWhiteSpace(profile.Command));
        }

        return true;
    }

    private IInboundMessageHandler CreateHandler(AgentProviderProfile profile, string executionMode, InboundAgentMessage message)
    {
        if (string.Equals(executionMode, "visible", StringComparison.Ordinal))
        {
            return new VisibleAgentSessionHandler(
                profile,
                _loggerFactory.CreateLogger<VisibleAgentSessionHandler>(),
                _providerManager.GetVisibleSessionAvailability);
        }

        if (string.Equals(executionMode, "persistent", StringComparison.Ordinal))
            return CreatePersistentHandler(profile);

        var credentialEnvironmentVariable = profile.CredentialEnvironmentVariable;
        var credential = profile.RawCredential;
        var subscriptionCli = ResolveSubscriptionCliProvider(profile);

        return profile.Kind switch
        {
            "command-line" when string.Equals(subscriptionCli, "CodexCli", StringComparison.OrdinalIgnoreCase) =>
                new CommandLineAgentHandler(
                    WithCodexModel(profile.Command, profile.Model),
                    ResolveWorkingDirectory(profile),
                    _timeout,
                    _loggerFactory.CreateLogger<CommandLineAgentHandler>(),
                    repairExecutable: failed => _providerManager.RepairExecutable(profile.Id, failed),
                    leadingArguments: CodexMcpArguments(profile.Command)),
            "command-line" when subscriptionCli is not null =>
                new SubscriptionCliAgentHandler(subscriptionCli, profile.Command, profile.Model,
                    ResolveWorkingDirectory(profile), _timeout, _loggerFactory,
                    repairExecutable: failed => _providerManager.RepairExecutable(profile.Id, failed),
                    mcpServer: _mcpServer?.Invoke()),
            "command-line" =>
                new CommandLineAgentHandler(
                    profile.Command, ResolveWorkingDirectory(profile), _timeout,
                    _loggerFactory.CreateLogger<CommandLineAgentHandler>(),
                    repairExecutable: failed => _providerManager.RepairExecutable(profile.Id, failed)),
            "ollama" => CreateToolWorker(profile, message),
            "openai-responses" or "openai-chat-compatible" or "anthropic" => CreateApiHandler(profile, _timeout, _loggerFactory)!,
            "gemini" => new GeminiAgentHandler(
                profile.Endpoint, profile.Model, credential, credentialEnvironmentVariable, _timeout,
                _loggerFactory.CreateLogger<GeminiAgentHandler>()),
            _ => new CommandLineAgentHandler(
                profile.Command, ResolveWorkingDirectory(profile), _timeout,
                _loggerFactory.CreateLogger<CommandLineAgentHandler>(),
                repairExecutable: failed => _providerManager.RepairExecutable(profile.Id, failed))
        };
    }

    /// <summary>The handler for a model-API profile (OpenAI responses, OpenAI-compatible chat, Anthropic), or null for any other kind.</summary>
    internal static IInboundMessageHandler? CreateApiHandler(AgentProviderProfile profile, TimeSpan timeout, ILoggerFactory loggerFactory) => profile.Kind switch
    {
        "openai-responses" => new OpenAiAgentHandler(
            profile.Endpoint, profile.Model, profile.RawCredential, profile.CredentialEnvironmentVariable, timeout,
            loggerFactory.CreateLogger<OpenAiAgentHandler>()),
        "openai-chat-compatible" => new OpenAiChatCompatibleAgentHandler(
            profile.Endpoint, profile.Model, profile.RawCredential, profile.CredentialEnvironmentVariable, timeout,
            loggerFactory.CreateLogger<OpenAiChatCompatibleAgentHandler>()),
        "anthropic" => new AnthropicAgentHandler(
            profile.Endpoint, profile.Model, profile.RawCredential, profile.CredentialEnvironmentVariable, timeout,
            loggerFactory.CreateLogger<AnthropicAgentHandler>()),
        _ => null,
    };

    private string ResolveWorkingDirectory(AgentProviderProfile profile)
    {
        if (!string.IsNullOrWhiteSpace(profile.WorkingDirectory))
            return profile.WorkingDirectory;

        var handoffFolder = _handoffFolder?.Invoke() ?? _settings.AgentHandoffFolder;
        Directory.CreateDirectory(handoffFolder);
        return handoffFolder;
    }

    private IInboundMessageHandler CreateToolWorker(AgentProviderProfile profile, InboundAgentMessage message)
    {
        var model = DeviceAgentModels.FromProfile(profile, _loggerFactory);
        return model is null
            ? new StaticAgentHandler("[agent error] No local model is available.")
            : new ToolWorkerAgentHandler(model.Provider, model.Model, _timeout, _settings.AgentCSharpEnabled && _csharpScripts is not null,
                _jobs?.Describe(includeLocalOnly: true)
                    .Where(j => j.Available && _jobs.Find(j.JobId)?.IsAllowedFor(
                        message.PeerDeviceId, _isLocalExecution?.Invoke(message.PeerDeviceId) == true) == true)
                    .Select(j => j.JobId)
                    .ToArray() ?? [],
                HandleAsync);
    }

    private IInboundMessageHandler CreatePersistentHandler(AgentProviderProfile profile)
    {
        // Prefer an explicit persistent-session command from the template; only fall back to a
        // Codex-specific default when the profile is known to be Codex.
        var sessionCommand = profile.PersistentSessionCommand;
        if (string.IsNullOrWhiteSpace(sessionCommand) && profile.Matches("codex"))
            sessionCommand = BuildCodexAppServerCommand(profile.Command);

        if (string.IsNullOrWhiteSpace(sessionCommand))
        {
            return new StaticAgentHandler(
                "[agent error] Persistent execution mode requires a persistent session command on the selected provider profile.");
        }

        // A model swap or relaunch changes the signature and replaces the handler, so the warm
        // process can never answer from a stale selection.
        var signature = $"{sessionCommand}\n{profile.WorkingDirectory}\n{profile.Model}";
        lock (_persistentHandlers)
        {
            if (_persistentHandlers.TryGetValue(profile.Id, out var cached))
            {
                if (string.Equals(cached.Signature, signature, StringComparison.Ordinal))
                    return cached.Handler;

                _persistentHandlers.TryRemove(profile.Id, out _);
                try { (cached.Handler as IDisposable)?.Dispose(); }
                catch (Exception retireError)
                {
                    _logger.LogDebug(retireError,
                        "Disposing the replaced persistent handler for {Profile} threw.", profile.Id);
                }
            }

            var created = new CodexAppServerAgentHandler(
                sessionCommand,
                ResolveWorkingDirectory(profile),
                _timeout,
                _loggerFactory.CreateLogger<CodexAppServerAgentHandler>(),
                repairExecutable: failed => _providerManager.RepairExecutable(profile.Id, failed),
                profile.Model,
                leadingArguments: CodexMcpArguments(sessionCommand));
            _persistentHandlers[profile.Id] = new PersistentHandlerEntry(signature, created);
            return created;
        }
    }

    /// <summary>Per-thread agent-MCP registration for Codex. A `.cmd` or `.bat` shim keeps the
    /// no-MCP behavior, so no overrides are returned for it.</summary>
    private IReadOnlyList<string>? CodexMcpArguments(string commandLine)
    {
        var server = _mcpServer?.Invoke();
        if (server is null)
            return null;

        var executable = Path.GetExtension(CommandLineAgentHandler.Tokenize(commandLine).FirstOrDefault() ?? "");
        if (executable.Equals(".cmd", StringComparison.OrdinalIgnoreCase) ||
            executable.Equals(".bat", StringComparison.OrdinalIgnoreCase))
            return null;

        return server.CodexConfigOverrides();
    }

    /// <summary>
    /// Pins `-m/--model` on a resolved Codex invocation so work runs the user-selected model rather
    /// than the installed Codex config default. A command line that already names a model wins;
    /// when no concrete model resolves, the command is left untouched.
    /// </summary>
    internal static string WithCodexModel(string commandLine, string? profileModel)
    {
        if (CommandLineAgentHandler.Tokenize(commandLine).Any(token => token is "-m" or "--model" ||
            token.StartsWith("--model=", StringComparison.Ordinal)))
        {
            return commandLine;
        }

        var model = ResolveCodexModel(profileModel);
        return string.IsNullOrWhiteSpace(model) ? commandLine : commandLine.TrimEnd() + " --model " + model;
    }

    /// <summary>
    /// Normalizes a provider-pack model value to the bare model name, returning null when no concrete
    /// model is selected. An empty value or `codex-cli:default` uses the provider pack's default model;
    /// the `codex-cli:` prefix is stripped and a bare `default` is cleared.
    /// </summary>
    internal static string? ResolveCodexModel(string? profileModel)
    {
        var value = string.IsNullOrWhiteSpace(profileModel) || profileModel.Trim().Equals(
            "codex-cli:default", StringComparison.OrdinalIgnoreCase)
                ? ProviderPackCatalog.GetRequired("CodexCli").SubscriptionCli?.DefaultModel
                : profileModel.Trim();

        if (string.IsNullOrWhiteSpace(value))
            return null;

        if (value.StartsWith("codex-cli:", StringComparison.OrdinalIgnoreCase))
            value = value["codex-cli:".Length..];

        return !string.IsNullOrWhiteSpace(value) &&
            !value.Equals("default", StringComparison.OrdinalIgnoreCase)
                ? value
                : null;
    }

    private static string BuildCodexAppServerCommand(string commandLine)
    {
        var tokens = CommandLineAgentHandler.Tokenize(commandLine);
        var executable = tokens.Count > 0 ? tokens[0] : "codex";
        return QuoteIfNeeded(executable) + " app-server";
    }

    private static string QuoteIfNeeded(string value)
    {
        if (!value.Contains(' ') && !value.Contains('\t'))
            return value;
        return "\"" + value.Trim('"') + "\"";
    }

    /// <summary>
    /// Maps a catalog provider to the coding-agent CLI adapter that runs it under its subscription.
    /// </summary>
    private static string? ResolveSubscriptionCliProvider(AgentProviderProfile profile)
    {
        if (profile.Matches("codex")) return "CodexCli";
        if (profile.Matches("claude")) return "ClaudeCode";
        if (profile.Matches("gemini")) return "GeminiCli";

        // A manually added provider keeps the id it was configured under, so its CLI mode
        // is recoverable from its model value rather than its id.
        return SwarmCore.Abstractions.LlmRouting.SubscriptionCliCatalog.ProviderForModel(profile.Model);
    }

    private DeviceAgentModel? ResolveDeviceAgentModel(string? requestedProviderId)
    {
        // Priority-ordered: the default profile leads, then the rest in configured order.
        var configured = _settings.AgentProviderProfiles;
        if (!string.IsNullOrWhiteSpace(requestedProviderId))
        {
            return DeviceAgentModels.FromProfile(
                configured.FirstOrDefault(p => p.Matches(requestedProviderId!)), _loggerFactory);
        }

        var preferred = _settings.ResolveAgentProviderProfile(null);
        var model = DeviceAgentModels.FromProfile(preferred, _loggerFactory);
        if (model is not null)
            return model;

        return configured
            .Where(p => !ReferenceEquals(p, preferred))
            .Select(p => DeviceAgentModels.FromProfile(p, _loggerFactory))
            .FirstOrDefault(m => m is not null);
    }

    private static SwarmWorkRequestBody? TryParseWorkRequest(InboundAgentMessage message)
    {
        if (!string.Equals(message.Kind, "swarm.work.v1", StringComparison.Ordinal))
            return null;

        try
        {
            return JsonSerializer.Deserialize<SwarmWorkRequestBody>(message.Text);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public void Dispose()
    {
        foreach (var disposable in _persistentHandlers.Values.Select(entry => entry.Handler).OfType<IDisposable>())
        {
            try
            {
                disposable.Dispose();
            }
            catch
            {
                // Best-effort shutdown.
            }
        }

        _persistentHandlers.Clear();
    }

    private sealed record PersistentHandlerEntry(string Signature, IInboundMessageHandler Handler);

    private sealed class StaticAgentHandler : IInboundMessageHandler
    {
        private readonly string _reply;

        public StaticAgentHandler(string reply)
        {
            _reply = reply;
        }

        public Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
        {
            return Task.FromResult(_reply);
        }
    }
}
