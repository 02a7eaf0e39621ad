/*
 * Ties native NSAlert to managed NSAlert. CreateObject wraps the incoming pointer as a
 * NativeHandle, and GetClassHandle writes false to the flag and looks NSAlert up by name.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSAlert_Proxy]
	public sealed class NSAlert_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSAlert ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSAlert");
		}
	}
}
