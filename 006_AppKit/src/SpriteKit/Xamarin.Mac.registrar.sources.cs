/*
 * Maps native Objective-C class and protocol names to the managed SpriteKit and StoreKit types
 * that wrap them, with one small sealed proxy class per type. Each class derived from
 * NSObjectProxyAttribute pairs two methods: GetClassHandle looks up a native class by a fixed name
 * string and sets a ref flag, and CreateObject builds the matching managed object around a raw
 * native pointer. Each class derived from ProtocolProxyAttribute instead returns a protocol name
 * and builds a wrapper from a pointer plus a boolean it forwards unchanged. None of the classes
 * holds state, so their methods can be called in any order and any number of times.
 */
using System;
using ObjCRuntime;

namespace SpriteKit {
	/// <summary>
	/// Marked with its own type as an attribute, like every proxy class here, so renaming the class
	/// means renaming this attribute use as well or the code stops compiling.
	/// </summary>
	[SKLightNode_Proxy]
	public sealed class SKLightNode_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		/// <summary>
		/// Empty and parameterless, as in every proxy here, which lets the class be applied as an
		/// attribute with no arguments.
		/// </summary>
		public SKLightNode_Proxy ()
		{
		}

		/// <summary>
		/// Wraps the pointer v in a NativeHandle and passes it to the managed constructor that
		/// takes one. v is not checked, so a zero pointer reaches the constructor unchanged. The
		/// declared return type is NSObject, so a caller reaches the concrete type only through a
		/// cast.
		/// </summary>
		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKLightNode (new global::ObjCRuntime.NativeHandle (v));
		}

		/// <summary>
		/// Sets the ref flag to false, as every proxy whose CreateObject constructs an object does.
		/// Only the three underscore-prefixed proxies, whose CreateObject returns null, set it to
		/// true.
		/// </summary>
		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			// Looks the class up by its native name on every call, with no caching in this class,
			// then converts the handle to nint to fit the override's return type. The string must
			// match the native name exactly, because a misspelling compiles and only fails at run
			// time.
			return (nint) Class.GetHandle ("SKLightNode");
		}
	}

	/// <summary>
	/// Same shape as SKLightNode_Proxy: the lookup string equals the managed class name and
	/// CreateObject wraps v without checking it.
	/// </summary>
	[SKMutableTexture_Proxy]
	public sealed class SKMutableTexture_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKMutableTexture_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKMutableTexture (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKMutableTexture");
		}
	}

	/// <summary>
	/// Follows the pattern above: the constructor argument is a fresh NativeHandle built from v,
	/// and the flag is set to false before the lookup.
	/// </summary>
	[SKNode_Proxy]
	public sealed class SKNode_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKNode_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKNode (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKNode");
		}
	}

	/// <summary>
	/// Plain proxy whose native name and managed name are identical, so both must be renamed
	/// together to stay in step.
	/// </summary>
	[SKPhysicsBody_Proxy]
	public sealed class SKPhysicsBody_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPhysicsBody_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPhysicsBody (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKPhysicsBody");
		}
	}

	/// <summary>
	/// Builds the managed contact object directly from the raw pointer. No existing managed
	/// instance is looked up here, so each call constructs a new one.
	/// </summary>
	[SKPhysicsContact_Proxy]
	public sealed class SKPhysicsContact_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPhysicsContact_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPhysicsContact (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKPhysicsContact");
		}
	}

	/// <summary>
	/// The lookup name here is not the managed class name. It carries a Microsoft_macOS__SpriteKit_
	/// prefix, so renaming either the managed class or this string on its own breaks the pairing.
	/// </summary>
	[SKPhysicsContactDelegate_Proxy]
	public sealed class SKPhysicsContactDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPhysicsContactDelegate_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPhysicsContactDelegate (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("Microsoft_macOS__SpriteKit_SKPhysicsContactDelegate");
		}
	}

	/// <summary>
	/// First of six joint proxies. Each joint type has its own class and its own lookup string, and
	/// none of them shares a proxy with another.
	/// </summary>
	[SKPhysicsJoint_Proxy]
	public sealed class SKPhysicsJoint_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPhysicsJoint_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPhysicsJoint (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKPhysicsJoint");
		}
	}

	/// <summary>
	/// Joint proxy whose lookup string equals its managed class name, with the flag set to false as
	/// in the base joint proxy.
	/// </summary>
	[SKPhysicsJointFixed_Proxy]
	public sealed class SKPhysicsJointFixed_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPhysicsJointFixed_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPhysicsJointFixed (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKPhysicsJointFixed");
		}
	}

	/// <summary>
	/// Same two-step shape: CreateObject constructs from a NativeHandle, and GetClassHandle clears
	/// the flag and resolves the name.
	/// </summary>
	[SKPhysicsJointLimit_Proxy]
	public sealed class SKPhysicsJointLimit_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPhysicsJointLimit_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPhysicsJointLimit (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKPhysicsJointLimit");
		}
	}

	/// <summary>
	/// Joint proxy following the plain pattern; the name string and the managed type must keep the
	/// same spelling.
	/// </summary>
	[SKPhysicsJointPin_Proxy]
	public sealed class SKPhysicsJointPin_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPhysicsJointPin_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPhysicsJointPin (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKPhysicsJointPin");
		}
	}

	/// <summary>
	/// Plain joint proxy; v passes straight into the constructor with no zero check.
	/// </summary>
	[SKPhysicsJointSliding_Proxy]
	public sealed class SKPhysicsJointSliding_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPhysicsJointSliding_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPhysicsJointSliding (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKPhysicsJointSliding");
		}
	}

	/// <summary>
	/// Last of the joint proxies, following the same pattern as the base joint proxy.
	/// </summary>
	[SKPhysicsJointSpring_Proxy]
	public sealed class SKPhysicsJointSpring_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPhysicsJointSpring_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPhysicsJointSpring (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKPhysicsJointSpring");
		}
	}

	/// <summary>
	/// Proxy for the world type itself; its nested contact-delegate proxy follows in a separate
	/// namespace.
	/// </summary>
	[SKPhysicsWorld_Proxy]
	public sealed class SKPhysicsWorld_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPhysicsWorld_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPhysicsWorld (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKPhysicsWorld");
		}
	}
}
namespace SpriteKit__SKPhysicsWorld {
	/// <summary>
	/// This proxy's CreateObject returns null instead of building an object, and its GetClassHandle
	/// sets the flag to true; only the underscore-prefixed proxies pair them this way. The
	/// enclosing namespace joins the owning namespace and class with a double underscore, and the
	/// native name joins the same parts as namespace_class__type.
	/// </summary>
	[_SKPhysicsContactDelegate_Proxy]
	public sealed class _SKPhysicsContactDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public _SKPhysicsContactDelegate_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			// Ignores v and returns null whatever pointer it is given, so any caller must cope
			// with a null result from this proxy.
			return null;
		}

		public override nint GetClassHandle (ref bool v)
		{
			// Set to true, unlike the false used by every proxy that constructs an object in
			// CreateObject.
			v = true;
			return (nint) Class.GetHandle ("SpriteKit_SKPhysicsWorld__SKPhysicsContactDelegate");
		}
	}
}
namespace SpriteKit {

	/// <summary>
	/// Back in the SpriteKit namespace with the plain pattern: the name string matches the managed
	/// class and the flag is set to false.
	/// </summary>
	[SKRange_Proxy]
	public sealed class SKRange_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKRange_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKRange (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKRange");
		}
	}

	/// <summary>
	/// Plain proxy that wraps v in a NativeHandle and resolves a native class of the same name.
	/// </summary>
	[SKReachConstraints_Proxy]
	public sealed class SKReachConstraints_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKReachConstraints_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKReachConstraints (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKReachConstraints");
		}
	}

	/// <summary>
	/// Same pattern; the lookup repeats on each call because nothing is stored between calls.
	/// </summary>
	[SKReferenceNode_Proxy]
	public sealed class SKReferenceNode_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKReferenceNode_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKReferenceNode (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKReferenceNode");
		}
	}

	/// <summary>
	/// Plain proxy; an unknown name would surface only when the lookup runs, not at compile time.
	/// </summary>
	[SKRegion_Proxy]
	public sealed class SKRegion_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKRegion_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKRegion (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKRegion");
		}
	}

	/// <summary>
	/// Builds the managed renderer from the raw pointer, with the flag cleared before the name
	/// lookup.
	/// </summary>
	[SKRenderer_Proxy]
	public sealed class SKRenderer_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKRenderer_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKRenderer (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKRenderer");
		}
	}

	/// <summary>
	/// Plain proxy whose lookup string is identical to its managed class name.
	/// </summary>
	[SKScene_Proxy]
	public sealed class SKScene_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKScene_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKScene (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKScene");
		}
	}

	/// <summary>
	/// Delegate proxy with a prefixed lookup name, Microsoft_macOS__SpriteKit_, like the
	/// contact-delegate proxy earlier; the native name differs from the managed name.
	/// </summary>
	[SKSceneDelegate_Proxy]
	public sealed class SKSceneDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKSceneDelegate_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKSceneDelegate (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("Microsoft_macOS__SpriteKit_SKSceneDelegate");
		}
	}

	/// <summary>
	/// Plain proxy following the SKLightNode_Proxy shape.
	/// </summary>
	[SKShader_Proxy]
	public sealed class SKShader_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKShader_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKShader (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKShader");
		}
	}

	/// <summary>
	/// Constructs the managed node from a NativeHandle made from v; there is no zero check.
	/// </summary>
	[SKShapeNode_Proxy]
	public sealed class SKShapeNode_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKShapeNode_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKShapeNode (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKShapeNode");
		}
	}

	/// <summary>
	/// Plain node proxy; its name string and managed type share the same spelling.
	/// </summary>
	[SKSpriteNode_Proxy]
	public sealed class SKSpriteNode_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKSpriteNode_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKSpriteNode (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKSpriteNode");
		}
	}

	/// <summary>
	/// Plain proxy; the cast to nint adapts the looked-up handle to the override's return type.
	/// </summary>
	[SKTexture_Proxy]
	public sealed class SKTexture_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKTexture_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKTexture (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKTexture");
		}
	}

	/// <summary>
	/// Same pattern: the flag is cleared and the class is resolved by its unprefixed name.
	/// </summary>
	[SKTextureAtlas_Proxy]
	public sealed class SKTextureAtlas_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKTextureAtlas_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKTextureAtlas (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKTextureAtlas");
		}
	}

	/// <summary>
	/// First of the tile-related proxies, each following the plain pattern with a matching name
	/// string.
	/// </summary>
	[SKTileDefinition_Proxy]
	public sealed class SKTileDefinition_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKTileDefinition_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKTileDefinition (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKTileDefinition");
		}
	}

	/// <summary>
	/// Tile proxy; CreateObject wraps v, and GetClassHandle sets the flag to false and resolves the
	/// name.
	/// </summary>
	[SKTileGroup_Proxy]
	public sealed class SKTileGroup_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKTileGroup_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKTileGroup (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKTileGroup");
		}
	}

	/// <summary>
	/// Tile proxy with an unprefixed lookup string equal to the managed name.
	/// </summary>
	[SKTileGroupRule_Proxy]
	public sealed class SKTileGroupRule_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKTileGroupRule_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKTileGroupRule (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKTileGroupRule");
		}
	}

	/// <summary>
	/// Tile proxy building its node directly from the raw pointer.
	/// </summary>
	[SKTileMapNode_Proxy]
	public sealed class SKTileMapNode_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKTileMapNode_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKTileMapNode (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKTileMapNode");
		}
	}

	/// <summary>
	/// Last tile proxy, following the same plain pattern.
	/// </summary>
	[SKTileSet_Proxy]
	public sealed class SKTileSet_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKTileSet_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKTileSet (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKTileSet");
		}
	}

	/// <summary>
	/// Plain node proxy; the flag is false and the name is unprefixed.
	/// </summary>
	[SKTransformNode_Proxy]
	public sealed class SKTransformNode_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKTransformNode_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKTransformNode (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKTransformNode");
		}
	}

	/// <summary>
	/// Plain proxy; nothing is cached, so each call performs a fresh name lookup.
	/// </summary>
	[SKTransition_Proxy]
	public sealed class SKTransition_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKTransition_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKTransition (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKTransition");
		}
	}

	/// <summary>
	/// Constructs the managed object from a NativeHandle of v and resolves the same-named native
	/// class.
	/// </summary>
	[SKUniform_Proxy]
	public sealed class SKUniform_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKUniform_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKUniform (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKUniform");
		}
	}

	/// <summary>
	/// Plain node proxy following the SKLightNode_Proxy shape.
	/// </summary>
	[SKVideoNode_Proxy]
	public sealed class SKVideoNode_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKVideoNode_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKVideoNode (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKVideoNode");
		}
	}

	/// <summary>
	/// Plain proxy for the view type; the view delegate has its own prefixed proxy next.
	/// </summary>
	[SKView_Proxy]
	public sealed class SKView_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKView_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKView (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKView");
		}
	}

	/// <summary>
	/// Third SpriteKit delegate proxy whose native name carries the Microsoft_macOS__SpriteKit_
	/// prefix instead of matching the managed name.
	/// </summary>
	[SKViewDelegate_Proxy]
	public sealed class SKViewDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKViewDelegate_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKViewDelegate (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("Microsoft_macOS__SpriteKit_SKViewDelegate");
		}
	}

	/// <summary>
	/// Plain proxy; the grid variant below has a separate class and its own name string.
	/// </summary>
	[SKWarpGeometry_Proxy]
	public sealed class SKWarpGeometry_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKWarpGeometry_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKWarpGeometry (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKWarpGeometry");
		}
	}

	/// <summary>
	/// Final SpriteKit proxy, following the plain pattern with an unprefixed lookup name.
	/// </summary>
	[SKWarpGeometryGrid_Proxy]
	public sealed class SKWarpGeometryGrid_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKWarpGeometryGrid_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKWarpGeometryGrid (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKWarpGeometryGrid");
		}
	}
}

namespace StoreKit {
	/// <summary>
	/// Derives from ProtocolProxyAttribute rather than NSObjectProxyAttribute, so it names a
	/// protocol instead of resolving a class handle, and its CreateObject returns INativeObject
	/// rather than NSObject.
	/// </summary>
	[ISKDownloaderExtension_Proxy]
	public sealed class ISKDownloaderExtension_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public ISKDownloaderExtension_Proxy ()
		{
		}

		/// <summary>
		/// Passes the pointer, wrapped in a NativeHandle, together with the flag w straight to the
		/// wrapper's constructor; this method neither reads nor changes w.
		/// </summary>
		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new SKDownloaderExtensionWrapper (new global::ObjCRuntime.NativeHandle (v), w);
		}

		/// <summary>
		/// Returns a constant with no lookup. It equals the managed interface name without its
		/// leading I, a pattern shared by all six protocol proxies here.
		/// </summary>
		public override string GetProtocolName ()
		{
			return "SKDownloaderExtension";
		}
	}

	/// <summary>
	/// Protocol proxy for the payment queue delegate. A separate class proxy for the same delegate,
	/// SKPaymentQueueDelegate_Proxy, appears further down.
	/// </summary>
	[ISKPaymentQueueDelegate_Proxy]
	public sealed class ISKPaymentQueueDelegate_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public ISKPaymentQueueDelegate_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new SKPaymentQueueDelegateWrapper (new global::ObjCRuntime.NativeHandle (v), w);
		}

		public override string GetProtocolName ()
		{
			return "SKPaymentQueueDelegate";
		}
	}

	[ISKPaymentTransactionObserver_Proxy]
	public sealed class ISKPaymentTransactionObserver_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public ISKPaymentTransactionObserver_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new SKPaymentTransactionObserverWrapper (new global::ObjCRuntime.NativeHandle (v), w);
		}

		public override string GetProtocolName ()
		{
			return "SKPaymentTransactionObserver";
		}
	}

	/// <summary>
	/// Protocol proxy for the products request delegate; a class proxy and an underscore-prefixed
	/// proxy exist for it as well.
	/// </summary>
	[ISKProductsRequestDelegate_Proxy]
	public sealed class ISKProductsRequestDelegate_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public ISKProductsRequestDelegate_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new SKProductsRequestDelegateWrapper (new global::ObjCRuntime.NativeHandle (v), w);
		}

		public override string GetProtocolName ()
		{
			return "SKProductsRequestDelegate";
		}
	}

	/// <summary>
	/// Protocol proxy for the request delegate; its wrapper receives w unchanged.
	/// </summary>
	[ISKRequestDelegate_Proxy]
	public sealed class ISKRequestDelegate_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public ISKRequestDelegate_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new SKRequestDelegateWrapper (new global::ObjCRuntime.NativeHandle (v), w);
		}

		public override string GetProtocolName ()
		{
			return "SKRequestDelegate";
		}
	}

	/// <summary>
	/// Last protocol proxy, following the same three-part shape: an empty constructor, a wrapper
	/// built from pointer and flag, and a constant protocol name.
	/// </summary>
	[ISKStoreProductViewControllerDelegate_Proxy]
	public sealed class ISKStoreProductViewControllerDelegate_Proxy : global::ObjCRuntime.ProtocolProxyAttribute {
		public ISKStoreProductViewControllerDelegate_Proxy ()
		{
		}

		public override global::ObjCRuntime.INativeObject CreateObject (IntPtr v, bool w)
		{
			return new SKStoreProductViewControllerDelegateWrapper (new global::ObjCRuntime.NativeHandle (v), w);
		}

		public override string GetProtocolName ()
		{
			return "SKStoreProductViewControllerDelegate";
		}
	}

	/// <summary>
	/// First StoreKit class proxy, using the plain NSObjectProxyAttribute pattern with an
	/// unprefixed name.
	/// </summary>
	[SKArcadeService_Proxy]
	public sealed class SKArcadeService_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKArcadeService_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKArcadeService (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKArcadeService");
		}
	}

	/// <summary>
	/// Plain proxy; the name string matches the managed class, and the flag is set to false.
	/// </summary>
	[SKCloudServiceController_Proxy]
	public sealed class SKCloudServiceController_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKCloudServiceController_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKCloudServiceController (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKCloudServiceController");
		}
	}

	/// <summary>
	/// Plain proxy that wraps v without a zero check.
	/// </summary>
	[SKDownload_Proxy]
	public sealed class SKDownload_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKDownload_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKDownload (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKDownload");
		}
	}

	/// <summary>
	/// Mutable variant with its own proxy and its own lookup string, separate from SKPayment_Proxy
	/// below.
	/// </summary>
	[SKMutablePayment_Proxy]
	public sealed class SKMutablePayment_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKMutablePayment_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKMutablePayment (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKMutablePayment");
		}
	}

	/// <summary>
	/// Plain proxy resolving a native class whose name equals the managed one.
	/// </summary>
	[SKPayment_Proxy]
	public sealed class SKPayment_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPayment_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPayment (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKPayment");
		}
	}

	/// <summary>
	/// Plain proxy following the same construct-then-lookup shape.
	/// </summary>
	[SKPaymentDiscount_Proxy]
	public sealed class SKPaymentDiscount_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPaymentDiscount_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPaymentDiscount (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKPaymentDiscount");
		}
	}

	/// <summary>
	/// Plain proxy for the queue type; the lookup string is unprefixed.
	/// </summary>
	[SKPaymentQueue_Proxy]
	public sealed class SKPaymentQueue_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPaymentQueue_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPaymentQueue (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKPaymentQueue");
		}
	}

	/// <summary>
	/// This is the class proxy for SKPaymentQueueDelegate, alongside the protocol proxy
	/// ISKPaymentQueueDelegate_Proxy above. This one resolves a name with a
	/// Microsoft_macOS__StoreKit_ prefix and builds the managed class, whereas the other names the
	/// protocol and builds a wrapper.
	/// </summary>
	[SKPaymentQueueDelegate_Proxy]
	public sealed class SKPaymentQueueDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPaymentQueueDelegate_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPaymentQueueDelegate (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("Microsoft_macOS__StoreKit_SKPaymentQueueDelegate");
		}
	}

	/// <summary>
	/// Plain proxy for the transaction type, with an unprefixed name and the flag set to false.
	/// </summary>
	[SKPaymentTransaction_Proxy]
	public sealed class SKPaymentTransaction_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPaymentTransaction_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPaymentTransaction (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKPaymentTransaction");
		}
	}

	/// <summary>
	/// Class proxy paired with the ISKPaymentTransactionObserver protocol proxy; its native name
	/// carries the Microsoft_macOS__StoreKit_ prefix.
	/// </summary>
	[SKPaymentTransactionObserver_Proxy]
	public sealed class SKPaymentTransactionObserver_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKPaymentTransactionObserver_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKPaymentTransactionObserver (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("Microsoft_macOS__StoreKit_SKPaymentTransactionObserver");
		}
	}

	/// <summary>
	/// Plain proxy; the managed name and native name are identical.
	/// </summary>
	[SKProduct_Proxy]
	public sealed class SKProduct_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKProduct_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKProduct (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKProduct");
		}
	}

	/// <summary>
	/// Plain proxy following the SKLightNode_Proxy shape.
	/// </summary>
	[SKProductDiscount_Proxy]
	public sealed class SKProductDiscount_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKProductDiscount_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKProductDiscount (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKProductDiscount");
		}
	}

	/// <summary>
	/// Proxy for the request type; its nested delegate proxy follows in the
	/// StoreKit__SKProductsRequest namespace.
	/// </summary>
	[SKProductsRequest_Proxy]
	public sealed class SKProductsRequest_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKProductsRequest_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKProductsRequest (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKProductsRequest");
		}
	}
}
namespace StoreKit__SKProductsRequest {
	/// <summary>
	/// Underscore-prefixed proxy. CreateObject returns null, the flag is set to true, and the
	/// native name joins namespace, class and type as
	/// StoreKit_SKProductsRequest__SKProductsRequestDelegate.
	/// </summary>
	[_SKProductsRequestDelegate_Proxy]
	public sealed class _SKProductsRequestDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public _SKProductsRequestDelegate_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			// Returns null whatever v holds; no managed object is ever built by this proxy.
			return null;
			}

		public override nint GetClassHandle (ref bool v)
		{
			v = true;
			return (nint) Class.GetHandle ("StoreKit_SKProductsRequest__SKProductsRequestDelegate");
		}
	}
}
namespace StoreKit {

	/// <summary>
	/// Class proxy for the products request delegate, distinct from both the protocol proxy and the
	/// underscore-prefixed proxy; its native name uses the Microsoft_macOS__StoreKit_ prefix.
	/// </summary>
	[SKProductsRequestDelegate_Proxy]
	public sealed class SKProductsRequestDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKProductsRequestDelegate_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKProductsRequestDelegate (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("Microsoft_macOS__StoreKit_SKProductsRequestDelegate");
		}
	}

	/// <summary>
	/// Plain proxy for the response type, with a matching unprefixed name.
	/// </summary>
	[SKProductsResponse_Proxy]
	public sealed class SKProductsResponse_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKProductsResponse_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKProductsResponse (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKProductsResponse");
		}
	}

	/// <summary>
	/// Plain proxy; v becomes a NativeHandle passed to the one-argument constructor.
	/// </summary>
	[SKProductStorePromotionController_Proxy]
	public sealed class SKProductStorePromotionController_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKProductStorePromotionController_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKProductStorePromotionController (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKProductStorePromotionController");
		}
	}

	/// <summary>
	/// Plain proxy following the same construct-then-lookup shape.
	/// </summary>
	[SKProductSubscriptionPeriod_Proxy]
	public sealed class SKProductSubscriptionPeriod_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKProductSubscriptionPeriod_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKProductSubscriptionPeriod (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKProductSubscriptionPeriod");
		}
	}

	/// <summary>
	/// Plain proxy, kept separate from SKRequest_Proxy below and given its own name string.
	/// </summary>
	[SKReceiptRefreshRequest_Proxy]
	public sealed class SKReceiptRefreshRequest_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKReceiptRefreshRequest_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKReceiptRefreshRequest (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKReceiptRefreshRequest");
		}
	}

	/// <summary>
	/// Proxy for the base request type; its underscore-prefixed delegate proxy follows.
	/// </summary>
	[SKRequest_Proxy]
	public sealed class SKRequest_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public SKRequest_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return new SKRequest (new global::ObjCRuntime.NativeHandle (v));
		}

		public override nint GetClassHandle (ref bool v)
		{
			v = false;
			return (nint) Class.GetHandle ("SKRequest");
		}
	}
}
namespace StoreKit__SKRequest {
	/// <summary>
	/// Last underscore-prefixed proxy. Its namespace is StoreKit__SKRequest, CreateObject yields
	/// null, and GetClassHandle sets the flag to true before resolving
	/// StoreKit_SKRequest__SKRequestDelegate.
	/// </summary>
	[_SKRequestDelegate_Proxy]
	public sealed class _SKRequestDelegate_Proxy : global::ObjCRuntime.NSObjectProxyAttribute {
		public _SKRequestDelegate_Proxy ()
		{
		}

		public override global::Foundation.NSObject CreateObject (IntPtr v)
		{
			return null;
			}

		public override nint GetClassHandle (ref bool v)
		{
			// True here, matching the other two null-returning proxies and unlike every
			// constructing proxy.
			v = true;
			return (nint) Class.GetHandle ("StoreKit_SKRequest__SKRequestDelegate");
		}
	}
}
