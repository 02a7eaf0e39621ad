using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;

using Foundation;

#nullable enable

namespace MetalPerformanceShaders {
	[MPSCnnSoftMax_Proxy]
	public sealed class MPSCnnSoftMax_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnSoftMax_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnSoftMax (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNSoftMax");
		}
	}
	
	[MPSCnnSoftMaxGradient_Proxy]
	public sealed class MPSCnnSoftMaxGradient_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnSoftMaxGradient_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnSoftMaxGradient (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNSoftMaxGradient");
		}
	}
	
	[MPSCnnSoftMaxGradientNode_Proxy]
	public sealed class MPSCnnSoftMaxGradientNode_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnSoftMaxGradientNode_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnSoftMaxGradientNode (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNSoftMaxGradientNode");
		}
	}
	
	[MPSCnnSoftMaxNode_Proxy]
	public sealed class MPSCnnSoftMaxNode_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnSoftMaxNode_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnSoftMaxNode (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNSoftMaxNode");
		}
	}
	
	[MPSCnnSpatialNormalization_Proxy]
	public sealed class MPSCnnSpatialNormalization_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnSpatialNormalization_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnSpatialNormalization (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNSpatialNormalization");
		}
	}
	
	[MPSCnnSpatialNormalizationGradient_Proxy]
	public sealed class MPSCnnSpatialNormalizationGradient_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnSpatialNormalizationGradient_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnSpatialNormalizationGradient (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNSpatialNormalizationGradient");
		}
	}
	
	[MPSCnnSpatialNormalizationGradientNode_Proxy]
	public sealed class MPSCnnSpatialNormalizationGradientNode_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnSpatialNormalizationGradientNode_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnSpatialNormalizationGradientNode (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNSpatialNormalizationGradientNode");
		}
	}
	
	[MPSCnnSpatialNormalizationNode_Proxy]
	public sealed class MPSCnnSpatialNormalizationNode_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnSpatialNormalizationNode_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnSpatialNormalizationNode (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNSpatialNormalizationNode");
		}
	}
	
	[MPSCnnSubPixelConvolutionDescriptor_Proxy]
	public sealed class MPSCnnSubPixelConvolutionDescriptor_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnSubPixelConvolutionDescriptor_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnSubPixelConvolutionDescriptor (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNSubPixelConvolutionDescriptor");
		}
	}
	
	[MPSCnnSubtract_Proxy]
	public sealed class MPSCnnSubtract_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnSubtract_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnSubtract (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNSubtract");
		}
	}
	
	[MPSCnnSubtractGradient_Proxy]
	public sealed class MPSCnnSubtractGradient_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnSubtractGradient_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnSubtractGradient (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNSubtractGradient");
		}
	}
	
	[MPSCnnUpsampling_Proxy]
	public sealed class MPSCnnUpsampling_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnUpsampling_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnUpsampling (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNUpsampling");
		}
	}
	
	[MPSCnnUpsamplingBilinear_Proxy]
	public sealed class MPSCnnUpsamplingBilinear_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnUpsamplingBilinear_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnUpsamplingBilinear (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNUpsamplingBilinear");
		}
	}
	
	[MPSCnnUpsamplingBilinearGradient_Proxy]
	public sealed class MPSCnnUpsamplingBilinearGradient_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnUpsamplingBilinearGradient_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnUpsamplingBilinearGradient (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNUpsamplingBilinearGradient");
		}
	}
	
	[MPSCnnUpsamplingBilinearGradientNode_Proxy]
	public sealed class MPSCnnUpsamplingBilinearGradientNode_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnUpsamplingBilinearGradientNode_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnUpsamplingBilinearGradientNode (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNUpsamplingBilinearGradientNode");
		}
	}
	
	[MPSCnnUpsamplingBilinearNode_Proxy]
	public sealed class MPSCnnUpsamplingBilinearNode_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnUpsamplingBilinearNode_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnUpsamplingBilinearNode (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNUpsamplingBilinearNode");
		}
	}
	
	[MPSCnnUpsamplingGradient_Proxy]
	public sealed class MPSCnnUpsamplingGradient_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnUpsamplingGradient_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnUpsamplingGradient (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNUpsamplingGradient");
		}
	}
	
	[MPSCnnUpsamplingNearest_Proxy]
	public sealed class MPSCnnUpsamplingNearest_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnUpsamplingNearest_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnUpsamplingNearest (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNUpsamplingNearest");
		}
	}
	
	[MPSCnnUpsamplingNearestGradient_Proxy]
	public sealed class MPSCnnUpsamplingNearestGradient_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnUpsamplingNearestGradient_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnUpsamplingNearestGradient (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNUpsamplingNearestGradient");
		}
	}
	
	[MPSCnnUpsamplingNearestGradientNode_Proxy]
	public sealed class MPSCnnUpsamplingNearestGradientNode_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnUpsamplingNearestGradientNode_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnUpsamplingNearestGradientNode (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNUpsamplingNearestGradientNode");
		}
	}
	
	[MPSCnnUpsamplingNearestNode_Proxy]
	public sealed class MPSCnnUpsamplingNearestNode_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnUpsamplingNearestNode_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnUpsamplingNearestNode (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNUpsamplingNearestNode");
		}
	}
	
	[MPSCnnYoloLoss_Proxy]
	public sealed class MPSCnnYoloLoss_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnYoloLoss_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnYoloLoss (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNYOLOLoss");
		}
	}
	
	[MPSCnnYoloLossDescriptor_Proxy]
	public sealed class MPSCnnYoloLossDescriptor_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnYoloLossDescriptor_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnYoloLossDescriptor (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNYOLOLossDescriptor");
		}
	}
	
	[MPSCnnYoloLossNode_Proxy]
	public sealed class MPSCnnYoloLossNode_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCnnYoloLossNode_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCnnYoloLossNode (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCNNYOLOLossNode");
		}
	}
	
	[MPSCommandBuffer_Proxy]
	public sealed class MPSCommandBuffer_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSCommandBuffer_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSCommandBuffer (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSCommandBuffer");
		}
	}
	
	[MPSGRUDescriptor_Proxy]
	public sealed class MPSGRUDescriptor_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSGRUDescriptor_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSGRUDescriptor (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSGRUDescriptor");
		}
	}
	
	[MPSImage_Proxy]
	public sealed class MPSImage_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImage_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImage (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImage");
		}
	}
	
	[MPSImageAdd_Proxy]
	public sealed class MPSImageAdd_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageAdd_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageAdd (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageAdd");
		}
	}
	
	[MPSImageAreaMax_Proxy]
	public sealed class MPSImageAreaMax_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageAreaMax_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageAreaMax (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageAreaMax");
		}
	}
	
	[MPSImageAreaMin_Proxy]
	public sealed class MPSImageAreaMin_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageAreaMin_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageAreaMin (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageAreaMin");
		}
	}
	
	[MPSImageArithmetic_Proxy]
	public sealed class MPSImageArithmetic_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageArithmetic_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageArithmetic (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageArithmetic");
		}
	}
	
	[MPSImageBilinearScale_Proxy]
	public sealed class MPSImageBilinearScale_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageBilinearScale_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageBilinearScale (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageBilinearScale");
		}
	}
	
	[MPSImageBox_Proxy]
	public sealed class MPSImageBox_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageBox_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageBox (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageBox");
		}
	}
	
	[MPSImageCanny_Proxy]
	public sealed class MPSImageCanny_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageCanny_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageCanny (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageCanny");
		}
	}
	
	[MPSImageConversion_Proxy]
	public sealed class MPSImageConversion_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageConversion_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageConversion (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageConversion");
		}
	}
	
	[MPSImageConvolution_Proxy]
	public sealed class MPSImageConvolution_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageConvolution_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageConvolution (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageConvolution");
		}
	}
	
	[MPSImageCopyToMatrix_Proxy]
	public sealed class MPSImageCopyToMatrix_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageCopyToMatrix_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageCopyToMatrix (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageCopyToMatrix");
		}
	}
	
	[MPSImageDescriptor_Proxy]
	public sealed class MPSImageDescriptor_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageDescriptor_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageDescriptor (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageDescriptor");
		}
	}
	
	[MPSImageDilate_Proxy]
	public sealed class MPSImageDilate_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageDilate_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageDilate (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageDilate");
		}
	}
	
	[MPSImageDivide_Proxy]
	public sealed class MPSImageDivide_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageDivide_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageDivide (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageDivide");
		}
	}
	
	[MPSImageEDLines_Proxy]
	public sealed class MPSImageEDLines_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageEDLines_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageEDLines (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageEDLines");
		}
	}
	
	[MPSImageErode_Proxy]
	public sealed class MPSImageErode_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageErode_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageErode (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageErode");
		}
	}
	
	[MPSImageEuclideanDistanceTransform_Proxy]
	public sealed class MPSImageEuclideanDistanceTransform_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageEuclideanDistanceTransform_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageEuclideanDistanceTransform (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageEuclideanDistanceTransform");
		}
	}
	
	[MPSImageFindKeypoints_Proxy]
	public sealed class MPSImageFindKeypoints_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageFindKeypoints_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageFindKeypoints (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageFindKeypoints");
		}
	}
	
	[MPSImageGaussianBlur_Proxy]
	public sealed class MPSImageGaussianBlur_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageGaussianBlur_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageGaussianBlur (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageGaussianBlur");
		}
	}
	
	[MPSImageGaussianPyramid_Proxy]
	public sealed class MPSImageGaussianPyramid_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageGaussianPyramid_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageGaussianPyramid (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageGaussianPyramid");
		}
	}
	
	[MPSImageGuidedFilter_Proxy]
	public sealed class MPSImageGuidedFilter_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageGuidedFilter_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageGuidedFilter (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageGuidedFilter");
		}
	}
	
	[MPSImageHistogram_Proxy]
	public sealed class MPSImageHistogram_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageHistogram_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageHistogram (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageHistogram");
		}
	}
	
	[MPSImageHistogramEqualization_Proxy]
	public sealed class MPSImageHistogramEqualization_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageHistogramEqualization_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageHistogramEqualization (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageHistogramEqualization");
		}
	}
	
	[MPSImageHistogramSpecification_Proxy]
	public sealed class MPSImageHistogramSpecification_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageHistogramSpecification_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageHistogramSpecification (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageHistogramSpecification");
		}
	}
	
	[MPSImageIntegral_Proxy]
	public sealed class MPSImageIntegral_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageIntegral_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageIntegral (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageIntegral");
		}
	}
	
	[MPSImageIntegralOfSquares_Proxy]
	public sealed class MPSImageIntegralOfSquares_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageIntegralOfSquares_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageIntegralOfSquares (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageIntegralOfSquares");
		}
	}
	
	[MPSImageLanczosScale_Proxy]
	public sealed class MPSImageLanczosScale_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageLanczosScale_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageLanczosScale (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageLanczosScale");
		}
	}
	
	[MPSImageLaplacian_Proxy]
	public sealed class MPSImageLaplacian_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageLaplacian_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageLaplacian (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageLaplacian");
		}
	}
	
	[MPSImageLaplacianPyramid_Proxy]
	public sealed class MPSImageLaplacianPyramid_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageLaplacianPyramid_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageLaplacianPyramid (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageLaplacianPyramid");
		}
	}
	
	[MPSImageLaplacianPyramidAdd_Proxy]
	public sealed class MPSImageLaplacianPyramidAdd_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageLaplacianPyramidAdd_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageLaplacianPyramidAdd (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageLaplacianPyramidAdd");
		}
	}
	
	[MPSImageLaplacianPyramidSubtract_Proxy]
	public sealed class MPSImageLaplacianPyramidSubtract_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageLaplacianPyramidSubtract_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageLaplacianPyramidSubtract (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageLaplacianPyramidSubtract");
		}
	}
	
	[MPSImageMedian_Proxy]
	public sealed class MPSImageMedian_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageMedian_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageMedian (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageMedian");
		}
	}
	
	[MPSImageMultiply_Proxy]
	public sealed class MPSImageMultiply_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageMultiply_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageMultiply (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageMultiply");
		}
	}
	
	[MPSImageNormalizedHistogram_Proxy]
	public sealed class MPSImageNormalizedHistogram_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public MPSImageNormalizedHistogram_Proxy () {}
		public override NSObject CreateObject (nint v)
		{
			return new MPSImageNormalizedHistogram (new ObjCRuntime.NativeHandle (v));
		}
		
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return ObjCRuntime.Class.GetHandle ("MPSImageNormalizedHistogram");
		}
	}
}
