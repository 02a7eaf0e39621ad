/*
 * Maps raw native pointers from the Network framework to managed wrapper objects, using one small
 * factory class per wrapper type. Each class is sealed, derives from INativeObjectProxyAttribute
 * and is marked with itself as an attribute. Each one overrides CreateObject so that a caller
 * holding only an IntPtr and a bool gets a typed INativeObject back. None of the classes has
 * fields, so no state is kept between calls, and the factories can be called in any order and any
 * number of times.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using Network;

namespace Network {
	/// <summary>
	/// The class carries its own type as an attribute. Reading INativeObjectProxyAttribute from
	/// NWParameters_Proxy by reflection therefore yields an instance of this same class, and its
	/// CreateObject override then does the construction.
	/// </summary>
	[NWParameters_Proxy]
	public sealed class NWParameters_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// w is passed through unchanged as the second constructor argument, so the NWParameters
		/// constructor alone decides what it means; nothing here reads or checks either argument.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWParameters((NativeHandle) v, w); }
	}
}
	
namespace Network {
	/// <summary>
	/// The attribute is applied with no arguments, so only the class itself tells one proxy apart
	/// from another.
	/// </summary>
	[NWPath_Proxy]
	public sealed class NWPath_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// A new NWPath is built on every call, so two calls with the same pointer give two
		/// distinct managed objects; nothing here looks up an existing wrapper by handle.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWPath((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWPathMonitor_Proxy]
	public sealed class NWPathMonitor_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// A zero pointer is not rejected here: it is cast and handed to the NWPathMonitor
		/// constructor as it is, so any check on it is left to that constructor.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWPathMonitor((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWPrivacyContext_Proxy]
	public sealed class NWPrivacyContext_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// The declared return type is INativeObject, so callers receive the NWPrivacyContext typed
		/// only as the interface and must cast it back to use its own members.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWPrivacyContext((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWProtocolDefinition_Proxy]
	public sealed class NWProtocolDefinition_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWProtocolDefinition((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWProtocolIPOptions_Proxy]
	public sealed class NWProtocolIPOptions_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWProtocolIPOptions((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWProtocolMetadata_Proxy]
	public sealed class NWProtocolMetadata_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWProtocolMetadata((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWProtocolOptions_Proxy]
	public sealed class NWProtocolOptions_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// This proxy constructs exactly NWProtocolOptions. It does not inspect the handle to
		/// choose NWProtocolTcpOptions, NWProtocolTlsOptions or another options type, each of which
		/// has its own proxy in this file.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWProtocolOptions((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWProtocolQuicOptions_Proxy]
	public sealed class NWProtocolQuicOptions_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWProtocolQuicOptions((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWProtocolStack_Proxy]
	public sealed class NWProtocolStack_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWProtocolStack((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWProtocolTcpOptions_Proxy]
	public sealed class NWProtocolTcpOptions_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWProtocolTcpOptions((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWProtocolTlsOptions_Proxy]
	public sealed class NWProtocolTlsOptions_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWProtocolTlsOptions((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWProtocolUdpOptions_Proxy]
	public sealed class NWProtocolUdpOptions_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWProtocolUdpOptions((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWProxyConfig_Proxy]
	public sealed class NWProxyConfig_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWProxyConfig((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWQuicMetadata_Proxy]
	public sealed class NWQuicMetadata_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWQuicMetadata((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWRelayHop_Proxy]
	public sealed class NWRelayHop_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWRelayHop((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWResolutionReport_Proxy]
	public sealed class NWResolutionReport_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWResolutionReport((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWResolverConfig_Proxy]
	public sealed class NWResolverConfig_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWResolverConfig((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWTcpMetadata_Proxy]
	public sealed class NWTcpMetadata_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWTcpMetadata((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWTlsMetadata_Proxy]
	public sealed class NWTlsMetadata_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWTlsMetadata((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWTxtRecord_Proxy]
	public sealed class NWTxtRecord_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWTxtRecord((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWUdpMetadata_Proxy]
	public sealed class NWUdpMetadata_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWUdpMetadata((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWWebSocketMetadata_Proxy]
	public sealed class NWWebSocketMetadata_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWWebSocketMetadata((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWWebSocketOptions_Proxy]
	public sealed class NWWebSocketOptions_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWWebSocketOptions((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWWebSocketRequest_Proxy]
	public sealed class NWWebSocketRequest_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWWebSocketRequest((NativeHandle) v, w); }
	}
}
	
namespace Network {
	[NWWebSocketResponse_Proxy]
	public sealed class NWWebSocketResponse_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// As in every proxy above, the cast from IntPtr to NativeHandle is explicit because the
		/// override keeps the base signature, which takes IntPtr, while the wrapper constructor
		/// takes NativeHandle.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new NWWebSocketResponse((NativeHandle) v, w); }
	}
}
