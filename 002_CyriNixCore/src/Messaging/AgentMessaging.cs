/*
 * Receives status, notes, optional percent progress and artifact lists from running work.
 */
namespace CyriNix.Core.Messaging;

public interface IWorkProgressSink
{
    void Report(
        string status,
        string note,
        int? progressPercent = null,
        IReadOnlyList<string>? artifacts = null);
}
