/*
 * Runs a captive-portal style login against an access gateway over HTTP and reports each step as a
 * state string to the BaseAuthenticator caller. AP_Init must run first, because it creates the
 * parser and transaction that the later calls share. AP_Login sends a GET to a fixed outside URL.
 * A redirect there gives the gateway's host and port, and makeURL builds the login, keep-alive and
 * logout requests from them. Parsed tags accumulate in mParser, so the session value captured at
 * login is what AP_ConnStatus posts later, and mState decides what AP_Logout does.
 */
using System;
using System.Net;

using taltaFen;
using VeltaLio;

namespace AP_IT_1Assembly
{
	public class AP_IT_1 : BaseAuthenticator
	{
		//
		//  Member variables
		//
		protected string kArbitraryURL = "http://www.google.com";
		protected string kLoginURLPage = "cgi-bin/login.sh";
		protected string kLogoutURLPage = "cgi-bin/logoff.sh";
		protected string kKeepAliveURLPage = "cgi-bin/keepalive.sh";

		/// <summary>
		/// Outcome string returned by AP_Login and AP_Logout; values set here are initial, login,
		/// cancel, fail, error, notapplicable, it, accept, dropped, logout and shutdown.
		/// </summary>
		protected string mState;
		/// <summary>
		/// Shared by every request; each Parse adds or overwrites tags without clearing the older
		/// ones, so values such as the session survive later responses.
		/// </summary>
		protected ITMessageParser mParser;
		protected HttpTransaction mTransaction;
		protected string mRedirectURL;
		/// <summary>
		/// Host and port of the gateway, taken from the redirect in initialSendGetParse; makeURL
		/// builds every later URL from them, so they stay null until a redirect has been seen.
		/// </summary>
		protected string mITServerIP;
		protected string mITServerPort;
		/// <summary>
		/// Set when a request fails on its HTTP status, so AP_Login reports InvalidHttp instead of
		/// the gateway's error tag.
		/// </summary>
		protected bool bHttp;

		public AP_IT_1()
		{

		}

		/// <summary>
		/// Must come before the login, status and logout calls, which use mParser and mTransaction
		/// without a null check.
		/// </summary>
		public override string AP_Init()
		{

			DebugLogger.SLogLine(this, 1, "Start AP_Init");

			mState = "initial";

			mParser = new ITMessageParser();
			mTransaction = new HttpTransaction();

			DebugLogger.SLogLine(this, 1, "End AP_Init");

			return "success";
		}


		public override string AP_Shutdown()
		{
			DebugLogger.SLogLine(this, 1, "Start AP_Shutdown");

			mState = "shutdown";

			if (mTransaction != null)
			{
				mTransaction.Dispose();
			}

			DebugLogger.SLogLine(this, 1, "End AP_Shutdown");

			return "success";
		}


		/// <summary>
		/// Any bad status, an unparseable body, a nonzero error tag or an exception reports dropped
		/// and also moves mState to dropped, which AP_Logout then treats as already logged out.
		/// </summary>
		public override string AP_ConnStatus()
		{
			DebugLogger.SLogLine(this, 1, "Start AP_ConnStatus");

			string result = "success";
			
			try
			{
				var url = makeURL(kKeepAliveURLPage);
				// The session tag comes from the login response still held in the parser.
				var data = "session=" + mParser.GetITTagValue("session");

				DebugLogger.SLogLine(this, 20, "Post data: " + data);

				mTransaction.SendPostRequest(url, data, 0, 0, null);
				HttpStatusCode code = mTransaction.RecvResponse(); 

				if (code != HttpStatusCode.OK)
				{
					DebugLogger.SLogLine(this, 0, "IT error: unexpected http status");
					result = "dropped";
				}
				else if (!mParser.Parse(mTransaction.ResponseContent))
				{
					result = "dropped";
					DebugLogger.SLogLine(this, 0, "IT error: no it data");
				}
				else if (mParser.GetITTagValue("error") != "0")
				{
					result = "dropped";
					DebugLogger.SLogLine(this, 0, "IT error: " + mParser.GetITTagValue("error"));
				}
			}
			catch (Exception e)
			{
				result = "dropped";
				DebugLogger.SLogLine(this, 0, "Threw " + e.Message);
			}

			if (result != "success")
			{
				mState = "dropped";
			}
			
			DebugLogger.SLogLine(this, 1, "End AP_ConnStatus");
			return result;
		}


		/// <summary>
		/// Returns the final mState: notapplicable when the outside URL answered 200 without a
		/// redirect, accept after a successful credential post, otherwise cancel, fail or error.
		/// </summary>
		public override string AP_Login(string username, string password)
		{
			DebugLogger.SLogLine(this, 1, "Start AP_Login");

			DebugLogger.SLogLine(this, 2, "username = " + username);
			DebugLogger.SLogLine(this, 2, "password = ************");

			mState = "login";
			// Reset on each attempt so that an earlier HTTP failure does not set this attempt's
			// failure code.
			bHttp = false;

			// Send a get for an arbitrary URL.  If the agency uses providor/IT combination,
			// the server will redirect our request to an access page on the IT.

			DebugLogger.SLogLine(this, 5, "initial get " + kArbitraryURL);

			bool initialOK = initialSendGetParse(kArbitraryURL);

			// A single retry covers a transient failure of the first request and is skipped once
			// the user has cancelled; the second call overwrites mState.
			if (!initialOK && !AbortConnect.Abort)
			{
				DebugLogger.SLogLine(this, 5, "retry initial get");
				initialOK = initialSendGetParse(kArbitraryURL);
			}

			//
			// Error from initial send or parse nothing more we can do
			//
			if (initialOK)
			{
				if (mState == "notapplicable")
				{
					DebugLogger.SLogLine(this, 5, "iState returned: " + mState);
				}

				else if (mState != "it")
				{
					DebugLogger.SLogLine(this, 5, "iState returned: " + mState);
				}
				else
				{
					// Post the username and password.  If the agency uses providor/IT 
					// combination, the post URL uses the IP and port from the target  
					// access page

					if (!postGetParse(username, password))
					{
						DebugLogger.SLogLine(this, 5, "iState returned: " + mState);
					}
				}
			}

			// Setup the error code with the most diagnostic details available.

			if (!bHttp)
			{
				// Uses the gateway's most recent error tag; Convert.ToInt32 turns a missing (null)
				// tag into 0.
				ConnectionFailureReason.FailureCode = Convert.ToInt32(mParser.GetITTagValue("error"));
			} 
			else
			{
				ConnectionFailureReason.FailureCode = ConnectionFailureReason.InvalidHttp;
			}
		
			DebugLogger.SLogLine(this, 1, "End AP_Login");
			return mState;
		}


		public override string AP_Logout()
		{
			DebugLogger.SLogLine(this, 1, "Start AP_Logout");

			// A dropped session sends no request and is reported as logout; only an accepted
			// session sends the logout GET, and any other state is returned unchanged.
			if (mState == "dropped")
			{
				mState = "logout"; // For IT it is really "ignore because the session is logged out"
			} 
			else if (mState == "accept")
			{
				try
				{
					var url = makeURL(kLogoutURLPage);

					mTransaction.SendGetRequest(url, 0, 0, null, false);
					HttpStatusCode code = mTransaction.RecvResponse(); 
					if (code != HttpStatusCode.OK)
					{
						DebugLogger.SLogLine(this, 0, "IT error: unexpected http status");
						mState = "fail";
					} 
					else if (!mParser.Parse(mTransaction.ResponseContent))
					{
						mState = "fail";
						DebugLogger.SLogLine(this, 0, "IT error: no it data");
					} 
					else if (mParser.GetITTagValue("error") != "0")
					{
						mState = "fail";
						DebugLogger.SLogLine(this, 0, "IT error: " + mParser.GetITTagValue("error"));
					}
					else
					{
						mState = "logout";
					}
				}
				catch (Exception e)
				{
					mState = "error";
					DebugLogger.SLogLine(this, 0, "Threw " + e.Message);
				}
			}
			
			DebugLogger.SLogLine(this, 1, "End AP_Logout");
			return mState;
		}

		/// <summary>
		/// Only tells the in-progress transaction to stop; it leaves mState and the AbortConnect
		/// flag unchanged, and that flag is what the request helpers check.
		/// </summary>
		public override string AP_Abort()
		{
			DebugLogger.SLogLine(this, 1, "Start AP_Abort");

			if (mTransaction != null)
			{
				mTransaction.AbortRequest = true;
			}

			DebugLogger.SLogLine(this, 1, "End AP_Abort");

			return "success";
		}

		/*
		 * Utility protected methods, some of which might be refactored into a base class
		 * if similar functionality was needed across authenticators
		 */
		protected bool initialSendGetParse(string iURL)
		{
			// Classifies the reply to the outside GET: 200 without a redirect means no gateway
			// (notapplicable, true); a redirect whose body parses and names access procedure IT.1
			// means a gateway (it, true); anything else sets fail or error and returns false.
			DebugLogger.SLogLine(this, 5, "Start initialSendGetParse");

			bool result = false;

			if (AbortConnect.Abort)
			{
				DebugLogger.SLogLine(this, 5, "Cancel connect request by user [AP_IT initialSendGetParse]");
				mState = "cancel";

				result = false;
			}
			else
			{
				try
				{
					mTransaction.SendGetRequest(iURL, 0, 0, null, false);
					HttpStatusCode statusCode = mTransaction.RecvResponse();

					// Only 200 and 302 go on; the default branch rejects every other status and
					// flags bHttp.
					switch (statusCode)
					{
						case HttpStatusCode.OK:	// If the 200 response does not include the GIS redirect header entries notapplicable
						case HttpStatusCode.Found:	// If instead GIS redirect the response is 302 "Moved" in the http URL header
						{				
							break;
						}

						default:
						{
							if (statusCode != HttpStatusCode.Found)
							{
								DebugLogger.SLogLine(this, 0, "IT error: unexpected http status");
								mState = "fail";
								bHttp = true;
								return false;
							}

							break;
						}
					}

					mRedirectURL = mTransaction.RedirectURL;
					DebugLogger.SLogLine(this, 20, "Redirect URL = " + mRedirectURL);

					if (String.IsNullOrEmpty(mRedirectURL))
					{
						// A 302 without a redirect target counts as a failure, not as a missing
						// gateway.
						if (statusCode == HttpStatusCode.OK)
						{
							DebugLogger.SLogLine(this, 10, "OK with no GIS data");
							mState = "notapplicable";
							result = true;
						}
						else
						{
							DebugLogger.SLogLine(this, 0, "IT error: no IT redirect");
							mState = "fail";
							result = false;
						}
					}
					else
					{
						getIPandPort(mRedirectURL);

						// Parse the entire concatenated message

						DebugLogger.SLogLine(this, 10, mTransaction.ResponseContent);

						// The redirect response body must carry the gateway tags inside HTML
						// comments.
						if (!mParser.Parse(mTransaction.ResponseContent))
						{
							DebugLogger.SLogLine(this, 20, "not IT response...");
							DebugLogger.SLogLine(this, 20, mTransaction.ResponseContent);
							mState = "fail";
							DebugLogger.SLogLine(this, 0, "IT error: no IT response data");
							result = false;
						}
						else if (mParser.GetITTagValue("access procedure") != "IT.1")
						{
							mState = "fail";
							DebugLogger.SLogLine(this, 0, "IT error: no IT response data");
							result = false;
						}
						else
						{
							mState = "it";
							result = true;
						}			
					}
				}
				catch (Exception e)
				{
					mState = "error";
					DebugLogger.SLogLine(this, 0, "Threw " + e.Message);
					result = false;
				}
			}

			DebugLogger.SLogLine(this, 5, "End initialSendGetParse");

			return result;
		}

		/*
		 * Start of normal AccessPage code.
		 */
		protected bool postGetParse(string iUsername, string iPassword)
		{
			// Posts the credentials to the gateway login page and requires a 200 whose parsed tags
			// report error 0 before it sets accept; the early returns skip the end log but still
			// leave mState set.
			DebugLogger.SLogLine(this, 5, "Start postGetParse");

			bool result = false;

			if (AbortConnect.Abort)
			{
				DebugLogger.SLogLine(this, 5, "Cancel connect request by user [AP_IT postGetParse]");
				mState = "cancel";
			}
			else
			{
				try
				{
					var data = encodeCredentials(iUsername, iPassword);

					// Only the encoded username is logged; the password is masked.
					DebugLogger.SLogLine(this, 20, "Post data: user=" + StringHelpers.EncodeForHTTPPost(iUsername, true) + "&password=************");

					var url = makeURL(kLoginURLPage);
					mTransaction.SendPostRequest(url, data, 0, 0, null);
					HttpStatusCode code = mTransaction.RecvResponse(); 

					if (code != HttpStatusCode.OK)
					{
						DebugLogger.SLogLine(this, 0, "IT error: unexpected http status");
						mState = "fail";
						bHttp = true;
						return false;
					}

					if (!mParser.Parse(mTransaction.ResponseContent))
					{
						mState = "fail";
						DebugLogger.SLogLine(this, 0, "IT error: no it data");
						return false;
					}
					
					if (mParser.GetITTagValue("error") != "0")
					{
						mState = "fail";
						DebugLogger.SLogLine(this, 0, "IT error: " + mParser.GetITTagValue("error"));
						return false;
					}

					mState = "accept";
					result = true;
				}
				catch (Exception e)
				{
					mState = "error";
					DebugLogger.SLogLine(this, 0, "Threw " + e.Message);
					result = false;
				}
			}

			DebugLogger.SLogLine(this, 5, "End postGetParse");

			return result;
		}

		protected bool getIPandPort(string iURL)
		{			
			DebugLogger.SLogLine(this, 5, "Start getIPandPort");

			// A malformed redirect throws UriFormatException, which the caller's catch turns into
			// the error state.
			Uri uri = new Uri(iURL);

			mITServerIP = uri.Host;
			// Uri.Port falls back to the scheme default, so an http redirect without a port gives
			// 80.
			mITServerPort = uri.Port.ToString();

			DebugLogger.SLogLine(this, 5, "End getIPandPort");

			return true;
		}

		protected string encodeCredentials(string iUserName, string iPassword)
		{
			string encodedUsername = StringHelpers.EncodeForHTTPPost(iUserName, true);
			string encodedPassword = StringHelpers.EncodeForHTTPPost(iPassword, true);

			return "user=" + encodedUsername + "&password=" + encodedPassword;
		}

		protected string makeURL(string iPage)
		{
			string result;

			result = "http://";
			result += mITServerIP;
			result += ":";
			result += mITServerPort;
			result += "/";
			result += iPage;

			return result;			
		}
	}
}
