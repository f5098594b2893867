using System.Data;
using VeltaLio;
using taltaFen;



namespace soldeTec
{
	// this file provide the sydeTixDataSet for CurrentConnectDS
	public class CurrentConnect : BaseConnectData
	{
		// private data members
		protected		BaseDataTable		mSmartConnectDT;
		
		protected		string					iFileXName = "connect.xml";
		private			string	mDSName = "CurrentConnectDS";
		private			string	mDTName = "CurrentConnectDT";
		private			string	mSmartName = "SmartConnectDT";
		
		/// <summary>
		/// No file is set, so this dataset is never read from disk; load below also does nothing.
		/// </summary>
		public CurrentConnect ()
		{
			mXFile = null;
		}


		#region sydeTixDataSetBase implementation

		// public methods
		protected override bool createDataSet ()
		{
			DebugLogger.SLogLine (this, 1, "Start CreateDataSet");
			
			// setup the dataset and associated tables
			mDS = new System.Data.DataSet (mDSName);

			// create two tables for smart connect and current connect, which can fetch info from different spot on contactORFavor screen. SmartConnect provide the quick access of 
			// selected network on left side of contactORFavor; current connect is the selected network on right side of contactORFavor web screen.
			mConnectDT = new VeltaLio.BaseDataTable (false, mDTName, ConnectDTColumnNames);
			mDS.Tables.Add (mConnectDT);
			// Rows copied into either table are stamped with this intent by the duplicate helpers.
			mTableIntent = ConnectTableIntent[0];
			
			// create the smart connect which is the quick access on the left side of web connect screen
			mSmartConnectDT = new VeltaLio.BaseDataTable(false,mSmartName,ConnectDTColumnNames);
			mDS.Tables.Add (mSmartConnectDT);

			DebugLogger.SLogLine (this, 1, "End CreateDataSet");

			return true;
		}

		/// <summary>
		/// Both tables live only in memory; each run starts with them empty.
		/// </summary>
		protected 		override bool load (bool iMustExist)
		{
			// do nothing for these.
			return true;
		}

		#endregion
		

		// ----------------------------------------
		// Function: AddRowFromSimilar
		// Description: Add the seleted network in the full list of avaiable network to CurrentConnect datatable.
		// Input: iRow, selected row; iName, the selected network name; iIsGSMPHSorModem, stored as is ("" when null)
		// Additional Comments: None
		public DataRow AddRowFromSimilar(DataRow iRow, string iName, string iIsGSMPHSorModem)
		{	DebugLogger.SLogLine(this,1,"Start AddRowFromSimilar");
			// clear the destination table first
			mConnectDT.Clear();
			
			// clear the SmartConnect table first
			mSmartConnectDT.Clear();
			
			// duplicate the column
			DataRow aRow = DuplicateRow( iRow );
			if (aRow == null)
				return null;
			
			// Insert the name to the new row first
			aRow["ConnectName"] = iName;
			// A null is stored as an empty string, so readers of this column never see null from
			// this path.
			if (iIsGSMPHSorModem != null)
				aRow["IsGSMPHSorModem"] = iIsGSMPHSorModem;
			else
				aRow["IsGSMPHSorModem"] = string.Empty;
			
			// Insert the row to the table.
		    mConnectDT.Rows.Add(aRow);
		    // Accepting here leaves the table with no pending changes, so the new row counts as
		    // original data.
		    mConnectDT.AcceptChanges();
		    DebugLogger.SLogLine(this,1,"End AddRowFromSimilar");
		    return aRow;
		}

		/// <summary>
		/// Writes to the single current row only; it does nothing when the table is empty and
		/// ignores a bad column name or value.
		/// </summary>
		public void SetNamedField (string iName, string iValue)
		{
			if (mConnectDT.Rows.Count ==0)
			{}
			else
			{
				try
				{
				mConnectDT.Rows[0][iName] = iValue;
				// The whole dataset is accepted, which also commits any pending edits in the smart
				// table.
				mDS.AcceptChanges();
				}
				catch
				{}
			}
		}
		
		
		//
		// function for the smart connect
		//
		/// <summary>
		/// Make a copy of a data row of SmartConnect
		/// Store parameter: SSID, WEP, DebugString, AccessProc, IsGSMPHSorModem, RowType,MediaAccessType, MediaUserID, MediaConnectFilter, MediaUserGroup, MediaSD, MediaAUD, MediaUN, MediaPN, MediaLN, MediaSP, MediaPO, MediaAD, MediaSN, MediaMODEMs, MediaAPs, MediaAPType, MediaIdleTimeout, MediaSmartPhoneNo, MediaFlashIdle, MediaFlashRepeat, MediaFlashStart
		///
		/// </summary>
		/// <param name="iRow"></param>
		/// <returns></returns>
		protected DataRow DuplicateSmartRow (DataRow iRow)
		{
			// Returns null if making the row or copying any field fails, so callers get null
			// rather than a half-filled row.
			DataRow aRow;
		   
		   // create the new row
			try
		    { 
		      aRow = mSmartConnectDT.NewRow()
		      ;}

		    catch 
		    {  return null; }
		    
		    // duplicate the column
		    try
		    {
		    // Fields are copied by the shared column list, so both tables must keep the same
		    // columns.
		    foreach( string aName in ConnectDTColumnNames )
					setField( aName, aRow, iRow );

			// set some fields. 
		    aRow["TableIntent"]= mTableIntent;
		    
		    // RowType is derived from MediaAccessType after the copy, so it follows the source
		    // row's access type.
		    aRow["RowType"]= APhonebook.CalculateAccessType((string)aRow["MediaAccessType"]);;
		
		    }
		    catch
		    {
		      // Any copy failure, including a DBNull cast on MediaAccessType, discards the row.
		      aRow = null;
		    }
            
			return aRow;

		}
		
		// ----------------------------------------
		// Function: AddSmartRowFromSimilar
		// Description: Add the seleted network in the full list of avaiable network to smartConnect datatable.
		// Input: iRow, selected row; iName, the selected network name; iIsGSMPHSorModem, stored as is ("" when null)
		// Additional Comments: None
		public DataRow AddSmartRowFromSimilar (DataRow iRow, string iName, string iIsGSMPHSorModem)
		{
			// Unlike AddRowFromSimilar, this keeps existing smart rows, so several quick-access
			// networks can be queued.
			DebugLogger.SLogLine (this, 1, "Start AddSmartRowFromSimilar");
			// duplicate the column
		    DataRow aRow = DuplicateSmartRow(iRow);
		    if (aRow == null)
		    	return null;
		    
		    // Insert the name to the new row first
			aRow["ConnectName"] =iName;
			if (iIsGSMPHSorModem != null)
				aRow["IsGSMPHSorModem"] = iIsGSMPHSorModem;
			else
				aRow["IsGSMPHSorModem"] = string.Empty;

		    // Insert the row to the table.
		    mSmartConnectDT.Rows.Add(aRow);
		    // Accepting right after the add leaves no pending changes behind.
		    mSmartConnectDT.AcceptChanges();
		    DebugLogger.SLogLine(this,1,"End AddSmartRowFromSimilar");
		    return aRow;


		}

		// ----------------------------------------
		// Function: MoveSmartRowToCurrent
		// Description: move the smartconnect to current connect, so the information on the current connect will be updated.
		// Input: Nothing
		// Additional Comments: None
		// ---------------------------------------
		public DataRow MoveSmartRowToCurrent()
		{
			// move the first smart row to current connect datatable
			DebugLogger.SLogLine(this, 1, "Start MoveSmartRowToCurrent");
			
			//<!-- clear current connect -->
			mConnectDT.Clear();
		
			// if the smart connect is empty
			if (mSmartConnectDT.Rows.Count==0)
				return null;
			
			// first copy the pertinent first row in smart connect to current connect
			DataRow aRow = DuplicateRow(mSmartConnectDT.Rows[0]);
			// Delete only marks the row; it leaves the table after AcceptChanges below, so the
			// next smart row becomes row 0.
			mSmartConnectDT.Rows[0].Delete();
			
			// add it to the current connect
			mConnectDT.Rows.Add(aRow);
			
			// finally, accept changes for both
			mConnectDT.AcceptChanges ();
			// Both tables are accepted so the deleted smart row is gone and the new current row is
			// committed.
			mSmartConnectDT.AcceptChanges ();

			DebugLogger.SLogLine(this, 1, "End MoveSmartRowToCurrent");
			
			// The current table is cleared before the empty check, so an empty smart table leaves
			// no current network at all.
			return aRow;
		}
	} // end of CurrentConnect


} // end of namespace soldeTec
