/*
 * Stands in for SwarmCore.Abstractions.LlmRouting.LlmInteractivity of the maker's SwarmCore library
 * (not available): who waits on a model call, which decides whether the power policy keeps the
 * machine awake for it.
 */
namespace SwarmCore.Abstractions.LlmRouting;

/// <summary>Who waits on a model call.</summary>
public enum LlmInteractivity
{
    /// <summary>Nobody waits; the machine may sleep.</summary>
    Background,

    /// <summary>An agent's work waits on the answer.</summary>
    Agent,

    /// <summary>A person waits on the answer.</summary>
    Interactive,
}
