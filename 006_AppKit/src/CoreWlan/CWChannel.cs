/*
 * Maps five native classes to managed wrappers with stateless attribute proxies. CreateObject
 * wraps a native pointer in a new managed object; GetClassHandle sets the ref flag to false and
 * returns the handle that Class.GetHandle resolves from a name. Four names are plain class names;
 * the event delegate uses a prefixed name.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreWlan {
	[CWChannel_Proxy]
	public sealed class CWChannel_Proxy : NSObjectProxyAttribute {
		public CWChannel_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CWChannel (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CWChannel"); }
	}

	[CWConfiguration_Proxy]
	public sealed class CWConfiguration_Proxy : NSObjectProxyAttribute {
		public CWConfiguration_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CWConfiguration (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CWConfiguration"); }
	}

	[CWEventDelegate_Proxy]
	public sealed class CWEventDelegate_Proxy : NSObjectProxyAttribute {
		public CWEventDelegate_Proxy () :
			base ()
		{
		}
		/// <summary>
		/// The delegate is wrapped like the other classes; only its lookup string differs.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) => new CWEventDelegate (v);

		/// <summary>
		/// This prefixed name differs from the name returned by the CWEventDelegate protocol proxy,
		/// so the class and the protocol are found under separate strings.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("Microsoft_macOS__CoreWlan_CWEventDelegate"); }
	}

	[CWInterface_Proxy]
	public sealed class CWInterface_Proxy : NSObjectProxyAttribute {
		public CWInterface_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CWInterface (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CWInterface"); }
	}

	[CWMutableConfiguration_Proxy]
	public sealed class CWMutableConfiguration_Proxy : NSObjectProxyAttribute {
		public CWMutableConfiguration_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CWMutableConfiguration (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CWMutableConfiguration"); }
	}
}
