using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyriNix.Core.Protocol;

/// <summary>
/// Size-prefixed JSON envelope.
///
/// Wire format: [4-byte little-endian int32 length] [UTF-8 JSON payload of that length].
/// JSON payload shape:
///   { "v":"1.0", "kind":1, "ts":1746876543210, "nonce":"...", "sender":"...", "senderName":"...", "mac":"...", "body":"..." }
///
/// The MAC input bytes are exactly UTF8($"{kind}|{nonce}|{sender}|{body}"), so the MAC can be
/// recomputed on the receiving peer.
/// </summary>
public sealed class CyriNixEnvelope
{
    /// <summary>Defaults to "1.0" — existing callers that don't set this still produce the same on-wire JSON.</summary>
    [JsonPropertyName("v")]
    public string ProtocolVersion { get; init; } = "1.0";

    [JsonPropertyName("kind")]
    public EnvelopeKind Kind { get; init; }

    [JsonPropertyName("ts")]
    public long TimestampMs { get; init; }

    [JsonPropertyName("nonce")]
    public string Nonce { get; init; } = string.Empty;

    /// <summary>Sender's per-install crypto identity fingerprint.</summary>
    [JsonPropertyName("sender")]
    public string SenderDeviceId { get; init; } = string.Empty;

    [JsonPropertyName("senderName")]
    public string SenderDisplayName { get; init; } = string.Empty;

    /// <summary>Uppercase hex MAC computed by the sender, recomputed by the receiver.</summary>
    [JsonPropertyName("mac")]
    public string? Mac { get; set; }

    [JsonPropertyName("body")]
    public string Body { get; init; } = string.Empty;
}

public static class EnvelopeCodec
{
    private const int MaxEnvelopeBytes = 8 * 1024 * 1024;

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>Exact MAC input bytes: UTF8($"{(int)kind}|{nonce}|{sender}|{body}").</summary>
    public static string MacInput(EnvelopeKind kind, string nonce, string sender, string body)
        => $"{(int)kind}|{nonce}|{sender}|{body}";

    /// <summary>
    /// HMAC-SHA256 over <see cref="MacInput"/>'s UTF-8 bytes with the given key,
    /// rendered as uppercase hex.
    /// </summary>
    public static string ComputeMac(byte[] key, EnvelopeKind kind, string nonce, string sender, string body)
    {
        byte[] inputBytes = Encoding.UTF8.GetBytes(MacInput(kind, nonce, sender, body));
        using var hmac = new HMACSHA256(key);
        byte[] hash = hmac.ComputeHash(inputBytes);
        return Convert.ToHexString(hash);
    }

    /// <summary>Computes <see cref="ComputeMac"/> from this envelope's own fields and stores it in <see cref="CyriNixEnvelope.Mac"/>.</summary>
    public static void Sign(CyriNixEnvelope envelope, byte[] sharedSecret)
        => envelope.Mac = ComputeMac(sharedSecret, envelope.Kind, envelope.Nonce, envelope.SenderDeviceId, envelope.Body);

    /// <summary>
    /// Recomputes the MAC and compares with <see cref="CryptographicOperations.FixedTimeEquals"/>.
    /// Caller owns what a false result leads to.
    /// </summary>
    public static bool VerifyMac(CyriNixEnvelope envelope, byte[] sharedSecret)
    {
        if (string.IsNullOrEmpty(envelope.Mac))
        {
            return false;
        }

        string expected = ComputeMac(sharedSecret, envelope.Kind, envelope.Nonce, envelope.SenderDeviceId, envelope.Body);
        byte[] expectedBytes = Encoding.ASCII.GetBytes(expected);
        byte[] providedBytes = Encoding.ASCII.GetBytes(envelope.Mac);

        return CryptographicOperations.FixedTimeEquals(expectedBytes, providedBytes);
    }

    public static byte[] SerializeJson(CyriNixEnvelope envelope)
        => JsonSerializer.SerializeToUtf8Bytes(envelope, JsonOptions);

    public static CyriNixEnvelope DeserializeJson(ReadOnlySpan<byte> json)
        => JsonSerializer.Deserialize<CyriNixEnvelope>(json, JsonOptions)!;

    /// <summary>Writes one size-prefixed frame; an oversize payload is rejected before anything is written.</summary>
    public static async Task WriteFrameAsync(Stream stream, CyriNixEnvelope envelope, CancellationToken ct)
    {
        byte[] payload = SerializeJson(envelope);
        if (payload.Length > MaxEnvelopeBytes)
        {
            throw new InvalidOperationException(
                $"Envelope exceeds MaxEnvelopeBytes ({payload.Length} > {MaxEnvelopeBytes}).");
        }

        byte[] lengthBuffer = new byte[sizeof(int)];
        BinaryPrimitives.WriteInt32LittleEndian(lengthBuffer, payload.Length);

        await stream.WriteAsync(lengthBuffer, ct).ConfigureAwait(false);
        await stream.WriteAsync(payload, ct).ConfigureAwait(false);
        await stream.FlushAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads one size-prefixed frame. Returns null at a clean end-of-stream (zero bytes left);
    /// throws <see cref="EndOfStreamException"/> on a truncated frame, <see cref="InvalidDataException"/>
    /// on a malformed/oversize one.
    /// </summary>
    public static async Task<CyriNixEnvelope?> ReadFrameAsync(Stream stream, CancellationToken ct)
    {
        byte[] lengthBuffer = new byte[sizeof(int)];
        int headerRead = await ReadAtLeastAsync(stream, lengthBuffer, sizeof(int), ct).ConfigureAwait(false);
        if (headerRead == 0)
        {
            return null;
        }

        if (headerRead < sizeof(int))
        {
            throw new EndOfStreamException("Frame length prefix truncated.");
        }

        int length = BinaryPrimitives.ReadInt32LittleEndian(lengthBuffer);
        if (length <= 0 || length > MaxEnvelopeBytes)
        {
            throw new InvalidDataException($"Invalid envelope length {length}.");
        }

        byte[] payload = new byte[length];
        int payloadRead = await ReadAtLeastAsync(stream, payload, length, ct).ConfigureAwait(false);
        if (payloadRead < length)
        {
            throw new EndOfStreamException("Frame payload truncated.");
        }

        try
        {
            return DeserializeJson(payload);
        }
        catch (JsonException ex)
        {
            throw new InvalidDataException("Malformed envelope JSON.", ex);
        }
    }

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
}
