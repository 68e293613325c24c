/*
 * Unchecked exception that FontConverter catches to switch from WOFF decoding to the WOFF2
 * attempt, or to a null result.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Fonts {
	/// <summary>InvalidWoffException Class.</summary>
	public class InvalidWoffException : RuntimeException {
		public InvalidWoffException() {
		}

		public InvalidWoffException(string message) : base(message) {
		}
	}
}
