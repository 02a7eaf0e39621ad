/*
 * Stands in for SwarmCore.Secrets.IOsKeyStore of the maker's SwarmCore library (not available).
 * The operating system's own key protection (Windows DPAPI and the like), used by
 * EnvelopeSecretProtector to wrap the per-secret data keys.
 */
namespace SwarmCore.Secrets;

/// <summary>An operating-system key store that seals small blobs to this machine or user.</summary>
public interface IOsKeyStore
{
    /// <summary>False when this store cannot seal anything here (no OS support).</summary>
    bool IsAvailable { get; }

    /// <summary>Seals <paramref name="data"/>.</summary>
    byte[] Wrap(byte[] data);

    /// <summary>Opens what <see cref="Wrap"/> sealed; throws CryptographicException when it cannot.</summary>
    byte[] Unwrap(byte[] sealedData);
}
