/*
 * Wraps native MLOptimizationHints pointers in new managed objects and resolves the class by its
 * name, setting the ref flag to false.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreML {
	[MLOptimizationHints_Proxy]
	public sealed class MLOptimizationHints_Proxy : NSObjectProxyAttribute {
		public MLOptimizationHints_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLOptimizationHints (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLOptimizationHints"); }
	}
}
