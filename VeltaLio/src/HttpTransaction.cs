/*
 * Runs one HTTP request at a time with HttpWebRequest and waits for the result with a timeout. A
 * caller first builds the request with SendGetRequest or SendPostRequest, each of which calls
 * Clear so the instance can be reused. Then RecvResponse writes any POST body, starts
 * BeginGetResponse and blocks on mAllDone. That event is set either by respCallback on a
 * thread-pool thread or by timeoutCallback once mTimer expires, and both take mAsyncLock.
 * Afterwards either the abort path or handleResponse runs, leaving the status code, content,
 * redirect data and cookie in fields read through properties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Threading;
using System.IO;
using System.Web;


namespace VeltaLio
{
    public class HttpTransaction
    {
        #region constructor
        public HttpTransaction()
        {
            mRequest = null;
            mResponse = null;
            mAllDone = new ManualResetEvent(false);
            mCallbackDone = new ManualResetEvent(false);
            // Created disarmed (infinite due time) with this instance as its state; only
            // RecvResponse arms it.
            mTimer = new Timer(new TimerCallback(timeoutCallback), this, Timeout.Infinite, Timeout.Infinite);
            mCookie = null;
            mAsyncLock = new object();
        }

        // cleanup
        public virtual void Dispose()
        {
            // Clear closes any held response and disarms the timer before the timer is disposed.
            Clear();
            if (mTimer != null)
                mTimer.Dispose();
            mTimer = null;
        }
        
        // Clear the transaction so it can be re-used
        public virtual void Clear()
        {
            mURI = null;
            mRequest = null;
            if (mResponse != null)
                mResponse.Close();
            mResponse = null;
            mPostData = null;
            mStatusCode = HttpStatusCode.Unused;
            mWebExceptionStatus = WebExceptionStatus.Success;
            mResponseContent = null;
            mRedirectURL = null;
            mRedirectDelay = null;
            mCookie = null;
            mAbortRequested = false;
            // Disarms any timeout left from the previous request.
            if (mTimer != null)
                mTimer.Change(Timeout.Infinite, Timeout.Infinite);
            // mAllDone is manual-reset, so it must be cleared before each wait or RecvResponse
            // would return at once. mCallbackDone is reset in RecvResponse instead, and
            // mStatusString is not cleared, so it keeps the last error until a new one is written.
            mAllDone.Reset();
        }

        #endregion
        #region Properties
        /// <summary>
        /// The empty setters make StatusString, ResponseContent, RedirectURL and RedirectDelay
        /// read-only in effect: assignments are ignored.
        /// </summary>
        public string StatusString
        {
            get { return mStatusString; }
            set { }
        }

        public string ResponseContent
        {
            get { return mResponseContent; } 
            set { }
        }

        public string RedirectURL
        {
            get { return mRedirectURL; } 
            set { }
        }
        public string RedirectDelay
        {
            get { return mRedirectDelay; }
            set { }
        }
        /// <summary>
        /// Any assignment, even false, sets the abort flag and releases a thread waiting in
        /// RecvResponse; only Clear resets the flag.
        /// </summary>
        public bool AbortRequest
        {
            get { return mAbortRequested; } 
            set
            {
                mAbortRequested = true;
                if (mAllDone != null)
                    mAllDone.Set();
            }
        }
        /// <summary>
        /// Not sent automatically: pass it as iCookie to a Send method. Clear sets it to null and
        /// handleResponse overwrites it, so read it before the next Send.
        /// </summary>
        public string Cookie
        {
            get { return mCookie; }
            set { mCookie = value; }
        }
        #endregion
        #region Request configuration
        /// <summary>
        /// Requires a prior Send call, since mRequest is null until then and Clear sets it back to
        /// null. The credentials string follows "Basic " as given, so it must already be base64 of
        /// user:password as Basic authentication expects.
        /// </summary>
        public void SetCredentials(string credentials)
        {
            mRequest.PreAuthenticate = true;
            String encHeader = "Authorization: Basic " + credentials;
            mRequest.Headers.Add(encHeader);
        }

        // set specified request options
        protected virtual void configureRequest()
        {
            // Redirects are not followed, so the redirect response itself reaches handleResponse,
            // which extracts its URL and delay.
            mRequest.AllowAutoRedirect = false;
            // This Timeout governs the synchronous GetRequestStream and GetResponse calls; the
            // asynchronous BeginGetResponse wait relies on mTimer instead, with the same 60-second
            // value.
            mRequest.Timeout = kDefaultTimeout;
            mRequest.KeepAlive = false;
            mRequest.UserAgent = "sydeTixConnect";
            mRequest.ProtocolVersion = HttpVersion.Version11;
        }
        
        // send a get request specifying a url
        public virtual bool SendGetRequest(string iURL, int iStartRange, int iEndRange, string iCookie, bool iCloseConnection)
        {
            // Only builds the request; nothing is sent until RecvResponse. Returns false if the
            // URL or request creation throws.
            try
            {
                Clear();
                string aURL = HttpHelpers.FixupURL(iURL);
                DebugLogger.SLogLine(this, 10, "SendGetRequest- URI" + aURL);
                mURI = new Uri(aURL, false);
                mRequest = (HttpWebRequest)WebRequest.Create(mURI);
                configureRequest();
                // configureRequest already sets KeepAlive to false, so this flag matters only when
                // a subclass override turns it on.
                if (iCloseConnection)
                    mRequest.KeepAlive = false;
                mRequest.Method = "GET";
                // A range is added only when iEndRange is positive. For example, 0 and 1023 asks
                // for bytes 0 through 1023, the first 1024, while an iEndRange of 0 requests the
                // whole resource.
                if (iEndRange > 0)
                {
                    mRequest.AddRange(iStartRange, iEndRange);
                }
                if (iCookie != null)
                {
                    mRequest.Headers.Add("Cookie", iCookie);
                    DebugLogger.SLogLine(this, 10, "SendGetRequest- Cookie set");
                }

                return true;
            }
            catch (System.Exception e)
            {
                DebugLogger.SLogLine(this, 0, "SendGetRequest exception " + e.Message);
                return false;
            }
        }


        // send a post request specifying url and post data
        public virtual bool SendPostRequest(string iURL, string iPostData, int iStartRange, int iEndRange, string iCookie)
        {
            // Builds the request like SendGetRequest but returns false on any exception without
            // logging. The body is only stored here; RecvResponse encodes it as ASCII and writes
            // it, so it must already be form-url-encoded and not null.
            try
            {
                Clear();
                string aURL = HttpHelpers.FixupURL(iURL);
                mURI = new Uri(aURL, false);

                DebugLogger.SLogLine(this, 10, "SendPostRequest - URI" + aURL);
                
                mRequest = (HttpWebRequest)WebRequest.Create(mURI);
                configureRequest();
                mRequest.AllowWriteStreamBuffering = true;
                mRequest.ContentType = "application/x-www-form-urlencoded";
                mPostData = iPostData;
                mRequest.Method = "POST";

                if (iEndRange > 0)
                {
                    mRequest.AddRange(iStartRange, iEndRange);
                }
                if (iCookie != null)
                {
                    mRequest.Headers.Add("Cookie", iCookie);
                    DebugLogger.SLogLine(this, 10, "SendPostRequest - Cookie set");
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region request processing
        // finish up a request that was aborted
        protected virtual void handleAbortCase()
        {
            DebugLogger.SLogLine(this, 1, "Start handleAbortCase");
            // Acts only when an abort was requested, either by the timeout or through
            // AbortRequest. It then cancels the request, waits for its callback, drops any
            // response and forces BadRequest so the caller sees a failure.
            if (AbortRequest)
            {
                if (mRequest != null)
                {
                    // Abort completes the pending call, so respCallback runs for this request
                    // before the request is dropped.
                    mRequest.Abort();
                    // Waiting keeps respCallback from storing a response after it is dropped
                    // below. mCallbackDone was reset in RecvResponse before BeginGetResponse, so
                    // this waits for this request's callback only.
                    mCallbackDone.WaitOne();
                }
                mRequest = null;
                if (mResponse != null)
                {
                    DebugLogger.SLogLine(this, 5, "close response");
                    mResponse.Close();
                    mResponse = null;
                }
                mResponseContent = null;
                mStatusCode = HttpStatusCode.BadRequest;
            }
            DebugLogger.SLogLine(this, 1, "End handleAbortCase");
        }

        // pick up redirect and cookie data from the response
        protected virtual void handleResponse()
        {
            DebugLogger.SLogLine(this, 1, "Start handleResponse");
            // Runs after the body has been read into mResponseContent, so the helpers get both the
            // response and its content.
            mRedirectURL = HttpHelpers.GetHttpRedirectURL(mResponse, mResponseContent);
            mRedirectDelay = HttpHelpers.GetHttpRedirectDelay(mResponse, mResponseContent);
            // Replaces any cookie set through the Cookie property with what the helper returns.
            mCookie = HttpHelpers.GetHttpCookie(mResponse, mResponseContent, mRedirectURL);
            DebugLogger.SLogLine(this, 1, "End handleResponse");
        }

        // receive the response 
        // this routine will block
        public virtual HttpStatusCode RecvResponse()
        {
            // Precondition: a Send call has succeeded; otherwise mRequest is null and this throws.
            DebugLogger.SLogLine(this, 1, "Start RecvResponse");
            
            if (mRequest.Method == "POST")
            {
                DebugLogger.SLogLine(this, 10, "mRequest is post type");
                
                // ASCII encoding turns any non-ASCII character into '?'. The body is written
                // synchronously before the async call, under the request's Timeout rather than
                // mTimer.
                byte[] postData = System.Text.Encoding.ASCII.GetBytes(mPostData);
                Stream reqst = mRequest.GetRequestStream();
                reqst.Write(postData, 0, postData.Length);
                reqst.Close();
            }
            #region SendAsync
            mCallbackDone.Reset();
            DebugLogger.SLogLine(this, 10, "start async");
            mRequest.BeginGetResponse(
                new AsyncCallback(respCallback), this);

            // Armed only after BeginGetResponse has started. If no callback sets mAllDone within
            // kDefaultTimeout (60 seconds), timeoutCallback marks the abort and releases the wait.
            mTimer.Change(kDefaultTimeout, Timeout.Infinite);
            mAllDone.WaitOne();                                 // wait for response to come back
            DebugLogger.SLogLine(this, 10, "wait was signaled");

            mTimer.Change(Timeout.Infinite, Timeout.Infinite);
            handleAbortCase();
            // After an abort, handleAbortCase has already nulled mResponse, so handleResponse runs
            // only for requests that completed. The response is closed here once its data has been
            // taken.
            if (mResponse != null)
            {
                handleResponse();
                DebugLogger.SLogLine(this, 5, "close response");
                mResponse.Close();
                mResponse = null;
            }
            #endregion
            DebugLogger.SLogLine(this, 1, "End RecvResponse");
            // The code comes from respCallback, or is BadRequest after an abort. If the callback
            // got a WebException that carried no response, nothing sets the code and it stays
            // Unused from Clear. If the WebException carried an error response such as a 404, that
            // response's content and code are used.
            return mStatusCode;
        }
        #endregion
        #region raw netowrk wrappers

        
        // timeout function. called by the timer if the response did not arrive in time;
        // marks the request as aborted and wakes up the waiting thread
        protected void timeoutCallback(object state) //timeout
        {
            // state is the instance passed when the timer was created, so aTransaction is this
            // same transaction.
            if (state != null)
            {
                DebugLogger.SLogLine(this, 0, "Http Request timed out");
                HttpTransaction aTransaction = (HttpTransaction)state;

                if (aTransaction != null)
                {
                    // serialize access with the response callback
                    lock (aTransaction.mAsyncLock)
                    {
                        mStatusCode = HttpStatusCode.BadRequest;
                        // Setting AbortRequest also sets mAllDone, so the next line repeats the
                        // signal.
                        aTransaction.AbortRequest = true;
                        aTransaction.mAllDone.Set();
                    }
                }
            }        
        }

        // read a raw response from the server
        protected void respDirectGet()
        {
            // Synchronous alternative to the Begin/End path. It blocks in GetResponse under the
            // request's Timeout and fills the same fields without mTimer or the events.
            try
            {
                mResponse = (HttpWebResponse)mRequest.GetResponse();
            }
            catch (WebException eWebException)
            {
                // handleWebException may keep the error response in mResponse, but this path
                // reports BadRequest without reading it.
                mStatusString = handleWebException(eWebException);
                mStatusCode = HttpStatusCode.BadRequest;
                
                return;

            }
            catch (System.Exception e)
            {
                mStatusString = e.Message;
                DebugLogger.SLogLine(this, 0, "http exception (DIRECT)" + e.Message);
                mStatusCode = HttpStatusCode.BadRequest;
                DebugLogger.SLogLine(this, 0, "Failed to parse response");
                return;
            }
            try
            {
                // A read body gives the response's own code. A failed read still gives the
                // response's code when a response exists, and NoContent when it does not.
                bool aContentRead = getResponseContent(mResponse);
                if (!aContentRead) 
                {
                    if(mResponse != null)
                        mStatusCode = mResponse.StatusCode; //the OK code
                    else
                        mStatusCode = HttpStatusCode.NoContent;
                }
                else
                {
                     mStatusCode = mResponse.StatusCode;             
                }
            }
            catch (System.Exception e)
            {
                DebugLogger.SLogLine(this, 0, "Failed to parse response");
                mStatusString = e.Message;
                mStatusCode = HttpStatusCode.BadRequest;
            }

        }

        // read a raw response from the server
        protected static void respCallback(IAsyncResult asynchronousResult)
        {
            DebugLogger.SLogLine(null, 1, "Start respCallback");
            // Static because it is handed to BeginGetResponse; the transaction comes back through
            // AsyncState.
            HttpTransaction aHTTPTransaction = (HttpTransaction)asynchronousResult.AsyncState;
            // serialize access to the response state;
            // it is also accessed by the timeout function
            lock (aHTTPTransaction.mAsyncLock)
            {
                try
                {
                    // EndGetResponse throws WebException for error statuses and for a request
                    // cancelled by Abort. handleWebException then records the status and keeps any
                    // error response in mResponse, so its body is still read below.
                    aHTTPTransaction.mResponse = (HttpWebResponse)aHTTPTransaction.mRequest.EndGetResponse(asynchronousResult);
                }
                catch (WebException eWebException)
                {
                    aHTTPTransaction.mStatusString = aHTTPTransaction.handleWebException(eWebException);
                }
                catch (System.Exception e)
                {
                    aHTTPTransaction.mStatusString = e.Message;
                    DebugLogger.SLogLine(null, 0, "http exception (CALLBACK)" + e.Message);

                    // Helps fixup problems with the response below
                    if (aHTTPTransaction != null && aHTTPTransaction.mResponse != null)
                        aHTTPTransaction.mResponse.Close();
                    if (aHTTPTransaction != null && aHTTPTransaction.mAllDone != null)
                        aHTTPTransaction.mAllDone.Set();
                }
                try
                {
                    // With no response obtained, this dereference throws and the catch below
                    // leaves mStatusCode unchanged.
                    DebugLogger.SLogLine(null, 5, "HttpResponse status code = " + aHTTPTransaction.mResponse.StatusCode.ToString());
                    bool aContentRead = aHTTPTransaction.getResponseContent(aHTTPTransaction.mResponse);
                    if (!aContentRead)
                    {
                        if (aHTTPTransaction.mResponse != null)
                            aHTTPTransaction.mStatusCode = aHTTPTransaction.mResponse.StatusCode; //the OK code
                        else
                            aHTTPTransaction.mStatusCode = HttpStatusCode.NoContent;
                    }
                    else
                    {
                        aHTTPTransaction.mStatusCode = aHTTPTransaction.mResponse.StatusCode;
                    }

                    DebugLogger.SLogLine(null, 5, "HttpResponse status code = " + aHTTPTransaction.mStatusCode.ToString());
                }
                catch
                {
                    DebugLogger.SLogLine(null, 0, "Failed to parse response");

                }
                // Reached on every path because each step above catches its own exceptions.
                // mCallbackDone releases handleAbortCase and mAllDone releases RecvResponse.
                aHTTPTransaction.mCallbackDone.Set();
                aHTTPTransaction.mAllDone.Set();
            }
            DebugLogger.SLogLine(null, 1, "End respCallback");
        }


        // read the response stream from the server
        // returns true if response is rcvd, false if error
        protected virtual bool getResponseContent(HttpWebResponse iResponse)
        {
            // Reads the body in 4096-character chunks decoded as UTF-8, whatever charset the
            // response declares. Each chunk is appended to mResponseContent, which is null after
            // Clear; C# concatenation onto null yields just the chunk. Any exception clears the
            // content and returns false.
            DebugLogger.SLogResponseInfo(this, 1, "Start getResponseContent");
            try
            {
                Stream aResponseStream = iResponse.GetResponseStream();
                StreamReader readStream = new StreamReader(aResponseStream, System.Text.Encoding.UTF8);
                if(readStream != null)
                {
                    char[] buffer = new char[BUFFER_SIZE];
                    int numRead = readStream.Read(buffer, 0, BUFFER_SIZE);
                    while(numRead > 0)
                    {
                        mResponseContent += new string(buffer, 0, numRead);
                        numRead = readStream.Read(buffer, 0, BUFFER_SIZE);
                    }
                    readStream.Close();
                }

                DebugLogger.SLogResponseInfo(this, 5, "Response content length = " + mResponseContent.Length.ToString());                
                DebugLogger.SLogResponseInfo(this, 5, "Response content = " + mResponseContent);
            }
            catch (System.Exception e)
            {
                mStatusString = e.Message;
                mResponseContent = null;
                DebugLogger.SLogResponseInfo(this, 0, "http exception (READ)\n" + e.Message);
                return false;
            }
            DebugLogger.SLogResponseInfo(this, 1, "End getResponseContent\n");

            return true;
        }

        // Handle the web exception and return the status string
        protected string handleWebException(WebException eWebException)
        {
            // Maps the exception's Status to a fixed "http <Status>" string, with "http Unknown"
            // for statuses not listed, and stores the raw status in mWebExceptionStatus.
            string status = "http Unknown";

            try
            {
                mWebExceptionStatus = eWebException.Status;
                switch (eWebException.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                        {
                            DebugLogger.SLogLine(this, 0, "http ConnectFailure");
                            status = "http ConnectFailure";
                            break;
                        }
                    case WebExceptionStatus.ConnectionClosed:
                        {
                            DebugLogger.SLogLine(this, 0, "http ConnectionClosed");
                            status = "http ConnectionClosed";
                            break;
                        }
                    case WebExceptionStatus.KeepAliveFailure:
                        {
                            DebugLogger.SLogLine(this, 0, "http KeepAliveFailure");
                            status = "http KeepAliveFailure";
                            break;
                        }
                    case WebExceptionStatus.NameResolutionFailure:
                        {
                            DebugLogger.SLogLine(this, 0, "http NameResolutionFailure");
                            status = "http NameResolutionFailure";
                            break;
                        }
                    case WebExceptionStatus.Pending:
                        {
                            DebugLogger.SLogLine(this, 0, "http Pending");
                            status = "http Pending";
                            break;
                        }
                    case WebExceptionStatus.PipelineFailure:
                        {
                            DebugLogger.SLogLine(this, 0, "http PipelineFailure");
                            status = "http PipelineFailure";
                            break;
                        }
                    case WebExceptionStatus.ProtocolError:
                        {
                            DebugLogger.SLogLine(this, 0, "http ProtocolError");
                            status = "http ProtocolError";
                            break;
                        }
                    case WebExceptionStatus.ProxyNameResolutionFailure:
                        {
                            DebugLogger.SLogLine(this, 0, "http ProxyNameResolutionFailure");
                            status = "http ProxyNameResolutionFailure";
                            break;
                        }
                    case WebExceptionStatus.ReceiveFailure:
                        {
                            DebugLogger.SLogLine(this, 0, "http ReceiveFailure: "+eWebException.Message);
                            status = "http ReceiveFailure";
                            break;
                        }
                    case WebExceptionStatus.RequestCanceled:
                        {
                            DebugLogger.SLogLine(this, 0, "http RequestCanceled");
                            status = "http RequestCanceled";
                            break;
                        }
                    case WebExceptionStatus.SecureChannelFailure:
                        {
                            DebugLogger.SLogLine(this, 0, "http SecureChannelFailure");
                            status = "http SecureChannelFailure";
                            break;
                        }
                    case WebExceptionStatus.SendFailure:
                        {
                            DebugLogger.SLogLine(this, 0, "http SendFailure");
                            status = "http SendFailure";
                            break;
                        }
                    case WebExceptionStatus.ServerProtocolViolation:
                        {
                            DebugLogger.SLogLine(this, 0, "http ServerProtocolViolation");
                            status = "http ServerProtocolViolation";
                            break;
                        }
                    case WebExceptionStatus.Timeout:
                        {
                            DebugLogger.SLogLine(this, 0, "http Timeout");
                            status = "http Timeout";
                            break;
                        }
                    case WebExceptionStatus.TrustFailure:
                        {
                            DebugLogger.SLogLine(this, 0, "http TrustFailure");
                            status = "http TrustFailure";
                            break;
                        }
                }
                // Grab the response if it is available
                if (eWebException.Response != null)
                {
                    try
                    {
                        this.mResponse = (HttpWebResponse)eWebException.Response;

                        DebugLogger.SLogLine(this, 0, mResponse.ContentLength.ToString());
                        DebugLogger.SLogLine(this, 0, mResponse.ProtocolVersion.ToString());
                    }
                    catch
                    {
                        DebugLogger.SLogLine(this, 0, "http failed to get response from WebException");
                    }
                }
                
                return status;

            }
            catch(System.Exception e)
            {
                DebugLogger.SLogLine(this, 0, "http exception (WEBEXCEPTION)" + e.Message);
                // If logging or reading the response throws, the exception's message becomes the
                // status string instead.
                return e.Message;
            }
        }
		#endregion
		#region private data
		// http params
		protected const int BUFFER_SIZE = 4096;
		/// <summary>
		/// Used both as the request's Timeout and as the due time of mTimer in RecvResponse.
		/// </summary>
		protected const int kDefaultTimeout = 60000; // default 60 sec timeout
		// http data
		protected Uri mURI; // URI we sent the request to
		protected HttpWebRequest mRequest; // Request object
		protected HttpWebResponse mResponse; // Where we hold all of the response data
		protected HttpStatusCode mStatusCode; // status code of the transaction
		protected string mStatusString; // status string (error description)
		protected WebExceptionStatus mWebExceptionStatus; // web-exception status code
		/// <summary>
		/// Manual-reset: set by respCallback, timeoutCallback or AbortRequest, and reset only by
		/// Clear.
		/// </summary>
		protected ManualResetEvent mAllDone; // async wait
		protected ManualResetEvent mCallbackDone; // set when respCallback has finished
		protected Timer mTimer; // timeout system

		// return data from transaction
		protected string mResponseContent; // response content
		protected string mRedirectURL; // redirect URI
		protected string mRedirectDelay; // redirect delay
		protected string mPostData; // data to post to transaction
		protected string mCookie; // sticky attribute
		protected bool mAbortRequested; // call handleAbortCase to finish up
		/// <summary>
		/// Serializes respCallback and timeoutCallback so their writes to the status and abort
		/// state do not interleave.
		/// </summary>
		protected object mAsyncLock;
	#endregion
    }
}
