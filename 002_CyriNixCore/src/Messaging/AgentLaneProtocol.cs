/*
 * Holds the constants peers use to tag agent messages and version the agent work lane. It also
 * names work outcomes and the supported AI provider kinds.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyriNix.Core.Messaging;

/// <summary>
/// Agent-message kinds used on the CyriNix transport.
/// </summary>
public static class AgentMessageKinds
{
    public const string Text = "text";
    /// <summary>
    /// The four work kinds share the swarm.work prefix and a v1 suffix, which is separate from the
    /// lane Version number below.
    /// </summary>
    public const string SwarmWorkRequest = "swarm.work.v1";
    public const string SwarmWorkAck = "swarm.work.ack.v1";
    public const string SwarmWorkStatus = "swarm.work.status.v1";
    public const string SwarmWorkCancel = "swarm.work.cancel.v1";
}

public static class AgentLaneProtocol
{
    /// <summary>
    /// Feature thresholds are lane version numbers. At Version 3 both minimums below are met, while
    /// a peer at 2 reaches StatusReportsMinimum but not RemoteCancelMinimum.
    /// </summary>
    public const int Version = 3;
    public const int StatusReportsMinimum = 2;
    public const int RemoteCancelMinimum = 3;
}

public enum WorkOutcomeKind
{
    Completed,
    Failed,
    Launched,
    Blocked
}

public static class AgentProviderKinds
{
    public const string CommandLine = "command-line";
    public const string Ollama = "ollama";
    public const string OpenAiResponses = "openai-responses";
    public const string OpenAiChatCompatible = "openai-chat-compatible";
    public const string Anthropic = "anthropic";
    public const string Gemini = "gemini";
}
