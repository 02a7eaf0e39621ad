/*
 * Turns raw CGL context and pixel-format pointers into CGLContext and CGLPixelFormat objects
 * through two proxy attributes, each creating a fresh wrapper per call.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using OpenGL;

namespace OpenGL {
	[CGLContext_Proxy]
	public sealed class CGLContext_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new CGLContext((NativeHandle) v, w); }
	}
}
	
namespace OpenGL {
	[CGLPixelFormat_Proxy]
	public sealed class CGLPixelFormat_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new CGLPixelFormat((NativeHandle) v, w); }
	}
}
