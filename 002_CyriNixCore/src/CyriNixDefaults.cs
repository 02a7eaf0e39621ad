/*
 * Holds fixed app settings and builds a tracked site link by adding a normalized path and escaped
 * query values to the site constant.
 */
using System;

namespace CyriNix.Core;

public static class CyriNixDefaults
{
    public const string ShowHistoryHotkey = "Ctrl+Alt+V";
    public const string LanverelSiteUrl = "https://lanverel.example";
    public const string CyriNixGettingStartedPath = "/cyrinix/start";

    public static string LanverelUrl(string medium, string campaign, string path = "/")
    {
        // A blank path becomes "/", and a missing leading slash is added, so "docs" becomes
        // "/docs".
        var normalizedPath = string.IsNullOrWhiteSpace(path) ? "/" : path.StartsWith('/') ? path : "/" + path;
        return $"{LanverelSiteUrl}{normalizedPath}?utm_source=cyrinix&utm_medium={Uri.EscapeDataString(medium)}&utm_campaign={Uri.EscapeDataString(campaign)}";
    }
}
