/*
 * Builds managed NSCIImageRep from a raw pointer. It returns the NSCIImageRep class handle by name
 * after assigning false to the caller's flag.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSCIImageRep_Proxy]
	public sealed class NSCIImageRep_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCIImageRep ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCIImageRep");
		}
	}
}
