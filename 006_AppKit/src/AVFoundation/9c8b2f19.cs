/*
 * Turns raw native handles into managed AVFoundation wrapper objects, with one small factory class
 * per wrapper type. Each class is both the factory and the attribute that marks it: it is applied
 * to itself, so reading INativeObjectProxyAttribute from the class yields an instance of that same
 * class. Its CreateObject casts the nint to NativeHandle and passes it, with the flag w unchanged,
 * straight to the wrapper's two-argument constructor. No class holds state, and the calls need no
 * order. Every call builds a fresh object.
 */
namespace AVFoundation {
	/// <summary>
	/// The class carries its own type as an attribute, so code that asks this type for
	/// INativeObjectProxyAttribute gets an instance that can build the wrapper.
	/// </summary>
	[AVFoundation.AVAssetDownloadDelegateWrapper_Proxy]
	public sealed class AVAssetDownloadDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVAssetDownloadDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVAssetReaderCaptionValidationHandlingWrapper_Proxy]
	public sealed class AVAssetReaderCaptionValidationHandlingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// v is reinterpreted as a NativeHandle with no zero or validity check here, so a zero v
		/// reaches the wrapper constructor as is.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVAssetReaderCaptionValidationHandlingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// The class is sealed, so the attribute found on this type always runs exactly this
	/// CreateObject and never a subclass override.
	/// </summary>
	[AVFoundation.AVAssetResourceLoaderDelegateWrapper_Proxy]
	public sealed class AVAssetResourceLoaderDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVAssetResourceLoaderDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVAssetWriterDelegateWrapper_Proxy]
	public sealed class AVAssetWriterDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// Nothing is cached, so two calls with the same handle return two distinct wrapper
		/// objects.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVAssetWriterDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// The attribute names the class itself, so renaming this class also means renaming the
	/// attribute usage.
	/// </summary>
	[AVFoundation.AVAsynchronousKeyValueLoadingWrapper_Proxy]
	public sealed class AVAsynchronousKeyValueLoadingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVAsynchronousKeyValueLoadingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVAudio3DMixingWrapper_Proxy]
	public sealed class AVAudio3DMixingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// The flag w is not read here; it is handed on unchanged as the constructor's second
		/// argument.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVAudio3DMixingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// Without this attribute the class is only a plain factory, and an attribute lookup on the
	/// type no longer finds it.
	/// </summary>
	[AVFoundation.AVAudioMixingWrapper_Proxy]
	public sealed class AVAudioMixingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVAudioMixingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVAudioPlayerDelegateWrapper_Proxy]
	public sealed class AVAudioPlayerDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// The wrapper comes back typed as INativeObject, so a caller must cast it to reach
		/// wrapper-specific members.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVAudioPlayerDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// The factory keeps no fields, so one attribute instance can be reused for any number of
	/// CreateObject calls.
	/// </summary>
	[AVFoundation.AVAudioRecorderDelegateWrapper_Proxy]
	public sealed class AVAudioRecorderDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVAudioRecorderDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVAudioStereoMixingWrapper_Proxy]
	public sealed class AVAudioStereoMixingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// For example, v = 0x1234 with w = true yields a new AVAudioStereoMixingWrapper
		/// constructed from handle 0x1234 and true.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVAudioStereoMixingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// The attribute and the class it marks are the same type, so the factory is found through the
	/// type itself.
	/// </summary>
	[AVFoundation.AVCaptureAudioDataOutputSampleBufferDelegateWrapper_Proxy]
	public sealed class AVCaptureAudioDataOutputSampleBufferDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVCaptureAudioDataOutputSampleBufferDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVCaptureFileOutputDelegateWrapper_Proxy]
	public sealed class AVCaptureFileOutputDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// This override catches nothing, so any exception thrown by the wrapper constructor
		/// propagates straight to the caller.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVCaptureFileOutputDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// A new wrapper type follows this same shape: a sealed subclass marked with itself, whose
	/// override calls that wrapper's handle-and-flag constructor.
	/// </summary>
	[AVFoundation.AVCaptureFileOutputRecordingDelegateWrapper_Proxy]
	public sealed class AVCaptureFileOutputRecordingDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVCaptureFileOutputRecordingDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVCaptureMetadataOutputObjectsDelegateWrapper_Proxy]
	public sealed class AVCaptureMetadataOutputObjectsDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// The wrapper must keep a constructor that takes a NativeHandle and a bool; changing that
		/// signature breaks this line at compile time.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVCaptureMetadataOutputObjectsDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// Only the type named in the new expression ties this factory to
	/// AVCapturePhotoCaptureDelegateWrapper; the proxy and the wrapper are separate classes.
	/// </summary>
	[AVFoundation.AVCapturePhotoCaptureDelegateWrapper_Proxy]
	public sealed class AVCapturePhotoCaptureDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVCapturePhotoCaptureDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVCapturePhotoOutputReadinessCoordinatorDelegateWrapper_Proxy]
	public sealed class AVCapturePhotoOutputReadinessCoordinatorDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// No ownership or lifetime handling happens here; whatever w implies is left entirely to
		/// the wrapper constructor.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVCapturePhotoOutputReadinessCoordinatorDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// The usage passes no arguments, so reading the attribute instantiates it through its implicit
	/// parameterless constructor.
	/// </summary>
	[AVFoundation.AVCaptureSessionControlsDelegateWrapper_Proxy]
	public sealed class AVCaptureSessionControlsDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVCaptureSessionControlsDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVCaptureSessionDeferredStartDelegateWrapper_Proxy]
	public sealed class AVCaptureSessionDeferredStartDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// Negative values of v are not rejected; the cast passes them on and the constructor
		/// decides what to do.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVCaptureSessionDeferredStartDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// Like every class here, this one declares no constructor, so the implicit default one is used
	/// when the attribute is instantiated.
	/// </summary>
	[AVFoundation.AVCaptureTimecodeGeneratorDelegateWrapper_Proxy]
	public sealed class AVCaptureTimecodeGeneratorDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVCaptureTimecodeGeneratorDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVCaptureVideoDataOutputSampleBufferDelegateWrapper_Proxy]
	public sealed class AVCaptureVideoDataOutputSampleBufferDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// For example, CreateObject(0, false) still constructs a wrapper around a zero handle,
		/// because no guard comes before the constructor call.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVCaptureVideoDataOutputSampleBufferDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// The type is public and sealed, so other assemblies can find and use this factory but cannot
	/// derive from it.
	/// </summary>
	[AVFoundation.AVContentKeyRecipientWrapper_Proxy]
	public sealed class AVContentKeyRecipientWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVContentKeyRecipientWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVContentKeySessionDelegateWrapper_Proxy]
	public sealed class AVContentKeySessionDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// A new expression cannot yield null, so every call returns an object; failure can only
		/// surface as an exception.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVContentKeySessionDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// Marking the class with itself lets a single attribute lookup both find the factory and
	/// produce the instance that does the creating.
	/// </summary>
	[AVFoundation.AVExternalSyncDeviceDelegateWrapper_Proxy]
	public sealed class AVExternalSyncDeviceDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVExternalSyncDeviceDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVFragmentMindingWrapper_Proxy]
	public sealed class AVFragmentMindingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// The global:: qualification keeps this line bound to the AVFoundation wrapper even if
		/// another visible type shares its name.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVFragmentMindingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// The publisher and subscriber wrappers get separate factories, so neither proxy can create
	/// the other's type.
	/// </summary>
	[AVFoundation.AVMetricEventStreamPublisherWrapper_Proxy]
	public sealed class AVMetricEventStreamPublisherWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVMetricEventStreamPublisherWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVMetricEventStreamSubscriberWrapper_Proxy]
	public sealed class AVMetricEventStreamSubscriberWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// Repeated handles are not deduplicated here; each call builds a separate subscriber
		/// wrapper, even for the same v.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVMetricEventStreamSubscriberWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// The factory is fixed to one concrete type, so a lookup through this attribute always
	/// produces an AVPlaybackCoordinatorPlaybackControlDelegateWrapper.
	/// </summary>
	[AVFoundation.AVPlaybackCoordinatorPlaybackControlDelegateWrapper_Proxy]
	public sealed class AVPlaybackCoordinatorPlaybackControlDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVPlaybackCoordinatorPlaybackControlDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVPlayerItemIntegratedTimelineObserverWrapper_Proxy]
	public sealed class AVPlayerItemIntegratedTimelineObserverWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// The arguments flow straight through in order: v becomes the handle and w the flag, with
		/// no change beyond the cast.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVPlayerItemIntegratedTimelineObserverWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// The legible, metadata and plain output push factories that follow differ only in the wrapper
	/// type they construct.
	/// </summary>
	[AVFoundation.AVPlayerItemLegibleOutputPushDelegateWrapper_Proxy]
	public sealed class AVPlayerItemLegibleOutputPushDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVPlayerItemLegibleOutputPushDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVPlayerItemMetadataCollectorPushDelegateWrapper_Proxy]
	public sealed class AVPlayerItemMetadataCollectorPushDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// If w does not suit the given handle, nothing here notices; the mismatch reaches the
		/// wrapper constructor unchanged.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVPlayerItemMetadataCollectorPushDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// This class is separate from the collector proxy above, so each wrapper type carries its own
	/// factory attribute.
	/// </summary>
	[AVFoundation.AVPlayerItemMetadataOutputPushDelegateWrapper_Proxy]
	public sealed class AVPlayerItemMetadataOutputPushDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVPlayerItemMetadataOutputPushDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVPlayerItemOutputPullDelegateWrapper_Proxy]
	public sealed class AVPlayerItemOutputPullDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// The pull delegate factory builds its wrapper exactly like the push variants; only the
		/// constructed type differs.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVPlayerItemOutputPullDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	/// <summary>
	/// The attribute is stateless and sealed, so for the same arguments it gives the same kind of
	/// result whichever instance is used.
	/// </summary>
	[AVFoundation.AVPlayerItemOutputPushDelegateWrapper_Proxy]
	public sealed class AVPlayerItemOutputPushDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVPlayerItemOutputPushDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AVFoundation {
	[AVFoundation.AVPlayerItemRenderedLegibleOutputPushDelegateWrapper_Proxy]
	public sealed class AVPlayerItemRenderedLegibleOutputPushDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// Like the others in this file, this factory returns a fresh wrapper for each handle and
		/// flag pair passed in.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AVFoundation.AVPlayerItemRenderedLegibleOutputPushDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
