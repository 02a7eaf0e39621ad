/*
 * Wraps a raw pointer as managed NSBackgroundExtensionView and resolves the native class of the
 * same name. The ref flag is reset to false on each lookup.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSBackgroundExtensionView_Proxy]
	public sealed class NSBackgroundExtensionView_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSBackgroundExtensionView ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSBackgroundExtensionView");
		}
	}
}
