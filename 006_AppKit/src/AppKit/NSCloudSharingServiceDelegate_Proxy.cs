/*
 * Wraps pointers as managed NSCloudSharingServiceDelegate. The class lookup uses the prefixed name
 * Microsoft_macOS__AppKit_NSCloudSharingServiceDelegate, and the ref flag is set to false first.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSCloudSharingServiceDelegate_Proxy]
	public sealed class NSCloudSharingServiceDelegate_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCloudSharingServiceDelegate ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AppKit_NSCloudSharingServiceDelegate");
		}
	}
}
