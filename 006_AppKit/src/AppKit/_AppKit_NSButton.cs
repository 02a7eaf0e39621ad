/*
 * Proxies for NSButton, NSButtonCell and NSButtonTouchBarItem. Each casts the incoming pointer to
 * NativeHandle for its wrapper and resolves the bare native class name with the flag cleared.
 */
#pragma warning disable format

using System;

namespace AppKit {
	/// <summary>
	/// Each of the three proxies is sealed and carries itself as an attribute, so no subclass can
	/// override its creation or lookup.
	/// </summary>
	[NSButton_Proxy]
	public sealed class NSButton_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSButton ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSButton");
		}
	}
	[NSButtonCell_Proxy]
	public sealed class NSButtonCell_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSButtonCell ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSButtonCell");
		}
	}
	/// <summary>
	/// The touch bar item follows the same shape; only the wrapper type and the name string differ,
	/// and both must change together.
	/// </summary>
	[NSButtonTouchBarItem_Proxy]
	public sealed class NSButtonTouchBarItem_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSButtonTouchBarItem ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSButtonTouchBarItem");
		}
	}
}
