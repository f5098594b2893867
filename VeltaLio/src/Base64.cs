namespace VeltaLio {
	using System;
	using System.Text;

	/// <summary>
	/// Base64 over byte buffers: each call fills oOut and returns its length, 0 on failure.
	/// </summary>
	public class Base64 {
		public Base64() {
		}

		public int base64Encode(byte[] iIn, int iLen, ref byte[] oOut) {
			try {
				oOut = Encoding.ASCII.GetBytes(Convert.ToBase64String(iIn, 0, iLen));
				return oOut.Length;
			} catch {
				return 0;
			}
		}

		public int base64Decode(byte[] iIn, int iLen, ref byte[] oOut) {
			try {
				oOut = Convert.FromBase64String(Encoding.ASCII.GetString(iIn, 0, iLen));
				return oOut.Length;
			} catch {
				return 0;
			}
		}
	}
}
