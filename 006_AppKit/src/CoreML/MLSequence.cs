/*
 * Pairs the native MLSequence and MLSequenceConstraint classes with managed wrappers: each proxy
 * creates a new wrapper per pointer and resolves its class by name.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreML {
	[MLSequence_Proxy]
	public sealed class MLSequence_Proxy : NSObjectProxyAttribute {
		public MLSequence_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLSequence (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLSequence"); }
	}

	[MLSequenceConstraint_Proxy]
	public sealed class MLSequenceConstraint_Proxy : NSObjectProxyAttribute {
		public MLSequenceConstraint_Proxy () :
			base ()
		{
		}
		/// <summary>
		/// Only the constructed type and the name string differ from the proxy above.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) => new MLSequenceConstraint (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLSequenceConstraint"); }
	}
}
