/*
 * Keeps a list of user actions for each connection stage in twelve tables of one dataset, and
 * reads and writes that dataset as an encrypted XML file through the overrides of
 * sydeTixDataSetBase. Each public method picks a table through GetTable and passes it to a private
 * worker inside a try block, so failures become log lines. Every worker that edits a table sorts
 * its rows with compareOrder and copies them into a scratch table. It then clears and refills the
 * original, accepts changes and saves at once, so each successful edit rewrites the file. The
 * deletes renumber Order from 0, addRow appends at the row count, and changeRow stores whatever
 * Order the caller passes. The table fields start null, so createDataSet must run before any edit,
 * lookup or clear.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.IO;
using VeltaLio;

namespace soldeTec
{
	/// <summary>
	/// User-defined actions, one table per connection stage, all inside one dataset saved to one
	/// encrypted XML file. In each table, Order runs 0..n-1 and row position follows Order.
	/// </summary>
	public class ActionBase:sydeTixDataSetBase
	{
		/// <summary>
		/// Each stage table stays null until createDataSet assigns it. Before that, GetTable
		/// returns null and clear dereferences these fields directly.
		/// </summary>
		protected	BaseDataTable	mActionAppLaunchDT	=null;
		protected	BaseDataTable	mActionPreConnectDT	=null;
		protected	BaseDataTable	mActionPreDialDT=null;
		protected	BaseDataTable	mActionPreTunnelDT=null;
		protected	BaseDataTable	mActionTunnelDT=null;
		protected	BaseDataTable	mActionPostConnectDT=null;
		protected	BaseDataTable	mActionPreDisconnectDT=null;
		protected BaseDataTable mActionPostDisconnectDT=null;
		protected	BaseDataTable	mActionOnCancelDT=null;
		protected	BaseDataTable	mActionOnErrorDT=null;
		protected	BaseDataTable	mActionModemNegotiatedDT=null;
		protected	BaseDataTable	mActionAppExitDT=null;
		protected	string iFileXName;
		protected string mDSName;
		/// <summary>
		/// Columns shared by every stage table. All values are strings, including Order and
		/// Synchronous.
		/// </summary>
		public string[] ActionDTColumnNames = new string[]	{"Description",
																	"Program","Parameters",
																	"Order","Synchronous",
																	"Target"};
		/// <summary>
		/// Each of these names is given to one table in createDataSet and must stay unique, because
		/// DataSet.Tables.Add throws on a second table with the same name.
		/// </summary>
		private	string	mDTAppLaunchName= "ActionAppLaunchDT";
		private	string	mDTPreConnectName =	"ActionPreConnectDT";
		private	string	mDTPreDialName = "ActionPreDialDT";
		private	string	mDTPreTunnelName="ActionPreTunnelDT";
		private	string	mDTTunnelName="ActionTunnelDT";
		private	string	mDTPostConnectName="ActionPostConnectDT";
		private	string	mDTPreDisconnectName="ActionPreDisconnectDT";
		private	string	mDTPostDisconnectName = "ActionPostDisconnectDT";
		private	string	mDTOnCancelName="ActionOnCancelDT";
		private	string	mDTOnErrorName = "ActionOnErrorDT";
		private	string	mDTModemNegotiatedName="ActionModemNegotiatedDT";
		private	string	mDTAppExitName="ActionAppExitDT";

		public ActionBase()
		{
			// Field initializers run before this body, so the path is built from whatever
			// iFileXName holds at construction. Changing iFileXName later does not change mXFile.
			mXFile =  FileHelpers.AppendPath(sydeTixData.msDataPath,iFileXName);
		}

		// public methods
		public BaseDataTable GetTable(EActionStates iState)
		{
			try
			{
				// Maps a stage to its table. An unknown stage gives null, and the callers below
				// then throw inside their own try and only log.
				switch (iState)
				{
					case EActionStates.eAppLaunch:
						return mActionAppLaunchDT;
					case EActionStates.ePreConnect:
						return mActionPreConnectDT;
					case EActionStates.ePreDial:
						return mActionPreDialDT;
					case EActionStates.eModemNegotiated:
						return mActionModemNegotiatedDT;
					case EActionStates.ePreTunnel:
						return mActionPreTunnelDT;
					case EActionStates.eTunnel:
						return mActionTunnelDT;
					case EActionStates.ePostConnect:
						return mActionPostConnectDT;
					case EActionStates.ePreDisconnect:
						return mActionPreDisconnectDT;
					case EActionStates.ePostDisconnect:
						return mActionPostDisconnectDT;
					case EActionStates.eAppExit:
						return mActionAppExitDT;
					case EActionStates.eOnCancel:
						return mActionOnCancelDT;
					case EActionStates.eOnError:
						return mActionOnErrorDT;
					default:
						return null;
				}
			}
			catch (Exception e)
			{
				DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_IMPORTANT,"GetTable E0001");
				DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_IMPORTANT, e.Message);
				return null;

			}
		}
		/// <summary>
		/// The public wrappers never throw: failures are logged, and getters return null.
		/// </summary>
		public DataRow GetByIndex (EActionStates iState, int iRowID)
		{
			// An unknown stage gives a null table, so getByIndex throws when it calls Select. The
			// catch turns that into a log entry and a null result, the same result as an index
			// past the end.
			try
			{
				return getByIndex(GetTable(iState),iRowID);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_IMPORTANT,"GetByIndex E0001");
				DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_IMPORTANT, e.Message);
				return null;
			}
		}
		public void DeleteByIndex (EActionStates iState, int iRowID)
		{
			try
			{
				// Nothing is returned, so a failed delete can only be detected by reading the
				// table again.
				deleteByIndex(GetTable(iState),iRowID);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_IMPORTANT,"DeleteByIndex E0001");
				DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_IMPORTANT, e.Message);
			}
		}
		public void DeleteByDescription (EActionStates iState, string iString)
		{
			try
			{
				deleteByDescription(GetTable(iState),iString);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_IMPORTANT,"DeleteByDescription E0001");
				DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_IMPORTANT, e.Message);
			}
		}
		public void AddRow(EActionStates iState, string iDescription,string iProgram, string iParameters)
		{
			try
			{
				// Order and Synchronous are not parameters here, because addRow sets both itself.
				addRow (GetTable(iState),iDescription, iProgram, iParameters);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_IMPORTANT,"AddRow E0001");
				DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_IMPORTANT, e.Message);
			}
		}
		public void ChangeRow (EActionStates iState, int iIndex, string iDescription,string iProgram, string iParameters, string iOrder)
		{
			try
			{
				// iOrder is stored as text and sorted numerically when it parses, so passing "10"
				// places the row after "2".
				changeRow (GetTable(iState),iIndex, iDescription, iProgram, iParameters,iOrder);
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_IMPORTANT,"ChangeRow E0001");
				DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_IMPORTANT, e.Message);
			}
		}

		/// <summary>
		/// Twelve tables are added, each with the shared columns. The table names are the element
		/// names in the saved XML, so renaming one leaves earlier saved data unread.
		/// </summary>
		protected override bool createDataSet()
		{
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"Start createDataSet");
			// A new DataSet replaces any earlier one, and every table field is reassigned below,
			// so the fields always point into the current mDS.
			mDS = new DataSet(mDSName);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00001");
			// Tables are added in this order, which differs from the stage order in GetTable. For
			// example, the modem-negotiated table is added eleventh. Code that walks mDS.Tables by
			// position gets this order.
			mActionAppLaunchDT = new BaseDataTable(false,mDTAppLaunchName,ActionDTColumnNames);
			mDS.Tables.Add(mActionAppLaunchDT);

			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00002");
			mActionPreConnectDT = new BaseDataTable(false,mDTPreConnectName,ActionDTColumnNames);
			mDS.Tables.Add(mActionPreConnectDT);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00003");
			mActionPreDialDT = new BaseDataTable(false,mDTPreDialName,ActionDTColumnNames);
			mDS.Tables.Add(mActionPreDialDT);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00004");
			mActionPreTunnelDT=new BaseDataTable(false,mDTPreTunnelName,ActionDTColumnNames);
			mDS.Tables.Add(mActionPreTunnelDT);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00005");
			mActionTunnelDT=new BaseDataTable(false,mDTTunnelName,ActionDTColumnNames);
			mDS.Tables.Add(mActionTunnelDT);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00006");
			mActionPostConnectDT=new BaseDataTable(false,mDTPostConnectName,ActionDTColumnNames);
			mDS.Tables.Add(mActionPostConnectDT);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00007");
			mActionPreDisconnectDT=new BaseDataTable(false,mDTPreDisconnectName,ActionDTColumnNames);
			mDS.Tables.Add(mActionPreDisconnectDT);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00008");
			mActionPostDisconnectDT=new BaseDataTable(false,mDTPostDisconnectName,ActionDTColumnNames);
			mDS.Tables.Add(mActionPostDisconnectDT);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00009");
			mActionOnCancelDT=new BaseDataTable(false,mDTOnCancelName,ActionDTColumnNames);
			mDS.Tables.Add(mActionOnCancelDT);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00010");
			mActionOnErrorDT=new BaseDataTable(false,mDTOnErrorName,ActionDTColumnNames);
			mDS.Tables.Add(mActionOnErrorDT);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00011");
			mActionModemNegotiatedDT=new BaseDataTable(false,mDTModemNegotiatedName,ActionDTColumnNames);
			mDS.Tables.Add(mActionModemNegotiatedDT);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00012");
			mActionAppExitDT=new BaseDataTable(false,mDTAppExitName,ActionDTColumnNames);
			mDS.Tables.Add(mActionAppExitDT);

			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"End createDataSet");
			return true;
		}
		/// <summary>
		/// A missing file is created from the empty dataset instead of being treated as an error.
		/// </summary>
		protected override bool load(bool iMustExist)
		{
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"Start load");
			if (File.Exists(mXFile))
			{
				DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00001");
				readXMLEncrypted (mXFile);
				DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"End load");
				return true;
			}
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"00002");
			writeXMLEncrypted(mXFile);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"End load");
			return true;
		}
		protected override bool save()
		{
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"Start save");
			// Every edit path below ends by calling this, so each successful add, change or delete
			// rewrites the file at mXFile.
			writeXMLEncrypted(mXFile);
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"End save");
			return true;
		}

		/// <summary>
		/// Empties every stage table and saves the empty state.
		/// </summary>
		protected override void clear()
		{
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"Start clear");
			mActionAppLaunchDT.Clear();
			mActionPreConnectDT.Clear();
			mActionPreDialDT.Clear();
			mActionPreTunnelDT.Clear();
			mActionTunnelDT.Clear();
			mActionPostConnectDT.Clear();
			mActionPreDisconnectDT.Clear();
			mActionPostDisconnectDT.Clear();
			mActionOnCancelDT.Clear();
			mActionOnErrorDT.Clear();
			mActionModemNegotiatedDT.Clear();
			mActionAppExitDT.Clear();
			// AcceptChanges marks the now-empty dataset unchanged before it is written.
			mDS.AcceptChanges();
			save();
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DETAIL,"End clear");
		}

		//private methods
		private DataRow getByIndex(BaseDataTable iTable, int iRowID)
		{
			// Position is taken from the table's current order, which after each edit is Order
			// ascending.
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"Start getByIndex");
			DataRow[] rows ;
			// The empty filter returns every row. A negative iRowID passes the length check below
			// and then throws on the array access, which GetByIndex logs and turns into null.
			rows = iTable.Select("");
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,"rows found "+rows.Length);
			if (rows.Length > iRowID)
			{
				DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"End getByIndex (found)");
				return rows[iRowID];
			}
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"End getByIndex (null)");
			return null;
		}

		private void deleteByIndex (BaseDataTable iTable, int iRowID)
		{
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"Start deleteByIndex");
			DataRow[] rows;
			rows = iTable.Select("");
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,"rows found "+rows.Length);
			if (rows.Length > iRowID)
			{
				// After the removal, the rest are sorted by Order and renumbered from 0. For
				// example, Orders 0,1,2 with index 1 deleted become 0,1.
				iTable.Rows.RemoveAt(iRowID);

				// Renumbering happens in this scratch table. The original is then cleared and
				// refilled from it, so the original's row positions match the new Order values.
				BaseDataTable tab = iTable.Clone();
				// Order is a string, so it is compared as a number here: "2" sorts before "10".
				rows=iTable.Select("");
				Array.Sort(rows, compareOrder);

				// The rows arrive already sorted, so the loop below numbers them in that order:
				// Orders 0,3,7 become 0,1,2.
				tab.ImportFromDataRows(rows);
				DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,"reordering");
				int i = 0;
				foreach (DataRow dr in tab.Rows)
				{
					dr["Order"]=i.ToString();
					i++;
				}

				iTable.Clear();

				rows = tab.Select("");
				iTable.ImportFromDataRows(rows);
				// This commit and save happen only when a row was removed. An index past the end
				// writes nothing.
				mDS.AcceptChanges();
				save();
			}
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"End deleteByIndex");
		}

		private void deleteByDescription(BaseDataTable iTable, string iDescription)
		{
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"Start deleteByDescription");
			DataRow[] rows;
			// Quotes are doubled as in the other filters. Only the first row with this description
			// is removed, then the rest are renumbered.
			rows = iTable.Select("Description = '"+(iDescription == null ? "" : iDescription.Replace("'", "''"))+"'");
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,"rows found "+rows.Length);
			// No match leaves both the table and the file untouched. A null description is
			// searched as an empty one.
			if (rows.Length > 0)
			{
				// Rows.Remove takes the row out at once instead of marking it Deleted, so the
				// Select below no longer returns it.
				iTable.Rows.Remove(rows[0]);

				BaseDataTable tab = iTable.Clone();
				rows=iTable.Select("");
				// The same sort, scratch copy, renumbering and refill as in deleteByIndex follow.
				Array.Sort(rows, compareOrder);

				tab.ImportFromDataRows(rows);
				DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,"reordering");
				int i = 0;
				foreach (DataRow dr in tab.Rows)
				{
					dr["Order"]=i.ToString();
					i++;
				}
				iTable.Clear();

				rows = tab.Select("");
				iTable.ImportFromDataRows(rows);
				mDS.AcceptChanges();
				save();
			}
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"End deleteByDescription");
		}


		private void addRow(BaseDataTable iTable, string iDescription,string iProgram,string iParameters)
		{
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"Start addRow");
			// NewRow builds a row with this table's columns that is not yet in the table, so the
			// count read below does not include it.
			DataRow newRow = iTable.NewRow();
			newRow["Description"] = iDescription;
			newRow["Program"] = iProgram;
			newRow["Parameters"] = iParameters;
			// New actions are always asynchronous. changeRow also resets this to false.
			newRow["Synchronous"] = false.ToString();
			DataRow[] rows;
			rows = iTable.Select("");
			// A new action goes last: with 3 existing rows it gets Order "3".
			if (rows.Length > 0)
				newRow["Order"] = rows.Length.ToString();
			else
				newRow["Order"] = "0";
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,"add row to table");
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,newRow["Description"].ToString());
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,newRow["Program"].ToString());
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,newRow["Parameters"].ToString());
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,newRow["Order"].ToString());
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,newRow["Synchronous"].ToString());
			// The sort below moves the new row only if some existing Order is higher. After
			// changeRow has left Orders 0,5, the new row gets "2" and lands between them.
			iTable.Rows.Add(newRow);

			BaseDataTable tab = iTable.Clone();
			rows=iTable.Select("");
			Array.Sort(rows, compareOrder);

			tab.ImportFromDataRows(rows);
			iTable.Clear();

			rows = tab.Select("");
			iTable.ImportFromDataRows(rows);
			// All rows are left Unchanged before the file is written, so the saved state matches
			// the table.
			mDS.AcceptChanges();
			save();
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"End addRow");
		}
		private void changeRow (BaseDataTable iTable, int iIndex, string iDescription,string iProgram, string iParameters, string iOrder)
		{
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"Start changeRow");
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_DEBUG,"table row count "+(iTable.Rows.Count));
			// An index past the end leaves the table unchanged.
			if (iIndex >= iTable.Rows.Count)
				return;
			// The index addresses Rows by position. A negative iIndex passes the check above and
			// throws here, which ChangeRow logs.
			DataRow srcRow = iTable.Rows[iIndex];
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,"before change");
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,srcRow["Description"].ToString());
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,srcRow["Program"].ToString());
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,srcRow["Parameters"].ToString());
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,srcRow["Order"].ToString());
			srcRow["Description"] = iDescription;
			srcRow["Program"] = iProgram;
			srcRow["Parameters"] = iParameters;
			// The caller's Order is stored as given and is not renumbered, so equal or skipped
			// values can remain until a delete renumbers them.
			srcRow["Order"] = iOrder;
			srcRow["Synchronous"] = false.ToString();
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,"after change");
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,srcRow["Description"].ToString());
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,srcRow["Program"].ToString());
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,srcRow["Parameters"].ToString());
			DebugLogger.SLogSuppLine(this,DebugLogger.DBGLEVEL_DEBUG,srcRow["Order"].ToString());
			// This first commit applies the edit to srcRow before the rows are copied out for
			// sorting.
			mDS.AcceptChanges();

			// The table is re-sorted so row positions follow the changed Order before saving.
			BaseDataTable tab = iTable.Clone();
			DataRow[] rows;
			rows=iTable.Select("");
			// Ties are broken by current position. If the row at index 2 is given Order "0" while
			// the row at index 0 also has "0", the row at index 0 stays first.
			Array.Sort(rows, compareOrder);

			tab.ImportFromDataRows(rows);
			iTable.Clear();

			rows = tab.Select("");
			iTable.ImportFromDataRows(rows);
			mDS.AcceptChanges();
			save();
			DebugLogger.SLogLine(this,DebugLogger.DBGLEVEL_VERBOSE,"End changeRow");
		}
		/// <summary>
		/// A numeric comparison is used only when both Order values parse as int. Otherwise
		/// string.Compare compares them as text, so "x" against "3" is decided alphabetically.
		/// Array.Sort does not keep equal items in their original order, so equal values fall back
		/// to each row's position, which keeps the earlier row first.
		/// </summary>
		private static int compareOrder(DataRow a, DataRow b)
		{
			int na, nb;
			int c;
			if (int.TryParse(a["Order"].ToString(), out na) && int.TryParse(b["Order"].ToString(), out nb))
				c = na.CompareTo(nb);
			else
				c = string.Compare(a["Order"].ToString(), b["Order"].ToString());
			if (c != 0)
				return c;
			// All rows handed to the sort come from one Select on one table, so their positions in
			// that table can be compared.
			return a.Table.Rows.IndexOf(a).CompareTo(b.Table.Rows.IndexOf(b));
		}
	}
}
