/*
 * Enums for settings: clipboard auto-delete timing, settings commands, dashboard sections and
 * update platforms.
 */
namespace CyriNix.Core.Services;

public enum AutoDeleteMode
{
    Never = 0,
    OnLaunch = 1,
    AfterDay = 2,
    After10Days = 3,
    After30Days = 4,
    After90Days = 5,
}

public enum SettingsCommand
{
    None,
    ControlCenter,
    QuickPaste,
    ClearClipboardHistory,
    PairDevice,
    Transfers,
    FileSharing,
    CheckForUpdates,
    About,
}

public enum CyriNixDashboardSection
{
    Clipboard,
    Work,
    Transfers,
    Peers,
    Diagnostics,
    SyncedFiles,
}

public enum CyriNixUpdatePlatform
{
    /// <summary>
    /// Values are implicit, so Windows is 0, WindowsArm64 is 1 and Mac is 2.
    /// </summary>
    Windows, WindowsArm64, Mac,
}
