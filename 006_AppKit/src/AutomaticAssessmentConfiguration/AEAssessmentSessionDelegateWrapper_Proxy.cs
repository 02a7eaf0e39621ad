/*
 * Lets a self-applied attribute build a new AEAssessmentSessionDelegateWrapper from a native
 * handle and an unchanged bool flag.
 */
namespace AutomaticAssessmentConfiguration {
	[AutomaticAssessmentConfiguration.AEAssessmentSessionDelegateWrapper_Proxy]
	public sealed class AEAssessmentSessionDelegateWrapper_Proxy : global::ObjCRuntime.INativeObjectProxyAttribute {
		public override global::ObjCRuntime.INativeObject CreateObject (nint v, bool w) => new global::AutomaticAssessmentConfiguration.AEAssessmentSessionDelegateWrapper ((global::ObjCRuntime.NativeHandle)v, w);
	}
}
