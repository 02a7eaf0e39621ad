/*
 * Proxies for NSCandidateListTouchBarItem and its delegate. Both wrap a pointer in the matching
 * managed type and clear the flag before looking the class up.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSCandidateListTouchBarItem_Proxy]
	public sealed class NSCandidateListTouchBarItem_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCandidateListTouchBarItem ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCandidateListTouchBarItem");
		}
	}
	[NSCandidateListTouchBarItemDelegate_Proxy]
	public sealed class NSCandidateListTouchBarItemDelegate_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCandidateListTouchBarItemDelegate ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// The delegate proxy resolves the prefixed Microsoft_macOS__AppKit_ name, while the
			// item proxy uses the bare class name.
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AppKit_NSCandidateListTouchBarItemDelegate");
		}
	}
}
