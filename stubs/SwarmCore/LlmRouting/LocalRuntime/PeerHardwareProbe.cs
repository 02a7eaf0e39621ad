/*
 * Stands in for SwarmCore.LlmRouting.LocalRuntime.PeerHardwareProbe of the maker's SwarmCore library
 * (not available). Reads this machine's processor count and architecture, the memory the runtime
 * sees, the free space on the drive holding the user's profile and the operating system, once, and
 * hands the same reading to every later caller.
 */
using System.Runtime.InteropServices;
using SwarmCore.Abstractions.Compute;

namespace SwarmCore.LlmRouting.LocalRuntime;

/// <summary>Describes the local machine for peers deciding where work should run.</summary>
public sealed class PeerHardwareProbe
{
    private readonly Lazy<PeerHardware> _reading = new(Read);

    public Task<PeerHardware> GetAsync(CancellationToken ct) => Task.Run(() => _reading.Value, ct);

    private static PeerHardware Read()
    {
        long freeDisk = 0;
        try { freeDisk = new DriveInfo(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) ?? "/").AvailableFreeSpace; }
        catch (Exception ex) when (ex is IOException or ArgumentException or UnauthorizedAccessException) { }
        return new PeerHardware
        {
            LogicalProcessors = Environment.ProcessorCount,
            ProcessorArchitecture = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant(),
            TotalMemoryBytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes,
            FreeDiskBytes = freeDisk,
            OperatingSystem = RuntimeInformation.OSDescription,
        };
    }
}
