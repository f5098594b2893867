/*
 * Serves city names for a country and region pair from a flat text file, reading only the line
 * ranges listed for that pair in mFileIndexDT. The dataset is built by createDataSet and filled by
 * load from the encrypted XML file. getCityNameList is the entry point. It consults a one-entry
 * cache keyed by the last country and region codes, otherwise calls readTxtFile, then sorts the
 * matching rows into mCachedDT. The public wrapper turns any exception into a null result.
 */
using System;
using System.IO;
using System.Data;
using System.Resources;
using VeltaLio;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace soldeTec
{
	public class City : sydeTixDataSetBase
	{
		/// <summary>
		/// Column positions matter: readTxtFile and getCityNameList write by index, so
		/// CountryISOCode is 0, RegionISOCode 1, EscapedName 2 and Name 3.
		/// </summary>
		private string[] CachedDTColumnNames = {"CountryISOCode", "RegionISOCode", "EscapedName", "Name"}; 
		/// <summary>
		/// readTxtFile reads StartIndex and EndIndex by position 0 and 1 and converts them with
		/// Convert.ToInt32.
		/// </summary>
		private string[] FileIndexDTColumnNames = {"StartIndex", "EndIndex", "CountryISOCode", "RegionISOCode"}; 
		private BaseDataTable mFileIndexDT;
		private string mSydeTixTxtFile = "cities.txt";
		private string mSydeTixXMLFile = "cities.xml";
		private string mDSName = "CityDS";
		private string mFileIndexDTName = "CityFileIndexDT";
		private string mCachedDTName = "CityCacheDT";
		/// <summary>
		/// Together with mLastSearchParameter2 this is the key of mCachedDT; createDataSet resets
		/// both to null.
		/// </summary>
		private string mLastSearchParameter1;
		private string mLastSearchParameter2;
		private BaseDataTable mCachedDT;
		public City()
		{
			SetFilePaths(mSydeTixTxtFile, mSydeTixXMLFile);
		}

		
		// read entire file and create for each line a data row
		protected BaseDataTable readTxtFile(string iPath, string iKey1, string iKey2)
		{
			DebugLogger.SLogLine(this, 1, "Start ReadTxtFile");

			// Uses the same column layout as mCachedDT so getCityNameList can select and copy its
			// rows into the cache.
			BaseDataTable tDT = new BaseDataTable(false, "ReadTable", CachedDTColumnNames);

			string sFindExpression = "CountryISOCode = '" + iKey1 + "' AND RegionISOCode = '" + iKey2 + "'";
			// Several index rows may match one pair; each gives its own line range and is read in
			// turn into the same tDT.
			DataRow[] aFindedRows = mFileIndexDT.Select(sFindExpression);

			// Returns null rather than an empty table; getCityNameList takes null as "no entry"
			// and stores a single "Any" row.
			if(aFindedRows.Length<1)
				return null;

			foreach(DataRow aIndexRow in aFindedRows)
			{
				int nLineNumber = 0;

				TextReader tFile = new StreamReader(new FileStream(iPath
					, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
					, System.Text.Encoding.ASCII
					);
			
				try
				{
					// The first line counts as line 1. StartIndex and EndIndex are compared with
					// inclusive 1-based counts. ReadSydeTixLine can consume more than one physical
					// line, and the counter advances by what it reports.
					string sLine = tFile.ReadLine();
					nLineNumber++;

					int nReadedLines;
					DebugLogger.SLogLine(this, 10, "start index " + aIndexRow[0].ToString());
					while(nLineNumber<Convert.ToInt32(aIndexRow[0]))
					{
						sLine = ReadSydeTixLine(tFile, out nReadedLines);
						nLineNumber+=nReadedLines;
					}
					DebugLogger.SLogLine(this, 10, "end index " + aIndexRow[1].ToString());
					while((nLineNumber<=Convert.ToInt32(aIndexRow[1]))&&(sLine!= null))
					{
						// Splits on a tab plus any following form feed, line feed, carriage return
						// or vertical tab. For example "US\tCA\tSan Jose" gives three fields:
						// country, region, name.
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
						// The third field fills two columns: EscapedName gets it through
						// EscapeString and Name gets it unchanged. Missing fields become empty
						// strings.
						if(aFields.Length>2)
							newRow[2] = EscapeString(aFields[2]);
						else
							newRow[2] = "";
						if(aFields.Length>2)
							newRow[3] = aFields[2];
						else
							newRow[3] = "";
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

				mDS.AcceptChanges();
			}

			DebugLogger.SLogLine(this, 1, "End readTxtFile");
			return tDT;
		}

		/// <summary>
		/// Any exception is logged and turned into null, so callers must treat null as failure, not
		/// as an empty list.
		/// </summary>
		public DataTable GetCityNameList(string iCountryISOCode, string iRegionISOCode)
		{
			try
			{
				return getCityNameList(iCountryISOCode, iRegionISOCode);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(this, 0, "GetCityNameList E0001");
				DebugLogger.SLogSuppLine(this, 0, e.Message);
				return null;
			}
		}
		// create a new empty dataset
		protected override bool createDataSet()
		{
			DebugLogger.SLogLine(this, 1, "Start createDataSet");

			// Replaces the whole dataset, so previous index and cache tables are dropped along
			// with their rows.
			mDS = new DataSet(mDSName);

			// create an empty file index table
			mFileIndexDT = new BaseDataTable(true, mFileIndexDTName, FileIndexDTColumnNames);
			mDS.Tables.Add(mFileIndexDT);

			// preperae cache
			mLastSearchParameter1 = null;
			mLastSearchParameter2 = null;
			mCachedDT = new BaseDataTable(false, mCachedDTName, CachedDTColumnNames);
			mDS.Tables.Add(mCachedDT);

			CreateVersionTable();

			DebugLogger.SLogLine(this, 1, "End createDataSet");
			return true;
		}


		/// <summary>
		/// Returns true when the XML file exists and has been read. When it is missing, returns
		/// false only if iMustExist is set; otherwise returns true with the empty dataset from
		/// createDataSet.
		/// </summary>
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

		protected DataTable getCityNameList(string iCountryISOCode, string iRegionISOCode)
		{
			DebugLogger.SLogLine(this, 1, "Start getCityNameList");

			// check cache

			if( mLastSearchParameter1 == iCountryISOCode &&
				mLastSearchParameter2 == iRegionISOCode )
			{
				DebugLogger.SLogLine(this, 1, "End GetCityNameList (cache)");
				// Callers receive the shared cache table itself. A later call with other codes
				// clears and refills this same instance.
				return mCachedDT;
			}


			DebugLogger.SLogLine(this, 5, "00001");
			// The keys are updated before the file is read. If readTxtFile throws, the keys stay
			// set on an empty cache, and a repeated call with the same codes returns that empty
			// table.
			mCachedDT.Clear();
			mLastSearchParameter1 = iCountryISOCode;
			mLastSearchParameter2 = iRegionISOCode;

			// get record from flat file
			DebugLogger.SLogLine(this, 5, "00002");
			BaseDataTable tCitiesDT = readTxtFile(mAFile, mLastSearchParameter1, mLastSearchParameter2); 
			DebugLogger.SLogLine(this, 5, "00003");

			if(tCitiesDT==null)
			{
				DebugLogger.SLogLine(this, 5, "00004");
				DataRow tDR = mCachedDT.NewRow();
				tDR[0] = iCountryISOCode;
				tDR[1] = iRegionISOCode;
				// One placeholder row carrying the requested codes and the localized "Any" text
				// stands in for a pair with no index entry.
				tDR[2] = EscapeString(ResWrapper.GetString("G0004.Any"));
				tDR[3] = ResWrapper.GetString("G0004.Any");
				mCachedDT.Rows.Add(tDR);
			}
			else
			{
				DebugLogger.SLogLine(this, 5, "00005");


				// copy filtered rows to cache 
				string sFindExpression = "CountryISOCode = '" + iCountryISOCode + "' AND RegionISOCode = '" + iRegionISOCode + "'";
				// The re-filter drops any lines inside the ranges whose codes differ from the
				// request. "Name ASC" sorts the cache by the unescaped name.
				DataRow[] aFindedRows = tCitiesDT.Select(sFindExpression, "Name ASC");

				mCachedDT.ImportFromDataRows(aFindedRows);
			}
			DebugLogger.SLogLine(this, 1, "End getCityNameList");

			return mCachedDT;
		}
	}
}
