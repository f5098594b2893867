/*
 * Base for table-backed data stores. A subclass builds mDS in createDataSet, fills it in load and
 * writes it in save. The public CreateDataSet, Load, Save and Clear wrap those hooks and log any
 * exception, and all but Clear return false on one. The hooks here do nothing, and all but clear
 * report failure, so CreateDataSet must run before Load for mDS to exist. It also offers
 * comment-skipping line readers, escaping for filters and stored text, and a one-row version
 * table.
 */
using System;
using System.Data;
using System.Xml;
using System.IO;
using VeltaLio;
using taltaFen;

namespace soldeTec
{
	public abstract class sydeTixDataSetBase
	{
		protected DataSet mDS;
		private DataTable mVersionDT;
		protected string mAFile;
		protected string mXFile;

		//constructor
		public sydeTixDataSetBase()
		{
		}
		//================================================================
		//												Functions
		//================================================================
		protected string ReadSydeTixLine(TextReader tr)
		{
			// Skips blank lines and lines whose first character is '#', returning the next other
			// line, or null at end of input. The overloads differ only in reader type and in
			// counting lines.
			string	line;
			char[] commentChars = new char[1]{'#'};

			do
			{
				line = tr.ReadLine();
			}
			while (line != null &&
				(line == "" || line.IndexOfAny(commentChars) == 0));

			return line;
		}
		//--------------------------------------------
		protected string ReadSydeTixLine(TextReader tr, out int oLinesRead)
		{
			string	line;
			// Counts every physical line consumed: skipped lines, the returned one, and the final
			// read that hit end of input. Example: "#x", "", "data" returns "data" with a count of
			// 3.
			oLinesRead = 0;
			char[] commentChars = new char[1]{'#'};

			do
			{
				line = tr.ReadLine();
				oLinesRead++;
			}
			while (line != null &&
				(line == "" || line.IndexOfAny(commentChars) == 0));

			return line;
		}
		//--------------------------------------------
		protected string ReadSydeTixLine(sydeTixFileEncryptReader tr)
		{
			string	line;
			char[] commentChars = new char[1]{'#'};

			do
			{
				line = tr.ReadLine();
			}
			while (line != null &&
				(line == "" || line.IndexOfAny(commentChars) == 0));

			return line;
		}
		//--------------------------------------------
		protected string ReadSydeTixLine(sydeTixFileEncryptReader tr, out int oLinesRead)
		{
			string	line;
			oLinesRead = 0;
			char[] commentChars = new char[1]{'#'};

			do
			{
				line = tr.ReadLine();
				oLinesRead++;
			}
			while (line != null &&
				(line == "" || line.IndexOfAny(commentChars) == 0));

			return line;
		}
		//--------------------------------------------
		protected string EscapeString(string iString)
		{
			string newstring = iString;
			// Collapses a run of three double quotes into one and replaces each apostrophe with
			// /U0027. UnEscapeString reverses only the apostrophe, so "it's" becomes "it/U0027s"
			// and back again.
			newstring = newstring.Replace("\"\"\"", "\"");
			newstring = newstring.Replace("'", "/U0027");
			return newstring;
		}
		//--------------------------------------------
		protected string UnEscapeString(string iString)
		{
			return iString.Replace("/U0027", "'");
		}
		//--------------------------------------------
		protected string EscapeFilterValue(string iValue)
		{
			// Doubles apostrophes so the value can sit inside a quoted Select filter: O'Neil
			// becomes O''Neil. A null passes through, and once concatenated into a filter it
			// matches the empty string.
			if (iValue == null)
				return null;
			return iValue.Replace("'", "''");
		}
		//--------------------------------------------
		protected void SetFilePaths(string iFileAName, string iFileXName)
		{
			mAFile = FileHelpers.AppendPath(sydeTixData.msDataPath, iFileAName);
			mXFile = FileHelpers.AppendPath(sydeTixData.msDataPath, iFileXName);
		}
		//--------------------------------------------
		protected void CreateVersionTable()
		{
			DebugLogger.SLogLine(this, 5, "Start CreateVersionTable");
			// Needs mDS to exist already. SetVersion and GetVersion depend on this table, and in
			// these files only NNL creates it.
			mVersionDT = new DataTable("VersionDT");
            mVersionDT.Columns.Add(new DataColumn("Version", typeof(string)));

			mDS.Tables.Add(mVersionDT);

			DebugLogger.SLogLine(this, 5, "End CreateVersionTable");
		}
		//--------------------------------------------
		protected void SetVersion(string iString)
		{
			DebugLogger.SLogLine(this, 5, "Start SetVersion");

			if(iString != null)
			{
				DataRow	newrow = mVersionDT.NewRow();

				// Takes the second space-separated word, so "Version 2.1" stores "2.1". A line
				// with no space stores "0". A null line adds no row.
				string[] words = System.Text.RegularExpressions.Regex.Split(iString, @" \s*");
				if(words.Length > 1)
					newrow[0] = words[1];
				else
					newrow[0] = "0";

				mVersionDT.Rows.Add(newrow);
				mDS.AcceptChanges();
			}

			DebugLogger.SLogLine(this, 5, "End SetVersion");
		}
		//--------------------------------------------
		public string GetVersion()
		{
			// Returns the first row's version, or "0" when none has been set.
			return mVersionDT.Rows.Count > 0 ? (string)mVersionDT.Rows[0][0] : "0";
		}
		//--------------------------------------------
		protected virtual void IndexTxtFile(string iPath)
		{
		}
		//--------------------------------------------
		public bool CreateDataSet()
		{
			try
			{
				return createDataSet();
			}
			catch (Exception ee)
			{
				DebugLogger.SLogLine(this, 0,"CreateDataSet E0001");
				DebugLogger.SLogSuppLine(this, 0, ee.Message);
				return false;
			}
		}
		//--------------------------------------------
		protected virtual bool createDataSet()
		{
			return false;
		}
		//--------------------------------------------
		public bool Load(bool iMustExist)
		{
			try
			{
				return load(iMustExist);
			}
			catch (Exception ee)
			{
				DebugLogger.SLogLine(this, 0,"Load E0001");
				DebugLogger.SLogSuppLine(this, 0, ee.Message);
				return false;
			}
		}
		//--------------------------------------------
		protected virtual bool load(bool iMustExist)
		{
			return false;
		}
		//--------------------------------------------
		public bool Save()
		{
			try
			{
				return save();
			}
			catch (Exception ee)
			{
				DebugLogger.SLogLine(this, 0,"Save E0001");
				DebugLogger.SLogSuppLine(this, 0, ee.Message);
				return false;
			}
		}
		//--------------------------------------------
		protected virtual bool save()
		{
			return false;
		}
		//--------------------------------------------
		public void Clear()
		{
			try
			{
				clear();
			}
			catch (Exception ee)
			{
				DebugLogger.SLogLine(this, 0,"Clear E0001");
				DebugLogger.SLogSuppLine(this, 0, ee.Message);
			}
		}
		//--------------------------------------------
		protected virtual void clear()
		{
		}
		//--------------------------------------------
		protected void writeXMLEncrypted(string iFile)
		{
			// The old file is deleted first. Data is written without schema, so reading it back
			// relies on the tables that createDataSet defined.
			if(File.Exists(iFile))
				File.Delete(iFile);
			EncryptFileStream sw = new EncryptFileStream(iFile, FileMode.OpenOrCreate, FileAccess.Write);
			XmlTextWriter xw = new XmlTextWriter(sw, null);

			mDS.WriteXml(xw, XmlWriteMode.IgnoreSchema);
			sw.Close();
		}
		//--------------------------------------------
		protected void readXMLEncrypted(string iFile)
		{
			// Rows are read into the existing mDS tables, so createDataSet must have run.
			EncryptFileStream sw = new EncryptFileStream(iFile, FileMode.Open, FileAccess.Read);
			XmlTextReader xr = new XmlTextReader(sw);

			mDS.ReadXml(xr);
			sw.Close();
		}
	} // sydeTixDataSetBase class
}
