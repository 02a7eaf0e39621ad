using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyriNix.Core.Control;

/// <summary>
/// Secret shared between the daemon and same-user tools (the MCP server, CLIs) over the loopback
/// control channel. Anything running as the user can read it off disk; that is the intended trust
/// boundary for local automation — it only proves the caller is already this user's software.
/// </summary>
public sealed class LocalControlToken
{
    /// <summary>File name inside the daemon data directory.</summary>
    public const string FileName = "control-token.json";

    [JsonPropertyName("token")] public string Token { get; init; } = string.Empty;
    [JsonPropertyName("port")] public int Port { get; init; }
    [JsonPropertyName("pid")] public int Pid { get; init; }

    public static string PathFor(string dataDirectory) => Path.Combine(dataDirectory, FileName);

    /// <summary>Write a fresh token and return it. Overwrites any stale file from a prior run.</summary>
    public static LocalControlToken CreateAndPersist(string dataDirectory, int port)
    {
        Directory.CreateDirectory(dataDirectory);
        var token = new LocalControlToken
        {
            Token = Base64Url(RandomNumberGenerator.GetBytes(32)),
            Port = port,
            Pid = Environment.ProcessId,
        };

        var path = PathFor(dataDirectory);
        if (File.Exists(path)) File.Delete(path);
        var options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
        if (!OperatingSystem.IsWindows()) options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
        using (var stream = new FileStream(path, options))
        using (var writer = new StreamWriter(stream))
        {
            writer.Write(JsonSerializer.Serialize(token));
        }
        TryRestrictPermissions(path);
        return token;
    }

    /// <summary>Read the daemon's published token, or <c>null</c> when no daemon has written one.</summary>
    public static LocalControlToken? Read(string dataDirectory)
    {
        var path = PathFor(dataDirectory);
        if (!File.Exists(path)) return null;
        try
        {
            return JsonSerializer.Deserialize<LocalControlToken>(File.ReadAllText(path));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Best-effort removal on clean shutdown.</summary>
    public static void Delete(string dataDirectory)
    {
        try
        {
            var path = PathFor(dataDirectory);
            if (File.Exists(path)) File.Delete(path);
        }
        catch
        {
        }
    }

    private static void TryRestrictPermissions(string path)
    {
        // On Unix make it user-read-only. On Windows pick up the per-user profile ACL.
        if (OperatingSystem.IsWindows()) return;
        try
        {
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
        catch
        {
        }
    }

    private static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
