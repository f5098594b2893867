using System;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using VeltaLio;

namespace soldeTec
{
	/// <summary>
	/// Loads region data from sydeTix file.
	/// 
	/// <para>-- Region Data Class -- </para>
	/// On a call to the GetRegionNameList,
	/// an ordered (by name) list of regions is returned
	/// for a given Country ISO Code.  Columns returned
	/// are: CountryISOCode, RegionISOCode, EscapedName, Name, and
	/// Abbreviation.  This class also supports a cache for
	/// last search results so repeated searches with
	/// the cache hit will be very fast.  The returned value
	/// for GetRegionNameList is a ref to the cached datatable
	/// of each call to this method.
	/// </summary>
	public class	Region	:	sydeTixDataSetBase
	{
		/// <summary>
		/// This value is static, so it is shared by every Region instance and reflects only the
		/// most recent country that was read.
		/// </summary>
		private static string mTollFreeRegionCode = "";

		/// <summary>
		/// Load the sydetix .txt file
		/// </summary>
		/// <param name="iPath">path of sydetix .txt file to load</param>
		/// <param name="iKey">Country ISO Code parameter.</param>
		/// <returns>the table of loaded data</returns>
		protected BaseDataTable readTxtFile(string iPath, string iKey)
		{
			DebugLogger.SLogLine(this, 1, "Start readTxtFile");
			BaseDataTable rDT	=	new BaseDataTable(false, "ReadTable", CachedDTColumnNames);
            // The code is reset before each read, so a country without a nationwide row reports an
            // empty string rather than the previous country's code.
            ResetTollFreeNumRegionCode();
            string filter		=	"CountryISOCode = '" + EscapeFilterValue(iKey) + "'";
			
			DataRow[] FileIndexRows	=	mFileIndexDT.Select(filter);

			// Unlike DialRuleOverlay, this returns null when nothing matches; GetRegionNameList
			// relies on that to add its single "Any" row.
			if (FileIndexRows.Length < 1)
				return null;

			foreach (DataRow dr in FileIndexRows)
			{
				int	lineNumber	=	0;
				TextReader itr	= new StreamReader(new FileStream(iPath, FileMode.Open, FileAccess.Read),Encoding.ASCII);
				try
				{
					string	record	=	itr.ReadLine();
					lineNumber++;
					DebugLogger.SLogLine(this, 10, "start index " + dr[0].ToString());
					while (lineNumber < Convert.ToInt32(dr[0]))
					{
						int	numLines;
						record	=	ReadSydeTixLine(itr, out numLines);
						lineNumber	+=	numLines;
					}
					DebugLogger.SLogLine(this, 10, "end index " + dr[1].ToString());
					// EndIndex is inclusive, and the loop stops early on end of file.
					while (lineNumber <= Convert.ToInt32(dr[1]) && record != null)
					{
						string[]	list	=	Regex.Split(record,"\t[\f\n\r\v]*");

                        // A row whose name is exactly "All Cities (Nationwide)" and whose country
                        // matches the key records its region code as the toll-free region; if
                        // several such rows exist, the last one read wins.
                        if(list.Length >2)
                            if(list[0] == iKey && list[2] == "All Cities (Nationwide)")
                                mTollFreeRegionCode = list[1];

                        DataRow	rdr		=	rDT.NewRow();
						rdr[0]				=	list.Length > 0 ? list[0] : "";
						rdr[1]				=	list.Length > 1 ? list[1] : "";
						// Column 2 holds the escaped form of the name and column 3 the raw name;
						// both come from field 2, and field 3 is the abbreviation.
						rdr[2]				=	list.Length > 2 ? EscapeString(list[2]) : "";
						rdr[3]				=	list.Length > 2 ? list[2] : "";
						rdr[4]				=	list.Length > 3 ? list[3] : "";
						rDT.Rows.Add(rdr);

						int	numLines;
						record	=	ReadSydeTixLine(itr,out numLines);
						lineNumber	+=	numLines;
					}
					itr.Close();
                }
                finally
                {
                    if(itr != null)
                    {
                        itr.Dispose();
                    }
                }
				mDS.AcceptChanges();
			}
			DebugLogger.SLogLine(this, 1, "End readTxtFile");
			return rDT;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public	Region()
		{
			SetFilePaths(mSydeTixTxtFile, mSydeTixXMLFile);
		}

		/// <summary>
		/// Create the DataSet.
		/// </summary>
		protected override bool createDataSet()
		{
			DebugLogger.SLogLine(this, 1, "Start CreateDataSet");
			mDS = new DataSet(mDSName);

			mFileIndexDT	=	new BaseDataTable(true, mFileIndexDTName, FileIndexDTColumnNames);
			mDS.Tables.Add(mFileIndexDT);

			mLastSearchParameter1	=	null;
			mCachedDT	=	new BaseDataTable(false, mCachedDTName, CachedDTColumnNames);
			mDS.Tables.Add(mCachedDT);

			CreateVersionTable();

			DebugLogger.SLogLine(this, 1, "End CreateDataSet");
			return	true;
		}

		/// <summary>
		/// Load the region.xml
		/// </summary>
		/// <param name="iMustExist">flag specifing if the file must exist</param>
		/// <returns>true on success; false on failure.</returns>
		protected override bool	load(bool iMustExist)
		{
			DebugLogger.SLogLine(this, 1, "Start Load");
			if (File.Exists(mXFile))
			{
				DebugLogger.SLogLine(this, 5, "Read xml");
				// Read the cached xml content
				readXMLEncrypted(mXFile);
				DebugLogger.SLogLine(this, 1, "End Load");
				return	true;
			}
			else if (iMustExist)
			{
				DebugLogger.SLogLine(this, 1, "End Load");
				return	false;
			}
			else
			{
				DebugLogger.SLogLine(this, 1, "End Load");
				return	true;
			}
		}

        /// <summary>
        /// Only meaningful after a GetRegionNameList call that actually read the file; a cache hit
        /// leaves the earlier value in place.
        /// </summary>
        public static string GetTollFreeNumRegionCode()
        {
            return mTollFreeRegionCode;
        }

        private void ResetTollFreeNumRegionCode()
        {
            mTollFreeRegionCode = "";
        }
		/// <summary>
		/// Get the region name list.
		/// </summary>
		/// <param name="iCountryISOCode">Country ISO Code parameter.</param>
		/// <returns>A DataTable that represents the ordered (by name)
		/// region data list.</returns>
		public	DataTable	GetRegionNameList(string iCountryISOCode)
		{
			DebugLogger.SLogLine(this, 1, "Start GetRegionNameList");
			// A repeated country returns the cached table without rereading the file or touching
			// the toll-free code.
			if (mLastSearchParameter1 == iCountryISOCode)
			{
				DebugLogger.SLogLine(this, 1, "End GetRegionNameList (cache)");
				return mCachedDT;
			}

			mCachedDT.Clear();
			mLastSearchParameter1	=	iCountryISOCode;
			BaseDataTable rdt = readTxtFile(mAFile, mLastSearchParameter1);
			// When the country has no regions, a single placeholder row using the localized "Any"
			// text fills every name column, so the list is never empty.
			if(rdt == null)
			{
				DebugLogger.SLogLine(this, 5, "no regions (any)");
				DataRow rowdatar = mCachedDT.NewRow();
				rowdatar[0] = iCountryISOCode;
				rowdatar[1] = ResWrapper.GetString( "G0001.Any" );
				rowdatar[2] = EscapeString(ResWrapper.GetString( "G0001.Any" ));
				rowdatar[3] = ResWrapper.GetString( "G0001.Any" );
				rowdatar[4] = ResWrapper.GetString( "G0001.Any" );
				mCachedDT.Rows.Add(rowdatar);
			}
			else
			{
				DataRow[] selectedrows;
				string filter = "CountryISOCode = '" + EscapeFilterValue(iCountryISOCode) + "'";
				// The rows are sorted by raw Name rather than EscapedName, giving the promised
				// order by name.
				selectedrows = rdt.Select(filter, "Name ASC" );
				mCachedDT.ImportFromDataRows( selectedrows );
			}
			DebugLogger.SLogLine(this, 1, "End GetRegionNameList");
			return mCachedDT;
		}

		private static string	EscapeFilterValue(string iValue)
		{
			return iValue == null ? null : iValue.Replace("'", "''");
		}

		private	BaseDataTable	mFileIndexDT;
		private string			mLastSearchParameter1;
		private BaseDataTable	mCachedDT;

		private	string		mSydeTixTxtFile = "region.txt";
		private	string		mSydeTixXMLFile = "region.xml";
		private	string		mDSName						=	"RegionDS";
		private	string		mFileIndexDTName			=	"RegionFileIndexDT";
		private	string		mCachedDTName				=	"RegionCacheDT";
		private string[]	CachedDTColumnNames			=	new string[]	{"CountryISOCode", "RegionISOCode", "EscapedName", "Name", "Abbreviation"};
		private string[]	FileIndexDTColumnNames		=	new string[]	{"StartIndex", "EndIndex", "CountryISOCode"};
	}
}
