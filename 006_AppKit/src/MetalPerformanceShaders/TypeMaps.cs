/*
 * Maps Objective-C classes to managed MetalPerformanceShaders wrapper types through a set of
 * sealed NSObjectProxyAttribute subclasses, one per wrapper type. Each subclass carries two
 * independent overrides: GetClassHandle resolves a hard-coded Objective-C class name to a runtime
 * handle through Class.GetHandle, and CreateObject turns a native object handle into a new
 * instance of the matching managed type by calling its nint constructor. Every class is marked
 * with its own attribute and holds no fields, so the proxies share no state and neither method
 * depends on the other having run. Most native names are the managed type name with Cnn written as
 * CNN.
 */
#nullable disable
using System;
using ObjCRuntime;
using Foundation;
namespace MetalPerformanceShaders
{
    #region MPSCnnConvolutionDescriptor
    /// <summary>
    /// The class is marked with its own attribute, so reflection that reads attributes from
    /// MPSCnnConvolutionDescriptor_Proxy returns an instance of this same class; because it is
    /// sealed and has no fields, every such instance behaves identically.
    /// </summary>
    [MPSCnnConvolutionDescriptor_Proxy]sealed public class MPSCnnConvolutionDescriptor_Proxy : NSObjectProxyAttribute
    {
        /// <summary>
        /// The self-applied attribute above needs an accessible parameterless constructor, so if a
        /// constructor with parameters is ever added, this one has to stay or the attribute line
        /// stops compiling.
        /// </summary>
        public MPSCnnConvolutionDescriptor_Proxy() { }

        /// <summary>
        /// Wraps the native handle v in a newly allocated MPSCnnConvolutionDescriptor through its
        /// nint constructor; there is no zero check and no lookup of an existing wrapper, so two
        /// calls with the same handle produce two distinct managed objects.
        /// </summary>
        public override NSObject CreateObject (nint v) => new MPSCnnConvolutionDescriptor (v);
        /// <summary>
        /// Clears the ref flag before the lookup, so the caller sees false even when no class is
        /// found, then returns the runtime handle for MPSCNNConvolutionDescriptor; Class.GetHandle
        /// matches names exactly and case-sensitively, so the CNN spelling must stay as written or
        /// the result is a zero handle.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionDescriptor");}
    }
    #endregion
    #region MPSCnnConvolutionGradient
    /// <summary>
    /// Same two-override pattern bound to MPSCnnConvolutionGradient; giving each wrapper its own
    /// sealed class lets each one hold its native name as a literal instead of going through a
    /// shared lookup table.
    /// </summary>
    [MPSCnnConvolutionGradient_Proxy]sealed public class MPSCnnConvolutionGradient_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnConvolutionGradient_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnConvolutionGradient (v);
        /// <summary>
        /// The name is resolved on every call and nothing caches the handle in a field, so each
        /// call to GetClassHandle costs one runtime lookup by string.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionGradient");}
    }
    #endregion
    #region MPSCnnConvolutionGradientNode
    [MPSCnnConvolutionGradientNode_Proxy]sealed public class MPSCnnConvolutionGradientNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnConvolutionGradientNode_Proxy() { }

        /// <summary>
        /// Gradient and gradient-node wrappers get separate proxies with separate native names, so
        /// this override only ever constructs MPSCnnConvolutionGradientNode and never the plain
        /// gradient type.
        /// </summary>
        public override NSObject CreateObject (nint v) => new MPSCnnConvolutionGradientNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionGradientNode");}
    }
    #endregion
    #region MPSCnnConvolutionGradientState
    [MPSCnnConvolutionGradientState_Proxy]sealed public class MPSCnnConvolutionGradientState_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnConvolutionGradientState_Proxy() { }

        /// <summary>
        /// The handle goes straight into the constructor and its native class is never compared
        /// with the name below, so a handle of some other class still comes back wrapped as
        /// MPSCnnConvolutionGradientState.
        /// </summary>
        public override NSObject CreateObject (nint v) => new MPSCnnConvolutionGradientState (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionGradientState");}
    }
    #endregion
    #region MPSCnnConvolutionGradientStateNode
    [MPSCnnConvolutionGradientStateNode_Proxy]sealed public class MPSCnnConvolutionGradientStateNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnConvolutionGradientStateNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnConvolutionGradientStateNode (v);
        /// <summary>
        /// The native name adds StateNode to the convolution gradient stem; since it is a plain
        /// string, a typo still compiles and only shows up at run time as a zero handle.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionGradientStateNode");}
    }
    #endregion
    #region MPSCnnConvolutionNode
    [MPSCnnConvolutionNode_Proxy]sealed public class MPSCnnConvolutionNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnConvolutionNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnConvolutionNode (v);
        /// <summary>
        /// Renaming the managed MPSCnnConvolutionNode type does not change this literal; the
        /// managed and native names are linked only by this string, so each has to be updated on
        /// its own.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionNode");}
    }
    #endregion
    #region MPSCnnConvolutionStateNode
    [MPSCnnConvolutionStateNode_Proxy]sealed public class MPSCnnConvolutionStateNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnConvolutionStateNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnConvolutionStateNode (v);
        /// <summary>
        /// Resolves MPSCNNConvolutionStateNode, the state-node counterpart to the convolution node
        /// above, with the same flag-clearing step before the lookup.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionStateNode");}
    }
    #endregion
    #region MPSCnnConvolutionTranspose
    [MPSCnnConvolutionTranspose_Proxy]sealed public class MPSCnnConvolutionTranspose_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnConvolutionTranspose_Proxy() { }

        /// <summary>
        /// Transpose variants start here and keep the same stem order on both sides, Convolution
        /// followed by Transpose, with only the CNN prefix changing case.
        /// </summary>
        public override NSObject CreateObject (nint v) => new MPSCnnConvolutionTranspose (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionTranspose");}
    }
    #endregion
    #region MPSCnnConvolutionTransposeGradient
    [MPSCnnConvolutionTransposeGradient_Proxy]sealed public class MPSCnnConvolutionTransposeGradient_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnConvolutionTransposeGradient_Proxy() { }

        /// <summary>
        /// Looks up MPSCNNConvolutionTransposeGradient; the ref flag is written on every path
        /// because the method has exactly one path.
        /// </summary>
        public override NSObject CreateObject (nint v) => new MPSCnnConvolutionTransposeGradient (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionTransposeGradient");}
    }
    #endregion
    #region MPSCNNConvolutionTransposeGradientNode
    /// <summary>
    /// Unlike its neighbours, this region, class and wrapper use the upper-case CNN form in the
    /// managed names as well, so here the managed type name and the native class name are spelled
    /// identically.
    /// </summary>
    [MPSCNNConvolutionTransposeGradientNode_Proxy]sealed public class MPSCNNConvolutionTransposeGradientNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCNNConvolutionTransposeGradientNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCNNConvolutionTransposeGradientNode (v);
        /// <summary>
        /// Because the managed name already reads MPSCNN, nothing changes case here; code that
        /// derives native names by upper-casing Cnn would still produce this same string.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionTransposeGradientNode");}
    }
    #endregion
    #region MPSCnnConvolutionTransposeGradientState
    [MPSCnnConvolutionTransposeGradientState_Proxy]sealed public class MPSCnnConvolutionTransposeGradientState_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnConvolutionTransposeGradientState_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnConvolutionTransposeGradientState (v);
        /// <summary>
        /// Gradient-state variant of the transpose family, resolved by its full native name with
        /// the flag cleared first.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionTransposeGradientState");}
    }
    #endregion
    #region MPSCnnConvolutionTransposeGradientStateNode
    [MPSCnnConvolutionTransposeGradientStateNode_Proxy]sealed public class MPSCnnConvolutionTransposeGradientStateNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnConvolutionTransposeGradientStateNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnConvolutionTransposeGradientStateNode (v);
        /// <summary>
        /// The longest name in the transpose family; the whole string is matched, so a prefix of it
        /// would not resolve to this class.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionTransposeGradientStateNode");}
    }
    #endregion
    #region MPSCnnConvolutionTransposeNode
    [MPSCnnConvolutionTransposeNode_Proxy]sealed public class MPSCnnConvolutionTransposeNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnConvolutionTransposeNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnConvolutionTransposeNode (v);
        /// <summary>
        /// Closes the transpose family with the node wrapper; CreateObject above returns the base
        /// NSObject type, so callers needing MPSCnnConvolutionTransposeNode members must cast the
        /// result.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionTransposeNode");}
    }
    #endregion
    #region MPSCnnConvolutionWeightsAndBiasesState
    [MPSCnnConvolutionWeightsAndBiasesState_Proxy]sealed public class MPSCnnConvolutionWeightsAndBiasesState_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnConvolutionWeightsAndBiasesState_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnConvolutionWeightsAndBiasesState (v);
        /// <summary>
        /// MPSCNNConvolutionWeightsAndBiasesState differs from the managed type name only in the
        /// case of the CNN letters, the mapping most proxies in this file use.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNConvolutionWeightsAndBiasesState");}
    }
    #endregion
    #region MPSCnnCrossChannelNormalization
    [MPSCnnCrossChannelNormalization_Proxy]sealed public class MPSCnnCrossChannelNormalization_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnCrossChannelNormalization_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnCrossChannelNormalization (v);
        /// <summary>
        /// Cross-channel normalization proxies begin here; each of its four variants, base,
        /// gradient, gradient node and node, has its own class and literal.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNCrossChannelNormalization");}
    }
    #endregion
    #region MPSCnnCrossChannelNormalizationGradient
    [MPSCnnCrossChannelNormalizationGradient_Proxy]sealed public class MPSCnnCrossChannelNormalizationGradient_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnCrossChannelNormalizationGradient_Proxy() { }

        /// <summary>
        /// Resolves the gradient class of cross-channel normalization; the sealed modifier means no
        /// subclass can override this lookup with a different name.
        /// </summary>
        public override NSObject CreateObject (nint v) => new MPSCnnCrossChannelNormalizationGradient (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNCrossChannelNormalizationGradient");}
    }
    #endregion
    #region MPSCnnCrossChannelNormalizationGradientNode
    [MPSCnnCrossChannelNormalizationGradientNode_Proxy]sealed public class MPSCnnCrossChannelNormalizationGradientNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnCrossChannelNormalizationGradientNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnCrossChannelNormalizationGradientNode (v);
        /// <summary>
        /// Gradient-node lookup for cross-channel normalization; the handle returned is whatever
        /// the runtime reports for this exact string.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNCrossChannelNormalizationGradientNode");}
    }
    #endregion
    #region MPSCnnCrossChannelNormalizationNode
    [MPSCnnCrossChannelNormalizationNode_Proxy]sealed public class MPSCnnCrossChannelNormalizationNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnCrossChannelNormalizationNode_Proxy() { }

        /// <summary>
        /// Node wrapper for cross-channel normalization; note that this family has no State or
        /// GradientState proxy in this file.
        /// </summary>
        public override NSObject CreateObject (nint v) => new MPSCnnCrossChannelNormalizationNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNCrossChannelNormalizationNode");}
    }
    #endregion
    #region MPSCnnDepthWiseConvolutionDescriptor
    [MPSCnnDepthWiseConvolutionDescriptor_Proxy]sealed public class MPSCnnDepthWiseConvolutionDescriptor_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnDepthWiseConvolutionDescriptor_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnDepthWiseConvolutionDescriptor (v);
        /// <summary>
        /// DepthWise keeps its internal capital W in both spellings; only the CNN prefix is
        /// upper-cased in the native string.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNDepthWiseConvolutionDescriptor");}
    }
    #endregion
    #region MPSCnnDilatedPoolingMax
    [MPSCnnDilatedPoolingMax_Proxy]sealed public class MPSCnnDilatedPoolingMax_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnDilatedPoolingMax_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnDilatedPoolingMax (v);
        /// <summary>
        /// The dilated max pooling family starts here, using the same four-variant layout as
        /// cross-channel normalization.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNDilatedPoolingMax");}
    }
    #endregion
    #region MPSCnnDilatedPoolingMaxGradient
    [MPSCnnDilatedPoolingMaxGradient_Proxy]sealed public class MPSCnnDilatedPoolingMaxGradient_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnDilatedPoolingMaxGradient_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnDilatedPoolingMaxGradient (v);
        /// <summary>
        /// Gradient lookup for dilated max pooling; the class name is passed as a literal, so no
        /// string is built at run time.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNDilatedPoolingMaxGradient");}
    }
    #endregion
    #region MPSCnnDilatedPoolingMaxGradientNode
    [MPSCnnDilatedPoolingMaxGradientNode_Proxy]sealed public class MPSCnnDilatedPoolingMaxGradientNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnDilatedPoolingMaxGradientNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnDilatedPoolingMaxGradientNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNDilatedPoolingMaxGradientNode");}
    }
    #endregion
    #region MPSCnnDilatedPoolingMaxNode
    [MPSCnnDilatedPoolingMaxNode_Proxy]sealed public class MPSCnnDilatedPoolingMaxNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnDilatedPoolingMaxNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnDilatedPoolingMaxNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNDilatedPoolingMaxNode");}
    }
    #endregion
    #region MPSCnnDivide
    [MPSCnnDivide_Proxy]sealed public class MPSCnnDivide_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnDivide_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnDivide (v);
        /// <summary>
        /// A short single-word stem; as everywhere else, the ref flag is set to false before the
        /// name is resolved.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNDivide");}
    }
    #endregion
    #region MPSCnnDropout
    [MPSCnnDropout_Proxy]sealed public class MPSCnnDropout_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnDropout_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnDropout (v);
        /// <summary>
        /// Dropout is the second family here with a GradientState proxy, after the convolution
        /// families; its base lookup resolves MPSCNNDropout.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNDropout");}
    }
    #endregion
    #region MPSCnnDropoutGradient
    [MPSCnnDropoutGradient_Proxy]sealed public class MPSCnnDropoutGradient_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnDropoutGradient_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnDropoutGradient (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNDropoutGradient");}
    }
    #endregion
    #region MPSCnnDropoutGradientNode
    [MPSCnnDropoutGradientNode_Proxy]sealed public class MPSCnnDropoutGradientNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnDropoutGradientNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnDropoutGradientNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNDropoutGradientNode");}
    }
    #endregion
    #region MPSCnnDropoutGradientState
    [MPSCnnDropoutGradientState_Proxy]sealed public class MPSCnnDropoutGradientState_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnDropoutGradientState_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnDropoutGradientState (v);
        /// <summary>
        /// Resolves MPSCNNDropoutGradientState; the matching CreateObject passes the handle through
        /// unchanged to the state wrapper's constructor.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNDropoutGradientState");}
    }
    #endregion
    #region MPSCnnDropoutNode
    [MPSCnnDropoutNode_Proxy]sealed public class MPSCnnDropoutNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnDropoutNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnDropoutNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNDropoutNode");}
    }
    #endregion
    #region MPSCnnFullyConnected
    [MPSCnnFullyConnected_Proxy]sealed public class MPSCnnFullyConnected_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnFullyConnected_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnFullyConnected (v);
        /// <summary>
        /// Fully connected wrappers follow the same pattern, with native names that keep
        /// FullyConnected unchanged after the CNN prefix.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNFullyConnected");}
    }
    #endregion
    #region MPSCnnFullyConnectedGradient
    [MPSCnnFullyConnectedGradient_Proxy]sealed public class MPSCnnFullyConnectedGradient_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnFullyConnectedGradient_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnFullyConnectedGradient (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNFullyConnectedGradient");}
    }
    #endregion
    #region MPSCnnFullyConnectedGradientNode
    [MPSCnnFullyConnectedGradientNode_Proxy]sealed public class MPSCnnFullyConnectedGradientNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnFullyConnectedGradientNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnFullyConnectedGradientNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNFullyConnectedGradientNode");}
    }
    #endregion
    #region MPSCnnFullyConnectedNode
    [MPSCnnFullyConnectedNode_Proxy]sealed public class MPSCnnFullyConnectedNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnFullyConnectedNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnFullyConnectedNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNFullyConnectedNode");}
    }
    #endregion
    #region MPSCnnGradientKernel
    [MPSCnnGradientKernel_Proxy]sealed public class MPSCnnGradientKernel_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnGradientKernel_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnGradientKernel (v);
        /// <summary>
        /// The gradient kernel proxy resolves MPSCNNGradientKernel; the resulting wrapper is
        /// constructed in the same way as the concrete gradient types above.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNGradientKernel");}
    }
    #endregion
    #region MPSCnnGroupNormalization
    [MPSCnnGroupNormalization_Proxy]sealed public class MPSCnnGroupNormalization_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnGroupNormalization_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnGroupNormalization (v);
        /// <summary>
        /// Group normalization has base, gradient, gradient-node, gradient-state and node proxies,
        /// five in all, each resolved independently.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNGroupNormalization");}
    }
    #endregion
    #region MPSCnnGroupNormalizationGradient
    [MPSCnnGroupNormalizationGradient_Proxy]sealed public class MPSCnnGroupNormalizationGradient_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnGroupNormalizationGradient_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnGroupNormalizationGradient (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNGroupNormalizationGradient");}
    }
    #endregion
    #region MPSCnnGroupNormalizationGradientNode
    [MPSCnnGroupNormalizationGradientNode_Proxy]sealed public class MPSCnnGroupNormalizationGradientNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnGroupNormalizationGradientNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnGroupNormalizationGradientNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNGroupNormalizationGradientNode");}
    }
    #endregion
    #region MPSCnnGroupNormalizationGradientState
    [MPSCnnGroupNormalizationGradientState_Proxy]sealed public class MPSCnnGroupNormalizationGradientState_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnGroupNormalizationGradientState_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnGroupNormalizationGradientState (v);
        /// <summary>
        /// Gradient-state lookup for group normalization; a zero result here still leaves the ref
        /// flag false, since it was assigned before the call.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNGroupNormalizationGradientState");}
    }
    #endregion
    #region MPSCnnGroupNormalizationNode
    [MPSCnnGroupNormalizationNode_Proxy]sealed public class MPSCnnGroupNormalizationNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnGroupNormalizationNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnGroupNormalizationNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNGroupNormalizationNode");}
    }
    #endregion
    #region MPSCnnInstanceNormalization
    [MPSCnnInstanceNormalization_Proxy]sealed public class MPSCnnInstanceNormalization_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnInstanceNormalization_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnInstanceNormalization (v);
        /// <summary>
        /// Instance normalization starts here; its base lookup follows the usual CNN pattern,
        /// unlike the data source proxy that comes next.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNInstanceNormalization");}
    }
    #endregion
    #region MPSCnnInstanceNormalizationDataSource
    [MPSCnnInstanceNormalizationDataSource_Proxy]sealed public class MPSCnnInstanceNormalizationDataSource_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnInstanceNormalizationDataSource_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnInstanceNormalizationDataSource (v);
        /// <summary>
        /// Unlike every other proxy in the file, this one does not use an MPSCNN name: the string
        /// joins the managed namespace and type name with underscores behind an extra prefix, so it
        /// resolves only if a class with that exact name has been registered in the Objective-C
        /// runtime, otherwise Class.GetHandle yields a zero handle.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("Microsoft_macOS__MetalPerformanceShaders_MPSCnnInstanceNormalizationDataSource");}
    }
    #endregion
    #region MPSCnnInstanceNormalizationGradient
    [MPSCnnInstanceNormalizationGradient_Proxy]sealed public class MPSCnnInstanceNormalizationGradient_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnInstanceNormalizationGradient_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnInstanceNormalizationGradient (v);
        /// <summary>
        /// Back to the usual mapping: MPSCNNInstanceNormalizationGradient is the managed name with
        /// CNN upper-cased.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNInstanceNormalizationGradient");}
    }
    #endregion
    #region MPSCnnInstanceNormalizationGradientNode
    [MPSCnnInstanceNormalizationGradientNode_Proxy]sealed public class MPSCnnInstanceNormalizationGradientNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnInstanceNormalizationGradientNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnInstanceNormalizationGradientNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNInstanceNormalizationGradientNode");}
    }
    #endregion
    #region MPSCnnInstanceNormalizationGradientState
    [MPSCnnInstanceNormalizationGradientState_Proxy]sealed public class MPSCnnInstanceNormalizationGradientState_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnInstanceNormalizationGradientState_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnInstanceNormalizationGradientState (v);
        /// <summary>
        /// Gradient-state lookup for instance normalization, resolved by exact name like its
        /// group-normalization counterpart.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNInstanceNormalizationGradientState");}
    }
    #endregion
    #region MPSCnnInstanceNormalizationNode
    [MPSCnnInstanceNormalizationNode_Proxy]sealed public class MPSCnnInstanceNormalizationNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnInstanceNormalizationNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnInstanceNormalizationNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNInstanceNormalizationNode");}
    }
    #endregion
    #region MPSCnnKernel
    [MPSCnnKernel_Proxy]sealed public class MPSCnnKernel_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnKernel_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnKernel (v);
        /// <summary>
        /// The base kernel proxy; it wraps handles as MPSCnnKernel without checking whether the
        /// native object is actually a more specific kernel class.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNKernel");}
    }
    #endregion
    #region MPSCnnLocalContrastNormalization
    [MPSCnnLocalContrastNormalization_Proxy]sealed public class MPSCnnLocalContrastNormalization_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnLocalContrastNormalization_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnLocalContrastNormalization (v);
        /// <summary>
        /// Local contrast normalization reuses the four-variant layout; the native stem keeps
        /// LocalContrastNormalization unchanged.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNLocalContrastNormalization");}
    }
    #endregion
    #region MPSCnnLocalContrastNormalizationGradient
    [MPSCnnLocalContrastNormalizationGradient_Proxy]sealed public class MPSCnnLocalContrastNormalizationGradient_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnLocalContrastNormalizationGradient_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnLocalContrastNormalizationGradient (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNLocalContrastNormalizationGradient");}
    }
    #endregion
    #region MPSCnnLocalContrastNormalizationGradientNode
    [MPSCnnLocalContrastNormalizationGradientNode_Proxy]sealed public class MPSCnnLocalContrastNormalizationGradientNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnLocalContrastNormalizationGradientNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnLocalContrastNormalizationGradientNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNLocalContrastNormalizationGradientNode");}
    }
    #endregion
    #region MPSCnnLocalContrastNormalizationNode
    [MPSCnnLocalContrastNormalizationNode_Proxy]sealed public class MPSCnnLocalContrastNormalizationNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnLocalContrastNormalizationNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnLocalContrastNormalizationNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNLocalContrastNormalizationNode");}
    }
    #endregion
    #region MPSCnnLogSoftMax
    [MPSCnnLogSoftMax_Proxy]sealed public class MPSCnnLogSoftMax_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnLogSoftMax_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnLogSoftMax (v);
        /// <summary>
        /// SoftMax keeps its internal capital M on both sides, and Log stays in front, so the
        /// native name is MPSCNNLogSoftMax.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNLogSoftMax");}
    }
    #endregion
    #region MPSCnnLogSoftMaxGradient
    [MPSCnnLogSoftMaxGradient_Proxy]sealed public class MPSCnnLogSoftMaxGradient_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnLogSoftMaxGradient_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnLogSoftMaxGradient (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNLogSoftMaxGradient");}
    }
    #endregion
    #region MPSCnnLogSoftMaxGradientNode
    [MPSCnnLogSoftMaxGradientNode_Proxy]sealed public class MPSCnnLogSoftMaxGradientNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnLogSoftMaxGradientNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnLogSoftMaxGradientNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNLogSoftMaxGradientNode");}
    }
    #endregion
    #region MPSCnnLogSoftMaxNode
    [MPSCnnLogSoftMaxNode_Proxy]sealed public class MPSCnnLogSoftMaxNode_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnLogSoftMaxNode_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnLogSoftMaxNode (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNLogSoftMaxNode");}
    }
    #endregion
    #region MPSCnnLoss
    [MPSCnnLoss_Proxy]sealed public class MPSCnnLoss_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnLoss_Proxy() { }

        public override NSObject CreateObject (nint v) => new MPSCnnLoss (v);
        /// <summary>
        /// Resolves MPSCNNLoss; the managed MPSCnnLoss wrapper is built straight from the raw
        /// handle by CreateObject above.
        /// </summary>
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNLoss");}
    }
    #endregion
    #region MPSCnnLossDataDescriptor
    [MPSCnnLossDataDescriptor_Proxy]sealed public class MPSCnnLossDataDescriptor_Proxy : NSObjectProxyAttribute
    {
        public MPSCnnLossDataDescriptor_Proxy() { }

        /// <summary>
        /// Last mapping in the file; the loss data descriptor follows the usual rule, so its native
        /// name is the managed name with the CNN prefix in capitals.
        /// </summary>
        public override NSObject CreateObject (nint v) => new MPSCnnLossDataDescriptor (v);
        public override nint GetClassHandle (ref bool v){v = false;return Class.GetHandle ("MPSCNNLossDataDescriptor");}
    }
    #endregion
}
