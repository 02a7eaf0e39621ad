/*
 * Maps the native BEProcessCapabilityGrant protocol to BEProcessCapabilityGrantWrapper, passing
 * the handle and ownership flag straight through.
 */
using ObjCRuntime;

namespace BrowserEngineKit {
    [IBEProcessCapabilityGrant_Proxy]
    public sealed class IBEProcessCapabilityGrant_Proxy : ProtocolProxyAttribute {
        public override INativeObject CreateObject (nint handle, bool owns) {
            return new BEProcessCapabilityGrantWrapper (handle, owns);
        }

        public override string GetProtocolName () {
            return "BEProcessCapabilityGrant";
        }
    }
}
