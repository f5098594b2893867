/*
 * Keeps per-session download state in three DataTables of one DataSet and persists the whole set
 * as XML through EncryptFileStream. Manifest holds the current file rows, a copy of the previous
 * set and a history of sessions. The newest history row's Status decides which session counts as
 * current. CreateDataSet must run before Load or any other call, since every member uses the
 * tables it builds. LastDataManifest is a label/value store built on its base class that writes
 * its file on each change. TimerClass runs a periodic watchdog that kills processes when a named
 * window is gone.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;

using VeltaLio;

namespace ThruputApp
{
	public class Manifest
	{
		/// <summary>
		/// Full path of the XML file, built once in the constructor as the support path joined with
		/// the name plus ".xml".
		/// </summary>
		private string mXMLFile;
		protected DataSet			mDS;
		private BaseDataTable		mHistoryDT;
		private BaseDataTable		mMainDT;
        private BaseDataTable       mLastDT;
		/// <summary>
		/// The row indexers below use these strings verbatim, so any change here must match them.
		/// </summary>
		private string[]			HistoryDTColumnNames = { "StartTime", "EndTime", "SessionID", "OrigURL", "ParmeterList", "Status" };
        /// <summary>
        /// One list defines both ManifestDT and LastManifestDT, which lets moveRow copy rows column
        /// by column by name.
        /// </summary>
        private string[]			MainDTColumnNames = { "SessionID", "FileName", "FileSize", "FileVer", "Progress",
														  "DstDir", "DownloadDir", "FileTypeFlag", 
														  "UserName", "Password", "ProxyServerURL", 
														  "PhonebookUserid", "PhonebookPassword" };
		public Manifest(string iSupportPath,
						string iName)
		{
			mXMLFile = FileHelpers.AppendPath(iSupportPath, iName + ".xml");
		}
		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted DataTable filter literal: "a'b"
		/// becomes "a''b". Null passes through, and the concatenation then yields an empty literal.
		/// </summary>
		private static string escapeFilterValue(string iValue)
		{
			if (iValue == null) { return iValue; }
			return iValue.Replace("'", "''");
		}
		/// <summary>
		/// The set and table names become the XML element names on write, so they must match those
		/// in a file that Load reads back.
		/// </summary>
		public void CreateDataSet()
		{
			mDS = new DataSet("ManifestDS");
            mLastDT = new BaseDataTable(false, "LastManifestDT", MainDTColumnNames);
            mDS.Tables.Add(mLastDT);
			mMainDT = new BaseDataTable(false, "ManifestDT", MainDTColumnNames);
			mDS.Tables.Add(mMainDT);
			mHistoryDT = new BaseDataTable(false, "ManifestHistoryDT", HistoryDTColumnNames);
			mDS.Tables.Add(mHistoryDT);
		}
		/// <summary>
		/// Empties only the current rows; the previous set and the history are kept and written out
		/// with them.
		/// </summary>
		public void ClearManifest()
		{
			mMainDT.Clear();
			mDS.AcceptChanges();
			Save();
		}
		/// <summary>
		/// If the file exists, its rows are read into the tables and marked unchanged. If it is
		/// missing, the empty set is written so the file exists for later runs. Always returns
		/// true; errors surface as exceptions.
		/// </summary>
		public bool Load()
		{
			if (File.Exists(mXMLFile))
			{
				readXMLEncrypted(mXMLFile);
				mDS.AcceptChanges();
			}
			else
			{
				writeXMLEncrypted(mXMLFile);
			}
			return(true);
		}
		public bool Save()
		{
			writeXMLEncrypted(mXMLFile);
			return(true);
		}
		/// <summary>
		/// Returns every current row whose SessionID equals the argument, possibly none.
		/// </summary>
		public DataRow[] GetCurrentRows(string iSessionID)
		{
			return mMainDT.Select("SessionID = '" + escapeFilterValue(iSessionID) + "'");
		}
		/// <summary>
		/// iCookie is stored in SessionID. The row is accepted in memory but not written; it
		/// reaches the file on the next Save or another saving call.
		/// </summary>
		public void	 AddRow(string iCookie, 
							string iFileName, 
							string iFileSize,
							string iFileVer,
							string iProgress,
							string iDstDir,
							string iDownloadDir,
							string iFileTypeFlag, 
							string iUserName, 
							string iPassword, 
							string iProxyServerURL,
							string iPhonebookUserid, 
							string iPhonebookPassword)
		{
			DataRow dr = mMainDT.NewRow();
			dr["SessionID"] = iCookie;
			dr["FileName"] = iFileName;
			dr["FileSize"] = iFileSize;
			dr["FileVer"] = iFileVer;
			dr["Progress"] = iProgress;
			dr["DstDir"] = iDstDir;
			dr["DownloadDir"] = iDownloadDir;
			dr["FileTypeFlag"] = iFileTypeFlag;
			dr["UserName"] = iUserName;
			dr["Password"] = iPassword;
			dr["ProxyServerURL"] = iProxyServerURL;
			dr["PhonebookUserid"] = iPhonebookUserid;
			dr["PhonebookPassword"] = iPhonebookPassword;
			mMainDT.Rows.Add(dr);
			mDS.AcceptChanges();
		}
        public DataRow[] GetLastRows()
        {
            // An empty filter selects all rows of the previous set.
            return mLastDT.Select("");
        }

        /// <summary>
        /// Replaces the previous set with a copy of the current rows; the current rows themselves
        /// stay in place.
        /// </summary>
        public void MoveCurrentToLast()
        {
            mLastDT.Clear();
            foreach (DataRow r in mMainDT.Rows)
            {
                moveRow(r);
            }
        }
        /// <summary>
        /// Copies values by column name, which works because both tables share MainDTColumnNames.
        /// Each call saves, so the file is rewritten once per row moved.
        /// </summary>
        protected void moveRow(DataRow iRow)
        {
            DataRow lr = mLastDT.NewRow();
            foreach (string colName in MainDTColumnNames)
            {
                lr[colName] = iRow[colName];
            }
            mLastDT.Rows.Add(lr);
            mDS.AcceptChanges();
            Save();
        }
		/// <summary>
		/// The most recently added history row is treated as the latest session; returns null when
		/// the history is empty.
		/// </summary>
		public DataRow GetLastHistory()
		{
			if (mHistoryDT.Rows.Count > 0)
			{
				return mHistoryDT.Rows[mHistoryDT.Rows.Count - 1];
			}
			return null;
		}
		public void AddHistoryRow(string iSessionID,
									string iURL, 
									string iParameter)
		{
			DataRow dr = mHistoryDT.NewRow();
			// UTC time formatted with the current culture's long date and long time patterns,
			// stored as text. EndTime starts equal and is changed later by ChangeHistoryStatus.
			dr["StartTime"] = DateTime.Now.ToUniversalTime().ToLongDateString() + " " + DateTime.Now.ToUniversalTime().ToLongTimeString();
			dr["EndTime"] = dr["StartTime"];
			dr["SessionID"] = iSessionID;
			dr["OrigURL"] = iURL;
			dr["ParmeterList"] = iParameter;
			dr["Status"] = "InProgress";
			mHistoryDT.Rows.Add(dr);
			mDS.AcceptChanges();
			Save();
		}
		public void ChangeHistoryStatus(string iSessionID,
									    string iStatus)
		{
			// When several history rows share the session, only the first is updated.
			DataRow[] dr = mHistoryDT.Select("SessionID = '" + escapeFilterValue(iSessionID) + "'");
			// For an unknown session nothing changes and nothing is saved.
			if (dr.Length == 0) { return; }
			dr[0]["EndTime"] = DateTime.Now.ToUniversalTime().ToLongDateString() + " " + DateTime.Now.ToUniversalTime().ToLongTimeString();
			dr[0]["Status"] = iStatus;
			mDS.AcceptChanges();
			Save();
		}
		/// <summary>
		/// Both a null session and a session without a history row give "NoStatus"; otherwise the
		/// first matching row's status is returned.
		/// </summary>
		public string GetHistoryStatus(string iSessionID)
		{
			if (iSessionID == null) 
			{
				return("NoStatus");
			}

			DataRow[] dr = mHistoryDT.Select("SessionID = '" + escapeFilterValue(iSessionID) + "'");
			if (dr.Length == 0) 
			{
				return("NoStatus");
			}
			return (string) dr[0]["Status"];
		}

		/// <summary>
		/// Same lookup as the overload, but for the session GetCurrentSessionID reports, so it
		/// gives "NoStatus" whenever the newest history row is neither InProgress nor MoveFiles.
		/// </summary>
		public string GetHistoryStatus()
		{
			string iSessionID = GetCurrentSessionID();

			if (iSessionID == null) 
			{
				return("NoStatus");
			}

			DataRow[] dr = mHistoryDT.Select("SessionID = '" + escapeFilterValue(iSessionID) + "'");
			if (dr.Length == 0) 
			{
				return("NoStatus");
			}
			return (string) dr[0]["Status"];
		}
		public string GetLastHistoryStatus()
		{
			DataRow dr = GetLastHistory();
			if (dr == null) 
			{
				return("NoStatus");
			}
			return (string) dr["Status"];
		}
		/// <summary>
		/// A session is current only while the newest history row is InProgress or MoveFiles. For
		/// example, a newest row with Status "Complete" gives null even if an older row is still
		/// InProgress.
		/// </summary>
		public string GetCurrentSessionID()
		{
			DataRow dr = GetLastHistory();
			if (dr == null) { return(null); }
			if ((string) dr["Status"] != "InProgress" && (string) dr["Status"] != "MoveFiles") 
			{
				return(null);
			}
			return (string) dr["SessionID"];
		}

		/// <summary>
		/// Uses the same status gate as GetCurrentSessionID, returning the row's OrigURL instead.
		/// </summary>
		public string GetCurrentSessionURL()
		{
			DataRow dr = GetLastHistory();
			if (dr == null) { return(null); }
			if ((string) dr["Status"] != "InProgress" && (string) dr["Status"] != "MoveFiles") 
			{
				return(null);
			}
			return (string) dr["OrigURL"];
		}

		protected void writeXMLEncrypted(string iFile)
		{
			// The old file is deleted first because FileMode.OpenOrCreate does not truncate;
			// writing a shorter document over a longer one would otherwise leave stale trailing
			// bytes.
			if (File.Exists(iFile))
			{
				File.Delete(iFile);
			}

			EncryptFileStream fstr = new EncryptFileStream(iFile, FileMode.OpenOrCreate, FileAccess.Write);
			System.Xml.XmlTextWriter xmlw = new System.Xml.XmlTextWriter(fstr, null); 

			// IgnoreSchema writes only data, so reading it back relies on CreateDataSet having
			// defined the tables and columns.
			mDS.WriteXml(xmlw, XmlWriteMode.IgnoreSchema);

			fstr.Close();		
		}
		protected void readXMLEncrypted(string iFile)
		{
			EncryptFileStream fstr = new EncryptFileStream(iFile, FileMode.Open, FileAccess.Read);
			System.Xml.XmlTextReader xmlr = new System.Xml.XmlTextReader(fstr); 

			mDS.ReadXml(xmlr);

			fstr.Close();		
		}
	}
	/// <summary>
	/// Persists label/value pairs in LastDataManifest.xml under the support directory's Data
	/// folder; mXFile and mDS are base-class fields filled here.
	/// </summary>
	public class LastDataManifest : soldeTec.sydeTixDataSetBase
	{
		protected BaseDataTable		mMainDT;

        protected string iFileXName = "LastDataManifest.xml";
		private string	 mDSName = "LastDataManifestDS"; 
		private string	 mDTName = "LastDataManifestDT"; 
		protected string[]	MainDTColumnNames = {"Label","Value"};
		public LastDataManifest()
		{
			// The path comes from ThruputApp.msSupportDir, so Main must have set it before
			// construction.
			mXFile = FileHelpers.AppendPath(ThruputApp.msSupportDir + @"\Data", iFileXName);
		}		
		private static string escapeFilterValue(string iValue)
		{
			if (iValue == null) { return iValue; }
			return iValue.Replace("'", "''");
		}
		/// <summary>
		/// Overrides the base hook to build a one-table set with the Label and Value columns.
		/// </summary>
		protected override bool createDataSet()
		{
			DebugLogger.SLogLine(this, 10, "Start createDataSet-Personal WiFi ");
			mDS = new DataSet(mDSName);
			DebugLogger.SLogLine(this, 15, "00001");
			mMainDT = new BaseDataTable(false, mDTName, MainDTColumnNames);
			mMainDT.Clear();
			mDS.Tables.Add(mMainDT);

			DebugLogger.SLogLine(this, 15, "00002");
			DebugLogger.SLogLine(this, 10, "End createDataSet-Personal WiFi");
			return(true);
		}
		/// <summary>
		/// Any exception from load is logged and turned into false, so callers see failure only
		/// through the return value.
		/// </summary>
		public bool Load()
		{
			try
			{
				return(load());
			}
			catch (Exception e)
			{
				DebugLogger.SLogLine(this, 10, "Load PersonalWiFi E0001");
				DebugLogger.SLogSuppLine(this, 10, e.Message);
				return(false);
			}
		}
		/// <summary>
		/// Reads an existing file, or writes an empty one so the file exists; returns true on both
		/// paths.
		/// </summary>
		protected bool load()
		{
			DebugLogger.SLogLine(this, 1, "Start load");
			if (File.Exists(mXFile))
			{
				DebugLogger.SLogLine(this, 5, "00001");
				base.readXMLEncrypted(mXFile);
				DebugLogger.SLogLine(this, 1, "End load");
				return(true);
			}
			else
			{
				DebugLogger.SLogLine(this, 5, "00002");
				base.writeXMLEncrypted(mXFile);
			}
			DebugLogger.SLogLine(this, 1, "End load");
			return(true);
		}
		/// <summary>
		/// Writes the file, then returns whatever the base save returns.
		/// </summary>
		protected override bool save()
		{
			base.writeXMLEncrypted(mXFile);
			return base.save();
		}
		/// <summary>
		/// A missing label gets the default stored and written to disk, so later calls find it. For
		/// example, on an empty table ("Mode", "1") adds Mode=1, saves and returns "1". The value
		/// is read with "as string", so a DBNull value gives null.
		/// </summary>
		public string GetLastDataManifestValue(string iLabel, string iDefault)
		{
			DebugLogger.SLogLine(this, 1, "Start GetLastDataManifestValue");
			string st = "Label = '" + escapeFilterValue(iLabel) + "'";
			DataRow[] dr = mMainDT.Select(st);
			if (dr.Length == 0)
			{
				SetLastDataManifestValue(iLabel, iDefault);
				return(iDefault);
			}
			DebugLogger.SLogLine(this, 1, "End GetLastDataManifestValue");
			return(dr[0]["Value"] as string);
		}
		/// <summary>
		/// Inserts or updates by label. A new row is filled by position, with 0 and 1 matching
		/// Label and Value in MainDTColumnNames. The file is rewritten on every call.
		/// </summary>
		public void SetLastDataManifestValue(string iLabel, string iValue)
		{
			DebugLogger.SLogLine(this, 1, "Start SetLastDataManifestValue");
			string st = "Label = '" + escapeFilterValue(iLabel) + "'";
			DataRow[] dr = mMainDT.Select(st);
			if (dr.Length == 0)
			{
				DataRow newRow = mMainDT.NewRow();
				newRow[0] = iLabel;
				newRow[1] = iValue;
				mMainDT.Rows.Add(newRow);
			}
			else
			{
				dr[0]["Value"] = iValue;
			}
			mDS.AcceptChanges();
			base.writeXMLEncrypted(mXFile);
			DebugLogger.SLogLine(this, 1, "End SetUserPrefValue");
		}
		/// <summary>
		/// Empties every pair, then persists through the base Save.
		/// </summary>
		protected override void clear()
		{
			mMainDT.Clear();
			mDS.AcceptChanges();
			base.Save();
		}
	}
    /// <summary>
    /// Static watchdog. DialerName must be set before StartTimer, since the first tick runs
    /// immediately.
    /// </summary>
    public class TimerClass
    {
        private static string strDialerName;
        private static Timer msTimer;
        public static string DialerName
        {
            get { return strDialerName; }
            set { strDialerName = value; }
        }
        public static void StartTimer()
        {
            TimerCallback timerDelegate = new TimerCallback(TimerCallBackToKillProcesses);
            // A due time of 0 fires the first tick at once, then every 10000 ms on a thread-pool
            // thread. Calling this again replaces the stored timer.
            msTimer = new Timer(timerDelegate, null, 0, 10000);
        }
        private static void TimerCallBackToKillProcesses(Object state)
        {
            // Exceptions are swallowed, so a failed lookup or kill leaves the timer running for
            // the next tick.
            try
            {
                // FindWindowW with a null class matches by title only; a zero handle means no
                // window with that title is open.
                if (Win32.FindWindowW(null, DialerName) == System.IntPtr.Zero)
                {
                    Win32.ProcessEntry[] pEntryArray = Win32.ProcessEntry.GetProcesses();
                    foreach (Win32.ProcessEntry j in pEntryArray)
                    {
                        // Only the first process with that name is killed.
                        if (j.ProcessName == DialerName)
                        {
                            j.Kill();
                            break;
                        }
                    }
                    Win32.ProcessEntry[] procEntryArray = Win32.ProcessEntry.GetProcesses();
                    foreach (Win32.ProcessEntry i in procEntryArray)
                    {
                        // Unlike the loop above, every process with this name is killed.
                        if (i.ProcessName == "Thruput.exe")
                        {
                            i.Kill();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

}
