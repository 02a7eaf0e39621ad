/*
 * Maps native Objective-C protocol and class names to the managed types that represent them, one
 * small stateless attribute class per type. The CoreImage classes derive from
 * ProtocolProxyAttribute. Their CreateObject passes a native handle v and a flag w unchanged into
 * the matching protocol wrapper, and their GetProtocolName returns the exact native protocol
 * string. The CoreLocation classes derive from NSObjectProxyAttribute. Their CreateObject builds a
 * managed NSObject subclass from a handle, and their GetClassHandle writes a flag through its ref
 * parameter and looks up the native class by name through Class.GetHandle. No class declares a
 * field, so the methods of any of them can be called in any order and any number of times.
 */
namespace CoreImage
{
    /// <summary>
    /// Each class is marked with an instance of its own attribute type, with no constructor
    /// arguments, so asking the class for attributes of that type returns the proxy itself.
    /// </summary>
    [ICIRandomGeneratorProtocol_Proxy]
	public sealed class ICIRandomGeneratorProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        /// <summary>
        /// Both arguments reach the wrapper constructor exactly as received. Nothing here checks v
        /// for zero or interprets w, so any validation belongs to the wrapper.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            // A new wrapper is constructed on every call and nothing is cached. Two calls with the
            // same handle therefore give two distinct managed objects.
            return new global::CoreImage.CIRandomGeneratorProtocolWrapper (v, w);
        }
        /// <summary>
        /// The returned string is the native protocol name, compared case by case, not the C# type
        /// name. Renaming the C# class does not change it.
        /// </summary>
        public override string GetProtocolName () {
            return "CIRandomGenerator";
        }
    }
}

namespace CoreImage
{
    /// <summary>
    /// The CoreImage proxies below repeat this shape with a different wrapper type and protocol
    /// string. When adding or editing one, the wrapper in CreateObject and the string in
    /// GetProtocolName must name the same protocol, because nothing in this code checks that they
    /// agree.
    /// </summary>
    [ICIRippleTransitionProtocol_Proxy]
	public sealed class ICIRippleTransitionProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            // The concrete wrapper is returned through the INativeObject return type, so callers
            // see only the interface. The specific wrapper type appears only inside this method.
            return new global::CoreImage.CIRippleTransitionProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // The string is a literal returned with no lookup, so this method cannot fail or give
            // a different answer from one call to the next.
            return "CIRippleTransition";
        }
    }
}

namespace CoreImage
{
    [ICIRoundedQRCodeGeneratorProtocol_Proxy]
	public sealed class ICIRoundedQRCodeGeneratorProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIRoundedQRCodeGeneratorProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // Only the full string counts. CIRoundedQRCodeGenerator, CIRoundedRectangleGenerator
            // and CIRoundedRectangleStrokeGenerator share a prefix but are three separate names,
            // each with its own wrapper.
            return "CIRoundedQRCodeGenerator";
        }
    }
}

namespace CoreImage
{
    [ICIRoundedRectangleGeneratorProtocol_Proxy]
	public sealed class ICIRoundedRectangleGeneratorProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIRoundedRectangleGeneratorProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // Differs from the stroke generator's name below only by the missing "Stroke", so a
            // slip in either literal would point a proxy at the other protocol.
            return "CIRoundedRectangleGenerator";
        }
    }
}

namespace CoreImage
{
    [ICIRoundedRectangleStrokeGeneratorProtocol_Proxy]
	public sealed class ICIRoundedRectangleStrokeGeneratorProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIRoundedRectangleStrokeGeneratorProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIRoundedRectangleStrokeGenerator";
        }
    }
}

namespace CoreImage
{
    [ICIRowAverageProtocol_Proxy]
	public sealed class ICIRowAverageProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            // Like every CreateObject among the protocol proxies, this cannot return null. It
            // returns the result of a constructor call, so any failure surfaces as an exception
            // from the wrapper constructor rather than as a null result.
            return new global::CoreImage.CIRowAverageProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIRowAverage";
        }
    }
}

namespace CoreImage
{
    [ICISaliencyMapProtocol_Proxy]
	public sealed class ICISaliencyMapProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CISaliencyMapProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // The wrapper is the protocol name with ProtocolWrapper appended. Every CoreImage
            // proxy here follows this pattern except the sRGB tone-curve one further down, whose
            // casing differs.
            return "CISaliencyMap";
        }
    }
}

namespace CoreImage
{
    [ICISepiaToneProtocol_Proxy]
	public sealed class ICISepiaToneProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CISepiaToneProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CISepiaTone";
        }
    }
}

namespace CoreImage
{
    [ICIShadedMaterialProtocol_Proxy]
	public sealed class ICIShadedMaterialProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            // Argument order matters: v is the first constructor argument and w the second.
            // Swapping them would not compile, because one is nint and the other bool.
            return new global::CoreImage.CIShadedMaterialProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIShadedMaterial";
        }
    }
}

namespace CoreImage
{
    [ICISharpenLuminanceProtocol_Proxy]
	public sealed class ICISharpenLuminanceProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CISharpenLuminanceProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CISharpenLuminance";
        }
    }
}

namespace CoreImage
{
    [ICISignedDistanceGradientFromRedMaskProtocol_Proxy]
	public sealed class ICISignedDistanceGradientFromRedMaskProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CISignedDistanceGradientFromRedMaskProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // The name is kept whole, with no shortening, because the string must equal the native
            // protocol name character for character.
            return "CISignedDistanceGradientFromRedMask";
        }
    }
}

namespace CoreImage
{
    [ICISixfoldReflectedTileProtocol_Proxy]
	public sealed class ICISixfoldReflectedTileProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CISixfoldReflectedTileProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // CISixfoldReflectedTile and CISixfoldRotatedTile, in the next class, differ in one
            // word and map to different wrappers. The twelvefold and triangle tile names further
            // down are separate entries too.
            return "CISixfoldReflectedTile";
        }
    }
}

namespace CoreImage
{
    [ICISixfoldRotatedTileProtocol_Proxy]
	public sealed class ICISixfoldRotatedTileProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CISixfoldRotatedTileProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CISixfoldRotatedTile";
        }
    }
}

namespace CoreImage
{
    [ICISmoothLinearGradientProtocol_Proxy]
	public sealed class ICISmoothLinearGradientProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CISmoothLinearGradientProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CISmoothLinearGradient";
        }
    }
}

namespace CoreImage
{
    [ICISobelGradientsProtocol_Proxy]
	public sealed class ICISobelGradientsProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            // The result is created fresh and handed back, so ownership of the new wrapper passes
            // entirely to the caller. This class keeps no reference to it.
            return new global::CoreImage.CISobelGradientsProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CISobelGradients";
        }
    }
}

namespace CoreImage
{
    [ICISpotColorProtocol_Proxy]
	public sealed class ICISpotColorProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CISpotColorProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CISpotColor";
        }
    }
}

namespace CoreImage
{
    [ICISpotLightProtocol_Proxy]
	public sealed class ICISpotLightProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CISpotLightProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // CISpotLight and CISpotColor, above, are distinct strings despite the shared "CISpot"
            // start, and each has its own wrapper.
            return "CISpotLight";
        }
    }
}

namespace CoreImage
{
    [ICISrgbToneCurveToLinearProtocol_Proxy]
	public sealed class ICISrgbToneCurveToLinearProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            // The wrapper type spells the middle part as Srgb, following C# naming.
            return new global::CoreImage.CISrgbToneCurveToLinearProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // The native name spells SRGB in capitals. Objective-C names are case sensitive, so
            // copying the C# casing into this string would name a protocol that differs from this
            // one.
            return "CISRGBToneCurveToLinear";
        }
    }
}

namespace CoreImage
{
    [ICIStarShineGeneratorProtocol_Proxy]
	public sealed class ICIStarShineGeneratorProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIStarShineGeneratorProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIStarShineGenerator";
        }
    }
}

namespace CoreImage
{
    [ICIStraightenProtocol_Proxy]
	public sealed class ICIStraightenProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIStraightenProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIStraighten";
        }
    }
}

namespace CoreImage
{
    [ICIStretchCropProtocol_Proxy]
	public sealed class ICIStretchCropProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIStretchCropProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIStretchCrop";
        }
    }
}

namespace CoreImage
{
    [ICIStripesGeneratorProtocol_Proxy]
	public sealed class ICIStripesGeneratorProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIStripesGeneratorProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIStripesGenerator";
        }
    }
}

namespace CoreImage
{
    [ICISunbeamsGeneratorProtocol_Proxy]
	public sealed class ICISunbeamsGeneratorProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CISunbeamsGeneratorProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CISunbeamsGenerator";
        }
    }
}

namespace CoreImage
{
    [ICISwipeTransitionProtocol_Proxy]
	public sealed class ICISwipeTransitionProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            // The body is identical to the other protocol proxies apart from the type constructed,
            // so a behaviour change meant for all of them has to be made in every class.
            return new global::CoreImage.CISwipeTransitionProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CISwipeTransition";
        }
    }
}

namespace CoreImage
{
    [ICISystemToneMapProtocol_Proxy]
	public sealed class ICISystemToneMapProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CISystemToneMapProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // The string is returned exactly, with no namespace or prefix added. Every CoreImage
            // name here is the bare protocol name.
            return "CISystemToneMap";
        }
    }
}

namespace CoreImage
{
    [ICITemperatureAndTintProtocol_Proxy]
	public sealed class ICITemperatureAndTintProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CITemperatureAndTintProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CITemperatureAndTint";
        }
    }
}

namespace CoreImage
{
    [ICITextImageGeneratorProtocol_Proxy]
	public sealed class ICITextImageGeneratorProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CITextImageGeneratorProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CITextImageGenerator";
        }
    }
}

namespace CoreImage
{
    [ICIThermalProtocol_Proxy]
	public sealed class ICIThermalProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            // Handle and flag pass straight through. This class adds no checks, conversion or
            // caching of its own.
            return new global::CoreImage.CIThermalProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIThermal";
        }
    }
}

namespace CoreImage
{
    [ICIToneCurveProtocol_Proxy]
	public sealed class ICIToneCurveProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIToneCurveProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIToneCurve";
        }
    }
}

namespace CoreImage
{
    [ICIToneMapHeadroomProtocol_Proxy]
	public sealed class ICIToneMapHeadroomProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIToneMapHeadroomProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIToneMapHeadroom";
        }
    }
}

namespace CoreImage
{
    [ICITorusLensDistortionProtocol_Proxy]
	public sealed class ICITorusLensDistortionProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CITorusLensDistortionProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CITorusLensDistortion";
        }
    }
}

namespace CoreImage
{
    [ICITransitionFilterProtocol_Proxy]
	public sealed class ICITransitionFilterProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CITransitionFilterProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // CITransitionFilter is a name in its own right, separate from the specific transition
            // names such as CIRippleTransition and CISwipeTransition above, and it gets its own
            // wrapper.
            return "CITransitionFilter";
        }
    }
}

namespace CoreImage
{
    [ICITriangleKaleidoscopeProtocol_Proxy]
	public sealed class ICITriangleKaleidoscopeProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CITriangleKaleidoscopeProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CITriangleKaleidoscope";
        }
    }
}

namespace CoreImage
{
    [ICITriangleTileProtocol_Proxy]
	public sealed class ICITriangleTileProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CITriangleTileProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CITriangleTile";
        }
    }
}

namespace CoreImage
{
    [ICITwelvefoldReflectedTileProtocol_Proxy]
	public sealed class ICITwelvefoldReflectedTileProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CITwelvefoldReflectedTileProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // Joins the sixfold tile names above as one more distinct whole string. Matching by
            // prefix would confuse these, so each stays complete.
            return "CITwelvefoldReflectedTile";
        }
    }
}

namespace CoreImage
{
    [ICITwirlDistortionProtocol_Proxy]
	public sealed class ICITwirlDistortionProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CITwirlDistortionProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CITwirlDistortion";
        }
    }
}

namespace CoreImage
{
    [ICIUnsharpMaskProtocol_Proxy]
	public sealed class ICIUnsharpMaskProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIUnsharpMaskProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIUnsharpMask";
        }
    }
}

namespace CoreImage
{
    [ICIVibranceProtocol_Proxy]
	public sealed class ICIVibranceProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIVibranceProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIVibrance";
        }
    }
}

namespace CoreImage
{
    [ICIVignetteEffectProtocol_Proxy]
	public sealed class ICIVignetteEffectProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIVignetteEffectProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // CIVignetteEffect and CIVignette, next, are separate names. Whole-name matching keeps
            // one from standing in for the other.
            return "CIVignetteEffect";
        }
    }
}

namespace CoreImage
{
    [ICIVignetteProtocol_Proxy]
	public sealed class ICIVignetteProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIVignetteProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIVignette";
        }
    }
}

namespace CoreImage
{
    [ICIVortexDistortionProtocol_Proxy]
	public sealed class ICIVortexDistortionProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIVortexDistortionProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIVortexDistortion";
        }
    }
}

namespace CoreImage
{
    [ICIWhitePointAdjustProtocol_Proxy]
	public sealed class ICIWhitePointAdjustProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIWhitePointAdjustProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            return "CIWhitePointAdjust";
        }
    }
}

namespace CoreImage
{
    [ICIXRayProtocol_Proxy]
	public sealed class ICIXRayProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIXRayProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // The capital R in XRay is part of the native name and must stay as written.
            return "CIXRay";
        }
    }
}

namespace CoreImage
{
    [ICIZoomBlurProtocol_Proxy]
	public sealed class ICIZoomBlurProtocol_Proxy : global::ObjCRuntime.ProtocolProxyAttribute
    {
        public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new global::CoreImage.CIZoomBlurProtocolWrapper (v, w);
        }
        public override string GetProtocolName () {
            // This is the last protocol proxy. The CoreLocation classes after it use
            // NSObjectProxyAttribute and return a class handle instead of a protocol name.
            return "CIZoomBlur";
        }
    }
}

namespace CoreLocation
{
    /// <summary>
    /// As with the protocol proxies, the class carries its own attribute. Here the base type is
    /// NSObjectProxyAttribute, which works with class handles rather than protocol names.
    /// </summary>
    [CLBeacon_Proxy]
    public sealed class CLBeacon_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        /// <summary>
        /// Unlike the protocol proxies there is no second flag. The result is typed as NSObject, so
        /// a caller that needs CLBeacon members must cast the returned object.
        /// </summary>
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLBeacon (v);
        }
        /// <summary>
        /// The ref parameter is assigned before returning, so whatever value the caller passed in
        /// is overwritten with false.
        /// </summary>
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // The handle is looked up by the Objective-C class name on every call, and nothing is
            // stored between calls. The string must match the native class name exactly.
            return global::ObjCRuntime.Class.GetHandle ("CLBeacon");
        }
    }
}

namespace CoreLocation
{
    [CLBeaconIdentityCondition_Proxy]
    public sealed class CLBeaconIdentityCondition_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLBeaconIdentityCondition (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // CLBeaconIdentityCondition, here, and CLBeaconIdentityConstraint, next, differ only
            // in their last word. Each resolves to its own native class and managed type.
            return global::ObjCRuntime.Class.GetHandle ("CLBeaconIdentityCondition");
        }
    }
}

namespace CoreLocation
{
    [CLBeaconIdentityConstraint_Proxy]
    public sealed class CLBeaconIdentityConstraint_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLBeaconIdentityConstraint (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return global::ObjCRuntime.Class.GetHandle ("CLBeaconIdentityConstraint");
        }
    }
}

namespace CoreLocation
{
    [CLBeaconRegion_Proxy]
    public sealed class CLBeaconRegion_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            // Like every CreateObject that calls a constructor here, this never returns null: it
            // either returns a new object or lets the constructor's exception propagate.
            return new global::CoreLocation.CLBeaconRegion (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return global::ObjCRuntime.Class.GetHandle ("CLBeaconRegion");
        }
    }
}

namespace CoreLocation
{
    [CLCircularGeographicCondition_Proxy]
    public sealed class CLCircularGeographicCondition_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLCircularGeographicCondition (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // The native class name and the managed type name are identical for this class, as for
            // most CoreLocation proxies here. The two delegate proxies further down are the
            // exceptions.
            return global::ObjCRuntime.Class.GetHandle ("CLCircularGeographicCondition");
        }
    }
}

namespace CoreLocation
{
    [CLCircularRegion_Proxy]
    public sealed class CLCircularRegion_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLCircularRegion (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return global::ObjCRuntime.Class.GetHandle ("CLCircularRegion");
        }
    }
}

namespace CoreLocation
{
    [CLCondition_Proxy]
    public sealed class CLCondition_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLCondition (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // Sets v to false and resolves the bare name, the same two steps every CoreLocation
            // proxy here performs apart from the nested delegate proxy.
            return global::ObjCRuntime.Class.GetHandle ("CLCondition");
        }
    }
}

namespace CoreLocation
{
    [CLFloor_Proxy]
    public sealed class CLFloor_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLFloor (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return global::ObjCRuntime.Class.GetHandle ("CLFloor");
        }
    }
}

namespace CoreLocation
{
    [CLGeocoder_Proxy]
    public sealed class CLGeocoder_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLGeocoder (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // A new CLGeocoder is made per CreateObject call and nothing is cached. Callers that
            // compare objects by reference will see distinct instances for the same handle.
            return global::ObjCRuntime.Class.GetHandle ("CLGeocoder");
        }
    }
}

namespace CoreLocation
{
    [CLHeading_Proxy]
    public sealed class CLHeading_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLHeading (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return global::ObjCRuntime.Class.GetHandle ("CLHeading");
        }
    }
}

namespace CoreLocation
{
    [CLLocation_Proxy]
    public sealed class CLLocation_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLLocation (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return global::ObjCRuntime.Class.GetHandle ("CLLocation");
        }
    }
}

namespace CoreLocation
{
    [CLLocationManager_Proxy]
    public sealed class CLLocationManager_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            // The managed CLLocationManager is created from the handle alone. The two delegate
            // proxies that follow are resolved through their own class names, not through this
            // one.
            return new global::CoreLocation.CLLocationManager (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return global::ObjCRuntime.Class.GetHandle ("CLLocationManager");
        }
    }
}

namespace CoreLocation__CLLocationManager
{
    /// <summary>
    /// This proxy lives in its own namespace, CoreLocation__CLLocationManager. The namespace is
    /// part of the full type name, so it does not clash with CLLocationManagerDelegate_Proxy below.
    /// </summary>
    [_CLLocationManagerDelegate_Proxy]
    public sealed class _CLLocationManagerDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            // This is the only CreateObject in this code that returns null, so no managed object
            // is ever produced from a handle through this proxy. Callers must handle a null
            // result.
            return null;
        }
        public override nint GetClassHandle (ref bool v)
        {
            // This is the only GetClassHandle here that sets its ref flag to true. Every other
            // CoreLocation proxy writes false.
            v = true;
            // The name joins the namespace, the class and the nested delegate name with
            // underscores instead of using a bare Objective-C name. The string must stay character
            // for character as written for the lookup to find the class.
            return global::ObjCRuntime.Class.GetHandle ("CoreLocation_CLLocationManager__CLLocationManagerDelegate");
        }
    }
}

namespace CoreLocation
{
    [CLLocationManagerDelegate_Proxy]
    public sealed class CLLocationManagerDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            // Unlike the nested delegate proxy above, this one builds a real managed object and
            // sets its flag to false, so the two delegate proxies are handled differently by
            // whoever reads them.
            return new global::CoreLocation.CLLocationManagerDelegate (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // The name carries a Microsoft_macOS__CoreLocation_ prefix rather than being the bare
            // CLLocationManagerDelegate. Changing it to the bare name would resolve a different
            // class.
            return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__CoreLocation_CLLocationManagerDelegate");
        }
    }
}

namespace CoreLocation
{
    [CLLocationSourceInformation_Proxy]
    public sealed class CLLocationSourceInformation_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLLocationSourceInformation (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return global::ObjCRuntime.Class.GetHandle ("CLLocationSourceInformation");
        }
    }
}

namespace CoreLocation
{
    [CLLocationUpdater_Proxy]
    public sealed class CLLocationUpdater_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLLocationUpdater (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // Back to the plain pattern: the managed type and the native class share the name
            // CLLocationUpdater, and the flag is cleared.
            return global::ObjCRuntime.Class.GetHandle ("CLLocationUpdater");
        }
    }
}

namespace CoreLocation
{
    [CLMonitor_Proxy]
    public sealed class CLMonitor_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLMonitor (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // CLMonitor, CLMonitorConfiguration and CLMonitoringEvent, below, are separate class
            // names. Each resolves to its own handle.
            return global::ObjCRuntime.Class.GetHandle ("CLMonitor");
        }
    }
}

namespace CoreLocation
{
    [CLMonitorConfiguration_Proxy]
    public sealed class CLMonitorConfiguration_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLMonitorConfiguration (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return global::ObjCRuntime.Class.GetHandle ("CLMonitorConfiguration");
        }
    }
}

namespace CoreLocation
{
    [CLMonitoringEvent_Proxy]
    public sealed class CLMonitoringEvent_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLMonitoringEvent (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // CLMonitoringEvent and CLMonitoringRecord, next, share the CLMonitoring prefix but
            // are different classes with different managed types.
            return global::ObjCRuntime.Class.GetHandle ("CLMonitoringEvent");
        }
    }
}

namespace CoreLocation
{
    [CLMonitoringRecord_Proxy]
    public sealed class CLMonitoringRecord_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            return new global::CoreLocation.CLMonitoringRecord (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return global::ObjCRuntime.Class.GetHandle ("CLMonitoringRecord");
        }
    }
}

namespace CoreLocation
{
    [CLPlacemark_Proxy]
    public sealed class CLPlacemark_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
    {
        public override global::Foundation.NSObject CreateObject (nint v)
        {
            // The last proxy in this code. Its CreateObject and GetClassHandle follow the plain
            // pattern: construct from the handle, clear the flag, look up the bare class name.
            return new global::CoreLocation.CLPlacemark (v);
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // Resolved by name on each call like the others. Adding a new CoreLocation type means
            // copying this class and changing both the constructed type and this string together.
            return global::ObjCRuntime.Class.GetHandle ("CLPlacemark");
        }
    }
}
