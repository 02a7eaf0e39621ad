/*
 * Runs the macOS pairing dialog, which works in both directions. It shows this device's advertised
 * pair code so another machine can pair with it. It also lists peers found by discovery, and the
 * user can pair with one by typing that peer's four-character code. ShowCentered starts
 * advertising, a one-off broadcast, a 1.5-second refresh timer and the PeerPaired subscription,
 * and WindowWillClose undoes all four. The nested table data source and delegate read the shared
 * _devices list by row index. Pairing work runs off the main thread, and its results are pushed
 * back to the main thread before any AppKit view is touched.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using CyriNix.Core.Discovery;
using CyriNix.Core.Pairing;
using CyriNix.Core.Services;

namespace CyriNix.Mac.Views;

/// <summary>
/// Pair window. Three panes stacked:
/// <list type="number">
/// <item>This device's pair code, displayed big + bold</item>
/// <item>Live list of currently-visible peers (text + select)</item>
/// <item>Code field + Pair button → pairs with the selected peer</item>
/// </list>
/// On success the window closes itself after a short pause.
/// </summary>
public sealed class PairWindow : NSWindow
{
    private readonly CyriNixHost _host;
    private readonly NSTextField _codeLabel;
    private readonly NSTextField _deviceLabel;
    private readonly NSTableView _devicesTable;
    private readonly NSScrollView _devicesScroll;
    private readonly NSTextField _codeField;
    private readonly NSButton _pairBtn;
    private readonly NSTextField _status;
    private readonly NSTextField _emptyHint;
    /// <summary>
    /// Null until ShowCentered schedules it; cleared again in WindowWillClose.
    /// </summary>
    private NSTimer? _refreshTimer;
    /// <summary>
    /// Backing list for the table: table row i is _devices[i]. RefreshDevices replaces the whole
    /// list on each tick.
    /// </summary>
    private List<DiscoveryBeacon.DiscoveredDevice> _devices = new();

    public PairWindow(CyriNixHost host)
        : base(new CGRect(0, 0, 680, 540),
               NSWindowStyle.Titled | NSWindowStyle.Closable,
               NSBackingStore.Buffered,
               defer: false)
    {
        _host = host;
        Title = "Pair CyriNix";
        // Keeps AppKit from releasing the native window on close, so this managed object can still
        // be used afterwards.
        ReleaseWhenClosed(false);
        // Makes this instance the window delegate, so the exported windowShouldClose: and
        // windowWillClose: methods below get called.
        WeakDelegate = this;
        BackgroundColor = NSColor.WindowBackground;
        MinSize = new CGSize(680, 540);

        // AppKit puts the origin at the bottom-left, so larger y values sit higher. The layout
        // below goes top-down, from y=500 to the Close button at y=18.
        var cv = ContentView!;

        // ─────────── This device's code (big) ───────────
        cv.AddSubview(MakeBold("On the other device, type this code:", 20, 500));

        // Shows "----" until ShowCentered replaces it with the advertised code.
        _codeLabel = new NSTextField(new CGRect(20, 430, 640, 64))
        {
            StringValue = "----",
            Editable = false,
            Bordered = false,
            DrawsBackground = false,
            Alignment = NSTextAlignment.Center,
            Font = NSFont.MonospacedSystemFont(36, (nfloat)NSFontWeight.Bold),
            TextColor = NSColor.SystemBlue,
        };
        cv.AddSubview(_codeLabel);

        _deviceLabel = new NSTextField(new CGRect(20, 404, 640, 20))
        {
            StringValue = "This device: " + _host.LocalDisplayName,
            Editable = false,
            Bordered = false,
            DrawsBackground = false,
            TextColor = NSColor.SecondaryLabel,
            Font = NSFont.SystemFontOfSize(11),
            Alignment = NSTextAlignment.Center,
        };
        cv.AddSubview(_deviceLabel);

        var sep1 = new NSBox(new CGRect(20, 384, 640, 1)) { BoxType = NSBoxType.NSBoxSeparator };
        cv.AddSubview(sep1);

        // ─────────── Peer list ───────────
        cv.AddSubview(MakeBold("Or pair from this device:", 20, 356));
        var devicesHint = new NSTextField(new CGRect(20, 330, 640, 20))
        {
            StringValue = "Other CyriNix computers on your LAN. Open Pair there when you are ready to connect:",
            Editable = false,
            Bordered = false,
            DrawsBackground = false,
            TextColor = NSColor.SecondaryLabel,
            Font = NSFont.SystemFontOfSize(11),
        };
        cv.AddSubview(devicesHint);

        // Single headerless column; PeerDelegate builds the row views and PeerDataSource supplies
        // the row count.
        _devicesTable = new NSTableView { HeaderView = null, RowHeight = 24 };
        _devicesTable.AddColumn(new NSTableColumn("device") { Width = 612 });
        _devicesTable.DataSource = new PeerDataSource(this);
        _devicesTable.Delegate = new PeerDelegate(this);
        _devicesScroll = new NSScrollView(new CGRect(20, 166, 640, 154))
        {
            HasVerticalScroller = true,
            BorderType = NSBorderType.BezelBorder,
            DocumentView = _devicesTable,
        };
        cv.AddSubview(_devicesScroll);

        // Sits over the middle of the scroll view's frame (y 166–320) and is hidden whenever at
        // least one device is listed.
        _emptyHint = new NSTextField(new CGRect(20, 226, 640, 40))
        {
            StringValue = "No other CyriNix computers found yet. Make sure they are running on this LAN.",
            Editable = false,
            Bordered = false,
            DrawsBackground = false,
            TextColor = NSColor.SecondaryLabel,
            Font = NSFont.SystemFontOfSize(11),
            Alignment = NSTextAlignment.Center,
            Hidden = true,
        };
        cv.AddSubview(_emptyHint);

        // ─────────── Code + Pair button ───────────
        var codeLabel = new NSTextField(new CGRect(20, 128, 80, 22))
        {
            StringValue = "Its code:",
            Editable = false,
            Bordered = false,
            DrawsBackground = false,
        };
        cv.AddSubview(codeLabel);

        _codeField = new NSTextField(new CGRect(100, 126, 100, 26))
        {
            StringValue = string.Empty,
            Font = NSFont.MonospacedSystemFont(16, (nfloat)NSFontWeight.Bold),
            Alignment = NSTextAlignment.Center,
            Bezeled = true,
            BezelStyle = NSTextFieldBezelStyle.Rounded,
        };
        _codeField.Cell!.UsesSingleLineMode = true;
        // Both edit events re-check the button, so it enables as soon as four characters are
        // typed.
        _codeField.EditingEnded += (_, _) => UpdatePairEnabled();
        _codeField.Changed += (_, _) => UpdatePairEnabled();
        cv.AddSubview(_codeField);

        // A key equivalent of Return makes Enter trigger Pair, but only while the button is
        // enabled.
        _pairBtn = new NSButton(new CGRect(560, 124, 100, 30))
        {
            Title = "Pair",
            BezelStyle = NSBezelStyle.Rounded,
            KeyEquivalent = "\r",
            Enabled = false,
        };
        _pairBtn.Target = this;
        // This selector matches the Export on PairAction.
        _pairBtn.Action = new ObjCRuntime.Selector("pairAction:");
        cv.AddSubview(_pairBtn);

        _status = new NSTextField(new CGRect(20, 62, 640, 48))
        {
            StringValue = "",
            Editable = false,
            Bordered = false,
            DrawsBackground = false,
            TextColor = NSColor.SecondaryLabel,
            Font = NSFont.SystemFontOfSize(12),
        };
        cv.AddSubview(_status);

        // ─────────── Close ───────────
        var closeBtn = new NSButton(new CGRect(560, 18, 100, 30))
        {
            Title = "Close",
            BezelStyle = NSBezelStyle.Rounded,
        };
        closeBtn.Target = this;
        // performClose: behaves like the title-bar close button, so windowShouldClose: and
        // windowWillClose: run and the cleanup happens.
        closeBtn.Action = new ObjCRuntime.Selector("performClose:");
        cv.AddSubview(closeBtn);
    }

    /// <summary>
    /// Shows the window and starts the live parts of the dialog; it must be called for the code,
    /// peer list and incoming-pair handling to work.
    /// </summary>
    public void ShowCentered()
    {
        Center();
        MakeKeyAndOrderFront(null);
        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);

        // Start advertising our pair code.
        _codeLabel.StringValue = _host.Pairing.StartAdvertising();
        _deviceLabel.StringValue = "This device: " + _host.LocalDisplayName;

        // Announce ourselves right away so peers see us; failures are ignored.
        _ = Task.Run(async () =>
        {
            // Fire-and-forget on the thread pool; the empty catch keeps a broadcast failure from
            // reaching the UI.
            try { await _host.Discovery.BroadcastNowAsync(); } catch { }
        });

        // Refresh peer list periodically while the window is open.
        RefreshDevices();
        // The timer is scheduled on the calling thread's run loop, so calling this on the main
        // thread keeps RefreshDevices on the main thread.
        _refreshTimer = NSTimer.CreateRepeatingScheduledTimer(1.5, _ => RefreshDevices());

        // Covers the other direction: a remote device pairing with us by using the code shown
        // above.
        _host.Pairing.PeerPaired += OnPeerPaired;
    }

    /// <summary>
    /// Handles pairing started by the remote side; the local flow in PairAction reports its own
    /// success separately.
    /// </summary>
    private void OnPeerPaired(PairedPeer peer)
    {
        // Callback comes from a background task — bounce back to main thread for AppKit.
        NSApplication.SharedApplication.InvokeOnMainThread(() =>
        {
            _status.TextColor = NSColor.SystemGreen;
            _status.StringValue = $"Paired with {peer.DisplayName} ({peer.Platform}). Use Settings → Paired devices to unpair.";
            _codeLabel.StringValue = "✓";
            _pairBtn.Enabled = false;
            // Close after a brief pause so the user actually sees the success.
            NSTimer.CreateScheduledTimer(1.6, _ => PerformClose(this));
        });
    }

    /// <summary>
    /// Never blocks closing; cleanup is left to WindowWillClose.
    /// </summary>
    [Export("windowShouldClose:")]
    public bool WindowShouldClose(NSObject sender) => true;

    /// <summary>
    /// Reverses ShowCentered: stops the timer, unsubscribes from PeerPaired and stops advertising
    /// this device's code.
    /// </summary>
    [Export("windowWillClose:")]
    public void WindowWillClose(NSNotification notification)
    {
        try { _refreshTimer?.Invalidate(); } catch { }
        _refreshTimer = null;
        _host.Pairing.PeerPaired -= OnPeerPaired;
        _host.Pairing.StopAdvertising();
    }

    /// <summary>
    /// Checks in order that a row is selected and in range, that the peer is pairable, and that the
    /// trimmed code has length 4. On any failure it writes a hint and returns. Only length is
    /// checked: " 12a4 " trims to "12a4" and passes on to PairAsync.
    /// </summary>
    [Export("pairAction:")]
    public void PairAction(NSObject sender)
    {
        var idx = (int)_devicesTable.SelectedRow;
        if (idx < 0 || idx >= _devices.Count)
        {
            _status.TextColor = NSColor.SecondaryLabel;
            _status.StringValue = "Pick a device from the list first.";
            return;
        }
        var peer = _devices[idx];
        if (!peer.IsPairable)
        {
            _status.TextColor = NSColor.SecondaryLabel;
            _status.StringValue = "Open Pair on " + peer.DisplayName + " first.";
            return;
        }
        var code = _codeField.StringValue?.Trim() ?? string.Empty;
        if (code.Length != 4)
        {
            _status.TextColor = NSColor.SecondaryLabel;
            _status.StringValue = "Enter the 4-digit code shown on the other device.";
            return;
        }

        // Disabled while the request is in flight. On failure, UpdatePairEnabled re-enables it; on
        // success it stays off until the window closes.
        _pairBtn.Enabled = false;
        _status.TextColor = NSColor.SecondaryLabel;
        _status.StringValue = "Pairing with " + peer.DisplayName + "…";

        _ = Task.Run(async () =>
        {
            try
            {
                // Runs on a thread-pool thread; any exception, including a rejected code, falls to
                // the catch below.
                var paired = await _host.Pairing.PairAsync(peer.Host, peer.PairingPort, code);
                NSApplication.SharedApplication.InvokeOnMainThread(() =>
                {
                    _status.TextColor = NSColor.SystemGreen;
                    _status.StringValue = $"Paired with {paired.DisplayName} ({paired.Platform}).";
                    // Closes sooner (0.9 s) than after a remote-initiated pair (1.6 s).
                    NSTimer.CreateScheduledTimer(0.9, _ => PerformClose(this));
                });
            }
            catch (Exception ex)
            {
                NSApplication.SharedApplication.InvokeOnMainThread(() =>
                {
                    _status.TextColor = NSColor.SystemRed;
                    // The exception message is shown as-is to the user.
                    _status.StringValue = ex.Message;
                    UpdatePairEnabled();
                });
            }
        });
    }

    /// <summary>
    /// Polls discovery, puts pairable peers first, then sorts by name ignoring case. For example,
    /// Zed (ready), alpha (waiting) and Bob (ready) become Bob, Zed, alpha.
    /// </summary>
    private void RefreshDevices()
    {
        var list = _host.Discovery.CurrentlyVisible()
            .OrderByDescending(d => d.IsPairable)
            .ThenBy(d => d.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Preserve selection across refresh ticks (table reloads wipe it).
        var idx = (int)_devicesTable.SelectedRow;
        // The selected DeviceId is read against the old list before it is replaced, because row
        // indexes change when the order changes.
        var selectedId = (idx >= 0 && idx < _devices.Count) ? _devices[idx].DeviceId : null;
        _devices = list;
        _devicesTable.ReloadData();
        if (selectedId != null)
        {
            // If the selected device is no longer visible, FindIndex returns -1 and no row is
            // reselected here.
            var newIdx = _devices.FindIndex(d => d.DeviceId == selectedId);
            if (newIdx >= 0) _devicesTable.SelectRow(newIdx, byExtendingSelection: false);
        }
        else if (_devices.Count == 1)
        {
            // With exactly one peer and nothing selected before, that peer is selected
            // automatically.
            _devicesTable.SelectRow(0, byExtendingSelection: false);
        }

        _emptyHint.Hidden = _devices.Count > 0;
        // Runs on every tick, because a peer's pairable state can change between polls.
        UpdatePairEnabled();
    }

    /// <summary>
    /// Enables Pair only when the selected row is in range and pairable and the trimmed code is
    /// exactly 4 characters long. When the selected peer is not pairable, it also overwrites the
    /// status text with a waiting hint, and does so on every refresh tick.
    /// </summary>
    private void UpdatePairEnabled()
    {
        var idx = (int)_devicesTable.SelectedRow;
        var peerOk = idx >= 0 && idx < _devices.Count && _devices[idx].IsPairable;
        // A null field value counts as length 0.
        var codeOk = (_codeField.StringValue?.Trim().Length ?? 0) == 4;
        _pairBtn.Enabled = peerOk && codeOk;
        if (idx >= 0 && idx < _devices.Count && !_devices[idx].IsPairable)
        {
            _status.TextColor = NSColor.SecondaryLabel;
            _status.StringValue = "Open Pair on " + _devices[idx].DisplayName + "; it will become ready here automatically.";
        }
    }

    /// <summary>
    /// Builds a fixed 640×20 bold label at the given origin, used for the two section headings.
    /// </summary>
    private static NSTextField MakeBold(string text, nfloat x, nfloat y)
    {
        var tf = new NSTextField(new CGRect(x, y, 640, 20))
        {
            StringValue = text,
            Editable = false,
            Bordered = false,
            DrawsBackground = false,
            Font = NSFont.BoldSystemFontOfSize(13),
        };
        return tf;
    }

    private sealed class PeerDataSource(PairWindow owner) : NSTableViewDataSource
    {
        private readonly PairWindow _owner = owner;
        /// <summary>
        /// Reads the current list's count on each call, so ReloadData picks up the new size.
        /// </summary>
        public override nint GetRowCount(NSTableView tableView) => _owner._devices.Count;
    }

    private sealed class PeerDelegate(PairWindow owner) : NSTableViewDelegate
    {
        private readonly PairWindow _owner = owner;

        /// <summary>
        /// Builds a new text field for each row; the row index is assumed to be within the current
        /// _devices list.
        /// </summary>
        public override NSView? GetViewForItem(NSTableView tableView, NSTableColumn? tableColumn, nint row)
        {
            var d = _owner._devices[(int)row];
            var tf = new NSTextField
            {
                StringValue = d.IsPairable
                    ? $"{d.DisplayName} ({d.Platform}) — Ready to pair"
                    : $"{d.DisplayName} ({d.Platform}) — Waiting for Pair",
                Editable = false,
                Bordered = false,
                DrawsBackground = false,
                Font = NSFont.SystemFontOfSize(13),
            };
            return tf;
        }

        /// <summary>
        /// Selection changes re-check the button and status hint, just as the code-field edit
        /// events do.
        /// </summary>
        public override void SelectionDidChange(NSNotification notification)
        {
            _owner.UpdatePairEnabled();
        }
    }
}
