using System;
using System.Data;

namespace VeltaLio
{
	/// <summary>
	/// Summary description for BaseDataTable.
	/// </summary>
	public class BaseDataTable : DataTable
	{
		public BaseDataTable()
			:base()
		{
		}

		public BaseDataTable(string iName): base (iName)
		{
		}

		/// <summary>
		/// For index tables the first two columns are int and the rest string, so at least two
		/// names are needed.
		/// </summary>
		public BaseDataTable(bool	iIsIndexType,
							 string	iName,
							 string[] iColumnNames ): base (iName)
		{
			if (! iIsIndexType)
			{
				foreach (string columnName in iColumnNames)
				{
					Columns.Add(new DataColumn(columnName, typeof(string)));
				}
			}
			else
			{
				Columns.Add(new DataColumn(iColumnNames[0], typeof(int)));
				Columns.Add(new DataColumn(iColumnNames[1], typeof(int)));
				for (int i = 2; i < iColumnNames.Length; ++ i)
				{
					Columns.Add(new DataColumn(iColumnNames[i], typeof(string)));
				}
			}
		}

		/// <summary>
		/// Creates a copy of the table structure
		/// </summary>
		public new BaseDataTable Clone()
		{
			// The structure is copied with no rows; the cast relies on DataTable.Clone building
			// this same type.
			return base.Clone() as BaseDataTable;
		}

		/// <summary>
		/// Returns an array of Data Row that match the filterExpression 
		/// parameter and only returns Rows with unique fields equal to
		/// uniqueColumn.  
		/// </summary>
		public DataRow[] SelectDistinct(string filterExpression, 
			string uniqueColumn)
		{
			BaseDataTable uniqueBaseDataTable = this.Clone();

			// Rows are taken in filter order and the first row for each value wins.
			foreach (DataRow dr in this.Select(filterExpression))
			{
				uniqueBaseDataTable.ImportRowUnique(dr, uniqueColumn);
			}
			// An empty filter returns every row of the deduplicated copy.
			return uniqueBaseDataTable.Select("");
		}

		/// <summary>
		/// Returns an array of Data Row that match the filterExpression 
		/// parameter and only returns Rows with unique fields equal to
		/// uniqueColumn.  Also sorts the returned Column to the sort parameter.
		/// </summary>
		public DataRow[] SelectDistinct(string filterExpression, 
			string uniqueColumn,
			string sort)
		{
			BaseDataTable uniqueBaseDataTable = this.Clone();
			foreach (DataRow dr in this.Select(filterExpression, sort))
			{
				uniqueBaseDataTable.ImportRowUnique(dr, uniqueColumn);
			}
			return uniqueBaseDataTable.Select("");
		}

		/// <summary>
		/// sorts the returned Column to the sort parameter.
		/// </summary>
		public DataRow[] Sort(string sort)
		{			
			return this.Select("", sort);
		}

		public void ImportRowUnique(DataRow iDR, string uniqueColumnName)
		{
			// Single quotes are doubled so the value stays a valid filter literal, e.g. O'Neil
			// becomes 'O''Neil'.
			string query = uniqueColumnName + " = '" + Convert.ToString(iDR[uniqueColumnName]).Replace("'", "''") + "'";
			if (this.Select(query).Length == 0)
				this.ImportRow(iDR);
		}

		public void ImportFromDataRows(DataRow[] iRows)
		{
			// Existing rows are removed before the given rows are imported.
			this.Clear();
           foreach (DataRow row in iRows)
				this.ImportRow(row);
		}

		public DataTable ConvertToDataTable(DataRow[] iRows)
		{
			BaseDataTable newBaseDataTable = this.Clone();
			foreach (DataRow row in iRows)
				newBaseDataTable.ImportRow(row);
			return newBaseDataTable;
		}
	}
}
