/*
 * Keeps saved connections as rows of one table in a data set, read from and written to an
 * encrypted XML file under the shared data path. Each public method wraps a protected worker in
 * try/catch, logs any exception and answers false or null instead of throwing. Lookups run
 * DataTable.Select filters on PopID, APMacAddress, ConnectName or SSID, so createDataSet must have
 * built mConnectDT first. Changes either overwrite a row by index or, for updates by SSID, remove
 * the first matching row and append a new one.
 */
using System;
using System.Data;
using VeltaLio;
using System.IO;


namespace soldeTec
{
	public class Bookmark:BaseConnectData
	{

		#region "Public Methods"

        /// <summary>
        /// Any exception from addRow is logged and swallowed, so the caller cannot tell whether the
        /// row was stored.
        /// </summary>
        public void AddRow(DataRow iRow, string iName)
        {
            try
            {
                addRow(iRow, iName);
            }
            catch (Exception e)
            {
                DebugLogger.SLogLine(this, 0, "AddRow E0001");
                DebugLogger.SLogSuppLine(this, 0, e.Message);
            }
        }

        public void ReplaceRow(DataRow iRow, int iIndex)
        {
            try
            {
                replaceRow(iRow, iIndex);
            }
            catch (Exception e)
            {
                DebugLogger.SLogLine(this, 0, "ReplaceRow E0001");
                DebugLogger.SLogSuppLine(this, 0, e.Message);
            }
        }

        /// <summary>
        /// Returns false both when no match exists and when the check throws, for example on a
        /// DBNull PopID.
        /// </summary>
        public bool DoesBookmarkExist(DataRow iRow)
        {
            try
            {
                return doesBookmarkExist(iRow);
            }
            catch (Exception e)
            {
                DebugLogger.SLogLine(this, 0, "DoesBookmarkExist E0001");
                DebugLogger.SLogSuppLine(this, 0, e.Message);
            }
            return false;
        }

        public bool DoesBookmarkNameExist(DataRow iRow)
        {
            try
            {
                return doesBookmarkNameExist(iRow);
            }
            catch (Exception e)
            {
                DebugLogger.SLogLine(this, 0, "DoesBookmarkNameExist E0001");
                DebugLogger.SLogSuppLine(this, 0, e.Message);
            }
            return false;
        }



        #endregion

        #region "Protected Methods"

        protected override bool createDataSet()
        {
            DebugLogger.SLogLine(this, 1, "Start createDataSet");

            mDS = new DataSet(mDSName);

            DebugLogger.SLogLine(this, 5, "00001");
            mConnectDT = new BaseDataTable(false, mDTName, ConnectDTColumnNames);
            mConnectDT.Clear();
            mDS.Tables.Add(mConnectDT);

            DebugLogger.SLogLine(this, 5, "00002");
            mTableIntent = ConnectTableIntent[1];

            DebugLogger.SLogLine(this, 1, "End createDataSet");
            return true;
        }

        protected override bool load(bool iMustExist)
        {
            DebugLogger.SLogLine(this, 1, "Start load");


            if (File.Exists(mXFile))
            {
                DebugLogger.SLogLine(this, 5, "00001");

                readXMLEncrypted(mXFile);

                DebugLogger.SLogLine(this, 1, "End load");
                return true;
            }
            else
            {
                DebugLogger.SLogLine(this, 5, "00002");

                // A missing file is created by writing the current data set out, and true is
                // returned either way, so iMustExist has no effect here.
                writeXMLEncrypted(mXFile);

                DebugLogger.SLogLine(this, 1, "End load");
                return true;
            }
        }

        protected override bool save()
        {
            DebugLogger.SLogLine(this, 1, "Start Save");

            writeXMLEncrypted(mXFile);

            DebugLogger.SLogLine(this, 1, "End Save");
            return true;
        }



        protected void addRow(DataRow iRow, string iName)
        {
            DebugLogger.SLogLine(this, 1, "Start addRow");

            // The name is written into the row returned by DuplicateRow, and that row, not iRow,
            // is passed on for storage.
            DataRow mDRow = DuplicateRow(iRow);

            mDRow["ConnectName"] = iName;

            AddRow(mDRow);

            DebugLogger.SLogLine(this, 1, "End addRow");
        }

        protected void replaceRow(DataRow iRow, int iIndex)
        {
            DebugLogger.SLogLine(this, 1, "Start replaceRow");
            // An out-of-range iIndex throws here, before anything is changed; ReplaceRow logs it.
            DataRow mRow = mConnectDT.Rows[iIndex];
            // ItemArray copies values by column position, so iRow needs the same column layout as
            // the bookmark table.
            mRow.ItemArray = iRow.ItemArray;
            mConnectDT.AcceptChanges();
            Save();
            DebugLogger.SLogLine(this, 1, "End replaceRow");
        }


        protected bool doesBookmarkExist(DataRow iRow)
        {
            // PopID wins: the MAC address is only compared when PopID is empty, so a row with
            // PopID "" and APMacAddress "AA" matches by MAC alone.
            if (((string)iRow["PopID"]) != "")
            {
                // Doubling single quotes keeps the literal valid, so O'Hare becomes 'O''Hare' in
                // the filter.
                DataRow[] dr = mConnectDT.Select("PopID = '" + ((string)iRow["PopID"]).Replace("'", "''") + "'");
                if (dr.Length > 0) return true;
            }
            else if (((string)iRow["APMacAddress"]) != "")
            {
                DataRow[] dr = mConnectDT.Select("APMacAddress = '" + ((string)iRow["APMacAddress"]).Replace("'", "''") + "'");
                if (dr.Length > 0) return true;
            }
            return false;
        }

        protected bool doesBookmarkNameExist(DataRow iRow)
        {
            // An empty name counts as not existing, without searching.
            if (((string)iRow["ConnectName"]) != "")
            {
                DataRow[] dr = mConnectDT.Select("ConnectName = '" + ((string)iRow["ConnectName"]).Replace("'", "''") + "'");
                if (dr.Length > 0) return true;
            }
            return false;
        }






        #endregion


		public Bookmark()
		{
			mXFile = FileHelpers.AppendPath(sydeTixData.msDataPath, iFileXName);
		}

        /// <summary>
        /// Field initializers run before the constructor body, so iFileXName already holds
        /// bookmark.xml when mXFile is built.
        /// </summary>
        protected string iFileXName = "bookmark.xml";

        private string mDSName = "BookmarkDS";
        private string mDTName = "BookmarkDT";

        public DataRow GetBookMarkByName(string iSSID)
        {
            try
            {
                return getBookMarkByName(iSSID);
            }
            catch (Exception e)
            {
                DebugLogger.SLogLine(this, 0, "getSSID E0001");
                DebugLogger.SLogSuppLine(this, 0, e.Message);
                return null;
            }
        }

        protected DataRow getBookMarkByName(string iSSID)
        {
            DebugLogger.SLogLine(this, 10, "Start  BookMark getBookMarkByName");

            string filter = "SSID='" + EscapeFilterValue(iSSID) + "'";

            // If several rows share the SSID, only the first returned by Select is used.
            DataRow[] dr = mConnectDT.Select(filter);
            if (dr != null && dr.Length > 0)
            {
                return dr[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns false only when updateBookmarkDetails throws; the worker itself always returns
        /// true.
        /// </summary>
        public bool updateBookmark(DataRow tRow, string iName)
        {
            try
            {
                return updateBookmarkDetails(tRow, iName);
            }
            catch (Exception e)
            {
                DebugLogger.SLogLine(this, 0, "update bookmark E0001");
                DebugLogger.SLogSuppLine(this, 0, e.Message);
                return false;
            }
        }

        protected bool updateBookmarkDetails(DataRow tRow, string iName)
        {
            int index = -1;
            bool found = false;
            // Finds the position of the first row whose SSID equals iName; a DBNull SSID makes the
            // cast throw.
            foreach (DataRow row in mConnectDT.Rows)
            {
                ++index;
                if (iName == (string)row["SSID"])
                {
                    found = true;
                    break;
                } 
            }
            // With no match nothing is deleted, so the call is a plain add; either way addRow also
            // writes iName into ConnectName.
            if (found)
                DeleteByIndex(index);
            addRow(tRow, iName);
            
            return true;
        }
    }
}
