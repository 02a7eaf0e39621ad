/*
 * Registers proxies for four native classes, each a stateless attribute that builds a new managed
 * wrapper from a native pointer and resolves the native class by its name. GetClassHandle sets its
 * ref flag to false in all four.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreML {
	[MLTask_Proxy]
	public sealed class MLTask_Proxy : NSObjectProxyAttribute {
		public MLTask_Proxy () :
			base ()
		{
		}
		/// <summary>
		/// MLTask follows the same pattern as the three proxies below, with its own name string.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) => new MLTask (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLTask"); }
	}

	[MLUpdateContext_Proxy]
	public sealed class MLUpdateContext_Proxy : NSObjectProxyAttribute {
		public MLUpdateContext_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLUpdateContext (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLUpdateContext"); }
	}

	[MLUpdateProgressHandlers_Proxy]
	public sealed class MLUpdateProgressHandlers_Proxy : NSObjectProxyAttribute {
		public MLUpdateProgressHandlers_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLUpdateProgressHandlers (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLUpdateProgressHandlers"); }
	}

	[MLUpdateTask_Proxy]
	public sealed class MLUpdateTask_Proxy : NSObjectProxyAttribute {
		public MLUpdateTask_Proxy () :
			base ()
		{
		}
		/// <summary>
		/// A zero or stale pointer is handed on unchanged to the MLUpdateTask constructor.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) => new MLUpdateTask (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLUpdateTask"); }
	}
}
