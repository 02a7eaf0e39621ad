/*
 * Stands in for SwarmCore.LlmRouting.Services.SubscriptionCliStage and SubscriptionCliStatus of the
 * maker's SwarmCore library (not available): what SubscriptionCliSetupService found out about one
 * vendor CLI, from "not there" to "signed in and usable".
 */
namespace SwarmCore.LlmRouting.Services;

/// <summary>Readiness of a subscription-backed vendor CLI.</summary>
public enum SubscriptionCliStage
{
    Ready,
    SignInRequired,
    NotInstalled,
    WrongArchitecture,
    AppWithoutCli,
}

/// <summary>
/// One detection: the stage, the executable it looked at, the command that signs it in (when that is
/// the next step) and the CLI's own words about it.
/// </summary>
public sealed record SubscriptionCliStatus(
    string Provider,
    SubscriptionCliStage Stage,
    string? ExecutablePath,
    string? SignInCommand,
    string? DetectionDetail);

/// <summary>The outcome of installing a vendor CLI.</summary>
public sealed record SubscriptionCliInstallResult(bool Succeeded, string ErrorSummary);
