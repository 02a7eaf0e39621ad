/*
 * Lets native objects conforming to the CTAdaptiveImageProviding protocol be wrapped, passing the
 * pointer and flag through, and reports the protocol's name.
 */
using ObjCRuntime;
using System;

namespace CoreText {
	[ICTAdaptiveImageProviding_Proxy]
	public sealed class ICTAdaptiveImageProviding_Proxy : ProtocolProxyAttribute {
		public ICTAdaptiveImageProviding_Proxy () : base ()
		{
		}

		public override INativeObject? CreateObject (IntPtr v, bool w) => new CTAdaptiveImageProvidingWrapper (v, w);

		public override string GetProtocolName () => "CTAdaptiveImageProviding";
	}
}
