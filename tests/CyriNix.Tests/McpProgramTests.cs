using CyriNix.Mcp;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using Xunit;

namespace CyriNix.Tests;

public class McpProgramTests
{
    [Fact]
    public async Task Lists_the_33_tools_and_answers_not_running_without_a_host()
    {
        var dataDir = Directory.CreateTempSubdirectory("cyrinix-mcp-").FullName;
        try
        {
            await using var client = await McpProgram.ConnectAsync(dataDir);
            var tools = await client.ListToolsAsync();
            Assert.Equal(33, tools.Count);
            Assert.Contains(tools, t => t.Name == "wake_peer");
            Assert.Contains(tools, t => t.Name == "device_maintenance");

            var result = await client.CallToolAsync("list_peers", new Dictionary<string, object?>());
            Assert.Equal(ControlChannelClient.NotRunningJson, Assert.IsType<TextContentBlock>(Assert.Single(result.Content)).Text);
        }
        finally
        {
            Directory.Delete(dataDir, true);
        }
    }
}
