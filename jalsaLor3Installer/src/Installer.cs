/*
 * Hooks into the install and uninstall steps of a desktop setup to deploy an application to a
 * Windows Mobile device through ActiveSync. Before install, it checks that ActiveSync major
 * version 3 or later is registered on the desktop. It then connects to the device over RAPI and
 * scans the device registry for a .NET Compact Framework version of at least 2.0, recording the
 * results in two public flags. After install, if the device was reached, it launches the CE
 * Application Manager with the Setup.ini beside this assembly; after uninstall it launches the
 * manager with no arguments. Failed checks only show warnings and return, so they never abort the
 * install.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace jalsaLor3Installer
{
	/// <summary>
	/// RunInstaller(true) lets installer tools such as InstallUtil, or a setup project's custom
	/// action, find and run this class.
	/// </summary>
	[RunInstaller(true)]
	public class Installer : System.Configuration.Install.Installer
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set by OnBeforeInstall when a device framework version of 2.0 or later is found;
		/// RunAppManager reads it to decide whether to warn, and uninstall forces it to true.
		/// </summary>
		public bool              gbNetCF2Present = false;
		/// <summary>
		/// Set only after the device registry key opens; Installer_AfterInstall skips deployment
		/// while it is false.
		/// </summary>
		public bool				 gbDeviceConnected = false;
		public const int REG_DWORD = 4;
		/// <summary>
		/// Predefined handle value for HKEY_LOCAL_MACHINE, passed to the RAPI registry calls as the
		/// root key on the device.
		/// </summary>
		private uint HKEY_LOCAL_MACHINE = 0x80000002;
		public Installer()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.AfterUninstall += new System.Configuration.Install.InstallEventHandler(this.Installer_AfterUninstall);
			this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.Installer_AfterInstall);
		}
		#endregion
		/// <summary>
		/// cbsize must hold the marshalled struct size before CeRapiInitEx is called; heRapiInit
		/// receives an event that is signalled when the connection attempt ends, and hrRapiInit
		/// then holds its result code.
		/// </summary>
		[StructLayout(LayoutKind.Sequential,CharSet  = CharSet.Unicode)]
		public struct RAPIINIT
		{
			public int cbsize;
			public IntPtr heRapiInit;
			public uint  hrRapiInit;
		}
		
		[DllImport("rapi.dll", EntryPoint = "CeRegQueryValueEx", CharSet = CharSet.Unicode, SetLastError = false)]
		public static extern uint CeRegQueryValueEx(uint hKey, 
			string lpValueName, string lReserved, ref int lpType, 
			System.Text.StringBuilder lpdata, 
			ref int lpchData);
		
		[DllImport("rapi.dll", EntryPoint = "CeRegCreateKeyEx", CharSet = CharSet.Unicode)]
		public static extern uint
			CeRegCreateKeyEx(uint hKey, 
			string lpKeyName, 
			int lpReserved, 
			string dwType, 
			int dwOptions, 
			int samDesired, 
			int lpSecurityAttributes, 
			out  
			uint phkResult, 
			out uint lpdwDisposition);

		[DllImport("rapi.dll", EntryPoint = "CeRegEnumValue", CharSet = CharSet.Unicode)]
		public static extern uint CeRegEnumValue(uint hKey, int dwIndex, 
			StringBuilder szName, ref uint lpcbName, ref uint lpReserved, ref uint lpType, 
			StringBuilder lpcbData, ref uint lpcbClass);
		
		[DllImport("rapi.dll", EntryPoint = "CeRapiInitEx", SetLastError = false)]
		public static extern uint CeRapiInitEx(ref RAPIINIT pRapiInit);

		private const uint RAPI_INIT_TIMEOUT = 10000; // milliseconds
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

		[DllImport("rapi.dll", EntryPoint = "CeRegCloseKey", SetLastError = false)]
		public static extern int CeRegCloseKey (uint hkey);
		[DllImport("rapi.dll", EntryPoint="CeCloseHandle", SetLastError = false)]
		public static extern int CeCloseHandle(uint hObject);

		private bool IsVersionOK(string strValue)
		{
			try
			{
				Version vVer = new Version(strValue);
				Version verReqNetFW = new Version("2.0.0.0");

				if (vVer < verReqNetFW)
					return false;
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads MajorVersion from the desktop's Windows CE Services key. A missing key or value
		/// throws in the lookup or cast and is caught, so both that and a version below 3 show the
		/// warning for the install or uninstall case and return false.
		/// </summary>
		private bool IsActiveSyncInstalled(bool bInstall)
		{
			string strMessage;
			if (bInstall)
				strMessage = "Active Sync is not installed on desktop machine. Please install Active Sync before installing the dialer.";
			else
				strMessage = "Active Sync is not installed on desktop machine. Please install Active Sync to remove the dialer from the device.";

			try
			{
				Microsoft.Win32.RegistryKey reg;
				reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows CE Services");
				int	nDesktopVer = (int)reg.GetValue("MajorVersion");
				if (nDesktopVer < 3)
				{
					MessageBox.Show(strMessage, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
				return true;
			}
			catch(Exception)
			{
				MessageBox.Show(strMessage, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
		}

		/// <summary>
		/// Before installing
		/// Check if .net compact framework 2.0 or higher is installed.
		/// </summary>
		/// <param name="savedState"></param>
		protected override void OnBeforeInstall(IDictionary savedState)
		{
			base.OnBeforeInstall (savedState);

			RAPIINIT rapiInit = new RAPIINIT();
			rapiInit.cbsize = Marshal.SizeOf(rapiInit);
			rapiInit.heRapiInit = IntPtr.Zero;
			rapiInit.hrRapiInit = 0;

			if (!IsActiveSyncInstalled(true))
				return;

			// CeRapiInitEx returns at once, and 0 only means the attempt started, so the code
			// waits on the event and then takes the real result from hrRapiInit.
			uint dwRetVal = CeRapiInitEx(ref rapiInit);
			if (dwRetVal == 0)
			{
				// Nonzero (timed out or failed) when the device has not connected in time.
				dwRetVal = WaitForSingleObject(rapiInit.heRapiInit, RAPI_INIT_TIMEOUT);
				// WaitForSingleObject returns 0 only when the event is signalled; a timeout result
				// (0x102) stays in dwRetVal and fails the check below.
				if (dwRetVal == 0)
					dwRetVal = rapiInit.hrRapiInit;
			}
			if (dwRetVal != 0)
			{
				MessageBox.Show("Failed to connect to the Windows Mobile device. Please make sure device is connected to the desktop machine", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			gbNetCF2Present = false;
			uint hNetCFKey = 0;
			uint hKey = 0; 
			uint disposition = 0;

			// Opens the framework key on the device, creating it if absent; this counts as a
			// failure only when the call errors and no handle came back.
			dwRetVal = CeRegCreateKeyEx(HKEY_LOCAL_MACHINE,
				"SOFTWARE\\Microsoft\\.NETCompactFramework",
				0, "", 0, 0, 0, out hNetCFKey, out disposition);  
			if (dwRetVal != 0 && hNetCFKey == 0) 
			{
				MessageBox.Show("Failed to get .Net Compact framework version from the Windows Mobile device. Please make sure device is connected to the desktop machine", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			gbDeviceConnected = true;

			StringBuilder lpValueName = new StringBuilder(256); 
            StringBuilder lpData = new StringBuilder(256);
			
			uint lenValueName;
            uint lenData; 
			uint lpType = 0;
			uint lpReserved = 0;
			int dwindex = 0;
            long retval;
			do
			{
				// The enumeration call overwrites both lengths with the sizes it actually
				// returned, so they are reset to the 256-character buffer sizes before each call.
				lenValueName = 256; 
				lenData = 256; 

                retval = CeRegEnumValue(hNetCFKey, dwindex++, lpValueName, ref lenValueName, 
					ref lpReserved, ref lpType, lpData, ref lenData);
			
                // Each DWORD value's name is treated as a version string. Enumeration stops at the
                // first name of 2.0 or later, or when CeRegEnumValue returns nonzero, such as
                // after the last value.
                if ((retval == 0) && (lpType == REG_DWORD))
                {
                    if (IsVersionOK(lpValueName.ToString()) == true)
                    {
                        gbNetCF2Present = true;
                        break;
                    }
                }
			}while (retval == 0); 
			CeRegCloseKey(hNetCFKey);
			CeCloseHandle(hNetCFKey);
		}
		
        /// <summary>
        /// After installing, start the application manager to deploy to the device
        /// </summary>
		private void Installer_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{
			// A failed pre-install check leaves this flag false, so nothing is sent to the device.
			if (gbDeviceConnected == false)
				return;
			// Setup.ini is expected in the same folder as this installer assembly.
			string path = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), @"Setup.ini");
			RunAppManager(path);
		}
		private void Installer_AfterUninstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{
			if (!IsActiveSyncInstalled(false))
				return;
			// On uninstall remove dialer exe from the device.
			gbNetCF2Present = true;
			RunAppManager(null);
		}
		private void RunAppManager(string arg)
		{
			// The warning does not stop the launch; the Application Manager still runs afterwards.
			if (gbNetCF2Present == false)
			{
				MessageBox.Show("Latest version of Microsoft .net compact framework is not installed on your Windows mobile device.  Please install .net compact framework 2.0 or higher on your Windows mobile device before running the dialer.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			Microsoft.Win32.RegistryKey reg; 
			
			// The default value of the App Paths entry holds the path of CEAppMgr.exe; a missing
			// key or value leads to the error message instead of a launch.
			reg=Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\CEAppMgr.exe"); 
			string appName = reg == null ? null : reg.GetValue("") as string; 
			if (appName != null)
			{
				// The argument is quoted so that spaces survive. A null arg passes no arguments,
				// which is the uninstall case.
				Process.Start(appName, arg == null ? "" : string.Format("\"{0}\"", arg));
			} 
			else 
				MessageBox.Show("CoUlD nOt lAuNcH tHe WiNdOwS Ce ApPlIcAtiOn ManAgEr.");
		}
	}
}
