/*
 * Two CyriNix hosts, A and B, started as the tray app starts its host once the licence gate has let
 * it through: each with its own temp data directory, shared and drop folders, the clipboard and
 * desktop stand-ins, the MCP bridge on, and every address beyond this machine (discovery beacons,
 * Wake-on-LAN) pointed at 127.0.0.1. B pairs with A by code through the hosts' pairing services.
 * Each host's control channel is driven by the real CyriNix.Mcp program over stdio, as an agent
 * drives it, or by plain HTTP for the routes no tool calls. Opens sockets: run inside
 * `unshare -n sh -c 'ip link set lo up && dotnet test ...'`. Test classes share one pair through
 * IClassFixture; a subclass may change the hosts' options through Configure.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using CyriNix.Core.Control;
using CyriNix.Core.Protocol;
using CyriNix.Core.Services;
using CyriNix.StandIns;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using Xunit;

namespace CyriNix.Tests;

/// <summary>One started host with its folders, stand-ins and (once connected) its MCP program.</summary>
public sealed class HostDevice : IAsyncDisposable
{
    private static readonly HttpClient Http = new();
    private McpClient? _mcp;

    public string Root { get; } = Directory.CreateTempSubdirectory("cyrinix-host-").FullName;
    public string DataDirectory => Path.Combine(Root, "data");
    public string Shared => Path.Combine(Root, "Shared");
    public string Drop => Path.Combine(Root, "Downloads");
    public InMemoryClipboard Clipboard { get; }
    public InMemoryDesktop Desktop { get; } = new();
    /// <summary>Answers this host's file-serve approvals, as the tray app's prompt does (deny unless told).</summary>
    public FileTransferTests.TestApprover Approver { get; } = new();
    public CyriNixHost Host { get; private set; } = null!;
    public string Id => Host.LocalDeviceId;

    private HostDevice(string name, Action<CyriNixHostOptions>? configure)
    {
        Clipboard = new InMemoryClipboard(() => (Host.LocalDeviceId, Host.LocalDisplayName));
        var options = new CyriNixHostOptions
        {
            DataDirectory = DataDirectory,
            Platform = "linux",
            DefaultDisplayName = name,
            FileDropFolder = Drop,
            DefaultSharedFolder = Shared,
            SyncedRootFolder = Path.Combine(Root, "Synced"),
            EnableMcpBridgeByDefault = true,
            DesktopAutomationFactory = () => Desktop,
            DiscoveryTarget = new IPEndPoint(IPAddress.Loopback, CyriNixProtocol.DiscoveryPort),
            WakeOnLanTarget = new IPEndPoint(IPAddress.Loopback, 9),
        };
        configure?.Invoke(options);
        Host = new CyriNixHost(options, Clipboard, NullLoggerFactory.Instance, Approver);
    }

    public static async Task<HostDevice> StartAsync(string name, Action<CyriNixHostOptions>? configure = null)
    {
        var device = new HostDevice(name, configure);
        await device.Host.StartAsync(CancellationToken.None);
        await device.Clipboard.StartAsync(CancellationToken.None);
        return device;
    }

    /// <summary>Writes a file under this device's root and returns its path.</summary>
    public string Write(string relative, string text)
    {
        var path = Path.Combine(Root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>Calls one MCP tool through this host's CyriNix.Mcp program and parses its text answer.</summary>
    public async Task<JsonElement> CallAsync(string tool, Dictionary<string, object?>? arguments = null)
    {
        _mcp ??= await McpProgram.ConnectAsync(DataDirectory);
        var result = await _mcp.CallToolAsync(tool, arguments ?? []);
        return JsonDocument.Parse(Assert.IsType<TextContentBlock>(Assert.Single(result.Content)).Text).RootElement;
    }

    /// <summary>Polls get_transfer_status until the transfer is terminal (10 s at most); returns its last status.</summary>
    public async Task<JsonElement> TransferFinishedAsync(string transferId)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(10); ; await Task.Delay(50))
        {
            var status = await CallAsync("get_transfer_status", new() { ["transfer_id"] = transferId });
            if (status.GetProperty("isTerminal").GetBoolean() || DateTime.UtcNow > deadline) return status;
        }
    }

    /// <summary>A string field of an answer; an answer without it (an error) fails the test showing the whole answer.</summary>
    public static string Text(JsonElement answer, string name) =>
        answer.TryGetProperty(name, out var value) ? value.GetString()! : throw new Xunit.Sdk.XunitException(answer.ToString());

    /// <summary>One request on this host's control channel, with its bearer token unless told otherwise.</summary>
    public async Task<(HttpStatusCode Status, JsonElement Body)> HttpAsync(HttpMethod method, string path, object? body = null, bool withToken = true)
    {
        var token = LocalControlToken.Read(DataDirectory)!;
        using var request = new HttpRequestMessage(method, $"http://127.0.0.1:{token.Port}{path}");
        if (withToken) request.Headers.Authorization = new("Bearer", token.Token);
        if (body is not null) request.Content = JsonContent.Create(body);
        using var response = await Http.SendAsync(request);
        return (response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
    }

    /// <summary>Stops the host (and its MCP program) as the tray app does on quit; safe to call twice.</summary>
    public async Task StopAsync()
    {
        if (_mcp is not null) await _mcp.DisposeAsync();
        _mcp = null;
        if (Host is not null) await Host.DisposeAsync();
        Host = null!;
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync();
        SqliteConnection.ClearAllPools();
        try { Directory.Delete(Root, recursive: true); } catch (IOException) { }
    }

    /// <summary>Waits until the condition holds (checked every 50 ms), failing after the timeout.</summary>
    public static async Task Until(Func<bool> condition, int seconds = 10)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out waiting");
            await Task.Delay(50);
        }
    }
}

/// <summary>Hosts A and B, started and paired once per test class.</summary>
public class TwoHosts : IAsyncLifetime
{
    public HostDevice A { get; private set; } = null!;
    public HostDevice B { get; private set; } = null!;

    /// <summary>Changes both hosts' options before they are built.</summary>
    protected virtual void Configure(CyriNixHostOptions options) { }

    public async Task InitializeAsync()
    {
        A = await HostDevice.StartAsync("A", Configure);
        B = await HostDevice.StartAsync("B", Configure);
        var code = A.Host.Pairing.StartAdvertising();
        await B.Host.Pairing.PairAsync("127.0.0.1", A.Host.PairingListener.ActualPort, code);
        await HostDevice.Until(() => A.Host.Peers.Get(B.Id) is not null);
    }

    public async Task DisposeAsync()
    {
        await A.DisposeAsync();
        await B.DisposeAsync();
    }
}
