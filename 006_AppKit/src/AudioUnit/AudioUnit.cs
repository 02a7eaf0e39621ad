/*
 * Maps native audio unit classes to managed wrappers, one self-marked attribute class each. Each
 * class entry clears the forceStaticClass flag, finds its native class by plain name through
 * Class.GetHandle, and builds the managed object from a handle in CreateObject. The last entry
 * works differently: it derives from ProtocolProxyAttribute and performs no class lookup. Instead
 * it reports the protocol name AUAudioUnitFactory and builds an AUAudioUnitFactoryWrapper from a
 * handle plus an owns flag. The entries share no state.
 */
using System;
using Foundation;
using ObjCRuntime;

namespace AudioUnit {
	/// <summary>Generated proxy for <see cref="AudioUnit.AUAudioUnit" />.</summary>
	[AUAudioUnit_Proxy]
	public sealed class AUAudioUnit_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new AUAudioUnit (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			// The flag is a ref parameter, so the caller's value is replaced with false before the
			// lookup.
			forceStaticClass = false;
			// Plain name lookup; a handle of this class is wrapped by the AUAudioUnit handle
			// constructor.
			return Class.GetHandle ("AUAudioUnit");
		}
	}

	/// <summary>Generated proxy for <see cref="AudioUnit.AUAudioUnitBus" />.</summary>
	[AUAudioUnitBus_Proxy]
	public sealed class AUAudioUnitBus_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new AUAudioUnitBus (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// The string must match the native class name exactly; it is not built from the
			// managed type.
			return Class.GetHandle ("AUAudioUnitBus");
		}
	}

	/// <summary>Generated proxy for <see cref="AudioUnit.AUAudioUnitBusArray" />.</summary>
	[AUAudioUnitBusArray_Proxy]
	public sealed class AUAudioUnitBusArray_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new AUAudioUnitBusArray (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Each call repeats the lookup, since the attribute keeps no field.
			return Class.GetHandle ("AUAudioUnitBusArray");
		}
	}

	/// <summary>Generated proxy for <see cref="AudioUnit.AUAudioUnitPreset" />.</summary>
	[AUAudioUnitPreset_Proxy]
	public sealed class AUAudioUnitPreset_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new AUAudioUnitPreset (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Native and managed names are identical for this entry.
			return Class.GetHandle ("AUAudioUnitPreset");
		}
	}

	/// <summary>Generated proxy for <see cref="AudioUnit.AUParameter" />.</summary>
	[AUParameter_Proxy]
	public sealed class AUParameter_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new AUParameter (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// The result of Class.GetHandle is returned as is.
			return Class.GetHandle ("AUParameter");
		}
	}

	/// <summary>Generated proxy for <see cref="AudioUnit.AUParameterGroup" />.</summary>
	[AUParameterGroup_Proxy]
	public sealed class AUParameterGroup_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new AUParameterGroup (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// A handle of this class becomes a new AUParameterGroup through CreateObject.
			return Class.GetHandle ("AUParameterGroup");
		}
	}

	/// <summary>Generated proxy for <see cref="AudioUnit.AUParameterNode" />.</summary>
	[AUParameterNode_Proxy]
	public sealed class AUParameterNode_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new AUParameterNode (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Plain name, with the flag cleared by the line above.
			return Class.GetHandle ("AUParameterNode");
		}
	}

	/// <summary>Generated proxy for <see cref="AudioUnit.AUParameterTree" />.</summary>
	[AUParameterTree_Proxy]
	public sealed class AUParameterTree_Proxy : NSObjectProxyAttribute {
		/// <inheritdoc />
		public override NSObject CreateObject (nint handle) => new AUParameterTree (handle);
		/// <inheritdoc />
		public override nint GetClassHandle (ref bool forceStaticClass)
		{
			forceStaticClass = false;
			// Same pattern as the other parameter entries; AUParameterTree wraps the handle.
			return Class.GetHandle ("AUParameterTree");
		}
	}

	/// <summary>Generated proxy for <see cref="AudioUnit.IAUAudioUnitFactory" />.</summary>
	[IAUAudioUnitFactory_Proxy]
	public sealed class IAUAudioUnitFactory_Proxy : ProtocolProxyAttribute {
		/// <inheritdoc />
		public override INativeObject CreateObject (nint handle, bool owns) => new AUAudioUnitFactoryWrapper (handle, owns);
		/// <inheritdoc />
		public override string? GetProtocolName () => "AUAudioUnitFactory";
	}

}
