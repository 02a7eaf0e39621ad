/*
 * Holds proxy attributes for four PassKit wrapper types: payment authorization delegates, payment
 * information request handling and vehicle connection delegates. Each CreateObject builds its
 * wrapper from the cast handle and the unchanged flag, and the classes share nothing with one
 * another.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using PassKit;

namespace PassKit {
	[PKPaymentAuthorizationControllerDelegateWrapper_Proxy]
	public sealed class PKPaymentAuthorizationControllerDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PKPaymentAuthorizationControllerDelegateWrapper((NativeHandle) v, w); }
	}
}
	
namespace PassKit {
	[PKPaymentAuthorizationViewControllerDelegateWrapper_Proxy]
	public sealed class PKPaymentAuthorizationViewControllerDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		/// <summary>
		/// This proxy builds only PKPaymentAuthorizationViewControllerDelegateWrapper. The
		/// controller variant above has its own class, and nothing here chooses between the two.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PKPaymentAuthorizationViewControllerDelegateWrapper((NativeHandle) v, w); }
	}
}
	
namespace PassKit {
	[PKPaymentInformationRequestHandlingWrapper_Proxy]
	public sealed class PKPaymentInformationRequestHandlingWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PKPaymentInformationRequestHandlingWrapper((NativeHandle) v, w); }
	}
}
	
namespace PassKit {
	[PKVehicleConnectionDelegateWrapper_Proxy]
	public sealed class PKVehicleConnectionDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new PKVehicleConnectionDelegateWrapper((NativeHandle) v, w); }
	}
}
