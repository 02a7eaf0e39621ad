/*
 * Stands in for SwarmCore.Abstractions.Computer.HostComputerName of the maker's SwarmCore library (not
 * available). It gives the name a device shows to its peers before the person picks one: the
 * computer's own name, without any DNS domain part.
 */
namespace SwarmCore.Abstractions.Computer;

/// <summary>The host computer's name as people know it.</summary>
public static class HostComputerName
{
    /// <summary>The machine name up to its first dot; "This device" when the system gives none.</summary>
    public static string Get()
    {
        string name;
        try { name = Environment.MachineName; } catch (InvalidOperationException) { name = string.Empty; }
        name = name.Split('.')[0].Trim();
        return name.Length == 0 ? "This device" : name;
    }
}
