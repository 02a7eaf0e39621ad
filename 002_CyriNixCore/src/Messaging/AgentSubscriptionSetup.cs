using SwarmCore.LlmRouting.Services;

namespace CyriNix.Core.Messaging;

/// <summary>
/// A user-selectable CLI agent that runs on the user's own subscription through the local bridge.
/// </summary>
public sealed record AgentSubscription(string ProfileId, string CliProvider, string DisplayName);

/// <summary>
/// Readiness of one subscription agent. A missing tool, a wrong-build tool, and a signed-out
/// tool each have their own stage and guidance instead of surfacing one generic agent error.
/// </summary>
public sealed record AgentSubscriptionStatus(
    AgentSubscription Subscription,
    SubscriptionCliStage Stage,
    string? Detail,
    DateTimeOffset CheckedUtc)
{
    public bool IsReady => Stage == SubscriptionCliStage.Ready;

    public bool NeedsSignIn => Stage == SubscriptionCliStage.SignInRequired;

    /// <summary>True for every install-class stage (not installed, wrong build, app without CLI).</summary>
    public bool NeedsInstall =>
        Stage is SubscriptionCliStage.NotInstalled
            or SubscriptionCliStage.WrongArchitecture
            or SubscriptionCliStage.AppWithoutCli;

    /// <summary>Short surface label.</summary>
    public string Summary => Stage switch
    {
        SubscriptionCliStage.Ready => "Signed in",
        SubscriptionCliStage.SignInRequired => "Sign-in needed",
        SubscriptionCliStage.NotInstalled => "Not installed",
        SubscriptionCliStage.WrongArchitecture => "Wrong build installed",
        SubscriptionCliStage.AppWithoutCli => "App found; command-line tool needed",
        _ => "Checking…",
    };

    public string CapabilityStatus => Stage switch
    {
        SubscriptionCliStage.Ready => "ready",
        SubscriptionCliStage.SignInRequired => "sign-in-required",
        SubscriptionCliStage.NotInstalled => "not-installed",
        SubscriptionCliStage.WrongArchitecture => "wrong-architecture",
        SubscriptionCliStage.AppWithoutCli => "desktop-package-cli-not-directly-launchable",
        _ => "checking",
    };
}
