/*
 * Keeps label and value preferences in one table that is persisted to an encrypted XML file after
 * every change. When no file exists, load stores a new GUID under "Install.UniqueID", which also
 * creates the file. The values for "UserName" and "UserPassword" are encrypted with a key that
 * includes the device ID and Base64-encoded before storage, and decrypted again on read.
 */
using System;
using System.IO;
using System.Data;
using taltaFen;	//for decrypt password
using System.Text;	//for decrypt password
using VeltaLio;

namespace soldeTec
{
	public class UserPrefs : sydeTixDataSetBase
	{
		/// <summary>
		/// SetUserPrefValue writes new rows by position, so Label must stay at 0 and Value at 1.
		/// </summary>
		private string[] MainDTColumnNames = {"Label", "Value"}; 
		private BaseDataTable mMainDT; // main table

		/// <summary>
		/// The empty text path means this store has no flat file, only the XML file.
		/// </summary>
		private string mSydeTixTxtFile = "";
		private string mSydeTixXMLFile = "userpref.xml";

		public UserPrefs()
		{
			SetFilePaths(mSydeTixTxtFile, mSydeTixXMLFile); // no txt file ...
		}

		// create a new empty dataset
		protected override bool createDataSet()
		{
			DebugLogger.SLogLine(this, 1, "Start createDataSet");

			mDS = new DataSet("UserPrefsDS");

			mMainDT = new BaseDataTable(false, "UserPrefsDT", MainDTColumnNames);
			mDS.Tables.Add(mMainDT);

			DebugLogger.SLogLine(this, 1, "End createDataSet");
			return true;
		}

		protected override bool load(bool iMustExist)
		{
			DebugLogger.SLogLine(this, 1, "Start Load");

			// An existing file is read as is; the unique ID is generated only when the file is
			// absent.
			if(System.IO.File.Exists(this.mXFile))
			{
				DebugLogger.SLogLine(this, 5, "Read xml");
				readXMLEncrypted(this.mXFile);
				DebugLogger.SLogLine(this, 1, "End Load");
				return true;
			}
			else
			{
				// xml does not (yet) exist => create a new empty dataset

				SetUserPrefValue("Install.UniqueID", Guid.NewGuid().ToString() );

				DebugLogger.SLogLine(this, 5, "Write xml");
				writeXMLEncrypted(mXFile);
				DebugLogger.SLogLine(this, 1, "End Load");
				return true;
			}
		}
	
		// methodes

		public string GetUserPrefValue(string iLabel, string iDefault)
		{
			DebugLogger.SLogLine(this, 1, "Start GetUserPrefValue");

			string sFindExpression = "Label = '" + iLabel + "'";
			DataRow[] aFindedRows = mMainDT.Select(sFindExpression);

			// An unknown label stores its default, which also writes the file. Later calls then
			// return that stored value even if they pass a different default.
			if(aFindedRows.Length==0)
			{
				// ?? does not exist yet -> create it (with default value) and return default value
				SetUserPrefValue(iLabel, iDefault);
				return iDefault;

			}
			else
			{
				if(iLabel == "UserPassword" || iLabel == "UserName")
				{
					String sReturn = aFindedRows[0]["Value"] as string;
					// An empty stored credential is returned as "" without decryption; a value
					// that fails to decode or decrypt also comes back as "".
					if(sReturn != "")
					{
						return Decryptuserdetails(sReturn);//decrypt stored value before returning it
					}
				}
				// If the Value cell holds DBNull, "as string" yields null.
				return aFindedRows[0]["Value"] as string;
			}
		}

		public void SetUserPrefValue(string iLabel, string iValue)
		{
			DebugLogger.SLogLine(this, 1, "Start SetUserPrefValue");

			string sFindExpression = "Label = '" + iLabel + "'";
			DataRow[] aFindedRows = mMainDT.Select(sFindExpression);

			// If several rows share a label, only the first found is updated.
			if(aFindedRows.Length==0)
			{
				// not found => add a new row

				DataRow tNewDR = mMainDT.NewRow();

				tNewDR[0] = iLabel;
				// Both the add and update paths encrypt these two labels, so stored credentials
				// are never kept as plain text.
				if(iLabel == "UserPassword" || iLabel == "UserName")
				{
					tNewDR[1] = Encryptuserdetails(iValue);
				}
				else
				{
					tNewDR[1] = iValue;
				}

				mMainDT.Rows.Add(tNewDR);
			}
			else
			{
				// a row was found
				if(iLabel == "UserPassword" || iLabel == "UserName")
				{
					aFindedRows[0]["Value"] = Encryptuserdetails(iValue);
				}
				else
				{
					aFindedRows[0]["Value"] = iValue;
				}
			}

			mDS.AcceptChanges();

			// The whole file is rewritten on every call, even when the value is unchanged.
			writeXMLEncrypted(this.mXFile);
			DebugLogger.SLogLine(this, 1, "End SetUserPrefValue");
		}

		internal String Encryptuserdetails(String sUserDetails)
		{
			String sCipherText = "";
			ASCIIEncoding textConverter = new ASCIIEncoding();
			Base64 base64 = new Base64();
			byte[] encryptedString;
			byte[] outBuf = new byte[0];
			// Decryptuserdetails builds the same key from the same parts; both sides must match
			// for stored values to decrypt.
			string sKEY = "<key-prefix>" + taltaFen.Crypto.GetDeviceID();
			try
			{
				// ASCIIEncoding turns any non-ASCII character into '?' before encryption.
				encryptedString = Crypto.Encrypt(textConverter.GetBytes(sUserDetails),sKEY);
				// A zero result from the Base64 encoder is taken as failure and gives an empty
				// string.
				if(base64.base64Encode(encryptedString, encryptedString.Length, ref outBuf) > 0)
				{
					sCipherText = textConverter.GetString(outBuf, 0, outBuf.Length);
				}
				else
				{
					sCipherText = "";
				}
			}
			catch (Exception e)
			{
				DebugLogger.SLogLine(this, 1, "Caught Exception in sydeTixData setUserDetails" + e.Message);
				// On an exception this returns whatever outBuf holds, which is empty unless
				// encoding had already filled it.
				sCipherText = textConverter.GetString(outBuf,0, outBuf.Length);
			}
			return sCipherText;
		}

		internal String Decryptuserdetails(String sUserDetails)
		{
			byte[] outBuf = new byte[0];
			ASCIIEncoding textConverter = new ASCIIEncoding();
			Base64 base64 = new Base64();
			byte[] inBuf=new byte[0]; ;
			
			try
			{
				string sKEY = "<key-prefix>" + taltaFen.Crypto.GetDeviceID();

				byte[] inbuff = textConverter.GetBytes(sUserDetails);

				// A zero result from Base64 decoding means invalid input, and "" is returned
				// without attempting decryption.
				if(0 == base64.base64Decode(inbuff, inbuff.Length, ref inBuf))
				{
					return "";
				}

				outBuf = Crypto.Decrypt(inBuf,sKEY);
			}
			catch (Exception e)
			{
				DebugLogger.SLogLine(this, 1, "Caught Exception in sydeTixData getUserDetails" + e.Message);
				return "";
			}

			// The decrypted bytes are read back as ASCII, matching the encoding used in
			// Encryptuserdetails.
			return textConverter.GetString(outBuf, 0, outBuf.Length);

		}
		

	}
}
