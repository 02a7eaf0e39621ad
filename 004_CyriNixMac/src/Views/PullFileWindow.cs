/*
 * Lets the user browse the folders a paired device shares and ask that device to send one file to
 * a local folder. The constructor lays out a device popup, a path field, an entries table, a
 * destination field and buttons that call the exported action methods. Every listing goes through
 * ListAsync, which stores the returned address and whether it is a swarm address in shared fields.
 * UseSelected then builds the next address from those fields through AddressOf. The table's data
 * source and delegate read the window's private entry list directly, and PullAction passes the
 * chosen path and destination to the file-transfer service.
 */
using System.IO;
using AppKit;
using Foundation;
using CyriNix.Core.FileTransfer;
using CyriNix.Core.Pairing;
using CyriNix.Core.Services;

namespace CyriNix.Mac.Views;

public sealed class PullFileWindow : NSWindow
{
    /// <summary>
    /// Supplies the paired-peer list, the file-transfer service and the default save folder.
    /// </summary>
    private readonly CyriNixHost _host;
    private readonly NSPopUpButton _devices;
    private readonly NSTextField _remotePath;
    private readonly NSTextField _localDest;
    private readonly NSTextField _status;
    private readonly NSTableView _entriesTable;
    private readonly NSButton _pullButton;
    /// <summary>
    /// Filled in the same order as the device popup, so the popup's selected index is used directly
    /// as an index into this list.
    /// </summary>
    private List<PairedPeer> _peers = new();
    // Sorted, ready to render. `_currentPath` follows the address shape the listing came back in:
    // empty at the shared-folder level, then swarm addresses, then (older peers) raw native paths.
    private List<DirEntry> _entries = new();
    /// <summary>
    /// Empty means the shared-folder level; only a successful listing changes it.
    /// </summary>
    private string _currentPath = string.Empty;
    // Which shape `_currentPath` is in. "Show this folder's contents" walks INTO a swarm entry's
    // SwarmPath, never the bare Name (so it descends rather than re-opening the shared folder).
    private bool _currentIsSwarmPath;

    public PullFileWindow(CyriNixHost host)
        : base(new CoreGraphics.CGRect(0, 0, 760, 560),
            NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable,
            NSBackingStore.Buffered, false)
    {
        _host = host;
        Title = "Get file from device";
        // Keeps the native window alive after it is closed, so this same instance can be shown
        // again.
        ReleaseWhenClosed(false);
        BackgroundColor = NSColor.WindowBackground;
        MinSize = new CoreGraphics.CGSize(660, 500);
        var content = ContentView!;

        // Frames are absolute positions from the bottom-left corner; MinYMargin keeps the top rows
        // pinned to the top edge and MinXMargin keeps the right-hand buttons pinned to the right
        // edge when the window resizes.
        var deviceLabel = MacTransferViews.Label("Device:", 20, 508, 68);
        deviceLabel.AutoresizingMask = NSViewResizingMask.MinYMargin;
        content.AddSubview(deviceLabel);
        _devices = new NSPopUpButton(new CoreGraphics.CGRect(96, 504, 490, 26), false)
        {
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin,
        };
        content.AddSubview(_devices);
        // This is the root action: jump straight back to the shared-folder list.
        content.AddSubview(new NSButton(new CoreGraphics.CGRect(596, 502, 144, 28))
        {
            Title = "Shared roots",
            BezelStyle = NSBezelStyle.Rounded,
            Target = this,
            Action = new ObjCRuntime.Selector("sharedRoots:"),
            AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MinYMargin,
        });

        var pathLabel = MacTransferViews.Label("Path:", 20, 468, 68);
        pathLabel.AutoresizingMask = NSViewResizingMask.MinYMargin;
        content.AddSubview(pathLabel);
        _remotePath = new NSTextField(new CoreGraphics.CGRect(96, 464, 490, 24))
        {
            Bezeled = true,
            BezelStyle = NSTextFieldBezelStyle.Rounded,
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin,
        };
        content.AddSubview(_remotePath);
        content.AddSubview(new NSButton(new CoreGraphics.CGRect(596, 462, 144, 28))
        {
            Title = "Open",
            BezelStyle = NSBezelStyle.Rounded,
            Target = this,
            Action = new ObjCRuntime.Selector("openPath:"),
            AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MinYMargin,
        });

        _entriesTable = new NSTableView { RowHeight = 24 };
        _entriesTable.AddColumn(new NSTableColumn("name") { Title = "Name", Width = 330 });
        _entriesTable.AddColumn(new NSTableColumn("type") { Title = "Type", Width = 80 });
        _entriesTable.AddColumn(new NSTableColumn("size") { Title = "Size", Width = 120 });
        _entriesTable.DataSource = new EntriesDataSource(this);
        _entriesTable.Delegate = new EntriesDelegate(this);
        // Because the table's Target is this window, a double-click runs the same UseSelected
        // method as the Use selected button.
        _entriesTable.DoubleAction = new ObjCRuntime.Selector("useSelected:");
        _entriesTable.Target = this;
        // This is the only view with HeightSizable, so it takes up all vertical resizing between
        // the top rows and the bottom controls.
        content.AddSubview(new NSScrollView(new CoreGraphics.CGRect(20, 154, 720, 294))
        {
            HasVerticalScroller = true,
            BorderType = NSBorderType.BezelBorder,
            DocumentView = _entriesTable,
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
        });
        content.AddSubview(new NSButton(new CoreGraphics.CGRect(20, 116, 126, 28))
        {
            Title = "Use selected",
            BezelStyle = NSBezelStyle.Rounded,
            Target = this,
            Action = new ObjCRuntime.Selector("useSelected:"),
        });

        content.AddSubview(MacTransferViews.Label("Save to:", 20, 82, 68));
        _localDest = new NSTextField(new CoreGraphics.CGRect(96, 78, 490, 24))
        {
            StringValue = _host.FileDropFolder,
            Bezeled = true,
            BezelStyle = NSTextFieldBezelStyle.Rounded,
            AutoresizingMask = NSViewResizingMask.WidthSizable,
        };
        content.AddSubview(_localDest);
        content.AddSubview(new NSButton(new CoreGraphics.CGRect(596, 76, 144, 28))
        {
            Title = "Choose...",
            BezelStyle = NSBezelStyle.Rounded,
            Target = this,
            Action = new ObjCRuntime.Selector("chooseDestination:"),
            AutoresizingMask = NSViewResizingMask.MinXMargin,
        });

        _status = MacTransferViews.Status(20, 46, 500, 24);
        content.AddSubview(_status);
        _pullButton = new NSButton(new CoreGraphics.CGRect(548, 20, 92, 30))
        {
            Title = "Get file",
            BezelStyle = NSBezelStyle.Rounded,
            Target = this,
            Action = new ObjCRuntime.Selector("pullAction:"),
            AutoresizingMask = NSViewResizingMask.MinXMargin,
        };
        content.AddSubview(_pullButton);
        content.AddSubview(new NSButton(new CoreGraphics.CGRect(648, 20, 92, 30))
        {
            Title = "Close",
            BezelStyle = NSBezelStyle.Rounded,
            Target = this,
            Action = new ObjCRuntime.Selector("performClose:"),
            AutoresizingMask = NSViewResizingMask.MinXMargin,
        });
    }

    /// Shows the window and starts at the device's shared folders. No path typing required: double-click a row, or pick one and press Use selected.
    public void ShowCentered()
    {
        // Re-reads the pairings on every show, so devices paired since the last show appear in the
        // popup.
        RefreshPeers();
        Center();
        MakeKeyAndOrderFront(null);
        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
    }

    [Export("sharedRoots:")]
    public async void SharedRoots(NSObject sender) => await ListAsync(string.Empty);

    [Export("openPath:")]
    public async void OpenPath(NSObject sender) => await ListAsync(_remotePath.StringValue.Trim());

    /// Using a folder opens it; using a file fills Path so Get file is one more click away.
    [Export("useSelected:")]
    public async void UseSelected(NSObject sender)
    {
        var row = (int)_entriesTable.SelectedRow;
        // SelectedRow is -1 when nothing is selected. The upper-bound check covers a selection
        // left over from an older, longer listing.
        if (row < 0 || row >= _entries.Count)
        {
            return;
        }
        var entry = _entries[row];
        var address = AddressOf(entry); // never re-walked through the shared root: that would just recreate the row you clicked
        if (entry.IsDirectory)
        {
            await ListAsync(address);
        }
        else
        {
            // Selecting a file only fills in the path; nothing is fetched until Get file is
            // pressed.
            _remotePath.StringValue = address;
        }
    }

    // SwarmPath vs Path is a parse decision the handler made from the very string it
    // listed from, not a re-guess. We keep listing the SAME shape we were handed: inside a
    // swarm listing only swarm addresses work as "folder/sub" (a raw Name there is a relative
    // native path that never existed), and inside an old peer's native listing only native
    // paths work ("sub" parses as a shared-folder label on a root row).
    private string AddressOf(DirEntry entry)
    {
        // A swarm address supplied by the listing itself always wins over one built from Name.
        if (!string.IsNullOrEmpty(entry.SwarmPath))
        {
            return entry.SwarmPath;
        }
        if (_currentPath.Length == 0)
        {
            return entry.Name; // Shared-root rows carry their label in Name
        }
        // Builds the child address in the same shape as the current listing. For a native listing
        // at "C:\Data" with the entry "x", this gives "C:\Data\x" through CombineRemote.
        return _currentIsSwarmPath
            ? SwarmPath.Combine(_currentPath, entry.Name)
            : CombineRemote(_currentPath, entry.Name);
    }

    [Export("chooseDestination:")]
    public void ChooseDestination(NSObject sender)
    {
        var panel = NSOpenPanel.OpenPanel;
        panel.Title = "Choose where to save files";
        panel.CanChooseFiles = false;
        panel.CanChooseDirectories = true;
        panel.CanCreateDirectories = true;
        panel.AllowsMultipleSelection = false;
        // Opens the panel at the current destination only when that folder exists locally.
        if (Directory.Exists(_localDest.StringValue))
        {
            panel.DirectoryUrl = NSUrl.FromFilename(_localDest.StringValue);
        }
        // A RunModal result of 1 is the OK response; cancelling or choosing an empty path leaves
        // the field unchanged.
        if (panel.RunModal() == 1 && panel.Url?.Path is { Length: > 0 } p)
        {
            _localDest.StringValue = p;
        }
    }

    [Export("pullAction:")]
    public void PullAction(NSObject sender)
    {
        var index = (int)_devices.IndexOfSelectedItem;
        // Also covers an empty popup, where the selected index is -1.
        if (index < 0 || index >= _peers.Count)
        {
            MacTransferViews.SetStatus(_status, "Pick a device first.", NSColor.SecondaryLabel);
            return;
        }
        var remote = _remotePath.StringValue.Trim();
        if (string.IsNullOrEmpty(remote))
        {
            MacTransferViews.SetStatus(_status, "Choose a remote file first.", NSColor.SecondaryLabel);
            return;
        }
        try
        {
            var peer = _peers[index];
            // The returned task is not awaited, so the status line below appears as soon as the
            // request starts. The destination is passed as typed after trimming.
            _host.FileTransfer.PullFileAsync(peer.DeviceId, remote, _localDest.StringValue.Trim());
            MacTransferViews.SetStatus(_status, $"Getting {Path.GetFileName(remote)} from {peer.DisplayName}. See Transfers.", NSColor.SystemGreen);
        }
        catch (Exception ex)
        {
            MacTransferViews.SetStatus(_status, ex.Message, NSColor.SystemRed);
        }
    }

    private async Task ListAsync(string path)
    {
        var index = (int)_devices.IndexOfSelectedItem;
        if (index < 0 || index >= _peers.Count)
        {
            MacTransferViews.SetStatus(_status, "Pick a device first.", NSColor.SecondaryLabel);
            return;
        }
        // Set before the await so the user sees progress while the remote device replies.
        MacTransferViews.SetStatus(_status, "Listing...", NSColor.SecondaryLabel);
        try
        {
            var response = await _host.FileTransfer.ListRemoteDirectoryAsync(_peers[index].DeviceId, path);
            if (!response.Ok)
            {
                MacTransferViews.SetStatus(_status, "Can't list that folder: " + response.Reason, NSColor.SystemRed);
                return;
            }
            // Whether the address is a swarm address comes from the response, not from the text of
            // the path.
            _currentIsSwarmPath = !string.IsNullOrEmpty(response.SwarmPath);
            // The operator falls back to Path only when SwarmPath is null. An empty SwarmPath
            // makes the current path empty, which is the shared-folder level.
            _currentPath = response.SwarmPath ?? response.Path;
            // Mirrors the listed address into the Path field, so pressing Open re-lists the same
            // place or the user can edit it.
            _remotePath.StringValue = _currentPath;
            // Folders come first, then names in case-insensitive order; for example "b", folder
            // "Z" and "A.txt" become Z, A.txt, b. Table row numbers index straight into this list.
            _entries = response.Entries
                .OrderByDescending(e => e.IsDirectory)
                .ThenBy(e => e.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
            // Needed after replacing the list, because the data source and delegate read it by row
            // number.
            _entriesTable.ReloadData();
            // There are three messages: the shared-folder level, a swarm listing and a native-path
            // listing.
            var suffix = _currentPath.Length == 0
                ? "Shared folders on " + _peers[index].DisplayName + "."
                : _currentIsSwarmPath
                    ? $"{_entries.Count} item(s). Same address works from any device."
                    : $"{_entries.Count} item(s). Native path outside the shared folders.";
            MacTransferViews.SetStatus(_status, suffix, NSColor.SecondaryLabel);
        }
        catch (Exception ex)
        {
            MacTransferViews.SetStatus(_status, ex.Message, NSColor.SystemRed);
        }
    }

    private void RefreshPeers()
    {
        // A snapshot of the pairings; the device popup is rebuilt from it so the indexes stay
        // aligned.
        _peers = _host.Peers.All().ToList();
        _devices.RemoveAllItems();
        foreach (var peer in _peers)
        {
            _devices.AddItem($"{peer.DisplayName} ({peer.Platform})");
        }
        // With no peers there is nothing to pull from, so Get file is disabled.
        _pullButton.Enabled = _peers.Count > 0;
        if (_peers.Count == 0)
        {
            MacTransferViews.SetStatus(_status, "Pair with another device first.", NSColor.SecondaryLabel);
        }
    }

    private static string CombineRemote(string dir, string name)
    {
        if (string.IsNullOrEmpty(dir))
        {
            return name;
        }
        // The separator is '/' only when dir contains '/' and no '\', otherwise '\'. For example,
        // "/home/u/" with "a" gives "/home/u/a", and "C:" with "x" gives "C:\x". Trailing
        // separators are trimmed first so they are not doubled.
        var sep = dir.Contains('/') && !dir.Contains('\\') ? '/' : '\\';
        return dir.TrimEnd('/', '\\') + sep + name;
    }

    private sealed class EntriesDataSource : NSTableViewDataSource
    {
        private readonly PullFileWindow _owner;
        public EntriesDataSource(PullFileWindow owner) => _owner = owner;
        /// <summary>
        /// Read live from the window, so the row count follows the latest listing after ReloadData.
        /// </summary>
        public override nint GetRowCount(NSTableView tableView) => _owner._entries.Count;
    }

    private sealed class EntriesDelegate : NSTableViewDelegate
    {
        private readonly PullFileWindow _owner;
        public EntriesDelegate(PullFileWindow owner) => _owner = owner;

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn? tableColumn, nint row)
        {
            // Safe to index because the row count comes from the same list.
            var entry = _owner._entries[(int)row];
            var rootView = _owner._currentPath.Length == 0;
            // At the shared-folder level, the name column shows an entry's swarm address when it
            // has one. The default branch also covers a null column.
            var text = tableColumn?.Identifier switch
            {
                "type" => entry.IsDirectory ? (rootView ? "Shared folder" : "Folder") : "File",
                "size" => entry.IsDirectory ? "" : MacTransferViews.FormatSize(entry.SizeBytes),
                _ => rootView && !string.IsNullOrEmpty(entry.SwarmPath) ? entry.SwarmPath : entry.Name,
            };
            var field = MacTransferViews.Cell(text);
            // The tooltip always shows the raw Name, even when the cell shows the swarm address.
            field.ToolTip = entry.Name;
            return field;
        }
    }
}
