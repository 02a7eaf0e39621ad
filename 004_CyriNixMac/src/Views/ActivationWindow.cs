/*
 * Shows a fixed-size license prompt with a key field, a red status line and three buttons wired by
 * Objective-C selectors to the exported methods below. Activate, which the Return key also
 * triggers, passes the field text to TryActivate. TryActivate asks the licensing layer to activate
 * the key for the data directory, then either writes the failure reason to the status line or
 * raises Activated. The other two buttons open web pages in the default browser. At construction,
 * the key field is filled from the clipboard when the clipboard text looks like a key.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using CyriNix.Core.Licensing;

namespace CyriNix.Mac.Views;

/// <summary>
/// The native license prompt: one input for the license key, a "Buy" button that
/// opens the checkout page, and a "Lost your key?" link to the key re-send page.
/// </summary>
public sealed class ActivationWindow : NSWindow
{
    private readonly string _dataDirectory;
    private readonly NSTextField _keyField;
    private readonly NSTextField _status;

    public event Action? Activated;

    /// <summary>
    /// The window is 560 by 360 points, titled and closable but not resizable.
    /// </summary>
    public ActivationWindow(string dataDirectory)
        : base(
            new CGRect(0, 0, 560, 360),
            NSWindowStyle.Titled | NSWindowStyle.Closable,
            NSBackingStore.Buffered,
            false)
    {
        _dataDirectory = dataDirectory;
        Title = "Activate CyriNix";
        // With release-on-close off, closing the window only hides it, so this managed object
        // remains usable and can be shown again.
        ReleaseWhenClosed(false);
        BackgroundColor = NSColor.WindowBackground;

        var view = ContentView;

        // AppKit measures y from the bottom edge, so the heading at 310 sits near the top and the
        // buttons at 30 sit near the bottom.
        view.AddSubview(Label("CyriNix needs a license", 20, 310, 520, 26, NSFont.BoldSystemFontOfSize(17)));
        var description = Label(
            "One $4.99 license covers all of your own Macs and Windows PCs. Buy it on vendor.example, then paste the key below, or click “Activate” in your receipt email.",
            20, 250, 520, 52, NSFont.SystemFontOfSize(13));
        description.LineBreakMode = NSLineBreakMode.WordWrapping;
        description.MaximumNumberOfLines = 3;
        view.AddSubview(description);

        var buy = new NSButton(new CGRect(16, 208, 220, 32))
        {
            Title = "Buy CyriNix — $4.99",
            BezelStyle = NSBezelStyle.Rounded
        };
        buy.Target = this;
        // Each selector string must match an Export name below exactly, or the click sends a
        // message the window does not handle.
        buy.Action = new ObjCRuntime.Selector("buyCyriNix:");
        view.AddSubview(buy);

        view.AddSubview(Label("License key", 20, 180, 520, 18, NSFont.SystemFontOfSize(12)));
        _keyField = new NSTextField(new CGRect(20, 110, 520, 66))
        {
            Font = NSFont.MonospacedSystemFont(11, NSFontWeight.Regular),
            PlaceholderString = "PL1.…"
        };
        // Wrapping without scrolling lets a long key run over several lines of the 66-point field
        // instead of scrolling one line sideways.
        _keyField.Cell!.Wraps = true;
        _keyField.Cell.Scrollable = false;
        view.AddSubview(_keyField);

        // The status line starts empty, and only a failed TryActivate writes to it.
        _status = Label(string.Empty, 20, 80, 520, 22, NSFont.SystemFontOfSize(12));
        _status.TextColor = NSColor.SystemRed;
        view.AddSubview(_status);

        var activate = new NSButton(new CGRect(16, 30, 120, 32))
        {
            Title = "Activate",
            BezelStyle = NSBezelStyle.Rounded,
            KeyEquivalent = "\r"
        };
        activate.Target = this;
        activate.Action = new ObjCRuntime.Selector("activateKey:");
        view.AddSubview(activate);

        var recover = new NSButton(new CGRect(150, 30, 160, 32))
        {
            Title = "Lost your key?",
            Bordered = false
        };
        recover.Target = this;
        recover.Action = new ObjCRuntime.Selector("recoverKey:");
        view.AddSubview(recover);

        // Prefill from the clipboard when it looks like a license key.
        var clipboard = NSPasteboard.GeneralPasteboard
            .GetStringForType(NSPasteboard.NSPasteboardTypeString)?.Trim();
        // The text is trimmed and the prefix match is case-sensitive. Any other clipboard content
        // leaves the field empty, so the placeholder shows.
        if (clipboard is not null && clipboard.StartsWith("PL1.", StringComparison.Ordinal))
        {
            _keyField.StringValue = clipboard;
        }

        Center();
    }

    /// <summary>Validates the key; true means the window can close.</summary>
    public bool TryActivate(string key)
    {
        var verification = CyriNixLicensing.Activate(_dataDirectory, key, null);
        if (!verification.IsValid)
        {
            // When the licensing layer gives no reason, a generic message is shown instead. A
            // later success does not clear an earlier message.
            _status.StringValue = verification.FailureReason ?? "That license key isn't valid.";
            return false;
        }

        // The window does not close itself. Subscribers and the caller, through the true return
        // value, decide what follows.
        Activated?.Invoke();
        return true;
    }

    [Export("activateKey:")]
    private void ActivateKey(NSObject sender) => TryActivate(_keyField.StringValue);

    [Export("buyCyriNix:")]
    private void BuyCyriNix(NSObject sender) => Open("https://vendor.example/cyrinix/buy");

    [Export("recoverKey:")]
    private void RecoverKey(NSObject sender) => Open("https://vendor.example/cyrinix/license");

    private static void Open(string url)
    {
        // If the string cannot be parsed as a URL, nothing opens and no error is shown.
        var nsUrl = NSUrl.FromString(url);
        if (nsUrl is not null)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(nsUrl);
        }
    }

    /// <summary>
    /// A non-editable, borderless text field with no background acts as a static label at the given
    /// frame and font.
    /// </summary>
    private static NSTextField Label(string text, double x, double y, double width, double height, NSFont font)
    {
        var label = new NSTextField(new CGRect(x, y, width, height))
        {
            StringValue = text,
            Editable = false,
            Bordered = false,
            DrawsBackground = false,
            Font = font
        };
        return label;
    }
}
