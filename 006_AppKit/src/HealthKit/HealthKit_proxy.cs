/*
 * Connects native HealthKit Objective-C classes with their managed counterparts so a native
 * pointer can become the right managed object. Every class here derives from
 * NSObjectProxyAttribute, is marked with its own attribute type and holds no fields. Each one
 * overrides the same two methods. GetClassHandle sets its ref flag to false and returns the handle
 * that Class.GetHandle finds for a fixed native name. CreateObject passes the pointer to the
 * managed type's pointer-taking constructor. The native name usually equals the managed name; the
 * two CDA document proxies are the exception, spelling "CDA" in capitals in the native string.
 */
using System;
using Foundation;
using ObjCRuntime;
using HealthKit;
namespace HealthKit {
    /// <summary>
    /// Each proxy below pairs exactly one native class name with one managed type. When either side
    /// is renamed, both overrides must be kept in step.
    /// </summary>
    [HKActivityMoveModeObject_Proxy]
    public sealed class HKActivityMoveModeObject_Proxy : NSObjectProxyAttribute {
        /// <summary>
        /// Must stay public and parameterless, because the class is applied as its own attribute
        /// and that application calls this constructor.
        /// </summary>
        public HKActivityMoveModeObject_Proxy () {}
        public override NSObject CreateObject (nint v){
            // Each call constructs a fresh HKActivityMoveModeObject. Nothing is cached here, so
            // two calls with the same pointer give two distinct managed objects.
            return new HKActivityMoveModeObject (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKActivityMoveModeObject");
        }
    }
}
namespace HealthKit {
    [HKActivitySummary_Proxy]
    public sealed class HKActivitySummary_Proxy : NSObjectProxyAttribute {
        public HKActivitySummary_Proxy () {}
        public override NSObject CreateObject (nint v){
            // For example, a pointer p yields new HKActivitySummary(p), returned as NSObject to
            // fit the base override's signature.
            return new HKActivitySummary (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKActivitySummary");
        }
    }
}
namespace HealthKit {
    [HKActivitySummaryQuery_Proxy]
    public sealed class HKActivitySummaryQuery_Proxy : NSObjectProxyAttribute {
        public HKActivitySummaryQuery_Proxy () {}
        public override NSObject CreateObject (nint v){
            // Query classes are wrapped exactly like data classes; this proxy does nothing
            // specific to the object being a query.
            return new HKActivitySummaryQuery (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKActivitySummaryQuery");
        }
    }
}
namespace HealthKit {
    [HKActivitySummaryType_Proxy]
    public sealed class HKActivitySummaryType_Proxy : NSObjectProxyAttribute {
        public HKActivitySummaryType_Proxy () {}
        public override NSObject CreateObject (nint v){
            // HKActivitySummaryType has its own proxy separate from HKActivitySummary. The two
            // names differ only by the "Type" suffix.
            return new HKActivitySummaryType (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKActivitySummaryType");
        }
    }
}
namespace HealthKit {
    /// <summary>
    /// Adding a HealthKit class means copying one namespace block and editing the attribute, the
    /// class name, the type after new and the string literal.
    /// </summary>
    [HKAnchoredObjectQuery_Proxy]
    public sealed class HKAnchoredObjectQuery_Proxy : NSObjectProxyAttribute {
        public HKAnchoredObjectQuery_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKAnchoredObjectQuery (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKAnchoredObjectQuery");
        }
    }
}
namespace HealthKit {
    [HKAttachment_Proxy]
    public sealed class HKAttachment_Proxy : NSObjectProxyAttribute {
        public HKAttachment_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKAttachment (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // Lookup is by exact name, so "HKAttachment" does not match "HKAttachmentStore" in the
            // next proxy; each has its own literal.
            return (nint) Class.GetHandle ("HKAttachment");
        }
    }
}
namespace HealthKit {
    [HKAttachmentStore_Proxy]
    public sealed class HKAttachmentStore_Proxy : NSObjectProxyAttribute {
        public HKAttachmentStore_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKAttachmentStore (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKAttachmentStore");
        }
    }
}
namespace HealthKit {
    [HKAudiogramSample_Proxy]
    public sealed class HKAudiogramSample_Proxy : NSObjectProxyAttribute {
        public HKAudiogramSample_Proxy () {}
        public override NSObject CreateObject (nint v){
            // The pointer is not checked to be an audiogram sample; the managed constructor
            // receives it exactly as given.
            return new HKAudiogramSample (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKAudiogramSample");
        }
    }
}
namespace HealthKit {
    [HKAudiogramSampleType_Proxy]
    public sealed class HKAudiogramSampleType_Proxy : NSObjectProxyAttribute {
        public HKAudiogramSampleType_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKAudiogramSampleType (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // The literal "HKAudiogramSampleType" is looked up whole. Nothing here combines it
            // with the "HKAudiogramSample" name above.
            return (nint) Class.GetHandle ("HKAudiogramSampleType");
        }
    }
}
namespace HealthKit {
    [HKAudiogramSensitivityPoint_Proxy]
    public sealed class HKAudiogramSensitivityPoint_Proxy : NSObjectProxyAttribute {
        public HKAudiogramSensitivityPoint_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKAudiogramSensitivityPoint (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // Names the point class itself. The clamping-range class below is a distinct native
            // class with its own lookup.
            return (nint) Class.GetHandle ("HKAudiogramSensitivityPoint");
        }
    }
}
namespace HealthKit {
    [HKAudiogramSensitivityPointClampingRange_Proxy]
    public sealed class HKAudiogramSensitivityPointClampingRange_Proxy : NSObjectProxyAttribute {
        public HKAudiogramSensitivityPointClampingRange_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKAudiogramSensitivityPointClampingRange (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // "HKAudiogramSensitivityPointClampingRange" is looked up as one literal; it is not
            // built from the point class name.
            return (nint) Class.GetHandle ("HKAudiogramSensitivityPointClampingRange");
        }
    }
}
namespace HealthKit {
    [HKAudiogramSensitivityTest_Proxy]
    public sealed class HKAudiogramSensitivityTest_Proxy : NSObjectProxyAttribute {
        public HKAudiogramSensitivityTest_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKAudiogramSensitivityTest (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // As elsewhere, the ref flag was already set to false above, so the result of this
            // lookup does not affect the flag.
            return (nint) Class.GetHandle ("HKAudiogramSensitivityTest");
        }
    }
}
namespace HealthKit {
    [HKBiologicalSexObject_Proxy]
    public sealed class HKBiologicalSexObject_Proxy : NSObjectProxyAttribute {
        public HKBiologicalSexObject_Proxy () {}
        public override NSObject CreateObject (nint v){
            // Builds only HKBiologicalSexObject; the blood type object in the next proxy uses a
            // separate factory.
            return new HKBiologicalSexObject (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKBiologicalSexObject");
        }
    }
}
namespace HealthKit {
    [HKBloodTypeObject_Proxy]
    public sealed class HKBloodTypeObject_Proxy : NSObjectProxyAttribute {
        public HKBloodTypeObject_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKBloodTypeObject (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKBloodTypeObject");
        }
    }
}
namespace HealthKit {
    [HKCategorySample_Proxy]
    public sealed class HKCategorySample_Proxy : NSObjectProxyAttribute {
        public HKCategorySample_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKCategorySample (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // Sample and type classes come in pairs, such as HKCategorySample and HKCategoryType.
            // Each pair has two independent lookups.
            return (nint) Class.GetHandle ("HKCategorySample");
        }
    }
}
namespace HealthKit {
    [HKCategoryType_Proxy]
    public sealed class HKCategoryType_Proxy : NSObjectProxyAttribute {
        public HKCategoryType_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKCategoryType (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKCategoryType");
        }
    }
}
namespace HealthKit {
    [HKCdaDocument_Proxy]
    public sealed class HKCdaDocument_Proxy : NSObjectProxyAttribute {
        public HKCdaDocument_Proxy () {}
        public override NSObject CreateObject (nint v){
            // Builds the managed type HKCdaDocument, but the native lookup below uses a different
            // capitalization.
            return new HKCdaDocument (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // The native name is "HKCDADocument", with "CDA" in capitals, not the managed spelling
            // "HKCdaDocument". Objective-C class names are case-sensitive, so using the managed
            // spelling here would name a different class.
            return (nint) Class.GetHandle ("HKCDADocument");
        }
    }
}
namespace HealthKit {
    [HKCdaDocumentSample_Proxy]
    public sealed class HKCdaDocumentSample_Proxy : NSObjectProxyAttribute {
        public HKCdaDocumentSample_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKCdaDocumentSample (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // Same capitalization split as the previous proxy: the managed type is
            // HKCdaDocumentSample and the native name is "HKCDADocumentSample".
            return (nint) Class.GetHandle ("HKCDADocumentSample");
        }
    }
}
namespace HealthKit {
    [HKCharacteristicType_Proxy]
    public sealed class HKCharacteristicType_Proxy : NSObjectProxyAttribute {
        public HKCharacteristicType_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKCharacteristicType (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // From here on, the native names again equal the managed type names character for
            // character.
            return (nint) Class.GetHandle ("HKCharacteristicType");
        }
    }
}
namespace HealthKit {
    [HKClinicalCoding_Proxy]
    public sealed class HKClinicalCoding_Proxy : NSObjectProxyAttribute {
        public HKClinicalCoding_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKClinicalCoding (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKClinicalCoding");
        }
    }
}
namespace HealthKit {
    [HKClinicalRecord_Proxy]
    public sealed class HKClinicalRecord_Proxy : NSObjectProxyAttribute {
        public HKClinicalRecord_Proxy () {}
        public override NSObject CreateObject (nint v){
            // HKClinicalCoding, HKClinicalRecord and HKClinicalType are three separate proxies.
            // This one builds only a clinical record.
            return new HKClinicalRecord (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKClinicalRecord");
        }
    }
}
namespace HealthKit {
    [HKClinicalType_Proxy]
    public sealed class HKClinicalType_Proxy : NSObjectProxyAttribute {
        public HKClinicalType_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKClinicalType (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKClinicalType");
        }
    }
}
namespace HealthKit {
    [HKContactsLensSpecification_Proxy]
    public sealed class HKContactsLensSpecification_Proxy : NSObjectProxyAttribute {
        public HKContactsLensSpecification_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKContactsLensSpecification (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // The literal spells "Contacts" with a trailing s, matching the managed type. The
            // lookup is exact, so both forms must agree.
            return (nint) Class.GetHandle ("HKContactsLensSpecification");
        }
    }
}
namespace HealthKit {
    [HKContactsPrescription_Proxy]
    public sealed class HKContactsPrescription_Proxy : NSObjectProxyAttribute {
        public HKContactsPrescription_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKContactsPrescription (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // The prescription and lens specification classes are independent lookups; neither
            // proxy refers to the other.
            return (nint) Class.GetHandle ("HKContactsPrescription");
        }
    }
}
namespace HealthKit {
    [HKCorrelation_Proxy]
    public sealed class HKCorrelation_Proxy : NSObjectProxyAttribute {
        public HKCorrelation_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKCorrelation (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // HKCorrelation, HKCorrelationQuery and HKCorrelationType are each resolved by their
            // own literal, in three separate blocks.
            return (nint) Class.GetHandle ("HKCorrelation");
        }
    }
}
namespace HealthKit {
    [HKCorrelationQuery_Proxy]
    public sealed class HKCorrelationQuery_Proxy : NSObjectProxyAttribute {
        public HKCorrelationQuery_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKCorrelationQuery (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKCorrelationQuery");
        }
    }
}
namespace HealthKit {
    [HKCorrelationType_Proxy]
    public sealed class HKCorrelationType_Proxy : NSObjectProxyAttribute {
        public HKCorrelationType_Proxy () {}
        public override NSObject CreateObject (nint v){
            // Returns the managed correlation type object. The base override's return type is
            // NSObject, so callers see it through that type.
            return new HKCorrelationType (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKCorrelationType");
        }
    }
}
namespace HealthKit {
    [HKCumulativeQuantitySample_Proxy]
    public sealed class HKCumulativeQuantitySample_Proxy : NSObjectProxyAttribute {
        public HKCumulativeQuantitySample_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKCumulativeQuantitySample (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKCumulativeQuantitySample");
        }
    }
}
namespace HealthKit {
    [HKCumulativeQuantitySeriesSample_Proxy]
    public sealed class HKCumulativeQuantitySeriesSample_Proxy : NSObjectProxyAttribute {
        public HKCumulativeQuantitySeriesSample_Proxy () {}
        public override NSObject CreateObject (nint v){
            // The series sample and the plain cumulative sample are separate native classes. Each
            // CreateObject builds only its own managed type.
            return new HKCumulativeQuantitySeriesSample (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKCumulativeQuantitySeriesSample");
        }
    }
}
namespace HealthKit {
    [HKDeletedObject_Proxy]
    public sealed class HKDeletedObject_Proxy : NSObjectProxyAttribute {
        public HKDeletedObject_Proxy () {}
        public override NSObject CreateObject (nint v){
            // Deleted-object pointers are wrapped like any other; this method does not inspect the
            // native object.
            return new HKDeletedObject (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKDeletedObject");
        }
    }
}
namespace HealthKit {
    [HKDevice_Proxy]
    public sealed class HKDevice_Proxy : NSObjectProxyAttribute {
        public HKDevice_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKDevice (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // A single exact-name lookup, with no fallback name if it yields nothing.
            return (nint) Class.GetHandle ("HKDevice");
        }
    }
}
namespace HealthKit {
    [HKDiscreteQuantitySample_Proxy]
    public sealed class HKDiscreteQuantitySample_Proxy : NSObjectProxyAttribute {
        public HKDiscreteQuantitySample_Proxy () {}
        public override NSObject CreateObject (nint v){
            // The discrete sample mirrors the cumulative sample proxies above, with its own type
            // and its own literal.
            return new HKDiscreteQuantitySample (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKDiscreteQuantitySample");
        }
    }
}
namespace HealthKit {
    [HKDocumentQuery_Proxy]
    public sealed class HKDocumentQuery_Proxy : NSObjectProxyAttribute {
        public HKDocumentQuery_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKDocumentQuery (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // HKDocumentQuery, HKDocumentSample and HKDocumentType close the file as three
            // independent proxies.
            return (nint) Class.GetHandle ("HKDocumentQuery");
        }
    }
}
namespace HealthKit {
    [HKDocumentSample_Proxy]
    public sealed class HKDocumentSample_Proxy : NSObjectProxyAttribute {
        public HKDocumentSample_Proxy () {}
        public override NSObject CreateObject (nint v){
            return new HKDocumentSample (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            return (nint) Class.GetHandle ("HKDocumentSample");
        }
    }
}
namespace HealthKit {
    [HKDocumentType_Proxy]
    public sealed class HKDocumentType_Proxy : NSObjectProxyAttribute {
        public HKDocumentType_Proxy () {}
        public override NSObject CreateObject (nint v){
            // The last CreateObject here follows the same pattern: a new managed object built
            // directly from the pointer.
            return new HKDocumentType (v);
        }
        public override nint GetClassHandle (ref bool v){
            v = false;
            // The last lookup here. As with every proxy in this file, the handle comes only from
            // this literal and the ref flag is already false.
            return (nint) Class.GetHandle ("HKDocumentType");
        }
    }
}
