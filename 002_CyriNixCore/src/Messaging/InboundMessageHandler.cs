/*
 * Declares the contracts for handling an inbound agent message and answering with a string.
 * Companion contracts cover a variant that also reports work progress, a source of diagnostic
 * lines, and a way to return a local file to a peer device under a handoff name.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using CyriNix.Core.Sync;

namespace CyriNix.Core.Messaging;

public interface IInboundMessageHandler
{
    Task<string> HandleAsync(InboundAgentMessage message, CancellationToken ct);
}

public interface IProgressAwareInboundMessageHandler : IInboundMessageHandler
{
    Task<string> HandleAsync(InboundAgentMessage message, IWorkProgressSink progress, CancellationToken ct);
}

public interface IInboundMessageHandlerDiagnostics
{
    IReadOnlyList<string> GetDiagnosticLines();
}

public interface IWorkArtifactReturner
{
    Task<WorkArtifactReturnResult> ReturnAsync(
        string peerDeviceId,
        string localPath,
        string handoffName,
        CancellationToken cancellationToken);
}
