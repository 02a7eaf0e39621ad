/*
 * Shows a macOS settings window for file sharing and the local agent and chatbot bridges, reading
 * and writing the host's settings, peer store, jobs file and control server. The constructor lays
 * out the fixed-position controls, connects each button to an exported selector and fills the two
 * tables. Both tables draw from list snapshots held in this window, which RefreshFolders and
 * RefreshPeers replace and then reload, so changes in the host only appear after a refresh.
 * ShowCentered re-reads every setting before showing the reused window, and the nested data source
 * and delegate classes read straight from those snapshots.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using CyriNix.Core.Messaging;
using CyriNix.Core.Pairing;
using CyriNix.Core.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyriNix.Mac.Views;

/// <summary>
/// Manages shared folders, file-serve trust, the agent bridge, and the chatbot MCP bridge.
/// </summary>
public sealed class FileSharingWindow : NSWindow
{
    private readonly CyriNixHost _host;
    private readonly NSTableView _foldersTable;
    private readonly NSTableView _peersTable;
    private readonly NSButton _agentBridge;
    private readonly NSButton _agentCSharp;
    private readonly NSTextField _agentStatus;
    private readonly NSButton _mcpBridge;
    private readonly NSTextView _snippet;
    private readonly NSTextField _status;

    /// <summary>
    /// Snapshot of the shared-folder settings that the folder table shows; row indexes from the
    /// table refer to this list, not to the live settings.
    /// </summary>
    private List<string> _folders = [];
    /// <summary>
    /// Snapshot of the paired peers shown in the trust table, indexed by table row in the same way
    /// as the folder snapshot.
    /// </summary>
    private List<PairedPeer> _peers = [];
    /// <summary>
    /// Created on first use by OpenSubscriptions and reused after that.
    /// </summary>
    private AgentSubscriptionsWindow? _subscriptionsWindow;
    /// <summary>
    /// Created on first use by OpenProviders and reused after that.
    /// </summary>
    private AgentProvidersWindow? _providersWindow;

    public FileSharingWindow(CyriNixHost host)
        : base(new CGRect(0, 0, 620, 700), NSWindowStyle.Titled | NSWindowStyle.Closable, NSBackingStore.Buffered, false)
    {
        _host = host;
        Title = "File sharing & MCP";
        // Keeps the window object alive after the user closes it, so the same instance can be
        // shown again through ShowCentered.
        ReleaseWhenClosed(false);
        BackgroundColor = NSColor.WindowBackground;
        // AppKit frames use a bottom-left origin, so the larger y values near 700 place controls
        // at the top of the window and the sections run downward.
        NSView c = ContentView!;

        // 1. Shared folders
        c.AddSubview(MacTransferViews.Bold("Shared folders", 16, y: 662, width: 220));
        c.AddSubview(MacTransferViews.Hint("Files inside these are served automatically to paired devices. Other paths need trust or approval.", 16, 638, 580, 20));

        // Hiding the header leaves a plain list, because the folder table has only one column.
        _foldersTable = new NSTableView { HeaderView = null, RowHeight = 22 };
        _foldersTable.AddColumn(new NSTableColumn("folder") { Width = 440 });
        _foldersTable.DataSource = new FolderDataSource(this);
        _foldersTable.Delegate = new FolderDelegate(this);
        c.AddSubview(new NSScrollView(new CGRect(16, 524, 450, 100))
        {
            HasVerticalScroller = true,
            BorderType = NSBorderType.BezelBorder,
            DocumentView = _foldersTable
        });

        // Each button's Action names a selector that one of the [Export] methods below registers,
        // so the selector strings must match those exports exactly.
        c.AddSubview(new NSButton(new CGRect(478, 596, 110, 28)) { Title = "Add...", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("addFolder:") });
        c.AddSubview(new NSButton(new CGRect(478, 560, 110, 28)) { Title = "Remove", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("removeFolder:") });
        c.AddSubview(new NSButton(new CGRect(478, 524, 110, 28)) { Title = "Open handoff", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("openHandoff:") });

        // 2. Any-file trust list
        c.AddSubview(MacTransferViews.Bold("Devices trusted for any file", 16, y: 488, width: 260));
        c.AddSubview(MacTransferViews.Hint("Trusted devices can request files outside shared folders without prompting you.", 16, 464, 580, 20));

        // The column identifiers "device", "platform" and "trusted" are the keys that PeerDelegate
        // switches on to choose the text for each cell.
        _peersTable = new NSTableView { RowHeight = 22 };
        _peersTable.AddColumn(new NSTableColumn("device") { Title = "Device", Width = 280 });
        _peersTable.AddColumn(new NSTableColumn("platform") { Title = "Platform", Width = 120 });
        _peersTable.AddColumn(new NSTableColumn("trusted") { Title = "Trusted", Width = 90 });
        _peersTable.DataSource = new PeerDataSource(this);
        _peersTable.Delegate = new PeerDelegate(this);
        c.AddSubview(new NSScrollView(new CGRect(16, 370, 450, 80))
        {
            HasVerticalScroller = true,
            BorderType = NSBorderType.BezelBorder,
            DocumentView = _peersTable
        });

        c.AddSubview(new NSButton(new CGRect(478, 410, 110, 28)) { Title = "Toggle trust", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("toggleTrust:") });

        // 3. Agent bridge
        c.AddSubview(MacTransferViews.Bold("Agent bridge", 16, y: 334, width: 200));
        c.AddSubview(new NSButton(new CGRect(236, 330, 118, 28)) { Title = "Subscriptions...", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("openSubscriptions:") });
        c.AddSubview(new NSButton(new CGRect(360, 330, 110, 28)) { Title = "Edit jobs...", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("openJobs:") });
        c.AddSubview(new NSButton(new CGRect(478, 330, 110, 28)) { Title = "Providers...", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("openProviders:") });

        // Each switch starts from the current setting, and ShowCentered applies the setting again
        // so a reopened window matches any changes made elsewhere.
        _agentBridge = new NSButton(new CGRect(16, 308, 540, 24))
        {
            Title = "Run a local agent when a paired device sends a message",
            State = _host.Settings.AgentBridgeEnabled ? NSCellStateValue.On : NSCellStateValue.Off,
            Target = this,
            Action = new ObjCRuntime.Selector("agentBridgeChanged:")
        };
        _agentBridge.SetButtonType(NSButtonType.Switch);
        c.AddSubview(_agentBridge);

        _agentCSharp = new NSButton(new CGRect(16, 286, 572, 22))
        {
            Title = "Compile and run C# sent by paired agents",
            State = _host.Settings.AgentCSharpEnabled ? NSCellStateValue.On : NSCellStateValue.Off,
            Target = this,
            Action = new ObjCRuntime.Selector("agentCSharpChanged:")
        };
        _agentCSharp.SetButtonType(NSButtonType.Switch);
        c.AddSubview(_agentCSharp);

        c.AddSubview(MacTransferViews.Hint("Agent work uses your account. C# file writes require an Always allow device.", 16, 266, 580, 18));
        c.AddSubview(MacTransferViews.Hint("CyriNix automatically uses an available agent CLI or Ollama. No LLM selection is needed.", 16, 242, 572, 18));
        _agentStatus = MacTransferViews.Status(16, 212, 572);
        c.AddSubview(_agentStatus);

        // 4. MCP bridge
        c.AddSubview(MacTransferViews.Bold("Chatbot MCP bridge", 16, y: 168, width: 220));

        _mcpBridge = new NSButton(new CGRect(16, 142, 540, 24))
        {
            Title = "Enable the MCP bridge so chatbots can browse and pull files from paired devices",
            State = _host.Settings.McpBridgeEnabled ? NSCellStateValue.On : NSCellStateValue.Off,
            Target = this,
            Action = new ObjCRuntime.Selector("mcpChanged:")
        };
        _mcpBridge.SetButtonType(NSButtonType.Switch);
        c.AddSubview(_mcpBridge);

        c.AddSubview(MacTransferViews.Hint("Add this to your chatbot's MCP config:", 16, 118, 400, 18));

        // The config text is built once here, and ShowCentered does not rebuild it.
        _snippet = new NSTextView(new CGRect(0, 0, 552, 62))
        {
            Value = BuildConfigSnippet(),
            Editable = false,
            Selectable = true,
            RichText = false,
            Font = NSFont.MonospacedSystemFont(11, NSFontWeight.Regular),
            VerticallyResizable = true,
            HorizontallyResizable = false,
            AutoresizingMask = NSViewResizingMask.WidthSizable
        };
        // Wraps long lines to the view's width instead of scrolling them sideways, which matches
        // HorizontallyResizable being false.
        _snippet.TextContainer!.WidthTracksTextView = true;
        c.AddSubview(new NSScrollView(new CGRect(16, 52, 572, 62))
        {
            DocumentView = _snippet,
            HasVerticalScroller = true,
            BorderType = NSBorderType.BezelBorder
        });

        _status = MacTransferViews.Status(16, 12, 440);
        c.AddSubview(_status);
        c.AddSubview(new NSButton(new CGRect(360, 14, 118, 28)) { Title = "Copy config", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("copyConfig:") });
        c.AddSubview(new NSButton(new CGRect(504, 14, 84, 28)) { Title = "Close", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("performClose:") });

        // Fills both tables and the agent status line before the window is first shown.
        RefreshFolders();
        RefreshPeers();
        UpdateAgentStatus();
    }

    /// <summary>
    /// Reloads both tables and all three switch states from the host before centering, because the
    /// window is reused after closing and its controls may be stale.
    /// </summary>
    public void ShowCentered()
    {
        RefreshFolders();
        RefreshPeers();
        _agentBridge.State = _host.Settings.AgentBridgeEnabled ? NSCellStateValue.On : NSCellStateValue.Off;
        _agentCSharp.State = _host.Settings.AgentCSharpEnabled ? NSCellStateValue.On : NSCellStateValue.Off;
        UpdateAgentStatus();
        _mcpBridge.State = _host.Settings.McpBridgeEnabled ? NSCellStateValue.On : NSCellStateValue.Off;
        Center();
        MakeKeyAndOrderFront(null);
        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
    }

    [Export("addFolder:")]
    public void AddFolder(NSObject sender)
    {
        var panel = NSOpenPanel.OpenPanel;
        panel.Title = "Choose a folder to share";
        panel.CanChooseFiles = false;
        panel.CanChooseDirectories = true;
        panel.CanCreateDirectories = true;
        panel.AllowsMultipleSelection = false;
        // A result of 1 is the OK response, so a cancelled panel changes nothing.
        if (panel.RunModal() != 1) return;
        var path = panel.Url?.Path;
        if (string.IsNullOrEmpty(path)) return;

        // Builds a new list and assigns it back instead of changing the existing one, and the
        // ordinal check skips a path that is already shared so the same folder is never added
        // twice.
        var updated = _host.Settings.SharedFolders.ToList();
        if (!updated.Contains(path, StringComparer.Ordinal)) updated.Add(path);
        _host.Settings.SharedFolders = updated;
        RefreshFolders();
    }

    [Export("removeFolder:")]
    public void RemoveFolder(NSObject sender)
    {
        // SelectedRow is -1 when nothing is selected, and the bounds check also covers a selection
        // left over from a longer list.
        var row = (int)_foldersTable.SelectedRow;
        if (row < 0 || row >= _folders.Count) return;
        var selected = _folders[row];
        // Removes every entry that equals the selected path under ordinal string comparison, then
        // reassigns the whole list, as AddFolder does.
        _host.Settings.SharedFolders = _host.Settings.SharedFolders.Where(f => f != selected).ToList();
        RefreshFolders();
    }

    [Export("openHandoff:")]
    public void OpenHandoff(NSObject sender)
    {
        try
        {
            // Creates the handoff folder if it does not exist yet, so there is always something to
            // open; any failure is shown in red in the bottom status line.
            Directory.CreateDirectory(_host.Settings.AgentHandoffFolder);
            NSWorkspace.SharedWorkspace.OpenFile(_host.Settings.AgentHandoffFolder);
        }
        catch (Exception ex)
        {
            MacTransferViews.SetStatus(_status, ex.Message, NSColor.SystemRed);
        }
    }

    [Export("toggleTrust:")]
    public void ToggleTrust(NSObject sender)
    {
        var row = (int)_peersTable.SelectedRow;
        if (row < 0 || row >= _peers.Count) return;
        var peer = _peers[row];
        // Flips the trust value as it was in this window's snapshot, then reloads so the Trusted
        // column shows what the store now holds.
        _host.Peers.SetTrustedForFileServe(peer.DeviceId, !peer.TrustedForFileServe);
        RefreshPeers();
    }

    [Export("openJobs:")]
    public void OpenJobs(NSObject sender)
    {
        try
        {
            // Loads the jobs before opening the file in its default app; if either step throws,
            // the alert shows the error together with the file path.
            _host.Jobs.Load();
            NSWorkspace.SharedWorkspace.OpenFile(_host.Jobs.FilePath);
        }
        catch (Exception ex)
        {
            new NSAlert
            {
                MessageText = "Couldn't open jobs.json",
                InformativeText = $"{ex.Message}\n\n{_host.Jobs.FilePath}",
                AlertStyle = NSAlertStyle.Warning
            }.RunModal();
        }
    }

    [Export("openProviders:")]
    public void OpenProviders(NSObject sender)
    {
        // Passes UpdateAgentStatus as a callback, so changes made in the providers window can
        // refresh the status line here.
        _providersWindow ??= new AgentProvidersWindow(_host, UpdateAgentStatus);
        _providersWindow.ShowCentered(this);
    }

    [Export("openSubscriptions:")]
    public void OpenSubscriptions(NSObject sender)
    {
        _subscriptionsWindow ??= new AgentSubscriptionsWindow(_host);
        _subscriptionsWindow.ShowCentered();
    }

    [Export("agentBridgeChanged:")]
    public void AgentBridgeChanged(NSObject sender) => ApplyAgentBridge();

    [Export("agentCSharpChanged:")]
    public void AgentCSharpChanged(NSObject sender) =>
        _host.Settings.AgentCSharpEnabled = _agentCSharp.State == NSCellStateValue.On;

    /// <summary>
    /// Saves the switch to settings, asks the host to apply it, and only then redraws the status,
    /// so the status line reflects the host's state after the change.
    /// </summary>
    private void ApplyAgentBridge()
    {
        _host.Settings.AgentBridgeEnabled = _agentBridge.State == NSCellStateValue.On;
        _host.ApplyAgentBridgeSetting();
        UpdateAgentStatus();
    }

    private void UpdateAgentStatus()
    {
        // Reads whether the messaging layer currently has an inbound handler, not the saved
        // setting, so the line shows what is actually in effect.
        bool active = _host.Messaging.HasInboundHandler;
        MacTransferViews.SetStatus(_agentStatus, active
            ? "Agent bridge active - CyriNix selects an available agent CLI or Ollama."
            : "Agent bridge disabled - messages will queue for a polling agent.",
            active ? NSColor.SystemGreen : NSColor.SecondaryLabel);
    }

    [Export("mcpChanged:")]
    public async void McpChanged(NSObject sender)
    {
        try
        {
            if (_mcpBridge.State == NSCellStateValue.On)
            {
                await _host.StartControlServerAsync();
                // Reads the port after the start call finishes, so the message shows the port the
                // running server reports.
                MacTransferViews.SetStatus(_status, $"MCP bridge running on 127.0.0.1:{_host.ControlServer?.Port}.", NSColor.SystemGreen);
            }
            else
            {
                await _host.StopControlServerAsync();
                MacTransferViews.SetStatus(_status, "MCP bridge stopped.", NSColor.SecondaryLabel);
            }
        }
        catch (Exception ex)
        {
            MacTransferViews.SetStatus(_status, ex.Message, NSColor.SystemRed);
        }
    }

    [Export("copyConfig:")]
    public void CopyConfig(NSObject sender)
    {
        NSPasteboard pb = NSPasteboard.GeneralPasteboard;
        pb.ClearContents();
        // Copies the snippet exactly as shown, or an empty string if the view has no value.
        pb.SetStringForType(_snippet.Value ?? string.Empty, NSPasteboard.NSStringType);
        MacTransferViews.SetStatus(_status, "Config copied.", NSColor.SystemGreen);
    }

    private void RefreshFolders()
    {
        // Copies the setting into a new list, so later edits to the settings do not change the
        // rows the table is drawing.
        _folders = _host.Settings.SharedFolders.ToList();
        _foldersTable.ReloadData();
    }

    private void RefreshPeers()
    {
        _peers = _host.Peers.All().ToList();
        _peersTable.ReloadData();
    }

    private string BuildConfigSnippet()
    {
        // Uses the runner that CSharpAgentHandler finds and otherwise falls back to a CyriNix.Mcp
        // executable inside the app bundle's Contents/MacOS folder.
        string runner = CSharpAgentHandler.LocateRunner()
            ?? Path.Combine(NSBundle.MainBundle.BundlePath, "Contents", "MacOS", "CyriNix.Mcp");
        // Anonymous types serialize with their member names as JSON keys, giving
        // {"mcpServers":{"cyrinix":{"command":…,"args":["--data-dir",…]}}} with indentation.
        var config = new
        {
            mcpServers = new
            {
                cyrinix = new
                {
                    command = runner,
                    args = new[] { "--data-dir", _host.DataDirectory }
                }
            }
        };
        return System.Text.Json.JsonSerializer.Serialize(config, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
    }

    internal static string BuildClaudeCodeCommand()
    {
        // Backslashes are escaped before quotes; doing it the other way round would double the
        // backslash just added for each quote. For example, a"b becomes a\"b, which the next line
        // wraps in quotes.
        string path = Path.Combine(NSBundle.MainBundle.BundlePath, "Contents", "MacOS", "CyriNix.ClaudeCodeLatest")
            .Replace("\\", "\\\\", StringComparison.Ordinal)
            .Replace("\"", "\\\"", StringComparison.Ordinal);
        // Returns the quoted bundle path followed by the -p argument.
        return $"\"{path}\" -p";
    }

    internal static string BuildCodexCommand()
    {
        // Takes the first candidate found for "CodexCli" and falls back to plain "codex", then
        // escapes it in the same order as BuildClaudeCodeCommand.
        string path = (SwarmCore.LlmRouting.Services.SubscriptionCliDiscovery
                .ResolveExecutableCandidates("CodexCli")
                .FirstOrDefault() ?? "codex")
            .Replace("\\", "\\\\", StringComparison.Ordinal)
            .Replace("\"", "\\\"", StringComparison.Ordinal);
        // Returns the quoted executable path followed by the exec subcommand.
        return $"\"{path}\" exec";
    }

    private sealed class FolderDataSource(FileSharingWindow owner) : NSTableViewDataSource
    {
        /// <summary>
        /// The row count comes from the snapshot, so it only changes after RefreshFolders reloads
        /// the table.
        /// </summary>
        public override nint GetRowCount(NSTableView tableView) => owner._folders.Count;
    }

    private sealed class FolderDelegate(FileSharingWindow owner) : NSTableViewDelegate
    {
        /// <summary>
        /// Every folder row is a single cell showing the full path, whatever the column.
        /// </summary>
        public override NSView? GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) =>
            MacTransferViews.Cell(owner._folders[(int)row]);
    }

    private sealed class PeerDataSource(FileSharingWindow owner) : NSTableViewDataSource
    {
        public override nint GetRowCount(NSTableView tableView) => owner._peers.Count;
    }

    private sealed class PeerDelegate(FileSharingWindow owner) : NSTableViewDelegate
    {
        public override NSView? GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // The row index refers to the snapshot that RefreshPeers loaded, which stays unchanged
            // until the next reload.
            var peer = owner._peers[(int)row];
            // The default branch covers the "device" column and a null column, and both show the
            // display name.
            string text = tableColumn?.Identifier switch
            {
                "platform" => peer.Platform,
                "trusted" => peer.TrustedForFileServe ? "Yes" : "No",
                _ => peer.DisplayName
            };
            return MacTransferViews.Cell(text);
        }
    }
}
