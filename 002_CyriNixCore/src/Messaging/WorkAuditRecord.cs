/*
 * Holds the status names used for work audit entries and an init-only record describing one unit
 * of work. The record stores the peer, the request text, timestamps in milliseconds, lease and
 * progress values, and the artifact lists. Its IsTerminal property is computed from Status through
 * the helpers on the status class.
 */
namespace CyriNix.Core.Messaging;

public static class WorkAuditStatuses
{
    public const string Assigned = "Assigned";
    public const string Received = "Received";
    public const string Queued = "Queued";
    public const string Running = "Running";
    public const string Launched = "Launched";
    public const string Blocked = "Blocked";
    public const string Stale = "Stale";
    public const string Completed = "Completed";
    public const string Canceled = "Canceled";
    public const string Failed = "Failed";

    /// <summary>
    /// Only Completed, Canceled and Failed count as terminal. The comparison is exact and
    /// case-sensitive.
    /// </summary>
    public static bool IsTerminal(string status) => status is Completed or Canceled or Failed;
    /// <summary>
    /// Each of the other seven listed statuses is active, so every listed status is exactly one of
    /// active or terminal. An empty or unrecognized string is neither.
    /// </summary>
    public static bool IsActive(string status) => status is Assigned or Received or Launched or Queued or Running or Blocked or Stale;
}

public sealed class WorkAuditRecord
{
    /// <summary>
    /// Required text fields default to an empty string rather than null, so readers can use them
    /// without null checks.
    /// </summary>
    public string WorkId { get; init; } = string.Empty;
    public string Direction { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public string PeerDeviceId { get; init; } = string.Empty;
    public string PeerDisplayName { get; init; } = string.Empty;
    public string? Context { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Goal { get; init; } = string.Empty;
    public IReadOnlyList<string> SuccessCriteria { get; init; } = [];
    public IReadOnlyList<string> ExpectedArtifacts { get; init; } = [];
    public string MessageId { get; init; } = string.Empty;
    public string ConversationId { get; init; } = string.Empty;
    public string? HandoffName { get; init; }
    public string RequestJson { get; init; } = string.Empty;
    public string? ExecutionMode { get; init; }
    public string? CorrelationId { get; init; }
    public long CreatedUtcMs { get; init; }
    public long UpdatedUtcMs { get; init; }
    public long? StartedUtcMs { get; init; }
    public long? CompletedUtcMs { get; init; }
    public string? LastReplyText { get; init; }
    public string? LastError { get; init; }
    public IReadOnlyList<string> Artifacts { get; init; } = [];
    public long? LeaseExpiresUtcMs { get; init; }
    public int? ProgressPercent { get; init; }
    public string? LastNote { get; init; }
    public bool ContinueWithLocalAgent { get; init; }
    public int PeerLaneVersion { get; init; }
    public int? OwnerProcessId { get; init; }
    public string? GroupId { get; init; }
    public bool ResumeAfterRestart { get; init; }
    public bool ReturnArtifactsToRequester { get; init; }
    /// <summary>
    /// A record left with the default empty Status is not terminal.
    /// </summary>
    public bool IsTerminal => WorkAuditStatuses.IsTerminal(Status);
}
