namespace VeltaLio {
	using System;
	using System.Text;

	/// <summary>
	/// Helpers shared by the main program and Thruput.exe.
	/// </summary>
	public class MiscHelpers {
		private const string kThruputAppName = "Thruput";

		/// <summary>
		/// The token of an HTTP Basic authorization: base64 of "user:password".
		/// </summary>
		public static string EncodeCredentials(string iUserName, string iPassword) {
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(iUserName + ":" + iPassword));
		}

		/// <summary>
		/// The description of the launch action that starts Thruput.exe.
		/// </summary>
		public static string GetThruputAppName() {
			return kThruputAppName;
		}

		public static string GetThruputAppExe(string iInstallDir) {
			return FileHelpers.AppendPath(iInstallDir, kThruputAppName + ".exe");
		}

		/// <summary>
		/// The four arguments Thruput.exe reads: install dir, data dir, support dir, log level.
		/// </summary>
		public static string GetThruputAppParams(string iInstallDir, string iSupportDir, int iLogLevel) {
			return "\"" + iInstallDir + "\" \"" + FileHelpers.AppendPath(iSupportDir, "Data") + "\" \""
				+ iSupportDir + "\" " + iLogLevel.ToString();
		}
	}
}
