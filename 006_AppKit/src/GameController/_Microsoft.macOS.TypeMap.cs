#nullable enable
#pragma warning disable CA1416
namespace GameController {
	/// <summary>
	/// The class is applied to itself as an attribute. C# finds it by its exact name because the
	/// name has no "Attribute" suffix, so renaming the class means changing this usage too. Code
	/// that reads attributes from the proxy type gets back an instance of this same class.
	/// </summary>
	[GCRelativeInputWrapper_Proxy]
	public sealed class GCRelativeInputWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// The argument-free attribute usage above binds to this public parameterless constructor.
		/// Adding parameters here would break that usage. With no fields to set, every instance
		/// behaves the same.
		/// </summary>
		public GCRelativeInputWrapper_Proxy () {}
		/// <summary>
		/// The explicit cast wraps the pointer unchanged: an nint of 4096 becomes a NativeHandle
		/// holding 4096, and zero stays zero. Nothing here checks for zero, so a zero pointer goes
		/// to the wrapper's constructor as is. The flag w goes through untouched as the second
		/// argument. Each call allocates a new object, so two calls with the same pointer return
		/// two distinct managed instances.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameController.GCRelativeInputWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameController {
	/// <summary>
	/// This is the same self-attribute pattern, here producing
	/// GameController.GCSwitchElementWrapper. Because the class is sealed, this CreateObject is the
	/// last override for this proxy.
	/// </summary>
	[GCSwitchElementWrapper_Proxy]
	public sealed class GCSwitchElementWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GCSwitchElementWrapper_Proxy () {}
		/// <summary>
		/// Every type name is global::-qualified. That stops a type or namespace named ObjCRuntime
		/// or GameController, declared inside the enclosing namespace, from shadowing the intended
		/// one.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameController.GCSwitchElementWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameController {
	/// <summary>
	/// The proxy's name is the target type's name plus "_Proxy", and each proxy builds exactly one
	/// target. A new wrapper type needs its own proxy class in this shape, not a second
	/// CreateObject here.
	/// </summary>
	[GCSwitchPositionInputWrapper_Proxy]
	public sealed class GCSwitchPositionInputWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GCSwitchPositionInputWrapper_Proxy () {}
		/// <summary>
		/// This compiles only while GCSwitchPositionInputWrapper keeps an accessible constructor
		/// that accepts a NativeHandle and a bool. Changing that signature breaks this line.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameController.GCSwitchPositionInputWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameController {
	/// <summary>
	/// This one produces GameController.GCTouchedStateInputWrapper. The proxy's namespace block
	/// matches the target's namespace in every class here.
	/// </summary>
	[GCTouchedStateInputWrapper_Proxy]
	public sealed class GCTouchedStateInputWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GCTouchedStateInputWrapper_Proxy () {}
		/// <summary>
		/// The return type is the base INativeObject, so a caller that needs
		/// GCTouchedStateInputWrapper members must cast the result.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameController.GCTouchedStateInputWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This is the first GameKit entry. It builds GKAchievementViewControllerDelegateWrapper from
	/// the pointer and flag, with no other logic.
	/// </summary>
	[GKAchievementViewControllerDelegateWrapper_Proxy]
	public sealed class GKAchievementViewControllerDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKAchievementViewControllerDelegateWrapper_Proxy () {}
		/// <summary>
		/// Under #nullable enable the return type is non-nullable, and a new-expression never
		/// yields null. A failure can only surface as an exception thrown by the wrapper's
		/// constructor.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKAchievementViewControllerDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKChallengeEventHandlerDelegateWrapper. The class is sealed and
	/// has no fields.
	/// </summary>
	[GKChallengeEventHandlerDelegateWrapper_Proxy]
	public sealed class GKChallengeEventHandlerDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKChallengeEventHandlerDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKChallengeEventHandlerDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKChallengeListenerWrapper. Each call allocates a new instance;
	/// nothing is cached.
	/// </summary>
	[GKChallengeListenerWrapper_Proxy]
	public sealed class GKChallengeListenerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKChallengeListenerWrapper_Proxy () {}
		/// <summary>
		/// nint is pointer-sized, so on a 64-bit process a value such as 0x7f0000001000 passes
		/// through the cast with all bits intact.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKChallengeListenerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKChallengesViewControllerDelegateWrapper through the same
	/// handle-and-flag constructor.
	/// </summary>
	[GKChallengesViewControllerDelegateWrapper_Proxy]
	public sealed class GKChallengesViewControllerDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKChallengesViewControllerDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKChallengesViewControllerDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKFriendRequestComposeViewControllerDelegateWrapper. The attribute
	/// and the class share the name, as in every entry.
	/// </summary>
	[GKFriendRequestComposeViewControllerDelegateWrapper_Proxy]
	public sealed class GKFriendRequestComposeViewControllerDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKFriendRequestComposeViewControllerDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKFriendRequestComposeViewControllerDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKGameActivityListenerWrapper.
	/// </summary>
	[GKGameActivityListenerWrapper_Proxy]
	public sealed class GKGameActivityListenerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKGameActivityListenerWrapper_Proxy () {}
		/// <summary>
		/// The flag is forwarded as given; whatever it controls is decided by the wrapper's
		/// constructor, not by this proxy.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKGameActivityListenerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKGameCenterControllerDelegateWrapper.
	/// </summary>
	[GKGameCenterControllerDelegateWrapper_Proxy]
	public sealed class GKGameCenterControllerDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKGameCenterControllerDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKGameCenterControllerDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKGameSessionEventListenerWrapper.
	/// </summary>
	[GKGameSessionEventListenerWrapper_Proxy]
	public sealed class GKGameSessionEventListenerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKGameSessionEventListenerWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKGameSessionEventListenerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKInviteEventListenerWrapper.
	/// </summary>
	[GKInviteEventListenerWrapper_Proxy]
	public sealed class GKInviteEventListenerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKInviteEventListenerWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKInviteEventListenerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKLeaderboardViewControllerDelegateWrapper.
	/// </summary>
	[GKLeaderboardViewControllerDelegateWrapper_Proxy]
	public sealed class GKLeaderboardViewControllerDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKLeaderboardViewControllerDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKLeaderboardViewControllerDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKLocalPlayerListenerWrapper.
	/// </summary>
	[GKLocalPlayerListenerWrapper_Proxy]
	public sealed class GKLocalPlayerListenerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKLocalPlayerListenerWrapper_Proxy () {}
		/// <summary>
		/// With no fields, concurrent calls on one proxy instance share nothing inside the proxy.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKLocalPlayerListenerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKMatchDelegateWrapper.
	/// </summary>
	[GKMatchDelegateWrapper_Proxy]
	public sealed class GKMatchDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKMatchDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKMatchDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKMatchmakerViewControllerDelegateWrapper.
	/// </summary>
	[GKMatchmakerViewControllerDelegateWrapper_Proxy]
	public sealed class GKMatchmakerViewControllerDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKMatchmakerViewControllerDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKMatchmakerViewControllerDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKSavedGameListenerWrapper.
	/// </summary>
	[GKSavedGameListenerWrapper_Proxy]
	public sealed class GKSavedGameListenerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKSavedGameListenerWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKSavedGameListenerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKSessionDelegateWrapper.
	/// </summary>
	[GKSessionDelegateWrapper_Proxy]
	public sealed class GKSessionDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKSessionDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKSessionDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKTurnBasedEventHandlerDelegateWrapper.
	/// </summary>
	[GKTurnBasedEventHandlerDelegateWrapper_Proxy]
	public sealed class GKTurnBasedEventHandlerDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKTurnBasedEventHandlerDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKTurnBasedEventHandlerDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKTurnBasedEventListenerWrapper.
	/// </summary>
	[GKTurnBasedEventListenerWrapper_Proxy]
	public sealed class GKTurnBasedEventListenerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKTurnBasedEventListenerWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKTurnBasedEventListenerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This one produces GameKit.GKTurnBasedMatchmakerViewControllerDelegateWrapper.
	/// </summary>
	[GKTurnBasedMatchmakerViewControllerDelegateWrapper_Proxy]
	public sealed class GKTurnBasedMatchmakerViewControllerDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKTurnBasedMatchmakerViewControllerDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKTurnBasedMatchmakerViewControllerDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameKit {
	/// <summary>
	/// This is the last GameKit entry; it produces GameKit.GKViewControllerWrapper.
	/// </summary>
	[GKViewControllerWrapper_Proxy]
	public sealed class GKViewControllerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKViewControllerWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameKit.GKViewControllerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameplayKit {
	/// <summary>
	/// GameplayKit names share the GK prefix with GameKit names. The fully qualified namespace in
	/// the new-expression alone decides which type is built. Moving this class to another namespace
	/// block would not change its target.
	/// </summary>
	[GKAgentDelegateWrapper_Proxy]
	public sealed class GKAgentDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKAgentDelegateWrapper_Proxy () {}
		/// <summary>
		/// The target is GameplayKit.GKAgentDelegateWrapper, not a GameKit type.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameplayKit.GKAgentDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameplayKit {
	/// <summary>
	/// This one produces GameplayKit.GKGameModelPlayerWrapper.
	/// </summary>
	[GKGameModelPlayerWrapper_Proxy]
	public sealed class GKGameModelPlayerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKGameModelPlayerWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameplayKit.GKGameModelPlayerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameplayKit {
	/// <summary>
	/// This one produces GameplayKit.GKGameModelUpdateWrapper.
	/// </summary>
	[GKGameModelUpdateWrapper_Proxy]
	public sealed class GKGameModelUpdateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKGameModelUpdateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameplayKit.GKGameModelUpdateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameplayKit {
	/// <summary>
	/// This one produces GameplayKit.GKGameModelWrapper.
	/// </summary>
	[GKGameModelWrapper_Proxy]
	public sealed class GKGameModelWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKGameModelWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameplayKit.GKGameModelWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameplayKit {
	/// <summary>
	/// This one produces GameplayKit.GKRandomWrapper.
	/// </summary>
	[GKRandomWrapper_Proxy]
	public sealed class GKRandomWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKRandomWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameplayKit.GKRandomWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameplayKit {
	/// <summary>
	/// This one produces GameplayKit.GKSceneRootNodeTypeWrapper.
	/// </summary>
	[GKSceneRootNodeTypeWrapper_Proxy]
	public sealed class GKSceneRootNodeTypeWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKSceneRootNodeTypeWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameplayKit.GKSceneRootNodeTypeWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GameplayKit {
	/// <summary>
	/// This one produces GameplayKit.GKStrategistWrapper.
	/// </summary>
	[GKStrategistWrapper_Proxy]
	public sealed class GKStrategistWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GKStrategistWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GameplayKit.GKStrategistWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace GLKit {
	/// <summary>
	/// This is the only GLKit entry; it produces GLKit.GLKNamedEffectWrapper.
	/// </summary>
	[GLKNamedEffectWrapper_Proxy]
	public sealed class GLKNamedEffectWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public GLKNamedEffectWrapper_Proxy () {}
		/// <summary>
		/// Because CA1416 is off for the file, no platform-compatibility warning appears here, even
		/// if the target type carries platform-availability attributes.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::GLKit.GLKNamedEffectWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace HealthKit {
	/// <summary>
	/// This one produces HealthKit.HKLiveWorkoutBuilderDelegateWrapper.
	/// </summary>
	[HKLiveWorkoutBuilderDelegateWrapper_Proxy]
	public sealed class HKLiveWorkoutBuilderDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public HKLiveWorkoutBuilderDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::HealthKit.HKLiveWorkoutBuilderDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace HealthKit {
	/// <summary>
	/// This one produces HealthKit.HKWorkoutSessionDelegateWrapper.
	/// </summary>
	[HKWorkoutSessionDelegateWrapper_Proxy]
	public sealed class HKWorkoutSessionDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public HKWorkoutSessionDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::HealthKit.HKWorkoutSessionDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageCaptureCore {
	/// <summary>
	/// This one produces ImageCaptureCore.ICCameraDeviceDelegateWrapper.
	/// </summary>
	[ICCameraDeviceDelegateWrapper_Proxy]
	public sealed class ICCameraDeviceDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public ICCameraDeviceDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageCaptureCore.ICCameraDeviceDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageCaptureCore {
	/// <summary>
	/// This one produces ImageCaptureCore.ICCameraDeviceDownloadDelegateWrapper.
	/// </summary>
	[ICCameraDeviceDownloadDelegateWrapper_Proxy]
	public sealed class ICCameraDeviceDownloadDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public ICCameraDeviceDownloadDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageCaptureCore.ICCameraDeviceDownloadDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageCaptureCore {
	/// <summary>
	/// This one produces ImageCaptureCore.ICDeviceBrowserDelegateWrapper.
	/// </summary>
	[ICDeviceBrowserDelegateWrapper_Proxy]
	public sealed class ICDeviceBrowserDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public ICDeviceBrowserDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageCaptureCore.ICDeviceBrowserDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageCaptureCore {
	/// <summary>
	/// This one produces ImageCaptureCore.ICDeviceDelegateWrapper.
	/// </summary>
	[ICDeviceDelegateWrapper_Proxy]
	public sealed class ICDeviceDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public ICDeviceDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageCaptureCore.ICDeviceDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageCaptureCore {
	/// <summary>
	/// This one produces ImageCaptureCore.ICScannerDeviceDelegateWrapper.
	/// </summary>
	[ICScannerDeviceDelegateWrapper_Proxy]
	public sealed class ICScannerDeviceDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public ICScannerDeviceDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageCaptureCore.ICScannerDeviceDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageIO {
	/// <summary>
	/// The ImageIO targets do not end in "Wrapper". The proxy still follows the same shape, so
	/// ImageIO.CGImageDestination must accept a (NativeHandle, bool) constructor call for this to
	/// compile.
	/// </summary>
	[CGImageDestination_Proxy]
	public sealed class CGImageDestination_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public CGImageDestination_Proxy () {}
		/// <summary>
		/// As elsewhere, a zero pointer reaches the CGImageDestination constructor unchecked.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageIO.CGImageDestination ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageIO {
	/// <summary>
	/// This one produces ImageIO.CGImageMetadata.
	/// </summary>
	[CGImageMetadata_Proxy]
	public sealed class CGImageMetadata_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public CGImageMetadata_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageIO.CGImageMetadata ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageIO {
	/// <summary>
	/// This one produces ImageIO.CGImageMetadataTag.
	/// </summary>
	[CGImageMetadataTag_Proxy]
	public sealed class CGImageMetadataTag_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public CGImageMetadataTag_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageIO.CGImageMetadataTag ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageIO {
	/// <summary>
	/// This one produces ImageIO.CGImageSource.
	/// </summary>
	[CGImageSource_Proxy]
	public sealed class CGImageSource_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public CGImageSource_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageIO.CGImageSource ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageKit {
	/// <summary>
	/// This one produces ImageKit.IKCameraDeviceViewDelegateWrapper.
	/// </summary>
	[IKCameraDeviceViewDelegateWrapper_Proxy]
	public sealed class IKCameraDeviceViewDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public IKCameraDeviceViewDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageKit.IKCameraDeviceViewDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageKit {
	/// <summary>
	/// This one produces ImageKit.IKDeviceBrowserViewDelegateWrapper.
	/// </summary>
	[IKDeviceBrowserViewDelegateWrapper_Proxy]
	public sealed class IKDeviceBrowserViewDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public IKDeviceBrowserViewDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageKit.IKDeviceBrowserViewDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageKit {
	/// <summary>
	/// This one produces ImageKit.IKFilterCustomUIProviderWrapper.
	/// </summary>
	[IKFilterCustomUIProviderWrapper_Proxy]
	public sealed class IKFilterCustomUIProviderWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public IKFilterCustomUIProviderWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageKit.IKFilterCustomUIProviderWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageKit {
	/// <summary>
	/// This one produces ImageKit.IKImageBrowserDataSourceWrapper.
	/// </summary>
	[IKImageBrowserDataSourceWrapper_Proxy]
	public sealed class IKImageBrowserDataSourceWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public IKImageBrowserDataSourceWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageKit.IKImageBrowserDataSourceWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageKit {
	/// <summary>
	/// This one produces ImageKit.IKImageBrowserDelegateWrapper.
	/// </summary>
	[IKImageBrowserDelegateWrapper_Proxy]
	public sealed class IKImageBrowserDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public IKImageBrowserDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageKit.IKImageBrowserDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageKit {
	/// <summary>
	/// This one produces ImageKit.IKImageBrowserItemWrapper.
	/// </summary>
	[IKImageBrowserItemWrapper_Proxy]
	public sealed class IKImageBrowserItemWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public IKImageBrowserItemWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageKit.IKImageBrowserItemWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageKit {
	/// <summary>
	/// This one produces ImageKit.IKImageEditPanelDataSourceWrapper.
	/// </summary>
	[IKImageEditPanelDataSourceWrapper_Proxy]
	public sealed class IKImageEditPanelDataSourceWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public IKImageEditPanelDataSourceWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageKit.IKImageEditPanelDataSourceWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageKit {
	/// <summary>
	/// This one produces ImageKit.IKSaveOptionsDelegateWrapper.
	/// </summary>
	[IKSaveOptionsDelegateWrapper_Proxy]
	public sealed class IKSaveOptionsDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public IKSaveOptionsDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageKit.IKSaveOptionsDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageKit {
	/// <summary>
	/// This one produces ImageKit.IKScannerDeviceViewDelegateWrapper.
	/// </summary>
	[IKScannerDeviceViewDelegateWrapper_Proxy]
	public sealed class IKScannerDeviceViewDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public IKScannerDeviceViewDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageKit.IKScannerDeviceViewDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace ImageKit {
	/// <summary>
	/// This one produces ImageKit.IKSlideshowDataSourceWrapper.
	/// </summary>
	[IKSlideshowDataSourceWrapper_Proxy]
	public sealed class IKSlideshowDataSourceWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public IKSlideshowDataSourceWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::ImageKit.IKSlideshowDataSourceWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace Intents {
	/// <summary>
	/// This one produces Intents.INAnswerCallIntentHandlingWrapper.
	/// </summary>
	[INAnswerCallIntentHandlingWrapper_Proxy]
	public sealed class INAnswerCallIntentHandlingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public INAnswerCallIntentHandlingWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::Intents.INAnswerCallIntentHandlingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace Intents {
	/// <summary>
	/// This one produces Intents.INEditMessageIntentHandlingWrapper.
	/// </summary>
	[INEditMessageIntentHandlingWrapper_Proxy]
	public sealed class INEditMessageIntentHandlingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public INEditMessageIntentHandlingWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::Intents.INEditMessageIntentHandlingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace Intents {
	/// <summary>
	/// This one produces Intents.INHangUpCallIntentHandlingWrapper.
	/// </summary>
	[INHangUpCallIntentHandlingWrapper_Proxy]
	public sealed class INHangUpCallIntentHandlingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public INHangUpCallIntentHandlingWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::Intents.INHangUpCallIntentHandlingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace Intents {
	/// <summary>
	/// This one produces Intents.INIntentHandlerProvidingWrapper.
	/// </summary>
	[INIntentHandlerProvidingWrapper_Proxy]
	public sealed class INIntentHandlerProvidingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public INIntentHandlerProvidingWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::Intents.INIntentHandlerProvidingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace Intents {
	/// <summary>
	/// This one produces Intents.INSendMessageIntentHandlingWrapper.
	/// </summary>
	[INSendMessageIntentHandlingWrapper_Proxy]
	public sealed class INSendMessageIntentHandlingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public INSendMessageIntentHandlingWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::Intents.INSendMessageIntentHandlingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace Intents {
	/// <summary>
	/// This one produces Intents.INShareFocusStatusIntentHandlingWrapper.
	/// </summary>
	[INShareFocusStatusIntentHandlingWrapper_Proxy]
	public sealed class INShareFocusStatusIntentHandlingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public INShareFocusStatusIntentHandlingWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::Intents.INShareFocusStatusIntentHandlingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace Intents {
	/// <summary>
	/// This one produces Intents.INSpeakableWrapper.
	/// </summary>
	[INSpeakableWrapper_Proxy]
	public sealed class INSpeakableWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public INSpeakableWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::Intents.INSpeakableWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace Intents {
	/// <summary>
	/// This one produces Intents.INUnsendMessagesIntentHandlingWrapper.
	/// </summary>
	[INUnsendMessagesIntentHandlingWrapper_Proxy]
	public sealed class INUnsendMessagesIntentHandlingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public INUnsendMessagesIntentHandlingWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::Intents.INUnsendMessagesIntentHandlingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace IntentsUI {
	/// <summary>
	/// IntentsUI is a separate namespace from Intents. This proxy sits in IntentsUI and produces
	/// IntentsUI.INUIAddVoiceShortcutButtonDelegateWrapper.
	/// </summary>
	[INUIAddVoiceShortcutButtonDelegateWrapper_Proxy]
	public sealed class INUIAddVoiceShortcutButtonDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public INUIAddVoiceShortcutButtonDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::IntentsUI.INUIAddVoiceShortcutButtonDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace IntentsUI {
	/// <summary>
	/// This one produces IntentsUI.INUIAddVoiceShortcutViewControllerDelegateWrapper.
	/// </summary>
	[INUIAddVoiceShortcutViewControllerDelegateWrapper_Proxy]
	public sealed class INUIAddVoiceShortcutViewControllerDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public INUIAddVoiceShortcutViewControllerDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::IntentsUI.INUIAddVoiceShortcutViewControllerDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace IntentsUI {
	/// <summary>
	/// This one produces IntentsUI.INUIEditVoiceShortcutViewControllerDelegateWrapper.
	/// </summary>
	[INUIEditVoiceShortcutViewControllerDelegateWrapper_Proxy]
	public sealed class INUIEditVoiceShortcutViewControllerDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public INUIEditVoiceShortcutViewControllerDelegateWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::IntentsUI.INUIEditVoiceShortcutViewControllerDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace JavaScriptCore {
	/// <summary>
	/// This is the only JavaScriptCore entry; it produces JavaScriptCore.JSExportWrapper.
	/// </summary>
	[JSExportWrapper_Proxy]
	public sealed class JSExportWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public JSExportWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::JavaScriptCore.JSExportWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace LocalAuthentication {
	/// <summary>
	/// This is the only LocalAuthentication entry; it produces
	/// LocalAuthentication.LAEnvironmentObserverWrapper.
	/// </summary>
	[LAEnvironmentObserverWrapper_Proxy]
	public sealed class LAEnvironmentObserverWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public LAEnvironmentObserverWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::LocalAuthentication.LAEnvironmentObserverWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace MailKit {
	/// <summary>
	/// This one produces MailKit.MEComposeSessionHandlerWrapper.
	/// </summary>
	[MEComposeSessionHandlerWrapper_Proxy]
	public sealed class MEComposeSessionHandlerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public MEComposeSessionHandlerWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::MailKit.MEComposeSessionHandlerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace MailKit {
	/// <summary>
	/// This one produces MailKit.MEContentBlockerWrapper.
	/// </summary>
	[MEContentBlockerWrapper_Proxy]
	public sealed class MEContentBlockerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public MEContentBlockerWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::MailKit.MEContentBlockerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace MailKit {
	/// <summary>
	/// This one produces MailKit.MEExtensionWrapper.
	/// </summary>
	[MEExtensionWrapper_Proxy]
	public sealed class MEExtensionWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public MEExtensionWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::MailKit.MEExtensionWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace MailKit {
	/// <summary>
	/// This one produces MailKit.MEMessageActionHandlerWrapper.
	/// </summary>
	[MEMessageActionHandlerWrapper_Proxy]
	public sealed class MEMessageActionHandlerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public MEMessageActionHandlerWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::MailKit.MEMessageActionHandlerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace MailKit {
	/// <summary>
	/// This one produces MailKit.MEMessageDecoderWrapper.
	/// </summary>
	[MEMessageDecoderWrapper_Proxy]
	public sealed class MEMessageDecoderWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public MEMessageDecoderWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::MailKit.MEMessageDecoderWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace MailKit {
	/// <summary>
	/// This one produces MailKit.MEMessageEncoderWrapper.
	/// </summary>
	[MEMessageEncoderWrapper_Proxy]
	public sealed class MEMessageEncoderWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public MEMessageEncoderWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::MailKit.MEMessageEncoderWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace MailKit {
	/// <summary>
	/// This one produces MailKit.MEMessageSecurityHandlerWrapper.
	/// </summary>
	[MEMessageSecurityHandlerWrapper_Proxy]
	public sealed class MEMessageSecurityHandlerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public MEMessageSecurityHandlerWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::MailKit.MEMessageSecurityHandlerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace MapKit {
	/// <summary>
	/// This one produces MapKit.MKAnnotationWrapper.
	/// </summary>
	[MKAnnotationWrapper_Proxy]
	public sealed class MKAnnotationWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public MKAnnotationWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::MapKit.MKAnnotationWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace MapKit {
	/// <summary>
	/// This is the last entry; it produces MapKit.MKGeoJsonObjectWrapper. It uses the same cast,
	/// flag forwarding and fresh allocation on every call as all the proxies above.
	/// </summary>
	[MKGeoJsonObjectWrapper_Proxy]
	public sealed class MKGeoJsonObjectWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public MKGeoJsonObjectWrapper_Proxy () {}
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::MapKit.MKGeoJsonObjectWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
