/*
 * Stands in for SwarmCore.Scripting.CSharpProgramRunner of the maker's SwarmCore library (not available). It is
 * what `CyriNix.Mcp --run-csharp` runs, already in a process of its own: it compiles the request's C# program with
 * Roslyn against the running framework's assemblies, together with a `Swarm` helper class, refuses what the
 * request's tier does not allow (CSharpProgramPolicy), then runs the program in a collectible load context with its
 * Console output going to the given writers. A watchdog stops the run at the hard deadline, or once the program has
 * neither printed nor used CPU for the idle window; as threads of this process cannot be stopped, the process then
 * exits. Lines the parent picks up: "CYRINIX_ARTIFACT=<path>" (the jobs' artifact marker) for each file staged with
 * Swarm.Artifact and "CYRINIX_PROGRESS=<note>" for Swarm.Progress.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace SwarmCore.Scripting;

/// <summary>Compiles and runs one C# program within its tier and timeouts, and returns its exit code.</summary>
public static class CSharpProgramRunner
{
    /// <summary>The request could not be used (no source).</summary>
    public const int InvalidRequestExitCode = 64;
    /// <summary>The program did not compile; the diagnostics went to stderr.</summary>
    public const int CompileErrorExitCode = 65;
    /// <summary>The program threw; its exception went to stderr.</summary>
    public const int ProgramFailedExitCode = 70;
    /// <summary>The program uses something its tier does not allow; the reason went to stderr.</summary>
    public const int RefusedExitCode = 77;
    /// <summary>The program was stopped at its deadline or idle timeout, or the run was cancelled.</summary>
    public const int StoppedExitCode = 124;
    /// <summary>Prefix of the stdout line announcing a staged artifact (shared with jobs).</summary>
    public const string ArtifactMarker = "CYRINIX_ARTIFACT=";
    /// <summary>Prefix of the stdout line carrying a progress note.</summary>
    public const string ProgressMarker = "CYRINIX_PROGRESS=";

    private const int DefaultIdleTimeoutSeconds = 300;
    private static readonly TimeSpan CpuActivity = TimeSpan.FromMilliseconds(10);
    private static readonly CSharpParseOptions ParseOptions = new(LanguageVersion.Latest);

    /// <summary>JSON options of the request on standard input (web defaults: camelCase, case-insensitive).</summary>
    public static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    // The helper every program gets, with the implicit usings of a console project.
    private const string SwarmSource = """
        global using System;
        global using System.Collections.Generic;
        global using System.IO;
        global using System.Linq;
        global using System.Net.Http;
        global using System.Threading;
        global using System.Threading.Tasks;

        /// <summary>What CyriNix gives a C# program: its arguments, its artifact folder, artifacts and progress.</summary>
        public static class Swarm
        {
            public static string[] Args { get; } = new string[] { ARGS };
            public static string ArtifactDir { get; } = DIR;

            /// <summary>Stages a file into ArtifactDir (copying it when it lies elsewhere) and announces it.</summary>
            public static string Artifact(string path)
            {
                var full = Path.GetFullPath(path);
                if (!File.Exists(full)) throw new FileNotFoundException("Swarm.Artifact: no such file", full);
                var inside = full.StartsWith(Path.TrimEndingDirectorySeparator(ArtifactDir) + Path.DirectorySeparatorChar, StringComparison.Ordinal);
                var staged = inside ? full : Path.Combine(ArtifactDir, Path.GetFileName(full));
                if (!inside) File.Copy(full, staged, overwrite: true);
                Console.WriteLine(ARTIFACT + staged);
                return staged;
            }

            /// <summary>Reports a one-line progress note.</summary>
            public static void Progress(string note) => Console.WriteLine(PROGRESS + (note ?? "").ReplaceLineEndings(" "));
        }
        """;

    /// <summary>Runs the request's program and returns its exit code, or one of the codes above.</summary>
    public static async Task<int> RunAsync(CSharpProgramRequest request, TextWriter stdout, TextWriter stderr, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(request.Source))
        {
            await stderr.WriteLineAsync("[csharp] the request holds no program source.").ConfigureAwait(false);
            return InvalidRequestExitCode;
        }

        var readWrite = string.Equals(request.Tier, CSharpProgramRequest.ReadWriteTier, StringComparison.OrdinalIgnoreCase);
        var args = request.Arguments?.ToArray() ?? [];
        var artifactDir = Path.GetFullPath(string.IsNullOrWhiteSpace(request.ArtifactDirectory) ? "." : request.ArtifactDirectory);
        Directory.CreateDirectory(artifactDir);

        var program = CSharpSyntaxTree.ParseText(request.Source, ParseOptions, "program.cs");
        // One pass, so no value is searched again for placeholders.
        var swarm = Regex.Replace(SwarmSource, @"\b(ARGS|DIR|ARTIFACT|PROGRESS)\b", match => match.Value switch
        {
            "ARGS" => string.Join(", ", args.Select(Literal)),
            "DIR" => Literal(artifactDir),
            "ARTIFACT" => Literal(ArtifactMarker),
            _ => Literal(ProgressMarker),
        });
        var compilation = CSharpCompilation.Create("CSharpProgram",
            [program, CSharpSyntaxTree.ParseText(swarm, ParseOptions, "swarm.cs")], FrameworkReferences(),
            new CSharpCompilationOptions(OutputKind.ConsoleApplication, allowUnsafe: true, optimizationLevel: OptimizationLevel.Release));
        using var image = new MemoryStream();
        var emitted = compilation.Emit(image);
        if (!emitted.Success)
        {
            foreach (var error in emitted.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error))
            {
                await stderr.WriteLineAsync(error.ToString()).ConfigureAwait(false);
            }
            return CompileErrorExitCode;
        }
        if (CSharpProgramPolicy.Check(compilation.GetSemanticModel(program), readWrite) is { } refusal)
        {
            await stderr.WriteLineAsync("[csharp] refused: " + refusal).ConfigureAwait(false);
            return RefusedExitCode;
        }

        var watchdog = new Watchdog();
        var (savedOut, savedError, savedDirectory) = (Console.Out, Console.Error, Environment.CurrentDirectory);
        var context = new AssemblyLoadContext("csharp-program", isCollectible: true);
        try
        {
            Console.SetOut(new ActivityWriter(stdout, watchdog));
            Console.SetError(new ActivityWriter(stderr, watchdog));
            Environment.CurrentDirectory = artifactDir;
            image.Position = 0;
            var entry = context.LoadFromStream(image).EntryPoint!;
            object?[]? parameters = entry.GetParameters().Length == 0 ? null : [args];
            var run = Task.Factory.StartNew(() => entry.Invoke(null, BindingFlags.DoNotWrapExceptions, null, parameters, null),
                CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            if (await watchdog.WatchAsync(run, request, ct).ConfigureAwait(false) is { } stopped)
            {
                await stderr.WriteLineAsync("[csharp] " + stopped).ConfigureAwait(false);
                await stdout.FlushAsync().ConfigureAwait(false);
                await stderr.FlushAsync().ConfigureAwait(false);
                Environment.Exit(StoppedExitCode);
            }
            return await run.ConfigureAwait(false) is int code ? code : 0;
        }
        catch (Exception ex)
        {
            await stderr.WriteLineAsync($"[csharp] the program failed: {ex.GetType().FullName}: {ex.Message}").ConfigureAwait(false);
            return ProgramFailedExitCode;
        }
        finally
        {
            Console.SetOut(savedOut);
            Console.SetError(savedError);
            Environment.CurrentDirectory = savedDirectory;
            context.Unload();
        }
    }

    private static string Literal(string value) => SymbolDisplay.FormatLiteral(value, quote: true);

    // The running framework's own assemblies (the trusted platform assemblies in its folder, not the app's).
    private static MetadataReference[] FrameworkReferences()
    {
        var frameworkDir = Path.GetDirectoryName(typeof(object).Assembly.Location);
        return ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator)
            .Where(path => string.Equals(Path.GetDirectoryName(path), frameworkDir, StringComparison.Ordinal))
            .Select(path => (MetadataReference)MetadataReference.CreateFromFile(path))
            .ToArray();
    }

    /// <summary>Tells when the program last printed or used CPU, and stops the run past either timeout.</summary>
    private sealed class Watchdog
    {
        private long _lastActivity = Environment.TickCount64;

        public void Touch() => Volatile.Write(ref _lastActivity, Environment.TickCount64);

        /// <summary>Waits for the run; returns why it must be stopped, or null once it ended.</summary>
        public async Task<string?> WatchAsync(Task run, CSharpProgramRequest request, CancellationToken ct)
        {
            var idleSeconds = request.IdleTimeoutSeconds > 0 ? request.IdleTimeoutSeconds : DefaultIdleTimeoutSeconds;
            var started = Environment.TickCount64;
            var cpu = Process.GetCurrentProcess().TotalProcessorTime;
            while (true)
            {
                await Task.WhenAny(run, Task.Delay(250, ct)).ConfigureAwait(false);
                if (run.IsCompleted)
                {
                    return null;
                }
                if (ct.IsCancellationRequested)
                {
                    return "stopped: the run was cancelled.";
                }
                var used = Process.GetCurrentProcess().TotalProcessorTime;
                if (used - cpu >= CpuActivity)
                {
                    Touch();
                }
                cpu = used;
                var now = Environment.TickCount64;
                if (request.TimeoutSeconds > 0 && now - started >= request.TimeoutSeconds * 1000L)
                {
                    return $"stopped: the {request.TimeoutSeconds} s deadline has passed (timeout).";
                }
                if (now - Volatile.Read(ref _lastActivity) >= idleSeconds * 1000L)
                {
                    return $"stopped: no output and no CPU use for {idleSeconds} s (idle timeout).";
                }
            }
        }
    }

    /// <summary>Passes the program's Console output through and tells the watchdog about it.</summary>
    private sealed class ActivityWriter(TextWriter inner, Watchdog watchdog) : TextWriter
    {
        public override Encoding Encoding => inner.Encoding;

        public override void Write(char value)
        {
            inner.Write(value);
            watchdog.Touch();
        }

        public override void Write(string? value)
        {
            inner.Write(value);
            watchdog.Touch();
        }

        public override void Write(char[] buffer, int index, int count)
        {
            inner.Write(buffer, index, count);
            watchdog.Touch();
        }

        public override void Flush() => inner.Flush();
    }
}
