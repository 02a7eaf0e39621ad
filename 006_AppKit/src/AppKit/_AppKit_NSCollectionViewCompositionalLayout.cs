/*
 * Maps AppKit collection-view and compositional-layout classes to their managed wrappers, one
 * sealed proxy attribute per class, each applied to itself. Every CreateObject present here casts
 * the raw pointer to NativeHandle and passes it to the wrapper's constructor. Every GetClassHandle
 * writes false to the ref flag and resolves the native class from a name string. The data-source,
 * delegate and element proxies use prefixed names, and the diffable data source proxy supplies
 * only the class lookup.
 */
#pragma warning disable format

using System;

namespace AppKit {
	/// <summary>
	/// Because the class is sealed, no subclass can change how this wrapper is built or how its
	/// class is resolved; the same holds for every proxy below.
	/// </summary>
	[NSCollectionLayoutAnchor_Proxy]
	public sealed class NSCollectionLayoutAnchor_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		/// <summary>
		/// The pointer passes through unchanged apart from the cast, with no check here, so a zero
		/// pointer reaches the constructor as it is.
		/// </summary>
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionLayoutAnchor ((global::ObjCRuntime.NativeHandle)v);
		}

		/// <summary>
		/// The flag is assigned before the lookup, so the caller's incoming value is overwritten on
		/// every call.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionLayoutAnchor");
		}
	}
	/// <summary>
	/// Boundary supplementary items resolve under their bare native name, like the other
	/// layout-building classes before the collection view proxy.
	/// </summary>
	[NSCollectionLayoutBoundarySupplementaryItem_Proxy]
	public sealed class NSCollectionLayoutBoundarySupplementaryItem_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionLayoutBoundarySupplementaryItem ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionLayoutBoundarySupplementaryItem");
		}
	}
	/// <summary>
	/// This proxy has the same shape as the anchor proxy. Only the wrapper type and the class name
	/// differ, so those two must be edited together.
	/// </summary>
	[NSCollectionLayoutDecorationItem_Proxy]
	public sealed class NSCollectionLayoutDecorationItem_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionLayoutDecorationItem ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionLayoutDecorationItem");
		}
	}
	/// <summary>
	/// If the name string and the managed type drift apart, the handle comes from one class while
	/// objects are wrapped as another.
	/// </summary>
	[NSCollectionLayoutDimension_Proxy]
	public sealed class NSCollectionLayoutDimension_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionLayoutDimension ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionLayoutDimension");
		}
	}
	[NSCollectionLayoutEdgeSpacing_Proxy]
	public sealed class NSCollectionLayoutEdgeSpacing_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionLayoutEdgeSpacing ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// Class.GetHandle receives a literal, so a misspelled name surfaces only at run time,
			// never at compile time.
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionLayoutEdgeSpacing");
		}
	}
	/// <summary>
	/// The group proxy builds NSCollectionLayoutGroup for any pointer it is given; it does not
	/// inspect the object's actual native class first.
	/// </summary>
	[NSCollectionLayoutGroup_Proxy]
	public sealed class NSCollectionLayoutGroup_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionLayoutGroup ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionLayoutGroup");
		}
	}
	/// <summary>
	/// The custom item used inside groups gets its own proxy, separate from NSCollectionLayoutItem
	/// below.
	/// </summary>
	[NSCollectionLayoutGroupCustomItem_Proxy]
	public sealed class NSCollectionLayoutGroupCustomItem_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionLayoutGroupCustomItem ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionLayoutGroupCustomItem");
		}
	}
	/// <summary>
	/// Plain layout items wrap into NSCollectionLayoutItem and resolve the identically named native
	/// class.
	/// </summary>
	[NSCollectionLayoutItem_Proxy]
	public sealed class NSCollectionLayoutItem_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionLayoutItem ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionLayoutItem");
		}
	}
	/// <summary>
	/// Sections resolve by bare name; like the other layout proxies, this one keeps no state
	/// between calls.
	/// </summary>
	[NSCollectionLayoutSection_Proxy]
	public sealed class NSCollectionLayoutSection_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionLayoutSection ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionLayoutSection");
		}
	}
	/// <summary>
	/// The size proxy's CreateObject depends only on the pointer argument, so repeated calls with
	/// one pointer each construct a new wrapper.
	/// </summary>
	[NSCollectionLayoutSize_Proxy]
	public sealed class NSCollectionLayoutSize_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionLayoutSize ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionLayoutSize");
		}
	}
	/// <summary>
	/// Spacing follows the same cast-and-construct path; the ref flag again ends up false.
	/// </summary>
	[NSCollectionLayoutSpacing_Proxy]
	public sealed class NSCollectionLayoutSpacing_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionLayoutSpacing ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionLayoutSpacing");
		}
	}
	/// <summary>
	/// The supplementary item proxy is distinct from the boundary variant above, and each resolves
	/// its own class name.
	/// </summary>
	[NSCollectionLayoutSupplementaryItem_Proxy]
	public sealed class NSCollectionLayoutSupplementaryItem_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionLayoutSupplementaryItem ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionLayoutSupplementaryItem");
		}
	}
	/// <summary>
	/// From here on the proxies cover the collection view itself and its layouts, data sources,
	/// delegates and items.
	/// </summary>
	[NSCollectionView_Proxy]
	public sealed class NSCollectionView_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionView ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionView");
		}
	}
	/// <summary>
	/// The compositional layout proxy resolves its native class under the bare name, unlike the
	/// delegate and data-source proxies that follow.
	/// </summary>
	[NSCollectionViewCompositionalLayout_Proxy]
	public sealed class NSCollectionViewCompositionalLayout_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionViewCompositionalLayout ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionViewCompositionalLayout");
		}
	}
	/// <summary>
	/// The configuration proxy wraps pointers as NSCollectionViewCompositionalLayoutConfiguration
	/// and resolves the native class of the same name.
	/// </summary>
	[NSCollectionViewCompositionalLayoutConfiguration_Proxy]
	public sealed class NSCollectionViewCompositionalLayoutConfiguration_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionViewCompositionalLayoutConfiguration ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionViewCompositionalLayoutConfiguration");
		}
	}
	[NSCollectionViewDataSource_Proxy]
	public sealed class NSCollectionViewDataSource_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionViewDataSource ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// The data source, delegate, flow-layout delegate and element proxies all resolve
			// Microsoft_macOS__AppKit_ prefixed names, while their CreateObject still builds the
			// unprefixed managed type.
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AppKit_NSCollectionViewDataSource");
		}
	}
	[NSCollectionViewDelegate_Proxy]
	public sealed class NSCollectionViewDelegate_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			// The delegate wrapper is constructed from the handle exactly as the concrete view
			// classes are; nothing here separates delegate objects from others.
			return new global::AppKit.NSCollectionViewDelegate ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AppKit_NSCollectionViewDelegate");
		}
	}
	[NSCollectionViewDelegateFlowLayout_Proxy]
	public sealed class NSCollectionViewDelegateFlowLayout_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionViewDelegateFlowLayout ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AppKit_NSCollectionViewDelegateFlowLayout");
		}
	}
	/// <summary>
	/// This proxy overrides only GetClassHandle, so object creation falls back to the base
	/// NSObjectProxyAttribute implementation.
	/// </summary>
	[NSCollectionViewDiffableDataSource_Proxy]
	public sealed class NSCollectionViewDiffableDataSource_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionViewDiffableDataSource");
		}
	}
	/// <summary>
	/// The element proxy joins the prefixed-name group, although its lookup sits among bare-named
	/// layout classes.
	/// </summary>
	[NSCollectionViewElement_Proxy]
	public sealed class NSCollectionViewElement_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionViewElement ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("Microsoft_macOS__AppKit_NSCollectionViewElement");
		}
	}
	/// <summary>
	/// The flow layout and its invalidation context get separate proxies, each bound to its own
	/// class name.
	/// </summary>
	[NSCollectionViewFlowLayout_Proxy]
	public sealed class NSCollectionViewFlowLayout_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionViewFlowLayout ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionViewFlowLayout");
		}
	}
	[NSCollectionViewFlowLayoutInvalidationContext_Proxy]
	public sealed class NSCollectionViewFlowLayoutInvalidationContext_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			// The invalidation context constructor receives the cast handle just like the layout
			// it belongs to.
			return new global::AppKit.NSCollectionViewFlowLayoutInvalidationContext ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionViewFlowLayoutInvalidationContext");
		}
	}
	/// <summary>
	/// The grid layout proxy wraps pointers as NSCollectionViewGridLayout and resolves the bare
	/// native name.
	/// </summary>
	[NSCollectionViewGridLayout_Proxy]
	public sealed class NSCollectionViewGridLayout_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionViewGridLayout ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionViewGridLayout");
		}
	}
	/// <summary>
	/// NSCollectionViewItem is distinct from NSCollectionLayoutItem above; confusing the two
	/// strings would bind the wrong native class.
	/// </summary>
	[NSCollectionViewItem_Proxy]
	public sealed class NSCollectionViewItem_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionViewItem ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionViewItem");
		}
	}
	/// <summary>
	/// The base layout class has its own proxy, separate from the flow, grid and compositional
	/// layouts.
	/// </summary>
	[NSCollectionViewLayout_Proxy]
	public sealed class NSCollectionViewLayout_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionViewLayout ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionViewLayout");
		}
	}
	/// <summary>
	/// Layout attributes wrap into NSCollectionViewLayoutAttributes, and the lookup leaves the ref
	/// flag false as in every proxy here.
	/// </summary>
	[NSCollectionViewLayoutAttributes_Proxy]
	public sealed class NSCollectionViewLayoutAttributes_Proxy  : global::ObjCRuntime.NSObjectProxyAttribute {
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new global::AppKit.NSCollectionViewLayoutAttributes ((global::ObjCRuntime.NativeHandle)v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return global::ObjCRuntime.Class.GetHandle ("NSCollectionViewLayoutAttributes");
		}
	}
}
