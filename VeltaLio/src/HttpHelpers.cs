/*
 * Pulls redirect targets, refresh delays and cookies out of an HTTP response. It first looks for
 * META HTTP-EQUIV tags in the body and then falls back to the Location or Set-Cookie headers. The
 * three protected parsers share one shape: they find the tag in its all-lowercase or all-uppercase
 * spelling, skip past it, find a start marker, and cut up to an end marker. Any missing piece
 * yields "". It also holds string utilities for decoding HTML character references and for adding
 * a scheme to bare URLs.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;

using System.Resources;
using VeltaLio;

namespace VeltaLio
{
	public class HttpHelpers
	{
		public HttpHelpers()
		{
		}

		/// <summary>
		/// Offsetting by metaCacheStringOne.Length works for either spelling because both tags are
		/// the same length. For example, a body holding &lt;META HTTP-EQUIV="refresh" CONTENT="5;
		/// URL=next.html"&gt; yields next.html. The "URL=" marker is case-sensitive, so "url="
		/// yields "".
		/// </summary>
		protected static String parseForMetaRefreshUrl(String iString) 
		{
			if (iString == null || iString == "")
			{
				DebugLogger.SLogLine(null, 5, "parseForMetaRefreshUrl- value of iString is null");
				return "";
			}
		
			String metaCacheStringOne= "<META HTTP-EQUIV=\"refresh\"";
			String metaCacheStringTwo = "<META HTTP-EQUIV=\"REFRESH\"";
			
			int meta_refresh_index = iString.IndexOf(metaCacheStringOne);
			if (meta_refresh_index < 0)
				meta_refresh_index = iString.IndexOf(metaCacheStringTwo);

			if (meta_refresh_index < 0)
				return "";

			// get the url
			String refresh_url=iString.Substring(meta_refresh_index+metaCacheStringOne.Length);
			String urlMetaCacheString = "URL=";
			int url_index=refresh_url.IndexOf(urlMetaCacheString);
			if (url_index < 0)
				return "";

			refresh_url=refresh_url.Substring(url_index+urlMetaCacheString.Length);
	
			String urlEndString = "\">";
			int url_ending = refresh_url.IndexOf(urlEndString);
		
			if (url_ending < 0)
				return "";

			refresh_url=refresh_url.Substring(0, url_ending);

			return refresh_url;
		}

		/// <summary>
		/// The value runs from CONTENT=" or content=" to the first ';'. With CONTENT="5;
		/// URL=next.html" the result is "5", returned as text and not parsed.
		/// </summary>
		protected static String parseForMetaRefreshDelay(String iString)
		{
			if (iString == null || iString == "")
			{
				DebugLogger.SLogLine(null, 5, "parseForMetaRefreshDelay- value of iString is null");
				return "";
			}
		
			String metaCacheStringOne= "<META HTTP-EQUIV=\"refresh\"";
			String metaCacheStringTwo = "<META HTTP-EQUIV=\"REFRESH\"";
			
			int meta_refresh_index = iString.IndexOf(metaCacheStringOne);
			if (meta_refresh_index < 0)
				meta_refresh_index = iString.IndexOf(metaCacheStringTwo);

			if (meta_refresh_index < 0)
				return "";

			String meta_delay=iString.Substring(meta_refresh_index+metaCacheStringOne.Length);
			String urlMetaCacheStringOne = "CONTENT=\"";
			String urlMetaCacheStringTwo = "content=\"";

			int url_index=meta_delay.IndexOf(urlMetaCacheStringOne);
			if (url_index < 0)
				url_index = meta_delay.IndexOf(urlMetaCacheStringTwo);

			if (url_index < 0)
				return "";

			meta_delay=meta_delay.Substring(url_index+urlMetaCacheStringOne.Length);
	
			String urlEndString = ";";
			int url_ending = meta_delay.IndexOf(urlEndString);
		
			if (url_ending < 0)
				return "";

			meta_delay=meta_delay.Substring(0, url_ending);

			return meta_delay;
		}

		/// <summary>
		/// The value runs from CONTENT=" or content=" to the first ';'. For example,
		/// CONTENT="id=42; path=/" yields "id=42". Without a ';' the result is "".
		/// </summary>
		protected static String parseForMetaCookie(String iString) 
		{
			if (iString == null || iString == "")
			{
				DebugLogger.SLogLine(null, 5, "parseForMetaCookie- value of iString is null");
				return "";
			}
		
			String metaCacheStringOne= "<META HTTP-EQUIV=\"set-cookie\"";
			String metaCacheStringTwo = "<META HTTP-EQUIV=\"SET-COOKIE\"";
			
			int meta_cookie_index = iString.IndexOf(metaCacheStringOne);
			if (meta_cookie_index < 0)
				meta_cookie_index = iString.IndexOf(metaCacheStringTwo);

			if (meta_cookie_index < 0)
				return "";

			String meta_cookie=iString.Substring(meta_cookie_index+metaCacheStringOne.Length);
			String urlMetaCacheStringOne = "CONTENT=\"";
			String urlMetaCacheStringTwo = "content=\"";

			int url_index=meta_cookie.IndexOf(urlMetaCacheStringOne);
			if (url_index < 0)
				url_index = meta_cookie.IndexOf(urlMetaCacheStringTwo);

			if (url_index < 0)
				return "";

			meta_cookie=meta_cookie.Substring(url_index+urlMetaCacheStringOne.Length);
	
			String urlEndString = ";";
			int url_ending = meta_cookie.IndexOf(urlEndString);
		
			if (url_ending < 0)
				return "";

			meta_cookie=meta_cookie.Substring(0, url_ending);

			return meta_cookie;
		}

		/// <summary>
		/// The body is parsed only when the body is non-empty and the status is OK, or when the
		/// status is Found. Each stage has its own try, so an exception in the META parse still
		/// lets the Location header be tried. A missing header makes the NameValueCollection
		/// indexer return null, so the result can be null as well as "".
		/// </summary>
		public static String GetHttpRedirectURL(HttpWebResponse iResponse, String iResponseData)
		{
			String refresh_url = "";

			try
			{
				DebugLogger.SLogLine(null, 5, "GetHttpRedirectURL before if");
				if ((((iResponseData != null) && (iResponseData != "")) && (iResponse.StatusCode == HttpStatusCode.OK)) ||
					(iResponse.StatusCode == HttpStatusCode.Found) ||
					(iResponse.StatusCode == HttpStatusCode.Found))
				{
					refresh_url = parseForMetaRefreshUrl(iResponseData);
				}
			}
			catch (Exception e)
			{
				DebugLogger.SLogLine(null, 0, "GetHttpRedirectURL  - http exception - first - " + e.Message);
			}

			try
			{
				if (refresh_url == null || refresh_url == "")
				{
					DebugLogger.SLogLine(null, 5, "Number of Header items : " + iResponse.Headers.Count.ToString());
					refresh_url = iResponse.Headers["Location"];	
					if ((refresh_url != null) && (refresh_url != ""))
					{
						DebugLogger.SLogLine(null, 5, "redirect URL obtained from header: " + refresh_url);
					}
					else
					{
						DebugLogger.SLogLine(null, 5, "Failed to get redirect URL from header");
					}
				}
			}
			catch (Exception e)
			{
				DebugLogger.SLogLine(null, 0, "GetHttpRedirectURL - http exception - second " + e.Message);
			}

			return refresh_url;
		}

		/// <summary>
		/// The result is never empty: no META delay, a status that does not qualify, or an
		/// exception all give "0".
		/// </summary>
		public static String GetHttpRedirectDelay(HttpWebResponse iResponse, String iResponseData)
		{
			String meta_delay = "";

			try
			{
				if ((((iResponseData != null) && (iResponseData != "")) && (iResponse.StatusCode == HttpStatusCode.OK)) ||
					(iResponse.StatusCode == HttpStatusCode.Found) ||
					(iResponse.StatusCode == HttpStatusCode.Found))
				{
					meta_delay = parseForMetaRefreshDelay(iResponseData);
				}
			
				if (meta_delay == "")
				{
					meta_delay = "0";
				}
			}
			catch(Exception e)
			{
				DebugLogger.SLogLine(null, 0, "http exception " + e.Message);
				meta_delay = "0";
			}

			return meta_delay;
		}

		/// <summary>
		/// A META set-cookie tag in the body takes priority. Only when it yields "" is the
		/// Set-Cookie header consulted, filtered against iUrl by GetCookiesFromHeader.
		/// </summary>
		public static String GetHttpCookie(HttpWebResponse iResponse, String iResponseData, String iUrl)
		{
			String cookie = "";

			try
			{
				DebugLogger.SLogLine(null, 5, "GetHttpCookie before if");
				if ((((iResponseData != null) && (iResponseData != "")) && (iResponse.StatusCode == HttpStatusCode.OK)) ||
					(iResponse.StatusCode == HttpStatusCode.Found) ||
					(iResponse.StatusCode == HttpStatusCode.Found))
				{
					cookie = parseForMetaCookie(iResponseData);
					if ((cookie != null) && (cookie != ""))
					{
						DebugLogger.SLogLine(null, 5, " Cookie obtained from Meta refresh: " + cookie);
					}
					else
					{
						DebugLogger.SLogLine(null, 5, "Failed to get cookie from Meta refresh");
					}
				}
			}
			catch (Exception e)
			{
				DebugLogger.SLogLine(null, 0, "GetHttpCookie  - http exception - first - " + e.Message);
			}

			try
			{
				if (cookie == "")
				{
					cookie = GetCookiesFromHeader(iResponse.Headers["Set-Cookie"], iUrl);
					if ((cookie != null) && (cookie != ""))
					{
						DebugLogger.SLogLine(null, 5, " Cookie obtained from header: " + cookie);
					}
					else
					{
						DebugLogger.SLogLine(null, 5, "Failed to get cookie from header");
					}
				}
			}
			catch (Exception e)
			{
				DebugLogger.SLogLine(null, 0, "GetHttpRedirectURL - http exception - second " + e.Message);
			}

			return cookie;
		}

		/// <summary>
		/// The header is split on commas into candidates, walked from last to first, and each
		/// candidate's text before its first ';' is compared with the URL. If the header is "a=1;
		/// path=/,b=2; path=/" and the URL contains "b=2", the result is "b=2; path=/". A single
		/// candidate, a missing URL or no match returns the whole header.
		/// </summary>
		private static String GetCookiesFromHeader(String iCookie, String iRedirectURL)
		{
			if (iCookie == null || iCookie == "")
			{
				return "";
			}

			DebugLogger.SLogLine(null, 5, "Cookie before parse: " + iCookie);
			String[] cookie_array = iCookie.Split(',');

			int iCookieCount = cookie_array.Length;

			if (iCookieCount == 1 || iRedirectURL == null  || iRedirectURL == "")
			{
				return iCookie;
			}

			String cookie = "";
			while(iCookieCount > 0)
			{
				iCookieCount--;
				int index = cookie_array[iCookieCount].IndexOf(";");

				String partial_cookie;
				if (index >= 0)
				{
					partial_cookie = cookie_array[iCookieCount].Substring(0, index);
				}
				else
				{
					partial_cookie = cookie_array[iCookieCount];
				}

				// Case-insensitive under the current culture, and it matches anywhere in the URL
				// string.
				if (iRedirectURL.IndexOf(partial_cookie, System.StringComparison.CurrentCultureIgnoreCase) > -1)
				{
					cookie = cookie_array[iCookieCount];
					break;
				}  
			}

			if (cookie == "")
			{
				return iCookie;
			}

			return cookie;
		}

		/// <summary>
		/// Although it walks every header, only a key equal to "Location" (exact case) is emitted,
		/// as "Location=value\n". The result is "" when there is none.
		/// </summary>
		public static String GetHttpHeadersAsString(HttpWebResponse iResponse)
		{
			String headers = "";
			int iHeaderCnt = 0;
			while(iHeaderCnt < iResponse.Headers.Count)
			{
				if (iResponse.Headers.Keys[iHeaderCnt] == "Location")
					headers += iResponse.Headers.Keys[iHeaderCnt] + "=" + iResponse.Headers[iHeaderCnt] + "\n";
				iHeaderCnt++;
			}
			return headers;
		}

    //
    // Strip HTML escape characters from string.

    public static string StripEscapeChars(string ioString)
    {
        // These are the HTML escape characters for things we wish to find & replace:
        // <, >, ', ", &
        // Note that we do not include the ; at the end for simplicity sake.
        // Stripping out the & will take care of any trailing ; automatically

        ioString = ioString.Replace("&lt;",  "<");
        // Numeric forms are matched with the semicolon first, then without it.
        ioString = ioString.Replace("&#60;",  "<").Replace("&#60",  "<");
        // Hex references are matched in both upper- and lowercase digit forms.
        ioString = ioString.Replace("&#x3C;", "<").Replace("&#x3C", "<");
        ioString = ioString.Replace("&#x3c;", "<").Replace("&#x3c", "<");

        ioString = ioString.Replace("&gt;",  ">");
        ioString = ioString.Replace("&#62;",  ">").Replace("&#62",  ">");
        ioString = ioString.Replace("&#x3E;", ">").Replace("&#x3E", ">");
        ioString = ioString.Replace("&#x3e;", ">").Replace("&#x3e", ">");

        ioString = ioString.Replace("&apos;", "'");
        ioString = ioString.Replace("&#39;",   "'").Replace("&#39",   "'");
        ioString = ioString.Replace("&#x27;",  "'").Replace("&#x27",  "'");

        ioString = ioString.Replace("&quot;",  "\"");
        ioString = ioString.Replace("&#34;",    "\"").Replace("&#34",    "\"");
        ioString = ioString.Replace("&#x22;",   "\"").Replace("&#x22",   "\"");

        // DO THIS LAST! After this, remaining & must be FAKE
        ioString = ioString.Replace("&amp;",  "&#38");
        // Running &amp; last stops double decoding. "&amp;lt;" becomes "&#38lt;" here, and the
        // &#38 step below turns that into "&lt;". It stays that way because the &lt; replacement
        // has already run.
        ioString = ioString.Replace("&#x26;",  "&").Replace("&#x26",  "&");
        ioString = ioString.Replace("&#38;",   "&").Replace("&#38",   "&");

        return ioString;
    }

    public static string FixupURL(string iURL)
    {
        // We need to make sure this is formatted correctly.

        string theURL = iURL;
        int startIndex = iURL.IndexOf("https://");
        if(startIndex < 0)
        {
            startIndex = iURL.IndexOf("http://");
            if (startIndex < 0)
            {
                theURL = "http://" + iURL;
            }
        }

        return theURL;
    }
}
}
