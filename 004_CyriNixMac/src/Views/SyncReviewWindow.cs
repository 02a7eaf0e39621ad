/*
 * A macOS window that lets the user review how files under one synced root differ across devices,
 * pick starting contents for each file, and then start sync. RefreshAsync loads a SyncReview from
 * SyncedRootService and fills the file and device pop-ups. Files that are already identical are
 * given a choice automatically. Every button action goes through RunAsync, which locks the
 * controls while one action runs and then works out again which buttons are usable. Choices build
 * up in _choices, keyed by path, until ApplyAsync passes a copy of them to the service.
 */
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using Foundation;
using SwarmCore.Abstractions.FileSync;
using CyriNix.Core.Sync;

namespace CyriNix.Mac.Views;

public sealed class SyncReviewWindow : NSWindow {
    readonly SyncedRootService _service; readonly string _rootId;
    readonly NSPopUpButton _files, _leftDevice, _rightDevice; readonly NSTextView _left, _right, _merged;
    readonly NSTextField _status;
    readonly NSTextField _readiness;
    /// <summary>
    /// _review is null until a refresh finishes and again after a successful apply. The two editing
    /// fields are set only by CompareAsync, and _editingSnapshot holds the path of a downloaded
    /// copy, whose folder SaveMergeAsync reuses.
    /// </summary>
    SyncReview? _review; string? _editingPath, _editingSnapshot;
    bool _busy;
    /// <summary>
    /// RunAsync and UpdateReadiness find buttons by their exact title, so renaming a button also
    /// means changing those title strings.
    /// </summary>
    readonly List<NSButton> _buttons = [];

    /// <summary>
    /// Maps each path to either a chosen device id or a merged file path; a path counts as decided
    /// once it has a key here.
    /// </summary>
    readonly Dictionary<string, SyncReviewChoice> _choices = new(StringComparer.Ordinal);

    public SyncReviewWindow(SyncedRootService service, string rootId)
        : base(new CGRect(0, 0, 1060, 900), NSWindowStyle.Titled | NSWindowStyle.Closable, NSBackingStore.Buffered, false) {
        _service = service; _rootId = rootId;
        Title = "Compare copies and start sync";
        ReleaseWhenClosed(false);
        var root = ContentView!;
        root.AddSubview(Label(new(16, 848, 1028, 40), "1. Connect every device.  2. Choose starting contents for each different file.  3. Apply choices and start sync. Closing leaves sync waiting for review."));
        _readiness = Label(new(16, 706, 1028, 136), "Step 1: Waiting for every selected device to respond…"); root.AddSubview(_readiness);
        _files = new NSPopUpButton(new(16, 666, 1028, 30), false); root.AddSubview(_files);
        _leftDevice = new NSPopUpButton(new(16, 622, 245, 30), false); root.AddSubview(_leftDevice);
        _rightDevice = new NSPopUpButton(new(534, 622, 245, 30), false); root.AddSubview(_rightDevice);
        AddButton(new(790, 622, 250, 30), "Compare selected file", CompareAsync);
        _left = Editor(new(16, 362, 510, 246), false); _right = Editor(new(534, 362, 510, 246), false);
        AddButton(new(16, 326, 240, 30), "Use left device copy", () => ChooseAsync(_leftDevice));
        AddButton(new(534, 326, 240, 30), "Use right device copy", () => ChooseAsync(_rightDevice));
        root.AddSubview(Label(new(16, 294, 1028, 24), "Merged result — edit here, then choose ‘Use edited result’"));
        _merged = Editor(new(16, 112, 1028, 178), true);
        _status = Label(new(16, 58, 1028, 48), "Loading fingerprints…"); root.AddSubview(_status);
        AddButton(new(16, 16, 190, 30), "Refresh comparison", RefreshAsync);
        AddButton(new(216, 16, 190, 30), "Use edited result", SaveMergeAsync);
        AddButton(new(720, 16, 324, 30), "Apply choices and start sync", ApplyAsync);
        // Switching files drops the open comparison, so "Use edited result" cannot save a merge
        // under a different path.
        _files.Activated += (_, _) => { _editingPath = _editingSnapshot = null; _left.Value = _right.Value = _merged.Value = ""; DescribeSelection(); UpdateReadiness(); };
    }

    /// <summary>
    /// Errors from the first refresh do not escape this async void method, because RunAsync catches
    /// them and shows them in the status line.
    /// </summary>
    public async void ShowCentered() { Center(); MakeKeyAndOrderFront(null); NSApplication.SharedApplication.ActivateIgnoringOtherApps(true); await RunAsync(RefreshAsync); }
    static NSTextField Label(CGRect frame, string value) { var l = new NSTextField(frame); l.StringValue = value; l.Editable = false; l.Bordered = false; l.DrawsBackground = false; l.UsesSingleLineMode = false; l.LineBreakMode = NSLineBreakMode.ByWordWrapping; return l; }
    NSTextView Editor(CGRect frame, bool editable) {
        // The text view is 20 points narrower than its scroll view so that the vertical scroller
        // fits.
        var tv = new NSTextView(new CGRect(0, 0, frame.Width - 20, frame.Height)) { Editable = editable, Selectable = true };
        tv.Font = NSFont.MonospacedSystemFont(12, NSFontWeight.Regular);
        var scroll = new NSScrollView(frame) { HasVerticalScroller = true, HasHorizontalScroller = true, BorderType = NSBorderType.BezelBorder, DocumentView = tv };
        ContentView!.AddSubview(scroll); return tv;
    }
    /// <summary>
    /// Each click goes through RunAsync, so only one action runs at a time.
    /// </summary>
    void AddButton(CGRect frame, string title, Func<Task> action) { var b = new NSButton(frame) { Title = title, BezelStyle = NSBezelStyle.Rounded }; b.Activated += async (_, _) => await RunAsync(action); _buttons.Add(b); ContentView!.AddSubview(b); }

    async Task RunAsync(Func<Task> action) {
        // A click that arrives while another action runs is dropped, not queued.
        if (_busy) return;
        _busy = true; foreach (var b in _buttons) b.Enabled = false; _merged.Editable = false; _files.Enabled = _leftDevice.Enabled = _rightDevice.Enabled = false;
        var closeButton = StandardWindowButton(NSWindowButton.CloseButton); if (closeButton != null) closeButton.Enabled = false;
        // Any exception becomes the status text; state the action changed before throwing is kept,
        // such as CompareAsync's cleared editing fields.
        try { await action(); } catch (Exception ex) { _status.StringValue = ex.Message; }
        finally {
            _busy = false;
            // SelectedPath is non-null only when _review is set, so the _review! in the compare
            // rule is only reached with a review present.
            foreach (var b in _buttons)
                b.Enabled = b.Title switch {
                    "Apply choices and start sync" => _review is { } rev && SyncReviewProgress.For(rev, _choices.Keys).CanApply,
                    "Compare selected file" => SelectedPath is not null && _review!.Devices.Any(d => d.IsAvailable),
                    "Use left device copy" or "Use right device copy" => SelectedPath is not null && _review?.IsComplete == true,
                    "Use edited result" => _editingPath is not null && _editingSnapshot is not null && _review?.IsComplete == true,
                    _ => true
                };
            _files.Enabled = _leftDevice.Enabled = _rightDevice.Enabled = true;
            // This runs after the switch and recomputes the state of "Use edited result" and
            // "Apply choices" itself, so its rules are the ones that take effect for those two
            // buttons.
            UpdateReadiness();
            if (closeButton != null) closeButton.Enabled = true;
        }
    }

    void UpdateReadiness() {
        // The merged editor accepts typing only when idle, with every device reviewed and a
        // comparison open.
        var compareOpen = !_busy && _review?.IsComplete == true && _editingPath is not null && _editingSnapshot is not null;
        _merged.Editable = compareOpen;
        foreach (var button in _buttons) {
            if (button.Title == "Use edited result") button.Enabled = compareOpen;
            if (button.Title == "Apply choices and start sync") button.Enabled = !_busy && _review is not null && SyncReviewProgress.For(_review, _choices.Keys).CanApply;
        }
        if (_review is not null) _readiness.StringValue = SyncReviewProgress.For(_review, _choices.Keys).Guidance;
    }

    async Task RefreshAsync() {
        // A refresh throws away every choice made so far, merges included.
        _review = null; _choices.Clear(); _editingPath = _editingSnapshot = null; _readiness.StringValue = "Step 1: Waiting for every selected device to respond…";
        _files.RemoveAllItems(); _leftDevice.RemoveAllItems(); _rightDevice.RemoveAllItems();
        _left.Value = _right.Value = _merged.Value = ""; _status.StringValue = "Reading fingerprints from every selected device…";
        // Progress messages are shown only while an action is running, so a late report cannot
        // overwrite the final status.
        var progress = new Progress<string>(message => { if (_busy) _status.StringValue = message; });
        var review = await Task.Run(() => _service.BeginReviewAsync(_rootId, default, progress));
        foreach (var path in review.Paths) {
            _files.AddItem(path + (review.Differs(path) ? " — needs a choice" : " — identical"));
            // When every copy is the same, the first device's copy is recorded as the choice, so
            // the user does not need to decide.
            if (!review.Differs(path)) _choices[path] = new(review.Devices[0].DeviceId, null);
        }
        // Device pop-up indexes are positions in this list of available devices; ChooseAsync and
        // CompareAsync rebuild the same filtered list to turn an index back into a device.
        var available = review.Devices.Where(d => d.IsAvailable).ToArray();
        foreach (var device in available) { _leftDevice.AddItem(device.DisplayName); _rightDevice.AddItem(device.DisplayName); }
        var owner = _service.Roots().Single(r => r.RootId == _rootId).OwnerDeviceId;
        if (available.Length > 0) {
            // The left pop-up defaults to the root's owner; if the owner is not available,
            // FindIndex returns -1 and Math.Max turns that into 0.
            _leftDevice.SelectItem(Math.Max(0, Array.FindIndex(available, d => d.DeviceId == owner)));
            // For example, if the owner sits at index 0 of three devices, right picks 1; if the
            // owner is at index 2, right picks 0; with a single device both are 0.
            _rightDevice.SelectItem(_leftDevice.IndexOfSelectedItem == 0 && available.Length > 1 ? 1 : 0);
        }
        // The review is stored only after the pop-ups are filled, so SelectedPath stays null while
        // they are being built.
        _review = review;
        _status.StringValue = $"{available.Length} of {review.Devices.Count} devices ready.";
        DescribeSelection();
    }

    /// <summary>
    /// Pop-up items were added in review.Paths order, so the selected index is also the path index.
    /// </summary>
    string? SelectedPath => _review is not null && _files.IndexOfSelectedItem >= 0 ? _review.Paths[(int)_files.IndexOfSelectedItem] : null;
    void DescribeSelection() {
        if (_review is null) return;
        // While any device has not responded, the status lists each missing device with its error
        // instead of file details.
        if (!_review.IsComplete) { _status.StringValue = "Compare available copies. Starting sync is blocked until all devices are reviewed. "
            + string.Join("; ", _review.Devices.Where(d => !d.IsAvailable).Select(d => d.DisplayName + ": " + d.Error)); return; }
        if (SelectedPath is not { } path) return;
        _status.StringValue = string.Join("; ", _review.Devices.Select(d => {
            var c = _review.Copy(d.DeviceId, path);
            // A null Sha256 marks a device with no copy. The remaining count is paths minus
            // decided paths: for example, 10 paths, 7 identical and 1 picked leaves 2.
            return d.DisplayName + ": " + (c.Sha256 is null ? "missing (choosing it removes this file)" : $"{c.SizeBytes:N0} bytes · {DateTimeOffset.FromUnixTimeMilliseconds(c.ModifiedUtcMs).LocalDateTime:g}");
        })) + $". {_review.Paths.Count - _choices.Count} files still need a choice.";
    }

    /// <summary>
    /// Runs synchronously and returns a finished task only so that it fits the Func&lt;Task&gt;
    /// button signature.
    /// </summary>
    Task ChooseAsync(NSPopUpButton selector) {
        if (_review is not null && SelectedPath is { } path) { if (selector.IndexOfSelectedItem < 0) return Task.CompletedTask;
            var available = _review.Devices.Where(d => d.IsAvailable).ToArray();
            var device = available[selector.IndexOfSelectedItem];
            // Overwrites any earlier choice for this path, including a saved merge.
            _choices[path] = new SyncReviewChoice(device.DeviceId, null);
            _status.StringValue = $"Selected {device.DisplayName} for {path}. {_review.Paths.Count - _choices.Count} files still need a choice.";
        }
        return Task.CompletedTask;
    }

    async Task CompareAsync() {
        if (_review is not { } review || SelectedPath is not { } path) return;
        // Clearing first means a failed or cancelled comparison leaves no stale merge to save.
        _editingPath = _editingSnapshot = null;
        if (_leftDevice.IndexOfSelectedItem < 0 || _rightDevice.IndexOfSelectedItem < 0) return;
        var available = _review.Devices.Where(d => d.IsAvailable).ToArray();
        var leftId = available[_leftDevice.IndexOfSelectedItem].DeviceId;
        var rightId = available[_rightDevice.IndexOfSelectedItem].DeviceId;
        _status.StringValue = "Downloading verified comparison copies…";

        // A device without a copy yields empty text and no file. Copies over 2 MiB (2,097,152
        // bytes) are refused before download. Strict UTF-8 decoding throws on invalid bytes, and a
        // NUL character is treated as binary.
        async Task<(string Text, string? File)> Ready(string id) {
            if (review.Copy(id, path).Sha256 is null) return ("", null);
            if (review.Copy(id, path).SizeBytes > 2 * 1024 * 1024) throw new IOException("This file is too large for the built-in editor. Choose a whole device copy.");
            var file = await _service.DownloadReviewCopyAsync(review, id, path);
            var text = await File.ReadAllTextAsync(file, new System.Text.UTF8Encoding(false, true));
            if (text.Contains('\0')) throw new IOException("This is a binary file. Choose a whole device copy.");
            return (text, file);
        }
        // Both copies are fetched one after the other on a worker thread, left first.
        var (left, right) = await Task.Run(async () => (await Ready(leftId), await Ready(rightId)));

        // The merge starts from the left text when the left copy exists, otherwise from the right
        // text, which is empty if both are missing.
        _left.Value = left.Text; _right.Value = right.Text; _merged.Value = left.File is not null ? left.Text : right.Text;
        // If neither device has the file, the snapshot stays null and "Use edited result" remains
        // disabled.
        _editingSnapshot = left.File ?? right.File; _editingPath = path;
        _status.StringValue = review.IsComplete
            ? "Compare the two copies. Choose a device copy, or edit the merged result and click ‘Use edited result’."
            : "This comparison is read-only until every selected device responds. See the device details above.";
    }

    async Task SaveMergeAsync() {
        if (_editingSnapshot is null || _editingPath is null) throw new IOException("Compare a file first.");
        // The merge is written next to the downloaded snapshot under a random name, UTF-8 without
        // a byte-order mark.
        var path = Path.Combine(Path.GetDirectoryName(_editingSnapshot)!, "merged-" + Guid.NewGuid().ToString("N"));
        await File.WriteAllTextAsync(path, _merged.Value, new System.Text.UTF8Encoding(false));
        // A null device id with a file path tells the service to use the edited contents.
        _choices[_editingPath] = new(null, path);
        _status.StringValue = "Merged result selected. Apply choices to reconcile devices and start sync.";
    }

    async Task ApplyAsync() {
        if (_review is null) return;
        // The service receives a snapshot of the choices, not the live dictionary.
        var choices = new Dictionary<string, SyncReviewChoice>(_choices);
        var review = _review;
        _status.StringValue = "Rechecking files, applying choices, and verifying parity…";
        await Task.Run(() => _service.ApplyReviewAsync(review, choices));
        // Clearing the review disables Apply and Compare when RunAsync finishes. Because
        // UpdateReadiness changes the readiness text only while a review exists, the message set
        // next stays on screen.
        _review = null;
        _status.StringValue = "All selected devices matched. Two-way sync is now active.";
        _readiness.StringValue = "Two-way sync is active. All selected devices matched the reviewed contents.";
    }
}
