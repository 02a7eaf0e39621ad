namespace Accessibility {
	using System;
	using System.Runtime.CompilerServices;
	using ObjCRuntime;
	using Foundation;
	/// <summary>An Objective-C proxy type used when calling <see cref="AXBrailleMapRendererWrapper" />.</summary>
	[AXBrailleMapRendererWrapper_Proxy ()]
	public sealed class AXBrailleMapRendererWrapper_Proxy : INativeObjectProxyAttribute {
		public AXBrailleMapRendererWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new AXBrailleMapRendererWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="AXChartWrapper" />.</summary>
	[AXChartWrapper_Proxy ()]
	public sealed class AXChartWrapper_Proxy : INativeObjectProxyAttribute {
		public AXChartWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new AXChartWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="AXCustomContentProviderWrapper" />.</summary>
	[AXCustomContentProviderWrapper_Proxy ()]
	public sealed class AXCustomContentProviderWrapper_Proxy : INativeObjectProxyAttribute {
		public AXCustomContentProviderWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new AXCustomContentProviderWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="AXDataAxisDescriptorWrapper" />.</summary>
	[AXDataAxisDescriptorWrapper_Proxy ()]
	public sealed class AXDataAxisDescriptorWrapper_Proxy : INativeObjectProxyAttribute {
		public AXDataAxisDescriptorWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new AXDataAxisDescriptorWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="AXMathExpressionProviderWrapper" />.</summary>
	[AXMathExpressionProviderWrapper_Proxy ()]
	public sealed class AXMathExpressionProviderWrapper_Proxy : INativeObjectProxyAttribute {
		public AXMathExpressionProviderWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new AXMathExpressionProviderWrapper ((NativeHandle) v,w);}
	}
}
