/*
 * Supplies proxy attributes for three NotificationCenter wrapper types. Each one's CreateObject
 * casts the pointer to NativeHandle and passes it, together with the flag, to the matching wrapper
 * constructor.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using NotificationCenter;

namespace NotificationCenter {
	[NCWidgetListViewDelegateWrapper_Proxy]
	public sealed class NCWidgetListViewDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// The result is a new NCWidgetListViewDelegateWrapper on each call, never an object reused
		/// from an earlier call.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NCWidgetListViewDelegateWrapper((NativeHandle) v, w); }
	}
}
	
namespace NotificationCenter {
	[NCWidgetProvidingWrapper_Proxy]
	public sealed class NCWidgetProvidingWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NCWidgetProvidingWrapper((NativeHandle) v, w); }
	}
}
	
namespace NotificationCenter {
	[NCWidgetSearchViewDelegateWrapper_Proxy]
	public sealed class NCWidgetSearchViewDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NCWidgetSearchViewDelegateWrapper((NativeHandle) v, w); }
	}
}
