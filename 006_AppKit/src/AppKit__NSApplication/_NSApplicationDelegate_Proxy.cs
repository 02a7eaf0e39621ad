/*
 * CreateObject never builds a wrapper here and returns null. GetClassHandle sets the flag to true
 * and looks up AppKit_NSApplication__NSApplicationDelegate by name.
 */
#pragma warning disable format

using System;

namespace AppKit__NSApplication {
	[_NSApplicationDelegate_Proxy]
	public sealed class _NSApplicationDelegate_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject? CreateObject (IntPtr v)
		{
			return null;
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = true;
			return global::ObjCRuntime.Class.GetHandle ("AppKit_NSApplication__NSApplicationDelegate");
		}
	}
}
