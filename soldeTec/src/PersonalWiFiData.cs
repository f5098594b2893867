/*
 * Keeps saved wireless networks, one row per name with its mode and key, in a single table stored
 * only as encrypted XML. createDataSet builds the table. Load then reads the file, or writes an
 * empty one if it is missing. AddRow, DeleteByName and Clear each save the whole table after
 * changing it. Rows are found by exact name match through DataTable.Select, with quotes doubled.
 */
using System;
using System.Data;
using System.IO;
using VeltaLio;
using taltaFen;

namespace soldeTec
{
	public class PersonalWiFiData : sydeTixDataSetBase
	{
		//===========================================================
		//							Variables
		//===========================================================
		protected BaseDataTable	mPersonalWiFiDT = null;

		// file names
		protected string	iFileXName = "PersonalWiFi.xml";

		// Dataset names
		private string	mDSName = "PersonalWiFiDS";

        //Column names
        private string mDTName = "PersonalWiFiDT";
        #region PersonalWiFiDTColumnNames
        protected string[] PersonalWiFiDTColumnNames =
			{"PersonalWiFiName",
			"Mode",
			"NetworkKey"};
        #endregion
        //===========================================================
        //							Methods
        //===========================================================
        public PersonalWiFiData() : base()
		{

			// Only mXFile is set, and mAFile is left null, since this data has no text source.
			mXFile = FileHelpers.AppendPath(sydeTixData.msDataPath, iFileXName);

		}
		//--------------------------------------------
		public DataTable GetDataTable(string iName)
		{
			// iName is ignored. This returns the live table, so a caller's edits are written by
			// the next save.
			return mPersonalWiFiDT;
		}
		//--------------------------------------------
		protected override void clear()
		{
			// Empties the table and rewrites the file at once, so the clear is persisted.
			mPersonalWiFiDT.Clear();
			mDS.AcceptChanges();
			Save();
		}
		//--------------------------------------------
		public void AddRow(NetworkSettings Ntdata, string iName)
		{
			try
			{
				// If addRow throws, nothing is saved and the error is only logged.
				addRow(Ntdata, iName);
				Save();
			}
			catch(System.Exception ee)
			{
				DebugLogger.SLogLine(this, 10,"AddRow  Personal WiFi E0001");
				DebugLogger.SLogSuppLine(this, 10, ee.Message);
			}
		}
		//--------------------------------------------
		protected void addRow(NetworkSettings Ntdata, string iName)
		{
			DebugLogger.SLogLine(this, 10,"Start  Personal WiFi addRow");
			
			
			// An existing row named iName is overwritten, name included, so passing an old name
			// with new settings renames it. Otherwise a new row is added under Ntdata.SSID, not
			// iName.
			if (updateRow(Ntdata, iName))
				DebugLogger.SLogLine(this, 10,"update  Personal WiFi Row");
			else
			{
				DataRow newrow = NewEmptyRow();
				newrow["PersonalWiFiName"] = Ntdata.SSID;
				newrow["Mode"] = Ntdata.Mode;
				// The lowercase name resolves to the NetworkKey column, because DataTable column
				// lookup falls back to a case-insensitive match.
				newrow["networkkey"] = Ntdata.NetworkKey;
				


				mPersonalWiFiDT.Rows.Add(newrow);
				mDS.AcceptChanges();
				DebugLogger.SLogLine(this, 10,"End  Personal WiFi addRow");
			}
		}
		//--------------------------------------------
		protected DataRow NewEmptyRow()
		{
			DataRow	newrow;

			try
			{
				newrow = mPersonalWiFiDT.NewRow();

			}
			catch
			{
				return null;
			}

			return newrow;
		}
		//--------------------------------------------
		protected void setField(string iFieldName, DataRow iNewRow, DataRow iSrcRow)
		{
			try
			{
				// Copies one field as text. A source field that cannot be read becomes an empty
				// string.
				iNewRow[iFieldName] = iSrcRow[iFieldName].ToString();
			}
			catch
			{
				iNewRow[iFieldName] = "";
			}
		}
		//--------------------------------------------
		protected override bool createDataSet()
		{
			DebugLogger.SLogLine(this, 10, "Start createDataSet-Personal WiFi ");

			mDS = new DataSet(mDSName);
			
			DebugLogger.SLogLine(this, 15, "00001");
			mPersonalWiFiDT = new BaseDataTable(false, mDTName, PersonalWiFiDTColumnNames);
			mPersonalWiFiDT.Clear();
			mDS.Tables.Add(mPersonalWiFiDT);
			DebugLogger.SLogLine(this, 15, "00002");

			DebugLogger.SLogLine(this, 10, "End createDataSet-Personal WiFi");
			return true;
		}
		//--------------------------------------------
		public bool Load()
		{
			try
			{
				// This parameterless pair is separate from the base Load(bool) and load(bool),
				// which are not overridden here.
				return load();
			}
			catch(System.Exception ee)
			{
				DebugLogger.SLogLine(this, 10,"Load PersonalWiFi E0001");
				DebugLogger.SLogSuppLine(this, 10, ee.Message);
				return false;
			}
		}
		//--------------------------------------------
		protected bool load()
		{
			DebugLogger.SLogLine(this, 1,"Start load");

			if (File.Exists(mXFile))
			{
				DebugLogger.SLogLine(this, 5,"00001");
				readXMLEncrypted(mXFile);
				DebugLogger.SLogLine(this, 1,"End load");
				return true;
			}
			else
			{
				// With no file yet, the current, normally empty, dataset is written so the file
				// exists. Both branches report success.
				DebugLogger.SLogLine(this, 5,"00002");
				writeXMLEncrypted(mXFile);
				DebugLogger.SLogLine(this, 1,"End load");
				return true;
			}
		}
		//--------------------------------------------
		public DataRow GetPersonalWiFiSSID(string iSSID)
		{
			try
			{
				return getPersonalWiFiSSID(iSSID);
			}
			catch(System.Exception ee)
			{
				DebugLogger.SLogLine(this, 0,"getSSID E0001");
				DebugLogger.SLogSuppLine(this, 0, ee.Message);
				return null;
			}
		}
		//--------------------------------------------
		protected DataRow getPersonalWiFiSSID(string iSSID)
		{
			DebugLogger.SLogLine(this, 10,"Start  PersonalWiFi getSSID");

			// The SSID goes into a quoted filter with its quotes doubled. Only the first match is
			// returned.
			string filterstring = "PersonalWiFiName = '" + iSSID.Replace("'", "''") + "'";

			DataRow[] foundDRA = mPersonalWiFiDT.Select(filterstring);
			if ((foundDRA != null) && (foundDRA.Length > 0) )
			{
				return foundDRA[0];
			}

			return null;
		}
		//--------------------------------------------
		public bool DoesPersonalWiFiNameExist(string strssid)
		{

			try
			{
				return doesPersonalWiFiNameExist(strssid);
			}
			catch(System.Exception ee)
			{
				DebugLogger.SLogLine(this, 10,"DoesPersonalWifiName E0001");
				DebugLogger.SLogSuppLine(this, 10, ee.Message);
				return false;
			}
		}
		//--------------------------------------------
		protected bool doesPersonalWiFiNameExist(string strssid)
		{

			// An empty name is reported absent without a query. A null name throws in Replace, and
			// the wrapper returns false.
			if (strssid != "")
			{
				DataRow[] foundDRA = mPersonalWiFiDT.Select("PersonalWiFiName = '" + strssid.Replace("'", "''") + "'");
				if (foundDRA.Length > 0)
					return true;
			}

			return false;
		}
		//--------------------------------------------
		public bool DeleteByName(string iName)
		{
			// This method has no catch, so a null name throws to the caller.
			string filterstring = "PersonalWiFiName = '" + iName.Replace("'", "''") + "'";

			DataRow[] foundDRA = mPersonalWiFiDT.Select(filterstring);
			if ((foundDRA != null) && (foundDRA.Length > 0) )
			{
				// Only the first matching row is removed.
				mPersonalWiFiDT.Rows.Remove(foundDRA[0]);
				mDS.AcceptChanges();
				Save();
				return true;
			}
			else
				return false;
		}

		//--------------------------------------------
		protected bool updateRow(NetworkSettings Ntdata, string iName)
		{
			string filterstring = "PersonalWiFiName = '" + iName.Replace("'", "''") + "'";

			// Only the first match is changed, and nothing is saved here. AddRow saves afterwards.
			DataRow[] foundDRA = mPersonalWiFiDT.Select(filterstring);
			if ((foundDRA != null) && (foundDRA.Length > 0) )
			{
				DebugLogger.SLogLine(this, 15, "Found row to update" + filterstring);
				foundDRA[0]["PersonalWiFiName"] = Ntdata.SSID;
				foundDRA[0]["Mode"] = Ntdata.Mode;
				foundDRA[0]["networkkey"] = Ntdata.NetworkKey;
				
				
				
				mDS.AcceptChanges();
				return true;
			}
			else{
				DebugLogger.SLogLine(this, 15, "No row to update" + filterstring);
				return false;
			}
		}
		//--------------------------------------------
		protected override bool save()
		{
			// Writes the file, then returns the base result. The base save returns false, so Save
			// reports false even after writing.
			writeXMLEncrypted(mXFile); // using Protected Version
			return base.save();
		}
	} // PersonalWiFiData class
}
