/*
 * The local-model worker (provider kind "ollama"). The model gets the work order's prompt and, as tools,
 * the jobs this peer may run here and, when allowed, the C# lane. Each tool call it makes is run as its
 * own work order through the router (job or csharp lane, so every check of that lane applies) and its
 * result goes back to the model; a job that is not on the allowed list is refused to the model instead.
 * The model's first answer without tool calls is the reply.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CyriNix.Core.Messaging;

public sealed class ToolWorkerAgentHandler : IProgressAwareInboundMessageHandler
{
    private const int MaxRounds = 8;

    private readonly LocalModelChat _model;
    private readonly string _modelName;
    private readonly TimeSpan _timeout;
    private readonly bool _csharpAllowed;
    private readonly string[] _allowedJobIds;
    private readonly Func<InboundAgentMessage, IWorkProgressSink, CancellationToken, Task<string>> _run;

    public ToolWorkerAgentHandler(LocalModelChat model, string modelName, TimeSpan timeout, bool csharpAllowed, string[] allowedJobIds,
        Func<InboundAgentMessage, IWorkProgressSink, CancellationToken, Task<string>> run)
    {
        _model = model;
        _modelName = modelName;
        _timeout = timeout;
        _csharpAllowed = csharpAllowed;
        _allowedJobIds = allowedJobIds;
        _run = run;
    }

    public Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct)
        => HandleAsync(message, NullWorkProgressSink.Instance, ct);

    public async Task<string> HandleAsync(InboundAgentMessage message, IWorkProgressSink progress, CancellationToken ct)
    {
        var request = SwarmWorkRequestBody.TryParse(message);
        var messages = new JsonArray(
            Message("system", "You are the local CyriNix worker agent for this computer. Use the tools to run what the request needs, then reply with results, blockers and artifact paths."
                + (_allowedJobIds.Length > 0 ? " Jobs you may run: " + string.Join(", ", _allowedJobIds) + "." : " No jobs are allowed for this request.")),
            Message("user", CommandLineAgentHandler.BuildAgentPrompt(message)));
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
        linked.CancelAfter(_timeout);
        try
        {
            for (var round = 1; round <= MaxRounds; round++)
            {
                var turn = await _model.ChatAsync(_modelName, messages, Tools(), _timeout, linked.Token).ConfigureAwait(false);
                if (turn.ToolCalls.Count == 0)
                    return string.IsNullOrWhiteSpace(turn.Content) ? "[agent error] The local model returned an empty response." : turn.Content;

                messages.Add(new JsonObject
                {
                    ["role"] = "assistant", ["content"] = turn.Content,
                    ["tool_calls"] = new JsonArray(turn.ToolCalls.Select(c => (JsonNode)new JsonObject
                        { ["function"] = new JsonObject { ["name"] = c.Name, ["arguments"] = c.Arguments.DeepClone() } }).ToArray()),
                });
                var call = 0;
                foreach (var (name, arguments) in turn.ToolCalls)
                {
                    var result = await RunToolAsync(message, request, $"{round}.{++call}", name, arguments, progress, linked.Token).ConfigureAwait(false);
                    messages.Add(new JsonObject { ["role"] = "tool", ["tool_name"] = name, ["content"] = result });
                }
            }
            return $"[agent error] The local model did not finish within {MaxRounds} rounds of tool calls.";
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            return $"[agent timed out after {_timeout.TotalSeconds:F0}s]";
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException)
        {
            return "[agent error] Local model call failed: " + ex.Message;
        }
    }

    private async Task<string> RunToolAsync(InboundAgentMessage message, SwarmWorkRequestBody? parent, string step, string name,
        JsonObject arguments, IWorkProgressSink progress, CancellationToken ct)
    {
        var jobArguments = (arguments["arguments"] as JsonArray ?? []).Select(a => a?.ToString() ?? string.Empty).ToArray();
        var workId = $"{parent?.WorkId ?? message.MessageId}-tool-{step}";
        SwarmWorkRequestBody order;
        if (name == "run_job")
        {
            var jobId = arguments["job_id"]?.ToString() ?? string.Empty;
            if (!_allowedJobIds.Contains(jobId, StringComparer.Ordinal))
                return $"Refused: job '{jobId}' is not allowed for this request. Allowed jobs: {(_allowedJobIds.Length == 0 ? "none" : string.Join(", ", _allowedJobIds))}.";
            order = new SwarmWorkRequestBody { WorkId = workId, Title = "Job " + jobId, Goal = $"Run job {jobId}", ExecutionMode = AgentExecutionModes.Job, RequestedJobId = jobId, JobArguments = jobArguments };
        }
        else if (name == "run_csharp" && _csharpAllowed)
        {
            order = new SwarmWorkRequestBody { WorkId = workId, Title = "C# program", Goal = "Run a C# program", ExecutionMode = AgentExecutionModes.CSharp, CSharpSource = arguments["source"]?.ToString(), JobArguments = jobArguments };
        }
        else
        {
            return $"Refused: there is no tool '{name}' here.";
        }

        progress.Report(SwarmWorkStatusKinds.Progress, $"{order.Title}: running");
        return await _run(new InboundAgentMessage
        {
            PeerDeviceId = message.PeerDeviceId, PeerDisplayName = message.PeerDisplayName, MessageId = Guid.NewGuid().ToString("N"),
            ConversationId = message.ConversationId, Kind = "swarm.work.v1", Text = JsonSerializer.Serialize(order), LaneVersion = message.LaneVersion,
        }, progress, ct).ConfigureAwait(false);
    }

    private JsonArray Tools()
    {
        var tools = new JsonArray();
        if (_allowedJobIds.Length > 0)
            tools.Add(Tool("run_job", "Run one of this computer's allowlisted jobs and return its output.", new JsonObject
            {
                ["job_id"] = new JsonObject { ["type"] = "string", ["enum"] = new JsonArray(_allowedJobIds.Select(id => (JsonNode)id).ToArray()) },
                ["arguments"] = new JsonObject { ["type"] = "array", ["items"] = new JsonObject { ["type"] = "string" } },
            }, "job_id"));
        if (_csharpAllowed)
            tools.Add(Tool("run_csharp", "Compile and run a C# program (top-level statements) and return what it prints.", new JsonObject
            {
                ["source"] = new JsonObject { ["type"] = "string" },
                ["arguments"] = new JsonObject { ["type"] = "array", ["items"] = new JsonObject { ["type"] = "string" } },
            }, "source"));
        return tools;
    }

    private static JsonObject Tool(string name, string description, JsonObject properties, string required) => new()
    {
        ["type"] = "function",
        ["function"] = new JsonObject
        {
            ["name"] = name, ["description"] = description,
            ["parameters"] = new JsonObject { ["type"] = "object", ["properties"] = properties, ["required"] = new JsonArray(required) },
        },
    };

    private static JsonObject Message(string role, string content) => new() { ["role"] = role, ["content"] = content };
}
