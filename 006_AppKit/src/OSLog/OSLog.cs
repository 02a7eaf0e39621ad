/*
 * Turns native OSLog entry handles into OSLogEntryFromProcessWrapper or
 * OSLogEntryWithPayloadWrapper objects through two proxy attributes, each of which constructs only
 * its own wrapper type.
 */
#nullable enable

using System;
using Foundation;
using ObjCRuntime;
using OSLog;

namespace OSLog {
	[OSLogEntryFromProcessWrapper_Proxy]
	public sealed class OSLogEntryFromProcessWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new OSLogEntryFromProcessWrapper((NativeHandle) v, w); }
	}
}
	
namespace OSLog {
	[OSLogEntryWithPayloadWrapper_Proxy]
	public sealed class OSLogEntryWithPayloadWrapper_Proxy : INativeObjectProxyAttribute {
		public override INativeObject CreateObject (IntPtr v, bool w) { return new OSLogEntryWithPayloadWrapper((NativeHandle) v, w); }
	}
}
