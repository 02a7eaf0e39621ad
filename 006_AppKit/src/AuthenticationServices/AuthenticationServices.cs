/*
 * Maps native authentication classes to managed wrappers, one self-marked attribute class each.
 * For every entry, GetClassHandle clears forceStaticClass and finds the native class by a fixed
 * name through Class.GetHandle. CreateObject then wraps a raw handle in the matching managed type.
 * Several managed names spell Id where the native name spells ID, so the lookup strings cannot be
 * produced from the managed names. The controller delegate entry uses a prefixed name with the
 * namespace. The entries hold no state and need no call order.
 */
using System;
using Foundation;
using ObjCRuntime;

namespace AuthenticationServices {
	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorization" />.</summary>
	[ASAuthorization_Proxy]
	public sealed class ASAuthorization_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorization (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// The flag is a ref parameter, so the caller's value is overwritten with false before
			// the lookup.
			forceStaticClass = false;
			// Plain name, identical to the managed type; CreateObject wraps handles in
			// ASAuthorization.
			return Class.GetHandle ("ASAuthorization");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationAppleIdButton" />.</summary>
	[ASAuthorizationAppleIdButton_Proxy]
	public sealed class ASAuthorizationAppleIdButton_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationAppleIdButton (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// Cleared before the lookup, so the flag is already set if Class.GetHandle throws.
			forceStaticClass = false;
			// The native name spells ID in capitals while the managed type
			// ASAuthorizationAppleIdButton spells Id, so searching for the managed spelling will
			// not find this string.
			return Class.GetHandle ("ASAuthorizationAppleIDButton");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationAppleIdCredential" />.</summary>
	[ASAuthorizationAppleIdCredential_Proxy]
	public sealed class ASAuthorizationAppleIdCredential_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationAppleIdCredential (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// As with the button entry, the managed name uses Id and this lookup uses ID; the
			// string has to keep the native spelling exactly.
			return Class.GetHandle ("ASAuthorizationAppleIDCredential");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationAppleIdProvider" />.</summary>
	[ASAuthorizationAppleIdProvider_Proxy]
	public sealed class ASAuthorizationAppleIdProvider_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationAppleIdProvider (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Native spelling with ID, while CreateObject above builds
			// ASAuthorizationAppleIdProvider with Id.
			return Class.GetHandle ("ASAuthorizationAppleIDProvider");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationAppleIdRequest" />.</summary>
	[ASAuthorizationAppleIdRequest_Proxy]
	public sealed class ASAuthorizationAppleIdRequest_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationAppleIdRequest (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Another Id to ID difference: the request type is spelled AppleId in C# and AppleID
			// here.
			return Class.GetHandle ("ASAuthorizationAppleIDRequest");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationController" />.</summary>
	[ASAuthorizationController_Proxy]
	public sealed class ASAuthorizationController_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationController (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Names match exactly for the controller entry.
			return Class.GetHandle ("ASAuthorizationController");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationControllerDelegate" />.</summary>
	[ASAuthorizationControllerDelegate_Proxy]
	public sealed class ASAuthorizationControllerDelegate_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationControllerDelegate (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// Cleared, matching the non-null CreateObject that builds an
			// ASAuthorizationControllerDelegate.
			forceStaticClass = false;
			// The lookup name adds a prefix and the AuthenticationServices namespace ahead of the
			// type name, so the plain ASAuthorizationControllerDelegate name would not select this
			// class.
			return Class.GetHandle ("Microsoft_macOS__AuthenticationServices_ASAuthorizationControllerDelegate");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationOpenIdRequest" />.</summary>
	[ASAuthorizationOpenIdRequest_Proxy]
	public sealed class ASAuthorizationOpenIdRequest_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationOpenIdRequest (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Here OpenId in C# becomes OpenID in the native name, in the same pattern as the
			// AppleId entries.
			return Class.GetHandle ("ASAuthorizationOpenIDRequest");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationPasswordProvider" />.</summary>
	[ASAuthorizationPasswordProvider_Proxy]
	public sealed class ASAuthorizationPasswordProvider_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationPasswordProvider (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Plain name; the password provider keeps the same spelling on both sides.
			return Class.GetHandle ("ASAuthorizationPasswordProvider");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationPasswordRequest" />.</summary>
	[ASAuthorizationPasswordRequest_Proxy]
	public sealed class ASAuthorizationPasswordRequest_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationPasswordRequest (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// A handle of this class is wrapped by the ASAuthorizationPasswordRequest handle
			// constructor.
			return Class.GetHandle ("ASAuthorizationPasswordRequest");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationPlatformPublicKeyCredentialAssertion" />.</summary>
	[ASAuthorizationPlatformPublicKeyCredentialAssertion_Proxy]
	public sealed class ASAuthorizationPlatformPublicKeyCredentialAssertion_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationPlatformPublicKeyCredentialAssertion (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Plain name lookup, with the result returned to the caller as is.
			return Class.GetHandle ("ASAuthorizationPlatformPublicKeyCredentialAssertion");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationPlatformPublicKeyCredentialAssertionRequest" />.</summary>
	[ASAuthorizationPlatformPublicKeyCredentialAssertionRequest_Proxy]
	public sealed class ASAuthorizationPlatformPublicKeyCredentialAssertionRequest_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationPlatformPublicKeyCredentialAssertionRequest (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// No caching: every call repeats the lookup for this request class.
			return Class.GetHandle ("ASAuthorizationPlatformPublicKeyCredentialAssertionRequest");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationPlatformPublicKeyCredentialDescriptor" />.</summary>
	[ASAuthorizationPlatformPublicKeyCredentialDescriptor_Proxy]
	public sealed class ASAuthorizationPlatformPublicKeyCredentialDescriptor_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationPlatformPublicKeyCredentialDescriptor (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// The native and managed names for the credential descriptor are identical.
			return Class.GetHandle ("ASAuthorizationPlatformPublicKeyCredentialDescriptor");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationPlatformPublicKeyCredentialProvider" />.</summary>
	[ASAuthorizationPlatformPublicKeyCredentialProvider_Proxy]
	public sealed class ASAuthorizationPlatformPublicKeyCredentialProvider_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationPlatformPublicKeyCredentialProvider (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// CreateObject wraps handles of this class in
			// ASAuthorizationPlatformPublicKeyCredentialProvider.
			return Class.GetHandle ("ASAuthorizationPlatformPublicKeyCredentialProvider");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationPlatformPublicKeyCredentialRegistration" />.</summary>
	[ASAuthorizationPlatformPublicKeyCredentialRegistration_Proxy]
	public sealed class ASAuthorizationPlatformPublicKeyCredentialRegistration_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationPlatformPublicKeyCredentialRegistration (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Plain name, matched exactly as written.
			return Class.GetHandle ("ASAuthorizationPlatformPublicKeyCredentialRegistration");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationPlatformPublicKeyCredentialRegistrationRequest" />.</summary>
	[ASAuthorizationPlatformPublicKeyCredentialRegistrationRequest_Proxy]
	public sealed class ASAuthorizationPlatformPublicKeyCredentialRegistrationRequest_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationPlatformPublicKeyCredentialRegistrationRequest (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Same pattern as the assertion request entry above, for the registration request.
			return Class.GetHandle ("ASAuthorizationPlatformPublicKeyCredentialRegistrationRequest");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationProviderExtensionAuthorizationRequest" />.</summary>
	[ASAuthorizationProviderExtensionAuthorizationRequest_Proxy]
	public sealed class ASAuthorizationProviderExtensionAuthorizationRequest_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationProviderExtensionAuthorizationRequest (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Plain name; the provider extension request keeps the same spelling on both sides.
			return Class.GetHandle ("ASAuthorizationProviderExtensionAuthorizationRequest");
		}
	}

	/// <summary>Generated proxy for <see cref="AuthenticationServices.ASAuthorizationProviderExtensionAuthorizationResult" />.</summary>
	[ASAuthorizationProviderExtensionAuthorizationResult_Proxy]
	public sealed class ASAuthorizationProviderExtensionAuthorizationResult_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new ASAuthorizationProviderExtensionAuthorizationResult (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// Cleared as for every entry in this namespace; none of them sets the flag to true.
			forceStaticClass = false;
			// Final entry: plain name lookup, with a handle wrapped by the
			// ASAuthorizationProviderExtensionAuthorizationResult constructor.
			return Class.GetHandle ("ASAuthorizationProviderExtensionAuthorizationResult");
		}
	}
}
