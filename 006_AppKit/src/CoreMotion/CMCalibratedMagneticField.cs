/*
 * Declares proxies that connect native motion classes and one delegate protocol to managed types.
 * The class proxies derive from NSObjectProxyAttribute: CreateObject wraps a native pointer in a
 * new managed object, and GetClassHandle sets its ref flag to false and returns the handle that
 * Class.GetHandle finds for a name. The protocol proxy derives from ProtocolProxyAttribute
 * instead, builds a wrapper from a pointer plus a flag, and reports the protocol by name. None of
 * the proxies keeps state, so their members can be called in any order.
 */
using ObjCRuntime;
using Foundation;
using System;

namespace CoreMotion {
	/// <summary>
	/// Each proxy class is marked with its own attribute, so the type that does the mapping is also
	/// the attribute applied to itself.
	/// </summary>
	[CMAccelerometerData_Proxy]
	public sealed class CMAccelerometerData_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// The constructor only chains to the parameterless base constructor; nothing is stored.
		/// </summary>
		public CMAccelerometerData_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CMAccelerometerData (v);

		/// <summary>
		/// Class.GetHandle resolves by the exact native name, which here is the same as the managed
		/// class name.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CMAccelerometerData"); }
	}

	[CMAttitude_Proxy]
	public sealed class CMAttitude_Proxy : NSObjectProxyAttribute {
		public CMAttitude_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CMAttitude (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CMAttitude"); }
	}

	[CMDeviceMotion_Proxy]
	public sealed class CMDeviceMotion_Proxy : NSObjectProxyAttribute {
		public CMDeviceMotion_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CMDeviceMotion (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CMDeviceMotion"); }
	}

	[CMGyroData_Proxy]
	public sealed class CMGyroData_Proxy : NSObjectProxyAttribute {
		public CMGyroData_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CMGyroData (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CMGyroData"); }
	}

	[CMHeadphoneActivityManager_Proxy]
	public sealed class CMHeadphoneActivityManager_Proxy : NSObjectProxyAttribute {
		public CMHeadphoneActivityManager_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CMHeadphoneActivityManager (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CMHeadphoneActivityManager"); }
	}

	[CMHeadphoneMotionManager_Proxy]
	public sealed class CMHeadphoneMotionManager_Proxy : NSObjectProxyAttribute {
		public CMHeadphoneMotionManager_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CMHeadphoneMotionManager (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CMHeadphoneMotionManager"); }
	}

	[CMHeadphoneMotionManagerDelegate_Proxy]
	public sealed class CMHeadphoneMotionManagerDelegate_Proxy : NSObjectProxyAttribute {
		public CMHeadphoneMotionManagerDelegate_Proxy () :
			base ()
		{
		}
		/// <summary>
		/// The delegate type is wrapped like any other class; only its lookup name differs.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) => new CMHeadphoneMotionManagerDelegate (v);

		/// <summary>
		/// The lookup uses a prefixed name rather than the plain protocol name returned by the
		/// protocol proxy below, so the class and the protocol resolve through different strings.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("Microsoft_macOS__CoreMotion_CMHeadphoneMotionManagerDelegate"); }
	}

	/// <summary>
	/// Targets the protocol, not a class, so it derives from ProtocolProxyAttribute and has no
	/// class handle to look up.
	/// </summary>
	[ICMHeadphoneMotionManagerDelegate_Proxy]
	public sealed class ICMHeadphoneMotionManagerDelegate_Proxy : ProtocolProxyAttribute {
		public ICMHeadphoneMotionManagerDelegate_Proxy () : base ()
		{
		}

		/// <summary>
		/// Returns a new wrapper on every call, never null although the signature permits it; the
		/// flag w is passed to the wrapper unchanged.
		/// </summary>
		public override INativeObject? CreateObject (IntPtr v, bool w) => new CMHeadphoneMotionManagerDelegateWrapper (v, w);

		/// <summary>
		/// Returns the bare protocol name, without the prefix used by the delegate class proxy
		/// above.
		/// </summary>
		public override string GetProtocolName () => "CMHeadphoneMotionManagerDelegate";
	}

	[CMLogItem_Proxy]
	public sealed class CMLogItem_Proxy : NSObjectProxyAttribute {
		public CMLogItem_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CMLogItem (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CMLogItem"); }
	}

	[CMMagnetometerData_Proxy]
	public sealed class CMMagnetometerData_Proxy : NSObjectProxyAttribute {
		public CMMagnetometerData_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CMMagnetometerData (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CMMagnetometerData"); }
	}

	[CMMotionActivity_Proxy]
	public sealed class CMMotionActivity_Proxy : NSObjectProxyAttribute {
		public CMMotionActivity_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CMMotionActivity (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CMMotionActivity"); }
	}

	[CMOdometerData_Proxy]
	public sealed class CMOdometerData_Proxy : NSObjectProxyAttribute {
		public CMOdometerData_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CMOdometerData (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CMOdometerData"); }
	}

	[CMPedometer_Proxy]
	public sealed class CMPedometer_Proxy : NSObjectProxyAttribute {
		public CMPedometer_Proxy () :
			base ()
		{
		}
		/// <summary>
		/// Each pointer yields a fresh CMPedometer wrapper; two calls with the same pointer give
		/// two managed objects.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) => new CMPedometer (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CMPedometer"); }
	}

	[CMPedometerData_Proxy]
	public sealed class CMPedometerData_Proxy : NSObjectProxyAttribute {
		public CMPedometerData_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CMPedometerData (v);

		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CMPedometerData"); }
	}

	[CMPedometerEvent_Proxy]
	public sealed class CMPedometerEvent_Proxy : NSObjectProxyAttribute {
		public CMPedometerEvent_Proxy () :
			base ()
		{
		}
		public override NSObject CreateObject (IntPtr v) => new CMPedometerEvent (v);

		/// <summary>
		/// Like the others, it clears v before returning the handle.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool v) { v = false; return Class.GetHandle ("CMPedometerEvent"); }
	}
}
