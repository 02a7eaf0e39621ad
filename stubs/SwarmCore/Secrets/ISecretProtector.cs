/*
 * Stands in for SwarmCore.Secrets.ISecretProtector of the maker's SwarmCore library (not available).
 * Turns a secret into the text stored at rest and back. Stored text carries a prefix: "v1:" for a
 * secret sealed under an OS key store, "pt:" for plaintext kept as is because no key store was there.
 */
namespace SwarmCore.Secrets;

/// <summary>Protects secrets kept in settings.</summary>
public interface ISecretProtector
{
    /// <summary>The stored form of <paramref name="plaintext"/>, prefixed "v1:" or "pt:".</summary>
    string Protect(string plaintext);

    /// <summary>The secret behind a stored "v1:" or "pt:" value; any other text comes back as given.</summary>
    string Unprotect(string stored);
}
