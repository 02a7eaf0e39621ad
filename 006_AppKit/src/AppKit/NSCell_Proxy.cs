/*
 * Turns a pointer into a managed NSCell and resolves native NSCell by name. GetClassHandle leaves
 * the ref flag false on every call.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSCell_Proxy]
	public sealed class NSCell_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCell ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCell");
		}
	}
}
