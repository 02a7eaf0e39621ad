/*
 * Stands in for SwarmCore.Abstractions.Storage.TransientFileLock of the maker's SwarmCore library
 * (not available). Moves and replaces of files that another program (an indexer, a virus scanner,
 * a sync client) holds open for a moment fail with an IOException or an access error; this retries
 * them for a few seconds. The caller's settle check says whether the operation is still undone:
 * once it reads false after a failure, the operation took effect after all and nothing is retried.
 */
namespace SwarmCore.Abstractions.Storage;

/// <summary>Retries a file operation through short-lived locks.</summary>
public static class TransientFileLock
{
    private const int Attempts = 8;

    /// <summary>
    /// Runs <paramref name="operation"/>, retrying with growing pauses (about 3 s in all) while it
    /// fails with an I/O or access error and <paramref name="settle"/> (when given) still holds.
    /// With <paramref name="restoreBackupOnException"/> the first failure is thrown at once, so the
    /// caller can put its backup back. The last failure is thrown.
    /// </summary>
    public static void Retry(Action operation, bool restoreBackupOnException = false, Func<bool>? settle = null)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                operation();
                return;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                if (settle is not null && !settle()) return;
                if (restoreBackupOnException || attempt >= Attempts) throw;
                Thread.Sleep(25 * (1 << Math.Min(attempt, 5)));
            }
        }
    }
}
