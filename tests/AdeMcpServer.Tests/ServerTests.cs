using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;

namespace AdeMcpServer.Tests;

public class ServerTests
{
    // Starts the built server and calls it over stdio, as an MCP client does.
    [Fact]
    public async Task Server_ListsToolsAndAnswersOverStdio()
    {
        var transport = new StdioClientTransport(new StdioClientTransportOptions
        {
            Name = "AdeMcpServer",
            Command = "dotnet",
            Arguments = [Path.Combine(AppContext.BaseDirectory, "AdeMcpServer.dll")]
        });
        await using McpClient client = await McpClient.CreateAsync(transport);

        Assert.Equal(12, (await client.ListToolsAsync()).Count);
        CallToolResult result = await client.CallToolAsync("CreateModel", new Dictionary<string, object?> { ["modelName"] = "M" });
        Assert.Equal("Model 'M' created successfully.", Assert.IsType<TextContentBlock>(Assert.Single(result.Content)).Text);
    }
}
