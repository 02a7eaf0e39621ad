namespace CyriNix.Mac;

/// <summary>
/// One switch selects the distribution channel: false ships the unrestricted
/// direct-download build, true the sandboxed App Store build.
/// </summary>
internal static class MacDistribution
{
	public const bool IsAppStore = false;
}
