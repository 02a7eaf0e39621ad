/*
 * Shows a floating, reusable panel that lists clipboard items and has a search field that narrows
 * `_items` into `_filtered`. The table data source, the delegate, the row buttons and the keyboard
 * handlers all index rows in `_filtered`. Show records the frontmost app, clears the search,
 * places the panel near the cursor, installs a local key monitor and focuses the search field;
 * Refresh swaps the list while the panel is open. Each user action (Enter, double-click, ⌘N,
 * Control-C/V, a row button, a file drop) resolves to a row or paths and raises a public event,
 * most of them after Dismiss. The panel never edits items itself; event handlers do that work.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace CyriNix.Mac.Views;

/// <summary>
/// Floating window that hosts the CyriNix clipboard history.
///
/// Layout:
///   • Search field at top — filters the visible entries by Preview, Text,
///     file name, origin device, suggested action and signals.
///   • Scrollable table of entries below.
///   • Keyboard:
///       ↑/↓   navigate rows
///       ⌘1..⌘9 select row N and paste
///       Enter  paste the selected row
///       ⌃C     copy the selected row without pasting
///       ⌃V     paste the selected row
///       Esc    clear search or dismiss
///   • Buttons on each row:
///       📌 Pin     pin so the entry survives Clear All + auto-delete.
///       Copy        copy the entry to the clipboard without pasting.
///       ✕ Delete    delete the entry on all paired devices.
/// </summary>
public sealed class HistoryPopupWindow : NSPanel
{
    /// <summary>
    /// Initial panel size in points. The scroll view is placed in the area below the search bar,
    /// which reserves SearchBarH points at the top.
    /// </summary>
    private const double WindowW = 560;
    private const double WindowH = 480;
    private const double SearchBarH = 36;

    private readonly NSTableView _table = new();
    private readonly NSScrollView _scroll = new();
    private readonly NSSearchField _search;
    private readonly CopyButtonTarget _copyTarget;
    private readonly DeleteButtonTarget _deleteTarget;
    private readonly PinButtonTarget _pinTarget;
    /// <summary>
    /// `_items` is the full list from the last Show or Refresh. `_filtered` is the visible subset
    /// in the same order. Every row index used here (table selection, button Tag, ⌘N) refers to
    /// `_filtered`, not `_items`.
    /// </summary>
    private List<CyriNix.Core.Clipboard.ClipboardItem> _items = [];
    private List<CyriNix.Core.Clipboard.ClipboardItem> _filtered = [];
    /// <summary>
    /// Non-null only between StartKeyMonitor and StopKeyMonitor. It holds the handle that
    /// NSEvent.RemoveMonitor needs.
    /// </summary>
    private NSObject? _keyMonitor;

    /// <summary>
    /// Each event carries the item from `_filtered` at the row the user acted on. ItemChosen means
    /// paste and ItemCopyRequested means copy only.
    /// </summary>
    public event Action<CyriNix.Core.Clipboard.ClipboardItem>? ItemChosen;
    public event Action<CyriNix.Core.Clipboard.ClipboardItem>? ItemCopyRequested;
    public event Action<CyriNix.Core.Clipboard.ClipboardItem>? ItemDeleteRequested;
    public event Action<CyriNix.Core.Clipboard.ClipboardItem>? ItemPinToggleRequested;

    public HistoryPopupWindow()
        : base(new CGRect(0, 0, WindowW, WindowH),
               NSWindowStyle.Titled | NSWindowStyle.Resizable | NSWindowStyle.FullSizeContentView,
               NSBackingStore.Buffered, false)
    {
        Title = "CyriNix";
        TitlebarAppearsTransparent = true;
        TitleVisibility = NSWindowTitleVisibility.Hidden;
        IsOpaque = false;
        BackgroundColor = NSColor.WindowBackground;
        HasShadow = true;
        MinSize = new CGSize(440, 340);
        // Floating level keeps the panel above normal windows. HidesOnDeactivate hides it when the
        // app loses focus, which does not go through Dismiss; the key monitor's IsVisible check
        // covers that case.
        Level = NSWindowLevel.Floating;
        HidesOnDeactivate = true;
        // Closing does not release the panel, so the same instance can be shown again by later
        // Show calls.
        ReleaseWhenClosed(false);
        MovableByWindowBackground = true;

        // Each target instance is shared by the matching button on every row; the row is told
        // apart by the button's Tag.
        _copyTarget = new CopyButtonTarget(this);
        _deleteTarget = new DeleteButtonTarget(this);
        _pinTarget = new PinButtonTarget(this);

        // The 540pt column width is what the delegate's 320pt text width is sized against.
        var col = new NSTableColumn("clip") { Width = 540, Title = "" };
        _table.AddColumn(col);
        _table.HeaderView = null;
        _table.RowHeight = 56;
        _table.UsesAlternatingRowBackgroundColors = true;
        // A double-click sends activateSelection: to the table's Target, a TableActionTarget,
        // which pastes the selected row.
        _table.DoubleAction = new ObjCRuntime.Selector("activateSelection:");
        _table.Target = new TableActionTarget(this);
        _table.Delegate = new ClipTableDelegate(this);
        _table.DataSource = new ClipTableDataSource(this);
        // Rows dragged out of the table offer a copy operation, both to other apps and within this
        // one.
        _table.SetDraggingSourceOperationMask(NSDragOperation.Copy, forLocal: false);
        _table.SetDraggingSourceOperationMask(NSDragOperation.Copy, forLocal: true);

        _scroll.HasVerticalScroller = true;
        _scroll.DocumentView = _table;
        // The scroll view fills the content area below the search bar and grows in both directions
        // on resize.
        _scroll.Frame = new CGRect(0, 0, WindowW, WindowH - SearchBarH);
        _scroll.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
        ContentView!.AddSubview(_scroll);

        // Search field stacked above the scroll view
        _search = new NSSearchField(new CGRect(8, WindowH - 32, WindowW - 16, 28))
        {
            PlaceholderString = "Search clipboard…  (type to filter, ↑/↓ to navigate, Enter to paste)",
        };
        // The field's frame starts at y = 480 − 32 = 448 with height 28, so it sits 4pt below the
        // top edge and 4pt above the scroll view's top at 444. MinYMargin keeps it pinned to the
        // top edge when the panel is resized.
        _search.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin;
        _search.Delegate = new SearchDelegate(this);
        ContentView!.AddSubview(_search);

        // Added last, this view covers the whole content area and is topmost for drag-and-drop.
        // Its HitTest returning null sends clicks to the views beneath it.
        var drop = new FileDropView(this) { Frame = ContentView!.Bounds };
        drop.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
        ContentView!.AddSubview(drop);
        // Both the literal file-URL type identifier and the AppKit constant are registered,
        // matching the check in HasFileUrl.
        drop.RegisterForDraggedTypes(["public.file-url", (string)NSPasteboard.NSPasteboardTypeFileUrl]);
    }

    /// <summary>
    /// Replaces the item list of an open popup silently, without changing
    /// focus or repositioning, and keeps the user's selection where possible.
    /// </summary>
    public void Refresh(IReadOnlyList<CyriNix.Core.Clipboard.ClipboardItem> items)
    {
        // Read before ApplyFilter, because ApplyFilter reloads the table and may change the
        // selection.
        var prevSelected = _table.SelectedRow;
        _items = items.ToList();
        ApplyFilter(_search.StringValue ?? string.Empty);
        // If the search has nothing left after a rolling refresh,
        // dismiss instead of pasting hidden rows on Enter.
        if (_filtered.Count == 0) { Dismiss(); return; }
        // Try to preserve the user's selection across the rolling update.
        var newSelected = Math.Min(Math.Max((int)prevSelected, 0), _filtered.Count - 1);
        // The old index is clamped into the new range. For example, no selection (−1) becomes row
        // 0, and row 7 with only 3 rows left becomes row 2. The index is kept, not the item, so a
        // different item may end up selected.
        _table.SelectRow(newSelected, byExtendingSelection: false);
    }

    // ---- presentation ---------------------------------------------------

    public void Show(IReadOnlyList<CyriNix.Core.Clipboard.ClipboardItem> items)
    {
        // Snapshot which app was frontmost BEFORE we show, so it can be
        // used as the paste target later.
        PreviousActiveApp = NSWorkspace.SharedWorkspace.FrontmostApplication;

        // The list is copied, so later changes to the caller's list do not affect the rows shown.
        _items = items.ToList();
        // The text is cleared and the filter reapplied so a search from an earlier showing does
        // not carry over. Row 0 is then selected explicitly because ApplyFilter keeps any
        // selection the table still holds.
        _search.StringValue = string.Empty;
        ApplyFilter(string.Empty);
        if (_filtered.Count > 0)
        {
            _table.SelectRow(0, byExtendingSelection: false);
        }
        // The position uses the current frame size. The key monitor is installed before the panel
        // becomes key, so the first keystrokes already reach it.
        PositionNearCursor();
        StartKeyMonitor();
        MakeKeyAndOrderFront(null);
        // Activation makes this app frontmost, which is why PreviousActiveApp had to be read at
        // the start of Show.
        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
        // Put the cursor in the search field so the user can start typing.
        MakeFirstResponder(_search);
    }

    /// <summary>
    /// The app that was frontmost when Show last ran. It stays null if none was reported and is
    /// only set by Show, not by Refresh.
    /// </summary>
    public NSRunningApplication? PreviousActiveApp { get; private set; }

    /// <summary>
    /// Rebuilds `_filtered` from `_items` and reloads the table. Callers pass an empty string to
    /// show everything.
    /// </summary>
    private void ApplyFilter(string needle)
    {
        if (string.IsNullOrWhiteSpace(needle))
        {
            _filtered = _items.ToList();
        }
        else
        {
            // The needle is trimmed, so " foo " matches like "foo". A whitespace-only needle took
            // the branch above and shows every item.
            var n = needle.Trim();
            _filtered = _items.Where(it => Matches(it, n)).ToList();
        }
        // After the reload, row 0 is selected only when nothing is selected and at least one row
        // exists. An empty result leaves no selection, so Enter does nothing.
        _table.ReloadData();
        // Restore selection.
        if (_filtered.Count > 0 && _table.SelectedRow < 0)
        {
            _table.SelectRow(0, byExtendingSelection: false);
        }
    }

    /// <summary>
    /// Checks fields in a fixed order using case-insensitive ordinal substring tests and returns on
    /// the first hit. Null or empty fields are skipped, so an item with no text fields never
    /// matches a non-empty needle.
    /// </summary>
    private static bool Matches(CyriNix.Core.Clipboard.ClipboardItem it, string needle)
    {
        if (!string.IsNullOrEmpty(it.Preview) && it.Preview.Contains(needle, StringComparison.OrdinalIgnoreCase))
            return true;
        if (!string.IsNullOrEmpty(it.Text) && it.Text.Contains(needle, StringComparison.OrdinalIgnoreCase))
            return true;
        if (!string.IsNullOrEmpty(it.FileName) && it.FileName.Contains(needle, StringComparison.OrdinalIgnoreCase))
            return true;
        if (!string.IsNullOrEmpty(it.OriginDeviceName) && it.OriginDeviceName.Contains(needle, StringComparison.OrdinalIgnoreCase))
            return true;
        if (!string.IsNullOrEmpty(it.SuggestedAction) && it.SuggestedAction.Contains(needle, StringComparison.OrdinalIgnoreCase))
            return true;
        // A null Signals list makes the expression null, and `== true` turns that into no match.
        if (it.Signals?.Any(signal => signal.Contains(needle, StringComparison.OrdinalIgnoreCase)) == true)
            return true;
        return false;
    }

    /// <summary>
    /// Places the panel just below and right of the mouse, kept within the visible frame of the
    /// screen holding the mouse. If no screen is available, the panel is centered instead.
    /// </summary>
    private void PositionNearCursor()
    {
        var mouse = NSEvent.CurrentMouseLocation;
        // Falls back to the main screen when the mouse point is on no screen's frame.
        var screen = NSScreen.Screens.FirstOrDefault(s => s.Frame.Contains(mouse)) ?? NSScreen.MainScreen;
        if (screen is null)
        {
            Center();
            return;
        }
        var visible = screen.VisibleFrame;
        var f = Frame;
        // Below the cursor.
        var x = mouse.X + 12;
        var y = mouse.Y - f.Height - 12;
        if (x + f.Width > visible.X + visible.Width) x = visible.X + visible.Width - f.Width - 8;
        if (x < visible.X + 8) x = visible.X + 8;
        // Worked example: mouse at (100, 50), visible frame origin (0, 0), size 1440×875, panel
        // 560×480. Then x = 112 and y = 50 − 480 − 12 = −442. Since −442 < 8, the panel flips
        // above the cursor with y = 62, and 62 + 480 ≤ 875 leaves it there.
        if (y < visible.Y + 8) y = mouse.Y + 12;
        // Runs after the flip, so a panel taller than the space above the cursor is pulled down to
        // 8pt below the visible top.
        if (y + f.Height > visible.Y + visible.Height) y = visible.Y + visible.Height - f.Height - 8;
        SetFrame(new CGRect(x, y, f.Width, f.Height), display: true);
    }

    // ---- key handling ---------------------------------------------------

    public override void KeyDown(NSEvent theEvent)
    {
        // ⌘1 to ⌘9 map to indices 0 to 8; for example, ⌘3 gives index 2. If fewer rows exist, the
        // key is not handled here and falls through to the switch and then the base class.
        if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask))
        {
            var ch = theEvent.CharactersIgnoringModifiers;
            if (!string.IsNullOrEmpty(ch) && ch.Length == 1 && ch[0] >= '1' && ch[0] <= '9')
            {
                var idx = ch[0] - '1';
                if (idx < _filtered.Count)
                {
                    _table.SelectRow(idx, byExtendingSelection: false);
                    ActivateSelection();
                    return;
                }
            }
        }

        // Any key not listed is passed to NSPanel's own handling.
        switch (theEvent.KeyCode)
        {
            case 53: // Esc
                if (!string.IsNullOrEmpty(_search.StringValue))
                {
                    _search.StringValue = string.Empty;
                    ApplyFilter(string.Empty);
                }
                else Dismiss();
                return;
            case 36: // Return
            case 76: // KP Enter
                ActivateSelection();
                return;
        }
        base.KeyDown(theEvent);
    }

    /// <summary>
    /// Moves the selection by delta rows and clamps at both ends; with 5 rows, row 4 + 1 stays at
    /// 4. No selection counts as row 0, so the first Down selects row 1. It is driven by the search
    /// field's arrow commands.
    /// </summary>
    private void MoveSelection(int delta)
    {
        if (_filtered.Count == 0) return;
        var cur = (int)_table.SelectedRow;
        if (cur < 0) cur = 0;
        var next = Math.Clamp(cur + delta, 0, _filtered.Count - 1);
        _table.SelectRow(next, byExtendingSelection: false);
        _table.ScrollRowToVisible(next);
    }

    /// <summary>
    /// The item is read before Dismiss. Dismiss runs first, so the panel is hidden and the key
    /// monitor removed before any ItemChosen handler runs. Out-of-range or missing selections do
    /// nothing.
    /// </summary>
    private void ActivateSelection()
    {
        var row = (int)_table.SelectedRow;
        if (row < 0 || row >= _filtered.Count) return;
        var item = _filtered[row];
        Dismiss();
        ItemChosen?.Invoke(item);
    }

    /// <summary>
    /// Same flow as ActivateSelection, but it raises ItemCopyRequested instead of ItemChosen.
    /// </summary>
    private void CopySelection()
    {
        var row = (int)_table.SelectedRow;
        if (row < 0 || row >= _filtered.Count) return;
        var item = _filtered[row];
        Dismiss();
        ItemCopyRequested?.Invoke(item);
    }

    /// <summary>
    /// Removes the key monitor before hiding, so the panel stops intercepting keys once it is gone.
    /// It does not clear the search text or lists; Show resets those.
    /// </summary>
    private void Dismiss()
    {
        StopKeyMonitor();
        OrderOut(null);
    }

    /// <summary>
    /// The null check prevents a second monitor from being installed when Show runs while one is
    /// already active.
    /// </summary>
    private void StartKeyMonitor()
    {
        if (_keyMonitor is not null) return;
        _keyMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, ev =>
        {
            // Only key events for this visible panel are inspected. Returning null from a local
            // monitor swallows the event, and returning ev lets normal dispatch continue.
            if (!IsVisible || ev.Window != this) return ev;
            return HandleControlCopyPaste(ev) ? null : ev;
        });
    }

    private void StopKeyMonitor()
    {
        if (_keyMonitor is null) return;
        NSEvent.RemoveMonitor(_keyMonitor);
        _keyMonitor = null;
    }

    /// <summary>
    /// Handles Control-C and Control-V only when Command is not also held, so ⌘-shortcuts pass
    /// through untouched. Returns true when the key was consumed.
    /// </summary>
    private bool HandleControlCopyPaste(NSEvent ev)
    {
        if (!ev.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask)
            || ev.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask))
        {
            return false;
        }

        // The character is lowercased so an uppercase C or V still matches. A null character
        // string falls to the default arm and is not consumed.
        return ev.CharactersIgnoringModifiers?.ToLowerInvariant() switch
        {
            "c" => Ctrl(false),
            "v" => Ctrl(true),
            _ => false
        };

        // The key is reported as handled even when no row is selected and the copy or paste call
        // did nothing.
        bool Ctrl(bool paste)
        {
            if (paste) ActivateSelection(); else CopySelection();
            return true;
        }
    }

    /// <summary>
    /// Exposes the same selector the table's double action uses, here on the panel itself.
    /// </summary>
    [Export("activateSelection:")]
    public void ActivateSelectionSelector(NSObject sender) => ActivateSelection();

    // ---- search + table glue -------------------------------------------

    private sealed class SearchDelegate : NSSearchFieldDelegate
    {
        private readonly HistoryPopupWindow _owner;
        public SearchDelegate(HistoryPopupWindow owner) { _owner = owner; }

        /// <summary>
        /// Runs on each edit of the search text, so the list narrows as the user types.
        /// </summary>
        public override void Changed(NSNotification notification)
            => _owner.ApplyFilter(_owner._search.StringValue ?? string.Empty);

        /// <summary>
        /// Turns the field's editing commands into list actions. Returning true consumes the
        /// command; false leaves it to the text field, such as cursor movement for other commands.
        /// </summary>
        public override bool DoCommandBySelector(NSControl control, NSTextView textView, ObjCRuntime.Selector commandSelector)
        {
            switch (commandSelector.Name)
            {
                case "moveDown:":
                    _owner.MoveSelection(1);
                    return true;
                case "moveUp:":
                    _owner.MoveSelection(-1);
                    return true;
                case "insertNewline:":
                    _owner.ActivateSelection();
                    return true;
                // Esc inside the field: the first press clears a non-empty search and a second
                // press dismisses, mirroring the Esc handling in KeyDown.
                case "cancelOperation:":
                    if (!string.IsNullOrEmpty(_owner._search.StringValue))
                    {
                        _owner._search.StringValue = string.Empty;
                        _owner.ApplyFilter(string.Empty);
                    }
                    else _owner.Dismiss();
                    return true;
            }
            return false;
        }
    }

    // ---- Drag files from Finder into the popup --------------------------

    private sealed class FileDropView : NSView
    {
        private readonly HistoryPopupWindow _owner;
        public FileDropView(HistoryPopupWindow owner) { _owner = owner; }
        // Let mouse clicks pass through to the table, buttons and search field.
        public override NSView? HitTest(CGPoint aPoint) => null;
        /// <summary>
        /// Offers a copy only when the pasteboard advertises a file URL; anything else is refused.
        /// </summary>
        public override NSDragOperation DraggingEntered(INSDraggingInfo sender)
            => HasFileUrl(sender) ? NSDragOperation.Copy : NSDragOperation.None;

        /// <summary>
        /// Keeps only file URLs with a non-empty path. If none remain, the drop is rejected and the
        /// panel stays open. Otherwise the panel is dismissed before FilesDropped receives the
        /// paths.
        /// </summary>
        public override bool PerformDragOperation(INSDraggingInfo sender)
        {
            var urls = sender.DraggingPasteboard.ReadObjectsForClasses([new ObjCRuntime.Class(typeof(NSUrl))], null);
            if (urls is null)
                return false;
            var files = urls.OfType<NSUrl>().Where(url => url.IsFileUrl).Select(url => url.Path!).Where(p => !string.IsNullOrEmpty(p)).ToList();
            if (files.Count == 0)
                return false;
            _owner.Dismiss();
            _owner.FilesDropped?.Invoke(files);
            return true;
        }

        private static bool HasFileUrl(INSDraggingInfo info)
        {
            // A null types list means the drag carries nothing this view accepts.
            var types = info.DraggingPasteboard.Types;
            if (types is null) return false;
            return types.Any(t => t == "public.file-url"
                || t == (string)NSPasteboard.NSPasteboardTypeFileUrl);
        }
    }

    /// <summary>
    /// Raised by FileDropView with at least one local file path.
    /// </summary>
    public event Action<IReadOnlyList<string>>? FilesDropped;

    private sealed class TableActionTarget : NSObject
    {
        /// <summary>
        /// The table's Target for double-clicks. It forwards to the owner's private
        /// ActivateSelection.
        /// </summary>
        private readonly HistoryPopupWindow _owner;
        public TableActionTarget(HistoryPopupWindow owner) { _owner = owner; }

        [Export("activateSelection:")]
        public void ActivateSelection(NSObject sender) { _owner.ActivateSelection(); }
    }

    private sealed class ClipTableDataSource : NSTableViewDataSource
    {
        private readonly HistoryPopupWindow _owner;
        public ClipTableDataSource(HistoryPopupWindow owner) { _owner = owner; }

        /// <summary>
        /// The row count follows `_filtered`, so it must be reloaded whenever `_filtered` is
        /// replaced, as ApplyFilter does.
        /// </summary>
        public override nint GetRowCount(NSTableView tableView) => _owner._filtered.Count;

        /// <summary>
        /// Supplies the data for dragging a row out. Text and Rtf rows give only their plain text,
        /// and Image rows give their bytes under the PNG type. Other kinds, or rows with empty
        /// content, return null, so those rows cannot be dragged.
        /// </summary>
        public override INSPasteboardWriting? GetPasteboardWriterForRow(NSTableView tableView, nint row)
        {
            if (row < 0 || row >= _owner._filtered.Count) return null;
            var item = _owner._filtered[(int)row];
            var pb = new NSPasteboardItem();
            switch (item.Kind)
            {
                case CyriNix.Core.Clipboard.ClipboardKind.Text:
                case CyriNix.Core.Clipboard.ClipboardKind.Rtf:
                    if (!string.IsNullOrEmpty(item.Text))
                    {
                        pb.SetStringForType(item.Text!, "public.utf8-plain-text");
                        return pb;
                    }
                    return null;
                case CyriNix.Core.Clipboard.ClipboardKind.Image:
                    if (item.Bytes is { Length: > 0 })
                    {
                        pb.SetDataForType(NSData.FromArray(item.Bytes), "public.png");
                        return pb;
                    }
                    return null;
            }
            return null;
        }
    }

    private sealed class ClipTableDelegate : NSTableViewDelegate
    {
        // 320pt text width fits inside the 540pt-wide column accounting for the
        // thumbnail, button column, and stack spacing.
        private const double TextAreaWidth = 320;
        // Min/max row heights. Min keeps single-line rows compact;
        // max caps long previews so runaway text URLs /
        // RTF dumps can't blow past the popup's vertical budget.
        private const double MinRowHeight = 56;
        /// <summary>
        /// Rows are never shorter than 56pt or taller than 140pt, whatever their text measures.
        /// </summary>
        private const double MaxRowHeight = 140;

        private readonly HistoryPopupWindow _owner;
        public ClipTableDelegate(HistoryPopupWindow owner) { _owner = owner; }

        /// <summary>
        /// Rows outside `_filtered` get the minimum height instead of throwing.
        /// </summary>
        public override nfloat GetRowHeight(NSTableView tableView, nint row)
        {
            if (row < 0 || row >= _owner._filtered.Count) return (nfloat)MinRowHeight;
            return (nfloat)RowHeightFor(_owner._filtered[(int)row]);
        }

        /// <summary>
        /// Heights are computed up-front (called by NSTableView before
        /// each row is rendered) so we don't rely on lazy in-row
        /// recompute, which often gets the first pass wrong on macOS.
        /// Image rows take a fixed generous size; text rows measure
        /// the preview's wrapped height at the available width and
        /// clamp to [Min, Max].
        /// </summary>
        private static double RowHeightFor(CyriNix.Core.Clipboard.ClipboardItem item) => item.Kind switch
        {
            CyriNix.Core.Clipboard.ClipboardKind.Image => 96,
            CyriNix.Core.Clipboard.ClipboardKind.File or CyriNix.Core.Clipboard.ClipboardKind.Folder => 64,
            _ => MeasureTextRow(item.Preview)
        };

        /// <summary>
        /// Measures the preview at 13pt, wrapped at TextAreaWidth. That width must stay equal to
        /// the preview field's PreferredMaxLayoutWidth, or the measured height will not match the
        /// wrapped text.
        /// </summary>
        private static double MeasureTextRow(string? preview)
        {
            var attr = new NSAttributedString(
                preview ?? string.Empty,
                new NSStringAttributes
                {
                    Font = NSFont.SystemFontOfSize(13)
                });
            var bounds = attr.BoundingRectWithSize(
                new CGSize(TextAreaWidth, 1000),
                NSStringDrawingOptions.UsesLineFragmentOrigin
                | NSStringDrawingOptions.UsesFontLeading);
            // 8pt top inset + 8pt bottom inset + 14pt secondary line
            // (origin/time + ⌘N + suggested-action).
            var h = bounds.Height + 8 + 8 + 14;
            // Example: a preview measuring 20pt gives 20 + 30 = 50, which is raised to 56; one
            // measuring 150pt gives 180, which is capped at 140.
            return Math.Min(MaxRowHeight, Math.Max(MinRowHeight, h));
        }

        public override NSView? GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // A new row view is built on every call, with no reuse. The row index is not
            // bounds-checked here.
            var item = _owner._filtered[(int)row];
            var stack = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Alignment = NSLayoutAttribute.CenterY, Spacing = 8,
                EdgeInsets = new NSEdgeInsets(4, 8, 4, 8),
                TranslatesAutoresizingMaskIntoConstraints = false,
            };

            // Thumbnail / icon. Image kind gets a real preview from the
            // captured byte payload; other kinds get an SF Symbol so the
            // row still reads as visual at a glance.
            var thumbSize = item.Kind == CyriNix.Core.Clipboard.ClipboardKind.Image ? 80 : 44;
            // Image rows use an 80pt thumbnail and other rows 44pt; with 4pt top and bottom
            // insets, the 80pt image fits the fixed 96pt image row height.
            var thumb = new NSImageView
            {
                ImageScaling = NSImageScale.ProportionallyUpOrDown,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = BuildThumbnail(item),
                ImageFrameStyle = NSImageFrameStyle.None,
            };
            thumb.WidthAnchor.ConstraintEqualTo(thumbSize).Active = true;
            thumb.HeightAnchor.ConstraintEqualTo(thumbSize).Active = true;
            stack.AddArrangedSubview(thumb);

            var info = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Alignment = NSLayoutAttribute.Left,
                Spacing = 2,
                TranslatesAutoresizingMaskIntoConstraints = false,
            };
            // Lets the text area absorb any container resize.
            info.SetHuggingPriority(1f, NSLayoutConstraintOrientation.Horizontal);

            var preview = new NSTextField
            {
                StringValue = item.Preview,
                Editable = false, Bordered = false, DrawsBackground = false,
                Font = NSFont.SystemFontOfSize(13),
                // Wrap text onto multiple lines instead of truncating with "…".
                LineBreakMode = NSLineBreakMode.ByWordWrapping,
                MaximumNumberOfLines = 5,
                ToolTip = item.Kind is CyriNix.Core.Clipboard.ClipboardKind.Text or CyriNix.Core.Clipboard.ClipboardKind.Rtf
                    ? item.Text!
                    : item.Preview,
            };
            // Wrapping is enabled on the cell as well as the field, so text breaks across lines up
            // to the five-line cap.
            preview.Cell!.UsesSingleLineMode = false;
            preview.Cell.Wraps = true;
            // ~320pt fits inside the 540pt-wide column minus the thumbnail,
            // button column, and stack spacing. Pinning the wrap width avoids
            // a layout pass having to guess.
            preview.PreferredMaxLayoutWidth = 320;
            info.AddArrangedSubview(preview);

            // Built as "{origin device} · {short local time}", then optionally prefixed with the
            // pin mark, followed by " · {suggested action}" and a ⌘ hint.
            var secondaryLine = $"{item.OriginDeviceName} · {DateTimeOffset.FromUnixTimeMilliseconds(item.CreatedAtMs).LocalDateTime:t}";
            if (item.Pinned) secondaryLine = $"📌 {secondaryLine}";
            if (!string.IsNullOrWhiteSpace(item.SuggestedAction))
                secondaryLine += $" · {item.SuggestedAction}";
            // Only the first nine rows show a hint: row 1 shows ⌘2, matching the index KeyDown
            // derives from the digit.
            if (row < 9) secondaryLine += $"   ⌘{row + 1}";
            var meta = new NSTextField
            {
                StringValue = secondaryLine,
                Editable = false, Bordered = false, DrawsBackground = false,
                Font = NSFont.SystemFontOfSize(11),
                TextColor = NSColor.SecondaryLabel,
            };
            info.AddArrangedSubview(meta);
            stack.AddArrangedSubview(info);

            // Each button's Tag stores its row index in `_filtered` when the view is built.
            // Targets recheck it against the current count because `_filtered` may have changed
            // since.
            var pin = new NSButton { Title = item.Pinned ? "📌" : "📍", BezelStyle = NSBezelStyle.Rounded, ControlSize = NSControlSize.Small, Font = NSFont.SystemFontOfSize(11), Tag = (nint)row, Target = _owner._pinTarget, Action = new ObjCRuntime.Selector("pinRow:"), TranslatesAutoresizingMaskIntoConstraints = false, ToolTip = item.Pinned ? "Unpin" : "Pin (survives Clear All + auto-delete)" };
            pin.WidthAnchor.ConstraintEqualTo(32).Active = true;
            stack.AddArrangedSubview(pin);

            var copy = new NSButton { Title = "Copy", BezelStyle = NSBezelStyle.Rounded, ControlSize = NSControlSize.Small, Font = NSFont.SystemFontOfSize(11), Tag = (nint)row, Target = _owner._copyTarget, Action = new ObjCRuntime.Selector("copyRow:"), TranslatesAutoresizingMaskIntoConstraints = false, ToolTip = "Copy to clipboard (don't paste)" };
            copy.WidthAnchor.ConstraintEqualTo(56).Active = true;
            stack.AddArrangedSubview(copy);

            // Unlike Copy, the Delete and Pin buttons leave the panel open.
            var del = new NSButton { Title = "✕", BezelStyle = NSBezelStyle.Rounded, ControlSize = NSControlSize.Small, Font = NSFont.SystemFontOfSize(11), Tag = (nint)row, Target = _owner._deleteTarget, Action = new ObjCRuntime.Selector("deleteRow:"), TranslatesAutoresizingMaskIntoConstraints = false, ToolTip = "Delete (syncs to all paired devices)" };
            del.WidthAnchor.ConstraintEqualTo(28).Active = true;
            stack.AddArrangedSubview(del);

            return stack;
        }

        /// <summary>Real preview for image rows; an SF Symbol for everything else.</summary>
        private static NSImage? BuildThumbnail(CyriNix.Core.Clipboard.ClipboardItem item)
        {
            // Returns the decoded image when the bytes load and have a positive size. A decode
            // exception or a zero size falls back to the symbol for the item's kind.
            if (item.Kind == CyriNix.Core.Clipboard.ClipboardKind.Image && item.Bytes is { Length: > 0 })
            {
                try
                {
                    var img = new NSImage(NSData.FromArray(item.Bytes));
                    if (img.Size.Width > 0 && img.Size.Height > 0) return img;
                }
                catch { /* fall through to a symbol */ }
            }
            // Maps each kind to a system symbol name; any kind not listed gets the generic
            // document symbol.
            var symbol = item.Kind switch
            {
                CyriNix.Core.Clipboard.ClipboardKind.Text or CyriNix.Core.Clipboard.ClipboardKind.Rtf => "doc.text",
                CyriNix.Core.Clipboard.ClipboardKind.File => "doc",
                CyriNix.Core.Clipboard.ClipboardKind.Folder => "doc.on.doc",
                CyriNix.Core.Clipboard.ClipboardKind.Image => "photo",
                _ => "doc",
            };
            return NSImage.GetSystemSymbol(symbol, null);
        }
    }

    private sealed class CopyButtonTarget : NSObject
    {
        private readonly HistoryPopupWindow _owner;
        public CopyButtonTarget(HistoryPopupWindow owner) { _owner = owner; }

        [Export("copyRow:")]
        public void CopyRow(NSObject sender)
        {
            // Ignores senders that are not buttons and tags outside `_filtered`, then copies
            // without pasting and dismisses first, as CopySelection does.
            if (sender is not NSButton b) return;
            var row = (int)b.Tag;
            if (row < 0 || row >= _owner._filtered.Count) return;
            var item = _owner._filtered[row];
            _owner.Dismiss();
            _owner.ItemCopyRequested?.Invoke(item);
        }
    }

    private sealed class DeleteButtonTarget : NSObject
    {
        private readonly HistoryPopupWindow _owner;
        public DeleteButtonTarget(HistoryPopupWindow owner) { _owner = owner; }

        [Export("deleteRow:")]
        public void DeleteRow(NSObject sender)
        {
            // Raises the delete request without dismissing, so the panel stays up for Refresh to
            // show the updated list.
            if (sender is not NSButton b) return;
            var row = (int)b.Tag;
            if (row < 0 || row >= _owner._filtered.Count) return;
            var item = _owner._filtered[row];
            _owner.ItemDeleteRequested?.Invoke(item);
        }
    }

    private sealed class PinButtonTarget : NSObject
    {
        private readonly HistoryPopupWindow _owner;
        public PinButtonTarget(HistoryPopupWindow owner) { _owner = owner; }

        [Export("pinRow:")]
        public void PinRow(NSObject sender)
        {
            // Raises a pin toggle for the tagged row; deciding whether to pin or unpin is left to
            // the handler.
            if (sender is not NSButton b) return;
            var row = (int)b.Tag;
            if (row < 0 || row >= _owner._filtered.Count) return;
            _owner.ItemPinToggleRequested?.Invoke(_owner._filtered[row]);
        }
    }
}
