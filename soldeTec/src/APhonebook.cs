using System;
using System.Text;
using System.Data;
using VeltaLio;
using System.Text.RegularExpressions;
using System.IO;


namespace soldeTec
{
	public class APhonebook:sydeTixDataSetBase
	{

		private string mSydeTixTxtFile = "abook.txt";
		private string mSydeTixXMLFile = "abook.xml";


		private string mDSName="PhonebookDS";
		private string mFileIndexDTName="PhonebookFileIndexDT";
		private string mCachedDTName="PhonebookCacheDT";


		public string[] CachedDTColumnNames = new string[]{"CountryISOCode",
		"RegionISOCode",
		"EscapedCityName",
		"CityName",
		"AreaCode",
		"Phone",
		"PopID",
		"ScriptFile",
		"Prefix",
		"Suffix",
		"RateUnit",
		"CertIssuedToHash",
		"TimeRateEnd",
		"UsageAmountStart",
		"UsageAmountEnd",
		"Price",
		"ModemSpeed",
		"ISDNFlag",
		"PopInfo_NetworkName",
		"PopInfo_CustomerID",
		"PopInfo_TimeDayStarts",
		"PopInfo_ISEELEnabled",
		"PopInfo_PopInfo",
		"SupportsCHAP",
		"RequiresStaticDNS",
		"DNSIPAddress",
		"QOSRating",
		"PhoneSupport",
		"sydeTixSupportMessage",
		"AllCityPOP",
		"SortOrder",		
		"Media",
		"BillingCode",
		"MediaAccessType",
		"AccessProc",
		"MaxSpeed",
        "SiteName",
        "SiteType",
        "SiteAddress",
        "SitePhone",
        "Source",
        "SSID"
        };


		protected string mLastSearchParameter1;
		protected string mLastSearchParameter2;
		protected string mLastSearchParameter3;

		protected BaseDataTable mCachedDT;
		protected string[] FileIndexDTColumnNames = new string[]{"StartIndex",
		"EndIndex",		
        "CountryISOCode", 
        "RegionISOCode"
        };


		protected BaseDataTable mFileIndexDT;

		public APhonebook()
		{
			SetFilePaths(mSydeTixTxtFile, mSydeTixXMLFile);
		}

		#region "Protected Methods"


		protected void fillCacheRow(DataRow iRow, string[] iSplit)
		{
			DebugLogger.SLogLine(this, 5, "Start fillCacheRow");


			iRow[0] = iSplit.Length > 0 ? iSplit[0] : "";	//CountryISOCode
			iRow[1] = iSplit.Length > 1 ? iSplit[1] : "";	//RegionISOCode
			// Both the escaped and the raw city name are kept, so lookups can filter on the
			// escaped form while the display uses the raw one.
			iRow[2] = iSplit.Length > 2 ? EscapeString(iSplit[2]) : "";	    //EscapedCityName
			iRow[3] = iSplit.Length > 2 ? iSplit[2] : "";	//CityName
			iRow[4] = iSplit.Length > 3 ? iSplit[3] : "";	//AreaCode
			iRow[5] = iSplit.Length > 4 ? iSplit[4] : "";	//Phone
			iRow[6] = iSplit.Length > 5 ? iSplit[5] : "";	//PopID
			iRow[7] = iSplit.Length > 6 ? iSplit[6] : "";	//ScriptFile
			iRow[8] = iSplit.Length > 7 ? iSplit[7] : "";	//Prefix
			iRow[9] = iSplit.Length > 8 ? iSplit[8] : "";	//Suffix
			iRow[10] = iSplit.Length > 9 ? iSplit[9] : "";	//RateUnit
			iRow[11] = iSplit.Length > 10 ? iSplit[10] : "";	//CertIssuedToHash
			iRow[12] = iSplit.Length > 11 ? iSplit[11] : "";	//TimeRateEnd
			iRow[13] = iSplit.Length > 12 ? iSplit[12] : "";	//UsageAmountStart
			iRow[14] = iSplit.Length > 13 ? iSplit[13] : "";	//UsageAmountEnd
			iRow[15] = iSplit.Length > 14 ? iSplit[14] : "";	//Price
			iRow[16] = iSplit.Length > 15 ? iSplit[15] : "";	//ModemSpeed
			iRow[17] = iSplit.Length > 16 ? iSplit[16] : "";	//ISDNFlag

			string[] mPopInfo = new string[0];
			// The sixth-from-last slot holds a pipe-separated sub-record; "A| B|C" splits into A,
			// B, C, filling the five PopInfo columns in order and leaving missing ones empty.
			if (iSplit.Length > 17) mPopInfo = Regex.Split(iSplit[17], @"\|\s*");
			iRow[18] = mPopInfo.Length > 0 ? mPopInfo[0] : "";
			iRow[19] = mPopInfo.Length > 1 ? mPopInfo[1] : "";
			iRow[20] = mPopInfo.Length > 2 ? mPopInfo[2] : "";
			iRow[21] = mPopInfo.Length > 3 ? mPopInfo[3] : "";
			iRow[22] = mPopInfo.Length > 4 ? mPopInfo[4] : "";

			iRow[23] = iSplit.Length > 18 ? iSplit[18] : "";	//SupportsCHAP
			iRow[24] = iSplit.Length > 19 ? iSplit[19] : "";	//RequiresStaticDNS
			iRow[25] = iSplit.Length > 20 ? iSplit[20] : "";	//DNSIPAddress
			iRow[26] = iSplit.Length > 21 ? iSplit[21] : "";	//QOSRating
			iRow[27] = iSplit.Length > 22 ? iSplit[22] : "";	//PhoneSupport
			iRow[28] = iSplit.Length > 23 ? iSplit[23] : "";	//sydeTixSupportMessage
			iRow[29] = iSplit.Length > 24 ? iSplit[24] : "";	//AllCityPOP
			iRow[30] = iSplit.Length > 25 ? iSplit[25] : "";	//SortOrder
			iRow[31] = iSplit.Length > 26 ? iSplit[26] : "";	//Media
			iRow[32] = iSplit.Length > 27 ? iSplit[27] : "";	//Billing Code
			iRow[33] = iSplit.Length > 28 ? iSplit[28] : "";	//Media Access Type
			iRow[34] = iSplit.Length > 29 ? iSplit[29] : "";	//Access Proc
			iRow[35] = iSplit.Length > 30 ? iSplit[30] : "";	//Max Speed
            iRow[36] = iSplit.Length > 31 ? iSplit[31] : "";	//Site Name
            iRow[37] = iSplit.Length > 32 ? iSplit[32] : "";	//Site Type
            iRow[38] = iSplit.Length > 33 ? iSplit[33] : "";	//Site Address
            iRow[39] = iSplit.Length > 34 ? iSplit[34] : "";	//Site Phone
            // The last two fields are always taken as Source and SSID, wherever they fall; a line
            // with fewer than two fields throws here.
            iRow[40] = iSplit[iSplit.Length - 2];
            iRow[41] = iSplit[iSplit.Length - 1];

			DebugLogger.SLogLine(this, 5, "End fillCacheRow");
		}

		/// <summary>
		/// Makes a filter for the iFileIndex file.
		/// </summary>
		/// <param name="iKey1">primary key(100.0.0)</param>
		/// <param name="iKey2">secondary key(100.0.1)</param>
		protected string makeFileIndexFilter(string iKey1, string iKey2)
		{
            DebugLogger.SLogLine(this, 5, "Start makeFileIndexFilter");
            
			// With a region, index rows for that region and country-wide rows with an empty region
			// both match; without one, only the country-wide rows match.
			string filter = "CountryISOCode = '" + iKey1 + "'";

			if (iKey2 != null && iKey2 != "")
			{
				filter += " AND (RegionISOCode = '' OR RegionISOCode = '" + iKey2 + "')";
			}
			else
			{
				filter += " AND RegionISOCode = ''";
			}

            DebugLogger.SLogSuppLine(this, 10, "Filter " + filter);
            DebugLogger.SLogLine(this, 5, "End makeFileIndexFilter");
			return filter;
		}


		protected string makeSimpleMatch(string iKey1, string iKey2, string iKey3)
		{
			// Builds the prefix "country\t" for a cheap StartsWith test before the costlier regex
			// split; region and city are left to that test, where blank ones are wildcards.
			return iKey1 + "\t";
		}

		/// <summary>
		/// This method will read only the required data from the text file.
		/// Uses information the index file to determine which part of the text file to read.
		/// And then increases speed by simple string match then pase using the regular expression.
		/// </summary>
		protected BaseDataTable readTxtFile(string iPath, string iKey1, string iKey2, string iKey3)
		{
			DebugLogger.SLogLine(this, 1, "Start readTxtFile");

			BaseDataTable dtTxtFile = new BaseDataTable(false, "ReadTable", CachedDTColumnNames);
			

			string filter = makeFileIndexFilter(iKey1, iKey2);
			DataRow[] rows = mFileIndexDT.Select(filter);


			// If not found, zero length return
			if (rows.Length < 1) return null;


			string simpleMatch = makeSimpleMatch(iKey1, iKey2, iKey3);
			// The city key is escaped; the file holds the raw name.
			if (iKey3 != null) iKey3 = UnEscapeString(iKey3);
			
			foreach (DataRow actRow in rows)
			{
				int numLines = 0;
				
				TextReader tr = new StreamReader(new FileStream(iPath, FileMode.Open, FileAccess.Read),System.Text.Encoding.ASCII);
				try
				{
					//Skip the first heading line
					string line = tr.ReadLine();
					numLines++;

					int numLinesInccr;
					DebugLogger.SLogLine(this, 10, "start index " + actRow[0].ToString());

					//seek to the first index
					while (numLines < Convert.ToInt32(actRow[0]))
					{
						// A logical record may span several physical lines, so the count advances
						// by however many lines the reader consumed.
						line = ReadSydeTixLine(tr, out numLinesInccr);
						numLines += numLinesInccr;
					}

					DebugLogger.SLogLine(this, 10, "end index " + actRow[1].ToString());
					while ((numLines <= Convert.ToInt32(actRow[1])) && (line != null))
					{
						// check to see if it matches or not
						if (line.StartsWith(simpleMatch))
						{
							// Splitting on a tab plus any trailing form-feed, newline, return or
							// vertical-tab characters strips stray line-break characters from each
							// field.
							string[] ary_line = Regex.Split(line, @"\t[\f\n\r\v]*");


							// A line matches when the country is equal, the region is equal or
							// blank, and the city is equal or blank after trimming, so blank
							// region or city entries act as wildcards in the file.
							if (ary_line[0] == iKey1
								&& !(iKey2 != null && (ary_line[1] != iKey2) && (ary_line[1] != ""))
								&& !(iKey3 != null && (ary_line[2] != "") && (ary_line[2].Trim() != iKey3.Trim())))
							{
								DataRow mRow = dtTxtFile.NewRow();
								fillCacheRow(mRow, ary_line);
								dtTxtFile.Rows.Add(mRow);
							}
						}

						//next line
						line = ReadSydeTixLine(tr, out numLinesInccr);
						numLines += numLinesInccr;
					}
					tr.Close();

				}
				finally
				{
					if (tr!=null)
						tr.Dispose();
				}
				mDS.AcceptChanges();


			}

			DebugLogger.SLogLine(this, 1, "End readTxtFile");

			return dtTxtFile;
		}

		protected override bool createDataSet()
		{
            DebugLogger.SLogLine(this, 1, "Start CreateDataSet");

			mDS = new DataSet(mDSName);


			mFileIndexDT = new BaseDataTable(true, mFileIndexDTName, FileIndexDTColumnNames);
			mDS.Tables.Add(mFileIndexDT);

			// Used to cache the current GetPhonebook() results so
			// we can perform the GetPhonebookByCity() against it.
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
			// If the delivered XML file exists, load it up
			if (File.Exists(mXFile))
			{
				DebugLogger.SLogLine(this, 5, "Read xml");
				readXMLEncrypted(mXFile);

				DebugLogger.SLogLine(this, 1, "End Load");
				return true;
			}
			else if (iMustExist)
			{
				DebugLogger.SLogLine(this, 1, "End Load");
				return false;
			}

			DebugLogger.SLogLine(this, 1, "End Load");
			return true;
		}

		#endregion

		#region "Public Methods"

		public DataTable GetPhoneBook(string iCountryISOCode, string iRegionISOCode, string iEscapedCityName)
		{
			DebugLogger.SLogLine(this, 1, "Start GetPhoneBook");

            
			//Check the cached information before requerying
			if (mLastSearchParameter1 == iCountryISOCode && mLastSearchParameter2 == iRegionISOCode && mLastSearchParameter3 == iEscapedCityName)
				return mCachedDT;

			// If the search expression has changed
			if (mLastSearchParameter1 != iCountryISOCode || mLastSearchParameter2 != iRegionISOCode || mLastSearchParameter3 != iEscapedCityName)
			{
				DebugLogger.SLogSuppLine(this, 5, "new cache needed");

				mLastSearchParameter1 = iCountryISOCode;
				mLastSearchParameter2 = iRegionISOCode;
				mLastSearchParameter3 = iEscapedCityName;

				// Create a cache for the region, nulls chars represent wildcards
				BaseDataTable iCacheTable =  readTxtFile(mAFile,mLastSearchParameter1,mLastSearchParameter2,mLastSearchParameter3);

				//Clear the existing cache.
				mCachedDT.Clear();

				// check if the return is null
				if (iCacheTable == null)
                {
                    DebugLogger.SLogLine(this, 1, "End GetPhoneBook (null)");
                    return null;
                }

				//Fill in the new cache
				DataRow[] dtRows = iCacheTable.Select();
				mCachedDT.ImportFromDataRows(dtRows);    
			}



			// This extra search is required to search for the city name and get the details.

			mLastSearchParameter3 = iEscapedCityName;
			// When a city is given, a filtered copy is returned so the cache keeps the whole
			// region for later city lookups.
			if (iEscapedCityName != null)
			{
				// Rows with a blank city stand for every city.
				string filter = "EscapedCityName = '"+iEscapedCityName+"' OR EscapedCityName = ''";
				DataRow[] dtRows = mCachedDT.Select(filter);

				BaseDataTable iPhonebook = new BaseDataTable(false, "PhoneBookForCity", CachedDTColumnNames);
				iPhonebook.ImportFromDataRows(dtRows);
                DebugLogger.SLogLine(this, 1, "End GetPhoneBook (not cache)");
				return iPhonebook;
			}
			else
			{
                DebugLogger.SLogLine(this, 1, "End GetPhoneBook (cache)");
				return mCachedDT;
			}
		}

		public DataRow GetPhonebookByPopID(string iPopID)
		{
			DebugLogger.SLogLine(this, 1, "Start GetPhonebookByPopID");

			
			if (!File.Exists(mAFile)) return null;

			int numLines;
			// Surrounding the id with tabs keeps it from matching part of a longer field; the
			// first matching line wins.
			string simpleMatch = "\t" + iPopID + "\t";
			TextReader tr = new StreamReader(new FileStream(mAFile, FileMode.Open, FileAccess.Read),System.Text.Encoding.ASCII);
			try
			{
				string line = ReadSydeTixLine(tr, out numLines);
					
				while (line != null)
				{
					if (line.IndexOf(simpleMatch) >= 0)
					{
						// The row is created from the cache table but never added to it, so the
						// cache contents stay unchanged.
						DataRow mRow = mCachedDT.NewRow();

						string[] ary_line = Regex.Split(line, @"\t[\f\n\r\v]*");
						fillCacheRow(mRow, ary_line);


                        DebugLogger.SLogLine(this, 1, "End GetPhonebookByPopID");
						return mRow;
					}

					line = ReadSydeTixLine(tr, out numLines);
				}
			}
			finally
			{
				if (tr!=null)
                    tr.Dispose();
			}


            DebugLogger.SLogLine(this, 1, "End GetPhonebookByPopID (null)");
            return null;
		}

		public BaseDataTable GetPhoneBookWithAreaCode(string iCountryISOCode, string iRegionISOCode, string iAreaCode)
		{
			DebugLogger.SLogLine(this, 1, "Start GetPhoneBookWithAreaCode");

			
			//Since the city is skipped, Use the readTxtFile method to get the results from the text file.
			BaseDataTable iCacheTable = readTxtFile(mAFile, iCountryISOCode, iRegionISOCode, null);
			if (iCacheTable == null) 
			{
                DebugLogger.SLogLine(this, 1, "End GetPhoneBookWithAreaCode (null)");
                return null;
			}


			
			DataRow[] dtRows = iCacheTable.Select("AreaCode = '" + iAreaCode + "'");
			if (dtRows == null || dtRows.Length == 0) 
			{
                DebugLogger.SLogLine(this, 1, "End GetPhoneBookWithAreaCode (null)");
                return null;
			}
				

			BaseDataTable iPhonebook = new BaseDataTable(false, "PhoneBookForAreaCode", CachedDTColumnNames);
			iPhonebook.ImportFromDataRows(dtRows);
            DebugLogger.SLogLine(this, 1, "End GetPhoneBookWithAreaCode");
			return iPhonebook;
		}


        public static string GetDisplayString(DataRow iRow, string iName)
		{
			if (iName == "City") return (string) iRow["CityName"];
            else if (iName == "PhoneNumber") return (string)iRow["AreaCode"] + " " + (string)iRow["Phone"];
            else if (iName == "ShortLocation") return (string)iRow["SiteName"];
			else return "";
		}


		public static string GetFilterIndex(string iName)
		{
			if (iName == "City") return "EscapedCityName";
			else return "";
		}

		#endregion

        #region "Static Methods"

        /// <summary>
        /// Access type 0x6 appears in both the modem and ISDN filters, and 0x1004 in both modem and
        /// GSM, so one row can fall into more than one category.
        /// </summary>
        static string msModemFilter="MediaAccessType = '0x4' OR MediaAccessType = '0x6'  OR MediaAccessType = '0x1004' ";
		static string msISDNFilter = "MediaAccessType = '0x1' OR MediaAccessType = '0x2' OR MediaAccessType = '0x5' OR MediaAccessType = '0x6'  OR MediaAccessType = '0x1005' OR MediaAccessType = '0x1006'";
		static string msGSMFilter =  "MediaAccessType = '0x1000' OR MediaAccessType = '0x1004' OR MediaAccessType = '0x1005' OR MediaAccessType = '0x1006'";
		static string msPHSFilter =  "MediaAccessType = '0x80' OR MediaAccessType = '0x100'";
		static string msWiredFilter =  "MediaAccessType = '0x8' OR MediaAccessType = '0x1000008'";
		static string msWirelessFilter =  "MediaAccessType = '0x10' OR MediaAccessType = '0x1000010'";

		public static DataTable FilterForAccessType(DataTable iTable, string iType)
		{			
			string filter;

			if (iType == "Modem") filter = msModemFilter;
			else if (iType == "ISDN") filter = msISDNFilter;
			else if (iType == "GSM") filter = msGSMFilter;
			else if (iType == "PHS") filter = msPHSFilter;
			else if (iType == "Wired") filter = msWiredFilter;
			else if (iType == "Wireless") filter = msWirelessFilter;
			else filter = "";

			// An empty filter selects every row, so an unknown type name returns the whole table.
			DataRow[] dr = iTable.Select(filter);
			// The input table must be a BaseDataTable at runtime or this cast throws.
			return ((BaseDataTable) iTable).ConvertToDataTable(dr);

		}

		public static string CalculateSQMAccessType(string iMediaAccessType)
		{

			// Invalid values
			// 0 = none, 1000000 reserved
			if (iMediaAccessType == "0x4")
				return "D";
			else if (iMediaAccessType == "0x6")
				return "D"; //  NETWORK_D
			else if (iMediaAccessType == "0x1004")
				return "D";
			else if (iMediaAccessType == "0x1")  // NETWORK_I
				return "I";
			else if (iMediaAccessType == "0x2") // NETWORK_I
				return "I";
			else if (iMediaAccessType == "0x5") // NETWORK_I
				return "I";
			else if (iMediaAccessType == "0x6") // NETWORK_I
				return "I";
			else if (iMediaAccessType == "0x1005") // NETWORK_I
				return "I";
			else if (iMediaAccessType == "0x1006") // NETWORK_I
				return "I";
			else if (iMediaAccessType == "0x1000") // NETWORK_G
				return "G";
			else if (iMediaAccessType == "0x1001") // NETWORK_G
				return "G";
			else if (iMediaAccessType == "0x80") // NETWORK_P
				return "P";
			else if (iMediaAccessType == "0x100") // NETWORK_P
				return "P";
			else if (iMediaAccessType == "0x8") // NETWORK_E
				return "E";
			else if (iMediaAccessType == "0x1000008") // NETWORK_E
				return "E";
			else if (iMediaAccessType == "0x10") // NETWORK_W
				return "W";
			else if (iMediaAccessType == "0x1000010") // NETWORK_W
				return "W";
			
			// Any unlisted or null code falls back to "D".
			return "D";

		}

		public static string CalculateSQMAccessType(string iMediaAccessType, bool iIsSSIDKnown)
		{
			// An unknown SSID overrides the media code and always gives "S".
			if (!iIsSSIDKnown) return "S";
			
			return CalculateSQMAccessType(iMediaAccessType);

		}

		/// <summary>
		/// Converts media access type hex to english media access type
		/// used to convert actual access point to name.
		/// ie: 0x4 to DIALUP
		/// and if something is wrong, return modem
		/// done to protect remaining program from exceptions
		/// </summary>
		public static string CalculateAccessType(string iMediaAccessType)
		{

			// Invalid values
			// 0 = none, 1000000 reserved
			if (iMediaAccessType == "0x4") 
				return "DIALUP";
			else if (iMediaAccessType == "0x6")
				return "DIALUP";
			else if (iMediaAccessType == "0x1004") 
				return "DIALUP";
			else if (iMediaAccessType == "0x1")  // NETWORK_I
				return "DIALUP";
			else if (iMediaAccessType == "0x2") // NETWORK_I
				return "DIALUP";
			else if (iMediaAccessType == "0x5") // NETWORK_I
				return "DIALUP";
			else if (iMediaAccessType == "0x6") // NETWORK_I
				return "DIALUP";
			else if (iMediaAccessType == "0x1005") // NETWORK_I
				return "DIALUP";
			else if (iMediaAccessType == "0x1006") // NETWORK_I
				return "DIALUP";
			else if (iMediaAccessType == "0x1000") // NETWORK_G
				return "DIALUP";
			else if (iMediaAccessType == "0x1001") // NETWORK_G
				return "DIALUP";
			else if (iMediaAccessType == "0x80") // NETWORK_P
				return "DIALUP";
			else if (iMediaAccessType == "0x100") // NETWORK_P
				return "DIALUP";
			else if (iMediaAccessType == "0x8") // NETWORK_E
				return "WIRED";
			else if (iMediaAccessType == "0x1000008") // NETWORK_E
				return "WIRED";
			else if (iMediaAccessType == "0x10") // NETWORK_W
				return "WIRELESS";
			else if (iMediaAccessType == "0x1000010") // NETWORK_W
				return "WIRELESS";
			
			// Unlisted codes give "MODEM", a value none of the listed codes produce.
			return "MODEM";

		}
        #endregion

	}
}
