/*
 * Lets native GLKit Objective-C objects be wrapped in their managed types, using one small
 * attribute class per native class plus one for a protocol. Each NSObjectProxyAttribute subclass
 * overrides two methods. GetClassHandle sets its ref flag to false and resolves the native class
 * by a fixed name through Class.GetHandle. CreateObject passes a raw native pointer to the managed
 * type's pointer-taking constructor. The single ProtocolProxyAttribute subclass, for
 * GLKNamedEffect, returns a protocol name and builds a GLKNamedEffectWrapper instead. No class
 * holds a field, so no state is shared and the methods can be called in any order.
 */
using System;
using Foundation;
using ObjCRuntime;
using GLKit;
namespace GLKit {
    /// <summary>
    /// Every proxy class is marked with its own attribute type. Applying an attribute runs its
    /// parameterless constructor, which is why each class has the empty public constructor below.
    /// </summary>
    [GLKBaseEffect_Proxy]
    public sealed class GLKBaseEffect_Proxy : NSObjectProxyAttribute {
        public GLKBaseEffect_Proxy () {}
        /// <summary>
        /// Adds no check of its own: whatever pointer arrives goes straight to the GLKBaseEffect
        /// constructor, and each call builds a new managed object.
        /// </summary>
        public override NSObject CreateObject (nint v){
            return new GLKBaseEffect (v);
        }
        public override nint GetClassHandle (ref bool v){
            // The flag is set to false unconditionally, before the lookup. Every GetClassHandle
            // override in this document does the same, so callers always read false.
            v = false;
            // Objective-C class lookup is case-sensitive, so this literal must match the native
            // name exactly. Here it equals the managed type name.
            return (nint) Class.GetHandle ("GLKBaseEffect");
        }
    }
}
namespace GLKit {
    [GLKEffectProperty_Proxy]
    public sealed class GLKEffectProperty_Proxy : NSObjectProxyAttribute {
        public GLKEffectProperty_Proxy () {}
        public override NSObject CreateObject (nint v){
            // Always builds a GLKEffectProperty, whatever native class the pointer belongs to. The
            // Fog, Light, Material, Texture and Transform variants have their own proxies below.
            return new GLKEffectProperty (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKEffectProperty");
        }
    }
}
namespace GLKit {
    [GLKEffectPropertyFog_Proxy]
    public sealed class GLKEffectPropertyFog_Proxy : NSObjectProxyAttribute {
        public GLKEffectPropertyFog_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKEffectPropertyFog (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKEffectPropertyFog");
        }
    }
}
namespace GLKit {
    [GLKEffectPropertyLight_Proxy]
    public sealed class GLKEffectPropertyLight_Proxy : NSObjectProxyAttribute {
        public GLKEffectPropertyLight_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKEffectPropertyLight (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKEffectPropertyLight");
        }
    }
}
namespace GLKit {
    /// <summary>
    /// Adding a new GLKit class means copying one namespace block and editing four places: the
    /// attribute, the class name, the type after new, and the string literal.
    /// </summary>
    [GLKEffectPropertyMaterial_Proxy]
    public sealed class GLKEffectPropertyMaterial_Proxy : NSObjectProxyAttribute {
        public GLKEffectPropertyMaterial_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKEffectPropertyMaterial (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKEffectPropertyMaterial");
        }
    }
}
namespace GLKit {
    [GLKEffectPropertyTexture_Proxy]
    public sealed class GLKEffectPropertyTexture_Proxy : NSObjectProxyAttribute {
        public GLKEffectPropertyTexture_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKEffectPropertyTexture (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKEffectPropertyTexture");
        }
    }
}
namespace GLKit {
    [GLKEffectPropertyTransform_Proxy]
    public sealed class GLKEffectPropertyTransform_Proxy : NSObjectProxyAttribute {
        public GLKEffectPropertyTransform_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKEffectPropertyTransform (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKEffectPropertyTransform");
        }
    }
}
namespace GLKit {
    /// <summary>
    /// GLKMesh, GLKMeshBuffer, GLKMeshBufferAllocator and GLKSubmesh are four separate lookups.
    /// None of these names is matched by prefix, so each needs its own block.
    /// </summary>
    [GLKMesh_Proxy]
    public sealed class GLKMesh_Proxy : NSObjectProxyAttribute {
        public GLKMesh_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKMesh (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKMesh");
        }
    }
}
namespace GLKit {
    [GLKMeshBuffer_Proxy]
    public sealed class GLKMeshBuffer_Proxy : NSObjectProxyAttribute {
        public GLKMeshBuffer_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKMeshBuffer (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKMeshBuffer");
        }
    }
}
namespace GLKit {
    [GLKMeshBufferAllocator_Proxy]
    public sealed class GLKMeshBufferAllocator_Proxy : NSObjectProxyAttribute {
        public GLKMeshBufferAllocator_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKMeshBufferAllocator (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKMeshBufferAllocator");
        }
    }
}
namespace GLKit {
    [GLKNamedEffect_Proxy]
    public sealed class GLKNamedEffect_Proxy : NSObjectProxyAttribute {
        public GLKNamedEffect_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKNamedEffect (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // This lookup does not use the bare type name, unlike the other lookups in this file.
            // It uses the prefixed string "Microsoft_macOS__GLKit_GLKNamedEffect", so the handle
            // belongs to whatever class is registered under exactly that string.
            return (nint) Class.GetHandle ("Microsoft_macOS__GLKit_GLKNamedEffect");
        }
    }
}
namespace GLKit {
    [GLKReflectionMapEffect_Proxy]
    public sealed class GLKReflectionMapEffect_Proxy : NSObjectProxyAttribute {
        public GLKReflectionMapEffect_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKReflectionMapEffect (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKReflectionMapEffect");
        }
    }
}
namespace GLKit {
    [GLKSkyboxEffect_Proxy]
    public sealed class GLKSkyboxEffect_Proxy : NSObjectProxyAttribute {
        public GLKSkyboxEffect_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKSkyboxEffect (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKSkyboxEffect");
        }
    }
}
namespace GLKit {
    [GLKSubmesh_Proxy]
    public sealed class GLKSubmesh_Proxy : NSObjectProxyAttribute {
        public GLKSubmesh_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKSubmesh (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKSubmesh");
        }
    }
}
namespace GLKit {
    [GLKTextureInfo_Proxy]
    public sealed class GLKTextureInfo_Proxy : NSObjectProxyAttribute {
        public GLKTextureInfo_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKTextureInfo (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKTextureInfo");
        }
    }
}
namespace GLKit {
    [GLKTextureLoader_Proxy]
    public sealed class GLKTextureLoader_Proxy : NSObjectProxyAttribute {
        public GLKTextureLoader_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GLKTextureLoader (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GLKTextureLoader");
        }
    }
}
namespace GLKit {
    /// <summary>
    /// This is a protocol proxy rather than a class proxy. It has no class-handle lookup or ref
    /// flag, only a protocol name and a factory for the wrapper type.
    /// </summary>
    [IGLKNamedEffect_Proxy]
    public sealed class IGLKNamedEffect_Proxy : ProtocolProxyAttribute {
        public IGLKNamedEffect_Proxy () {}
        public override INativeObject CreateObject (nint v, bool w){
            // Both arguments are forwarded unchanged and in the same order; this method gives w no
            // meaning of its own.
            return new GLKNamedEffectWrapper (v, w);
        }
        public override string GetProtocolName (){
            // Returns the bare name "GLKNamedEffect", while GLKNamedEffect_Proxy above looks up
            // the prefixed class name. The two proxies therefore resolve different strings.
            return "GLKNamedEffect";
        }
    }
}
