/*
 * Wraps a raw pointer as managed NSClickGestureRecognizer and finds the native class of that name.
 * The flag is set to false here, while the callback proxy for this class sets it to true.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSClickGestureRecognizer_Proxy]
	public sealed class NSClickGestureRecognizer_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSClickGestureRecognizer ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSClickGestureRecognizer");
		}
	}
}
