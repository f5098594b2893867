namespace VeltaLio {
	using System;

	/// <summary>
	/// Makes a new random GUID.
	/// </summary>
	public class PocketGUID {
		public static Guid NewGuid() {
			return Guid.NewGuid();
		}
	}
}
