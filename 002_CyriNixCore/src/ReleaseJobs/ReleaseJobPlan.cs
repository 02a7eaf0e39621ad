using System.Text.RegularExpressions;

namespace CyriNix.Core.ReleaseJobs;

public sealed record ReleaseJobPlan(
    ReleaseJobRequest Request,
    string RepositoryPath,
    IReadOnlyList<ReleaseJobCommand> Commands);

public static class ReleaseJobPlanner
{
    private static readonly Regex JobIdPattern = new(
        "^[A-Za-z0-9][A-Za-z0-9._-]{0,80}$",
        RegexOptions.Compiled);

    private static readonly Regex ExactVersionPattern = new(
        @"^\d+\.\d+\.\d+$",
        RegexOptions.Compiled);

    private static readonly IReadOnlyDictionary<string, string> EmptyEnvironment =
        new Dictionary<string, string>();

    public static ReleaseJobPlan Create(
        ReleaseJobRequest request,
        string repositoryPath)
    {
        ArgumentNullException.ThrowIfNull(request);
        Validate(request, repositoryPath);

        IReadOnlyList<ReleaseJobCommand> commands = request.Operation switch
        {
            "preflight" => PreflightCommands(request),
            "build" => BuildCommands(request, repositoryPath),
            _ => throw new InvalidOperationException("Unsupported release job operation: " + request.Operation)
        };

        return new ReleaseJobPlan(request, System.IO.Path.GetFullPath(repositoryPath), commands);
    }

    public static void Validate(ReleaseJobRequest request, string repositoryPath)
    {
        if (request.SchemaVersion is not 1 and not 2)
        {
            throw new InvalidOperationException(
                $"Unsupported release job schema version: {request.SchemaVersion}.");
        }

        if (!JobIdPattern.IsMatch(request.JobId ?? string.Empty))
        {
            throw new InvalidOperationException(
                "Release job id must be 1-81 letters, digits, dots, underscores, or hyphens.");
        }

        if (string.Equals(
            request.Operation,
            "publish",
            StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(
                "Paired release workers are build-only. Website publication must run explicitly " +
                "on the assigning controller after it receives and verifies every artifact.");
        }

        if (!IsOneOf(request.Operation, "preflight", "build"))
        {
            throw new InvalidOperationException(
                "Release worker operation must be preflight or build.");
        }

        if (!IsOneOf(request.Platform, "mac", "windows"))
        {
            throw new InvalidOperationException("Release job platform must be mac or windows.");
        }

        if (string.IsNullOrWhiteSpace(repositoryPath) ||
            !Directory.Exists(repositoryPath))
        {
            throw new DirectoryNotFoundException(
                "Release job repository path does not exist.");
        }

        if (!File.Exists(Path.Combine(repositoryPath, "MEMORY.md")) ||
            !Directory.Exists(Path.Combine(repositoryPath, "Tools")))
        {
            throw new InvalidOperationException(
                "Release job repository path is not a Lanverel checkout.");
        }

        if (request.Products.Count == 0)
        {
            throw new InvalidOperationException("Release jobs must select at least one product.");
        }

        foreach (string product in request.Products)
        {
            if (!IsOneOf(product, "lanverel", "cyrinix", "vibes", "lanverel-mobile"))
            {
                throw new InvalidOperationException(
                    "Release jobs can select only lanverel, cyrinix, vibes, or lanverel-mobile.");
            }
        }

        if (request.Products.Distinct(StringComparer.OrdinalIgnoreCase).Count() !=
            request.Products.Count)
        {
            throw new InvalidOperationException(
                "Release job products must not contain duplicates.");
        }

        if (!IsOneOf(request.Version, "patch", "minor", "major") &&
            !ExactVersionPattern.IsMatch(request.Version ?? string.Empty))
        {
            throw new InvalidOperationException(
                "Release job version must be patch, minor, major, or x.y.z.");
        }

        if (!IsOneOf(request.Architecture, "x64", "arm64"))
        {
            throw new InvalidOperationException(
                "Release job architecture must be x64 or arm64.");
        }

        if (request.CommandTimeoutSeconds is < 30 or > 7200)
        {
            throw new InvalidOperationException(
                "Release job command timeout must be between 30 and 7200 seconds.");
        }

        if (request.Platform == "mac" &&
            !string.Equals(request.Architecture, "x64", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(
                "Release job architecture applies only to Windows.");
        }

        if (request.RequireNotarization && request.Platform != "mac")
        {
            throw new InvalidOperationException(
                "Notarization can only be requested for a Mac release job.");
        }

        if (!string.IsNullOrWhiteSpace(request.SourceRevision) &&
            !Regex.IsMatch(
                request.SourceRevision,
                "^[0-9a-fA-F]{7,64}$",
                RegexOptions.CultureInvariant))
        {
            throw new InvalidOperationException(
                "Release job source revision must be a Git SHA.");
        }

        if (request.SynchronizeCheckout && string.IsNullOrWhiteSpace(request.SourceRevision))
        {
            throw new InvalidOperationException(
                "Synchronizing a release checkout requires an exact source revision.");
        }

        if (request.Products.Any(product =>
                string.Equals(product, "lanverel-mobile", StringComparison.OrdinalIgnoreCase)) &&
            request.Platform != "mac")
        {
            throw new InvalidOperationException(
                "Lanverel mobile build jobs must target the Mac release machine.");
        }
    }

    private static IReadOnlyList<ReleaseJobCommand> PreflightCommands(
        ReleaseJobRequest request)
    {
        var commands = new List<ReleaseJobCommand>
        {
            new("dotnet", ["--info"], EmptyEnvironment, "Verify the .NET SDK.")
        };

        foreach (string project in ReleaseToolProjectsFor(request))
        {
            commands.Add(new ReleaseJobCommand(
                "dotnet",
                ["restore", project, "--ignore-failed-sources", "--disable-parallel"],
                EmptyEnvironment,
                "Restore release dependencies for " + System.IO.Path.GetFileNameWithoutExtension(project) + "."));
        }

        if (request.Platform == "mac")
        {
            commands.Add(new ReleaseJobCommand(
                "xcodebuild",
                ["-version"],
                EmptyEnvironment,
                "Verify the selected Xcode installation."));

            if (request.RequireNotarization)
            {
                commands.Add(new ReleaseJobCommand(
                    "xcrun",
                    ["notarytool", "--version"],
                    EmptyEnvironment,
                    "Verify the Apple notarization client."));
            }

            if (request.Products.Any(product =>
                    string.Equals(product, "lanverel-mobile", StringComparison.OrdinalIgnoreCase)))
            {
                commands.Add(new ReleaseJobCommand(
                    "pwsh",
                    ["-NoProfile", "-File", "Tools/Test-LanverelMobileRelease.ps1"],
                    EmptyEnvironment,
                    "Check iOS and Android build prerequisites without accepting licenses."));
            }
        }
        else
        {
            commands.Add(new ReleaseJobCommand(
                "pwsh",
                ["-NoProfile", "-Command", "$PSVersionTable.PSVersion.ToString()"],
                EmptyEnvironment,
                "Verify PowerShell 7 for website deployment."));
        }

        return commands;
    }

    private static IReadOnlyList<string> ReleaseToolProjectsFor(
        ReleaseJobRequest request)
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

        return projects
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private static IReadOnlyList<ReleaseJobCommand> BuildCommands(
        ReleaseJobRequest request,
        string repositoryPath)
    {
        string platform = request.Platform;
        var commands = new List<ReleaseJobCommand>();
        foreach (string product in request.Products.Select(p => p.ToLowerInvariant()))
        {
            switch (product)
            {
                case "lanverel":
                    commands.Add(new ReleaseJobCommand(
                        "dotnet",
                        new List<string>
                        {
                            "run", "--project",
                            "Tools/Lanverel.ReleaseTool", "--",
                            "--version", request.Version,
                            "--platform", platform
                        }.Concat(WindowsArchitectureArguments(request)).ToArray(),
                        MacNotaryEnvironment(request),
                        $"Build and package Lanverel for {platform}."));
                    break;
                case "cyrinix":
                    commands.Add(new ReleaseJobCommand(
                        "dotnet",
                        new List<string>
                        {
                            "run", "--project",
                            "Tools/CyriNix.ReleaseTool", "--",
                            "--version", request.Version,
                            "--platform", platform
                        }.Concat(WindowsArchitectureArguments(request)).ToArray(),
                        MacNotaryEnvironment(request),
                        $"Build and package CyriNix for {platform}."));
                    break;
                case "vibes":
                    commands.Add(CreateVibesBuildCommand(request, repositoryPath));
                    break;
                case "lanverel-mobile":
                    commands.Add(new ReleaseJobCommand(
                        "pwsh",
                        [
                            "-NoProfile",
                            "-File",
                            "Tools/Build-LanverelMobileRelease.ps1"
                        ],
                        EmptyEnvironment,
                        "Build development-signed iOS and debug-signed Android mobile artifacts with a receipt."));
                    break;
            }
        }

        return commands;
    }

    private static IReadOnlyDictionary<string, string> MacNotaryEnvironment(
        ReleaseJobRequest request)
    {
        if (!request.RequireNotarization)
        {
            return EmptyEnvironment;
        }

        return new Dictionary<string, string>
        {
            ["REQUIRE_NOTARIZATION"] = "1"
        };
    }

    private static IReadOnlyList<string> WindowsArchitectureArguments(
        ReleaseJobRequest request)
    {
        return request.Platform is "windows"
            ? ["--architecture", request.Architecture.ToLowerInvariant()]
            : Array.Empty<string>();
    }

    private static ReleaseJobCommand CreateVibesBuildCommand(
        ReleaseJobRequest request,
        string repositoryPath)
    {
        string releaseTool = Path.Combine(
            repositoryPath,
            "Tools",
            "Vibes.ReleaseTool",
            "Vibes.ReleaseTool.csproj");

        if (!File.Exists(releaseTool))
        {
            return new ReleaseJobCommand(
                "dotnet",
                ["build", "Vibes.slnx", "--configuration", "Release"],
                EmptyEnvironment,
                "Build Vibes as a release gate while the Vibes release tool is unavailable in this checkout.");
        }

        return new ReleaseJobCommand(
            "dotnet",
            new List<string>
            {
                "run", "--project",
                "Tools/Vibes.ReleaseTool", "--",
                "--version", request.Version,
                "--platform", request.Platform
            }.Concat(WindowsArchitectureArguments(request)).ToArray(),
            MacNotaryEnvironment(request),
            $"Build and package Vibes for {request.Platform}.");
    }

    private static bool IsOneOf(string value, params string[] choices)
    {
        return choices.Contains(value?.Trim(), StringComparer.OrdinalIgnoreCase);
    }
}
