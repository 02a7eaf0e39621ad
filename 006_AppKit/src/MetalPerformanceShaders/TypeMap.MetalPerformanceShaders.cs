/*
 * Maps native pointers onto managed MetalPerformanceShaders objects through stateless attribute
 * classes, each applied to itself. Sixteen protocol proxies wrap a pointer in the matching Wrapper
 * type, passing w along, and return the protocol name. Twenty-three class proxies build the
 * managed object over a pointer and return a class handle found by name, with is_custom_type
 * cleared. Managed names spell Cnn, nn and Svgf where the native strings use CNN, NN and SVGF, so
 * each lookup goes by its literal string, not by the type name. Two data-source class proxies look
 * up names with a Microsoft_macOS__ prefix instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ObjCRuntime;

namespace MetalPerformanceShaders {
	/// <summary>
	/// Like every proxy here, the class is its own attribute and needs the empty public constructor
	/// for that use.
	/// </summary>
	[IMPSCnnBatchNormalizationDataSource_Proxy]
	public sealed class IMPSCnnBatchNormalizationDataSource_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSCnnBatchNormalizationDataSource_Proxy ()
		{
		}

		/// <summary>
		/// Returns a fresh MPSCnnBatchNormalizationDataSourceWrapper for v on every call, and no
		/// cache is kept. Comparing two results for one pointer by reference gives false.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			// The (nint) cast is an identity conversion for IntPtr. The handle then goes, with w
			// as given, to the wrapper constructor.
			return new global::MetalPerformanceShaders.MPSCnnBatchNormalizationDataSourceWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MPSCNNBatchNormalizationDataSource";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSCnnConvolutionDataSource_Proxy]
	public sealed class IMPSCnnConvolutionDataSource_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSCnnConvolutionDataSource_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalPerformanceShaders.MPSCnnConvolutionDataSourceWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			// This name follows the same rule: IMPSCnnConvolutionDataSource maps to
			// MPSCNNConvolutionDataSource.
			return "MPSCNNConvolutionDataSource";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSCnnGroupNormalizationDataSource_Proxy]
	public sealed class IMPSCnnGroupNormalizationDataSource_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSCnnGroupNormalizationDataSource_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalPerformanceShaders.MPSCnnGroupNormalizationDataSourceWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MPSCNNGroupNormalizationDataSource";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSCnnInstanceNormalizationDataSource_Proxy]
	public sealed class IMPSCnnInstanceNormalizationDataSource_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSCnnInstanceNormalizationDataSource_Proxy ()
		{
		}

		/// <summary>
		/// Instance normalization uses the same one-wrapper-per-call pattern as the data-source
		/// proxies above.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalPerformanceShaders.MPSCnnInstanceNormalizationDataSourceWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MPSCNNInstanceNormalizationDataSource";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSDeviceProvider_Proxy]
	public sealed class IMPSDeviceProvider_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSDeviceProvider_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalPerformanceShaders.MPSDeviceProviderWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			// For the device provider, the native name is the interface name minus its I, with no
			// case change.
			return "MPSDeviceProvider";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSHandle_Proxy]
	public sealed class IMPSHandle_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSHandle_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			// Builds an MPSHandleWrapper over the pointer and forwards w untouched.
			return new global::MetalPerformanceShaders.MPSHandleWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MPSHandle";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSHeapProvider_Proxy]
	public sealed class IMPSHeapProvider_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSHeapProvider_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalPerformanceShaders.MPSHeapProviderWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MPSHeapProvider";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSImageAllocator_Proxy]
	public sealed class IMPSImageAllocator_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSImageAllocator_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			// Each allocator protocol in this file (image, NDArray and SVGF texture) gets its own
			// wrapper type, and none shares one.
			return new global::MetalPerformanceShaders.MPSImageAllocatorWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MPSImageAllocator";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSImageSizeEncodingState_Proxy]
	public sealed class IMPSImageSizeEncodingState_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSImageSizeEncodingState_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalPerformanceShaders.MPSImageSizeEncodingStateWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			// Encoding state keeps the same spelling in both names, apart from the leading I.
			return "MPSImageSizeEncodingState";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSImageTransformProvider_Proxy]
	public sealed class IMPSImageTransformProvider_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSImageTransformProvider_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalPerformanceShaders.MPSImageTransformProviderWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MPSImageTransformProvider";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSNDArrayAllocator_Proxy]
	public sealed class IMPSNDArrayAllocator_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSNDArrayAllocator_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalPerformanceShaders.MPSNDArrayAllocatorWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			// NDArray is capitalized in both names, so this string equals the interface name
			// without its I.
			return "MPSNDArrayAllocator";
		}
	}
}

namespace MetalPerformanceShaders {
	/// <summary>
	/// Here the managed name has a lowercase nn after MPS, while the native protocol uses NN.
	/// </summary>
	[IMPSnnGramMatrixCallback_Proxy]
	public sealed class IMPSnnGramMatrixCallback_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSnnGramMatrixCallback_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalPerformanceShaders.MPSnnGramMatrixCallbackWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			// MPSNNGramMatrixCallback is the native spelling for IMPSnnGramMatrixCallback.
			// Objective-C names are case sensitive, so MPSnnGramMatrixCallback would name a
			// different protocol.
			return "MPSNNGramMatrixCallback";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSNNLossCallback_Proxy]
	public sealed class IMPSNNLossCallback_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSNNLossCallback_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalPerformanceShaders.MPSNNLossCallbackWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			// Unlike the gram-matrix proxy above, this interface already writes NN, so no case
			// change is needed.
			return "MPSNNLossCallback";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSNNPadding_Proxy]
	public sealed class IMPSNNPadding_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSNNPadding_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalPerformanceShaders.MPSNNPaddingWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			// For padding, the name again differs from the interface only by the missing I.
			return "MPSNNPadding";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSNNTrainableNode_Proxy]
	public sealed class IMPSNNTrainableNode_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSNNTrainableNode_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			// Builds the trainable node wrapper the same way as the others: one new object per
			// call.
			return new global::MetalPerformanceShaders.MPSNNTrainableNodeWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MPSNNTrainableNode";
		}
	}
}

namespace MetalPerformanceShaders {
	[IMPSSvgfTextureAllocator_Proxy]
	public sealed class IMPSSvgfTextureAllocator_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMPSSvgfTextureAllocator_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalPerformanceShaders.MPSSvgfTextureAllocatorWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			// The native name writes SVGF in capitals, while the managed names use Svgf, so
			// IMPSSvgfTextureAllocator becomes MPSSVGFTextureAllocator.
			return "MPSSVGFTextureAllocator";
		}
	}
}

namespace MetalPerformanceShaders {
	/// <summary>
	/// This is the first of the class proxies. They derive from NSObjectProxyAttribute, take only a
	/// pointer in CreateObject, and report a class handle rather than a protocol name.
	/// </summary>
	[MPSAccelerationStructure_Proxy]
	public sealed class MPSAccelerationStructure_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSAccelerationStructure_Proxy ()
		{
		}

		/// <summary>
		/// Builds a new MPSAccelerationStructure through its NativeHandle constructor, with no
		/// second argument like w.
		/// </summary>
		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSAccelerationStructure (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		/// <summary>
		/// The ref parameter is overwritten and never read, so it leaves as false whatever the
		/// caller passed in.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// Class.GetHandle looks the native class up by this exact name each time the method
			// runs.
			return Class.GetHandle ("MPSAccelerationStructure");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSAccelerationStructureGroup_Proxy]
	public sealed class MPSAccelerationStructureGroup_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSAccelerationStructureGroup_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSAccelerationStructureGroup (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// The name matches the managed type exactly, because it has no Cnn part to change.
			return Class.GetHandle ("MPSAccelerationStructureGroup");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSBinaryImageKernel_Proxy]
	public sealed class MPSBinaryImageKernel_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSBinaryImageKernel_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSBinaryImageKernel (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// MPSBinaryImageKernel also has identical managed and native names.
			return Class.GetHandle ("MPSBinaryImageKernel");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnAdd_Proxy]
	public sealed class MPSCnnAdd_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnAdd_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnAdd (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// This is the first CNN case among the classes: MPSCnnAdd looks up MPSCNNAdd. The
			// literal, not the type name, decides which class is found.
			return Class.GetHandle ("MPSCNNAdd");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnAddGradient_Proxy]
	public sealed class MPSCnnAddGradient_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnAddGradient_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnAddGradient (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// Gradient classes get the same mapping, in which only Cnn turns into CNN.
			return Class.GetHandle ("MPSCNNAddGradient");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnArithmetic_Proxy]
	public sealed class MPSCnnArithmetic_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnArithmetic_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnArithmetic (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// Arithmetic maps as MPSCnnArithmetic to MPSCNNArithmetic.
			return Class.GetHandle ("MPSCNNArithmetic");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnArithmeticGradient_Proxy]
	public sealed class MPSCnnArithmeticGradient_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnArithmeticGradient_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnArithmeticGradient (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			return Class.GetHandle ("MPSCNNArithmeticGradient");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnArithmeticGradientState_Proxy]
	public sealed class MPSCnnArithmeticGradientState_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnArithmeticGradientState_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnArithmeticGradientState (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// Gradient state maps as MPSCnnArithmeticGradientState to
			// MPSCNNArithmeticGradientState. Every other letter stays as it is.
			return Class.GetHandle ("MPSCNNArithmeticGradientState");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnBatchNormalization_Proxy]
	public sealed class MPSCnnBatchNormalization_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnBatchNormalization_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnBatchNormalization (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// Batch normalization uses the CNN spelling, like the arithmetic classes above.
			return Class.GetHandle ("MPSCNNBatchNormalization");
		}
	}
}

namespace MetalPerformanceShaders {
	/// <summary>
	/// This class proxy pairs with the IMPSCnnBatchNormalizationDataSource protocol proxy above.
	/// That one yields a wrapper, while this one yields an MPSCnnBatchNormalizationDataSource
	/// object.
	/// </summary>
	[MPSCnnBatchNormalizationDataSource_Proxy]
	public sealed class MPSCnnBatchNormalizationDataSource_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnBatchNormalizationDataSource_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnBatchNormalizationDataSource (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// Unlike the neighbouring lookups, this name carries a
			// Microsoft_macOS__MetalPerformanceShaders_ prefix and keeps the managed Cnn spelling.
			// is_custom_type is still set to false.
			return Class.GetHandle ("Microsoft_macOS__MetalPerformanceShaders_MPSCnnBatchNormalizationDataSource");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnBatchNormalizationGradient_Proxy]
	public sealed class MPSCnnBatchNormalizationGradient_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnBatchNormalizationGradient_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnBatchNormalizationGradient (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// The gradient kernel for batch normalization returns to the plain native CNN name
			// with no prefix.
			return Class.GetHandle ("MPSCNNBatchNormalizationGradient");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnBatchNormalizationGradientNode_Proxy]
	public sealed class MPSCnnBatchNormalizationGradientNode_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnBatchNormalizationGradientNode_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnBatchNormalizationGradientNode (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// Node classes map with the same Cnn to CNN change as their kernel classes.
			return Class.GetHandle ("MPSCNNBatchNormalizationGradientNode");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnBatchNormalizationNode_Proxy]
	public sealed class MPSCnnBatchNormalizationNode_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnBatchNormalizationNode_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnBatchNormalizationNode (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// The forward node follows the gradient node above: Cnn is raised to CNN and the rest
			// is unchanged.
			return Class.GetHandle ("MPSCNNBatchNormalizationNode");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnBatchNormalizationState_Proxy]
	public sealed class MPSCnnBatchNormalizationState_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnBatchNormalizationState_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnBatchNormalizationState (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// State objects are built the same way as kernels: a new managed instance for each
			// pointer.
			return Class.GetHandle ("MPSCNNBatchNormalizationState");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnBatchNormalizationStatistics_Proxy]
	public sealed class MPSCnnBatchNormalizationStatistics_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnBatchNormalizationStatistics_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnBatchNormalizationStatistics (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// The statistics class name gains only the CNN capitals in its native form.
			return Class.GetHandle ("MPSCNNBatchNormalizationStatistics");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnBatchNormalizationStatisticsGradient_Proxy]
	public sealed class MPSCnnBatchNormalizationStatisticsGradient_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnBatchNormalizationStatisticsGradient_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnBatchNormalizationStatisticsGradient (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// The statistics gradient keeps the full managed suffix and changes only the CNN part.
			return Class.GetHandle ("MPSCNNBatchNormalizationStatisticsGradient");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnBinaryConvolution_Proxy]
	public sealed class MPSCnnBinaryConvolution_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnBinaryConvolution_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnBinaryConvolution (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// Binary convolution maps as MPSCnnBinaryConvolution to MPSCNNBinaryConvolution.
			return Class.GetHandle ("MPSCNNBinaryConvolution");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnBinaryConvolutionNode_Proxy]
	public sealed class MPSCnnBinaryConvolutionNode_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnBinaryConvolutionNode_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnBinaryConvolutionNode (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// The binary convolution node follows its kernel's mapping with Node appended.
			return Class.GetHandle ("MPSCNNBinaryConvolutionNode");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnBinaryFullyConnected_Proxy]
	public sealed class MPSCnnBinaryFullyConnected_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnBinaryFullyConnected_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnBinaryFullyConnected (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// For the fully connected variant, the Cnn to CNN change again gives the native name.
			return Class.GetHandle ("MPSCNNBinaryFullyConnected");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnBinaryFullyConnectedNode_Proxy]
	public sealed class MPSCnnBinaryFullyConnectedNode_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnBinaryFullyConnectedNode_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnBinaryFullyConnectedNode (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// This node proxy builds a new MPSCnnBinaryFullyConnectedNode for each pointer.
			return Class.GetHandle ("MPSCNNBinaryFullyConnectedNode");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnBinaryKernel_Proxy]
	public sealed class MPSCnnBinaryKernel_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnBinaryKernel_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnBinaryKernel (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// Binary kernel lookups use MPSCNNBinaryKernel. Passing the managed spelling instead
			// would name a different class.
			return Class.GetHandle ("MPSCNNBinaryKernel");
		}
	}
}

namespace MetalPerformanceShaders {
	[MPSCnnConvolution_Proxy]
	public sealed class MPSCnnConvolution_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnConvolution_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnConvolution (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// The convolution class keeps the CNN capitals like the other kernels.
			return Class.GetHandle ("MPSCNNConvolution");
		}
	}
}

namespace MetalPerformanceShaders {
	/// <summary>
	/// This class proxy for the convolution data source pairs with the IMPSCnnConvolutionDataSource
	/// protocol proxy, just as the batch normalization pair does.
	/// </summary>
	[MPSCnnConvolutionDataSource_Proxy]
	public sealed class MPSCnnConvolutionDataSource_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnConvolutionDataSource_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MPSCnnConvolutionDataSource (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// The name is the Microsoft_macOS__ prefix, the namespace and the managed type name
			// with its Cnn spelling, the same shape as the batch normalization data source lookup.
			return Class.GetHandle ("Microsoft_macOS__MetalPerformanceShaders_MPSCnnConvolutionDataSource");
		}
	}
}
