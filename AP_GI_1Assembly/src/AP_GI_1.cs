/*
 * Logs in to a gateway that answers ordinary web requests with GIS tag data, and records progress
 * in the string mState, which AP_Login returns. AP_Init must run first, because it creates the
 * parser and the transaction that every step shares. AP_Login fetches the probe URLs in
 * kArbitraryURL until one yields GIS data, follows message type 110 replies through nexturl, posts
 * the credentials to loginurl, and polls loginresultsurl while replies stay 140/201. Each send
 * helper parses its reply into the shared mParser, and the next step reads its tags from there.
 * AP_Logout uses the logoffurl left by the last reply, while AP_Abort and AbortConnect.Abort cut
 * the exchange short.
 */
using System;
using System.Net;
using VeltaLio;

using taltaFen;
using System.Resources;

namespace AP_GI_1Assembly
{
	/// <summary>
	/// The lifecycle methods return "success", while AP_Login and AP_Logout return mState.
	/// </summary>
	public class AP_GI_1 : BaseAuthenticator
	{
		// New Direction Control State machine :- the derived class should manipulate this
		// mState could be one of :-
		//	login,logout,abort,cancel,
		//	http,accept,reject,fail,
		//	timeout,
		//	error 
		//  gis
		protected string mState;
		/// <summary>
		/// Each send helper calls Parse on its reply here, and AP_Login, AP_Logout and doDelay read
		/// tags back from this same object.
		/// </summary>
		protected GISMessageParser mParser;
		/// <summary>
		/// One transaction per instance; sendGetParse and postGetParse pass its Cookie from the
		/// previous reply into the next request.
		/// </summary>
		protected HttpTransaction mTransaction;
		/// <summary>
		/// After AP_Login's first loop this points at the probe URL that produced GIS data, and
		/// encodeCredentials sends it as OriginatingServer. It equals kArbitraryURL.Length when
		/// every probe failed.
		/// </summary>
		protected int mArbitraryURLIndex;
		/// <summary>
		/// Set true only when a response status is neither 200 nor 302. At exit it makes
		/// FailureCode InvalidHttp instead of the parsed responsecode.
		/// </summary>
		protected bool bHttp;
		/// <summary>
		/// Probe URLs, tried in order, one pass per AP_Login call.
		/// </summary>
		protected string[] kArbitraryURL = 
			{
				"http://www.google.com",
				"http://www.tired.com",
			};

		public AP_GI_1()
		{
		}

		// Authenticator Methods. These are inovked by HPLapp.

		public override string AP_Init() 
		{
			DebugLogger.SLogLine(this,1,"Start AP_Init");
			mArbitraryURLIndex = 0;
			mState = "initial";
			// AP_Login and the send helpers use these objects, so this must run before any login.
			mParser = new GISMessageParser();
			mTransaction = new HttpTransaction();
			DebugLogger.SLogLine(this,1,"End AP_Init");
			return "success";
		}

		public override string AP_Shutdown() 
		{
			DebugLogger.SLogLine(this,1,"Start AP_Shutdown");
			mState = "shutdown";
			// ServicePointManager is process-wide, so clearing the certificate policy affects
			// every HTTP client in the process.
			System.Net.ServicePointManager.CertificatePolicy = null;
			mParser = null; 
			if(mTransaction!=null)
				mTransaction.Dispose();
			DebugLogger.SLogLine(this,1,"End AP_Shutdown");

			return "success";
		}

		public override string AP_ConnStatus() 
		{
			DebugLogger.SLogLine(this,1,"Start AP_ConnStatus");
			DebugLogger.SLogLine(this,1,"End AP_ConnStatus");
			return "success";
		}
		
		public override string AP_Login(string username, string password) 
		{
			DebugLogger.SLogLine(this,1, "Start AP_Login");
			DebugLogger.SLogLine(this, 2, "username = " + username);
			DebugLogger.SLogLine(this, 2, "password = *******");
			DebugLogger.SLogResponseInfo(this, 5, "**************New Connection Attempt**************");
			mState = "login";
			// Reset so an HTTP failure from an earlier login doesn't decide this login's failure
			// code.
			bHttp = false;

			mArbitraryURLIndex = 0; //Restart counter
			DebugLogger.SLogLine(this,5,"initial get " + kArbitraryURL[mArbitraryURLIndex]);
			// Each probe URL gets one initialSendGetParse call, which may itself send up to four
			// requests. With two URLs: if the first fails and the second succeeds, the loop ends
			// with index 1; if both fail, index becomes 2, which equals Length.
			while (mArbitraryURLIndex < kArbitraryURL.Length && !initialSendGetParse(kArbitraryURL[mArbitraryURLIndex]) )
			{
				//if cancelled/abort - no need to go all the way to exit
				if (AbortConnect.Abort == true)
				{
					DebugLogger.SLogLine(this, 5, "Cancel connect request by user");
					mState = "cancel";
					break;
				}

				DebugLogger.SLogLine(this,5,"retry initial get");
				DebugLogger.SLogLine(this,5,"initial get " + kArbitraryURL[mArbitraryURLIndex]);
				mArbitraryURLIndex ++;
			}
			
			// if cancelled/abort - no need to go all the way to exit
			if (mState == "abort" || mState == "cancel")
			{
				goto exit;
			}

			// check for Retry connection counter
			if (mArbitraryURLIndex >= kArbitraryURL.Length)
			{
				DebugLogger.SLogLine(this, 5, "initial get failed after " + kArbitraryURL.Length.ToString() + " tries");
				// no need to check parser as we recognize a failed get as a stop/abort to the loop
			}
			else if (mState == "notapplicable")
			{
				DebugLogger.SLogLine(this, 5, "iState returned: " + mState);
			}
			else // we did not aborr/cancel or otherwise failed...
			{
				mParser.DebugPrint();
				DebugLogger.SLogLine(this,5,"Is proxy? check");
				// Message type 110 replies are followed one hop at a time. Each must carry
				// responsecode 200 and a nexturl, and each hop waits for the reply's delay before
				// the GET.
				while(mParser.GetGISTagValue("messagetype") == "110")
				{
					if (AbortConnect.Abort == true)
					{
						DebugLogger.SLogLine(this, 5, "Cancel connect request by user");
						mState = "cancel";
						goto exit; //Break from the Big While Loop
					}

					DebugLogger.SLogLine(this,5,"Is proxy");

					if (mParser.GetGISTagValue("responsecode") != "200" ||
						mParser.GetGISTagValue("nexturl") == null)
					{
						mState = "fail";
						DebugLogger.SLogLine(this,0,"GIS error, invalid GIS data");
						DebugLogger.SLogLine(this,10,"Message Type:Response Code " + mParser.GetGISTagValue("messagetype") + mParser.GetGISTagValue("responsecode"));
						goto exit;
					}
					doDelay();
					string nexturl = mParser.GetGISTagValue("nexturl");
					DebugLogger.SLogLine(this,5,"Get proxy: " + nexturl);
					if (!sendGetParse(nexturl, false))
					{
						goto exit;
					}
					DebugLogger.SLogLine(this,5,"Got from proxy");
					mParser.DebugPrint();
				}

				DebugLogger.SLogLine(this,5,"Redirect with no error? check");

				// After the hops, only type 100 with responsecode 0 and a loginurl may proceed.
				// The "fail" written here is replaced by "error" at the invalid label.
				if (mParser.GetGISTagValue("messagetype") != "100" ||
					mParser.GetGISTagValue("responsecode") != "0" ||
					mParser.GetGISTagValue("loginurl") == null)
				{
					mState = "fail";
					DebugLogger.SLogLine(this,10,"Message Type:Response Code " + mParser.GetGISTagValue("messagetype") + mParser.GetGISTagValue("responsecode"));
					DebugLogger.SLogLine(this,0,"GIS error, invalid GIS data");
					goto invalid;
				}
				
				string url = mParser.GetGISTagValue("loginurl");
				
				DebugLogger.SLogLine(this,5,"Redirecting to: " + url);
				
				// Posts the form built by encodeCredentials, with the current cookie, to the login
				// URL.
				if (!postGetParse(url, username, password))
				{
					goto exit;
				}


				mParser.DebugPrint();

				DebugLogger.SLogLine(this,5,"Is Authentication reply?");
			
				// The login reply must be type 120 or 140 and carry responsecode 201, 50 or 100.
				// Any other combination ends as "error".
				if (mParser.GetGISTagValue("messagetype") != "120"&&
					mParser.GetGISTagValue("messagetype") != "140")
				{
					mState = "fail";
					DebugLogger.SLogLine(this,0,"GIS error, invalid GIS data");
					goto invalid;
				}
				DebugLogger.SLogLine(this,5,"Is Authentication reply? no error");
			
				if (mParser.GetGISTagValue("responsecode") != "201"&&
					mParser.GetGISTagValue("responsecode") != "50"&&
					mParser.GetGISTagValue("responsecode") != "100")
				{
					mState = "fail";
					DebugLogger.SLogLine(this,0,"GIS error, invalid GIS data");
					DebugLogger.SLogLine(this,10,"Message Type:Response Code " + mParser.GetGISTagValue("messagetype") + mParser.GetGISTagValue("responsecode"));
					goto invalid;
				}
				DebugLogger.SLogLine(this,5,"Is Authentication POLLING reply?");
				// 201 means the result isn't ready yet. Both loginresultsurl and abortloginurl are
				// required, because a failed poll must be able to send the abort request.
				if (mParser.GetGISTagValue("responsecode") == "201")
				{
					DebugLogger.SLogLine(this,5,"Is Authentication POLLING");
					if (mParser.GetGISTagValue("loginresultsurl") == null ||
						mParser.GetGISTagValue("abortloginurl") == null)
					{
						mState = "fail";
						DebugLogger.SLogLine(this,0,"GIS error, invalid GIS data");
						DebugLogger.SLogLine(this,10,"Message Type:Response Code " + mParser.GetGISTagValue("messagetype") + mParser.GetGISTagValue("responsecode"));
						goto exit;
					}
					doDelay();
					url = mParser.GetGISTagValue("loginresultsurl");
					
					DebugLogger.SLogLine(this,5,"Get login result: " + url);
				
					// A failed poll jumps to abortlogin so the gateway is told to drop the
					// attempt, rather than leaving it pending.
					if (!sendGetParse(url, false))
					{
						goto abortlogin;
					}
					mParser.DebugPrint();
					DebugLogger.SLogLine(this,5,"Is polling reply?");
				
					// Polling repeats while replies stay 140/201, waiting each reply's delay. Each
					// reply must supply loginresultsurl again.
					while (mParser.GetGISTagValue("messagetype") == "140" &&
						mParser.GetGISTagValue("responsecode") == "201")
					{
						DebugLogger.SLogLine(this,5,"Is polling reply");
						doDelay();
						url = mParser.GetGISTagValue("loginresultsurl");
					
						DebugLogger.SLogLine(this,5,"Get polling login result: " + url);
				
						if (!sendGetParse(url, false))
						{
							goto abortlogin;
						}
						mParser.DebugPrint();
					}
					DebugLogger.SLogLine(this,5,"Is polling reply?");
			
					// The closing poll reply must be type 140 with responsecode 50 or 100;
					// anything else is "fail".
					if (mParser.GetGISTagValue("messagetype") != "140")
					{
						mState = "fail";
						DebugLogger.SLogLine(this,0,"GIS error, invalid GIS data");
						DebugLogger.SLogLine(this,10,"Message Type:Response Code " + mParser.GetGISTagValue("messagetype") + mParser.GetGISTagValue("responsecode"));
						goto exit;
					}

					if (mParser.GetGISTagValue("responsecode") != "50" &&
						mParser.GetGISTagValue("responsecode") != "100")
					{
						mState = "fail";
						DebugLogger.SLogLine(this,0,"GIS error, invalid GIS data");
						DebugLogger.SLogLine(this,10,"Message Type:Response Code " + mParser.GetGISTagValue("messagetype") + mParser.GetGISTagValue("responsecode"));
						goto exit;
					}
				}
				DebugLogger.SLogLine(this,5,"Got a result finally");
				// Responsecode 50 becomes "accept" and 100 becomes "reject", whether the code came
				// straight from the login reply or from polling.
				if (mParser.GetGISTagValue("responsecode") == "50"){
					mState = "accept";
				}
				else if (mParser.GetGISTagValue("responsecode") == "100"){
					mState = "reject";
				}
				else
				{
					mState = "error";
					goto exit;
				}
			} 
		// Unless bHttp was set, the failure code is the last parsed responsecode. For example, a
		// reject with "100" gives 100. Convert.ToInt32 gives 0 for a null string.
		exit:
			if(!bHttp)
				ConnectionFailureReason.FailureCode = Convert.ToInt32(mParser.GetGISTagValue("responsecode"));
			else
				ConnectionFailureReason.FailureCode = ConnectionFailureReason.InvalidHttp;

			DebugLogger.SLogLine(this,5,"Final state: " + mState);
			DebugLogger.SLogLine(this,1,"End AP_Login");

			return mState;

		// The labels below the return run only through goto. invalid turns a failed message check
		// into "error".
		invalid:
			mState = "error";
			goto exit;

		// bIsAbortUrl is true, so this request goes out even when the user's cancel flag is set.
		// The reply must be type 150.
		abortlogin:
			if (!sendGetParse(mParser.GetGISTagValue("abortloginurl"), true))
			{
				mState = "fail";
				DebugLogger.SLogLine(this,0,"GIS error, invalid GIS data");
				goto exit;
			}
			// parse results by message/response code
			// if success comes back then something probably went wrong on the other end
			if (mParser.GetGISTagValue("messagetype") != "150")
			{
				mState = "fail";
				DebugLogger.SLogLine(this,0,"GIS error, invalid GIS data");
				goto exit;
			}
			// 151 confirms the abort. 50 means the login had succeeded after all, so the state is
			// set to accept and AP_Logout ends the session; AP_Login then returns whatever
			// AP_Logout leaves in mState.
			if (mParser.GetGISTagValue("responsecode") == "151")
			{
				mState = "abort";
				goto exit;
			}
			else if (mParser.GetGISTagValue("responsecode") == "50")
			{
				mState = "accept";
				AP_Logout();
				goto exit;
			}
			
			// mangled GIS message
			mState = "fail";
			DebugLogger.SLogLine(this,0,"GIS error, invalid GIS data");
			goto exit;
		}

		/// <summary>
		/// Acts only in the "accept" state and otherwise returns mState unchanged. It needs mParser
		/// to still hold the logoffurl from the accepting reply. If sendGetFinal fails, mState is
		/// "fail" after a parse failure, or stays "accept" after an exception.
		/// </summary>
		public override string AP_Logout()
		{
			DebugLogger.SLogLine(this,1,"Start AP_Logout");

			if(mState == "accept")
			{
				if (mParser.GetGISTagValue("logoffurl") == null)
				{
					mState = "fail";
					DebugLogger.SLogLine(this,0,"GIS error, invalid GIS data");
				}
				else if (sendGetFinal(mParser.GetGISTagValue("logoffurl")))
				{
					if(mParser.GetGISTagValue("messagetype") != "130" ||
						mParser.GetGISTagValue("responsecode") != "150")
					{
						mState = "fail";
						DebugLogger.SLogLine(this,0,"GIS error, invalid GIS data");
					}
					else
						mState = "logout";
				}
			}
			DebugLogger.SLogLine(this,1,"End AP_Logout");
			return mState;		
		}

		/// <summary>
		/// This sets the transaction's own AbortRequest flag; the loops in this class check
		/// AbortConnect.Abort separately.
		/// </summary>
		public override string AP_Abort()
		{
			DebugLogger.SLogLine(this,1,"Start AP_Abort");
			if (mTransaction != null)
				mTransaction.AbortRequest = true;
			DebugLogger.SLogLine(this,1,"End AP_Abort");

			return "success";
		}


		/// <summary>
		/// Makes up to four GETs for one probe URL. After each reply with no GIS data, it follows
		/// RedirectURL with that reply's cookie. mState ends as gis, fail, notapplicable, cancel or
		/// error.
		/// </summary>
		protected bool initialSendGetParse(string iURL)
		{
			DebugLogger.SLogLine(this, 5, "Start initialSendGetParse");
			bool bRet = false;
			string url = iURL;
			string cookie = null;
			int attempt = 0;

			try 
			{
				while(attempt < 4 && bRet == false)
				{
					if (AbortConnect.Abort == true)
					{
						mState = "cancel";
						bRet = false;
						break;
					}

					// The cookie is null on the first attempt, and on later attempts it is the
					// cookie of the reply that redirected here.
					mTransaction.SendGetRequest(url, 0, 0, cookie, false);
					DebugLogger.SLogLine(this,10,"SendGetRequest Attempt : " + (attempt + 1));

					HttpStatusCode rsp = mTransaction.RecvResponse();

					// Only 200 and 302 are accepted. Any other status stops at once with no retry
					// and marks the failure as HTTP via bHttp.
					if(!(rsp == HttpStatusCode.OK || 
						rsp == HttpStatusCode.Found))
					{
						DebugLogger.SLogLine(this,0,"GIS error: unexpected http status: " + rsp);
						mState = "fail";
						bRet = false;
						bHttp = true;
						break;
					}

					DebugLogger.SLogLine(this,20,"CONTENT");
					DebugLogger.SLogLine(this,20,mTransaction.ResponseContent);
					// bRet takes Parse's result inside the condition, so a successful parse also
					// ends the while loop.
					if (!(bRet = mParser.Parse(mTransaction.ResponseContent)))
					{
						DebugLogger.SLogLine(this,20,"Parser was unable to parse response content");
						url = mTransaction.RedirectURL;
						if (url == null || url == "")
						{
							DebugLogger.SLogLine(this,5,"No redirect URL found");
							// A 200 reply with no GIS data and no redirect gives "notapplicable";
							// a 302 with neither gives "fail". Either way, the goto skips the
							// state logic after the loop.
							if (rsp == HttpStatusCode.OK)
							{
								DebugLogger.SLogLine(this,10,"OK with no GIS data");
								mState = "notapplicable";
							}
							else
							{
								DebugLogger.SLogLine(this,0,"GIS error: 302 with no GIS data or redirect");
								mState = "fail";
							}
							bRet = false;
							goto end;
						}
						cookie = mTransaction.Cookie;
					}
					// Example: three redirects followed by GIS data on the fourth request
					// succeeds; four redirects with no GIS data leave bRet false and set "fail"
					// below.
					attempt ++;
				}

				// Keeps "cancel" from being overwritten by "fail".
				if (mState == "cancel" && !bRet)
				{
					goto end;
				}

				if (!bRet) 
				{
					mState = "fail";
				}
				else
				{
					mState = "gis";
				}
			} 
			catch (Exception e)
			{
				mState = "error";
				DebugLogger.SLogLine(this,0,"Threw " + e.Message);
				bRet = false;
			}
			end:
			DebugLogger.SLogLine(this, 5, "End initialSendGetParse");
			return bRet;
		}


		/// <summary>
		/// Sends a single GET and doesn't follow redirects. When the cancel flag is set and this
		/// isn't the abort URL, it returns false without sending and leaves mState unchanged.
		/// </summary>
		protected bool sendGetParse(string iURL, bool bIsAbortUrl)
		{
			DebugLogger.SLogLine(this, 5, "Start sendGetParse");

			bool bRet = false;
			try 
			{

				if (AbortConnect.Abort == true && !bIsAbortUrl)
				{
					DebugLogger.SLogLine(this,5,"Cancel connect request by user [sendGetParse]");
					goto end;
				}

				
				DebugLogger.SLogLine(this,10,"URL=" + iURL);
				mTransaction.SendGetRequest(iURL, 0, 0, mTransaction.Cookie, false);
				// timeouts are hanled by the mTransaction object directly
				// they are exposed by the idle timeout and global timeout in the config.txt file
				HttpStatusCode rsp = mTransaction.RecvResponse();

				if(!(rsp == HttpStatusCode.OK ||
					rsp == HttpStatusCode.Found))
				{
					DebugLogger.SLogLine(this,0,"GIS error: unexpected http status");
					mState = "fail";
					bHttp = true;
					goto end;
				}

				DebugLogger.SLogLine(this,20,"CONTENT");
				DebugLogger.SLogSuppLine(this,20,mTransaction.ResponseContent);
				if (!mParser.Parse(mTransaction.ResponseContent)) 
				{
					mState = "fail";
					DebugLogger.SLogLine(this,0,"GIS error: no gis data");
					bRet = false;
					goto end;
				}
				mState = "gis";
				bRet = true;
			} 
			catch (Exception e)
			{
				mState = "error";
				DebugLogger.SLogLine(this,0,"Threw " + e.Message);
				bRet = false;
			}
			end:
			DebugLogger.SLogLine(this, 5, "End sendGetParse");
			return bRet;
		}

		/// <summary>
		/// Posts the encoded credentials to the login URL.
		/// </summary>
		protected bool postGetParse(string iURL, string iUsername, string iPassword)
		{
			DebugLogger.SLogLine(this, 5, "Start postGetParse");

			bool bRet = false;
			if (AbortConnect.Abort == true)
			{
				DebugLogger.SLogLine(this,5,"Cancel connect request by user [postGetParse]");
				mState = "cancel";
				goto end;
			}

			try 
			{
				string credentials = encodeCredentials(iUsername, iPassword);
					
				// TEST - log every bit
				if(DebugLogger.SReportLogLevel(GetType().ToString()) >= 20)
				{
					// At log level 20 and above the URI is taken apart for logging. A malformed
					// URL throws here and is caught below as "error".
					Uri loginUri = new Uri(iURL);
					DebugLogger.SLogLine(this,20, "URI AbsolutePath : " + loginUri.AbsolutePath);
					DebugLogger.SLogSuppLine(this,20, "URI AbsoluteUri : " + loginUri.AbsoluteUri);
					DebugLogger.SLogSuppLine(this,20, "URI Host : " + loginUri.Host);
					DebugLogger.SLogSuppLine(this,20, "URI LocalPath : " + loginUri.LocalPath);
					DebugLogger.SLogSuppLine(this,20, "URI PathAndQuery : " + loginUri.PathAndQuery);
					DebugLogger.SLogSuppLine(this,20, "URI Port : " + loginUri.Port.ToString());
					DebugLogger.SLogSuppLine(this,20, "URI Scheme : " + loginUri.Scheme);
					DebugLogger.SLogSuppLine(this,20, "URI UserInfo : " + loginUri.UserInfo);
				}
				
				mTransaction.SendPostRequest(iURL, credentials, 0, 0, mTransaction.Cookie);
				HttpStatusCode rsp = mTransaction.RecvResponse();

				if(!(rsp == HttpStatusCode.OK ||
					rsp == HttpStatusCode.Found))
				{
					DebugLogger.SLogLine(this,0,"GIS error: unexpected http status");
					mState = "fail";
					bHttp = true;
					goto end;
				}

				DebugLogger.SLogLine(this,20,"CONTENT");
				DebugLogger.SLogSuppLine(this,20,mTransaction.ResponseContent);
				// This failure returns directly, so the end log line is skipped.
				if (!mParser.Parse(mTransaction.ResponseContent)) 
				{
					mState = "fail";
					DebugLogger.SLogLine(this,0,"GIS error: no gis data");
					return false;
				}
				mState = "gis";
				bRet = true;
			} 
			catch (Exception e)
			{
				mState = "error";
				DebugLogger.SLogLine(this,0,"Threw " + e.Message);
				bRet = false;
			}
			end:
			DebugLogger.SLogLine(this, 5, "End postGetParse");
			return bRet;
		}	
	
		/// <summary>
		/// Sends a GET with no cookie and true as the last argument. Unlike the other helpers it
		/// doesn't check the HTTP status, and an exception leaves mState untouched.
		/// </summary>
		protected bool sendGetFinal(string iURL){
			DebugLogger.SLogLine(this, 5, "Start sendGetFinal");
			bool bRet = false;
			try 
			{
				DebugLogger.SLogLine(this,10,"URL=" + iURL);
				mTransaction.SendGetRequest(iURL, 0, 0, null, true);
				HttpStatusCode rsp = mTransaction.RecvResponse();

				DebugLogger.SLogLine(this,20,"CONTENT");
				DebugLogger.SLogSuppLine(this,20,mTransaction.ResponseContent);

				if (!mParser.Parse(mTransaction.ResponseContent)) 
				{
					mState = "fail";
					DebugLogger.SLogLine(this,0,"GIS error: no gis data");
					bRet = false;
					goto end;
				}
				bRet = true;

			} 
			catch (Exception e)
			{
				DebugLogger.SLogLine(this, 0, "Threw " + e.Message);
				bRet = false;
			}
			end:
			DebugLogger.SLogLine(this, 5, "End sendGetFinal");	
			return bRet;		
		}

		/// <summary>
		/// Builds the form body in this fixed order: Password, FNAME=0, button=Login,
		/// OriginatingServer (the probe URL at mArbitraryURLIndex), then UserName. Each value
		/// passes through EncodeForHTTPPost.
		/// </summary>
		protected string encodeCredentials(string iUserName, string iPassword)
		{
			string e_iUserName 
				= StringHelpers.EncodeForHTTPPost (iUserName, true);
			string e_iPassword 
				= StringHelpers.EncodeForHTTPPost (iPassword, true);
			string e_iORIGURL = StringHelpers.EncodeForHTTPPost(kArbitraryURL[mArbitraryURLIndex], false);
			return "Password=" + e_iPassword
				+ "&FNAME=0&button=Login&OriginatingServer=" 
				+ e_iORIGURL 
				+ "&UserName=" + e_iUserName;
		}

		
		/// <summary>
		/// Blocks the calling thread for the reply's delay tag in milliseconds; for example, "1500"
		/// waits 1.5 seconds. The abort flags aren't checked while it sleeps, and a null tag value
		/// converts to 0.
		/// </summary>
		protected void doDelay()
		{
			if(mParser.GetGISTagValue("delay")!="")
			{
				int delay = Convert.ToInt32(mParser.GetGISTagValue("delay"));
				System.Threading.Thread.Sleep(delay);
			}
		}
	}
}
