/*
 * The device lane: a work order that names a device action runs it through DeviceMaintenanceService
 * and answers with the action's summary. An action that changes the device runs only for a trusted
 * peer; an unknown action id is refused with the list of actions. An order that names no action is
 * shown, with the actions there are, to the local model, which picks one (or says none fits).
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Messaging;

namespace CyriNix.Core.Maintenance;

public sealed class DeviceAgentHandler : IInboundMessageHandler
{
    private static readonly TimeSpan ModelTimeout = TimeSpan.FromMinutes(2);

    private readonly DeviceMaintenanceService _maintenance;
    private readonly Func<string, bool> _isPeerTrusted;
    private readonly Func<string?, DeviceAgentModel?> _resolveModel;
    private readonly ILogger<DeviceAgentHandler> _logger;

    public DeviceAgentHandler(DeviceMaintenanceService maintenance, Func<string, bool> isPeerTrusted,
        Func<string?, DeviceAgentModel?> resolveModel, ILogger<DeviceAgentHandler> logger)
    {
        _maintenance = maintenance;
        _isPeerTrusted = isPeerTrusted;
        _resolveModel = resolveModel;
        _logger = logger;
    }

    public async Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
    {
        var request = SwarmWorkRequestBody.TryParse(message);
        var actions = _maintenance.DescribeActions();
        var list = string.Join(", ", actions.Select(a => a.Id));
        var actionId = request?.DeviceAction?.Trim();
        if (string.IsNullOrEmpty(actionId))
        {
            var model = _resolveModel(request?.RequestedProviderId);
            if (model is null)
                return $"[agent error] The work names no device action and no local model is available to choose one. Actions: {list}.";
            string answer;
            try
            {
                var turn = await model.Provider.ChatAsync(model.Model, new JsonArray(
                    new JsonObject { ["role"] = "system", ["content"] = "Pick the one device action that does what the request asks. Reply with its id only, or 'none' when no action fits.\n"
                        + string.Join("\n", actions.Select(a => $"{a.Id}: {a.Description}")) },
                    new JsonObject { ["role"] = "user", ["content"] = CommandLineAgentHandler.BuildAgentPrompt(message) }), null, ModelTimeout, ct).ConfigureAwait(false);
                answer = turn.Content;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
            {
                return $"[agent error] The local model could not choose a device action: {ex.Message}. Actions: {list}.";
            }
            actionId = actions.Select(a => a.Id).FirstOrDefault(id => answer.Contains(id, StringComparison.OrdinalIgnoreCase));
            if (actionId is null)
                return $"[agent error] No device action fits this request ({answer}). Actions: {list}.";
        }

        var action = actions.FirstOrDefault(a => string.Equals(a.Id, actionId, StringComparison.OrdinalIgnoreCase));
        if (action is { ChangesDevice: true } && !_isPeerTrusted(message.PeerDeviceId))
            return $"[agent error] {message.PeerDisplayName} is not trusted to run '{action.Id}', which changes this computer. Trust the device here ('Always allow') first.";

        _logger.LogInformation("Device action {Action} for {Peer}.", actionId, message.PeerDisplayName);
        var result = await _maintenance.RunActionAsync(actionId, ct).ConfigureAwait(false);
        return result.Succeeded ? result.Summary : "[agent error] " + result.Summary;
    }
}
