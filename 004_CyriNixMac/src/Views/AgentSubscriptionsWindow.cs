/*
 * Builds a console with one row per known subscription, holding a name, a status label and a
 * hidden action button. Status arrives from the host's subscription service in three ways. The
 * cached snapshot is rendered at construction, a full check runs off the main thread when the
 * window is shown or Re-check is clicked, and per-subscription Changed events are marshalled to
 * the main thread. Every path ends in Render, which finds rows by profile id and sets the label
 * text and colour, plus the button's visibility and title. Each action button's Tag indexes
 * _byTag, and a click either installs the command-line tool or starts the vendor sign-in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using SwarmCore.LlmRouting.Services;
using CyriNix.Core.Messaging;
using CyriNix.Core.Services;
using Task = System.Threading.Tasks.Task;

namespace CyriNix.Mac.Views;

/// <summary>
/// The subscription console: one row per known vendor CLI subscription with its live
/// readiness and the action that applies — sign in, install, or just a re-check.
/// </summary>
public sealed class AgentSubscriptionsWindow : NSWindow
{
    private readonly CyriNixHost _host;
    /// <summary>
    /// Rows are keyed by ProfileId without regard to case. Two known subscriptions sharing an id
    /// would leave only the later row updatable.
    /// </summary>
    private readonly Dictionary<string, (NSTextField Status, NSButton Action)> _rows = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// A position in this list equals the Tag of that row's button, in the order of
    /// AgentSubscriptionService.Known.
    /// </summary>
    private readonly List<AgentSubscription> _byTag = new();

    public AgentSubscriptionsWindow(CyriNixHost host)
        : base(new CGRect(0, 0, 520, 250), NSWindowStyle.Titled | NSWindowStyle.Closable, NSBackingStore.Buffered, false)
    {
        _host = host;
        Title = "Subscriptions";
        ReleaseWhenClosed(false);

        var view = ContentView;
        view.AddSubview(MacTransferViews.Hint(
            "Paired devices run work through the subscriptions signed in on this Mac. Your sign-ins stay with each vendor's own app; CyriNix never sees passwords or tokens.",
            20, 186, 480, 44));

        // Rows go downward 36 points apart: 150, 114, 78, 42 and so on.
        var y = 150.0;
        foreach (var subscription in AgentSubscriptionService.Known)
        {
            view.AddSubview(MacTransferViews.Bold(subscription.DisplayName, 20, y, 150));
            var status = MacTransferViews.Status(176, y, 200, 20);
            view.AddSubview(status);

            var action = new NSButton(new CGRect(384, y - 4, 116, 28))
            {
                Title = "Sign in",
                BezelStyle = NSBezelStyle.Rounded,
                Target = this,
                Action = new ObjCRuntime.Selector("runAction:"),
                Tag = _byTag.Count,
                Hidden = true
            };
            view.AddSubview(action);

            _byTag.Add(subscription);
            _rows[subscription.ProfileId] = (status, action);
            y -= 36;
        }

        view.AddSubview(new NSButton(new CGRect(20, 16, 110, 28))
        {
            Title = "Re-check",
            BezelStyle = NSBezelStyle.Rounded,
            Target = this,
            Action = new ObjCRuntime.Selector("recheck:")
        });
        view.AddSubview(new NSButton(new CGRect(416, 16, 84, 28))
        {
            Title = "Close",
            BezelStyle = NSBezelStyle.Rounded,
            Target = this,
            Action = new ObjCRuntime.Selector("performClose:")
        });

        // The cached snapshot fills the labels right away, before any check finishes. Changed is
        // subscribed only after that first render.
        Render(_host.Subscriptions.Snapshot);
        _host.Subscriptions.Changed += OnChanged;
    }

    /// <summary>Opens (or brings forward) the window and refreshes readiness.</summary>
    public async void ShowCentered()
    {
        Center();
        MakeKeyAndOrderFront(null);
        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
        // The window appears first and readiness updates when the check completes. The only
        // difference from Recheck is force false instead of true.
        await RefreshAsync(force: false);
    }

    [Export("recheck:")]
    public async void Recheck(NSObject sender)
    {
        await RefreshAsync(force: true);
    }

    [Export("runAction:")]
    public async void RunAction(NSObject sender)
    {
        // A sender that is not a button, or whose Tag falls outside _byTag, is ignored.
        if (sender is not NSButton button || button.Tag < 0 || button.Tag >= _byTag.Count)
        {
            return;
        }

        var subscription = _byTag[(int)button.Tag];
        var (status, action) = _rows[subscription.ProfileId];
        // The button is disabled while the operation runs, to block repeat clicks. The finally
        // block re-enables it on every path, including the early return after a failed install.
        action.Enabled = false;
        try
        {
            // First throws if the snapshot lacks this subscription. The catch below shows that as
            // a red message.
            var current = _host.Subscriptions.Snapshot.First(s => s.Subscription == subscription);
            // Install takes precedence over sign-in. A successful install sets no status here, so
            // the label changes only through a later Changed event or refresh.
            if (current.NeedsInstall)
            {
                MacTransferViews.SetStatus(status, "Installing…", NSColor.SecondaryLabel);
                // The service calls run on the thread pool so the main thread stays responsive
                // while they work.
                SubscriptionCliInstallResult install = await Task.Run(
                    () => _host.Subscriptions.InstallAsync(subscription, progress: null, default));
                if (!install.Succeeded)
                {
                    MacTransferViews.SetStatus(status, install.ErrorSummary ?? "Install failed.", NSColor.SystemOrange);
                    return;
                }
            }
            else
            {
                // A false result only means sign-in could not be started. Completion is reported
                // later through Changed or a re-check.
                var started = await Task.Run(() => _host.Subscriptions.StartSignInAsync(subscription, default));
                MacTransferViews.SetStatus(
                    status,
                    started ? "Finish signing in in the window that opened…" : "Couldn't start sign-in.",
                    started ? NSColor.SecondaryLabel : NSColor.SystemOrange);
            }
        }
        catch (Exception ex)
        {
            MacTransferViews.SetStatus(status, ex.Message, NSColor.SystemRed);
        }
        finally
        {
            action.Enabled = true;
        }
    }

    private async Task RefreshAsync(bool force)
    {
        // CheckAllAsync runs on the thread pool, and every returned status is rendered once it
        // completes.
        IReadOnlyList<AgentSubscriptionStatus> statuses = await Task.Run(
            () => _host.Subscriptions.CheckAllAsync(force));
        Render(statuses);
    }

    private void OnChanged(AgentSubscriptionStatus status)
    {
        // Changed can fire on any thread, and AppKit views must be updated on the main thread, so
        // the render of this one status is queued there.
        BeginInvokeOnMainThread(() => Render(new[] { status }));
    }

    /// <summary>
    /// Statuses whose ProfileId has no row are skipped. Green means ready, orange means sign-in is
    /// needed, and anything else is grey.
    /// </summary>
    private void Render(IEnumerable<AgentSubscriptionStatus> statuses)
    {
        foreach (var status in statuses)
        {
            if (!_rows.TryGetValue(status.Subscription.ProfileId, out var row))
            {
                continue;
            }

            MacTransferViews.SetStatus(
                row.Status,
                status.Summary,
                status.IsReady ? NSColor.SystemGreen : status.NeedsSignIn ? NSColor.SystemOrange : NSColor.SecondaryLabel);
            // For example, a status that needs both install and sign-in shows the button titled
            // "Install", with an orange label. A ready status hides the button.
            row.Action.Hidden = !status.NeedsSignIn && !status.NeedsInstall;
            row.Action.Title = status.NeedsInstall ? "Install" : "Sign in";
        }
    }
}
