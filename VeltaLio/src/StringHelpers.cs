namespace VeltaLio {
	using System;

	// Utility class with static methods for manipulating strings
	public class StringHelpers {
		public StringHelpers() {
		}

		// Gets a comma delimited string, returning the string before the comma and
		// removing the commas, also handling double quotes, removing them at the ends
		protected static string getNextString(ref string iString) {
			string aStr = "";

			// Consumes iString up to and including the next comma outside quotes. Any quote ends
			// the field, so ab"c,d" returns abc,d.
			while (iString.Length > 0 ) {
				if (iString[0] == '\"') {
					iString = iString.Substring(1);
					while (iString.Length > 0 && iString[0] != '\"') {
						aStr = aStr + iString.Substring(0,1);
						iString = iString.Substring(1);
					}
					if (iString.Length > 0 && iString[0] == '\"') iString = iString.Substring(1);
					if (iString.Length > 0 && iString[0] == ',') iString = iString.Substring(1);
					// Only a comma right after the closing quote is dropped. For "a"x,b the calls
					// return a, then x, then b.
					return aStr;
				}
				if (iString[0] == ',') {
					iString = iString.Substring(1);
					return aStr;
				}
				aStr = aStr + iString.Substring(0,1);
				iString = iString.Substring(1);
			}
			return aStr;
		}

		// Splits a comma delimited string
		public static string[] SplitCommaDelimited(string iString) {
			System.Collections.ArrayList aArrayList = new System.Collections.ArrayList();
			string  aTmpString = iString;

			// A trailing comma adds no empty field: "a," gives [a], "a,,b" gives [a, "", b], and
			// "" gives an empty array.
			while (aTmpString.Length > 0) {
				aArrayList.Add(getNextString(ref aTmpString));
				}
			string[] aStrings = new String[aArrayList.Count];
		    for (int i = 0; i < aArrayList.Count; i++) aStrings[i] = (string)aArrayList[i];
			return aStrings;
		}

		// Modify string replacing each occurrence of a substring with another string
		public static string Replace(string iString, string iReplace, string iReplaceWith) {
			if (iString == null) return "";
			string oStr = iString;
			string bStr = "";
			int  aIndex = oStr.IndexOf(iReplace);
			// Scanning resumes after each match, so inserted text is never rescanned. For example,
			// Replace("aaa", "aa", "b") gives "ba".
			while (oStr.Length > 0  && aIndex >= 0) {
				bStr = bStr + oStr.Substring(0,aIndex);
				bStr = bStr + iReplaceWith;
				oStr = oStr.Substring(aIndex+iReplace.Length);
				aIndex = oStr.IndexOf(iReplace);
			}
			bStr = bStr + oStr;
			return bStr;
		}

		// Encode a string for post
		public static string EncodeForHTTPPost(string iString, bool iFull) {
			if (iFull) return encodeFullForHTTPPost(iString);
			return encodePartialForHTTPPost(iString);
		}

		// Encode a string for post, partial hex encoding
		protected static string encodePartialForHTTPPost(string iString) {
			// Only space, slash and colon change. Every other character, including % and &, passes
			// through unchanged.
			string aStr = iString;
			aStr = Replace(aStr,  " ", "%20");
			aStr = Replace(aStr,  "/", "%2F");
			aStr = Replace(aStr,  ":", "%3A");
			return aStr;
		}

		// Encode a string for post, full hex encoding
		protected static string encodeFullForHTTPPost(string iString) {
			string aStr = iString;
			// % must be encoded first, or the % added by the later steps would become %25. Letters
			// and digits are left as is.
			aStr = Replace(aStr, "%", "%25");
			aStr = Replace(aStr, " ", "%20");
			aStr = Replace(aStr, "!", "%21");
			aStr = Replace(aStr, "\"", "%22");
			aStr = Replace(aStr, "#", "%23");
			aStr = Replace(aStr, "$", "%24");
			aStr = Replace(aStr, "&", "%26");
			aStr = Replace(aStr, "\'", "%27");
			aStr = Replace(aStr, "(", "%28");
			aStr = Replace(aStr, ")", "%29");
			aStr = Replace(aStr, "*", "%2A");
			aStr = Replace(aStr, "+", "%2B");
			aStr = Replace(aStr, ",", "%2C");
			aStr = Replace(aStr, "-", "%2D");
			aStr = Replace(aStr, ".", "%2E");
			aStr = Replace(aStr, "/", "%2F");
			aStr = Replace(aStr, ":", "%3A");
			aStr = Replace(aStr, ";", "%3B");
			aStr = Replace(aStr, "<", "%3C");
			aStr = Replace(aStr, "=", "%3D");
			aStr = Replace(aStr, ">", "%3E");
			aStr = Replace(aStr, "?", "%3F");
			aStr = Replace(aStr, "@", "%40");
			aStr = Replace(aStr, "[", "%5B");
			aStr = Replace(aStr, "\\", "%5C");
			aStr = Replace(aStr, "]", "%5D");
			aStr = Replace(aStr, "^", "%5E");
			aStr = Replace(aStr, "_", "%5F");
			aStr = Replace(aStr, "`", "%60");
			aStr = Replace(aStr, "{", "%7B");
			aStr = Replace(aStr, "|", "%7C");
			aStr = Replace(aStr, "}", "%7D");
			aStr = Replace(aStr, "~", "%7E");
			return aStr;
		}

		// Get a string inclusive of an opening tag and inclusive of a closing tag
		public static string GetBracketedString(string iString, string iSTag, string iETag) {
			string aStr = iString;
			int aIndex = aStr.IndexOf(iSTag);
			if (aIndex <0) return null;
			aStr = aStr.Substring(aIndex);
			// The end tag is searched from the start tag onward. If both tags are equal, the match
			// is the start tag alone. For example, ("x<a>y</a>", "<a>", "</a>") gives "<a>y</a>".
			aIndex = aStr.IndexOf(iETag);
			if (aIndex <0) return null;
			aStr = aStr.Substring(0, aIndex + iETag.Length);
			return aStr;
		}

		// Get a string exclusive of an opening tag and exclusive of a closing tag
		public static string StripBracketedString(string iString, string iSTag, string iETag) {
			string aStr = iString;
			int aIndex = aStr.IndexOf(iSTag);
			if (aIndex <0) return null;
			// The first end tag after the start tag wins, so nested pairs are not balanced.
			// Returns null if either tag is missing.
			aStr = aStr.Substring(aIndex + iSTag.Length);
			aIndex = aStr.IndexOf(iETag);
			if (aIndex <0) return null;
			aStr = aStr.Substring(0, aIndex);
			return aStr;
		}

		// Get a string exclusive of an opening tag
		public static string StripToString(string iString, string iStrip) {
			string aStr = iString;
			// Returns the text after the first occurrence, or null if there is none.
			int aIndex = aStr.IndexOf(iStrip);
			if (aIndex <0) return null;
			aStr = aStr.Substring(aIndex + iStrip.Length);
			return aStr;
		}
	}
}
