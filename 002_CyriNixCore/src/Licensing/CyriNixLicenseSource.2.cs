namespace CyriNix.Core.Licensing;

/// <summary>Origin of entitlement (purchase vs. carried-over install vs. reserved MS Store).</summary>
public enum CyriNixLicenseSource
{
    None = 0,
    Purchased = 1,
    ExistingInstall = 2,
    StoreEdition = 3,
}
