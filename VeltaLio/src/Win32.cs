/*
 * Declares the native calls the program makes into coredll.dll and wraps two of them for managed
 * callers. CSharpCreateProcess starts a program and at once releases the process and thread
 * handles it gets back, so nothing is left holding the child. ProcessEntry.GetProcesses takes a
 * snapshot of the process list and turns each raw entry buffer into a ProcessEntry, and Kill ends
 * one of them by its id. The queue, wait, mutex, window and notification calls are declared here
 * without wrappers, together with the wait result codes and the queue options layout they take.
 */
namespace VeltaLio {
	using System;
	using System.Runtime.InteropServices;
	using System.Threading;

	/// <summary>
	/// Calls into the device's operating system (coredll.dll): message queues and waits, the
	/// named mutex, windows, processes and power and device notifications.
	/// </summary>
	public class Win32 {
		/// <summary>
		/// Return codes of WaitForSingleObject and WaitForMultipleObjects; WAIT_FAILED is the
		/// all-ones value, the same bits as (uint)-1.
		/// </summary>
		public const uint WAIT_OBJECT_0 = 0x00000000;
		public const uint WAIT_ABANDONED = 0x00000080;
		public const uint WAIT_TIMEOUT = 0x00000102;
		public const uint WAIT_FAILED = 0xFFFFFFFF;

		/// <summary>
		/// Sequential layout keeps the five int fields in declaration order, so the class marshals
		/// as a 20-byte block; dwSize holds that size (5 x 4 = 20) and has to change with the field
		/// list.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class MSGQUEUEOPTIONS {
			public int dwSize = 20;
			public int dwFlags;
			public int dwMaxMessages;
			public int cbMaxMessage;
			public int bReadAccess;
		}

		/// <summary>
		/// Flag values, so several event kinds can be ORed into the one mask given to
		/// RequestPowerNotifications.
		/// </summary>
		[Flags]
		public enum PowerEventType {
			PBT_TRANSITION = 0x00000001,
			PBT_RESUME = 0x00000002,
			PBT_POWERSTATUSCHANGE = 0x00000004,
			PBT_POWERSETTINGCHANGE = 0x00000008
		}

		/// <summary>
		/// Each state is a single bit above 0xFFFF, so states can be combined and tested with a
		/// bitwise AND.
		/// </summary>
		[Flags]
		public enum PowerState {
			POWER_STATE_ON = 0x00010000,
			POWER_STATE_OFF = 0x00020000,
			POWER_STATE_CRITICAL = 0x00040000,
			POWER_STATE_BOOT = 0x00080000,
			POWER_STATE_IDLE = 0x00100000,
			POWER_STATE_SUSPEND = 0x00200000,
			POWER_STATE_RESET = 0x00800000
		}

		/// <summary>
		/// A power notification as read from the power queue.
		/// </summary>
		public class POWER_BROADCAST {
			public PowerEventType Message;
			public PowerState Flags;
			public int Length;
			public string SystemPowerState;
		}

		/// <summary>
		/// A device notification as read from the device queue.
		/// </summary>
		public class DEVDETAIL {
			public int attached;
			public string name;
		}

		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateMsgQueue(string iName, MSGQUEUEOPTIONS iOptions);
		[DllImport("coredll.dll")]
		public static extern bool CloseMsgQueue(IntPtr iQueue);
		[DllImport("coredll.dll")]
		public static extern bool ReadMsgQueue(int iQueue, byte[] oBuffer, int iSize, out int oRead, int iTimeout, out int oFlags);
		[DllImport("coredll.dll")]
		public static extern bool WriteMsgQueue(IntPtr iQueue, byte[] iBuffer, int iSize, int iTimeout, int iFlags);
		[DllImport("coredll.dll")]
		public static extern uint WaitForSingleObject(IntPtr iHandle, uint iMilliseconds);
		[DllImport("coredll.dll")]
		public static extern uint WaitForMultipleObjects(int iCount, int[] iHandles, int iWaitAll, int iMilliseconds);
		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		public static extern int CreateMutex(IntPtr iAttributes, bool iInitialOwner, string iName);
		[DllImport("coredll.dll")]
		public static extern int GetLastError();
		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr FindWindowW(string iClassName, string iWindowName);
		[DllImport("coredll.dll")]
		public static extern bool SetForegroundWindow(IntPtr iWindow);
		[DllImport("coredll.dll")]
		public static extern IntPtr RequestPowerNotifications(int iQueue, PowerEventType iFlags);
		[DllImport("coredll.dll")]
		public static extern IntPtr RequestDeviceNotifications(byte[] iDeviceClass, int iQueue, int iAll);

		/// <summary>
		/// Kept private: callers go through CSharpCreateProcess, which passes the output structure
		/// as a plain byte array and reads the handles out of it.
		/// </summary>
		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		private static extern bool CreateProcess(string iImageName, string iCmdLine, IntPtr iProcessAttributes, IntPtr iThreadAttributes,
			bool iInheritHandles, int iCreationFlags, IntPtr iEnvironment, IntPtr iCurrentDir, IntPtr iStartupInfo, byte[] oProcessInfo);
		[DllImport("coredll.dll")]
		private static extern bool CloseHandle(IntPtr iHandle);
		[DllImport("coredll.dll")]
		private static extern IntPtr CreateToolhelp32Snapshot(int iFlags, int iProcessID);
		[DllImport("coredll.dll")]
		private static extern bool CloseToolhelp32Snapshot(IntPtr iSnapshot);
		[DllImport("coredll.dll")]
		private static extern bool Process32First(IntPtr iSnapshot, byte[] ioEntry);
		[DllImport("coredll.dll")]
		private static extern bool Process32Next(IntPtr iSnapshot, byte[] ioEntry);
		[DllImport("coredll.dll")]
		private static extern IntPtr OpenProcess(int iAccess, bool iInherit, int iProcessID);
		[DllImport("coredll.dll")]
		private static extern bool TerminateProcess(IntPtr iProcess, int iExitCode);

		/// <summary>
		/// The snapshot flag asks CreateToolhelp32Snapshot for the process list only;
		/// PROCESS_TERMINATE is the one access right Kill asks OpenProcess for.
		/// </summary>
		private const int TH32CS_SNAPPROCESS = 0x00000002;
		private const int PROCESS_TERMINATE = 0x0001;

		/// <summary>
		/// Starts a program without waiting for it. iParams may be "".
		/// </summary>
		public static bool CSharpCreateProcess(string iExeName, string iParams) {
			try {
				// PROCESS_INFORMATION: process and thread handles, then their ids.
				byte[] aProcessInfo = new byte[2 * IntPtr.Size + 8];
				// Every optional argument is zero or false: no security attributes, no handle
				// inheritance, no creation flags, and null environment and directory. A false
				// return or any exception gives false.
				if (!CreateProcess(iExeName, iParams, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, aProcessInfo))
					return false;
				// The handles are not needed once the child runs, so both are closed at once. On a
				// 64-bit runtime each handle is 8 bytes and the thread handle sits at offset 8, in
				// a 2 x 8 + 8 = 24-byte buffer; on 32-bit each is 4 bytes, at offset 4, in a
				// 16-byte buffer.
				CloseHandle(IntPtr.Size == 8 ? new IntPtr(BitConverter.ToInt64(aProcessInfo, 0)) : new IntPtr(BitConverter.ToInt32(aProcessInfo, 0)));
				CloseHandle(IntPtr.Size == 8 ? new IntPtr(BitConverter.ToInt64(aProcessInfo, 8)) : new IntPtr(BitConverter.ToInt32(aProcessInfo, 4)));
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Ends the given thread by raising ThreadAbortException in it.
		/// </summary>
		public static void CSharpTerminateThread(Thread iThread) {
			iThread.Abort();
		}

		/// <summary>
		/// One running process, from the system's process list.
		/// </summary>
		public class ProcessEntry {
			// PROCESSENTRY32: nine 32-bit fields, the exe name (260 UTF-16 chars), two more fields.
			private const int kEntrySize = 9 * 4 + 260 * 2 + 2 * 4;
			/// <summary>
			/// The exe name starts after the nine leading fields, at byte 9 x 4 = 36, and is read
			/// as 520 bytes; the whole buffer is 36 + 520 + 8 = 564 bytes.
			/// </summary>
			private const int kExeFileOffset = 9 * 4;

			public int ProcessID;
			public string ExeFile;
			/// <summary>
			/// The exe file name, as ExeFile.
			/// </summary>
			public string ProcessName;

			/// <summary>
			/// Returns null when no snapshot can be taken (a zero or -1 handle), and otherwise an
			/// array that may be empty.
			/// </summary>
			public static ProcessEntry[] GetProcesses() {
				System.Collections.ArrayList aList = new System.Collections.ArrayList();
				IntPtr aSnapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
				if (aSnapshot == IntPtr.Zero || aSnapshot == new IntPtr(-1))
					return null;
				byte[] aEntry = new byte[kEntrySize];
				// The size field must hold the buffer size before Process32First is called, so the
				// system knows which layout it is filling.
				BitConverter.GetBytes(kEntrySize).CopyTo(aEntry, 0);
				bool aMore = Process32First(aSnapshot, aEntry);
				while (aMore) {
					ProcessEntry aProcess = new ProcessEntry();
					// The process id is the third 32-bit field, at byte 8, after two other fields.
					aProcess.ProcessID = BitConverter.ToInt32(aEntry, 8);
					string aExe = System.Text.Encoding.Unicode.GetString(aEntry, kExeFileOffset, 520);
					// The name is NUL-terminated inside its fixed 260-character slot, so it is cut
					// at the first '\0'; a slot with no '\0' is kept whole.
					aProcess.ExeFile = aExe.Substring(0, aExe.IndexOf('\0') < 0 ? aExe.Length : aExe.IndexOf('\0'));
					aProcess.ProcessName = aProcess.ExeFile;
					aList.Add(aProcess);
					// Everything after the size field is zeroed so no bytes from the previous
					// entry remain when the next one is read, while the size itself stays set for
					// Process32Next.
					Array.Clear(aEntry, 4, kEntrySize - 4);
					aMore = Process32Next(aSnapshot, aEntry);
				}
				CloseToolhelp32Snapshot(aSnapshot);
				return (ProcessEntry[]) aList.ToArray(typeof(ProcessEntry));
			}

			/// <summary>
			/// Does nothing when OpenProcess gives no handle; otherwise the process is ended with
			/// exit code 0 and the handle is closed.
			/// </summary>
			public void Kill() {
				IntPtr aProcess = OpenProcess(PROCESS_TERMINATE, false, ProcessID);
				if (aProcess != IntPtr.Zero) {
					TerminateProcess(aProcess, 0);
					CloseHandle(aProcess);
				}
			}
		}
	}
}
