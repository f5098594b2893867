using System;
using System.IO;
using System.Globalization;

using VeltaLio;

namespace SQMAssembly
{
	/// <summary>
	/// SQM Class - A singleton class whose static methods record connection data.
	/// StartSQMData writes connection start data to the application data table.
	/// EndSQMData writes connection end data from the application data table to the SQM log files.
	/// </summary>
	/// <remarks>
	/// SQM = Software Quality Metrics - basic connection start and end data that 
	/// may be used to improve dialer performance and customer experience.
	/// </remarks>
	public class SQM
	{
		/// <summary>
		/// The singleton instance used by the static methods
		/// </summary>
		public static SQM SSQM;

		private MultiFileLog mSQMLog;
		private string mSQMLogDirectory;

		private SQMData mDataTable;





		/// <summary>
		/// Makes the static singlton constructed instance
		/// </summary>
		public static SQM SMakeInstance(string iInstallDir, string iDataDir)
		{
			SQM pSQM;

			try
			{
				pSQM = new SQM();

				// Initialize the data table
				pSQM.mDataTable = new SQMData();
				// The data set must exist before any Start or Set call writes to the table.
				pSQM.mDataTable.CreateDataSet();

				// Create the SQM Logging file
				pSQM.mSQMLogDirectory = FileHelpers.AppendPath(iDataDir, "SQMData");
				pSQM.mSQMLog = new MultiFileLog();
				// Initialize reports failure by returning false rather than by throwing, so the
				// result must be checked here.
				if(!pSQM.mSQMLog.Initialize(pSQM.mSQMLogDirectory, "Q", 30000, 100))
				{
					throw new AppExceptions("jalsaLor3App", "Failed to make SQM Directory Object");
				}
			}
			catch(Exception e)
			{
				// This catch also wraps the AppExceptions thrown just above, so a log
				// initialization failure reaches the caller as the inner exception of this more
				// general one.
				throw new AppExceptions("jalsaLor3App", "Failed to make SQM Object", e);
			}
			// SSQM is set only after the data set and the log are both ready, so a failed
			// SMakeInstance leaves any earlier instance in place rather than a half-built one.
			SSQM = pSQM;

			return pSQM;
		}
	
		public void Unload()
		{
			// After Unload, every static wrapper below fails on the null SSQM. The failure is
			// caught and logged with a null owner, so callers still see no exception.
			SSQM = null;
		}





		/// <summary>
		/// Constructor
		/// </summary>
		public SQM()
		{
		}





		public static string GetSQMLogDirectory()
		{
			// This call has no try block, unlike the other static methods, so it throws if
			// SMakeInstance has not run or Unload has cleared the instance.
			return SSQM.mSQMLogDirectory;
		}





		/// <summary>
		/// Static Start method - start SQM - record start date, etc.
		/// Write start data to the data table.
		/// </summary>
		public static void StartSQMData()
		{
			try
			{
				// Each static wrapper swallows its exception and only writes it to the debug log.
				// A metrics failure therefore never interrupts the connection flow, but callers
				// cannot tell that data was lost.
				SSQM.startSQMData();
			}
			catch(Exception e)
			{
				// The first line is a fixed tag naming the failing wrapper, and the supplementary
				// line carries the exception text.
				DebugLogger.SLogLine(SSQM, 0, "StartSQMData E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Static End method - end SQM.
		/// Write the end data from the data table to the SQM log.
		/// </summary>
		public static void EndSQMData()
		{
			try
			{
				SSQM.endSQMData();
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "EndSQMData E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Write all the static, or mostly static data
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		/// <param name="iMyVersion">PPCTransition' Version in the format 3.0.1490.14784</param>
		public static void SetSQMStaticData(string iMyVersion)
		{
			try
			{
				SSQM.setSQMStaticData(iMyVersion);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetSQMStaticData E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Write the mostly fixed data for a Dialup connection
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		public static void SetSQMFixedDialupData(string iPopID, string iScriptFileName, string iModemPhoneNumber, string iCountryISOCode, string iRegionISOCode, string iCity, string iAccessType, string iPopType)
		{
			try
			{
				SSQM.setSQMFixedDialupData(iPopID, iScriptFileName, iModemPhoneNumber, iCountryISOCode, iRegionISOCode, iCity, iAccessType, iPopType);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetSQMFixedDialupData E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Write the mostly fixed data for a Wired connection
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		public static void SetSQMFixedWiredData(string iPopID, string iCountryISOCode, string iRegionISOCode, string iCity, string iAccessType, string iPopType)
		{
			try
			{
				SSQM.setSQMFixedWiredData(iPopID, iCountryISOCode, iRegionISOCode, iCity, iAccessType, iPopType);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetSQMFixedWiredData E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}




		/// <summary>
		/// Write the mostly fixed data for a Wireless connection
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		public static void SetSQMFixedWirelessData(string iPopID, string iCountryISOCode, string iRegionISOCode, string iCity, string iAccessType, string iPopType, string iSSID, string iAccessProc)
		{
			try
			{
				SSQM.setSQMFixedWirelessData(iPopID, iCountryISOCode, iRegionISOCode, iCity, iAccessType, iPopType, iSSID, iAccessProc);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetSQMFixedWirelessData E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Write the mostly dynamic data for a Dialup connection
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		public static void SetSQMDynamicDialupData(string iDeviceName, string iSoftwareCompression, string iPPPLCPExtensions, string iServerIP, string iClientIP, string iBaudRate)
		{
			try
			{
				SSQM.setSQMDynamicDialupData(iDeviceName, iSoftwareCompression, iPPPLCPExtensions, iServerIP, iClientIP, iBaudRate);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetSQMDynamicDialupData E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Write the mostly dynamic data for a Wired connection
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		public static void SetSQMDynamicWiredData(string iDeviceName, string iClientMACAddress)
		{
			try
			{
				SSQM.setSQMDynamicWiredData(iDeviceName, iClientMACAddress);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetSQMDynamicWiredData E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Write the mostly dynamic data for a Wireless connection
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		public static void SetSQMDynamicWirelessData(string iDeviceName, string iClientIP, string iClientMACAddress, string iAccessPtMACAddress, string iSignalStrength)
		{
			try
			{
				SSQM.setSQMDynamicWirelessData(iDeviceName, iClientIP, iClientMACAddress, iAccessPtMACAddress, iSignalStrength);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetSQMDynamicWirelessData E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Sets the entered dial string in the data table - used by the CLIENTAPP only
		/// </summary>
		public static void SetDialString(string iDialString)
		{
			try
			{
				DebugLogger.SLogLine(SSQM, 1, "Start SetDialString");
				SSQM.setDialString(iDialString);
				DebugLogger.SLogLine(SSQM, 1, "End SetDialString");
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetDialString E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Set the start connection time in the data table - used by the CLIENTAPP only
		/// </summary>
		public static void SetConnectStartTime()
		{
			try
			{
				DebugLogger.SLogLine(SSQM, 1, "Start SetConnectStartTime");
				// The timing and disconnect setters call the data table directly and skip an
				// instance method, so any per-instance logic added later will not run for them.
				SSQM.mDataTable.SetConnectStartTime();
				DebugLogger.SLogLine(SSQM, 1, "End SetConnectStartTime");
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetConnectStartTime E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Set the start hardware time in the data table - used by the CLIENTAPP only
		/// </summary>
		public static void SetHWStartTime()
		{
			try
			{
				DebugLogger.SLogLine(SSQM, 1, "Start SetHWStartTime");
				SSQM.mDataTable.SetHWStartTime();
				DebugLogger.SLogLine(SSQM, 1, "End SetHWStartTime");
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetHWStartTime E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}






		/// <summary>
		/// Set the end hardware time in the data table - used by the CLIENTAPP only
		/// </summary>
		public static void SetHWEndTime()
		{
			try
			{
				DebugLogger.SLogLine(SSQM, 1, "Start SetHWEndTime");
				SSQM.mDataTable.SetHWEndTime();
				DebugLogger.SLogLine(SSQM, 1, "End SetHWEndTime");
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetHWEndTime E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Set the end connection time in the data table - used by the CLIENTAPP only
		/// </summary>
		public static void SetConnectEndTime()
		{
			try
			{
				DebugLogger.SLogLine(SSQM, 1, "Start SetConnectEndTime");
				SSQM.mDataTable.SetConnectEndTime();
				DebugLogger.SLogLine(SSQM, 1, "End SetConnectEndTime");
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetConnectEndTime E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Set the disconnect reason in the data table - used by the CLIENTAPP only
		/// </summary>
		public static void SetDisconnectReason(string iDisconnectReason)
		{
			try
			{
				DebugLogger.SLogLine(SSQM, 1, "Start SetDisconnectReason");
				SSQM.mDataTable.SetDisconnectReason(iDisconnectReason);
				DebugLogger.SLogLine(SSQM, 1, "End SetDisconnectReason");
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetDisconnectReason E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Set the disconnect start time in the data table - used by the CLIENTAPP only
		/// </summary>
		public static void SetDisconnectStartTime()
		{
			try
			{
				DebugLogger.SLogLine(SSQM, 1, "Start SetDisconnectStartTime");
				SSQM.mDataTable.SetDisconnectStartTime();
				DebugLogger.SLogLine(SSQM, 1, "End SetDisconnectStartTime");
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetDisconnectStartTime E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}





		/// <summary>
		/// Set the disconnect end time in the data table - used by the CLIENTAPP only
		/// </summary>
		public static void SetDisconnectEndTime()
		{
			try
			{
				DebugLogger.SLogLine(SSQM, 1, "Start SetDisconnectEndTime");
				SSQM.mDataTable.SetDisconnectEndTime();
				DebugLogger.SLogLine(SSQM, 1, "End SetDisconnectEndTime");
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetDisconnectEndTime E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}

		/// <summary>
		/// Set the error code in the data table
		/// </summary>
		public static void SetErrorCode(string iCode)
		{
			try
			{
				DebugLogger.SLogLine(SSQM, 1, "Start SetErrorCode");
				SSQM.mDataTable.SetErrorCode(iCode);
				DebugLogger.SLogLine(SSQM, 1, "End SetErrorCode");
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(SSQM, 0, "SetErrorCode E0001");
				DebugLogger.SLogSuppLine(SSQM, 0, e.Message);
			}
		}



		/// <summary>
		/// Write connection start data to the data table.
		/// </summary>
		protected void startSQMData()
		{
			DebugLogger.SLogLine(this, 1, "Start startSQMData");			
			// This creates the row that all the Set methods fill in, so it must run before any of
			// them for the current connection.
			mDataTable.StartSQMData();

			DebugLogger.SLogLine(this, 1, "End startSQMData");
		}





		/// <summary>
		/// Write connection end data to the SQM log.
		/// </summary>
		protected void endSQMData()
		{
			string	tString;

			DebugLogger.SLogLine(this, 1, "Start endSQMData");
			DebugLogger.SLogLine(this, 5, "00001");

			// The log is started before the row is fetched and ended after it is added. If
			// EndSQMData or AddText throws, End is skipped and the exception goes to the static
			// wrapper.
			mSQMLog.Start();

			DebugLogger.SLogLine(this, 5, "00002");

			// The data table returns the whole connection row as one string, and that string is
			// the only text written to the SQM log for this connection.
			tString = mDataTable.EndSQMData();
			// At debug level 10 the complete row text is echoed to the debug log as well.
			DebugLogger.SLogSuppLine(this, 10, "tString " + tString);
			mSQMLog.AddText(tString);


			DebugLogger.SLogLine(this, 5, "00003");
 
			mSQMLog.End();


			DebugLogger.SLogLine(this, 1, "End endSQMData");
		}





		/// <summary>
		/// Write all the static, or mostly static data
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		/// <param name="iMyVersion">PPCTransition' Version in the format 3.0.1490.14784</param>
		protected void setSQMStaticData(string iMyVersion)
		{
			DebugLogger.SLogLine(this, 1, "Start setSQMStaticData");
			// The OS version and the current culture name (for example "en-US") are read here at
			// call time. The caller supplies only its own version, and the second field is always
			// passed empty.
			mDataTable.SetSQMStaticData(Environment.OSVersion.ToString(), "", iMyVersion, CultureInfo.CurrentCulture.Name);
			DebugLogger.SLogLine(this, 1, "End setSQMStaticData");
		}





		/// <summary>
		/// Write the mostly fixed data for a Dialup connection
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		protected void setSQMFixedDialupData(string iPopID, string iScriptFileName, string iModemPhoneNumber, string iCountryISOCode, string iRegionISOCode, string iCity, string iAccessType, string iPopType)
		{
			DebugLogger.SLogLine(this, 1, "Start setSQMFixedDialupData");
			// Dialup has no wireless details, so the SSID and access procedure fields are filled
			// with empty strings to keep the column layout the same for all connection types.
			mDataTable.SetSQMFixed(iPopID, iScriptFileName, iModemPhoneNumber, iCountryISOCode, iRegionISOCode, iCity, iAccessType, iPopType, "", "");
			DebugLogger.SLogLine(this, 1, "End setSQMFixedDialupData");
		}





		/// <summary>
		/// Write the mostly fixed data for a Wired connection
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		protected void setSQMFixedWiredData(string iPopID, string iCountryISOCode, string iRegionISOCode, string iCity, string iAccessType, string iPopType)
		{
			DebugLogger.SLogLine(this, 1, "Start setSQMFixedWiredData");
			// Wired connections have no script file or modem phone number, and no SSID or access
			// procedure, so those four fields are passed as empty strings.
			mDataTable.SetSQMFixed(iPopID, "", "", iCountryISOCode, iRegionISOCode, iCity, iAccessType, iPopType, "", "");
			DebugLogger.SLogLine(this, 1, "End setSQMFixedWiredData");
		}




		/// <summary>
		/// Write the mostly fixed data for a Wireless connection
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		protected void setSQMFixedWirelessData(string iPopID, string iCountryISOCode, string iRegionISOCode, string iCity, string iAccessType, string iPopType, string iSSID, string iAccessProc)
		{
			DebugLogger.SLogLine(this, 1, "Start setSQMFixedWirelessData");
			// Wireless connections have no script file or modem phone number, so those two fields
			// are empty and only the SSID and access procedure are added.
			mDataTable.SetSQMFixed(iPopID, "", "", iCountryISOCode, iRegionISOCode, iCity, iAccessType, iPopType, iSSID, iAccessProc);
			DebugLogger.SLogLine(this, 1, "End setSQMFixedWirelessData");
		}




		/// <summary>
		/// Write the mostly dynamic data for a Dialup connection
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		protected void setSQMDynamicDialupData(string iDeviceName, string iSoftwareCompression, string iPPPLCPExtensions, string iServerIP, string iClientIP, string iBaudRate)
		{
			DebugLogger.SLogLine(this, 1, "Start setSQMDynamicDialupData");
			// The second argument tags the row as a dialup connection. The MAC address, access
			// point MAC address and signal strength fields do not apply and are left empty.
			mDataTable.SetSQMDynamic(iDeviceName, "MODEM", iSoftwareCompression, iPPPLCPExtensions, iServerIP, iClientIP, iBaudRate, "", "", "");
			DebugLogger.SLogLine(this, 1, "End setSQMDynamicDialupData");
		}





		/// <summary>
		/// Write the mostly dynamic data for a Wired connection
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		protected void setSQMDynamicWiredData(string iDeviceName, string iClientMACAddress)
		{
			DebugLogger.SLogLine(this, 1, "Start setSQMDynamicWiredData");
			// The connection type is tagged "WIRED". Only the device name and client MAC address
			// are recorded, and every other dynamic field is empty.
			mDataTable.SetSQMDynamic(iDeviceName, "WIRED", "", "", "", "", "", iClientMACAddress, "", "");
			DebugLogger.SLogLine(this, 1, "End setSQMDynamicWiredData");
		}





		/// <summary>
		/// Write the mostly dynamic data for a Wireless connection
		/// Must call StartSQMData before this routine to create a row in the data table.
		/// </summary>
		protected void setSQMDynamicWirelessData(string iDeviceName, string iClientIP, string iClientMACAddress, string iAccessPtMACAddress, string iSignalStrength)
		{
			DebugLogger.SLogLine(this, 1, "Start SetSQMDynamicWirelessData");
			// The connection type is tagged "WIRELESS". The dialup-only fields (compression, PPP
			// LCP extensions, server IP and baud rate) are passed as empty strings.
			mDataTable.SetSQMDynamic(iDeviceName, "WIRELESS", "", "", "", iClientIP, "", iClientMACAddress, iAccessPtMACAddress, iSignalStrength);
			DebugLogger.SLogLine(this, 1, "End SetSQMDynamicWirelessData");
		}





		/// <summary>
		/// Sets the dial string - ClientApp only
		/// </summary>
		protected void setDialString(string iDialString)
		{
			DebugLogger.SLogLine(this, 1, "Start setDialString");
			mDataTable.SetDialString(iDialString);
			DebugLogger.SLogLine(this, 1, "End setDialString");
		}
	}
}
