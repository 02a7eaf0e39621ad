/*
 * Declares an internal, sealed attribute that accepts one string argument.
 */
namespace System.Runtime.CompilerServices {
	internal sealed class IgnoresAccessChecksToAttribute : Attribute {
		/// <summary>
		/// The string argument is discarded; no field stores it.
		/// </summary>
		public IgnoresAccessChecksToAttribute (string v) { }
	}
}
