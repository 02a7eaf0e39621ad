using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace CyriNix.Core.Messaging;

/// <summary>One allowlisted script or command an agent may ask this device to run.</summary>
public sealed class JobDefinition
{
    [JsonPropertyName("id")]
    public string Id { get; init; } = string.Empty;

    [JsonPropertyName("displayName")]
    public string DisplayName { get; init; } = string.Empty;

    [JsonPropertyName("description")]
    public string Description { get; init; } = string.Empty;

    /// <summary>Executable plus its fixed arguments. Caller arguments are appended only when allowArguments is true.</summary>
    [JsonPropertyName("command")]
    public string Command { get; init; } = string.Empty;

    [JsonPropertyName("workingDirectory")]
    public string WorkingDirectory { get; init; } = string.Empty;

    [JsonPropertyName("enabled")]
    public bool Enabled { get; init; } = true;

    /// <summary>Hard wall-clock cap in minutes; 0 (default) means run as long as there are signs of life.</summary>
    [JsonPropertyName("timeoutMinutes")]
    public int TimeoutMinutes { get; init; }

    /// <summary>Give up after this many seconds without any output or file growth while the process uses no CPU; 0 means the default of 300 applies.</summary>
    [JsonPropertyName("idleTimeoutSeconds")]
    public int IdleTimeoutSeconds { get; init; }

    [JsonPropertyName("allowArguments")]
    public bool AllowArguments { get; init; }

    [JsonPropertyName("maxArguments")]
    public int MaxArguments { get; init; } = 8;

    /// <summary>When set, the first accepted caller argument selects a .ps1/.sh file in this directory (relative to the working directory) which is then run in place of the fixed command.</summary>
    [JsonPropertyName("scriptDirectory")]
    public string ScriptDirectory { get; init; } = string.Empty;

    /// <summary>Files relative to the working directory that are copied into the handoff directory after the job finishes.</summary>
    [JsonPropertyName("artifacts")]
    public IReadOnlyList<string> Artifacts { get; init; } = [];

    /// <summary>Peers allowed to run this job by their CyriNix device id. Empty means every paired peer.</summary>
    [JsonPropertyName("allowedPeerDeviceIds")]
    public IReadOnlyList<string> AllowedPeerDeviceIds { get; init; } = [];

    /// <summary>Who may trigger this job: paired (default, subject to allowedPeerDeviceIds) or local-only (triggerable locally, never over LAN peers). Unknown values are rejected.</summary>
    [JsonPropertyName("executionAuthority")]
    public string ExecutionAuthority { get; init; } = JobExecutionAuthorities.Paired;

    public bool Matches(string idOrName)
    {
        return !string.IsNullOrWhiteSpace(idOrName)
            && (string.Equals(Id, idOrName.Trim(), StringComparison.OrdinalIgnoreCase)
                || string.Equals(DisplayName, idOrName.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The single authorization hook for job triggers. LAN callers pass their paired peer id;
    /// local triggers pass isLocalExecution = true, which only local-only jobs accept.</summary>
    public bool IsAllowedFor(string? peerDeviceId, bool isLocalExecution = false)
    {
        var authority = JobExecutionAuthorities.Normalize(ExecutionAuthority);
        if (!JobExecutionAuthorities.IsKnown(authority))
        {
            return false;
        }

        if (authority == JobExecutionAuthorities.LocalOnly)
        {
            return isLocalExecution;
        }

        return AllowedPeerDeviceIds.Count == 0
            || (!string.IsNullOrWhiteSpace(peerDeviceId)
                && AllowedPeerDeviceIds.Contains(peerDeviceId, StringComparer.OrdinalIgnoreCase));
    }
}

/// <summary>Values of <see cref="JobDefinition.ExecutionAuthority"/>.</summary>
public static class JobExecutionAuthorities
{
    public const string Paired = "paired";
    public const string LocalOnly = "local-only";

    /// <summary>Missing or blank authority means paired (backward compatible); anything else is kept as-is for validation.</summary>
    public static string Normalize(string? value)
    {
        var text = value?.Trim();
        if (string.IsNullOrEmpty(text) || string.Equals(text, Paired, StringComparison.OrdinalIgnoreCase))
        {
            return Paired;
        }

        return string.Equals(text, LocalOnly, StringComparison.OrdinalIgnoreCase) ? LocalOnly : text;
    }

    public static bool IsKnown(string authority)
        => authority == Paired || authority == LocalOnly;
}

/// <summary>What an agent needs to ask a paired device to run a job; deliberately contains no
/// command lines, paths, or environment values.</summary>
public sealed class JobCapabilityDescriptor
{
    [JsonPropertyName("jobId")]
    public string JobId { get; init; } = string.Empty;

    [JsonPropertyName("displayName")]
    public string DisplayName { get; init; } = string.Empty;

    [JsonPropertyName("description")]
    public string Description { get; init; } = string.Empty;

    /// <summary>True when this device can start the job right now. False with a Status of
    /// peer-not-allowed means the calling peer specifically may not run it;
    /// other statuses (disabled, working-directory-missing, …) describe the device as a whole.</summary>
    [JsonPropertyName("available")]
    public bool Available { get; init; }

    [JsonPropertyName("status")]
    public string Status { get; init; } = string.Empty;

    /// <summary>Hard wall-clock cap in minutes, or 0 when the job has none (run while there are
    /// signs of life).</summary>
    [JsonPropertyName("timeoutMinutes")]
    public int TimeoutMinutes { get; init; }

    /// <summary>Seconds of silence (no output, no file growth, no CPU) before the run is declared
    /// stalled.</summary>
    [JsonPropertyName("idleTimeoutSeconds")]
    public int IdleTimeoutSeconds { get; init; }

    [JsonPropertyName("acceptsArguments")]
    public bool AcceptsArguments { get; init; }

    /// <summary>True when the first caller argument selects a file from <see cref="Scripts"/>.</summary>
    [JsonPropertyName("scriptSelectedByFirstArgument")]
    public bool ScriptSelectedByFirstArgument { get; init; }

    [JsonPropertyName("scripts")]
    public IReadOnlyList<string> Scripts { get; init; } = [];

    /// <summary>True when only certain peers may run this job; the descriptor never names them.</summary>
    [JsonPropertyName("restrictedToSomePeers")]
    public bool RestrictedToSomePeers { get; init; }

    /// <summary>Who may trigger this job; local-only jobs are listed only when local-only jobs are requested.</summary>
    [JsonPropertyName("executionAuthority")]
    public string ExecutionAuthority { get; init; } = JobExecutionAuthorities.Paired;
}

/// <summary>Loads allowlisted jobs from Application Support. The file path is supplied by the app.</summary>
public sealed class JobCatalog
{
    public const string RepoScriptJobPrefix = "repo-script-";
    public const string RepoScriptDirectory = "CyriNix/jobs";
    public const string PeerNotAllowedStatus = "peer-not-allowed";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    private readonly ILogger _logger;
    private readonly Func<IReadOnlyList<Services.RepositoryUpdateTarget>>? _repositoryTargets;

    public JobCatalog(string filePath, ILogger logger, Func<IReadOnlyList<Services.RepositoryUpdateTarget>>? repositoryTargets = null)
    {
        FilePath = filePath;
        _logger = logger;
        _repositoryTargets = repositoryTargets;
    }

    public string FilePath { get; }

    /// <summary>Starter file content. Jobs are disabled until the owner copies one and turns it on.</summary>
    public static string ExampleJson => """
        [
          // CyriNix jobs: allowlisted commands a paired device may ask this computer to run
          // with assign_work(execution_mode = "job", job = "<id>"). Only the id (and, when
          // allowArguments is true, plain arguments) cross the LAN; the command, working directory,
          // and timeout stay here. "command" is tokenized like an agent command (double quotes group
          // arguments) and is never passed to a shell. Paths may use ~, %VAR%, or $VAR. Output streams
          // to Agent Handoff/<job or handoff name>/job.log; files listed in "artifacts" (relative to
          // the working directory) and any stdout line "CYRINIX_ARTIFACT=<path>" are copied there too.
          // A job runs as long as it shows signs of life. "idleTimeoutSeconds" (default 300) is how
          // long it may print nothing and use no CPU before this device stops it; "timeoutMinutes"
          // is an optional hard deadline and 0 means none. The caller can ask for its own values.
          //
          // Every checkout allowlisted under Settings → Peer updates also provides a built-in
          // "repo-script-<checkout id>" job whose first argument names a script in that checkout's
          // CyriNix/jobs folder, so new directives ship as git commits instead of edits here.
          {
            "id": "example-build",
            "displayName": "Example build",
            "description": "Disabled sample. Copy it, set enabled to true, and point it at a real script.",
            "command": "dotnet build CyriNix/CyriNix.Core",
            "workingDirectory": "~/Code/SwarmMarshal",
            "timeoutMinutes": 0,
            "idleTimeoutSeconds": 300,
            "enabled": false,
            "executionAuthority": "paired",
            "allowArguments": false,
            "artifacts": []
          }
        ]
        """;

    public IReadOnlyList<JobDefinition> Load()
    {
        var configured = new List<JobDefinition>();
        try
        {
            if (!File.Exists(FilePath))
            {
                var directory = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(FilePath, ExampleJson, System.Text.Encoding.UTF8);
            }
            else
            {
                var loaded = JsonSerializer.Deserialize<List<JobDefinition>>(File.ReadAllText(FilePath), Json) ?? [];
                configured.AddRange(loaded.Where(job => !string.IsNullOrWhiteSpace(job.Id)));
            }
        }
        catch (Exception error)
        {
            _logger.LogWarning(error, "Could not read CyriNix jobs from {Path}.", FilePath);
        }

        // Built-ins come last so a configured job of the same id always wins.
        foreach (var builtIn in BuiltInJobs())
        {
            if (configured.Any(job => job.Matches(builtIn.Id)))
            {
                continue;
            }

            configured.Add(builtIn);
        }

        return configured;
    }

    private IEnumerable<JobDefinition> BuiltInJobs()
    {
        IReadOnlyList<Services.RepositoryUpdateTarget> targets;
        try
        {
            targets = _repositoryTargets?.Invoke() ?? [];
        }
        catch (Exception error)
        {
            _logger.LogDebug(error, "Repository targets unavailable for built-in jobs.");
            yield break;
        }

        foreach (var target in targets.Where(t => t.Enabled))
        {
            yield return new JobDefinition
            {
                Id = RepoScriptJobPrefix + target.Id,
                DisplayName = "Run a CyriNix/jobs script in " + target.DisplayName,
                Description = $"First argument names a script in {RepoScriptDirectory} inside the allowlisted checkout '{target.DisplayName}' (.ps1 on Windows, .sh on macOS); remaining arguments are passed through. Output and announced artifacts land in Agent Handoff.",
                Command = OperatingSystem.IsWindows() ? WindowsPowerShellRunner() : "/bin/bash",
                WorkingDirectory = target.RepositoryPath,
                TimeoutMinutes = 0,
                Enabled = true,
                AllowArguments = true,
                MaxArguments = 12,
                ScriptDirectory = RepoScriptDirectory,
                AllowedPeerDeviceIds = target.AllowedPeerDeviceIds
            };
        }
    }

    internal static string WindowsPowerShellRunner()
    {
        var onPath = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(dir =>
            {
                try
                {
                    return File.Exists(Path.Combine(dir.Trim('"'), "pwsh.exe"));
                }
                catch
                {
                    return false;
                }
            });

        return onPath ? "pwsh -NoProfile -ExecutionPolicy Bypass -File" : "powershell.exe -NoProfile -ExecutionPolicy Bypass -File";
    }

    public JobDefinition? Find(string idOrName)
        => Load().FirstOrDefault(job => job.Enabled && job.Matches(idOrName));

    /// <summary>Describes available jobs for an agent asking which long-running work this device supports.</summary>
    public IReadOnlyList<JobCapabilityDescriptor> Describe(bool includeLocalOnly = false, string? forPeerDeviceId = null)
    {
        var descriptors = new List<JobCapabilityDescriptor>();

        foreach (var job in Load())
        {
            var authority = JobExecutionAuthorities.Normalize(job.ExecutionAuthority);
            if (!includeLocalOnly
                && (authority == JobExecutionAuthorities.LocalOnly || !JobExecutionAuthorities.IsKnown(authority)))
            {
                continue;
            }

            string status;
            bool available = false;
            string? workingDirectory = null;

            if (!JobExecutionAuthorities.IsKnown(authority))
            {
                status = "execution-authority-invalid";
            }
            else if (!job.Enabled)
            {
                status = "disabled";
            }
            else if (!string.IsNullOrWhiteSpace(forPeerDeviceId) && !job.IsAllowedFor(forPeerDeviceId, false))
            {
                status = PeerNotAllowedStatus;
            }
            else if (string.IsNullOrWhiteSpace(job.Command))
            {
                status = "command-missing";
            }
            else if (!string.IsNullOrWhiteSpace(job.WorkingDirectory)
                && (workingDirectory = AgentPathResolution.ResolveExistingDirectory(job.WorkingDirectory, out _)) is null)
            {
                status = "working-directory-missing";
            }
            else
            {
                status = "ready";
                available = true;
            }

            descriptors.Add(new JobCapabilityDescriptor
            {
                JobId = job.Id,
                DisplayName = string.IsNullOrWhiteSpace(job.DisplayName) ? job.Id : job.DisplayName,
                Description = job.Description,
                Available = available,
                Status = status,
                TimeoutMinutes = Math.Max(0, job.TimeoutMinutes),
                IdleTimeoutSeconds = job.IdleTimeoutSeconds > 0 ? job.IdleTimeoutSeconds : 300,
                AcceptsArguments = job.AllowArguments,
                ScriptSelectedByFirstArgument = !string.IsNullOrWhiteSpace(job.ScriptDirectory),
                Scripts = ListScripts(job, workingDirectory),
                RestrictedToSomePeers = job.AllowedPeerDeviceIds.Count > 0,
                ExecutionAuthority = authority
            });
        }

        return descriptors;
    }

    private static IReadOnlyList<string> ListScripts(JobDefinition job, string? workingDirectory)
    {
        if (string.IsNullOrWhiteSpace(job.ScriptDirectory))
        {
            return [];
        }

        var directory = workingDirectory ?? AgentPathResolution.ResolveExistingDirectory(job.WorkingDirectory, out _);
        if (directory is null)
        {
            return [];
        }

        var scriptDirectory = Path.Combine(directory, job.ScriptDirectory.Replace('/', Path.DirectorySeparatorChar));
        if (!Directory.Exists(scriptDirectory))
        {
            return [];
        }

        var extension = JobAgentHandler.ScriptExtension;
        try
        {
            return Directory.EnumerateFiles(scriptDirectory, "*" + extension)
                .Select(Path.GetFileNameWithoutExtension)
                .Where(name => name is not null && JobAgentHandler.ScriptNamePattern.IsMatch(name))
                .Cast<string>()
                .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch
        {
            return [];
        }
    }
}
