/*
 * Supplies country names from mFullCachedDT, the full country table held in the dataset. For a
 * comma-separated code list it builds an OR filter and keeps the matching rows in mCachedDT, keyed
 * by that exact list string. An empty or null list returns the full table directly, and the public
 * wrapper maps any exception to null.
 */
using System;
using System.IO;
using System.Data;
using VeltaLio;

namespace soldeTec
{
	public class Country : sydeTixDataSetBase
	{
		/// <summary>
		/// to cache last search results
		/// </summary>
		private string mLastSearchParameter1;
		private BaseDataTable mCachedDT;
		/// <summary>
		/// getCountryNameList only reads this table; no method here adds rows to it.
		/// </summary>
		private BaseDataTable mFullCachedDT;

		private string mSydeTixTxtFile = "country.txt";
		private string mSydeTixXMLFile = "country.xml";

		private string mDSName = "CountryDS";
		private string mCachedDTName = "CountryCacheDT";
		private string mFullCachedDTName = "CountryDT";

		/// <summary>
		/// Both tables share this layout so selected rows from the full table can be imported into
		/// the subset cache.
		/// </summary>
		private string[] CachedDTColumnNames = {"CountryISOCode", "CountryName"}; 

		public Country()
		{
			SetFilePaths(mSydeTixTxtFile, mSydeTixXMLFile);
		}

		public DataTable GetCountryNameList(string iCountryCodeList)
		{
			try
			{
				return getCountryNameList(iCountryCodeList);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(this, 0, "getCountryNameList E0001");
				DebugLogger.SLogSuppLine(this, 0, e.Message);
				return null;
			}

		}

		// create a new empty dataset
		protected override bool createDataSet()
		{
			DebugLogger.SLogLine(this, 1, "Start createDataSet");

			mDS = new DataSet(mDSName);

			// cache country list
			mLastSearchParameter1 = "";
			mCachedDT = new BaseDataTable(false, mCachedDTName, CachedDTColumnNames);
			mDS.Tables.Add(mCachedDT);

			mFullCachedDT = new BaseDataTable(false, mFullCachedDTName, CachedDTColumnNames);
			mDS.Tables.Add(mFullCachedDT);

			CreateVersionTable();

			DebugLogger.SLogLine(this, 1, "End createDataSet");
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
	
		protected DataTable getCountryNameList(string iCountryCodeList)
		{
			if(iCountryCodeList == null || iCountryCodeList == "")
			{
				// get all countries
				return mFullCachedDT;
			}
			else
			{
				// get specified countries
				if(mLastSearchParameter1==iCountryCodeList)
				{
					// country list is cached
					if(mCachedDT.Rows.Count>0)
						return mCachedDT;
				}

				mLastSearchParameter1 = iCountryCodeList;
				mCachedDT.Clear();

				// Example: "DE, FR,IT" splits into DE, FR and IT and yields "CountryISOCode = 'DE'
				// OR CountryISOCode = 'FR' OR CountryISOCode = 'IT'".
				string[] sListItems = System.Text.RegularExpressions.Regex.Split(iCountryCodeList, @",\s*");

				string sFindExpression = "CountryISOCode = '" + sListItems[0] + "'";
				for(int i=1; i<sListItems.Length; i++)
				{
					sFindExpression += " OR CountryISOCode = '" + sListItems[i] + "'";
				}

				// No sort order is given, so rows follow mFullCachedDT rather than the order of
				// the request list.
				DataRow[] aFindedRows = mFullCachedDT.Select(sFindExpression);

				// When nothing matches, the cleared empty cache is returned, not null.
				if(aFindedRows.Length>0)
				{
					mCachedDT.ImportFromDataRows(aFindedRows);
				}


				return mCachedDT;
			}
		}
	

	}
}
