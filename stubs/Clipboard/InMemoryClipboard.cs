/*
 * Stands in for the operating system's clipboard and the platform monitor that watches it (the
 * Windows WM_CLIPBOARDUPDATE listener, the macOS pasteboard poll), which these machines lack. The
 * clipboard lives in memory: a copy puts an item on it and, while the monitor runs, raises
 * LocalClipboardChanged as the platform monitors do; SetClipboardAsync puts an item there too and
 * raises the change only when the caller does not ask to suppress its own echo.
 */
using System.Text;
using CyriNix.Core.Abstractions;
using CyriNix.Core.Clipboard;

namespace CyriNix.StandIns;

public sealed class InMemoryClipboard(Func<(string Id, string Name)> localIdentity) : IClipboardMonitor
{
    private bool _running;

    public event Action<ClipboardItem>? LocalClipboardChanged;

    /// <summary>What the clipboard holds now, whether copied here or set by SetClipboardAsync.</summary>
    public ClipboardItem? Current { get; private set; }

    public Task StartAsync(CancellationToken ct) { _running = true; return Task.CompletedTask; }

    public Task StopAsync(CancellationToken ct) { _running = false; return Task.CompletedTask; }

    /// <summary>The user copies text on this device; the item is built as the Windows monitor reads it.</summary>
    public ClipboardItem CopyText(string text)
    {
        var (id, name) = localIdentity();
        var item = new ClipboardItem
        {
            OriginDeviceId = id,
            OriginDeviceName = name,
            Kind = ClipboardKind.Text,
            Text = text,
            Preview = ClipboardItem.BuildTextPreview(text),
            SizeBytes = Encoding.UTF8.GetByteCount(text),
        };
        Put(item, raise: true);
        return item;
    }

    public Task SetClipboardAsync(ClipboardItem item, bool suppressLocalEcho, CancellationToken ct)
    {
        Put(item, raise: !suppressLocalEcho);
        return Task.CompletedTask;
    }

    private void Put(ClipboardItem item, bool raise)
    {
        Current = item;
        if (raise && _running)
        {
            LocalClipboardChanged?.Invoke(item);
        }
    }
}
