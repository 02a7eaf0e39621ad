/*
 * Edits the agent provider profiles held in the host's settings through a fixed-layout AppKit
 * form. RefreshProfiles copies the settings list into both the provider popup and the parallel
 * _items list, then LoadSelected fills the fields from the profile at the popup's selected index,
 * supplying claude or codex defaults where stored values are blank. Save turns the fields back
 * into a profile, upserts it, reapplies the agent bridge setting, reloads the list with that
 * profile still selected and fires the changed callback. Picking a default mode writes settings at
 * once, in the same settings, bridge, callback order.
 */
using AppKit;
using CoreGraphics;
using CyriNix.Core.Messaging;
using CyriNix.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyriNix.Mac.Views
{
    public sealed class AgentProvidersWindow : NSWindow
    {
        private readonly CyriNixHost _host;
        /// <summary>
        /// Called after every settings write here, after ApplyAgentBridgeSetting.
        /// </summary>
        private readonly Action _changed;
        private readonly NSPopUpButton _profiles;
        private readonly NSPopUpButton _kind;
        private readonly NSPopUpButton _globalExecutionMode;
        private readonly NSTextField _displayName;
        private readonly NSTextField _endpoint;
        private readonly NSTextField _model;
        private readonly NSTextField _credential;
        private readonly NSTextField _command;
        private readonly NSTextField _workingDirectory;
        private readonly NSPopUpButton _executionMode;
        private readonly NSTextField _visibleLaunchTemplate;
        private readonly NSTextField _persistentSessionCommand;
        private readonly NSTextField _status;
        /// <summary>
        /// Snapshot parallel to the _profiles popup: popup item i is _items[i]. It is replaced on
        /// every refresh, and selection is resolved only by index, so the two must be rebuilt
        /// together.
        /// </summary>
        private List<AgentProviderProfile> _items = new List<AgentProviderProfile>();

        /// <summary>
        /// The content view's origin is bottom-left, so rows step down from y 612 near the top of
        /// the 660-point window.
        /// </summary>
        public AgentProvidersWindow(CyriNixHost host, Action changed)
            : base(new CGRect(0, 0, 680, 660), NSWindowStyle.Titled | NSWindowStyle.Closable, NSBackingStore.Buffered, false)
        {
            _host = host;
            _changed = changed;
            Title = "Agent providers";
            // Keeps the window object alive after Close, so the same instance can be shown again
            // through ShowCentered.
            ReleaseWhenClosed(false);
            BackgroundColor = NSColor.WindowBackground;

            var view = ContentView;
            view.AddSubview(MacTransferViews.Label("Provider:", 16, 612, 80));
            _profiles = new NSPopUpButton(new CGRect(104, 608, 240, 26), false) { Target = this, Action = new ObjCRuntime.Selector("providerChanged:") };
            view.AddSubview(_profiles);
            view.AddSubview(MacTransferViews.Hint("Provider paths and credentials stay on this Mac; peers select only advertised provider and model identities.", 16, 574, 624, 24));
            view.AddSubview(MacTransferViews.Label("Default mode:", 16, 538, 80));
            _globalExecutionMode = new NSPopUpButton(new CGRect(104, 534, 180, 26), false) { Target = this, Action = new ObjCRuntime.Selector("globalModeChanged:") };
            // No "default" entry here; SelectGlobalExecutionMode maps a stored "default" to
            // headless.
            foreach (string mode in new[] { "headless", "visible", "persistent" })
                _globalExecutionMode.AddItem(mode);
            view.AddSubview(_globalExecutionMode);
            view.AddSubview(MacTransferViews.Hint("Used when a profile mode is Default.", 296, 538, 344, 18));

            view.AddSubview(MacTransferViews.Label("Name:", 16, 498, 80));
            _displayName = Field(104, 494, 220);
            view.AddSubview(_displayName);
            view.AddSubview(MacTransferViews.Label("Kind:", 344, 498, 56));
            _kind = new NSPopUpButton(new CGRect(400, 494, 240, 26), false);
            // Profile kinds are matched to these titles by exact ordinal comparison in SelectKind.
            foreach (string kind in new[] { "command-line", "ollama", "openai-responses", "openai-chat-compatible", "anthropic", "gemini" })
                _kind.AddItem(kind);
            view.AddSubview(_kind);

            view.AddSubview(MacTransferViews.Label("Endpoint:", 16, 458, 80));
            _endpoint = Field(104, 454, 536);
            view.AddSubview(_endpoint);
            view.AddSubview(MacTransferViews.Label("Model:", 16, 418, 80));
            _model = Field(104, 414, 536);
            view.AddSubview(_model);
            view.AddSubview(MacTransferViews.Label("Credential:", 16, 378, 80));
            _credential = Field(104, 374, 536);
            view.AddSubview(_credential);
            view.AddSubview(MacTransferViews.Hint("Use a raw API key stored locally, or $ENV_VAR to read from this Mac's environment.", 104, 352, 536, 18));
            view.AddSubview(MacTransferViews.Label("Command:", 16, 318, 80));
            _command = Field(104, 314, 536);
            view.AddSubview(_command);
            view.AddSubview(MacTransferViews.Label("Work dir:", 16, 278, 80));
            _workingDirectory = Field(104, 274, 536);
            view.AddSubview(_workingDirectory);
            view.AddSubview(MacTransferViews.Label("Mode:", 16, 238, 80));
            _executionMode = new NSPopUpButton(new CGRect(104, 234, 180, 26), false);
            // Item 0, "default", is the fallback SelectExecutionMode uses for any unrecognised
            // mode.
            foreach (string mode in new[] { "default", "headless", "visible", "persistent" })
                _executionMode.AddItem(mode);
            view.AddSubview(_executionMode);
            view.AddSubview(MacTransferViews.Hint("Default lets the peer choose its normal mode for this provider.", 296, 238, 344, 18));

            view.AddSubview(MacTransferViews.Label("Visible:", 16, 198, 80));
            _visibleLaunchTemplate = Field(104, 194, 536);
            view.AddSubview(_visibleLaunchTemplate);
            view.AddSubview(MacTransferViews.Label("Persistent:", 16, 158, 80));
            _persistentSessionCommand = Field(104, 154, 536);
            view.AddSubview(_persistentSessionCommand);
            _status = MacTransferViews.Status(16, 48, 440, 24);
            view.AddSubview(_status);
            view.AddSubview(new NSButton(new CGRect(468, 44, 82, 28)) { Title = "Save", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("save:") });
            view.AddSubview(new NSButton(new CGRect(558, 44, 82, 28)) { Title = "Close", BezelStyle = NSBezelStyle.Rounded, Target = this, Action = new ObjCRuntime.Selector("performClose:") });
        }

        /// <summary>
        /// Reloads from settings on every show, so changes made elsewhere appear and the default
        /// provider is preselected.
        /// </summary>
        public void ShowCentered(NSWindow parent)
        {
            RefreshProfiles();
            Center();
            MakeKeyAndOrderFront(parent);
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
        }

        [Foundation.Export("providerChanged:")]
        public void ProviderChanged(Foundation.NSObject sender) => LoadSelected();

        [Foundation.Export("globalModeChanged:")]
        public void GlobalModeChanged(Foundation.NSObject sender)
        {
            // With no item selected the setting falls back to "headless".
            _host.Settings.DefaultAgentExecutionMode = _globalExecutionMode.SelectedItem?.Title ?? "headless";
            _host.ApplyAgentBridgeSetting();
            _changed();
        }

        [Foundation.Export("save:")]
        public void Save(Foundation.NSObject sender)
        {
            AgentProviderProfile? selected = SelectedProfile();
            // With no selection, such as an empty profile list, nothing is written and no status
            // is shown.
            if (selected == null) return;
            // The Id is copied from the selected profile, so the saved entry keeps the identity it
            // was loaded under.
            AgentProviderProfile profile = BuildProfile(selected);
            _host.Settings.UpsertAgentProviderProfile(profile);
            _host.ApplyAgentBridgeSetting();
            // Passing the Id keeps the saved profile selected even when it is not the default.
            // This also reruns LoadSelected over the new data.
            RefreshProfiles(profile.Id);
            MacTransferViews.SetStatus(_status, "Provider saved.", NSColor.SystemGreen);
            _changed();
        }

        private void RefreshProfiles(string? selectId = null)
        {
            _items = _host.Settings.AgentProviderProfiles.ToList();
            _profiles.RemoveAllItems();
            foreach (AgentProviderProfile item in _items)
            {
                // The marker exists only in the popup title, e.g. "Codex (default)". Here the Id
                // is compared case-insensitively, while selection below uses Matches.
                string marker = string.Equals(item.Id, _host.Settings.DefaultAgentProviderId, StringComparison.OrdinalIgnoreCase) ? " (default)" : string.Empty;
                _profiles.AddItem(item.DisplayName + marker);
            }
            string id = selectId ?? _host.Settings.DefaultAgentProviderId;
            int index = _items.FindIndex(p => p.Matches(id));
            // When no profile matches, index is -1 and the first entry is selected instead.
            _profiles.SelectItem(index < 0 ? 0 : index);
            SelectGlobalExecutionMode(_host.Settings.DefaultAgentExecutionMode);
            LoadSelected();
        }

        private void LoadSelected()
        {
            AgentProviderProfile? profile = SelectedProfile();
            if (profile == null) return;
            _displayName.StringValue = profile.DisplayName;
            SelectKind(profile.Kind);
            _endpoint.StringValue = profile.Endpoint;
            _model.StringValue = profile.Model;
            _credential.StringValue = profile.Credential;
            // A blank claude or codex command is shown as a built command, and Save then stores it
            // because BuildProfile reads this field.
            _command.StringValue = DefaultedCommand(profile);
            _workingDirectory.StringValue = profile.WorkingDirectory;
            SelectExecutionMode(profile.DefaultExecutionMode);
            _visibleLaunchTemplate.StringValue = string.IsNullOrWhiteSpace(profile.VisibleLaunchTemplate) && profile.Matches("codex")
                ? "codex://new?prompt={promptUri}&path={workingDirectoryUri}"
                : profile.VisibleLaunchTemplate;
            // Derived from _command after it was filled above, so these two assignments must stay
            // in this order.
            _persistentSessionCommand.StringValue = string.IsNullOrWhiteSpace(profile.PersistentSessionCommand) && profile.Matches("codex")
                ? BuildCodexAppServerCommand(_command.StringValue)
                : profile.PersistentSessionCommand;
            MacTransferViews.SetStatus(_status, "Editing " + profile.Id + ".", NSColor.SecondaryLabel);
        }

        private AgentProviderProfile? SelectedProfile()
        {
            // IndexOfSelectedItem is -1 when nothing is selected. The bounds check also covers the
            // popup and _items falling out of step.
            int index = (int)_profiles.IndexOfSelectedItem;
            return index < 0 || index >= _items.Count ? null : _items[index];
        }

        /// <summary>
        /// Builds a new profile rather than changing existing. A blank name keeps the old name,
        /// every other text field is trimmed and may be saved empty, and UpdatedUtcMs is stamped
        /// with the current time.
        /// </summary>
        private AgentProviderProfile BuildProfile(AgentProviderProfile existing)
        {
            return new AgentProviderProfile
            {
                Id = existing.Id,
                DisplayName = string.IsNullOrWhiteSpace(_displayName.StringValue) ? existing.DisplayName : _displayName.StringValue.Trim(),
                Kind = _kind.SelectedItem?.Title ?? existing.Kind,
                Endpoint = _endpoint.StringValue.Trim(),
                Model = _model.StringValue.Trim(),
                Credential = _credential.StringValue.Trim(),
                Command = _command.StringValue.Trim(),
                WorkingDirectory = _workingDirectory.StringValue.Trim(),
                DefaultExecutionMode = _executionMode.SelectedItem?.Title ?? "default",
                VisibleLaunchTemplate = _visibleLaunchTemplate.StringValue.Trim(),
                PersistentSessionCommand = _persistentSessionCommand.StringValue.Trim(),
                UpdatedUtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
        }

        /// <summary>
        /// A stored command always wins. Otherwise the ids "claude" and "codex", compared
        /// case-insensitively, get a command from FileSharingWindow's builders. Any other id gets
        /// an empty string.
        /// </summary>
        private string DefaultedCommand(AgentProviderProfile profile)
        {
            if (!string.IsNullOrWhiteSpace(profile.Command)) return profile.Command;
            if (string.Equals(profile.Id, "claude", StringComparison.OrdinalIgnoreCase)) return FileSharingWindow.BuildClaudeCodeCommand();
            if (string.Equals(profile.Id, "codex", StringComparison.OrdinalIgnoreCase)) return FileSharingWindow.BuildCodexCommand();
            return string.Empty;
        }

        private void SelectExecutionMode(string mode)
        {
            // Mode strings are normalised first, then matched exactly against popup titles.
            string normalized = AgentExecutionModes.Normalize(mode);
            for (nint index = 0; index < _executionMode.ItemCount; index++)
            {
                if (string.Equals(_executionMode.ItemAtIndex(index)?.Title, normalized, StringComparison.Ordinal))
                {
                    _executionMode.SelectItem(index);
                    return;
                }
            }
            _executionMode.SelectItem(0);
        }

        private void SelectGlobalExecutionMode(string mode)
        {
            string normalized = AgentExecutionModes.Normalize(mode);
            // The global popup has no "default" item, so it is shown as headless. Unmatched values
            // also end on item 0, which is headless.
            if (normalized == "default") normalized = "headless";
            for (nint index = 0; index < _globalExecutionMode.ItemCount; index++)
            {
                if (string.Equals(_globalExecutionMode.ItemAtIndex(index)?.Title, normalized, StringComparison.Ordinal))
                {
                    _globalExecutionMode.SelectItem(index);
                    return;
                }
            }
            _globalExecutionMode.SelectItem(0);
        }

        private static string BuildCodexAppServerCommand(string commandLine)
        {
            // Only the first token is kept. An empty command line gives "codex app-server".
            List<string> parts = CommandLineAgentHandler.Tokenize(commandLine);
            string executable = parts.Count > 0 ? parts[0] : "codex";
            // Trim('"') removes any quotes the token kept before re-quoting. For example, /Apps/My
            // Tools/codex becomes "/Apps/My Tools/codex" app-server.
            string quoted = executable.Contains(' ') || executable.Contains('\t') ? "\"" + executable.Trim('"') + "\"" : executable;
            return quoted + " app-server";
        }

        /// <summary>
        /// Unlike the mode selectors there is no fallback: an unknown kind leaves the previous
        /// selection, and BuildProfile then reads whatever title is selected.
        /// </summary>
        private void SelectKind(string kind)
        {
            for (nint index = 0; index < _kind.ItemCount; index++)
            {
                if (string.Equals(_kind.ItemAtIndex(index)?.Title, kind, StringComparison.Ordinal))
                {
                    _kind.SelectItem(index);
                    return;
                }
            }
        }

        /// <summary>
        /// Editable, bezeled input fixed at 24 points high, in an 11-point monospaced font.
        /// </summary>
        private static NSTextField Field(double x, double y, double w)
        {
            return new NSTextField(new CGRect(x, y, w, 24)) { Bezeled = true, BezelStyle = NSTextFieldBezelStyle.Rounded, Font = NSFont.MonospacedSystemFont(11, NSFontWeight.Regular) };
        }
    }
}
