/*
 * Shows whether this Mac is ready to act as an unattended release runner and offers buttons to
 * refresh, pair another device, enable Remote Login or open sharing settings. RefreshAsync asks
 * ReleaseConnectionSetup for the current state and writes the summary, a bulleted list of next
 * steps and a coloured status line. It runs when the window is shown, whenever the window becomes
 * key, after an enable attempt and on Refresh. One PairWindow is created on first use and reused
 * after that.
 */
using AppKit;
using Foundation;
using CyriNix.Core.ReleaseJobs;
using CyriNix.Core.Services;

namespace CyriNix.Mac.Views;

public sealed class ReleaseConnectionWindow : NSWindow
{
    private readonly CyriNixHost _host;
    private readonly NSTextField _summary = new(new CoreGraphics.CGRect(18, 304, 584, 32)) { Editable = false, Bordered = false, DrawsBackground = false, Font = NSFont.SystemFontOfSize(12), UsesSingleLineMode = false, LineBreakMode = NSLineBreakMode.ByWordWrapping };
    /// <summary>
    /// Its frame is relative to the scroll view built in the constructor, which hosts it as the
    /// document view.
    /// </summary>
    private readonly NSTextView _steps = new(new CoreGraphics.CGRect(0, 0, 564, 150)) { Editable = false, Selectable = true, DrawsBackground = false, Font = NSFont.SystemFontOfSize(12) };
    private readonly NSButton _refresh;
    private readonly NSButton _pair;
    private readonly NSButton _enable;
    private readonly NSButton _settings;
    private readonly NSTextField _status = new(new CoreGraphics.CGRect(18, 42, 584, 42)) { Editable = false, Bordered = false, DrawsBackground = false, TextColor = NSColor.SecondaryLabel, Font = NSFont.SystemFontOfSize(11), UsesSingleLineMode = false, LineBreakMode = NSLineBreakMode.ByWordWrapping };
    /// <summary>
    /// Stays null until the pair button is first clicked.
    /// </summary>
    private PairWindow? _pairWindow;

    public ReleaseConnectionWindow(CyriNixHost host) : base(new CoreGraphics.CGRect(0, 0, 620, 390), NSWindowStyle.Titled | NSWindowStyle.Closable, NSBackingStore.Buffered, false)
    {
        _host = host;
        Title = "Release runner connection";
        // Keeps the native window alive after the user closes it, so the same instance can be
        // shown again through ShowCentered.
        ReleaseWhenClosed(false);
        BackgroundColor = NSColor.WindowBackground;

        var view = ContentView!;
        var header = new NSTextField(new CoreGraphics.CGRect(18, 342, 584, 24)) { StringValue = "Let a paired computer run constrained release jobs", Editable = false, Bordered = false, DrawsBackground = false, Font = NSFont.BoldSystemFontOfSize(15) };
        view.AddSubview(header);
        view.AddSubview(_summary);

        var steps = new NSScrollView(new CoreGraphics.CGRect(18, 142, 584, 150)) { HasVerticalScroller = true, BorderType = NSBorderType.BezelBorder, DocumentView = _steps };
        view.AddSubview(steps);

        // Each selector string must match an Export name below exactly, or the click reaches no
        // handler.
        _refresh = new NSButton(new CoreGraphics.CGRect(18, 94, 88, 28)) { Title = "Refresh", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("refresh:") };
        _pair = new NSButton(new CoreGraphics.CGRect(114, 94, 142, 28)) { Title = "Pair another device…", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("pair:") };
        _enable = new NSButton(new CoreGraphics.CGRect(264, 94, 158, 28)) { Title = "Enable Remote Login…", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("enableSsh:") };
        _settings = new NSButton(new CoreGraphics.CGRect(430, 94, 172, 28)) { Title = "Sharing settings…", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("sshSettings:") };
        view.AddSubview(_refresh);
        view.AddSubview(_pair);
        view.AddSubview(_enable);
        view.AddSubview(_settings);
        view.AddSubview(_status);

        // Refreshing on every key-window change picks up changes made elsewhere, such as in System
        // Settings, when the user returns.
        DidBecomeKey += async (_, _) => await RefreshAsync();
    }

    public async void ShowCentered()
    {
        Center();
        MakeKeyAndOrderFront(null);
        // Brings the app to the front so the window is not left behind whichever app is active.
        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
        await RefreshAsync();
    }

    [Export("refresh:")]
    public async void Refresh(NSObject sender) => await RefreshAsync();

    [Export("pair:")]
    public void OpenPair(NSObject sender)
    {
        // Later clicks reuse the existing pair window instead of opening a second one.
        _pairWindow ??= new PairWindow(_host);
        _pairWindow.ShowCentered();
    }

    [Export("enableSsh:")]
    public async void EnableSsh(NSObject sender)
    {
        // Disabling the button while approval is pending stops repeated clicks from starting
        // overlapping requests; the finally block re-enables it even if the call throws.
        _enable.Enabled = false;
        _status!.TextColor = NSColor.SecondaryLabel;
        _status.StringValue = "Waiting for macOS administrator approval…";
        try
        {
            var result = await ReleaseConnectionSetup.EnableSshServerAsync();
            _status.TextColor = result.Succeeded ? NSColor.SystemGreen : NSColor.SystemRed;
            _status.StringValue = result.Message;
            // Reloads the summary and steps so they reflect the new server state.
            await RefreshAsync();
        }
        finally
        {
            _enable.Enabled = true;
        }
    }

    [Export("sshSettings:")]
    public void OpenSshSettings(NSObject sender) => ReleaseConnectionSetup.OpenSystemSshSettings();

    private async Task RefreshAsync()
    {
        try
        {
            var current = await ReleaseConnectionSetup.InspectAsync();
            _summary!.StringValue = current.Summary;
            // Each step gets a bullet and they are joined with newlines, so ["A", "B"] becomes "•
            // A" and "• B" on two lines, and an empty list clears the text.
            _steps!.TextStorage!.SetString(new NSAttributedString(string.Join(Environment.NewLine, current.NextSteps.Select(step => "• " + step))));
            _status!.TextColor = current.SshServerRunning ? NSColor.SystemGreen : NSColor.SecondaryLabel;
            _status.StringValue = current.SshServerRunning
                ? "Remote Login is ready. Configure the dedicated release account once; future allowlisted jobs run unattended."
                : "Remote Login is required for unattended release jobs. CyriNix never substitutes an AI sandbox for that runner.";
        }
        catch (Exception error)
        {
            // On failure only the status line changes, so the summary and steps from the last
            // successful refresh stay visible.
            _status!.TextColor = NSColor.SystemRed;
            _status.StringValue = error.Message;
        }
    }
}
