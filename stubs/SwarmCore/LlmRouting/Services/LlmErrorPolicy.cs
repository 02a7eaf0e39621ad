/*
 * Stands in for SwarmCore.LlmRouting.Services.LlmErrorPolicy of the maker's SwarmCore library (not
 * available). It reads the error text a provider or vendor CLI printed and names its kind: an HTTP 401,
 * "not logged in", an invalid key or an expired/invalid OAuth token or session is an authentication failure.
 */
using System.Text.RegularExpressions;
using SwarmCore.Abstractions.LlmRouting;

namespace SwarmCore.LlmRouting.Services;

/// <summary>Classifies provider failure text.</summary>
public static class LlmErrorPolicy
{
    private static readonly Regex AuthenticationText = new(
        @"\b(401|unauthori[sz]ed|unauthenticated|not (logged|signed) in|please (log|sign) ?in|(log|sign)[ -]?in (again|required)" +
        @"|invalid (api |x-api-)?key|authentication (failed|error|required)|oauth" +
        @"|(token|credentials?|session|sign-in|login) (has |have |is |are )?(expired|invalid|revoked))\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>The failure kind <paramref name="text"/> reports.</summary>
    public static LlmFailureCategory Classify(string text) =>
        !string.IsNullOrEmpty(text) && AuthenticationText.IsMatch(text)
            ? LlmFailureCategory.Authentication
            : LlmFailureCategory.Unknown;
}
