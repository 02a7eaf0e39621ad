/*
 * Supplies proxy attributes that wrap SafetyKit handles in crash detection or emergency response
 * delegate wrappers, creating a fresh object on each call.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using SafetyKit;

namespace SafetyKit {
	[SACrashDetectionDelegateWrapper_Proxy]
	public sealed class SACrashDetectionDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new SACrashDetectionDelegateWrapper((NativeHandle) v, w); }
	}
}
	
namespace SafetyKit {
	[SAEmergencyResponseDelegateWrapper_Proxy]
	public sealed class SAEmergencyResponseDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// Only SAEmergencyResponseDelegateWrapper is constructed here, whatever the handle refers
		/// to.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new SAEmergencyResponseDelegateWrapper((NativeHandle) v, w); }
	}
}
