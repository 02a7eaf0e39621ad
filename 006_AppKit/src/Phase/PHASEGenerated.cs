/*
 * Maps Objective-C classes and protocols from the PHASE and Photos frameworks onto managed wrapper
 * types, with one sealed attribute class per native type. In the Phase namespace and for the class
 * entries in Photos, each proxy overrides two members. CreateObject builds a new managed wrapper
 * around a native handle. GetClassHandle clears its ref flag and looks up the native class by its
 * exact registered name. The three protocol entries in Photos instead build a Wrapper type from a
 * handle plus a flag, and report the protocol name as a string. No proxy holds fields, so each
 * call stands alone and calls can come in any order.
 */
using CoreFoundation;
using ObjCRuntime;
using Foundation;
using System;

namespace Phase
{
    /// <summary>
    /// The attribute is applied to the very class it declares, so the type marks itself. Every
    /// proxy in this file has that shape, as well as the same two overrides.
    /// </summary>
    [PhaseNumberMetaParameter_Proxy]
    public sealed class PhaseNumberMetaParameter_Proxy : NSObjectProxyAttribute
    {
        /// <summary>
        /// Passes the handle to the wrapper's nint constructor. Because it uses new, each call
        /// returns a distinct managed object, even for a handle seen before; nothing here looks up
        /// or caches earlier wrappers.
        /// </summary>
        public override NSObject CreateObject(nint v)
        {
            return new PhaseNumberMetaParameter(v);
        }

        /// <summary>
        /// Sets the flag to false before returning, whatever the lookup finds. Every GetClassHandle
        /// in this file does the same, so a caller reads false after any of them.
        /// </summary>
        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            // The string keeps the native PHASE capitals while the managed types use Phase.
            // Class.GetHandle looks names up exactly, so the managed spelling would not match the
            // registered Objective-C class.
            return Class.GetHandle("PHASENumberMetaParameter");
        }
    }

    /// <summary>
    /// This entry differs from the one above only by the Definition suffix. The suffix appears in
    /// three places: the attribute, the constructed type and the name string. All three change
    /// together if the type is renamed.
    /// </summary>
    [PhaseNumberMetaParameterDefinition_Proxy]
    public sealed class PhaseNumberMetaParameterDefinition_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseNumberMetaParameterDefinition(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            // The native name also ends in Definition, so the suffix is part of the registered
            // class name and not only a managed naming habit.
            return Class.GetHandle("PHASENumberMetaParameterDefinition");
        }
    }

    /// <summary>
    /// NumericPair sorts after NumberMetaParameterDefinition because b comes before e. The Phase
    /// entries run in alphabetical order of their native names.
    /// </summary>
    [PhaseNumericPair_Proxy]
    public sealed class PhaseNumericPair_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            // No check ties the handle to PHASENumericPair. A handle of any class passed here
            // still becomes a PhaseNumericPair, because CreateObject only forwards it to the
            // constructor.
            return new PhaseNumericPair(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASENumericPair");
        }
    }

    /// <summary>
    /// PHASEObject here and PHObject in the Photos namespace are different native names with
    /// different managed types. Each namespace therefore carries its own entry for its root object.
    /// </summary>
    [PhaseObject_Proxy]
    public sealed class PhaseObject_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseObject(v);
        }

        /// <summary>
        /// Takes no instance or handle. The class name is fixed in the body, so this proxy can
        /// report its native class before any wrapper exists.
        /// </summary>
        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASEObject");
        }
    }

    /// <summary>
    /// Only two things vary from one entry to the next: the type built in CreateObject and the
    /// string passed to Class.GetHandle. Everything else is repeated unchanged.
    /// </summary>
    [PhaseOccluder_Proxy]
    public sealed class PhaseOccluder_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseOccluder(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASEOccluder");
        }
    }

    /// <summary>
    /// The pull and push stream nodes each have a node entry and a Definition entry, four proxies
    /// in all. Each maps to its own native class name and does not share one.
    /// </summary>
    [PhasePullStreamNode_Proxy]
    public sealed class PhasePullStreamNode_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhasePullStreamNode(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            // The native name is PHASEPullStreamNode, with the PHASE capitals and Pull kept as in
            // the managed name.
            return Class.GetHandle("PHASEPullStreamNode");
        }
    }

    [PhasePullStreamNodeDefinition_Proxy]
    public sealed class PhasePullStreamNodeDefinition_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhasePullStreamNodeDefinition(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASEPullStreamNodeDefinition");
        }
    }

    /// <summary>
    /// Sorts after the Pull entries because Pull comes before Push in ordinal order, l before s.
    /// </summary>
    [PhasePushStreamNode_Proxy]
    public sealed class PhasePushStreamNode_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhasePushStreamNode(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASEPushStreamNode");
        }
    }

    /// <summary>
    /// Like every Definition entry here, this builds the Definition wrapper itself, not the node
    /// wrapper, from the given handle.
    /// </summary>
    [PhasePushStreamNodeDefinition_Proxy]
    public sealed class PhasePushStreamNodeDefinition_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhasePushStreamNodeDefinition(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASEPushStreamNodeDefinition");
        }
    }

    /// <summary>
    /// Random, sampler, switch and sound-event node definitions use the same two-method shape. Each
    /// is placed by its native name in the alphabetical run.
    /// </summary>
    [PhaseRandomNodeDefinition_Proxy]
    public sealed class PhaseRandomNodeDefinition_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseRandomNodeDefinition(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASERandomNodeDefinition");
        }
    }

    /// <summary>
    /// The constructed type and the looked-up name both end in NodeDefinition, so a handle wrapped
    /// here and the class reported here refer to the same native name.
    /// </summary>
    [PhaseSamplerNodeDefinition_Proxy]
    public sealed class PhaseSamplerNodeDefinition_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseSamplerNodeDefinition(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASESamplerNodeDefinition");
        }
    }

    /// <summary>
    /// Shape and ShapeElement are separate entries. The shorter name sorts first because it is a
    /// prefix of the longer one.
    /// </summary>
    [PhaseShape_Proxy]
    public sealed class PhaseShape_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseShape(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASEShape");
        }
    }

    [PhaseShapeElement_Proxy]
    public sealed class PhaseShapeElement_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            // Builds a PhaseShapeElement, and not a PhaseShape, even though the two names share a
            // prefix. Each proxy is tied to exactly one wrapper type.
            return new PhaseShapeElement(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASEShapeElement");
        }
    }

    /// <summary>
    /// SoundAsset, SoundEvent, SoundEventNodeAsset and SoundEventNodeDefinition are four separate
    /// native classes. Each has its own proxy, placed in that alphabetical order.
    /// </summary>
    [PhaseSoundAsset_Proxy]
    public sealed class PhaseSoundAsset_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseSoundAsset(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASESoundAsset");
        }
    }

    [PhaseSoundEvent_Proxy]
    public sealed class PhaseSoundEvent_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseSoundEvent(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            // As in every other GetClassHandle, the flag is cleared unconditionally, with no
            // branch on the lookup result.
            v = false;
            return Class.GetHandle("PHASESoundEvent");
        }
    }

    [PhaseSoundEventNodeAsset_Proxy]
    public sealed class PhaseSoundEventNodeAsset_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseSoundEventNodeAsset(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASESoundEventNodeAsset");
        }
    }

    [PhaseSoundEventNodeDefinition_Proxy]
    public sealed class PhaseSoundEventNodeDefinition_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseSoundEventNodeDefinition(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASESoundEventNodeDefinition");
        }
    }

    /// <summary>
    /// Source sorts before the Spatial entries because o comes before p. That keeps it ahead of
    /// SpatialMixerDefinition in the run.
    /// </summary>
    [PhaseSource_Proxy]
    public sealed class PhaseSource_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseSource(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASESource");
        }
    }

    /// <summary>
    /// Of the Spatial entries, only the mixer is a Definition type. The pipeline and its entry are
    /// plain classes.
    /// </summary>
    [PhaseSpatialMixerDefinition_Proxy]
    public sealed class PhaseSpatialMixerDefinition_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseSpatialMixerDefinition(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASESpatialMixerDefinition");
        }
    }

    /// <summary>
    /// SpatialPipeline and SpatialPipelineEntry are distinct native classes. A handle to an entry
    /// needs the proxy below to get the matching wrapper type.
    /// </summary>
    [PhaseSpatialPipeline_Proxy]
    public sealed class PhaseSpatialPipeline_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseSpatialPipeline(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASESpatialPipeline");
        }
    }

    [PhaseSpatialPipelineEntry_Proxy]
    public sealed class PhaseSpatialPipelineEntry_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseSpatialPipelineEntry(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASESpatialPipelineEntry");
        }
    }

    /// <summary>
    /// PHASEStreamNode is its own native class, apart from the pull and push entries above. It
    /// sorts after Spatial because t comes after p.
    /// </summary>
    [PhaseStreamNode_Proxy]
    public sealed class PhaseStreamNode_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseStreamNode(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASEStreamNode");
        }
    }

    /// <summary>
    /// The string meta parameter and its definition repeat the number pair from the top of this
    /// namespace, one plain entry and one Definition entry.
    /// </summary>
    [PhaseStringMetaParameter_Proxy]
    public sealed class PhaseStringMetaParameter_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseStringMetaParameter(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASEStringMetaParameter");
        }
    }

    [PhaseStringMetaParameterDefinition_Proxy]
    public sealed class PhaseStringMetaParameterDefinition_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseStringMetaParameterDefinition(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASEStringMetaParameterDefinition");
        }
    }

    /// <summary>
    /// Last entry of the Phase namespace. The Photos proxies that follow reuse the same ObjCRuntime
    /// and Foundation imports.
    /// </summary>
    [PhaseSwitchNodeDefinition_Proxy]
    public sealed class PhaseSwitchNodeDefinition_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PhaseSwitchNodeDefinition(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHASESwitchNodeDefinition");
        }
    }
}
namespace Photos
{
    [IPHLivePhotoFrame_Proxy]
    public sealed class IPHLivePhotoFrame_Proxy : ProtocolProxyAttribute
    {
        /// <summary>
        /// Forwards the handle and the flag unchanged to the wrapper's two-argument constructor. It
        /// returns INativeObject rather than NSObject and builds a new wrapper on every call.
        /// </summary>
        public override INativeObject CreateObject(nint v, bool w)
        {
            return new PHLivePhotoFrameWrapper(v, w);
        }

        public override string GetProtocolName()
        {
            return "PHLivePhotoFrame";
        }
    }

    /// <summary>
    /// The two observer protocols follow the same shape. Their managed names begin with IPH, so
    /// they sort ahead of every PH class entry.
    /// </summary>
    [IPHPhotoLibraryAvailabilityObserver_Proxy]
    public sealed class IPHPhotoLibraryAvailabilityObserver_Proxy : ProtocolProxyAttribute
    {
        public override INativeObject CreateObject(nint v, bool w)
        {
            return new PHPhotoLibraryAvailabilityObserverWrapper(v, w);
        }

        public override string GetProtocolName()
        {
            return "PHPhotoLibraryAvailabilityObserver";
        }
    }

    [IPHPhotoLibraryChangeObserver_Proxy]
    public sealed class IPHPhotoLibraryChangeObserver_Proxy : ProtocolProxyAttribute
    {
        public override INativeObject CreateObject(nint v, bool w)
        {
            return new PHPhotoLibraryChangeObserverWrapper(v, w);
        }

        public override string GetProtocolName()
        {
            return "PHPhotoLibraryChangeObserver";
        }
    }

    /// <summary>
    /// The class proxies start here and keep the Phase shape. In this namespace the managed and
    /// native names are identical, for example PHAdjustmentData in all three places.
    /// </summary>
    [PHAdjustmentData_Proxy]
    public sealed class PHAdjustmentData_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHAdjustmentData(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            // With matching managed and native names, a rename here means changing the attribute,
            // the constructed type and this string to the same new text.
            return Class.GetHandle("PHAdjustmentData");
        }
    }

    [PHAsset_Proxy]
    public sealed class PHAsset_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHAsset(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHAsset");
        }
    }

    /// <summary>
    /// The asset, collection and collection-list change requests are each separate entries from the
    /// general PHChangeRequest below. Each one wraps its own native class.
    /// </summary>
    [PHAssetChangeRequest_Proxy]
    public sealed class PHAssetChangeRequest_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHAssetChangeRequest(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHAssetChangeRequest");
        }
    }

    [PHAssetCollection_Proxy]
    public sealed class PHAssetCollection_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHAssetCollection(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHAssetCollection");
        }
    }

    [PHAssetCollectionChangeRequest_Proxy]
    public sealed class PHAssetCollectionChangeRequest_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHAssetCollectionChangeRequest(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHAssetCollectionChangeRequest");
        }
    }

    /// <summary>
    /// AssetCreationRequest sorts after AssetCollectionChangeRequest because o comes before r in
    /// the ordinal comparison.
    /// </summary>
    [PHAssetCreationRequest_Proxy]
    public sealed class PHAssetCreationRequest_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHAssetCreationRequest(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHAssetCreationRequest");
        }
    }

    [PHAssetResource_Proxy]
    public sealed class PHAssetResource_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHAssetResource(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHAssetResource");
        }
    }

    [PHAssetResourceCreationOptions_Proxy]
    public sealed class PHAssetResourceCreationOptions_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHAssetResourceCreationOptions(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHAssetResourceCreationOptions");
        }
    }

    [PHAssetResourceManager_Proxy]
    public sealed class PHAssetResourceManager_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHAssetResourceManager(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHAssetResourceManager");
        }
    }

    [PHAssetResourceRequestOptions_Proxy]
    public sealed class PHAssetResourceRequestOptions_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHAssetResourceRequestOptions(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHAssetResourceRequestOptions");
        }
    }

    /// <summary>
    /// PHCachingImageManager and PHImageManager have separate entries. A handle wrapped here
    /// becomes the caching type regardless of the class the native object actually has.
    /// </summary>
    [PHCachingImageManager_Proxy]
    public sealed class PHCachingImageManager_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHCachingImageManager(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHCachingImageManager");
        }
    }

    [PHChange_Proxy]
    public sealed class PHChange_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHChange(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHChange");
        }
    }

    /// <summary>
    /// PHChangeRequest has its own proxy and name lookup, apart from the more specific change
    /// requests above.
    /// </summary>
    [PHChangeRequest_Proxy]
    public sealed class PHChangeRequest_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHChangeRequest(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHChangeRequest");
        }
    }

    [PHCloudIdentifier_Proxy]
    public sealed class PHCloudIdentifier_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHCloudIdentifier(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHCloudIdentifier");
        }
    }

    /// <summary>
    /// The cloud and local identifier mapping types each have a proxy. The local one sorts later,
    /// under L.
    /// </summary>
    [PHCloudIdentifierMapping_Proxy]
    public sealed class PHCloudIdentifierMapping_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHCloudIdentifierMapping(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHCloudIdentifierMapping");
        }
    }

    [PHCollection_Proxy]
    public sealed class PHCollection_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHCollection(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHCollection");
        }
    }

    [PHCollectionList_Proxy]
    public sealed class PHCollectionList_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHCollectionList(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHCollectionList");
        }
    }

    [PHCollectionListChangeRequest_Proxy]
    public sealed class PHCollectionListChangeRequest_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHCollectionListChangeRequest(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHCollectionListChangeRequest");
        }
    }

    /// <summary>
    /// Content editing input, its request options and the output are three entries, each tied to
    /// one native class name.
    /// </summary>
    [PHContentEditingInput_Proxy]
    public sealed class PHContentEditingInput_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHContentEditingInput(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHContentEditingInput");
        }
    }

    [PHContentEditingInputRequestOptions_Proxy]
    public sealed class PHContentEditingInputRequestOptions_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHContentEditingInputRequestOptions(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHContentEditingInputRequestOptions");
        }
    }

    [PHContentEditingOutput_Proxy]
    public sealed class PHContentEditingOutput_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHContentEditingOutput(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHContentEditingOutput");
        }
    }

    [PHFetchOptions_Proxy]
    public sealed class PHFetchOptions_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHFetchOptions(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHFetchOptions");
        }
    }

    /// <summary>
    /// PHFetchResult and PHFetchResultChangeDetails are separate entries. The longer name follows
    /// because the shorter one is its prefix.
    /// </summary>
    [PHFetchResult_Proxy]
    public sealed class PHFetchResult_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHFetchResult(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHFetchResult");
        }
    }

    [PHFetchResultChangeDetails_Proxy]
    public sealed class PHFetchResultChangeDetails_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHFetchResultChangeDetails(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHFetchResultChangeDetails");
        }
    }

    [PHImageManager_Proxy]
    public sealed class PHImageManager_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHImageManager(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHImageManager");
        }
    }

    [PHImageRequestOptions_Proxy]
    public sealed class PHImageRequestOptions_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHImageRequestOptions(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHImageRequestOptions");
        }
    }

    /// <summary>
    /// The live photo class, its editing context and its request options each have a proxy. The
    /// PHLivePhotoFrame protocol is handled by the protocol proxy at the top of this namespace.
    /// </summary>
    [PHLivePhoto_Proxy]
    public sealed class PHLivePhoto_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHLivePhoto(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHLivePhoto");
        }
    }

    [PHLivePhotoEditingContext_Proxy]
    public sealed class PHLivePhotoEditingContext_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHLivePhotoEditingContext(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHLivePhotoEditingContext");
        }
    }

    [PHLivePhotoRequestOptions_Proxy]
    public sealed class PHLivePhotoRequestOptions_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHLivePhotoRequestOptions(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHLivePhotoRequestOptions");
        }
    }

    [PHLocalIdentifierMapping_Proxy]
    public sealed class PHLocalIdentifierMapping_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHLocalIdentifierMapping(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHLocalIdentifierMapping");
        }
    }

    /// <summary>
    /// PHObject and its change details and placeholder entries follow each other in name order.
    /// </summary>
    [PHObject_Proxy]
    public sealed class PHObject_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHObject(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHObject");
        }
    }

    [PHObjectChangeDetails_Proxy]
    public sealed class PHObjectChangeDetails_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHObjectChangeDetails(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHObjectChangeDetails");
        }
    }

    [PHObjectPlaceholder_Proxy]
    public sealed class PHObjectPlaceholder_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHObjectPlaceholder(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHObjectPlaceholder");
        }
    }

    /// <summary>
    /// Persistent change and its fetch result are the last pair. PHPersistentChangeFetchResult
    /// sorts after PHPersistentChange because the shorter name is its prefix.
    /// </summary>
    [PHPersistentChange_Proxy]
    public sealed class PHPersistentChange_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHPersistentChange(v);
        }

        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHPersistentChange");
        }
    }

    [PHPersistentChangeFetchResult_Proxy]
    public sealed class PHPersistentChangeFetchResult_Proxy : NSObjectProxyAttribute
    {
        public override NSObject CreateObject(nint v)
        {
            return new PHPersistentChangeFetchResult(v);
        }

        /// <summary>
        /// Last class lookup in the file. It clears the flag and resolves
        /// PHPersistentChangeFetchResult by exact name, like every other entry.
        /// </summary>
        public override nint GetClassHandle(ref bool v)
        {
            v = false;
            return Class.GetHandle("PHPersistentChangeFetchResult");
        }
    }
}
