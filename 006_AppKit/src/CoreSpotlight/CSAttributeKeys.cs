/*
 * Links five native classes to managed wrappers. Each proxy is a stateless attribute subclass:
 * CreateObject wraps a native pointer in a new instance of the matching type, and GetClassHandle
 * clears its ref flag and resolves the class by name through Class.GetHandle.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreSpotlight {
	[CSCustomAttributeKey_Proxy]
	public sealed class CSCustomAttributeKey_Proxy : NSObjectProxyAttribute {
		public CSCustomAttributeKey_Proxy () :
			base ()
		{
		}
		/// <summary>
		/// The pointer is not checked here; the CSCustomAttributeKey constructor alone decides what
		/// happens with it.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) => new CSCustomAttributeKey (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CSCustomAttributeKey"); }
	}

	[CSImportExtension_Proxy]
	public sealed class CSImportExtension_Proxy : NSObjectProxyAttribute {
		public CSImportExtension_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CSImportExtension (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CSImportExtension"); }
	}

	[CSIndexExtensionRequestHandler_Proxy]
	public sealed class CSIndexExtensionRequestHandler_Proxy : NSObjectProxyAttribute {
		public CSIndexExtensionRequestHandler_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CSIndexExtensionRequestHandler (v);

		/// <summary>
		/// The name string is the plain native class name and carries no registration prefix.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CSIndexExtensionRequestHandler"); }
	}

	[CSLocalizedString_Proxy]
	public sealed class CSLocalizedString_Proxy : NSObjectProxyAttribute {
		public CSLocalizedString_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CSLocalizedString (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CSLocalizedString"); }
	}

	[CSPerson_Proxy]
	public sealed class CSPerson_Proxy : NSObjectProxyAttribute {
		public CSPerson_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CSPerson (v);

		/// <summary>
		/// As with the other four, v is set to false before the handle is returned.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CSPerson"); }
	}
}
