/*
 * Stands in for SwarmCore.Secrets.NoOpKeyStore of the maker's SwarmCore library (not available).
 * The key store used where the platform offers none: it is never available, so secrets stay as
 * marked plaintext ("pt:") and nothing sealed can be opened.
 */
using System.Security.Cryptography;

namespace SwarmCore.Secrets;

/// <summary>No OS key store.</summary>
public sealed class NoOpKeyStore : IOsKeyStore
{
    public bool IsAvailable => false;

    public byte[] Wrap(byte[] data) => throw new CryptographicException("No OS key store is available on this device.");

    public byte[] Unwrap(byte[] sealedData) => throw new CryptographicException("No OS key store is available on this device.");
}
