/*
 * Maps native Objective-C classes and protocols from several Apple frameworks to managed types,
 * with one sealed attribute class per native type. The classes derived from NSObjectProxyAttribute
 * each pair a by-name class lookup through ObjCRuntime.Class.GetHandle with a factory that wraps a
 * raw native pointer in the matching managed type. The classes derived from ProtocolProxyAttribute
 * instead report a native protocol name and build a wrapper from a pointer and a boolean, which
 * they pass through unchanged. No class declares fields, so instances share no state and their
 * methods can be called in any order.
 */
namespace iTunesLibrary {

	/// <summary>
	/// Each class here carries its own type as an attribute. Applying [ITLibMediaItem_Proxy] calls
	/// the empty public constructor below, so that constructor has to stay public and parameterless
	/// for the attribute usage to compile.
	/// </summary>
	[ITLibMediaItem_Proxy]
	sealed public class ITLibMediaItem_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public ITLibMediaItem_Proxy ()
		{
		}

		/// <summary>
		/// Wraps the native pointer v in a new ITLibMediaItem. Nothing is cached here, so two calls
		/// with the same pointer give two distinct managed objects.
		/// </summary>
		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new ITLibMediaItem (v);
		}

		/// <summary>
		/// Fills the caller's flag and returns the native class handle. The two results are
		/// independent: the flag does not depend on whether the lookup succeeds.
		/// </summary>
		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			// The flag is overwritten unconditionally, so whatever value the caller passed in is
			// discarded. Every GetClassHandle in this file does the same.
			v = false;
			// The lookup is by string at call time. The name must match the Objective-C class name
			// exactly, because a typo still compiles and only shows up when the lookup runs.
			return global::ObjCRuntime.Class.GetHandle ("ITLibMediaItem");
		}
	}

	/// <summary>
	/// This proxy follows the same pattern as the one above, for the video-info type. Only the
	/// constructed type and the looked-up name differ.
	/// </summary>
	[ITLibMediaItemVideoInfo_Proxy]
	sealed public class ITLibMediaItemVideoInfo_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public ITLibMediaItemVideoInfo_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			// Constructs the managed video-info wrapper around v. The pointer reaches the
			// constructor untouched, with no check in this method.
			return new ITLibMediaItemVideoInfo (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("ITLibMediaItemVideoInfo");
		}
	}

	/// <summary>
	/// This is the playlist proxy. The managed type name and the native class name are identical,
	/// so a rename on either side must update the string at the lookup below.
	/// </summary>
	[ITLibPlaylist_Proxy]
	sealed public class ITLibPlaylist_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public ITLibPlaylist_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new ITLibPlaylist (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("ITLibPlaylist");
		}
	}

	/// <summary>
	/// This is the library proxy, the last entry for this framework.
	/// </summary>
	[ITLibrary_Proxy]
	sealed public class ITLibrary_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public ITLibrary_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			// The managed ITLibrary is built from v alone. The proxy supplies no other state.
			return new ITLibrary (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("ITLibrary");
		}
	}
}

namespace JavaScriptCore {

	/// <summary>
	/// This is a protocol proxy, so it has no class handle to look up. It supplies only the
	/// protocol name and a factory that builds a wrapper.
	/// </summary>
	[IJSExport_Proxy]
	sealed public class IJSExport_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IJSExport_Proxy ()
		{
		}

		/// <summary>
		/// Returns the native protocol name. The managed interface name adds a leading I (IJSExport
		/// against "JSExport"), so the string cannot be derived by trimming the type name without
		/// that rule.
		/// </summary>
		public override string GetProtocolName ()
		{
			return "JSExport";
		}

		/// <summary>
		/// Hands both v and w straight to JSExportWrapper. This method reads neither value, so
		/// their meaning is set entirely by the wrapper's constructor.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			return new JSExportWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the class proxy for the JavaScript context type, a plain pairing of constructor and
	/// class name.
	/// </summary>
	[JSContext_Proxy]
	sealed public class JSContext_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public JSContext_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new JSContext (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("JSContext");
		}
	}

	/// <summary>
	/// JSExport has both a protocol proxy above and this class proxy. They are separate attribute
	/// types, and the two lookups use different strings.
	/// </summary>
	[JSExport_Proxy]
	sealed public class JSExport_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public JSExport_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			// Builds the managed JSExport class wrapper, not the protocol wrapper that
			// IJSExport_Proxy creates.
			return new JSExport (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// Unlike most lookups here, this name is not the bare managed type name. It carries a
			// namespaced prefix, so this string alone decides which native class is found, and
			// renaming the C# type or namespace does not change it.
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__JavaScriptCore_JSExport");
		}
	}

	/// <summary>
	/// This is the class proxy for the managed-value type. It follows the same
	/// constructor-and-lookup pattern as its neighbours.
	/// </summary>
	[JSManagedValue_Proxy]
	sealed public class JSManagedValue_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public JSManagedValue_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new JSManagedValue (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("JSManagedValue");
		}
	}

	/// <summary>
	/// This is the class proxy for JSValue, with the same shape as the JSContext proxy.
	/// </summary>
	[JSValue_Proxy]
	sealed public class JSValue_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public JSValue_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new JSValue (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("JSValue");
		}
	}

	/// <summary>
	/// This is the virtual-machine proxy, the last JavaScriptCore entry.
	/// </summary>
	[JSVirtualMachine_Proxy]
	sealed public class JSVirtualMachine_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public JSVirtualMachine_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			// A new JSVirtualMachine wrapper is made on each call.
			return new JSVirtualMachine (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("JSVirtualMachine");
		}
	}
}

namespace LinkPresentation {

	/// <summary>
	/// This is the first LinkPresentation proxy. Its three entries differ only in the managed type
	/// constructed and the class name looked up.
	/// </summary>
	[LPLinkMetadata_Proxy]
	sealed public class LPLinkMetadata_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LPLinkMetadata_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			// Wraps v as link metadata. No other arguments reach the constructor.
			return new LPLinkMetadata (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LPLinkMetadata");
		}
	}

	/// <summary>
	/// This is the proxy for the link view type.
	/// </summary>
	[LPLinkView_Proxy]
	sealed public class LPLinkView_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LPLinkView_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LPLinkView (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// The native view class is resolved by exact name. A mismatch here still compiles.
			return global::ObjCRuntime.Class.GetHandle ("LPLinkView");
		}
	}

	/// <summary>
	/// This is the metadata-provider proxy, closing the LinkPresentation group.
	/// </summary>
	[LPMetadataProvider_Proxy]
	sealed public class LPMetadataProvider_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LPMetadataProvider_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LPMetadataProvider (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LPMetadataProvider");
		}
	}
}

namespace LocalAuthentication {

	/// <summary>
	/// This is a protocol proxy for the environment observer. A separate class proxy,
	/// LAEnvironmentObserver_Proxy, appears further down and uses a different lookup string.
	/// </summary>
	[ILAEnvironmentObserver_Proxy]
	sealed public class ILAEnvironmentObserver_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public ILAEnvironmentObserver_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			// The protocol name is the bare native name, without the prefix that the matching
			// class lookup below uses.
			return "LAEnvironmentObserver";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			// Forwards v and w unchanged to the observer wrapper.
			return new LAEnvironmentObserverWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the first LocalAuthentication class proxy. Those that follow, through LASecret,
	/// repeat its shape, except that LAEnvironmentObserver looks up a prefixed name rather than its
	/// bare type name.
	/// </summary>
	[LAAuthenticationRequirement_Proxy]
	sealed public class LAAuthenticationRequirement_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LAAuthenticationRequirement_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			// Builds the requirement wrapper from the pointer alone.
			return new LAAuthenticationRequirement (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LAAuthenticationRequirement");
		}
	}

	/// <summary>
	/// This is the biometry-fallback requirement proxy.
	/// </summary>
	[LABiometryFallbackRequirement_Proxy]
	sealed public class LABiometryFallbackRequirement_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LABiometryFallbackRequirement_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LABiometryFallbackRequirement (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LABiometryFallbackRequirement");
		}
	}

	/// <summary>
	/// This is the class proxy for the authentication context.
	/// </summary>
	[LAContext_Proxy]
	sealed public class LAContext_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LAContext_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			// A fresh LAContext wrapper is created per call, so identity comparisons between
			// results of separate calls see different objects.
			return new LAContext (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LAContext");
		}
	}

	/// <summary>
	/// This is the domain-state proxy. Its biometry and companion variants follow as separate
	/// proxies with their own names.
	/// </summary>
	[LADomainState_Proxy]
	sealed public class LADomainState_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LADomainState_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LADomainState (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LADomainState");
		}
	}

	/// <summary>
	/// This is the biometry domain-state proxy. Its class name extends LADomainState's and must be
	/// spelled out in full.
	/// </summary>
	[LADomainStateBiometry_Proxy]
	sealed public class LADomainStateBiometry_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LADomainStateBiometry_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LADomainStateBiometry (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LADomainStateBiometry");
		}
	}

	/// <summary>
	/// This is the companion domain-state proxy.
	/// </summary>
	[LADomainStateCompanion_Proxy]
	sealed public class LADomainStateCompanion_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LADomainStateCompanion_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LADomainStateCompanion (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LADomainStateCompanion");
		}
	}

	/// <summary>
	/// This is the environment proxy. Its mechanism types follow, one proxy each.
	/// </summary>
	[LAEnvironment_Proxy]
	sealed public class LAEnvironment_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LAEnvironment_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LAEnvironment (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LAEnvironment");
		}
	}

	/// <summary>
	/// This is the base mechanism proxy. Each specific mechanism below has its own entry rather
	/// than sharing this one.
	/// </summary>
	[LAEnvironmentMechanism_Proxy]
	sealed public class LAEnvironmentMechanism_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LAEnvironmentMechanism_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LAEnvironmentMechanism (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LAEnvironmentMechanism");
		}
	}

	/// <summary>
	/// This is the biometry mechanism proxy.
	/// </summary>
	[LAEnvironmentMechanismBiometry_Proxy]
	sealed public class LAEnvironmentMechanismBiometry_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LAEnvironmentMechanismBiometry_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LAEnvironmentMechanismBiometry (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LAEnvironmentMechanismBiometry");
		}
	}

	/// <summary>
	/// This is the companion mechanism proxy.
	/// </summary>
	[LAEnvironmentMechanismCompanion_Proxy]
	sealed public class LAEnvironmentMechanismCompanion_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LAEnvironmentMechanismCompanion_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LAEnvironmentMechanismCompanion (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LAEnvironmentMechanismCompanion");
		}
	}

	/// <summary>
	/// This is the user-password mechanism proxy.
	/// </summary>
	[LAEnvironmentMechanismUserPassword_Proxy]
	sealed public class LAEnvironmentMechanismUserPassword_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LAEnvironmentMechanismUserPassword_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LAEnvironmentMechanismUserPassword (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LAEnvironmentMechanismUserPassword");
		}
	}

	/// <summary>
	/// This is the class proxy for the environment observer, distinct from the protocol proxy
	/// ILAEnvironmentObserver_Proxy above.
	/// </summary>
	[LAEnvironmentObserver_Proxy]
	sealed public class LAEnvironmentObserver_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LAEnvironmentObserver_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			// Builds the managed LAEnvironmentObserver class wrapper, not
			// LAEnvironmentObserverWrapper.
			return new LAEnvironmentObserver (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// Like the JSExport lookup, this string is not the managed type name. It carries a
			// namespaced prefix, so it must be kept exactly as written.
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__LocalAuthentication_LAEnvironmentObserver");
		}
	}

	/// <summary>
	/// This is the environment-state proxy.
	/// </summary>
	[LAEnvironmentState_Proxy]
	sealed public class LAEnvironmentState_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LAEnvironmentState_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LAEnvironmentState (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LAEnvironmentState");
		}
	}

	/// <summary>
	/// This is the persisted-right proxy.
	/// </summary>
	[LAPersistedRight_Proxy]
	sealed public class LAPersistedRight_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LAPersistedRight_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LAPersistedRight (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LAPersistedRight");
		}
	}

	/// <summary>
	/// This is the private-key proxy. Its lookup and constructor mirror the public-key entry below.
	/// </summary>
	[LAPrivateKey_Proxy]
	sealed public class LAPrivateKey_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LAPrivateKey_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LAPrivateKey (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LAPrivateKey");
		}
	}

	/// <summary>
	/// This is the public-key proxy.
	/// </summary>
	[LAPublicKey_Proxy]
	sealed public class LAPublicKey_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LAPublicKey_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LAPublicKey (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LAPublicKey");
		}
	}

	/// <summary>
	/// This is the right proxy. The right store and secret entries follow.
	/// </summary>
	[LARight_Proxy]
	sealed public class LARight_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LARight_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LARight (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LARight");
		}
	}

	/// <summary>
	/// This is the right-store proxy.
	/// </summary>
	[LARightStore_Proxy]
	sealed public class LARightStore_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LARightStore_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LARightStore (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LARightStore");
		}
	}

	/// <summary>
	/// This is the secret proxy, the last LocalAuthentication entry.
	/// </summary>
	[LASecret_Proxy]
	sealed public class LASecret_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LASecret_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			// Wraps v as an LASecret with no further handling here.
			return new LASecret (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("LASecret");
		}
	}
}

namespace LocalAuthenticationEmbeddedUI {

	/// <summary>
	/// This is the sole proxy in this namespace, for the embedded authentication view.
	/// </summary>
	[LAAuthenticationView_Proxy]
	sealed public class LAAuthenticationView_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public LAAuthenticationView_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new LAAuthenticationView (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// Resolves the view class by its exact native name.
			return global::ObjCRuntime.Class.GetHandle ("LAAuthenticationView");
		}
	}

}

namespace MailKit {

	/// <summary>
	/// This is the first of seven MailKit protocol proxies. Each one pairs a protocol name with a
	/// wrapper factory that takes the pointer and the flag.
	/// </summary>
	[IMEComposeSessionHandler_Proxy]
	sealed public class IMEComposeSessionHandler_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMEComposeSessionHandler_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			// The native name drops the managed interface's leading I.
			return "MEComposeSessionHandler";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			// Both arguments go to the wrapper unchanged and unread.
			return new MEComposeSessionHandlerWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the protocol proxy for the content blocker.
	/// </summary>
	[IMEContentBlocker_Proxy]
	sealed public class IMEContentBlocker_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMEContentBlocker_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			return "MEContentBlocker";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			return new MEContentBlockerWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the protocol proxy for the mail extension. Its string is the shortest protocol name
	/// in this group.
	/// </summary>
	[IMEExtension_Proxy]
	sealed public class IMEExtension_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMEExtension_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			return "MEExtension";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			return new MEExtensionWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the protocol proxy for the message action handler.
	/// </summary>
	[IMEMessageActionHandler_Proxy]
	sealed public class IMEMessageActionHandler_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMEMessageActionHandler_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			return "MEMessageActionHandler";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			return new MEMessageActionHandlerWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the protocol proxy for the decoder. The encoder entry below mirrors it.
	/// </summary>
	[IMEMessageDecoder_Proxy]
	sealed public class IMEMessageDecoder_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMEMessageDecoder_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			return "MEMessageDecoder";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			return new MEMessageDecoderWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the protocol proxy for the encoder.
	/// </summary>
	[IMEMessageEncoder_Proxy]
	sealed public class IMEMessageEncoder_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMEMessageEncoder_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			return "MEMessageEncoder";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			return new MEMessageEncoderWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the protocol proxy for the security handler, the last MailKit protocol entry.
	/// </summary>
	[IMEMessageSecurityHandler_Proxy]
	sealed public class IMEMessageSecurityHandler_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMEMessageSecurityHandler_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			return "MEMessageSecurityHandler";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			// Builds the security-handler wrapper from v and w as given.
			return new MEMessageSecurityHandlerWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the first MailKit class proxy. The class proxies from here to the end of the
	/// namespace each look up their bare type name.
	/// </summary>
	[MEAddressAnnotation_Proxy]
	sealed public class MEAddressAnnotation_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEAddressAnnotation_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEAddressAnnotation (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEAddressAnnotation");
		}
	}

	/// <summary>
	/// This is the compose-context proxy.
	/// </summary>
	[MEComposeContext_Proxy]
	sealed public class MEComposeContext_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEComposeContext_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEComposeContext (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEComposeContext");
		}
	}

	/// <summary>
	/// This is the compose-session proxy, paired with the compose-session handler protocol above
	/// only by naming. The code does not link the two.
	/// </summary>
	[MEComposeSession_Proxy]
	sealed public class MEComposeSession_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEComposeSession_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEComposeSession (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEComposeSession");
		}
	}

	/// <summary>
	/// This is the decoded-message proxy. The banner type has its own entry next.
	/// </summary>
	[MEDecodedMessage_Proxy]
	sealed public class MEDecodedMessage_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEDecodedMessage_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEDecodedMessage (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEDecodedMessage");
		}
	}

	/// <summary>
	/// This is the decoded-message banner proxy.
	/// </summary>
	[MEDecodedMessageBanner_Proxy]
	sealed public class MEDecodedMessageBanner_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEDecodedMessageBanner_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEDecodedMessageBanner (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEDecodedMessageBanner");
		}
	}

	/// <summary>
	/// This is the email-address proxy.
	/// </summary>
	[MEEmailAddress_Proxy]
	sealed public class MEEmailAddress_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEEmailAddress_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEEmailAddress (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEEmailAddress");
		}
	}

	/// <summary>
	/// This is the encoded outgoing message proxy.
	/// </summary>
	[MEEncodedOutgoingMessage_Proxy]
	sealed public class MEEncodedOutgoingMessage_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEEncodedOutgoingMessage_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEEncodedOutgoingMessage (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEEncodedOutgoingMessage");
		}
	}

	/// <summary>
	/// This is the extension-manager proxy.
	/// </summary>
	[MEExtensionManager_Proxy]
	sealed public class MEExtensionManager_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEExtensionManager_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEExtensionManager (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEExtensionManager");
		}
	}

	/// <summary>
	/// This is the extension view-controller proxy.
	/// </summary>
	[MEExtensionViewController_Proxy]
	sealed public class MEExtensionViewController_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEExtensionViewController_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEExtensionViewController (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEExtensionViewController");
		}
	}

	/// <summary>
	/// This is the message proxy.
	/// </summary>
	[MEMessage_Proxy]
	sealed public class MEMessage_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEMessage_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEMessage (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEMessage");
		}
	}

	/// <summary>
	/// This is the message-action proxy. The decision type follows separately.
	/// </summary>
	[MEMessageAction_Proxy]
	sealed public class MEMessageAction_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEMessageAction_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEMessageAction (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEMessageAction");
		}
	}

	/// <summary>
	/// This is the message-action decision proxy.
	/// </summary>
	[MEMessageActionDecision_Proxy]
	sealed public class MEMessageActionDecision_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEMessageActionDecision_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEMessageActionDecision (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEMessageActionDecision");
		}
	}

	/// <summary>
	/// This is the encoding-result proxy.
	/// </summary>
	[MEMessageEncodingResult_Proxy]
	sealed public class MEMessageEncodingResult_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEMessageEncodingResult_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEMessageEncodingResult (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEMessageEncodingResult");
		}
	}

	/// <summary>
	/// This is the security-information proxy.
	/// </summary>
	[MEMessageSecurityInformation_Proxy]
	sealed public class MEMessageSecurityInformation_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEMessageSecurityInformation_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEMessageSecurityInformation (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEMessageSecurityInformation");
		}
	}

	/// <summary>
	/// This is the message-signer proxy.
	/// </summary>
	[MEMessageSigner_Proxy]
	sealed public class MEMessageSigner_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEMessageSigner_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MEMessageSigner (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEMessageSigner");
		}
	}

	/// <summary>
	/// This is the outgoing encoding-status proxy, the last MailKit entry.
	/// </summary>
	[MEOutgoingMessageEncodingStatus_Proxy]
	sealed public class MEOutgoingMessageEncodingStatus_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MEOutgoingMessageEncodingStatus_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			// Wraps v in a new status object.
			return new MEOutgoingMessageEncodingStatus (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("MEOutgoingMessageEncodingStatus");
		}
	}

}

namespace MapKit {

	/// <summary>
	/// This is the first of six MapKit protocol proxies.
	/// </summary>
	[IMKAnnotation_Proxy]
	sealed public class IMKAnnotation_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMKAnnotation_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			// The name matches the interface name minus its I.
			return "MKAnnotation";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			return new MKAnnotationWrapper (v, w);
		}
	}

	/// <summary>
	/// This proxy shows why each protocol name is a literal. The managed name is IMKGeoJsonObject,
	/// but the native protocol is spelled with upper-case JSON.
	/// </summary>
	[IMKGeoJsonObject_Proxy]
	sealed public class IMKGeoJsonObject_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMKGeoJsonObject_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			return "MKGeoJSONObject";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			// The wrapper type keeps the managed casing (MKGeoJsonObjectWrapper), unlike the
			// protocol string above.
			return new MKGeoJsonObjectWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the protocol proxy for the search-completer delegate.
	/// </summary>
	[IMKLocalSearchCompleterDelegate_Proxy]
	sealed public class IMKLocalSearchCompleterDelegate_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMKLocalSearchCompleterDelegate_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			return "MKLocalSearchCompleterDelegate";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			return new MKLocalSearchCompleterDelegateWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the protocol proxy for the look-around view controller delegate.
	/// </summary>
	[IMKLookAroundViewControllerDelegate_Proxy]
	sealed public class IMKLookAroundViewControllerDelegate_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMKLookAroundViewControllerDelegate_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			return "MKLookAroundViewControllerDelegate";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			return new MKLookAroundViewControllerDelegateWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the protocol proxy for the map-item detail delegate.
	/// </summary>
	[IMKMapItemDetailViewControllerDelegate_Proxy]
	sealed public class IMKMapItemDetailViewControllerDelegate_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMKMapItemDetailViewControllerDelegate_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			return "MKMapItemDetailViewControllerDelegate";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			return new MKMapItemDetailViewControllerDelegateWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the protocol proxy for the map view delegate.
	/// </summary>
	[IMKMapViewDelegate_Proxy]
	sealed public class IMKMapViewDelegate_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMKMapViewDelegate_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			return "MKMapViewDelegate";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			return new MKMapViewDelegateWrapper (v, w);
		}
	}

	/// <summary>
	/// This is the protocol proxy for the overlay.
	/// </summary>
	[IMKOverlay_Proxy]
	sealed public class IMKOverlay_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public IMKOverlay_Proxy ()
		{
		}

		public override string GetProtocolName ()
		{
			return "MKOverlay";
		}

		public override global::ObjCRuntime.INativeObject CreateObject (global::System.IntPtr v, bool w)
		{
			// Creates the overlay wrapper from the pointer and the flag.
			return new MKOverlayWrapper (v, w);
		}
	}

	/// <summary>
	/// This is a class proxy for the address type. Only it and the filter proxy follow the protocol
	/// entries in this namespace.
	/// </summary>
	[MKAddress_Proxy]
	sealed public class MKAddress_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MKAddress_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			return new MKAddress (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// The lookup uses the bare type name, as in all MapKit class entries.
			return global::ObjCRuntime.Class.GetHandle ("MKAddress");
		}
	}

	/// <summary>
	/// This is the address-filter proxy, the final entry.
	/// </summary>
	[MKAddressFilter_Proxy]
	sealed public class MKAddressFilter_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public MKAddressFilter_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (global::System.IntPtr v)
		{
			// Builds the filter wrapper around v.
			return new MKAddressFilter (v);
		}

		public override global::System.IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// Resolves the filter class by exact name. The flag was already cleared on the line
			// above.
			return global::ObjCRuntime.Class.GetHandle ("MKAddressFilter");
		}
	}
}
