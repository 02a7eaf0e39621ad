/*
 * CreateObject casts the pointer to NativeHandle for the NSBezierPath constructor. GetClassHandle
 * overwrites the ref flag with false and looks the class up by its name.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSBezierPath_Proxy]
	public sealed class NSBezierPath_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSBezierPath ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSBezierPath");
		}
	}
}
