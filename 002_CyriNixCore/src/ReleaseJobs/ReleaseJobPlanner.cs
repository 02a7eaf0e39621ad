/*
 * Turns a release job request into an ordered list of commands for a worker. Create normalizes the
 * request, checks it against fixed rules and against the checkout on disk, then picks preflight
 * checks or build steps for each selected product. Normalize must run before Validate and the
 * command builders, because those compare platform and operation with exact lowercase strings such
 * as "mac". Commands follow the order in which products appear in the request. The planner only
 * describes commands and never starts a process itself.
 */
using System.Text.RegularExpressions;

namespace CyriNix.Core.ReleaseJobs;

public static class ReleaseJobPlanner
{
    /// <summary>
    /// One leading letter or digit plus up to 80 more characters, so ids run from 1 to 81
    /// characters; a null id is tested as empty and fails.
    /// </summary>
    private static readonly Regex JobIdPattern = new(@"^[A-Za-z0-9][A-Za-z0-9._-]{0,80}$", RegexOptions.Compiled);
    /// <summary>
    /// Exactly three dotted numeric parts: "1.4.0" passes, while "1.4" and "v1.4.0" fail.
    /// </summary>
    private static readonly Regex ExactVersionPattern = new(@"^\d+\.\d+\.\d+$", RegexOptions.Compiled);
    /// <summary>
    /// Shared empty environment handed to every command that needs no extra variables.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> EmptyEnvironment = new Dictionary<string, string>();

    public static ReleaseJobPlan Create(ReleaseJobRequest request, string repositoryPath)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Replaces the caller's request with a trimmed, lowercased copy, and the returned plan
        // keeps that copy rather than the original.
        request = Normalize(request);
        Validate(request, repositoryPath);
        IReadOnlyList<ReleaseJobCommand> commands = request.Operation switch
        {
            "preflight" => PreflightCommands(File.Exists(Path.Combine(repositoryPath, "Tools", "Vibes.ReleaseTool", "Vibes.ReleaseTool.csproj"))
                ? request
                : request with { Products = request.Products.Where(product => product != "vibes").ToArray() }),
            "build" => BuildCommands(request, repositoryPath),
            _ => throw new InvalidOperationException("Unsupported release job operation: " + request.Operation)
        };
        // The plan stores the repository as an absolute path, while the command arguments keep
        // repository-relative paths under Tools.
        return new ReleaseJobPlan(request, Path.GetFullPath(repositoryPath), commands);
    }

    public static ReleaseJobRequest Normalize(ReleaseJobRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The with expression copies every other member unchanged, so JobId, SourceRevision and
        // the flags keep their original casing and spacing; for example " MAC " becomes "mac" but
        // the job id is untouched.
        ReleaseJobRequest normalized = request with
        {
            Operation = Normalize(request.Operation),
            Platform = Normalize(request.Platform),
            Version = Normalize(request.Version),
            Architecture = Normalize(request.Architecture)
        };
        // A null product list becomes empty, so Validate reports the missing selection instead of
        // failing on null; each name is trimmed and lowercased.
        normalized = normalized with { Products = (request.Products ?? Array.Empty<string>()).Select(Normalize).ToArray() };
        return normalized;
    }

    public static void Validate(ReleaseJobRequest request, string repositoryPath)
    {
        // Checks run in a fixed order and stop at the first failure, so a request with several
        // problems reports only the earliest one.
        if (request.SchemaVersion is not 1 and not 2)
        {
            throw new InvalidOperationException($"Unsupported release job schema version: {request.SchemaVersion}.");
        }
        if (!JobIdPattern.IsMatch(request.JobId ?? string.Empty))
        {
            throw new InvalidOperationException("Release job id must be 1-81 letters, digits, dots, underscores, or hyphens.");
        }
        // Publish gets its own message before the general operation check, so callers see why it
        // is refused rather than a generic error.
        if (string.Equals(request.Operation, "publish", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Paired release workers are build-only. Website publication must run explicitly on the assigning controller after it receives and verifies every artifact.");
        }
        if (!IsOneOf(request.Operation, "preflight", "build"))
        {
            throw new InvalidOperationException("Release worker operation must be preflight or build.");
        }
        if (!IsOneOf(request.Platform, "mac", "windows"))
        {
            throw new InvalidOperationException("Release job platform must be mac or windows.");
        }
        if (string.IsNullOrWhiteSpace(repositoryPath) || !Directory.Exists(repositoryPath))
        {
            throw new DirectoryNotFoundException("Release job repository path does not exist.");
        }
        // The checkout must hold a MEMORY.md file and a Tools folder; the build and preflight
        // commands point at paths under Tools.
        if (!File.Exists(Path.Combine(repositoryPath, "MEMORY.md")) ||
            !Directory.Exists(Path.Combine(repositoryPath, "Tools")))
        {
            throw new InvalidOperationException("Release job repository path is not a Lanverel checkout.");
        }
        // Products.Count assumes Normalize has already replaced a null list.
        if (request.Products.Count == 0)
        {
            throw new InvalidOperationException("Release jobs must select at least one product.");
        }
        if (request.Products.Any(product => !IsOneOf(product, "lanverel", "cyrinix", "vibes", "lanverel-mobile")))
        {
            throw new InvalidOperationException("Release jobs can select only lanverel, cyrinix, vibes, or lanverel-mobile.");
        }
        // Because names were lowercased and trimmed first, entries that differ only in case or
        // spacing count as duplicates.
        if (request.Products.Distinct(StringComparer.OrdinalIgnoreCase).Count() != request.Products.Count)
        {
            throw new InvalidOperationException("Release job products must not contain duplicates.");
        }
        // Accepts a bump keyword or an exact version; a null version is tested as empty and fails
        // both.
        if (!IsOneOf(request.Version, "patch", "minor", "major") && !ExactVersionPattern.IsMatch(request.Version ?? string.Empty))
        {
            throw new InvalidOperationException("Release job version must be patch, minor, major, or x.y.z.");
        }
        if (!IsOneOf(request.Architecture, "x64", "arm64"))
        {
            throw new InvalidOperationException("Release job architecture must be x64 or arm64.");
        }
        // Inclusive range: 30 and 7200 pass, 29 and 7201 fail.
        if (request.CommandTimeoutSeconds is < 30 or > 7200)
        {
            throw new InvalidOperationException("Release job command timeout must be between 30 and 7200 seconds.");
        }
        // Mac jobs must keep the architecture at x64 and any other value is rejected, since only
        // Windows builds pass an architecture to the release tools.
        if (request.Platform == "mac" && !string.Equals(request.Architecture, "x64", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Release job architecture applies only to Windows.");
        }
        // Because notarization is allowed only on Mac, MacNotaryEnvironment can only ever add its
        // variable to Mac commands.
        if (request.RequireNotarization && request.Platform != "mac")
        {
            throw new InvalidOperationException("Notarization can only be requested for a Mac release job.");
        }
        // An empty or whitespace revision skips this check; otherwise it must be 7 to 64 hex
        // characters, so both short and full hashes pass.
        if (!string.IsNullOrWhiteSpace(request.SourceRevision) &&
            !Regex.IsMatch(request.SourceRevision, "^[0-9a-fA-F]{7,64}$", RegexOptions.CultureInvariant))
        {
            throw new InvalidOperationException("Release job source revision must be a Git SHA.");
        }
        // A checkout sync needs a pinned revision; when one is given, the format check above has
        // already accepted it.
        if (request.SynchronizeCheckout && string.IsNullOrWhiteSpace(request.SourceRevision))
        {
            throw new InvalidOperationException("Synchronizing a release checkout requires an exact source revision.");
        }
        // The mobile product builds only on Mac, which is why PreflightCommands adds its
        // prerequisite script only in the Mac branch.
        if (request.Products.Any(product => string.Equals(product, "lanverel-mobile", StringComparison.OrdinalIgnoreCase)) &&
            request.Platform != "mac")
        {
            throw new InvalidOperationException("Lanverel mobile build jobs must target the Mac release machine.");
        }
    }

    /// <summary>
    /// Checks tooling without building: it always starts with dotnet --info, restores each selected
    /// release tool project, then adds platform checks, so a Windows job for two products yields
    /// four commands.
    /// </summary>
    private static IReadOnlyList<ReleaseJobCommand> PreflightCommands(ReleaseJobRequest request)
    {
        var commands = new List<ReleaseJobCommand>
        {
            new("dotnet", new[] { "--info" }, EmptyEnvironment, "Verify the .NET SDK.")
        };
        foreach (string project in ReleaseToolProjectsFor(request))
        {
            commands.Add(new ReleaseJobCommand(
                "dotnet",
                new[] { "restore", project, "--ignore-failed-sources", "--disable-parallel" },
                EmptyEnvironment,
                $"Restore release dependencies for {Path.GetFileNameWithoutExtension(project)}."));
        }
        if (request.Platform == "mac")
        {
            commands.Add(new ReleaseJobCommand("xcodebuild", new[] { "-version" }, EmptyEnvironment, "Verify the selected Xcode installation."));
            if (request.RequireNotarization)
            {
                commands.Add(new ReleaseJobCommand("xcrun", new[] { "notarytool", "--version" }, EmptyEnvironment, "Verify the Apple notarization client."));
            }
            if (request.Products.Any(product => string.Equals(product, "lanverel-mobile", StringComparison.OrdinalIgnoreCase)))
            {
                commands.Add(new ReleaseJobCommand(
                    "pwsh",
                    new[] { "-NoProfile", "-File", "Tools/Test-LanverelMobileRelease.ps1" },
                    EmptyEnvironment,
                    "Check iOS and Android build prerequisites without accepting licenses."));
            }
        }
        else
        {
            // Windows jobs only check that pwsh starts and prints its version.
            commands.Add(new ReleaseJobCommand("pwsh", new[] { "-NoProfile", "-Command", "$PSVersionTable.PSVersion.ToString()" }, EmptyEnvironment, "Verify PowerShell 7 for website deployment."));
        }
        return commands;
    }

    /// <summary>
    /// Maps each product to its release tool project in request order, skips names with no project,
    /// and drops repeated paths ignoring case.
    /// </summary>
    private static IReadOnlyList<string> ReleaseToolProjectsFor(ReleaseJobRequest request)
    {
        var projects = new List<string>();
        foreach (string product in request.Products.Select(product => product.ToLowerInvariant()))
        {
            string? project = product switch
            {
                "lanverel" => "Tools/Lanverel.ReleaseTool/Lanverel.ReleaseTool.csproj",
                "cyrinix" => "Tools/CyriNix.ReleaseTool/CyriNix.ReleaseTool.csproj",
                "vibes" => "Tools/Vibes.ReleaseTool/Vibes.ReleaseTool.csproj",
                "lanverel-mobile" => "Tools/Lanverel.MobileReleaseTool/Lanverel.MobileReleaseTool.csproj",
                _ => null
            };
            if (!string.IsNullOrWhiteSpace(project))
            {
                projects.Add(project);
            }
        }
        return projects.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>
    /// Emits one build command per product in request order; a name matching no case adds nothing,
    /// though Validate has already rejected such names.
    /// </summary>
    private static IReadOnlyList<ReleaseJobCommand> BuildCommands(ReleaseJobRequest request, string repositoryPath)
    {
        string platform = request.Platform;
        var commands = new List<ReleaseJobCommand>();
        foreach (string product in request.Products.Select(p => p.ToLowerInvariant()))
        {
            switch (product)
            {
                case "lanverel":
                    // Arguments after -- go to the release tool: a Windows arm64 job at version
                    // 1.2.3 passes --version 1.2.3 --platform windows --architecture arm64, while
                    // a Mac job omits the architecture pair.
                    commands.Add(new ReleaseJobCommand(
                        "dotnet",
                        new List<string> { "run", "--project", "Tools/Lanverel.ReleaseTool", "--", "--version", request.Version, "--platform", platform }
                            .Concat(WindowsArchitectureArguments(request)).ToArray(),
                        MacNotaryEnvironment(request),
                        $"Build and package Lanverel for {platform}."));
                    break;
                case "cyrinix":
                    commands.Add(new ReleaseJobCommand(
                        "dotnet",
                        new List<string> { "run", "--project", "Tools/CyriNix.ReleaseTool", "--", "--version", request.Version, "--platform", platform }
                            .Concat(WindowsArchitectureArguments(request)).ToArray(),
                        MacNotaryEnvironment(request),
                        $"Build and package CyriNix for {platform}."));
                    break;
                case "vibes":
                    commands.Add(CreateVibesBuildCommand(request, repositoryPath));
                    break;
                case "lanverel-mobile":
                    // The mobile script takes none of the request's values: no version, platform
                    // or notary setting is passed.
                    commands.Add(new ReleaseJobCommand(
                        "pwsh",
                        new[] { "-NoProfile", "-File", "Tools/Build-LanverelMobileRelease.ps1" },
                        EmptyEnvironment,
                        "Build development-signed iOS and debug-signed Android mobile artifacts with a receipt."));
                    break;
            }
        }
        return commands;
    }

    /// <summary>
    /// Adds REQUIRE_NOTARIZATION=1 only when notarization was requested; otherwise the command
    /// shares the common empty environment.
    /// </summary>
    private static IReadOnlyDictionary<string, string> MacNotaryEnvironment(ReleaseJobRequest request)
    {
        if (!request.RequireNotarization)
        {
            return EmptyEnvironment;
        }
        IReadOnlyDictionary<string, string> environment = new Dictionary<string, string>
        {
            ["REQUIRE_NOTARIZATION"] = "1"
        };
        return environment;
    }

    /// <summary>
    /// Windows jobs pass the architecture lowercased; Mac jobs get no architecture arguments.
    /// </summary>
    private static IReadOnlyList<string> WindowsArchitectureArguments(ReleaseJobRequest request)
    {
        return request.Platform == "windows"
            ? new[] { "--architecture", request.Architecture.ToLowerInvariant() }
            : Array.Empty<string>();
    }

    /// <summary>
    /// Looks for the tool project in the real checkout on disk, so the same request can plan
    /// different commands on different machines.
    /// </summary>
    private static ReleaseJobCommand CreateVibesBuildCommand(ReleaseJobRequest request, string repositoryPath)
    {
        string projectPath = Path.Combine(repositoryPath, "Tools", "Vibes.ReleaseTool", "Vibes.ReleaseTool.csproj");
        // Without the tool project, the fallback only compiles the solution in Release
        // configuration and ignores version, platform, architecture and notarization.
        if (!File.Exists(projectPath))
        {
            return new ReleaseJobCommand(
                "dotnet",
                new[] { "build", "Vibes.slnx", "--configuration", "Release" },
                EmptyEnvironment,
                "Build Vibes as a release gate while the Vibes release tool is unavailable in this checkout.");
        }
        return new ReleaseJobCommand(
            "dotnet",
            new List<string> { "run", "--project", "Tools/Vibes.ReleaseTool", "--", "--version", request.Version, "--platform", request.Platform }
                .Concat(WindowsArchitectureArguments(request)).ToArray(),
            MacNotaryEnvironment(request),
            $"Build and package Vibes for {request.Platform}.");
    }

    /// <summary>
    /// Trims the value and compares it ignoring case; null matches none of the choices.
    /// </summary>
    private static bool IsOneOf(string? value, params string[] choices) =>
        choices.Contains(value?.Trim(), StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Null becomes an empty string, so later checks see "" rather than null.
    /// </summary>
    internal static string Normalize(string? value)
    {
        return (value ?? string.Empty).Trim().ToLowerInvariant();
    }
}
