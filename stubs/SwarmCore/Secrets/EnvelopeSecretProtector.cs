/*
 * Stands in for SwarmCore.Secrets.EnvelopeSecretProtector of the maker's SwarmCore library (not
 * available). Envelope encryption: each secret gets a fresh 256-bit data key, the secret is sealed
 * with AES-GCM under it, and the data key is sealed by the OS key store. Stored form:
 * "v1:" + base64(wrapped-key length (4 bytes, little endian) | wrapped key | nonce (12) | tag (16) | ciphertext).
 * When the key store is not available the secret is kept as "pt:" + plaintext, so it can be sealed
 * later once a key store is there.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;

namespace SwarmCore.Secrets;

/// <summary>An <see cref="ISecretProtector"/> that seals each secret under a data key wrapped by an OS key store.</summary>
public sealed class EnvelopeSecretProtector : ISecretProtector
{
    private const string SealedPrefix = "v1:";
    private const string PlainPrefix = "pt:";
    private readonly IOsKeyStore _keyStore;
    private readonly ILogger<EnvelopeSecretProtector> _logger;

    public EnvelopeSecretProtector(IOsKeyStore keyStore, ILogger<EnvelopeSecretProtector> logger)
    {
        _keyStore = keyStore;
        _logger = logger;
    }

    public string Protect(string plaintext)
    {
        if (!_keyStore.IsAvailable)
        {
            _logger.LogDebug("No OS key store; keeping the secret as marked plaintext.");
            return PlainPrefix + plaintext;
        }
        var dataKey = RandomNumberGenerator.GetBytes(32);
        try
        {
            var wrapped = _keyStore.Wrap(dataKey);
            var plain = Encoding.UTF8.GetBytes(plaintext);
            var blob = new byte[4 + wrapped.Length + 12 + 16 + plain.Length];
            BinaryPrimitives.WriteInt32LittleEndian(blob, wrapped.Length);
            wrapped.CopyTo(blob, 4);
            var nonce = blob.AsSpan(4 + wrapped.Length, 12);
            RandomNumberGenerator.Fill(nonce);
            using var aes = new AesGcm(dataKey, 16);
            aes.Encrypt(nonce, plain, blob.AsSpan(4 + wrapped.Length + 28), blob.AsSpan(4 + wrapped.Length + 12, 16));
            return SealedPrefix + Convert.ToBase64String(blob);
        }
        finally { CryptographicOperations.ZeroMemory(dataKey); }
    }

    public string Unprotect(string stored)
    {
        if (stored.StartsWith(PlainPrefix, StringComparison.Ordinal)) return stored[PlainPrefix.Length..];
        if (!stored.StartsWith(SealedPrefix, StringComparison.Ordinal)) return stored;
        byte[] blob;
        try { blob = Convert.FromBase64String(stored[SealedPrefix.Length..]); }
        catch (FormatException ex) { throw new CryptographicException("The protected secret is not well formed.", ex); }
        var wrappedLength = blob.Length >= 4 ? BinaryPrimitives.ReadInt32LittleEndian(blob) : -1;
        if (wrappedLength < 0 || blob.Length < 4 + wrappedLength + 28)
            throw new CryptographicException("The protected secret is not well formed.");
        var dataKey = _keyStore.Unwrap(blob.AsSpan(4, wrappedLength).ToArray());
        try
        {
            var body = blob.AsSpan(4 + wrappedLength);
            var plain = new byte[body.Length - 28];
            using var aes = new AesGcm(dataKey, 16);
            aes.Decrypt(body[..12], body[28..], body.Slice(12, 16), plain);
            return Encoding.UTF8.GetString(plain);
        }
        finally { CryptographicOperations.ZeroMemory(dataKey); }
    }
}
