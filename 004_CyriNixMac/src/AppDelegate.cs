/*
 * Runs a macOS menu-bar app: at launch it checks the license and either shows an activation window
 * behind a temporary status item or starts the full app through StartApp. StartApp builds the
 * shared host, the clipboard monitor, the global hotkey, the popup and control-center windows and
 * the status-bar menu, then wires host events back onto the main thread. Menu selectors, URL and
 * file opens, and the Finder service all route into the same lazily created windows. Clipboard
 * writes go through the monitor; pastes then refocus the previous app and post a synthetic Cmd+V.
 * On quit, WillTerminate stops the update schedule, hotkey, monitor and host, in that order.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Microsoft.Extensions.Logging;
using ObjCRuntime;
using CyriNix.Core;
using CyriNix.Core.Clipboard;
using CyriNix.Core.FileTransfer;
using CyriNix.Core.Licensing;
using CyriNix.Core.Messaging;
using CyriNix.Core.Services;
using SwarmCore.Abstractions.Computer;
using SwarmCore.Abstractions.Licensing;
using CyriNix.Mac.Native;
using CyriNix.Mac.Views;

namespace CyriNix.Mac;

/// <summary>
/// macOS AppKit delegate. Owns the status-bar item, the global hotkey, the history popup, and
/// the control center, all driven off a shared <see cref="CyriNixHost"/>.
///
/// AppKit on macOS won't post <c>applicationDidFinishLaunching:</c> reliably unless the type
/// is exported with <c>[Export]</c>, hence the selector-style annotations below.
/// </summary>
[Register("AppDelegate")]
public sealed class AppDelegate : NSObject, INSApplicationDelegate
{
    /// <summary>
    /// The main menu-bar item, created only by BuildStatusItem after the app is licensed; it is
    /// separate from the gate-time item in _activationStatusItem.
    /// </summary>
    private NSStatusItem? _statusItem;
    private CyriNixHost? _host;
    /// <summary>
    /// Created before the host and handed to its constructor; every paste and copy path writes the
    /// pasteboard through this monitor.
    /// </summary>
    private MacClipboardMonitor? _monitor;
    private MacGlobalHotkey? _hotkey;
    /// <summary>
    /// Token returned by the local event monitor installed in BuildStatusItem; the status menu is
    /// popped from inside that monitor's callback.
    /// </summary>
    private NSObject? _statusClickMonitor;
    /// <summary>
    /// This window and the ones below are created on first use with ??= and then reused, so each
    /// one keeps its state between openings.
    /// </summary>
    private HistoryPopupWindow? _popup;
    private ControlCenterWindow? _controlCenter;
    private SettingsWindow? _settings;
    private PairWindow? _pair;
    private SendFileWindow? _sendFile;
    private PullFileWindow? _pullFile;
    private SendToDeviceWindow? _sendToDevice;
    private FileSharingWindow? _fileSharing;
    private ILoggerFactory? _loggers;
    /// <summary>
    /// Shared by both the scheduled check and the manual one; it also prepares update packages for
    /// StartMacUpdateAsync.
    /// </summary>
    private readonly CyriNixUpdateService _updates = new();
    private CyriNixUpdateSchedule? _updateSchedule;
    /// <summary>
    /// Main-thread-only flag that stops a second install prompt from stacking while the first modal
    /// alert is still up.
    /// </summary>
    private bool _updatePromptOpen;

    // Activation gate: when no valid Lanverel key is present, the app runs gated —
    // a menu-bar key item + the activation window — until the purchased key activates.
    private NSStatusItem? _activationStatusItem;
    /// <summary>
    /// Non-null only while the app is gated; OpenUrls checks it to choose between handing the key
    /// to the window and activating directly.
    /// </summary>
    private ActivationWindow? _activation;
    /// <summary>
    /// Kept so the sign-in attention methods can insert and remove items at the top of the menu
    /// after it has been built.
    /// </summary>
    private NSMenu? _statusMenu;

    // Profiles that need a fresh provider login, shown as menu items + a menu-bar dot.
    private readonly Dictionary<string, NSMenuItem> _signInItems =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The smoke-test flag skips the license check, so packaging runs can start the full app
    /// without a key.
    /// </summary>
    [Export("applicationDidFinishLaunching:")]
    public void DidFinishLaunching(NSNotification notification)
    {
        // Menu-bar only: never show a Dock icon, even during activation.
        NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Accessory;

        var originalArgs = Environment.GetCommandLineArgs();
        // Resolved before licensing so the license lookup and the later host both use the same
        // data directory.
        var dataDirectory = ResolveDataDirectory(originalArgs);

        // Launch gate: without a valid Lanverel key the full app (clipboard sync, hotkey, …) stays down.
        if (!originalArgs.Contains("--app-launch-smoke") &&
            !CyriNixLicensing.Evaluate(dataDirectory, false, CyriNixPaths.LegacyDataDirectory()).IsLicensed)
        {
            // Returns without starting anything; StartApp runs later from OnActivated once the
            // window reports success.
            ShowActivation(dataDirectory);
            return;
        }

        StartApp();
    }

    private void ShowActivation(string dataDirectory)
    {
        // Passing -1 requests a variable-length status item, sized to fit its icon.
        _activationStatusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(-1);
        var button = _activationStatusItem.Button;
        if (button is not null)
        {
            button.Image = MacTrayIcon.Build();
            button.ToolTip = "CyriNix — activation needed";
        }

        var menu = new NSMenu();
        // Target must be this so the showActivation: selector reaches ShowActivationWindow rather
        // than the responder chain.
        var open = new NSMenuItem("Activate CyriNix…", new Selector("showActivation:"), string.Empty)
        {
            Target = this
        };
        menu.AddItem(open);
        menu.AddItem(NSMenuItem.SeparatorItem);
        // No Target is set, so terminate: travels the responder chain and is handled by
        // NSApplication.
        menu.AddItem(new NSMenuItem("Quit CyriNix", new Selector("terminate:"), "q"));
        _activationStatusItem.Menu = menu;

        _activation = new ActivationWindow(dataDirectory);
        // Activation success is the only path from the gated state into StartApp.
        _activation.Activated += OnActivated;
        ShowActivationWindow(this);
    }

    [Export("showActivation:")]
    private void ShowActivationWindow(NSObject sender)
    {
        // After OnActivated clears the field, a late menu click does nothing instead of reopening
        // a closed window.
        if (_activation is null)
        {
            return;
        }

        // As an accessory app it would not come forward on its own, so the app is activated
        // explicitly before the window is ordered front.
        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
        _activation.MakeKeyAndOrderFront(this);
    }

    private void OnActivated()
    {
        // Tears down the gate before StartApp so the temporary status item and the main one are
        // never on screen together.
        _activation?.Close();
        _activation = null;

        if (_activationStatusItem is not null)
        {
            NSStatusBar.SystemStatusBar.RemoveStatusItem(_activationStatusItem);
            _activationStatusItem = null;
        }

        StartApp();
    }

    /// <summary>Key deep links arrive here from the Info.plist URL scheme.</summary>
    [Export("application:openURLs:")]
    public void OpenUrls(NSApplication application, NSUrl[] urls)
    {
        // Picks a key out of the incoming URLs; any URL that has no string becomes empty rather
        // than null, and a null result means none of the URLs held a key.
        var activationKey = CyriNixLicensing.TryGetActivationKey(urls.Select(u => u.AbsoluteString ?? string.Empty));
        if (activationKey is null)
        {
            return;
        }

        // While gated, the key goes to the visible activation window, whose own Activated event
        // then drives OnActivated and StartApp.
        if (_activation is not null)
        {
            ShowActivationWindow(this);
            _activation.TryActivate(activationKey);
            return;
        }

        // Post-launch key paste: activate and report inline.
        var result = CyriNixLicensing.Activate(ResolveDataDirectory(Environment.GetCommandLineArgs()), activationKey);
        // The result is reported only once the host is running; if activation runs with no host
        // and no window, it happens without feedback.
        if (_host is not null)
        {
            using var alert = new NSAlert
            {
                MessageText = result.IsValid ? "CyriNix is activated" : "CyriNix activation",
                InformativeText = result.IsValid
                    ? "Licensed to " + result.License!.LicensedTo + "."
                    : result.FailureReason ?? string.Empty
            };
            alert.RunModal();
        }
    }

    /// <summary>
    /// Re-reads the command line instead of taking the launch values, because it is also reached
    /// from OnActivated long after launch.
    /// </summary>
    private void StartApp()
    {
        var originalArgs = Environment.GetCommandLineArgs();
        var dataDirectory = ResolveDataDirectory(originalArgs);
        // Logs go to the console and to a per-platform file in the data directory, capped at 8 MiB
        // (8 * 1024 * 1024 bytes).
        _loggers = LoggerFactory.Create(builder => builder
            .AddConsole()
            .AddProvider(new FileLoggerProvider(dataDirectory, "mac", fileSizeLimitBytes: 8 * 1024 * 1024))
            .SetMinimumLevel(LogLevel.Information));
        var log = _loggers.CreateLogger<AppDelegate>();
        var appLaunchSmoke = originalArgs.Contains("--app-launch-smoke");
        var fileDropFolder = CyriNixPaths.DefaultFileDropFolder();
        var options = new CyriNixHostOptions
        {
            DataDirectory = dataDirectory,
            Platform = "macos",
            DefaultDisplayName = HostComputerName.Get(),
            FileDropFolder = fileDropFolder,
            DefaultSharedFolder = null,
            EnableAgentBridgeByDefault = true,
            EnableMcpBridgeByDefault = true
        };

        // The host is built after the monitor and takes it as an argument, so this lambda reads
        // _host lazily; until the host exists it yields an empty id and the name "Mac".
        _monitor = new MacClipboardMonitor(
            _loggers.CreateLogger<MacClipboardMonitor>(),
            () => (_host?.LocalDeviceId ?? string.Empty, _host?.LocalDisplayName ?? "Mac"));

        _host = new CyriNixHost(
            options,
            _monitor,
            _loggers,
            new MacFileTransferApprover());

        // Host startup is not awaited here; the UI is built while it runs, and only the smoke path
        // waits on this task.
        var hostStart = _host.StartAsync();
        // In smoke mode the pasteboard watcher and the hotkey are left unstarted so a headless
        // packaging run has no global side effects.
        if (!appLaunchSmoke)
        {
            _ = _monitor.StartAsync();
        }

        _hotkey = new MacGlobalHotkey(_loggers.CreateLogger<MacGlobalHotkey>());
        // The hotkey opens the control center on the clips section, the same target as a left
        // click on the status item.
        _hotkey.Pressed += () => ShowControlCenter(CyriNixDashboardSection.Clips);
        if (!appLaunchSmoke)
        {
            _ = _hotkey.RegisterAsync("Ctrl+Alt+V");
        }

        // Popup events are wired once here because the popup is never recreated.
        _popup = new HistoryPopupWindow();
        _popup.ItemChosen += OnPopupItemChosen;
        _popup.ItemCopyRequested += OnPopupCopyRequested;
        _popup.ItemDeleteRequested += OnPopupDeleteRequested;
        _popup.ItemPinToggleRequested += OnPopupPinToggle;
        _popup.FilesDropped += OnFilesDropped;

        // Built eagerly so the host's dashboard state is ready; ShowControlCenter rewires the same
        // handlers in case this instance is ever replaced.
        _controlCenter = new ControlCenterWindow(_host);
        _controlCenter.ClipboardPasteRequested += OnControlCenterPasteRequested;
        _controlCenter.ClipboardCopyRequested += OnControlCenterCopyRequested;
        _controlCenter.TransferSendRequested += ShowSendFileFromControlCenter;
        _controlCenter.TransferPullRequested += ShowPullFileFromControlCenter;
        _controlCenter.SettingsRequested += ShowSettingsFromControlCenter;
        _controlCenter.SendToDeviceRequested += ShowSendToDevice;

        // Register the services-menu provider so "Send to CyriNix…" shows up in the Finder's Services submenu.
        NSApplication.SharedApplication.ServicesProvider = this;

        // Refresh the popup window when items change so the user sees fresh history.
        _host.Sync.ItemDeleted += _ => RefreshPopupIfVisible();
        // Any history change, local delete, clear or remote arrival, refreshes the popup, but only
        // while it is visible.
        _host.Sync.HistoryCleared += RefreshPopupIfVisible;
        _host.Sync.RemoteItemReceived += _ => RefreshPopupIfVisible();

        // First successful pairing (not every re-key): one-time, consent-first Lanverel introduction.
        _host.Pairing.PeerPaired += _ => NSApplication.SharedApplication.InvokeOnMainThread(MaybeShowLanverelIntro);

        // Runs before the smoke-mode return, so packaged smoke runs also perform the autostart
        // migration.
        MacPermissions.MigrateLegacyAutostartIfNeeded();

        // Must come before the sign-in subscriptions below: their handlers need _statusMenu and
        // return quietly while it is null.
        BuildStatusItem();

        // Provider sign-in: surface "log in again" in the menu-bar item and Agent bridge panel.
        _host.Subscriptions.SignInNeeded += status =>
            NSApplication.SharedApplication.InvokeOnMainThread(() => ShowSignInAttention(status));
        // Only a status that no longer needs sign-in clears the entry; a change that still needs
        // sign-in leaves the menu item in place.
        _host.Subscriptions.Changed += status =>
            NSApplication.SharedApplication.InvokeOnMainThread(
                () =>
                {
                    if (!status.NeedsSignIn)
                    {
                        HideSignInAttention(status.Subscription.ProfileId);
                    }
                });

        // Agent CLIs that are installed but won't start logged in surface the same way, as an
        // error with the provider's own recovery command — not a looping reply.
        _host.AgentHealth.IssueRaised += issue =>
            NSApplication.SharedApplication.InvokeOnMainThread(() => ShowProviderIssueAttention(issue));
        // Clears by the prefixed key, so a provider issue going away never removes a sign-in
        // prompt for the same profile.
        _host.AgentHealth.IssueCleared += profileId =>
            NSApplication.SharedApplication.InvokeOnMainThread(
                () => HideSignInAttention(ProviderIssueKey(profileId)));

        log.LogInformation("CyriNix launched. Device id = {Id}", _host.LocalDeviceId);
        // Smoke path: once the host has started, it builds the send window and an activation
        // window, then writes a marker file and returns before permission prompts and update
        // checks.
        if (appLaunchSmoke)
        {
            _sendToDevice = new SendToDeviceWindow(_host);
            _ = hostStart.ContinueWith(started => NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                // A failed or faulted host start is logged, and the marker file is not written, so
                // the smoke run can detect the failure by its absence.
                if (!started.IsCompletedSuccessfully)
                {
                    log.LogError(started.Exception, "Packaging smoke host initialization failed.");
                    return;
                }

                // Constructs and disposes an activation window at once, only to prove that it can
                // be built in the packaged app.
                using (new ActivationWindow(options.DataDirectory))
                {
                }

                // The marker file's presence is the signal that the UI came up; its text content
                // is fixed.
                File.WriteAllText(Path.Combine(options.DataDirectory, "ui-ready"), "host-control-center-send-dialog-ready");
            }), TaskScheduler.Default);
            return;
        }

        // These prompts only happen in normal runs, after the status item exists.
        MacPermissions.MaybePromptForAutostart();
        MacPermissions.RequestAccessibilityIfNeeded();

        // Both flags are deferred to the next main-loop turn so the window opens after launch
        // setup finishes; --open-settings wins if both are given.
        var args = Environment.GetCommandLineArgs();
        if (args.Contains("--open-settings"))
        {
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() => OpenSettings(this));
        }
        else if (args.Contains("--open-control-center"))
        {
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() => ShowControlCenter(CyriNixDashboardSection.Clips));
        }

        // The schedule calls with notifyWhenCurrent false, so background checks are silent unless
        // an update is found.
        _updateSchedule = new CyriNixUpdateSchedule(
            (_, _) => CheckForUpdatesAsync(false));
        _updateSchedule.Start();
    }

    /// <summary>
    /// Builds the main status item and its menu; the menu is popped by hand instead of being
    /// assigned to the item, so a plain left click can open the control center.
    /// </summary>
    private void BuildStatusItem()
    {
        _statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(-1);

        var button = _statusItem.Button;
        if (button is not null)
        {
            button.Image = MacTrayIcon.Build();
            button.ToolTip = "CyriNix";
            button.Target = this;
            button.Action = new Selector("statusItemClicked:");
            // The button's action fires on left mouse down; right and control clicks are handled
            // by the event monitor installed below.
            button.SendActionOn((NSEventType)NSEventMask.LeftMouseDown);
        }

        var menu = new NSMenu();

        // Each item targets this so its selector reaches the matching [Export] method; "v" and ","
        // act as key equivalents while the menu is open.
        menu.AddItem(new NSMenuItem("Open Control Center", new Selector("openControlCenter:"), "v") { Target = this });
        menu.AddItem(new NSMenuItem("Quick paste popup…", new Selector("showPopup:"), string.Empty) { Target = this });
        menu.AddItem(new NSMenuItem("Send files to a device…", new Selector("openSendToDevice:"), string.Empty) { Target = this });
        menu.AddItem(new NSMenuItem("Files & transfers…", new Selector("openTransfers:"), string.Empty) { Target = this });
        menu.AddItem(NSMenuItem.SeparatorItem);
        menu.AddItem(new NSMenuItem("Pair with another device…", new Selector("openPair:"), string.Empty) { Target = this });
        menu.AddItem(NSMenuItem.SeparatorItem);
        menu.AddItem(new NSMenuItem("Settings…", new Selector("openSettings:"), ",") { Target = this });
        menu.AddItem(NSMenuItem.SeparatorItem);
        // A disabled item used only as a version label; it has no action.
        menu.AddItem(new NSMenuItem("CyriNix " + CyriNixUpdateService.GetCurrentVersion(), string.Empty) { Enabled = false });
        menu.AddItem(new NSMenuItem("Quit CyriNix", new Selector("terminate:"), "q"));
        _statusMenu = menu;

        // Status items recycle their AppKit-side button, so a handle captured at item creation
        // goes stale — the handler silently ignores clicks. Instead, watch status-bar clicks
        // and pop the full menu when the click lands on the item's CURRENT button (left- or
        // right-click), before AppKit hands over its stale action.
        _statusClickMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(
            NSEventMask.LeftMouseUp | NSEventMask.RightMouseUp,
            ev =>
            {
                // Events from any other window, or arriving before the menu exists, pass through
                // untouched.
                var statusButton = _statusItem?.Button;
                if (_statusMenu is null || statusButton is null || ev.Window != statusButton.Window)
                {
                    return ev;
                }

                // Compares in window coordinates, so only a click inside the button's current
                // frame counts.
                if (!statusButton.Frame.Contains(ev.LocationInWindow))
                {
                    return ev;
                }

                // Right-click or control-click pops the menu, and returning null swallows the
                // event so AppKit doesn't also deliver it; a plain left-up passes on.
                if (ev.Type == NSEventType.RightMouseUp || ev.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask))
                {
                    NSMenu.PopUpContextMenu(_statusMenu, ev, statusButton);
                    return null;
                }

                return ev;
            });
    }

    /// <summary>
    /// Adds at most one "Sign in" item per profile, case-insensitively, and shows nothing until the
    /// status menu has been built.
    /// </summary>
    private void ShowSignInAttention(AgentSubscriptionStatus status)
    {
        if (_statusMenu is null || _host is null || _signInItems.ContainsKey(status.Subscription.ProfileId))
        {
            return;
        }

        var subscription = status.Subscription;
        // The item's handler starts sign-in for the captured subscription and does not await the
        // result.
        var item = new NSMenuItem(
            "Sign in to " + subscription.DisplayName + "…",
            (_, _) => _ = _host.Subscriptions.StartSignInAsync(subscription));

        // The first attention item brings a separator at index 0; every later item goes above it,
        // so the separator keeps the attention block apart from the normal menu.
        if (_signInItems.Count == 0)
        {
            _statusMenu.InsertItem(NSMenuItem.SeparatorItem, 0);
        }

        _statusMenu.InsertItem(item, 0);
        _signInItems[subscription.ProfileId] = item;

        var button = _statusItem?.Button;
        if (button is not null)
        {
            // The tooltip names the latest profile that was added, not all of them.
            button.ToolTip = "CyriNix — " + subscription.DisplayName + " needs you to sign in";
        }
    }

    // Provider issues share the sign-in attention list (dot, menu, panel banner) under a
    // prefixed key, so the two kinds can't clear each other.
    private static string ProviderIssueKey(string profileId) => "launch:" + profileId;

    /// <summary>
    /// Same insertion scheme as sign-in, keyed by the prefixed id, e.g. profile "abc" is stored as
    /// "launch:abc" next to a possible sign-in entry "abc".
    /// </summary>
    private void ShowProviderIssueAttention(AgentProviderIssue issue)
    {
        var key = ProviderIssueKey(issue.ProfileId);
        if (_statusMenu is null || _host is null || _signInItems.ContainsKey(key))
        {
            return;
        }

        // Clicking opens the file-sharing window; the provider's detail and recovery command
        // appear only in the item's tooltip.
        var item = new NSMenuItem(
            issue.DisplayName + " can't start — open Agent bridge…",
            (_, _) => OpenFileSharing(this))
        {
            ToolTip = issue.Detail + "\n" + issue.Remediation
        };

        if (_signInItems.Count == 0)
        {
            _statusMenu.InsertItem(NSMenuItem.SeparatorItem, 0);
        }

        _statusMenu.InsertItem(item, 0);
        _signInItems[key] = item;

        var button = _statusItem?.Button;
        if (button is not null)
        {
            button.ToolTip = "CyriNix — " + issue.Summary;
        }
    }

    /// <summary>
    /// Takes either a bare profile id or a prefixed provider-issue key; an unknown key is a no-op.
    /// </summary>
    private void HideSignInAttention(string profileId)
    {
        if (_statusMenu is null || !_signInItems.Remove(profileId, out var item))
        {
            return;
        }

        _statusMenu.RemoveItem(item);

        // Once the last attention item is gone, the separator added with the first one is back at
        // index 0 and is removed, and the tooltip goes back to the plain name.
        if (_signInItems.Count == 0)
        {
            if (_statusMenu.Count > 0)
            {
                var first = _statusMenu.ItemAt(0);
                if (first is not null && first.IsSeparatorItem)
                {
                    _statusMenu.RemoveItem(first);
                }
            }

            var button = _statusItem?.Button;
            if (button is not null)
            {
                button.ToolTip = "CyriNix";
            }
        }
    }

    /// <summary>
    /// Reached from the button's left-mouse-down action; the right-click branch covers events that
    /// reach the action anyway, and the event monitor handles the usual case.
    /// </summary>
    [Export("statusItemClicked:")]
    public void StatusItemClicked(NSObject sender)
    {
        // Right-click, or ctrl-click, surfaces the full menu.
        // Left-click opens the control center — the main hub — rather than the old ad-hoc popup.
        var ev = NSApplication.SharedApplication.CurrentEvent;
        if (ev is not null && (ev.Type == NSEventType.RightMouseUp || ev.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask)) && _statusMenu is not null)
        {
            var button = _statusItem?.Button;
            if (button is not null)
            {
                NSMenu.PopUpContextMenu(_statusMenu, ev, button);
                return;
            }
        }

        // Any other click, or a right-click with no button available, falls through to the control
        // center.
        ShowControlCenter(CyriNixDashboardSection.Clips);
    }

    [Export("openControlCenter:")]
    public void OpenControlCenter(NSObject sender)
    {
        ShowControlCenter(CyriNixDashboardSection.Clips);
    }

    /// <summary>
    /// Does nothing before the host exists, so menu actions that arrive while gated are ignored.
    /// </summary>
    private void ShowControlCenter(CyriNixDashboardSection section)
    {
        if (_host is null)
        {
            return;
        }

        _controlCenter ??= new ControlCenterWindow(_host);
        // Removing each handler before adding it keeps exactly one subscription; without this,
        // every opening would add another handler, and one paste request would paste several
        // times.
        _controlCenter.ClipboardPasteRequested -= OnControlCenterPasteRequested;
        _controlCenter.ClipboardPasteRequested += OnControlCenterPasteRequested;
        _controlCenter.ClipboardCopyRequested -= OnControlCenterCopyRequested;
        _controlCenter.ClipboardCopyRequested += OnControlCenterCopyRequested;
        _controlCenter.TransferSendRequested -= ShowSendFileFromControlCenter;
        _controlCenter.TransferSendRequested += ShowSendFileFromControlCenter;
        _controlCenter.TransferPullRequested -= ShowPullFileFromControlCenter;
        _controlCenter.TransferPullRequested += ShowPullFileFromControlCenter;
        _controlCenter.SettingsRequested -= ShowSettingsFromControlCenter;
        _controlCenter.SettingsRequested += ShowSettingsFromControlCenter;
        _controlCenter.SendToDeviceRequested -= ShowSendToDevice;
        _controlCenter.SendToDeviceRequested += ShowSendToDevice;
        _controlCenter.ShowSection(section);
    }

    [Export("openSendToDevice:")]
    public void OpenSendToDevice(NSObject sender)
    {
        // An empty list makes ShowSendToDevice ask the user for files.
        ShowSendToDevice([]);
    }

    /// <summary>
    /// Files opened onto the app go straight to the send flow; the reply tells AppKit the open
    /// succeeded even if the flow later bails out, for example with no peers.
    /// </summary>
    [Export("application:openFiles:")]
    public void OpenFiles(NSApplication sender, string[] filenames)
    {
        ShowSendToDevice(filenames);
        sender.ReplyToOpenOrPrint(NSApplicationDelegateReply.Success);
    }

    /// <summary>
    /// Finder service entry point, for the services provider registered in StartApp; the
    /// pasteboard's file URLs become local paths.
    /// </summary>
    [Export("sendFilesToDevice:userData:error:")]
    public void SendFilesToDeviceService(NSPasteboard pboard, NSString userData, ref nint error)
    {
        // ReadObjectsForClasses hands back real NSUrl instances with each filename URL'd, which is what the service contract actually wants.
        var urls = pboard.ReadObjectsForClasses([new Class(typeof(NSUrl))], null);
        // Non-file URLs and blank paths are dropped; a null read gives an empty list, which leads
        // to the file picker.
        var paths = urls?.OfType<NSUrl>()
            .Where(url => url.IsFileUrl)
            .Select(url => url.Path ?? string.Empty)
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Cast<string>()
            .ToList()
            ?? [];
        ShowSendToDevice(paths);
    }

    /// <summary>
    /// Flow: no paired peers leads to a pairing prompt; no paths leads to a file picker; otherwise
    /// the send window opens with the chosen paths.
    /// </summary>
    private void ShowSendToDevice(IReadOnlyList<string> paths)
    {
        if (_host is null)
        {
            return;
        }

        // Runs on the main thread because the service and file-drop paths can call in from
        // elsewhere, and AppKit modals must run there.
        NSApplication.SharedApplication.InvokeOnMainThread(() =>
        {
            if (_host.Peers.All().Count == 0)
            {
                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                var hint = new NSAlert
                {
                    MessageText = "Pair a device first",
                    InformativeText = "CyriNix sends files to your other paired computers, and none are paired yet.\n\nPair one now?",
                    AlertStyle = NSAlertStyle.Informational
                };
                hint.AddButton("Pair now");
                hint.AddButton("Not now");

                // 1000 is the return code for the first button added, "Pair now" here.
                if (hint.RunModal() == 1000)
                {
                    OpenPair(this);
                }

                return;
            }

            IReadOnlyList<string> selected = paths;
            if (selected.Count == 0)
            {
                var panel = NSOpenPanel.OpenPanel;
                panel.Title = "Choose files or folders to send";
                panel.CanChooseFiles = true;
                panel.CanChooseDirectories = true;
                panel.AllowsMultipleSelection = true;
                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                // A result of 1 is the OK response; cancel leaves without sending.
                if (panel.RunModal() != 1)
                {
                    return;
                }

                // Same filtering as the service path; a selection with no usable file paths also
                // ends the flow.
                selected = panel.Urls?.Where(u => u.IsFileUrl).Select(u => u.Path ?? string.Empty).Where(p => !string.IsNullOrWhiteSpace(p)).Cast<string>().ToList() ?? [];
                if (selected.Count == 0)
                {
                    return;
                }
            }

            // The window is reused, and Show takes the new selection each time.
            _sendToDevice ??= new SendToDeviceWindow(_host);
            _sendToDevice.Show(selected);
        });
    }

    [Export("openSettings:")]
    public void OpenSettings(NSObject sender)
    {
        if (_host is null)
        {
            return;
        }

        _settings ??= new SettingsWindow(_host);
        // Unsubscribes before subscribing, the same reason as in ShowControlCenter, because the
        // window is reused.
        _settings.CommandRequested -= HandleSettingsCommand;
        _settings.CommandRequested += HandleSettingsCommand;
        _settings.ShowCentered();
    }

    private void ShowSettingsFromControlCenter()
    {
        OpenSettings(this);
    }

    /// <summary>
    /// Maps each settings button onto the same method a menu item would call, so both paths behave
    /// the same.
    /// </summary>
    private void HandleSettingsCommand(SettingsCommand command)
    {
        switch (command)
        {
            case SettingsCommand.OpenControlCenter:
                ShowControlCenter(CyriNixDashboardSection.Clips);
                break;
            case SettingsCommand.QuickPastePopup:
                ShowPopup();
                break;
            case SettingsCommand.ClearHistory:
                ClearAllMenu(this);
                break;
            case SettingsCommand.PairDevice:
                OpenPair(this);
                break;
            case SettingsCommand.Transfers:
                OpenTransfers(this);
                break;
            case SettingsCommand.FileSharing:
                OpenFileSharing(this);
                break;
            case SettingsCommand.CheckForUpdates:
                // true means the user is told even when no update exists or the check fails.
                _ = CheckForUpdatesAsync(true);
                break;
            case SettingsCommand.AboutLanverel:
                OpenLanverelSite("settings", "about");
                break;
        }
    }

    [Export("openAccessibility:")]
    public void OpenAccessibility(NSObject sender)
    {
        MacPermissions.OpenAccessibilitySettings();
    }

    [Export("openLanverel:")]
    public void OpenLanverel(NSObject sender)
    {
        OpenLanverelSite("tray", "about", "/cyrinix/start");
    }

    /// <summary>
    /// The URL is built by the defaults helper; if NSUrl can't parse it, nothing opens.
    /// </summary>
    private void OpenLanverelSite(string medium, string campaign, string path = "/")
    {
        var url = NSUrl.FromString(CyriNixDefaults.LanverelUrl(medium, campaign, path));
        if (url is not null)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(url);
        }
    }

    /// <summary>
    /// Shows the intro at most once per settings store, on the main thread after a pairing.
    /// </summary>
    private void MaybeShowLanverelIntro()
    {
        if (_host is null || _host.Settings.LanverelIntroShown)
        {
            return;
        }

        // Set before the modal runs, so another pairing event during the alert, or a later one,
        // won't show it again.
        _host.Settings.LanverelIntroShown = true;

        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
        var alert = new NSAlert
        {
            MessageText = "Paired — meet Lanverel",
            InformativeText = "Your devices are paired — CyriNix will keep their clipboards and files in sync.\n\nCyriNix is the device bridge for Lanverel, a communication workbench that turns your inboxes, files, and contacts into fast, source-cited answers.\n\nWant to see what Lanverel can do?",
            AlertStyle = NSAlertStyle.Informational
        };
        alert.AddButton("Show me");
        alert.AddButton("Not now");
        // Only the first button, "Show me", opens the site.
        if (alert.RunModal() == 1000)
        {
            OpenLanverelSite("splash", "first-pairing");
        }
    }

    [Export("checkForUpdates:")]
    public async void CheckForUpdates(NSObject sender)
    {
        await CheckForUpdatesAsync(true);
    }

    /// <summary>
    /// Only an available update with a plan gets a prompt; otherwise the result is reported only
    /// when notifyWhenCurrent is true.
    /// </summary>
    private async Task CheckForUpdatesAsync(bool notifyWhenCurrent)
    {
        var currentVersion = CyriNixUpdateService.GetCurrentVersion();
        var result = await _updates.CheckAsync();

        if (result.UpdateAvailable && result.Plan is not null)
        {
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                // A scheduled check landing while a prompt is open is dropped, not queued.
                if (_updatePromptOpen)
                {
                    return;
                }

                _updatePromptOpen = true;
                try
                {
                    NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                    var alert = new NSAlert
                    {
                        MessageText = "CyriNix " + result.LatestVersion + " is available.",
                        InformativeText = "Install it now?",
                        AlertStyle = NSAlertStyle.Informational
                    };
                    alert.AddButton("Install");
                    alert.AddButton("Later");
                    var choice = alert.RunModal();

                    if (choice != 1000)
                    {
                        return;
                    }
                }
                finally
                {
                    // The finally clears the flag on both Later and Install, before the update
                    // starts.
                    _updatePromptOpen = false;
                }

                // Not awaited; StartMacUpdateAsync reports its own failures with an alert.
                _ = StartMacUpdateAsync(result.Plan);
            });
            return;
        }

        if (notifyWhenCurrent)
        {
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                // A non-blank Error means the check failed, and the alert then shows it as a
                // warning instead of saying the app is current.
                var failed = !string.IsNullOrWhiteSpace(result.Error);
                new NSAlert
                {
                    MessageText = "CyriNix update",
                    InformativeText = failed
                        ? "CyriNix could not check for updates:\n\n" + result.Error
                        : "CyriNix is up to date (" + currentVersion + ").",
                    AlertStyle = failed ? NSAlertStyle.Warning : NSAlertStyle.Informational
                }.RunModal();
            });
        }
    }

    /// <summary>
    /// Prepares the update, launches the external updater and quits so the updater can replace the
    /// app; any failure along the way is logged and shown and the app keeps running.
    /// </summary>
    private async Task StartMacUpdateAsync(CyriNixUpdatePlan plan)
    {
        try
        {
            var preparation = await _updates.PrepareUpdateAsync(plan);
            // Process.Start returns null when no new process started, and that case is treated as
            // a failure.
            if (System.Diagnostics.Process.Start(CyriNixUpdateService.CreateUpdaterStartInfo(preparation)) is null)
            {
                throw new InvalidOperationException("The verified CyriNix updater could not be started.");
            }

            // Terminate triggers applicationWillTerminate, so the normal shutdown in WillTerminate
            // still runs.
            NSApplication.SharedApplication.Terminate(null);
        }
        catch (Exception ex)
        {
            _loggers?.CreateLogger<AppDelegate>().LogWarning(ex, "Verified CyriNix update launch failed.");
            new NSAlert
            {
                MessageText = "CyriNix update",
                InformativeText = ex.Message,
                AlertStyle = NSAlertStyle.Warning
            }.RunModal();
        }
    }

    [Export("showPopup:")]
    public void ShowPopupSelector(NSObject sender)
    {
        ShowPopup();
    }

    private void ShowPopup()
    {
        if (_host is null || _popup is null)
        {
            return;
        }

        // The popup shows at most the 100 most recent history items; RefreshPopupIfVisible uses
        // the same limit.
        var items = _host.History.Recent(100);
        _popup.Show(items);
    }

    [Export("openPair:")]
    public void OpenPair(NSObject sender)
    {
        if (_host is null)
        {
            return;
        }

        // Pairing, send and pull windows are created once and recentered on every show.
        _pair ??= new PairWindow(_host);
        _pair.ShowCentered();
    }

    [Export("openSendFile:")]
    public void OpenSendFile(NSObject sender)
    {
        if (_host is null)
        {
            return;
        }

        _sendFile ??= new SendFileWindow(_host);
        _sendFile.ShowCentered();
    }

    [Export("openPullFile:")]
    public void OpenPullFile(NSObject sender)
    {
        if (_host is null)
        {
            return;
        }

        _pullFile ??= new PullFileWindow(_host);
        _pullFile.ShowCentered();
    }

    private void ShowSendFileFromControlCenter()
    {
        OpenSendFile(this);
    }

    private void ShowPullFileFromControlCenter()
    {
        OpenPullFile(this);
    }

    [Export("openTransfers:")]
    public void OpenTransfers(NSObject sender)
    {
        ShowControlCenter(CyriNixDashboardSection.Files);
    }

    [Export("openFileSharing:")]
    public void OpenFileSharing(NSObject sender)
    {
        if (_host is null)
        {
            return;
        }

        _fileSharing ??= new FileSharingWindow(_host);
        _fileSharing.ShowCentered();
    }

    private async void OnPopupItemChosen(ClipboardItem item)
    {
        // Delegate the paste work to the off-thread monitor (FileSource data is read from
        // disk synchronously and would otherwise freeze the menu-bar window).
        // The popup has already closed by the time we get here, so the user's previous
        // foreground app is back to being frontmost. Snapshot it before SetClipboardAsync
        // touches NSPasteboard, just to make sure the later Cmd+V isn't racing against the
        // pasteboard write; then post the keystroke.
        var prevApp = _popup?.PreviousActiveApp;
        try
        {
            // Pasting needs the pasteboard already written; on failure the method returns before
            // refocusing or sending keystrokes.
            await _monitor!.SetClipboardAsync(item, copyLocally: true);
        }
        catch (Exception ex)
        {
            _loggers?.CreateLogger<AppDelegate>().LogWarning(ex, "Couldn't write to pasteboard before paste.");
            return;
        }

        // Gives focus back to the app that was frontmost before the popup, so the keystroke lands
        // there.
        StepBackToFrontmost(prevApp);

        // The 150 ms pause lets the reactivated app become frontmost before Cmd+V is posted.
        await Task.Delay(150);

        var log = _loggers?.CreateLogger<AppDelegate>();
        // Checked without prompting first, only so the log can record the trust state and both
        // frontmost apps.
        var trusted = MacPermissions.IsAccessibilityTrusted(prompt: false);
        var preFrontmost = NSWorkspace.SharedWorkspace.FrontmostApplication?.BundleIdentifier ?? "?";
        log?.LogInformation("Paste: ax-trusted={Trusted} frontmost-now={Front} target-was={Target}",
            trusted, preFrontmost, prevApp?.BundleIdentifier ?? "?");

        // Without Accessibility trust the posted keystroke would do nothing, so the system prompt
        // is requested and the clip is left on the pasteboard for a manual paste.
        if (!trusted)
        {
            log?.LogWarning("Cmd+V will not paste: Accessibility permission not granted to CyriNix. Requesting the macOS permission prompt.");
            MacPermissions.IsAccessibilityTrusted(prompt: true);
            return;
        }

        SimulateCmdV();
    }

    /// <summary>
    /// Reactivate <paramref name="prevApp"/> and deactivate CyriNix so the target keeps focus.
    /// </summary>
    private static void StepBackToFrontmost(NSRunningApplication? prevApp)
    {
        // A terminated target is skipped; activation errors are swallowed so CyriNix still
        // deactivates.
        if (prevApp is not null && !prevApp.Terminated)
        {
            try { prevApp.Activate(NSApplicationActivationOptions.ActivateAllWindows); } catch { }
        }
        // Deactivating keeps the menu-bar app from holding focus once the target is back.
        try { NSApplication.SharedApplication.Deactivate(); } catch { }
    }

    private async void OnPopupCopyRequested(ClipboardItem item)
    {
        // Same off-thread mandate as the paste path — never call host.ApplyRemoteItemAsync from
        // the AppKit thread or the UI freezes for any item bigger than a few KB.
        var prevApp = _popup?.PreviousActiveApp;
        try
        {
            // A failed write is logged, and focus is still handed back to the previous app.
            await _monitor!.SetClipboardAsync(item, copyLocally: true);
        }
        catch (Exception ex)
        {
            _loggers?.CreateLogger<AppDelegate>().LogWarning(ex, "Couldn't write to pasteboard.");
        }

        StepBackToFrontmost(prevApp);
    }

    /// <summary>
    /// Same sequence as the popup paste: write, refocus, wait 150 ms, check trust, post Cmd+V,
    /// using the control center's remembered app.
    /// </summary>
    private async void OnControlCenterPasteRequested(ClipboardItem item)
    {
        var prevApp = _controlCenter?.PreviousActiveApp;
        try
        {
            await _monitor!.SetClipboardAsync(item, copyLocally: true);
        }
        catch (Exception ex)
        {
            _loggers?.CreateLogger<AppDelegate>().LogWarning(ex, "Couldn't write to pasteboard before Control Center paste.");
            return;
        }

        StepBackToFrontmost(prevApp);

        await Task.Delay(150);

        var trusted = MacPermissions.IsAccessibilityTrusted(prompt: false);
        _loggers?.CreateLogger<AppDelegate>().LogInformation(
            "Control Center paste: ax-trusted={Trusted} target-was={Target}",
            trusted,
            prevApp?.BundleIdentifier ?? "?");

        if (!trusted)
        {
            // Requests the permission prompt and skips the keystroke; the clip stays on the
            // pasteboard.
            MacPermissions.IsAccessibilityTrusted(prompt: true);
            return;
        }

        SimulateCmdV();
    }

    /// <summary>
    /// Copy only: no refocus and no keystroke, so the control center keeps focus.
    /// </summary>
    private async void OnControlCenterCopyRequested(ClipboardItem item)
    {
        try
        {
            await _monitor!.SetClipboardAsync(item, copyLocally: true);
        }
        catch (Exception ex)
        {
            _loggers?.CreateLogger<AppDelegate>().LogWarning(ex, "Couldn't write Control Center clip to pasteboard.");
        }
    }

    private void OnPopupDeleteRequested(ClipboardItem item)
    {
        if (_host is null)
        {
            return;
        }

        // Deletion goes through sync so paired devices drop the item as well; the ItemDeleted
        // event then refreshes the popup.
        _ = _host.Sync.DeleteItemAsync(item.Id);
    }

    private void OnPopupPinToggle(ClipboardItem item)
    {
        if (_host is null)
        {
            return;
        }

        // Toggles from the item's current flag and refreshes at once, because pinning raises no
        // sync event here.
        _host.History.SetPinned(item.Id, !item.Pinned);
        RefreshPopupIfVisible();
    }

    /// <summary>
    /// The first matching argument wins. "--data-dir=\"/tmp/x\"" gives /tmp/x, with prefix and
    /// quotes removed; "--data-dir /tmp/y" takes the next argument; a trailing "--data-dir" with no
    /// value is skipped.
    /// </summary>
    private static string ResolveDataDirectory(string[] args)
    {
        for (var i = 0; i < args.Length; i++)
        {
            var arg = args[i];
            if (arg.StartsWith("--data-dir=", StringComparison.OrdinalIgnoreCase))
            {
                // GetFullPath turns a relative value into an absolute path based on the current
                // working directory.
                return Path.GetFullPath(arg["--data-dir=".Length..].Trim('"'));
            }

            if (string.Equals(arg, "--data-dir", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                return Path.GetFullPath(args[i + 1].Trim('"'));
            }
        }

        // With no override, the standard data directory is used.
        return CyriNixPaths.DefaultDataDirectory();
    }

    [Export("clearAll:")]
    public void ClearAllMenu(NSObject sender)
    {
        if (_host is null)
        {
            return;
        }

        // Clearing reaches every paired device, so it needs confirmation; only the first button,
        // "Clear" (1000), proceeds.
        var alert = new NSAlert
        {
            MessageText = "Clear clipboard history?",
            InformativeText = "This removes every non-pinned item from this device AND every paired device. Pinned items stay.",
            AlertStyle = NSAlertStyle.Warning
        };
        alert.AddButton("Clear");
        alert.AddButton("Cancel");
        var choice = alert.RunModal();
        if (choice != 1000)
        {
            return;
        }

        // Fire-and-forget; the HistoryCleared event refreshes the popup when it finishes.
        _ = _host.Sync.ClearAllAsync();
    }

    private void RefreshPopupIfVisible()
    {
        if (_host is null || _popup is null)
        {
            return;
        }

        // Can be raised from sync threads, so the visibility check and refresh run on the main
        // thread.
        NSApplication.SharedApplication.InvokeOnMainThread(() =>
        {
            if (!_popup.IsVisible)
            {
                return;
            }

            _popup.Refresh(_host.History.Recent(100));
        });
    }

    private void OnFilesDropped(IReadOnlyList<string> paths)
    {
        if (_host is null)
        {
            return;
        }

        // The policy picks the route and the paths to use; an empty result ends here with nothing
        // sent.
        var decision = QuickPasteDropPolicy.Decide(paths);
        if (decision.Paths.Count == 0)
        {
            return;
        }

        if (decision.Route == QuickPasteDropPolicy.Route.SendToDevice)
        {
            ShowSendToDevice(decision.Paths);
            return;
        }

        // Publishing runs on the thread pool one file at a time; a failing file shows an alert and
        // the loop continues with the next one.
        _ = Task.Run(async () =>
        {
            foreach (var path in decision.Paths)
            {
                try
                {
                    await _host.Sync.PublishFileAsync(path);
                }
                catch (Exception ex)
                {
                    // The alert is marshalled to the main thread because this loop runs off it.
                    NSApplication.SharedApplication.InvokeOnMainThread(() =>
                    {
                        new NSAlert
                        {
                            MessageText = "Couldn't send file",
                            InformativeText = ex.Message
                        }.RunModal();
                    });
                }
            }
        });
    }

    private static void SimulateCmdV()
    {
        // Cmd+V = kVK_ANSI_V (0x09) with flags cmd (0x100000). Synthesized via the HID event
        // tap; this only succeeds if CyriNix has Accessibility permission.
        using var source = new CGEventSource(CGEventSourceStateID.HidSystem);
        // Posts key-down then key-up for the same key with the Command flag set on both, so the
        // target sees a complete Cmd+V chord.
        using var down = new CGEvent(source, 9, true) { Flags = CGEventFlags.Command };
        CGEvent.Post(down, CGEventTapLocation.HID);

        using var up = new CGEvent(source, 9, false) { Flags = CGEventFlags.Command };
        CGEvent.Post(up, CGEventTapLocation.HID);
    }

    [Export("applicationWillTerminate:")]
    public void WillTerminate(NSNotification notification)
    {
        // Each step has its own try so one failure can't skip the rest; the schedule gets at most
        // one second, and the next three calls block until they finish.
        try { _updateSchedule?.DisposeAsync().AsTask().Wait(TimeSpan.FromSeconds(1)); } catch { }
        try { _hotkey?.UnregisterAsync().Wait(); } catch { }
        try { _monitor?.StopAsync().Wait(); } catch { }
        // The host is disposed last, after the hotkey and monitor that feed it have stopped.
        try { _host?.DisposeAsync().AsTask().Wait(); } catch { }
    }

}
