/*
 * Creates a managed MLParameterKey for any native pointer and resolves the class by name, with the
 * ref flag forced to false.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreML {
	[MLParameterKey_Proxy]
	public sealed class MLParameterKey_Proxy : NSObjectProxyAttribute {
		public MLParameterKey_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLParameterKey (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLParameterKey"); }
	}
}
