/*
 * Declares event delegate types and registry enums whose values match the Win32 registry value
 * types and the predefined root key handles.
 */
namespace VeltaLio {
	using System;
	using System.Windows.Forms;
	using Microsoft.Win32;

	public delegate void MessageAvailEventHandler(object sender, MessageAvailEventArgs e);
	public delegate void MessageTimerTickEventHandler(object sender, System.EventArgs e);
	public enum RegistryValueKind {
		Unknown = 0,
		String = 1,
		ExpandString = 2,
		Binary = 3,
		DWord = 4,
		MultiString = 7
    }
	internal enum RootKeys : uint {
		ClassesRoot = 0x80000000,
		CurrentUser = 0x80000001,
		LocalMachine = 0x80000002,
		Users = 0x80000003,
	}
}
