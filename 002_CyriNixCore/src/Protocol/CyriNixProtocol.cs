/*
 * Holds the protocol's fixed ports and size limits: envelopes up to 8 MiB, inline payloads up to
 * 256 KiB, 1 MiB chunks, assemblies up to 1 GiB within five minutes.
 */
namespace CyriNix.Core.Protocol;

public static class CyriNixProtocol
{
    public const int PairingPort = 43224;
    public const int DataPort = 43225;
    public const int DiscoveryPort = 43226;
    public const string DiscoveryMagic = "PBUDDY1";
    public const int MaxEnvelopeBytes = 8 * 1024 * 1024;
    public const int InlinePayloadThresholdBytes = 256 * 1024;
    public const int ChunkPayloadBytes = 1024 * 1024;
    public const int MaxAssembledBytes = 1024 * 1024 * 1024;
    public const string ProtocolVersion = "1.0";
    public static readonly TimeSpan ChunkAssemblyTimeout = TimeSpan.FromMinutes(5);
}
