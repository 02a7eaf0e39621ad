/*
 * Maps Objective-C classes to managed AppKit wrapper types, with one small sealed proxy class per
 * type. Each proxy derives from NSObjectProxyAttribute and is tagged with an attribute of its own
 * type. GetClassHandle finds the native class by a name string through Class.GetHandle and reports
 * through isStatic what kind of entry it is. CreateObject builds the managed wrapper around a
 * native handle v. Most entries look up the plain class name and set isStatic to false. Several,
 * such as delegates, data sources and NSHapticFeedbackPerformer, look up a prefixed name instead,
 * and four entries in double-underscore namespaces set isStatic to true and return null from
 * CreateObject.
 */
#pragma warning disable APL0003

using ObjCRuntime;
using System;
using Foundation;
using AppKit;

namespace AppKit {
	/// <summary>
	/// The attribute on the class is the class itself, so every proxy both is an
	/// NSObjectProxyAttribute and is marked by one; new entries follow the same pattern of pairing
	/// the bracketed attribute with a matching class name.
	/// </summary>
	[NSGlassEffectContainerView_Proxy]
	sealed public class NSGlassEffectContainerView_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// Wraps the native pointer v in a new managed NSGlassEffectContainerView each time it is
		/// called; nothing here caches or reuses an earlier wrapper for the same handle.
		/// </summary>
		public override NSObject CreateObject (nint v) => new NSGlassEffectContainerView (v);
		/// <summary>
		/// isStatic is passed by ref, so it is written before the handle is returned; false marks
		/// an entry whose CreateObject builds real instances, and the class is found by its
		/// Objective-C name string.
		/// </summary>
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSGlassEffectContainerView"); }
	}
	[NSGlassEffectView_Proxy]
	sealed public class NSGlassEffectView_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSGlassEffectView (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSGlassEffectView"); }
	}
	[NSGlyphGenerator_Proxy]
	sealed public class NSGlyphGenerator_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// Like the other ordinary entries, the only link between this managed type and its native
		/// class is the literal name passed to Class.GetHandle, so a typo there goes unnoticed by
		/// the compiler.
		/// </summary>
		public override NSObject CreateObject (nint v) => new NSGlyphGenerator (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSGlyphGenerator"); }
	}
	[NSGlyphInfo_Proxy]
	sealed public class NSGlyphInfo_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSGlyphInfo (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSGlyphInfo"); }
	}
	[NSGradient_Proxy]
	sealed public class NSGradient_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSGradient (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSGradient"); }
	}
	[NSGraphicsContext_Proxy]
	sealed public class NSGraphicsContext_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSGraphicsContext (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSGraphicsContext"); }
	}
	[NSGridCell_Proxy]
	sealed public class NSGridCell_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSGridCell (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSGridCell"); }
	}
	[NSGridColumn_Proxy]
	sealed public class NSGridColumn_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSGridColumn (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSGridColumn"); }
	}
	[NSGridRow_Proxy]
	sealed public class NSGridRow_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSGridRow (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSGridRow"); }
	}
	[NSGridView_Proxy]
	sealed public class NSGridView_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// Each CreateObject depends on the wrapper type having a constructor that takes an nint,
		/// here NSGridView (nint).
		/// </summary>
		public override NSObject CreateObject (nint v) => new NSGridView (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSGridView"); }
	}
	[NSGroupTouchBarItem_Proxy]
	sealed public class NSGroupTouchBarItem_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSGroupTouchBarItem (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSGroupTouchBarItem"); }
	}
	[NSHapticFeedbackManager_Proxy]
	sealed public class NSHapticFeedbackManager_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSHapticFeedbackManager (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSHapticFeedbackManager"); }
	}
	[NSHapticFeedbackPerformer_Proxy]
	sealed public class NSHapticFeedbackPerformer_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// CreateObject still builds the managed NSHapticFeedbackPerformer, even though the class
		/// lookup below uses a different name from the type.
		/// </summary>
		public override NSObject CreateObject (nint v) => new NSHapticFeedbackPerformer (v);
		/// <summary>
		/// The lookup name carries the Microsoft_macOS__AppKit_ prefix instead of matching the C#
		/// type name, so changing either the type or this string does not change the other.
		/// </summary>
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("Microsoft_macOS__AppKit_NSHapticFeedbackPerformer"); }
	}
	[NSHelpManager_Proxy]
	sealed public class NSHelpManager_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSHelpManager (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSHelpManager"); }
	}
	[NSImage_Proxy]
	sealed public class NSImage_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSImage (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSImage"); }
	}
}
namespace AppKit__NSImage {
	/// <summary>
	/// Declared in its own namespace, formed from AppKit and NSImage joined by a double underscore,
	/// separate from the AppKit proxies around it.
	/// </summary>
	[_NSImageDelegate_Proxy]
	sealed public class _NSImageDelegate_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// Returns null instead of a wrapper, so no managed object is produced for a handle through
		/// this entry; this goes with isStatic being set to true below.
		/// </summary>
		public override NSObject CreateObject (nint v) => null;
		/// <summary>
		/// One of the four entries that set isStatic to true; the looked-up name combines AppKit,
		/// NSImage and _NSImageDelegate with underscores rather than using the type name alone.
		/// </summary>
		public override nint GetClassHandle (ref bool isStatic) {isStatic = true; return Class.GetHandle ("AppKit_NSImage__NSImageDelegate"); }
	}
}
namespace AppKit {
	[NSImageCell_Proxy]
	sealed public class NSImageCell_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSImageCell (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSImageCell"); }
	}
	[NSImageDelegate_Proxy]
	sealed public class NSImageDelegate_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// Builds an NSImageDelegate wrapper around v, unlike _NSImageDelegate_Proxy in the
		/// AppKit__NSImage namespace, which returns null.
		/// </summary>
		public override NSObject CreateObject (nint v) => new NSImageDelegate (v);
		/// <summary>
		/// Uses the same Microsoft_macOS__AppKit_ prefix as the other delegate entries, so the
		/// native class name and the managed type name differ.
		/// </summary>
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("Microsoft_macOS__AppKit_NSImageDelegate"); }
	}
	[NSImageRep_Proxy]
	sealed public class NSImageRep_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSImageRep (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSImageRep"); }
	}
	[NSImageSymbolConfiguration_Proxy]
	sealed public class NSImageSymbolConfiguration_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSImageSymbolConfiguration (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSImageSymbolConfiguration"); }
	}
	[NSImageView_Proxy]
	sealed public class NSImageView_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSImageView (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSImageView"); }
	}
	[NSItemBadge_Proxy]
	sealed public class NSItemBadge_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSItemBadge (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSItemBadge"); }
	}
	/// <summary>
	/// This proxy overrides only GetClassHandle; with no CreateObject override here, whatever the
	/// base class provides is used instead of constructing an NSLayoutAnchor.
	/// </summary>
	[NSLayoutAnchor_Proxy]
	sealed public class NSLayoutAnchor_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// isStatic is false, as for the entries that do build instances, even though this class
		/// builds none itself.
		/// </summary>
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSLayoutAnchor"); }
	}
	[NSLayoutConstraint_Proxy]
	sealed public class NSLayoutConstraint_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSLayoutConstraint (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSLayoutConstraint"); }
	}
	[NSLayoutDimension_Proxy]
	sealed public class NSLayoutDimension_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSLayoutDimension (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSLayoutDimension"); }
	}
	[NSLayoutGuide_Proxy]
	sealed public class NSLayoutGuide_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSLayoutGuide (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSLayoutGuide"); }
	}
	[NSLayoutManager_Proxy]
	sealed public class NSLayoutManager_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSLayoutManager (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSLayoutManager"); }
	}
	[NSLayoutManagerDelegate_Proxy]
	sealed public class NSLayoutManagerDelegate_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// Like the other delegate entries, this one creates a full managed wrapper and reports
		/// isStatic as false, while looking up a prefixed name.
		/// </summary>
		public override NSObject CreateObject (nint v) => new NSLayoutManagerDelegate (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("Microsoft_macOS__AppKit_NSLayoutManagerDelegate"); }
	}
	[NSLayoutXAxisAnchor_Proxy]
	sealed public class NSLayoutXAxisAnchor_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSLayoutXAxisAnchor (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSLayoutXAxisAnchor"); }
	}
	[NSLayoutYAxisAnchor_Proxy]
	sealed public class NSLayoutYAxisAnchor_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSLayoutYAxisAnchor (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSLayoutYAxisAnchor"); }
	}
	[NSLevelIndicator_Proxy]
	sealed public class NSLevelIndicator_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSLevelIndicator (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSLevelIndicator"); }
	}
	[NSLevelIndicatorCell_Proxy]
	sealed public class NSLevelIndicatorCell_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSLevelIndicatorCell (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSLevelIndicatorCell"); }
	}
	[NSMagnificationGestureRecognizer_Proxy]
	sealed public class NSMagnificationGestureRecognizer_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSMagnificationGestureRecognizer (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSMagnificationGestureRecognizer"); }
	}
}
namespace AppKit__NSMagnificationGestureRecognizer {
	/// <summary>
	/// The class is called Callback_Proxy, and its name says nothing about the native class; the
	/// link to the magnification recognizer comes only from the namespace and the lookup string.
	/// </summary>
	[Callback_Proxy]
	sealed public class Callback_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// Null here means this entry never turns a native handle into a managed object.
		/// </summary>
		public override NSObject CreateObject (nint v) => null;
		/// <summary>
		/// Sets isStatic to true and looks up a name with two leading underscores that does not
		/// follow the AppKit_ or Microsoft_macOS__AppKit_ patterns used elsewhere in this file.
		/// </summary>
		public override nint GetClassHandle (ref bool isStatic) {isStatic = true; return Class.GetHandle ("__NSMagnificationGestureRecognizer"); }
	}
}
namespace AppKit {
	[NSMatrix_Proxy]
	sealed public class NSMatrix_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSMatrix (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSMatrix"); }
	}
}
namespace AppKit__NSMatrix {
	/// <summary>
	/// Same shape as _NSImageDelegate_Proxy: a separate namespace, a null CreateObject and a static
	/// lookup, here for the matrix delegate.
	/// </summary>
	[_NSMatrixDelegate_Proxy]
	sealed public class _NSMatrixDelegate_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => null;
		/// <summary>
		/// The name joins AppKit, NSMatrix and _NSMatrixDelegate, following the pattern of the
		/// NSImage entry.
		/// </summary>
		public override nint GetClassHandle (ref bool isStatic) {isStatic = true; return Class.GetHandle ("AppKit_NSMatrix__NSMatrixDelegate"); }
	}
}
namespace AppKit {
	[NSMatrixDelegate_Proxy]
	sealed public class NSMatrixDelegate_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// Paired with _NSMatrixDelegate_Proxy above, this entry does produce a managed
		/// NSMatrixDelegate for a handle.
		/// </summary>
		public override NSObject CreateObject (nint v) => new NSMatrixDelegate (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("Microsoft_macOS__AppKit_NSMatrixDelegate"); }
	}
	[NSMenu_Proxy]
	sealed public class NSMenu_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSMenu (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSMenu"); }
	}
	/// <summary>
	/// Menu delegates follow the delegate pattern: a real wrapper from CreateObject and a prefixed
	/// class name.
	/// </summary>
	[NSMenuDelegate_Proxy]
	sealed public class NSMenuDelegate_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSMenuDelegate (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("Microsoft_macOS__AppKit_NSMenuDelegate"); }
	}
	[NSMenuItem_Proxy]
	sealed public class NSMenuItem_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSMenuItem (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSMenuItem"); }
	}
	[NSMenuItemBadge_Proxy]
	sealed public class NSMenuItemBadge_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSMenuItemBadge (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSMenuItemBadge"); }
	}
	[NSMenuItemCell_Proxy]
	sealed public class NSMenuItemCell_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSMenuItemCell (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSMenuItemCell"); }
	}
	[NSMenuToolbarItem_Proxy]
	sealed public class NSMenuToolbarItem_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSMenuToolbarItem (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSMenuToolbarItem"); }
	}
	[NSMutableFontCollection_Proxy]
	sealed public class NSMutableFontCollection_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSMutableFontCollection (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSMutableFontCollection"); }
	}
	[NSMutableParagraphStyle_Proxy]
	sealed public class NSMutableParagraphStyle_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSMutableParagraphStyle (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSMutableParagraphStyle"); }
	}
	/// <summary>
	/// The nib entries that follow map a base connector and two more specific connector types, each
	/// to its own native class name.
	/// </summary>
	[NSNib_Proxy]
	sealed public class NSNib_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSNib (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSNib"); }
	}
	[NSNibConnector_Proxy]
	sealed public class NSNibConnector_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSNibConnector (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSNibConnector"); }
	}
	[NSNibControlConnector_Proxy]
	sealed public class NSNibControlConnector_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSNibControlConnector (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSNibControlConnector"); }
	}
	[NSNibOutletConnector_Proxy]
	sealed public class NSNibOutletConnector_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSNibOutletConnector (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSNibOutletConnector"); }
	}
	[NSObjectController_Proxy]
	sealed public class NSObjectController_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSObjectController (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSObjectController"); }
	}
	/// <summary>
	/// Each OpenGL entry that follows maps its own native class by its exact name and builds a
	/// wrapper of the same name.
	/// </summary>
	[NSOpenGLContext_Proxy]
	sealed public class NSOpenGLContext_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSOpenGLContext (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSOpenGLContext"); }
	}
	[NSOpenGLLayer_Proxy]
	sealed public class NSOpenGLLayer_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSOpenGLLayer (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSOpenGLLayer"); }
	}
	[NSOpenGLPixelBuffer_Proxy]
	sealed public class NSOpenGLPixelBuffer_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSOpenGLPixelBuffer (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSOpenGLPixelBuffer"); }
	}
	[NSOpenGLPixelFormat_Proxy]
	sealed public class NSOpenGLPixelFormat_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSOpenGLPixelFormat (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSOpenGLPixelFormat"); }
	}
	[NSOpenGLView_Proxy]
	sealed public class NSOpenGLView_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSOpenGLView (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSOpenGLView"); }
	}
	[NSOpenPanel_Proxy]
	sealed public class NSOpenPanel_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSOpenPanel (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSOpenPanel"); }
	}
	/// <summary>
	/// This single delegate entry covers the panel type used just above; it is looked up under a
	/// prefixed name rather than a plain panel class name.
	/// </summary>
	[NSOpenSavePanelDelegate_Proxy]
	sealed public class NSOpenSavePanelDelegate_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSOpenSavePanelDelegate (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("Microsoft_macOS__AppKit_NSOpenSavePanelDelegate"); }
	}
	[NSOutlineView_Proxy]
	sealed public class NSOutlineView_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSOutlineView (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSOutlineView"); }
	}
	/// <summary>
	/// The data-source entry follows the delegate pattern, with a prefixed lookup name and a real
	/// wrapper from CreateObject.
	/// </summary>
	[NSOutlineViewDataSource_Proxy]
	sealed public class NSOutlineViewDataSource_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSOutlineViewDataSource (v);
		/// <summary>
		/// The same prefix is used for data sources and delegates alike, so the prefix alone does
		/// not tell which kind an entry is.
		/// </summary>
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("Microsoft_macOS__AppKit_NSOutlineViewDataSource"); }
	}
	[NSOutlineViewDelegate_Proxy]
	sealed public class NSOutlineViewDelegate_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSOutlineViewDelegate (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("Microsoft_macOS__AppKit_NSOutlineViewDelegate"); }
	}
	[NSPageController_Proxy]
	sealed public class NSPageController_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSPageController (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSPageController"); }
	}
}
namespace AppKit__NSPageController {
	/// <summary>
	/// The fourth entry in a double-underscore namespace, shaped the same way as the NSImage and
	/// NSMatrix delegate entries.
	/// </summary>
	[_NSPageControllerDelegate_Proxy]
	sealed public class _NSPageControllerDelegate_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// Returns null, like the other entries whose isStatic is true.
		/// </summary>
		public override NSObject CreateObject (nint v) => null;
		/// <summary>
		/// The static lookup name combines AppKit, NSPageController and _NSPageControllerDelegate.
		/// </summary>
		public override nint GetClassHandle (ref bool isStatic) {isStatic = true; return Class.GetHandle ("AppKit_NSPageController__NSPageControllerDelegate"); }
	}
}
namespace AppKit {
	[NSPageControllerDelegate_Proxy]
	sealed public class NSPageControllerDelegate_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// The counterpart of _NSPageControllerDelegate_Proxy, building an NSPageControllerDelegate
		/// wrapper around v.
		/// </summary>
		public override NSObject CreateObject (nint v) => new NSPageControllerDelegate (v);
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("Microsoft_macOS__AppKit_NSPageControllerDelegate"); }
	}
	[NSPageLayout_Proxy]
	sealed public class NSPageLayout_Proxy : NSObjectProxyAttribute {
		public override NSObject CreateObject (nint v) => new NSPageLayout (v);
		/// <summary>
		/// A plain entry whose native class name equals the managed type name, with isStatic false.
		/// </summary>
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSPageLayout"); }
	}
	[NSPanel_Proxy]
	sealed public class NSPanel_Proxy : NSObjectProxyAttribute {
		/// <summary>
		/// Builds an NSPanel wrapper; NSOpenPanel earlier in the file has its own entry and is not
		/// routed through this one.
		/// </summary>
		public override NSObject CreateObject (nint v) => new NSPanel (v);
		/// <summary>
		/// The last plain mapping in the file; isStatic false and the class is looked up by its own
		/// name.
		/// </summary>
		public override nint GetClassHandle (ref bool isStatic) {isStatic = false; return Class.GetHandle ("NSPanel"); }
	}
}
