/*
 * Reads dialing rules per country from dr_tapi.txt with the same column layout and index scheme as
 * the country dial-rule reader; only the file and table names differ. mFileIndexDT maps a
 * CountryISOCode to inclusive line ranges in the text file. GetDialRule reuses the last non-empty
 * result for an identical code. Otherwise it rebuilds the table from those ranges through
 * readTxtFile and returns null when no line matched.
 */
using System;
using System.IO;
using System.Data;
using VeltaLio;

namespace soldeTec
{
	public class DialRuleTAPI : sydeTixDataSetBase
	{
		private BaseDataTable mFileIndexDT;
		private string mLastSearchParameter1;
		private BaseDataTable mCachedDT;
		private string mSydeTixTxtFile = "dr_tapi.txt";
		private string mSydeTixXMLFile = "dr_tapi.xml";
		private string mDSName = "DialRuleTAPIDS";
		private string mFileIndexDTName = "DialRuleTAPIFileIndexDT";
		private string mCachedDTName = "DialRuleTAPICacheDT";
		/// <summary>
		/// Positions 0 to 6 receive text fields 0 to 6 in readTxtFile, so reordering names here
		/// changes which field lands in which column.
		/// </summary>
		private string[] CachedDTColumnNames = {"CountryISOCode", "CountryTAPICode", "DialingCountryISOCode", "LocalRule", "LongDistanceRule", "InternationalRule", "AllCityRule"};
		/// <summary>
		/// readTxtFile takes the range bounds from positions 0 and 1 of each matching index row.
		/// </summary>
		private string[] FileIndexDTColumnNames = {"StartIndex", "EndIndex", "CountryISOCode"};

		public DialRuleTAPI()
		{
			SetFilePaths(mSydeTixTxtFile, mSydeTixXMLFile);
		}

		// create a new empty dataset
		protected override bool createDataSet()
		{
			DebugLogger.SLogLine(this, 1, "Start CreateDataSet");

			mDS = new DataSet(mDSName);

			// create an empty file index table
			mFileIndexDT = new BaseDataTable(true, mFileIndexDTName, FileIndexDTColumnNames);
			mDS.Tables.Add(mFileIndexDT);

			mLastSearchParameter1 = null;
			mCachedDT = new BaseDataTable(false, mCachedDTName, CachedDTColumnNames);
			mDS.Tables.Add(mCachedDT);

			CreateVersionTable();

			DebugLogger.SLogLine(this, 1, "End CreateDataSet");
			return true;
		}


		protected override bool load(bool iMustExist)
		{
			DebugLogger.SLogLine(this, 1, "Start Load");

			if(System.IO.File.Exists(this.mXFile))
			{
				DebugLogger.SLogLine(this, 5, "Read xml");
				readXMLEncrypted(this.mXFile);
				DebugLogger.SLogLine(this, 1, "End Load");
				return true;
			}
			else if(iMustExist)
			{
				DebugLogger.SLogLine(this, 1, "End Load");
				return false;
			}
			else
			{
				DebugLogger.SLogLine(this, 1, "End Load");
				return true;
			}
		}
	
		
		protected BaseDataTable readTxtFile(string iPath, string iKey1)
		{
			DebugLogger.SLogLine(this, 1, "Start readTxtFile");

			BaseDataTable tDT = new BaseDataTable(false, "ReadTable", CachedDTColumnNames);

			string sFindExpression = "CountryISOCode = '" + iKey1 + "'";
			DataRow[] aFindedRows = mFileIndexDT.Select(sFindExpression);

			if(aFindedRows.Length<1)
				return tDT;

			foreach(DataRow aIndexRow in aFindedRows)
			{
				int nLineNumber = 0;

				// The file is reopened for each matching range, and the default sharing lets other
				// readers in but not writers.
				TextReader tFile = new StreamReader(new FileStream(iPath
					, FileMode.Open, FileAccess.Read)
					, System.Text.Encoding.ASCII
					);
			
				try
				{
					// The line count is 1-based and inclusive at both ends; ReadSydeTixLine
					// reports how many physical lines it used.
					string sLine = tFile.ReadLine();
					nLineNumber++;

					int nReadedLines;
					DebugLogger.SLogLine(this, 10, "start index " + aIndexRow[0].ToString());
					// Example: StartIndex 1 skips nothing, because the first ReadLine already set
					// the counter to 1.
					while(nLineNumber<Convert.ToInt32(aIndexRow[0]))
					{
						sLine = ReadSydeTixLine(tFile, out nReadedLines);
						nLineNumber+=nReadedLines;
					}
					DebugLogger.SLogLine(this, 10, "end index " + aIndexRow[1].ToString());
					while((nLineNumber<=Convert.ToInt32(aIndexRow[1]))&&(sLine!= null))
					{
						string[] aFields = System.Text.RegularExpressions.Regex.Split(sLine, @"\t[\f\n\r\v]*");

						DataRow newRow = tDT.NewRow();
						if(aFields.Length>0)
							newRow[0] = aFields[0];
						else
							newRow[0] = "";
						if(aFields.Length>1)
							newRow[1] = aFields[1];
						else
							newRow[1] = "";
						if(aFields.Length>2)
							newRow[2] = aFields[2];
						else
							newRow[2] = "";
						if(aFields.Length>3)
							newRow[3] = aFields[3];
						else
							newRow[3] = "";
						if(aFields.Length>4)
							newRow[4] = aFields[4];
						else
							newRow[4] = "";
						if(aFields.Length>5)
							newRow[5] = aFields[5];
						else
							newRow[5] = "";
						if(aFields.Length>6)
							newRow[6] = aFields[6];
						else
							newRow[6] = "";
						
						tDT.Rows.Add(newRow);
						sLine = ReadSydeTixLine(tFile, out nReadedLines);
						nLineNumber+=nReadedLines;
					}

					tFile.Close();
				}
				finally
				{
					if(tFile!=null)
						tFile.Dispose();
				}

				// Commits pending changes on mDS; tDT is built outside mDS in this method.
				mDS.AcceptChanges();
			}

			DebugLogger.SLogLine(this, 1, "End readTxtFile");
			return tDT;
		}

		public DataTable GetDialRule(string iCountryISOCode)
		{
			DebugLogger.SLogLine(this, 1, "Start GetDialingRule");

			// check cache

			if( mLastSearchParameter1 == iCountryISOCode
				&& mCachedDT.Rows.Count>0
				)
			{
				DebugLogger.SLogLine(this, 1, "End GetDialingRule (cache)");
				return mCachedDT;
			}

			mCachedDT.Clear();
			mLastSearchParameter1 = iCountryISOCode;
		
			// get record from flat file
			mCachedDT = readTxtFile(mAFile, mLastSearchParameter1); 

			if(mCachedDT.Rows.Count>0)
			{
				DebugLogger.SLogLine(this, 1, "End GetDialingRule");
				return mCachedDT;
			}

			// An empty read returns null to the caller, although mCachedDT still holds the empty
			// table.
			return null;

		}

	}
}
