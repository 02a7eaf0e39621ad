/*
 * Stands in for SwarmCore.Abstractions.Packaging.PublisherSigning of the maker's SwarmCore library
 * (not available): the SHA-256 checksums that pin downloaded installers, written as lowercase hex and
 * compared in constant time.
 */
using System.Security.Cryptography;
using System.Text;

namespace SwarmCore.Abstractions.Packaging;

/// <summary>Checksums for publisher-pinned downloads.</summary>
public static class PublisherSigning
{
    /// <summary>SHA-256 of <paramref name="data"/> as 64 lowercase hex digits.</summary>
    public static string Sha256Hex(byte[] data) => Convert.ToHexStringLower(SHA256.HashData(data));

    /// <summary>True when both are SHA-256 hex strings of the same value, ignoring case.</summary>
    public static bool HashesMatch(string expected, string actual) =>
        SignedAppReleaseSigning.LooksLikeSha256(expected) && SignedAppReleaseSigning.LooksLikeSha256(actual)
        && CryptographicOperations.FixedTimeEquals(
            Encoding.ASCII.GetBytes(expected.ToLowerInvariant()), Encoding.ASCII.GetBytes(actual.ToLowerInvariant()));
}
