/*
 * The bodies of the loopback control channel. Request DTOs are filled by the MCP tools and read by
 * LocalControlServer; response DTOs are written by the server. Both sides use the web JSON
 * defaults, so names are camelCase on the wire and reads ignore case.
 */
using System.Text.Json.Serialization;

namespace CyriNix.Core.Control;

public sealed record ErrorDto(string Error);

public sealed class WakePeerRequestDto
{
    public string PeerDeviceId { get; init; } = string.Empty;
    public int WaitSeconds { get; init; }
}

public sealed class ConfigureFileSyncRequestDto
{
    public string SourcePath { get; init; } = string.Empty;
    /// <summary>Peer name or id mapped to the destination folder on that peer.</summary>
    public Dictionary<string, string> DestinationFolders { get; init; } = new();
}

public sealed class SetFileSyncPausedRequestDto
{
    public string RootId { get; init; } = string.Empty;
    public bool Paused { get; init; }
}

public sealed class RemoveFileSyncRequestDto
{
    public string RootId { get; init; } = string.Empty;
}

public sealed class AgentCapabilitiesRequestDto
{
    public string PeerDeviceId { get; init; } = string.Empty;
}

public sealed class RemoteListRequestDto
{
    public string PeerDeviceId { get; init; } = string.Empty;
    /// <summary>An empty path lists the peer's shared roots.</summary>
    public string Path { get; init; } = string.Empty;
}

public sealed class PullRequestDto
{
    public string PeerDeviceId { get; init; } = string.Empty;
    public string RemotePath { get; init; } = string.Empty;
    /// <summary>An empty destination means the default downloads folder.</summary>
    public string LocalDest { get; init; } = string.Empty;
}

public sealed class SendRequestDto
{
    public string PeerDeviceId { get; init; } = string.Empty;
    public string LocalPath { get; init; } = string.Empty;
}

public sealed class SendHandoffRequestDto
{
    public string PeerDeviceId { get; init; } = string.Empty;
    public string LocalPath { get; init; } = string.Empty;
    public string? HandoffName { get; init; }
}

public sealed class PrepareRemoteHandoffRequestDto
{
    public string PeerDeviceId { get; init; } = string.Empty;
    public IReadOnlyList<string> RemotePaths { get; init; } = [];
    public string? HandoffName { get; init; }
}

public sealed class SendMessageRequestDto
{
    public string PeerDeviceId { get; init; } = string.Empty;
    public string Text { get; init; } = string.Empty;
    public string? ConversationId { get; init; }
}

public sealed class PeerSettingsUpdateRequestDto
{
    public string PeerDeviceId { get; init; } = string.Empty;
    public Dictionary<string, string> Settings { get; init; } = new();
}

public sealed class RepositoryUpdateRequestDto
{
    public string PeerDeviceId { get; init; } = string.Empty;
    public string TargetId { get; init; } = string.Empty;
    public string Branch { get; init; } = string.Empty;
    public string? ExpectedCommit { get; init; }
}

public sealed class RemoteControlRequestDto
{
    public string PeerDeviceId { get; init; } = string.Empty;
    public string? Script { get; init; }
    public string? RunId { get; init; }
    /// <summary>The output sequence number already seen; a poll returns only what came after it.</summary>
    public long After { get; init; }
    public int WaitMs { get; init; }
    public bool Cancel { get; init; }
}

public sealed class AssignWorkRequestDto
{
    public string? PeerDeviceId { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Goal { get; init; } = string.Empty;
    public string? Context { get; init; }
    public IReadOnlyList<string> SuccessCriteria { get; init; } = [];
    public IReadOnlyList<string> ExpectedArtifacts { get; init; } = [];
    public string? HandoffName { get; init; }
    public string? Provider { get; init; }
    public string? Model { get; init; }
    public string? ExecutionMode { get; init; }
    public string? Job { get; init; }
    public IReadOnlyList<string>? JobArguments { get; init; }
    [JsonPropertyName("csharpSource")] public string? CSharpSource { get; init; }
    [JsonPropertyName("csharpScript")] public string? CSharpScript { get; init; }
    [JsonPropertyName("csharpSaveAs")] public string? CSharpSaveAs { get; init; }
    public string? DeviceAction { get; init; }
    public int TimeoutSeconds { get; init; }
    public int IdleTimeoutSeconds { get; init; }
    public bool ResumeAfterRestart { get; init; }
    public bool ReturnArtifactsToRequester { get; init; }
    public string? ConversationId { get; init; }
    public bool ContinueWithLocalAgent { get; init; }
    public string? GroupId { get; init; }
}

public sealed class FanoutWorkRequestDto
{
    public string? GroupId { get; init; }
    public IReadOnlyList<AssignWorkRequestDto> Items { get; init; } = [];
}

public sealed class WorkProgressRequestDto
{
    public string? Status { get; init; }
    public string? Note { get; init; }
    public int? ProgressPercent { get; init; }
    public IReadOnlyList<string>? Artifacts { get; init; }
}

public sealed class CompleteWorkRequestDto
{
    public bool Success { get; init; }
    public string? Summary { get; init; }
    public IReadOnlyList<string>? Artifacts { get; init; }
}

public sealed class HealthDto
{
    public string DeviceId { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string Platform { get; init; } = string.Empty;
}

public sealed class PeerDto
{
    public string DeviceId { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string Platform { get; init; } = string.Empty;
    public bool Online { get; init; }
    public bool TrustedForFileServe { get; init; }
    public string? LastHost { get; init; }
    public int DataPort { get; init; }
}

public sealed class TransferHandleDto
{
    public string TransferId { get; init; } = string.Empty;
    public IReadOnlyList<string> TransferIds { get; init; } = [];
}

public sealed class MessageHandleDto
{
    public string MessageId { get; init; } = string.Empty;
    public string ConversationId { get; init; } = string.Empty;
}

public sealed class WorkHandleDto
{
    public string WorkId { get; init; } = string.Empty;
    public string MessageId { get; init; } = string.Empty;
    public string ConversationId { get; init; } = string.Empty;
}

public sealed class FanoutWorkItemResultDto
{
    public string? Peer { get; init; }
    public string Title { get; init; } = string.Empty;
    public string? WorkId { get; init; }
    public string? MessageId { get; init; }
    public string? ConversationId { get; init; }
    public string? Error { get; init; }
}

public sealed class FanoutWorkResultDto
{
    public string GroupId { get; init; } = string.Empty;
    public IReadOnlyList<FanoutWorkItemResultDto> Items { get; init; } = [];
    public int Assigned { get; init; }
    public int FailedToAssign { get; init; }
}

public sealed class WorkGroupDto
{
    public string GroupId { get; init; } = string.Empty;
    public IReadOnlyList<WorkAuditDto> Items { get; init; } = [];
    public bool AllTerminal { get; init; }
    public bool AnyFailed { get; init; }
    public bool AnyBlockedOrStale { get; init; }
    public long UpdatedUtcMs { get; init; }
    public IReadOnlyList<string> Artifacts { get; init; } = [];
}

public sealed class WorkAuditDto
{
    public string WorkId { get; init; } = string.Empty;
    public string Direction { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public string PeerDeviceId { get; init; } = string.Empty;
    public string PeerDisplayName { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string Goal { get; init; } = string.Empty;
    public string? Context { get; init; }
    public IReadOnlyList<string> SuccessCriteria { get; init; } = [];
    public IReadOnlyList<string> ExpectedArtifacts { get; init; } = [];
    public string? HandoffName { get; init; }
    public string? ExecutionMode { get; init; }
    public string MessageId { get; init; } = string.Empty;
    public string ConversationId { get; init; } = string.Empty;
    public string? CorrelationId { get; init; }
    public long CreatedUtcMs { get; init; }
    public long UpdatedUtcMs { get; init; }
    public long? StartedUtcMs { get; init; }
    public long? CompletedUtcMs { get; init; }
    public double AgeSeconds { get; init; }
    public double UpdatedAgeSeconds { get; init; }
    public double? RunSeconds { get; init; }
    public IReadOnlyList<string> DiagnosticNotes { get; init; } = [];
    public string RequestJson { get; init; } = string.Empty;
    public string? LastReplyText { get; init; }
    public string? LastError { get; init; }
    public bool IsTerminal { get; init; }
    public bool IsActive { get; init; }
    public int? ProgressPercent { get; init; }
    public string? LastNote { get; init; }
    public IReadOnlyList<string> Artifacts { get; init; } = [];
    public long? LeaseExpiresUtcMs { get; init; }
    public double? LeaseRemainingSeconds { get; init; }
    public bool ContinueWithLocalAgent { get; init; }
    public bool ResumeAfterRestart { get; init; }
    public bool ReturnArtifactsToRequester { get; init; }
}

public sealed class TransferDto
{
    public string TransferId { get; init; } = string.Empty;
    public string Direction { get; init; } = string.Empty;
    public string PeerDeviceId { get; init; } = string.Empty;
    public string PeerDisplayName { get; init; } = string.Empty;
    public string FileName { get; init; } = string.Empty;
    public long TotalBytes { get; init; }
    public long TransferredBytes { get; init; }
    public int PercentComplete { get; init; }
    public string State { get; init; } = string.Empty;
    public string? Error { get; init; }
    public long StartedUtcMs { get; init; }
    public long UpdatedUtcMs { get; init; }
    public double AgeSeconds { get; init; }
    public double UpdatedAgeSeconds { get; init; }
    public bool IsTerminal { get; init; }
    public IReadOnlyList<string> DiagnosticNotes { get; init; } = [];
    public string? DestinationPath { get; init; }
    public string? SourcePath { get; init; }
    public string? RemoteDestinationFileName { get; init; }
}

public sealed class DirListingDto
{
    public bool Ok { get; init; }
    public string? Reason { get; init; }
    public string Path { get; init; } = string.Empty;
    public string? SwarmPath { get; init; }
    public string? Platform { get; init; }
    public IReadOnlyList<DirEntryDto> Entries { get; init; } = [];
}

public sealed class DirEntryDto
{
    public string Name { get; init; } = string.Empty;
    public bool IsDirectory { get; init; }
    public long SizeBytes { get; init; }
    public long ModifiedUtcMs { get; init; }
    public string? SwarmPath { get; init; }
}

public sealed class InboundMessageDto
{
    public string PeerDeviceId { get; init; } = string.Empty;
    public string PeerDisplayName { get; init; } = string.Empty;
    public string MessageId { get; init; } = string.Empty;
    public string ConversationId { get; init; } = string.Empty;
    public string? CorrelationId { get; init; }
    public bool IsReply { get; init; }
    public string Kind { get; init; } = string.Empty;
    public string Text { get; init; } = string.Empty;
    public long ReceivedUtcMs { get; init; }
}

public class ActivityDto
{
    public long GeneratedUtcMs { get; init; }
    public int InboxCount { get; init; }
    public bool AgentBridgeActive { get; init; }
    public int ControlPort { get; init; }
    public IReadOnlyList<PeerDto> Peers { get; init; } = [];
    public IReadOnlyList<TransferDto> Transfers { get; init; } = [];
    public IReadOnlyList<WorkAuditDto> ActiveWork { get; init; } = [];
    public IReadOnlyList<string> DiagnosticNotes { get; init; } = [];
}

public sealed class DiagnosticsDto : ActivityDto
{
    public string DeviceId { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string Platform { get; init; } = string.Empty;
    public string DataDirectory { get; init; } = string.Empty;
    public IReadOnlyList<string> HandlerDiagnostics { get; init; } = [];
    public AgentBridgeDiagnosticsDto? AgentBridge { get; init; }
}

public sealed class AgentBridgeDiagnosticsDto
{
    public bool Enabled { get; init; }
    public string DefaultProviderId { get; init; } = string.Empty;
    public string DefaultExecutionMode { get; init; } = string.Empty;
    public IReadOnlyList<AgentProviderDiagnosticsDto> Profiles { get; init; } = [];
}

public sealed class AgentProviderDiagnosticsDto
{
    public string Id { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string Kind { get; init; } = string.Empty;
    public string? Endpoint { get; init; }
    public string? Model { get; init; }
    public string? DefaultExecutionMode { get; init; }
    public string? Command { get; init; }
    public string? CommandExecutable { get; init; }
    public string? CommandResolvedPath { get; init; }
    public string? WorkingDirectory { get; init; }
    public bool? WorkingDirectoryExists { get; init; }
    public bool VisibleLaunchTemplateConfigured { get; init; }
    public string? PersistentSessionCommand { get; init; }
    public string? PersistentSessionExecutable { get; init; }
    public string? PersistentSessionResolvedPath { get; init; }
    /// <summary>"none", "inline-redacted" or "environment"; the credential itself is never included.</summary>
    public string CredentialKind { get; init; } = "none";
    public string? CredentialEnvironmentVariable { get; init; }
    public bool? CredentialEnvironmentVariablePresent { get; init; }
    public long UpdatedUtcMs { get; init; }
}
