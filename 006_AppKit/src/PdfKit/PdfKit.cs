/*
 * Provides proxy attributes that wrap native PdfKit handles in document-delegate,
 * page-overlay-provider and view-delegate wrapper objects, one wrapper type per class.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using PdfKit;

namespace PdfKit {
	[PdfDocumentDelegateWrapper_Proxy]
	public sealed class PdfDocumentDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PdfDocumentDelegateWrapper((NativeHandle) v, w); }
	}
}
	
namespace PdfKit {
	[PdfPageOverlayViewProviderWrapper_Proxy]
	public sealed class PdfPageOverlayViewProviderWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PdfPageOverlayViewProviderWrapper((NativeHandle) v, w); }
	}
}
	
namespace PdfKit {
	[PdfViewDelegateWrapper_Proxy]
	public sealed class PdfViewDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// w reaches the PdfViewDelegateWrapper constructor as it is, so its meaning is set by that
		/// constructor and not here.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PdfViewDelegateWrapper((NativeHandle) v, w); }
	}
}
