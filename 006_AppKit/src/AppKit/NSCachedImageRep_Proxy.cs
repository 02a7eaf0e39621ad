/*
 * Pairs NSCachedImageRep's native name with its managed wrapper. Pointers are cast to NativeHandle
 * for the constructor, and the lookup clears the flag first.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSCachedImageRep_Proxy]
	public sealed class NSCachedImageRep_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCachedImageRep ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCachedImageRep");
		}
	}
}
