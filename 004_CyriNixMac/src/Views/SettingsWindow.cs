/*
 * Builds and runs the macOS settings window: a grid of quick-action buttons, a tab view with
 * General, History and Paired devices pages, and a Close button. Each control is wired by an
 * Objective-C selector to an exported handler. Most handlers write straight through to the host's
 * settings, sync service, autostart helpers or peer store. Quick-action and clear-history buttons
 * instead hide the window and raise CommandRequested for a subscriber to carry out. A cached peer
 * list feeds the nested table data source and delegate, so RefreshPeers must run before the table
 * shows changes. ShowCentered re-reads every control from the host each time the window appears.
 */
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using CyriNix.Core.Pairing;
using CyriNix.Core.Services;
using CyriNix.Mac.Native;
using CommandId = CyriNix.Core.Services.SettingsCommand;

namespace CyriNix.Mac.Views;

public sealed class SettingsWindow : NSWindow
{
    /// <summary>
    /// Layout values are in points; the window's minimum size is also set from this width and
    /// height.
    /// </summary>
    private const double WindowWidth = 760;
    private const double WindowHeight = 606;
    private const double SideMargin = 18;
    /// <summary>
    /// Equals WindowWidth minus a SideMargin on each side: 760 - 2 * 18 = 724.
    /// </summary>
    private const double InnerWidth = 724;

    private readonly CyriNixHost _host;
    /// <summary>
    /// Assigned by the tab builders during construction, so these are set for the rest of the
    /// window's life.
    /// </summary>
    private NSTextField _nameField = null!;
    private NSTextField _nameStatus = null!;
    private NSTableView _peerTable = null!;
    private NSTextField _peerStatus = null!;
    private NSButton _autoApply = null!;
    private NSButton _autostart = null!;
    private NSStepper _maxItemsStepper = null!;
    private NSTextField _maxItemsValueLabel = null!;
    private NSPopUpButton _autoDeletePopup = null!;
    /// <summary>
    /// Created on first use and kept, so reopening shows the same connection window.
    /// </summary>
    private ReleaseConnectionWindow? _releaseConnection;

    /// <summary>
    /// Raised after the window has hidden itself; the subscriber decides what each command does.
    /// </summary>
    public event System.Action<CommandId>? CommandRequested;
    /// <summary>
    /// Snapshot of the peer store; table row N is _peers[N], so it must only change through
    /// RefreshPeers followed by a reload.
    /// </summary>
    private List<PairedPeer> _peers = new();

    public SettingsWindow(CyriNixHost host)
        : base(
            new CGRect(0, 0, WindowWidth, WindowHeight),
            NSWindowStyle.Closable | NSWindowStyle.Titled | NSWindowStyle.Resizable,
            NSBackingStore.Buffered,
            false)
    {
        _host = host;
        Title = "CyriNix settings";
        // Closing only hides the window, so the same instance can be shown again through
        // ShowCentered.
        ReleasedWhenClosed = false;
        BackgroundColor = NSColor.WindowBackground;
        // Minimum equals the starting size, so the window can only grow; the autoresizing masks
        // below stretch the wide sections and keep right-side controls pinned.
        MinSize = new CGSize(WindowWidth, WindowHeight);

        var root = ContentView!;

        // AppKit places the origin at the bottom left, so y = 568 sits near the top of the
        // 606-point-high content.
        var title = MacTransferViews.Bold("CyriNix settings", SideMargin, 568, 420);
        title.Font = NSFont.BoldSystemFontOfSize(18);
        root.AddSubview(title);

        root.AddSubview(MacTransferViews.Hint(
            "Clipboard sync, paired devices, and file sharing for this Mac.",
            SideMargin, 544, 520, 20));

        var version = MacTransferViews.Bold(
            "Version " + CyriNixUpdateService.GetCurrentVersion(),
            580,
            568,
            160);
        version.Alignment = NSTextAlignment.Right;
        // A flexible left margin keeps the version label against the right edge when the window
        // widens.
        version.AutoresizingMask = NSViewResizingMask.MinXMargin;
        root.AddSubview(version);

        root.AddSubview(BuildCommandSection());

        // Spans y 62 to 362, leaving room below the quick-actions box, which starts at 374, and
        // above the footer and Close button.
        var tabs = new NSTabView(new CGRect(SideMargin, 62, InnerWidth, 300))
        {
            AutoresizingMask = NSViewResizingMask.WidthSizable,
        };
        tabs.Add(BuildGeneralTab());
        tabs.Add(BuildHistoryTab());
        tabs.Add(BuildPeersTab());
        root.AddSubview(tabs);

        var versionFooter = MacTransferViews.Hint(
            "CyriNix " + CyriNixUpdateService.GetCurrentVersion(),
            SideMargin, 22, 220, 20);
        root.AddSubview(versionFooter);

        // The carriage-return key equivalent lets Return trigger Close.
        var close = new NSButton(new CGRect(654, 16, 88, 30))
        {
            Title = "Close",
            BezelStyle = NSBezelStyle.Rounded,
            KeyEquivalent = "\r",
        };
        close.Target = this;
        // performClose: runs the standard window close path, which here only hides the window
        // because ReleasedWhenClosed is false.
        close.Action = new ObjCRuntime.Selector("performClose:");
        close.AutoresizingMask = NSViewResizingMask.MinXMargin;
        root.AddSubview(close);

        // Must come after BuildPeersTab, which creates the table and status label that this method
        // updates.
        RefreshPeers();
    }

    public void ShowCentered()
    {
        // Controls are reloaded from the host so values changed while the window was hidden appear
        // current.
        _nameField.StringValue = _host.LocalDisplayName;
        _autoApply.State = _host.Sync.AutoApplyRemoteToOsClipboard ? NSCellStateValue.On : NSCellStateValue.Off;
        _autostart.State = MacPermissions.IsAutostartEnabled() ? NSCellStateValue.On : NSCellStateValue.Off;
        _maxItemsStepper.IntValue = _host.Settings.MaxHistoryItems;
        _maxItemsValueLabel.StringValue = $"{_host.Settings.MaxHistoryItems} items";
        _autoDeletePopup.SelectItem(AutoDeleteModeToIndex(_host.Settings.AutoDeleteMode));
        RefreshPeers();
        Center();
        MakeKeyAndOrderFront(null);
        // Brings the whole application forward, not just the window.
        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
    }

    private NSBox BuildCommandSection()
    {
        var box = new NSBox(new CGRect(SideMargin, 374, InnerWidth, 152))
        {
            Title = "Quick actions",
            BoxType = NSBoxType.Primary,
            AutoresizingMask = NSViewResizingMask.WidthSizable,
        };

        // Copied to a list so the loop can use the count and an index to place each button.
        var quickActions = SettingsCommandCatalog.QuickActions
            .Where(command => true)
            .ToList();
        double buttonWidth = 345;
        for (var i = 0; i < quickActions.Count; i++)
        {
            var command = quickActions[i];
            // Two columns with rows stepping down 31 points. With five actions: i = 1 lands at x =
            // 12 + 355 = 367, and i = 4 is the odd last one, at y = 97 - 2 * 31 = 35, spanning 700
            // points.
            var column = i % 2;
            var row = i / 2;
            var lastOdd = i == quickActions.Count - 1 && quickActions.Count % 2 != 0;
            var button = new NSButton(new CGRect(
                lastOdd ? 12 : 12 + (column * (buttonWidth + 10)),
                97 - (row * 31),
                lastOdd ? 700 : buttonWidth,
                28))
            {
                Title = command.Label,
                BezelStyle = NSBezelStyle.Rounded,
            };
            button.Target = this;
            button.Action = new ObjCRuntime.Selector("runCommand:");
            // The command's integer value travels in Tag; RunCommand casts it back.
            button.Tag = (int)command.Command;
            // The left column and a full-width last button stretch; the right column keeps its
            // distance from the right edge.
            button.AutoresizingMask = lastOdd || column == 0 ? NSViewResizingMask.WidthSizable : NSViewResizingMask.MinXMargin;
            box.ContentView!.AddSubview(button);
        }

        return box;
    }

    private NSTabViewItem BuildGeneralTab()
    {
        // Each page is 262 points high inside the 300-point tab view.
        var view = new NSView(new CGRect(0, 0, InnerWidth - 20, 262));

        view.AddSubview(MacTransferViews.Bold("This device", 12, 228, 220));
        view.AddSubview(MacTransferViews.Label("Name:", 12, 194, 64));
        _nameField = new NSTextField(new CGRect(76, 190, 430, 24))
        {
            StringValue = _host.LocalDisplayName,
            Editable = true,
            Bordered = true,
            Bezeled = true,
            BezelStyle = NSTextFieldBezelStyle.Rounded,
        };
        view.AddSubview(_nameField);

        var saveName = new NSButton(new CGRect(516, 188, 106, 28))
        {
            Title = "Save name",
            BezelStyle = NSBezelStyle.Rounded,
        };
        saveName.Target = this;
        saveName.Action = new ObjCRuntime.Selector("saveName:");
        view.AddSubview(saveName);

        view.AddSubview(MacTransferViews.Hint(
            "Device ID: " + _host.LocalDeviceId, 76, 166, 546, 18));
        // Shows the outcome of Save name in green or red.
        _nameStatus = MacTransferViews.Status(76, 144, 546, 18);
        view.AddSubview(_nameStatus);

        view.AddSubview(new NSBox(new CGRect(12, 132, 650, 1)) { BoxType = NSBoxType.Separator });

        view.AddSubview(MacTransferViews.Bold("Behavior", 12, 108, 220));

        _autoApply = new NSButton(new CGRect(12, 76, 390, 22))
        {
            Title = "Auto-apply incoming items to the OS clipboard",
            State = _host.Sync.AutoApplyRemoteToOsClipboard ? NSCellStateValue.On : NSCellStateValue.Off,
        };
        _autoApply.Target = this;
        _autoApply.Action = new ObjCRuntime.Selector("autoApplyChanged:");
        // The switch button type draws a checkbox whose State reflects the stored setting.
        _autoApply.SetButtonType(NSButtonType.Switch);
        view.AddSubview(_autoApply);

        _autostart = new NSButton(new CGRect(12, 50, 390, 22))
        {
            Title = "Start CyriNix at login",
            State = MacPermissions.IsAutostartEnabled() ? NSCellStateValue.On : NSCellStateValue.Off,
        };
        _autostart.Target = this;
        _autostart.Action = new ObjCRuntime.Selector("autostartChanged:");
        _autostart.SetButtonType(NSButtonType.Switch);
        view.AddSubview(_autostart);

        var accessibility = new NSButton(new CGRect(438, 76, 184, 28))
        {
            Title = "Accessibility settings…",
            BezelStyle = NSBezelStyle.Rounded,
        };
        accessibility.Target = this;
        accessibility.Action = new ObjCRuntime.Selector("openAccessibility:");
        view.AddSubview(accessibility);

        var releaseBuild = new NSButton(new CGRect(438, 44, 184, 28))
        {
            Title = "Build connection…",
            BezelStyle = NSBezelStyle.Rounded,
        };
        releaseBuild.Target = this;
        releaseBuild.Action = new ObjCRuntime.Selector("openReleaseConnection:");
        view.AddSubview(releaseBuild);

        // The shortcut text is fixed here and formatted by ShortcutLabel for display.
        view.AddSubview(MacTransferViews.Label(
            "Clipboard history shortcut: " + MacTransferViews.ShortcutLabel("Ctrl+Alt+V"),
            12, 22, 420));
        view.AddSubview(MacTransferViews.Hint(
            "Choose a history item and press Enter to insert it into the frontmost app.",
            12, 2, 620, 18));

        return new NSTabViewItem { Label = "General", View = view };
    }

    private NSTabViewItem BuildHistoryTab()
    {
        var view = new NSView(new CGRect(0, 0, InnerWidth - 20, 262));
        view.AddSubview(MacTransferViews.Bold("Clipboard history", 12, 226, 240));

        view.AddSubview(MacTransferViews.Label("Keep up to:", 12, 184, 100));
        var maxItems = _host.Settings.MaxHistoryItems;
        // Range 5 to 10,000 in steps of 10 without wrapping, so 5 goes to 15, 25, and so on, and
        // stepping up from 9,995 stops at 10,000.
        _maxItemsStepper = new NSStepper(new CGRect(120, 180, 19, 26))
        {
            MinValue = 5,
            MaxValue = 10_000,
            IntValue = maxItems,
            ValueWraps = false,
            Increment = 10,
        };
        _maxItemsStepper.Target = this;
        _maxItemsStepper.Action = new ObjCRuntime.Selector("maxItemsChanged:");
        // The stepper shows no number itself, so this label mirrors its value.
        _maxItemsValueLabel = new NSTextField(new CGRect(148, 182, 120, 22))
        {
            StringValue = $"{maxItems} items",
            Editable = false,
            Bordered = false,
            DrawsBackground = false,
            Font = NSFont.SystemFontOfSize(12),
        };
        view.AddSubview(_maxItemsStepper);
        view.AddSubview(_maxItemsValueLabel);

        view.AddSubview(MacTransferViews.Label("Auto-delete:", 12, 140, 100));
        _autoDeletePopup = new NSPopUpButton(new CGRect(120, 136, 240, 26), pullsDown: false);
        // Item order must match AutoDeleteModeToIndex and IndexToAutoDeleteMode, which translate
        // between these positions and the stored mode.
        _autoDeletePopup.AddItems(new[]
        {
            "Never",
            "On every launch",
            "After 1 day",
            "After 10 days",
            "After 30 days",
            "After 90 days",
        });
        _autoDeletePopup.SelectItem(AutoDeleteModeToIndex(_host.Settings.AutoDeleteMode));
        _autoDeletePopup.Target = this;
        _autoDeletePopup.Action = new ObjCRuntime.Selector("autoDeleteChanged:");
        view.AddSubview(_autoDeletePopup);

        var hint = MacTransferViews.Hint(
            "Auto-delete is local to this Mac. Other paired devices keep whatever "
            + "their own History setting allows.",
            12, 78, 620, 44);
        ((NSCell)hint.Cell!).Wraps = true;
        ((NSCell)hint.Cell!).UsesSingleLineMode = false;
        view.AddSubview(hint);

        var clear = new NSButton(new CGRect(12, 30, 214, 28))
        {
            Title = "Clear unpinned history…",
            BezelStyle = NSBezelStyle.Rounded,
        };
        clear.Target = this;
        clear.Action = new ObjCRuntime.Selector("clearHistory:");
        view.AddSubview(clear);

        return new NSTabViewItem { Label = "History", View = view };
    }

    private NSTabViewItem BuildPeersTab()
    {
        var view = new NSView(new CGRect(0, 0, InnerWidth - 20, 262));
        view.AddSubview(MacTransferViews.Bold("Paired devices", 12, 226, 240));
        view.AddSubview(MacTransferViews.Hint(
            "Devices you have explicitly paired with CyriNix.", 12, 204, 620, 18));

        // The header is removed and the table has one column; each row is drawn by PeerDelegate.
        _peerTable = new NSTableView
        {
            HeaderView = null!,
            RowHeight = 26,
        };
        _peerTable.AddColumn(new NSTableColumn("peer") { Width = 620 });
        // Both helpers keep a reference to this window and read _peers directly.
        _peerTable.DataSource = new PeerDataSource(this);
        _peerTable.Delegate = new PeerDelegate(this);

        var scroll = new NSScrollView(new CGRect(12, 62, 650, 134))
        {
            HasVerticalScroller = true,
            BorderType = NSBorderType.BezelBorder,
            DocumentView = _peerTable,
        };
        view.AddSubview(scroll);

        var unpair = new NSButton(new CGRect(12, 26, 138, 28))
        {
            Title = "Unpair selected",
            BezelStyle = NSBezelStyle.Rounded,
        };
        unpair.Target = this;
        unpair.Action = new ObjCRuntime.Selector("unpair:");
        view.AddSubview(unpair);

        _peerStatus = MacTransferViews.Status(162, 30, 500, 22);
        view.AddSubview(_peerStatus);

        return new NSTabViewItem { Label = "Paired devices", View = view };
    }

    [Export("runCommand:")]
    public void RunCommand(NSObject? sender)
    {
        // Any sender other than a button is ignored, because the command comes from the button's
        // Tag.
        if (sender is not NSButton button)
            return;

        var command = (CommandId)(int)button.Tag;
        // The window is hidden before the event fires, so the command's handler runs with settings
        // off screen.
        OrderOut(null);
        CommandRequested?.Invoke(command);
    }

    [Export("clearHistory:")]
    public void ClearHistory(NSObject? sender)
    {
        OrderOut(null);
        // The clearing itself is left to the event subscriber.
        CommandRequested?.Invoke(CommandId.ClearHistory);
    }

    [Export("saveName:")]
    public void SaveName(NSObject? sender)
    {
        // Trimming makes a whitespace-only name count as empty and be rejected; a null value is
        // also rejected. The trimmed text is what gets saved.
        var name = _nameField.StringValue?.Trim();
        if (string.IsNullOrEmpty(name))
        {
            MacTransferViews.SetStatus(_nameStatus, "Enter a device name first.", NSColor.SystemRed);
            return;
        }
        _host.SetDisplayName(name);
        MacTransferViews.SetStatus(_nameStatus, "Device name saved.", NSColor.SystemGreen);
    }

    /// <summary>
    /// async void, so every failure from the await must be handled inside; the try block does that.
    /// </summary>
    [Export("unpair:")]
    public async void Unpair(NSObject? sender)
    {
        // SelectedRow is -1 with no selection; the upper bound also rejects a selection that
        // points past the current list.
        var row = (int)_peerTable.SelectedRow;
        if (row < 0 || row >= _peers.Count)
        {
            MacTransferViews.SetStatus(_peerStatus, "Select a paired device to unpair.", NSColor.SystemRed);
            return;
        }
        // Captured before the await so the status messages can still name the peer after the list
        // is refreshed.
        var peer = _peers[row];
        try
        {
            // Passes no cancellation, so the operation runs to completion or throws.
            await _host.ForgetPeerAsync(peer.DeviceId, default);
        }
        catch (System.Exception ex)
        {
            // Reloads even on failure so the table shows whatever the store now holds.
            RefreshPeers();
            MacTransferViews.SetStatus(_peerStatus, $"Could not unpair {peer.DisplayName}: {ex.Message}", NSColor.SystemRed);
            return;
        }
        RefreshPeers();
        MacTransferViews.SetStatus(_peerStatus, $"Unpaired {peer.DisplayName}.", NSColor.SystemGreen);
    }

    [Export("autoApplyChanged:")]
    public void AutoApplyChanged(NSObject? sender)
    {
        // Takes effect at once; there is no separate save step for this option.
        _host.Sync.AutoApplyRemoteToOsClipboard = _autoApply.State == NSCellStateValue.On;
    }

    [Export("autostartChanged:")]
    public void AutostartChanged(NSObject? sender)
    {
        // The checkbox's new state after the click decides whether autostart is turned on or off.
        if (_autostart.State == NSCellStateValue.On)
            MacPermissions.EnableAutostart();
        else
            MacPermissions.DisableAutostart();
    }

    [Export("openAccessibility:")]
    public void OpenAccessibility(NSObject? sender)
    {
        MacPermissions.OpenAccessibilitySettings();
    }

    [Export("openReleaseConnection:")]
    public void OpenReleaseConnection(NSObject? sender)
    {
        // Built on first click and reused afterwards.
        _releaseConnection ??= new ReleaseConnectionWindow(_host);
        _releaseConnection.ShowCentered();
    }

    [Export("maxItemsChanged:")]
    public void MaxItemsChanged(NSObject? sender)
    {
        // The stepper keeps its value inside 5 to 10,000, so no extra range check is done here.
        var value = _maxItemsStepper.IntValue;
        _maxItemsValueLabel.StringValue = $"{value} items";
        _host.Settings.MaxHistoryItems = value;
    }

    [Export("autoDeleteChanged:")]
    public void AutoDeleteChanged(NSObject? sender)
    {
        // A selection index of -1 or anything past 5 maps to Never.
        _host.Settings.AutoDeleteMode = IndexToAutoDeleteMode(
            (int)_autoDeletePopup.IndexOfSelectedItem);
    }

    private void RefreshPeers()
    {
        // Takes a fresh snapshot, then ReloadData makes the table ask the data source for the new
        // row count.
        _peers = _host.Peers.All().ToList();
        _peerTable.ReloadData();
        MacTransferViews.SetStatus(_peerStatus,
            _peers.Count == 0
                ? "No paired devices yet."
                : $"{_peers.Count} paired device(s).",
            NSColor.SecondaryLabel);
    }

    /// <summary>
    /// Unknown modes show as Never (index 0); indices follow the popup's item order.
    /// </summary>
    private static int AutoDeleteModeToIndex(AutoDeleteMode mode) => mode switch
    {
        AutoDeleteMode.Never => 0,
        AutoDeleteMode.OnLaunch => 1,
        AutoDeleteMode.Older1Day => 2,
        AutoDeleteMode.Older10Days => 3,
        AutoDeleteMode.Older30Days => 4,
        AutoDeleteMode.Older90Days => 5,
        _ => 0,
    };

    private static AutoDeleteMode IndexToAutoDeleteMode(int index) => index switch
    {
        0 => AutoDeleteMode.Never,
        1 => AutoDeleteMode.OnLaunch,
        2 => AutoDeleteMode.Older1Day,
        3 => AutoDeleteMode.Older10Days,
        4 => AutoDeleteMode.Older30Days,
        5 => AutoDeleteMode.Older90Days,
        _ => AutoDeleteMode.Never,
    };

    /// <summary>
    /// Supplies only the row count; cell content comes from PeerDelegate.
    /// </summary>
    private sealed class PeerDataSource : NSTableViewDataSource
    {
        private readonly SettingsWindow _owner;
        public PeerDataSource(SettingsWindow owner) => _owner = owner;
        public override nint GetRowCount(NSTableView tableView) => _owner._peers.Count;
    }

    private sealed class PeerDelegate : NSTableViewDelegate
    {
        private readonly SettingsWindow _owner;
        public PeerDelegate(SettingsWindow owner) => _owner = owner;

        public override NSView? GetViewForItem(NSTableView tableView, NSTableColumn? tableColumn, nint row)
        {
            // The row index comes from the table, which was sized from _peers.Count at the last
            // reload.
            var peer = _owner._peers[(int)row];
            // A new horizontal stack is built for every row request: the peer's name and platform,
            // then its last known host in smaller secondary text.
            var stack = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Spacing = 8,
                EdgeInsets = new NSEdgeInsets(0, 8, 0, 8),
            };
            stack.AddArrangedSubview(MacTransferViews.Cell($"{peer.DisplayName} ({peer.Platform})"));
            // Shows a question mark when no host has been recorded for the peer.
            var detail = MacTransferViews.Cell(peer.LastKnownHost ?? "?");
            detail.Font = NSFont.SystemFontOfSize(11);
            detail.TextColor = NSColor.SecondaryLabel;
            stack.AddArrangedSubview(detail);
            return stack;
        }
    }
}
