/*
 * Names the possible sources of a licence; None is the enum's default value.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace CyriNix.Core.Licensing;

public enum CyriNixLicenseSource
{
    None,
    Purchased,
    ExistingInstall,
    StoreEdition
}
