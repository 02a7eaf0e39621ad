/*
 * Links native Objective-C classes from the Metal Performance Shaders neural-network set to
 * managed wrapper types, with one sealed proxy class for each link. Each proxy derives from
 * NSObjectProxyAttribute and is applied to itself as an attribute. Its two overrides hold the
 * whole link. CreateObject turns a native handle into a new instance of the matching managed type
 * through that type's handle constructor. GetClassHandle clears its ref flag and returns the
 * runtime handle for the native class named by a string literal. No proxy holds state, so none
 * depends on call order or on another proxy.
 */
using System;
using ObjCRuntime;
using Foundation;

using CoreFoundation;
using CoreGraphics;
using Metal;
using MetalKit;
using MetalPerformanceShaders;

namespace MetalPerformanceShaders {
	/// <summary>
	/// Each class carries itself as its attribute, so renaming a class means editing both the
	/// attribute and the declaration, or the file stops compiling.
	/// </summary>
	[MPSNNMultiplicationGradientNode_Proxy]
	public sealed class MPSNNMultiplicationGradientNode_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// The parameterless constructor passes nothing to the base, so a proxy instance carries no
		/// settings of its own, and any two instances of one proxy behave identically.
		/// </summary>
		public MPSNNMultiplicationGradientNode_Proxy () : base () { }
		/// <summary>
		/// Wraps the native handle v in a new managed object. Nothing here checks v, so a zero
		/// handle goes straight to the wrapper's constructor, and every call builds a new wrapper
		/// rather than reusing one.
		/// </summary>
		public override NSObject CreateObject (nint v) { 
			return new MPSNNMultiplicationGradientNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			// The ref flag gets a defined false before the lookup. The literal must be the exact
			// native class name, because the lookup matches it as text and never consults the
			// managed type.
			v = false; return Class.GetHandle ("MPSNNMultiplicationGradientNode");
		}
	}
	/// <summary>
	/// This is the forward counterpart of the gradient node above. The two proxies share no code,
	/// so a change to one name string leaves the other untouched.
	/// </summary>
	[MPSNNMultiplicationNode_Proxy]
	public sealed class MPSNNMultiplicationNode_Proxy : NSObjectProxyAttribute {
		public MPSNNMultiplicationNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNMultiplicationNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNMultiplicationNode");
		}
	}
	/// <summary>
	/// The return type is NSObject, so a caller that needs MPSNNNeuronDescriptor members must cast
	/// the result of CreateObject.
	/// </summary>
	[MPSNNNeuronDescriptor_Proxy]
	public sealed class MPSNNNeuronDescriptor_Proxy : NSObjectProxyAttribute {
		public MPSNNNeuronDescriptor_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNNeuronDescriptor (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNNeuronDescriptor");
		}
	}
	/// <summary>
	/// This proxy always builds a plain MPSNNOptimizer and never one of the optimizer subclasses
	/// mapped just below, because each of those has its own proxy.
	/// </summary>
	[MPSNNOptimizer_Proxy]
	public sealed class MPSNNOptimizer_Proxy : NSObjectProxyAttribute {
		public MPSNNOptimizer_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNOptimizer (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNOptimizer");
		}
	}
	/// <summary>
	/// Here the literal and the managed type name match letter for letter, unlike the RMSProp entry
	/// two classes further on.
	/// </summary>
	[MPSNNOptimizerAdam_Proxy]
	public sealed class MPSNNOptimizerAdam_Proxy : NSObjectProxyAttribute {
		public MPSNNOptimizerAdam_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNOptimizerAdam (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNOptimizerAdam");
		}
	}
	/// <summary>
	/// This mapping builds optimizer descriptor wrappers. It follows the same pattern as the
	/// optimizer kernels but stands on its own.
	/// </summary>
	[MPSNNOptimizerDescriptor_Proxy]
	public sealed class MPSNNOptimizerDescriptor_Proxy : NSObjectProxyAttribute {
		public MPSNNOptimizerDescriptor_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNOptimizerDescriptor (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNOptimizerDescriptor");
		}
	}
	[MPSNNOptimizerRmsProp_Proxy]
	public sealed class MPSNNOptimizerRmsProp_Proxy : NSObjectProxyAttribute {
		public MPSNNOptimizerRmsProp_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNOptimizerRmsProp (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			// The native name is spelled MPSNNOptimizerRMSProp while the managed type is
			// MPSNNOptimizerRmsProp. The literal has to keep the native capitals, so this is the
			// one place in the file where the string does not equal the C# type name.
			v = false; return Class.GetHandle ("MPSNNOptimizerRMSProp");
		}
	}
	/// <summary>
	/// The long name is copied into the literal character for character. The compiler does not
	/// check string literals, so a typo would only surface when the lookup runs.
	/// </summary>
	[MPSNNOptimizerStochasticGradientDescent_Proxy]
	public sealed class MPSNNOptimizerStochasticGradientDescent_Proxy : NSObjectProxyAttribute {
		public MPSNNOptimizerStochasticGradientDescent_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNOptimizerStochasticGradientDescent (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNOptimizerStochasticGradientDescent");
		}
	}
	/// <summary>
	/// Four padding proxies follow in a row: the kernel, its gradient, the gradient node and the
	/// node. Each one names its own class, so renaming one does not rename the others.
	/// </summary>
	[MPSNNPad_Proxy]
	public sealed class MPSNNPad_Proxy : NSObjectProxyAttribute {
		public MPSNNPad_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNPad (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNPad");
		}
	}
	[MPSNNPadGradient_Proxy]
	public sealed class MPSNNPadGradient_Proxy : NSObjectProxyAttribute {
		public MPSNNPadGradient_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			// This builds a MPSNNPadGradient only, never a MPSNNPad, even though the two sit next
			// to each other and look alike.
			return new MPSNNPadGradient (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNPadGradient");
		}
	}
	/// <summary>
	/// The gradient node for padding. Its literal adds Node to the gradient name above, and the two
	/// must not be swapped, or each proxy would report the other's class.
	/// </summary>
	[MPSNNPadGradientNode_Proxy]
	public sealed class MPSNNPadGradientNode_Proxy : NSObjectProxyAttribute {
		public MPSNNPadGradientNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNPadGradientNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNPadGradientNode");
		}
	}
	/// <summary>
	/// The forward padding node closes the group of four. Its lookup string is the shortest of
	/// them.
	/// </summary>
	[MPSNNPadNode_Proxy]
	public sealed class MPSNNPadNode_Proxy : NSObjectProxyAttribute {
		public MPSNNPadNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNPadNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNPadNode");
		}
	}
	/// <summary>
	/// Binary and unary reduction bases sit at either end of the reduction kernels. Each specific
	/// proxy between them constructs only its own type, never a base.
	/// </summary>
	[MPSNNReduceBinary_Proxy]
	public sealed class MPSNNReduceBinary_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceBinary_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceBinary (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceBinary");
		}
	}
	/// <summary>
	/// Column reductions come in four variants, max, mean, min and sum. Each has its own proxy and
	/// literal, and none falls back to another.
	/// </summary>
	[MPSNNReduceColumnMax_Proxy]
	public sealed class MPSNNReduceColumnMax_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceColumnMax_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceColumnMax (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceColumnMax");
		}
	}
	/// <summary>
	/// This is the mean variant of the column reductions. It has the same shape as its neighbours,
	/// with only the type and the string changed.
	/// </summary>
	[MPSNNReduceColumnMean_Proxy]
	public sealed class MPSNNReduceColumnMean_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceColumnMean_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceColumnMean (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceColumnMean");
		}
	}
	/// <summary>
	/// In the column minimum entry, the managed constructor and the native name must refer to the
	/// same class, because nothing here cross-checks them.
	/// </summary>
	[MPSNNReduceColumnMin_Proxy]
	public sealed class MPSNNReduceColumnMin_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceColumnMin_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceColumnMin (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceColumnMin");
		}
	}
	/// <summary>
	/// The column sum entry is the last of the column group. The row group further down repeats the
	/// same four operations.
	/// </summary>
	[MPSNNReduceColumnSum_Proxy]
	public sealed class MPSNNReduceColumnSum_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceColumnSum_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceColumnSum (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceColumnSum");
		}
	}
	/// <summary>
	/// Feature-channel-and-weight reductions pair a mean variant and a sum variant, each with a
	/// separate literal.
	/// </summary>
	[MPSNNReduceFeatureChannelsAndWeightsMean_Proxy]
	public sealed class MPSNNReduceFeatureChannelsAndWeightsMean_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceFeatureChannelsAndWeightsMean_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceFeatureChannelsAndWeightsMean (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceFeatureChannelsAndWeightsMean");
		}
	}
	/// <summary>
	/// This is the sum half of that pair. Editing the mean proxy does not carry over to it.
	/// </summary>
	[MPSNNReduceFeatureChannelsAndWeightsSum_Proxy]
	public sealed class MPSNNReduceFeatureChannelsAndWeightsSum_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceFeatureChannelsAndWeightsSum_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceFeatureChannelsAndWeightsSum (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceFeatureChannelsAndWeightsSum");
		}
	}
	/// <summary>
	/// Argument reductions over feature channels come as a max and a min. Each proxy constructs
	/// only its own wrapper type.
	/// </summary>
	[MPSNNReduceFeatureChannelsArgumentMax_Proxy]
	public sealed class MPSNNReduceFeatureChannelsArgumentMax_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceFeatureChannelsArgumentMax_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceFeatureChannelsArgumentMax (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceFeatureChannelsArgumentMax");
		}
	}
	/// <summary>
	/// The min counterpart of the argument reduction above, mapped the same way.
	/// </summary>
	[MPSNNReduceFeatureChannelsArgumentMin_Proxy]
	public sealed class MPSNNReduceFeatureChannelsArgumentMin_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceFeatureChannelsArgumentMin_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceFeatureChannelsArgumentMin (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceFeatureChannelsArgumentMin");
		}
	}
	/// <summary>
	/// Plain feature-channel reductions follow: max, mean, min and sum, in alphabetical order like
	/// the rest of the file.
	/// </summary>
	[MPSNNReduceFeatureChannelsMax_Proxy]
	public sealed class MPSNNReduceFeatureChannelsMax_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceFeatureChannelsMax_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceFeatureChannelsMax (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceFeatureChannelsMax");
		}
	}
	/// <summary>
	/// The feature-channel mean entry. Its wrapper is created from the handle v alone, with no
	/// extra arguments.
	/// </summary>
	[MPSNNReduceFeatureChannelsMean_Proxy]
	public sealed class MPSNNReduceFeatureChannelsMean_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceFeatureChannelsMean_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceFeatureChannelsMean (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceFeatureChannelsMean");
		}
	}
	/// <summary>
	/// The feature-channel min entry. The flag is cleared here as in every other GetClassHandle in
	/// this file.
	/// </summary>
	[MPSNNReduceFeatureChannelsMin_Proxy]
	public sealed class MPSNNReduceFeatureChannelsMin_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceFeatureChannelsMin_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceFeatureChannelsMin (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceFeatureChannelsMin");
		}
	}
	/// <summary>
	/// The feature-channel sum entry ends the feature-channel group.
	/// </summary>
	[MPSNNReduceFeatureChannelsSum_Proxy]
	public sealed class MPSNNReduceFeatureChannelsSum_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceFeatureChannelsSum_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceFeatureChannelsSum (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceFeatureChannelsSum");
		}
	}
	/// <summary>
	/// Row reductions mirror the column group: max, mean, min and sum, each mapped separately.
	/// </summary>
	[MPSNNReduceRowMax_Proxy]
	public sealed class MPSNNReduceRowMax_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceRowMax_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceRowMax (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceRowMax");
		}
	}
	/// <summary>
	/// The row mean entry, identical in shape to the column mean proxy except for the type and the
	/// literal.
	/// </summary>
	[MPSNNReduceRowMean_Proxy]
	public sealed class MPSNNReduceRowMean_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceRowMean_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceRowMean (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceRowMean");
		}
	}
	/// <summary>
	/// The row min entry. Swapping its literal with the column variant would make this proxy report
	/// the wrong native class.
	/// </summary>
	[MPSNNReduceRowMin_Proxy]
	public sealed class MPSNNReduceRowMin_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceRowMin_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceRowMin (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceRowMin");
		}
	}
	/// <summary>
	/// The row sum entry closes the row group.
	/// </summary>
	[MPSNNReduceRowSum_Proxy]
	public sealed class MPSNNReduceRowSum_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceRowSum_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceRowSum (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceRowSum");
		}
	}
	/// <summary>
	/// The unary reduction base sits alphabetically after the specific reductions, not before them.
	/// </summary>
	[MPSNNReduceUnary_Proxy]
	public sealed class MPSNNReduceUnary_Proxy : NSObjectProxyAttribute {
		public MPSNNReduceUnary_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReduceUnary (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReduceUnary");
		}
	}
	/// <summary>
	/// From here on the node classes use the word Reduction where the kernel proxies above use
	/// Reduce. The literals follow that difference exactly.
	/// </summary>
	[MPSNNReductionColumnMaxNode_Proxy]
	public sealed class MPSNNReductionColumnMaxNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionColumnMaxNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionColumnMaxNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionColumnMaxNode");
		}
	}
	/// <summary>
	/// The column mean reduction node. It is a separate mapping from the MPSNNReduceColumnMean
	/// kernel proxy above.
	/// </summary>
	[MPSNNReductionColumnMeanNode_Proxy]
	public sealed class MPSNNReductionColumnMeanNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionColumnMeanNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionColumnMeanNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionColumnMeanNode");
		}
	}
	/// <summary>
	/// The column min reduction node, paired in name with the column min kernel but sharing no code
	/// with it.
	/// </summary>
	[MPSNNReductionColumnMinNode_Proxy]
	public sealed class MPSNNReductionColumnMinNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionColumnMinNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionColumnMinNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionColumnMinNode");
		}
	}
	/// <summary>
	/// The column sum reduction node ends the column node group.
	/// </summary>
	[MPSNNReductionColumnSumNode_Proxy]
	public sealed class MPSNNReductionColumnSumNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionColumnSumNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionColumnSumNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionColumnSumNode");
		}
	}
	/// <summary>
	/// Argument max and min nodes for feature channels. Each constructs only its own node type from
	/// v.
	/// </summary>
	[MPSNNReductionFeatureChannelsArgumentMaxNode_Proxy]
	public sealed class MPSNNReductionFeatureChannelsArgumentMaxNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionFeatureChannelsArgumentMaxNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionFeatureChannelsArgumentMaxNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionFeatureChannelsArgumentMaxNode");
		}
	}
	/// <summary>
	/// The argument min node entry. Its string and its constructor must name the same class.
	/// </summary>
	[MPSNNReductionFeatureChannelsArgumentMinNode_Proxy]
	public sealed class MPSNNReductionFeatureChannelsArgumentMinNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionFeatureChannelsArgumentMinNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionFeatureChannelsArgumentMinNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionFeatureChannelsArgumentMinNode");
		}
	}
	/// <summary>
	/// Feature-channel reduction nodes follow in max, mean, min, sum order, matching the kernel
	/// group.
	/// </summary>
	[MPSNNReductionFeatureChannelsMaxNode_Proxy]
	public sealed class MPSNNReductionFeatureChannelsMaxNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionFeatureChannelsMaxNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionFeatureChannelsMaxNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionFeatureChannelsMaxNode");
		}
	}
	/// <summary>
	/// The feature-channel mean node entry, mapped like its neighbours.
	/// </summary>
	[MPSNNReductionFeatureChannelsMeanNode_Proxy]
	public sealed class MPSNNReductionFeatureChannelsMeanNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionFeatureChannelsMeanNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionFeatureChannelsMeanNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionFeatureChannelsMeanNode");
		}
	}
	/// <summary>
	/// The feature-channel min node entry. No shared helper exists, so each proxy repeats the full
	/// pattern.
	/// </summary>
	[MPSNNReductionFeatureChannelsMinNode_Proxy]
	public sealed class MPSNNReductionFeatureChannelsMinNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionFeatureChannelsMinNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionFeatureChannelsMinNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionFeatureChannelsMinNode");
		}
	}
	/// <summary>
	/// The feature-channel sum node entry ends that node group.
	/// </summary>
	[MPSNNReductionFeatureChannelsSumNode_Proxy]
	public sealed class MPSNNReductionFeatureChannelsSumNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionFeatureChannelsSumNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionFeatureChannelsSumNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionFeatureChannelsSumNode");
		}
	}
	/// <summary>
	/// Row reduction nodes begin here and mirror the column nodes.
	/// </summary>
	[MPSNNReductionRowMaxNode_Proxy]
	public sealed class MPSNNReductionRowMaxNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionRowMaxNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionRowMaxNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionRowMaxNode");
		}
	}
	/// <summary>
	/// The row mean node entry. A new wrapper is built on each CreateObject call.
	/// </summary>
	[MPSNNReductionRowMeanNode_Proxy]
	public sealed class MPSNNReductionRowMeanNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionRowMeanNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionRowMeanNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionRowMeanNode");
		}
	}
	/// <summary>
	/// The row min node entry.
	/// </summary>
	[MPSNNReductionRowMinNode_Proxy]
	public sealed class MPSNNReductionRowMinNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionRowMinNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionRowMinNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionRowMinNode");
		}
	}
	/// <summary>
	/// The row sum node entry ends the row node group.
	/// </summary>
	[MPSNNReductionRowSumNode_Proxy]
	public sealed class MPSNNReductionRowSumNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionRowSumNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionRowSumNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionRowSumNode");
		}
	}
	/// <summary>
	/// The spatial mean gradient node appears before its forward node because the entries are
	/// sorted by name.
	/// </summary>
	[MPSNNReductionSpatialMeanGradientNode_Proxy]
	public sealed class MPSNNReductionSpatialMeanGradientNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionSpatialMeanGradientNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionSpatialMeanGradientNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionSpatialMeanGradientNode");
		}
	}
	/// <summary>
	/// The forward spatial mean node. It has no matching kernel proxy in this file.
	/// </summary>
	[MPSNNReductionSpatialMeanNode_Proxy]
	public sealed class MPSNNReductionSpatialMeanNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReductionSpatialMeanNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReductionSpatialMeanNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReductionSpatialMeanNode");
		}
	}
	/// <summary>
	/// Reshape comes in four proxies: the kernel, its gradient, the gradient node and the node.
	/// Each literal is distinct.
	/// </summary>
	[MPSNNReshape_Proxy]
	public sealed class MPSNNReshape_Proxy : NSObjectProxyAttribute {
		public MPSNNReshape_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReshape (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReshape");
		}
	}
	/// <summary>
	/// The reshape gradient builds only a gradient wrapper, never a forward reshape.
	/// </summary>
	[MPSNNReshapeGradient_Proxy]
	public sealed class MPSNNReshapeGradient_Proxy : NSObjectProxyAttribute {
		public MPSNNReshapeGradient_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReshapeGradient (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReshapeGradient");
		}
	}
	/// <summary>
	/// The reshape gradient node. Its name differs from the gradient kernel above only by the Node
	/// suffix.
	/// </summary>
	[MPSNNReshapeGradientNode_Proxy]
	public sealed class MPSNNReshapeGradientNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReshapeGradientNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReshapeGradientNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReshapeGradientNode");
		}
	}
	/// <summary>
	/// The forward reshape node ends the reshape group.
	/// </summary>
	[MPSNNReshapeNode_Proxy]
	public sealed class MPSNNReshapeNode_Proxy : NSObjectProxyAttribute {
		public MPSNNReshapeNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNReshapeNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNReshapeNode");
		}
	}
	/// <summary>
	/// Bilinear resize has a single kernel proxy here, with no gradient or node entry beside it.
	/// </summary>
	[MPSNNResizeBilinear_Proxy]
	public sealed class MPSNNResizeBilinear_Proxy : NSObjectProxyAttribute {
		public MPSNNResizeBilinear_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNResizeBilinear (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNResizeBilinear");
		}
	}
	/// <summary>
	/// The scale node has no kernel proxy in this file; only the node class is mapped.
	/// </summary>
	[MPSNNScaleNode_Proxy]
	public sealed class MPSNNScaleNode_Proxy : NSObjectProxyAttribute {
		public MPSNNScaleNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNScaleNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNScaleNode");
		}
	}
	/// <summary>
	/// The slice kernel, mapped alone like the bilinear resize entry.
	/// </summary>
	[MPSNNSlice_Proxy]
	public sealed class MPSNNSlice_Proxy : NSObjectProxyAttribute {
		public MPSNNSlice_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNSlice (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNSlice");
		}
	}
	/// <summary>
	/// The state node; the mapping is the same handle-constructor pattern as every graph node here.
	/// </summary>
	[MPSNNStateNode_Proxy]
	public sealed class MPSNNStateNode_Proxy : NSObjectProxyAttribute {
		public MPSNNStateNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNStateNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNStateNode");
		}
	}
	/// <summary>
	/// The subtraction gradient node is listed before its forward node, as with multiplication at
	/// the top of the file.
	/// </summary>
	[MPSNNSubtractionGradientNode_Proxy]
	public sealed class MPSNNSubtractionGradientNode_Proxy : NSObjectProxyAttribute {
		public MPSNNSubtractionGradientNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNSubtractionGradientNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNSubtractionGradientNode");
		}
	}
	/// <summary>
	/// The forward subtraction node, independent of the gradient proxy above.
	/// </summary>
	[MPSNNSubtractionNode_Proxy]
	public sealed class MPSNNSubtractionNode_Proxy : NSObjectProxyAttribute {
		public MPSNNSubtractionNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNSubtractionNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNSubtractionNode");
		}
	}
	/// <summary>
	/// The unary reduction node is the node-side counterpart of the MPSNNReduceUnary kernel proxy
	/// and is mapped separately.
	/// </summary>
	[MPSNNUnaryReductionNode_Proxy]
	public sealed class MPSNNUnaryReductionNode_Proxy : NSObjectProxyAttribute {
		public MPSNNUnaryReductionNode_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSNNUnaryReductionNode (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSNNUnaryReductionNode");
		}
	}
	/// <summary>
	/// The last mapping, and the only one in the file whose name does not start with the MPSNN
	/// prefix. It still follows the same two-override pattern.
	/// </summary>
	[MPSPredicate_Proxy]
	public sealed class MPSPredicate_Proxy : NSObjectProxyAttribute {
		public MPSPredicate_Proxy () : base () { }
		public override NSObject CreateObject (nint v) { 
			return new MPSPredicate (v);
		}
		public override nint GetClassHandle (ref bool v) { 
			v = false; return Class.GetHandle ("MPSPredicate");
		}
	}
}
