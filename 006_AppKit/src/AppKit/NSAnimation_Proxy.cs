/*
 * Turns an NSAnimation pointer into a managed NSAnimation through CreateObject. GetClassHandle
 * finds the native class by name after setting the ref flag to false.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSAnimation_Proxy]
	public sealed class NSAnimation_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSAnimation ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSAnimation");
		}
	}
}
