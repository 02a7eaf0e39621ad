/*
 * Immutable record bundling a release job request, its repository path and commands.
 */
using System.Text.RegularExpressions;

namespace CyriNix.Core.ReleaseJobs;

public sealed record ReleaseJobPlan(
    ReleaseJobRequest Request,
    string RepositoryPath,
    IReadOnlyList<ReleaseJobCommand> Commands);
