/*
 * Resolves the native class __NSClickGestureRecognizer with the ref flag set to true, and yields
 * null instead of a managed object for any pointer.
 */
#pragma warning disable format

using System;

namespace AppKit__NSClickGestureRecognizer {
	[Callback_Proxy]
	public sealed class Callback_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject? CreateObject (IntPtr v)
		{
			return null;
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = true;
			return global::ObjCRuntime.Class.GetHandle ("__NSClickGestureRecognizer");
		}
	}
}
