/*
 * Maps PrintCore native pointers to managed objects through proxy attributes. One group builds PDE
 * panel, plug-in and plug-in callback wrappers; the other builds PMPageFormat, PMPaper,
 * PMPrintCoreBase, PMPrinter, PMPrintSession and PMPrintSettings. Each class works on its own: the
 * pointer is cast to NativeHandle, the flag is forwarded, and a new object is returned as
 * INativeObject.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using PrintCore;

namespace PrintCore {
	[PDEPanelWrapper_Proxy]
	public sealed class PDEPanelWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PDEPanelWrapper((NativeHandle) v, w); }
	}
}
	
namespace PrintCore {
	[PDEPlugInCallbackProtocolWrapper_Proxy]
	public sealed class PDEPlugInCallbackProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PDEPlugInCallbackProtocolWrapper((NativeHandle) v, w); }
	}
}
	
namespace PrintCore {
	[PDEPlugInWrapper_Proxy]
	public sealed class PDEPlugInWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PDEPlugInWrapper((NativeHandle) v, w); }
	}
}
	
namespace PrintCore {
	[PMPageFormat_Proxy]
	public sealed class PMPageFormat_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PMPageFormat((NativeHandle) v, w); }
	}
}
	
namespace PrintCore {
	[PMPaper_Proxy]
	public sealed class PMPaper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PMPaper((NativeHandle) v, w); }
	}
}
	
namespace PrintCore {
	/// <summary>
	/// PMPrintCoreBase has its own proxy, so a handle routed here becomes a PMPrintCoreBase and
	/// never a PMPrinter, PMPrintSession or other PM type, whatever object it refers to.
	/// </summary>
	[PMPrintCoreBase_Proxy]
	public sealed class PMPrintCoreBase_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PMPrintCoreBase((NativeHandle) v, w); }
	}
}
	
namespace PrintCore {
	[PMPrinter_Proxy]
	public sealed class PMPrinter_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PMPrinter((NativeHandle) v, w); }
	}
}
	
namespace PrintCore {
	[PMPrintSession_Proxy]
	public sealed class PMPrintSession_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PMPrintSession((NativeHandle) v, w); }
	}
}
	
namespace PrintCore {
	[PMPrintSettings_Proxy]
	public sealed class PMPrintSettings_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// The flag goes straight to the PMPrintSettings constructor; this method neither reads nor
		/// changes it.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PMPrintSettings((NativeHandle) v, w); }
	}
}
