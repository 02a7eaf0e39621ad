/*
 * Supplies proxy attributes for Quick Look previewing controller, preview item, preview panel data
 * source and preview panel delegate wrappers. Each one builds its wrapper from the cast pointer
 * and the unchanged flag.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using QuickLookUI;

namespace QuickLookUI {
	[QLPreviewingControllerWrapper_Proxy]
	public sealed class QLPreviewingControllerWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new QLPreviewingControllerWrapper((NativeHandle) v, w); }
	}
}
	
namespace QuickLookUI {
	[QLPreviewItemWrapper_Proxy]
	public sealed class QLPreviewItemWrapper_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// A new QLPreviewItemWrapper results from each call; nothing ties it to earlier objects
		/// made from the same pointer.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new QLPreviewItemWrapper((NativeHandle) v, w); }
	}
}
	
namespace QuickLookUI {
	[QLPreviewPanelDataSourceWrapper_Proxy]
	public sealed class QLPreviewPanelDataSourceWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new QLPreviewPanelDataSourceWrapper((NativeHandle) v, w); }
	}
}
	
namespace QuickLookUI {
	[QLPreviewPanelDelegateWrapper_Proxy]
	public sealed class QLPreviewPanelDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new QLPreviewPanelDelegateWrapper((NativeHandle) v, w); }
	}
}
