/*
 * Maps native Objective-C handles to managed wrapper objects for WebKit, Accessibility, Accounts,
 * AdServices, AdSupport and AppKit types. Each sealed class derives from one of three proxy
 * attribute bases and is marked with itself as an attribute, so code that reads attributes from
 * one of these types gets an instance whose overrides it can call. Classes on
 * INativeObjectProxyAttribute and ProtocolProxyAttribute pass a pointer and a flag straight into a
 * wrapper constructor, and the protocol ones also report a literal native protocol name. Classes
 * on NSObjectProxyAttribute build the object from the pointer alone and return a class handle
 * looked up by a literal native class name, clearing the ref flag first. No state is shared
 * between classes, and no call order between their methods is required.
 */
[assembly: System.Reflection.AssemblyVersionAttribute("1.0.0.0")]
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// The class carries itself as its attribute; its only override is CreateObject, so no native
    /// class or protocol name is reported for this wrapper.
    /// </summary>
    [WebPolicyDelegateWrapper_Proxy]
    public sealed class WebPolicyDelegateWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// A new wrapper is built on every call and nothing is cached, so two calls with the same
        /// pointer yield two distinct managed objects; neither argument is checked before the
        /// constructor runs.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WebPolicyDelegateWrapper(v, w);
        }
    }
}
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Same shape as the proxy above: one override that forwards the pointer and flag to the
    /// resource-load wrapper's constructor.
    /// </summary>
    [WebResourceLoadDelegateWrapper_Proxy]
    public sealed class WebResourceLoadDelegateWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// The pointer and flag reach the constructor unchanged, so any validation of them happens
        /// there or nowhere.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WebResourceLoadDelegateWrapper(v, w);
        }
    }
}
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the UI delegate wrapper, with CreateObject as its single override.
    /// </summary>
    [WebUIDelegateWrapper_Proxy]
    public sealed class WebUIDelegateWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// Each call allocates a fresh wrapper around the given pointer.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WebUIDelegateWrapper(v, w);
        }
    }
}
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the download delegate wrapper; it supplies only object creation.
    /// </summary>
    [WKDownloadDelegateWrapper_Proxy]
    public sealed class WKDownloadDelegateWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// Both arguments are forwarded in the same order the method receives them.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WKDownloadDelegateWrapper(v, w);
        }
    }
}
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the cookie store observer wrapper, with creation as its only override.
    /// </summary>
    [WKHttpCookieStoreObserverWrapper_Proxy]
    public sealed class WKHttpCookieStoreObserverWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// No lookup of an existing wrapper is made here; a new one is returned every time.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WKHttpCookieStoreObserverWrapper(v, w);
        }
    }
}
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the navigation delegate wrapper, built the same way as the other WebKit proxies in
    /// this file.
    /// </summary>
    [WKNavigationDelegateWrapper_Proxy]
    public sealed class WKNavigationDelegateWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// The returned object is typed as INativeObject, so callers needing the concrete wrapper
        /// must cast it.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WKNavigationDelegateWrapper(v, w);
        }
    }
}
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the reply-capable script message handler wrapper, kept separate from the plain
    /// handler proxy below.
    /// </summary>
    [WKScriptMessageHandlerWithReplyWrapper_Proxy]
    public sealed class WKScriptMessageHandlerWithReplyWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// Builds the reply-capable wrapper; swapping this with the plain handler's constructor
        /// would give callers the wrong wrapper type.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WKScriptMessageHandlerWithReplyWrapper(v, w);
        }
    }
}
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the plain script message handler wrapper.
    /// </summary>
    [WKScriptMessageHandlerWrapper_Proxy]
    public sealed class WKScriptMessageHandlerWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// A new wrapper is created from the pointer and flag on each call.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WKScriptMessageHandlerWrapper(v, w);
        }
    }
}
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the WK-prefixed UI delegate wrapper, distinct from the Web-prefixed one above.
    /// </summary>
    [WKUIDelegateWrapper_Proxy]
    public sealed class WKUIDelegateWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// Forwards both arguments unchanged to the wrapper constructor.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WKUIDelegateWrapper(v, w);
        }
    }
}
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the URL scheme handler wrapper, with creation as its only override.
    /// </summary>
    [WKUrlSchemeHandlerWrapper_Proxy]
    public sealed class WKUrlSchemeHandlerWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// No caching: each call allocates a new wrapper object.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WKUrlSchemeHandlerWrapper(v, w);
        }
    }
}
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the URL scheme task wrapper.
    /// </summary>
    [WKUrlSchemeTaskWrapper_Proxy]
    public sealed class WKUrlSchemeTaskWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// The pointer and flag are passed straight through without checks.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WKUrlSchemeTaskWrapper(v, w);
        }
    }
}
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the web extension controller delegate wrapper.
    /// </summary>
    [WKWebExtensionControllerDelegateWrapper_Proxy]
    public sealed class WKWebExtensionControllerDelegateWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// A fresh wrapper is returned on every call.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WKWebExtensionControllerDelegateWrapper(v, w);
        }
    }
}
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the web extension tab wrapper.
    /// </summary>
    [WKWebExtensionTabWrapper_Proxy]
    public sealed class WKWebExtensionTabWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// Constructs the tab wrapper from the given pointer and flag.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WKWebExtensionTabWrapper(v, w);
        }
    }
}
namespace WebKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the web extension window wrapper, the last INativeObjectProxyAttribute proxy here;
    /// the following classes use the NSObject and protocol bases instead.
    /// </summary>
    [WKWebExtensionWindowWrapper_Proxy]
    public sealed class WKWebExtensionWindowWrapper_Proxy : INativeObjectProxyAttribute {
        
        /// <summary>
        /// Forwards both arguments unchanged, as the other WebKit proxies do.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::WebKit.WKWebExtensionWindowWrapper(v, w);
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// NSObject-based proxy: CreateObject takes only the pointer, and GetClassHandle names the
    /// native class to bind to.
    /// </summary>
    [AXBrailleMap_Proxy]
    public sealed class AXBrailleMap_Proxy : NSObjectProxyAttribute {
        
        /// <summary>
        /// The one-argument constructor is used, so no flag reaches this object, unlike the wrapper
        /// proxies above.
        /// </summary>
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXBrailleMap(v);
        }
        
        /// <summary>
        /// The ref flag is set to false before the lookup, so the caller sees false whatever it
        /// passed in; the handle comes from a lookup by the literal class name, which must match
        /// the native spelling exactly.
        /// </summary>
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXBrailleMap");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the braille table class; the class name string matches the C# type name.
    /// </summary>
    [AXBrailleTable_Proxy]
    public sealed class AXBrailleTable_Proxy : NSObjectProxyAttribute {
        
        /// <summary>
        /// A new managed object is built around the pointer on each call.
        /// </summary>
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXBrailleTable(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXBrailleTable");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the braille translation result class.
    /// </summary>
    [AXBrailleTranslationResult_Proxy]
    public sealed class AXBrailleTranslationResult_Proxy : NSObjectProxyAttribute {
        
        /// <summary>
        /// Creates the result object from the pointer alone.
        /// </summary>
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXBrailleTranslationResult(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXBrailleTranslationResult");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the braille translator class.
    /// </summary>
    [AXBrailleTranslator_Proxy]
    public sealed class AXBrailleTranslator_Proxy : NSObjectProxyAttribute {
        
        /// <summary>
        /// Each call allocates a new managed instance.
        /// </summary>
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXBrailleTranslator(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXBrailleTranslator");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the categorical axis descriptor class.
    /// </summary>
    [AXCategoricalDataAxisDescriptor_Proxy]
    public sealed class AXCategoricalDataAxisDescriptor_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXCategoricalDataAxisDescriptor(v);
        }
        
        /// <summary>
        /// Clears the flag and returns the handle found under the class's literal name.
        /// </summary>
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXCategoricalDataAxisDescriptor");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the chart descriptor class.
    /// </summary>
    [AXChartDescriptor_Proxy]
    public sealed class AXChartDescriptor_Proxy : NSObjectProxyAttribute {
        
        /// <summary>
        /// Builds a managed chart descriptor around the given pointer.
        /// </summary>
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXChartDescriptor(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXChartDescriptor");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the custom content class.
    /// </summary>
    [AXCustomContent_Proxy]
    public sealed class AXCustomContent_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXCustomContent(v);
        }
        
        /// <summary>
        /// The flag ends false on return, as in every GetClassHandle override in this file.
        /// </summary>
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXCustomContent");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the data point class.
    /// </summary>
    [AXDataPoint_Proxy]
    public sealed class AXDataPoint_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXDataPoint(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXDataPoint");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the data point value class, separate from the data point proxy above.
    /// </summary>
    [AXDataPointValue_Proxy]
    public sealed class AXDataPointValue_Proxy : NSObjectProxyAttribute {
        
        /// <summary>
        /// Returns a value object, not a data point; the two constructors must not be swapped.
        /// </summary>
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXDataPointValue(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXDataPointValue");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the data series descriptor class.
    /// </summary>
    [AXDataSeriesDescriptor_Proxy]
    public sealed class AXDataSeriesDescriptor_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXDataSeriesDescriptor(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXDataSeriesDescriptor");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the live audio graph class.
    /// </summary>
    [AXLiveAudioGraph_Proxy]
    public sealed class AXLiveAudioGraph_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXLiveAudioGraph(v);
        }
        
        /// <summary>
        /// A misspelled class name here would make the lookup return a different handle without any
        /// compile-time error.
        /// </summary>
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXLiveAudioGraph");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the base math expression class; the subclasses that follow each get their own
    /// proxy.
    /// </summary>
    [AXMathExpression_Proxy]
    public sealed class AXMathExpression_Proxy : NSObjectProxyAttribute {
        
        /// <summary>
        /// Creates the base expression type; a subclass instance needs its own proxy below to get
        /// the matching managed type.
        /// </summary>
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpression(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpression");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the fenced math expression class.
    /// </summary>
    [AXMathExpressionFenced_Proxy]
    public sealed class AXMathExpressionFenced_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionFenced(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionFenced");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the fraction expression class.
    /// </summary>
    [AXMathExpressionFraction_Proxy]
    public sealed class AXMathExpressionFraction_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionFraction(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionFraction");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the identifier expression class.
    /// </summary>
    [AXMathExpressionIdentifier_Proxy]
    public sealed class AXMathExpressionIdentifier_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionIdentifier(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionIdentifier");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the multiscript expression class.
    /// </summary>
    [AXMathExpressionMultiscript_Proxy]
    public sealed class AXMathExpressionMultiscript_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionMultiscript(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionMultiscript");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the number expression class.
    /// </summary>
    [AXMathExpressionNumber_Proxy]
    public sealed class AXMathExpressionNumber_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionNumber(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionNumber");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the operator expression class.
    /// </summary>
    [AXMathExpressionOperator_Proxy]
    public sealed class AXMathExpressionOperator_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionOperator(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionOperator");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the root expression class.
    /// </summary>
    [AXMathExpressionRoot_Proxy]
    public sealed class AXMathExpressionRoot_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionRoot(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionRoot");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the row expression class, distinct from the table row proxy further down.
    /// </summary>
    [AXMathExpressionRow_Proxy]
    public sealed class AXMathExpressionRow_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionRow(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionRow");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the sub/superscript expression class.
    /// </summary>
    [AXMathExpressionSubSuperscript_Proxy]
    public sealed class AXMathExpressionSubSuperscript_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionSubSuperscript(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionSubSuperscript");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the table expression class.
    /// </summary>
    [AXMathExpressionTable_Proxy]
    public sealed class AXMathExpressionTable_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionTable(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionTable");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the table cell expression class.
    /// </summary>
    [AXMathExpressionTableCell_Proxy]
    public sealed class AXMathExpressionTableCell_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionTableCell(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionTableCell");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the table row expression class; its class name string differs from the row proxy's
    /// only by the Table prefix.
    /// </summary>
    [AXMathExpressionTableRow_Proxy]
    public sealed class AXMathExpressionTableRow_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionTableRow(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionTableRow");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the text expression class.
    /// </summary>
    [AXMathExpressionText_Proxy]
    public sealed class AXMathExpressionText_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionText(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionText");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the under/over expression class.
    /// </summary>
    [AXMathExpressionUnderOver_Proxy]
    public sealed class AXMathExpressionUnderOver_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXMathExpressionUnderOver(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXMathExpressionUnderOver");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the numeric axis descriptor class, the numeric counterpart of the categorical
    /// proxy above.
    /// </summary>
    [AXNumericDataAxisDescriptor_Proxy]
    public sealed class AXNumericDataAxisDescriptor_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXNumericDataAxisDescriptor(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXNumericDataAxisDescriptor");
        }
    }
}
namespace Accessibility {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the request class, the last NSObject-based Accessibility proxy.
    /// </summary>
    [AXRequest_Proxy]
    public sealed class AXRequest_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accessibility.AXRequest(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AXRequest");
        }
    }
}
namespace Accessibility {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Protocol-based proxy: CreateObject builds a wrapper from pointer and flag, and
    /// GetProtocolName names the native protocol it stands for.
    /// </summary>
    [IAXBrailleMapRenderer_Proxy]
    public sealed class IAXBrailleMapRenderer_Proxy : ProtocolProxyAttribute {
        
        /// <summary>
        /// The wrapper type has a Wrapper suffix, while the attributed type name starts with I, so
        /// the two names are not interchangeable.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::Accessibility.AXBrailleMapRendererWrapper(v, w);
        }
        
        /// <summary>
        /// A literal is returned, so renaming the C# interface leaves the reported protocol name
        /// unchanged.
        /// </summary>
        public override string GetProtocolName() {
            return "AXBrailleMapRenderer";
        }
    }
}
namespace Accessibility {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the chart protocol wrapper.
    /// </summary>
    [IAXChart_Proxy]
    public sealed class IAXChart_Proxy : ProtocolProxyAttribute {
        
        /// <summary>
        /// Forwards pointer and flag unchanged to the chart wrapper constructor.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::Accessibility.AXChartWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "AXChart";
        }
    }
}
namespace Accessibility {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the custom content provider protocol wrapper.
    /// </summary>
    [IAXCustomContentProvider_Proxy]
    public sealed class IAXCustomContentProvider_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::Accessibility.AXCustomContentProviderWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "AXCustomContentProvider";
        }
    }
}
namespace Accessibility {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the data axis descriptor protocol wrapper, used alongside the two concrete axis
    /// descriptor classes above.
    /// </summary>
    [IAXDataAxisDescriptor_Proxy]
    public sealed class IAXDataAxisDescriptor_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::Accessibility.AXDataAxisDescriptorWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "AXDataAxisDescriptor";
        }
    }
}
namespace Accessibility {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the math expression provider protocol wrapper.
    /// </summary>
    [IAXMathExpressionProvider_Proxy]
    public sealed class IAXMathExpressionProvider_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::Accessibility.AXMathExpressionProviderWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "AXMathExpressionProvider";
        }
    }
}
namespace Accounts {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the account class; the Accounts proxies use the NSObject base with pointer-only
    /// creation.
    /// </summary>
    [ACAccount_Proxy]
    public sealed class ACAccount_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accounts.ACAccount(v);
        }
        
        /// <summary>
        /// The flag is reset to false and the handle is looked up under the account class's literal
        /// name.
        /// </summary>
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("ACAccount");
        }
    }
}
namespace Accounts {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the account credential class.
    /// </summary>
    [ACAccountCredential_Proxy]
    public sealed class ACAccountCredential_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accounts.ACAccountCredential(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("ACAccountCredential");
        }
    }
}
namespace Accounts {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the account store class.
    /// </summary>
    [ACAccountStore_Proxy]
    public sealed class ACAccountStore_Proxy : NSObjectProxyAttribute {
        
        /// <summary>
        /// A new store object is built on each call; no shared instance is kept here.
        /// </summary>
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accounts.ACAccountStore(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("ACAccountStore");
        }
    }
}
namespace Accounts {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the account type class.
    /// </summary>
    [ACAccountType_Proxy]
    public sealed class ACAccountType_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::Accounts.ACAccountType(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("ACAccountType");
        }
    }
}
namespace AdServices {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the attribution class, the only AdServices type in this file.
    /// </summary>
    [AAAttribution_Proxy]
    public sealed class AAAttribution_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::AdServices.AAAttribution(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("AAAttribution");
        }
    }
}
namespace AdSupport {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the identifier manager class, the only AdSupport type in this file.
    /// </summary>
    [ASIdentifierManager_Proxy]
    public sealed class ASIdentifierManager_Proxy : NSObjectProxyAttribute {
        
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return new global::AdSupport.ASIdentifierManager(v);
        }
        
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("ASIdentifierManager");
        }
    }
}
namespace AppKit {
    using Foundation;
    using ObjCRuntime;
    
    
    /// <summary>
    /// NSObject-based proxy whose class handle comes from a name unlike its C# type name, and whose
    /// CreateObject builds nothing.
    /// </summary>
    [ActionDispatcher_Proxy]
    public sealed class ActionDispatcher_Proxy : NSObjectProxyAttribute {
        
        /// <summary>
        /// Returns null instead of constructing an object, so a caller gets no managed instance
        /// from this proxy and must handle the null.
        /// </summary>
        public override global::Foundation.NSObject CreateObject(System.IntPtr v) {
            return null;
        }
        
        /// <summary>
        /// The flag is still cleared, and the lookup uses the literal internal class name, not the
        /// C# type name.
        /// </summary>
        public override System.IntPtr GetClassHandle(ref bool v) {
            v = false;
            return ObjCRuntime.Class.GetHandle("__monomac_internal_ActionDispatcher");
        }
    }
}
namespace AppKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Protocol proxy for the base accessibility protocol; the AppKit accessibility proxies after
    /// it follow the same two-method shape.
    /// </summary>
    [INSAccessibility_Proxy]
    public sealed class INSAccessibility_Proxy : ProtocolProxyAttribute {
        
        /// <summary>
        /// Builds the base accessibility wrapper; more specific roles use their own wrappers below.
        /// </summary>
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::AppKit.NSAccessibilityWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "NSAccessibility";
        }
    }
}
namespace AppKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the accessibility button protocol wrapper.
    /// </summary>
    [INSAccessibilityButton_Proxy]
    public sealed class INSAccessibilityButton_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::AppKit.NSAccessibilityButtonWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "NSAccessibilityButton";
        }
    }
}
namespace AppKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the accessibility check box protocol wrapper.
    /// </summary>
    [INSAccessibilityCheckBox_Proxy]
    public sealed class INSAccessibilityCheckBox_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::AppKit.NSAccessibilityCheckBoxWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "NSAccessibilityCheckBox";
        }
    }
}
namespace AppKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the accessibility color protocol wrapper.
    /// </summary>
    [INSAccessibilityColor_Proxy]
    public sealed class INSAccessibilityColor_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::AppKit.NSAccessibilityColorWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "NSAccessibilityColor";
        }
    }
}
namespace AppKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the transient UI accessibility protocol wrapper.
    /// </summary>
    [INSAccessibilityContainsTransientUI_Proxy]
    public sealed class INSAccessibilityContainsTransientUI_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::AppKit.NSAccessibilityContainsTransientUIWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "NSAccessibilityContainsTransientUI";
        }
    }
}
namespace AppKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the custom rotor item search delegate protocol wrapper.
    /// </summary>
    [INSAccessibilityCustomRotorItemSearchDelegate_Proxy]
    public sealed class INSAccessibilityCustomRotorItemSearchDelegate_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::AppKit.NSAccessibilityCustomRotorItemSearchDelegateWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "NSAccessibilityCustomRotorItemSearchDelegate";
        }
    }
}
namespace AppKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the element loading accessibility protocol wrapper.
    /// </summary>
    [INSAccessibilityElementLoading_Proxy]
    public sealed class INSAccessibilityElementLoading_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::AppKit.NSAccessibilityElementLoadingWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "NSAccessibilityElementLoading";
        }
    }
}
namespace AppKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy whose C# name ends in Protocol while the reported native protocol name does not.
    /// </summary>
    [INSAccessibilityElementProtocol_Proxy]
    public sealed class INSAccessibilityElementProtocol_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::AppKit.NSAccessibilityElementProtocolWrapper(v, w);
        }
        
        /// <summary>
        /// The string drops the Protocol suffix of the C# type name; it must match the native
        /// protocol name, not the managed one.
        /// </summary>
        public override string GetProtocolName() {
            return "NSAccessibilityElement";
        }
    }
}
namespace AppKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the accessibility group protocol wrapper.
    /// </summary>
    [INSAccessibilityGroup_Proxy]
    public sealed class INSAccessibilityGroup_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::AppKit.NSAccessibilityGroupWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "NSAccessibilityGroup";
        }
    }
}
namespace AppKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the accessibility image protocol wrapper.
    /// </summary>
    [INSAccessibilityImage_Proxy]
    public sealed class INSAccessibilityImage_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::AppKit.NSAccessibilityImageWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "NSAccessibilityImage";
        }
    }
}
namespace AppKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the layout area accessibility protocol wrapper.
    /// </summary>
    [INSAccessibilityLayoutArea_Proxy]
    public sealed class INSAccessibilityLayoutArea_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::AppKit.NSAccessibilityLayoutAreaWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "NSAccessibilityLayoutArea";
        }
    }
}
namespace AppKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the layout item accessibility protocol wrapper.
    /// </summary>
    [INSAccessibilityLayoutItem_Proxy]
    public sealed class INSAccessibilityLayoutItem_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::AppKit.NSAccessibilityLayoutItemWrapper(v, w);
        }
        
        public override string GetProtocolName() {
            return "NSAccessibilityLayoutItem";
        }
    }
}
namespace AppKit {
    using ObjCRuntime;
    
    
    /// <summary>
    /// Proxy for the accessibility list protocol wrapper, following the same pattern as the other
    /// protocol proxies.
    /// </summary>
    [INSAccessibilityList_Proxy]
    public sealed class INSAccessibilityList_Proxy : ProtocolProxyAttribute {
        
        public override global::ObjCRuntime.INativeObject CreateObject(System.IntPtr v, bool w) {
            return new global::AppKit.NSAccessibilityListWrapper(v, w);
        }
        
        /// <summary>
        /// Returns the literal native name; it matches the C# name without its leading I.
        /// </summary>
        public override string GetProtocolName() {
            return "NSAccessibilityList";
        }
    }
}
