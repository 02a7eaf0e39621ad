/*
 * Declares platform hooks: a clipboard monitor that reports local changes and writes items with
 * optional echo suppression, plus a global hotkey registered from a sequence string.
 */
using CyriNix.Core.Clipboard;

namespace CyriNix.Core.Abstractions;

public interface IClipboardMonitor
{
    event Action<ClipboardItem> LocalClipboardChanged;
    Task StartAsync(CancellationToken ct);
    Task SetClipboardAsync(ClipboardItem item, bool suppressLocalEcho, CancellationToken ct);
    Task StopAsync(CancellationToken ct);
}

public interface IGlobalHotkey
{
    event Action Pressed;
    Task RegisterAsync(string sequence, CancellationToken ct);
    Task UnregisterAsync(CancellationToken ct);
}
