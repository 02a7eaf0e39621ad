/*
 * Data shapes for release jobs: a request record whose init-only properties carry defaults, and a
 * command record holding a program name, its arguments, environment variables and a description.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyriNix.Core.ReleaseJobs;

public sealed record ReleaseJobRequest
{
    /// <summary>
    /// Unset properties keep these defaults, for example operation preflight, version patch,
    /// architecture x64 and a required clean checkout.
    /// </summary>
    public int SchemaVersion { get; init; } = 2;
    public string JobId { get; init; } = string.Empty;
    public string Operation { get; init; } = "preflight";
    public string Platform { get; init; } = string.Empty;
    public IReadOnlyList<string> Products { get; init; } = Array.Empty<string>();
    public string Version { get; init; } = "patch";
    public string Architecture { get; init; } = "x64";
    public bool RequireNotarization { get; init; }
    public string? SourceRevision { get; init; }
    public bool RequireCleanCheckout { get; init; } = true;
    public bool SynchronizeCheckout { get; init; }
    /// <summary>
    /// The default of 900 seconds is 15 minutes.
    /// </summary>
    public int CommandTimeoutSeconds { get; init; } = 900;
    public string? RequestedBy { get; init; }
}

public sealed record ReleaseJobCommand(
    string FileName,
    IReadOnlyList<string> Arguments,
    IReadOnlyDictionary<string, string> Environment,
    string Description);
