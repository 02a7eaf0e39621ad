/*
 * Wraps native MLNumericConstraint pointers in new managed objects and resolves the class handle
 * by name, reporting false through the ref flag.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreML {
	[MLNumericConstraint_Proxy]
	public sealed class MLNumericConstraint_Proxy : NSObjectProxyAttribute {
		public MLNumericConstraint_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLNumericConstraint (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLNumericConstraint"); }
	}
}
