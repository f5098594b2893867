/*
 * Holds request parameters as label/value rows in one two-column table inside a DataSet, and
 * persists them as XML through an EncryptFileStream. CreateDataSet must be called before any other
 * method. The public methods swallow every exception and report failure only as false, null or
 * nothing. After a failed CreateDataSet, later sets therefore do nothing and SaveFile returns
 * null.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using VeltaLio;

namespace ThruputAssembly
{
	public class ThruputParams
	{
		string mXMLFile;
		protected DataSet mDS;
		private BaseDataTable mMainDT;
		
		private string[] MainDTColumnNames = new string[] { "Label", "Value" };

		public ThruputParams()     {
		}  
		
		public void CreateDataSet()
		{
			try
			{
				createDataSet();
			}
			catch 
			{
				// On failure both members are reset, so no half-built table remains.
				if (mDS != null)
					mDS = null;
				if (mMainDT != null)
					mMainDT = null;
		
			}
		}
		
		public bool LoadFile( string iFilePath )
		{
			try
			{
				return loadFile( iFilePath );
			}
			catch
			{}
			return false;
		}
		
		public string SaveFile( string iDataPath )
		{
			try
			{
				return saveFile( iDataPath );
			}
			catch
			{}
			return null;
		
		}
		
		public string GetParamValue( string iLabel )
		{
			try
			{
				return getParamValue( iLabel );
			}
			catch
			{}
			return null;
		}
		
		public void SetParamValue( string iLabel, string iValue )
		{
			try
			{
				setParamValue( iLabel, iValue );
			}
			catch
			{}
		}
		
		protected void createDataSet()
		{
			mDS = new DataSet("ThruputParamsDS");

			mMainDT = new BaseDataTable( false, "ThruputParamsDT", this.MainDTColumnNames );

			mDS.Tables.Add( mMainDT );
		}

 		protected bool loadFile(string iFilePath)
		{
			if ( File.Exists( iFilePath ) )
			{
				readXMLEncrypted(iFilePath);
				return true;
			}
			return false;
		}
		
		protected string saveFile( string iDataPath )
		{
			mXMLFile = createNewFile( iDataPath );
			
			writeXMLEncrypted( mXMLFile );

			return mXMLFile;
		}
		
		protected void writeXMLEncrypted( string iFile )
		{
			// The old file is deleted first because OpenOrCreate does not truncate, so a shorter
			// new document would otherwise leave trailing bytes of the old one.
			if (File.Exists( iFile ))
			{
				File.Delete( iFile );
			}
			
			EncryptFileStream efs = new EncryptFileStream( iFile, FileMode.OpenOrCreate, FileAccess.Write );
						
			XmlTextWriter output = new XmlTextWriter(efs, null);

			// IgnoreSchema writes only the rows, without an inline schema.
			mDS.WriteXml( output, XmlWriteMode.IgnoreSchema );
		
			efs.Close();
		}
		
		protected void readXMLEncrypted( string iFile )
		{
			EncryptFileStream efs = new EncryptFileStream( iFile, FileMode.Open, FileAccess.Read );
		
			XmlTextReader input = new XmlTextReader( efs );

			mDS.ReadXml( input );

			efs.Close();
		}

		protected string getParamValue(string iLabel)
		{
			// Single quotes are doubled for the Select filter, so the label a'b becomes Label =
			// 'a''b'; a null label is matched as the empty label.
			string tFilter = "Label = '" + ( iLabel ?? "" ).Replace( "'", "''" ) + "'";
			DataRow[] tRA = mMainDT.Select( tFilter );
			if ( tRA.Length == 0 )
			{
				return null;
			}
			
			// Only the first match is read; setParamValue keeps labels unique by updating an
			// existing row instead of adding another.
			return (string)tRA[0]["Value"];
		}
		
		protected void setParamValue(string iLabel, string iValue)
		{
			string tFilter = "Label = '" + ( iLabel ?? "" ).Replace( "'", "''" ) + "'";
			DataRow[] tRA = mMainDT.Select( tFilter );

			if ( tRA.Length == 0 )
			{
				DataRow tDR = mMainDT.NewRow();
				// Indexes 0 and 1 follow MainDTColumnNames: Label, then Value.
				tDR[0] = iLabel;
				tDR[1] = iValue;
				mMainDT.Rows.Add( tDR );
			}
			else
			{
				tRA[0]["Value"] = iValue;
			}
			// Every set ends by marking all rows as unchanged.
			mDS.AcceptChanges();
		}
		
		private string createNewFile( string iPath )
		{
			System.DateTime tNow = System.DateTime.Now;
			// The name carries the time down to 100 ns, e.g. TP202401050930071234567.xml, so two
			// saves in a row (the quality upload and the auto update after a connect) differ.
			string tFileName = iPath + "\\TP"
			+ tNow.Year.ToString( "0000" ) 
			+ tNow.Month.ToString( "00" ) 
			+ tNow.Day.ToString( "00" ) 
			+ tNow.Hour.ToString( "00" )
			+ tNow.Minute.ToString( "00" )
			+ tNow.Second.ToString( "00" )
			+ tNow.ToString( "fffffff" )
			+ ".xml";

			return tFileName;
		}
	}
}
