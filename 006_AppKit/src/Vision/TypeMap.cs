/*
 * Maps native Objective-C class names to managed wrapper types for the Vision and WebKit
 * namespaces, with one sealed proxy attribute per wrapped type. Each proxy overrides two members
 * of NSObjectProxyAttribute. GetClassHandle looks up a native class handle by an exact name
 * string, and CreateObject wraps a given native handle in a new instance of the matching managed
 * type. Every proxy class carries an instance of itself as an attribute, so reading the custom
 * attributes of a proxy type yields a ready proxy object. The proxies hold no fields, so their
 * methods need no call order and can be repeated. The one rule tying each pair together is that
 * the name string and the constructed type refer to the same class.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ObjCRuntime;
using Foundation;

namespace Vision {
	/// <summary>
	/// Because the proxy is applied to its own class, attribute lookup on this type (for example
	/// through reflection) returns an instance of this same class. The SuppressMessage line only
	/// silences the IDE1006 naming-style rule, which the underscore in the name would trip, and
	/// does not change behavior.
	/// </summary>
	[VNGenerateAttentionBasedSaliencyImageRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNGenerateAttentionBasedSaliencyImageRequest_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// Looks up a class rather than registering one: no code here creates a native class, so
		/// the result depends entirely on what Class.GetHandle resolves for the literal name in the
		/// loaded native runtime.
		/// </summary>
		public override nint GetClassHandle (ref bool created)
		{
			// Because created is passed by ref, whatever value the caller passed in is discarded.
			// It is set to false before the lookup runs, so it already reads false even if the
			// lookup below throws.
			created = false;
			// The literal must match the Objective-C class name exactly, letter case included.
			// Here it equals the managed type name character for character, and that holds for
			// every proxy in the Vision namespace.
			return Class.GetHandle ("VNGenerateAttentionBasedSaliencyImageRequest");
		}
		/// <summary>
		/// Takes a native object handle and returns a fresh managed wrapper. It neither checks the
		/// handle nor calls GetClassHandle, so a zero handle, or the handle of an object of some
		/// other class, reaches the constructor unchanged.
		/// </summary>
		public override NSObject CreateObject (nint handle)
		{
			// A new wrapper is built on each call, so two calls with the same handle yield two
			// distinct managed objects from this method; any reuse of wrappers must happen in the
			// caller.
			return new VNGenerateAttentionBasedSaliencyImageRequest (handle);
		}
	}
	/// <summary>
	/// Same two-member contract as the proxy above. The attribute, the string in GetClassHandle and
	/// the type built in CreateObject must all name one class; otherwise a handle found under one
	/// name would be wrapped as a different type.
	/// </summary>
	[VNGenerateForegroundInstanceMaskRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNGenerateForegroundInstanceMaskRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			// For example, passing "VNGenerateForegroundInstanceMaskRequest" resolves that exact
			// class. Changing one letter's case would look up a different or absent class, because
			// Objective-C class names are case-sensitive.
			return Class.GetHandle ("VNGenerateForegroundInstanceMaskRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			// The handle arrives as nint, a native-sized integer (64 bits in a 64-bit process),
			// and is handed straight to the constructor taking nint. The call only compiles
			// because the wrapped type exposes such a constructor.
			return new VNGenerateForegroundInstanceMaskRequest (handle);
		}
	}
	/// <summary>
	/// Sealed, so the two overrides here are final for this proxy. No subclass can swap in a
	/// different name or wrapper type while still matching this attribute type.
	/// </summary>
	[VNGenerateImageFeaturePrintRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNGenerateImageFeaturePrintRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			// Only this literal ties the proxy to a native class. Editing it without also editing
			// CreateObject would hand out wrappers of the old managed type for handles of the
			// newly named class.
			return Class.GetHandle ("VNGenerateImageFeaturePrintRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			// The type constructed here is what callers receive as NSObject. They must cast it to
			// reach type-specific members, and that cast succeeds only because this line builds
			// exactly the named type.
			return new VNGenerateImageFeaturePrintRequest (handle);
		}
	}
	/// <summary>
	/// Another stateless proxy: it has no fields, so concurrent calls on one instance share nothing
	/// within these two methods.
	/// </summary>
	[VNGenerateObjectnessBasedSaliencyImageRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNGenerateObjectnessBasedSaliencyImageRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			// Long names are passed whole. There is no prefix stripping or joining, so the full
			// literal "VNGenerateObjectnessBasedSaliencyImageRequest" is the lookup key.
			return Class.GetHandle ("VNGenerateObjectnessBasedSaliencyImageRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			// Unlike the lookup above, this line never touches the class name; the managed type is
			// fixed at compile time.
			return new VNGenerateObjectnessBasedSaliencyImageRequest (handle);
		}
	}
	/// <summary>
	/// From here on, each proxy repeats the same shape with a different class name. A maintainer
	/// adding a type copies one block and changes the name in all four places: the attribute, the
	/// class, the literal and the constructor.
	/// </summary>
	[VNGenerateOpticalFlowRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNGenerateOpticalFlowRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			// The lookup runs on every call with no caching in this code, so repeated calls cost
			// one name lookup each.
			return Class.GetHandle ("VNGenerateOpticalFlowRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNGenerateOpticalFlowRequest (handle);
		}
	}
	/// <summary>
	/// The attribute line names the proxy class itself, not the wrapped type, so it must be renamed
	/// together with the class declaration beneath it.
	/// </summary>
	[VNGeneratePersonInstanceMaskRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNGeneratePersonInstanceMaskRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			// The ref flag is set before this lookup in every proxy here, so callers can rely on
			// created being false on return regardless of which proxy they hold.
			return Class.GetHandle ("VNGeneratePersonInstanceMaskRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			// The wrapped type appears only in this constructor call, so this is the single place
			// that decides which managed class represents a native object handed to this proxy.
			return new VNGeneratePersonInstanceMaskRequest (handle);
		}
	}
	/// <summary>
	/// The proxy stays paired with its class only if the name in the attribute, class declaration,
	/// literal and constructor all move together.
	/// </summary>
	[VNGeneratePersonSegmentationRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNGeneratePersonSegmentationRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			// The return value passes through unchanged, so whatever Class.GetHandle reports for a
			// class it cannot find is exactly what the caller sees.
			return Class.GetHandle ("VNGeneratePersonSegmentationRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNGeneratePersonSegmentationRequest (handle);
		}
	}
	/// <summary>
	/// The wrapped type here is not a request or observation by its name, yet the proxy shape is
	/// identical. The mapping code treats every wrapped class the same way, whatever role its name
	/// suggests.
	/// </summary>
	[VNGeometryUtils_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNGeometryUtils_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			// Example: the literal "VNGeometryUtils" is short, but it is still matched in full and
			// with case; a prefix such as "VNGeometry" would not resolve to this class.
			return Class.GetHandle ("VNGeometryUtils");
		}
		public override NSObject CreateObject (nint handle)
		{
			// Nothing here checks that the handle actually belongs to this class; the mapping
			// trusts the caller to pass a handle of the matching kind.
			return new VNGeometryUtils (handle);
		}
	}
	/// <summary>
	/// Each proxy is public, so code outside this file can construct one directly and call both
	/// members without going through attribute lookup.
	/// </summary>
	[VNHomographicImageRegistrationRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNHomographicImageRegistrationRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			// The proxies in this namespace appear in ordinal order of their native names, so a
			// new Vision type keeps that order by being placed by its name.
			return Class.GetHandle ("VNHomographicImageRegistrationRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNHomographicImageRegistrationRequest (handle);
		}
	}
	/// <summary>
	/// As with every proxy here, GetClassHandle and CreateObject are independent: either can be
	/// called first, and neither relies on the other having run.
	/// </summary>
	[VNHorizonObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNHorizonObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNHorizonObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNHorizonObservation (handle);
		}
	}
	/// <summary>
	/// Digits inside a name, as in "3D", are part of the exact key passed to the lookup and must
	/// not be dropped or moved.
	/// </summary>
	[VNHumanBodyPose3DObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNHumanBodyPose3DObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNHumanBodyPose3DObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			// The nint passed here is the same kind of value GetClassHandle returns, but the two
			// mean different things: this one is an object handle, while GetClassHandle returns a
			// class handle.
			return new VNHumanBodyPose3DObservation (handle);
		}
	}
	[VNHumanBodyPoseObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNHumanBodyPoseObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNHumanBodyPoseObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNHumanBodyPoseObservation (handle);
		}
	}
	/// <summary>
	/// The name mixes "Point3D" at the end with "HumanBody" in front; the literal must keep both
	/// parts in exactly this order.
	/// </summary>
	[VNHumanBodyRecognizedPoint3D_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNHumanBodyRecognizedPoint3D_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNHumanBodyRecognizedPoint3D");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNHumanBodyRecognizedPoint3D (handle);
		}
	}
	/// <summary>
	/// The wrapper constructor is the only code run per object in this proxy; no setup or lookup
	/// happens before it.
	/// </summary>
	[VNHumanHandPoseObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNHumanHandPoseObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNHumanHandPoseObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNHumanHandPoseObservation (handle);
		}
	}
	/// <summary>
	/// The proxy for a type whose name has no request or observation suffix still follows the same
	/// rule: literal equals type name.
	/// </summary>
	[VNHumanObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNHumanObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNHumanObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNHumanObservation (handle);
		}
	}
	/// <summary>
	/// Adding a proxy needs no change anywhere else in this file, since no proxy refers to another.
	/// </summary>
	[VNImageAestheticsScoresObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNImageAestheticsScoresObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNImageAestheticsScoresObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNImageAestheticsScoresObservation (handle);
		}
	}
	/// <summary>
	/// Class.GetHandle is called fresh on each call rather than stored in a field, so a class that
	/// becomes available later is found by a later call.
	/// </summary>
	[VNImageAlignmentObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNImageAlignmentObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNImageAlignmentObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNImageAlignmentObservation (handle);
		}
	}
	/// <summary>
	/// The wrapped types include both broad names, such as this one, and narrower ones elsewhere in
	/// the file. Each proxy still builds only its own exact type, never a subclass chosen at run
	/// time.
	/// </summary>
	[VNImageBasedRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNImageBasedRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNImageBasedRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNImageBasedRequest (handle);
		}
	}
	/// <summary>
	/// The lookup key here is the longest kind of compound name in the file; a single missing
	/// letter in it would fail the exact match.
	/// </summary>
	[VNImageHomographicAlignmentObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNImageHomographicAlignmentObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNImageHomographicAlignmentObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNImageHomographicAlignmentObservation (handle);
		}
	}
	/// <summary>
	/// The mapping goes one way per method: name to class handle, and object handle to managed
	/// wrapper. No method here returns a name from a handle.
	/// </summary>
	[VNImageRegistrationRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNImageRegistrationRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNImageRegistrationRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNImageRegistrationRequest (handle);
		}
	}
	/// <summary>
	/// The wrapped type here is built from a handle like every other; the proxy makes no
	/// distinction by what the wrapped class does.
	/// </summary>
	[VNImageRequestHandler_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNImageRequestHandler_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNImageRequestHandler");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNImageRequestHandler (handle);
		}
	}
	/// <summary>
	/// Sealed with no fields, so an instance created through attribute lookup and one created with
	/// new behave identically.
	/// </summary>
	[VNImageTranslationAlignmentObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNImageTranslationAlignmentObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNImageTranslationAlignmentObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNImageTranslationAlignmentObservation (handle);
		}
	}
	/// <summary>
	/// The literal and the constructed type both read VNInstanceMaskObservation; keep them in step
	/// when renaming.
	/// </summary>
	[VNInstanceMaskObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNInstanceMaskObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNInstanceMaskObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNInstanceMaskObservation (handle);
		}
	}
	/// <summary>
	/// This proxy names the broadest observation type in the file. Wrapping any handle here yields
	/// that base type only, never a more specific observation class.
	/// </summary>
	[VNObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNObservation (handle);
		}
	}
	/// <summary>
	/// CreateObject returns the new object as NSObject, so the static type callers see is the same
	/// for every proxy in the file.
	/// </summary>
	[VNPixelBufferObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNPixelBufferObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNPixelBufferObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNPixelBufferObservation (handle);
		}
	}
	/// <summary>
	/// Example: "VNPoint" and "VNPoint3D" differ only by the suffix, and exact matching keeps the
	/// two proxies from resolving to each other's class.
	/// </summary>
	[VNPoint_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNPoint_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNPoint");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNPoint (handle);
		}
	}
	/// <summary>
	/// The three-dimensional variant keeps its own proxy; no proxy here covers more than one native
	/// class.
	/// </summary>
	[VNPoint3D_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNPoint3D_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNPoint3D");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNPoint3D (handle);
		}
	}
	/// <summary>
	/// The constructor call follows the literal name exactly, so the managed and native names agree
	/// without any translation step.
	/// </summary>
	[VNRecognizeAnimalsRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNRecognizeAnimalsRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNRecognizeAnimalsRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNRecognizeAnimalsRequest (handle);
		}
	}
	/// <summary>
	/// Note the word order "RecognizedObjectObservation" versus "RecognizeAnimalsRequest" nearby;
	/// each literal is copied from its own type, not built from a shared pattern.
	/// </summary>
	[VNRecognizedObjectObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNRecognizedObjectObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNRecognizedObjectObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNRecognizedObjectObservation (handle);
		}
	}
	/// <summary>
	/// The ref parameter on GetClassHandle means the caller must pass an assignable bool variable,
	/// even though this proxy only writes to it.
	/// </summary>
	[VNRecognizedPoint_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNRecognizedPoint_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNRecognizedPoint");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNRecognizedPoint (handle);
		}
	}
	/// <summary>
	/// Name lookups in this file are all plain string literals, so a rename shows up only in these
	/// strings and the type names, not in any generated table.
	/// </summary>
	[VNRecognizedPoint3D_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNRecognizedPoint3D_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNRecognizedPoint3D");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNRecognizedPoint3D (handle);
		}
	}
	/// <summary>
	/// The plural "Points3D" in this literal differs from the singular "Point3D" in the proxy
	/// above. Both must stay exactly as written to keep resolving to distinct classes.
	/// </summary>
	[VNRecognizedPoints3DObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNRecognizedPoints3DObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNRecognizedPoints3DObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNRecognizedPoints3DObservation (handle);
		}
	}
	/// <summary>
	/// Same plural form without the "3D" suffix; it pairs with the type built in its CreateObject
	/// below.
	/// </summary>
	[VNRecognizedPointsObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNRecognizedPointsObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNRecognizedPointsObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNRecognizedPointsObservation (handle);
		}
	}
	/// <summary>
	/// A handle passed to CreateObject here becomes a VNRecognizedText wrapper. Passing a handle to
	/// a text observation instead would wrap it under the wrong type, since nothing checks the
	/// class.
	/// </summary>
	[VNRecognizedText_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNRecognizedText_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNRecognizedText");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNRecognizedText (handle);
		}
	}
	/// <summary>
	/// Observation and request proxies are interleaved in ordinal order rather than grouped by
	/// role.
	/// </summary>
	[VNRecognizedTextObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNRecognizedTextObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNRecognizedTextObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNRecognizedTextObservation (handle);
		}
	}
	/// <summary>
	/// Ordinal order places "RecognizeText" after "RecognizedText" here, because uppercase T sorts
	/// before lowercase d.
	/// </summary>
	[VNRecognizeTextRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNRecognizeTextRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNRecognizeTextRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNRecognizeTextRequest (handle);
		}
	}
	/// <summary>
	/// Each proxy in the file repeats this pattern, so any change to the base contract would have
	/// to be made in every block.
	/// </summary>
	[VNRectangleObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNRectangleObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNRectangleObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNRectangleObservation (handle);
		}
	}
	/// <summary>
	/// This proxy names the broadest request type. As with the base observation proxy, it always
	/// builds that base type, whatever the native object's real class is.
	/// </summary>
	[VNRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNRequest (handle);
		}
	}
	/// <summary>
	/// The lookup depends only on the literal, never on the instance, so any two instances of this
	/// proxy return the same result when called under the same runtime state.
	/// </summary>
	[VNSaliencyImageObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNSaliencyImageObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNSaliencyImageObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNSaliencyImageObservation (handle);
		}
	}
	/// <summary>
	/// The handler types have proxies just like requests and observations, so the mapping applies
	/// uniformly across every wrapped kind in this namespace.
	/// </summary>
	[VNSequenceRequestHandler_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNSequenceRequestHandler_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNSequenceRequestHandler");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNSequenceRequestHandler (handle);
		}
	}
	/// <summary>
	/// Changing the base class of these proxies would change the signatures they override; both
	/// members must keep matching NSObjectProxyAttribute.
	/// </summary>
	[VNStatefulRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNStatefulRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNStatefulRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNStatefulRequest (handle);
		}
	}
	/// <summary>
	/// The proxy uses no other member of its base beyond the two overrides, so its behavior is
	/// fully visible in this block.
	/// </summary>
	[VNTargetedImageRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNTargetedImageRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNTargetedImageRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNTargetedImageRequest (handle);
		}
	}
	/// <summary>
	/// Two text-related proxies exist with different literals. Each resolves only its own exact
	/// name, so they never share a class handle.
	/// </summary>
	[VNTextObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNTextObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNTextObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNTextObservation (handle);
		}
	}
	/// <summary>
	/// Longer tracking names follow the same exact-copy rule; a tracking proxy and the non-tracking
	/// one with a similar name stay separate.
	/// </summary>
	[VNTrackHomographicImageRegistrationRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNTrackHomographicImageRegistrationRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNTrackHomographicImageRegistrationRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNTrackHomographicImageRegistrationRequest (handle);
		}
	}
	/// <summary>
	/// Ordinal sorting puts "TrackHomographic" before "Tracking", since uppercase H sorts before
	/// lowercase i; the file keeps that order.
	/// </summary>
	[VNTrackingRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNTrackingRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNTrackingRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNTrackingRequest (handle);
		}
	}
	/// <summary>
	/// CreateObject never calls base members, so wrapping depends only on the constructor of the
	/// named type.
	/// </summary>
	[VNTrackObjectRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNTrackObjectRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNTrackObjectRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNTrackObjectRequest (handle);
		}
	}
	/// <summary>
	/// The literal here must not be confused with the optical flow request proxy earlier in the
	/// file; each name resolves separately.
	/// </summary>
	[VNTrackOpticalFlowRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNTrackOpticalFlowRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNTrackOpticalFlowRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNTrackOpticalFlowRequest (handle);
		}
	}
	/// <summary>
	/// A proxy's attribute and class names stay in step: the attribute line always names its own
	/// enclosing class.
	/// </summary>
	[VNTrackRectangleRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNTrackRectangleRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNTrackRectangleRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNTrackRectangleRequest (handle);
		}
	}
	/// <summary>
	/// The translational tracking proxy follows the same four-name rule as its homographic
	/// counterpart above.
	/// </summary>
	[VNTrackTranslationalImageRegistrationRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNTrackTranslationalImageRegistrationRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNTrackTranslationalImageRegistrationRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNTrackTranslationalImageRegistrationRequest (handle);
		}
	}
	/// <summary>
	/// Because created is reset on every call, a caller that reuses one bool across many proxies
	/// still gets false from each.
	/// </summary>
	[VNTrajectoryObservation_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNTrajectoryObservation_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNTrajectoryObservation");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNTrajectoryObservation (handle);
		}
	}
	/// <summary>
	/// The order of proxies has no effect on lookups; sorting only helps a maintainer find a block.
	/// </summary>
	[VNTranslationalImageRegistrationRequest_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNTranslationalImageRegistrationRequest_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNTranslationalImageRegistrationRequest");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNTranslationalImageRegistrationRequest (handle);
		}
	}
	/// <summary>
	/// The short name "VNVector" is still an exact, case-sensitive key; no shortening or padding is
	/// applied.
	/// </summary>
	[VNVector_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNVector_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNVector");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNVector (handle);
		}
	}
	/// <summary>
	/// The video processor proxies that follow share the "VNVideoProcessor" prefix, but each passes
	/// its full name to the lookup.
	/// </summary>
	[VNVideoProcessor_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNVideoProcessor_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNVideoProcessor");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNVideoProcessor (handle);
		}
	}
	/// <summary>
	/// A proxy is needed for each cadence-named type separately; one proxy cannot serve a family of
	/// related classes.
	/// </summary>
	[VNVideoProcessorCadence_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNVideoProcessorCadence_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNVideoProcessorCadence");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNVideoProcessorCadence (handle);
		}
	}
	/// <summary>
	/// The frame-rate variant has its own literal and constructor; changing only one of them breaks
	/// the pairing for this type.
	/// </summary>
	[VNVideoProcessorFrameRateCadence_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNVideoProcessorFrameRateCadence_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNVideoProcessorFrameRateCadence");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNVideoProcessorFrameRateCadence (handle);
		}
	}
	/// <summary>
	/// Even long option-type names are copied verbatim into the literal; nothing derives them from
	/// the type at run time.
	/// </summary>
	[VNVideoProcessorRequestProcessingOptions_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNVideoProcessorRequestProcessingOptions_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNVideoProcessorRequestProcessingOptions");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNVideoProcessorRequestProcessingOptions (handle);
		}
	}
	/// <summary>
	/// Last Vision proxy; its block ends the namespace with no shared members after it.
	/// </summary>
	[VNVideoProcessorTimeIntervalCadence_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class VNVideoProcessorTimeIntervalCadence_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("VNVideoProcessorTimeIntervalCadence");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new VNVideoProcessorTimeIntervalCadence (handle);
		}
	}
}
namespace WebKit {
	/// <summary>
	/// Proxies in this namespace do not copy the type name: the managed prefix "Dom" maps to the
	/// native prefix "DOM", so here the managed DomAbstractView looks up "DOMAbstractView".
	/// </summary>
	[DomAbstractView_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class DomAbstractView_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			// The literal's case differs from the managed type's, so generating it from the type
			// name would give "DomAbstractView" and fail the case-sensitive lookup.
			return Class.GetHandle ("DOMAbstractView");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new DomAbstractView (handle);
		}
	}
	/// <summary>
	/// Worked mapping: managed DomAttr, native "DOMAttr". Only the first three letters change case;
	/// the rest is copied.
	/// </summary>
	[DomAttr_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class DomAttr_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("DOMAttr");
		}
		public override NSObject CreateObject (nint handle)
		{
			// The constructor uses the managed spelling while the lookup above uses the native
			// spelling. Both must change together if either name is renamed.
			return new DomAttr (handle);
		}
	}
	/// <summary>
	/// Same rule: managed DomBlob maps to native "DOMBlob"; the pairing is fixed by hand in each
	/// block.
	/// </summary>
	[DomBlob_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class DomBlob_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			return Class.GetHandle ("DOMBlob");
		}
		public override NSObject CreateObject (nint handle)
		{
			return new DomBlob (handle);
		}
	}
	/// <summary>
	/// Here the mapping changes case twice: managed DomCDataSection maps to native
	/// "DOMCDATASection", so both "Dom" and "Data" differ from the literal.
	/// </summary>
	[DomCDataSection_Proxy]
	[SuppressMessage ("Style", "IDE1006", Justification = "generated code")]
	public sealed class DomCDataSection_Proxy : NSObjectProxyAttribute {
		public override nint GetClassHandle (ref bool created)
		{
			created = false;
			// Copying the managed name here would produce "DOMCDataSection" even after fixing the
			// prefix; the literal must keep "CDATA" in uppercase to match.
			return Class.GetHandle ("DOMCDATASection");
		}
		public override NSObject CreateObject (nint handle)
		{
			// The wrapper is built with the managed spelling DomCDataSection. This is the only
			// place in this block where that spelling appears besides the attribute and class
			// names.
			return new DomCDataSection (handle);
		}
	}
}
