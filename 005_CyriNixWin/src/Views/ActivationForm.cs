/*
 * The Windows licence prompt, the counterpart of the Mac ActivationWindow: a key field prefilled
 * from the clipboard when it holds a key, a Buy button, a "Lost your key?" link and Activate. A
 * refused key shows its reason in red; an accepted one closes the form with DialogResult.OK, which
 * ActivationTrayContext takes as the cue to evaluate the licence again.
 */
using System.Diagnostics;
using CyriNix.Core.Licensing;

namespace CyriNix.Win.Views;

/// <summary>One input for the license key, with links to buy one or recover a lost one.</summary>
internal sealed class ActivationForm : Form
{
    private readonly string _dataDirectory;
    private readonly TextBox _keyField;
    private readonly Label _status;

    public ActivationForm(string dataDirectory)
    {
        _dataDirectory = dataDirectory;
        Text = "Activate CyriNix";
        ClientSize = new Size(560, 340);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;

        var buy = new Button { Text = "Buy CyriNix — $4.99", Bounds = new Rectangle(20, 112, 220, 32) };
        buy.Click += (_, _) => OpenUrl("https://vendor.example/cyrinix/buy");
        _keyField = new TextBox
        {
            Multiline = true,
            Bounds = new Rectangle(20, 178, 520, 66),
            Font = new Font(FontFamily.GenericMonospace, 9f),
            PlaceholderText = "PL1.…"
        };
        _status = new Label { ForeColor = Color.Red, Bounds = new Rectangle(20, 250, 520, 22) };
        var activate = new Button { Text = "Activate", Bounds = new Rectangle(20, 286, 120, 32) };
        activate.Click += (_, _) => TryActivate(_keyField.Text.Trim());
        var recover = new LinkLabel { Text = "Lost your key?", Bounds = new Rectangle(160, 294, 160, 22) };
        recover.LinkClicked += (_, _) => OpenUrl("https://vendor.example/cyrinix/license");
        Controls.AddRange(
        [
            new Label { Text = "CyriNix needs a license", Font = new Font(Font.FontFamily, 13f, FontStyle.Bold), Bounds = new Rectangle(20, 16, 520, 28) },
            new Label
            {
                Text = "One $4.99 license covers all of your own Macs and Windows PCs. Buy it on vendor.example, then paste the key below, or click “Activate” in your receipt email.",
                Bounds = new Rectangle(20, 52, 520, 52)
            },
            buy,
            new Label { Text = "License key", Bounds = new Rectangle(20, 156, 520, 18) },
            _keyField, _status, activate, recover
        ]);
        AcceptButton = activate;

        // Prefill from the clipboard when it looks like a license key.
        var clipboard = Clipboard.GetText().Trim();
        if (clipboard.StartsWith(CyriNixLicensing.KeyPrefix, StringComparison.Ordinal))
        {
            _keyField.Text = clipboard;
        }
    }

    /// <summary>Opens a web page in the default browser.</summary>
    public static void OpenUrl(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();

    private void TryActivate(string key)
    {
        var verification = CyriNixLicensing.Activate(_dataDirectory, key, null);
        if (!verification.IsValid)
        {
            _status.Text = verification.FailureReason ?? "That license key isn't valid.";
            return;
        }

        DialogResult = DialogResult.OK;
        Close();
    }
}
