using System;
using System.Net;
using System.Threading;

namespace AP_NX_1Assembly
{
	//  ===========================================================================
	/// <summary>
	/// Access procedure for the PPC implementation of the NX1 protocol.
	/// </summary>
	//  ===========================================================================
	public class AP_NX_1 : taltaFen.BaseAuthenticator
	{
		/// <summary>
		/// The current authenticator state.
		/// </summary>
		protected string mState;
		/// <summary>
		/// The message parser responsible for interpreting nx 
		/// responses.
		/// </summary>
		protected NXMessageParser mParser;
		/// <summary>
		/// Reusable http messager.
		/// </summary>
		protected VeltaLio.HttpTransaction mTransaction;
		/// <summary>
		/// The last used index into kArbitraryURL[]
		/// </summary>
		protected int mArbitraryURLIndex;
		/// <summary>
		/// Bool to determine if the error was based on a communication failure with RENDAREN,
		/// or some internal NX error.
		/// </summary>
		protected bool bHttp;
		/// <summary>
		/// The Redirect Delay returned from an http transaction.
		/// </summary>
		protected string mRedirectDelay;
		/// <summary>
		/// The Redirect URL returned from an http transaction
		/// </summary>
		protected string mRedirectURL;
		/// <summary>
		/// The list of arbitrary URLs
		/// </summary>
		protected string[] kArbitraryURL = 
			new string[] { "http://www.google.com", "http://www.tired.com" };
		/// <summary>
		/// The default constructor.
		/// </summary>
		//  ---------------------------------------------------------------------------
		public AP_NX_1()
		{
		}
		/// <summary>
		/// The sydeTix control calls this method to initialize the access 
		/// procedure. This is called once the first time an sydeTix- enabled 
		/// application launches and the authentication policy indicates that 
		/// this access procedure is to be used.
		/// </summary>
		/// <returns>
		/// The result of the initialization as either a success or failure.
		/// </returns>
		//  ---------------------------------------------------------------------------
		public override string AP_Init()
		{
			VeltaLio.DebugLogger.SLogLine( this, 1, "Start AP_Init" );
			mArbitraryURLIndex = 0;
			mState = "initial";
			mParser = new NXMessageParser();
			mTransaction = new VeltaLio.HttpTransaction();
			VeltaLio.DebugLogger.SLogLine( this, 1, "End AP_Init");
			return "success";
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// The sydeTix control calls this method to shut down the access 
		/// procedure and release any resources upon disconnecting.
		/// </summary>
		/// <returns>
		/// The result of the shutdown as either a success or failure.
		/// </returns>
		//  ---------------------------------------------------------------------------
		public override string AP_Shutdown()
		{
			VeltaLio.DebugLogger.SLogLine( this, 1, "Start AP_Shutdown" );
			mState = "shutdown";
			mParser = null;
			if (mTransaction != null) 
				mTransaction.Dispose();
			VeltaLio.DebugLogger.SLogLine( this, 1, "End AP_Shutdown");
			return "success";
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// The sydeTix control calls this method to determine the connection 
		/// status of the NX AP.
		/// </summary>
		/// <returns>
		/// Returns success.
		/// </returns>
		//  ---------------------------------------------------------------------------
		public override string AP_ConnStatus()
		{
			VeltaLio.DebugLogger.SLogLine( this, 1, "Start AP_ConnStatus" );
			VeltaLio.DebugLogger.SLogLine( this, 1, "End AP_ConnStatus");
			return "success";
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// The sydeTix control calls this method to perform the operations 
		/// necessary to log the user on to the Internet. 
		/// </summary>
		/// <param name="username">
		/// The username to be used for NX authentication.
		/// </param>
		/// <param name="password">
		/// The password to be used for NX authentication.
		/// </param>
		/// <returns>
		/// Returns the authentication state of the NX AP: either accepted, 
		/// rejected, proxy disconnect in use, or proxy disconnect not in use.
		/// </returns>
		//  ---------------------------------------------------------------------------
		public override string AP_Login(string username, string password)
		{
			VeltaLio.DebugLogger.SLogLine( this, 1, "Start AP_Login" );
			VeltaLio.DebugLogger.SLogLine( this, 2, "username = "+username );
			VeltaLio.DebugLogger.SLogLine( this, 2, "password = ************" );
			mArbitraryURLIndex = 0;
			mState = "login";
			bHttp = false;
			VeltaLio.DebugLogger.SLogLine( this, 5, "initial get " + kArbitraryURL[mArbitraryURLIndex] );
			while ((mArbitraryURLIndex < kArbitraryURL.Length) && 
				!initialSendGetParse(kArbitraryURL[mArbitraryURLIndex]))
			{
				if (mState == "cancel")
				{
					break;
				}
				VeltaLio.DebugLogger.SLogLine( this, 5, "retry initial get" );
				VeltaLio.DebugLogger.SLogLine( this, 5, "initial get " + kArbitraryURL[mArbitraryURLIndex] );
				mArbitraryURLIndex++;
			}
			if (mArbitraryURLIndex >= kArbitraryURL.Length)
			{
				VeltaLio.DebugLogger.SLogLine( this, 5, "initial get failed after " + kArbitraryURL.Length.ToString() + " tries" );
			}
			else if (mState == "notapplicable")
			{
				VeltaLio.DebugLogger.SLogLine( this, 5, "not applicable" );
			}
			else
			{
				if (mState == "proxy")
				{
					while ((mArbitraryURLIndex < kArbitraryURL.Length) && 
						!initialSendGetParse(kArbitraryURL[mArbitraryURLIndex]))
					{
						if (mState == "cancel")
						{
							break;
						}
						VeltaLio.DebugLogger.SLogLine( this, 5, "proxy initial get" );
						VeltaLio.DebugLogger.SLogLine( this, 5, "initial get " + kArbitraryURL[mArbitraryURLIndex] );
						mArbitraryURLIndex++;
					}
					if (mArbitraryURLIndex >= kArbitraryURL.Length)
					{
						VeltaLio.DebugLogger.SLogLine( this, 5, "proxy initial get failed after " + kArbitraryURL.Length.ToString() + " tries" );
					}
				}
				if ((mState != "cancel") && (mArbitraryURLIndex < kArbitraryURL.Length))
				{
					if (mState != "nx")
					{
						VeltaLio.DebugLogger.SLogLine( this, 5, "state not nx" );
						mState = "fail";
					}
					else
					{
						string uTempURL = formNXAuthenticationURL(
							mParser.GetNXTagValue("protocol"),
							mParser.GetNXTagValue("ndxhost"),
							mParser.GetNXTagValue("ndxport")
							);
						uTempURL += "/usg/process";
						VeltaLio.DebugLogger.SLogLine( this, 5, "nx auth = " + uTempURL );
						if (!postGetParse(uTempURL, username, password))
						{
							VeltaLio.DebugLogger.SLogLine( this, 5, "post auth fail" );
						}
						else
						{
							int i = 0;
							int uDelay = Convert.ToInt32(mRedirectDelay);
							string uRedirectURL = mRedirectURL;
							for (; i < 10; i++)
							{
								if (taltaFen.AbortConnect.Abort)
								{
									VeltaLio.DebugLogger.SLogLine( this, 5, "Cancel connect request by user [AP_NX AP_Login]" );
									mState = "cancel";
									break;
								}
								Thread.Sleep(uDelay);
								VeltaLio.DebugLogger.SLogLine( this, 5, "delay done" );

								uTempURL = formNXAuthenticationURL(
									mParser.GetNXTagValue("protocol"),
									mParser.GetNXTagValue("ndxhost"),
									mParser.GetNXTagValue("ndxport")
									);
								uTempURL += uRedirectURL;

								if (!sendGetParse(uTempURL))
								{
									VeltaLio.DebugLogger.SLogLine( this, 5, "redirect fail" );
									break;
								}
								if (mParser.GetNXTagValue("error") == "0")
								{
									VeltaLio.DebugLogger.SLogLine( this, 5, "NX accept" );
									mState = "accept";
									break;
								}
								else if (mParser.GetNXTagValue("error") == "100")
								{
									VeltaLio.DebugLogger.SLogLine( this, 5, "NX reject" );
									mState = "reject";
									break;
								}
								else if (mParser.GetNXTagValue("error") != "201")
								{
									VeltaLio.DebugLogger.SLogLine( this, 5, "NX failure" );
									mState = "fail";
									break;
								}
							}
							if (i == 10)
							{
								VeltaLio.DebugLogger.SLogLine( this, 5, "NX failure - tried 10 times" );
								AP_Logout();
								mState = "fail";
							}
						}
					}
				}
			}
			if (!bHttp)
				taltaFen.ConnectionFailureReason.FailureCode = 
					Convert.ToInt32(mParser.GetNXTagValue("error"));
			else
				taltaFen.ConnectionFailureReason.FailureCode = taltaFen.ConnectionFailureReason.InvalidHttp;
			VeltaLio.DebugLogger.SLogLine( this, 1, "End AP_Login");
			return mState;
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// The sydeTix control calls this method to perform log the user off 
		/// the Internet. 
		/// </summary>
		/// <returns>
		/// Returns the success or failure of the logout.
		/// </returns>
		//  ---------------------------------------------------------------------------
		public override string AP_Logout()
		{
			VeltaLio.DebugLogger.SLogLine( this, 1, "Start AP_Logout" );

			if (!sendGetParse("http://1.1.1.1:80"))
			{
				VeltaLio.DebugLogger.SLogLine( this, 5, "NX failure - initial get failed" );
				mState = "fail";
			}
			else
			{
				if ((mParser.GetNXTagValue("error") == "150") && !sendGetParse(mRedirectURL))
				{
					VeltaLio.DebugLogger.SLogLine( this, 5, "NX failure - orderly get failed" );
					mState = "fail";
				}
				else
				{
					mState = "success";
				}
			}
			VeltaLio.DebugLogger.SLogLine( this, 1, "End AP_Logout" );
			return mState;
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// The sydeTix control calls this method to cancel an AP operation
		/// that is in progress and does not have sydeTix callback support.
		/// </summary>
		/// <returns>
		/// Returns the success or failure of the abort attempt.
		/// </returns>
		//  ---------------------------------------------------------------------------
		public override string AP_Abort()
		{
			VeltaLio.DebugLogger.SLogLine( this, 1, "Start AP_Abort" );
			VeltaLio.DebugLogger.SLogLine( this, 1, "End AP_Abort" );
			return "success";
		}

		// Supporting methods ...
		//  --------------------------------------------------------------------------
		/// <summary>
		/// Performs an HTTP get on the given URL, and uses the NXMessageParser to 
		/// parse the recieved results.
		/// </summary>
		/// <param name="iURL">
		/// The URL to send the http get request to.
		/// </param>
		/// <returns>
		/// True if the method passes, false otherwise.
		/// </returns>
		//  ---------------------------------------------------------------------------
		protected bool initialSendGetParse(string iURL)
		{
			VeltaLio.DebugLogger.SLogLine( this, 5, "Start initialSendGetParse" );
			bool result = false;
			
			if (taltaFen.AbortConnect.Abort)
			{
				VeltaLio.DebugLogger.SLogLine( this, 5, "Cancel connect request by user [AP_NX initialSendGetParse]" );
				mState = "cancel";
			}
			else
			{
				try
				{
					mTransaction.SendGetRequest(iURL, 0, 0, null, false);
					HttpStatusCode status = mTransaction.RecvResponse();
					if ((status != HttpStatusCode.OK) &&
						(status != HttpStatusCode.Found) &&
						(status != HttpStatusCode.Redirect))
					{
						VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: unexpected http status" );
						mState = "fail";
						bHttp = true;
						return false;
					}

					mRedirectURL = mTransaction.RedirectURL;
					mRedirectDelay = mTransaction.RedirectDelay;
					VeltaLio.DebugLogger.SLogLine( this, 20, "Redirect URL   = " + mRedirectURL );
					VeltaLio.DebugLogger.SLogLine( this, 20, "Redirect Delay = " + mRedirectDelay );
					if (string.IsNullOrEmpty(mRedirectURL) && (status == HttpStatusCode.OK))
					{
						VeltaLio.DebugLogger.SLogLine( this, 10, "OK with no redirect" );
						mState = "notapplicable";
						result = true;
					}
					else if (!mParser.Parse(mTransaction.ResponseContent))
					{
						VeltaLio.DebugLogger.SLogLine( this, 20, "not NX response...parse" );
						VeltaLio.DebugLogger.SLogLine( this, 20, mTransaction.ResponseContent );
						mState = "fail";
						VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: no NX response data" );
						result = false;
					}
					else if (string.Compare(mParser.GetNXTagValue("access procedure"), 
						"nx.1", true) != 0)
					{
						VeltaLio.DebugLogger.SLogLine( this, 20, "not NX response...nx1" );
						VeltaLio.DebugLogger.SLogLine( this, 20, mTransaction.ResponseContent );
						mState = "fail";
						VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: not NX response data" );
						result = false;
					}
					else if (((status == HttpStatusCode.Found) ||
						(status == HttpStatusCode.Redirect)) &&
						(string.Compare(mParser.GetNXTagValue("error"), "200", true) == 0))
					{
						mState = "proxy";
						VeltaLio.DebugLogger.SLogLine( this, 5, "NX: proxy" );
						result = true;
					}
					else if (((status == HttpStatusCode.Found) ||
						(status == HttpStatusCode.Redirect)) &&
						(string.Compare(mParser.GetNXTagValue("error"), "105", true) == 0))
					{
						mState = "fail";
						VeltaLio.DebugLogger.SLogLine( this, 5, "NX: 105 error" );
						result = false;
					}
					else if (((status == HttpStatusCode.Found) ||
						(status == HttpStatusCode.Redirect)) &&
						(string.Compare(mParser.GetNXTagValue("error"), "255", true) == 0))
					{
						mState = "fail";
						VeltaLio.DebugLogger.SLogLine( this, 5, "NX: 255 error" );
						result = false;
					}
					else if (string.Compare(mParser.GetNXTagValue("access procedure"), 
						"nx.1", true) != 0)
					{
						mState = "fail";
						VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: access procedure not NX" );
						result = false;
					}
					else if (mParser.GetNXTagValue("ndxID") == null)
					{
						mState = "fail";
						VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: ndxID missing" );
						result = false;
					}
					else
					{
						string protocol = mParser.GetNXTagValue("protocol");
						if ((protocol == null) ||
							((string.Compare(protocol, "http", true) != 0) && 
							(string.Compare(protocol, "https", true) != 0)))
						{
							mState = "fail";
							VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: protocol not valid" );
							result = false;
						}
						else if (mParser.GetNXTagValue("ndxhost") == null)
						{
							mState = "fail";
							VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: ndxhost missing" );
							result = false;
						}
						else if (mParser.GetNXTagValue("ndxport") == null)
						{
							mState = "fail";
							VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: ndxport missing" );
							result = false;
						}
						else
						{
							mState = "nx";
							result = true;
						}
					}
				}
				catch (Exception e)
				{
					mState = "error";
					VeltaLio.DebugLogger.SLogLine( this, 0, "Threw " + e.Message );
					result = false;
				}
			}
			VeltaLio.DebugLogger.SLogLine( this, 5, "End initialSendGetParse" );
			return result;
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// Performs an HTTP post on the given URL, and uses the NXMessageParser to 
		/// parse the recieved results.
		/// </summary>
		/// <param name="iURL">
		/// The URL to send the http post request to.
		/// </param>
		/// <param name="iUsername">
		/// The username to post to the given URL.
		/// </param>
		/// <param name="iPassword">
		/// The password to post to the given URL.
		/// </param>
		/// <returns>
		/// True if the method passes, false otherwise.
		/// </returns>
		//  ---------------------------------------------------------------------------
		protected bool postGetParse(string iURL, string iUsername, string iPassword)
		{
			VeltaLio.DebugLogger.SLogLine( this, 5, "Start postGetParse" );
			bool result = false;

			if (taltaFen.AbortConnect.Abort)
			{
				VeltaLio.DebugLogger.SLogLine( this, 5, "Cancel connect request by user [AP_NX postGetParse]" );
				mState = "cancel";
			}
			else
			{
				try
				{
					string tURL = VeltaLio.HttpHelpers.StripEscapeChars( iURL );
					VeltaLio.DebugLogger.SLogLine( this, 10, "tURL="+tURL );
					string tData = encodeCredentials( iUsername, iPassword );
					VeltaLio.DebugLogger.SLogLine( this, 20, "Post data: " + encodeCredentials( iUsername, "************" ) );
					mTransaction.SendPostRequest(tURL, tData, 0, 0, null);
					HttpStatusCode status = mTransaction.RecvResponse();
					if ((status != HttpStatusCode.OK) &&
						(status != HttpStatusCode.Found) &&
						(status != HttpStatusCode.Redirect))
					{
						VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: unexpected http status" );
						mState = "fail";
					}
					else
					{
						mRedirectURL = mTransaction.RedirectURL;
						mRedirectDelay = mTransaction.RedirectDelay;
						VeltaLio.DebugLogger.SLogLine( this, 20, "Redirect URL   = " + mRedirectURL );
						VeltaLio.DebugLogger.SLogLine( this, 20, "Redirect Delay = " + mRedirectDelay );
						if (!mParser.Parse(mTransaction.ResponseContent))
						{
							mState = "fail";
							VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: no nx data" );
						}
						else if (mParser.GetNXTagValue("error") != "0")
						{
							mState = "fail";
							VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: " + mParser.GetNXTagValue("error") );
						}
						else if (mRedirectURL == "")
						{
							mState = "fail";
							VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: no redirect url" );
						}
						else
						{
							mState = "nx";
							result = true;
						}
					}
				}
				catch (Exception e)
				{
					mState = "fail";
					VeltaLio.DebugLogger.SLogLine( this, 0, "Threw " + e.Message );
					result = false;
				}
			}
			VeltaLio.DebugLogger.SLogLine( this, 5, "End postGetParse" );
			return result;
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// Performs an HTTP get on the given URL, and uses the NXMessageParser to 
		/// parse the recieved results.
		/// </summary>
		/// <param name="iURL">
		/// The URL to send the http get request to.
		/// </param>
		/// <returns>
		/// True if the method passes, false otherwise.
		/// </returns>
		//  ---------------------------------------------------------------------------
		protected bool sendGetParse(string iURL)
		{
			VeltaLio.DebugLogger.SLogLine( this, 5, "Start sendGetParse" );
			bool result = false;
			try
			{
				string tURL = VeltaLio.HttpHelpers.StripEscapeChars( iURL );
				VeltaLio.DebugLogger.SLogLine( this, 10, "tURL="+tURL );
				mTransaction.SendGetRequest(tURL, 0, 0, null, false);
				VeltaLio.DebugLogger.SLogLine( this, 10, "after sendgetrequest" );
				HttpStatusCode status = mTransaction.RecvResponse();
				VeltaLio.DebugLogger.SLogLine( this, 10, "after recvresponse" );
				if ((status != HttpStatusCode.OK) &&
					(status != HttpStatusCode.Found) &&
					(status != HttpStatusCode.Redirect))
				{
					VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: unexpected http status" );
					mState = "fail";
					return false;
				}

				VeltaLio.DebugLogger.SLogLine( this, 10, "get redirects" );
				mRedirectURL = mTransaction.RedirectURL;
				mRedirectDelay = mTransaction.RedirectDelay;
				VeltaLio.DebugLogger.SLogLine( this, 20, "Redirect URL   = " + mRedirectURL );
				VeltaLio.DebugLogger.SLogLine( this, 20, "Redirect Delay = " + mRedirectDelay );
				VeltaLio.DebugLogger.SLogLine( this, 20, mTransaction.ResponseContent );
				if (!mParser.Parse(mTransaction.ResponseContent))
				{
					mState = "fail";
					VeltaLio.DebugLogger.SLogLine( this, 0, "NX error: no nx data" );
					result = false;
				}
				else
				{
					mState = "nx";
					result = true;
				}
			}
			catch (Exception e)
			{
				mState = "error";
				VeltaLio.DebugLogger.SLogLine( this, 0, "Threw " + e.Message );
				result = false;
			}
			VeltaLio.DebugLogger.SLogLine( this, 5, "End sendGetParse" );
			return result;
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// Formats the username and password into a URL encoding for posting.
		/// </summary>
		/// <param name="iUserName">
		/// The username to encode.
		/// </param>
		/// <param name="iPassword">
		/// The password to encode.
		/// </param>
		/// <returns>
		/// The result of the encoding.
		/// </returns>
		//  ---------------------------------------------------------------------------
		protected string encodeCredentials( string iUserName, string iPassword )
		{
			string encodedUser = VeltaLio.StringHelpers.EncodeForHTTPPost( iUserName, true );
			string encodedPass = VeltaLio.StringHelpers.EncodeForHTTPPost( iPassword, true );
			string OSUrl = 
				VeltaLio.StringHelpers.EncodeForHTTPPost( kArbitraryURL[mArbitraryURLIndex], false );
			return "password=" + encodedPass + 
				"&FNAME=0"+
				"&button=Login"+
				"&OS=" + OSUrl +
				"&username=" + encodedUser;
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// Forms the NX authenticaion URL.
		/// </summary>
		/// <param name="iProtocol">
		/// The protocol to use.
		/// </param>
		/// <param name="iHost">
		/// The host to use.
		/// </param>
		/// <param name="iPort">
		/// The port to check.
		/// </param>
		/// <returns>
		/// The formatted string.
		/// </returns>
		//  ---------------------------------------------------------------------------
		protected string formNXAuthenticationURL( string iProtocol, string iHost, 
			string iPort )
		{
			string result = "";
			result += iProtocol + "://" + iHost;
			if (iPort != null)
				result += ":" + iPort;
			return result;
		}
	}
	/// <summary>
	/// The message parser specific to the NX1 message format.
	/// </summary>
	public class NXMessageParser
	{
		/// <summary>
		/// The buffer that is being parsed.
		/// </summary>
		protected string buffer;
		/// <summary>
		/// The name of the expected message.
		/// </summary>
		protected string mMessageName;
		/// <summary>
		/// The main dataset.
		/// </summary>
		protected System.Data.DataSet mDS;
		/// <summary>
		/// The main datatable.
		/// </summary>
		protected VeltaLio.BaseDataTable mMainDT;
		/// <summary>
		/// The string to start a comment.
		/// </summary>
		protected string kCommentStart = "<!--";
		/// <summary>
		/// The string to end a comment.
		/// </summary>
		protected string kCommentEnd = "-->";
		/// <summary>
		/// The main datatable column names.
		/// </summary>
		protected string[] MainDTColumnNames =
			new string[] { "Tag", "Value" };
		//  --------------------------------------------------------------------------
		/// <summary>
		/// The default constructor.
		/// </summary>
		//  ---------------------------------------------------------------------------
		public NXMessageParser()
		{
			mMessageName = ""; 
			mDS = new System.Data.DataSet("NXMessageDS");
			mMainDT = new VeltaLio.BaseDataTable(false,"NXMessageDT", MainDTColumnNames );
			mDS.Tables.Add( mMainDT );
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// Prints the parse results.
		/// </summary>
		//  ---------------------------------------------------------------------------
		public void DebugPrint()
		{
			VeltaLio.DebugLogger.SLogLine( this, 10, "NXParseTable" );
			foreach (System.Data.DataRow row in mMainDT.Rows)
			{
				VeltaLio.DebugLogger.SLogSuppLine( this, 10, 
					row["Tag"]+" : "+row["Value"] );
			}
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// Gets the value of a particular tag within the parse results.
		/// </summary>
		/// <param name="iTag">
		/// The tag to obtain a value for.
		/// </param>
		/// <returns>
		/// The value of the tag.
		/// </returns>
		//  ---------------------------------------------------------------------------
		public string GetNXTagValue( string iTag )
		{
			string tempFilter = "Tag = '"+iTag+"'";
			System.Data.DataRow[] selected = mMainDT.Select(tempFilter);
			if (selected.Length == 0)
			{
				VeltaLio.DebugLogger.SLogLine( this, 1, "End GetNXTagValue (null)");
				return null;
			}
			return (string)selected[0]["Value"];
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// Parses an input message.
		/// </summary>
		/// <param name="iMessage">
		/// The message to parse
		/// </param>
		/// <returns>
		/// True if the method passes, false otherwise.
		/// </returns>
		//  ---------------------------------------------------------------------------
		public bool Parse( string iMessage )
		{
			VeltaLio.DebugLogger.SLogLine( this, 1, "Start NXMessageParser.Parse" );
			VeltaLio.DebugLogger.SLogLine( this, 5, "Msg: "+iMessage );
			bool result = false;
			string element = 
				VeltaLio.StringHelpers.GetBracketedString( iMessage,
				kCommentStart+"access procedure", kCommentEnd );
			VeltaLio.DebugLogger.SLogLine( this, 5, "Element: "+element );
			if (element != null)
			{
				element = VeltaLio.StringHelpers.StripBracketedString( element,
					kCommentStart, kCommentEnd );
				setElement( element );
				result = true;
			}
			element = 
				VeltaLio.StringHelpers.GetBracketedString( iMessage,
				kCommentStart+"ndxid", kCommentEnd );
			VeltaLio.DebugLogger.SLogLine( this, 5, "Element: "+element );
			if (element != null)
			{
				element = VeltaLio.StringHelpers.StripBracketedString( element,
					kCommentStart, kCommentEnd );
				setElement( element );
				result = true;
			}
			element = 
				VeltaLio.StringHelpers.GetBracketedString( iMessage,
				kCommentStart+"protocol", kCommentEnd );
			VeltaLio.DebugLogger.SLogLine( this, 5, "Element: "+element );
			if (element != null)
			{
				element = VeltaLio.StringHelpers.StripBracketedString( element,
					kCommentStart, kCommentEnd );
				setElement( element );
				result = true;
			}
			element = 
				VeltaLio.StringHelpers.GetBracketedString( iMessage,
				kCommentStart+"ndxhost", kCommentEnd );
			VeltaLio.DebugLogger.SLogLine( this, 5, "Element: "+element );
			if (element != null)
			{
				element = VeltaLio.StringHelpers.StripBracketedString( element,
					kCommentStart, kCommentEnd );
				setElement( element );
				result = true;
			}
			element = 
				VeltaLio.StringHelpers.GetBracketedString( iMessage,
				kCommentStart+"ndxport", kCommentEnd );
			VeltaLio.DebugLogger.SLogLine( this, 5, "Element: "+element );
			if (element != null)
			{
				element = VeltaLio.StringHelpers.StripBracketedString( element,
					kCommentStart, kCommentEnd );
				setElement( element );
				result = true;
			}
			element = 
				VeltaLio.StringHelpers.GetBracketedString( iMessage,
				kCommentStart+"error code", kCommentEnd );
			VeltaLio.DebugLogger.SLogLine( this, 5, "Element: "+element );
			if (element != null)
			{
				element = VeltaLio.StringHelpers.StripBracketedString( element,
					kCommentStart, kCommentEnd );
				setElement( element );
				result = true;
			}
			else 
			{
				element = 
					VeltaLio.StringHelpers.GetBracketedString( iMessage,
					kCommentStart+"error", kCommentEnd );
				VeltaLio.DebugLogger.SLogLine( this, 5, "Element: "+element );
				if (element != null)
				{
					element = VeltaLio.StringHelpers.StripBracketedString( element,
						kCommentStart, kCommentEnd );
					setElement( element );
					result = true;
				}
			}
			VeltaLio.DebugLogger.SLogLine( this, 5, "result = "+result.ToString() );
			VeltaLio.DebugLogger.SLogLine( this, 1, "End NXMessageParser.Parse" );
			return result;
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// Stores the key value pair elements within the result table.
		/// </summary>
		/// <param name="iElement">
		/// The element.
		/// </param>
		//  ---------------------------------------------------------------------------
		protected void setElement( string iElement )
		{
			string[] values = System.Text.RegularExpressions.Regex.Split(iElement, @"=\s*");
			if (values.Length == 2)
			{
				values[0] = values[0].ToLower();
				switch (values[0])
				{
					case "access procedure":
						setNXTagValue("access procedure", values[1]);
						break;
					case "ndxid":
						setNXTagValue("ndxid", values[1]);
						break;
					case "protocol":
						setNXTagValue("protocol", values[1]);
						break;
					case "ndxhost":
						setNXTagValue("ndxhost", values[1]);
						break;
					case "ndxport":
						setNXTagValue("ndxport", values[1]);
						break;
					case "error code":
						setNXTagValue("error", values[1]);
						break;
					case "error":
						setNXTagValue("error", values[1]);
						break;
					default:
						break;
				}
			}
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// Compares a specified key to the start of this buffer.
		/// </summary>
		/// <param name="key">
		/// The key to compare.
		/// </param>
		/// <returns>
		/// True if a match, false otherwise.
		/// </returns>
		//  ---------------------------------------------------------------------------
		protected bool compareBuffer(string key) 
		{
			if (buffer.Length <= 0)
				return false;
			if (key.Length <= buffer.Length) 
			{
				if (buffer.StartsWith(key)) 
				{
					buffer = buffer.Substring(key.Length);
					return true;
				}
			} 
			else 
			{
				if (key.StartsWith(buffer)) 
				{
					buffer = "";
					return true;
				}
			}
			return false;
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// Looks to skip whitespace.
		/// </summary>
		/// <returns>
		/// True if something skipped, false otherwise.
		/// </returns>
		//  ---------------------------------------------------------------------------
		protected bool skipWhitespace() 
		{
			bool result = false;
			while ((buffer.Length>0) && (System.Char.IsWhiteSpace(buffer[0]))) 
			{
				buffer = buffer.Substring(1);
				result = true;
			}
			return result;
		}
		//  --------------------------------------------------------------------------
		/// <summary>
		/// Sets a particular NX tag within the results table.
		/// </summary>
		/// <param name="iTag">
		/// The tag to set.
		/// </param>
		/// <param name="iValue">
		/// The value of the tag.
		/// </param>
		//  ---------------------------------------------------------------------------
		protected void setNXTagValue( string iTag, string iValue )
		{
			VeltaLio.DebugLogger.SLogLine( this, 1, "Start setNXTagValue" );
			try
			{
				string tempFilter = "Tag = '"+iTag+"'";
				System.Data.DataRow[] selected = mMainDT.Select(tempFilter);
				if (selected.Length == 0)
				{
					VeltaLio.DebugLogger.SLogLine( this, 5, "tag = "+iTag+" value = "+iValue );
					System.Data.DataRow newRow = mMainDT.NewRow();
					newRow["Tag"] = iTag.ToLower();
					newRow["Value"] = iValue.ToLower();
					mMainDT.Rows.Add(newRow);
				}
				else
				{
					selected[0]["Value"] = iValue;
				}
				mDS.AcceptChanges();
			}
			catch (Exception e)
			{
				VeltaLio.DebugLogger.SLogLine( this, 0, "setNXTagValue threw "+e.Message );
			}
			VeltaLio.DebugLogger.SLogLine( this, 1, "End setNXTagValue" );
			return;
		}

	}
}
