/*
 * Provides proxies for five native classes, pairing each with a managed type. A proxy builds a new
 * wrapper from a native pointer in CreateObject and, in GetClassHandle, writes false to the ref
 * flag and returns the handle Class.GetHandle finds for the class name. The proxies hold no state,
 * so calls may come in any order.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreSpotlight {
	[CSSearchQuery_Proxy]
	public sealed class CSSearchQuery_Proxy : NSObjectProxyAttribute {
		public CSSearchQuery_Proxy () :
			base ()
		{
		}
		/// <summary>
		/// A new CSSearchQuery is made on each call; no cache here maps pointers to earlier
		/// wrappers.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) => new CSSearchQuery (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CSSearchQuery"); }
	}

	[CSSearchQueryContext_Proxy]
	public sealed class CSSearchQueryContext_Proxy : NSObjectProxyAttribute {
		public CSSearchQueryContext_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CSSearchQueryContext (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CSSearchQueryContext"); }
	}

	[CSSuggestion_Proxy]
	public sealed class CSSuggestion_Proxy : NSObjectProxyAttribute {
		public CSSuggestion_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CSSuggestion (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CSSuggestion"); }
	}

	[CSUserQuery_Proxy]
	public sealed class CSUserQuery_Proxy : NSObjectProxyAttribute {
		public CSUserQuery_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CSUserQuery (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CSUserQuery"); }
	}

	[CSUserQueryContext_Proxy]
	public sealed class CSUserQueryContext_Proxy : NSObjectProxyAttribute {
		public CSUserQueryContext_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CSUserQueryContext (v);

		/// <summary>
		/// The ref flag is written before the lookup, so it reads false whatever handle comes back.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CSUserQueryContext"); }
	}
}
