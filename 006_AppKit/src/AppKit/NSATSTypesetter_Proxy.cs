/*
 * Ties the native class NSATSTypesetter to managed NSATSTypesetter. CreateObject wraps a raw
 * pointer through a NativeHandle cast, and GetClassHandle clears the flag, then resolves the class
 * by name.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSATSTypesetter_Proxy]
	public sealed class NSATSTypesetter_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSATSTypesetter ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSATSTypesetter");
		}
	}
}
