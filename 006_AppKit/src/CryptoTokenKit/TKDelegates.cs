/*
 * Declares five protocol proxies, one per delegate protocol, and no class proxies. Each derives
 * from ProtocolProxyAttribute, wraps a native pointer in a new managed wrapper together with the
 * flag w, and returns the protocol's plain name.
 */
using ObjCRuntime;
using System;

namespace CryptoTokenKit {
	/// <summary>
	/// Carries no state; the constructor only chains to the base.
	/// </summary>
	[ITKSmartCardTokenDriverDelegate_Proxy]
	public sealed class ITKSmartCardTokenDriverDelegate_Proxy : ProtocolProxyAttribute {
		public ITKSmartCardTokenDriverDelegate_Proxy () : base ()
		{
		}

		/// <summary>
		/// The flag w goes to the wrapper constructor unchanged, and that constructor decides what
		/// it does.
		/// </summary>
		public override INativeObject? CreateObject (IntPtr v, bool w) => new TKSmartCardTokenDriverDelegateWrapper (v, w);

		/// <summary>
		/// Returns the same fixed string on each call.
		/// </summary>
		public override string GetProtocolName () => "TKSmartCardTokenDriverDelegate";
	}

	[ITKSmartCardUserInteractionDelegate_Proxy]
	public sealed class ITKSmartCardUserInteractionDelegate_Proxy : ProtocolProxyAttribute {
		public ITKSmartCardUserInteractionDelegate_Proxy () : base ()
		{
		}

		public override INativeObject? CreateObject (IntPtr v, bool w) => new TKSmartCardUserInteractionDelegateWrapper (v, w);

		public override string GetProtocolName () => "TKSmartCardUserInteractionDelegate";
	}

	[ITKTokenDelegate_Proxy]
	public sealed class ITKTokenDelegate_Proxy : ProtocolProxyAttribute {
		public ITKTokenDelegate_Proxy () : base ()
		{
		}

		public override INativeObject? CreateObject (IntPtr v, bool w) => new TKTokenDelegateWrapper (v, w);

		public override string GetProtocolName () => "TKTokenDelegate";
	}

	[ITKTokenDriverDelegate_Proxy]
	public sealed class ITKTokenDriverDelegate_Proxy : ProtocolProxyAttribute {
		public ITKTokenDriverDelegate_Proxy () : base ()
		{
		}

		public override INativeObject? CreateObject (IntPtr v, bool w) => new TKTokenDriverDelegateWrapper (v, w);

		public override string GetProtocolName () => "TKTokenDriverDelegate";
	}

	[ITKTokenSessionDelegate_Proxy]
	public sealed class ITKTokenSessionDelegate_Proxy : ProtocolProxyAttribute {
		public ITKTokenSessionDelegate_Proxy () : base ()
		{
		}

		/// <summary>
		/// Like the other four, it returns a new wrapper on every call and never null.
		/// </summary>
		public override INativeObject? CreateObject (IntPtr v, bool w) => new TKTokenSessionDelegateWrapper (v, w);

		public override string GetProtocolName () => "TKTokenSessionDelegate";
	}
}
