/*
 * Proxies for NSBrowser, NSBrowserCell and NSBrowserDelegate. Each wraps a pointer as the
 * same-named managed type and clears the ref flag before resolving its native class.
 */
#pragma warning disable format

using System;

namespace AppKit {
	/// <summary>
	/// The browser and cell proxies look up their bare native names.
	/// </summary>
	[NSBrowser_Proxy]
	public sealed class NSBrowser_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSBrowser ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSBrowser");
		}
	}
	[NSBrowserCell_Proxy]
	public sealed class NSBrowserCell_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSBrowserCell ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSBrowserCell");
		}
	}
	[NSBrowserDelegate_Proxy]
	public sealed class NSBrowserDelegate_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSBrowserDelegate ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// The delegate's lookup adds the Microsoft_macOS__AppKit_ prefix. Because the string
			// is a literal, renaming the managed type alone would not change which native class is
			// found.
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AppKit_NSBrowserDelegate");
		}
	}
}
