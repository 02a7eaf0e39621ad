/*
 * Declares proxies for four native classes and for the event-delegate protocol. The class proxies
 * wrap a native pointer in a new managed object and look up the class handle by name with the ref
 * flag set to false; the protocol proxy instead wraps the pointer together with the flag w and
 * reports the protocol name.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreWlan {
	[CWMutableNetworkProfile_Proxy]
	public sealed class CWMutableNetworkProfile_Proxy : NSObjectProxyAttribute {
		public CWMutableNetworkProfile_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CWMutableNetworkProfile (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CWMutableNetworkProfile"); }
	}

	[CWNetwork_Proxy]
	public sealed class CWNetwork_Proxy : NSObjectProxyAttribute {
		public CWNetwork_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CWNetwork (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CWNetwork"); }
	}

	[CWNetworkProfile_Proxy]
	public sealed class CWNetworkProfile_Proxy : NSObjectProxyAttribute {
		public CWNetworkProfile_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CWNetworkProfile (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CWNetworkProfile"); }
	}

	[CWWiFiClient_Proxy]
	public sealed class CWWiFiClient_Proxy : NSObjectProxyAttribute {
		public CWWiFiClient_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CWWiFiClient (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CWWiFiClient"); }
	}

	/// <summary>
	/// Derives from ProtocolProxyAttribute, so it exposes a protocol name rather than a class
	/// handle.
	/// </summary>
	[ICWEventDelegate_Proxy]
	public sealed class ICWEventDelegate_Proxy : ProtocolProxyAttribute {
		public ICWEventDelegate_Proxy () : base ()
		{
		}

		/// <summary>
		/// A new wrapper is returned on every call, never null despite the nullable return type.
		/// </summary>
		public override INativeObject? CreateObject (IntPtr v, bool w) => new CWEventDelegateWrapper (v, w);

		public override string GetProtocolName () => "CWEventDelegate";
	}
}
