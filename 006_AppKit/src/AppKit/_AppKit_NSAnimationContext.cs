/*
 * Proxies for NSAnimationContext and NSAnimationDelegate. Both wrap a raw pointer in the matching
 * managed type and write false to the ref flag before resolving the native class.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSAnimationContext_Proxy]
	public sealed class NSAnimationContext_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSAnimationContext ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSAnimationContext");
		}
	}
	[NSAnimationDelegate_Proxy]
	public sealed class NSAnimationDelegate_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSAnimationDelegate ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// The delegate resolves under a Microsoft_macOS__AppKit_ prefixed name, while the
			// context uses its bare name, so each string must match its native registration
			// exactly.
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AppKit_NSAnimationDelegate");
		}
	}
}
