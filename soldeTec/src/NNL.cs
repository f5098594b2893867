/*
 * Maps an area code and exchange to a list of area code and exchange pairs, read from a
 * line-indexed text file. The encrypted XML read by load supplies index rows of StartIndex,
 * EndIndex and AreaCode. Each lookup reopens the text file and reads the line ranges listed for
 * the area code. getLocalNumbers parses the first line read into a cache table and returns that
 * table again when the next call has the same two arguments.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using VeltaLio;
using taltaFen;

namespace soldeTec
{
	public class NNL : sydeTixDataSetBase
	{
		//===========================================================
		//							Variables
		//===========================================================
		private BaseDataTable		mFileIndexDT;

		// fields
		private	string mSydeTixTxtFile = "NNL.dat";
		private	string mSydeTixXMLFile = "NNL.xml";

		// cache fields (not saved)
		private string				mLastSearchParameter1;
		private string				mLastSearchParameter2;
		/// <summary>
		/// The same instance goes to every caller. The next lookup with different arguments clears
		/// and refills it.
		/// </summary>
		private BaseDataTable		mCachedDT;

		// Dataset names
		private string				mDSName = "NNLDS";
		private string				mFileIndexDTName = "NNLFileIndexDT";
		private string				mCachedDTName = "NNLCacheDT";

		// Column names
		private string[]			CachedDTColumnNames = {"FromAreaCode",
														  "FromExchange",
														  "ToAreaCode",
														  "ToExchange"};
		private string[]			FileIndexDTColumnNames = {"StartIndex",
															  "EndIndex",
															  "AreaCode"};
		//===========================================================
		//						Methods
		//===========================================================
		public NNL() : base()
		{
			SetFilePaths(mSydeTixTxtFile, mSydeTixXMLFile);
		}
		//--------------------------------------------
		protected BaseDataTable ReadTxtFile(string iPath, string iKey)
		{
			DebugLogger.SLogLine(this, 1, "Start ReadTxtFile");

			BaseDataTable retDT = new BaseDataTable(false,
										"ReadTable",
										CachedDTColumnNames);

			string filterstring = "AreaCode = '" + EscapeFilterValue(iKey) + "'";

			DataRow[] foundDRA = mFileIndexDT.Select(filterstring);
			if (foundDRA.Length < 1)
				return null;	// shouldn't happen

			int linesread;
			// An area code can have several index rows. Each one reopens the file from the start
			// and appends its range to retDT.
			foreach (DataRow dr in foundDRA)
			{
				int lineindex = 0;

				using (TextReader tr = new StreamReader(new FileStream(iPath, FileMode.Open, FileAccess.Read, FileShare.Read),Encoding.ASCII))
				{
					string line = tr.ReadLine();
					lineindex++;

					DebugLogger.SLogLine(this,10,"start index " + dr[0].ToString());
					while (lineindex < Convert.ToInt32(dr[0]))
					{
						line = ReadSydeTixLine(tr, out linesread);
						lineindex += linesread;
					}

					DebugLogger.SLogLine(this,10,"end index " + dr[1].ToString());
					while (lineindex <= Convert.ToInt32(dr[1]) && line != null)
					{
						DataRow NewDR = retDT.NewRow();
						// The first three characters go to column 0 and the text from the fifth
						// character on goes to column 1. The fourth character is dropped. These
						// columns reuse the cache table's names but hold these two pieces.
						NewDR[0] = line.Substring(0, 3);
						NewDR[1] = line.Substring(4);
						retDT.Rows.Add(NewDR);
						line = ReadSydeTixLine(tr, out linesread);
						lineindex += linesread;
					}
					tr.Close();
				}
				mDS.AcceptChanges();
			}

			DebugLogger.SLogLine(this, 1, "End ReadTxtFile");
			return retDT;
		}
		//--------------------------------------------
		public DataTable GetLocalNumbers(string iAreaCode, string iExchange)
		{
			try
			{
				return getLocalNumbers(iAreaCode, iExchange);
			}
			catch (Exception ee)
			{
				DebugLogger.SLogLine(this, 0,"getLocalNumbers E0001");
				DebugLogger.SLogSuppLine(this, 0, ee.Message);
				return null;
			}
		}
		//--------------------------------------------
		protected override bool createDataSet()
		{
			DebugLogger.SLogLine(this, 1, "Start createDataSet");

			mDS = new DataSet(mDSName);

			mFileIndexDT = new BaseDataTable(true, mFileIndexDTName,
											 FileIndexDTColumnNames);
			mDS.Tables.Add(mFileIndexDT);

			mLastSearchParameter1 = "";
			mLastSearchParameter2 = "";

			mCachedDT = new BaseDataTable(false,
										  mCachedDTName,
										  CachedDTColumnNames);
			mDS.Tables.Add(mCachedDT);

			CreateVersionTable();

			DebugLogger.SLogLine(this, 1, "End createDataSet");
			return true;
		}
		//--------------------------------------------
		protected override bool load(bool iMustExist)
		{
			DebugLogger.SLogLine(this, 1, "Start Load");

			// Only the XML is read. The text file is not imported here and must stay in place,
			// because every lookup reads it.
			if (File.Exists(mXFile))
			{
				DebugLogger.SLogLine(this, 5, "Read xml");
				readXMLEncrypted(mXFile); // use default version
				DebugLogger.SLogLine(this, 1, "End Load");
				return true;
			}
			else if (iMustExist)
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
		//--------------------------------------------
		protected DataTable getLocalNumbers(string iAreaCode, string iExchange)
		{
			if (mLastSearchParameter1 == iAreaCode &&
				mLastSearchParameter2 == iExchange)
			{
				DebugLogger.SLogLine(this, 1, "End getLocalNumbers (cache)");
				return mCachedDT;
			}

			// The arguments are recorded before reading. If this lookup returns null, repeating it
			// returns the emptied cache table instead.
			mCachedDT.Clear();
			mLastSearchParameter1 = iAreaCode;
			mLastSearchParameter2 = iExchange;

			BaseDataTable retDT = ReadTxtFile(mAFile, mLastSearchParameter1);

			// No index row or an empty range yields null. An exchange that is never found yields
			// the empty cache table instead.
			if (retDT == null || retDT.Rows.Count == 0)
				return null;

			// Only the first line read is parsed. It is split at each '>' into sections. Each
			// section is split at ':' into a leading run of 3-character exchanges, followed by
			// entries that are a 3-character area code and then 3-character exchanges. Example:
			// section "555556:201333444:973777" with exchange "556" gives rows (iAreaCode, 556,
			// 201, 333), (…, 201, 444) and (…, 973, 777).
			string[] words = System.Text.RegularExpressions.Regex.Split((string)retDT.Rows[0][1],@">\s*");

			int i = 0;
			bool exchangefound = false;
			while (!exchangefound && i < words.Length)
			{
				string[] exchangelist = System.Text.RegularExpressions.Regex.Split(words[i],@":\s*");

				if (exchangelist[0].Length > 2)
				{
					string seg = exchangelist[0];
					string exch = seg.Substring(0, 3);

					// Checks the leading run three characters at a time. The search stops at the
					// first section that contains the exchange.
					while (!exchangefound  && seg != null)
					{
						if (seg.Length > 3)
							seg = seg.Substring(3);
						else
							seg = null;

						if (exch == iExchange)
							exchangefound = true;
						else
						{
							if (seg != null)
								exch = seg.Substring(0, 3);
						}
					}
				}

				if (!exchangefound)
					i++;
				else
				{
					for(int j=1;j<exchangelist.Length;j++)
					{
						string areacode = exchangelist[j].Substring(0, 3);
						string exchangestring = exchangelist[j].Substring(3);
						while (exchangestring != null)
						{ // exchanges can be strung together in same section
							// Each entry needs an area code plus at least one exchange, with
							// lengths in multiples of three. Otherwise Substring throws and
							// GetLocalNumbers returns null.
							string exchange = exchangestring.Substring(0, 3);

							DataRow NewDR = mCachedDT.NewRow();
							NewDR[0] = mLastSearchParameter1;
							NewDR[1] = mLastSearchParameter2;
							NewDR[2] = areacode;
							NewDR[3] = exchange;
							mCachedDT.Rows.Add(NewDR);

							if (exchangestring.Length > 3)
								exchangestring = exchangestring.Substring(3);
							else
								exchangestring = null;
						}

					}
					mCachedDT.AcceptChanges();
				}
			}

			return mCachedDT;
		}
	} // NNL class
}
