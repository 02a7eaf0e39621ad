/*
 * Gives SFSafariExtensionHandlingWrapper a proxy attribute whose CreateObject constructs that
 * wrapper from a raw pointer and a flag.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using SafariServices;

namespace SafariServices {
	[SFSafariExtensionHandlingWrapper_Proxy]
	public sealed class SFSafariExtensionHandlingWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new SFSafariExtensionHandlingWrapper((NativeHandle) v, w); }
	}
}
