/*
 * Turns native handles into managed AuthenticationServices wrapper objects, with one self-marking
 * factory class per wrapper type. Reading INativeObjectProxyAttribute from one of these classes
 * produces an instance of that class. Its CreateObject casts the nint to NativeHandle and forwards
 * it, along with the unchanged bool, to the wrapper's two-argument constructor. No class holds
 * state, so calls may come in any order, and each one returns a newly constructed object.
 */
namespace AuthenticationServices {
	/// <summary>
	/// The attribute names its own class, so the type and its factory cannot drift apart without a
	/// compile error.
	/// </summary>
	[AuthenticationServices.ASAuthorizationControllerDelegateWrapper_Proxy]
	public sealed class ASAuthorizationControllerDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationControllerDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	[AuthenticationServices.ASAuthorizationControllerPresentationContextProvidingWrapper_Proxy]
	public sealed class ASAuthorizationControllerPresentationContextProvidingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// No validation of v happens here; an invalid handle is only caught, if at all, inside the
		/// wrapper constructor.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationControllerPresentationContextProvidingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	/// <summary>
	/// Because the class is sealed, the attribute instance found on this type always runs exactly
	/// this CreateObject.
	/// </summary>
	[AuthenticationServices.ASAuthorizationCredentialWrapper_Proxy]
	public sealed class ASAuthorizationCredentialWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationCredentialWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	[AuthenticationServices.ASAuthorizationProviderExtensionAuthorizationRequestHandlerWrapper_Proxy]
	public sealed class ASAuthorizationProviderExtensionAuthorizationRequestHandlerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// For example, a handle of 0x10 with w = false produces a new request handler wrapper
		/// constructed from 0x10 and false.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationProviderExtensionAuthorizationRequestHandlerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	/// <summary>
	/// The registration and authorization request handlers get distinct factories, so each lookup
	/// yields only its own wrapper type.
	/// </summary>
	[AuthenticationServices.ASAuthorizationProviderExtensionRegistrationHandlerWrapper_Proxy]
	public sealed class ASAuthorizationProviderExtensionRegistrationHandlerWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationProviderExtensionRegistrationHandlerWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	[AuthenticationServices.ASAuthorizationProviderWrapper_Proxy]
	public sealed class ASAuthorizationProviderWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// The caller receives an INativeObject and must cast it to ASAuthorizationProviderWrapper
		/// to reach provider-specific members.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationProviderWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	/// <summary>
	/// The assertion request, assertion, descriptor, registration request and registration
	/// factories in this stretch all share this exact shape.
	/// </summary>
	[AuthenticationServices.ASAuthorizationPublicKeyCredentialAssertionRequestWrapper_Proxy]
	public sealed class ASAuthorizationPublicKeyCredentialAssertionRequestWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationPublicKeyCredentialAssertionRequestWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	[AuthenticationServices.ASAuthorizationPublicKeyCredentialAssertionWrapper_Proxy]
	public sealed class ASAuthorizationPublicKeyCredentialAssertionWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// Each call makes a fresh wrapper, so two calls with the same v give two objects that are
		/// not the same reference.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationPublicKeyCredentialAssertionWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	/// <summary>
	/// The usage passes no arguments, so the attribute is built through its implicit parameterless
	/// constructor.
	/// </summary>
	[AuthenticationServices.ASAuthorizationPublicKeyCredentialDescriptorWrapper_Proxy]
	public sealed class ASAuthorizationPublicKeyCredentialDescriptorWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationPublicKeyCredentialDescriptorWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	[AuthenticationServices.ASAuthorizationPublicKeyCredentialRegistrationRequestWrapper_Proxy]
	public sealed class ASAuthorizationPublicKeyCredentialRegistrationRequestWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// Exceptions from the wrapper constructor are not caught here, so they reach whoever
		/// called CreateObject.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationPublicKeyCredentialRegistrationRequestWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	/// <summary>
	/// Factory and attribute live in one class, so marking a type with the attribute is all it
	/// needs to gain this factory.
	/// </summary>
	[AuthenticationServices.ASAuthorizationPublicKeyCredentialRegistrationWrapper_Proxy]
	public sealed class ASAuthorizationPublicKeyCredentialRegistrationWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationPublicKeyCredentialRegistrationWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	[AuthenticationServices.ASAuthorizationWebBrowserExternallyAuthenticatableRequestWrapper_Proxy]
	public sealed class ASAuthorizationWebBrowserExternallyAuthenticatableRequestWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// w plays no part in this method beyond being passed on; its meaning is decided by the
		/// constructor.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationWebBrowserExternallyAuthenticatableRequestWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	/// <summary>
	/// The platform assertion request, provider and registration request factories that follow
	/// differ only in the type they construct.
	/// </summary>
	[AuthenticationServices.ASAuthorizationWebBrowserPlatformPublicKeyCredentialAssertionRequestWrapper_Proxy]
	public sealed class ASAuthorizationWebBrowserPlatformPublicKeyCredentialAssertionRequestWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationWebBrowserPlatformPublicKeyCredentialAssertionRequestWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	[AuthenticationServices.ASAuthorizationWebBrowserPlatformPublicKeyCredentialProviderWrapper_Proxy]
	public sealed class ASAuthorizationWebBrowserPlatformPublicKeyCredentialProviderWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// The explicit cast to NativeHandle is the only step applied to v before construction.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationWebBrowserPlatformPublicKeyCredentialProviderWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	/// <summary>
	/// The class is public, so code outside this assembly can discover the factory, and sealed, so
	/// it cannot be extended.
	/// </summary>
	[AuthenticationServices.ASAuthorizationWebBrowserPlatformPublicKeyCredentialRegistrationRequestWrapper_Proxy]
	public sealed class ASAuthorizationWebBrowserPlatformPublicKeyCredentialRegistrationRequestWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationWebBrowserPlatformPublicKeyCredentialRegistrationRequestWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	[AuthenticationServices.ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialAssertionRequestWrapper_Proxy]
	public sealed class ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialAssertionRequestWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// A zero v is accepted here too, since no branch guards the constructor call.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialAssertionRequestWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	/// <summary>
	/// The security-key provider factory is separate from the platform provider factory above, so
	/// each lookup returns its own type.
	/// </summary>
	[AuthenticationServices.ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialProviderWrapper_Proxy]
	public sealed class ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialProviderWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialProviderWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	[AuthenticationServices.ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialRegistrationRequestWrapper_Proxy]
	public sealed class ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialRegistrationRequestWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// Nothing is kept after the method returns; the new wrapper is the only result, and the
		/// proxy itself is unchanged.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialRegistrationRequestWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	/// <summary>
	/// This is another self-applied attribute: the marker placed on the class and the factory it
	/// yields are the same type.
	/// </summary>
	[AuthenticationServices.ASCredentialIdentityWrapper_Proxy]
	public sealed class ASCredentialIdentityWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASCredentialIdentityWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	[AuthenticationServices.ASCredentialRequestWrapper_Proxy]
	public sealed class ASCredentialRequestWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// The arguments pass in order, v as the handle and w as the flag, matching the wrapper
		/// constructor's parameter order.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASCredentialRequestWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	/// <summary>
	/// The class has no fields, so this instance can be reused for any number of handles.
	/// </summary>
	[AuthenticationServices.ASPublicKeyCredentialWrapper_Proxy]
	public sealed class ASPublicKeyCredentialWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASPublicKeyCredentialWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	[AuthenticationServices.ASWebAuthenticationPresentationContextProvidingWrapper_Proxy]
	public sealed class ASWebAuthenticationPresentationContextProvidingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// The result is never null, since a new expression either yields an object or throws.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASWebAuthenticationPresentationContextProvidingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	/// <summary>
	/// The session request delegate and the browser session handling wrappers get separate
	/// factories, so neither lookup can create the other's type.
	/// </summary>
	[AuthenticationServices.ASWebAuthenticationSessionRequestDelegateWrapper_Proxy]
	public sealed class ASWebAuthenticationSessionRequestDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASWebAuthenticationSessionRequestDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
namespace AuthenticationServices {
	[AuthenticationServices.ASWebAuthenticationSessionWebBrowserSessionHandlingWrapper_Proxy]
	public sealed class ASWebAuthenticationSessionWebBrowserSessionHandlingWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		/// <summary>
		/// As with every class in this file, each call allocates a fresh wrapper and keeps no
		/// record of it.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AuthenticationServices.ASWebAuthenticationSessionWebBrowserSessionHandlingWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
