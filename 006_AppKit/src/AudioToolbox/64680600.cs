/*
 * Builds new MusicPlayer or MusicSequence objects from a native handle and a flag; each factory
 * class is applied to itself as an attribute, so a lookup on the type yields the factory.
 */
namespace AudioToolbox {
	[AudioToolbox.MusicPlayer_Proxy]
	public sealed class MusicPlayer_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AudioToolbox.MusicPlayer ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AudioToolbox {
	[AudioToolbox.MusicSequence_Proxy]
	public sealed class MusicSequence_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AudioToolbox.MusicSequence ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
