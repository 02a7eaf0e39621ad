/*
 * Runs C# programs through `CyriNix.Mcp --run-csharp` as a process, one JSON request on standard input, the way the
 * C# lane starts it: output and exit code, and the requests the program itself refuses.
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

    [Fact]
    public async Task Runs_a_program_with_its_arguments_and_returns_output_and_exit_code()
    {
        var (code, output, _) = await RunAsync(JsonSerializer.Serialize(new CSharpProgramRequest
        {
            Source = """Console.WriteLine(string.Join("+", Swarm.Args)); Swarm.Progress("half way"); return args.Length;""",
            Tier = CSharpProgramRequest.ReadOnlyTier, Arguments = ["one", "two words"],
        }, CSharpProgramRunner.JsonOptions));
        Assert.Equal(2, code);
        Assert.Contains("one+two words", output);
        Assert.Contains("CYRINIX_PROGRESS=half way", output);
    }

    [Theory]
    [InlineData("{ not json")]
    [InlineData("null")]
    public async Task A_malformed_or_empty_request_exits_64(string request) => Assert.Equal(64, (await RunAsync(request)).Code);
}
