/*
 * Links Objective-C class names to managed NSObject subclasses, using one sealed attribute class
 * per type derived from ObjCRuntime.NSObjectProxyAttribute. GetClassHandle looks up the native
 * class by a string literal through Class.GetHandle and also sets its ref flag. CreateObject
 * builds the managed instance around a native pointer. For several dispatcher and handler types,
 * CreateObject returns null instead of constructing anything. The classes keep no state, and one
 * class sits in a separate namespace and sets the flag differently from the rest.
 */
using System;
using System.Runtime.CompilerServices;
using ObjCRuntime;

/// Generated proxies.

namespace Foundation {
	/// <summary>
	/// The class is applied as an attribute to its own declaration, like every proxy in this file.
	/// Its parameterless constructor is what that argument-free attribute use invokes.
	/// </summary>
	[InternalNSNotificationHandler_Proxy]
	sealed public class InternalNSNotificationHandler_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public InternalNSNotificationHandler_Proxy () :
			base ()
		{
		}

		/// <summary>
		/// Returns null whatever pointer is passed, so this proxy never produces a managed object.
		/// Only the class lookup below does any work.
		/// </summary>
		public override NSObject CreateObject (System.IntPtr v)
		{
			return null;
		}

		/// <summary>
		/// The flag is set before the lookup, so its value does not depend on whether
		/// Class.GetHandle finds a class.
		/// </summary>
		public override nint GetClassHandle (ref bool v) {
			v = false;
			// The lookup uses a prefixed registered name rather than the bare managed type name.
			return Class.GetHandle ("Foundation_InternalNSNotificationHandler");
		}
	}
	
	[NSActionDispatcher_Proxy]
	sealed public class NSActionDispatcher_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSActionDispatcher_Proxy () :
			base ()
		{
		}

		/// <summary>
		/// Returns null; this dispatcher proxy only resolves a class handle and does not construct
		/// an instance.
		/// </summary>
		public override NSObject CreateObject (System.IntPtr v)
		{
			return null;
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			// Looks up a name with a double-underscore prefix, which is not the managed class
			// name.
			return Class.GetHandle ("__MonoMac_NSActionDispatcher");
		}
	}
	
	[NSAffineTransform_Proxy]
	sealed public class NSAffineTransform_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSAffineTransform_Proxy () :
			base ()
		{
		}

		/// <summary>
		/// The pointer goes straight to the type's IntPtr constructor, and no null or zero check
		/// happens here.
		/// </summary>
		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSAffineTransform (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			// Here the native class name equals the managed type name exactly, as it does for most
			// framework types in this file.
			return Class.GetHandle ("NSAffineTransform");
		}
	}
	
	[NSAppleEventDescriptor_Proxy]
	sealed public class NSAppleEventDescriptor_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSAppleEventDescriptor_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSAppleEventDescriptor (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSAppleEventDescriptor");
		}
	}
	
	[NSAppleEventManager_Proxy]
	sealed public class NSAppleEventManager_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSAppleEventManager_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSAppleEventManager (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSAppleEventManager");
		}
	}
	
	[NSAppleScript_Proxy]
	sealed public class NSAppleScript_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSAppleScript_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSAppleScript (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSAppleScript");
		}
	}
	
	/// <summary>
	/// A direct mapping with no prefix; the array proxy follows the same pattern as the affine
	/// transform proxy.
	/// </summary>
	[NSArray_Proxy]
	sealed public class NSArray_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSArray_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSArray (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSArray");
		}
	}
	
	/// <summary>
	/// The async dispatcher proxies below also return null from CreateObject and resolve only their
	/// prefixed class names.
	/// </summary>
	[NSAsyncActionDispatcher_Proxy]
	sealed public class NSAsyncActionDispatcher_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSAsyncActionDispatcher_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return null;
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("__MonoMac_NSAsyncActionDispatcher");
		}
	}
	
	/// <summary>
	/// Uses a Foundation-underscore prefix, while its two neighbours use a double-underscore
	/// prefix. Each string must match exactly the name that the lookup expects.
	/// </summary>
	[NSAsyncDispatcher_Proxy]
	sealed public class NSAsyncDispatcher_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSAsyncDispatcher_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return null;
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("Foundation_NSAsyncDispatcher");
		}
	}
	
	[NSAsyncSynchronizationContextDispatcher_Proxy]
	sealed public class NSAsyncSynchronizationContextDispatcher_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSAsyncSynchronizationContextDispatcher_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return null;
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("__MonoMac_NSAsyncSynchronizationContextDispatcher");
		}
	}
	
	/// <summary>
	/// A plain constructor-and-name pair, like the remaining framework types in this namespace.
	/// </summary>
	[NSAttributedString_Proxy]
	sealed public class NSAttributedString_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSAttributedString_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSAttributedString (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSAttributedString");
		}
	}
	
	[NSAttributedStringMarkdownParsingOptions_Proxy]
	sealed public class NSAttributedStringMarkdownParsingOptions_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSAttributedStringMarkdownParsingOptions_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSAttributedStringMarkdownParsingOptions (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSAttributedStringMarkdownParsingOptions");
		}
	}
	
	[NSAttributedStringMarkdownSourcePosition_Proxy]
	sealed public class NSAttributedStringMarkdownSourcePosition_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSAttributedStringMarkdownSourcePosition_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSAttributedStringMarkdownSourcePosition (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSAttributedStringMarkdownSourcePosition");
		}
	}
	
	/// <summary>
	/// Constructs a wrapper around the given pointer, just as the other non-dispatcher proxies do.
	/// </summary>
	[NSAutoreleasePool_Proxy]
	sealed public class NSAutoreleasePool_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSAutoreleasePool_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSAutoreleasePool (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSAutoreleasePool");
		}
	}
	
	[NSBackgroundActivityScheduler_Proxy]
	sealed public class NSBackgroundActivityScheduler_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSBackgroundActivityScheduler_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSBackgroundActivityScheduler (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSBackgroundActivityScheduler");
		}
	}
	
	[NSBindingSelectionMarker_Proxy]
	sealed public class NSBindingSelectionMarker_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSBindingSelectionMarker_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSBindingSelectionMarker (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSBindingSelectionMarker");
		}
	}
	
	[NSBlockOperation_Proxy]
	sealed public class NSBlockOperation_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSBlockOperation_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSBlockOperation (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSBlockOperation");
		}
	}
	
	[NSBundle_Proxy]
	sealed public class NSBundle_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSBundle_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSBundle (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSBundle");
		}
	}
	
	[NSByteCountFormatter_Proxy]
	sealed public class NSByteCountFormatter_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSByteCountFormatter_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSByteCountFormatter (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSByteCountFormatter");
		}
	}
	
	/// <summary>
	/// This is the last proxy in the first Foundation block; the cache delegate proxies follow in
	/// another namespace and then in a reopened Foundation block.
	/// </summary>
	[NSCache_Proxy]
	sealed public class NSCache_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSCache_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSCache (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSCache");
		}
	}
}

namespace Foundation__NSCache {
	/// <summary>
	/// This class lives in a separate namespace that is not nested inside Foundation and has no
	/// using directive for it. That is why its return type below must be written out in full.
	/// </summary>
	[_NSCacheDelegate_Proxy]
	sealed public class _NSCacheDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public _NSCacheDelegate_Proxy () :
			base ()
		{
		}

		/// <summary>
		/// The fully qualified Foundation.NSObject is needed here, since NSObject alone would not
		/// resolve in this namespace. The method returns null.
		/// </summary>
		public override Foundation.NSObject CreateObject (System.IntPtr v)
		{
			return null;
		}

		public override nint GetClassHandle (ref bool v) {
			// The only proxy in this file that sets the flag to true; every other GetClassHandle
			// sets it to false.
			v = true;
			// Looks up a name built from the namespace and the class name joined by underscores.
			return Class.GetHandle ("Foundation_NSCache__NSCacheDelegate");
		}
	}
}

namespace Foundation {
	[NSCacheDelegate_Proxy]
	sealed public class NSCacheDelegate_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSCacheDelegate_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSCacheDelegate (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			// Uses a long prefixed name instead of the bare type name, even though this proxy
			// builds a real instance.
			return Class.GetHandle ("Microsoft_macOS__Foundation_NSCacheDelegate");
		}
	}
	
	[NSCachedUrlResponse_Proxy]
	sealed public class NSCachedUrlResponse_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSCachedUrlResponse_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSCachedUrlResponse (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			// The native name spells URL in upper case, while the managed type uses Url. Keep the
			// two spellings distinct.
			return Class.GetHandle ("NSCachedURLResponse");
		}
	}
	
	[NSCalendar_Proxy]
	sealed public class NSCalendar_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSCalendar_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSCalendar (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSCalendar");
		}
	}
	
	[NSCalendarDate_Proxy]
	sealed public class NSCalendarDate_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSCalendarDate_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSCalendarDate (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSCalendarDate");
		}
	}
	
	[NSCharacterSet_Proxy]
	sealed public class NSCharacterSet_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSCharacterSet_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSCharacterSet (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSCharacterSet");
		}
	}
	
	[NSCoder_Proxy]
	sealed public class NSCoder_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSCoder_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSCoder (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSCoder");
		}
	}
	
	/// <summary>
	/// Like the cache delegate proxy, this one builds a managed instance but looks up a prefixed
	/// class name rather than the bare name.
	/// </summary>
	[NSCoding_Proxy]
	sealed public class NSCoding_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSCoding_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSCoding (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("Microsoft_macOS__Foundation_NSCoding");
		}
	}
	
	[NSComparisonPredicate_Proxy]
	sealed public class NSComparisonPredicate_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSComparisonPredicate_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSComparisonPredicate (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSComparisonPredicate");
		}
	}
	
	[NSCompoundPredicate_Proxy]
	sealed public class NSCompoundPredicate_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSCompoundPredicate_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSCompoundPredicate (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSCompoundPredicate");
		}
	}
	
	/// <summary>
	/// The condition and condition-lock proxies map their names directly with no prefix.
	/// </summary>
	[NSCondition_Proxy]
	sealed public class NSCondition_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSCondition_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSCondition (v);
		}

		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSCondition");
		}
	}
	
	[NSConditionLock_Proxy]
	sealed public class NSConditionLock_Proxy : ObjCRuntime.NSObjectProxyAttribute {
		public NSConditionLock_Proxy () :
			base ()
		{
		}

		public override NSObject CreateObject (System.IntPtr v)
		{
			return new NSConditionLock (v);
		}

		/// <summary>
		/// This is the final proxy; the flag is set to false and the bare class name is looked up,
		/// as in most entries above.
		/// </summary>
		public override nint GetClassHandle (ref bool v) {
			v = false;
			return Class.GetHandle ("NSConditionLock");
		}
	}
}
