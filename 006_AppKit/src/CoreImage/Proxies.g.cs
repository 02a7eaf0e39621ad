using Foundation;
using ObjCRuntime;

namespace CoreImage {
	[CIGaborGradients_Proxy]
	public sealed class CIGaborGradients_Proxy : NSObjectProxyAttribute {
		public CIGaborGradients_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIGaborGradients ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIGaborGradients"); }
	}
	[CIGammaAdjust_Proxy]
	public sealed class CIGammaAdjust_Proxy : NSObjectProxyAttribute {
		public CIGammaAdjust_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIGammaAdjust ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIGammaAdjust"); }
	}
	[CIGaussianBlur_Proxy]
	public sealed class CIGaussianBlur_Proxy : NSObjectProxyAttribute {
		public CIGaussianBlur_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIGaussianBlur ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIGaussianBlur"); }
	}
	[CIGaussianGradient_Proxy]
	public sealed class CIGaussianGradient_Proxy : NSObjectProxyAttribute {
		public CIGaussianGradient_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIGaussianGradient ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIGaussianGradient"); }
	}
	[CIGlassDistortion_Proxy]
	public sealed class CIGlassDistortion_Proxy : NSObjectProxyAttribute {
		public CIGlassDistortion_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIGlassDistortion ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIGlassDistortion"); }
	}
	[CIGlassLozenge_Proxy]
	public sealed class CIGlassLozenge_Proxy : NSObjectProxyAttribute {
		public CIGlassLozenge_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIGlassLozenge ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIGlassLozenge"); }
	}
	[CIGlideReflectedTile_Proxy]
	public sealed class CIGlideReflectedTile_Proxy : NSObjectProxyAttribute {
		public CIGlideReflectedTile_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIGlideReflectedTile ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIGlideReflectedTile"); }
	}
	[CIGloom_Proxy]
	public sealed class CIGloom_Proxy : NSObjectProxyAttribute {
		public CIGloom_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIGloom ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIGloom"); }
	}
	[CIGuidedFilter_Proxy]
	public sealed class CIGuidedFilter_Proxy : NSObjectProxyAttribute {
		public CIGuidedFilter_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIGuidedFilter ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIGuidedFilter"); }
	}
	[CIHardLightBlendMode_Proxy]
	public sealed class CIHardLightBlendMode_Proxy : NSObjectProxyAttribute {
		public CIHardLightBlendMode_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIHardLightBlendMode ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIHardLightBlendMode"); }
	}
	[CIHatchedScreen_Proxy]
	public sealed class CIHatchedScreen_Proxy : NSObjectProxyAttribute {
		public CIHatchedScreen_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIHatchedScreen ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIHatchedScreen"); }
	}
	[CIHeightFieldFromMask_Proxy]
	public sealed class CIHeightFieldFromMask_Proxy : NSObjectProxyAttribute {
		public CIHeightFieldFromMask_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIHeightFieldFromMask ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIHeightFieldFromMask"); }
	}
	[CIHexagonalPixellate_Proxy]
	public sealed class CIHexagonalPixellate_Proxy : NSObjectProxyAttribute {
		public CIHexagonalPixellate_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIHexagonalPixellate ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIHexagonalPixellate"); }
	}
	[CIHighlightShadowAdjust_Proxy]
	public sealed class CIHighlightShadowAdjust_Proxy : NSObjectProxyAttribute {
		public CIHighlightShadowAdjust_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIHighlightShadowAdjust ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIHighlightShadowAdjust"); }
	}
	[CIHistogramDisplayFilter_Proxy]
	public sealed class CIHistogramDisplayFilter_Proxy : NSObjectProxyAttribute {
		public CIHistogramDisplayFilter_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIHistogramDisplayFilter ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIHistogramDisplayFilter"); }
	}
	[CIHoleDistortion_Proxy]
	public sealed class CIHoleDistortion_Proxy : NSObjectProxyAttribute {
		public CIHoleDistortion_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIHoleDistortion ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIHoleDistortion"); }
	}
	[CIHueAdjust_Proxy]
	public sealed class CIHueAdjust_Proxy : NSObjectProxyAttribute {
		public CIHueAdjust_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIHueAdjust ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIHueAdjust"); }
	}
	[CIHueBlendMode_Proxy]
	public sealed class CIHueBlendMode_Proxy : NSObjectProxyAttribute {
		public CIHueBlendMode_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIHueBlendMode ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIHueBlendMode"); }
	}
	[CIHueSaturationValueGradient_Proxy]
	public sealed class CIHueSaturationValueGradient_Proxy : NSObjectProxyAttribute {
		public CIHueSaturationValueGradient_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIHueSaturationValueGradient ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIHueSaturationValueGradient"); }
	}
	[CIImage_Proxy]
	public sealed class CIImage_Proxy : NSObjectProxyAttribute {
		public CIImage_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIImage ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CIImage"); }
	}
	[CIImageAccumulator_Proxy]
	public sealed class CIImageAccumulator_Proxy : NSObjectProxyAttribute {
		public CIImageAccumulator_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIImageAccumulator ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CIImageAccumulator"); }
	}
	[CIImageGenerator_Proxy]
	public sealed class CIImageGenerator_Proxy : NSObjectProxyAttribute {
		public CIImageGenerator_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIImageGenerator ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIImageGenerator"); }
	}
	[CIImageProcessorKernel_Proxy]
	public sealed class CIImageProcessorKernel_Proxy : NSObjectProxyAttribute {
		public CIImageProcessorKernel_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIImageProcessorKernel ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CIImageProcessorKernel"); }
	}
	[CIKaleidoscope_Proxy]
	public sealed class CIKaleidoscope_Proxy : NSObjectProxyAttribute {
		public CIKaleidoscope_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIKaleidoscope ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIKaleidoscope"); }
	}
	[CIKernel_Proxy]
	public sealed class CIKernel_Proxy : NSObjectProxyAttribute {
		public CIKernel_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIKernel ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CIKernel"); }
	}
	[CIKeystoneCorrection_Proxy]
	public sealed class CIKeystoneCorrection_Proxy : NSObjectProxyAttribute {
		public CIKeystoneCorrection_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIKeystoneCorrection ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIKeystoneCorrection"); }
	}
	[CIKeystoneCorrectionCombined_Proxy]
	public sealed class CIKeystoneCorrectionCombined_Proxy : NSObjectProxyAttribute {
		public CIKeystoneCorrectionCombined_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIKeystoneCorrectionCombined ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIKeystoneCorrectionCombined"); }
	}
	[CIKeystoneCorrectionHorizontal_Proxy]
	public sealed class CIKeystoneCorrectionHorizontal_Proxy : NSObjectProxyAttribute {
		public CIKeystoneCorrectionHorizontal_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIKeystoneCorrectionHorizontal ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIKeystoneCorrectionHorizontal"); }
	}
	[CIKeystoneCorrectionVertical_Proxy]
	public sealed class CIKeystoneCorrectionVertical_Proxy : NSObjectProxyAttribute {
		public CIKeystoneCorrectionVertical_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIKeystoneCorrectionVertical ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIKeystoneCorrectionVertical"); }
	}
	[CIKMeans_Proxy]
	public sealed class CIKMeans_Proxy : NSObjectProxyAttribute {
		public CIKMeans_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIKMeans ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIKMeans"); }
	}
	[CILabDeltaE_Proxy]
	public sealed class CILabDeltaE_Proxy : NSObjectProxyAttribute {
		public CILabDeltaE_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILabDeltaE ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILabDeltaE"); }
	}
	[CILanczosScaleTransform_Proxy]
	public sealed class CILanczosScaleTransform_Proxy : NSObjectProxyAttribute {
		public CILanczosScaleTransform_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILanczosScaleTransform ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILanczosScaleTransform"); }
	}
	[CILenticularHaloGenerator_Proxy]
	public sealed class CILenticularHaloGenerator_Proxy : NSObjectProxyAttribute {
		public CILenticularHaloGenerator_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILenticularHaloGenerator ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILenticularHaloGenerator"); }
	}
	[CILightenBlendMode_Proxy]
	public sealed class CILightenBlendMode_Proxy : NSObjectProxyAttribute {
		public CILightenBlendMode_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILightenBlendMode ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILightenBlendMode"); }
	}
	[CILightTunnel_Proxy]
	public sealed class CILightTunnel_Proxy : NSObjectProxyAttribute {
		public CILightTunnel_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILightTunnel ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILightTunnel"); }
	}
	[CILinearBlur_Proxy]
	public sealed class CILinearBlur_Proxy : NSObjectProxyAttribute {
		public CILinearBlur_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILinearBlur ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILinearBlur"); }
	}
	[CILinearBurnBlendMode_Proxy]
	public sealed class CILinearBurnBlendMode_Proxy : NSObjectProxyAttribute {
		public CILinearBurnBlendMode_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILinearBurnBlendMode ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILinearBurnBlendMode"); }
	}
	[CILinearDodgeBlendMode_Proxy]
	public sealed class CILinearDodgeBlendMode_Proxy : NSObjectProxyAttribute {
		public CILinearDodgeBlendMode_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILinearDodgeBlendMode ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILinearDodgeBlendMode"); }
	}
	[CILinearGradient_Proxy]
	public sealed class CILinearGradient_Proxy : NSObjectProxyAttribute {
		public CILinearGradient_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILinearGradient ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILinearGradient"); }
	}
	[CILinearLightBlendMode_Proxy]
	public sealed class CILinearLightBlendMode_Proxy : NSObjectProxyAttribute {
		public CILinearLightBlendMode_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILinearLightBlendMode ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILinearLightBlendMode"); }
	}
	[CILinearToSRGBToneCurve_Proxy]
	public sealed class CILinearToSRGBToneCurve_Proxy : NSObjectProxyAttribute {
		public CILinearToSRGBToneCurve_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILinearToSRGBToneCurve ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILinearToSRGBToneCurve"); }
	}
	[CILineOverlay_Proxy]
	public sealed class CILineOverlay_Proxy : NSObjectProxyAttribute {
		public CILineOverlay_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILineOverlay ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILineOverlay"); }
	}
	[CILineScreen_Proxy]
	public sealed class CILineScreen_Proxy : NSObjectProxyAttribute {
		public CILineScreen_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILineScreen ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILineScreen"); }
	}
	[CILuminosityBlendMode_Proxy]
	public sealed class CILuminosityBlendMode_Proxy : NSObjectProxyAttribute {
		public CILuminosityBlendMode_Proxy () {}
		public override NSObject CreateObject (nint v) => new CILuminosityBlendMode ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CILuminosityBlendMode"); }
	}
	[CIMaskedVariableBlur_Proxy]
	public sealed class CIMaskedVariableBlur_Proxy : NSObjectProxyAttribute {
		public CIMaskedVariableBlur_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMaskedVariableBlur ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMaskedVariableBlur"); }
	}
	[CIMaskToAlpha_Proxy]
	public sealed class CIMaskToAlpha_Proxy : NSObjectProxyAttribute {
		public CIMaskToAlpha_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMaskToAlpha ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMaskToAlpha"); }
	}
	[CIMaximumComponent_Proxy]
	public sealed class CIMaximumComponent_Proxy : NSObjectProxyAttribute {
		public CIMaximumComponent_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMaximumComponent ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMaximumComponent"); }
	}
	[CIMaximumCompositing_Proxy]
	public sealed class CIMaximumCompositing_Proxy : NSObjectProxyAttribute {
		public CIMaximumCompositing_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMaximumCompositing ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMaximumCompositing"); }
	}
	[CIMaximumScaleTransform_Proxy]
	public sealed class CIMaximumScaleTransform_Proxy : NSObjectProxyAttribute {
		public CIMaximumScaleTransform_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMaximumScaleTransform ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMaximumScaleTransform"); }
	}
	[CIMedianFilter_Proxy]
	public sealed class CIMedianFilter_Proxy : NSObjectProxyAttribute {
		public CIMedianFilter_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMedianFilter ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMedianFilter"); }
	}
	[CIMeshGenerator_Proxy]
	public sealed class CIMeshGenerator_Proxy : NSObjectProxyAttribute {
		public CIMeshGenerator_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMeshGenerator ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMeshGenerator"); }
	}
	[CIMinimumComponent_Proxy]
	public sealed class CIMinimumComponent_Proxy : NSObjectProxyAttribute {
		public CIMinimumComponent_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMinimumComponent ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMinimumComponent"); }
	}
	[CIMinimumCompositing_Proxy]
	public sealed class CIMinimumCompositing_Proxy : NSObjectProxyAttribute {
		public CIMinimumCompositing_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMinimumCompositing ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMinimumCompositing"); }
	}
	[CIMix_Proxy]
	public sealed class CIMix_Proxy : NSObjectProxyAttribute {
		public CIMix_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMix ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMix"); }
	}
	[CIModTransition_Proxy]
	public sealed class CIModTransition_Proxy : NSObjectProxyAttribute {
		public CIModTransition_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIModTransition ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIModTransition"); }
	}
	[CIMorphology_Proxy]
	public sealed class CIMorphology_Proxy : NSObjectProxyAttribute {
		public CIMorphology_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMorphology ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMorphology"); }
	}
	[CIMorphologyGradient_Proxy]
	public sealed class CIMorphologyGradient_Proxy : NSObjectProxyAttribute {
		public CIMorphologyGradient_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMorphologyGradient ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMorphologyGradient"); }
	}
	[CIMorphologyMaximum_Proxy]
	public sealed class CIMorphologyMaximum_Proxy : NSObjectProxyAttribute {
		public CIMorphologyMaximum_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMorphologyMaximum ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMorphologyMaximum"); }
	}
	[CIMorphologyMinimum_Proxy]
	public sealed class CIMorphologyMinimum_Proxy : NSObjectProxyAttribute {
		public CIMorphologyMinimum_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMorphologyMinimum ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMorphologyMinimum"); }
	}
	[CIMorphologyRectangle_Proxy]
	public sealed class CIMorphologyRectangle_Proxy : NSObjectProxyAttribute {
		public CIMorphologyRectangle_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMorphologyRectangle ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMorphologyRectangle"); }
	}
	[CIMorphologyRectangleMaximum_Proxy]
	public sealed class CIMorphologyRectangleMaximum_Proxy : NSObjectProxyAttribute {
		public CIMorphologyRectangleMaximum_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMorphologyRectangleMaximum ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMorphologyRectangleMaximum"); }
	}
	[CIMorphologyRectangleMinimum_Proxy]
	public sealed class CIMorphologyRectangleMinimum_Proxy : NSObjectProxyAttribute {
		public CIMorphologyRectangleMinimum_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMorphologyRectangleMinimum ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMorphologyRectangleMinimum"); }
	}
	[CIMotionBlur_Proxy]
	public sealed class CIMotionBlur_Proxy : NSObjectProxyAttribute {
		public CIMotionBlur_Proxy () {}
		public override NSObject CreateObject (nint v) => new CIMotionBlur ((NativeHandle) v);
		public override nint GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CoreImage_CIMotionBlur"); }
	}
}
