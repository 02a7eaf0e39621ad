/*
 * Builds managed objects of the AudioUnit namespace from raw handles, with one self-applied proxy
 * attribute per type. Each CreateObject casts v to NativeHandle and forwards it, together with w,
 * to that type's constructor. Every call creates a new instance, and no state is shared.
 */
namespace AudioUnit {
	[AudioUnit.AUAudioUnitFactoryWrapper_Proxy]
	public sealed class AUAudioUnitFactoryWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AudioUnit.AUAudioUnitFactoryWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AudioUnit {
	[AudioUnit.AudioComponent_Proxy]
	public sealed class AudioComponent_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// AudioComponent gets the same factory shape as the wrapper types, and no check on v runs
		/// before construction.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AudioUnit.AudioComponent ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AudioUnit {
	[AudioUnit.AudioUnit_Proxy]
	public sealed class AudioUnit_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AudioUnit.AudioUnit ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AudioUnit {
	[AudioUnit.AUGraph_Proxy]
	public sealed class AUGraph_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AudioUnit.AUGraph ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AudioUnit {
	[AudioUnit.AURenderEventEnumerator_Proxy]
	public sealed class AURenderEventEnumerator_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// An enumerator is built on every call, so two calls with one handle give two separate
		/// enumerator objects.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AudioUnit.AURenderEventEnumerator ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
