/*
 * Stores label and value settings in a two-column table. The settings come either from a plain
 * text file of label=value lines or from an encrypted XML copy of it. createDataSet must run
 * before load, because load fills the table that createDataSet builds. GetConfigValue and
 * GetConfigList look labels up. SetConfigValue changes a label that already exists and then
 * rewrites the encrypted file.
 */
using System;
using System.Data;
using System.Collections;
using System.IO;
using System.Text;
using VeltaLio;
using taltaFen;

namespace soldeTec
{
	public class ConfigIni : sydeTixDataSetBase
	{
		//===========================================================
		//						Variables
		//===========================================================
		private BaseDataTable	mMainDT;

		// fields
		private	string mSydeTixTxtFile = "config.ini";
		private	string mSydeTixXMLFile = "config.xml";

		//Column names
		private string[] MainDTColumnNames = {"Label", "Value" };
		
		//===========================================================
		//						Methods
		//===========================================================
		public ConfigIni() : base()
		{
			// Joins both file names to sydeTixData.msDataPath, giving the mAFile and mXFile paths
			// that load checks.
			SetFilePaths(mSydeTixTxtFile, mSydeTixXMLFile);
		}
		//--------------------------------------------
		protected override bool createDataSet()
		{
			DebugLogger.SLogLine(this, 1, "Start createDataSet");

			mDS = new DataSet("ConfigDS");
			// Columns are Label then Value, which readTxtFile fills by index 0 and 1.
			mMainDT = new BaseDataTable(false,
										"ConfigDT",
										MainDTColumnNames);
			mDS.Tables.Add(mMainDT);

			DebugLogger.SLogLine(this, 1, "End createDataSet");
			return true;
		}
		//--------------------------------------------
		protected override bool load(bool iMustExist)
		{
			DebugLogger.SLogLine(this, 1, "Start load");

			// The text file takes priority over the XML and is deleted only after its encrypted
			// copy is written, so a failed read or write leaves it in place for the next load.
			if (File.Exists(mAFile))
			{
				DebugLogger.SLogLine(this, 5,"00001");
				readTxtFile(mAFile);
				writeXMLEncrypted(mXFile);	// use default version
				File.Delete(mAFile);
				DebugLogger.SLogLine(this, 1, "End load");
				return true;
			}
			else if (File.Exists(mXFile))
			{
				DebugLogger.SLogLine(this, 5,"00002");
				readXMLEncrypted(mXFile); // use default version
				DebugLogger.SLogLine(this, 1, "End load");
				return true;
			}
			else if (iMustExist)
			{
				// Neither file exists, so a load that requires one fails.
				DebugLogger.SLogLine(this, 1, "End load");
				return false;
			}
			else
			{
				// An optional load with no file reports success and leaves the table empty.
				DebugLogger.SLogLine(this, 1, "End load");
				return true;
			}
		}
		//--------------------------------------------
		protected string readSydeTixConfigLine(TextReader tr)
		{
			string	line;
			// A line is skipped when it is empty or its first character is '#' or '['. A line with
			// leading spaces is kept. Returns null at end of input.
			char[] skipChars = new char[2]{'#', '['};

			do
			{
				line = tr.ReadLine();
			}
			while (line != null &&
				(line == "" || line.IndexOfAny(skipChars) == 0));

			return line;
		}
		//--------------------------------------------
		protected void readTxtFile(string iPath)
		{
			DebugLogger.SLogLine(this, 1, "Start readTxtFile");
			FileHelpers.MakeFileWritable(iPath);
			using (TextReader tr = new StreamReader(new FileStream(iPath, FileMode.Open),Encoding.ASCII))
			{
				string line = readSydeTixConfigLine(tr);

				while (line != null)
				{
					DataRow NewDR = mMainDT.NewRow();

					// Splits at the first '=', so "Path=a=b" gives label "Path" and value "a=b". A
					// kept line with no '=' makes Substring throw. Load catches that and returns
					// false, and the text file is then not deleted.
					int iIndex = line.IndexOf("=");

					NewDR[0] = line.Substring(0, iIndex);
					NewDR[1] = line.Substring(iIndex+1);
					mMainDT.Rows.Add(NewDR);
					
					line = readSydeTixConfigLine(tr);
				}
				tr.Close();
			}
			mDS.AcceptChanges();
			DebugLogger.SLogLine(this, 1, "End readTxtFile");
		}

		//--------------------------------------------
		public string GetConfigValue(string iLabel)
		{
			// Any lookup error is logged and reported as a missing label (null).
			try
			{
				return getConfigValue(iLabel);
			}
			catch (Exception ee)
			{
				DebugLogger.SLogLine(this, 0,"GetConfigValue E0001");
				DebugLogger.SLogSuppLine(this, 0, ee.Message);
				return null;
			}
		}
		//--------------------------------------------
		public void SetConfigValue(string iLabel, string iValue)
		{
			try
			{
				setConfigValue(iLabel, iValue);
			}
			catch (Exception ee)
			{
				DebugLogger.SLogLine(this, 0,"SetConfigValue E0001");
				DebugLogger.SLogSuppLine(this, 0, ee.Message);
			}
		}
		//--------------------------------------------
		public ArrayList GetConfigList(string iLabelBase)
		{
			ArrayList mStringAL = new ArrayList();

			// Tries labels iLabelBase0 to iLabelBase99 in order, skipping gaps. With only
			// "Server0" and "Server5" present, it returns a two-item list. No hits at all gives
			// null, not an empty list.
			for (int i=0; i<100; i++)
			{
				string tmpval = GetConfigValue(iLabelBase+i);
				if (tmpval != null)
				{
					mStringAL.Add(tmpval);
				}
			}

			if (mStringAL.Count == 0)
			{
				mStringAL = null;
				return null;
			}

			return mStringAL;
		}
		//--------------------------------------------
		protected string getConfigValue(string iLabel)
		{
			DebugLogger.SLogLine(this, 1, "Start getConfigValue");

			// Quotes in the label are doubled for the filter. With duplicate labels, the first row
			// found wins.
			string	selectstring = "Label = '" + EscapeFilterValue(iLabel) + "'";

			DataRow[] foundDRA;
			foundDRA = mMainDT.Select(selectstring);
			if (foundDRA.Length == 0)
			{
				DebugLogger.SLogLine(this, 1, "End getConfigValue (null)");
				return null;
			}

			DebugLogger.SLogLine(this, 1, "End getConfigValue");
			return (string)foundDRA[0]["Value"];
		}
		//--------------------------------------------
		protected void setConfigValue(string iLabel, string iValue)
		{
			DebugLogger.SLogLine(this, 1, "Start setConfigValue");

			string	selectstring = "Label = '" + EscapeFilterValue(iLabel) + "'";

			DataRow[] foundDRA;
			foundDRA = mMainDT.Select(selectstring);
			// An unknown label is ignored: no row is added and nothing is written.
			if (foundDRA.Length == 0)
			{
				DebugLogger.SLogLine(this, 1, "End setConfigValue (null)");
				return;
			}
			foundDRA[0]["Value"] = iValue;
			mDS.AcceptChanges();
			// Every successful set rewrites the whole encrypted file.
			writeXMLEncrypted(mXFile);	// use default version
			DebugLogger.SLogLine(this, 1, "End setConfigValue");
		}
	} // ConfigIni class
}
