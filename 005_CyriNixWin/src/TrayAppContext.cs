/*
 * The tray application context: the running app once the licence check has passed. It creates the
 * host with the Windows device platform, the clipboard monitor and the MCP and agent bridges on,
 * starts them, marks the watchdog's expected-running state, clears its restart count and serves
 * the SendToLauncher channel for later launches. A desktop launch shows a tray icon whose Quit
 * stops everything and clears the expected-running state; a headless one has no icon and ends when
 * a desktop launch asks it to step aside.
 */
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using CyriNix.Core.Services;
using CyriNix.Win.Native;
using CyriNix.Win.Services;

namespace CyriNix.Win;

/// <summary>The running app's tray: the host, its tray icon and menu.</summary>
internal sealed partial class TrayAppContext : ApplicationContext
{
    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(IntPtr handle);

    private readonly bool _headless;
    // A hidden control whose handle ties the clipboard monitor and forwarded requests to the UI thread.
    private readonly Control _ui = new() { Visible = false };
    private readonly CancellationTokenSource _stopping = new();
    private readonly ILoggerFactory _loggers;
    private readonly ILogger _log;
    private readonly WindowsClipboardMonitor _monitor;
    private readonly CyriNixHost _host;
    private readonly NotifyIcon? _trayIcon;
    private bool _exiting;

    /// <summary>Creates and starts the host; paths given at launch are handled as a forwarded request would be.</summary>
    public TrayAppContext(string[] args, IReadOnlyList<string> paths, bool headless)
    {
        _headless = headless;
        _ = _ui.Handle;
        var dataDirectory = Program.ResolveDataDirectory(args);
        _loggers = LoggerFactory.Create(builder => builder
            .AddProvider(new FileLoggerProvider(dataDirectory, "win"))
            .SetMinimumLevel(LogLevel.Information));
        _log = _loggers.CreateLogger<TrayAppContext>();
        var options = new CyriNixHostOptions
        {
            DataDirectory = dataDirectory,
            Platform = "windows",
            Headless = headless,
            DevicePlatform = new WindowsDevicePlatform(_log),
            EnableAgentBridgeByDefault = true,
            EnableMcpBridgeByDefault = true,
        };
        _monitor = new WindowsClipboardMonitor(
            _loggers.CreateLogger<WindowsClipboardMonitor>(),
            () => (_host?.LocalDeviceId ?? string.Empty, _host?.LocalDisplayName ?? Environment.MachineName),
            _ui);
        _host = new CyriNixHost(options, _monitor, _loggers);
        if (!headless)
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add("Quit CyriNix", null, (_, _) =>
            {
                KeepRunningWatchdog.ClearExpectedRunning();
                ExitThread();
            });
            _trayIcon = new NotifyIcon { Icon = BuildTrayIcon(), Text = "CyriNix", ContextMenuStrip = menu, Visible = true };
        }

        _ = Task.Run(() => SendToLauncher.ListenAsync(headless, request => _ui.BeginInvoke(() => OnRequest(request)), _stopping.Token));
        _ = StartAsync(new SendToLauncher.Request(paths, false, false, args.Contains("--sync")));
    }

    private async Task StartAsync(SendToLauncher.Request launch)
    {
        try
        {
            await _host.StartAsync(_stopping.Token);
            await _monitor.StartAsync(_stopping.Token);
            KeepRunningWatchdog.MarkExpectedRunning();
            KeepRunningWatchdog.MarkHealthy();
            OnRequest(launch);
        }
        catch (Exception ex) when (!_stopping.IsCancellationRequested)
        {
            _log.LogError(ex, "CyriNix could not start.");
            ExitThread();
        }
    }

    /// <summary>
    /// A later launch's request, on the UI thread: a headless holder steps aside; paths are sent to
    /// every paired device, or with Sync kept in sync with them; a bare launch shows that CyriNix runs.
    /// </summary>
    private async void OnRequest(SendToLauncher.Request request)
    {
        if (request.StepAside)
        {
            if (_headless)
            {
                ExitThread();
            }
            return;
        }

        if (request.Show)
        {
            _trayIcon?.ShowBalloonTip(3000, "CyriNix", "CyriNix is running.", ToolTipIcon.Info);
        }

        try
        {
            var peerIds = _host.Peers.All().Select(p => p.DeviceId).ToList();
            if (request.Sync)
            {
                foreach (var path in request.Paths)
                {
                    await _host.SyncedRoots.AddAsync(path, peerIds, _stopping.Token);
                }
            }
            else if (request.Paths.Count > 0)
            {
                foreach (var peerId in peerIds)
                {
                    _host.FileTransfer.SendBatchAsync(peerId, request.Paths);
                }
            }
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Could not hand over {Count} path(s).", request.Paths.Count);
        }
    }

    /// <summary>Stops and disposes the listener, the monitor, the host and the icon, once.</summary>
    protected override void ExitThreadCore()
    {
        if (_exiting)
        {
            return;
        }

        _exiting = true;
        _stopping.Cancel();
        if (_trayIcon is not null)
        {
            _trayIcon.Visible = false;
            _trayIcon.Dispose();
        }
        try { _monitor.StopAsync(CancellationToken.None).Wait(); } catch (Exception ex) { _log.LogWarning(ex, "Clipboard monitor stop failed."); }
        _monitor.Dispose();
        try { _host.DisposeAsync().AsTask().Wait(); } catch (Exception ex) { _log.LogWarning(ex, "Host stop failed."); }
        _loggers.Dispose();
        _ui.Dispose();
        base.ExitThreadCore();
    }

    /// <summary>Draws the 32×32 CyriNix tray icon: a white "C" on a blue disc.</summary>
    public static Icon BuildTrayIcon()
    {
        using var bitmap = new Bitmap(32, 32);
        using (var graphics = Graphics.FromImage(bitmap))
        using (var disc = new SolidBrush(Color.FromArgb(0x1F, 0x6F, 0xD1)))
        using (var font = new Font("Segoe UI", 18f, FontStyle.Bold, GraphicsUnit.Pixel))
        using (var centred = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.FillEllipse(disc, 1, 1, 30, 30);
            graphics.DrawString("C", font, Brushes.White, new RectangleF(0, 0, 32, 32), centred);
        }

        // FromHandle does not own the handle; the clone does, so the original is destroyed here.
        var handle = bitmap.GetHicon();
        try
        {
            using var borrowed = Icon.FromHandle(handle);
            return (Icon)borrowed.Clone();
        }
        finally
        {
            DestroyIcon(handle);
        }
    }
}
