/*
 * Provides proxy attributes for SceneKit wrapper types: actionable, animatable, animation
 * protocol, avoid-occluder constraint delegate and bounding volume. Each sealed class overrides
 * CreateObject to cast the pointer to NativeHandle and construct its wrapper, so the attribute
 * found on a proxy type is itself the factory for that wrapper.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using SceneKit;

namespace SceneKit {
	[SCNActionableWrapper_Proxy]
	public sealed class SCNActionableWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new SCNActionableWrapper((NativeHandle) v, w); }
	}
}
	
namespace SceneKit {
	[SCNAnimatableWrapper_Proxy]
	public sealed class SCNAnimatableWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new SCNAnimatableWrapper((NativeHandle) v, w); }
	}
}
	
namespace SceneKit {
	[SCNAnimationProtocolWrapper_Proxy]
	public sealed class SCNAnimationProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new SCNAnimationProtocolWrapper((NativeHandle) v, w); }
	}
}
	
namespace SceneKit {
	[SCNAvoidOccluderConstraintDelegateWrapper_Proxy]
	public sealed class SCNAvoidOccluderConstraintDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new SCNAvoidOccluderConstraintDelegateWrapper((NativeHandle) v, w); }
	}
}
	
namespace SceneKit {
	[SCNBoundingVolumeWrapper_Proxy]
	public sealed class SCNBoundingVolumeWrapper_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// The bounding volume wrapper is returned only as INativeObject, so a caller needing
		/// SCNBoundingVolumeWrapper members must cast the result.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new SCNBoundingVolumeWrapper((NativeHandle) v, w); }
	}
}
