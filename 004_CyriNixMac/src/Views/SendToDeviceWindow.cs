/*
 * Collects local files and folders, lets the user pick a paired device and one of four delivery
 * modes, then starts transfers or saves sync configuration through the host. The destination popup
 * index drives everything: 0 is the Downloads batch, 1 is Agent Handoff, 2 is the same path
 * (optionally kept in sync), and 3 is mapped sync with per-device folders followed by review
 * windows. Show and AddPaths feed the path list, and RefreshPeers rebuilds the device popup and
 * folder rows. UpdateStatus then re-derives which controls are visible, enabled and titled. The
 * pause button tracks synced roots whose local path equals one of the chosen paths.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using SwarmCore.Abstractions.FileSync;
using CyriNix.Core.Pairing;
using CyriNix.Core.Services;
using CyriNix.Core.Sync;
using System.Runtime.InteropServices;

namespace CyriNix.Mac.Views;

public sealed class SendToDeviceWindow : NSWindow
{
    private readonly CyriNixHost _host;
    private readonly NSTextField _summary;
    private readonly NSTextField _items;
    private readonly NSPopUpButton _devices;
    private readonly NSPopUpButton _destination;
    private readonly NSButton _keepInSync;
    private readonly NSScrollView _peerFolders;
    /// <summary>
    /// One row per paired peer, holding a checkbox and a destination folder field. RefreshPeers
    /// rebuilds these rows, and SendAction reads the checked ones in mode 3.
    /// </summary>
    private readonly List<(PairedPeer Peer, NSButton Check, NSTextField Folder)> _folderRows = [];
    private readonly NSTextField _status;
    private readonly NSButton _sendButton;
    private readonly NSButton _closeButton;
    private readonly NSButton _pauseButton;
    private readonly List<string> _paths = [];
    /// <summary>
    /// Holds every review window SendAction opens, for the lifetime of this window.
    /// </summary>
    private readonly List<SyncReviewWindow> _reviewWindows = [];
    /// <summary>
    /// Kept in the same order as the `_devices` items, so a popup index maps directly to a peer in
    /// SelectedPeer.
    /// </summary>
    private List<PairedPeer> _peers = [];

    public SendToDeviceWindow(CyriNixHost host) : base(
        new CGRect(0, 0, 640, 520),
        NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable,
        NSBackingStore.Buffered,
        false)
    {
        _host = host;
        Title = "Send to another device";
        // The window object survives closing, so a later Show can reopen it; Show uses IsVisible
        // to decide whether to reset the draft.
        ReleasedWhenClosed = false;
        BackgroundColor = NSColor.WindowBackground;
        MinSize = new CGSize(560, 460);
        var root = ContentView!;

        _summary = MacTransferViews.Bold("Send", 20, 484, 600);
        _summary.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin;
        root.AddSubview(_summary);

        _items = new NSTextField(new CGRect(20, 372, 600, 104))
        {
            StringValue = string.Empty,
            Editable = false,
            Selectable = true,
            Bordered = true,
            Bezeled = true,
            UsesSingleLineMode = false,
            MaximumNumberOfLines = 6,
            LineBreakMode = NSLineBreakMode.TruncatingMiddle,
            Font = NSFont.SystemFontOfSize(12),
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin
        };
        root.AddSubview(_items);

        var deviceLabel = MacTransferViews.Label("To:", 20, 340, 76);
        deviceLabel.AutoresizingMask = NSViewResizingMask.MinYMargin;
        root.AddSubview(deviceLabel);
        _devices = new NSPopUpButton(new CGRect(104, 336, 516, 26), false)
        {
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin
        };
        _devices.Target = this;
        // The device popup, destination popup and sync checkbox all share this action, which only
        // recomputes the status.
        _devices.Action = new ObjCRuntime.Selector("choiceChanged:");
        root.AddSubview(_devices);

        var destinationLabel = MacTransferViews.Label("Deliver to:", 20, 302, 76);
        destinationLabel.AutoresizingMask = NSViewResizingMask.MinYMargin;
        root.AddSubview(destinationLabel);
        _destination = new NSPopUpButton(new CGRect(104, 298, 516, 26), false)
        {
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin
        };
        _destination.Target = this;
        _destination.Action = new ObjCRuntime.Selector("choiceChanged:");
        // Item order is meaningful: indices 0 to 3 are compared by number in RefreshItems,
        // UpdateStatus, RefreshPeers and SendAction.
        _destination.AddItem("Downloads › CyriNix on that device (default)");
        _destination.AddItem("Agent Handoff folder on that device (for agents and patches)");
        _destination.AddItem("Same folder as this device");
        _destination.AddItem("Keep in sync at chosen folders on my devices…");
        root.AddSubview(_destination);

        _keepInSync = new NSButton(new CGRect(104, 264, 516, 22))
        {
            Title = "Keep these files and folders in sync afterwards (two-way)",
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin
        };
        _keepInSync.Target = this;
        _keepInSync.Action = new ObjCRuntime.Selector("choiceChanged:");
        _keepInSync.SetButtonType(NSButtonType.Switch);
        root.AddSubview(_keepInSync);

        // Hidden until mode 3 is selected; its document view is replaced on every RefreshPeers.
        _peerFolders = new NSScrollView(new CGRect(20, 114, 600, 138))
        {
            HasVerticalScroller = true,
            Hidden = true,
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin
        };
        root.AddSubview(_peerFolders);

        _status = MacTransferViews.Status(20, 62, 600, 44);
        _status.AutoresizingMask = NSViewResizingMask.WidthSizable;
        root.AddSubview(_status);

        _sendButton = new NSButton(new CGRect(430, 20, 96, 30))
        {
            Title = "Send",
            BezelStyle = NSBezelStyle.Rounded
        };
        _sendButton.Target = this;
        _sendButton.Action = new ObjCRuntime.Selector("sendAction:");
        _sendButton.AutoresizingMask = NSViewResizingMask.MinXMargin;
        // Return triggers Send.
        _sendButton.KeyEquivalent = "\r";
        root.AddSubview(_sendButton);

        _closeButton = new NSButton(new CGRect(532, 20, 88, 30))
        {
            Title = "Cancel",
            BezelStyle = NSBezelStyle.Rounded
        };
        _closeButton.Target = this;
        // Closes without releasing (see ReleasedWhenClosed), so the same instance can be shown
        // again.
        _closeButton.Action = new ObjCRuntime.Selector("performClose:");
        _closeButton.AutoresizingMask = NSViewResizingMask.MinXMargin;
        root.AddSubview(_closeButton);

        _pauseButton = new NSButton(new CGRect(20, 20, 180, 30))
        {
            Title = "Pause sync here",
            Hidden = true,
            BezelStyle = NSBezelStyle.Rounded
        };
        _pauseButton.Target = this;
        _pauseButton.Action = new ObjCRuntime.Selector("toggleSyncPause:");
        root.AddSubview(_pauseButton);
    }

    /// <summary>Open the window, preserving any drafted work when already visible.</summary>
    public void Show(IReadOnlyList<string> paths)
    {
        // A hidden window starts a fresh draft; a visible one keeps its paths and the new ones are
        // appended.
        if (!IsVisible)
        {
            _paths.Clear();
            _closeButton.Title = "Cancel";
            _sendButton.Enabled = true;
            MacTransferViews.SetStatus(_status, string.Empty, NSColor.SecondaryLabel);
        }
        AddPaths(paths);
        RefreshPeers();
        // Centering only on first appearance keeps a window the user has moved where they left it.
        if (!IsVisible) Center();
        MakeKeyAndOrderFront(null);
        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
    }

    public void AddPaths(IReadOnlyList<string> paths)
    {
        // A path is kept only if it is non-blank, not already listed under an ordinal match (so
        // paths differing only in case both stay), and exists as a file or directory at the moment
        // it is added.
        foreach (var path in paths)
            if (!string.IsNullOrWhiteSpace(path) && !_paths.Contains(path, StringComparer.Ordinal) &&
                (File.Exists(path) || Directory.Exists(path)))
                _paths.Add(path);
        RefreshItems();
        RefreshPauseButton();
        UpdateStatus();
    }

    private void RefreshItems()
    {
        // Anything that is not currently a file counts as a folder. For example, three paths where
        // two are files give "Send 2 files and 1 folder".
        var files = _paths.Count(File.Exists);
        var folders = _paths.Count - files;
        var parts = new List<string>();
        if (files > 0) parts.Add(files == 1 ? "1 file" : $"{files} files");
        if (folders > 0) parts.Add(folders == 1 ? "1 folder" : $"{folders} folders");
        _summary.StringValue = parts.Count == 0 ? "Nothing to send" : "Send " + string.Join(" and ", parts);
        // Lists at most five entries. With 8 paths this shows five lines plus "... and 3 more".
        var names = _paths.Take(5).Select(p => (Directory.Exists(p) ? "[folder] " : "[file] ") + p).ToList();
        if (_paths.Count > names.Count) names.Add($"... and {_paths.Count - names.Count} more");
        _items.StringValue = string.Join("\n", names);
        _keepInSync.Hidden = _destination.IndexOfSelectedItem != 2;
    }

    private void RefreshPeers()
    {
        // The current device id is captured before the popup is cleared, so the selection survives
        // a rebuild.
        var selected = SelectedPeer()?.DeviceId;
        // Online peers sort first, then by display name, ignoring case.
        _peers = _host.Peers.All()
            .OrderByDescending(CyriNixDashboard.IsOnline)
            .ThenBy(p => p.DisplayName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        _devices.RemoveAllItems();
        foreach (var peer in _peers)
        {
            var state = CyriNixDashboard.IsOnline(peer) ? "online" : "last seen " + peer.LastSeenUtc.ToLocalTime().ToString("g");
            _devices.AddItem($"{peer.DisplayName}  -  {PlatformLabel(peer.Platform)}  -  {state}");
        }
        // With no peers, Send is disabled and the method returns before selecting an item or
        // building folder rows.
        if (_peers.Count == 0)
        {
            _sendButton.Enabled = false;
            MacTransferViews.SetStatus(_status, "No paired devices yet. Use the menu bar > Pair with another device... first.", NSColor.SystemRed);
            return;
        }
        // The previous device is restored if it is still present. Otherwise the single online peer
        // is chosen if exactly one exists, else the first entry, which is online whenever any peer
        // is.
        var index = selected == null ? -1 : _peers.FindIndex(p => p.DeviceId == selected);
        if (index < 0)
        {
            var online = _peers.Where(CyriNixDashboard.IsOnline).ToList();
            index = online.Count == 1 ? _peers.IndexOf(online[0]) : 0;
        }
        _devices.SelectItem(index);
        _folderRows.Clear();
        // Height is at least the scroll view's 138 points, with 36 per peer; for example, 5 peers
        // give 180.
        var view = new NSView(new CGRect(0, 0, 578, Math.Max(138, _peers.Count * 36)));
        var suggestedFolder = _paths.Count > 0 ? Path.GetDirectoryName(_paths[0]) : null;
        foreach (var peer in _peers)
        {
            // Rows are laid out from the top down: with a height of 180, they sit at y = 144, 108,
            // 72 and so on.
            var y = view.Frame.Height - ((_folderRows.Count + 1) * 36);
            var check = new NSButton(new CGRect(0, y, 180, 28)) { Title = peer.DisplayName, State = peer == SelectedPeer() ? NSCellStateValue.On : NSCellStateValue.Off };
            check.SetButtonType(NSButtonType.Switch);
            // The suggestion starts from the parent folder of the first path, or the home folder
            // when there are no paths, and passes a flag when the peer reports the "windows"
            // platform.
            var folder = new NSTextField(new CGRect(184, y, 385, 28)) { StringValue = SyncPathPolicy.SuggestDestination(suggestedFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), false, peer.Platform == "windows"), PlaceholderString = "Destination folder on this device" };
            view.AddSubview(check); view.AddSubview(folder);
            _folderRows.Add((peer, check, folder));
        }
        _peerFolders.DocumentView = view;
        // Exactly one path that equals an existing synced root's local path plus its single file
        // name means this root's saved mapping is being edited.
        var editing = _paths.Count == 1 ? _host.SyncedRoots.Roots().FirstOrDefault(r => Path.Combine(r.LocalPath, r.SingleFileName ?? string.Empty) == _paths[0]) : null;
        if (editing?.DestinationFolders.Count > 0)
        {
            foreach (var row in _folderRows)
            {
                row.Check.State = editing.DestinationFolders.TryGetValue(row.Peer.DeviceId, out var folder) ? NSCellStateValue.On : NSCellStateValue.Off;
                // For folder roots the stored destination ends with the folder's own name, so the
                // last component is cut off, leaving the parent with its separator. For example,
                // "~/Work/Project/" becomes "~/Work/", and SendAction will append the name again.
                // Single-file destinations are shown unchanged.
                if (folder != null) row.Folder.StringValue = editing.SingleFileName == null ? folder.TrimEnd('/', '\\')[..(folder.TrimEnd('/', '\\').LastIndexOfAny(['/', '\\']) + 1)] : folder;
            }
            // Switches to mode 3 so the restored rows are visible.
            _destination.SelectItem(3);
        }
        UpdateStatus();
    }

    private PairedPeer? SelectedPeer()
    {
        // An index of -1 (no selection) or one past the peer list yields null.
        var index = (int)_devices.IndexOfSelectedItem;
        return index >= 0 && index < _peers.Count ? _peers[index] : null;
    }

    [Export("choiceChanged:")]
    public void ChoiceChanged(NSObject sender) => UpdateStatus();

    private void UpdateStatus()
    {
        // Recomputes control states from the destination index each time it runs, so the order of
        // choices made never matters.
        var folders = _paths.Any(Directory.Exists);
        var handoff = _destination.IndexOfSelectedItem == 1;
        var samePath = _destination.IndexOfSelectedItem == 2;
        var taskSync = _destination.IndexOfSelectedItem == 3;
        _peerFolders.Hidden = !taskSync;
        _devices.Enabled = !taskSync;
        _sendButton.Title = taskSync ? "Review copies…" : "Send";
        var peer = SelectedPeer();
        _keepInSync.Hidden = !samePath;
        _keepInSync.Enabled = samePath;
        // Without a peer or paths, the method returns before replacing the status, so an earlier
        // message such as the no-devices warning stays.
        _sendButton.Enabled = _paths.Count > 0 && peer != null;
        if (peer == null || _paths.Count == 0) return;
        // Messages are checked in priority order: mode 3 first, then handoff with folders, then
        // same-path with or without sync, and finally the online or offline note for the default
        // mode.
        if (taskSync)
            MacTransferViews.SetStatus(_status, "Choose devices and folders, then review existing copies before starting automatic sync. ~/ means that device’s home.", NSColor.SecondaryLabel);
        else if (handoff && folders)
            MacTransferViews.SetStatus(_status, "Folders can only be delivered to the Downloads > CyriNix folder. Files still go to Agent Handoff.", NSColor.SystemRed);
        else if (samePath && _keepInSync.State == NSCellStateValue.On)
            MacTransferViews.SetStatus(_status, "Files and folders stay in sync at this same path on both devices (two-way).", NSColor.SecondaryLabel);
        else if (samePath)
            MacTransferViews.SetStatus(_status, "Sends once to this same path on the other device. The other device must use the same path format and trust this device.", NSColor.SecondaryLabel);
        else
            MacTransferViews.SetStatus(_status, CyriNixDashboard.IsOnline(peer)
                ? $"{peer.DisplayName} may ask its user to accept the first time. Progress shows under Files & transfers."
                : $"{peer.DisplayName} has not been seen recently; CyriNix will still try its last known address.", NSColor.SecondaryLabel);
    }

    [Export("sendAction:")]
    public async void SendAction(NSObject sender)
    {
        var peer = SelectedPeer();
        // Guards against clicks made before the button state has caught up.
        if (peer == null || _paths.Count == 0) { MacTransferViews.SetStatus(_status, "Pick a device first.", NSColor.SecondaryLabel); return; }
        var handoff = _destination.IndexOfSelectedItem == 1;
        var samePath = _destination.IndexOfSelectedItem == 2;
        var taskSync = _destination.IndexOfSelectedItem == 3;
        // Sync is configured for mode 3 always, and for mode 2 only when the checkbox is on.
        var keepInSync = taskSync || (samePath && _keepInSync.State == NSCellStateValue.On);
        var files = _paths.Where(File.Exists).ToList();
        var folders = _paths.Where(Directory.Exists).ToList();
        try
        {
            // Send stays disabled after success and is re-enabled only in the catch block,
            // preventing a second start of the same batch.
            _sendButton.Enabled = false;
            var started = 0;
            _pauseButton.Enabled = false;
            if (taskSync)
            {
                // Maps each checked row's device id to its trimmed folder text; if no row is
                // checked, the error reaches the status through the catch block.
                var selected = _folderRows.Where(r => r.Check.State == NSCellStateValue.On).ToDictionary(r => r.Peer.DeviceId, r => r.Folder.StringValue.Trim());
                if (selected.Count == 0) throw new InvalidOperationException("Check at least one device to sync with.");
                var paths = _paths.ToArray();
                // Roots are added one path at a time on a background thread, and the saved root
                // ids are collected for review.
                var results = await Task.Run(async () =>
                {
                    var saved = new List<string>();
                    foreach (var path in paths)
                    {
                        // A directory gets its own name appended to each chosen folder. For
                        // example, "~/Sync" with "/Users/me/Project/" gives "~/Sync/Project"; a
                        // file uses the folder as-is.
                        var targets = selected.ToDictionary(p => p.Key, p => Directory.Exists(path) ? p.Value.TrimEnd('/', '\\') + "/" + Path.GetFileName(path.TrimEnd('/', '\\')) : p.Value);
                        var root = await _host.SyncedRoots.AddMappedAsync(path, targets);
                        saved.Add(root.RootId);
                    }
                    return saved;
                });
                // Only statuses for the roots just saved are reported.
                var statuses = _host.SyncedRoots.Statuses().Where(s => results.Contains(s.RootId)).ToArray();
                MacTransferViews.SetStatus(_status, "Configuration saved; review is required. " + string.Join("; ", statuses.Select(s => (_host.Peers.Get(s.PeerDeviceId)?.DisplayName ?? s.PeerDeviceId) + ": " + s.State + " — " + s.Detail)), NSColor.Label);
                _closeButton.Title = "Close";
                foreach (var result in results)
                {
                    // One review window opens per saved root.
                    var review = new SyncReviewWindow(_host.SyncedRoots, result);
                    _reviewWindows.Add(review);
                    review.ShowCentered();
                }
                // Returning here skips the "Sending" message, but the finally block still
                // refreshes the pause button.
                return;
            }
            if (handoff)
            {
                // Handoffs are per-file; folders can only land in Downloads.
                foreach (var path in files) { _ = _host.FileTransfer.SendFileToHandoffAsync(peer.DeviceId, path); started++; }
                // Adds the number of items in the returned batch to the count.
                if (folders.Count > 0) started += _host.FileTransfer.SendBatchAsync(peer.DeviceId, folders).Count;
            }
            else if (samePath && keepInSync)
            {
                // Each path becomes a synced root shared with this single peer, registered
                // sequentially on a background thread.
                foreach (var path in _paths) { await Task.Run(() => _host.SyncedRoots.AddAsync(path, [peer.DeviceId], true)); started++; }
            }
            else if (samePath)
            {
                started += _host.FileTransfer.SendBatchToSameFolderAsync(peer.DeviceId, _paths).Count;
            }
            else
            {
                started += _host.FileTransfer.SendBatchAsync(peer.DeviceId, _paths).Count;
            }
            // Reuses the summary text: "Send 2 files" becomes "2 files".
            var label = _summary.StringValue.Replace("Send ", string.Empty);
            MacTransferViews.SetStatus(_status, $"Sending {label} to {peer.DisplayName}" +
                (keepInSync ? " (sync configured)" : string.Empty) +
                (started > 1 ? $" - {started} transfers" : string.Empty) + ". See Files & transfers.", NSColor.SystemGreen);
            _sendButton.Enabled = false;
            _closeButton.Title = "Close";
        }
        catch (Exception ex)
        {
            // The exception message becomes the status, and Send is re-enabled so the user can
            // retry.
            MacTransferViews.SetStatus(_status, ex.Message, NSColor.SystemRed);
            _sendButton.Enabled = true;
        }
        finally
        {
            // Runs in every outcome, because new synced roots may now match the chosen paths.
            RefreshPauseButton();
        }
    }

    /// <summary>
    /// A root matches when a chosen path's full path equals the root's local path joined with its
    /// file name, with trailing '/' trimmed on both sides.
    /// </summary>
    private SyncedRoot[] SelectedRoots() => _host.SyncedRoots.Roots().Where(r => _paths.Any(p =>
        Path.GetFullPath(p).TrimEnd('/') == Path.Combine(r.LocalPath, r.SingleFileName ?? string.Empty).TrimEnd('/'))).ToArray();

    private void RefreshPauseButton()
    {
        var roots = SelectedRoots();
        _pauseButton.Hidden = roots.Length == 0;
        _pauseButton.Enabled = true;
        // Shows "Resume" only when every matching root is paused; a mix of paused and running
        // roots shows "Pause".
        _pauseButton.Title = roots.Length > 0 && roots.All(r => r.IsPaused) ? "Resume sync here" : "Pause sync here";
    }

    [Export("toggleSyncPause:")]
    public async void ToggleSyncPause(NSObject sender)
    {
        var roots = SelectedRoots();
        // This is the target state: pause if any root is running, and resume only when all are
        // paused, matching the button title.
        var paused = roots.Any(r => !r.IsPaused);
        _pauseButton.Enabled = false;
        _sendButton.Enabled = false;
        try
        {
            // Roots are updated one after another on a background thread.
            await Task.Run(async () => { foreach (var root in roots) await _host.SyncedRoots.SetPausedAsync(root.RootId, paused); });
            MacTransferViews.SetStatus(_status, paused ? "Sync paused here. All files are kept; other devices can continue syncing." : "Sync resumed here.", NSColor.Label);
        }
        catch (Exception ex) { MacTransferViews.SetStatus(_status, ex.Message, NSColor.SystemRed); }
        finally { _sendButton.Enabled = true; RefreshPauseButton(); }
    }

    /// <summary>
    /// Known platform ids get short names; any other value is shown unchanged.
    /// </summary>
    private static string PlatformLabel(string platform) => platform switch
    {
        "macos" => "Mac",
        "windows" => "PC",
        _ => platform
    };
}
