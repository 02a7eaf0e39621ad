/*
 * Shared helpers for building AppKit text fields and formatting display strings. The label-style
 * factories return non-editable, borderless, transparent NSTextFields that differ only in frame,
 * font and color. SetStatus updates one of these fields in place, and the two string helpers
 * convert shortcuts and byte counts into readable text.
 */
using AppKit;
using CoreGraphics;
using System;
using ObjCRuntime;

namespace CyriNix.Mac.Views
{
    internal static class MacTransferViews
    {
        /// <summary>
        /// Replaces substrings case-insensitively wherever they occur, e.g. "Ctrl+Alt+S" becomes
        /// "Control+Option+S".
        /// </summary>
        public static string ShortcutLabel(string sequence) => sequence
            .Replace("Ctrl", "Control", StringComparison.OrdinalIgnoreCase)
            .Replace("Alt", "Option", StringComparison.OrdinalIgnoreCase);

        public static NSTextField Label(string text, double x, double y, double width)
        {
            var label = new NSTextField(new CGRect(x, y, width, 20));
            label.StringValue = text;
            label.Editable = false; label.Bordered = false; label.DrawsBackground = false;
            label.Font = NSFont.SystemFontOfSize(12);
            return label;
        }

        public static NSTextField Bold(string text, double x, double y, double width)
        {
            var label = new NSTextField(new CGRect(x, y, width, 20));
            label.StringValue = text;
            label.Editable = false; label.Bordered = false; label.DrawsBackground = false;
            label.Font = NSFont.BoldSystemFontOfSize(13);
            return label;
        }

        public static NSTextField Hint(string text, double x, double y, double width, double height)
        {
            var label = new NSTextField(new CGRect(x, y, width, height));
            label.StringValue = text;
            label.Editable = false; label.Bordered = false; label.DrawsBackground = false;
            label.TextColor = NSColor.SecondaryLabel; label.Font = NSFont.SystemFontOfSize(11);
            return label;
        }

        public static NSTextField Status(double x, double y, double width, double height)
        {
            var field = new NSTextField(new CGRect(x, y, width, height));
            field.StringValue = string.Empty;
            field.Editable = false; field.Bordered = false; field.DrawsBackground = false;
            field.TextColor = NSColor.SecondaryLabel; field.Font = NSFont.SystemFontOfSize(12);
            return field;
        }

        /// <summary>
        /// No frame is given here, so size and position are left to whatever hosts the cell.
        /// </summary>
        public static NSTextField Cell(string text)
        {
            var cell = new NSTextField();
            cell.StringValue = text;
            cell.Editable = false; cell.Bordered = false; cell.DrawsBackground = false;
            cell.Font = NSFont.SystemFontOfSize(12);
            return cell;
        }

        /// <summary>
        /// Sets the color and the text together, so a status never shows new text in the previous
        /// color.
        /// </summary>
        public static void SetStatus(NSTextField target, string text, NSColor color)
        {
            target.TextColor = color;
            target.StringValue = text;
        }

        /// <summary>
        /// Uses 1024-based steps: below 1024 the value is whole bytes, then KB and MB with one
        /// decimal, then GB with two. For example, 1536 gives "1.5 KB" and 1073741824 gives "1.00
        /// GB". The current culture's decimal separator is used.
        /// </summary>
        public static string FormatSize(long bytes)
        {
            if (bytes < 1024L * 1024) return bytes < 1024 ? $"{bytes} B" : $"{bytes / 1024.0:F1} KB";
            return bytes < 1024L * 1024 * 1024 ? $"{bytes / 1048576.0:F1} MB" : $"{bytes / 1073741824.0:F2} GB";
        }
    }
}
