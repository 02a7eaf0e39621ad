namespace CyriNix.Core.Services;

/// <summary>
/// A diagnostic line that a UX, a paste, or a support bot can read on sight.
/// <see cref="Readable"/> answers "what would anyone infer for an end user?"
/// <see cref="RawJson"/> keeps evidence plumbing out of that first answer.
/// </summary>
public sealed record CyriNixDiagnosticRow(
    string Key,
    string Area,
    string Signal,
    string Readable,
    string RawJson);
