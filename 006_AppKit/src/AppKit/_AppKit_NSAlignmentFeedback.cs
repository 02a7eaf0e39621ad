/*
 * Registers proxies for NSAlignmentFeedbackFilter and NSAlignmentFeedbackToken. Both wrap the
 * incoming pointer in the matching managed type and clear the ref flag before the class lookup.
 */
#pragma warning disable format

using System;

namespace AppKit {
	[NSAlignmentFeedbackFilter_Proxy]
	public sealed class NSAlignmentFeedbackFilter_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSAlignmentFeedbackFilter ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSAlignmentFeedbackFilter");
		}
	}
	[NSAlignmentFeedbackToken_Proxy]
	public sealed class NSAlignmentFeedbackToken_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSAlignmentFeedbackToken ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// Unlike the filter, the token is looked up under a prefixed name. This literal must
			// match the name the native class is registered under, or the lookup finds a different
			// class or none.
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AppKit_NSAlignmentFeedbackToken");
		}
	}
}
