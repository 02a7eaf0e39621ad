/*
 * Gives NWTcpConnectionAuthenticationDelegateWrapper a proxy attribute whose CreateObject wraps a
 * native handle in a new instance of that wrapper.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using NetworkExtension;

namespace NetworkExtension {
	[NWTcpConnectionAuthenticationDelegateWrapper_Proxy]
	public sealed class NWTcpConnectionAuthenticationDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWTcpConnectionAuthenticationDelegateWrapper((NativeHandle) v, w); }
	}
}
