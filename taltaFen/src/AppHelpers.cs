/*
 * Holds process-wide settings and helpers in static state. LoadUiConfigParams reads the install
 * location and the key=value lines of uiconfig.ini into static fields. GetPrivateProfileString and
 * the directory getters then read those fields, so the loader has to run first. The Support, Data,
 * Help and Images folders all nest under the install path. The class also wraps message boxes that
 * take their titles from resources, and turns user-detail strings into Base64 text encrypted with
 * a device-derived key, and back.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Reflection;
using System.IO;
using VeltaLio;
using System.Resources;


namespace taltaFen
{
    public class AppHelpers
    {
        private static string theSupportDir = "Support";
        private static string theDataDir = "Data";
        private static string theHelpDir = "Help";
        private static string theImageDir = "Images";
        //Added for .ini and branding changes
        const string FILE_NAME = "uiconfig.ini";

		/// <summary>
		/// Cached config values. Each stays null until LoadUiConfigParams runs, and a key missing
		/// from the file is cached as the empty string.
		/// </summary>
		private static string strProductName;
		private static string strAbbrCompanyName;
		private static string strDefInstallPath;
		private static string strAppName;
		private static string striPassHomeUrl;
        private static string strCustomerBrand;
        private static string strPartnerBrand;
		public AppHelpers()
		{
		}

		/// <summary>
		/// Throws AppExceptions when the file is absent or completely empty. A file with only some
		/// of the keys still loads, and the missing ones become empty strings.
		/// </summary>
		public static void LoadUiConfigParams()
		{
			strDefInstallPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// GetCallingAssembly names whichever assembly invoked this method, so the app name
			// depends on the caller.
			strAppName		  = Path.GetFileNameWithoutExtension(Assembly.GetCallingAssembly().GetName().CodeBase);

			string strFileLoc = strDefInstallPath +	"\\Support\\Data\\"+FILE_NAME;
			if(File.Exists(strFileLoc))
			{
				using(StreamReader sr = File.OpenText(strFileLoc))
				{
					string inputStr = sr.ReadToEnd();
					if(inputStr != "")
					{
						strProductName		  = FindValue("ProductName",ref inputStr);
						strAbbrCompanyName	  = FindValue("AbbrCompanyName", ref inputStr);
						striPassHomeUrl		  = FindValue("sydeTixHomeUrl", ref inputStr);
                        strCustomerBrand      = FindValue("CustomerBrand", ref inputStr);
                        strPartnerBrand       = FindValue("PartnerBrand", ref inputStr);
					}
					else
					{
						sr.Close();
						throw new VeltaLio.AppExceptions("taltaFen","Failed to read uiconfig.ini");
					}
					//Close the stream, since we have already read the contents from the file
					sr.Close();
				}
			}
			else
				throw new VeltaLio.AppExceptions("taltaFen","Failed to read uiconfig.ini");
		}

		/// <summary>
		/// Returns the text between the first '=' that follows the first case-insensitive match of
		/// key and the next CR, LF or NUL. For "ProductName=Foo\r\n", first is 0, second is 11 and
		/// end is 15, so the length is 15-11-1=3, giving "Foo". An empty value, a missing '=' or no
		/// line break after the value all yield "".
		/// </summary>
		private static string FindValue(string key, ref string input)
		{
			int first = input.IndexOf(key,StringComparison.CurrentCultureIgnoreCase);
			if(first >= 0)
			{
				int second = input.IndexOf("=", first );

				if(second >= 0)
				{
					// Find the carriage return & line feed
					int end  = input.IndexOfAny(new char[]{'\n','\r','\0'},second);
					// Check that valid first & last characters exist
					if((end >= 0 ) && ((end - second - 1) >= 1))
						return input.Substring(second+1, end - second - 1);
				}
			}
			return "";
		}

		/// <summary>
		/// strSection is ignored, and only the fixed keys below are recognised. An unknown key or a
		/// cached empty string returns strDefault. A field that was never loaded is null, which
		/// does not equal "", so null is returned instead of the default.
		/// </summary>
		public static string GetPrivateProfileString(string strSection, string strKey, string strDefault)
		{
			string strReturn = "";

			switch (strKey)
			{
				case "ProductName"    : strReturn = strProductName;
					break;
				case "AbbrCompanyName": strReturn = strAbbrCompanyName;
					break;
				case "DefInstallPath" : strReturn = strDefInstallPath;
					break;
				case "AppName"		  : strReturn = strAppName;
					break;
				case "sydeTixHomeUrl"	  : strReturn = striPassHomeUrl;
					break;
                case "CustomerBrand": strReturn = strCustomerBrand;
                    break;
                case "PartnerBrand": strReturn = strPartnerBrand;
                    break;
				default               : break;
			}

			if(strReturn == "")
				return strDefault;
			else
				return strReturn;
		}

		public static string GetInstallDir()
		{
			return strDefInstallPath;
		}

        /// <summary>
        /// The Data, Help and Images getters all nest under this Support folder.
        /// </summary>
        public static string GetSupportDir()
        {
            return FileHelpers.AppendPath(GetInstallDir(),theSupportDir);
        }

		public static string GetDataDir()
		{
			return FileHelpers.AppendPath(GetSupportDir(),theDataDir);
		}

		public static string GetHelpDir()
		{
			return FileHelpers.AppendPath(GetSupportDir(),theHelpDir);
		}

		public static string GetImageDir()
		{
			return FileHelpers.AppendPath(GetSupportDir(),theImageDir);
		}

		public static string GetAppVersion()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		public static string GetAppGUID()
		{
			return "{B1C29A20-2C65-11D9-9669-0800200C9A66}";
		}

		/// <summary>
		/// Only tests whether the package file exists at this fixed path; it is not opened or
		/// validated.
		/// </summary>
		public static bool NewSoftwareReady()
		{
			if(File.Exists(@"\Temp\sydeTixConnect.cab"))
				return true;
			else
				return false;
		}
		public static void FatalAppMessageBox(string iTitle,string iContent)
		{
			MessageBox.Show(iContent,iTitle,MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}

		public static void ErrorAppMessageBox(string iContent)
		{
			MessageBox.Show(iContent,ResWrapper.GetString("E0000.NonFatalError"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Null or empty text shows nothing, as in the Internal and Info variants. Info differs
		/// from the other two only by using the asterisk icon.
		/// </summary>
		public static void ExternalAppMessageBox(string iContent)
		{
			if ((iContent != null) && (iContent != ""))
			MessageBox.Show(iContent,ResWrapper.GetString("00000.MessageTitle"),MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);

		}

		public static void InternalAppMessageBox(string iContent)
		{
			if ((iContent != null) && (iContent != ""))
 			MessageBox.Show(iContent,ResWrapper.GetString("00000.MessageTitle"),MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
		}

		public static void InfoAppMessageBox(string iContent)
		{
			if ((iContent != null) && (iContent != ""))
				MessageBox.Show(iContent,ResWrapper.GetString("00000.MessageTitle"),MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
		}
        /// <summary>
        /// Reverses Encryptdetails: the ASCII text is Base64-decoded and then decrypted with a
        /// fixed prefix joined to the device ID. Empty input, or a decode result of 0, returns "".
        /// Any exception is logged, and because lbDecrypted is still the empty array, the method
        /// then returns "".
        /// </summary>
        public static string Decryptdetails(string sUserDetails)
        {
            if (sUserDetails == "") return ("");

            byte[] lbDecrypted = new byte[0];
            ASCIIEncoding lAE = new ASCIIEncoding();
            Base64 lBase64 = new Base64();
            byte[] DecodedData = new byte[0];
            try
            {
                // generate the key from the device ID to decrypt the user-detail string
                string lKey = "KEY_PREFIX_PLACEHOLDER" + Crypto.GetDeviceID();
                Byte[] lEncodedInput = lAE.GetBytes(sUserDetails);
                if (0 == lBase64.base64Decode(lEncodedInput, lEncodedInput.Length, ref DecodedData))
                    return ("");
                lbDecrypted = Crypto.Decrypt(DecodedData, lKey);
            }
            catch (Exception e)
            {
                DebugLogger.SLogLine(null, LogEntryType.Error, "Caught Exception in sydeTixData getUserDetails" + e.Message);
            }

            return lAE.GetString(lbDecrypted, 0, lbDecrypted.Length);
        }

        /// <summary>
        /// Uses the same device-derived key as Decryptdetails, then Base64-encodes the result and
        /// returns it as ASCII text. A non-positive encode result returns "". An exception inside
        /// the try is logged, and whatever EncodedData holds is returned. The key is built outside
        /// the try, so an exception there reaches the caller.
        /// </summary>
        public static string Encryptdetails(string sUserDetails)
        {
            if (sUserDetails == "")
                return ("");
            ASCIIEncoding lAE = new ASCIIEncoding();
            Base64 lBase64 = new Base64();
            byte[] ResultData, EncodedData;
            EncodedData = new byte[0];
            string lKey = "KEY_PREFIX_PLACEHOLDER" + Crypto.GetDeviceID();
            try
            {
                // generate the key from the device ID to encrypt the user-detail string
                ResultData = Crypto.Encrypt(lAE.GetBytes(sUserDetails), lKey);
                
                if (lBase64.base64Encode(ResultData, ResultData.Length, ref EncodedData) <= 0)
                    return ("");
                else
                {
                    return lAE.GetString(EncodedData, 0, EncodedData.Length);
                }
            }
            catch (Exception e)
            {
                DebugLogger.SLogLine(null, LogEntryType.Error, "Caught Exception in sydeTixData setUserDetails" + e.Message);
            }

            return lAE.GetString(EncodedData, 0, EncodedData.Length);
        }
    }
}
