/*
 * Links each Core Image wrapper type to its native Objective-C class through one small sealed
 * attribute class per type. Every class here derives from NSObjectProxyAttribute, is marked with
 * its own attribute, and overrides two members. CreateObject wraps a given native handle in a new
 * managed instance of the matching type. GetClassHandle sets the caller's isCustomType flag to
 * false and resolves a class handle from a fixed name string. The classes share no state and need
 * no call order, since each wrap and each lookup stands alone; most lookup names carry a
 * CoreImage_ prefix, and five use the bare type name.
 */
using Foundation;
using ObjCRuntime;

namespace CoreImage {

	/// <summary>
	/// The class carries its own attribute type, so reading that attribute from the class yields an
	/// instance of the class itself; the same self-pairing repeats for every type below.
	/// </summary>
	[CIAccordionFoldTransition_Proxy]
	public sealed class CIAccordionFoldTransition_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// A public parameterless constructor is what allows the bare attribute form on the line
		/// above to be applied with no arguments.
		/// </summary>
		public CIAccordionFoldTransition_Proxy () {}

		/// <summary>
		/// Takes a native object handle and returns a managed CIAccordionFoldTransition built on
		/// it; the handle goes to the constructor unchanged.
		/// </summary>
		public override NSObject CreateObject (nint handle)
		{
			return new CIAccordionFoldTransition (handle);
		}

		/// <summary>
		/// Returns the native class handle for the wrapped type and reports through the ref flag
		/// whether the type is custom.
		/// </summary>
		public override nint GetClassHandle (ref bool isCustomType)
		{
			// The flag is written, never read, so whatever value the caller passed in is replaced
			// with false before the handle is returned.
			isCustomType = false;
			// The lookup name is the wrapper type name with a CoreImage_ prefix; nothing here
			// tries a second name, so the string has to match the native class name exactly.
			return Class.GetHandle ("CoreImage_CIAccordionFoldTransition");
		}
	}

	/// <summary>
	/// Renaming this class means renaming the attribute on this line as well, because the class is
	/// annotated with its own type.
	/// </summary>
	[CIAdditionCompositing_Proxy]
	public sealed class CIAdditionCompositing_Proxy : NSObjectProxyAttribute {
		public CIAdditionCompositing_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// Each call runs new, so two calls with the same handle give two distinct managed
			// objects; this class keeps no cache of wrappers.
			return new CIAdditionCompositing (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The handle is looked up on every call rather than stored in a field, which is why
			// the proxy holds no state between calls.
			return Class.GetHandle ("CoreImage_CIAdditionCompositing");
		}
	}

	[CIAffineClamp_Proxy]
	public sealed class CIAffineClamp_Proxy : NSObjectProxyAttribute {
		public CIAffineClamp_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// The result is typed as NSObject, so a caller that needs CIAffineClamp members has to
			// cast the returned object.
			return new CIAffineClamp (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The name is a string literal, so the class this proxy resolves is fixed at compile
			// time and cannot change at run time.
			return Class.GetHandle ("CoreImage_CIAffineClamp");
		}
	}

	[CIAffineFilter_Proxy]
	public sealed class CIAffineFilter_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// Sealed, like every proxy in this file, so no subclass can replace how CIAffineFilter
		/// objects are created or looked up.
		/// </summary>
		public CIAffineFilter_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// Construction needs only the handle; no other argument or setting reaches the
			// CIAffineFilter constructor from this override.
			return new CIAffineFilter (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			// Because the flag is a ref parameter, the caller must pass an assignable, already
			// initialized bool variable, not a literal.
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIAffineFilter");
		}
	}

	[CIAffineTile_Proxy]
	public sealed class CIAffineTile_Proxy : NSObjectProxyAttribute {
		public CIAffineTile_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// nint matches the pointer width of the process, so the handle keeps its full value on
			// both 32-bit and 64-bit runs.
			return new CIAffineTile (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// For example, a caller holding isCustomType = true gets false back, plus whatever
			// handle Class.GetHandle returns for "CoreImage_CIAffineTile".
			return Class.GetHandle ("CoreImage_CIAffineTile");
		}
	}

	[CIAffineTransform_Proxy]
	public sealed class CIAffineTransform_Proxy : NSObjectProxyAttribute {
		public CIAffineTransform_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// The managed CIAffineTransform wraps the handle it is given; this override does not
			// look at the native object itself.
			return new CIAffineTransform (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// Class.GetHandle comes from ObjCRuntime, the namespace imported at the top for this
			// lookup and for nint-based handle work.
			return Class.GetHandle ("CoreImage_CIAffineTransform");
		}
	}

	[CIAreaAverage_Proxy]
	public sealed class CIAreaAverage_Proxy : NSObjectProxyAttribute {
		public CIAreaAverage_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// Returns a fresh CIAreaAverage for the given handle, following the same contract as
			// the overrides above.
			return new CIAreaAverage (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The prefixed string differs from the managed type name, so renaming the C# type does
			// not change which native name is looked up here.
			return Class.GetHandle ("CoreImage_CIAreaAverage");
		}
	}

	[CIAreaAverageMaximumRed_Proxy]
	public sealed class CIAreaAverageMaximumRed_Proxy : NSObjectProxyAttribute {
		public CIAreaAverageMaximumRed_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// The wrapper built here is CIAreaAverageMaximumRed; its type must agree with the name
			// used in GetClassHandle below, since each proxy ties one type to one name.
			return new CIAreaAverageMaximumRed (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIAreaAverageMaximumRed");
		}
	}

	[CIAreaBoundsRed_Proxy]
	public sealed class CIAreaBoundsRed_Proxy : NSObjectProxyAttribute {
		public CIAreaBoundsRed_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// CIAreaBoundsRed is constructed directly from the handle with no conversion step in
			// between.
			return new CIAreaBoundsRed (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIAreaBoundsRed");
		}
	}

	[CIAreaHistogram_Proxy]
	public sealed class CIAreaHistogram_Proxy : NSObjectProxyAttribute {
		public CIAreaHistogram_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// A new CIAreaHistogram per call; the caller owns the returned object and decides its
			// lifetime.
			return new CIAreaHistogram (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIAreaHistogram");
		}
	}

	[CIAreaLogarithmicHistogram_Proxy]
	public sealed class CIAreaLogarithmicHistogram_Proxy : NSObjectProxyAttribute {
		public CIAreaLogarithmicHistogram_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIAreaLogarithmicHistogram (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The longer name is matched as a whole string, so a missing character anywhere yields
			// a lookup for a different name.
			return Class.GetHandle ("CoreImage_CIAreaLogarithmicHistogram");
		}
	}

	[CIAreaMaximum_Proxy]
	public sealed class CIAreaMaximum_Proxy : NSObjectProxyAttribute {
		public CIAreaMaximum_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// Produces the CIAreaMaximum wrapper for the handle passed in.
			return new CIAreaMaximum (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIAreaMaximum");
		}
	}

	[CIAreaMaximumAlpha_Proxy]
	public sealed class CIAreaMaximumAlpha_Proxy : NSObjectProxyAttribute {
		public CIAreaMaximumAlpha_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// Produces the CIAreaMaximumAlpha wrapper; the alpha and non-alpha variants have
			// separate proxies and separate lookup names.
			return new CIAreaMaximumAlpha (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIAreaMaximumAlpha");
		}
	}

	[CIAreaMinimum_Proxy]
	public sealed class CIAreaMinimum_Proxy : NSObjectProxyAttribute {
		public CIAreaMinimum_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// Produces the CIAreaMinimum wrapper from the supplied handle.
			return new CIAreaMinimum (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIAreaMinimum");
		}
	}

	[CIAreaMinimumAlpha_Proxy]
	public sealed class CIAreaMinimumAlpha_Proxy : NSObjectProxyAttribute {
		public CIAreaMinimumAlpha_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIAreaMinimumAlpha (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The alpha variant resolves its own prefixed name, distinct from the CIAreaMinimum
			// lookup above.
			return Class.GetHandle ("CoreImage_CIAreaMinimumAlpha");
		}
	}

	[CIAreaMinMax_Proxy]
	public sealed class CIAreaMinMax_Proxy : NSObjectProxyAttribute {
		public CIAreaMinMax_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// CIAreaMinMax gets its own proxy even though its name overlaps the minimum and
			// maximum types; each managed type needs exactly one such pairing.
			return new CIAreaMinMax (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIAreaMinMax");
		}
	}

	[CIAreaMinMaxRed_Proxy]
	public sealed class CIAreaMinMaxRed_Proxy : NSObjectProxyAttribute {
		public CIAreaMinMaxRed_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIAreaMinMaxRed (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The Red suffix is part of the looked-up name, so this lookup and the plain
			// CIAreaMinMax lookup are independent.
			return Class.GetHandle ("CoreImage_CIAreaMinMaxRed");
		}
	}

	[CIAttributedTextImageGenerator_Proxy]
	public sealed class CIAttributedTextImageGenerator_Proxy : NSObjectProxyAttribute {
		public CIAttributedTextImageGenerator_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIAttributedTextImageGenerator (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// Same prefixed naming as the other generator types here, applied to
			// CIAttributedTextImageGenerator.
			return Class.GetHandle ("CoreImage_CIAttributedTextImageGenerator");
		}
	}

	[CIAztecCodeDescriptor_Proxy]
	public sealed class CIAztecCodeDescriptor_Proxy : NSObjectProxyAttribute {
		public CIAztecCodeDescriptor_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIAztecCodeDescriptor (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// This lookup uses the bare CIAztecCodeDescriptor name with no CoreImage_ prefix;
			// adding the prefix would change which native name is resolved.
			return Class.GetHandle ("CIAztecCodeDescriptor");
		}
	}

	[CIAztecCodeGenerator_Proxy]
	public sealed class CIAztecCodeGenerator_Proxy : NSObjectProxyAttribute {
		public CIAztecCodeGenerator_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIAztecCodeGenerator (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The Aztec generator, unlike the Aztec descriptor above, resolves the prefixed name.
			return Class.GetHandle ("CoreImage_CIAztecCodeGenerator");
		}
	}

	[CIBarcodeDescriptor_Proxy]
	public sealed class CIBarcodeDescriptor_Proxy : NSObjectProxyAttribute {
		public CIBarcodeDescriptor_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBarcodeDescriptor (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// Another bare-name lookup: CIBarcodeDescriptor is resolved without the CoreImage_
			// prefix used by most proxies in this file.
			return Class.GetHandle ("CIBarcodeDescriptor");
		}
	}

	[CIBarcodeGenerator_Proxy]
	public sealed class CIBarcodeGenerator_Proxy : NSObjectProxyAttribute {
		public CIBarcodeGenerator_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBarcodeGenerator (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The generator counterpart to the descriptor above uses the CoreImage_ prefixed name.
			return Class.GetHandle ("CoreImage_CIBarcodeGenerator");
		}
	}

	[CIBarsSwipeTransition_Proxy]
	public sealed class CIBarsSwipeTransition_Proxy : NSObjectProxyAttribute {
		public CIBarsSwipeTransition_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBarsSwipeTransition (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIBarsSwipeTransition");
		}
	}

	[CIBicubicScaleTransform_Proxy]
	public sealed class CIBicubicScaleTransform_Proxy : NSObjectProxyAttribute {
		public CIBicubicScaleTransform_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// Returns the CIBicubicScaleTransform wrapper for the handle; no scaling values are
			// set here.
			return new CIBicubicScaleTransform (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIBicubicScaleTransform");
		}
	}

	[CIBlendFilter_Proxy]
	public sealed class CIBlendFilter_Proxy : NSObjectProxyAttribute {
		public CIBlendFilter_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBlendFilter (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// CIBlendFilter resolves a prefixed name, while CIBlendKernel below does not, so the
			// two lookups follow different naming.
			return Class.GetHandle ("CoreImage_CIBlendFilter");
		}
	}

	[CIBlendKernel_Proxy]
	public sealed class CIBlendKernel_Proxy : NSObjectProxyAttribute {
		public CIBlendKernel_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBlendKernel (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// CIBlendKernel is looked up by its bare name, one of the five entries in this file
			// without the CoreImage_ prefix.
			return Class.GetHandle ("CIBlendKernel");
		}
	}

	[CIBlendWithAlphaMask_Proxy]
	public sealed class CIBlendWithAlphaMask_Proxy : NSObjectProxyAttribute {
		public CIBlendWithAlphaMask_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBlendWithAlphaMask (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The four mask blend proxies in this stretch each resolve their own prefixed name;
			// none shares a lookup string with another.
			return Class.GetHandle ("CoreImage_CIBlendWithAlphaMask");
		}
	}

	[CIBlendWithBlueMask_Proxy]
	public sealed class CIBlendWithBlueMask_Proxy : NSObjectProxyAttribute {
		public CIBlendWithBlueMask_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBlendWithBlueMask (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIBlendWithBlueMask");
		}
	}

	[CIBlendWithMask_Proxy]
	public sealed class CIBlendWithMask_Proxy : NSObjectProxyAttribute {
		public CIBlendWithMask_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBlendWithMask (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The plain mask variant resolves CoreImage_CIBlendWithMask, separate from the alpha,
			// blue and red mask names.
			return Class.GetHandle ("CoreImage_CIBlendWithMask");
		}
	}

	[CIBlendWithRedMask_Proxy]
	public sealed class CIBlendWithRedMask_Proxy : NSObjectProxyAttribute {
		public CIBlendWithRedMask_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBlendWithRedMask (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIBlendWithRedMask");
		}
	}

	[CIBloom_Proxy]
	public sealed class CIBloom_Proxy : NSObjectProxyAttribute {
		public CIBloom_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// Wraps the handle in a new CIBloom; nothing from earlier calls carries over.
			return new CIBloom (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIBloom");
		}
	}

	[CIBlurredRectangleGenerator_Proxy]
	public sealed class CIBlurredRectangleGenerator_Proxy : NSObjectProxyAttribute {
		public CIBlurredRectangleGenerator_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBlurredRectangleGenerator (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIBlurredRectangleGenerator");
		}
	}

	[CIBlurredRoundedRectangleGenerator_Proxy]
	public sealed class CIBlurredRoundedRectangleGenerator_Proxy : NSObjectProxyAttribute {
		public CIBlurredRoundedRectangleGenerator_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBlurredRoundedRectangleGenerator (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The rounded-rectangle generator has its own name, distinct from the plain blurred
			// rectangle generator above.
			return Class.GetHandle ("CoreImage_CIBlurredRoundedRectangleGenerator");
		}
	}

	[CIBokehBlur_Proxy]
	public sealed class CIBokehBlur_Proxy : NSObjectProxyAttribute {
		public CIBokehBlur_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBokehBlur (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIBokehBlur");
		}
	}

	[CIBoxBlur_Proxy]
	public sealed class CIBoxBlur_Proxy : NSObjectProxyAttribute {
		public CIBoxBlur_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBoxBlur (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// Resolves the prefixed CIBoxBlur name on each call.
			return Class.GetHandle ("CoreImage_CIBoxBlur");
		}
	}

	[CIBumpDistortion_Proxy]
	public sealed class CIBumpDistortion_Proxy : NSObjectProxyAttribute {
		public CIBumpDistortion_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIBumpDistortion (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIBumpDistortion");
		}
	}

	[CIBumpDistortionLinear_Proxy]
	public sealed class CIBumpDistortionLinear_Proxy : NSObjectProxyAttribute {
		public CIBumpDistortionLinear_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// The linear variant gets a separate wrapper type and proxy from CIBumpDistortion
			// above.
			return new CIBumpDistortionLinear (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIBumpDistortionLinear");
		}
	}

	[CICameraCalibrationLensCorrection_Proxy]
	public sealed class CICameraCalibrationLensCorrection_Proxy : NSObjectProxyAttribute {
		public CICameraCalibrationLensCorrection_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CICameraCalibrationLensCorrection (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// A long prefixed name; it must be matched character for character by the lookup.
			return Class.GetHandle ("CoreImage_CICameraCalibrationLensCorrection");
		}
	}

	[CICannyEdgeDetector_Proxy]
	public sealed class CICannyEdgeDetector_Proxy : NSObjectProxyAttribute {
		public CICannyEdgeDetector_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CICannyEdgeDetector (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// Resolves the prefixed CICannyEdgeDetector name; the flag is already false by this
			// point.
			return Class.GetHandle ("CoreImage_CICannyEdgeDetector");
		}
	}

	[CICheckerboardGenerator_Proxy]
	public sealed class CICheckerboardGenerator_Proxy : NSObjectProxyAttribute {
		public CICheckerboardGenerator_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CICheckerboardGenerator (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CICheckerboardGenerator");
		}
	}

	[CICircleSplashDistortion_Proxy]
	public sealed class CICircleSplashDistortion_Proxy : NSObjectProxyAttribute {
		public CICircleSplashDistortion_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CICircleSplashDistortion (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The CircleSplash lookup string is independent of the CircularScreen and CircularWrap
			// names that follow.
			return Class.GetHandle ("CoreImage_CICircleSplashDistortion");
		}
	}

	[CICircularScreen_Proxy]
	public sealed class CICircularScreen_Proxy : NSObjectProxyAttribute {
		public CICircularScreen_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CICircularScreen (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CICircularScreen");
		}
	}

	[CICircularWrap_Proxy]
	public sealed class CICircularWrap_Proxy : NSObjectProxyAttribute {
		public CICircularWrap_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CICircularWrap (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CICircularWrap");
		}
	}

	[CIClamp_Proxy]
	public sealed class CIClamp_Proxy : NSObjectProxyAttribute {
		public CIClamp_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// Wraps the handle in CIClamp, distinct from the CIAffineClamp proxy earlier in the
			// file.
			return new CIClamp (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIClamp");
		}
	}

	[CICmykHalftone_Proxy]
	public sealed class CICmykHalftone_Proxy : NSObjectProxyAttribute {
		public CICmykHalftone_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CICmykHalftone (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The literal keeps the mixed-case Cmyk spelling of the managed type name after the
			// prefix.
			return Class.GetHandle ("CoreImage_CICmykHalftone");
		}
	}

	[CICode128BarcodeGenerator_Proxy]
	public sealed class CICode128BarcodeGenerator_Proxy : NSObjectProxyAttribute {
		public CICode128BarcodeGenerator_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CICode128BarcodeGenerator (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CICode128BarcodeGenerator");
		}
	}

	[CICodeGenerator_Proxy]
	public sealed class CICodeGenerator_Proxy : NSObjectProxyAttribute {
		public CICodeGenerator_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// CICodeGenerator has its own proxy apart from the specific code and barcode
			// generators above.
			return new CICodeGenerator (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CICodeGenerator");
		}
	}

	[CIColor_Proxy]
	public sealed class CIColor_Proxy : NSObjectProxyAttribute {
		public CIColor_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// CIColor wraps the handle the same way the filter types do, though its lookup name
			// below differs in form.
			return new CIColor (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// Bare-name lookup: a caller passing isCustomType = true gets false back and the
			// handle returned for "CIColor", not a prefixed name.
			return Class.GetHandle ("CIColor");
		}
	}

	[CIColorAbsoluteDifference_Proxy]
	public sealed class CIColorAbsoluteDifference_Proxy : NSObjectProxyAttribute {
		public CIColorAbsoluteDifference_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIColorAbsoluteDifference (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIColorAbsoluteDifference");
		}
	}

	[CIColorBlendMode_Proxy]
	public sealed class CIColorBlendMode_Proxy : NSObjectProxyAttribute {
		public CIColorBlendMode_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIColorBlendMode (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The blend-mode proxies from here on each resolve a prefixed name ending in
			// BlendMode.
			return Class.GetHandle ("CoreImage_CIColorBlendMode");
		}
	}

	[CIColorBurnBlendMode_Proxy]
	public sealed class CIColorBurnBlendMode_Proxy : NSObjectProxyAttribute {
		public CIColorBurnBlendMode_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIColorBurnBlendMode (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIColorBurnBlendMode");
		}
	}

	[CIColorClamp_Proxy]
	public sealed class CIColorClamp_Proxy : NSObjectProxyAttribute {
		public CIColorClamp_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIColorClamp (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIColorClamp");
		}
	}

	[CIColorControls_Proxy]
	public sealed class CIColorControls_Proxy : NSObjectProxyAttribute {
		public CIColorControls_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIColorControls (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIColorControls");
		}
	}

	[CIColorCrossPolynomial_Proxy]
	public sealed class CIColorCrossPolynomial_Proxy : NSObjectProxyAttribute {
		public CIColorCrossPolynomial_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIColorCrossPolynomial (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// Resolves the prefixed CIColorCrossPolynomial name.
			return Class.GetHandle ("CoreImage_CIColorCrossPolynomial");
		}
	}

	[CIColorCube_Proxy]
	public sealed class CIColorCube_Proxy : NSObjectProxyAttribute {
		public CIColorCube_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIColorCube (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIColorCube");
		}
	}

	[CIColorCubesMixedWithMask_Proxy]
	public sealed class CIColorCubesMixedWithMask_Proxy : NSObjectProxyAttribute {
		public CIColorCubesMixedWithMask_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIColorCubesMixedWithMask (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The mixed-with-mask cube has its own lookup string, separate from CIColorCube and
			// the color-space variant.
			return Class.GetHandle ("CoreImage_CIColorCubesMixedWithMask");
		}
	}

	[CIColorCubeWithColorSpace_Proxy]
	public sealed class CIColorCubeWithColorSpace_Proxy : NSObjectProxyAttribute {
		public CIColorCubeWithColorSpace_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIColorCubeWithColorSpace (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// The color-space cube variant resolves CoreImage_CIColorCubeWithColorSpace, not the
			// plain cube name.
			return Class.GetHandle ("CoreImage_CIColorCubeWithColorSpace");
		}
	}

	[CIColorCurves_Proxy]
	public sealed class CIColorCurves_Proxy : NSObjectProxyAttribute {
		public CIColorCurves_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIColorCurves (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIColorCurves");
		}
	}

	[CIColorDodgeBlendMode_Proxy]
	public sealed class CIColorDodgeBlendMode_Proxy : NSObjectProxyAttribute {
		public CIColorDodgeBlendMode_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIColorDodgeBlendMode (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIColorDodgeBlendMode");
		}
	}

	[CIColorInvert_Proxy]
	public sealed class CIColorInvert_Proxy : NSObjectProxyAttribute {
		public CIColorInvert_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// Wraps the handle in a new CIColorInvert.
			return new CIColorInvert (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			return Class.GetHandle ("CoreImage_CIColorInvert");
		}
	}

	[CIColorKernel_Proxy]
	public sealed class CIColorKernel_Proxy : NSObjectProxyAttribute {
		public CIColorKernel_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			return new CIColorKernel (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// CIColorKernel is looked up by its bare name, like CIBlendKernel, without the
			// CoreImage_ prefix.
			return Class.GetHandle ("CIColorKernel");
		}
	}

	[CIColorMap_Proxy]
	public sealed class CIColorMap_Proxy : NSObjectProxyAttribute {
		public CIColorMap_Proxy () {}

		public override NSObject CreateObject (nint handle)
		{
			// The last proxy here; CreateObject returns a new CIColorMap for the handle, with the
			// same contract as every proxy before it.
			return new CIColorMap (handle);
		}

		public override nint GetClassHandle (ref bool isCustomType)
		{
			isCustomType = false;
			// Resolves the prefixed CIColorMap name and, like every GetClassHandle above, has
			// already set the caller's flag to false.
			return Class.GetHandle ("CoreImage_CIColorMap");
		}
	}
}
