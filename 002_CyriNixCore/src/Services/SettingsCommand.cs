/*
 * Names the commands settings can ask for; None, the zero value, is what an unset command holds.
 */
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace CyriNix.Core.Services;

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
    About
}
