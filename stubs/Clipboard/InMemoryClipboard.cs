/*
 * Stands in for the operating system's clipboard and the platform monitor that watches it (the
 * Windows WM_CLIPBOARDUPDATE listener, the macOS pasteboard poll), which these machines lack. The
 * clipboard lives in memory. A copy puts content on it; on every change the monitor, while it
 * runs, reads the clipboard back into a new item stamped with this device and raises
 * LocalClipboardChanged, as the platform monitors do. SetClipboardAsync puts an item there too,
 * and is reported as a change only when the caller does not ask to suppress its own echo.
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

    /// <summary>The user copies text on this device; returns the item the monitor reads back.</summary>
    public ClipboardItem CopyText(string text)
    {
        Current = new ClipboardItem
        {
            Kind = ClipboardKind.Text,
            Text = text,
            Preview = ClipboardItem.BuildTextPreview(text),
            SizeBytes = Encoding.UTF8.GetByteCount(text),
        };
        return Changed();
    }

    public Task SetClipboardAsync(ClipboardItem item, bool suppressLocalEcho, CancellationToken ct)
    {
        Current = item;
        if (!suppressLocalEcho)
        {
            Changed();
        }
        return Task.CompletedTask;
    }

    private ClipboardItem Changed()
    {
        var (id, name) = localIdentity();
        var held = Current!;
        var item = new ClipboardItem
        {
            OriginDeviceId = id,
            OriginDeviceName = name,
            Kind = held.Kind,
            Text = held.Text,
            Html = held.Html,
            Bytes = held.Bytes,
            Files = held.Files,
            FileName = held.FileName,
            Preview = held.Preview,
            SizeBytes = held.SizeBytes,
        };
        if (_running)
        {
            LocalClipboardChanged?.Invoke(item);
        }
        return item;
    }
}
