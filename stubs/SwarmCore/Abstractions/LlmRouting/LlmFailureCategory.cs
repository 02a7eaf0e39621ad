/*
 * Stands in for SwarmCore.Abstractions.LlmRouting.LlmFailureCategory of the maker's SwarmCore library
 * (not available): the kind of failure a provider's error text reports, as LlmErrorPolicy reads it.
 */
namespace SwarmCore.Abstractions.LlmRouting;

/// <summary>What a failed model or agent run says went wrong.</summary>
public enum LlmFailureCategory
{
    /// <summary>Nothing the policy recognises.</summary>
    Unknown,

    /// <summary>The provider refused the caller's sign-in or key.</summary>
    Authentication,
}
