/*
 * Provides proxy attributes that build Class, Protocol and Selector objects from raw pointers.
 * Each does so by casting the pointer to NativeHandle and calling that type's two-argument
 * constructor with the flag unchanged.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;

namespace ObjCRuntime {
	[Class_Proxy]
	public sealed class Class_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new Class((NativeHandle) v, w); }
	}
}
	
namespace ObjCRuntime {
	[Protocol_Proxy]
	public sealed class Protocol_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new Protocol((NativeHandle) v, w); }
	}
}
	
namespace ObjCRuntime {
	[Selector_Proxy]
	public sealed class Selector_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new Selector((NativeHandle) v, w); }
	}
}
