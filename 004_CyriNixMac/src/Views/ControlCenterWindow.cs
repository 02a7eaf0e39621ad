/*
 * Runs a single AppKit window in which a section picker, a search field and a clip filter drive
 * one four-column table, and a details pane with Content, Readable and JSON tabs shows the one
 * selected row. RefreshAll loads the current section's data from the host. RefreshRows turns that
 * data into DashboardRow records and uses a fingerprint to choose between a full reload, an
 * in-place text reload or no reload. UpdateDetailsFromSelection then fills the details pane and
 * decides which action buttons show, and LayoutActionButtons packs those buttons to the right.
 * ShowSection starts a one-second timer and a key monitor, and StopTimer ends both.
 */
using AppKit;
using Foundation;
using CoreGraphics;
using CyriNix.Core.Clipboard;
using CyriNix.Core.Messaging;
using CyriNix.Core.Pairing;
using CyriNix.Core.FileTransfer;
using CyriNix.Core.Services;
using CyriNix.Core.Sync;

namespace CyriNix.Mac.Views;

/// <summary>
/// Native AppKit Control Center: clipboard history, work, transfers, synced files,
/// peers and diagnostics. The controller supplies the actions and services.
/// </summary>
public sealed class ControlCenterWindow : NSWindow
{
    /// <summary>
    /// Every list shown here and every action target comes from _host; the window keeps only the
    /// current section's snapshots between refreshes.
    /// </summary>
    private readonly CyriNixHost _host;
    private readonly NSSegmentedControl _sections;
    private readonly NSSearchField _search;
    private readonly NSSegmentedControl _filters;
    private readonly NSTableView _table;
    private readonly NSScrollView _tableScroll;
    /// <summary>
    /// The table's target and the menu's delegate are also kept in fields because AppKit does not
    /// retain a control's target or a menu's delegate, so the managed objects need a reference here
    /// to stay alive.
    /// </summary>
    private readonly TableActionTarget _tableTarget;
    private readonly ContextMenuDelegate _menuDelegate;
    private readonly NSTextField _stats;
    private readonly NSTextField _detailTitle;
    private readonly NSTextField _detailMeta;
    private readonly NSTextField _readable;
    private readonly NSTextField _raw;
    private readonly NSTabView _tabs;
    /// <summary>
    /// The Content tab item is held separately because ShowContentTab removes it from _tabs for
    /// non-clipboard rows and inserts it again later.
    /// </summary>
    private readonly NSTabViewItem _contentTab;
    private readonly MacClipContentView _content;
    private readonly NSButton _pasteButton;
    private readonly NSButton _copyClipButton;
    private readonly NSButton _pinButton;
    private readonly NSButton _deleteButton;
    private readonly NSButton _copyDetailsButton;
    private readonly NSButton _sendFileButton;
    private readonly NSButton _pullFileButton;
    private readonly NSButton _copyBundleButton;
    private readonly NSButton _cancelWorkButton;
    private readonly NSButton _retryTransferButton;
    private readonly NSButton _cancelTransferButton;
    private readonly NSButton _revealFileButton;
    private readonly NSButton _saveImageButton;
    private readonly NSButton _openPeerButton;
    private readonly NSButton _refreshPeersButton;
    private readonly NSButton _testConnectionButton;
    private readonly NSButton _reviewSyncButton;
    private readonly NSButton _pauseSyncButton;
    /// <summary>
    /// Holds at most one open review window per synced root id; the entry is removed when that
    /// window closes, so a second request brings the existing window forward instead of opening a
    /// duplicate.
    /// </summary>
    private readonly Dictionary<string, SyncReviewWindow> _syncReviews = new();
    /// <summary>
    /// True while a pause or resume call is in flight; both sync actions return early and their
    /// buttons are disabled until it is cleared in the finally block.
    /// </summary>
    private bool _changingSync;
    private readonly NSButton _closeButton;
    /// <summary>
    /// The refresh timer and the key monitor always start and stop together (ShowSection and
    /// StopTimer), while the toast pair is independent: while _toastText is set it replaces the
    /// stats line.
    /// </summary>
    private NSTimer? _timer;
    private NSObject? _keyMonitor;
    private NSTimer? _toastTimer;
    private string? _toastText;

    /// <summary>
    /// Colours picked per origin device by DeviceColor; the index comes from
    /// ClipboardContent.DeviceColorIndex, so a device's colour depends only on its id and the
    /// palette length.
    /// </summary>
    private static readonly NSColor[] DevicePalette =
    [
        NSColor.SystemBlue, NSColor.SystemGreen, NSColor.SystemPurple,
        NSColor.SystemOrange, NSColor.SystemTeal, NSColor.SystemRed,
    ];
    /// <summary>
    /// The current section decides which data RefreshAll loads, the column titles, which rows are
    /// built and which buttons are laid out.
    /// </summary>
    private CyriNixDashboardSection _section = CyriNixDashboardSection.Clipboard;
    private ClipListFilter _clipFilter;
    /// <summary>
    /// Cache of the full clip fetched with History.Get for the single selected clip row, since list
    /// rows come from RecentMetadata; set to null whenever a pin change or a non-clip selection
    /// makes it stale.
    /// </summary>
    private ClipboardItem? _hydratedClip;
    /// <summary>
    /// Per-section snapshots; RefreshAll reloads only the ones the current section uses, so the
    /// others keep whatever they held when last loaded.
    /// </summary>
    private IReadOnlyList<ClipboardItem> _clips = [];
    private IReadOnlyList<WorkAuditRecord> _work = [];
    private IReadOnlyList<FileTransferProgress> _transfers = [];
    private IReadOnlyList<PairedPeer> _peers = [];
    private IReadOnlyList<SyncedFilesDashboardRow> _syncedFiles = [];
    /// <summary>
    /// What the table displays: table row i is _rows[i], so every row index taken from the table is
    /// range-checked against _rows.Count before use.
    /// </summary>
    private List<DashboardRow> _rows = [];
    /// <summary>
    /// The Tag of the selected row when exactly one non-header row is selected (a hydrated clip for
    /// clipboard rows), otherwise null; most action methods pattern-match on it and return early
    /// when the type does not fit.
    /// </summary>
    private object? _selected;
    /// <summary>
    /// Text of the Readable and JSON tabs for the current selection, reused by Copy details, Copy
    /// JSON and the detail window so they show exactly what the pane shows.
    /// </summary>
    private string _currentReadable = string.Empty;
    private string _currentRaw = string.Empty;
    /// <summary>
    /// Set during a full reload so SelectionDidChange does not rebuild details while the table is
    /// half-updated; RefreshRows updates the details itself afterwards.
    /// </summary>
    private bool _refreshingRows;
    /// <summary>
    /// Section the column titles and widths were last set for; null at start, so the first refresh
    /// always configures the columns.
    /// </summary>
    private CyriNixDashboardSection? _configuredColumnsForSection;
    /// <summary>
    /// Fingerprint of the rows at the last full reload; setting it to null forces the next
    /// RefreshRows to reload everything.
    /// </summary>
    private string? _lastRowsFingerprint;
    /// <summary>
    /// Selection key the details pane was last built for; while it matches the current key,
    /// periodic refreshes leave the details untouched.
    /// </summary>
    private string? _lastDetailsSelectionKey;

    /// <summary>
    /// The clip actions, file send and pull, settings and dropped-file sends are only raised as
    /// events; whoever subscribes does the actual pasteboard, transfer or settings work.
    /// </summary>
    public event Action<ClipboardItem>? ClipboardPasteRequested;
    public event Action<ClipboardItem>? ClipboardCopyRequested;
    public event Action? TransferSendRequested;
    public event Action? TransferPullRequested;
    public event Action? SettingsRequested;
    public event Action<IReadOnlyList<string>>? SendToDeviceRequested;
    /// <summary>
    /// Set by ShowSection to the app that was frontmost before this window was activated, for use
    /// as the paste target.
    /// </summary>
    public NSRunningApplication? PreviousActiveApp { get; private set; }

    /// <summary>
    /// The initial frame is 1120 by 720; every child view below is placed with fixed frames in that
    /// space, with the origin at the bottom-left as usual in AppKit.
    /// </summary>
    public ControlCenterWindow(CyriNixHost host) : base(new CGRect(0, 0, 1120, 720), NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable, NSBackingStore.Buffered, false)
    {
        _host = host;
        Title = "CyriNix Control Center";
        // Keeps the native window alive after it is closed so the same instance can be shown again
        // by ShowSection.
        ReleaseWhenClosed(false);
        BackgroundColor = NSColor.WindowBackground;
        MinSize = new CGSize(1000, 640);
        // Closing stops the refresh timer and removes the key monitor; windowWillClose below does
        // the same, and StopTimer tolerates being called twice.
        WillClose += (_, _) => StopTimer();

        var root = ContentView!;
        var header = MacTransferViews.Bold("CyriNix Control Center", 18, 680, 360);
        header.Font = NSFont.BoldSystemFontOfSize(20);
        root.AddSubview(header);
        root.AddSubview(MacTransferViews.Hint("Clipboard history, live agent work, transfers, and diagnostics in one place.", 18, 656, 620, 20));
        // Falls back to the stock action image when the gear symbol cannot be loaded; the null
        // check covers the case where neither image exists.
        var settings = NSImage.GetSystemSymbol("gearshape.fill", "Settings") ?? NSImage.ImageNamed(NSImageName.ActionTemplate);
        if (settings is not null) settings.Size = new CGSize(18, 18);
        var settingsButton = new NSButton(new CGRect(990, 658, 112, 32))
        {
            Title = "Settings",
            ToolTip = "Settings",
            Image = settings,
            ImagePosition = NSCellImagePosition.ImageLeft,
            ImageScaling = NSImageScale.ProportionallyDown,
            Font = NSFont.SystemFontOfSize(13),
            BezelStyle = NSBezelStyle.Rounded,
            Target = this,
            Action = new ObjCRuntime.Selector("openSettings:"),
            AutoresizingMask = NSViewResizingMask.MinXMargin,
        };
        root.AddSubview(settingsButton);
        // Right-aligned and anchored with MinXMargin so it stays next to the Settings button when
        // the window is widened.
        var hint = MacTransferViews.Hint($"{MacTransferViews.ShortcutLabel("Ctrl+Alt+V")} opens Clipboard", 700, 664, 278, 22); hint.Alignment = NSTextAlignment.Right; hint.AutoresizingMask = NSViewResizingMask.MinXMargin; root.AddSubview(hint);

        // The segment order here must match SectionToSegment and SegmentToSection: Clipboard 0,
        // Work 1, Transfers 2, Synced files 3, Peers 4, Diagnostics 5.
        _sections = new NSSegmentedControl(new CGRect(18, 608, 620, 30))
        {
            SegmentCount = 6,
            SelectedSegment = 0,
            Target = this,
            Action = new ObjCRuntime.Selector("sectionChanged:"),
        };
        _sections.SetLabel("Clipboard", 0);
        _sections.SetLabel("Work", 1);
        _sections.SetLabel("Transfers", 2);
        _sections.SetLabel("Synced files", 3);
        _sections.SetLabel("Peers", 4);
        _sections.SetLabel("Diagnostics", 5);
        _sections.SetWidth(96, 0); _sections.SetWidth(78, 1); _sections.SetWidth(102, 2); _sections.SetWidth(110, 3); _sections.SetWidth(70, 4); _sections.SetWidth(100, 5);
        root.AddSubview(_sections);

        _search = new NSSearchField(new CGRect(18, 568, 430, 28)) { PlaceholderString = "Search this view..." };
        _search.Delegate = new SearchDelegate(this);
        root.AddSubview(_search);

        // Segment i is labelled from Filters[i], and ClipFilterChanged maps the selected segment
        // back through the same list, so the two must stay in the same order.
        var clipFilters = ClipboardContent.Filters;
        _filters = new NSSegmentedControl(new CGRect(18, 538, 430, 24))
        {
            SegmentCount = clipFilters.Count,
            TrackingMode = NSSegmentSwitchTracking.SelectOne,
            ControlSize = NSControlSize.Small,
            Font = NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize),
            Target = this,
            Action = new ObjCRuntime.Selector("clipFilterChanged:"),
        };
        for (int i = 0; i < clipFilters.Count; i++)
        {
            _filters.SetLabel(clipFilters[i].Label, i);
            _filters.SetWidth(68, i);
        }
        _filters.SelectedSegment = 0;
        root.AddSubview(_filters);

        _stats = MacTransferViews.Hint(string.Empty, 18, 512, 430, 20);
        _stats.LineBreakMode = NSLineBreakMode.TruncatingTail;
        root.AddSubview(_stats);

        // Group header rows float at the top while scrolling because TableDelegate.IsGroupRow
        // reports the clip headers as group rows.
        _table = new NSTableView
        {
            RowHeight = 26,
            UsesAlternatingRowBackgroundColors = true,
            FloatsGroupRows = true,
        };
        // The identifiers a to d are what TableDelegate maps to DashboardRow.A to D; these titles
        // and widths are placeholders that ConfigureColumns replaces on the first refresh.
        _table.AddColumn(new NSTableColumn("a") { Title = "A", Width = 94 });
        _table.AddColumn(new NSTableColumn("b") { Title = "B", Width = 206 });
        _table.AddColumn(new NSTableColumn("c") { Title = "C", Width = 106 });
        _table.AddColumn(new NSTableColumn("d") { Title = "D", Width = 110 });
        _table.DataSource = new DataSource(this);
        _table.Delegate = new TableDelegate(this);
        _tableTarget = new TableActionTarget(this);
        _table.Target = _tableTarget;
        // The double-click selector is exported on the separate TableActionTarget object, not on
        // the window, so the table's target is that object.
        _table.DoubleAction = new ObjCRuntime.Selector("rowDoubleClicked:");
        _menuDelegate = new ContextMenuDelegate(this);
        // AutoEnablesItems is off so the Enabled flags set by AddMenuItem are kept; the menu
        // delegate rebuilds every item each time the menu is about to open.
        _table.Menu = new NSMenu { AutoEnablesItems = false, Delegate = _menuDelegate };
        // Registers both the uniform type identifier and the AppKit constant for file URLs;
        // DataSource accepts drops only while the Transfers section is showing.
        _table.RegisterForDraggedTypes(["public.file-url", NSPasteboard.NSPasteboardTypeFileUrl]);
        // Only the height follows the window, so the list keeps its 430-point width and extra
        // width goes to the details tabs.
        _tableScroll = new NSScrollView(new CGRect(18, 68, 430, 436)) { HasVerticalScroller = true, HasHorizontalScroller = true, BorderType = NSBorderType.BezelBorder, DocumentView = _table, AutoresizingMask = NSViewResizingMask.HeightSizable };
        root.AddSubview(_tableScroll);

        _detailTitle = MacTransferViews.Bold("Nothing selected", 474, 578, 600); _detailTitle.AutoresizingMask = NSViewResizingMask.WidthSizable; _detailTitle.LineBreakMode = NSLineBreakMode.TruncatingTail; root.AddSubview(_detailTitle);
        _detailMeta = MacTransferViews.Hint("Pick a row to inspect it.", 474, 554, 600, 20); _detailMeta.AutoresizingMask = NSViewResizingMask.WidthSizable; _detailMeta.LineBreakMode = NSLineBreakMode.TruncatingTail; root.AddSubview(_detailMeta);
        _tabs = new NSTabView(new CGRect(474, 68, 628, 468)) { AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable };
        _content = new MacClipContentView(new CGRect(0, 0, 596, 430));
        _contentTab = new NSTabViewItem { Label = "Content", View = _content };
        _tabs.Add(_contentTab);
        _readable = BuildTextDocument();
        _tabs.Add(BuildTab("Readable", _readable));
        _raw = BuildTextDocument();
        _tabs.Add(BuildTab("JSON / raw", _raw));
        root.AddSubview(_tabs);

        // ActionButton creates each button at a placeholder x of 0; the real frames come from
        // LayoutActionButtons, which runs again after each details update.
        _pasteButton = ActionButton("Paste", "pasteClipboard:");
        _copyClipButton = ActionButton("Copy", "copyClipboard:");
        _copyClipButton.BezelColor = NSColor.ControlAccent; // the one default action
        _pinButton = ActionButton("Pin", "pinClipboard:");
        _deleteButton = ActionButton("Delete", "deleteClipboard:");
        _copyDetailsButton = ActionButton("Copy details", "copyDetails:");
        _sendFileButton = ActionButton("Send...", "sendFileFromTransfers:");
        _pullFileButton = ActionButton("Get...", "pullFileFromTransfers:");
        _copyBundleButton = ActionButton("Copy bundle", "copyDiagnosticsBundle:");
        _cancelWorkButton = ActionButton("Cancel work", "cancelWork:");
        _retryTransferButton = ActionButton("Retry", "retryTransfer:");
        _cancelTransferButton = ActionButton("Cancel", "cancelTransfer:");
        _revealFileButton = ActionButton("Reveal", "revealFile:");
        _saveImageButton = ActionButton("Save image", "saveClipboardImage:");
        _openPeerButton = ActionButton("Open peer", "openPeer:");
        _refreshPeersButton = ActionButton("Refresh peers", "refreshPeers:");
        _testConnectionButton = ActionButton("Test connection", "testPeerConnection:");
        _reviewSyncButton = ActionButton("Review copies…", "reviewSync:");
        _pauseSyncButton = ActionButton("Pause here", "pauseSync:");
        // ActionButton leaves the target unset, so this loop points every action button at the
        // window, where the Export methods live, and anchors it to the bottom-right.
        foreach (var button in new[] { _pasteButton, _copyClipButton, _pinButton, _deleteButton, _copyDetailsButton, _sendFileButton, _pullFileButton, _copyBundleButton, _cancelWorkButton, _retryTransferButton, _cancelTransferButton, _revealFileButton, _saveImageButton, _openPeerButton, _refreshPeersButton, _testConnectionButton, _reviewSyncButton, _pauseSyncButton })
        {
            button.Target = this;
            button.AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxYMargin;
            root.AddSubview(button);
        }
        // performClose: goes through the normal close path, so WillClose fires and the timer
        // stops; the Escape character as key equivalent closes the window from the keyboard.
        _closeButton = new NSButton(new CGRect(1018, 24, 84, 28)) { Title = "Close", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("performClose:"), KeyEquivalent = "\u001b", AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxYMargin };
        root.AddSubview(_closeButton);
        // At this point no button is hidden yet, so this places the Clipboard group; the first
        // RefreshAll from ShowSection hides the others and lays out again before the window
        // appears.
        LayoutActionButtons();
    }

    [Export("openSettings:")]
    private void OpenSettings(NSObject sender) => SettingsRequested?.Invoke();

    /// <summary>
    /// Records the frontmost application before this window activates itself, because after
    /// ActivateIgnoringOtherApps the frontmost app would be this one.
    /// </summary>
    public void ShowSection(CyriNixDashboardSection section)
    {
        PreviousActiveApp = NSWorkspace.SharedWorkspace.FrontmostApplication;
        _section = section;
        _sections.SelectedSegment = SectionToSegment(section);
        RefreshAll(false);
        // Any earlier timer is invalidated first so repeated ShowSection calls never leave two
        // refresh timers running.
        _timer?.Invalidate();
        _timer = NSTimer.CreateRepeatingScheduledTimer(1, _ =>
        {
            // Auto-refresh only while the window is actually visible; a dashboard
            // hidden behind other apps would otherwise rebuild the table every second.
            if (!IsVisible) { StopTimer(); return; }
            // A visible but fully covered window keeps its timer and only skips the refresh, so it
            // resumes updating as soon as it is uncovered.
            if (!OcclusionState.HasFlag(NSWindowOcclusionState.Visible)) return;
            RefreshAll(true);
        });
        // Re-installed on each show because StopTimer removes the monitor whenever the window
        // hides or closes.
        StartKeyMonitor();
        // Focus goes to the search field, so the table shortcuts in HandleTableKeys stay inactive
        // until the table itself takes focus.
        Center(); MakeKeyAndOrderFront(null); NSApplication.SharedApplication.ActivateIgnoringOtherApps(true); MakeFirstResponder(_search);
    }

    [Export("windowWillClose:")]
    public void WindowWillClose(NSNotification notification) => StopTimer();

    /// <summary>
    /// The search text is cleared because a needle typed for one section could hide every row of
    /// another; selection is not preserved since row keys from the old section cannot match.
    /// </summary>
    [Export("sectionChanged:")]
    public void SectionChanged(NSObject sender)
    {
        _section = SegmentToSection(_sections.SelectedSegment);
        _search.StringValue = string.Empty;
        RefreshAll(false);
    }

    [Export("clipFilterChanged:")]
    public void ClipFilterChanged(NSObject sender)
    {
        var filters = ClipboardContent.Filters;
        var index = (int)_filters.SelectedSegment;
        // SelectedSegment is -1 when no segment is selected, and any out-of-range index falls back
        // to ClipListFilter.All.
        _clipFilter = index >= 0 && index < filters.Count ? filters[index].Value : ClipListFilter.All;
        // Filtering only rebuilds rows from the clips already loaded; it does not re-read history.
        RefreshRows(preserveSelection: true);
    }

    [Export("pasteClipboard:")]
    public void PasteClipboard(NSObject sender)
    {
        // Works only on a single selected clip; with several rows selected _selected is null and
        // nothing happens.
        if (_selected is not ClipboardItem clip) return;
        // The window is hidden and its refresh and key handling stopped before subscribers are
        // told, so the Control Center is no longer in front when the paste request is handled.
        OrderOut(null);
        StopTimer();
        ClipboardPasteRequested?.Invoke(clip);
    }

    [Export("copyClipboard:")]
    public void CopyClipboard(NSObject sender)
    {
        if (_selected is not ClipboardItem clip) return;
        ClipboardCopyRequested?.Invoke(clip);
        // A copy gets a brief confirmation in the status band; it never steals focus.
        var title = CyriNixDashboard.ClipboardTitle(clip);
        ShowToast("✓ Copied “" + (title.Length > 48 ? title[..45] + "…" : title) + "”");
    }

    [Export("pinClipboard:")]
    public void PinClipboard(NSObject sender)
    {
        // Pin acts on every selected clip: if any of them is unpinned all are pinned, and only
        // when all are already pinned are they all unpinned; the context menu's Pin or Unpin label
        // follows the same rule.
        var selected = SelectedClips();
        if (selected.Count == 0) return;
        var pin = selected.Any(clip => !clip.Pinned);
        foreach (var clip in selected) _host.History.SetPinned(clip.Id, pin);
        // The cached full clip is dropped so the details pane reloads it with the new pin state.
        _hydratedClip = null;
        RefreshAll(true);
        ShowToast(pin ? "Pinned " + Plural(selected.Count, "clip") : "Unpinned " + Plural(selected.Count, "clip"));
    }

    /// <summary>
    /// Deletes the selected clips here and on paired devices, after a confirmation alert.
    /// </summary>
    [Export("deleteClipboard:")]
    public async void DeleteClipboard(NSObject sender)
    {
        var selected = SelectedClips();
        if (selected.Count == 0) return;
        var alert = new NSAlert
        {
            MessageText = selected.Count == 1 ? "Delete clipboard item?" : $"Delete {selected.Count} clipboard items?",
            InformativeText = selected.Count == 1
                ? "This removes the item from this Mac and tells paired devices to remove it too."
                : "This removes them from this Mac and tells paired devices to remove them too.",
            AlertStyle = NSAlertStyle.Warning,
        };
        alert.AddButton("Delete");
        alert.AddButton("Cancel");
        // RunModal returns 1000 for the first added button, which is Delete; Cancel or closing the
        // alert leaves everything unchanged.
        if (alert.RunModal() != 1000) return;
        // Captures the topmost selected row before the rows change; with nothing selected
        // DefaultIfEmpty makes it 0.
        var index = SelectedRowIndexes().DefaultIfEmpty(0).Min();
        var ids = selected.Select(c => c.Id).ToList();
        // The delete runs on a thread-pool thread; on failure the message is shown and the list is
        // reloaded so it reflects whatever the store now holds.
        try { await Task.Run(() => _host.Sync.DeleteItemsAsync(ids)); }
        catch (Exception error) { ShowAlert("Delete failed", error.Message); RefreshAll(false); return; }
        // RefreshAll(false) clears the selection and selects the first row, then SelectNearRow
        // moves the selection back to where the deleted rows were.
        RefreshAll(false);
        SelectNearRow(index);
        ShowToast("Deleted " + Plural(ids.Count, "clip") + " here and on paired devices");
    }

    /// <summary>
    /// Removes duplicate clips after confirmation; the newest copy of each item and
    /// anything pinned is kept.
    /// </summary>
    [Export("removeDuplicateClips:")]
    public async void RemoveDuplicateClips(NSObject sender)
    {
        IReadOnlyList<string> redundant;
        // The duplicate scan runs off the main thread before any alert, so the confirmation can
        // state the exact number of clips to remove.
        try { redundant = await Task.Run(() => _host.Sync.FindDuplicateItemIds()); }
        catch (Exception error) { ShowAlert("Could not look for duplicates", error.Message); return; }
        // With nothing to remove the user only gets a toast, and no alert is shown.
        if (redundant.Count == 0) { ShowToast("No duplicate clips found"); return; }
        var alert = new NSAlert
        {
            MessageText = "Remove duplicate clips?",
            InformativeText = "Remove " + Plural(redundant.Count, "duplicate clip") + "? The newest copy of each item and anything pinned is kept. Paired devices remove them too.",
            AlertStyle = NSAlertStyle.Informational,
        };
        alert.AddButton("Remove");
        alert.AddButton("Cancel");
        if (alert.RunModal() != 1000) return;
        try
        {
            // Removal is given the same id list the user confirmed; the count it returns, not the
            // count found, goes into the toast.
            var removed = await Task.Run(() => _host.Sync.RemoveDuplicateItemsAsync(default, redundant));
            RefreshAll(true);
            ShowToast("Removed " + Plural(removed, "duplicate clip"));
        }
        catch (Exception error) { ShowAlert("Could not remove duplicates", error.Message); }
    }

    public void RowDoubleClicked(NSObject sender)
    {
        // Uses the clicked row rather than the selection; a double-click on empty space gives -1
        // and one on a header row is ignored.
        var row = (int)_table.ClickedRow;
        if (row < 0 || row >= _rows.Count || _rows[row].IsGroup) return;
        // On Clipboard, double-click copies the clip; elsewhere it opens the details window.
        if (_section == CyriNixDashboardSection.Clipboard) { CopyClipboard(sender); return; }
        OpenDetails(sender);
    }

    [Export("copyDetails:")]
    public void CopyDetails(NSObject sender)
    {
        // Prefers the readable text and falls back to the raw JSON; when both are blank the
        // pasteboard is left untouched.
        var text = string.IsNullOrWhiteSpace(_currentReadable) ? _currentRaw : _currentReadable;
        if (string.IsNullOrWhiteSpace(text)) return;
        NSPasteboard.GeneralPasteboard.ClearContents();
        NSPasteboard.GeneralPasteboard.SetStringForType(text, NSPasteboard.NSPasteboardTypeString);
    }

    [Export("copyRawJson:")]
    public void CopyRawJson(NSObject sender)
    {
        if (string.IsNullOrWhiteSpace(_currentRaw)) return;
        NSPasteboard.GeneralPasteboard.ClearContents();
        NSPasteboard.GeneralPasteboard.SetStringForType(_currentRaw, NSPasteboard.NSPasteboardTypeString);
    }

    [Export("copyDiagnosticsBundle:")]
    public void CopyDiagnosticsBundle(NSObject sender)
    {
        NSPasteboard.GeneralPasteboard.ClearContents();
        // The bundle is built from the host at click time rather than from the currently shown
        // details.
        NSPasteboard.GeneralPasteboard.SetStringForType(CyriNixDashboard.BuildDiagnosticsBundle(_host), NSPasteboard.NSPasteboardTypeString);
    }

    [Export("sendFileFromTransfers:")]
    public void SendFileFromTransfers(NSObject sender) => TransferSendRequested?.Invoke();
    [Export("pullFileFromTransfers:")]
    public void PullFileFromTransfers(NSObject sender) => TransferPullRequested?.Invoke();

    [Export("cancelWork:")]
    public void CancelWork(NSObject sender)
    {
        // Only work that CyriNixDashboard.IsActiveWork reports as active can be canceled; the
        // record is marked canceled with a fixed note.
        if (_selected is not WorkAuditRecord record || !CyriNixDashboard.IsActiveWork(record)) return;
        _host.WorkAudit.MarkCanceled(record.WorkId, "Canceled from CyriNix Control Center.");
        RefreshAll(true);
    }

    [Export("retryTransfer:")]
    public void RetryTransfer(NSObject sender)
    {
        // Retry needs a retryable transfer and its original source path, and it sends that same
        // path again to the same peer as a new send.
        if (_selected is not FileTransferProgress transfer || !CyriNixDashboard.CanRetryTransfer(transfer) || string.IsNullOrWhiteSpace(transfer.SourcePath)) return;
        try { _host.FileTransfer.SendFileAsync(transfer.PeerDeviceId, transfer.SourcePath!); RefreshAll(true); }
        catch (Exception error) { ShowAlert("Retry failed", error.Message); }
    }

    [Export("cancelTransfer:")]
    public void CancelTransfer(NSObject sender)
    {
        // Terminal transfers are skipped because there is nothing left to cancel.
        if (_selected is not FileTransferProgress transfer || transfer.IsTerminal) return;
        _host.FileTransfer.Cancel(transfer.TransferId);
        RefreshAll(true);
    }

    [Export("revealFile:")]
    public void RevealFile(NSObject sender)
    {
        if (_selected is not FileTransferProgress transfer) return;
        // The path to reveal comes from RevealPathForTransfer; a blank result means no local file
        // exists yet, which is reported instead of opening Finder.
        var path = CyriNixDashboard.RevealPathForTransfer(transfer);
        if (string.IsNullOrWhiteSpace(path)) { ShowAlert("Nothing to reveal", "This transfer does not have a local file path available yet."); return; }
        NSWorkspace.SharedWorkspace.ActivateFileViewer([NSUrl.FromFilename(path)]);
    }

    [Export("saveClipboardImage:")]
    public void SaveClipboardImage(NSObject sender)
    {
        // Only a single selected image clip with a non-empty byte array can be saved; the bytes
        // are written as they are stored.
        if (_selected is not ClipboardItem { Kind: ClipboardKind.Image } clip || clip.Bytes is not { Length: > 0 } bytes) return;
        var save = NSSavePanel.SavePanel;
        // Uses the clip's file name when it has one, otherwise a name built from the first 8
        // characters of its id, shortened by ShortId; SafeFileName then ensures a .png ending.
        save.NameFieldStringValue = SafeFileName(clip.FileName, "cyrinix-" + CyriNixDashboard.ShortId(clip.Id, 8) + ".png");
        save.AllowedFileTypes = ["png"];
        // A save panel result of 1 is the OK button; a cancel or a URL without a path ends here
        // without writing.
        if (save.RunModal() != 1 || save.Url?.Path is not { Length: > 0 } path) return;
        try { File.WriteAllBytes(path, bytes); }
        catch (Exception error) { ShowAlert("Could not save image", error.Message); }
    }

    [Export("openPeer:")]
    public void OpenPeer(NSObject sender)
    {
        // The peer id comes from a peer row directly, or from the peer recorded on a transfer or a
        // work item; any other selection has no peer to open.
        var deviceId = _selected is PairedPeer p ? p.DeviceId
            : _selected is FileTransferProgress t ? t.PeerDeviceId
            : _selected is WorkAuditRecord w ? w.PeerDeviceId
            : null;
        if (string.IsNullOrWhiteSpace(deviceId)) return;
        _section = CyriNixDashboardSection.Peers;
        _sections.SelectedSegment = SectionToSegment(_section);
        _search.StringValue = string.Empty;
        // After switching, the peer row is selected by its key and scrolled into view; if that
        // peer is not listed, the first row chosen by the refresh stays selected.
        RefreshAll(false); SelectByKey("peer:" + deviceId, true); UpdateDetailsFromSelection();
    }

    [Export("refreshPeers:")]
    public async void RefreshPeers(NSObject sender)
    {
        // The button is disabled so refreshes cannot overlap, and the finally block re-enables it
        // and reloads the list whether the refresh succeeded or failed.
        _refreshPeersButton.Enabled = false;
        try { await _host.RefreshPeerPresenceAsync(); }
        catch (Exception error) { ShowAlert("Peer refresh failed", error.Message); }
        finally { _refreshPeersButton.Enabled = true; RefreshAll(true); }
    }

    [Export("testPeerConnection:")]
    public async void TestPeerConnection(NSObject sender)
    {
        if (_selected is not PairedPeer peer) return;
        // The device id is captured before awaiting, because the periodic refresh can change
        // _selected while the test runs.
        var deviceId = peer.DeviceId;
        _testConnectionButton.Enabled = false;
        _testConnectionButton.Title = "Testing...";
        try
        {
            var result = await _host.TestPeerConnectionAsync(deviceId);
            var detail = string.IsNullOrWhiteSpace(result.Detail) ? result.Summary : result.Detail;
            // Shows the detail, or the summary when there is no detail, plus the duration to one
            // decimal place, for example 1.234 seconds as 1.2.
            ShowAlert(result.Summary, $"{detail}\n\nCompleted in {result.Duration.TotalSeconds:0.0} seconds.");
        }
        catch (Exception error) { ShowAlert("Connection test failed", error.Message); }
        finally { _testConnectionButton.Title = "Test connection"; _testConnectionButton.Enabled = true; RefreshAll(true); }
    }

    [Export("openDetails:")]
    public void OpenDetails(NSObject sender)
    {
        if (_selected is null) return;
        var clip = _selected as ClipboardItem;
        // The detail window receives copies of the current title and texts; only clip selections
        // get a copy callback, which raises the same event as the Copy button.
        new ControlCenterDetailWindow(_detailTitle.StringValue, _currentReadable, _currentRaw, clip, clip is null ? null : () =>
        {
            ClipboardCopyRequested?.Invoke(clip);
        }).ShowCentered(this);
    }

    [Export("reviewSync:")]
    private void ReviewSelectedSync(NSObject sender)
    {
        // Ignored while a pause change is running or when the selected synced root cannot be
        // reviewed; an open review for the same root is brought forward instead.
        if (_changingSync || _selected is not SyncedFilesDashboardRow { CanReview: true } sync) return;
        if (_syncReviews.TryGetValue(sync.Root.RootId, out var existing))
        {
            existing.MakeKeyAndOrderFront(null);
            return;
        }
        var window = new SyncReviewWindow(_host.SyncedRoots, sync.Root.RootId);
        _syncReviews.Add(sync.Root.RootId, window);
        // The registry entry is removed on close, so the next review of that root opens a fresh
        // window.
        window.WillClose += delegate { _syncReviews.Remove(sync.Root.RootId); };
        window.ShowCentered();
    }

    [Export("pauseSync:")]
    private async void ToggleSyncPause(NSObject sender)
    {
        if (_changingSync || _selected is not SyncedFilesDashboardRow { CanPause: true } sync) return;
        // Setting the flag before SetClipboardActionVisibility makes that call disable the Review
        // and Pause buttons for the duration of the change.
        _changingSync = true;
        SetClipboardActionVisibility(false);
        // Sets the paused state to the opposite of what the row showed when clicked; the row and
        // buttons are rebuilt in the finally block once the call returns or fails.
        try { await Task.Run(() => _host.SyncedRoots.SetPausedAsync(sync.Root.RootId, !sync.Root.IsPaused)); }
        catch (Exception error) { ShowAlert("File sync", error.Message); }
        finally { _changingSync = false; RefreshAll(true); UpdateDetailsFromSelection(); }
    }

    /// <summary>
    /// Reloads only the current section's data, then rebuilds the rows; details are
    /// hydrated only after selection.
    /// </summary>
    private void RefreshAll(bool preserveSelection)
    {
        // Each section loads only what it displays, and history and work lists are capped at 200
        // entries.
        switch (_section)
        {
            case CyriNixDashboardSection.Clipboard: _clips = _host.History.RecentMetadata(200); break;
            case CyriNixDashboardSection.Work: _work = _host.WorkAudit.List(200); break;
            case CyriNixDashboardSection.Transfers: _transfers = _host.FileTransfer.GetTransfers(); _peers = _host.Peers.All(); break;
            case CyriNixDashboardSection.Peers: _peers = _host.Peers.All(); break;
            case CyriNixDashboardSection.SyncedFiles:
                _peers = _host.Peers.All(); _syncedFiles = SyncedFilesDashboard.BuildRows(_host.SyncedRoots.Roots(), _host.SyncedRoots.Statuses(), _peers, _host.LocalDeviceId, _host.LocalDisplayName); break;
            // Diagnostics loads every list because its rows are built from clips, work and
            // transfers together and its stats line uses the peer count.
            case CyriNixDashboardSection.Diagnostics: _peers = _host.Peers.All(); _clips = _host.History.RecentMetadata(200); _work = _host.WorkAudit.List(200); _transfers = _host.FileTransfer.GetTransfers(); break;
        }
        RefreshRows(preserveSelection);
    }

    private void RefreshRows(bool preserveSelection)
    {
        // Selected keys and the scroll position are captured before the rows are replaced, since
        // the same item may sit at a different index afterwards.
        var selected = preserveSelection ? SelectedKeys() : [];
        var previousOrigin = preserveSelection ? _tableScroll.ContentView.Bounds.Location : (CGPoint?)null;
        // Without preservation the selection is cleared first, so EnsureSelection below falls back
        // to the first selectable row.
        if (!preserveSelection) _table.DeselectAll(this);
        ConfigureColumns();
        // The needle is trimmed, so a search of only spaces matches everything.
        var rows = BuildRows(_search.StringValue.Trim()).ToList();
        var fingerprint = BuildRowsFingerprint(rows);
        var rowsChanged = !string.Equals(fingerprint, _lastRowsFingerprint, StringComparison.Ordinal);
        if (rowsChanged)
        {
            // A full reload happens only when the set of items or their content changed; the guard
            // keeps SelectionDidChange from firing details updates during the reload.
            _refreshingRows = true;
            try
            {
                _rows = rows;
                _table.ReloadData();
                // Selection is restored by key, so an item that moved to a new index stays
                // selected, and items that disappeared simply drop out.
                SelectByKeys(selected);
                EnsureSelection();
                // The captured scroll position is reapplied so a once-a-second refresh does not
                // move the view.
                if (previousOrigin is { } origin) RestoreTableScroll(origin);
            }
            finally
            {
                _refreshingRows = false;
            }
            _lastRowsFingerprint = fingerprint;
        }
        else if (!SameDisplayText(rows))
        {
            // Same items but different cell text, such as an age label computed from the current
            // time, is reloaded in place for every row and column, which keeps selection and
            // scroll as they are.
            _rows = rows;
            _table.ReloadData(
                NSIndexSet.FromNSRange(new NSRange(0, rows.Count)),
                NSIndexSet.FromNSRange(new NSRange(0, _table.ColumnCount)));
        }
        else
        {
            // Nothing changed, but the selection may have been cleared, so a first row is selected
            // if none is.
            EnsureSelection();
        }
        UpdateStats();
        var selectionKey = CurrentSelectionKey();
        // Details are rebuilt only when the rows changed or the selected keys differ from the last
        // build, so a steady selection is not redrawn every second.
        if (rowsChanged || !string.Equals(selectionKey, _lastDetailsSelectionKey, StringComparison.Ordinal))
            UpdateDetailsFromSelection();
    }

    private void ConfigureColumns()
    {
        // Columns are set once per section switch, not on every refresh.
        if (_configuredColumnsForSection == _section) return;
        _configuredColumnsForSection = _section;
        // Clearing the fingerprint forces a full reload, because the same rows would otherwise be
        // kept under the new titles.
        _lastRowsFingerprint = null;
        var clipboard = _section == CyriNixDashboardSection.Clipboard;
        _filters.Hidden = !clipboard;
        // Multiple selection is allowed only for clips, which is what bulk Pin and Delete act on.
        _table.AllowsMultipleSelection = clipboard;
        // Clipboard columns sum to 422 points, giving most room to the title; other sections use
        // 94, 206, 106 and 110, summing to 516, which is wider than the 430-point list and relies
        // on the horizontal scroller.
        var widths = clipboard ? new[] { 222d, 92, 52, 56 } : new[] { 94d, 206, 106, 110 };
        for (var i = 0; i < _table.TableColumns().Length && i < widths.Length; i++)
            _table.TableColumns()[i].Width = (nfloat)widths[i];
        // Diagnostics rows fill only the first two columns, so the last two titles stay empty.
        string[] titles = _section switch
        {
            CyriNixDashboardSection.Clipboard => ["Clipboard item", "From", "Type", "Copied"],
            CyriNixDashboardSection.Work => ["Status", "Work", "Peer", "Updated"],
            CyriNixDashboardSection.Transfers => ["Status", "File", "Peer", "Progress"],
            CyriNixDashboardSection.Peers => ["Status", "Peer", "Platform", "Last seen"],
            CyriNixDashboardSection.SyncedFiles => ["Status", "File / folder", "Local path", "Devices"],
            _ => ["Area", "Signal", "", ""],
        };
        for (var i = 0; i < _table.TableColumns().Length && i < titles.Length; i++)
            _table.TableColumns()[i].Title = titles[i];
    }

    /// <summary>
    /// Keys are prefixed by the kind of item (work:, transfer:, peer:, sync:, clip:, group:) so
    /// that keys from different lists can never collide in selection sets.
    /// </summary>
    private IEnumerable<DashboardRow> BuildRows(string needle) => _section switch
    {
        CyriNixDashboardSection.Clipboard => BuildClipRows(needle),
        CyriNixDashboardSection.Work => _work.Where(item => MatchesWork(item, needle)).Select(item => new DashboardRow("work:" + item.WorkId, item.Status, CyriNixDashboard.WorkTitle(item), item.PeerDisplayName, CyriNixDashboard.FormatAge(item.UpdatedUtcMs), item)),
        CyriNixDashboardSection.Transfers => _transfers.Where(item => MatchesTransfer(item, needle)).Select(item => new DashboardRow("transfer:" + item.TransferId, item.State.ToString(), item.FileName, item.PeerDisplayName, CyriNixDashboard.FormatTransferProgress(item), item)),
        CyriNixDashboardSection.Peers => _peers.Where(item => MatchesPeer(item, needle)).Select(item => new DashboardRow("peer:" + item.DeviceId, CyriNixDashboard.PeerStatus(_host, item), CyriNixDashboard.PeerTitle(item), item.Platform, CyriNixDashboard.FormatAge(item.LastSeenUtc), item)),
        CyriNixDashboardSection.SyncedFiles => _syncedFiles.Where(item => SyncedFilesDashboard.Matches(item, needle)).Select(item => new DashboardRow("sync:" + item.Root.RootId, item.State, item.Root.DisplayName, item.LocalItemPath, item.Devices, item)),
        _ => BuildDiagnosticRows(needle),
    };

    /// <summary>
    /// Clipboard rows, grouped under list headers. The header rows carry a
    /// ClipGroupHeader tag so selection can't land on them and the rest of
    /// the UI keeps treating Tag-as-selected uniformly.
    /// </summary>
    private IEnumerable<DashboardRow> BuildClipRows(string needle)
    {
        // The current time is read once so every clip in one build is bucketed against the same
        // moment.
        var now = DateTime.Now;
        string? group = null;
        // A header is emitted whenever a kept clip's bucket differs from the previous kept clip's,
        // so clips from one bucket that are not adjacent in _clips would get a second header.
        foreach (var item in _clips)
        {
            // Filter and search are applied before grouping, so buckets with no matching clips get
            // no header at all.
            if (!ClipboardContent.MatchesFilter(item, _clipFilter) || !MatchesClipboard(item, needle)) continue;
            var bucket = ClipboardContent.ListGroup(item, now);
            if (!string.Equals(bucket, group, StringComparison.Ordinal))
            {
                group = bucket;
                // Headers carry their own key and a ClipGroupHeader tag, which IsGroup,
                // ShouldSelectRow and SelectedRowIndexes use to keep them out of selection.
                yield return new DashboardRow("group:" + group, group, string.Empty, string.Empty, string.Empty, new ClipGroupHeader(group));
            }
            yield return new DashboardRow(
                "clip:" + item.Id,
                CyriNixDashboard.ClipboardTitle(item),
                ClipboardContent.OriginLabel(item, _host.LocalDeviceId, "This Mac"),
                ClipboardContent.DisplayKind(item),
                CyriNixDashboard.FormatAge(item.CreatedAtMs),
                item);
        }
    }

    /// <summary>Stable hue per originating device, so a busy feed isn't all one colour.</summary>
    private static NSColor DeviceColor(string deviceId)
    {
        var index = ClipboardContent.DeviceColorIndex(deviceId, DevicePalette.Length);
        // A negative index from DeviceColorIndex falls back to the secondary label colour instead
        // of indexing the palette.
        return index < 0 ? NSColor.SecondaryLabel : DevicePalette[index];
    }

    /// <summary>
    /// Key identifies the row across refreshes for selection, A to D are the four column texts, and
    /// Tag is the source object that the details pane and actions read.
    /// </summary>
    private sealed record DashboardRow(string Key, string A, string B, string C, string D, object Tag)
    {
        public bool IsGroup => Tag is ClipGroupHeader;
    }

    private sealed record ClipGroupHeader(string Name);

    /// <summary>
    /// A pinned clip always shows the pin symbol whatever its kind; otherwise the display kind
    /// picks a system symbol, and any unlisted kind gets the question-mark symbol.
    /// </summary>
    private static string KindSymbol(ClipboardItem item) => item.Pinned ? "pin.fill" : ClipboardContent.DisplayKind(item) switch
    {
        "Text" => "doc.text",
        "Rich text" => "doc.richtext",
        "Link" => "link",
        "Image" => "photo",
        "Files" => "doc.on.doc",
        "File" => "doc",
        _ => "questionmark.square",
    };

    /// <summary>
    /// Colours follow the same rule as the symbols: pinned is yellow, and an unknown kind uses the
    /// secondary label colour.
    /// </summary>
    private static NSColor KindColor(ClipboardItem item) => item.Pinned ? NSColor.SystemYellow : ClipboardContent.DisplayKind(item) switch
    {
        "Text" => NSColor.SystemBlue,
        "Rich text" => NSColor.SystemPurple,
        "Link" => NSColor.SystemTeal,
        "Image" => NSColor.SystemGreen,
        "Files" or "File" => NSColor.SystemOrange,
        _ => NSColor.SecondaryLabel,
    };

    /// <summary>Hover shows the full clip — the row only has room for a sentence.</summary>
    private static string ClipToolTip(ClipboardItem item)
    {
        var text = ClipboardContent.FullText(item);
        // Text longer than 400 characters is cut to 400 plus an ellipsis; clips with no full text
        // fall back to their title.
        var body = text is not null
            ? (text.Length > 400 ? text[..400] + "…" : text)
            : CyriNixDashboard.ClipboardTitle(item);
        return $"{body}\n\n{item.OriginDeviceName} · {CyriNixDashboard.FormatTime(item.CreatedAtMs)}\nDouble-click to copy";
    }

    /// <summary>
    /// Diagnostic rows use only the first two columns; the wrapped CyriNixDiagnosticRow stays as
    /// the tag for the details pane.
    /// </summary>
    private IEnumerable<DashboardRow> BuildDiagnosticRows(string needle) => CyriNixDashboard.BuildDiagnosticRows(_host, _clips, _work, _transfers, needle).Select(row => new DashboardRow(row.Key, row.Area, row.Signal, string.Empty, string.Empty, row));

    private void UpdateStats()
    {
        var text = _section switch
        {
            CyriNixDashboardSection.Clipboard => ClipboardStats(),
            CyriNixDashboardSection.Work => $"{_work.Count(w => CyriNixDashboard.IsActiveWork(w))} active | {_work.Count} recent work items",
            CyriNixDashboardSection.Transfers => $"{_transfers.Count(t => !t.IsTerminal)} active | {_host.SyncedRoots.Roots().Count} synced roots — drop files or folders here to send them to a device",
            CyriNixDashboardSection.Peers => $"{_peers.Count} peers | {_peers.Count(CyriNixDashboard.IsOnline)} online",
            CyriNixDashboardSection.SyncedFiles => SyncedFilesDashboard.Summary(_syncedFiles),
            _ => $"{_peers.Count} peers | {_host.Messaging.HandlerDiagnosticLines.Count} handler diagnostics",
        };
        var color = NSColor.SecondaryLabel;
        // While a toast is active it replaces the section summary in green; ShowToast's timer
        // restores the summary.
        if (_toastText is not null) { text = _toastText; color = NSColor.SystemGreen; }
        // Text is assigned only when it differs, to avoid redrawing the label on every one-second
        // refresh.
        if (!string.Equals(_stats.StringValue, text, StringComparison.Ordinal)) _stats.StringValue = text;
        _stats.TextColor = color;
    }

    private string ClipboardStats()
    {
        var selected = SelectedRowIndexes().Count;
        var pinned = _clips.Count(c => c.Pinned);
        // Only clip rows are counted, so headers never inflate the number: with 150 loaded clips
        // and 40 passing the filter this gives "40 of 150 clips".
        var shown = _rows.Count(r => r.Tag is ClipboardItem);
        var counts = shown == _clips.Count ? $"{_clips.Count} clips" : $"{shown} of {_clips.Count} clips";
        // The hint mentions Delete only when more than one row is selected, matching the
        // bulk-delete state of the details pane.
        var hint = selected > 1
            ? $" | {selected} selected — Delete removes them"
            : " | double-click a clip to copy it";
        return $"{counts} | {pinned} pinned{hint}";
    }

    /// <summary>One confirmation in the status band — the steady-state answer to "did it work?".</summary>
    private void ShowToast(string text)
    {
        // Setting a new toast cancels the previous timer, so each message stays for the full 2.5
        // seconds.
        _toastText = text;
        _toastTimer?.Invalidate();
        _toastTimer = NSTimer.CreateScheduledTimer(2.5, false, _ =>
        {
            _toastTimer = null;
            _toastText = null;
            UpdateStats();
        });
        UpdateStats();
    }

    /// <summary>
    /// 1 gives "1 clip" and 1234 gives "1,234 clips", with the digit grouping of the current
    /// culture.
    /// </summary>
    private static string Plural(int count, string noun) => count == 1 ? "1 " + noun : $"{count:N0} {noun}s";

    private void UpdateDetailsFromSelection()
    {
        var rows = SelectedRowIndexes();
        // A single selection yields its tag; zero or several selected rows yield null.
        _selected = rows.Count == 1 ? _rows[rows[0]].Tag : null;
        // The key is recorded before hydration so it can be compared directly against
        // CurrentSelectionKey on the next refresh.
        _lastDetailsSelectionKey = CurrentSelectionKey();
        if (_selected is ClipboardItem selectedClip) { _selected = HydrateClip(selectedClip); }
        else _hydratedClip = null;
        // Several clips selected gets its own summary pane: no single-item actions, only Delete.
        if (_selected is null && _section == CyriNixDashboardSection.Clipboard && rows.Count > 1)
        {
            var clips = SelectedClips();
            _detailTitle.StringValue = $"{clips.Count} clips selected";
            _detailMeta.StringValue = "Delete removes them from this Mac and every paired device.";
            // Each line pads the age to 10 characters and the device name to 14 so titles line up
            // in the monospaced Readable tab; this is also what Ctrl+C copies for a
            // multi-selection.
            _currentReadable = string.Join(Environment.NewLine, clips.Select(c => $"{CyriNixDashboard.FormatAge(c.CreatedAtMs),-10} {c.OriginDeviceName,-14} {CyriNixDashboard.ClipboardTitle(c)}"));
            _currentRaw = string.Empty;
            _content.ShowItem(null, $"{clips.Count} clips selected.\n\nPress Delete to remove them, or pick a single clip to see it in full.");
            ShowContentTab(true);
            SetClipboardActionVisibility(false);
            _deleteButton.Hidden = false; // bulk delete, not single-item actions
            _readable.StringValue = _currentReadable; _raw.StringValue = _currentRaw;
            LayoutActionButtons();
            UpdateStats();
            return;
        }
        switch (_selected)
        {
            case SyncedFilesDashboardRow sync:
                _detailTitle.StringValue = sync.Root.DisplayName;
                _detailMeta.StringValue = sync.State + " | " + sync.Devices;
                _currentReadable = sync.Readable;
                _currentRaw = sync.RawJson;
                // For non-clip rows the Content tab is removed and the clip buttons hidden; only
                // the Readable and JSON tabs apply.
                ShowContentTab(false); SetClipboardActionVisibility(false);
                break;
            case ClipboardItem clip:
                _detailTitle.StringValue = CyriNixDashboard.ClipboardTitle(clip);
                _detailMeta.StringValue = CyriNixDashboard.ClipboardMeta(clip);
                _currentReadable = CyriNixDashboard.BuildClipboardDetails(clip);
                _currentRaw = BuildClipboardJson(clip);
                _content.ShowItem(clip, "Pick a clip to see everything that was copied.");
                ShowContentTab(true);
                SetClipboardActionVisibility(true);
                // The single-item pin button reads Unpin when the clip is already pinned.
                _pinButton.Title = clip.Pinned ? "Unpin" : "Pin";
                break;
            case WorkAuditRecord work:
                _detailTitle.StringValue = CyriNixDashboard.WorkTitle(work);
                _detailMeta.StringValue = $"{work.Status} | {work.Direction} | {work.PeerDisplayName} | {CyriNixDashboard.FormatAge(work.UpdatedUtcMs)}";
                _currentReadable = CyriNixDashboard.BuildWorkDetails(work, _host.Messaging.HandlerDiagnosticLines);
                _currentRaw = BuildWorkJson(work);
                ShowContentTab(false); SetClipboardActionVisibility(false);
                break;
            case FileTransferProgress transfer:
                _detailTitle.StringValue = transfer.FileName;
                _detailMeta.StringValue = $"{transfer.State} | {transfer.Direction} | {transfer.PeerDisplayName} | {CyriNixDashboard.FormatTransferProgress(transfer)}";
                _currentReadable = CyriNixDashboard.BuildTransferDetails(transfer);
                _currentRaw = BuildTransferJson(transfer);
                ShowContentTab(false); SetClipboardActionVisibility(false);
                break;
            case PairedPeer peer:
                _detailTitle.StringValue = CyriNixDashboard.PeerTitle(peer);
                _detailMeta.StringValue = CyriNixDashboard.PeerMeta(peer);
                _currentReadable = CyriNixDashboard.BuildPeerDetails(_host, peer);
                _currentRaw = CyriNixDashboard.BuildPeerJson(_host, peer);
                ShowContentTab(false); SetClipboardActionVisibility(false);
                break;
            case CyriNixDiagnosticRow diagnostic:
                _detailTitle.StringValue = diagnostic.Area;
                _detailMeta.StringValue = diagnostic.Signal;
                _currentReadable = diagnostic.Readable;
                _currentRaw = diagnostic.RawJson;
                ShowContentTab(false); SetClipboardActionVisibility(false);
                break;
            // A bare string tag shows the full diagnostics report built from the host rather than
            // a single diagnostic row.
            case string _:
                _detailTitle.StringValue = "Diagnostics";
                _detailMeta.StringValue = "Live local state, agent bridge details, and pretty JSON";
                _currentReadable = CyriNixDashboard.BuildDiagnosticsText(_host);
                _currentRaw = CyriNixDashboard.BuildDiagnosticsJson(_host);
                ShowContentTab(false); SetClipboardActionVisibility(false);
                break;
            default:
                // Empty state text: a clipboard section with no clips and the synced-files section
                // get their own prompts; every other case says nothing is selected.
                _detailTitle.StringValue = _section == CyriNixDashboardSection.Clipboard && _clips.Count == 0 ? "Nothing copied yet" : _section == CyriNixDashboardSection.SyncedFiles ? "Synced files and folders" : "Nothing selected";
                _detailMeta.StringValue = _section == CyriNixDashboardSection.Clipboard
                    ? "Copy something on any paired device and it shows up here."
                    : _section == CyriNixDashboardSection.SyncedFiles
                        ? "Send files to a device… → Keep in sync at chosen folders."
                        : "Pick a row to inspect it.";
                _currentReadable = string.Empty;
                _currentRaw = string.Empty;
                _content.ShowItem(null, "Pick a clip to see everything that was copied.");
                // The Content tab stays visible in the clipboard section even with nothing
                // selected, showing a placeholder.
                ShowContentTab(_section == CyriNixDashboardSection.Clipboard);
                SetClipboardActionVisibility(false);
                break;
        }
        _readable.StringValue = _currentReadable;
        _raw.StringValue = _currentRaw;
        LayoutActionButtons();
        // The clipboard stats line includes the selection count, so it is refreshed whenever the
        // details change in that section.
        if (_section == CyriNixDashboardSection.Clipboard) UpdateStats();
    }

    private ClipboardItem HydrateClip(ClipboardItem listed)
    {
        // The cached full clip is reused only for the same id and the same pin state; a pin change
        // forces a new fetch.
        if (_hydratedClip is { } current && string.Equals(current.Id, listed.Id, StringComparison.Ordinal) && current.Pinned == listed.Pinned) return current;
        // When History.Get finds nothing, the metadata-only listed clip is used.
        _hydratedClip = _host.History.Get(listed.Id) ?? listed;
        return _hydratedClip;
    }

    /// <summary>The Content tab is removed when it does not apply and reinserted first on demand.</summary>
    private void ShowContentTab(bool show)
    {
        var shown = _tabs.Items.Contains(_contentTab);
        // On reinsertion the Content tab goes back to index 0 and is selected, so clip details
        // open on the content preview.
        if (show && !shown) { _tabs.Insert(_contentTab, 0); _tabs.Select(_contentTab); }
        else if (!show && shown) _tabs.Remove(_contentTab);
    }

    private void SetClipboardActionVisibility(bool visible)
    {
        // Despite its name, this method sets every action button's visibility from the section and
        // _selected; the visible argument controls only the four single-clip buttons and Copy
        // details.
        _pasteButton.Hidden = !visible; _copyClipButton.Hidden = !visible; _pinButton.Hidden = !visible;
        _deleteButton.Hidden = !visible;
        // Copy details is never shown in the clipboard section, where Copy acts on the clip
        // itself.
        _copyDetailsButton.Hidden = visible || _section == CyriNixDashboardSection.Clipboard;
        _sendFileButton.Hidden = _section != CyriNixDashboardSection.Transfers;
        _pullFileButton.Hidden = _section != CyriNixDashboardSection.Transfers;
        _copyBundleButton.Hidden = _section != CyriNixDashboardSection.Diagnostics;
        _cancelWorkButton.Hidden = _selected is not WorkAuditRecord w || !CyriNixDashboard.IsActiveWork(w);
        _retryTransferButton.Hidden = _selected is not FileTransferProgress ft || !CyriNixDashboard.CanRetryTransfer(ft);
        _cancelTransferButton.Hidden = _selected is not FileTransferProgress ft2 || ft2.IsTerminal;
        _revealFileButton.Hidden = _selected is not FileTransferProgress ft3 || !CyriNixDashboard.CanRevealTransfer(ft3);
        _saveImageButton.Hidden = _selected is not ClipboardItem { Kind: ClipboardKind.Image, Bytes.Length: > 0 };
        // Open peer is offered from transfers and work items only; a peer row is already the peer.
        _openPeerButton.Hidden = _selected is not (FileTransferProgress or WorkAuditRecord); // PairedPeer IS the Peers row
        _refreshPeersButton.Hidden = _section != CyriNixDashboardSection.Peers;
        _testConnectionButton.Hidden = _section != CyriNixDashboardSection.Peers || _selected is not PairedPeer;
        _reviewSyncButton.Hidden = _selected is not SyncedFilesDashboardRow { CanReview: true };
        _pauseSyncButton.Hidden = _selected is not SyncedFilesDashboardRow { CanPause: true };
        // The same button resumes a paused root, so its title follows the root's paused state.
        _pauseSyncButton.Title = _selected is SyncedFilesDashboardRow { Root.IsPaused: true } ? "Resume here" : "Pause here";
        // Both sync buttons stay disabled while a pause change is in flight.
        _reviewSyncButton.Enabled = _pauseSyncButton.Enabled = !_changingSync;
    }

    private void LayoutActionButtons()
    {
        // The fallback size matches the initial frame, used only if there is no content view yet.
        var bounds = ContentView?.Bounds ?? new CGRect(0, 0, 1120, 720);
        double right = (double)bounds.Width - 18;
        // Hidden buttons are skipped without leaving gaps: each visible one takes its width and
        // then an 8-point gap, moving left from the right edge.
        static void PlaceButton(NSButton button, double width, ref double right)
        {
            if (button.Hidden) return;
            right -= width;
            button.Frame = new CGRect(right, 24, width, 28);
            right -= 8;
        }

        // With a 1120-point window, right starts at 1102, Close lands at x 1018 and the next
        // button ends at 1010; in Clipboard, Copy then sits at 938 and Paste at 858.
        PlaceButton(_closeButton, 84, ref right);
        // Right-aligned next to Close: the first entry of each group sits rightmost.
        foreach (var (button, width) in _section switch
        {
            CyriNixDashboardSection.Clipboard => new (NSButton, double)[] { (_copyClipButton, 72), (_pasteButton, 72), (_pinButton, 64), (_deleteButton, 76), (_saveImageButton, 88) },
            CyriNixDashboardSection.Work => new (NSButton, double)[] { (_copyDetailsButton, 104), (_cancelWorkButton, 96), (_openPeerButton, 88) },
            CyriNixDashboardSection.Transfers => new (NSButton, double)[] { (_copyDetailsButton, 104), (_revealFileButton, 76), (_retryTransferButton, 70), (_cancelTransferButton, 76), (_openPeerButton, 88), (_pullFileButton, 86), (_sendFileButton, 86) },
            CyriNixDashboardSection.SyncedFiles => new (NSButton, double)[] { (_pauseSyncButton, 110), (_reviewSyncButton, 130), (_copyDetailsButton, 104) },
            CyriNixDashboardSection.Diagnostics => new (NSButton, double)[] { (_copyBundleButton, 108), (_copyDetailsButton, 104) },
            CyriNixDashboardSection.Peers => new (NSButton, double)[] { (_testConnectionButton, 124), (_refreshPeersButton, 112), (_copyDetailsButton, 104) },
            _ => [(_copyDetailsButton, 104)],
        })
            PlaceButton(button, width, ref right);
    }

    /// <summary>
    /// Returns table selection indexes that are in range and not headers, in ascending order; every
    /// selection-based helper below goes through this.
    /// </summary>
    private List<int> SelectedRowIndexes() => [.. _table.SelectedRows.ToArray().Select(index => (int)index).Where(index => index >= 0 && index < _rows.Count && !_rows[index].IsGroup).OrderBy(index => index)];

    private List<ClipboardItem> SelectedClips() => SelectedRowIndexes().Select(index => _rows[index].Tag).OfType<ClipboardItem>().ToList();

    /// <summary>
    /// Ordinal comparison matches the ordinal comparison used when keys are matched in
    /// SelectByKeys.
    /// </summary>
    private HashSet<string> SelectedKeys() => SelectedRowIndexes().Select(index => _rows[index].Key).ToHashSet(StringComparer.Ordinal);

    private string? CurrentSelectionKey()
    {
        var keys = SelectedRowIndexes().Select(index => _rows[index].Key).ToList();
        // Several keys are joined with newlines into one string so a selection can be compared in
        // one step; null means nothing is selected.
        return keys.Count == 0 ? null : string.Join("\n", keys);
    }

    private void SelectByKeys(IReadOnlySet<string> keys)
    {
        // An empty set leaves the table as it is; otherwise the matching rows replace the current
        // selection.
        if (keys.Count == 0) return;
        var indexes = new NSMutableIndexSet();
        for (var i = 0; i < _rows.Count; i++)
            if (!_rows[i].IsGroup && keys.Contains(_rows[i].Key)) indexes.Add((nuint)i);
        // If none of the saved keys are still present, nothing is selected here and
        // EnsureSelection picks the first row.
        if (indexes.Count > 0) _table.SelectRows(indexes, false);
    }

    private void EnsureSelection()
    {
        if (SelectedRowIndexes().Count > 0) return;
        // Picks the first non-header row; an empty table stays unselected.
        var index = _rows.FindIndex(row => !row.IsGroup);
        if (index >= 0) _table.SelectRow(index, false);
    }

    /// <summary>
    /// After deleting a selection, keep the same screen spot selected instead of
    /// bouncing back to the top.
    /// </summary>
    private void SelectNearRow(int index)
    {
        if (_rows.Count == 0) return;
        // The index is clamped into the new row range, then rows are searched forward and, failing
        // that, backward for a non-header. Example: the old index 5 with 4 rows left starts at 3,
        // and if row 3 is a header the search checks 2, 1 and 0.
        var start = Math.Clamp(index, 0, _rows.Count - 1);
        var row = Enumerable.Range(start, _rows.Count - start).Concat(Enumerable.Range(0, start).Reverse())
            .FirstOrDefault(i => !_rows[i].IsGroup, -1);
        if (row < 0) return;
        _table.SelectRow(row, false);
        _table.ScrollRowToVisible(row);
        // Details are updated explicitly because SelectRow after a refresh must show the new
        // selection even if the key list matched an earlier build.
        UpdateDetailsFromSelection();
    }

    private void SelectAllClips()
    {
        // Selects every non-header row currently shown, so an active filter or search limits what
        // is selected.
        var indexes = new NSMutableIndexSet();
        for (var i = 0; i < _rows.Count; i++)
            if (!_rows[i].IsGroup) indexes.Add((nuint)i);
        _table.SelectRows(indexes, false);
    }

    /// <summary>
    /// Joins per-row fingerprints with newlines; both order and content matter, so reordering alone
    /// counts as a change.
    /// </summary>
    private static string BuildRowsFingerprint(IReadOnlyList<DashboardRow> rows) =>
        string.Join("\n", rows.Select(RowFingerprint));

    private bool SameDisplayText(IReadOnlyList<DashboardRow> rows)
    {
        // A different row count always counts as changed; otherwise the four column texts are
        // compared row by row.
        if (rows.Count != _rows.Count) return false;
        for (var i = 0; i < rows.Count; i++)
        {
            var next = rows[i];
            var current = _rows[i];
            if (!string.Equals(next.A, current.A, StringComparison.Ordinal) ||
                !string.Equals(next.B, current.B, StringComparison.Ordinal) ||
                !string.Equals(next.C, current.C, StringComparison.Ordinal) ||
                !string.Equals(next.D, current.D, StringComparison.Ordinal)) return false;
        }
        return true;
    }

    private static string RowFingerprint(DashboardRow row)
    {
        // Never stringify full clipboard Text/Bytes here: that turns 1 Hz refresh into
        // allocation/hash churn for large clips. Use content length/count metadata.
        return $"{row.Key}\t{TagFingerprint(row.Tag)}\t{(row.Tag is PairedPeer ? row.A : string.Empty)}";
    }

    /// <summary>
    /// Only fields that affect rows or details are joined with tabs; clip text and bytes are left
    /// out, and size, preview and list fields stand in for them.
    /// </summary>
    private static string TagFingerprint(object tag) => tag switch
    {
        SyncedFilesDashboardRow sync => sync.Readable + sync.RawJson,
        ClipboardItem clip => string.Join('\t', clip.Id, clip.Kind, clip.CreatedAtMs, clip.SizeBytes, clip.Pinned, clip.Preview, clip.FileName,
            clip.SuggestedAction, clip.Signals is { Count: > 0 } signals ? string.Join('\x1f', signals) : string.Empty,
            clip.Files is { Count: > 0 } files ? string.Join('\x1f', files) : string.Empty),
        WorkAuditRecord item => string.Join('\t', item.WorkId, item.Direction, item.Status, item.PeerDeviceId, item.PeerDisplayName, item.Title, item.UpdatedUtcMs, item.LastReplyText, item.LastError),
        FileTransferProgress item => string.Join('\t', item.TransferId, item.Direction, item.PeerDeviceId, item.PeerDisplayName,
            item.FileName, item.TotalBytes, item.TransferredBytes, item.State, item.Error, item.UpdatedUtc.ToUnixTimeMilliseconds(),
            item.DestinationPath, item.SourcePath),
        PairedPeer item => string.Join('\t', item.DeviceId, item.DisplayName, item.Platform, item.LastKnownHost, item.LastKnownDataPort, item.LastSeenUtc.ToUnixTimeMilliseconds(), item.TrustedForFileServe),
        CyriNixDiagnosticRow row => string.Join('\t', row.Key, row.Area, row.Signal, row.Readable, row.RawJson),
        string text => text,
        _ => string.Empty,
    };

    private void SelectByKey(string key, bool scrollIntoView = false)
    {
        if (string.IsNullOrWhiteSpace(key)) return;
        var index = _rows.FindIndex(row => string.Equals(row.Key, key, StringComparison.Ordinal));
        // An unknown key leaves the current selection unchanged.
        if (index < 0) return;
        _table.SelectRow(index, false);
        if (scrollIntoView) _table.ScrollRowToVisible(index);
    }

    private void RestoreTableScroll(CGPoint origin)
    {
        // ReflectScrolledClipView updates the scroll bars to match the moved clip view.
        _tableScroll.ContentView.ScrollToPoint(origin);
        _tableScroll.ReflectScrolledClipView(_tableScroll.ContentView);
    }

    /// <summary>
    /// Unknown sections and segments both map to Clipboard, segment 0.
    /// </summary>
    private static nint SectionToSegment(CyriNixDashboardSection section) => section switch { CyriNixDashboardSection.Work => 1, CyriNixDashboardSection.Transfers => 2, CyriNixDashboardSection.SyncedFiles => 3, CyriNixDashboardSection.Peers => 4, CyriNixDashboardSection.Diagnostics => 5, _ => 0 };
    private static CyriNixDashboardSection SegmentToSection(nint segment) => segment switch { 1 => CyriNixDashboardSection.Work, 2 => CyriNixDashboardSection.Transfers, 3 => CyriNixDashboardSection.SyncedFiles, 4 => CyriNixDashboardSection.Peers, 5 => CyriNixDashboardSection.Diagnostics, _ => CyriNixDashboardSection.Clipboard };
    /// <summary>
    /// The key monitor is removed together with the timer, so the shortcuts cannot fire while the
    /// window is hidden.
    /// </summary>
    private void StopTimer() { _timer?.Invalidate(); _timer = null; if (_keyMonitor is not null) { NSEvent.RemoveMonitor(_keyMonitor); _keyMonitor = null; } }

    private void StartKeyMonitor()
    {
        // Installs at most one monitor; ShowSection can be called repeatedly while the window is
        // open.
        if (_keyMonitor is not null) return;
        _keyMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, ev =>
        {
            // Key events for other windows, or arriving while hidden, pass through untouched;
            // returning null consumes an event.
            if (!IsVisible || ev.Window != this) return ev;
            // Shortcuts only apply while the table has focus; unhandled keys pass through.
            return HandleTableKeys(ev) || HandleControlCopyPaste(ev) ? null : ev;
        });
    }

    private bool HandleTableKeys(NSEvent ev)
    {
        if (FirstResponder != _table) return false;
        // Only Shift, Control, Option and Command are compared, so flags such as Caps Lock do not
        // stop a shortcut from matching.
        var modifiers = ev.ModifierFlags & (NSEventModifierMask.ShiftKeyMask | NSEventModifierMask.ControlKeyMask | NSEventModifierMask.AlternateKeyMask | NSEventModifierMask.CommandKeyMask);
        var clipboardView = _section == CyriNixDashboardSection.Clipboard;
        switch (ev.KeyCode)
        {
            case 36: case 76: // Return / keypad Return → open the details window
                if (modifiers == 0) { OpenDetails(this); return true; }
                break;
            case 51: case 117: // Delete / forward-delete → ask, then remove
                // Delete alone or Command-Delete removes the selected clips after the confirmation
                // alert; in other sections the key passes through.
                if (clipboardView && (modifiers == 0 || modifiers == NSEventModifierMask.CommandKeyMask)) { DeleteClipboard(this); return true; }
                break;
        }
        // The letter shortcuts below require Command with no other modifier.
        if (modifiers != NSEventModifierMask.CommandKeyMask) return false;
        switch (ev.CharactersIgnoringModifiers?.ToLowerInvariant())
        {
            case "c": // ⌘C → copy
                // Command-C copies only when exactly one clip is selected; otherwise the key is
                // left for the default handling.
                if (clipboardView && _selected is ClipboardItem) { CopyClipboard(this); return true; }
                break;
            case "a": // ⌘A → select every clip in view
                if (clipboardView) { SelectAllClips(); return true; }
                break;
        }
        return false;
    }

    /// <summary>
    /// Ctrl+C / Ctrl+V on the focused table copy or paste the selected clip (Ctrl+C
    /// copies the details for other rows). Ctrl combined with Cmd is left alone.
    /// </summary>
    private bool HandleControlCopyPaste(NSEvent ev)
    {
        if (FirstResponder != _table) return false;
        // Requires Control without Command; Shift or Option may also be held.
        if (!ev.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask) || ev.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask)) return false;
        switch (ev.CharactersIgnoringModifiers?.ToLowerInvariant())
        {
            // Control-C is always consumed: a single clip is copied, and anything else copies the
            // details text, which for several clips is the summary list.
            case "c": if (_selected is ClipboardItem) { CopyClipboard(this); } else { CopyDetails(this); } return true;
            case "v": if (_selected is ClipboardItem) { PasteClipboard(this); return true; } break;
        }
        return false;
    }

    /// <summary>
    /// Buttons get a 92-point placeholder width here; LayoutActionButtons sets the real width and
    /// position.
    /// </summary>
    private static NSButton ActionButton(string title, string selector) => new(new CGRect(0, 24, 92, 28)) { Title = title, BezelStyle = NSBezelStyle.Rounded, Action = new ObjCRuntime.Selector(selector) };
    /// <summary>
    /// A tall fixed frame with wrapping turned on lets long details scroll inside the tab's scroll
    /// view.
    /// </summary>
    private static NSTextField BuildTextDocument() { var field = new NSTextField(new CGRect(0, 0, 596, 1800)) { Editable = false, Bordered = false, DrawsBackground = false, Font = NSFont.MonospacedSystemFont(12, NSFontWeight.Regular) }; field.Cell!.Wraps = true; field.Cell.UsesSingleLineMode = false; return field; }
    private static NSTabViewItem BuildTab(string label, NSTextField document) => new() { Label = label, View = new NSScrollView(new CGRect(0, 0, 596, 464)) { HasVerticalScroller = true, HasHorizontalScroller = true, BorderType = NSBorderType.BezelBorder, DocumentView = document, AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable } };

    /// <summary>
    /// An empty or blank needle matches every clip; otherwise any one of the listed fields, signals
    /// or file names containing it is enough.
    /// </summary>
    private static bool MatchesClipboard(ClipboardItem item, string needle) => string.IsNullOrWhiteSpace(needle) || Contains(item.Preview, needle) || Contains(item.Text, needle) || Contains(item.FileName, needle) || Contains(item.OriginDeviceName, needle) || Contains(item.SuggestedAction, needle) || (item.Signals?.Any(signal => Contains(signal, needle)) ?? false) || (item.Files?.Any(file => Contains(file, needle)) ?? false);
    private static bool MatchesWork(WorkAuditRecord item, string needle) => string.IsNullOrWhiteSpace(needle) || Contains(item.Status, needle) || Contains(item.Direction, needle) || Contains(item.Title, needle) || Contains(item.Goal, needle) || Contains(item.Context, needle) || Contains(item.PeerDisplayName, needle) || Contains(item.ExecutionMode, needle) || Contains(item.LastReplyText, needle) || Contains(item.LastError, needle);
    private static bool MatchesTransfer(FileTransferProgress item, string needle) => string.IsNullOrWhiteSpace(needle) || Contains(item.State.ToString(), needle) || Contains(item.Direction.ToString(), needle) || Contains(item.FileName, needle) || Contains(item.PeerDisplayName, needle) || Contains(item.SourcePath, needle) || Contains(item.DestinationPath, needle) || Contains(item.Error, needle);
    private static bool MatchesPeer(PairedPeer item, string needle) => string.IsNullOrWhiteSpace(needle) || Contains(item.DisplayName, needle) || Contains(item.DeviceId, needle) || Contains(item.Platform, needle) || Contains(item.LastKnownHost, needle) || Contains(CyriNixDashboard.PeerStatus(item), needle);
    /// <summary>
    /// Matching is case-insensitive and ordinal; a null or blank field never matches.
    /// </summary>
    private static bool Contains(string? haystack, string needle) => !string.IsNullOrWhiteSpace(haystack) && haystack.Contains(needle, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The content is not embedded: text is pretty-printed when it parses as JSON, and bytes are
    /// shown as their length and a SHA-256 hex digest.
    /// </summary>
    private static string BuildClipboardJson(ClipboardItem item) => CyriNixDashboard.ToJson(new { id = item.Id, originDeviceId = item.OriginDeviceId, originDeviceName = item.OriginDeviceName, kind = item.Kind.ToString(), createdAtMs = item.CreatedAtMs, createdAt = CyriNixDashboard.FormatTime(item.CreatedAtMs), preview = item.Preview, sizeBytes = item.SizeBytes, pinned = item.Pinned, fileName = item.FileName, files = item.Files, signals = item.Signals, suggestedAction = item.SuggestedAction, text = string.IsNullOrWhiteSpace(item.Text) ? null : CyriNixDashboard.PrettyJsonOrText(item.Text), bytes = item.Bytes?.Length, sha256 = item.Bytes is { Length: > 0 } bytes ? CyriNixDashboard.ComputeSha256Hex(bytes) : null });
    private static string BuildWorkJson(WorkAuditRecord item) => CyriNixDashboard.ToJson(new { item.WorkId, item.Direction, item.Status, item.PeerDeviceId, item.PeerDisplayName, title = CyriNixDashboard.WorkTitle(item), item.Goal, item.Context, item.SuccessCriteria, item.ExpectedArtifacts, item.HandoffName, item.ExecutionMode, item.MessageId, item.ConversationId, item.CorrelationId, item.CreatedUtcMs, item.UpdatedUtcMs, item.StartedUtcMs, item.CompletedUtcMs, item.LastReplyText, item.LastError, requestJson = CyriNixDashboard.PrettyJsonOrText(item.RequestJson) });
    /// <summary>
    /// Enum values are written as names, and times as Unix milliseconds, matching the fields used
    /// by the fingerprint.
    /// </summary>
    private static string BuildTransferJson(FileTransferProgress item) => CyriNixDashboard.ToJson(new { item.TransferId, direction = item.Direction.ToString(), item.PeerDeviceId, item.PeerDisplayName, item.FileName, item.TotalBytes, item.TransferredBytes, percentComplete = item.PercentComplete, state = item.State.ToString(), item.Error, startedUtcMs = item.StartedUtc.ToUnixTimeMilliseconds(), updatedUtcMs = item.UpdatedUtc.ToUnixTimeMilliseconds(), item.DestinationPath, item.SourcePath, item.IsTerminal, revealPath = CyriNixDashboard.RevealPathForTransfer(item), canRetry = CyriNixDashboard.CanRetryTransfer(item) });

    private void PopulateContextMenu(NSMenu menu)
    {
        // The menu is rebuilt from scratch on every open so its items reflect the current section
        // and selection.
        menu.RemoveAllItems();
        var row = (int)_table.ClickedRow;
        // Right-clicking an unselected row replaces the selection with that row; right-clicking a
        // row already in a multi-selection keeps the whole selection as the target.
        if (row >= 0 && row < _rows.Count && !_rows[row].IsGroup && !_table.IsRowSelected(row)) _table.SelectRow(row, false);
        if (_section == CyriNixDashboardSection.Clipboard)
        {
            var clips = SelectedClips();
            var single = clips.Count == 1;
            // Copy, Paste and Open need exactly one clip; Pin and Delete work on any non-empty
            // selection.
            AddMenuItem(menu, "Copy", "copyClipboard:", single, "c", NSEventModifierMask.CommandKeyMask);
            AddMenuItem(menu, "Paste into previous app", "pasteClipboard:", single);
            // The label follows PinClipboard's rule: Unpin only when every selected clip is
            // already pinned.
            AddMenuItem(menu, clips.Count > 0 && clips.All(clip => clip.Pinned) ? "Unpin" : "Pin", "pinClipboard:", clips.Count > 0);
            AddMenuItem(menu, "Open in window", "openDetails:", single, "\r", 0);
            if (single && clips[0].Kind == ClipboardKind.Image) AddMenuItem(menu, "Save image…", "saveClipboardImage:", true);
            menu.AddItem(NSMenuItem.SeparatorItem);
            AddMenuItem(menu, clips.Count > 1 ? $"Delete {clips.Count} clips" : "Delete", "deleteClipboard:", clips.Count > 0, "\b", 0);
            // Offered only when more than one clip is loaded, since a single clip cannot have a
            // duplicate.
            AddMenuItem(menu, "Remove duplicate clips…", "removeDuplicateClips:", _clips.Count > 1);
            return;
        }
        // Outside the clipboard most items are always enabled; each action method checks _selected
        // itself and does nothing when the selection does not fit.
        AddMenuItem(menu, "Open details", "openDetails:", _selected is not null);
        AddMenuItem(menu, "Copy details", "copyDetails:", true);
        AddMenuItem(menu, "Copy JSON", "copyRawJson:", true);
        menu.AddItem(NSMenuItem.SeparatorItem);
        AddMenuItem(menu, "Open peer", "openPeer:", true);
        AddMenuItem(menu, "Refresh peer status", "refreshPeers:", true);
        AddMenuItem(menu, "Test connection", "testPeerConnection:", _selected is PairedPeer);
        AddMenuItem(menu, "Cancel work", "cancelWork:", true);
        AddMenuItem(menu, "Retry transfer", "retryTransfer:", true);
        AddMenuItem(menu, "Cancel transfer", "cancelTransfer:", true);
        AddMenuItem(menu, "Reveal file", "revealFile:", true);
        AddMenuItem(menu, "Copy diagnostics bundle", "copyDiagnosticsBundle:", true);
    }

    /// <summary>
    /// Each item targets the window, where the Export methods are; the modifier mask defaults to
    /// Command, and 0 gives an unmodified key label.
    /// </summary>
    private void AddMenuItem(NSMenu menu, string title, string selector, bool enabled, string keyEquivalent = "", NSEventModifierMask modifiers = NSEventModifierMask.CommandKeyMask)
        => menu.AddItem(new NSMenuItem(title, new ObjCRuntime.Selector(selector), keyEquivalent) { Target = this, Enabled = enabled, KeyEquivalentModifierMask = modifiers });

    /// <summary>
    /// Files or folders dropped on the Transfers table are handed to the
    /// send-to-device flow; paths that no longer exist are skipped.
    /// </summary>
    private void SendDroppedFiles(IReadOnlyList<string> paths)
    {
        if (_section != CyriNixDashboardSection.Transfers || paths.Count == 0) return;
        // Paths that no longer exist as a file or folder are dropped; if none remain, no event is
        // raised.
        var files = paths.Where(p => File.Exists(p) || Directory.Exists(p)).ToList();
        if (files.Count == 0) return;
        SendToDeviceRequested?.Invoke(files);
    }

    /// <summary>The online peer a dropped file goes to: the selected transfer's peer, else the only online one.</summary>
    private PairedPeer? ResolveDropPeer()
    {
        // A selected transfer's peer is chosen only when it is online; otherwise a peer is
        // returned only if exactly one is online, and null means no single target.
        if (_selected is FileTransferProgress transfer)
        {
            var selected = _peers.FirstOrDefault(peer => string.Equals(peer.DeviceId, transfer.PeerDeviceId, StringComparison.Ordinal));
            if (selected is not null && CyriNixDashboard.IsOnline(selected)) return selected;
        }
        var online = _peers.Where(CyriNixDashboard.IsOnline).ToList();
        return online.Count == 1 ? online[0] : null;
    }

    private void ShowAlert(string title, string message)
    {
        // Modal and blocking: the calling action continues only after OK is pressed.
        var alert = new NSAlert { MessageText = title, InformativeText = message, AlertStyle = NSAlertStyle.Informational };
        alert.AddButton("OK");
        alert.RunModal();
    }

    private static string SafeFileName(string? proposed, string fallback)
    {
        // "shot" becomes "shot.png"; a blank proposal uses the fallback, and each character that
        // is invalid in a file name, such as '/', becomes '-'.
        var name = string.IsNullOrWhiteSpace(proposed) ? fallback : proposed;
        if (!name.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) name += ".png";
        foreach (var invalid in Path.GetInvalidFileNameChars()) name = name.Replace(invalid, '-');
        return name;
    }

    /// <summary>
    /// Row count and file drops for the table; drops are only accepted on the Transfers section.
    /// </summary>
    private sealed class DataSource(ControlCenterWindow owner) : NSTableViewDataSource
    {
        /// <summary>
        /// The row count is read live from _rows, so a ReloadData after _rows is replaced is all
        /// the table needs.
        /// </summary>
        public override nint GetRowCount(NSTableView tableView) => owner._rows.Count;

        /// <summary>
        /// Offers a copy drop only in Transfers and only when the pasteboard carries a file URL
        /// type; every other case is refused.
        /// </summary>
        public override NSDragOperation ValidateDrop(NSTableView tableView, INSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
            => owner._section == CyriNixDashboardSection.Transfers && HasFileUrl(info) ? NSDragOperation.Copy : NSDragOperation.None;

        public override bool AcceptDrop(NSTableView tableView, INSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
        {
            if (owner._section != CyriNixDashboardSection.Transfers) return false;
            // The dragged items are read as NSUrl objects; non-file URLs and URLs without a path
            // are filtered out below.
            var items = info.DraggingPasteboard.ReadObjectsForClasses([new ObjCRuntime.Class(typeof(NSUrl))], null);
            if (items is null) return false;
            var paths = items.OfType<NSUrl>().Where(url => url.IsFileUrl).Select(url => url.Path!).Where(path => !string.IsNullOrWhiteSpace(path)).Cast<string>().ToList();
            // The drop is reported as accepted only when at least one path was handed on, although
            // SendDroppedFiles may still skip paths that do not exist.
            if (paths.Count == 0) return false;
            owner.SendDroppedFiles(paths);
            return true;
        }

        /// <summary>
        /// Checks both file-URL type names because either may be present on the pasteboard.
        /// </summary>
        private static bool HasFileUrl(INSDraggingInfo info) => info.DraggingPasteboard.Types?.Any(t => t == "public.file-url" || t == NSPasteboard.NSPasteboardTypeFileUrl) == true;
    }

    private sealed class SearchDelegate(ControlCenterWindow owner) : NSSearchFieldDelegate
    {
        /// <summary>
        /// Every edit in the search field re-filters the loaded data and keeps the current
        /// selection where possible.
        /// </summary>
        public override void Changed(NSNotification notification) => owner.RefreshRows(preserveSelection: true);
    }

    private sealed class TableDelegate(ControlCenterWindow owner) : NSTableViewDelegate
    {
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn? tableColumn, nint row)
        {
            // An out-of-range row gets an empty cell rather than an exception.
            if (row < 0 || row >= owner._rows.Count) return MacTransferViews.Cell(string.Empty);
            var dashboardRow = owner._rows[(int)row];
            if (dashboardRow.Tag is ClipGroupHeader group)
            {
                // Headers show only the group name, in small bold secondary text, and ignore the
                // column.
                var header = MacTransferViews.Cell(group.Name);
                header.Font = NSFont.BoldSystemFontOfSize(11);
                header.TextColor = NSColor.SecondaryLabel;
                return header;
            }
            // Column ids a to d pick fields A to D; a null or unknown column falls back to B.
            var value = tableColumn?.Identifier switch { "a" => dashboardRow.A, "b" => dashboardRow.B, "c" => dashboardRow.C, "d" => dashboardRow.D, _ => dashboardRow.B };
            // Only clip rows get custom styling; every other section uses plain text cells.
            if (dashboardRow.Tag is not ClipboardItem clip) return MacTransferViews.Cell(value);
            switch (tableColumn?.Identifier)
            {
                case "a":
                    // The title cell is built at the current column width, so a later resize
                    // relies on the title's WidthSizable mask.
                    return ClipTitleCell(clip, value, tableColumn.Width);
                case "b": {
                    // Origin in its device's colour.
                    var peer = MacTransferViews.Cell(value);
                    // The origin device name is coloured with its device's palette colour, so
                    // clips from the same device share a hue.
                    peer.TextColor = DeviceColor(clip.OriginDeviceId);
                    peer.LineBreakMode = NSLineBreakMode.TruncatingTail;
                    return peer;
                }
                default:
                    var cell = MacTransferViews.Cell(value);
                    cell.TextColor = NSColor.SecondaryLabel;
                    return cell;
            }
        }

        /// <summary>Kind icon + the clip's title; the hover note says the rest.</summary>
        private static NSView ClipTitleCell(ClipboardItem clip, string text, nfloat width)
        {
            // The whole cell carries the tooltip, so hovering anywhere on the title shows up to
            // 400 characters of the clip.
            var cell = new NSTableCellView(new CGRect(0, 0, width, 24)) { ToolTip = ClipToolTip(clip) };
            var icon = new NSImageView(new CGRect(2, 4, 16, 16)) { Image = NSImage.GetSystemSymbol(KindSymbol(clip), ClipboardContent.DisplayKind(clip)), ContentTintColor = KindColor(clip), ImageScaling = NSImageScale.ProportionallyDown };
            var title = MacTransferViews.Cell(text);
            // The title starts after the 16-point icon and a gap; for the 222-point clipboard
            // column it is 198 points wide, and never negative.
            title.Frame = new CGRect(22, 4, Math.Max(0, width - 24), 17);
            title.LineBreakMode = NSLineBreakMode.TruncatingTail;
            title.AutoresizingMask = NSViewResizingMask.WidthSizable;
            cell.AddSubview(icon);
            cell.AddSubview(title);
            // Registering the icon and label as the cell's image view and text field lets AppKit
            // style them for row states such as selection.
            cell.ImageView = icon;
            cell.TextField = title;
            return cell;
        }

        /// <summary>
        /// Headers are reported as group rows, which together with FloatsGroupRows gives them the
        /// header look and makes them float at the top while scrolling.
        /// </summary>
        public override bool IsGroupRow(NSTableView tableView, nint row) => row >= 0 && row < owner._rows.Count && owner._rows[(int)row].IsGroup;

        /// <summary>
        /// Headers and out-of-range rows can never be selected, which keeps _selected from ever
        /// being a ClipGroupHeader.
        /// </summary>
        public override bool ShouldSelectRow(NSTableView tableView, nint row) => row >= 0 && row < owner._rows.Count && !owner._rows[(int)row].IsGroup;

        public override void SelectionDidChange(NSNotification notification)
        {
            // During a full reload RefreshRows updates details itself once the rows settle, so the
            // intermediate selection changes are ignored.
            if (owner._refreshingRows) return;
            owner.UpdateDetailsFromSelection();
            owner.UpdateStats();
        }
    }

    private sealed class TableActionTarget(ControlCenterWindow owner) : NSObject
    {
        /// <summary>
        /// Forwards the table's double-click to the window's handler; the selector name must match
        /// the DoubleAction set in the constructor.
        /// </summary>
        [Export("rowDoubleClicked:")]
        public void RowDoubleClicked(NSObject sender) => owner.RowDoubleClicked(sender);
    }

    private sealed class ContextMenuDelegate(ControlCenterWindow owner) : NSMenuDelegate
    {
        public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item) { }

        /// <summary>
        /// Called just before the menu opens; this is where the context menu is rebuilt for the
        /// clicked row.
        /// </summary>
        public override void NeedsUpdate(NSMenu menu) => owner.PopulateContextMenu(menu);
    }
}
