/*
 * Creates a managed NSClipView around a given pointer through a NativeHandle cast. It resolves the
 * NSClipView class by name with the flag cleared.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSClipView_Proxy]
	public sealed class NSClipView_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSClipView ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSClipView");
		}
	}
}
