/*
 * Converts a raw pointer into a managed NSArrayController via a NativeHandle cast. GetClassHandle
 * clears the flag and returns the handle looked up for NSArrayController.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSArrayController_Proxy]
	public sealed class NSArrayController_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSArrayController ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSArrayController");
		}
	}
}
