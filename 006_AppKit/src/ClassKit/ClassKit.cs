/*
 * Binds ClassKit native names to managed types in two ways. Ten class proxies look up a class
 * handle by name, always report a non-custom type and wrap a handle in a new managed object of the
 * matching type. Two protocol proxies instead report a protocol name and build wrapper objects
 * from a handle and an ownership flag, which they pass through unchanged. None of the proxies
 * keeps any state, so their methods can be called in any order.
 */
using Foundation;
using ObjCRuntime;

namespace ClassKit {
    /// <summary>
    /// The string literal is the only link to the native CLSActivity class, so it must be kept in
    /// step with the native name by hand.
    /// </summary>
    [CLSActivity_Proxy]
    public sealed class CLSActivity_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CLSActivity (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CLSActivity");
        }
    }

    [CLSActivityItem_Proxy]
    public sealed class CLSActivityItem_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CLSActivityItem (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CLSActivityItem");
        }
    }

    [CLSBinaryItem_Proxy]
    public sealed class CLSBinaryItem_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            // Every call builds a separate CLSBinaryItem, even when the handle is one seen before.
            return new CLSBinaryItem (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CLSBinaryItem");
        }
    }

    /// <summary>
    /// CLSContext is mapped here as a class; the ICLSContextProvider proxy below covers the
    /// separate context-provider protocol.
    /// </summary>
    [CLSContext_Proxy]
    public sealed class CLSContext_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CLSContext (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CLSContext");
        }
    }

    [CLSDataStore_Proxy]
    public sealed class CLSDataStore_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CLSDataStore (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CLSDataStore");
        }
    }

    /// <summary>
    /// Unlike its neighbours, this proxy does not look up the bare name CLSDataStoreDelegate. It
    /// looks up a prefixed class name, yet still builds a CLSDataStoreDelegate.
    /// </summary>
    [CLSDataStoreDelegate_Proxy]
    public sealed class CLSDataStoreDelegate_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CLSDataStoreDelegate (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            // This prefixed class name is distinct from the plain protocol name that
            // ICLSDataStoreDelegate_Proxy reports below.
            return Class.GetHandle ("Microsoft_macOS__ClassKit_CLSDataStoreDelegate");
        }
    }

    [CLSObject_Proxy]
    public sealed class CLSObject_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CLSObject (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CLSObject");
        }
    }

    [CLSProgressReportingCapability_Proxy]
    public sealed class CLSProgressReportingCapability_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CLSProgressReportingCapability (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            // The flag is cleared before the lookup, so the incoming value never reaches the
            // caller.
            return Class.GetHandle ("CLSProgressReportingCapability");
        }
    }

    [CLSQuantityItem_Proxy]
    public sealed class CLSQuantityItem_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CLSQuantityItem (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CLSQuantityItem");
        }
    }

    [CLSScoreItem_Proxy]
    public sealed class CLSScoreItem_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CLSScoreItem (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            // This is the last class proxy in the namespace, and, like the others, it hands back
            // the looked-up handle unchanged.
            return Class.GetHandle ("CLSScoreItem");
        }
    }

    /// <summary>
    /// Protocol proxies return INativeObject rather than NSObject and receive an ownership flag,
    /// which is forwarded untouched to the wrapper's constructor.
    /// </summary>
    [ICLSContextProvider_Proxy]
    public sealed class ICLSContextProvider_Proxy : ProtocolProxyAttribute {
        public override INativeObject CreateObject (nint handle, bool owns) {
            return new CLSContextProviderWrapper (handle, owns);
        }

        public override string GetProtocolName () {
            // The returned string names a protocol, not a class; no class handle is looked up in
            // this proxy.
            return "CLSContextProvider";
        }
    }

    /// <summary>
    /// Pairs with the CLSDataStoreDelegate class proxy above, but this one builds
    /// CLSDataStoreDelegateWrapper and is keyed on the protocol name.
    /// </summary>
    [ICLSDataStoreDelegate_Proxy]
    public sealed class ICLSDataStoreDelegate_Proxy : ProtocolProxyAttribute {
        public override INativeObject CreateObject (nint handle, bool owns) {
            return new CLSDataStoreDelegateWrapper (handle, owns);
        }

        public override string GetProtocolName () {
            return "CLSDataStoreDelegate";
        }
    }
}
