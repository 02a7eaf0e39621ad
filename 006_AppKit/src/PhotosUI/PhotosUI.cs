/*
 * Provides proxy attributes for six PhotosUI wrapper types, covering content editing and project
 * extension controllers, live photo view and picker delegates, and project type description data
 * sources and invalidators. Each CreateObject is a single expression: it casts the pointer,
 * constructs the wrapper and returns it as INativeObject.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using PhotosUI;

namespace PhotosUI {
	[PHContentEditingControllerWrapper_Proxy]
	public sealed class PHContentEditingControllerWrapper_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// Every call creates a separate PHContentEditingControllerWrapper, even when the pointer
		/// is one already wrapped earlier.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PHContentEditingControllerWrapper((NativeHandle) v, w); }
	}
}
	
namespace PhotosUI {
	[PHLivePhotoViewDelegateWrapper_Proxy]
	public sealed class PHLivePhotoViewDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PHLivePhotoViewDelegateWrapper((NativeHandle) v, w); }
	}
}
	
namespace PhotosUI {
	[PHPickerViewControllerDelegateWrapper_Proxy]
	public sealed class PHPickerViewControllerDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PHPickerViewControllerDelegateWrapper((NativeHandle) v, w); }
	}
}
	
namespace PhotosUI {
	[PHProjectExtensionControllerWrapper_Proxy]
	public sealed class PHProjectExtensionControllerWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PHProjectExtensionControllerWrapper((NativeHandle) v, w); }
	}
}
	
namespace PhotosUI {
	[PHProjectTypeDescriptionDataSourceWrapper_Proxy]
	public sealed class PHProjectTypeDescriptionDataSourceWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PHProjectTypeDescriptionDataSourceWrapper((NativeHandle) v, w); }
	}
}
	
namespace PhotosUI {
	[PHProjectTypeDescriptionInvalidatorWrapper_Proxy]
	public sealed class PHProjectTypeDescriptionInvalidatorWrapper_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// The invalidator proxy is distinct from the data-source proxy just above; each one
		/// constructs only the wrapper type named in its own CreateObject.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PHProjectTypeDescriptionInvalidatorWrapper((NativeHandle) v, w); }
	}
}
