/*
 * Converts a DateTime to Unix-epoch milliseconds; SpecifyKind relabels it as UTC without shifting
 * its clock value, so local times are not converted.
 */
namespace CyriNix.Core.FileTransfer;

internal static class FileTransferTimeExtensions
{
    /// <summary>
    /// Milliseconds since the Unix epoch. <paramref name="utc"/> is treated as UTC whatever
    /// its <see cref="DateTime.Kind"/>.
    /// </summary>
    public static long ToUnixTimeMs(this DateTime utc)
        => new DateTimeOffset(DateTime.SpecifyKind(utc, DateTimeKind.Utc)).ToUnixTimeMilliseconds();
}
