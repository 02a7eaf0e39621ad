/*
 * Wraps a pointer as managed NSBox and resolves the native NSBox class by name, writing false to
 * the ref flag first.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSBox_Proxy]
	public sealed class NSBox_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSBox ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSBox");
		}
	}
}
