/*
 * Builds a managed NSApplication around a given pointer. It resolves the native NSApplication
 * class by name, with the ref flag forced to false beforehand.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSApplication_Proxy]
	public sealed class NSApplication_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSApplication ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSApplication");
		}
	}
}
