/*
 * Builds the query strings used to request a data or software manifest from settings held in a
 * ThruputParams object. It also checks whether downloaded manifest text matches a set of manifest
 * rows. FormatManifestRequest picks one of two formatters by request type, and each formatter
 * reads its own "UpdateData." or "UpdateSW." keys. CompareManifests holds no state and compares
 * tab-separated lines against DataRow columns.
 */
using System;
using System.Data;

using ThruputAssembly;

using VeltaLio;

namespace ThruputApp
{
	public class ThruputAppHelper
	{
		public ThruputAppHelper()
		{
		}
		/// <summary>
		/// Only the exact string "data" selects the data manifest; any other value, including null,
		/// produces the software request.
		/// </summary>
		public static String FormatManifestRequest ( ThruputParams iParams,String iTypeRequest )
		{
			if (iTypeRequest == "data") {
				return formatManifestRequestData (iParams);
			}
			return formatManifestRequestSW (iParams);
		}
		protected static String formatManifestRequestData ( ThruputParams iParams )
		{
			String mediaAccessType = "";
			String countryCode = "";
			
			String tmp = "";
			tmp = iParams.GetParamValue ( "UpdateData.Hardware.Modem" );
			// Each hardware flag is parsed with Convert.ToBoolean, so a value other than "true" or
			// "false" throws FormatException, while a missing key is skipped. Selected types are
			// joined by commas in a fixed order: setting GSM and Wireless gives "gsm,wifi".
			if ((tmp != null) && Convert.ToBoolean ( tmp )) {
				if (mediaAccessType.Length > 0) { mediaAccessType += ","; }
				mediaAccessType += "modem";
			}
			tmp = iParams.GetParamValue ( "UpdateData.Hardware.GSM" );
			if ((tmp != null) && Convert.ToBoolean ( tmp )) {
				if (mediaAccessType.Length > 0) { mediaAccessType += ","; }
				mediaAccessType += "gsm";
			}
			tmp = iParams.GetParamValue ( "UpdateData.Hardware.PHS" );
			if ((tmp != null) && Convert.ToBoolean ( tmp )) {
				if (mediaAccessType.Length > 0) { mediaAccessType += ","; }
				mediaAccessType += "phs";
			}
			tmp = iParams.GetParamValue ( "UpdateData.Hardware.Wired" );
			if ((tmp != null) && Convert.ToBoolean ( tmp )) {
				if (mediaAccessType.Length > 0) { mediaAccessType += ","; }
				mediaAccessType += "enet";
			}
			tmp = iParams.GetParamValue ( "UpdateData.Hardware.Wireless" );
			if ((tmp != null) && Convert.ToBoolean ( tmp )) {
				if (mediaAccessType.Length > 0) { mediaAccessType += ","; }
				mediaAccessType += "wifi";
			}
			// With no hardware flag set, the filter becomes "all" rather than an empty value.
			if (mediaAccessType.Length == 0) { mediaAccessType = "all"; }
			
			countryCode = iParams.GetParamValue ("UpdateData.Country");
			if ((countryCode == null) || (countryCode.Length == 0)) { countryCode = "all"; }
			
			String requestString = "";
			requestString += "manifest=data";
			requestString += "&";
			requestString += "filter-mediaAccessType=" + StringHelpers.EncodeForHTTPPost ( mediaAccessType, true );
			requestString += "&";
			requestString += "filter-countryCode=" + StringHelpers.EncodeForHTTPPost ( countryCode, true );
			requestString += "&";
			// Customer and profile IDs are appended without the HTTP encoding applied to the two
			// filters.
			requestString += "customerID=" + iParams.GetParamValue ( "UpdateData.CustomerID" );
			requestString += "&";
			requestString += "profileID=" + iParams.GetParamValue ( "UpdateData.ProfileID" );
			requestString += "&";
			requestString += "platform=pocketwm";
			requestString += "&";
			requestString += "version=3.1";
			
			return requestString;
		}
		protected static String formatManifestRequestSW ( ThruputParams iParams )
		{	
			String requestString = "";
			requestString += "manifest=software";
			requestString += "&";
			requestString += "customerID=" + iParams.GetParamValue ( "UpdateSW.CustomerID" );
			requestString += "&";
			requestString += "profileID=" + iParams.GetParamValue ( "UpdateSW.ProfileID" );
			requestString += "&";
			// The software request takes its version from settings, while the data request sends a
			// fixed "3.1".
			requestString += "version=" + iParams.GetParamValue ( "UpdateSW.AppVersion" );
			requestString += "&";
			requestString += "platform=pocketpc";

			return requestString;
		}
		public static Boolean CompareManifests ( DataRow[] iManifestRows,String iManifestString)
		{
			if (iManifestRows == null) {
				return false;
			}
			
			String t_ManifestFile = iManifestString;
			// Splitting "a\t1\t1\nb\t2\t1\n" gives three entries, the last one empty. Only
			// non-empty lines are counted, giving 2, and that count must equal the number of rows.
			String[] manifestList = t_ManifestFile.Split ( '\n' );
			int manifestListCount = 0;
			foreach (String listEntry in manifestList) {
				if (listEntry != "") { ++ manifestListCount; }
			}
			if (manifestListCount != iManifestRows.Length) {
				return false;
			}
			int matches = 0;
			foreach (String listEntry in manifestList) {
				String[] listEntryList = listEntry.Split ( '\t' );
				// A line with fewer than three tab-separated fields still counts toward the line
				// total above but adds no matches, so the comparison fails.
				if (listEntryList.Length > 2) {
					String fname = listEntryList[0];
					String fsize = listEntryList[1];
					String fver = listEntryList[2];
					// Each row that matches name, size and version adds one, so one line that
					// matches two identical rows counts twice.
					foreach (DataRow manifestEntry in iManifestRows) {
						if ((String)manifestEntry["FileName"] == fname && (String)manifestEntry["FileSize"] == fsize && (String)manifestEntry["FileVer"] == fver) {
							++ matches;
						}
					}
				}
			}
			if (matches != iManifestRows.Length) {
				return false;
			}
			return true;
		}
	}
	/// <summary>
	/// Pairs a command name with its parameter as public fields, both set by the constructor.
	/// </summary>
	internal class ThruputCommandQueueEntry
	{
		public String mCommand;
		public String mParameter;
		
		public ThruputCommandQueueEntry ( String iCommand, String iParameter )
		{
			mCommand = iCommand;
			mParameter = iParameter;
		}
	}
}
