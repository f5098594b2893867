/*
 * Passes background work requests from the main application to another process. Each request
 * gathers preferences and configuration into a ThruputParams file in the install directory. It
 * then posts a short text message naming that file on the IPC queue that the constructor creates.
 * SMakeInstance must run first: it builds the object, opens the update log and deletes leftover
 * TP* files, and only then publishes the object through the static SThruput, which the other
 * static methods dereference. The static request wrappers catch exceptions, log them through
 * DebugLogger and return false, while ProcessExternalMessage appends timestamped lines to the
 * multi-file update log under a lock.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using VeltaLio;
using taltaFen;

namespace ThruputAssembly
{
	///***************************************************************************
	/// <summary>
	///	Thruput module - app for handling background process requests
	/// </summary>
	///***************************************************************************
	public class Thruput
	{
		// Global pointer to the main application object once it's instantiated
		public static Thruput SThruput;
		/// <summary>
		/// Install directory given to SMakeInstance; parameter files are saved here, and files
		/// starting with TP are purged from it at startup.
		/// </summary>
		public string mParamPath;

		/// <summary>
		/// Serializes ProcessExternalMessage calls so that concurrent callers do not interleave
		/// their writes to mLog.
		/// </summary>
		private object mLogLock;
		private VeltaLio.MultiFileLog mLog;
		private string mLogDirectory;
		/// <summary>
		/// Every outgoing request and event string goes through this queue via postMessage; it is
		/// created in the constructor, so it exists before SMakeInstance sets any other field.
		/// </summary>
		private VeltaLio.IPCMessageQueue mIPCQ;
		
		///***************************************************************************
		/// <summary>
		/// Static method to create an instance of the main application object
		/// </summary>
		/// <param name="iInstallDir">Application Install Directory</param>
		/// <param name="iSupportDir">Application support directory, parent of the log directory</param>
		/// <returns>Thruput object instance</returns>
		///***************************************************************************
		public static Thruput SMakeInstance( string iInstallDir, string iSupportDir )
		{
		    Thruput tThruput;
			try
			{
			    tThruput = new Thruput();
		    
			    tThruput.mParamPath = iInstallDir;
		
				tThruput.mLogDirectory = iSupportDir;
				// Only this combined path is kept, so the log files live in the ULog subdirectory
				// of the support directory.
				tThruput.mLogDirectory = FileHelpers.AppendPath( iSupportDir, "ULog" );
				
				tThruput.mLog = new VeltaLio.MultiFileLog();
				tThruput.mLogLock = new Object();
				
				// A false return from Initialize becomes an exception, which the catch below wraps
				// again, so a caller of SMakeInstance sees every failure as the Thruput wrapper
				// exception.
				if ( !tThruput.mLog.Initialize( tThruput.mLogDirectory, "U", 30000, 10 ) )
					throw ( new VeltaLio.AppExceptions( "jalsaLor3App", "Failed to make Log Directory Object" ) );
				
				// The log session is opened here and ended only by Unload, so it spans the
				// lifetime of the published instance.
				tThruput.startUpdateLogSession();
			    
				// Removes parameter files left in the install directory by earlier sessions; an IO
				// exception here fails the whole construction.
				tThruput.clearLeftOverPLFiles( tThruput.mParamPath );
			}
			catch ( Exception e )
			{
				throw ( new VeltaLio.AppExceptions( "Thruput", "Failed to make Thruput Object", e ) );
			}
		    // The static is set only after every step has succeeded, so a failed construction
		    // leaves SThruput at its previous value.
		    SThruput = tThruput;
		    return tThruput;
		}

		///***************************************************************************
		/// <summary>
		/// Class constructor 
		/// </summary>
		///***************************************************************************
		public Thruput()
		{
			// Only a MissingMethodException is kept as the inner exception; any other failure is
			// reported without its cause.
			try
			{
				// Create prameter IPC Queue 
				mIPCQ = new VeltaLio.IPCMessageQueue("jalsaLor3ToThruput", false);
			}
			catch( System.MissingMethodException e )
			{
				throw ( new VeltaLio.AppExceptions( "Thruput", "Failed to make Thruput Queue", e ) );
			}
			catch
			{
				throw ( new VeltaLio.AppExceptions( "Thruput", "Failed to make Thruput Queue" ) );
			}
		}

		///***************************************************************************
		/// <summary>
		/// Unload (shutdown)  
		/// </summary>
		///***************************************************************************
		public void Unload()
		{
		    // Ends the log session of the static instance, which need not be this object, then
		    // clears the static so the static request methods have no instance until SMakeInstance
		    // runs again.
		    if ( SThruput != null )
		    {
			    SThruput.endUpdateLogSession();
		    }
		    SThruput = null;
		}

		/// <summary>
		/// Terminate and the three Notify methods post fixed event strings; they require SThruput
		/// to be set and return false when the queue write fails or throws.
		/// </summary>
		public static bool Terminate()
		{
			return SThruput.postMessage( "event:terminate" );
		}
		
		public static bool NotifyDataReleased()
		{
			return SThruput.postMessage( "event:datareleased" );
		}
		
		public static bool NotifyConnected()
		{
			return SThruput.postMessage( "event:connected" );
		}

		public static bool NotifyDisconnected()
		{
			return SThruput.postMessage( "event:disconnected" );
		}

		/// <summary>
		/// Each static wrapper below delegates to the instance method and turns any exception into
		/// a DebugLogger entry plus false (or a plain return), so the caller sees failure only
		/// through the result.
		/// </summary>
		public static bool UploadSQM()
		{
			try
			{
				return SThruput.uploadSQM();
			}
			catch ( Exception e)
			{
				DebugLogger.SLogLine(SThruput,0,"UploadSQM E0001");
				DebugLogger.SLogSuppLine(SThruput,0,e.Message);
				return false;
			}
		}

		public static void DoAutoUpdateData()
		{
			try
			{
				SThruput.doAutoUpdateData();
			}
			catch ( Exception e)
			{
				DebugLogger.SLogLine(SThruput,0,"DoAutoUpdateData E0001");
				DebugLogger.SLogSuppLine(SThruput,0,e.Message);
				return ;
			}
		}
		
		public static bool UpdateData(bool isAuto)
		{
			try
			{
				return SThruput.updateData(isAuto);
			}
			catch ( Exception e)
			{
				DebugLogger.SLogLine(SThruput,0,"UpdateData E0001");
				DebugLogger.SLogSuppLine(SThruput,0,e.Message);
				return false;
			}
		}
		
		public static bool UpdateSoftware()
		{
			try
			{
				return SThruput.updateSoftware();
			}
			catch ( Exception e)
			{
				DebugLogger.SLogLine(SThruput,0,"UpdateSoftware E0001");
				DebugLogger.SLogSuppLine(SThruput,0,e.Message);
				return false;
			}
		}

		/// <summary>
		/// Collects the user name, the password preference, the loader URL from configuration and
		/// the SQM log directory into a parameter file, then posts "uploadsqm:" followed by the
		/// full file path.
		/// </summary>
		protected bool uploadSQM()
		{
			DebugLogger.SLogLine(this,1,"Start uploadSQM");
			DebugLogger.SLogLine(this,5,"00001");
			ThruputParams tParams = new ThruputParams();
			tParams.CreateDataSet();
			
			DebugLogger.SLogLine(this,5,"00002");
			tParams.SetParamValue("SQM.UserName", soldeTec.sydeTixData.GetFullUserName( "sqm" ) );
			tParams.SetParamValue("SQM.Password", soldeTec.sydeTixData.GetUserPrefValue( "UserPassword", "" ) );
			tParams.SetParamValue("SQM.URL", soldeTec.sydeTixData.GetConfigValue( "SqmLoaderURL" ) );
			tParams.SetParamValue("SQM.Directory", SQMAssembly.SQM.GetSQMLogDirectory() );
			
			DebugLogger.SLogLine(this,5,"00003");
			String tFileName = tParams.SaveFile( SThruput.mParamPath );
			
			// A null name means SaveFile failed; nothing is posted and the request reports false.
			if (tFileName==null)
				return false;
			
			DebugLogger.SLogSuppLine(this,5,"tFileName " + tFileName);
			DebugLogger.SLogLine(this,5,"00004");
			
			String tMsgString = "uploadsqm:" + tFileName;

			DebugLogger.SLogSuppLine(this,5,"tMsgString " + tMsgString);
			
			bool tPostResult = SThruput.postMessage( tMsgString );
		
			DebugLogger.SLogLine(this,1,"End uploadSQM");
			return tPostResult;
		}
		
		/// <summary>
		/// Only the exact string TRUE enables the check, and a missing preference defaults to
		/// FALSE. The call goes through the static UpdateData, so failures are logged and swallowed
		/// there.
		/// </summary>
		protected void doAutoUpdateData()
		{
			DebugLogger.SLogLine( this,1, "Start doAutoUpdateData");
			
			if (soldeTec.sydeTixData.GetUserPrefValue( "Update.Settings.AutoCheck", "FALSE" ) == "TRUE")
			{
			    UpdateData(true);
			}
			DebugLogger.SLogLine( this,1, "End doAutoUpdateData");
		}
		
		/// <summary>
		/// Builds the data-update request from hardware and location preferences plus configuration
		/// values. It then posts "autoupdatedata:" or "updatedata:" with the file path, depending
		/// on isAuto.
		/// </summary>
		protected bool updateData(bool isAuto)
		{
			DebugLogger.SLogLine( this,1, "Start updateData");
			DebugLogger.SLogLine(this,5,"00001");
			ThruputParams tParams = new ThruputParams();
			tParams.CreateDataSet();
			
			String tSelection = "";
			bool tIsChecked = false;
			DebugLogger.SLogLine(this,5,"00002");
			// Each hardware flag maps its preference to a bool string: missing (default INSTALL)
			// or INSTALL gives False, TRUE gives True, and any other value, such as lower-case
			// true, gives False because the comparison is exact. bool.ToString writes True or
			// False, not upper case.
			tSelection = soldeTec.sydeTixData.GetUserPrefValue( "Preferences.Hardware.ShowModem", "INSTALL" );
			if (tSelection == "INSTALL")
			{
				tIsChecked = false;
			}
			else
			{
				tIsChecked = tSelection == "TRUE";
			}
			tParams.SetParamValue("UpdateData.Hardware.Modem",tIsChecked.ToString());
			
			DebugLogger.SLogLine(this,5,"00003");
			tIsChecked = false;
			tSelection = soldeTec.sydeTixData.GetUserPrefValue( "Preferences.Hardware.ShowGSM", "INSTALL" );
			if (tSelection == "INSTALL")
			{
				tIsChecked = false;
			}
			else
			{
				tIsChecked = tSelection == "TRUE";
			}
			tParams.SetParamValue("UpdateData.Hardware.GSM",tIsChecked.ToString());
	
			DebugLogger.SLogLine(this,5,"00004");
			tIsChecked = false;
			tSelection = soldeTec.sydeTixData.GetUserPrefValue( "Preferences.Hardware.ShowPHS", "INSTALL" );
			if (tSelection == "INSTALL")
			{
				tIsChecked = false;
			}
			else
			{
				tIsChecked = tSelection == "TRUE";
			}
			tParams.SetParamValue("UpdateData.Hardware.PHS",tIsChecked.ToString());
			
			DebugLogger.SLogLine(this,5,"00005");
			tIsChecked = false;
			tSelection = soldeTec.sydeTixData.GetUserPrefValue( "Preferences.Hardware.ShowWired", "INSTALL" );
			if (tSelection == "INSTALL")
			{
				tIsChecked = false;
			}
			else
			{
				tIsChecked = tSelection == "TRUE";
			}
			tParams.SetParamValue("UpdateData.Hardware.Wired",tIsChecked.ToString());

			DebugLogger.SLogLine(this,5,"00006");
			tIsChecked = false;
			tSelection = soldeTec.sydeTixData.GetUserPrefValue( "Preferences.Hardware.ShowWireless", "INSTALL" );
			if (tSelection == "INSTALL")
			{
				tIsChecked = false;
			}
			else
			{
				tIsChecked = tSelection == "TRUE";
			}
			tParams.SetParamValue("UpdateData.Hardware.Wireless",tIsChecked.ToString() );

			DebugLogger.SLogLine(this,5,"00007");
			string tCountry;
			// When AllCountry is absent or TRUE the country is "all"; otherwise the CountryList
			// preference is passed, defaulting to US when it is absent.
			if ( soldeTec.sydeTixData.GetUserPrefValue( "Preferences.Location.AllCountry", "TRUE" ) == "TRUE" )
			{
				tCountry = "all";
			}
			else
			{
				tCountry = soldeTec.sydeTixData.GetUserPrefValue( "Preferences.Location.CountryList", "US" );
			}
				
			DebugLogger.SLogLine(this,5,"00008");
			tParams.SetParamValue("UpdateData.Country",tCountry );
	
			DebugLogger.SLogLine(this,5,"00009");
			tParams.SetParamValue("UpdateData.URL", soldeTec.sydeTixData.GetConfigValue( "ProxyServerURL" ) );
			tParams.SetParamValue("UpdateData.UserName", soldeTec.sydeTixData.GetFullUserName( "full" ) );
			tParams.SetParamValue("UpdateData.Password", soldeTec.sydeTixData.GetUserPrefValue( "UserPassword", "" ) );
			tParams.SetParamValue("UpdateData.AppVersion", AppHelpers.GetAppVersion() );
			
			DebugLogger.SLogLine(this,5,"00010");
			tParams.SetParamValue("UpdateData.CustomerID", soldeTec.sydeTixData.GetConfigValue( "CustomerID" ) );
			tParams.SetParamValue("UpdateData.ProfileID", soldeTec.sydeTixData.GetConfigValue( "ProfileID" ) );
			tParams.SetParamValue("UpdateData.PhonebookID", soldeTec.sydeTixData.GetConfigValue( "PhonebookID" ) );
			tParams.SetParamValue("UpdateData.Version", soldeTec.sydeTixData.GetPhoneBookVersion() );
			// AutoUpdate is written as upper-case TRUE or FALSE, unlike the hardware flags above.
			if ( isAuto )
			{
				tParams.SetParamValue("UpdateData.AutoUpdate", "TRUE");
			}
			else
			{
				tParams.SetParamValue("UpdateData.AutoUpdate", "FALSE");
			}
	
			DebugLogger.SLogLine(this,5,"00011");
			tParams.SetParamValue("Auth.PhonebookUserid", soldeTec.sydeTixData.GetConfigValue( "PhonebookUserid" ) );
			tParams.SetParamValue("Auth.PhonebookPassword", soldeTec.sydeTixData.GetConfigValue( "PhonebookPassword" ) );
			
			DebugLogger.SLogLine(this,5,"00012");
			// SaveFile swallows its own exceptions and returns null, which is the only failure
			// signal available here.
			String tFileName = tParams.SaveFile( SThruput.mParamPath );
			
			if (tFileName==null)
			    return false;
		    
			DebugLogger.SLogLine(this,5,"00013");
			String tMsgString = null;
			
			if ( isAuto )
			{
				tMsgString = "autoupdatedata:" + tFileName;
			}
			else
			{
				tMsgString = "updatedata:" + tFileName;
			}

			DebugLogger.SLogLine(this,5,"00014");
			bool tPostResult = SThruput.postMessage( tMsgString );
		
			DebugLogger.SLogLine( this,1, "End updateData");
			return tPostResult;
		}
		
		/// <summary>
		/// Follows the same pattern as updateData with fewer keys: proxy URL, credentials, customer
		/// and profile IDs, app version and phonebook auth, posted as "updatesoftware:" plus the
		/// path.
		/// </summary>
		protected bool updateSoftware()
		{
			DebugLogger.SLogLine(this,1,"Start updateSoftware");
			DebugLogger.SLogLine(this,5,"00001");
			ThruputParams tParams = new ThruputParams();
			tParams.CreateDataSet();
	
			DebugLogger.SLogLine(this,5,"00002");
			tParams.SetParamValue("UpdateSW.URL", soldeTec.sydeTixData.GetConfigValue( "ProxyServerURL" ) );
			tParams.SetParamValue("UpdateSW.UserName", soldeTec.sydeTixData.GetFullUserName( "full" ) );
			tParams.SetParamValue("UpdateSW.Password", soldeTec.sydeTixData.GetUserPrefValue( "UserPassword", "" ) );
			
			DebugLogger.SLogLine(this,5,"00003");
			tParams.SetParamValue("UpdateSW.CustomerID", soldeTec.sydeTixData.GetConfigValue( "CustomerID" ) );
			tParams.SetParamValue("UpdateSW.ProfileID", soldeTec.sydeTixData.GetConfigValue( "ProfileID" ) );
			
			DebugLogger.SLogLine(this,5,"00005");
			tParams.SetParamValue("UpdateSW.AppVersion", AppHelpers.GetAppVersion() );
			
			DebugLogger.SLogLine(this,5,"00006");
			tParams.SetParamValue("Auth.PhonebookUserid", soldeTec.sydeTixData.GetConfigValue( "PhonebookUserid" ) );
			tParams.SetParamValue("Auth.PhonebookPassword", soldeTec.sydeTixData.GetConfigValue( "PhonebookPassword" ) );
			
			DebugLogger.SLogLine(this,5,"00007");
			String tFileName = tParams.SaveFile( SThruput.mParamPath );
			DebugLogger.SLogSuppLine(this,5,"tFileName " + tFileName);
			
			if (tFileName==null)
			    return false;
		    
			DebugLogger.SLogLine(this,5,"00008");
			String tMsgString = "updatesoftware:" + tFileName;

			DebugLogger.SLogSuppLine(this,5,"tMsgString " + tMsgString);
			
			DebugLogger.SLogLine(this,5,"00009");
			bool tPostResult = SThruput.postMessage( tMsgString );
		
			DebugLogger.SLogLine(this,1,"End updateSoftware");
			return tPostResult;
		}
		
		/// <summary>
		/// Deletes every file in iPath whose name starts with TP, which includes the files named by
		/// ThruputParams.createNewFile; exceptions propagate to SMakeInstance.
		/// </summary>
		private void clearLeftOverPLFiles(string iPath)
		{
		    String[] tFiles = System.IO.Directory.GetFiles( iPath, "TP*" );
		    foreach( string tFile in tFiles )
		    {
			    System.IO.File.Delete( tFile );
		    }
		}

		///***************************************************************************
		/// <summary>
		/// Post Message to IPC queue
		/// </summary>
		/// <param name="iData">Data to send on Queue</param>
		///***************************************************************************
		private bool postMessage( string iData )
		{
			// Any exception from the queue is logged and mapped to false, so callers only need to
			// check the returned value.
			try
			{
				return mIPCQ.IPCWriteMessage( iData );
			}
			catch( Exception e )
			{
				DebugLogger.SLogLine(this,0,"postMessage E0001");
				DebugLogger.SLogSuppLine(this,0,e.Message);
				return false;
			}
		}

		///***************************************************************************
		/// <summary>
		/// Process external log entries
		/// </summary>
		/// <param name="iMessage"></param>		
		///***************************************************************************
		public void ProcessExternalMessage(string iMessage)
		{
			// The incoming text is passed through ResWrapper.GetString and stamped with the local
			// time at receipt before it is logged.
			lock( this.mLogLock )
			{
				addToUpdateLog( System.DateTime.Now, VeltaLio.ResWrapper.GetString( iMessage ) );
			}
		}
		
		///***************************************************************************
		/// <summary>
		/// add an entry to the update log
		/// </summary>
		/// <param name="iTime"></param>
		/// <param name="iString"></param>
		///***************************************************************************
		protected void addToUpdateLog( DateTime iTime, string iString )
		{
		    // Each entry is the culture-formatted short date, a space, the short time, a space and
		    // then the text.
		    mLog.AddText( iTime.ToShortDateString() + " " + iTime.ToShortTimeString() + " " + iString );
		}

		///***************************************************************************
		/// <summary>
		/// start update log session
		/// </summary>
		///***************************************************************************
		protected void startUpdateLogSession()
		{
    		mLog.Open();
		}

		///***************************************************************************
		/// <summary>
		/// stop update log session
		/// </summary>
		///***************************************************************************
		protected void endUpdateLogSession()
		{
		    mLog.End();
		}
		
		public string[] GetUpdateLogs()
		{
			return mLog.GetFiles();
		}
		
		public string GetUpdateLogText(string iFileName)
		{
			return mLog.GetText(iFileName,true);
		}
	}
}
