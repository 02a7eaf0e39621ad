/*
 * Connects two native classes to managed wrappers through stateless attribute subclasses:
 * CreateObject wraps a native pointer in a new managed object, and GetClassHandle finds the native
 * class by its exact name via Class.GetHandle.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreML {
	[MLModelStructureProgramValue_Proxy]
	public sealed class MLModelStructureProgramValue_Proxy : NSObjectProxyAttribute {
		public MLModelStructureProgramValue_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLModelStructureProgramValue (v);

		/// <summary>
		/// v is set to false before the lookup, so a caller reads false whatever handle comes back.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLModelStructureProgramValue"); }
	}

	[MLModelStructureProgramValueType_Proxy]
	public sealed class MLModelStructureProgramValueType_Proxy : NSObjectProxyAttribute {
		public MLModelStructureProgramValueType_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLModelStructureProgramValueType (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLModelStructureProgramValueType"); }
	}
}
