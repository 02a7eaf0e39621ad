/*
 * Stands in for SwarmCore.LlmRouting.Services.ISubscriptionCliSetupService and SubscriptionCliSetupService
 * of the maker's SwarmCore library (not available). Each vendor CLI is asked through its own commands:
 * detection finds the executable (configured in SubscriptionCliProviderOptions, else discovered) and runs
 * its sign-in status command (`codex login status`, `claude auth status`, `agy auth status`,
 * `grok auth status`): exit code 0 is Ready, an authentication refusal is SignInRequired. Sign-in starts
 * the CLI's own login command (`codex login`, `<cli> auth login`), which opens the vendor's browser page,
 * and leaves it running; install runs `npm install -g <package>`.
 */
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SwarmCore.Abstractions.LlmRouting;
using SwarmCore.LlmRouting.Configuration;
using SwarmCore.LlmRouting.Providers;

namespace SwarmCore.LlmRouting.Services;

/// <summary>Detects, signs in and installs subscription CLIs.</summary>
public interface ISubscriptionCliSetupService
{
    Task<SubscriptionCliStatus> DetectAsync(string cliProvider, CancellationToken ct);

    /// <summary>Starts the CLI's sign-in; true when it began.</summary>
    Task<bool> StartLoginAsync(string cliProvider, CancellationToken ct);

    Task<SubscriptionCliInstallResult> InstallAsync(string cliProvider, IProgress<string>? progress, CancellationToken ct);
}

/// <inheritdoc cref="ISubscriptionCliSetupService"/>
public sealed class SubscriptionCliSetupService(
    ILogger<SubscriptionCliSetupService> logger,
    IOptions<SubscriptionCliProviderOptions> options) : ISubscriptionCliSetupService
{
    private sealed record CliCommands(string[] Status, string[] Login, string Package);

    private static readonly Dictionary<string, CliCommands> Commands = new(StringComparer.OrdinalIgnoreCase)
    {
        ["CodexCli"] = new(["login", "status"], ["login"], "@openai/codex"),
        ["ClaudeCode"] = new(["auth", "status"], ["auth", "login"], "@anthropic-ai/claude-code"),
        ["GeminiCli"] = new(["auth", "status"], ["auth", "login"], "@google/gemini-cli"),
        ["GrokCli"] = new(["auth", "status"], ["auth", "login"], "@vibe-kit/grok-cli"),
    };

    private static readonly TimeSpan StatusTimeout = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan InstallTimeout = TimeSpan.FromMinutes(10);
    private readonly DefaultSubscriptionCliProcessRunner _runner = new(logger, null);

    public async Task<SubscriptionCliStatus> DetectAsync(string cliProvider, CancellationToken ct)
    {
        var commands = CommandsFor(cliProvider);
        var exe = Executable(cliProvider);
        if (exe is null)
            return new(cliProvider, SubscriptionCliStage.NotInstalled, null, null, "No command-line tool found.");
        if (SubscriptionCliDiscovery.IsProtectedDesktopPackageCli(exe))
            return new(cliProvider, SubscriptionCliStage.AppWithoutCli, exe, null, "Only the desktop app's packaged tool was found.");

        SubscriptionCliProcessResult result;
        try
        {
            result = await _runner.RunAsync(
                new(exe, commands.Status, null, Path.GetTempPath(), StatusTimeout, cliProvider, SubscriptionCliProcessOperation.Status),
                ct).ConfigureAwait(false);
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode is 8 or 193)
        {
            // ENOEXEC / ERROR_BAD_EXE_FORMAT: built for another processor.
            return new(cliProvider, SubscriptionCliStage.WrongArchitecture, exe, null, ex.Message);
        }

        var said = (result.StandardOutput + "\n" + result.StandardError).Trim();
        var detail = said.Split('\n')[0].Trim();
        if (result.ExitCode == 0)
            return new(cliProvider, SubscriptionCliStage.Ready, exe, null, detail);
        if (LlmErrorPolicy.Classify(said) == LlmFailureCategory.Authentication)
            return new(cliProvider, SubscriptionCliStage.SignInRequired, exe, string.Join(' ', commands.Login.Prepend(exe)), detail);
        throw new InvalidOperationException($"{cliProvider} status check exited with code {result.ExitCode}: {detail}");
    }

    public Task<bool> StartLoginAsync(string cliProvider, CancellationToken ct)
    {
        var exe = Executable(cliProvider);
        if (exe is null)
            return Task.FromResult(false);
        // The login flow waits for the browser round-trip on its own; the caller watches the status.
        var process = Process.Start(DefaultSubscriptionCliProcessRunner.CreateStartInfo(exe, CommandsFor(cliProvider).Login, null, redirect: false));
        if (process is null)
            return Task.FromResult(false);
        process.EnableRaisingEvents = true;
        process.Exited += (_, _) => process.Dispose();
        logger.LogInformation("Started {Provider} sign-in ({Exe}).", cliProvider, exe);
        return Task.FromResult(true);
    }

    public async Task<SubscriptionCliInstallResult> InstallAsync(string cliProvider, IProgress<string>? progress, CancellationToken ct)
    {
        var package = CommandsFor(cliProvider).Package;
        var npm = SubscriptionCliDiscovery.FindExecutableCandidates("npm").FirstOrDefault();
        if (npm is null)
            return new(false, "npm was not found; install Node.js first.");
        progress?.Report($"Installing {package}…");
        var result = await _runner.RunAsync(
            new(npm, ["install", "-g", package], null, Path.GetTempPath(), InstallTimeout, cliProvider, SubscriptionCliProcessOperation.Install),
            ct).ConfigureAwait(false);
        var installed = result.ExitCode == 0 && SubscriptionCliDiscovery.FindExecutableForProvider(cliProvider) is not null;
        progress?.Report(installed ? $"{package} installed." : $"{package} was not installed.");
        return new(installed, installed ? string.Empty : (result.StandardError.Trim().Split('\n').LastOrDefault() ?? $"npm exited with code {result.ExitCode}."));
    }

    private static CliCommands CommandsFor(string cliProvider) =>
        Commands.TryGetValue(cliProvider, out var commands)
            ? commands
            : throw new ArgumentException($"Unknown subscription CLI '{cliProvider}'.", nameof(cliProvider));

    private string? Executable(string cliProvider)
    {
        var configured = cliProvider.ToLowerInvariant() switch
        {
            "claudecode" => options.Value.ClaudeCode.ExecutablePath,
            "codexcli" => options.Value.CodexCli.ExecutablePath,
            "geminicli" => options.Value.GeminiCli.ExecutablePath,
            "grokcli" => options.Value.GrokCli.ExecutablePath,
            _ => null,
        };
        return !string.IsNullOrWhiteSpace(configured) && File.Exists(configured)
            ? configured
            : SubscriptionCliDiscovery.FindExecutableForProvider(cliProvider);
    }
}
