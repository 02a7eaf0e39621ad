/*
 * Defines one diagnostic export row: key, area, signal, readable text and raw JSON.
 */
namespace CyriNix.Core.Services;

public sealed record CyriNixDiagnosticRow(
    string Key,
    string Area,
    string Signal,
    string Readable,
    string RawJson);
