/*
 * Maps native MLState and MLStateConstraint objects to managed wrappers; each proxy builds a new
 * wrapper from a pointer and resolves its class by name.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreML {
	[MLState_Proxy]
	public sealed class MLState_Proxy : NSObjectProxyAttribute {
		public MLState_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLState (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLState"); }
	}

	[MLStateConstraint_Proxy]
	public sealed class MLStateConstraint_Proxy : NSObjectProxyAttribute {
		public MLStateConstraint_Proxy () :
			base ()
		{
		}
		/// <summary>
		/// A new wrapper is created on each call; nothing here reuses an earlier wrapper for the
		/// same pointer.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) => new MLStateConstraint (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLStateConstraint"); }
	}
}
