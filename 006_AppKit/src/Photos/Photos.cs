/*
 * Supplies proxy attributes for the Photos live-photo frame, library availability observer and
 * library change observer wrappers. Each turns a pointer into a new wrapper of its own type.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using Photos;

namespace Photos {
	[PHLivePhotoFrameWrapper_Proxy]
	public sealed class PHLivePhotoFrameWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PHLivePhotoFrameWrapper((NativeHandle) v, w); }
	}
}
	
namespace Photos {
	[PHPhotoLibraryAvailabilityObserverWrapper_Proxy]
	public sealed class PHPhotoLibraryAvailabilityObserverWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PHPhotoLibraryAvailabilityObserverWrapper((NativeHandle) v, w); }
	}
}
	
namespace Photos {
	[PHPhotoLibraryChangeObserverWrapper_Proxy]
	public sealed class PHPhotoLibraryChangeObserverWrapper_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// No handle validation happens before construction, so whatever pointer arrives is wrapped
		/// directly.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PHPhotoLibraryChangeObserverWrapper((NativeHandle) v, w); }
	}
}
