/*
 * Links the native ATTrackingManager class, found by name with the flag cleared, to the managed
 * ATTrackingManager that CreateObject builds from a handle.
 */
using System;
using Foundation;
using ObjCRuntime;

namespace AppTrackingTransparency {
	/// <summary>Generated proxy for <see cref="AppTrackingTransparency.ATTrackingManager" />.</summary>
	[ATTrackingManager_Proxy]
	public sealed class ATTrackingManager_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ATTrackingManager (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			return Class.GetHandle ("ATTrackingManager");
		}
	}

}
