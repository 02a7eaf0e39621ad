/*
 * Registers the per-user "cyrinix:" URL protocol under HKCU\Software\Classes, pointing at this
 * executable. An activation link from the receipt email (e.g. cyrinix://activate?key=PL1.…) then
 * starts CyriNix with the link as its argument, where CyriNixLicensing.TryGetActivationKey finds
 * the key. Registry errors are swallowed, so a launch never fails on this.
 */
using Microsoft.Win32;

namespace CyriNix.Win.Native;

/// <summary>The per-user URL protocol that carries activation links to CyriNix.</summary>
internal static class WindowsProtocolRegistration
{
    public const string Scheme = "cyrinix";

    /// <summary>Writes (or refreshes) the protocol keys for the running executable.</summary>
    public static void EnsureRegistered()
    {
        try
        {
            var exe = Environment.ProcessPath ?? Path.Combine(AppContext.BaseDirectory, "CyriNix.exe");
            using var key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + Scheme);
            key.SetValue(string.Empty, "URL:CyriNix");
            key.SetValue("URL Protocol", string.Empty);
            using var icon = key.CreateSubKey("DefaultIcon");
            icon.SetValue(string.Empty, $"\"{exe}\",0");
            using var command = key.CreateSubKey(@"shell\open\command");
            command.SetValue(string.Empty, $"\"{exe}\" \"%1\"");
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or System.Security.SecurityException)
        {
            // Activation links just won't open CyriNix; a pasted key still works.
        }
    }
}
