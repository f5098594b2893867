using System;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using VeltaLio;

namespace soldeTec
{
	/// <summary>
	/// Gives dial rules for a country and area code pair by reading only the lines the index table
	/// names in the txt file, and caches one result.
	/// </summary>
	public class DialRuleAreaCode : sydeTixDataSetBase
	{
		/// <summary>
		/// Built with the first flag set to true, unlike the cached table; this index says which
		/// lines of the txt file hold each pair.
		/// </summary>
		private BaseDataTable	mFileIndexDT=null;			// index into sydeTix file
	
		// store the last data requested in memory
		private string				mLastSearchParameter1 = null;	// the country ISO Code
		private string				mLastSearchParameter2 = null;	// the area code

		private VeltaLio.BaseDataTable	mCachedDT;

		private string		mSydeTixTxtFile = "dr_areacode.txt";
		private string		mSydeTixXMLFile = "dr_areacode.xml";

		private string		mDSName = "DialRuleAreaCodeDS";
		private string		mFileIndexDTName = "DialRuleAreaCodeFileIndexDT";
		private string		mCachedDTName = "DialRuleAreaCodeCacheDT";

		/// <summary>
		/// readTxtFile fills the first three fields of each line into these columns, in this order.
		/// </summary>
		private string[]	CachedDTColumnNames     = { "CountryISOCode", "AreaCode", "Rule" };
		/// <summary>
		/// Columns 0 and 1 are read by position in readTxtFile as the start and end line numbers,
		/// so this order must stay.
		/// </summary>
		private string[]	FileIndexDTColumnNames  = { "StartIndex", "EndIndex", "CountryISOCode", "AreaCode" };


		public DialRuleAreaCode ()
		{
			SetFilePaths (mSydeTixTxtFile, mSydeTixXMLFile);
		}


		#region sydeTixDataSetBase implementation

		protected override bool createDataSet ()
		{
			DebugLogger.SLogLine (this, 1, "Start CreateDataSet");

			// ha ha, this dataset is complex...

			// setup the dataset and associated tables
			mDS = new DataSet (mDSName);

			// first, the txt file holds the data.
			// there is no need to store this info permanently
			// so, we create a datatable and only store it to memory.
			// we will store the index into our data store here 
			// (so we know where the country code rules are)
			mFileIndexDT = new VeltaLio.BaseDataTable (true, mFileIndexDTName, FileIndexDTColumnNames);
			mDS.Tables.Add (mFileIndexDT);

			// now our class is fairly simple because we only cache
			// the last node requested by GetNode
			mLastSearchParameter1 = null;
			mLastSearchParameter2 = null;

			// create the cached table
			mCachedDT = new VeltaLio.BaseDataTable (false, mCachedDTName, CachedDTColumnNames);
			mDS.Tables.Add (mCachedDT);

			// create a version control table and add it to the dataset
			CreateVersionTable ();

			DebugLogger.SLogLine (this, 1, "End CreateDataSet");
		
			return true;
		}

		protected 		override bool load (bool iMustExist)
		{
			DebugLogger.SLogLine (this, 1, "Start Load");

			if (System.IO.File.Exists (mXFile))
			{
				DebugLogger.SLogLine (this, 5, "Read xml");
				// The index table is filled from this xml; without it every rule lookup finds no
				// index and returns an empty table.
				readXMLEncrypted (mXFile);

				DebugLogger.SLogLine (this, 1, "End Load");

				return true;
			}
			else
			{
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


		#region reading the txt files

		/// <summary>
		/// Returns an empty table, not null, when the pair has no index row.
		/// </summary>
		protected BaseDataTable readTxtFile (string iPath, 
												string iKey1, 
												string iKey2)
		{
			DebugLogger.SLogLine (this, 1, "Start readTxtFile");

			// create the data table to hold our data
			BaseDataTable	aRetDT = new VeltaLio.BaseDataTable (false, "ReadTable", CachedDTColumnNames);
			
			// look for the index into the data file
			string		aFilter = "CountryISOCode = '" + escapeFilterValue (iKey1) + "' AND " + "AreaCode = '" + escapeFilterValue (iKey2) + "'";
			DataRow[]	aDRS = mFileIndexDT.Select (aFilter);
			if (aDRS.Length < 1)
			{
				// no index, return empty table
				return aRetDT;
			}
			
			// The file is reopened for each index row, so every range is read from the top of the
			// file.
			foreach (DataRow aDR in aDRS)
			{
				int		aIndex = 0;

				// open the text file
				using (TextReader aTR = new StreamReader (new FileStream (iPath, FileMode.Open, FileAccess.Read), Encoding.ASCII))
				{
			    	// The first line is read and counted before the skip, so line numbers in the
			    	// index start at 1.
			    	string aData = aTR.ReadLine ();
			    	aIndex++;
		
					// read up to the start of the data
					DebugLogger.SLogLine (this, 10, "start index " + aDR[0]);
			    	// Skips forward until the line count reaches the start index; a value read
			    	// here may span several lines.
			    	while (aIndex < Convert.ToInt32 (aDR[0]))
					{
						int		aNumLines;
						aData = ReadSydeTixLine (aTR, out aNumLines);
						aIndex += aNumLines;
					}
		
					// read the data for this country code
					DebugLogger.SLogLine (this, 10, "end index " + aDR[1]);
			    	// Reading stops at the end index or at end of file, whichever comes first.
			    	while (aIndex <= Convert.ToInt32 (aDR[1]) && aData != null) 
			    	{
						// still in data, so process it
						string[]	aDataStrings = Regex.Split (aData, @"\t[\f\n\r\v]*");
						
						// load the data into the return table
						DataRow	aRow = aRetDT.NewRow ();
						// Missing fields become "" so short lines still give a full row.
						aRow[0] = (aDataStrings.Length > 0 ? aDataStrings[0] : "");
						aRow[1] = (aDataStrings.Length > 1 ? aDataStrings[1] : "");
						aRow[2] = (aDataStrings.Length > 2 ? aDataStrings[2] : "");
						aRetDT.Rows.Add (aRow);
		
						// and read the next line
						 
						int		aNumLines;
						aData = ReadSydeTixLine (aTR, out aNumLines);
						aIndex += aNumLines;
			    	}
		
			    	aTR.Close();
				}

				
				// move this change into permanent memory, because the dataset changing
				// everything causes us trouble later
								
				mDS.AcceptChanges ();
			}
			
			DebugLogger.SLogLine (this, 1, "End readTxtFile");

			return aRetDT;
		}

		// quote a value for use inside a DataTable filter string literal
		private static string escapeFilterValue (string iValue)
		{
			// Example: O'Hare becomes O''Hare; null stays null.
			return (iValue == null ? null : iValue.Replace ("'", "''"));
		}

		#endregion


		#region node searches

		#region public method.
		/// <summary>
		/// Description : Get the dial rule data table from dr_areacode.txt file:  country code; area code  - acess code; 
		/// accessCode, country code length, city code length, print string
		///
		/// Input : iCountryISOCode - the country ISO code; iAreaCode - the area code.
		/// 
		/// Return : Data table of dial rule
		///
		/// Additional Comments : Mainly for supporting long distance dialing function,
		/// </summary>
		/// <param name="iCountryISOCode">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="iAreaCode">
		/// A <see cref="System.String"/>
		/// </param>
		/// <returns>
		/// A <see cref="DataTable"/>
		/// </returns>
		#endregion

		public DataTable GetDialRule (string iCountryISOCode, string iAreaCode)
		{
			// Only the last lookup is cached; a different pair rereads the file.
			DebugLogger.SLogLine (this, 1, "Start GetDialRule");

			// we cache the last node lookup
			if (mLastSearchParameter1 == iCountryISOCode && mLastSearchParameter2 == iAreaCode)
			{
				DebugLogger.SLogLine (this, 1, "End GetDialRule (cache)");
				// The same table is returned on every cache hit, so callers must not change it.
				return mCachedDT;
			}

			// clear the cache for the new data
			mCachedDT.Clear ();
			// The keys are stored before the read, so if the read throws, a later call with the
			// same pair returns the cleared table.
			mLastSearchParameter1 = iCountryISOCode;
			mLastSearchParameter2 = iAreaCode;

			// get the area data, which is read from the text file
			mCachedDT = readTxtFile (mAFile, mLastSearchParameter1, mLastSearchParameter2);

			DebugLogger.SLogLine (this, 1, "End GetDialRule");

			return mCachedDT;
		}


		#region public method.
		/// <summary>
		/// Description : Get the indices of data table from dr_areacode.txt file:  
		/// Start/End index, Country code, Area Code.
		///
		/// Input : Nothing.
		/// 
		/// Return : Data table of the indices
		///
		/// Additional Comments : Mainly for supporting long distance dialing function,
		/// </summary>
		/// <returns>
		/// A <see cref="DataTable"/>
		/// </returns>
		#endregion
		
		public DataTable GetDialRuleIndex ()
		{
			// This is the live index table, not a copy.
			return mFileIndexDT;
		}

		#endregion
		
	}
}
