/*
 * Defines the lowercase string keys that name release job products, operations (preflight, build,
 * publish) and target platforms.
 */
namespace CyriNix.Core.ReleaseJobs;

public static class ReleaseJobProducts
{
    public const string Talavine = "talavine";
    public const string CyriNix = "cyrinix";
    public const string Vibes = "vibes";
    /// <summary>
    /// Uses a hyphen, unlike the other single-word product keys.
    /// </summary>
    public const string TalavineMobile = "talavine-mobile";
}

public static class ReleaseJobOperations
{
    public const string Preflight = "preflight";
    public const string Build = "build";
    public const string Publish = "publish";
}

public static class ReleaseJobPlatforms
{
    public const string Mac = "mac";
    public const string Windows = "windows";
}
