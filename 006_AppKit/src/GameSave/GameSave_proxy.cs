/*
 * Lets the three native GameSave classes be wrapped in their managed types. Each proxy's
 * GetClassHandle clears its ref flag and finds the Objective-C class by its exact name.
 * CreateObject turns a native pointer into the managed object of the same name. None of the
 * proxies keeps any state.
 */
using System;
using Foundation;
using ObjCRuntime;
using GameSave;
namespace GameSave {
    [GSSyncedDirectory_Proxy]
    public sealed class GSSyncedDirectory_Proxy : NSObjectProxyAttribute {
        public GSSyncedDirectory_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GSSyncedDirectory (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GSSyncedDirectory");
        }
    }
}
namespace GameSave {
    [GSSyncedDirectoryState_Proxy]
    public sealed class GSSyncedDirectoryState_Proxy : NSObjectProxyAttribute {
        public GSSyncedDirectoryState_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GSSyncedDirectoryState (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // The native string and the managed type name match for all three GameSave proxies,
            // but they are kept separately. Renaming one side does not update the other.
            return (nint) Class.GetHandle ("GSSyncedDirectoryState");
        }
    }
}
namespace GameSave {
    [GSSyncedDirectoryVersion_Proxy]
    public sealed class GSSyncedDirectoryVersion_Proxy : NSObjectProxyAttribute {
        public GSSyncedDirectoryVersion_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new GSSyncedDirectoryVersion (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("GSSyncedDirectoryVersion");
        }
    }
}
