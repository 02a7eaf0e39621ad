#if MACDEV
using System;
using AppKit;
using CoreGraphics;
using CyriNix.Core.Clipboard;

namespace CyriNix.Mac.Views;

/// <summary>
/// A read-only view of a record's full contents, on tabs:
/// the readable form and the raw JSON.
/// </summary>
public sealed class ControlCenterDetailWindow : NSWindow
{
    private readonly Action? _copyClip;
    private NSButton? _copyButton;

    public ControlCenterDetailWindow(
        string title, string readable, string raw,
        ClipboardItem? clip = null, Action? copyClip = null)
        : base(new CGRect(0, 0, 820, 620),
            NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable,
            NSBackingStore.Buffered, false)
    {
        Title = string.IsNullOrWhiteSpace(title) ? "CyriNix details" : title;
        ReleaseWhenClosed(true);
        BackgroundColor = NSColor.WindowBackground;
        MinSize = new CGSize(640, 440);
        _copyClip = copyClip;

        var tabs = new NSTabView(new CGRect(16, 56, 788, 540)) { AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable };
        if (clip is not null)
        {
            var content = new MacClipContentView(new CGRect(0, 0, 756, 500));
            content.ShowItem(clip, "Pick a clip to see everything that was copied.");
            tabs.Add(new NSTabViewItem { Label = "Content", View = content });
        }
        tabs.Add(BuildTab("Readable", readable));
        tabs.Add(BuildTab("JSON / raw", raw));
        ContentView!.AddSubview(tabs);

        var close = new NSButton(new CGRect(720, 16, 84, 28)) { Title = "Close", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("performClose:") };
        close.KeyEquivalent = "\u001b";
        close.AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxYMargin;
        ContentView.AddSubview(close);
        if (copyClip is not null)
        {
            _copyButton = new NSButton(new CGRect(628, 16, 84, 28)) { Title = "Copy", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("copyClip:"), BezelColor = NSColor.ControlAccent };
            _copyButton.AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxYMargin;
            ContentView.AddSubview(_copyButton);
        }
    }

    [Foundation.Export("copyClip:")]
    public void CopyClip(Foundation.NSObject sender)
    {
        _copyClip?.Invoke();
        if (_copyButton is not null) _copyButton.Title = "Copied ✓";
    }

    public void ShowCentered(NSWindow parent)
    {
        Center();
        MakeKeyAndOrderFront(parent);
        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
    }

    private static NSTabViewItem BuildTab(string label, string text)
    {
        var content = new NSTextField(new CGRect(0, 0, 716, 2000))
        {
            StringValue = text,
            Editable = false,
            Bordered = false,
            DrawsBackground = false,
            Font = NSFont.MonospacedSystemFont(12, NSFontWeight.Regular),
        };
        content.Cell!.Wraps = true;
        content.Cell.UsesSingleLineMode = false;

        var scroll = new NSScrollView(new CGRect(0, 0, 716, 468))
        {
            HasVerticalScroller = true,
            HasHorizontalScroller = true,
            BorderType = NSBorderType.BezelBorder,
            DocumentView = content,
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
        };
        return new NSTabViewItem { Label = label, View = scroll };
    }
}
#endif
