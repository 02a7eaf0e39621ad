/*
 * Declares the string constants a release job is described by: product, operation and platform. It
 * also declares the host platform kinds and a delegate type for probing a tool by file name and
 * arguments.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using System.Web;
using Microsoft.Extensions.Options;

namespace CyriNix.Core.ReleaseJobs;

/// <summary>
/// Any function that takes a tool's file name and argument list and asynchronously yields a probe
/// result fits this delegate; the token allows cancelling it.
/// </summary>
internal delegate Task<ReleaseProbeResult> ReleaseProbe(
    string fileName,
    IReadOnlyList<string> arguments,
    CancellationToken cancellationToken);

internal enum ReleaseHostPlatform
{
    Windows,
    MacOS,
    Other
}

