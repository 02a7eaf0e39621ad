/*
 * The job a business operation asks for, carried as JSON in the action's body: which paired
 * device runs which job, with what limits and arguments. BusinessDeviceReceiver checks every field
 * against the account before it assigns the work.
 */
namespace CyriNix.Core.Business;

public sealed record BusinessDeviceTask
{
    public string PeerDeviceId { get; init; } = string.Empty;
    public string JobId { get; init; } = string.Empty;
    public int TimeoutSeconds { get; init; }
    public int IdleTimeoutSeconds { get; init; }
    public IReadOnlyList<string>? Arguments { get; init; }
}
