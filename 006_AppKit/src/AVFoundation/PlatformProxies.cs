/*
 * Connects Objective-C class names to managed AVFoundation wrapper types through a series of
 * sealed proxy attribute classes that all have the same shape. GetClassHandle looks up a native
 * class by name through ObjCRuntime.Class.GetHandle and sets its ref flag to false before
 * returning. CreateObject turns a raw pointer into a NativeHandle and passes it to the matching
 * managed type's constructor. Most lookups use the bare class name, but types whose names end in
 * Delegate look up a name with a namespace-qualified prefix. The proxies share no state, and
 * neither method depends on the other being called first.
 */
using System;

namespace AVFoundation;

/// <summary>
/// The class is decorated with its own attribute type, so reading the custom attributes of the type
/// yields an instance of it. Being sealed, it cannot be specialized further. The same
/// self-decoration appears on every proxy class below.
/// </summary>
[AVMutableAudioMix_Proxy]
public sealed class AVMutableAudioMix_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    /// <summary>
    /// Takes a raw native pointer and returns a managed wrapper built on it. Every call constructs
    /// a new object. Nothing here checks for a zero pointer or reuses an earlier wrapper for the
    /// same address.
    /// </summary>
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        // The nint is converted to NativeHandle first because the wrapper's constructor takes that
        // type, not a bare integer.
        return new AVMutableAudioMix (new global::ObjCRuntime.NativeHandle (v));
    }

    /// <summary>
    /// Returns the native class handle found by name. The ref flag is written before the lookup
    /// runs, so the caller sees false even if the lookup throws.
    /// </summary>
    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        // The literal must match the runtime's registered class name exactly, including case.
        // Because it is a string, a misspelling compiles cleanly and silently asks the runtime for
        // a different name.
        return global::ObjCRuntime.Class.GetHandle ("AVMutableAudioMix");
    }
}

/// <summary>
/// Input-parameter objects have their own proxy, separate from the mix proxy above. Each proxy
/// resolves only its own name, so nothing here chooses between the two.
/// </summary>
[AVMutableAudioMixInputParameters_Proxy]
public sealed class AVMutableAudioMixInputParameters_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableAudioMixInputParameters (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        // Setting the flag is the first statement of every GetClassHandle in this file, so no
        // proxy leaves the caller's earlier value in place.
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVMutableAudioMixInputParameters");
    }
}

/// <summary>
/// Caption and caption-region proxies are paired one-to-one with their runtime classes. Editing one
/// pair's name string has no effect on the other.
/// </summary>
[AVMutableCaption_Proxy]
public sealed class AVMutableCaption_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableCaption (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVMutableCaption");
    }
}

[AVMutableCaptionRegion_Proxy]
public sealed class AVMutableCaptionRegion_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableCaptionRegion (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVMutableCaptionRegion");
    }
}

/// <summary>
/// The composition and composition-track proxies differ only in the type constructed and the name
/// looked up. Keeping those two in agreement is the one rule each proxy must hold: a mismatch would
/// build a managed type that does not correspond to the resolved class.
/// </summary>
[AVMutableComposition_Proxy]
public sealed class AVMutableComposition_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableComposition (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        // The handle is fetched on each call. This class keeps no cached value, so any caching
        // would have to happen inside Class.GetHandle or in the caller.
        return global::ObjCRuntime.Class.GetHandle ("AVMutableComposition");
    }
}

[AVMutableCompositionTrack_Proxy]
public sealed class AVMutableCompositionTrack_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableCompositionTrack (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVMutableCompositionTrack");
    }
}

/// <summary>
/// The date-range and timed metadata-group proxies further down are independent classes. Neither
/// inherits from the other here, and both derive directly from the shared proxy attribute base.
/// </summary>
[AVMutableDateRangeMetadataGroup_Proxy]
public sealed class AVMutableDateRangeMetadataGroup_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableDateRangeMetadataGroup (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVMutableDateRangeMetadataGroup");
    }
}

[AVMutableMediaSelection_Proxy]
public sealed class AVMutableMediaSelection_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableMediaSelection (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVMutableMediaSelection");
    }
}

[AVMutableMetadataItem_Proxy]
public sealed class AVMutableMetadataItem_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableMetadataItem (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVMutableMetadataItem");
    }
}

/// <summary>
/// The movie and movie-track proxies follow the composition ones: each CreateObject call makes a
/// fresh wrapper, and there are no fields to share between them.
/// </summary>
[AVMutableMovie_Proxy]
public sealed class AVMutableMovie_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableMovie (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVMutableMovie");
    }
}

[AVMutableMovieTrack_Proxy]
public sealed class AVMutableMovieTrack_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableMovieTrack (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVMutableMovieTrack");
    }
}

[AVMutableTimedMetadataGroup_Proxy]
public sealed class AVMutableTimedMetadataGroup_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableTimedMetadataGroup (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVMutableTimedMetadataGroup");
    }
}

/// <summary>
/// The video-composition proxy and its two instruction proxies below each resolve their own name.
/// The layer-instruction proxy is not reached through the instruction proxy, even though one name
/// contains the other.
/// </summary>
[AVMutableVideoComposition_Proxy]
public sealed class AVMutableVideoComposition_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableVideoComposition (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVMutableVideoComposition");
    }
}

[AVMutableVideoCompositionInstruction_Proxy]
public sealed class AVMutableVideoCompositionInstruction_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableVideoCompositionInstruction (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVMutableVideoCompositionInstruction");
    }
}

[AVMutableVideoCompositionLayerInstruction_Proxy]
public sealed class AVMutableVideoCompositionLayerInstruction_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVMutableVideoCompositionLayerInstruction (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVMutableVideoCompositionLayerInstruction");
    }
}

/// <summary>
/// AVOutputSettingsAssistant_Proxy ends the run of mutable types but uses the same construction
/// path and lookup shape.
/// </summary>
[AVOutputSettingsAssistant_Proxy]
public sealed class AVOutputSettingsAssistant_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVOutputSettingsAssistant (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVOutputSettingsAssistant");
    }
}

/// <summary>
/// Parameter-event wrappers are built the same way. The nint is passed through unchanged apart from
/// the NativeHandle wrapping, with no offset or validation.
/// </summary>
[AVParameterEvent_Proxy]
public sealed class AVParameterEvent_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVParameterEvent (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVParameterEvent");
    }
}

/// <summary>
/// The persistable content-key request proxy resolves only its own name; it has no connection in
/// this file to any other key-request type.
/// </summary>
[AVPersistableContentKeyRequest_Proxy]
public sealed class AVPersistableContentKeyRequest_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPersistableContentKeyRequest (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPersistableContentKeyRequest");
    }
}

/// <summary>
/// The coordination-medium and coordinator proxies are separate classes with bare names, unlike the
/// delegate proxy that follows them.
/// </summary>
[AVPlaybackCoordinationMedium_Proxy]
public sealed class AVPlaybackCoordinationMedium_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlaybackCoordinationMedium (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlaybackCoordinationMedium");
    }
}

[AVPlaybackCoordinator_Proxy]
public sealed class AVPlaybackCoordinator_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlaybackCoordinator (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlaybackCoordinator");
    }
}

/// <summary>
/// Types whose names end in Delegate are the only ones here whose lookup name has a
/// namespace-qualified prefix rather than the bare class name. That holds for every such proxy in
/// this file.
/// </summary>
[AVPlaybackCoordinatorPlaybackControlDelegate_Proxy]
public sealed class AVPlaybackCoordinatorPlaybackControlDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlaybackCoordinatorPlaybackControlDelegate (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        // The prefixed string names a different class from the bare one. Removing the prefix would
        // make this method look up another name while CreateObject kept building the same managed
        // type, breaking the pairing the two methods keep.
        return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AVFoundation_AVPlaybackCoordinatorPlaybackControlDelegate");
    }
}

/// <summary>
/// AVPlayer_Proxy looks up the bare name only. The queue-player proxy further down resolves its own
/// name, so within this file a subclass never falls back to this proxy.
/// </summary>
[AVPlayer_Proxy]
public sealed class AVPlayer_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayer (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayer");
    }
}

/// <summary>
/// The interstitial event, controller and monitor proxies are three independent lookups. Each
/// builds only its own wrapper type, whatever the relationship between the native classes.
/// </summary>
[AVPlayerInterstitialEvent_Proxy]
public sealed class AVPlayerInterstitialEvent_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerInterstitialEvent (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerInterstitialEvent");
    }
}

[AVPlayerInterstitialEventController_Proxy]
public sealed class AVPlayerInterstitialEventController_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerInterstitialEventController (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerInterstitialEventController");
    }
}

[AVPlayerInterstitialEventMonitor_Proxy]
public sealed class AVPlayerInterstitialEventMonitor_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerInterstitialEventMonitor (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerInterstitialEventMonitor");
    }
}

/// <summary>
/// AVPlayerItem_Proxy is one of many proxies whose names begin with the same prefix. Lookup is by
/// exact string, so the shared prefix does not cause any of them to match one another.
/// </summary>
[AVPlayerItem_Proxy]
public sealed class AVPlayerItem_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItem (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItem");
    }
}

/// <summary>
/// The access log and its event type are mapped separately: a pointer to an event must go through
/// the event proxy below to get an event wrapper.
/// </summary>
[AVPlayerItemAccessLog_Proxy]
public sealed class AVPlayerItemAccessLog_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemAccessLog (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemAccessLog");
    }
}

[AVPlayerItemAccessLogEvent_Proxy]
public sealed class AVPlayerItemAccessLogEvent_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemAccessLogEvent (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemAccessLogEvent");
    }
}

/// <summary>
/// The error-log pair repeats the access-log layout, one proxy for the log and one for its event
/// type, each with its own exact name.
/// </summary>
[AVPlayerItemErrorLog_Proxy]
public sealed class AVPlayerItemErrorLog_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemErrorLog (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemErrorLog");
    }
}

[AVPlayerItemErrorLogEvent_Proxy]
public sealed class AVPlayerItemErrorLogEvent_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemErrorLogEvent (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemErrorLogEvent");
    }
}

/// <summary>
/// The integrated-timeline and snapshot proxies keep no state, so many snapshot wrappers can be
/// made from the same proxy without any bookkeeping here.
/// </summary>
[AVPlayerItemIntegratedTimeline_Proxy]
public sealed class AVPlayerItemIntegratedTimeline_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemIntegratedTimeline (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemIntegratedTimeline");
    }
}

[AVPlayerItemIntegratedTimelineSnapshot_Proxy]
public sealed class AVPlayerItemIntegratedTimelineSnapshot_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemIntegratedTimelineSnapshot (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemIntegratedTimelineSnapshot");
    }
}

/// <summary>
/// The legible-output proxy resolves a bare name, while its push delegate directly below uses the
/// prefixed form, so the two lookups never collide.
/// </summary>
[AVPlayerItemLegibleOutput_Proxy]
public sealed class AVPlayerItemLegibleOutput_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemLegibleOutput (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemLegibleOutput");
    }
}

[AVPlayerItemLegibleOutputPushDelegate_Proxy]
public sealed class AVPlayerItemLegibleOutputPushDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemLegibleOutputPushDelegate (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        // Same prefixed naming as the playback-control delegate: the managed namespace is folded
        // into the class name, with underscores joining the parts.
        return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AVFoundation_AVPlayerItemLegibleOutputPushDelegate");
    }
}

[AVPlayerItemMediaDataCollector_Proxy]
public sealed class AVPlayerItemMediaDataCollector_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemMediaDataCollector (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemMediaDataCollector");
    }
}

/// <summary>
/// The metadata-collector proxy and its push delegate follow the same split as the legible output:
/// a bare name for the collector and a prefixed name for the delegate.
/// </summary>
[AVPlayerItemMetadataCollector_Proxy]
public sealed class AVPlayerItemMetadataCollector_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemMetadataCollector (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemMetadataCollector");
    }
}

[AVPlayerItemMetadataCollectorPushDelegate_Proxy]
public sealed class AVPlayerItemMetadataCollectorPushDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemMetadataCollectorPushDelegate (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        // Any rename of the managed delegate type or its namespace has to be matched in this
        // string, because the prefix is spelled out literally rather than computed.
        return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AVFoundation_AVPlayerItemMetadataCollectorPushDelegate");
    }
}

/// <summary>
/// The metadata-output proxy pairs with the prefixed delegate proxy after it, mirroring the
/// collector pair above.
/// </summary>
[AVPlayerItemMetadataOutput_Proxy]
public sealed class AVPlayerItemMetadataOutput_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemMetadataOutput (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemMetadataOutput");
    }
}

[AVPlayerItemMetadataOutputPushDelegate_Proxy]
public sealed class AVPlayerItemMetadataOutputPushDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemMetadataOutputPushDelegate (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AVFoundation_AVPlayerItemMetadataOutputPushDelegate");
    }
}

/// <summary>
/// The general output proxy builds only AVPlayerItemOutput wrappers. The video, legible and
/// metadata outputs each have their own proxy, and none is routed through this one.
/// </summary>
[AVPlayerItemOutput_Proxy]
public sealed class AVPlayerItemOutput_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemOutput (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemOutput");
    }
}

/// <summary>
/// The pull and push delegates for item outputs are distinct proxies with distinct prefixed names.
/// Swapping their strings would give each the other's runtime class.
/// </summary>
[AVPlayerItemOutputPullDelegate_Proxy]
public sealed class AVPlayerItemOutputPullDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemOutputPullDelegate (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AVFoundation_AVPlayerItemOutputPullDelegate");
    }
}

[AVPlayerItemOutputPushDelegate_Proxy]
public sealed class AVPlayerItemOutputPushDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemOutputPushDelegate (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AVFoundation_AVPlayerItemOutputPushDelegate");
    }
}

/// <summary>
/// The rendered legible output and its push delegate form another bare/prefixed pair. Its delegate
/// name is the longest lookup string in the file, and like the others it must match exactly.
/// </summary>
[AVPlayerItemRenderedLegibleOutput_Proxy]
public sealed class AVPlayerItemRenderedLegibleOutput_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemRenderedLegibleOutput (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemRenderedLegibleOutput");
    }
}

[AVPlayerItemRenderedLegibleOutputPushDelegate_Proxy]
public sealed class AVPlayerItemRenderedLegibleOutputPushDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemRenderedLegibleOutputPushDelegate (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AVFoundation_AVPlayerItemRenderedLegibleOutputPushDelegate");
    }
}

/// <summary>
/// The segment and track proxies resolve bare names and create new wrappers per call, just like the
/// item proxy they sit beside.
/// </summary>
[AVPlayerItemSegment_Proxy]
public sealed class AVPlayerItemSegment_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemSegment (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemSegment");
    }
}

[AVPlayerItemTrack_Proxy]
public sealed class AVPlayerItemTrack_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemTrack (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemTrack");
    }
}

/// <summary>
/// The item video-output proxy is separate from the player video-output proxy further down. The
/// names differ by the Item segment, so each resolves its own class.
/// </summary>
[AVPlayerItemVideoOutput_Proxy]
public sealed class AVPlayerItemVideoOutput_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerItemVideoOutput (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerItemVideoOutput");
    }
}

/// <summary>
/// Player-layer and looper wrappers use the same NativeHandle-wrapping constructor call as every
/// other proxy in this file.
/// </summary>
[AVPlayerLayer_Proxy]
public sealed class AVPlayerLayer_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerLayer (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerLayer");
    }
}

[AVPlayerLooper_Proxy]
public sealed class AVPlayerLooper_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerLooper (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerLooper");
    }
}

/// <summary>
/// The media-selection-criteria proxy, like every bare-named proxy, sets the flag to false rather
/// than leaving the decision to the caller.
/// </summary>
[AVPlayerMediaSelectionCriteria_Proxy]
public sealed class AVPlayerMediaSelectionCriteria_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerMediaSelectionCriteria (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerMediaSelectionCriteria");
    }
}

/// <summary>
/// The player playback coordinator proxy uses a bare name, while its delegate directly after uses
/// the prefixed one. The coordinator and the delegate are therefore found under unrelated runtime
/// names.
/// </summary>
[AVPlayerPlaybackCoordinator_Proxy]
public sealed class AVPlayerPlaybackCoordinator_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerPlaybackCoordinator (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerPlaybackCoordinator");
    }
}

[AVPlayerPlaybackCoordinatorDelegate_Proxy]
public sealed class AVPlayerPlaybackCoordinatorDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerPlaybackCoordinatorDelegate (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        // This is the last prefixed lookup in the file. The proxies after it all go back to bare
        // framework names.
        return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AVFoundation_AVPlayerPlaybackCoordinatorDelegate");
    }
}

/// <summary>
/// The video-output and configuration proxies are independent. Building a configuration wrapper
/// does not go through the output proxy or touch any state it holds.
/// </summary>
[AVPlayerVideoOutput_Proxy]
public sealed class AVPlayerVideoOutput_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerVideoOutput (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerVideoOutput");
    }
}

[AVPlayerVideoOutputConfiguration_Proxy]
public sealed class AVPlayerVideoOutputConfiguration_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPlayerVideoOutputConfiguration (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPlayerVideoOutputConfiguration");
    }
}

/// <summary>
/// The portrait-effects-matte proxy follows the common pattern with no extra steps between
/// receiving the pointer and constructing the wrapper.
/// </summary>
[AVPortraitEffectsMatte_Proxy]
public sealed class AVPortraitEffectsMatte_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVPortraitEffectsMatte (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVPortraitEffectsMatte");
    }
}

/// <summary>
/// AVQueuePlayer has its own proxy, separate from AVPlayer_Proxy. A pointer whose class resolves
/// under this name gets a queue-player wrapper, not a plain player wrapper.
/// </summary>
[AVQueuePlayer_Proxy]
public sealed class AVQueuePlayer_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVQueuePlayer (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVQueuePlayer");
    }
}

/// <summary>
/// The rendered caption image proxy is unrelated here to the caption proxies near the top of the
/// file. Each resolves only its own exact name.
/// </summary>
[AVRenderedCaptionImage_Proxy]
public sealed class AVRenderedCaptionImage_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVRenderedCaptionImage (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        return global::ObjCRuntime.Class.GetHandle ("AVRenderedCaptionImage");
    }
}

/// <summary>
/// The route detector closes the file with the same two-method shape: one method constructs a
/// wrapper from a pointer, the other resolves the class by name and sets the flag.
/// </summary>
[AVRouteDetector_Proxy]
public sealed class AVRouteDetector_Proxy : global::ObjCRuntime.NSObjectProxyAttribute
{
    public override global::Foundation.NSObject CreateObject (nint v)
    {
        return new AVRouteDetector (new global::ObjCRuntime.NativeHandle (v));
    }

    public override nint GetClassHandle (ref bool v)
    {
        v = false;
        // As with every lookup here, the result of Class.GetHandle is returned directly, with no
        // check or fallback in this method.
        return global::ObjCRuntime.Class.GetHandle ("AVRouteDetector");
    }
}
