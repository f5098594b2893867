namespace VeltaLio {
	using System;

	public class SingleInstance {
		public SingleInstance() {
		}

		// Check if instance is running
		public static bool IsInstanceRunning() {
			//Get application name
			string AppName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

			// The mutex is requested as owned. Error 183 with a non-zero handle means a mutex with
			// this assembly name already existed.
			if (Win32.CreateMutex(IntPtr.Zero, true, AppName) != 0) {
				//Another application instance detected if error 183
				if (Win32.GetLastError() == 183) {
					return true;
				}
			}

			return false;
		}
	}
}
