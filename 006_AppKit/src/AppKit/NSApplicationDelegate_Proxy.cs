/*
 * Wraps pointers as managed NSApplicationDelegate. After clearing the flag, GetClassHandle
 * resolves the prefixed name Microsoft_macOS__AppKit_NSApplicationDelegate rather than the bare
 * type name.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSApplicationDelegate_Proxy]
	public sealed class NSApplicationDelegate_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSApplicationDelegate ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AppKit_NSApplicationDelegate");
		}
	}
}
