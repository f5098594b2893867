using System;
using System.Data;
using System.IO;
using VeltaLio;

namespace soldeTec
{
	// The SSID class is used for access to the 
	// ssid.txt/ssid.xml files. 
	//
	// These files hold known network names. 

	public class SSID : sydeTixDataSetBase
	{
		// store the last data requested in memory
		protected string				mLastSearchParameter1;		// the SSID
		/// <summary>
		/// Holds the rows read from the xml file; every lookup filters this table, so all getters
		/// see only what load put here.
		/// </summary>
		protected VeltaLio.BaseDataTable	mCachedDT;

		private string		mSydeTixTxtFile = "ssid.txt";
		private string		mSydeTixXMLFile = "ssid.xml";

		private string		mDSName = "SSIDDS";
		private string		mCachedDTName = "SSIDDT";
		/// <summary>
		/// Column order here is shared by the cached table and every copy made in getSSID, so
		/// changing it changes both.
		/// </summary>
		public string[]		CachedDTColumnNames = { "SSID", "EscapedSSID", "Source", "Prefix", "Suffix", "WEP", "AccessProc" };


		public SSID ()
		{
			// The base class builds the file paths from these two names before any load is
			// attempted.
			SetFilePaths (mSydeTixTxtFile, mSydeTixXMLFile);		
		}


		#region sydeTixDataSetBase implementation

		protected override bool createDataSet ()
		{
			DebugLogger.SLogLine (this, 1, "Start CreateDataSet");

			mDS = new System.Data.DataSet (mDSName);
				
			// Cleared so no earlier search key survives a rebuilt dataset.
			mLastSearchParameter1 = null;

			// create the cached table
			mCachedDT = new VeltaLio.BaseDataTable (false, mCachedDTName, CachedDTColumnNames);
			mDS.Tables.Add (mCachedDT);

			// The version table is added after the cached table, so the dataset holds both before
			// load reads the xml into it.
			CreateVersionTable ();

			DebugLogger.SLogLine (this, 1, "End CreateDataSet");

			return true;
		}

		protected override bool load (bool iMustExist)
		{
			DebugLogger.SLogLine (this, 1, "Start Load");

			// Only the xml file is read here; the txt file named in the constructor is not opened
			// by this method.
			if (System.IO.File.Exists (mXFile))
			{
				DebugLogger.SLogLine (this, 5,  "Read xml");
				readXMLEncrypted (mXFile);

				DebugLogger.SLogLine (this, 1, "End Load");

				return true;
			}
			else
			{
				// A missing file is a failure only when the caller demands it; otherwise the
				// tables stay empty and every lookup reports the SSID as unknown.
				if (iMustExist)
				{
					DebugLogger.SLogLine (this, 1, "End Load");

					return false;
				}
				else
				{

					// not much we can do...
					DebugLogger.SLogLine (this, 1, "End Load");

					return true;
				}
			}
		}

		#endregion


		#region public method.
		/// <summary>
		/// The SSID class is used for access to the 
		/// ssid.txt/ssid.xml files. 
		/// </summary>
		/// <param name="iSSID"> The iSSID parameter is the SSID known to this PC that we want to look for.  </param>
		/// <returns>
		/// 
		/// a "SSID" with the following fields:
		/// 	EscapedSSID (SSID),
		/// 	Source (the source flag was added for upgrading. e.g. RENDAREN or sydeTix.),
		/// 	Prefix (prefix string that is sent down to the user side when making a connection. The prefix string matches the transport protocol of a network mode. e.g. HOME),
		/// 	Suffix (suffix string that is sent down to the user side when making a connection. The suffix string matches the cellular service. e.g. GSM),
		/// 	WEP (Wired Equivalence Privacy),
		/// 	AccessProc (e.g. NO_AUTH)
		/// 
		/// If no match found, return null.
		/// </returns>
		#endregion
		public DataTable GetSSID (string iSSID)
		{
			// Any exception, including one from a bad filter, turns into a null result, the same
			// value as "not found".
			try
			{
				return getSSID (iSSID);
			}
			catch (Exception ex)
			{
				DebugLogger.SLogLine (this, 0, "getSSID E0001");
				DebugLogger.SLogSuppLine (this, 0, ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Returns a new table holding copies of the matching rows, or null when nothing matches,
		/// never an empty table.
		/// </summary>
		protected DataTable getSSID (string iSSID)
		{
			DebugLogger.SLogLine (this, 1, "Start getSSID");

			// the cached table
			BaseDataTable aDT = null;

			// find all the rows that match the key
			string			aFilter = "EscapedSSID = '" + EscapeString(iSSID) + "'";
			// The SSID is compared against the EscapedSSID column, after passing through
			// EscapeString, not against the SSID column.
			DataRow[]		aDRS = mCachedDT.Select (aFilter);
			if (aDRS.Length > 0)
			{
				// there will be only 1
				aDT = new VeltaLio.BaseDataTable (false, mCachedDTName, CachedDTColumnNames);
				// Every matching row is imported, so duplicates in the file would all appear here.
				aDT.ImportFromDataRows (aDRS);
			}

			DebugLogger.SLogLine (this, 1, "End getSSID");

			return aDT;
		}


		#region public method.
		/// <summary>
		/// Gets a value indicating whether this instance is SSID known.
		/// </summary>
		/// <param name="iSSID">
		/// A <see cref="System.String"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		#endregion
		public bool IsSSIDKnown (string iSSID)
		{
			try
			{
				// Errors read as "not known", so callers cannot tell a failure from an absent
				// SSID.
				return isSSIDKnown (iSSID);
			}
			catch (Exception ex)
			{
				DebugLogger.SLogLine (this, 0, "getSSID E0001");
				DebugLogger.SLogSuppLine (this, 0, ex.Message);
				return false;
			}
		}

		protected bool isSSIDKnown (string iSSID)
		{
			DebugLogger.SLogLine (this, 1, "Start isSSIDKnown");

			// find all the rows that match the key
			string			aFilter = "EscapedSSID = '" + EscapeString(iSSID) + "'";
			DataRow[]		aDRS = mCachedDT.Select (aFilter);
			DebugLogger.SLogLine (this, 10, "found " + aDRS.Length);
			if (aDRS.Length > 0)
			{
				DebugLogger.SLogLine (this, 1, "End isSSIDKnown (true)");
				return true;
			}

			DebugLogger.SLogLine (this, 1, "End isSSIDKnown (false)");
			return false;
		}


		#region public method.
		/// <summary>
		// Get the SSID's accessproc e.g. DIALER.1 / SYDETIX8021X1.1 / etc. Note that if the SSID 
			//  isn't known OR doesn't have an accessproc string, NONE.1 will be returned. This
			//  should therefore be a safe call.
			//
			// Parameters:
			// iSSID      - the SSID of the NIC chip is currently connected to
			//
			// Returns
			//  The accessproc, e.g. NONE.1
			//
		/// </summary>
		/// <param name="iSSID">
		/// A <see cref="System.String"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
		#endregion	
		
		public string GetSSIDAccessProc (string iSSID)
		{
			try
			{
				// On an exception this returns "" rather than "NONE.1", so callers see two
				// different values for a failure and for an unknown SSID.
				return getSSIDAccessProc (iSSID);
			}
			catch (Exception ex)
			{
				DebugLogger.SLogLine (this, 0, "getSSIDAccessProc E0001");
				DebugLogger.SLogSuppLine (this, 0, ex.Message);
				return "";
			}
		}

		protected string getSSIDAccessProc (string iSSID)
		{
			DebugLogger.SLogLine (this, 1, "Start getSSIDAccessProc");

			// find all the rows that match the key
			string			aFilter = "EscapedSSID = '" + EscapeString(iSSID) + "'";
			DataRow[]		aDRS = mCachedDT.Select (aFilter);
			DebugLogger.SLogLine (this, 10, "found " + aDRS.Length);
			if (aDRS.Length > 0)
			{
				DebugLogger.SLogLine (this, 1, "End getSSIDAccessProc");
				// Only the first match is used; a DBNull value in this column would throw on the
				// cast and the wrapper would return "".
				return (string)aDRS[0]["AccessProc"];
			}

			DebugLogger.SLogLine (this, 1, "End getSSIDAccessProc (unknown)");
			// Default for an SSID that has no row at all.
			return "NONE.1";
		}


		#region public method.
		/// <summary>
			// Make sure that the selected network required or not a WEP, even if the selected network is a known network on both settings and SSID.txt, and
			// the chip can't return the info that the network is required WEP or not. In this case, this function returns "" to tell the UI to show notification to
			// ask user if the selected network if a WEP network. This function return (0/1/2): the selected is required WEP; the selected network is not required WEP;
			// or "" for unknown.
		/// </summary>
		/// <param name="iSSID">
		/// A <see cref="System.String"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
		#endregion

		
		public string GetSSIDWEP (string iSSID)
		{
			try
			{
				// "" is both the error result and the "unknown" result, which the UI uses to ask
				// the user about WEP.
				return getSSIDWEP (iSSID);
			}
			catch (Exception ex)
			{
				DebugLogger.SLogLine (this, 0, "getSSIDWEP E0001");
				DebugLogger.SLogSuppLine (this, 0, ex.Message);
				return "";
			}
		}

		protected string getSSIDWEP (string iSSID)
		{
			DebugLogger.SLogLine (this, 1, "Start getSSIDWEP");

			// find all the rows that match the key
			string			aFilter = "EscapedSSID = '" + EscapeString(iSSID) + "'";
			DataRow[]		aDRS = mCachedDT.Select (aFilter);
			DebugLogger.SLogLine (this, 10, "found " + aDRS.Length);
			if (aDRS.Length > 0)
			{
				DebugLogger.SLogLine (this, 1, "End getSSIDWEP");
				// The stored WEP string is returned as is; it is not checked against the
				// documented 0/1/2 values.
				return (string)aDRS[0]["WEP"];
			}

			DebugLogger.SLogLine (this, 1, "End getSSIDWEP (unknown)");
			return "";
		}


		#region public method.
		/// <summary>
		// Get the SSID's source (how it was found) e.g. user / auto / sydeTix / RENDAREN
		//
		// Parameters:
		// iSSID      - the SSID of the NIC chip is currently connected to
		//
		// Returns
		//  The source e.g. user  / auto / sydeTix / RENDAREN
		//  If the SSID isn't known, return "" in this case.
		//
		// Notes:
		// This information may be useful for auto-connect software
		/// </summary>
		#endregion

		
		public string GetSSIDSource (string iSSID)
		{
			try
			{
				return getSSIDSource (iSSID);
			}
			catch (Exception ex)
			{
				DebugLogger.SLogLine (this, 0, "getSSIDSource E0001");
				DebugLogger.SLogSuppLine (this, 0, ex.Message);
				return "";
			}
		}

		protected string getSSIDSource (string iSSID)
		{
			DebugLogger.SLogLine (this, 1, "Start getSSIDSource");

			// find all the rows that match the key
			string			aFilter = "EscapedSSID = '" + EscapeString(iSSID) + "'";
			DataRow[]		aDRS = mCachedDT.Select (aFilter);
			DebugLogger.SLogLine (this, 10, "found " + aDRS.Length);
			if (aDRS.Length > 0)
			{
				DebugLogger.SLogLine (this, 1, "End getSSIDSource");
				// First match wins if the file has the SSID more than once.
				return (string)aDRS[0]["Source"];
			}

			DebugLogger.SLogLine (this, 1, "End getSSIDSource (unknown)");
			return "";
		}


		#region public method.
		/// <summary>
		/// Gets the SSID prefix, prrefix string that is send down to user side when making a
		///	connection. The prefix string matches the transport protocol of a network mode.
		///	e.g. HOME....
		/// </summary>
		/// <param name="iSSID">
		/// A <see cref="System.String"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
		#endregion	
		
		public string GetSSIDPrefix (string iSSID)
		{
			try
			{
				return getSSIDPrefix (iSSID);
			}
			catch (Exception ex)
			{
				DebugLogger.SLogLine (this, 0, "getSSIDPrefix E0001");
				DebugLogger.SLogSuppLine (this, 0, ex.Message);
				return "";
			}
		}

		protected string getSSIDPrefix (string iSSID)
		{
			DebugLogger.SLogLine (this, 1, "Start getSSIDPrefix");

			// find all the rows that match the key
			string			aFilter = "EscapedSSID = '" + EscapeString(iSSID) + "'";
			DataRow[]		aDRS = mCachedDT.Select (aFilter);
			DebugLogger.SLogLine (this, 10, "found " + aDRS.Length);
			if (aDRS.Length > 0)
			{
				DebugLogger.SLogLine (this, 1, "End getSSIDPrefix");
				// First match wins if the file has the SSID more than once.
				return (string)aDRS[0]["Prefix"];
			}

			DebugLogger.SLogLine (this, 1, "End getSSIDPrefix (unknown)");
			return "";
		}


		#region public method.
		/// <summary>
		// Get the SSID's suffix (security protocol) e.g. WPA / etc
		//
		// Parameters:
		// iSSID      - the SSID of the NIC chip is currently connected to
		//
		// Returns
		//  The suffix e.g. WPA  / etc
		//  If the SSID isn't known, return "" in this case.
		//
		// Notes:
		// This information may be useful for auto-connect software
		/// </summary>
		#endregion

		
		public string GetSSIDSuffix (string iSSID)
		{
			try
			{
				return getSSIDSuffix (iSSID);
			}
			catch (Exception ex)
			{
				DebugLogger.SLogLine (this, 0, "getSSIDSuffix E0001");
				DebugLogger.SLogSuppLine (this, 0, ex.Message);
				return "";
			}
		}

		protected string getSSIDSuffix (string iSSID)
		{
			DebugLogger.SLogLine (this, 1, "Start getSSIDSuffix");

			// find all the rows that match the key
			string			aFilter = "EscapedSSID = '" + EscapeString(iSSID) + "'";
			DataRow[]		aDRS = mCachedDT.Select (aFilter);
			DebugLogger.SLogLine (this, 10, "found " + aDRS.Length);
			if (aDRS.Length > 0)
			{
				DebugLogger.SLogLine (this, 1, "End getSSIDSuffix");
				// First match wins if the file has the SSID more than once.
				return (string)aDRS[0]["Suffix"];
			}

			DebugLogger.SLogLine (this, 1, "End getSSIDSuffix (unknown)");
			return "";
		}


	} // end of class SSID
} // end of namespace
