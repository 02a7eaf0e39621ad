/*
 * Starts the built CyriNix.Mcp program as a process and connects to it over stdio with the MCP
 * client, the way an agent runs it.
 */
using ModelContextProtocol.Client;

namespace CyriNix.Tests;

internal static class McpProgram
{
    /// <summary>The CyriNix.Mcp.dll that the test project's build placed beside the MCP project's output.</summary>
    public static string DllPath
    {
        get
        {
            var config = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name; // bin/<config>/net10.0
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "CyriNix.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'))!;
            return Path.Combine(root, "001_CyriNixMcp", "bin", config, "net10.0", "CyriNix.Mcp.dll");
        }
    }

    public static Task<McpClient> ConnectAsync(string dataDirectory) =>
        McpClient.CreateAsync(new StdioClientTransport(new StdioClientTransportOptions
        {
            Name = "CyriNix",
            Command = "dotnet",
            Arguments = [DllPath, "--data-dir", dataDirectory],
        }));
}
