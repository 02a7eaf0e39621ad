/*
 * Defines the envelope exchanged between paired devices and the codec that signs, checks and
 * frames it. Sign stores an HMAC-SHA256 over the kind, nonce, sender id and body, and VerifyMac
 * recomputes it with the same shared secret. The version, timestamp and display name are not part
 * of that input; IsFresh compares the timestamp with this machine's clock. A frame is a four-byte
 * little-endian length followed by the UTF-8 JSON payload, capped at 8 MiB for both writing and
 * reading.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyriNix.Core.Protocol;

public sealed class CyriNixEnvelope
{
    [JsonPropertyName("v")]
    public string ProtocolVersion { get; init; } = "1.0";

    [JsonPropertyName("kind")]
    public EnvelopeKind Kind { get; init; }

    [JsonPropertyName("ts")]
    public long TimestampMs { get; init; }

    [JsonPropertyName("nonce")]
    public string Nonce { get; init; } = string.Empty;

    [JsonPropertyName("sender")]
    public string SenderDeviceId { get; init; } = string.Empty;

    [JsonPropertyName("senderName")]
    public string SenderDisplayName { get; init; } = string.Empty;

    [JsonPropertyName("body")]
    public string Body { get; init; } = string.Empty;

    /// <summary>
    /// Settable so Sign can fill it in after the other fields are set; while null it is left out of
    /// the JSON.
    /// </summary>
    [JsonPropertyName("mac")]
    public string? Mac { get; set; }
}

public static class EnvelopeCodec
{
    private const int MaxEnvelopeBytes = 8 * 1024 * 1024;

    /// <summary>
    /// Web defaults make property names case-insensitive when reading, while the JsonPropertyName
    /// attributes fix the short names on the wire.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Kind is written as its integer value: kind 2, nonce n1, sender d1 and body {} give
    /// 2|n1|d1|{}.
    /// </summary>
    public static string MacInput(EnvelopeKind kind, string nonce, string sender, string body) =>
        $"{(int)kind}|{nonce}|{sender}|{body}";

    public static string ComputeMac(byte[] key, EnvelopeKind kind, string nonce, string sender, string body)
    {
        using var hmac = new HMACSHA256(key);
        byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(MacInput(kind, nonce, sender, body)));
        // Yields 64 uppercase hex characters.
        return Convert.ToHexString(hash);
    }

    public static void Sign(CyriNixEnvelope envelope, byte[] sharedSecret)
    {
        envelope.Mac = ComputeMac(sharedSecret, envelope.Kind, envelope.Nonce, envelope.SenderDeviceId, envelope.Body);
    }

    /// <summary>
    /// An absent or empty MAC fails at once; the byte comparison is case-sensitive, so lowercase
    /// hex never matches the uppercase value computed here.
    /// </summary>
    public static bool VerifyMac(CyriNixEnvelope envelope, byte[] sharedSecret)
    {
        if (string.IsNullOrEmpty(envelope.Mac))
        {
            return false;
        }
        string expected = ComputeMac(sharedSecret, envelope.Kind, envelope.Nonce, envelope.SenderDeviceId, envelope.Body);
        return CryptographicOperations.FixedTimeEquals(
            Encoding.ASCII.GetBytes(expected),
            Encoding.ASCII.GetBytes(envelope.Mac));
    }

    /// <summary>
    /// How far a frame's timestamp may lie from this machine's clock, either way: a frame stamped 6
    /// minutes ago, or 6 minutes ahead, is not fresh. Clock drift between devices uses up part of
    /// it. Nonce sets are bounded and start empty after a restart, so an older frame counts as a
    /// replay.
    /// </summary>
    public static readonly TimeSpan MaxAge = TimeSpan.FromMinutes(5);

    public static bool IsFresh(CyriNixEnvelope envelope) =>
        Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - envelope.TimestampMs) <= (long)MaxAge.TotalMilliseconds;

    public static byte[] SerializeJson(CyriNixEnvelope envelope) => JsonSerializer.SerializeToUtf8Bytes(envelope, JsonOptions);

    public static CyriNixEnvelope? DeserializeJson(ReadOnlySpan<byte> json) =>
        JsonSerializer.Deserialize<CyriNixEnvelope>(json, JsonOptions);

    public static async Task WriteFrameAsync(Stream stream, CyriNixEnvelope envelope, CancellationToken ct)
    {
        byte[] payload = SerializeJson(envelope);
        // The size is checked before anything is written, so an oversized envelope leaves the
        // stream untouched.
        if (payload.Length > MaxEnvelopeBytes)
        {
            throw new InvalidOperationException(
                $"Envelope exceeds {nameof(MaxEnvelopeBytes)} ({payload.Length} > {MaxEnvelopeBytes}).");
        }
        var lengthBuffer = new byte[sizeof(int)];
        // A 300-byte payload gets the prefix bytes 2C 01 00 00.
        System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(lengthBuffer, payload.Length);
        await stream.WriteAsync(lengthBuffer, ct).ConfigureAwait(false);
        await stream.WriteAsync(payload, ct).ConfigureAwait(false);
        await stream.FlushAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Loops because a single read may return fewer bytes than asked; it returns a smaller count
    /// only when the stream ends.
    /// </summary>
    private static async Task<int> ReadAtLeastAsync(Stream stream, byte[] buffer, int count, CancellationToken ct)
    {
        int total = 0;
        while (total < count)
        {
            int read = await stream.ReadAsync(buffer.AsMemory(total, count - total), ct).ConfigureAwait(false);
            if (read == 0)
            {
                break;
            }
            total += read;
        }
        return total;
    }

    public static async Task<CyriNixEnvelope?> ReadFrameAsync(Stream stream, CancellationToken ct)
    {
        var lengthBuffer = new byte[sizeof(int)];
        int read = await ReadAtLeastAsync(stream, lengthBuffer, sizeof(int), ct).ConfigureAwait(false);
        // Zero bytes means the stream ended between frames and is reported as null; a partial
        // prefix is an error.
        if (read == 0)
        {
            return null;
        }
        if (read < sizeof(int))
        {
            throw new EndOfStreamException("Frame length prefix truncated.");
        }
        int length = System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(lengthBuffer);
        // The length is checked before allocating, so a corrupt prefix cannot demand a buffer over
        // 8 MiB, and zero or negative lengths are rejected.
        if (length <= 0 || length > MaxEnvelopeBytes)
        {
            throw new InvalidDataException($"Invalid envelope length {length}.");
        }
        var payload = new byte[length];
        int payloadRead = await ReadAtLeastAsync(stream, payload, length, ct).ConfigureAwait(false);
        if (payloadRead < length)
        {
            throw new EndOfStreamException("Frame payload truncated.");
        }
        try
        {
            // A payload holding the JSON literal null also returns null, just as end of stream
            // does; malformed JSON is rethrown as InvalidDataException.
            return DeserializeJson(payload);
        }
        catch (JsonException ex)
        {
            throw new InvalidDataException("Malformed envelope JSON.", ex);
        }
    }
}
