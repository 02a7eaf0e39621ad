/*
 * Shows one clipboard item in a read-only pane as a decoded image, a scrollable monospaced text
 * view or a centred message, with a one-line footer. ShowItem tries the image first, then the full
 * text, then a message chosen by whether the item is null and by its kind. ShowOnly then hides the
 * other panes. _shown holds the last item by reference, so a repeated call with the same object
 * does nothing. Every subview is placed once in the constructor and follows resizes through its
 * autoresizing mask.
 */
using CoreGraphics;
using Foundation;
using AppKit;
using CyriNix.Core.Clipboard;
using CyriNix.Core.Services;

namespace CyriNix.Mac.Views;

/// <summary>Read-only viewer for the clip selected in the history table: full text, or the actual image.</summary>
internal sealed class MacClipContentView : NSView
{
    private const double FooterHeight = 24;

    private readonly NSScrollView _textScroll;
    private readonly NSTextView _text;
    private readonly NSImageView _image;
    private readonly NSTextField _empty;
    private readonly NSTextField _footer;

    /// <summary>Identity of the clip currently on screen, to avoid re-decoding on selection jitter.</summary>
    private ClipboardItem? _shown;

    public MacClipContentView(CGRect frame) : base(frame)
    {
        AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

        // A 400×300 frame gives a 400×276 content area starting at y 24. Math.Max keeps the height
        // at 0 when the frame is shorter than the footer.
        var contentRect = new CGRect(0, FooterHeight, frame.Width, Math.Max(0, frame.Height - FooterHeight));

        // The text view pairs with its scroller exactly like AppKit's scrollableTextView() helper.
        _text = new NSTextView(new CGRect(0, 0, contentRect.Width, contentRect.Height))
        {
            Editable = false,
            Selectable = true,
            RichText = false,
            Font = NSFont.MonospacedSystemFont(12, NSFontWeight.Regular),
            TextContainerInset = new CGSize(8, 8),
            VerticallyResizable = true,
            HorizontallyResizable = false,
            MinSize = new CGSize(0, contentRect.Height),
            MaxSize = new CGSize(nfloat.MaxValue, nfloat.MaxValue),
            AutoresizingMask = NSViewResizingMask.WidthSizable,
        };
        // The container follows the view's width so lines wrap, and its unbounded height lets the
        // text view grow downward inside the scroller.
        _text.TextContainer.WidthTracksTextView = true;
        _text.TextContainer.Size = new CGSize(contentRect.Width, nfloat.MaxValue);

        _textScroll = new NSScrollView(contentRect)
        {
            HasVerticalScroller = true,
            HasHorizontalScroller = false,
            BorderType = NSBorderType.NoBorder,
            DocumentView = _text,
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
            Hidden = true,
        };
        AddSubview(_textScroll);

        // The image is inset 8 points on every side of the content area, so 400×276 becomes
        // 384×260 at (8, 32).
        _image = new NSImageView(new CGRect(8, contentRect.Y + 8,
                Math.Max(0, contentRect.Width - 16), Math.Max(0, contentRect.Height - 16)))
        {
            ImageScaling = NSImageScale.ProportionallyDown,
            ImageAlignment = NSImageAlignment.Center,
            ImageFrameStyle = NSImageFrameStyle.None,
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
            Hidden = true,
        };
        AddSubview(_image);

        // The x offset of 24 and the width reduced by 48 give equal side margins. The 80-point box
        // sits around half the content height, and the vertical margin flags keep it centred on
        // resize.
        _empty = new NSTextField(new CGRect(FooterHeight, contentRect.Height / 2 - 40,
                Math.Max(0, contentRect.Width - 48), 80))
        {
            Editable = false,
            Selectable = false,
            Bordered = false,
            DrawsBackground = false,
            Alignment = NSTextAlignment.Center,
            TextColor = NSColor.SecondaryLabel,
            Font = NSFont.SystemFontOfSize(13),
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin | NSViewResizingMask.MaxYMargin,
        };
        // Long hints break across several lines instead of being cut off on one line.
        _empty.Cell!.Wraps = true;
        _empty.Cell!.UsesSingleLineMode = false;
        AddSubview(_empty);

        _footer = MacTransferViews.Hint(string.Empty, 8, 4, Math.Max(0, frame.Width - 16), 16);
        _footer.LineBreakMode = NSLineBreakMode.TruncatingTail;
        _footer.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxYMargin;
        AddSubview(_footer);
    }

    /// <summary>Show the selected clip fully; <paramref name="emptyHint"/> when nothing is selected.</summary>
    public void ShowItem(ClipboardItem? item, string emptyHint = "Pick a clip to see everything that was copied.")
    {
        // Identity is by reference, so a new object with the same content is shown again. A null
        // item is never skipped, which lets the hint text change.
        if (item is not null && ReferenceEquals(item, _shown))
        {
            return;
        }

        _shown = item;

        // If the bytes fail to decode, the item falls through to the text path and then to a
        // message.
        if (item is not null && item.Kind == ClipboardKind.Image && item.Bytes is { Length: > 0 } png)
        {
            var image = TryDecode(png);
            if (image is not null)
            {
                _image.Image = image;
                // For example, a 1024×768 image adds "1,024 × 768 px" ahead of the size and the
                // origin device.
                var (pixelsWide, pixelsHigh) = PixelSize(image);
                _footer.StringValue = $"{pixelsWide:N0} × {pixelsHigh:N0} px  ·  {CyriNixDashboard.FormatSize(png.Length)}  ·  from {item.OriginDeviceName}";
                ShowOnly(_image);
                return;
            }
        }

        // The image is cleared so a hidden view does not keep the previous image.
        _image.Image = null;

        if (item is not null && ClipboardContent.FullText(item) is { } text)
        {
            // Identical text is left untouched, which keeps the user's scroll position and
            // selection. New text resets both to the top.
            if (!string.Equals(_text.Value, text, StringComparison.Ordinal))
            {
                _text.Value = text;
                _text.SetSelectedRange(new NSRange(0, 0));
                _text.ScrollRangeToVisible(new NSRange(0, 0));
            }

            // File clips report only a count of paths, and a null Files list counts as 0.
            _footer.StringValue = item.Kind == ClipboardKind.File
                ? $"{item.Files?.Count ?? 0:N0} file paths from {item.OriginDeviceName} (paths are on that device)"
                : ClipboardContent.TextStats(text);
            ShowOnly(_textScroll);
            return;
        }

        _empty.StringValue = item switch
        {
            null => emptyHint,
            { Kind: ClipboardKind.Blob } => $"{item.FileName ?? "File"} ({CyriNixDashboard.FormatSize(item.SizeBytes)}) was saved to the CyriNix downloads folder.",
            _ => "This clip has no previewable content.",
        };
        _footer.StringValue = string.Empty;
        ShowOnly(_empty);
    }

    private void ShowOnly(NSView visible)
    {
        _textScroll.Hidden = !ReferenceEquals(visible, _textScroll);
        _image.Hidden = !ReferenceEquals(visible, _image);
        _empty.Hidden = !ReferenceEquals(visible, _empty);
        // The footer is hidden only while the centred message is shown, although its text has
        // already been cleared.
        _footer.Hidden = ReferenceEquals(visible, _empty);
    }

    /// <summary>NSImage(data:) handles PNG/TIFF/JPEG/etc; null when the bytes are not a real image.</summary>
    private static NSImage? TryDecode(byte[] bytes)
    {
        try
        {
            var image = new NSImage(NSData.FromArray(bytes));
            // A zero-width or zero-height result is treated as not an image, and so is any
            // exception thrown during decoding.
            return image.Size.Width > 0 && image.Size.Height > 0 ? image : null;
        }
        catch
        {
            return null;
        }
    }

    private static (long W, long H) PixelSize(NSImage image)
    {
        // Uses the first representation's pixel dimensions. If there is no representation or its
        // pixel width is 0, it falls back to the point size truncated to whole numbers.
        var rep = image.Representations()?.OfType<NSImageRep>().FirstOrDefault();
        return rep is not null && rep.PixelsWide > 0
            ? (rep.PixelsWide, rep.PixelsHigh)
            : ((long)image.Size.Width, (long)image.Size.Height);
    }
}
