/*
 * Gives PKPushRegistryDelegateWrapper a proxy attribute that wraps a raw pointer in a new instance
 * of that wrapper.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using PushKit;

namespace PushKit {
	[PKPushRegistryDelegateWrapper_Proxy]
	public sealed class PKPushRegistryDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PKPushRegistryDelegateWrapper((NativeHandle) v, w); }
	}
}
