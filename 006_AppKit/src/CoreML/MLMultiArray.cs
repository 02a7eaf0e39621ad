/*
 * Gives three native classes one managed proxy each, built the same way: the attribute subclass is
 * marked with itself, wraps any native pointer in a new instance of the matching type, and
 * resolves the class from a name string.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreML {
	[MLMultiArray_Proxy]
	public sealed class MLMultiArray_Proxy : NSObjectProxyAttribute {
		public MLMultiArray_Proxy () :
			base ()
		{
		}
		/// <summary>
		/// v reaches the wrapper constructor unchecked, so what happens with a zero pointer is up
		/// to that constructor alone.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) => new MLMultiArray (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLMultiArray"); }
	}

	[MLMultiArrayConstraint_Proxy]
	public sealed class MLMultiArrayConstraint_Proxy : NSObjectProxyAttribute {
		public MLMultiArrayConstraint_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLMultiArrayConstraint (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLMultiArrayConstraint"); }
	}

	[MLMultiArrayShapeConstraint_Proxy]
	public sealed class MLMultiArrayShapeConstraint_Proxy : NSObjectProxyAttribute {
		public MLMultiArrayShapeConstraint_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new MLMultiArrayShapeConstraint (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("MLMultiArrayShapeConstraint"); }
	}
}
