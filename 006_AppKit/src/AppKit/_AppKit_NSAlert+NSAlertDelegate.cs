/*
 * Pairs two native class names with proxies. NSAlertDelegate_Proxy wraps pointers as managed
 * NSAlertDelegate, while NSAlertDidEndDispatcher_Proxy only resolves its class handle and yields
 * no object.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSAlertDelegate_Proxy]
	public sealed class NSAlertDelegate_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSAlertDelegate ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AppKit_NSAlertDelegate");
		}
	}
	[NSAlertDidEndDispatcher_Proxy]
	public sealed class NSAlertDidEndDispatcher_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject? CreateObject (IntPtr v)
		{
			// Returning null means a caller gets no managed instance for this class, whatever
			// pointer it passes in.
			return null;
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("__MonoMac_NSAlertDidEndDispatcher");
		}
	}
}
