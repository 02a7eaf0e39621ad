/*
 * The tray application context. This part holds only the tray icon, which the activation tray
 * shares; the constructor (args, paths, headless) that creates and starts the host, the clipboard
 * monitor and the SendToLauncher listener comes with the host.
 */
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace CyriNix.Win;

/// <summary>The running app's tray: the host, its tray icon and menu.</summary>
internal sealed partial class TrayAppContext : ApplicationContext
{
    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(IntPtr handle);

    /// <summary>Draws the 32×32 CyriNix tray icon: a white "C" on a blue disc.</summary>
    public static Icon BuildTrayIcon()
    {
        using var bitmap = new Bitmap(32, 32);
        using (var graphics = Graphics.FromImage(bitmap))
        using (var disc = new SolidBrush(Color.FromArgb(0x1F, 0x6F, 0xD1)))
        using (var font = new Font("Segoe UI", 18f, FontStyle.Bold, GraphicsUnit.Pixel))
        using (var centred = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.FillEllipse(disc, 1, 1, 30, 30);
            graphics.DrawString("C", font, Brushes.White, new RectangleF(0, 0, 32, 32), centred);
        }

        // FromHandle does not own the handle; the clone does, so the original is destroyed here.
        var handle = bitmap.GetHicon();
        try
        {
            using var borrowed = Icon.FromHandle(handle);
            return (Icon)borrowed.Clone();
        }
        finally
        {
            DestroyIcon(handle);
        }
    }
}
