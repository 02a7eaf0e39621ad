/*
 * Names the directions a work audit entry can have and the three outcomes of recording one:
 * Recorded, Duplicate or Conflict.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Messaging;

public static class WorkAuditDirections
{
    public const string Outbound = "Outbound";
    public const string Inbound = "Inbound";
    public const string Local = "Local";
}

public enum WorkRecordOutcome
{
    Recorded,
    Duplicate,
    Conflict
}
