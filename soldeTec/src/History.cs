/*
 * Keeps the connection history in an encrypted XML file in the program's data folder, and relies
 * on BaseConnectData for sorting and editing. createDataSet builds the DataSet and a table with
 * every shared column and marks the table as History, so added rows stay ordered by
 * LastAccessTime. load reads the file if it exists and otherwise writes the current data to create
 * it, and save rewrites the whole file.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.IO;
using VeltaLio;

namespace soldeTec
{
	public class History:BaseConnectData
	{

		protected string iFileXName = "history.xml";
		private string	mDSName = "HistoryDS";
		private	string	mDTName = "HistoryDT";

		public History()
		{
			mXFile =  FileHelpers.AppendPath(sydeTixData.msDataPath,iFileXName);
		}
		/// <summary>
		/// Returns true in both branches, so a missing file is never reported as a failure.
		/// </summary>
		protected override bool load(bool iMustExist)
		{
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"Start Load");
			if (File.Exists(mXFile))
			{
				DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"Read xml");
				readXMLEncrypted(mXFile);
				DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"End Load");
				return true;
			}
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"Write xml");
			writeXMLEncrypted(mXFile);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"End Load");
			return true;
		}

		protected override bool save()
		{
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"Start Save");
			writeXMLEncrypted(mXFile);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"End Save");
			return true;
		}
		protected override bool createDataSet()
		{
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"Start CreateDataSet");
			mDS = new DataSet(mDSName);

			mConnectDT = new BaseDataTable(false,mDTName,ConnectDTColumnNames);

			mDS.Tables.Add(mConnectDT);
			// Index 2 of ConnectTableIntent is "History", which makes AddRow sort by
			// LastAccessTime.
			mTableIntent = ConnectTableIntent[2];
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"End CreateDataSet");
			return true;
		}
		/// <summary>
		/// Copies the source row into this table's layout through DuplicateRow and renames it. The
		/// base AddRow then stamps the times and re-sorts the table.
		/// </summary>
		public void AddRow(DataRow iRow, string iName)
		{
			DataRow newRow;
			newRow = DuplicateRow(iRow);
			newRow["ConnectName"] = iName;
			AddRow(newRow);
		}
		/// <summary>
		/// Overwrites the row at iIndex with iRow's values by position, so iRow needs the same
		/// column order. The table is not re-sorted afterwards.
		/// </summary>
		public void ReplaceRow (DataRow iRow, int iIndex)
		{
			DataRow destRow = mConnectDT.Rows[iIndex];
			destRow.ItemArray = iRow.ItemArray;
			mConnectDT.AcceptChanges();
			Save();
		}
		/// <summary>
		/// Any exception from the lookup is logged and turned into a null result.
		/// </summary>
		public DataRow GetHistoryByName(string iSSID)
		{
			try
			{
				return getHistoryByName(iSSID);
			}
			catch (Exception e)
			{
				DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_IMPORTANT,"getSSID E0001");
				DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_IMPORTANT, e.Message);
				return null;
			}
		}
		protected DataRow getHistoryByName(string iSSID) // look for the named ssid
		{
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DEBUG,"Start  PersonalWiFi getSSID" );
			// Quotes in the SSID are doubled for the filter. Only the first match is returned.
			string selectCommand = "SSID='" + EscapeFilterValue(iSSID) + "'";
			DataRow [] dr = mConnectDT.Select(selectCommand);
			if (dr != null && dr.Length > 0)
			{
				return dr[0];
			}
			else
			{
				return null;
			}
		}

	}
}
