/*
 * Keeps one DataTable of connection entries inside a DataSet and offers lookup, add, delete and
 * update operations on it. A subclass creates the DataSet and table and sets mTableIntent. After
 * each change the methods here call mDS.AcceptChanges and then Save, so the stored copy follows
 * the in-memory table. Adding and deleting rebuild the table in sorted order, so an index given to
 * GetByIndex, DeleteByIndex or SetLastAccessByIndex is a position after the last sort.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using VeltaLio;

namespace soldeTec
{
	public class BaseConnectData:sydeTixDataSetBase
	{
		/// <summary>
		/// Created by the subclass in createDataSet; the other methods read it without a null
		/// check.
		/// </summary>
		protected BaseDataTable mConnectDT = null;

		/// <summary>
		/// Set by the subclass to one of ConnectTableIntent. AddRow uses it to pick the sort
		/// column, and DuplicateRow writes it into each copy's TableIntent.
		/// </summary>
		protected	string	mTableIntent;

		public string[] ConnectTableIntent = new string[] {"Current", "Bookmark", "History"};

		/// <summary>
		/// Shared by table creation and DuplicateRow, which copies exactly these columns, so a name
		/// added here is also copied.
		/// </summary>
		protected string[] ConnectDTColumnNames = new string[]
			{"TableIntent",
				"RowType",
				"ConnectSource",
				"ConnectionSource",
				"ConnectName",	// User defined name
				"CreatedTime",	// Time of created
 				"LastAccessTime",
				"CountryISOCode",
				"RegionISOCode",
				"EscapedCityName",
				"PopID",
				"DeviceName",
				"IsGSMPHSorModem",
				"APMacAddress",
				"SSID",
				"Privacy",
				"RSSI",
				"InfrastructureMode",
				"KeyIndex",
				"KeyLength",
				"WepKey",
				"AuthenticationMode",
				"Enable8021x",
				"IsSydeTix",
				"DisplayString",
				"CityName",
				"AreaCode",
				"Phone",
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
				"ModemName",
				"ModemType",
				"DialStringOutsideLine",
				"DialStringDisableCallWaiting",
				"DialStringDialUsing",
				"DialStringUseLocationRules",
				"DialStringLocationSame",
				"DialStringFromCountryISOCode",
				"DialStringAreacodeRuleIndex",
				"DialStringFromAreacode",
				"DialStringCallingCardSequence",
				"DialStringCallingCardPIN",
				"DialStringToCountryISOCode",
				"DialStringToAreacode",
				"DialStringNormalAreacodeRule",
				"DialStringToNumber",
				"DialStringToIsAllCity",
				"DialStringAssembled"};

		public BaseConnectData()
		{
		}
		public DataTable GetDataTable()
		{
			return mConnectDT;
		}
		/// <summary>
		/// Empties the table and persists the empty state.
		/// </summary>
		protected override void clear()
		{
			mConnectDT.Clear();
			mDS.AcceptChanges();
			Save();
		}
		/// <summary>
		/// Returns null when iRowID is at or past the row count, for example index 3 in a three-row
		/// table.
		/// </summary>
		public DataRow GetByIndex(int iRowID)
		{
			if (mConnectDT.Rows.Count > iRowID)
			{
				return mConnectDT.Rows[iRowID];

			}
			return null;
		}
		/// <summary>
		/// Single quotes are doubled so the value stays inside the filter literal, and null
		/// searches for an empty PopID. Only the first match is returned.
		/// </summary>
		public DataRow GetByPopID(string iPopID)
		{
			DataRow[] rows;
			rows = mConnectDT.Select("PopID = '" + (iPopID == null ? "" : iPopID.Replace("'", "''")) + "'");
			if (rows.Length > 0) return rows[0];
			return null;
		}
		public DataRow GetByMACAddress(string iMACAddress)
		{
			DataRow[] rows;
			rows = mConnectDT.Select("APMacAddress = '" + (iMACAddress == null ? "" : iMACAddress.Replace("'", "''")) + "'");
			if (rows.Length > 0) return rows[0];
			return null;
		}
		/// <summary>
		/// Removes the row at iRowID, then rebuilds the table sorted by ConnectName, whatever the
		/// intent. With three rows and iRowID 1, the second row goes and the other two are
		/// re-sorted. An index at or past the count changes nothing.
		/// </summary>
		public void DeleteByIndex(int iRowID)
		{
			DataRow[] rows;
			rows = mConnectDT.Select("");
			if (rows.Length > iRowID)
			{
				mConnectDT.Rows.RemoveAt(iRowID);

				BaseDataTable tab = mConnectDT.Clone();
				rows=mConnectDT.Select("","ConnectName ASC");

				tab.ImportFromDataRows(rows);
				mConnectDT.Clear();

				rows = tab.Select("");
				mConnectDT.ImportFromDataRows(rows);
				mDS.AcceptChanges();
				Save();
			}
		}
		/// <summary>
		/// Stamps the current UTC time as text and saves, and ignores an index that is out of
		/// range. The table is not re-sorted, so row positions stay the same.
		/// </summary>
		public void SetLastAccessByIndex(int iRowID)
		{
			DataRow[] rows;
			rows = mConnectDT.Select("");
			if (rows.Length > iRowID)
			{
				DataRow srcRow = mConnectDT.Rows[iRowID];
				srcRow["LastAccessTime"] = System.DateTime.Now.ToUniversalTime().ToString();
				mDS.AcceptChanges();
				Save();
			}
		}
		public void SetLastAccessByRow(DataRow iRow)
		{
			iRow["LastAccessTime"] = System.DateTime.Now.ToUniversalTime().ToString();
			mDS.AcceptChanges();
			Save();
		}

		/// <summary>
		/// Copies one column as its string form. If reading or writing fails, for example when the
		/// source row lacks the column, the field becomes an empty string.
		/// </summary>
		protected void setField(string iFieldName, DataRow iNewRow, DataRow iSrcRow)
		{
			try
			{
				iNewRow[iFieldName] = iSrcRow[iFieldName].ToString();
			}
			catch
			{
				iNewRow[iFieldName]="";
			}
		}

		/// <summary>
		/// Builds a new detached row of this table from any row that has the same column names.
		/// TableIntent is forced to this table's intent, and RowType is recomputed from
		/// MediaAccessType. Returns null if the row cannot be created or a later step throws.
		/// </summary>
		protected DataRow DuplicateRow(DataRow iRow)
		{
			DataRow newRow;
			try
			{
				newRow = mConnectDT.NewRow();

			}
			catch
			{
				return null;
			}
			try
			{
				foreach (String name  in ConnectDTColumnNames)
				{
					setField(name,newRow,iRow);
				}
				newRow["TableIntent"]=mTableIntent;		//Override incorrect TableIntent
				newRow["RowType"]=APhonebook.CalculateAccessType((string)newRow["MediaAccessType"]);
			}
			catch
			{
				newRow=null;
			}
			return newRow;
		}
		/// <summary>
		/// Stamps both times with the current UTC time and appends the row. It then rebuilds the
		/// table ordered by LastAccessTime for History and by ConnectName otherwise. The sorted
		/// rows go through a clone because the table itself is cleared before they are imported
		/// back.
		/// </summary>
		public void AddRow(DataRow iRow)
		{
			DataRow srcRow = iRow;
			srcRow["CreatedTime"] = System.DateTime.Now.ToUniversalTime().ToString();
			srcRow["LastAccessTime"] = System.DateTime.Now.ToUniversalTime().ToString();
			mConnectDT.Rows.Add(iRow);

			BaseDataTable tab = mConnectDT.Clone();
			DataRow[] rows;
			if (mTableIntent=="Bookmark")
			{
				rows=mConnectDT.Select("","ConnectName ASC");
			}
			else if (mTableIntent=="History")
			{
				rows=mConnectDT.Select("","LastAccessTime ASC");
			}
			else
			{
				rows=mConnectDT.Select("","ConnectName ASC");
			}
			tab.ImportFromDataRows(rows);
			mConnectDT.Clear();
			rows = tab.Select("");
			mConnectDT.ImportFromDataRows(rows);
			mDS.AcceptChanges();
			Save();
		}


		/// <summary>
		/// Stores the two flags as "TRUE"/"FALSE" text and copies the destination fields from the
		/// row's own CountryISOCode, AreaCode, Phone and AllCityPOP. DialStringAssembled is emptied
		/// until SetDialStringAssembled stores a new value.
		/// </summary>
		public void SetDialStringInfo(DataRow iRow,string iDialStringOutsideLine,string iDialStringDisableCallWaiting,
			string iDialStringDialUsing, bool iDialStringUseLocationRules, bool iDialStringLocationSame,
			string iDialStringFromCountryISOCode, string iDialStringFromAreacode,
			string iDialStringAreacodeRuleIndex, string iDialStringCallingCardSequence,
			string iDialStringCallingCardPIN)
		{
			iRow["DialStringOutsideLine"] = iDialStringOutsideLine;
			iRow["DialStringDisableCallWaiting"] = iDialStringDisableCallWaiting;
			iRow["DialStringDialUsing"] = iDialStringDialUsing;
			if (iDialStringUseLocationRules)
				iRow["DialStringUseLocationRules"] = "TRUE";
			else
				iRow["DialStringUseLocationRules"] = "FALSE";
			if (iDialStringLocationSame)
				iRow["DialStringLocationSame"] = "TRUE";
			else
				iRow["DialStringLocationSame"] = "FALSE";
			iRow["DialStringFromCountryISOCode"] = iDialStringFromCountryISOCode;
			iRow["DialStringAreacodeRuleIndex"] = iDialStringAreacodeRuleIndex;
			iRow["DialStringFromAreacode"] = iDialStringFromAreacode;
			iRow["DialStringCallingCardSequence"] = iDialStringCallingCardSequence;
			iRow["DialStringCallingCardPIN"] = iDialStringCallingCardPIN;
			iRow["DialStringToCountryISOCode"]=iRow["CountryISOCode"];
			iRow["DialStringToAreacode"]=iRow["AreaCode"];
			iRow["DialStringToNumber"]=iRow["Phone"];
			iRow["DialStringToIsAllCity"]=iRow["AllCityPOP"];
			iRow["DialStringAssembled"] ="";
			mDS.AcceptChanges();
			Save();
		}
		public void SetDialStringAssembled(DataRow iRow, string iDialStringAssembled)
		{
			iRow["DialStringAssembled"] = iDialStringAssembled;
			mDS.AcceptChanges();
			Save();
		}


	}

}
