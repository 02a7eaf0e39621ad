/*
 * Stands in for SwarmCore.Secrets.WindowsDpapiKeyStore of the maker's SwarmCore library (not
 * available). Seals blobs with Windows DPAPI (System.Security.Cryptography.ProtectedData) in the
 * given scope, with the store's scope name and any extra entropy mixed in, so another program's
 * DPAPI blobs do not open here. Available on Windows only.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;

namespace SwarmCore.Secrets;

/// <summary>Windows DPAPI as an <see cref="IOsKeyStore"/>.</summary>
public sealed class WindowsDpapiKeyStore : IOsKeyStore
{
    private readonly ILogger<WindowsDpapiKeyStore> _logger;
    private readonly byte[] _entropy;
    private readonly DataProtectionScope _scope;

    /// <param name="scopeName">Names what the keys are for; part of the DPAPI entropy.</param>
    /// <param name="entropy">Extra entropy, or null for none.</param>
    /// <param name="scope">CurrentUser or LocalMachine.</param>
    public WindowsDpapiKeyStore(ILogger<WindowsDpapiKeyStore> logger, string scopeName, byte[]? entropy, DataProtectionScope scope)
    {
        _logger = logger;
        _entropy = [.. Encoding.UTF8.GetBytes(scopeName), .. entropy ?? []];
        _scope = scope;
    }

    public bool IsAvailable => OperatingSystem.IsWindows();

    public byte[] Wrap(byte[] data)
    {
        if (!OperatingSystem.IsWindows()) throw new CryptographicException("DPAPI is available on Windows only.");
        return ProtectedData.Protect(data, _entropy, _scope);
    }

    public byte[] Unwrap(byte[] sealedData)
    {
        if (!OperatingSystem.IsWindows()) throw new CryptographicException("DPAPI is available on Windows only.");
        try { return ProtectedData.Unprotect(sealedData, _entropy, _scope); }
        catch (CryptographicException ex)
        {
            _logger.LogWarning(ex, "DPAPI could not open a sealed key ({Scope}).", _scope);
            throw;
        }
    }
}
