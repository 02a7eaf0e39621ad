/*
 * Defines the JSON wire shapes for Swarm work messages: a request envelope, a cancel body, a
 * per-work status report, and the receipt handle returned on acceptance. TryParse is the entry
 * point for inbound requests: it accepts only messages of kind "swarm.work.v1" and turns bad JSON
 * into null rather than an exception. SwarmWorkStatusKinds holds the lowercase status strings
 * shared by status bodies, and it maps them onto terminal checks and capitalised audit labels.
 */
using System.Text.Json.Serialization;

namespace CyriNix.Core.Messaging;

/// <summary>Requests cancellation of outstanding work.</summary>
public sealed class SwarmWorkCancelBody
{
    /// <summary>
    /// The initializer supplies 1 when the JSON omits schemaVersion, because System.Text.Json
    /// leaves initialised defaults in place for missing properties.
    /// </summary>
    [JsonPropertyName("schemaVersion")] public int SchemaVersion { get; init; } = 1;
    /// <summary>
    /// An omitted workId reads as an empty string rather than null.
    /// </summary>
    [JsonPropertyName("workId")] public string WorkId { get; init; } = string.Empty;
    [JsonPropertyName("reason")] public string? Reason { get; init; }
}

/// <summary>The versioned JSON envelope an Operator sends as a Swarm work request.</summary>
public sealed class SwarmWorkRequestBody
{
    [JsonPropertyName("schemaVersion")] public int SchemaVersion { get; init; } = 1;
    [JsonPropertyName("workId")] public string WorkId { get; init; } = string.Empty;
    [JsonPropertyName("title")] public string Title { get; init; } = string.Empty;
    [JsonPropertyName("goal")] public string Goal { get; init; } = string.Empty;
    [JsonPropertyName("context")] public string? Context { get; init; }
    /// <summary>
    /// The list properties default to empty collections, so a request without these arrays can be
    /// enumerated without a null check.
    /// </summary>
    [JsonPropertyName("successCriteria")] public IReadOnlyList<string> SuccessCriteria { get; init; } = [];
    [JsonPropertyName("expectedArtifacts")] public IReadOnlyList<string> ExpectedArtifacts { get; init; } = [];
    [JsonPropertyName("handoffName")] public string? HandoffName { get; init; }
    [JsonPropertyName("requestedProviderId")] public string? RequestedProviderId { get; init; }
    [JsonPropertyName("requestedModel")] public string? RequestedModel { get; init; }
    [JsonPropertyName("executionMode")] public string? ExecutionMode { get; init; }
    [JsonPropertyName("requestedJobId")] public string? RequestedJobId { get; init; }
    [JsonPropertyName("jobArguments")] public IReadOnlyList<string> JobArguments { get; init; } = [];
    [JsonPropertyName("csharpSource")] public string? CSharpSource { get; init; }
    [JsonPropertyName("csharpScript")] public string? CSharpScript { get; init; }
    [JsonPropertyName("csharpSaveAs")] public string? CSharpSaveAs { get; init; }
    /// <summary>Optional Device-class job.</summary>
    [JsonPropertyName("deviceAction")] public string? DeviceAction { get; init; }
    /// <summary>
    /// Both timeouts read as 0 when the JSON omits them; nothing in this class checks their range.
    /// </summary>
    [JsonPropertyName("timeoutSeconds")] public int TimeoutSeconds { get; init; }
    [JsonPropertyName("idleTimeoutSeconds")] public int IdleTimeoutSeconds { get; init; }
    [JsonPropertyName("resumeAfterRestart")] public bool ResumeAfterRestart { get; init; }
    [JsonPropertyName("returnArtifactsToRequester")] public bool ReturnArtifactsToRequester { get; init; }
    [JsonPropertyName("groupId")] public string? GroupId { get; init; }
    [JsonPropertyName("createdAtMs")] public long CreatedAtMs { get; init; }

    public static SwarmWorkRequestBody? TryParse(InboundAgentMessage message)
    {
        // The kind check is ordinal and case-sensitive, so a message of kind "Swarm.Work.V1" is
        // not parsed and yields null.
        if (!string.Equals(message.Kind, "swarm.work.v1", StringComparison.Ordinal)) return null;
        // Property names bind through the JsonPropertyName attributes. A body that is the JSON
        // literal null also returns null, so callers treat both outcomes the same way.
        try { return System.Text.Json.JsonSerializer.Deserialize<SwarmWorkRequestBody>(message.Text); }
        catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>Returns a copy of this request for the audit record.</summary>
    public SwarmWorkRequestBody RedactedForAudit() => new()
    {
        SchemaVersion = SchemaVersion,
        WorkId = WorkId,
        Title = Title,
        Goal = Goal,
        Context = Context,
        SuccessCriteria = SuccessCriteria,
        ExpectedArtifacts = ExpectedArtifacts,
        HandoffName = HandoffName,
        RequestedProviderId = RequestedProviderId,
        RequestedModel = RequestedModel,
        ExecutionMode = ExecutionMode,
        RequestedJobId = RequestedJobId,
        JobArguments = JobArguments,
        CSharpSource = CSharpSource,
        CSharpScript = CSharpScript,
        CSharpSaveAs = CSharpSaveAs,
        DeviceAction = DeviceAction,
        TimeoutSeconds = TimeoutSeconds,
        IdleTimeoutSeconds = IdleTimeoutSeconds,
        ResumeAfterRestart = ResumeAfterRestart,
        ReturnArtifactsToRequester = ReturnArtifactsToRequester,
        GroupId = GroupId,
        CreatedAtMs = CreatedAtMs
    };
}

/// <summary>Receipt for an accepted Swarm work envelope. It identifies a durable lifecycle; it is not the terminal result.</summary>
public sealed record SwarmWorkHandle(string WorkId, string MessageId, string ConversationId);

public static class SwarmWorkStatusKinds
{
    /// <summary>
    /// These are the exact lowercase strings written into the status field of SwarmWorkStatusBody.
    /// </summary>
    public const string Received = "received";
    public const string Queued = "queued";
    public const string Running = "running";
    public const string Progress = "progress";
    public const string Blocked = "blocked";
    public const string Launched = "launched";
    public const string Completed = "completed";
    public const string Failed = "failed";
    public const string Canceled = "canceled";

    /// <summary>
    /// Only completed, failed and canceled count as terminal, compared case-insensitively, so
    /// "Completed" is terminal while null or "running" is not.
    /// </summary>
    public static bool IsTerminal(string? status)
        => string.Equals(status, Completed, StringComparison.OrdinalIgnoreCase)
            || string.Equals(status, Failed, StringComparison.OrdinalIgnoreCase)
            || string.Equals(status, Canceled, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The status is lowercased invariantly before matching. For example, "PROGRESS" becomes
    /// "progress" and maps to "Running". Null, and any string that matches none of the constants,
    /// also falls through to "Running".
    /// </summary>
    public static string ToAuditStatus(string? status) => (status?.ToLowerInvariant()) switch
    {
        Received => "Received", Queued => "Queued", Progress or Running => "Running",
        Blocked => "Blocked", Launched => "Launched", Completed => "Completed",
        Failed => "Failed", Canceled => "Canceled", _ => "Running"
    };
}

/// <summary>State or partial result reported by a worker for a specific work ID.</summary>
public sealed class SwarmWorkStatusBody
{
    [JsonPropertyName("schemaVersion")] public int SchemaVersion { get; init; } = 1;
    [JsonPropertyName("workId")] public string WorkId { get; init; } = string.Empty;
    /// <summary>
    /// When the sender omits status, it defaults to running rather than to a terminal state.
    /// </summary>
    [JsonPropertyName("status")] public string Status { get; init; } = SwarmWorkStatusKinds.Running;
    [JsonPropertyName("note")] public string? Note { get; init; }
    /// <summary>
    /// The percentage is nullable and carries no range check, so an absent value stays null and
    /// does not become 0.
    /// </summary>
    [JsonPropertyName("progressPercent")] public int? ProgressPercent { get; init; }
    /// <summary>Seconds until this status should be considered stale if no fresh status emission arrives.</summary>
    [JsonPropertyName("leaseSeconds")] public int? LeaseSeconds { get; init; }
    /// <summary>
    /// An omitted artifacts array reads as an empty list.
    /// </summary>
    [JsonPropertyName("artifacts")] public IReadOnlyList<string> Artifacts { get; init; } = [];
    /// <summary>Optional result text.</summary>
    [JsonPropertyName("resultText")] public string? ResultText { get; init; }
    [JsonPropertyName("createdAtMs")] public long CreatedAtMs { get; init; }
}
