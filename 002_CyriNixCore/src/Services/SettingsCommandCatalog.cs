/*
 * Provides a fixed, ordered list of settings commands paired with the labels shown as quick
 * actions. The array order is the order in which entries appear, and the list is built once and
 * shared.
 */
namespace CyriNix.Core.Services;

public readonly record struct SettingsCommandDefinition(SettingsCommand Command, string Label);

public static class SettingsCommandCatalog
{
    public static IReadOnlyList<SettingsCommandDefinition> QuickActions { get; } =
    [
        new(SettingsCommand.ControlCenter, "Control Center"),
        new(SettingsCommand.QuickPaste, "Quick paste popup"),
        new(SettingsCommand.Transfers, "Files & transfers"),
        new(SettingsCommand.PairDevice, "Pair with another device"),
        new(SettingsCommand.FileSharing, "File sharing & MCP"),
        new(SettingsCommand.CheckForUpdates, "Check for updates"),
        new(SettingsCommand.About, "Learn about Lanverel")
    ];
}
