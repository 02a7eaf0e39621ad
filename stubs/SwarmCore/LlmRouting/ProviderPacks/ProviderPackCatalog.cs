/*
 * Stands in for SwarmCore.LlmRouting.ProviderPacks.ProviderPackCatalog of the maker's SwarmCore library
 * (not available): what is known about each provider by id. Here: the model a subscription CLI runs when
 * the profile leaves the choice to the default ("codex-cli:default").
 */
namespace SwarmCore.LlmRouting.ProviderPacks;

/// <summary>One provider's pack.</summary>
public sealed record ProviderPack(string Id, SubscriptionCliPack? SubscriptionCli);

/// <summary>The subscription-CLI side of a pack.</summary>
public sealed record SubscriptionCliPack(string? DefaultModel);

/// <summary>The known provider packs.</summary>
public static class ProviderPackCatalog
{
    private static readonly ProviderPack[] Packs =
    [
        new("CodexCli", new SubscriptionCliPack("gpt-5.3-codex")),
    ];

    /// <summary>The pack with this id; throws when there is none.</summary>
    public static ProviderPack GetRequired(string id) =>
        Packs.FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase))
        ?? throw new KeyNotFoundException($"No provider pack '{id}'.");
}
