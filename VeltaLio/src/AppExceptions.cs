namespace VeltaLio {
#if ARM_COMPACT
	using OpenNETCF.Win32;
	using OpenNETCF.Diagnostics;
#elif CS_WINFORM
#else
	using Microsoft.Win32;
#endif
	using System;

	public class AppExceptions : System.ApplicationException {
		public AppExceptions() :  base("Unspecified exception") {
			DebugLogger.SLogError(null, 0, "AppException");
			DebugLogger.SLogSuppLine(null, 0, "Unspecified exception");
		}
		public AppExceptions(string iMessage) :  base(iMessage) {
			DebugLogger.SLogError(null, 0, "AppException");
			DebugLogger.SLogSuppLine(null, 0, iMessage);
		}
		public AppExceptions(object iObject, string iMessage) :  base(iMessage) {
			DebugLogger.SLogError(null, 0, "AppException");
			DebugLogger.SLogSuppLine(iObject, 0, iMessage);
		}
		public AppExceptions(object iObject, string iMessage, Exception iException) :  base(iMessage, iException) {
			DebugLogger.SLogError(null, 0, "AppException");
			DebugLogger.SLogSuppLine(iObject, 0, iMessage);
			DebugLogger.SLogSuppLine(iObject, 0, "inner:" + iException.Message);
		}
		public AppExceptions(string iObject, string iMessage) :  base(iMessage) {
			DebugLogger.SLogError(null, 0, "AppException");
			DebugLogger.SLogSuppLine(null, 0, iObject);
			DebugLogger.SLogSuppLine(null, 0, iMessage);
		}
		public AppExceptions(string iObject, string iMessage, Exception iException) :  base(iMessage, iException) {
			DebugLogger.SLogError(null, 0, "AppException");
			DebugLogger.SLogSuppLine(null, 0, iObject);
			DebugLogger.SLogSuppLine(null, 0, iMessage);
			DebugLogger.SLogSuppLine(null, 0, "inner:" + iException.Message);
		}
	}
}
