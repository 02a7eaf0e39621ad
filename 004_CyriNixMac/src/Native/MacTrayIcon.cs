using AppKit;
using CoreGraphics;
using Foundation;

namespace CyriNix.Mac.Native;

/// <summary>
/// Template-monochrome tray spark. Drawn in code rather than shipped as a PNG so the
/// glyph stays crisp at every backing scale (1x/2x/3x) and adapts to light/dark
/// automatically via <see cref="NSImage.Template"/>.
/// </summary>
public static class MacTrayIcon
{
	/// <summary>
	/// Returns a new 18pt template NSImage. Caller takes ownership.
	/// </summary>
	public static NSImage Build()
	{
		var image = new NSImage(new CGSize(18, 18));
		image.LockFocus();
		NSColor.Black.SetStroke();
		NSColor.Black.SetFill();

		// Dots: diagonal NW->SE.
		FillCircle(3.2, 4.2, 0.85);
		FillCircle(4.4, 7.2, 0.85);
		FillCircle(6.6, 9.8, 0.85);

		// Mark: local translate/rotate goes through NSAffineTransform.Concat so it
		// stacks on the current transform instead of replacing it.
		NSGraphicsContext.CurrentContext?.SaveGraphicsState();
		var t = new NSAffineTransform();
		t.Translate(11.3f, 10.8f);
		t.RotateByDegrees(18f);
		t.Concat();

		// Oval body with two slots punched out by the even-odd fill.
		var lens = new NSBezierPath();
		lens.AppendPathWithOvalInRect(new CGRect(-4.0, -2.7, 8.0, 5.4));
		lens.AppendPathWithRect(new CGRect(-1.7, -2.2, 1.1, 4.4));
		lens.AppendPathWithRect(new CGRect(0.6, -2.2, 1.1, 4.4));
		lens.WindingRule = NSWindingRule.EvenOdd;
		lens.Fill();

		FillCircle(4.7, 0.4, 1.75);
		FillOval(-3.6, 2.1, 3.7, 2.5);
		FillOval(0.3, 2.3, 3.7, 2.5);

		NSGraphicsContext.CurrentContext?.RestoreGraphicsState();

		image.UnlockFocus();
		image.Template = true;
		return image;
	}

	private static void FillCircle(double cx, double cy, double r)
	{
		NSBezierPath.FromOvalInRect(new CGRect(cx - r, cy - r, r * 2, r * 2)).Fill();
	}

	private static void FillOval(double x, double y, double w, double h)
	{
		NSBezierPath.FromOvalInRect(new CGRect(x, y, w, h)).Fill();
	}
}
