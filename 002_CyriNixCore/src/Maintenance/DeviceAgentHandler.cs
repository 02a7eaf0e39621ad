/*
 * The device lane: a work order that names a device action runs it through DeviceMaintenanceService
 * and answers with the action's summary. An action that changes the device runs only for a trusted
 * peer; an unknown action id is refused with the list of actions. An order that names no action is
 * shown, with the actions there are, to a model (a local one, or a model API through its profile's
 * own agent handler, which gets the instruction ahead of the order's prompt), which picks one (or
 * says none fits).
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Messaging;

namespace CyriNix.Core.Maintenance;

public sealed class DeviceAgentHandler : IInboundMessageHandler
{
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
                return $"[agent error] The work names no device action and no local model or model API is configured to choose one. Actions: {list}.";
            var instruction = "Pick the one device action that does what the request asks. Reply with its id only, or 'none' when no action fits.\n"
                + string.Join("\n", actions.Select(a => $"{a.Id}: {a.Description}"));
            var prompt = CommandLineAgentHandler.BuildAgentPrompt(message);
            string answer;
            try
            {
                answer = model.Api is not null
                    ? await model.Api.HandleAsync(new InboundAgentMessage
                    {
                        PeerDeviceId = message.PeerDeviceId, PeerDisplayName = message.PeerDisplayName, MessageId = message.MessageId,
                        ConversationId = message.ConversationId, Kind = AgentMessageKinds.Text, Text = instruction + "\n\n" + prompt,
                    }, ct).ConfigureAwait(false)
                    : (await model.Provider!.ChatAsync(model.Model, new JsonArray(
                        new JsonObject { ["role"] = "system", ["content"] = instruction },
                        new JsonObject { ["role"] = "user", ["content"] = prompt }), null, DeviceAgentModels.AnswerTimeout, ct).ConfigureAwait(false)).Content;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
            {
                answer = "[agent error] " + ex.Message;
            }
            if (answer.StartsWith("[agent", StringComparison.Ordinal))
                return $"[agent error] The model could not choose a device action ({answer}). Actions: {list}.";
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
