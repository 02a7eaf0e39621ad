/*
 * Opens a provider's visible session on this desktop from the profile's visible-launch template and
 * answers at once: the session itself reports progress and completion later (complete_work). The
 * template is either a link ("codex://new?prompt={promptUri}&path={workingDirectoryUri}"), opened with
 * the desktop's opener, or a command line whose {prompt} and {workingDirectory} are filled per argument
 * and started without a shell. With no desktop, or no template, or a failed launch, the reply says the
 * session needs attention and why.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Messaging;

public sealed class VisibleAgentSessionHandler : IInboundMessageHandler
{
    private readonly AgentProviderProfile _profile;
    private readonly ILogger<VisibleAgentSessionHandler> _logger;
    private readonly Func<VisibleSessionAvailability> _availability;

    public VisibleAgentSessionHandler(AgentProviderProfile profile, ILogger<VisibleAgentSessionHandler> logger, Func<VisibleSessionAvailability> availability)
    {
        _profile = profile;
        _logger = logger;
        _availability = availability;
    }

    public Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        var availability = _availability();
        if (!availability.Available)
            return Attention(availability.Status);
        var template = _profile.VisibleLaunchTemplate.Trim();
        if (template.Length == 0)
            return Attention($"{_profile.DisplayName} has no visible launch template on this computer.");

        var prompt = CommandLineAgentHandler.BuildAgentPrompt(message);
        var directory = AgentPathResolution.ResolveExistingDirectory(_profile.WorkingDirectory, out _) ?? Environment.CurrentDirectory;
        string Fill(string text, bool escape) => text
            .Replace("{promptUri}", Uri.EscapeDataString(prompt)).Replace("{workingDirectoryUri}", Uri.EscapeDataString(directory))
            .Replace("{prompt}", escape ? Uri.EscapeDataString(prompt) : prompt).Replace("{workingDirectory}", escape ? Uri.EscapeDataString(directory) : directory);
        try
        {
            ProcessStartInfo start;
            if (template.Contains("://", StringComparison.Ordinal) && !template.Contains(' '))
            {
                var link = Fill(template, escape: true);
                start = OperatingSystem.IsWindows() ? new ProcessStartInfo(link) { UseShellExecute = true }
                    : new ProcessStartInfo(OperatingSystem.IsMacOS() ? "open" : "xdg-open", [link]);
            }
            else
            {
                var tokens = CommandLineAgentHandler.Tokenize(template).Select(token => Fill(token, escape: false)).ToList();
                start = new ProcessStartInfo(tokens[0], tokens.Skip(1)) { WorkingDirectory = directory };
            }
            using var process = Process.Start(start);
            _logger.LogInformation("Opened a visible {Provider} session for message {Id}.", _profile.DisplayName, message.MessageId);
            return Task.FromResult($"{WorkOutcome.VisibleSessionLaunchedMarker} {_profile.DisplayName} opened on this desktop; the session reports its progress and completion itself.");
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or ArgumentException)
        {
            _logger.LogWarning(ex, "Could not open a visible {Provider} session.", _profile.DisplayName);
            return Attention($"{_profile.DisplayName} could not be opened: {ex.Message}");
        }
    }

    private static Task<string> Attention(string reason)
        => Task.FromResult($"{WorkOutcome.VisibleSessionNeedsAttentionMarker} {reason}");
}
