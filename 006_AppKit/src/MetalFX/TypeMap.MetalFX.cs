/*
 * Maps native Objective-C objects onto managed MetalFX types, with one small sealed attribute
 * class per type. Ten classes derive from ProtocolProxyAttribute. Given a raw pointer, each builds
 * the matching managed wrapper for a protocol and reports that protocol's name. Four classes
 * derive from NSObjectProxyAttribute. Given a pointer, each builds the managed descriptor object
 * and looks up the native class handle by name. Every class is applied to itself as an attribute
 * and holds no fields, so any instance gives the same results and the calls can come in any order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ObjCRuntime;

namespace MetalFX {
	/// <summary>
	/// The class is applied to itself, so reading this type's attributes yields an instance of it.
	/// The attribute is written with no arguments, so it relies on the public parameterless
	/// constructor below.
	/// </summary>
	[IMTL4FXTemporalScaler_Proxy]
	public sealed class IMTL4FXTemporalScaler_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		/// <summary>
		/// The constructor is empty because there are no fields to set. The self-applied attribute
		/// above still needs a public constructor with no parameters.
		/// </summary>
		public IMTL4FXTemporalScaler_Proxy ()
		{
		}

		/// <summary>
		/// Wraps v in a NativeHandle and builds a new MTL4FXTemporalScalerWrapper on every call.
		/// Two calls with the same pointer therefore give two distinct managed objects. w goes to
		/// the wrapper constructor unchanged, and a zero v is passed on as it is without a test
		/// here.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			// On .NET, nint and IntPtr are the same type, so this cast keeps the address bit for
			// bit.
			return new global::MetalFX.MTL4FXTemporalScalerWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		/// <summary>
		/// The returned string is the native protocol name: the interface name without its leading
		/// I. Objective-C names are case sensitive, so it must keep the exact spelling, including
		/// the MTL4FX prefix.
		/// </summary>
		public override string GetProtocolName ()
		{
			return "MTL4FXTemporalScaler";
		}
	}
}

namespace MetalFX {
	[IMTLFXFrameInterpolatableScaler_Proxy]
	public sealed class IMTLFXFrameInterpolatableScaler_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMTLFXFrameInterpolatableScaler_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			// Uses the same pattern as the first proxy: one new wrapper per call, with w forwarded
			// as given.
			return new global::MetalFX.MTLFXFrameInterpolatableScalerWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MTLFXFrameInterpolatableScaler";
		}
	}
}

namespace MetalFX {
	[IMTLFXFrameInterpolator_Proxy]
	public sealed class IMTLFXFrameInterpolator_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMTLFXFrameInterpolator_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalFX.MTLFXFrameInterpolatorWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MTLFXFrameInterpolator";
		}
	}
}

namespace MetalFX {
	[IMTLFXFrameInterpolatorBase_Proxy]
	public sealed class IMTLFXFrameInterpolatorBase_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMTLFXFrameInterpolatorBase_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			// The Base protocol has its own proxy and its own wrapper type, separate from the
			// MTLFXFrameInterpolator proxy above, so the two are never interchangeable.
			return new global::MetalFX.MTLFXFrameInterpolatorBaseWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MTLFXFrameInterpolatorBase";
		}
	}
}

namespace MetalFX {
	[IMTLFXSpatialScaler_Proxy]
	public sealed class IMTLFXSpatialScaler_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMTLFXSpatialScaler_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalFX.MTLFXSpatialScalerWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MTLFXSpatialScaler";
		}
	}
}

namespace MetalFX {
	[IMTLFXSpatialScalerBase_Proxy]
	public sealed class IMTLFXSpatialScalerBase_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMTLFXSpatialScalerBase_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			// Builds a spatial scaler base wrapper, distinct from the MTLFXSpatialScalerWrapper
			// that the previous proxy returns for the derived protocol.
			return new global::MetalFX.MTLFXSpatialScalerBaseWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MTLFXSpatialScalerBase";
		}
	}
}

namespace MetalFX {
	[IMTLFXTemporalDenoisedScaler_Proxy]
	public sealed class IMTLFXTemporalDenoisedScaler_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMTLFXTemporalDenoisedScaler_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalFX.MTLFXTemporalDenoisedScalerWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MTLFXTemporalDenoisedScaler";
		}
	}
}

namespace MetalFX {
	[IMTLFXTemporalDenoisedScalerBase_Proxy]
	public sealed class IMTLFXTemporalDenoisedScalerBase_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMTLFXTemporalDenoisedScalerBase_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalFX.MTLFXTemporalDenoisedScalerBaseWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MTLFXTemporalDenoisedScalerBase";
		}
	}
}

namespace MetalFX {
	[IMTLFXTemporalScaler_Proxy]
	public sealed class IMTLFXTemporalScaler_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMTLFXTemporalScaler_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			// MTLFXTemporalScaler differs from MTL4FXTemporalScaler, at the top of the file, only
			// in its prefix. Each name maps to its own wrapper type, so swapping the two strings
			// would build the wrong wrapper.
			return new global::MetalFX.MTLFXTemporalScalerWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MTLFXTemporalScaler";
		}
	}
}

namespace MetalFX {
	[IMTLFXTemporalScalerBase_Proxy]
	public sealed class IMTLFXTemporalScalerBase_Proxy  : global::ObjCRuntime.ProtocolProxyAttribute {

		public IMTLFXTemporalScalerBase_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new global::MetalFX.MTLFXTemporalScalerBaseWrapper (new global::ObjCRuntime.NativeHandle ((nint) v), w);
		}

		public override string GetProtocolName ()
		{
			return "MTLFXTemporalScalerBase";
		}
	}
}

namespace MetalFX {
	/// <summary>
	/// From here on, the proxies derive from NSObjectProxyAttribute and stand for concrete native
	/// classes rather than protocols.
	/// </summary>
	[MTLFXFrameInterpolatorDescriptor_Proxy]
	public sealed class MTLFXFrameInterpolatorDescriptor_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MTLFXFrameInterpolatorDescriptor_Proxy ()
		{
		}

		/// <summary>
		/// Builds a new MTLFXFrameInterpolatorDescriptor over the pointer through its NativeHandle
		/// constructor. Unlike the protocol proxies, it passes no second argument like w.
		/// </summary>
		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MTLFXFrameInterpolatorDescriptor (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		/// <summary>
		/// Always overwrites is_custom_type with false before returning, whatever value the caller
		/// passed in, and never reads it.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// Class.GetHandle resolves the literal class name each time this method runs. Here
			// that name equals the managed type name.
			return Class.GetHandle ("MTLFXFrameInterpolatorDescriptor");
		}
	}
}

namespace MetalFX {
	[MTLFXSpatialScalerDescriptor_Proxy]
	public sealed class MTLFXSpatialScalerDescriptor_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MTLFXSpatialScalerDescriptor_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MTLFXSpatialScalerDescriptor (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			return Class.GetHandle ("MTLFXSpatialScalerDescriptor");
		}
	}
}

namespace MetalFX {
	[MTLFXTemporalDenoisedScalerDescriptor_Proxy]
	public sealed class MTLFXTemporalDenoisedScalerDescriptor_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MTLFXTemporalDenoisedScalerDescriptor_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MTLFXTemporalDenoisedScalerDescriptor (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// The lookup name again matches the managed descriptor type exactly, with no prefix.
			return Class.GetHandle ("MTLFXTemporalDenoisedScalerDescriptor");
		}
	}
}

namespace MetalFX {
	[MTLFXTemporalScalerDescriptor_Proxy]
	public sealed class MTLFXTemporalScalerDescriptor_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MTLFXTemporalScalerDescriptor_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr ptr)
		{
			return new MTLFXTemporalScalerDescriptor (new global::ObjCRuntime.NativeHandle ((nint) ptr));
		}

		public override IntPtr GetClassHandle (ref bool is_custom_type)
		{
			is_custom_type = false;
			// This is the last descriptor proxy in the file and follows the same two steps: clear
			// the flag, then look up the class by its native name.
			return Class.GetHandle ("MTLFXTemporalScalerDescriptor");
		}
	}
}
