/*
 * What RemoteControlService needs from the desktop its host supplies: one method performs a
 * pointer or keyboard step of a script, the other captures the screen into a file. The host hands
 * a factory in CyriNixHostOptions.DesktopAutomationFactory; a host without one refuses remote
 * control. RemoteControlStep is one parsed script line (the format is in RemoteControlService).
 */
namespace CyriNix.Core.RemoteControl;

public interface IDesktopAutomation
{
    /// <summary>Performs a click, type or key step and returns one line describing what was done.</summary>
    Task<string> PerformAsync(RemoteControlStep step, CancellationToken ct);

    /// <summary>Writes a capture of the screen named <paramref name="name"/> into the folder and returns the file's path.</summary>
    Task<string> CaptureAsync(string folder, string name, CancellationToken ct);
}

/// <summary>One script step: its 1-based line number, the lower-case verb and the rest of the line.</summary>
public sealed record RemoteControlStep(int Line, string Verb, string Argument)
{
    /// <summary>Reads the "x y" argument of a click step.</summary>
    public bool TryPoint(out int x, out int y)
    {
        var parts = Argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        x = y = 0;
        return parts.Length == 2 && int.TryParse(parts[0], out x) && int.TryParse(parts[1], out y);
    }
}
