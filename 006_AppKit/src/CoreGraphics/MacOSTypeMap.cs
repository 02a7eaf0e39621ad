/*
 * Defines one sealed proxy attribute per native wrapper type across CoreGraphics, CoreHaptics and
 * CoreImage, and marks each proxy class with its own attribute. Each proxy overrides CreateObject
 * to build one specific wrapper from a nint and a bool, forwarding both unchanged to that
 * wrapper's (nint, bool) constructor. A public parameterless constructor in each class lets it be
 * applied as a bare [Name] attribute. The proxies share no state and need no call order. A caller
 * holding a proxy instance, such as one read back from the class's own custom attributes, can call
 * CreateObject as often as it likes and gets a new wrapper each time.
 */
using System;
using ObjCRuntime;

namespace CoreGraphics {
	/// <summary>
	/// CGColorSpace_Proxy carries its own attribute, so asking this class for its custom attributes
	/// yields an instance of itself, ready to have CreateObject called on it.
	/// </summary>
	[CGColorSpace_Proxy]
	public sealed class CGColorSpace_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// The empty public constructor is what the argument-less [CGColorSpace_Proxy] usage above
		/// binds to; giving it required parameters would make that usage fail to compile.
		/// </summary>
		public CGColorSpace_Proxy () {}
		/// <summary>
		/// Passes v and w straight through in the order the CGColorSpace constructor takes them.
		/// The result is typed as INativeObject, so callers must cast to CGColorSpace to reach
		/// members that are not on the interface.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CGColorSpace (v, w);
	}
	/// <summary>
	/// Because the class is sealed, an attribute read back from CGContext_Proxy is exactly this
	/// type. Its CreateObject is therefore this override, and no subclass can change what gets
	/// built.
	/// </summary>
	[CGContext_Proxy]
	public sealed class CGContext_Proxy : INativeObjectProxyAttribute {
		public CGContext_Proxy () {}
		/// <summary>
		/// A new CGContext is allocated on every call, so two calls with the same v give two
		/// distinct objects; nothing here looks up or reuses an earlier one.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CGContext (v, w);
	}
	[CGDataConsumer_Proxy]
	public sealed class CGDataConsumer_Proxy : INativeObjectProxyAttribute {
		public CGDataConsumer_Proxy () {}
		/// <summary>
		/// No check is made on v, including a zero value, before it reaches the CGDataConsumer
		/// constructor, so any handling of such a value happens only there.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CGDataConsumer (v, w);
	}
	/// <summary>
	/// CGDataProvider_Proxy shows the full shape to copy when adding a wrapper: a self-applied
	/// attribute, a public parameterless constructor, and a CreateObject override naming the one
	/// target type.
	/// </summary>
	[CGDataProvider_Proxy]
	public sealed class CGDataProvider_Proxy : INativeObjectProxyAttribute {
		public CGDataProvider_Proxy () {}
		/// <summary>
		/// Changing the target type means editing only this new expression; the proxy's class name
		/// and its attribute line stay as they are.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CGDataProvider (v, w);
	}
	/// <summary>
	/// Each proxy maps to exactly one wrapper type, fixed at compile time. CGEvent_Proxy always
	/// produces CGEvent and never CGEventSource, even though the names overlap.
	/// </summary>
	[CGEvent_Proxy]
	public sealed class CGEvent_Proxy : INativeObjectProxyAttribute {
		public CGEvent_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CGEvent (v, w);
	}
	/// <summary>
	/// CGEventSource_Proxy is a separate class from CGEvent_Proxy above. Nothing in this file
	/// chooses between them; the caller picks the proxy and so the type it gets back.
	/// </summary>
	[CGEventSource_Proxy]
	public sealed class CGEventSource_Proxy : INativeObjectProxyAttribute {
		public CGEventSource_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CGEventSource (v, w);
	}
	/// <summary>
	/// CGFont_Proxy holds no fields, so a single instance can serve any number of CreateObject
	/// calls, in any order and for any handle.
	/// </summary>
	[CGFont_Proxy]
	public sealed class CGFont_Proxy : INativeObjectProxyAttribute {
		public CGFont_Proxy () {}
		/// <summary>
		/// The bool w is not inspected here; either value flows unchanged into the CGFont
		/// constructor.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CGFont (v, w);
	}
	[CGFunction_Proxy]
	public sealed class CGFunction_Proxy : INativeObjectProxyAttribute {
		public CGFunction_Proxy () {}
		/// <summary>
		/// Like every override in this file, this one is an expression body with no try or catch.
		/// An exception thrown by the CGFunction constructor propagates to the caller of
		/// CreateObject.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CGFunction (v, w);
	}
	/// <summary>
	/// The constructor and CreateObject are both public, so CGGradient_Proxy can also be created
	/// directly with new rather than only through its attribute.
	/// </summary>
	[CGGradient_Proxy]
	public sealed class CGGradient_Proxy : INativeObjectProxyAttribute {
		public CGGradient_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CGGradient (v, w);
	}
	[CGImage_Proxy]
	public sealed class CGImage_Proxy : INativeObjectProxyAttribute {
		public CGImage_Proxy () {}
		/// <summary>
		/// If the CGImage constructor had no accessible (nint, bool) overload, this line would not
		/// compile, so each proxy ties its wrapper to keeping that signature.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CGImage (v, w);
	}
	[CGLayer_Proxy]
	public sealed class CGLayer_Proxy : INativeObjectProxyAttribute {
		public CGLayer_Proxy () {}
		/// <summary>
		/// The declared return type is the interface, so a caller working through the base
		/// INativeObjectProxyAttribute gets a CGLayer without knowing its concrete type.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CGLayer (v, w);
	}
	[CGPath_Proxy]
	public sealed class CGPath_Proxy : INativeObjectProxyAttribute {
		public CGPath_Proxy () {}
		/// <summary>
		/// A separate CGPath instance is returned each time; any sharing of the underlying handle
		/// between such instances is decided by the CGPath constructor, not here.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CGPath (v, w);
	}
	[CGPattern_Proxy]
	public sealed class CGPattern_Proxy : INativeObjectProxyAttribute {
		public CGPattern_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CGPattern (v, w);
	}
	/// <summary>
	/// The CGPDF proxies (content stream, document, operator table, page, scanner) form a group but
	/// are independent classes; each one builds only its own type.
	/// </summary>
	[CGPDFContentStream_Proxy]
	public sealed class CGPDFContentStream_Proxy : INativeObjectProxyAttribute {
		public CGPDFContentStream_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CGPDFContentStream (v, w);
	}
	[CGPDFDocument_Proxy]
	public sealed class CGPDFDocument_Proxy : INativeObjectProxyAttribute {
		public CGPDFDocument_Proxy () {}
		/// <summary>
		/// v is a nint, so the handle keeps the platform's pointer width on the way into the
		/// CGPDFDocument constructor, with no narrowing or widening here.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CGPDFDocument (v, w);
	}
	[CGPDFOperatorTable_Proxy]
	public sealed class CGPDFOperatorTable_Proxy : INativeObjectProxyAttribute {
		public CGPDFOperatorTable_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CGPDFOperatorTable (v, w);
	}
	[CGPDFPage_Proxy]
	public sealed class CGPDFPage_Proxy : INativeObjectProxyAttribute {
		public CGPDFPage_Proxy () {}
		/// <summary>
		/// Declaring the override public is required, since it overrides a public abstract or
		/// virtual member of INativeObjectProxyAttribute and an override may not narrow access.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CGPDFPage (v, w);
	}
	[CGPDFScanner_Proxy]
	public sealed class CGPDFScanner_Proxy : INativeObjectProxyAttribute {
		public CGPDFScanner_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CGPDFScanner (v, w);
	}
	[CGRenderingBufferProvider_Proxy]
	public sealed class CGRenderingBufferProvider_Proxy : INativeObjectProxyAttribute {
		public CGRenderingBufferProvider_Proxy () {}
		/// <summary>
		/// CGRenderingBufferProvider is built the same way as the older-named types above; no extra
		/// arguments or setup happen before the constructor runs.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CGRenderingBufferProvider (v, w);
	}
	[CGShading_Proxy]
	public sealed class CGShading_Proxy : INativeObjectProxyAttribute {
		public CGShading_Proxy () {}
		/// <summary>
		/// CGShading_Proxy is the last CoreGraphics proxy; any new CoreGraphics wrapper proxy
		/// belongs inside this namespace block so that its target name resolves the same way.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CGShading (v, w);
	}
} // namespace CoreGraphics
namespace CoreHaptics {
	/// <summary>
	/// The CoreHaptics proxies build types with a Wrapper suffix, such as
	/// CHHapticAdvancedPatternPlayerWrapper, but keep the same self-applied, single-target shape as
	/// the CoreGraphics ones.
	/// </summary>
	[CHHapticAdvancedPatternPlayerWrapper_Proxy]
	public sealed class CHHapticAdvancedPatternPlayerWrapper_Proxy : INativeObjectProxyAttribute {
		public CHHapticAdvancedPatternPlayerWrapper_Proxy () {}
		/// <summary>
		/// The proxy name is the wrapper name plus _Proxy. Keeping that pairing makes the target of
		/// each attribute readable from its name, though the compiler does not enforce it.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CHHapticAdvancedPatternPlayerWrapper (v, w);
	}
	[CHHapticDeviceCapabilityWrapper_Proxy]
	public sealed class CHHapticDeviceCapabilityWrapper_Proxy : INativeObjectProxyAttribute {
		public CHHapticDeviceCapabilityWrapper_Proxy () {}
		/// <summary>
		/// Returns a fresh CHHapticDeviceCapabilityWrapper built from v and w, with nothing cached
		/// on the proxy between calls.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CHHapticDeviceCapabilityWrapper (v, w);
	}
	[CHHapticParameterAttributesWrapper_Proxy]
	public sealed class CHHapticParameterAttributesWrapper_Proxy : INativeObjectProxyAttribute {
		public CHHapticParameterAttributesWrapper_Proxy () {}
		/// <summary>
		/// A wrapper with the same base name but a different suffix would need its own proxy; this
		/// one targets only CHHapticParameterAttributesWrapper.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CHHapticParameterAttributesWrapper (v, w);
	}
	/// <summary>
	/// CHHapticPatternPlayerWrapper_Proxy and CHHapticAdvancedPatternPlayerWrapper_Proxy above are
	/// unrelated classes, so neither falls back to the other.
	/// </summary>
	[CHHapticPatternPlayerWrapper_Proxy]
	public sealed class CHHapticPatternPlayerWrapper_Proxy : INativeObjectProxyAttribute {
		public CHHapticPatternPlayerWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CHHapticPatternPlayerWrapper (v, w);
	}
} // namespace CoreHaptics
namespace CoreImage {
	/// <summary>
	/// The CoreImage proxies target types ending in ProtocolWrapper, one proxy per wrapper, and are
	/// listed in name order starting from CIAccordionFoldTransitionProtocolWrapper.
	/// </summary>
	[CIAccordionFoldTransitionProtocolWrapper_Proxy]
	public sealed class CIAccordionFoldTransitionProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAccordionFoldTransitionProtocolWrapper_Proxy () {}
		/// <summary>
		/// Forwards v and w unchanged to CIAccordionFoldTransitionProtocolWrapper; the proxy adds
		/// no configuration of its own to the object it returns.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CIAccordionFoldTransitionProtocolWrapper (v, w);
	}
	[CIAffineClampProtocolWrapper_Proxy]
	public sealed class CIAffineClampProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAffineClampProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAffineClampProtocolWrapper (v, w);
	}
	[CIAffineTileProtocolWrapper_Proxy]
	public sealed class CIAffineTileProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAffineTileProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAffineTileProtocolWrapper (v, w);
	}
	[CIAreaAverageMaximumRedProtocolWrapper_Proxy]
	public sealed class CIAreaAverageMaximumRedProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAreaAverageMaximumRedProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAreaAverageMaximumRedProtocolWrapper (v, w);
	}
	[CIAreaAverageProtocolWrapper_Proxy]
	public sealed class CIAreaAverageProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAreaAverageProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAreaAverageProtocolWrapper (v, w);
	}
	[CIAreaBoundsRedProtocolWrapper_Proxy]
	public sealed class CIAreaBoundsRedProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAreaBoundsRedProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAreaBoundsRedProtocolWrapper (v, w);
	}
	/// <summary>
	/// CIAreaHistogramProtocolWrapper_Proxy and the logarithmic variant below are distinct proxies,
	/// each returning only its own wrapper type.
	/// </summary>
	[CIAreaHistogramProtocolWrapper_Proxy]
	public sealed class CIAreaHistogramProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAreaHistogramProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAreaHistogramProtocolWrapper (v, w);
	}
	[CIAreaLogarithmicHistogramProtocolWrapper_Proxy]
	public sealed class CIAreaLogarithmicHistogramProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAreaLogarithmicHistogramProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAreaLogarithmicHistogramProtocolWrapper (v, w);
	}
	[CIAreaMaximumAlphaProtocolWrapper_Proxy]
	public sealed class CIAreaMaximumAlphaProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAreaMaximumAlphaProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAreaMaximumAlphaProtocolWrapper (v, w);
	}
	[CIAreaMaximumProtocolWrapper_Proxy]
	public sealed class CIAreaMaximumProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAreaMaximumProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAreaMaximumProtocolWrapper (v, w);
	}
	[CIAreaMinimumAlphaProtocolWrapper_Proxy]
	public sealed class CIAreaMinimumAlphaProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAreaMinimumAlphaProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAreaMinimumAlphaProtocolWrapper (v, w);
	}
	[CIAreaMinimumProtocolWrapper_Proxy]
	public sealed class CIAreaMinimumProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAreaMinimumProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAreaMinimumProtocolWrapper (v, w);
	}
	[CIAreaMinMaxProtocolWrapper_Proxy]
	public sealed class CIAreaMinMaxProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAreaMinMaxProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAreaMinMaxProtocolWrapper (v, w);
	}
	[CIAreaMinMaxRedProtocolWrapper_Proxy]
	public sealed class CIAreaMinMaxRedProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAreaMinMaxRedProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAreaMinMaxRedProtocolWrapper (v, w);
	}
	/// <summary>
	/// CIAreaReductionFilterProtocolWrapper has its own proxy alongside the specific area proxies
	/// before it; nothing here links them, and each CreateObject builds just the named type.
	/// </summary>
	[CIAreaReductionFilterProtocolWrapper_Proxy]
	public sealed class CIAreaReductionFilterProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAreaReductionFilterProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAreaReductionFilterProtocolWrapper (v, w);
	}
	[CIAttributedTextImageGeneratorProtocolWrapper_Proxy]
	public sealed class CIAttributedTextImageGeneratorProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAttributedTextImageGeneratorProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAttributedTextImageGeneratorProtocolWrapper (v, w);
	}
	[CIAztecCodeGeneratorProtocolWrapper_Proxy]
	public sealed class CIAztecCodeGeneratorProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIAztecCodeGeneratorProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIAztecCodeGeneratorProtocolWrapper (v, w);
	}
	[CIBarcodeGeneratorProtocolWrapper_Proxy]
	public sealed class CIBarcodeGeneratorProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIBarcodeGeneratorProtocolWrapper_Proxy () {}
		/// <summary>
		/// The result is a CIBarcodeGeneratorProtocolWrapper typed as INativeObject; callers
		/// needing the concrete type must cast, and that cast succeeds for objects from this
		/// method.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CIBarcodeGeneratorProtocolWrapper (v, w);
	}
	[CIBarsSwipeTransitionProtocolWrapper_Proxy]
	public sealed class CIBarsSwipeTransitionProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIBarsSwipeTransitionProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIBarsSwipeTransitionProtocolWrapper (v, w);
	}
	[CIBicubicScaleTransformProtocolWrapper_Proxy]
	public sealed class CIBicubicScaleTransformProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIBicubicScaleTransformProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIBicubicScaleTransformProtocolWrapper (v, w);
	}
	[CIBlendWithMaskProtocolWrapper_Proxy]
	public sealed class CIBlendWithMaskProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIBlendWithMaskProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIBlendWithMaskProtocolWrapper (v, w);
	}
	[CIBloomProtocolWrapper_Proxy]
	public sealed class CIBloomProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIBloomProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIBloomProtocolWrapper (v, w);
	}
	[CIBlurredRectangleGeneratorProtocolWrapper_Proxy]
	public sealed class CIBlurredRectangleGeneratorProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIBlurredRectangleGeneratorProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIBlurredRectangleGeneratorProtocolWrapper (v, w);
	}
	[CIBlurredRoundedRectangleGeneratorProtocolWrapper_Proxy]
	public sealed class CIBlurredRoundedRectangleGeneratorProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIBlurredRoundedRectangleGeneratorProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIBlurredRoundedRectangleGeneratorProtocolWrapper (v, w);
	}
	[CIBokehBlurProtocolWrapper_Proxy]
	public sealed class CIBokehBlurProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIBokehBlurProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIBokehBlurProtocolWrapper (v, w);
	}
	[CIBoxBlurProtocolWrapper_Proxy]
	public sealed class CIBoxBlurProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIBoxBlurProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIBoxBlurProtocolWrapper (v, w);
	}
	[CIBumpDistortionLinearProtocolWrapper_Proxy]
	public sealed class CIBumpDistortionLinearProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIBumpDistortionLinearProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIBumpDistortionLinearProtocolWrapper (v, w);
	}
	[CIBumpDistortionProtocolWrapper_Proxy]
	public sealed class CIBumpDistortionProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIBumpDistortionProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIBumpDistortionProtocolWrapper (v, w);
	}
	/// <summary>
	/// Being stateless and sealed, CICannyEdgeDetectorProtocolWrapper_Proxy behaves identically on
	/// every call and for every instance.
	/// </summary>
	[CICannyEdgeDetectorProtocolWrapper_Proxy]
	public sealed class CICannyEdgeDetectorProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CICannyEdgeDetectorProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CICannyEdgeDetectorProtocolWrapper (v, w);
	}
	[CICheckerboardGeneratorProtocolWrapper_Proxy]
	public sealed class CICheckerboardGeneratorProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CICheckerboardGeneratorProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CICheckerboardGeneratorProtocolWrapper (v, w);
	}
	[CICircleSplashDistortionProtocolWrapper_Proxy]
	public sealed class CICircleSplashDistortionProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CICircleSplashDistortionProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CICircleSplashDistortionProtocolWrapper (v, w);
	}
	[CICircularScreenProtocolWrapper_Proxy]
	public sealed class CICircularScreenProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CICircularScreenProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CICircularScreenProtocolWrapper (v, w);
	}
	[CICircularWrapProtocolWrapper_Proxy]
	public sealed class CICircularWrapProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CICircularWrapProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CICircularWrapProtocolWrapper (v, w);
	}
	[CICmykHalftoneProtocolWrapper_Proxy]
	public sealed class CICmykHalftoneProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CICmykHalftoneProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CICmykHalftoneProtocolWrapper (v, w);
	}
	[CICode128BarcodeGeneratorProtocolWrapper_Proxy]
	public sealed class CICode128BarcodeGeneratorProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CICode128BarcodeGeneratorProtocolWrapper_Proxy () {}
		/// <summary>
		/// The digits in the wrapper name belong to the type name itself; nothing here parses or
		/// uses them.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CICode128BarcodeGeneratorProtocolWrapper (v, w);
	}
	[CIColorAbsoluteDifferenceProtocolWrapper_Proxy]
	public sealed class CIColorAbsoluteDifferenceProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorAbsoluteDifferenceProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorAbsoluteDifferenceProtocolWrapper (v, w);
	}
	[CIColorClampProtocolWrapper_Proxy]
	public sealed class CIColorClampProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorClampProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorClampProtocolWrapper (v, w);
	}
	[CIColorControlsProtocolWrapper_Proxy]
	public sealed class CIColorControlsProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorControlsProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorControlsProtocolWrapper (v, w);
	}
	[CIColorCrossPolynomialProtocolWrapper_Proxy]
	public sealed class CIColorCrossPolynomialProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorCrossPolynomialProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorCrossPolynomialProtocolWrapper (v, w);
	}
	/// <summary>
	/// Three color-cube proxies follow in a row. Each one maps to a different wrapper, so choosing
	/// the wrong proxy yields the wrong type without any error here.
	/// </summary>
	[CIColorCubeProtocolWrapper_Proxy]
	public sealed class CIColorCubeProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorCubeProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorCubeProtocolWrapper (v, w);
	}
	[CIColorCubesMixedWithMaskProtocolWrapper_Proxy]
	public sealed class CIColorCubesMixedWithMaskProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorCubesMixedWithMaskProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorCubesMixedWithMaskProtocolWrapper (v, w);
	}
	[CIColorCubeWithColorSpaceProtocolWrapper_Proxy]
	public sealed class CIColorCubeWithColorSpaceProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorCubeWithColorSpaceProtocolWrapper_Proxy () {}
		/// <summary>
		/// Only v and w cross into CIColorCubeWithColorSpaceProtocolWrapper; no CGColorSpace object
		/// is made or passed by this proxy.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CIColorCubeWithColorSpaceProtocolWrapper (v, w);
	}
	[CIColorCurvesProtocolWrapper_Proxy]
	public sealed class CIColorCurvesProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorCurvesProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorCurvesProtocolWrapper (v, w);
	}
	[CIColorInvertProtocolWrapper_Proxy]
	public sealed class CIColorInvertProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorInvertProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorInvertProtocolWrapper (v, w);
	}
	[CIColorMapProtocolWrapper_Proxy]
	public sealed class CIColorMapProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorMapProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorMapProtocolWrapper (v, w);
	}
	[CIColorMatrixProtocolWrapper_Proxy]
	public sealed class CIColorMatrixProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorMatrixProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorMatrixProtocolWrapper (v, w);
	}
	[CIColorMonochromeProtocolWrapper_Proxy]
	public sealed class CIColorMonochromeProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorMonochromeProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorMonochromeProtocolWrapper (v, w);
	}
	[CIColorPolynomialProtocolWrapper_Proxy]
	public sealed class CIColorPolynomialProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorPolynomialProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorPolynomialProtocolWrapper (v, w);
	}
	[CIColorPosterizeProtocolWrapper_Proxy]
	public sealed class CIColorPosterizeProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorPosterizeProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorPosterizeProtocolWrapper (v, w);
	}
	/// <summary>
	/// CIColorThresholdOtsuProtocolWrapper_Proxy is separate from the plain threshold proxy below,
	/// even though the wrapper names share a prefix.
	/// </summary>
	[CIColorThresholdOtsuProtocolWrapper_Proxy]
	public sealed class CIColorThresholdOtsuProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorThresholdOtsuProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorThresholdOtsuProtocolWrapper (v, w);
	}
	[CIColorThresholdProtocolWrapper_Proxy]
	public sealed class CIColorThresholdProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColorThresholdProtocolWrapper_Proxy () {}
		public override INativeObject CreateObject(nint v, bool w) => new CIColorThresholdProtocolWrapper (v, w);
	}
	/// <summary>
	/// CIColumnAverageProtocolWrapper_Proxy closes the CoreImage list; a new CoreImage proxy placed
	/// in this namespace block resolves its target by simple name like the others.
	/// </summary>
	[CIColumnAverageProtocolWrapper_Proxy]
	public sealed class CIColumnAverageProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public CIColumnAverageProtocolWrapper_Proxy () {}
		/// <summary>
		/// Returns a new CIColumnAverageProtocolWrapper for every call, passing v and w unchanged.
		/// </summary>
		public override INativeObject CreateObject(nint v, bool w) => new CIColumnAverageProtocolWrapper (v, w);
	}
} // namespace CoreImage
