/*
 * Turns native MLParameterDescription pointers into new managed wrappers and finds the native
 * class by name, always setting the ref flag false.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreML {
	[MLParameterDescription_Proxy]
	public sealed class MLParameterDescription_Proxy : NSObjectProxyAttribute {
		public MLParameterDescription_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLParameterDescription (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLParameterDescription"); }
	}
}
