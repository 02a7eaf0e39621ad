/*
 * Maps native pointers to managed MetalKit objects through stateless attribute classes, each
 * applied to itself. One protocol proxy builds an MTKViewDelegateWrapper around a pointer and
 * names the protocol. Seven class proxies each build a managed object over a pointer and return
 * the native class handle, looked up by a literal name with is_custom_type set to false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ObjCRuntime;

namespace MetalKit {
	/// <summary>
	/// Needs the empty public constructor below, because the class is used as its own argument-free
	/// attribute.
	/// </summary>
	[IMTKViewDelegate_Proxy]
	public sealed class IMTKViewDelegate_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMTKViewDelegate_Proxy ()
		{
		}

		/// <summary>
		/// Each call wraps v in a NativeHandle and returns a new wrapper, forwarding w unchanged,
		/// so results are never shared between calls.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalKit.MTKViewDelegateWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MTKViewDelegate";
		}
	}
}

namespace MetalKit {
	[MTKMesh_Proxy]
	public sealed class MTKMesh_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MTKMesh_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			// Creates a fresh MTKMesh for every pointer it receives. The same pointer given twice
			// yields two managed objects.
			return new MTKMesh (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// The native name is a literal string, so renaming the managed type does not change
			// which class Class.GetHandle finds.
			return Class.GetHandle ("MTKMesh");
		}
	}
}

namespace MetalKit {
	[MTKMeshBuffer_Proxy]
	public sealed class MTKMeshBuffer_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MTKMeshBuffer_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MTKMeshBuffer (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			return Class.GetHandle ("MTKMeshBuffer");
		}
	}
}

namespace MetalKit {
	[MTKMeshBufferAllocator_Proxy]
	public sealed class MTKMeshBufferAllocator_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MTKMeshBufferAllocator_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MTKMeshBufferAllocator (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			return Class.GetHandle ("MTKMeshBufferAllocator");
		}
	}
}

namespace MetalKit {
	[MTKSubmesh_Proxy]
	public sealed class MTKSubmesh_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MTKSubmesh_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MTKSubmesh (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			return Class.GetHandle ("MTKSubmesh");
		}
	}
}

namespace MetalKit {
	[MTKTextureLoader_Proxy]
	public sealed class MTKTextureLoader_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MTKTextureLoader_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MTKTextureLoader (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			return Class.GetHandle ("MTKTextureLoader");
		}
	}
}

namespace MetalKit {
	[MTKView_Proxy]
	public sealed class MTKView_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MTKView_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			// The view proxy follows the same pattern as the mesh proxies: build over the pointer,
			// then look up the class under the same name.
			return new MTKView (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			return Class.GetHandle ("MTKView");
		}
	}
}

namespace MetalKit {
	/// <summary>
	/// MTKViewDelegate has both this class proxy and the protocol proxy at the top of the file.
	/// This one builds an MTKViewDelegate object, and the other builds the wrapper.
	/// </summary>
	[MTKViewDelegate_Proxy]
	public sealed class MTKViewDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MTKViewDelegate_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MTKViewDelegate (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// Unlike the other lookups in this file, the name is not the bare managed type name
			// but one with a Microsoft_macOS__MetalKit_ prefix. is_custom_type is still set to
			// false.
			return Class.GetHandle ("Microsoft_macOS__MetalKit_MTKViewDelegate");
		}
	}
}
