namespace CyriNix.Core.Messaging;

public sealed class NullWorkProgressSink : IWorkProgressSink
{
    public static readonly NullWorkProgressSink Instance = new();
    public void Report(string status, string? note, int? progressPercent = null, IReadOnlyList<string>? artifacts = null) { }
}

/// <summary>Maps the reply text an execution returns onto a terminal wire state.</summary>
/// <remarks>
/// An empty reply counts as completed. A reply beginning (after leading space) with one of the visible-session
/// markers is launched or blocked; any other reply that looks like an agent failure is failed.
/// </remarks>
public static class WorkOutcome
{
    /// <summary>Reply prefix for a visible provider session that was launched locally.</summary>
    public const string VisibleSessionLaunchedMarker = "[cyrinix visible session launched]";
    /// <summary>Reply prefix for a visible session that needs attention.</summary>
    public const string VisibleSessionNeedsAttentionMarker = "[cyrinix visible session needs attention]";

    public static WorkOutcomeKind Classify(string? reply)
    {
        if (string.IsNullOrWhiteSpace(reply)) return WorkOutcomeKind.Completed;
        var trimmed = reply.TrimStart();
        if (trimmed.StartsWith(VisibleSessionLaunchedMarker, StringComparison.OrdinalIgnoreCase))
            return WorkOutcomeKind.Launched;
        return trimmed.StartsWith(VisibleSessionNeedsAttentionMarker, StringComparison.OrdinalIgnoreCase)
            ? WorkOutcomeKind.Blocked
            : WorkAuditStore.LooksLikeAgentFailure(reply) ? WorkOutcomeKind.Failed : WorkOutcomeKind.Completed;
    }
}
