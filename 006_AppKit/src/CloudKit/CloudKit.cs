/*
 * Registers thirty-two CloudKit mappings, all of the class kind; this namespace has no protocol
 * proxies. Each proxy is an attribute applied to its own type and holds no fields. It answers two
 * questions: which native class a name resolves to, and how to wrap a raw handle. GetClassHandle
 * always sets isCustomType to false and looks up a name identical to the managed type's name.
 * CreateObject calls the single-handle constructor and produces a new managed object on each call.
 */
using Foundation;
using ObjCRuntime;

namespace CloudKit {
    /// <summary>
    /// The native name is a literal, not derived from the type, so CKAcceptSharesOperation and its
    /// string must be kept in step by hand.
    /// </summary>
    [CKAcceptSharesOperation_Proxy]
    public sealed class CKAcceptSharesOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            // new always allocates, so repeated calls for one handle give separate managed
            // objects; nothing here reuses an earlier wrapper.
            return new CKAcceptSharesOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKAcceptSharesOperation");
        }
    }

    /// <summary>
    /// In the CKAllowedSharingOptions mapping, isCustomType is written before the lookup, so its
    /// incoming value never flows back to the caller.
    /// </summary>
    [CKAllowedSharingOptions_Proxy]
    public sealed class CKAllowedSharingOptions_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKAllowedSharingOptions (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKAllowedSharingOptions");
        }
    }

    [CKAsset_Proxy]
    public sealed class CKAsset_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            // Handle in, new CKAsset out, with no check on the handle at this level.
            return new CKAsset (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKAsset");
        }
    }

    /// <summary>
    /// CKContainer and CKDatabase each get a separate proxy, and neither refers to the other.
    /// </summary>
    [CKContainer_Proxy]
    public sealed class CKContainer_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKContainer (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKContainer");
        }
    }

    [CKDatabase_Proxy]
    public sealed class CKDatabase_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKDatabase (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKDatabase");
        }
    }

    /// <summary>
    /// CKDatabaseNotification is mapped apart from CKNotification further down, and each proxy
    /// builds only its own type.
    /// </summary>
    [CKDatabaseNotification_Proxy]
    public sealed class CKDatabaseNotification_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKDatabaseNotification (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKDatabaseNotification");
        }
    }

    /// <summary>
    /// CKDatabaseOperation and CKOperation below are separate mappings, so a handle wrapped through
    /// this proxy always comes back as CKDatabaseOperation.
    /// </summary>
    [CKDatabaseOperation_Proxy]
    public sealed class CKDatabaseOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKDatabaseOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKDatabaseOperation");
        }
    }

    [CKDatabaseSubscription_Proxy]
    public sealed class CKDatabaseSubscription_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKDatabaseSubscription (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            // The class lookup is repeated on every call; no result is cached.
            return Class.GetHandle ("CKDatabaseSubscription");
        }
    }

    /// <summary>
    /// The two identity-discovery operations differ only by the word All, in both the type and the
    /// native name.
    /// </summary>
    [CKDiscoverAllUserIdentitiesOperation_Proxy]
    public sealed class CKDiscoverAllUserIdentitiesOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKDiscoverAllUserIdentitiesOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKDiscoverAllUserIdentitiesOperation");
        }
    }

    /// <summary>
    /// Keep this literal distinct from the All variant above, or both proxies would look up and
    /// return the same class handle.
    /// </summary>
    [CKDiscoverUserIdentitiesOperation_Proxy]
    public sealed class CKDiscoverUserIdentitiesOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKDiscoverUserIdentitiesOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKDiscoverUserIdentitiesOperation");
        }
    }

    /// <summary>
    /// This is the first of the fetch operations; each fetch proxy pairs one operation type with
    /// the identical native name.
    /// </summary>
    [CKFetchDatabaseChangesOperation_Proxy]
    public sealed class CKFetchDatabaseChangesOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKFetchDatabaseChangesOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKFetchDatabaseChangesOperation");
        }
    }

    /// <summary>
    /// The CKFetchRecordChangesOperation mapping is distinct from the record-zone and database
    /// change fetches around it.
    /// </summary>
    [CKFetchRecordChangesOperation_Proxy]
    public sealed class CKFetchRecordChangesOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKFetchRecordChangesOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKFetchRecordChangesOperation");
        }
    }

    [CKFetchRecordsOperation_Proxy]
    public sealed class CKFetchRecordsOperation_Proxy : NSObjectProxyAttribute {
        /// <summary>
        /// The only input is the handle, so no ownership flag is involved here, unlike the protocol
        /// proxies elsewhere.
        /// </summary>
        public override NSObject CreateObject (nint handle) {
            return new CKFetchRecordsOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKFetchRecordsOperation");
        }
    }

    /// <summary>
    /// The configuration, operation and options for record-zone changes each have their own proxy,
    /// one after another.
    /// </summary>
    [CKFetchRecordZoneChangesConfiguration_Proxy]
    public sealed class CKFetchRecordZoneChangesConfiguration_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKFetchRecordZoneChangesConfiguration (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKFetchRecordZoneChangesConfiguration");
        }
    }

    [CKFetchRecordZoneChangesOperation_Proxy]
    public sealed class CKFetchRecordZoneChangesOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKFetchRecordZoneChangesOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKFetchRecordZoneChangesOperation");
        }
    }

    /// <summary>
    /// Uses the same two-method shape, with no state shared with the neighbouring configuration
    /// proxy.
    /// </summary>
    [CKFetchRecordZoneChangesOptions_Proxy]
    public sealed class CKFetchRecordZoneChangesOptions_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKFetchRecordZoneChangesOptions (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKFetchRecordZoneChangesOptions");
        }
    }

    /// <summary>
    /// The plural Zones sets this name apart from the zone-changes proxies above.
    /// </summary>
    [CKFetchRecordZonesOperation_Proxy]
    public sealed class CKFetchRecordZonesOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKFetchRecordZonesOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKFetchRecordZonesOperation");
        }
    }

    /// <summary>
    /// Nothing here depends on whether GetClassHandle or CreateObject is called first.
    /// </summary>
    [CKFetchShareMetadataOperation_Proxy]
    public sealed class CKFetchShareMetadataOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKFetchShareMetadataOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKFetchShareMetadataOperation");
        }
    }

    [CKFetchShareParticipantsOperation_Proxy]
    public sealed class CKFetchShareParticipantsOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            // Each call wraps the handle in a new CKFetchShareParticipantsOperation.
            return new CKFetchShareParticipantsOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKFetchShareParticipantsOperation");
        }
    }

    /// <summary>
    /// CKFetchSubscriptionsOperation is linked to the modify-subscriptions proxy further down only
    /// by naming; the two share no code or state.
    /// </summary>
    [CKFetchSubscriptionsOperation_Proxy]
    public sealed class CKFetchSubscriptionsOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKFetchSubscriptionsOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKFetchSubscriptionsOperation");
        }
    }

    /// <summary>
    /// The attribute applied to this class is the class itself, so reflection on the type returns
    /// an instance of it.
    /// </summary>
    [CKFetchWebAuthTokenOperation_Proxy]
    public sealed class CKFetchWebAuthTokenOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKFetchWebAuthTokenOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKFetchWebAuthTokenOperation");
        }
    }

    /// <summary>
    /// The CKLocationSortDescriptor mapping uses the same fixed-name lookup and handle constructor
    /// as the operation proxies.
    /// </summary>
    [CKLocationSortDescriptor_Proxy]
    public sealed class CKLocationSortDescriptor_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKLocationSortDescriptor (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKLocationSortDescriptor");
        }
    }

    /// <summary>
    /// Three modify operations follow, for records, record zones and subscriptions, each with its
    /// own native name.
    /// </summary>
    [CKModifyRecordsOperation_Proxy]
    public sealed class CKModifyRecordsOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKModifyRecordsOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKModifyRecordsOperation");
        }
    }

    [CKModifyRecordZonesOperation_Proxy]
    public sealed class CKModifyRecordZonesOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKModifyRecordZonesOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKModifyRecordZonesOperation");
        }
    }

    [CKModifySubscriptionsOperation_Proxy]
    public sealed class CKModifySubscriptionsOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKModifySubscriptionsOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            // A misspelt literal would not be caught by the compiler, because the name is only a
            // string.
            return Class.GetHandle ("CKModifySubscriptionsOperation");
        }
    }

    /// <summary>
    /// CKNotification, CKNotificationID and CKNotificationInfo are three separate mappings, and the
    /// suffix in each literal is what tells them apart.
    /// </summary>
    [CKNotification_Proxy]
    public sealed class CKNotification_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKNotification (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKNotification");
        }
    }

    [CKNotificationID_Proxy]
    public sealed class CKNotificationID_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKNotificationID (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKNotificationID");
        }
    }

    [CKNotificationInfo_Proxy]
    public sealed class CKNotificationInfo_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKNotificationInfo (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKNotificationInfo");
        }
    }

    [CKOperation_Proxy]
    public sealed class CKOperation_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            // Builds a plain CKOperation, never one of the more specific operation types mapped
            // above.
            return new CKOperation (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKOperation");
        }
    }

    /// <summary>
    /// CKOperationConfiguration and CKOperationGroup follow, each looking up its own native name.
    /// </summary>
    [CKOperationConfiguration_Proxy]
    public sealed class CKOperationConfiguration_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKOperationConfiguration (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKOperationConfiguration");
        }
    }

    [CKOperationGroup_Proxy]
    public sealed class CKOperationGroup_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            return new CKOperationGroup (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKOperationGroup");
        }
    }

    /// <summary>
    /// CKQuery is the last CloudKit mapping and is looked up by the same name as the managed type.
    /// </summary>
    [CKQuery_Proxy]
    public sealed class CKQuery_Proxy : NSObjectProxyAttribute {
        public override NSObject CreateObject (nint handle) {
            // As throughout this file, the handle goes to the constructor unchanged, and a zero
            // value is not rejected here.
            return new CKQuery (handle);
        }

        public override nint GetClassHandle (ref bool isCustomType) {
            isCustomType = false;
            return Class.GetHandle ("CKQuery");
        }
    }
}
