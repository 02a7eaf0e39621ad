/*
 * Plain data holder for a window's position, size, splitter distance and maximized state, with no
 * logic.
 */
namespace CyriNix.Core.Services;

public sealed class ControlCenterWindowLayout
{
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public int SplitterDistance { get; set; }
    public bool Maximized { get; set; }
}
