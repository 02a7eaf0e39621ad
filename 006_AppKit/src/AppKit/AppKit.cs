/*
 * Maps native Objective-C classes to their managed wrapper types, with one sealed attribute class
 * per type, each marked with its own attribute. For each entry, GetClassHandle sets the
 * forceStaticClass flag and then finds the native class by a fixed name through Class.GetHandle.
 * CreateObject turns a raw native handle into the matching managed object through that type's
 * handle constructor. Most entries pass the managed type's own name and clear the flag. The
 * delegate, restoration and presentation-animator entries pass a prefixed name instead. The two
 * entries in the AppKit__NSTouchBar and AppKit__NSWindow namespaces set the flag and return null
 * from CreateObject. No entry holds state, so calls on different entries need no particular order.
 */
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit {
	/// <summary>Generated proxy for <see cref="AppKit.NSTouch" />.</summary>
	[NSTouch_Proxy]
	public sealed class NSTouch_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSTouch (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// The flag is a ref parameter, so whatever value the caller passed in is overwritten
			// with false before the native lookup runs.
			forceStaticClass = false;
			// The string is matched against the native class name as written; it is not derived
			// from the managed type, so renaming NSTouch in C# leaves this lookup unchanged.
			return Class.GetHandle ("NSTouch");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSTouchBar" />.</summary>
	[NSTouchBar_Proxy]
	public sealed class NSTouchBar_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSTouchBar (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// Cleared here as for NSTouch, unlike the underscore-prefixed delegate entry that
			// follows.
			forceStaticClass = false;
			// Finds the native class by the same name as the managed type; a handle of this class
			// is wrapped by the NSTouchBar handle constructor above.
			return Class.GetHandle ("NSTouchBar");
		}
	}
}

namespace AppKit__NSTouchBar {
	/// <summary>Generated proxy for the native class <c>AppKit_NSTouchBar__NSTouchBarDelegate</c>.</summary>
	[_NSTouchBarDelegate_Proxy]
	public sealed class _NSTouchBarDelegate_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => null;
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// This entry sets the flag to true, and its CreateObject returns null, so asking it
			// for an object from a handle yields no managed instance.
			forceStaticClass = true;
			// The name joins the namespace and type with underscores; it is not the plain
			// NSTouchBarDelegate, nor the prefixed name used by the entry below.
			return Class.GetHandle ("AppKit_NSTouchBar__NSTouchBarDelegate");
		}
	}

}

namespace AppKit {
	/// <summary>Generated proxy for <see cref="AppKit.NSTouchBarDelegate" />.</summary>
	[NSTouchBarDelegate_Proxy]
	public sealed class NSTouchBarDelegate_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSTouchBarDelegate (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// Cleared, and CreateObject here returns a new NSTouchBarDelegate rather than null,
			// which is the opposite pairing from the underscore-prefixed entry above.
			forceStaticClass = false;
			// The lookup name puts a prefix and the AppKit namespace ahead of the type name, so a
			// search for the plain NSTouchBarDelegate class would not return this handle.
			return Class.GetHandle ("Microsoft_macOS__AppKit_NSTouchBarDelegate");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSTouchBarItem" />.</summary>
	[NSTouchBarItem_Proxy]
	public sealed class NSTouchBarItem_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSTouchBarItem (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Plain name lookup; no field caches the result, so every call repeats the lookup.
			return Class.GetHandle ("NSTouchBarItem");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSTrackingArea" />.</summary>
	[NSTrackingArea_Proxy]
	public sealed class NSTrackingArea_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSTrackingArea (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// The native name matches the managed type exactly, so the two can be renamed only
			// together.
			return Class.GetHandle ("NSTrackingArea");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSTrackingSeparatorToolbarItem" />.</summary>
	[NSTrackingSeparatorToolbarItem_Proxy]
	public sealed class NSTrackingSeparatorToolbarItem_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSTrackingSeparatorToolbarItem (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// Because the assignment comes before the lookup, the flag is already false if
			// Class.GetHandle throws.
			forceStaticClass = false;
			// A handle of this class is wrapped by the NSTrackingSeparatorToolbarItem handle
			// constructor.
			return Class.GetHandle ("NSTrackingSeparatorToolbarItem");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSTreeController" />.</summary>
	[NSTreeController_Proxy]
	public sealed class NSTreeController_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSTreeController (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Whatever Class.GetHandle returns is passed back to the caller as is.
			return Class.GetHandle ("NSTreeController");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSTreeNode" />.</summary>
	[NSTreeNode_Proxy]
	public sealed class NSTreeNode_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSTreeNode (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Same name on both sides; CreateObject builds an NSTreeNode from the given handle.
			return Class.GetHandle ("NSTreeNode");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSTypesetter" />.</summary>
	[NSTypesetter_Proxy]
	public sealed class NSTypesetter_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSTypesetter (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Native and managed names are identical here, as in most entries of this file.
			return Class.GetHandle ("NSTypesetter");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSUserDefaultsController" />.</summary>
	[NSUserDefaultsController_Proxy]
	public sealed class NSUserDefaultsController_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSUserDefaultsController (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// The lookup is repeated on every call, since this class keeps no field to store the
			// handle.
			return Class.GetHandle ("NSUserDefaultsController");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSUserInterfaceCompressionOptions" />.</summary>
	[NSUserInterfaceCompressionOptions_Proxy]
	public sealed class NSUserInterfaceCompressionOptions_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSUserInterfaceCompressionOptions (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// The name passed is the managed type's own name, with no namespace or prefix.
			return Class.GetHandle ("NSUserInterfaceCompressionOptions");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSView" />.</summary>
	[NSView_Proxy]
	public sealed class NSView_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSView (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Plain lookup; CreateObject above wraps a handle of this class in a new NSView.
			return Class.GetHandle ("NSView");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSViewAnimation" />.</summary>
	[NSViewAnimation_Proxy]
	public sealed class NSViewAnimation_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSViewAnimation (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Flag cleared by the line above, then the native class is found by its plain name.
			return Class.GetHandle ("NSViewAnimation");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSViewController" />.</summary>
	[NSViewController_Proxy]
	public sealed class NSViewController_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSViewController (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// A handle of this class becomes a new NSViewController through CreateObject.
			return Class.GetHandle ("NSViewController");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSViewControllerPresentationAnimator" />.</summary>
	[NSViewControllerPresentationAnimator_Proxy]
	public sealed class NSViewControllerPresentationAnimator_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSViewControllerPresentationAnimator (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// Cleared, even though this entry, like the delegate entries, uses a prefixed native
			// name.
			forceStaticClass = false;
			// The lookup name carries a prefix plus the AppKit namespace, so it differs from the
			// managed type name. It has the same form as the delegate and restoration entries.
			return Class.GetHandle ("Microsoft_macOS__AppKit_NSViewControllerPresentationAnimator");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSViewLayoutRegion" />.</summary>
	[NSViewLayoutRegion_Proxy]
	public sealed class NSViewLayoutRegion_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSViewLayoutRegion (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Plain name; CreateObject wraps a handle of this class in an NSViewLayoutRegion.
			return Class.GetHandle ("NSViewLayoutRegion");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSVisualEffectView" />.</summary>
	[NSVisualEffectView_Proxy]
	public sealed class NSVisualEffectView_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSVisualEffectView (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// The string is matched as written, so its spelling must stay identical to the native
			// class name.
			return Class.GetHandle ("NSVisualEffectView");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSWindow" />.</summary>
	[NSWindow_Proxy]
	public sealed class NSWindow_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSWindow (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// The result goes straight back to the caller; nothing is stored on this attribute
			// instance.
			return Class.GetHandle ("NSWindow");
		}
	}
}

namespace AppKit__NSWindow {
	/// <summary>Generated proxy for the native class <c>AppKit_NSWindow__NSWindowDelegate</c>.</summary>
	[_NSWindowDelegate_Proxy]
	public sealed class _NSWindowDelegate_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => null;
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// As in the touch bar delegate entry, the flag is set to true here, and CreateObject
			// returns null instead of building a managed object.
			forceStaticClass = true;
			// The underscore-joined name is separate from the prefixed name used by the
			// NSWindowDelegate entry below. The two entries therefore resolve different native
			// classes.
			return Class.GetHandle ("AppKit_NSWindow__NSWindowDelegate");
		}
	}

}

namespace AppKit {
	/// <summary>Generated proxy for <see cref="AppKit.NSWindowController" />.</summary>
	[NSWindowController_Proxy]
	public sealed class NSWindowController_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSWindowController (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// The NSWindowController handle constructor wraps handles of this class.
			return Class.GetHandle ("NSWindowController");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSWindowDelegate" />.</summary>
	[NSWindowDelegate_Proxy]
	public sealed class NSWindowDelegate_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSWindowDelegate (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// Cleared, matching the non-null CreateObject that returns a new NSWindowDelegate.
			forceStaticClass = false;
			// Prefixed name with the AppKit namespace, not the plain type name, and not the
			// underscore-joined name used two entries above.
			return Class.GetHandle ("Microsoft_macOS__AppKit_NSWindowDelegate");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSWindowRestoration" />.</summary>
	[NSWindowRestoration_Proxy]
	public sealed class NSWindowRestoration_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSWindowRestoration (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Uses the same prefixed form as the delegate entries, although the managed type is
			// NSWindowRestoration.
			return Class.GetHandle ("Microsoft_macOS__AppKit_NSWindowRestoration");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSWindowTab" />.</summary>
	[NSWindowTab_Proxy]
	public sealed class NSWindowTab_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSWindowTab (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Plain name lookup with the flag already cleared.
			return Class.GetHandle ("NSWindowTab");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSWindowTabGroup" />.</summary>
	[NSWindowTabGroup_Proxy]
	public sealed class NSWindowTabGroup_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSWindowTabGroup (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// The native name equals the managed name NSWindowTabGroup.
			return Class.GetHandle ("NSWindowTabGroup");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSWorkspace" />.</summary>
	[NSWorkspace_Proxy]
	public sealed class NSWorkspace_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSWorkspace (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// No caching: each call asks Class.GetHandle again for the NSWorkspace class.
			return Class.GetHandle ("NSWorkspace");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSWorkspaceAuthorization" />.</summary>
	[NSWorkspaceAuthorization_Proxy]
	public sealed class NSWorkspaceAuthorization_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSWorkspaceAuthorization (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// A handle of this class is wrapped by the NSWorkspaceAuthorization handle
			// constructor.
			return Class.GetHandle ("NSWorkspaceAuthorization");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSWorkspaceOpenConfiguration" />.</summary>
	[NSWorkspaceOpenConfiguration_Proxy]
	public sealed class NSWorkspaceOpenConfiguration_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSWorkspaceOpenConfiguration (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Same plain pattern as the workspace entries above.
			return Class.GetHandle ("NSWorkspaceOpenConfiguration");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSWritingToolsCoordinator" />.</summary>
	[NSWritingToolsCoordinator_Proxy]
	public sealed class NSWritingToolsCoordinator_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSWritingToolsCoordinator (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Plain name; CreateObject builds an NSWritingToolsCoordinator from the handle.
			return Class.GetHandle ("NSWritingToolsCoordinator");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSWritingToolsCoordinatorAnimationParameters" />.</summary>
	[NSWritingToolsCoordinatorAnimationParameters_Proxy]
	public sealed class NSWritingToolsCoordinatorAnimationParameters_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSWritingToolsCoordinatorAnimationParameters (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Native and managed names match exactly for this entry.
			return Class.GetHandle ("NSWritingToolsCoordinatorAnimationParameters");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSWritingToolsCoordinatorContext" />.</summary>
	[NSWritingToolsCoordinatorContext_Proxy]
	public sealed class NSWritingToolsCoordinatorContext_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSWritingToolsCoordinatorContext (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Lookup by the plain name, with the result returned as is.
			return Class.GetHandle ("NSWritingToolsCoordinatorContext");
		}
	}

	/// <summary>Generated proxy for <see cref="AppKit.NSWritingToolsCoordinatorDelegate" />.</summary>
	[NSWritingToolsCoordinatorDelegate_Proxy]
	public sealed class NSWritingToolsCoordinatorDelegate_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new NSWritingToolsCoordinatorDelegate (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// Cleared, as for the other entries whose CreateObject builds a managed instance.
			forceStaticClass = false;
			// Prefixed name following the same form as the AppKit delegate entries above, so a
			// plain-name lookup would not find this class.
			return Class.GetHandle ("Microsoft_macOS__AppKit_NSWritingToolsCoordinatorDelegate");
		}
	}

}
