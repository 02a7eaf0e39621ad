/*
 * Runs C# programs through `CyriNix.Mcp --run-csharp` as a process, one JSON request on standard input, the way the
 * C# lane starts it: output and exit code, bad requests, the tier checks, errors, and the idle watchdog.
 */
using System.Diagnostics;
using System.Text.Json;
using SwarmCore.Scripting;
using Xunit;

namespace CyriNix.Tests;

public class CSharpRunnerTests
{
    private static async Task<(int Code, string Out, string Err)> RunAsync(string stdin)
    {
        var start = new ProcessStartInfo("dotnet", [McpProgram.DllPath, "--run-csharp"])
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        await process.StandardInput.WriteAsync(stdin);
        process.StandardInput.Close();
        await process.WaitForExitAsync(new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token);
        return (process.ExitCode, await output, await error);
    }

    private static async Task<(int Code, string Out, string Err)> RunAsync(string source, string tier, Action<string>? check = null,
        int idleTimeoutSeconds = 0, params string[] arguments)
    {
        var dir = Directory.CreateTempSubdirectory("cyrinix-csharp-").FullName;
        try
        {
            var result = await RunAsync(JsonSerializer.Serialize(new CSharpProgramRequest
            {
                Source = source, Tier = tier, ArtifactDirectory = dir, Arguments = arguments, IdleTimeoutSeconds = idleTimeoutSeconds,
            }, CSharpProgramRunner.JsonOptions));
            check?.Invoke(dir);
            return result;
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public async Task Runs_a_program_with_its_arguments_and_returns_output_and_exit_code()
    {
        var (code, output, _) = await RunAsync(
            """Console.WriteLine(string.Join("+", Swarm.Args)); Swarm.Progress("half way"); return args.Length;""",
            CSharpProgramRequest.ReadOnlyTier, arguments: ["one", "two words"]);
        Assert.Equal(2, code);
        Assert.Contains("one+two words", output);
        Assert.Contains("CYRINIX_PROGRESS=half way", output);
    }

    [Theory]
    [InlineData("{ not json")]
    [InlineData("null")]
    [InlineData("""{"source":" "}""")]
    public async Task A_malformed_request_exits_64(string request) => Assert.Equal(64, (await RunAsync(request)).Code);

    [Theory]
    [InlineData("""File.WriteAllText("out.txt", "x");""", "read-only", 77, "writing files is not allowed in the read-only tier")]
    [InlineData("""System.Diagnostics.Process.Start("true");""", "read-write", 77, "starting processes is not allowed in any tier")]
    [InlineData("""Console.WriteLine(missing);""", "read-write", 65, "CS0103")]
    [InlineData("""throw new InvalidOperationException("boom");""", "read-only", 70, "boom")]
    public async Task Refused_broken_and_failing_programs_exit_with_their_own_codes(string source, string tier, int expected, string reason)
    {
        var (code, _, error) = await RunAsync(source, tier, dir => Assert.False(File.Exists(Path.Combine(dir, "out.txt"))));
        Assert.Equal(expected, code);
        Assert.Contains(reason, error);
    }

    [Fact]
    public async Task A_read_write_program_writes_and_stages_an_artifact_in_its_folder()
    {
        var staged = "";
        var (code, output, error) = await RunAsync("""File.WriteAllText("out.txt", "made"); Swarm.Artifact("out.txt");""",
            CSharpProgramRequest.ReadWriteTier, dir => Assert.Equal("made", File.ReadAllText(staged = Path.Combine(dir, "out.txt"))));
        Assert.True(code == 0, error);
        Assert.Contains("CYRINIX_ARTIFACT=" + staged, output);
    }

    [Fact]
    public async Task A_program_that_hangs_without_output_is_stopped_at_its_idle_timeout()
    {
        var watch = Stopwatch.StartNew();
        var (code, _, error) = await RunAsync("Thread.Sleep(Timeout.Infinite);", CSharpProgramRequest.ReadOnlyTier, idleTimeoutSeconds: 2);
        Assert.Equal(CSharpProgramRunner.StoppedExitCode, code);
        Assert.Contains("idle timeout", error);
        Assert.InRange(watch.Elapsed.TotalSeconds, 2, 30);
    }
}
