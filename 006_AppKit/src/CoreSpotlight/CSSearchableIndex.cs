/*
 * Maps the native index class, its delegate class and the delegate protocol to managed types; the
 * class proxies wrap pointers and resolve class handles by name, while the protocol proxy wraps a
 * pointer with a flag and names the protocol.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreSpotlight {
	[CSSearchableIndex_Proxy]
	public sealed class CSSearchableIndex_Proxy : NSObjectProxyAttribute {
		public CSSearchableIndex_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CSSearchableIndex (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CSSearchableIndex"); }
	}

	[CSSearchableIndexDelegate_Proxy]
	public sealed class CSSearchableIndexDelegate_Proxy : NSObjectProxyAttribute {
		public CSSearchableIndexDelegate_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CSSearchableIndexDelegate (v);

		/// <summary>
		/// The delegate class is found under a prefixed name, unlike the plain protocol name given
		/// below.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("Microsoft_macOS__CoreSpotlight_CSSearchableIndexDelegate"); }
	}

	[ICSSearchableIndexDelegate_Proxy]
	public sealed class ICSSearchableIndexDelegate_Proxy : ProtocolProxyAttribute {
		public ICSSearchableIndexDelegate_Proxy () : base ()
		{
		}

		public override INativeObject? CreateObject (IntPtr v, bool w) => new CSSearchableIndexDelegateWrapper (v, w);

		public override string GetProtocolName () => "CSSearchableIndexDelegate";
	}
}
