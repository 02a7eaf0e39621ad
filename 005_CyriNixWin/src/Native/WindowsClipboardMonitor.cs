using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Abstractions;
using CyriNix.Core.Clipboard;
using WinForms = System.Windows.Forms;

namespace CyriNix.Win.Native;

/// <summary>
/// Clipboard bridge backed by a message-only NativeWindow listening for
/// <c>WM_CLIPBOARDUPDATE</c>, with text/html/image support via the modern
/// WinForms clipboard API. Marshals every clipboard touch onto a UI-thread
/// <see cref="WinForms.Control"/> (typically the tray <see cref="WinForms.ApplicationContext"/>'s
/// MainForm) per the platform contract.
/// </summary>
public sealed class WindowsClipboardMonitor : IClipboardMonitor, IDisposable
{
    private readonly ILogger<WindowsClipboardMonitor> _logger;
    private readonly Func<(string deviceId, string deviceName)> _localIdentity;
    private readonly WinForms.Control _uiInvoker;
    private ClipboardListener? _listener;

    // What we just wrote ourselves, so a clipboard-update seen shortly after can
    // be dropped. Several fingerprints per apply — the item and its read-back —
    // because Windows can deliver a clear notification with a NEW sequence number,
    // which must still be suppressed when followed by our own re-broadcast.
    private readonly HashSet<string> _appliedFingerprints = new(StringComparer.Ordinal);

    // Fingerprint of the last local item we surfaced, so a clear-then-retype or
    // a snapshot event we filter does not produce a duplicate broadcast.
    private string? _lastSeenHash;

    public WindowsClipboardMonitor(
        ILogger<WindowsClipboardMonitor> logger,
        Func<(string deviceId, string deviceName)> localIdentity,
        WinForms.Control uiInvoker)
    {
        _logger = logger;
        _localIdentity = localIdentity;
        _uiInvoker = uiInvoker;
    }

    public event Action<ClipboardItem>? LocalClipboardChanged;

    public Task StartAsync(CancellationToken ct)
    {
        InvokeOnUi(() =>
        {
            _listener = new ClipboardListener(this);
            Prime();
        });
        return Task.CompletedTask;
    }

    // Mark whatever is already on the clipboard as seen, so a restart with content
    // from before cannot push it out as "new" to the fleet.
    private void Prime()
    {
        try
        {
            var current = ReadCurrent();
            if (current is not null)
            {
                _lastSeenHash = ClipboardContent.Fingerprint(current);
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Could not read the clipboard at startup; the first change will register as new.");
        }
    }

    public Task StopAsync(CancellationToken ct)
    {
        InvokeOnUi(() =>
        {
            _listener?.Dispose();
            _listener = null;
        });
        return Task.CompletedTask;
    }

    public Task SetClipboardAsync(ClipboardItem item, bool suppressLocalEcho, CancellationToken ct)
    {
        InvokeOnUi(() =>
        {
            try
            {
                var dataObject = new WinForms.DataObject();

                switch (item.Kind)
                {
                    case ClipboardKind.Text:
                    case ClipboardKind.Html:
                        if (!string.IsNullOrEmpty(item.Text))
                        {
                            dataObject.SetText(item.Text);
                        }
                        if (!string.IsNullOrEmpty(item.Html))
                        {
                            dataObject.SetData(WinForms.DataFormats.Html, CfHtml.Encode(item.Html));
                        }
                        break;

                    case ClipboardKind.Image:
                    {
                        var bytes = item.Bytes;
                        if (bytes is not null && bytes.Length > 0)
                        {
                            using var ms = new MemoryStream(item.Bytes!);
                            var bitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(ms);
                            dataObject.SetImage(bitmap);
                        }
                        break;
                    }

                    case ClipboardKind.FileList:
                        // Keep in history but do not overwrite the Windows file-drop
                        // clipboard format here.
                        _logger.LogDebug("Keeping remote file-list item in history without replacing the Windows clipboard.");
                        return;

                    default:
                        if (!string.IsNullOrEmpty(item.Text))
                        {
                            dataObject.SetText(item.Text);
                        }
                        break;
                }

                if (suppressLocalEcho)
                {
                    // Only the latest apply matters, and values must be collapsed first
                    // or repeated syncs of identical content leak fingerprints.
                    _appliedFingerprints.Clear();
                    _appliedFingerprints.Add(ClipboardContent.Fingerprint(item));
                }

                try
                {
                    WinForms.Clipboard.SetDataObject(dataObject, copy: true, retryTimes: 5, retryDelay: 50);
                }
                catch
                {
                    _appliedFingerprints.Clear();
                    throw;
                }

                if (suppressLocalEcho)
                {
                    // WinForms may have normalized the content (text data object,
                    // HTML wrapping). Record the fingerprint of what it actually
                    // stored, so the clipboard-update echo is recognized whatever
                    // shape that takes.
                    try
                    {
                        var applied = ReadCurrent();
                        if (applied is not null)
                        {
                            var hash = ClipboardContent.Fingerprint(applied);
                            _appliedFingerprints.Add(hash);
                            _lastSeenHash = hash;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogDebug(ex, "Could not read back the applied clipboard item; relying on the sent fingerprint.");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to write clipboard item.");
            }
        });
        return Task.CompletedTask;
    }

    private void OnClipboardChanged()
    {
        // We are on the UI thread (NativeWindow.WndProc); WinForms clipboard
        // reads are safe here.
        SafeRead();
    }

    private void SafeRead()
    {
        try
        {
            var current = ReadCurrent();
            if (current is null)
            {
                return;
            }

            var hash = ClipboardContent.Fingerprint(current);

            // Anything that matches an apply we just performed is an echo — drop
            // it even if preceded by a new sequence number (Win11 clear).
            if (_appliedFingerprints.Contains(hash))
            {
                _lastSeenHash = hash;
                _logger.LogDebug("Dropping WM_CLIPBOARDUPDATE echo of just-applied item.");
                return;
            }

            _appliedFingerprints.Clear();

            if (hash == _lastSeenHash)
            {
                return;
            }

            _lastSeenHash = hash;
            LocalClipboardChanged?.Invoke(current);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed reading clipboard change.");
        }
    }

    private ClipboardItem? ReadCurrent()
    {
        var (deviceId, deviceName) = _localIdentity();

        if (WinForms.Clipboard.ContainsFileDropList())
        {
            var files = WinForms.Clipboard.GetFileDropList().Cast<string>().ToList();
            if (files.Count == 0)
            {
                return null;
            }

            return new ClipboardItem
            {
                OriginDeviceId = deviceId,
                OriginDeviceName = deviceName,
                Kind = ClipboardKind.FileList,
                Files = files,
                Preview = files.Count == 1 ? files[0] : $"{files.Count} files",
                SizeBytes = files.Sum(p => p.Length),
            };
        }

        if (WinForms.Clipboard.ContainsText())
        {
            var text = WinForms.Clipboard.GetText();
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            var hasHtml = WinForms.Clipboard.ContainsText(WinForms.TextDataFormat.Html);
            string? html = null;
            if (hasHtml)
            {
                // WinForms hands back the whole CF_HTML block (header, context the sender
                // limited to the selection, and markers). Carry only the inner fragment
                // and re-frame it at apply time; HTML is sender-controlled.
                if (CfHtml.TryDecode(
                        WinForms.Clipboard.GetText(WinForms.TextDataFormat.Html),
                        out var fragment)
                    && fragment!.Length <= 1024 * 512)
                {
                    html = fragment;
                }
            }
            return new ClipboardItem
            {
                OriginDeviceId = deviceId,
                OriginDeviceName = deviceName,
                Kind = hasHtml ? ClipboardKind.Html : ClipboardKind.Text,
                Text = text,
                Html = html,
                Preview = ClipboardItem.BuildTextPreview(text),
                SizeBytes = System.Text.Encoding.UTF8.GetByteCount(text),
            };
        }

        if (WinForms.Clipboard.ContainsImage())
        {
            using var image = WinForms.Clipboard.GetImage();
            if (image is null)
            {
                return null;
            }

            using var ms = new MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            var bytes = ms.ToArray();

            if (bytes.Length > 1024 * 256)
            {
                _logger.LogDebug("Image larger than inline threshold ({Bytes} bytes); will broadcast via chunked transfer.", bytes.Length);
            }

            return new ClipboardItem
            {
                OriginDeviceId = deviceId,
                OriginDeviceName = deviceName,
                Kind = ClipboardKind.Image,
                Bytes = bytes,
                Preview = $"Image {image.Width}x{image.Height}",
                SizeBytes = bytes.Length,
            };
        }

        return null;
    }

    // Clipboard access must happen on the UI thread; hop there when called from
    // elsewhere.
    private void InvokeOnUi(Action action)
    {
        if (_uiInvoker.InvokeRequired)
        {
            _uiInvoker.Invoke(action);
        }
        else
        {
            action();
        }
    }

    public void Dispose()
    {
        _listener?.Dispose();
    }

    private sealed class ClipboardListener : WinForms.NativeWindow, IDisposable
    {
        private const int WM_CLIPBOARDUPDATE = 0x031D;
        private static readonly IntPtr HWND_MESSAGE = new(-3);

        private readonly WindowsClipboardMonitor _owner;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

        public ClipboardListener(WindowsClipboardMonitor owner)
        {
            _owner = owner;

            // Message-only window (HWND_MESSAGE): never shown, only receives messages.
            var createParams = new WinForms.CreateParams
            {
                Caption = "CyriNixClipboardListener",
                Parent = HWND_MESSAGE,
            };
            CreateHandle(createParams);

            if (!AddClipboardFormatListener(Handle))
            {
                var err = Marshal.GetLastWin32Error();
                _owner._logger.LogWarning("AddClipboardFormatListener failed (Win32 error {Err}).", err);
            }
        }

        protected override void WndProc(ref WinForms.Message m)
        {
            if (m.Msg == WM_CLIPBOARDUPDATE)
            {
                _owner.OnClipboardChanged();
                return;
            }
            base.WndProc(ref m);
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                RemoveClipboardFormatListener(Handle);
                DestroyHandle();
            }
        }
    }
}
