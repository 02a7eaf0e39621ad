/*
 * Pairs native CSSearchableItem and CSSearchableItemAttributeSet with managed wrappers, each proxy
 * creating a new wrapper per pointer and resolving its class by name with the ref flag set to
 * false.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreSpotlight {
	[CSSearchableItem_Proxy]
	public sealed class CSSearchableItem_Proxy : NSObjectProxyAttribute {
		public CSSearchableItem_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CSSearchableItem (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CSSearchableItem"); }
	}

	[CSSearchableItemAttributeSet_Proxy]
	public sealed class CSSearchableItemAttributeSet_Proxy : NSObjectProxyAttribute {
		public CSSearchableItemAttributeSet_Proxy () :
			base ()
		{
		}
		/// <summary>
		/// Only the wrapped type and lookup name differ from the proxy above.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) => new CSSearchableItemAttributeSet (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CSSearchableItemAttributeSet"); }
	}
}
