using System;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using VeltaLio;

namespace soldeTec
{
	/// <summary>
	/// Loads dial_rule_overlay data from sydeTix file.
	/// Loads dial_rule_overlay data stored in dr_overlay.txt
	/// Loads dial_rule_overlay data from an encrypted .xml file.
	/// 
	/// <para>-- Dial Rule Overlay Class --</para>
	/// 
	/// <para>
	/// This dial rule overlay allows the ability to change a base editset rule
	/// for a specific country, area code 1, area code 2, and a rule.
	/// Attribute values are:
	/// CountryISOCode
	/// AreaCode1
	/// AreaCode2
	/// Rule
	/// </para>
	/// </summary>
	public class	DialRuleOverlay	:	sydeTixDataSetBase
	{
		/// <summary>
		/// Load the sydetix .txt file
		/// </summary>
		/// <param name="iPath">path of sydetix .txt file to load</param>
		/// <param name="iKey1">Country ISO Code parameter.</param>
		/// <param name="iKey2">Area Code 1 parameter.</param>
		/// <param name="iKey3">Area Code 2 parameter.</param>
		/// <returns>the table of loaded data</returns>
		protected BaseDataTable	readTxtFile(string iPath, string iKey1, string iKey2, string iKey3)
		{
			DebugLogger.SLogLine(this, 1, "Start readTxtFile");
			BaseDataTable	rDT	=	new BaseDataTable(false, "ReadTable", CachedDTColumnNames);
			// Single quotes in each key are doubled by EscapeFilterValue so a value such as
			// O'Brien cannot end the literal early and break the Select filter expression.
			string	filter	=	"CountryISOCode = '" + EscapeFilterValue(iKey1) + "' AND" +
								" AreaCode1 = '" + EscapeFilterValue(iKey2) + "' AND" +
								" AreaCode2 = '" + EscapeFilterValue(iKey3) + "'";
			DataRow[] FileIndexRows	=	mFileIndexDT.Select(filter);

			// No matching index row means no overlay for this country and area-code pair; an empty
			// table is returned, never null, so callers can test the row count.
			if (FileIndexRows.Length < 1)
				return rDT;

			foreach (DataRow dr in FileIndexRows)
			{
				int	lineNumber	=	0;
				// The file is reopened for every index row, so each StartIndex/EndIndex range is
				// scanned from the first line; ranges may therefore appear in any order.
				TextReader itr	= new StreamReader(new FileStream(iPath, FileMode.Open, FileAccess.Read),Encoding.ASCII);
				try
				{
					// The first line is read with a plain ReadLine and counted as line 1; all
					// later reads go through ReadSydeTixLine, which reports how many physical
					// lines one record used.
					string	record	=	itr.ReadLine();
					lineNumber++;
					DebugLogger.SLogLine(this, 10, "start index " + dr[0].ToString());
					// Records are skipped until lineNumber reaches StartIndex. Because a record
					// may span several lines, lineNumber can jump past StartIndex; for example,
					// StartIndex 5 and a three-line record starting at line 3 leave lineNumber at
					// 5 or beyond.
					while (lineNumber < Convert.ToInt32(dr[0]))
					{
						int	numLines;
						record	=	ReadSydeTixLine(itr, out numLines);
						lineNumber	+=	numLines;
					}
                    DebugLogger.SLogLine(this, 10, "end index " + dr[1].ToString());
					// EndIndex is inclusive, and a null record ends the loop early when the file
					// is shorter than the index claims.
					while (lineNumber <= Convert.ToInt32(dr[1]) && record != null)
					{
						// Fields are split on a tab plus any trailing form-feed, newline,
						// carriage-return or vertical-tab characters; fields missing at the end of
						// a short line become empty strings.
						string[]	list	=	Regex.Split(record,"\t[\f\n\r\v]*");
						DataRow	rdr		=	rDT.NewRow();
						rdr[0]				=	list.Length > 0 ? list[0] : "";
						rdr[1]				=	list.Length > 1 ? list[1] : "";
						rdr[2]				=	list.Length > 2 ? list[2] : "";
						rdr[3]				=	list.Length > 3 ? list[3] : "";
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
		public	DialRuleOverlay()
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
			mLastSearchParameter2	=	null;
			mLastSearchParameter3	=	null;
			mCachedDT	=	new BaseDataTable(false, mCachedDTName, CachedDTColumnNames);
			mDS.Tables.Add(mCachedDT);

			CreateVersionTable();

			DebugLogger.SLogLine(this, 1, "End CreateDataSet");
			return	true;
		}

		/// <summary>
		/// Load the dr_overlay.xml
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
		/// Get the dial rule data from sydeTix file.
		/// </summary>
		/// <param name="iCountryISOCode">Country ISO Code parameter.</param>
		/// <param name="iToAreaCode">Area Code 1 parameter.</param>
		/// <param name="iFromAreaCode">Area Code 2 parameter.</param>
		/// <returns>A DataTable that represents the dial rule data.</returns>
		public DataTable	GetDialRule(string iCountryISOCode, string iToAreaCode, string iFromAreaCode)
		{
			DebugLogger.SLogLine(this, 1, "Start GetDialRule");
			// Returns the same cached table instance when all three keys match the previous call,
			// so callers share it and see it replaced on the next different search.
			if (mLastSearchParameter1 == iCountryISOCode && mLastSearchParameter2 == iToAreaCode && mLastSearchParameter3 == iFromAreaCode)
			{
				DebugLogger.SLogLine(this, 1, "End GetDialRule (cache)");
				return mCachedDT;
			}

			// The previous cache is cleared before the new reference is assigned, so a table
			// handed out by an earlier call is emptied as well.
			mCachedDT.Clear();
			mLastSearchParameter1	=	iCountryISOCode;
			mLastSearchParameter2	=	iToAreaCode;
			mLastSearchParameter3	=	iFromAreaCode;
			mCachedDT = readTxtFile(mAFile, mLastSearchParameter1, mLastSearchParameter2, mLastSearchParameter3);
			DebugLogger.SLogLine(this, 1, "End GetDialRule");
			return mCachedDT;
		}

		private static string	EscapeFilterValue(string iValue)
		{
			// Null passes through unchanged and is concatenated into the filter as an empty
			// literal.
			return iValue == null ? null : iValue.Replace("'", "''");
		}

		private BaseDataTable	mFileIndexDT;
		private string			mLastSearchParameter1;
		private string			mLastSearchParameter2;
		private string			mLastSearchParameter3;
		private BaseDataTable	mCachedDT;

		private	string		mSydeTixTxtFile = "dr_overlay.txt";
		private	string		mSydeTixXMLFile = "dr_overlay.xml";
		private	string		mDSName						=	"DialRuleOverlayDS";
		private	string		mFileIndexDTName			=	"DialRuleOverlayFileIndexDT";
		private	string		mCachedDTName				=	"DialRuleOverlayCacheDT";
		private string[]	CachedDTColumnNames			=	new string[]	{"CountryISOCode", "AreaCode1", "AreaCode2", "Rule"};
		private	string[]	FileIndexDTColumnNames		=	new string[]	{"StartIndex", "EndIndex", "CountryISOCode", "AreaCode1", "AreaCode2"};
	}
}
