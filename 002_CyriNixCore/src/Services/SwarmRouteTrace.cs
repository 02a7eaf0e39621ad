/*
 * Lists the platforms an update can target and the dashboard sections. Each enum defaults to its
 * first member, Windows and Clipboard respectively.
 */
using System.Threading.Channels;
using CyriNix.Core.Messaging;
using CyriNix.Core.Protocol;

namespace CyriNix.Core.Services;

public enum CyriNixUpdatePlatform
{
    Windows,
    WindowsArm64,
    Mac
}

public enum CyriNixDashboardSection
{
    Clipboard,
    Work,
    Transfers,
    Peers,
    Diagnostics,
    SyncedFiles
}
