/*
 * Provides proxy attributes that wrap ReplayKit handles in broadcast activity controller,
 * broadcast controller, preview view controller and screen recorder delegate wrappers. Each
 * CreateObject builds exactly one wrapper type.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using ReplayKit;

namespace ReplayKit {
	[RPBroadcastActivityControllerDelegateWrapper_Proxy]
	public sealed class RPBroadcastActivityControllerDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new RPBroadcastActivityControllerDelegateWrapper((NativeHandle) v, w); }
	}
}
	
namespace ReplayKit {
	[RPBroadcastControllerDelegateWrapper_Proxy]
	public sealed class RPBroadcastControllerDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new RPBroadcastControllerDelegateWrapper((NativeHandle) v, w); }
	}
}
	
namespace ReplayKit {
	[RPPreviewViewControllerDelegateWrapper_Proxy]
	public sealed class RPPreviewViewControllerDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new RPPreviewViewControllerDelegateWrapper((NativeHandle) v, w); }
	}
}
	
namespace ReplayKit {
	[RPScreenRecorderDelegateWrapper_Proxy]
	public sealed class RPScreenRecorderDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// As with the other ReplayKit proxies, the pointer is not checked for zero before the
		/// cast, so a zero handle reaches the RPScreenRecorderDelegateWrapper constructor.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new RPScreenRecorderDelegateWrapper((NativeHandle) v, w); }
	}
}
