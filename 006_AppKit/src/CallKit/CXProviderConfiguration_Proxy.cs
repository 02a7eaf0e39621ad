/*
 * Looks up the native CXProviderConfiguration class by name and wraps handles as new
 * CXProviderConfiguration objects, always reporting a non-custom type.
 */
using Foundation;
using ObjCRuntime;

namespace CallKit {
    [CXProviderConfiguration_Proxy]
    public sealed class CXProviderConfiguration_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CXProviderConfiguration (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CXProviderConfiguration");
        }
    }
}
