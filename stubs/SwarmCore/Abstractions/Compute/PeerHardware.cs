/*
 * Stands in for the hardware description of SwarmCore.Abstractions.Compute in the maker's SwarmCore
 * library (not available): what a device tells its peers about the machine that would run their work
 * (processor, memory, disk, operating system), as carried in the capability snapshot.
 */
namespace SwarmCore.Abstractions.Compute;

/// <summary>A device's hardware, as read on that device.</summary>
public sealed class PeerHardware
{
    public int LogicalProcessors { get; init; }
    public string ProcessorArchitecture { get; init; } = string.Empty;
    public long TotalMemoryBytes { get; init; }
    public long FreeDiskBytes { get; init; }
    public string OperatingSystem { get; init; } = string.Empty;
}
