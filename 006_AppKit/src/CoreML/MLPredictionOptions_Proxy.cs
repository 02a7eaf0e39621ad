/*
 * Turns native MLPredictionOptions pointers into fresh managed wrappers and looks the class up by
 * its name, reporting false through the ref flag.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreML {
	[MLPredictionOptions_Proxy]
	public sealed class MLPredictionOptions_Proxy : NSObjectProxyAttribute {
		public MLPredictionOptions_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLPredictionOptions (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLPredictionOptions"); }
	}
}
