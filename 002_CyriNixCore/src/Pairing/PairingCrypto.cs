/*
 * Supplies the randomness and key derivation for code-based pairing: a short numeric code,
 * per-side salts, and a secret derived from the code and both salts. It also computes HMAC proofs
 * over that secret and compares them in fixed time.
 */
using System.Security.Cryptography;
using System.Text;

namespace CyriNix.Core.Pairing;

public static class PairingCrypto
{
    private const int Pbkdf2Iterations = 200_000;
    private const int SecretBytes = 32;
    private const int SaltBytes = 16;

    public static string NewPairingCode()
    {
        // Four-digit code.
        var value = RandomNumberGenerator.GetInt32(1000, 10000);
        return value.ToString("D4");
    }

    public static byte[] NewSalt()
    {
        var buf = new byte[SaltBytes];
        RandomNumberGenerator.Fill(buf);
        return buf;
    }

    public static byte[] DeriveSecret(string code, byte[] initiatorSalt, byte[] responderSalt)
    {
        // The initiator salt comes first, so both sides must pass the salts in the same order to
        // derive the same secret.
        var combined = new byte[initiatorSalt.Length + responderSalt.Length];
        Buffer.BlockCopy(initiatorSalt, 0, combined, 0, initiatorSalt.Length);
        Buffer.BlockCopy(responderSalt, 0, combined, initiatorSalt.Length, responderSalt.Length);
        var codeBytes = Encoding.UTF8.GetBytes(code);
        // PBKDF2 with SHA-256 and 200,000 iterations, producing a 32-byte secret.
        return Rfc2898DeriveBytes.Pbkdf2(codeBytes, combined, Pbkdf2Iterations, HashAlgorithmName.SHA256, SecretBytes);
    }

    public static string ComputeProof(byte[] secret, string label, string deviceId, byte[] salt)
    {
        using var hmac = new HMACSHA256(secret);
        // The message is label, device ID and uppercase hex salt, joined by vertical bars.
        var msg = Encoding.UTF8.GetBytes($"{label}|{deviceId}|{Convert.ToHexString(salt)}");
        return Convert.ToHexString(hmac.ComputeHash(msg));
    }

    public static bool VerifyProof(string expectedHex, string actualHex)
    {
        if (string.IsNullOrEmpty(expectedHex) || string.IsNullOrEmpty(actualHex)) return false;
        if (expectedHex.Length != actualHex.Length) return false;
        var expected = Encoding.ASCII.GetBytes(expectedHex);
        var actual = Encoding.ASCII.GetBytes(actualHex);
        // The bytes are compared exactly, so a lowercase hex proof does not match ComputeProof's
        // uppercase output.
        return CryptographicOperations.FixedTimeEquals(expected, actual);
    }
}
