/*
 * Maps native Objective-C classes and protocols from HealthKit, ImageCaptureCore and ImageKit to
 * the managed types that wrap them, with one sealed attribute class per mapping, each marked with
 * itself. Class mappings derive from NSObjectProxyAttribute. Their GetClassHandle writes the
 * user-type flag through its ref parameter and resolves the native class from a literal name
 * string. Their CreateObject turns a raw handle into the matching managed wrapper. Protocol
 * mappings derive from ProtocolProxyAttribute: GetProtocolName returns the native protocol name,
 * and CreateObject builds a wrapper that receives the caller's owns flag. No method here keeps or
 * shares state, so the calls do not depend on one another's order.
 */
using System;
using System.Runtime.CompilerServices;

namespace HealthKit {
/// <summary>
/// Links the native HKWorkoutBuilder class to HealthKit.HKWorkoutBuilder. The name string and the
/// constructed type are written separately and nothing here checks that they agree, so a rename
/// must change both.
/// </summary>
[HKWorkoutBuilder_Proxy]
public sealed class HKWorkoutBuilder_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public HKWorkoutBuilder_Proxy() { }

    /// <summary>
    /// Writes false into the caller's flag whatever it held on entry, marking the class as a
    /// framework class. It then returns the handle that ObjCRuntime.Class.GetHandle resolves for
    /// the literal name.
    /// </summary>
    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("HKWorkoutBuilder");
    }

    /// <summary>
    /// Wraps the raw pointer in a NativeHandle and hands it to the managed type's handle
    /// constructor. No ownership flag is passed, unlike the protocol proxies further down that
    /// forward owns.
    /// </summary>
    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new HealthKit.HKWorkoutBuilder (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Same shape as the builder mapping. The native name HKWorkoutConfiguration equals the managed
/// type name, so the string can be checked against the type at a glance.
/// </summary>
[HKWorkoutConfiguration_Proxy]
public sealed class HKWorkoutConfiguration_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public HKWorkoutConfiguration_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("HKWorkoutConfiguration");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new HealthKit.HKWorkoutConfiguration (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Maps HKWorkoutEffortRelationship. Its query class gets a separate mapping just below, so each
/// native class resolves to its own wrapper.
/// </summary>
[HKWorkoutEffortRelationship_Proxy]
public sealed class HKWorkoutEffortRelationship_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public HKWorkoutEffortRelationship_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("HKWorkoutEffortRelationship");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new HealthKit.HKWorkoutEffortRelationship (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Query class for effort relationships. A handle of this class produces an
/// HKWorkoutEffortRelationshipQuery and never the relationship type above, because each proxy names
/// exactly one type.
/// </summary>
[HKWorkoutEffortRelationshipQuery_Proxy]
public sealed class HKWorkoutEffortRelationshipQuery_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public HKWorkoutEffortRelationshipQuery_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("HKWorkoutEffortRelationshipQuery");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new HealthKit.HKWorkoutEffortRelationshipQuery (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Maps HKWorkoutEvent with the framework-class pattern: the flag is set to false and the handle is
/// wrapped directly.
/// </summary>
[HKWorkoutEvent_Proxy]
public sealed class HKWorkoutEvent_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public HKWorkoutEvent_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("HKWorkoutEvent");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new HealthKit.HKWorkoutEvent (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// The route, its builder and its query follow as three independent mappings. Changing one leaves
/// the other two untouched.
/// </summary>
[HKWorkoutRoute_Proxy]
public sealed class HKWorkoutRoute_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public HKWorkoutRoute_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("HKWorkoutRoute");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new HealthKit.HKWorkoutRoute (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Builder mapping for HKWorkoutRoute. The native name and the managed type name are identical.
/// </summary>
[HKWorkoutRouteBuilder_Proxy]
public sealed class HKWorkoutRouteBuilder_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public HKWorkoutRouteBuilder_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("HKWorkoutRouteBuilder");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new HealthKit.HKWorkoutRouteBuilder (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Query mapping for workout routes, built the same way as the effort relationship query above.
/// </summary>
[HKWorkoutRouteQuery_Proxy]
public sealed class HKWorkoutRouteQuery_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public HKWorkoutRouteQuery_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("HKWorkoutRouteQuery");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new HealthKit.HKWorkoutRouteQuery (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Maps the session class itself. Its delegate class and delegate protocol are mapped separately
/// right after it.
/// </summary>
[HKWorkoutSession_Proxy]
public sealed class HKWorkoutSession_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public HKWorkoutSession_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("HKWorkoutSession");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new HealthKit.HKWorkoutSession (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// The native class looked up here carries a Microsoft_macOS__HealthKit_ prefix instead of the bare
/// HKWorkoutSessionDelegate name, yet CreateObject still builds HealthKit.HKWorkoutSessionDelegate.
/// The bare name appears only in the protocol mapping further down.
/// </summary>
[HKWorkoutSessionDelegate_Proxy]
public sealed class HKWorkoutSessionDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public HKWorkoutSessionDelegate_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        // This string must match the prefixed native class name exactly. Dropping the prefix would
        // resolve a different name than the one this mapping pairs with the managed delegate
        // class.
        return ObjCRuntime.Class.GetHandle ("Microsoft_macOS__HealthKit_HKWorkoutSessionDelegate");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        // CreateObject returns an instance of the delegate class, not the protocol wrapper. The
        // protocol wrapper comes from IHKWorkoutSessionDelegate_Proxy instead.
        return new HealthKit.HKWorkoutSessionDelegate (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Maps HKWorkoutType, the last class mapping in the HealthKit namespace before the protocol
/// mappings.
/// </summary>
[HKWorkoutType_Proxy]
public sealed class HKWorkoutType_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public HKWorkoutType_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("HKWorkoutType");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new HealthKit.HKWorkoutType (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Protocol mapping. It has no class handle or user-type flag; it reports a protocol name and
/// returns an INativeObject wrapper instead of an NSObject subclass.
/// </summary>
[IHKLiveWorkoutBuilderDelegate_Proxy]
public sealed class IHKLiveWorkoutBuilderDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute
{
    public IHKLiveWorkoutBuilderDelegate_Proxy() { }

    /// <summary>
    /// Returned as is, with no namespace or prefix added, so it must equal the native protocol name
    /// character for character.
    /// </summary>
    public override string GetProtocolName ()
    {
        return "HKLiveWorkoutBuilderDelegate";
    }

    /// <summary>
    /// Passes owns through unchanged, so the caller decides whether the new
    /// HKLiveWorkoutBuilderDelegateWrapper owns the native reference. A new wrapper is built on
    /// every call and null is never returned.
    /// </summary>
    public override ObjCRuntime.INativeObject CreateObject (nint handle, bool owns)
    {
        return new HealthKit.HKLiveWorkoutBuilderDelegateWrapper (new ObjCRuntime.NativeHandle (handle), owns);
    }
}

/// <summary>
/// Pairs with HKWorkoutSessionDelegate_Proxy above. That mapping names the prefixed class and
/// builds HKWorkoutSessionDelegate; this one names the bare protocol and builds
/// HKWorkoutSessionDelegateWrapper.
/// </summary>
[IHKWorkoutSessionDelegate_Proxy]
public sealed class IHKWorkoutSessionDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute
{
    public IHKWorkoutSessionDelegate_Proxy() { }

    public override string GetProtocolName ()
    {
        return "HKWorkoutSessionDelegate";
    }

    public override ObjCRuntime.INativeObject CreateObject (nint handle, bool owns)
    {
        // As with every protocol mapping here, each call wraps the same handle in a fresh object.
        // Two calls with one handle give two distinct wrappers.
        return new HealthKit.HKWorkoutSessionDelegateWrapper (new ObjCRuntime.NativeHandle (handle), owns);
    }
}

}

namespace ImageCaptureCore {

/// <summary>
/// Maps ICCameraDevice. The namespace that follows, named after this class, holds its user-type
/// mappings.
/// </summary>
[ICCameraDevice_Proxy]
public sealed class ICCameraDevice_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICCameraDevice_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICCameraDevice");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICCameraDevice (new ObjCRuntime.NativeHandle (handle));
    }
}

}

namespace ImageCaptureCore__ICCameraDevice {

/// <summary>
/// User-type mapping. GetClassHandle sets the flag to true and CreateObject returns null, so this
/// proxy can identify the native class but never produces a managed object from a handle.
/// </summary>
[DidDownloadDataFromFileAction_Proxy]
public sealed class DidDownloadDataFromFileAction_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public DidDownloadDataFromFileAction_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        // True marks a native class defined for a managed type rather than by the framework. The
        // five proxies in this file that set true are also the only ones whose CreateObject
        // returns null.
        isUserType = true;
        // The name joins framework, owner class and nested type with underscores. It must match
        // the native class name exactly for the lookup to find it.
        return ObjCRuntime.Class.GetHandle ("ImageCaptureCore_ICCameraDevice_DidDownloadDataFromFileAction");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        // Callers get null for any handle, including a valid one, and must be ready for that
        // result.
        return null;
    }
}

/// <summary>
/// Same user-type pattern as the download action above, for a different native class name under the
/// same owner.
/// </summary>
[DidReadDataFromFileAction_Proxy]
public sealed class DidReadDataFromFileAction_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public DidReadDataFromFileAction_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        // Set to true, like its two siblings in this namespace.
        isUserType = true;
        return ObjCRuntime.Class.GetHandle ("ImageCaptureCore_ICCameraDevice_DidReadDataFromFileAction");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        // Null again, so no managed instance is created for this class through the proxy.
        return null;
    }
}

/// <summary>
/// Third user-type mapping under ICCameraDevice, following the same pattern of a true flag and a
/// null object.
/// </summary>
[DidSendPtpAction_Proxy]
public sealed class DidSendPtpAction_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public DidSendPtpAction_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = true;
        return ObjCRuntime.Class.GetHandle ("ImageCaptureCore_ICCameraDevice_DidSendPtpAction");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return null;
    }
}

}

namespace ImageCaptureCore {

/// <summary>
/// Delegate class mapping with the Microsoft_macOS__ImageCaptureCore_ prefix.
/// IICCameraDeviceDelegate_Proxy further down maps the bare protocol name to a wrapper type.
/// </summary>
[ICCameraDeviceDelegate_Proxy]
public sealed class ICCameraDeviceDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICCameraDeviceDelegate_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("Microsoft_macOS__ImageCaptureCore_ICCameraDeviceDelegate");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICCameraDeviceDelegate (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Same prefixed-name scheme for the download delegate class. Its protocol counterpart is
/// IICCameraDeviceDownloadDelegate_Proxy.
/// </summary>
[ICCameraDeviceDownloadDelegate_Proxy]
public sealed class ICCameraDeviceDownloadDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICCameraDeviceDownloadDelegate_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("Microsoft_macOS__ImageCaptureCore_ICCameraDeviceDownloadDelegate");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICCameraDeviceDownloadDelegate (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// ICCameraFile, ICCameraFolder and ICCameraItem each have their own mapping. A handle becomes
/// whatever type the chosen proxy names, so a handle passed through ICCameraItem_Proxy yields an
/// ICCameraItem even if the native object is a file.
/// </summary>
[ICCameraFile_Proxy]
public sealed class ICCameraFile_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICCameraFile_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICCameraFile");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICCameraFile (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Folder mapping, independent of the file and item mappings around it.
/// </summary>
[ICCameraFolder_Proxy]
public sealed class ICCameraFolder_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICCameraFolder_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICCameraFolder");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICCameraFolder (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Item mapping. Its CreateObject builds ImageCaptureCore.ICCameraItem and nothing more specific.
/// </summary>
[ICCameraItem_Proxy]
public sealed class ICCameraItem_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICCameraItem_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICCameraItem");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICCameraItem (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Maps ICDevice. ICCameraDevice above and ICScannerDevice below are mapped separately from it.
/// </summary>
[ICDevice_Proxy]
public sealed class ICDevice_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICDevice_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICDevice");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICDevice (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Maps the device browser class; its delegate class and protocol are mapped next and further down.
/// </summary>
[ICDeviceBrowser_Proxy]
public sealed class ICDeviceBrowser_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICDeviceBrowser_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICDeviceBrowser");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICDeviceBrowser (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Prefixed delegate class name again. The managed ICDeviceBrowserDelegate is built from the handle
/// without an owns flag.
/// </summary>
[ICDeviceBrowserDelegate_Proxy]
public sealed class ICDeviceBrowserDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICDeviceBrowserDelegate_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("Microsoft_macOS__ImageCaptureCore_ICDeviceBrowserDelegate");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICDeviceBrowserDelegate (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Device delegate class mapping; its protocol twin is IICDeviceDelegate_Proxy.
/// </summary>
[ICDeviceDelegate_Proxy]
public sealed class ICDeviceDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICDeviceDelegate_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("Microsoft_macOS__ImageCaptureCore_ICDeviceDelegate");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICDeviceDelegate (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Maps ICScannerBandData with the plain framework-class pattern.
/// </summary>
[ICScannerBandData_Proxy]
public sealed class ICScannerBandData_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICScannerBandData_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICScannerBandData");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICScannerBandData (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Scanner device mapping. The scanner's delegate follows with the prefixed naming.
/// </summary>
[ICScannerDevice_Proxy]
public sealed class ICScannerDevice_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICScannerDevice_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICScannerDevice");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICScannerDevice (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Prefixed name for the scanner delegate class. The bare ICScannerDeviceDelegate string appears
/// only in the protocol mapping.
/// </summary>
[ICScannerDeviceDelegate_Proxy]
public sealed class ICScannerDeviceDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICScannerDeviceDelegate_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("Microsoft_macOS__ImageCaptureCore_ICScannerDeviceDelegate");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICScannerDeviceDelegate (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// ICScannerFeature and the Boolean, Enumeration, Range and Template kinds after it each map to
/// their own managed type. Which one a handle becomes depends only on which proxy is used.
/// </summary>
[ICScannerFeature_Proxy]
public sealed class ICScannerFeature_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICScannerFeature_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICScannerFeature");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICScannerFeature (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Boolean feature kind, mapped like the base feature.
/// </summary>
[ICScannerFeatureBoolean_Proxy]
public sealed class ICScannerFeatureBoolean_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICScannerFeatureBoolean_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICScannerFeatureBoolean");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICScannerFeatureBoolean (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Enumeration feature kind.
/// </summary>
[ICScannerFeatureEnumeration_Proxy]
public sealed class ICScannerFeatureEnumeration_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICScannerFeatureEnumeration_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICScannerFeatureEnumeration");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICScannerFeatureEnumeration (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Range feature kind.
/// </summary>
[ICScannerFeatureRange_Proxy]
public sealed class ICScannerFeatureRange_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICScannerFeatureRange_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICScannerFeatureRange");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICScannerFeatureRange (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Template feature kind, the last of the feature mappings.
/// </summary>
[ICScannerFeatureTemplate_Proxy]
public sealed class ICScannerFeatureTemplate_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICScannerFeatureTemplate_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICScannerFeatureTemplate");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICScannerFeatureTemplate (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// ICScannerFunctionalUnit and its four specialised units each map separately, in the same way as
/// the feature kinds.
/// </summary>
[ICScannerFunctionalUnit_Proxy]
public sealed class ICScannerFunctionalUnit_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICScannerFunctionalUnit_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICScannerFunctionalUnit");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICScannerFunctionalUnit (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Document feeder unit.
/// </summary>
[ICScannerFunctionalUnitDocumentFeeder_Proxy]
public sealed class ICScannerFunctionalUnitDocumentFeeder_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICScannerFunctionalUnitDocumentFeeder_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICScannerFunctionalUnitDocumentFeeder");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICScannerFunctionalUnitDocumentFeeder (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Flatbed unit.
/// </summary>
[ICScannerFunctionalUnitFlatbed_Proxy]
public sealed class ICScannerFunctionalUnitFlatbed_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICScannerFunctionalUnitFlatbed_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICScannerFunctionalUnitFlatbed");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICScannerFunctionalUnitFlatbed (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Negative transparency unit.
/// </summary>
[ICScannerFunctionalUnitNegativeTransparency_Proxy]
public sealed class ICScannerFunctionalUnitNegativeTransparency_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICScannerFunctionalUnitNegativeTransparency_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICScannerFunctionalUnitNegativeTransparency");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICScannerFunctionalUnitNegativeTransparency (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Positive transparency unit, the last class mapping in this namespace before the protocol
/// mappings.
/// </summary>
[ICScannerFunctionalUnitPositiveTransparency_Proxy]
public sealed class ICScannerFunctionalUnitPositiveTransparency_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public ICScannerFunctionalUnitPositiveTransparency_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("ICScannerFunctionalUnitPositiveTransparency");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageCaptureCore.ICScannerFunctionalUnitPositiveTransparency (new ObjCRuntime.NativeHandle (handle));
    }
}

[IICCameraDeviceDelegate_Proxy]
public sealed class IICCameraDeviceDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute
{
    public IICCameraDeviceDelegate_Proxy() { }

    public override string GetProtocolName ()
    {
        return "ICCameraDeviceDelegate";
    }

    public override ObjCRuntime.INativeObject CreateObject (nint handle, bool owns)
    {
        // The owns flag goes straight into the wrapper constructor; this method neither retains
        // nor releases anything itself.
        return new ImageCaptureCore.ICCameraDeviceDelegateWrapper (new ObjCRuntime.NativeHandle (handle), owns);
    }
}

/// <summary>
/// Download delegate protocol. It pairs with the prefixed class mapping
/// ICCameraDeviceDownloadDelegate_Proxy above.
/// </summary>
[IICCameraDeviceDownloadDelegate_Proxy]
public sealed class IICCameraDeviceDownloadDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute
{
    public IICCameraDeviceDownloadDelegate_Proxy() { }

    public override string GetProtocolName ()
    {
        return "ICCameraDeviceDownloadDelegate";
    }

    public override ObjCRuntime.INativeObject CreateObject (nint handle, bool owns)
    {
        return new ImageCaptureCore.ICCameraDeviceDownloadDelegateWrapper (new ObjCRuntime.NativeHandle (handle), owns);
    }
}

/// <summary>
/// Browser delegate protocol, built the same way as the camera delegate protocols.
/// </summary>
[IICDeviceBrowserDelegate_Proxy]
public sealed class IICDeviceBrowserDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute
{
    public IICDeviceBrowserDelegate_Proxy() { }

    public override string GetProtocolName ()
    {
        return "ICDeviceBrowserDelegate";
    }

    public override ObjCRuntime.INativeObject CreateObject (nint handle, bool owns)
    {
        return new ImageCaptureCore.ICDeviceBrowserDelegateWrapper (new ObjCRuntime.NativeHandle (handle), owns);
    }
}

/// <summary>
/// Device delegate protocol. Its wrapper is ICDeviceDelegateWrapper.
/// </summary>
[IICDeviceDelegate_Proxy]
public sealed class IICDeviceDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute
{
    public IICDeviceDelegate_Proxy() { }

    public override string GetProtocolName ()
    {
        return "ICDeviceDelegate";
    }

    public override ObjCRuntime.INativeObject CreateObject (nint handle, bool owns)
    {
        return new ImageCaptureCore.ICDeviceDelegateWrapper (new ObjCRuntime.NativeHandle (handle), owns);
    }
}

/// <summary>
/// Scanner delegate protocol, the last mapping in ImageCaptureCore.
/// </summary>
[IICScannerDeviceDelegate_Proxy]
public sealed class IICScannerDeviceDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute
{
    public IICScannerDeviceDelegate_Proxy() { }

    public override string GetProtocolName ()
    {
        return "ICScannerDeviceDelegate";
    }

    public override ObjCRuntime.INativeObject CreateObject (nint handle, bool owns)
    {
        return new ImageCaptureCore.ICScannerDeviceDelegateWrapper (new ObjCRuntime.NativeHandle (handle), owns);
    }
}

}

namespace ImageKit {

/// <summary>
/// ImageKit begins with its protocol mappings. Each one returns the bare protocol name and builds a
/// Wrapper type, forwarding owns.
/// </summary>
[IIKCameraDeviceViewDelegate_Proxy]
public sealed class IIKCameraDeviceViewDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute
{
    public IIKCameraDeviceViewDelegate_Proxy() { }

    public override string GetProtocolName ()
    {
        return "IKCameraDeviceViewDelegate";
    }

    public override ObjCRuntime.INativeObject CreateObject (nint handle, bool owns)
    {
        return new ImageKit.IKCameraDeviceViewDelegateWrapper (new ObjCRuntime.NativeHandle (handle), owns);
    }
}

/// <summary>
/// Device browser view delegate protocol; the matching prefixed class mapping comes later in this
/// namespace.
/// </summary>
[IIKDeviceBrowserViewDelegate_Proxy]
public sealed class IIKDeviceBrowserViewDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute
{
    public IIKDeviceBrowserViewDelegate_Proxy() { }

    public override string GetProtocolName ()
    {
        return "IKDeviceBrowserViewDelegate";
    }

    public override ObjCRuntime.INativeObject CreateObject (nint handle, bool owns)
    {
        return new ImageKit.IKDeviceBrowserViewDelegateWrapper (new ObjCRuntime.NativeHandle (handle), owns);
    }
}

/// <summary>
/// Provider protocol rather than a delegate, but mapped in the same way.
/// IKFilterCustomUIProvider_Proxy below maps the prefixed class of the same name.
/// </summary>
[IIKFilterCustomUIProvider_Proxy]
public sealed class IIKFilterCustomUIProvider_Proxy : ObjCRuntime.ProtocolProxyAttribute
{
    public IIKFilterCustomUIProvider_Proxy() { }

    public override string GetProtocolName ()
    {
        return "IKFilterCustomUIProvider";
    }

    public override ObjCRuntime.INativeObject CreateObject (nint handle, bool owns)
    {
        return new ImageKit.IKFilterCustomUIProviderWrapper (new ObjCRuntime.NativeHandle (handle), owns);
    }
}

/// <summary>
/// Data-source protocols follow the same pattern as delegates: name string out, wrapper with the
/// caller's owns flag back.
/// </summary>
[IIKImageEditPanelDataSource_Proxy]
public sealed class IIKImageEditPanelDataSource_Proxy : ObjCRuntime.ProtocolProxyAttribute
{
    public IIKImageEditPanelDataSource_Proxy() { }

    public override string GetProtocolName ()
    {
        return "IKImageEditPanelDataSource";
    }

    public override ObjCRuntime.INativeObject CreateObject (nint handle, bool owns)
    {
        return new ImageKit.IKImageEditPanelDataSourceWrapper (new ObjCRuntime.NativeHandle (handle), owns);
    }
}

/// <summary>
/// Scanner device view delegate protocol. No class mapping for it appears in this namespace.
/// </summary>
[IIKScannerDeviceViewDelegate_Proxy]
public sealed class IIKScannerDeviceViewDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute
{
    public IIKScannerDeviceViewDelegate_Proxy() { }

    public override string GetProtocolName ()
    {
        return "IKScannerDeviceViewDelegate";
    }

    public override ObjCRuntime.INativeObject CreateObject (nint handle, bool owns)
    {
        return new ImageKit.IKScannerDeviceViewDelegateWrapper (new ObjCRuntime.NativeHandle (handle), owns);
    }
}

/// <summary>
/// Slideshow data source protocol, the last protocol mapping in ImageKit.
/// </summary>
[IIKSlideshowDataSource_Proxy]
public sealed class IIKSlideshowDataSource_Proxy : ObjCRuntime.ProtocolProxyAttribute
{
    public IIKSlideshowDataSource_Proxy() { }

    public override string GetProtocolName ()
    {
        return "IKSlideshowDataSource";
    }

    public override ObjCRuntime.INativeObject CreateObject (nint handle, bool owns)
    {
        return new ImageKit.IKSlideshowDataSourceWrapper (new ObjCRuntime.NativeHandle (handle), owns);
    }
}

/// <summary>
/// Framework view class IKCameraDeviceView. Its nested user type is mapped in the namespace that
/// follows.
/// </summary>
[IKCameraDeviceView_Proxy]
public sealed class IKCameraDeviceView_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public IKCameraDeviceView_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("IKCameraDeviceView");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageKit.IKCameraDeviceView (new ObjCRuntime.NativeHandle (handle));
    }
}

}

namespace ImageKit__IKCameraDeviceView {

/// <summary>
/// User-type mapping with a leading underscore in the managed name. The native name repeats it as a
/// double underscore between IKCameraDeviceView and the nested type name.
/// </summary>
[_IKCameraDeviceViewDelegate_Proxy]
public sealed class _IKCameraDeviceViewDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public _IKCameraDeviceViewDelegate_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        // True, so this class counts as defined for a managed type, matching the three
        // ImageCaptureCore user types above.
        isUserType = true;
        return ObjCRuntime.Class.GetHandle ("ImageKit_IKCameraDeviceView__IKCameraDeviceViewDelegate");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        // Returns null like every user-type mapping here; no managed object comes from this proxy.
        return null;
    }
}

}

namespace ImageKit {

/// <summary>
/// Prefixed class mapping for the camera view delegate. It is distinct from both the underscore
/// user type above and the protocol mapping IIKCameraDeviceViewDelegate_Proxy.
/// </summary>
[IKCameraDeviceViewDelegate_Proxy]
public sealed class IKCameraDeviceViewDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public IKCameraDeviceViewDelegate_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("Microsoft_macOS__ImageKit_IKCameraDeviceViewDelegate");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageKit.IKCameraDeviceViewDelegate (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Framework view class IKDeviceBrowserView, followed by its own nested user-type namespace.
/// </summary>
[IKDeviceBrowserView_Proxy]
public sealed class IKDeviceBrowserView_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public IKDeviceBrowserView_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("IKDeviceBrowserView");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageKit.IKDeviceBrowserView (new ObjCRuntime.NativeHandle (handle));
    }
}

}

namespace ImageKit__IKDeviceBrowserView {

/// <summary>
/// Second ImageKit user type, with the same underscore naming and null result as the camera view
/// one.
/// </summary>
[_IKDeviceBrowserViewDelegate_Proxy]
public sealed class _IKDeviceBrowserViewDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public _IKDeviceBrowserViewDelegate_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        // Set to true; this is the last of the five user-type mappings in this file.
        isUserType = true;
        return ObjCRuntime.Class.GetHandle ("ImageKit_IKDeviceBrowserView__IKDeviceBrowserViewDelegate");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        // Null for every handle, so callers cannot obtain an instance through this proxy.
        return null;
    }
}

}

namespace ImageKit {

/// <summary>
/// Prefixed class mapping for the browser view delegate; its protocol mapping is
/// IIKDeviceBrowserViewDelegate_Proxy above.
/// </summary>
[IKDeviceBrowserViewDelegate_Proxy]
public sealed class IKDeviceBrowserViewDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public IKDeviceBrowserViewDelegate_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("Microsoft_macOS__ImageKit_IKDeviceBrowserViewDelegate");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageKit.IKDeviceBrowserViewDelegate (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Filter browser panel, mapped with the plain framework-class pattern.
/// </summary>
[IKFilterBrowserPanel_Proxy]
public sealed class IKFilterBrowserPanel_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public IKFilterBrowserPanel_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("IKFilterBrowserPanel");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageKit.IKFilterBrowserPanel (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Filter browser view, mapped the same way as the panel.
/// </summary>
[IKFilterBrowserView_Proxy]
public sealed class IKFilterBrowserView_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public IKFilterBrowserView_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("IKFilterBrowserView");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageKit.IKFilterBrowserView (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// A provider class, not a delegate, that still uses the Microsoft_macOS__ImageKit_ prefix. The
/// protocol of the same bare name is mapped separately, so both strings must stay in step with
/// their own managed types.
/// </summary>
[IKFilterCustomUIProvider_Proxy]
public sealed class IKFilterCustomUIProvider_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public IKFilterCustomUIProvider_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("Microsoft_macOS__ImageKit_IKFilterCustomUIProvider");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageKit.IKFilterCustomUIProvider (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Filter UI view, a plain framework class mapping.
/// </summary>
[IKFilterUIView_Proxy]
public sealed class IKFilterUIView_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public IKFilterUIView_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("IKFilterUIView");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageKit.IKFilterUIView (new ObjCRuntime.NativeHandle (handle));
    }
}

/// <summary>
/// Image browser cell, the last mapping in the file. The native and managed names are identical,
/// and the handle is wrapped directly without an owns flag.
/// </summary>
[IKImageBrowserCell_Proxy]
public sealed class IKImageBrowserCell_Proxy : ObjCRuntime.NSObjectProxyAttribute
{
    public IKImageBrowserCell_Proxy() { }

    public override nint GetClassHandle (ref bool isUserType)
    {
        isUserType = false;
        return ObjCRuntime.Class.GetHandle ("IKImageBrowserCell");
    }

    public override Foundation.NSObject? CreateObject (nint handle)
    {
        return new ImageKit.IKImageBrowserCell (new ObjCRuntime.NativeHandle (handle));
    }
}

}
