/*
 * Maps Objective-C classes and protocols to the managed types that wrap them, with one small
 * sealed attribute class per type, each carrying an instance of itself as its attribute. Class
 * proxies derive from NSObjectProxyAttribute: CreateObject turns a raw native pointer into a new
 * managed wrapper, and GetClassHandle clears its ref flag and returns the handle found for a
 * native class name. Protocol proxies derive from ProtocolProxyAttribute: CreateObject builds the
 * protocol's Wrapper type from the pointer and a boolean passed on unchanged, and GetProtocolName
 * gives the native protocol name. No proxy keeps fields, so instances are interchangeable and
 * their methods can be called in any order.
 */
namespace AuthenticationServices {
    /// <summary>
    /// The class is marked with its own attribute type, which the language permits because it
    /// derives from an attribute base and has a public parameterless constructor matching the empty
    /// argument list.
    /// </summary>
    [ASWebAuthenticationSessionRequest_Proxy]
    public sealed class ASWebAuthenticationSessionRequest_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        /// <summary>
        /// Left empty because the proxy holds no state; every instance behaves the same, so it does
        /// not matter which instance the attribute system creates.
        /// </summary>
        public ASWebAuthenticationSessionRequest_Proxy ()
        {
        }
        /// <summary>
        /// Wraps the pointer in a NativeHandle and hands it to the
        /// ASWebAuthenticationSessionRequest handle constructor, so each call constructs a new
        /// managed object; this method does not look for an existing wrapper of the same pointer.
        /// </summary>
        public override Foundation.NSObject CreateObject (nint v)
        {
            // The (nint) cast is an identity conversion because v is already nint; only the
            // NativeHandle wrapping matters, since that is the argument type the wrapper
            // constructor takes.
            return new ASWebAuthenticationSessionRequest (new ObjCRuntime.NativeHandle ((nint) v));
        }
        /// <summary>
        /// Sets the ref flag to false before returning, and every class proxy in this file does the
        /// same, so callers always read false after these overrides.
        /// </summary>
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // The string is resolved by name at run time, so it must match the Objective-C class
            // name exactly; here the native name and the managed type name happen to be identical.
            return (nint) ObjCRuntime.Class.GetHandle ("ASWebAuthenticationSessionRequest");
        }
    }

    /// <summary>
    /// Unlike the plain class proxies, this delegate proxy's lookup name below is not the bare type
    /// name but a prefixed form.
    /// </summary>
    [ASWebAuthenticationSessionRequestDelegate_Proxy]
    public sealed class ASWebAuthenticationSessionRequestDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public ASWebAuthenticationSessionRequestDelegate_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new ASWebAuthenticationSessionRequestDelegate (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // The looked-up name is built as "Microsoft_macOS__", the namespace, an underscore,
            // then the type name; the other delegate entries in this file follow the same pattern,
            // so keep this string in step with the managed namespace and type name.
            return (nint) ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AuthenticationServices_ASWebAuthenticationSessionRequestDelegate");
        }
    }

    /// <summary>
    /// Another plain class proxy: the managed type name and the native class name are the same.
    /// </summary>
    [ASWebAuthenticationSessionWebBrowserSessionManager_Proxy]
    public sealed class ASWebAuthenticationSessionWebBrowserSessionManager_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public ASWebAuthenticationSessionWebBrowserSessionManager_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            // Returns the wrapper as Foundation.NSObject, the return type the base class requires,
            // although the constructed object is the more specific
            // ASWebAuthenticationSessionWebBrowserSessionManager.
            return new ASWebAuthenticationSessionWebBrowserSessionManager (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("ASWebAuthenticationSessionWebBrowserSessionManager");
        }
    }

    /// <summary>
    /// First of the protocol proxies; they differ from the class proxies in base type, in taking a
    /// second boolean in CreateObject, in returning INativeObject rather than NSObject, and in
    /// naming a protocol instead of returning a class handle.
    /// </summary>
    [IASAuthorizationControllerDelegate_Proxy]
    public sealed class IASAuthorizationControllerDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationControllerDelegate_Proxy ()
        {
        }
        /// <summary>
        /// Builds ASAuthorizationControllerDelegateWrapper from a NativeHandle over v and the flag
        /// w exactly as received; this proxy neither reads nor changes w, so its meaning is decided
        /// by the wrapper constructor.
        /// </summary>
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASAuthorizationControllerDelegateWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        /// <summary>
        /// Returns a constant: the Objective-C protocol name, which is the managed interface name
        /// without its leading "I", e.g. IASAuthorizationControllerDelegate_Proxy gives
        /// "ASAuthorizationControllerDelegate".
        /// </summary>
        public override string GetProtocolName ()
        {
            return "ASAuthorizationControllerDelegate";
        }
    }

    /// <summary>
    /// Same shape as the controller delegate proxy, pairing the presentation-context protocol with
    /// its Wrapper class.
    /// </summary>
    [IASAuthorizationControllerPresentationContextProviding_Proxy]
    public sealed class IASAuthorizationControllerPresentationContextProviding_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationControllerPresentationContextProviding_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            // The wrapper type name is the protocol name plus "Wrapper", the pattern every
            // protocol proxy in this file follows.
            return new ASAuthorizationControllerPresentationContextProvidingWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationControllerPresentationContextProviding";
        }
    }

    /// <summary>
    /// Pairs the credential protocol with ASAuthorizationCredentialWrapper; the proxy itself holds
    /// no credential data.
    /// </summary>
    [IASAuthorizationCredential_Proxy]
    public sealed class IASAuthorizationCredential_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationCredential_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            // The wrapper returned here is typed only as INativeObject, so code that needs
            // protocol members must cast it to the matching interface.
            return new ASAuthorizationCredentialWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationCredential";
        }
    }

    /// <summary>
    /// Protocol proxy for ASAuthorizationProvider, following the same pattern as the proxies above.
    /// </summary>
    [IASAuthorizationProvider_Proxy]
    public sealed class IASAuthorizationProvider_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationProvider_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASAuthorizationProviderWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            // The name has no namespace prefix, unlike the delegate class lookups, because it
            // names the framework's protocol as declared natively.
            return "ASAuthorizationProvider";
        }
    }

    /// <summary>
    /// One of the two provider extension handler proxies; it differs from the registration handler
    /// below only in names.
    /// </summary>
    [IASAuthorizationProviderExtensionAuthorizationRequestHandler_Proxy]
    public sealed class IASAuthorizationProviderExtensionAuthorizationRequestHandler_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationProviderExtensionAuthorizationRequestHandler_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            // The handle and flag are forwarded unchanged; nothing here checks v for zero, so any
            // such check is left to the wrapper constructor.
            return new ASAuthorizationProviderExtensionAuthorizationRequestHandlerWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationProviderExtensionAuthorizationRequestHandler";
        }
    }

    /// <summary>
    /// Registration handler counterpart of the authorization request handler proxy above.
    /// </summary>
    [IASAuthorizationProviderExtensionRegistrationHandler_Proxy]
    public sealed class IASAuthorizationProviderExtensionRegistrationHandler_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationProviderExtensionRegistrationHandler_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASAuthorizationProviderExtensionRegistrationHandlerWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            // Keep this string identical to the native protocol name; a typo would name a
            // different protocol and no check in this class would catch it.
            return "ASAuthorizationProviderExtensionRegistrationHandler";
        }
    }

    /// <summary>
    /// Starts the public-key credential group: assertion, assertion request, descriptor,
    /// registration and registration request each get their own proxy.
    /// </summary>
    [IASAuthorizationPublicKeyCredentialAssertion_Proxy]
    public sealed class IASAuthorizationPublicKeyCredentialAssertion_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationPublicKeyCredentialAssertion_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            // Builds the assertion wrapper the same way as every protocol proxy: NativeHandle over
            // v, then w passed through.
            return new ASAuthorizationPublicKeyCredentialAssertionWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationPublicKeyCredentialAssertion";
        }
    }

    /// <summary>
    /// Request-side counterpart of the assertion proxy above; the two map to distinct protocols and
    /// distinct wrappers.
    /// </summary>
    [IASAuthorizationPublicKeyCredentialAssertionRequest_Proxy]
    public sealed class IASAuthorizationPublicKeyCredentialAssertionRequest_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationPublicKeyCredentialAssertionRequest_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASAuthorizationPublicKeyCredentialAssertionRequestWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationPublicKeyCredentialAssertionRequest";
        }
    }

    /// <summary>
    /// Descriptor protocol proxy; like the others it keeps no per-instance data.
    /// </summary>
    [IASAuthorizationPublicKeyCredentialDescriptor_Proxy]
    public sealed class IASAuthorizationPublicKeyCredentialDescriptor_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationPublicKeyCredentialDescriptor_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASAuthorizationPublicKeyCredentialDescriptorWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationPublicKeyCredentialDescriptor";
        }
    }

    /// <summary>
    /// Registration result proxy, matched by the registration request proxy that follows.
    /// </summary>
    [IASAuthorizationPublicKeyCredentialRegistration_Proxy]
    public sealed class IASAuthorizationPublicKeyCredentialRegistration_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationPublicKeyCredentialRegistration_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASAuthorizationPublicKeyCredentialRegistrationWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationPublicKeyCredentialRegistration";
        }
    }

    /// <summary>
    /// Request counterpart of the registration proxy; its name string differs only by the "Request"
    /// suffix, so both strings must stay exact.
    /// </summary>
    [IASAuthorizationPublicKeyCredentialRegistrationRequest_Proxy]
    public sealed class IASAuthorizationPublicKeyCredentialRegistrationRequest_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationPublicKeyCredentialRegistrationRequest_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASAuthorizationPublicKeyCredentialRegistrationRequestWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationPublicKeyCredentialRegistrationRequest";
        }
    }

    /// <summary>
    /// Starts the web browser group; these names are long, and each name string must be copied
    /// exactly, character for character.
    /// </summary>
    [IASAuthorizationWebBrowserExternallyAuthenticatableRequest_Proxy]
    public sealed class IASAuthorizationWebBrowserExternallyAuthenticatableRequest_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationWebBrowserExternallyAuthenticatableRequest_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            // The wrapper class name again equals the protocol name plus "Wrapper".
            return new ASAuthorizationWebBrowserExternallyAuthenticatableRequestWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationWebBrowserExternallyAuthenticatableRequest";
        }
    }

    /// <summary>
    /// Platform assertion request proxy; the platform and security-key variants below are separate
    /// protocols with separate wrappers.
    /// </summary>
    [IASAuthorizationWebBrowserPlatformPublicKeyCredentialAssertionRequest_Proxy]
    public sealed class IASAuthorizationWebBrowserPlatformPublicKeyCredentialAssertionRequest_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationWebBrowserPlatformPublicKeyCredentialAssertionRequest_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASAuthorizationWebBrowserPlatformPublicKeyCredentialAssertionRequestWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationWebBrowserPlatformPublicKeyCredentialAssertionRequest";
        }
    }

    /// <summary>
    /// Platform provider proxy, paired by name with the security-key provider proxy further down.
    /// </summary>
    [IASAuthorizationWebBrowserPlatformPublicKeyCredentialProvider_Proxy]
    public sealed class IASAuthorizationWebBrowserPlatformPublicKeyCredentialProvider_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationWebBrowserPlatformPublicKeyCredentialProvider_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASAuthorizationWebBrowserPlatformPublicKeyCredentialProviderWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationWebBrowserPlatformPublicKeyCredentialProvider";
        }
    }

    /// <summary>
    /// Platform registration request proxy, completing the platform trio of assertion request,
    /// provider and registration request.
    /// </summary>
    [IASAuthorizationWebBrowserPlatformPublicKeyCredentialRegistrationRequest_Proxy]
    public sealed class IASAuthorizationWebBrowserPlatformPublicKeyCredentialRegistrationRequest_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationWebBrowserPlatformPublicKeyCredentialRegistrationRequest_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASAuthorizationWebBrowserPlatformPublicKeyCredentialRegistrationRequestWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationWebBrowserPlatformPublicKeyCredentialRegistrationRequest";
        }
    }

    /// <summary>
    /// Security-key assertion request proxy; it mirrors the platform assertion request proxy with
    /// "SecurityKey" in place of "Platform".
    /// </summary>
    [IASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialAssertionRequest_Proxy]
    public sealed class IASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialAssertionRequest_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialAssertionRequest_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialAssertionRequestWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialAssertionRequest";
        }
    }

    /// <summary>
    /// Security-key provider proxy, the counterpart of the platform provider proxy.
    /// </summary>
    [IASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialProvider_Proxy]
    public sealed class IASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialProvider_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialProvider_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialProviderWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialProvider";
        }
    }

    /// <summary>
    /// Security-key registration request proxy, the last of the web browser public-key proxies.
    /// </summary>
    [IASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialRegistrationRequest_Proxy]
    public sealed class IASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialRegistrationRequest_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialRegistrationRequest_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialRegistrationRequestWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASAuthorizationWebBrowserSecurityKeyPublicKeyCredentialRegistrationRequest";
        }
    }

    /// <summary>
    /// Credential identity protocol proxy, outside the ASAuthorization group but built the same
    /// way.
    /// </summary>
    [IASCredentialIdentity_Proxy]
    public sealed class IASCredentialIdentity_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASCredentialIdentity_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASCredentialIdentityWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASCredentialIdentity";
        }
    }

    /// <summary>
    /// Credential request protocol proxy with the same shape as the others.
    /// </summary>
    [IASCredentialRequest_Proxy]
    public sealed class IASCredentialRequest_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASCredentialRequest_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASCredentialRequestWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASCredentialRequest";
        }
    }

    /// <summary>
    /// Public key credential protocol proxy; its name string has no ASAuthorization prefix,
    /// matching the native protocol name.
    /// </summary>
    [IASPublicKeyCredential_Proxy]
    public sealed class IASPublicKeyCredential_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASPublicKeyCredential_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASPublicKeyCredentialWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASPublicKeyCredential";
        }
    }

    /// <summary>
    /// Web authentication presentation-context proxy, separate from the ASAuthorization
    /// presentation-context proxy earlier in the file.
    /// </summary>
    [IASWebAuthenticationPresentationContextProviding_Proxy]
    public sealed class IASWebAuthenticationPresentationContextProviding_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASWebAuthenticationPresentationContextProviding_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASWebAuthenticationPresentationContextProvidingWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASWebAuthenticationPresentationContextProviding";
        }
    }

    /// <summary>
    /// Protocol proxy whose name matches the class proxy near the top of the file; that class proxy
    /// looks up the prefixed name, while this one returns the plain protocol name.
    /// </summary>
    [IASWebAuthenticationSessionRequestDelegate_Proxy]
    public sealed class IASWebAuthenticationSessionRequestDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASWebAuthenticationSessionRequestDelegate_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASWebAuthenticationSessionRequestDelegateWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            // Unprefixed: protocol names here are the framework's own, whereas the delegate class
            // lookup above uses the "Microsoft_macOS__" form.
            return "ASWebAuthenticationSessionRequestDelegate";
        }
    }

    /// <summary>
    /// Browser session handling protocol proxy, the last protocol proxy in this namespace.
    /// </summary>
    [IASWebAuthenticationSessionWebBrowserSessionHandling_Proxy]
    public sealed class IASWebAuthenticationSessionWebBrowserSessionHandling_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IASWebAuthenticationSessionWebBrowserSessionHandling_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new ASWebAuthenticationSessionWebBrowserSessionHandlingWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            return "ASWebAuthenticationSessionWebBrowserSessionHandling";
        }
    }

}
namespace AutomaticAssessmentConfiguration {
    /// <summary>
    /// Class proxies for AutomaticAssessmentConfiguration begin here and follow the same two-method
    /// pattern as the AuthenticationServices class proxies.
    /// </summary>
    [AEAssessmentApplication_Proxy]
    public sealed class AEAssessmentApplication_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AEAssessmentApplication_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            // Creates a new AEAssessmentApplication around the given handle each time it is
            // called.
            return new AEAssessmentApplication (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // Native and managed names are the same here, so the string needs no translation.
            return (nint) ObjCRuntime.Class.GetHandle ("AEAssessmentApplication");
        }
    }

    /// <summary>
    /// Configuration class proxy; like every class proxy it returns false through the ref flag.
    /// </summary>
    [AEAssessmentConfiguration_Proxy]
    public sealed class AEAssessmentConfiguration_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AEAssessmentConfiguration_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AEAssessmentConfiguration (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AEAssessmentConfiguration");
        }
    }

    /// <summary>
    /// Participant configuration class proxy, with the same two-method pattern.
    /// </summary>
    [AEAssessmentParticipantConfiguration_Proxy]
    public sealed class AEAssessmentParticipantConfiguration_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AEAssessmentParticipantConfiguration_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AEAssessmentParticipantConfiguration (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AEAssessmentParticipantConfiguration");
        }
    }

    /// <summary>
    /// Session class proxy; the session's delegate is covered by the two proxies that follow.
    /// </summary>
    [AEAssessmentSession_Proxy]
    public sealed class AEAssessmentSession_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AEAssessmentSession_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AEAssessmentSession (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AEAssessmentSession");
        }
    }

    /// <summary>
    /// Class proxy for the managed delegate base type; its lookup name uses the prefixed pattern
    /// rather than the protocol name.
    /// </summary>
    [AEAssessmentSessionDelegate_Proxy]
    public sealed class AEAssessmentSessionDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AEAssessmentSessionDelegate_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AEAssessmentSessionDelegate (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // Same naming pattern as the AuthenticationServices delegate: fixed prefix, then
            // namespace, then type name, joined by underscores.
            return (nint) ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AutomaticAssessmentConfiguration_AEAssessmentSessionDelegate");
        }
    }

    /// <summary>
    /// Protocol proxy for the same delegate; compare the name it returns with the class lookup name
    /// above.
    /// </summary>
    [IAEAssessmentSessionDelegate_Proxy]
    public sealed class IAEAssessmentSessionDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
        public IAEAssessmentSessionDelegate_Proxy ()
        {
        }
        public override ObjCRuntime.INativeObject CreateObject (nint v, bool w)
        {
            return new AEAssessmentSessionDelegateWrapper (new ObjCRuntime.NativeHandle ((nint) v), w);
        }
        public override string GetProtocolName ()
        {
            // Returns the unprefixed protocol name, so one delegate has two different native names
            // in this file, one for the class and one for the protocol.
            return "AEAssessmentSessionDelegate";
        }
    }

}
namespace AVFoundation {
    /// <summary>
    /// AVFoundation class proxies start here; every one clears the flag and looks up a name, and
    /// only the delegate and URL-session entries below use a lookup name that differs from the
    /// managed type name.
    /// </summary>
    [AVAggregateAssetDownloadTask_Proxy]
    public sealed class AVAggregateAssetDownloadTask_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAggregateAssetDownloadTask_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            // Constructs AVAggregateAssetDownloadTask from the wrapped handle; the method's
            // NSObject return type hides the specific type from callers.
            return new AVAggregateAssetDownloadTask (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAggregateAssetDownloadTask");
        }
    }

    /// <summary>
    /// Proxy for the base asset class; the managed type built here is AVAsset itself, not a
    /// subclass.
    /// </summary>
    [AVAsset_Proxy]
    public sealed class AVAsset_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAsset_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAsset (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAsset");
        }
    }

    /// <summary>
    /// Cache class proxy with the standard pattern.
    /// </summary>
    [AVAssetCache_Proxy]
    public sealed class AVAssetCache_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetCache_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetCache (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetCache");
        }
    }

    /// <summary>
    /// Download configuration proxy; the content configuration proxy below is a separate native
    /// class.
    /// </summary>
    [AVAssetDownloadConfiguration_Proxy]
    public sealed class AVAssetDownloadConfiguration_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetDownloadConfiguration_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetDownloadConfiguration (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetDownloadConfiguration");
        }
    }

    /// <summary>
    /// Content configuration proxy, distinct from the download configuration proxy above.
    /// </summary>
    [AVAssetDownloadContentConfiguration_Proxy]
    public sealed class AVAssetDownloadContentConfiguration_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetDownloadContentConfiguration_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetDownloadContentConfiguration (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetDownloadContentConfiguration");
        }
    }

    /// <summary>
    /// Class proxy for the managed download delegate base type, with a prefixed lookup name.
    /// </summary>
    [AVAssetDownloadDelegate_Proxy]
    public sealed class AVAssetDownloadDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetDownloadDelegate_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetDownloadDelegate (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // Prefix pattern again, with AVFoundation as the namespace part of the name.
            return (nint) ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AVFoundation_AVAssetDownloadDelegate");
        }
    }

    /// <summary>
    /// Storage management policy proxy; the storage manager follows as a separate class.
    /// </summary>
    [AVAssetDownloadStorageManagementPolicy_Proxy]
    public sealed class AVAssetDownloadStorageManagementPolicy_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetDownloadStorageManagementPolicy_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetDownloadStorageManagementPolicy (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetDownloadStorageManagementPolicy");
        }
    }

    /// <summary>
    /// Storage manager proxy, distinct from the policy proxy above.
    /// </summary>
    [AVAssetDownloadStorageManager_Proxy]
    public sealed class AVAssetDownloadStorageManager_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetDownloadStorageManager_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetDownloadStorageManager (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetDownloadStorageManager");
        }
    }

    /// <summary>
    /// Download task proxy; the aggregate task proxy at the start of this namespace is a separate
    /// class.
    /// </summary>
    [AVAssetDownloadTask_Proxy]
    public sealed class AVAssetDownloadTask_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetDownloadTask_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetDownloadTask (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetDownloadTask");
        }
    }

    /// <summary>
    /// The managed name spells "Url", but the lookup below keeps the native spelling, so this
    /// string cannot be derived from the managed name.
    /// </summary>
    [AVAssetDownloadUrlSession_Proxy]
    public sealed class AVAssetDownloadUrlSession_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetDownloadUrlSession_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetDownloadUrlSession (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // "AVAssetDownloadURLSession" keeps the native capitals; changing it to match the
            // managed spelling would name a different class.
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetDownloadURLSession");
        }
    }

    /// <summary>
    /// Export session proxy with the standard pattern.
    /// </summary>
    [AVAssetExportSession_Proxy]
    public sealed class AVAssetExportSession_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetExportSession_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetExportSession (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetExportSession");
        }
    }

    /// <summary>
    /// Image generator proxy with the standard pattern.
    /// </summary>
    [AVAssetImageGenerator_Proxy]
    public sealed class AVAssetImageGenerator_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetImageGenerator_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetImageGenerator (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetImageGenerator");
        }
    }

    /// <summary>
    /// Playback assistant proxy with the standard pattern.
    /// </summary>
    [AVAssetPlaybackAssistant_Proxy]
    public sealed class AVAssetPlaybackAssistant_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetPlaybackAssistant_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetPlaybackAssistant (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetPlaybackAssistant");
        }
    }

    /// <summary>
    /// Reader class proxy; the output and adaptor proxies below cover the reader's related classes.
    /// </summary>
    [AVAssetReader_Proxy]
    public sealed class AVAssetReader_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetReader_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetReader (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetReader");
        }
    }

    /// <summary>
    /// Audio mix output proxy; each reader output kind has its own proxy, so a base-class proxy
    /// alone does not cover them.
    /// </summary>
    [AVAssetReaderAudioMixOutput_Proxy]
    public sealed class AVAssetReaderAudioMixOutput_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetReaderAudioMixOutput_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetReaderAudioMixOutput (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetReaderAudioMixOutput");
        }
    }

    /// <summary>
    /// Proxy for the base output class, listed separately from its subclasses here.
    /// </summary>
    [AVAssetReaderOutput_Proxy]
    public sealed class AVAssetReaderOutput_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetReaderOutput_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            // Constructs the base AVAssetReaderOutput type, not any subclass, for whatever pointer
            // it receives.
            return new AVAssetReaderOutput (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetReaderOutput");
        }
    }

    /// <summary>
    /// Caption adaptor proxy with the standard pattern.
    /// </summary>
    [AVAssetReaderOutputCaptionAdaptor_Proxy]
    public sealed class AVAssetReaderOutputCaptionAdaptor_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetReaderOutputCaptionAdaptor_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetReaderOutputCaptionAdaptor (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetReaderOutputCaptionAdaptor");
        }
    }

    /// <summary>
    /// Metadata adaptor proxy, a separate class from the caption adaptor.
    /// </summary>
    [AVAssetReaderOutputMetadataAdaptor_Proxy]
    public sealed class AVAssetReaderOutputMetadataAdaptor_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetReaderOutputMetadataAdaptor_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetReaderOutputMetadataAdaptor (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetReaderOutputMetadataAdaptor");
        }
    }

    /// <summary>
    /// Sample reference output proxy, another reader output class.
    /// </summary>
    [AVAssetReaderSampleReferenceOutput_Proxy]
    public sealed class AVAssetReaderSampleReferenceOutput_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetReaderSampleReferenceOutput_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetReaderSampleReferenceOutput (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetReaderSampleReferenceOutput");
        }
    }

    /// <summary>
    /// Track output proxy, another reader output class.
    /// </summary>
    [AVAssetReaderTrackOutput_Proxy]
    public sealed class AVAssetReaderTrackOutput_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetReaderTrackOutput_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetReaderTrackOutput (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetReaderTrackOutput");
        }
    }

    /// <summary>
    /// Video composition output proxy, the last reader output class in this file.
    /// </summary>
    [AVAssetReaderVideoCompositionOutput_Proxy]
    public sealed class AVAssetReaderVideoCompositionOutput_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetReaderVideoCompositionOutput_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetReaderVideoCompositionOutput (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetReaderVideoCompositionOutput");
        }
    }

    /// <summary>
    /// Resource loader proxy; its delegate has its own class proxy after it.
    /// </summary>
    [AVAssetResourceLoader_Proxy]
    public sealed class AVAssetResourceLoader_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetResourceLoader_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            // Creates a new AVAssetResourceLoader for the pointer on every call, like the other
            // CreateObject overrides.
            return new AVAssetResourceLoader (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            return (nint) ObjCRuntime.Class.GetHandle ("AVAssetResourceLoader");
        }
    }

    /// <summary>
    /// Class proxy for the managed resource loader delegate base type, the last entry in the file.
    /// </summary>
    [AVAssetResourceLoaderDelegate_Proxy]
    public sealed class AVAssetResourceLoaderDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute {
        public AVAssetResourceLoaderDelegate_Proxy ()
        {
        }
        public override Foundation.NSObject CreateObject (nint v)
        {
            return new AVAssetResourceLoaderDelegate (new ObjCRuntime.NativeHandle ((nint) v));
        }
        public override nint GetClassHandle (ref bool v)
        {
            v = false;
            // Uses the same prefixed naming pattern as the download delegate above, with
            // "AVFoundation" as the namespace part.
            return (nint) ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AVFoundation_AVAssetResourceLoaderDelegate");
        }
    }

}
