namespace CyriNix.Core.Messaging;

public static class AgentMessageKinds
{
    public const string Text = "text";
    public const string SwarmWorkRequest = "swarm.work.v1";
    public const string SwarmWorkAck = "swarm.work.ack.v1";
    public const string SwarmWorkStatus = "swarm.work.status.v1";
    public const string SwarmWorkCancel = "swarm.work.cancel.v1";
}

public static class AgentProviderKinds
{
    public const string CommandLine = "command-line";
    public const string Ollama = "ollama";
    public const string OpenAiResponses = "openai-responses";
    public const string OpenAiChatCompatible = "openai-chat-compatible";
    public const string Anthropic = "anthropic";
    public const string Gemini = "gemini";
}

public static class AgentLaneProtocol
{
    public const int Version = 3;
    public const int StatusReportsMinimum = 2;
    public const int RemoteCancelMinimum = 3;
}

public interface IInboundMessageHandler
{
    Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct);
}

public interface IProgressAwareInboundMessageHandler : IInboundMessageHandler
{
    Task<string> HandleAsync(
        InboundAgentMessage message,
        IWorkProgressSink progress,
        CancellationToken ct);
}

public interface IWorkProgressSink
{
    void Report(
        string status,
        string note,
        int? progressPercent = null,
        IReadOnlyList<string>? artifacts = null);
}

public interface IInboundMessageHandlerDiagnostics
{
    IReadOnlyList<string> GetDiagnosticLines();
}

public interface IWorkArtifactReturner
{
    Task<WorkArtifactReturnResult> ReturnAsync(
        string peerDeviceId,
        string localPath,
        string handoffName,
        CancellationToken cancellationToken);
}

public static class WorkAuditDirections
{
    public const string Outbound = "Outbound";
    public const string Inbound = "Inbound";
    public const string Local = "Local";
}

public enum WorkOutcomeKind
{
    Completed,
    Failed,
    Launched,
    Blocked,
}
