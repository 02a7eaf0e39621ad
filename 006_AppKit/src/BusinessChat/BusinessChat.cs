/*
 * Links two native class names to managed types. Each proxy looks up its class handle by name and
 * wraps a raw handle in a new BCChatAction or BCChatButton.
 */
using Foundation;
using ObjCRuntime;

namespace BusinessChat {
    [BCChatAction_Proxy]
    public sealed class BCChatAction_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new BCChatAction (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            // The flag is overwritten before the lookup, whatever value the caller passed in.
            isCustomType = false;
            return Class.GetHandle ("BCChatAction");
        }
    }

    [BCChatButton_Proxy]
    public sealed class BCChatButton_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new BCChatButton (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("BCChatButton");
        }
    }
}
