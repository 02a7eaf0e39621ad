/*
 * Maps NSBitmapImageRep both ways: CreateObject turns a pointer into a managed wrapper, and
 * GetClassHandle turns the class name into a handle, with the flag cleared.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSBitmapImageRep_Proxy]
	public sealed class NSBitmapImageRep_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSBitmapImageRep ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSBitmapImageRep");
		}
	}
}
