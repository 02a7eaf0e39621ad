/*
 * The capability catalogue a device gives about itself (list_agent_capabilities): who it is, its
 * hardware, whether its agent bridge runs, the providers, jobs, C# lane and device actions it offers,
 * its readiness and wake addresses. A paired peer asks for it with a signed AgentCapabilityQuery
 * envelope whose body is an AgentCapabilityQueryRequest, and gets it back in the body of an
 * AgentCapabilityQueryResult envelope as an AgentCapabilityQueryResponse.
 */
using System.Text.Json.Serialization;
using CyriNix.Core.Maintenance;
using SwarmCore.Abstractions.Compute;

namespace CyriNix.Core.Messaging;

/// <summary>What one device can run for its peers, at <see cref="GeneratedUtcMs"/>.</summary>
public sealed class AgentCapabilitySnapshot
{
    [JsonPropertyName("deviceId")] public string DeviceId { get; set; } = string.Empty;
    [JsonPropertyName("displayName")] public string DisplayName { get; set; } = string.Empty;
    [JsonPropertyName("platform")] public string Platform { get; set; } = string.Empty;
    [JsonPropertyName("architecture")] public string Architecture { get; set; } = string.Empty;
    [JsonPropertyName("hardware")] public PeerHardware? Hardware { get; set; }
    [JsonPropertyName("agentBridgeEnabled")] public bool AgentBridgeEnabled { get; set; }
    [JsonPropertyName("defaultProviderId")] public string DefaultProviderId { get; set; } = string.Empty;
    [JsonPropertyName("defaultExecutionMode")] public string DefaultExecutionMode { get; set; } = string.Empty;
    [JsonPropertyName("visibleSession")] public VisibleSessionAvailability? VisibleSession { get; set; }
    [JsonPropertyName("generatedUtcMs")] public long GeneratedUtcMs { get; set; }
    [JsonPropertyName("providers")] public IReadOnlyList<ProviderCapability> Providers { get; set; } = [];
    [JsonPropertyName("jobs")] public IReadOnlyList<JobCapabilityDescriptor> Jobs { get; set; } = [];
    [JsonPropertyName("csharp")] public CSharpCapabilityDescriptor? CSharp { get; set; }
    [JsonPropertyName("laneVersion")] public int LaneVersion { get; set; }
    [JsonPropertyName("appVersion")] public string AppVersion { get; set; } = string.Empty;
    [JsonPropertyName("readiness")] public DeviceReadinessReport? Readiness { get; set; }
    [JsonPropertyName("wakeAddresses")] public IReadOnlyList<string> WakeAddresses { get; set; } = [];
    [JsonPropertyName("deviceActions")] public IReadOnlyList<DeviceActionDescriptor> DeviceActions { get; set; } = [];
}

/// <summary>One configured agent provider as the catalogue shows it.</summary>
public sealed class ProviderCapability
{
    [JsonPropertyName("id")] public string Id { get; init; } = string.Empty;
    [JsonPropertyName("displayName")] public string DisplayName { get; init; } = string.Empty;
    [JsonPropertyName("kind")] public string Kind { get; init; } = string.Empty;
    /// <summary>True when work could run through this provider now.</summary>
    [JsonPropertyName("available")] public bool Available { get; init; }
    /// <summary>"ready", or what stands in the way.</summary>
    [JsonPropertyName("status")] public string Status { get; init; } = string.Empty;
    /// <summary>Models a work order may request; other models are refused.</summary>
    [JsonPropertyName("models")] public IReadOnlyList<string> Models { get; init; } = [];
    [JsonPropertyName("executionModes")] public IReadOnlyList<string> ExecutionModes { get; init; } = [];
}

/// <summary>Body of an AgentCapabilityQuery envelope.</summary>
public sealed class AgentCapabilityQueryRequest
{
    [JsonPropertyName("requestId")] public string RequestId { get; init; } = string.Empty;
}

/// <summary>Body of an AgentCapabilityQueryResult envelope: the request id echoed, and the catalogue.</summary>
public sealed class AgentCapabilityQueryResponse
{
    [JsonPropertyName("requestId")] public string RequestId { get; init; } = string.Empty;
    [JsonPropertyName("snapshot")] public AgentCapabilitySnapshot Snapshot { get; init; } = new();
}
