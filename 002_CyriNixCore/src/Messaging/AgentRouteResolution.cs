namespace CyriNix.Core.Messaging;

/// <summary>
/// Result of resolving an agent's configured route request to provider profiles.
/// </summary>
public sealed record AgentRouteResolution(
    AgentProviderProfile Profile,
    bool ProviderHonored,
    bool ModelHonored,
    string RoutingNote);
