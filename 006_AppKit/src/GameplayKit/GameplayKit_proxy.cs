/*
 * Links GameplayKit native types to managed code in two ways. Three NSObjectProxyAttribute
 * subclasses handle classes: GetClassHandle clears its ref flag and resolves the Objective-C class
 * by name, and CreateObject wraps a native pointer in the same-named managed class. Seven
 * ProtocolProxyAttribute subclasses handle protocols: GetProtocolName returns the Objective-C
 * protocol name, and CreateObject builds the matching wrapper type, forwarding the pointer and the
 * bool unchanged. Every proxy is marked with its own attribute type and keeps no fields.
 */
using System;
using Foundation;
using ObjCRuntime;
using GameplayKit;
namespace GameplayKit {
    [GKState_Proxy]
    public sealed class GKState_Proxy : NSObjectProxyAttribute {
        public GKState_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GKState (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GKState");
        }
    }
}
namespace GameplayKit {
    [GKStateMachine_Proxy]
    public sealed class GKStateMachine_Proxy : NSObjectProxyAttribute {
        public GKStateMachine_Proxy () {}
        public override NSObject CreateObject (nint v){
            // Builds only a GKStateMachine, never a GKState. The two classes have separate proxies
            // even though their names share a prefix.
            return new GKStateMachine (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GKStateMachine");
        }
    }
}
namespace GameplayKit {
    [GKVoronoiNoiseSource_Proxy]
    public sealed class GKVoronoiNoiseSource_Proxy : NSObjectProxyAttribute {
        public GKVoronoiNoiseSource_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GKVoronoiNoiseSource (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GKVoronoiNoiseSource");
        }
    }
}
namespace GameplayKit {
    /// <summary>
    /// Protocol proxies carry no class handle. The protocol name returned below is the only native
    /// identifier this proxy supplies.
    /// </summary>
    [IGKAgentDelegate_Proxy]
    public sealed class IGKAgentDelegate_Proxy : ProtocolProxyAttribute {
        public IGKAgentDelegate_Proxy () {}
        public override INativeObject CreateObject (nint v, bool w){
            // The proxy's name starts with I, but the object built is the concrete
            // GKAgentDelegateWrapper, with v and w passed through in their original order.
            return new GKAgentDelegateWrapper (v, w);
        }
        public override string GetProtocolName (){
            return "GKAgentDelegate";
        }
    }
}
namespace GameplayKit {
    [IGKGameModel_Proxy]
    public sealed class IGKGameModel_Proxy : ProtocolProxyAttribute {
        public IGKGameModel_Proxy () {}
        public override INativeObject CreateObject (nint v, bool w){
            return new GKGameModelWrapper (v, w);
        }
        public override string GetProtocolName (){
            return "GKGameModel";
        }
    }
}
namespace GameplayKit {
    [IGKGameModelPlayer_Proxy]
    public sealed class IGKGameModelPlayer_Proxy : ProtocolProxyAttribute {
        public IGKGameModelPlayer_Proxy () {}
        public override INativeObject CreateObject (nint v, bool w){
            return new GKGameModelPlayerWrapper (v, w);
        }
        public override string GetProtocolName (){
            return "GKGameModelPlayer";
        }
    }
}
namespace GameplayKit {
    [IGKGameModelUpdate_Proxy]
    public sealed class IGKGameModelUpdate_Proxy : ProtocolProxyAttribute {
        public IGKGameModelUpdate_Proxy () {}
        public override INativeObject CreateObject (nint v, bool w){
            // GKGameModel, GKGameModelPlayer and GKGameModelUpdate each pair one protocol name
            // with one wrapper type. Copying a block without editing both the wrapper type and the
            // string would mismatch them.
            return new GKGameModelUpdateWrapper (v, w);
        }
        public override string GetProtocolName (){
            return "GKGameModelUpdate";
        }
    }
}
namespace GameplayKit {
    [IGKRandom_Proxy]
    public sealed class IGKRandom_Proxy : ProtocolProxyAttribute {
        public IGKRandom_Proxy () {}
        public override INativeObject CreateObject (nint v, bool w){
            return new GKRandomWrapper (v, w);
        }
        public override string GetProtocolName (){
            return "GKRandom";
        }
    }
}
namespace GameplayKit {
    [IGKSceneRootNodeType_Proxy]
    public sealed class IGKSceneRootNodeType_Proxy : ProtocolProxyAttribute {
        public IGKSceneRootNodeType_Proxy () {}
        public override INativeObject CreateObject (nint v, bool w){
            return new GKSceneRootNodeTypeWrapper (v, w);
        }
        public override string GetProtocolName (){
            // This string must match the native protocol name exactly; it is a literal and is not
            // derived from the wrapper type's name.
            return "GKSceneRootNodeType";
        }
    }
}
namespace GameplayKit {
    [IGKStrategist_Proxy]
    public sealed class IGKStrategist_Proxy : ProtocolProxyAttribute {
        public IGKStrategist_Proxy () {}
        public override INativeObject CreateObject (nint v, bool w){
            return new GKStrategistWrapper (v, w);
        }
        public override string GetProtocolName (){
            // Last protocol proxy here. As with the other six, both CreateObject arguments go
            // straight to the wrapper constructor with no checks.
            return "GKStrategist";
        }
    }
}
