/*
 * The CRC-32 that every file chunk carries, so a receiver can refuse a chunk damaged on the way
 * before writing it. The polynomial is the common IEEE one (as in zip and Ethernet), computed by
 * System.IO.Hashing.
 */
namespace CyriNix.Core.FileTransfer;

/// <summary>CRC-32 (IEEE) of a chunk's bytes, as sent in <see cref="FileChunkBody.Crc32"/>.</summary>
public static class Crc32
{
    public static uint Compute(ReadOnlySpan<byte> data) => System.IO.Hashing.Crc32.HashToUInt32(data);
}
