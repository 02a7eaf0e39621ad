/*
 * Stands in for a host's desktop automation (the pointer, keyboard and screen capture of a real
 * Windows or macOS session, which these machines lack). The desktop lives in memory: a cursor
 * position with a click count, a buffer of typed text and a log of pressed keys. A capture writes
 * a text rendering of that state to NAME.txt in the folder it is given.
 */
using CyriNix.Core.RemoteControl;

namespace CyriNix.StandIns;

public sealed class InMemoryDesktop : IDesktopAutomation
{
    private readonly object _gate = new();

    public (int X, int Y) Cursor { get; private set; }
    public int Clicks { get; private set; }
    public string Typed { get; private set; } = string.Empty;
    public List<string> Keys { get; } = [];

    public Task<string> PerformAsync(RemoteControlStep step, CancellationToken ct)
    {
        lock (_gate)
        {
            switch (step.Verb)
            {
                case "click" when step.TryPoint(out var x, out var y):
                    Cursor = (x, y);
                    Clicks++;
                    return Task.FromResult($"clicked at {x},{y}");
                case "type":
                    Typed += step.Argument;
                    return Task.FromResult($"typed {step.Argument.Length} characters");
                case "key":
                    Keys.Add(step.Argument);
                    return Task.FromResult($"pressed {step.Argument}");
                default:
                    throw new NotSupportedException($"The desktop cannot '{step.Verb} {step.Argument}'.");
            }
        }
    }

    public async Task<string> CaptureAsync(string folder, string name, CancellationToken ct)
    {
        string rendering;
        lock (_gate)
        {
            rendering = $"cursor {Cursor.X},{Cursor.Y} after {Clicks} clicks\ntyped: {Typed}\nkeys: {string.Join(' ', Keys)}\n";
        }
        var path = Path.Combine(folder, name + ".txt");
        await File.WriteAllTextAsync(path, rendering, ct).ConfigureAwait(false);
        return path;
    }
}
