/*
 * Proxies for NSAppearance and NSAppearanceCustomization. Each casts the pointer to NativeHandle
 * for its managed constructor, and each clears the ref flag before resolving its native class by
 * name.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSAppearance_Proxy]
	public sealed class NSAppearance_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSAppearance ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSAppearance");
		}
	}
	[NSAppearanceCustomization_Proxy]
	public sealed class NSAppearanceCustomization_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSAppearanceCustomization ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// Only the customization proxy looks up a prefixed name. Its CreateObject still
			// constructs the unprefixed managed NSAppearanceCustomization.
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AppKit_NSAppearanceCustomization");
		}
	}
}
