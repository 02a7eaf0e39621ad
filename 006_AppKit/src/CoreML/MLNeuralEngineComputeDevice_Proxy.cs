/*
 * Lets native MLNeuralEngineComputeDevice objects be wrapped from a pointer and their class be
 * looked up by name, with the ref flag set to false.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreML {
	[MLNeuralEngineComputeDevice_Proxy]
	public sealed class MLNeuralEngineComputeDevice_Proxy : NSObjectProxyAttribute {
		public MLNeuralEngineComputeDevice_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLNeuralEngineComputeDevice (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLNeuralEngineComputeDevice"); }
	}
}
