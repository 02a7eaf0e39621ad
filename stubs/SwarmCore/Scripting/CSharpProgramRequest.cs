/*
 * Stands in for SwarmCore.Scripting.CSharpProgramRequest of the maker's SwarmCore library (not available).
 * One C# program run as `CyriNix.Mcp --run-csharp` reads it from standard input, as JSON in
 * CSharpProgramRunner.JsonOptions (camelCase): the program text, its arguments, the folder its artifacts go to,
 * the tier it runs in, and its two timeouts.
 */
namespace SwarmCore.Scripting;

/// <summary>One C# program to compile and run, with what it may do and how long it may take.</summary>
public sealed class CSharpProgramRequest
{
    /// <summary>Tier for any paired peer: compute, read files, print.</summary>
    public const string ReadOnlyTier = "read-only";
    /// <summary>Tier for trusted peers: also write files and use the network.</summary>
    public const string ReadWriteTier = "read-write";

    /// <summary>C# program text: top-level statements or a class with a Main.</summary>
    public string Source { get; init; } = string.Empty;

    /// <summary>Plain arguments: Swarm.Args and Main's args.</summary>
    public IReadOnlyList<string>? Arguments { get; init; }

    /// <summary>Folder for the program's artifacts, Swarm.ArtifactDir and its working directory; blank means the current directory.</summary>
    public string? ArtifactDirectory { get; init; }

    /// <summary><see cref="ReadOnlyTier"/> or <see cref="ReadWriteTier"/>; anything else runs read-only.</summary>
    public string Tier { get; init; } = ReadOnlyTier;

    /// <summary>Hard deadline in seconds; 0 means none.</summary>
    public int TimeoutSeconds { get; init; }

    /// <summary>How long the program may print nothing and use no CPU before it is stopped; 0 means 300 seconds.</summary>
    public int IdleTimeoutSeconds { get; init; }
}
