/*
 * Pairs sixteen native Cinematic class names with managed types, all in one repeated shape. Each
 * proxy class carries its own type as an attribute, so reading the attributes of that type yields
 * an instance of it. GetClassHandle clears the custom-type flag and looks the class up by a
 * literal name. CreateObject wraps a given handle in a fresh managed object of the matching type.
 * The two methods share no state, so they may be called in either order.
 */
using Foundation;
using ObjCRuntime;

namespace Cinematic {
    /// <summary>
    /// Wraps CNAssetInfo handles. The lookup is by string, so the literal passed to Class.GetHandle
    /// must match the native class name exactly.
    /// </summary>
    [CNAssetInfo_Proxy]
    public sealed class CNAssetInfo_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            // Each call allocates a new managed object, so two calls with the same handle yield
            // two distinct wrappers.
            return new CNAssetInfo (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CNAssetInfo");
        }
    }

    /// <summary>
    /// The native name is written out apart from the C# type, so renaming CNAssetSpatialAudioInfo
    /// in C# leaves the lookup string unchanged.
    /// </summary>
    [CNAssetSpatialAudioInfo_Proxy]
    public sealed class CNAssetSpatialAudioInfo_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CNAssetSpatialAudioInfo (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            // Set before returning, so the caller sees false even if it passed in true.
            isCustomType = false;
            return Class.GetHandle ("CNAssetSpatialAudioInfo");
        }
    }

    [CNBoundsPrediction_Proxy]
    public sealed class CNBoundsPrediction_Proxy : NSObjectProxyAttribute {
        /// <summary>
        /// A zero handle is not checked here and reaches the CNBoundsPrediction constructor as
        /// given.
        /// </summary>
        public override NSObject CreateObject (nint handle) {
            return new CNBoundsPrediction (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            // The class lookup runs on every call, and nothing is cached between calls.
            return Class.GetHandle ("CNBoundsPrediction");
        }
    }

    /// <summary>
    /// Maps CNCompositionInfo with no instance state, so one attribute instance can serve any
    /// number of calls.
    /// </summary>
    [CNCompositionInfo_Proxy]
    public sealed class CNCompositionInfo_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CNCompositionInfo (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CNCompositionInfo");
        }
    }

    /// <summary>
    /// CNCustomDetectionTrack has its own proxy, separate from CNDetectionTrack below, and each
    /// proxy only ever produces its own type.
    /// </summary>
    [CNCustomDetectionTrack_Proxy]
    public sealed class CNCustomDetectionTrack_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CNCustomDetectionTrack (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CNCustomDetectionTrack");
        }
    }

    /// <summary>
    /// Looks up CNDecision by its plain native name; isCustomType stays false, as in every proxy in
    /// this namespace.
    /// </summary>
    [CNDecision_Proxy]
    public sealed class CNDecision_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CNDecision (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CNDecision");
        }
    }

    /// <summary>
    /// The class is sealed, so no subclass can alter this CNDetection mapping.
    /// </summary>
    [CNDetection_Proxy]
    public sealed class CNDetection_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CNDetection (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CNDetection");
        }
    }

    [CNDetectionTrack_Proxy]
    public sealed class CNDetectionTrack_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CNDetectionTrack (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CNDetectionTrack");
        }
    }

    /// <summary>
    /// CNFixedDetectionTrack gets a separate mapping, alongside the custom and plain track proxies
    /// above.
    /// </summary>
    [CNFixedDetectionTrack_Proxy]
    public sealed class CNFixedDetectionTrack_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CNFixedDetectionTrack (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CNFixedDetectionTrack");
        }
    }

    [CNObjectTracker_Proxy]
    public sealed class CNObjectTracker_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            // The handle is handed straight to the constructor with no other arguments.
            return new CNObjectTracker (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CNObjectTracker");
        }
    }

    /// <summary>
    /// The three rendering-session proxies differ only in the type they build and the name they
    /// look up.
    /// </summary>
    [CNRenderingSession_Proxy]
    public sealed class CNRenderingSession_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CNRenderingSession (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CNRenderingSession");
        }
    }

    [CNRenderingSessionAttributes_Proxy]
    public sealed class CNRenderingSessionAttributes_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CNRenderingSessionAttributes (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CNRenderingSessionAttributes");
        }
    }

    [CNRenderingSessionFrameAttributes_Proxy]
    public sealed class CNRenderingSessionFrameAttributes_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CNRenderingSessionFrameAttributes (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            // A typo in this long literal would not be caught at compile time, because only the
            // string carries the native name.
            return Class.GetHandle ("CNRenderingSessionFrameAttributes");
        }
    }

    /// <summary>
    /// CNScript, CNScriptChanges and CNScriptFrame follow the same pattern: no state, a fixed name
    /// and a new wrapper for each handle.
    /// </summary>
    [CNScript_Proxy]
    public sealed class CNScript_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CNScript (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CNScript");
        }
    }

    [CNScriptChanges_Proxy]
    public sealed class CNScriptChanges_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CNScriptChanges (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CNScriptChanges");
        }
    }

    [CNScriptFrame_Proxy]
    public sealed class CNScriptFrame_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CNScriptFrame (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            // The override returns whatever handle the name lookup produces, unchanged.
            return Class.GetHandle ("CNScriptFrame");
        }
    }
}
