/*
 * Pairs each Objective-C protocol name with a factory for its managed wrapper, using one sealed
 * attribute class per protocol. Each class derives from ObjCRuntime.ProtocolProxyAttribute and
 * overrides two members. CreateObject passes a native pointer and a flag straight to the matching
 * Wrapper constructor and returns the new object as an INativeObject. GetProtocolName reports the
 * protocol name as a string literal. No class holds fields or state, so instances are
 * interchangeable and the two overrides can be called in any order.
 */
using System;
using System.Runtime.CompilerServices;

namespace Foundation {
	/// <summary>
	/// The class is applied as an attribute to its own declaration, so an attribute lookup on this
	/// type yields an instance of this same class. Applying it without arguments invokes the
	/// parameterless constructor below.
	/// </summary>
	[INSCopying_Proxy]
	sealed public class INSCopying_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		/// <summary>
		/// Adds no state and passes nothing to the base. A parameterless constructor is required
		/// here, because the self-applied attribute above is written without arguments and would
		/// not compile otherwise.
		/// </summary>
		public INSCopying_Proxy () :
			base ()
		{
		}

		/// <summary>
		/// Both arguments reach the wrapper unchanged and in the same order. Nothing here checks
		/// the pointer, so a zero pointer is passed on as is and the wrapper constructor decides
		/// what happens.
		/// </summary>
		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSCopyingWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSCopying";
		}
	}
	
	/// <summary>
	/// Same shape as the copying proxy. Only the wrapper type and the returned name change, and the
	/// two must stay paired: changing one without the other would hand out a wrapper that does not
	/// match the reported protocol name.
	/// </summary>
	[INSDiscardableContent_Proxy]
	sealed public class INSDiscardableContent_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSDiscardableContent_Proxy () :
			base ()
		{
		}

		/// <summary>
		/// The flag is forwarded untouched; this proxy neither reads nor alters it.
		/// </summary>
		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSDiscardableContentWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSDiscardableContent";
		}
	}
	
	[INSExtensionRequestHandling_Proxy]
	sealed public class INSExtensionRequestHandling_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSExtensionRequestHandling_Proxy () :
			base ()
		{
		}

		/// <summary>
		/// The wrapper is created fresh on each call. No instance is cached in this class, so two
		/// calls with the same pointer yield two distinct wrapper objects.
		/// </summary>
		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSExtensionRequestHandlingWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSExtensionRequestHandling";
		}
	}
	
	[INSFileManagerDelegate_Proxy]
	sealed public class INSFileManagerDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSFileManagerDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSFileManagerDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			// A delegate protocol is handled exactly like the plain protocols above. The proxy
			// makes no distinction between them.
			return "NSFileManagerDelegate";
		}
	}
	
	[INSFilePresenter_Proxy]
	sealed public class INSFilePresenter_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSFilePresenter_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSFilePresenterWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSFilePresenter";
		}
	}
	
	/// <summary>
	/// The reading and writing item-provider protocols get separate proxies, each with its own
	/// wrapper type and name.
	/// </summary>
	[INSItemProviderReading_Proxy]
	sealed public class INSItemProviderReading_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSItemProviderReading_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSItemProviderReadingWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSItemProviderReading";
		}
	}
	
	/// <summary>
	/// Writing counterpart of the reading proxy above; keep the two names distinct when editing.
	/// </summary>
	[INSItemProviderWriting_Proxy]
	sealed public class INSItemProviderWriting_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSItemProviderWriting_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSItemProviderWritingWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSItemProviderWriting";
		}
	}
	
	/// <summary>
	/// The archiver and unarchiver delegates each get a separate proxy, one per protocol name.
	/// </summary>
	[INSKeyedArchiverDelegate_Proxy]
	sealed public class INSKeyedArchiverDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSKeyedArchiverDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSKeyedArchiverDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSKeyedArchiverDelegate";
		}
	}
	
	[INSKeyedUnarchiverDelegate_Proxy]
	sealed public class INSKeyedUnarchiverDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSKeyedUnarchiverDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSKeyedUnarchiverDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSKeyedUnarchiverDelegate";
		}
	}
	
	/// <summary>
	/// The returned name has no Delegate suffix, just like the copying proxy's name.
	/// </summary>
	[INSLocking_Proxy]
	sealed public class INSLocking_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSLocking_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSLockingWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSLocking";
		}
	}
	
	[INSMachPortDelegate_Proxy]
	sealed public class INSMachPortDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSMachPortDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSMachPortDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSMachPortDelegate";
		}
	}
	
	[INSMetadataQueryDelegate_Proxy]
	sealed public class INSMetadataQueryDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSMetadataQueryDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSMetadataQueryDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSMetadataQueryDelegate";
		}
	}
	
	/// <summary>
	/// Mutable copying has its own wrapper and name rather than reusing the copying proxy. Mapping
	/// one onto the other would report the wrong protocol.
	/// </summary>
	[INSMutableCopying_Proxy]
	sealed public class INSMutableCopying_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSMutableCopying_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSMutableCopyingWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSMutableCopying";
		}
	}
	
	[INSNetServiceBrowserDelegate_Proxy]
	sealed public class INSNetServiceBrowserDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSNetServiceBrowserDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSNetServiceBrowserDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSNetServiceBrowserDelegate";
		}
	}
	
	/// <summary>
	/// The browser delegate proxy sits just above this one. The two names differ only by the word
	/// Browser, so a mismatch between them is easy to miss.
	/// </summary>
	[INSNetServiceDelegate_Proxy]
	sealed public class INSNetServiceDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSNetServiceDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSNetServiceDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSNetServiceDelegate";
		}
	}
	
	/// <summary>
	/// Here the managed name and the protocol name diverge. The class and wrapper carry a Protocol
	/// suffix that the returned string drops.
	/// </summary>
	[INSObjectProtocol_Proxy]
	sealed public class INSObjectProtocol_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSObjectProtocol_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSObjectProtocolWrapper (v, w);
		}
		public override string GetProtocolName () {
			// Returns the bare name without the Protocol suffix, so this value cannot be rebuilt
			// from the class name by trimming the affixes.
			return "NSObject";
		}
	}
	
	[INSPortDelegate_Proxy]
	sealed public class INSPortDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSPortDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSPortDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSPortDelegate";
		}
	}
	
	/// <summary>
	/// Plain one-to-one mapping of name and wrapper, like most entries in this file.
	/// </summary>
	[INSPredicateValidating_Proxy]
	sealed public class INSPredicateValidating_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSPredicateValidating_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSPredicateValidatingWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSPredicateValidating";
		}
	}
	
	[INSProgressReporting_Proxy]
	sealed public class INSProgressReporting_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSProgressReporting_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSProgressReportingWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSProgressReporting";
		}
	}
	
	/// <summary>
	/// Secure coding has its own proxy; no shown code relates it to the copying proxies.
	/// </summary>
	[INSSecureCoding_Proxy]
	sealed public class INSSecureCoding_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSSecureCoding_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSSecureCodingWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSSecureCoding";
		}
	}
	
	[INSStreamDelegate_Proxy]
	sealed public class INSStreamDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSStreamDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSStreamDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSStreamDelegate";
		}
	}
	
	/// <summary>
	/// The managed names spell Url in mixed case, while the returned string uses the upper-case URL
	/// form. The same split applies to every Url proxy that follows.
	/// </summary>
	[INSUrlAuthenticationChallengeSender_Proxy]
	sealed public class INSUrlAuthenticationChallengeSender_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUrlAuthenticationChallengeSender_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUrlAuthenticationChallengeSenderWrapper (v, w);
		}
		public override string GetProtocolName () {
			// Returns URL in upper case even though the class and wrapper names use Url.
			return "NSURLAuthenticationChallengeSender";
		}
	}
	
	/// <summary>
	/// The connection data delegate proxy follows the same Url-to-URL casing rule as the
	/// authentication proxy above.
	/// </summary>
	[INSUrlConnectionDataDelegate_Proxy]
	sealed public class INSUrlConnectionDataDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUrlConnectionDataDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUrlConnectionDataDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSURLConnectionDataDelegate";
		}
	}
	
	[INSUrlConnectionDelegate_Proxy]
	sealed public class INSUrlConnectionDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUrlConnectionDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUrlConnectionDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSURLConnectionDelegate";
		}
	}
	
	[INSUrlConnectionDownloadDelegate_Proxy]
	sealed public class INSUrlConnectionDownloadDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUrlConnectionDownloadDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUrlConnectionDownloadDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSURLConnectionDownloadDelegate";
		}
	}
	
	/// <summary>
	/// The download delegate here and the connection download delegate above are separate names
	/// with separate wrappers.
	/// </summary>
	[INSUrlDownloadDelegate_Proxy]
	sealed public class INSUrlDownloadDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUrlDownloadDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUrlDownloadDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSURLDownloadDelegate";
		}
	}
	
	/// <summary>
	/// The returned string upper-cases URL, in the same way as the other Url entries.
	/// </summary>
	[INSUrlProtocolClient_Proxy]
	sealed public class INSUrlProtocolClient_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUrlProtocolClient_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUrlProtocolClientWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSURLProtocolClient";
		}
	}
	
	/// <summary>
	/// The session data, session, download, stream, task and web-socket delegate proxies repeat one
	/// pattern. Each returns an NSURLSession-prefixed name in upper case.
	/// </summary>
	[INSUrlSessionDataDelegate_Proxy]
	sealed public class INSUrlSessionDataDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUrlSessionDataDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUrlSessionDataDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSURLSessionDataDelegate";
		}
	}
	
	[INSUrlSessionDelegate_Proxy]
	sealed public class INSUrlSessionDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUrlSessionDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUrlSessionDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSURLSessionDelegate";
		}
	}
	
	[INSUrlSessionDownloadDelegate_Proxy]
	sealed public class INSUrlSessionDownloadDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUrlSessionDownloadDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUrlSessionDownloadDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSURLSessionDownloadDelegate";
		}
	}
	
	[INSUrlSessionStreamDelegate_Proxy]
	sealed public class INSUrlSessionStreamDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUrlSessionStreamDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUrlSessionStreamDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSURLSessionStreamDelegate";
		}
	}
	
	[INSUrlSessionTaskDelegate_Proxy]
	sealed public class INSUrlSessionTaskDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUrlSessionTaskDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUrlSessionTaskDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSURLSessionTaskDelegate";
		}
	}
	
	/// <summary>
	/// This is the last of the session delegate proxies, and it keeps the same URL casing.
	/// </summary>
	[INSUrlSessionWebSocketDelegate_Proxy]
	sealed public class INSUrlSessionWebSocketDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUrlSessionWebSocketDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUrlSessionWebSocketDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSURLSessionWebSocketDelegate";
		}
	}
	
	/// <summary>
	/// The name keeps the managed casing unchanged, because it contains no Url or Xpc part to
	/// rewrite.
	/// </summary>
	[INSUserActivityDelegate_Proxy]
	sealed public class INSUserActivityDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUserActivityDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUserActivityDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSUserActivityDelegate";
		}
	}
	
	[INSUserNotificationCenterDelegate_Proxy]
	sealed public class INSUserNotificationCenterDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSUserNotificationCenterDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSUserNotificationCenterDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			return "NSUserNotificationCenterDelegate";
		}
	}
	
	/// <summary>
	/// As with Url, the managed Xpc spelling becomes upper-case XPC in the returned name.
	/// </summary>
	[INSXpcListenerDelegate_Proxy]
	sealed public class INSXpcListenerDelegate_Proxy : ObjCRuntime.ProtocolProxyAttribute {
		public INSXpcListenerDelegate_Proxy () :
			base ()
		{
		}

		public override ObjCRuntime.INativeObject CreateObject (System.IntPtr v, bool w)
		{
			return new NSXpcListenerDelegateWrapper (v, w);
		}
		public override string GetProtocolName () {
			// Returns the upper-case XPC form, which differs from the Xpc in the class and wrapper
			// names.
			return "NSXPCListenerDelegate";
		}
	}
}
