#if MACDEV
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using CyriNix.Core.Pairing;
using CyriNix.Core.Services;

namespace CyriNix.Mac.Views;

/// <summary>
/// Sends a file from disk to one of the paired devices
/// through <see cref="CyriNixHost.FileTransfer"/>; the transfer is followed in the Transfers window.
/// </summary>
public sealed class SendFileWindow : NSWindow
{
    private readonly CyriNixHost _host;
    private readonly NSPopUpButton _devices;
    private readonly NSTextField _path;
    private readonly NSTextField _status;
    private readonly NSButton _sendButton;
    private List<PairedPeer> _peers = new();

    public SendFileWindow(CyriNixHost host)
        : base(new CGRect(0, 0, 620, 240), NSWindowStyle.Titled | NSWindowStyle.Closable, NSBackingStore.Buffered, false)
    {
        _host = host;
        Title = "Send file to device";
        ReleaseWhenClosed(false);
        BackgroundColor = NSColor.WindowBackground;

        var content = ContentView!;

        content.AddSubview(MacTransferViews.Label("Device:", 20, 188, 68));
        _devices = new NSPopUpButton(new CGRect(96, 184, 492, 26), false);
        content.AddSubview(_devices);

        content.AddSubview(MacTransferViews.Label("File:", 20, 148, 68));
        _path = new NSTextField(new CGRect(96, 144, 382, 24)) { Editable = false, Bordered = true, Bezeled = true, BezelStyle = NSTextFieldBezelStyle.Rounded };
        content.AddSubview(_path);

        var choose = new NSButton(new CGRect(488, 142, 100, 28)) { Title = "Choose...", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("chooseFile:") };
        content.AddSubview(choose);

        _status = MacTransferViews.Status(20, 78, 568, 44);
        content.AddSubview(_status);

        var send = new NSButton(new CGRect(420, 20, 80, 30)) { Title = "Send", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("sendAction:") };
        _sendButton = send;
        content.AddSubview(_sendButton);

        var close = new NSButton(new CGRect(508, 20, 80, 30)) { Title = "Close", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("performClose:") };
        content.AddSubview(close);
    }

    public void ShowCentered()
    {
        RefreshPeers();
        Center();
        MakeKeyAndOrderFront(null);
        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
    }

    [Export("chooseFile:")]
    public void ChooseFile(NSObject sender)
    {
        var panel = NSOpenPanel.OpenPanel;
        panel.Title = "Choose a file to send";
        panel.CanChooseFiles = true;
        panel.CanChooseDirectories = false;
        panel.AllowsMultipleSelection = false;
        if (panel.RunModal() == 1)
        {
            var path = panel.Url?.Path;
            if (path is { Length: > 0 }) _path.StringValue = path;
        }
    }

    [Export("sendAction:")]
    public void SendAction(NSObject sender)
    {
        var index = (int)_devices.IndexOfSelectedItem;
        if (index < 0 || index >= _peers.Count)
        {
            MacTransferViews.SetStatus(_status, "Pick a device first.", NSColor.SecondaryLabel);
            return;
        }

        var path = _path.StringValue?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            MacTransferViews.SetStatus(_status, "Choose a file to send.", NSColor.SecondaryLabel);
            return;
        }

        try
        {
            var peer = _peers[index];
            _ = _host.FileTransfer.SendFileAsync(peer.DeviceId, path, CancellationToken.None);
            MacTransferViews.SetStatus(_status, $"Sending {Path.GetFileName(path)} to {peer.DisplayName}. See Transfers.", NSColor.SystemGreen);
        }
        catch (Exception ex)
        {
            MacTransferViews.SetStatus(_status, ex.Message, NSColor.SystemRed);
        }
    }

    private void RefreshPeers()
    {
        _peers = _host.Peers.All().ToList();
        _devices.RemoveAllItems();
        foreach (var p in _peers) _devices.AddItem($"{p.DisplayName} ({p.Platform})");
        _sendButton.Enabled = _peers.Count > 0;
        if (_peers.Count == 0) MacTransferViews.SetStatus(_status, "Pair with another device first.", NSColor.SecondaryLabel);
    }
}
#endif
