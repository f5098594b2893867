/*
 * Wraps an HTTP transaction so that it collects the response body as raw bytes in a fixed buffer
 * of mMaxBytes. The GET and POST overrides shrink any bounded byte range so that it asks for no
 * more than that many bytes. Clear creates a new buffer, and both constructors set mMaxBytes
 * before calling it. getResponseContent then appends the stream into that buffer, and
 * BinaryResponseContent hands back a trimmed copy.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;

using System.Resources;
using VeltaLio;

namespace VeltaLio
{
	public class BinaryHttpTransaction : HttpTransaction
	{
		int mMaxBytes;
		/// <summary>
		/// 0x10000 is 65536 bytes, the buffer size when no limit is passed in.
		/// </summary>
		int kDefMaxBytes = 0x10000;

        public BinaryHttpTransaction()
		{
			mMaxBytes = kDefMaxBytes;
			Clear();
		}

        public BinaryHttpTransaction(int iMaxRecvBytes)
		{
			mMaxBytes = iMaxRecvBytes;
			Clear();
		}

		/// <summary>
		/// mRecvBytesCount is the fill level of mRecvBytes; each read appends at this offset.
		/// </summary>
		byte[] mRecvBytes;
		int mRecvBytesCount;

		public byte[] BinaryResponseContent
		{
			get
			{
				// Copies only the filled prefix, so callers get a new array exactly
				// mRecvBytesCount long.
				byte[] aRetBytes = new byte[mRecvBytesCount];
				for (int i = 0; i < mRecvBytesCount; ++i)
					aRetBytes[i] = mRecvBytes[i];
				return aRetBytes;
			}
		}

        public override
			bool SendGetRequest(string iURL, int iStartRange, int iEndRange, string iCookie, bool iCloseConnection)
		{
			// A positive end marks a bounded inclusive range, which is clamped to mMaxBytes. For
			// example, start 100, end 200000 and max 65536 give a length of 199901, so the end
			// becomes 100+65536-1=65635. An end of zero or less is passed through unchanged.
			if (iEndRange > 0)
			{
				int aLength = iEndRange - iStartRange + 1;
				if (aLength > mMaxBytes)
					return base.SendGetRequest(iURL, iStartRange, iStartRange + mMaxBytes - 1, iCookie, iCloseConnection);
			}
			return base.SendGetRequest(iURL, iStartRange, iEndRange, iCookie, iCloseConnection);
		}

        public override
			bool SendPostRequest(string iURL, string iPostData, int iStartRange, int iEndRange, string iCookie)
		{
			if (iEndRange > 0)
			{
				int aLength = iEndRange - iStartRange + 1;
				if (aLength > mMaxBytes)
					return base.SendPostRequest(iURL, iPostData, iStartRange, iStartRange + mMaxBytes - 1, iCookie);
			}
			return base.SendPostRequest(iURL, iPostData, iStartRange, iEndRange, iCookie);
		}

        public override
			void Clear()
		{
			// Each Clear allocates a fresh zeroed buffer, so earlier content is dropped and not
			// reused.
			mRecvBytes = new byte[mMaxBytes];
			mRecvBytesCount = 0;
			base.Clear();
		}

		protected override
            void configureRequest()
		{
			mRequest.AllowAutoRedirect = true;
            mRequest.Timeout = kDefaultTimeout;
            mRequest.KeepAlive = false;
            mRequest.UserAgent = "sydeTixConnect";
            mRequest.ProtocolVersion = HttpVersion.Version11;

		}

		protected override
			void handleAbortCase()
		{
			if (AbortRequest)
			{
				if (mRequest != null)
				{
					// Abort completes the pending call, so respCallback runs for this request
					// before the request is dropped.
					mRequest.Abort();
					mCallbackDone.WaitOne();
				}
				mRequest = null;
				if (mResponse != null)
				{
					DebugLogger.SLogLine(this, 5, "close response");
					mResponse.Close();
					mResponse = null;
				}
				mRecvBytes = null;
				mRecvBytesCount = 0;
				// After an abort the body is discarded and the status reads as BadRequest.
				mStatusCode = HttpStatusCode.BadRequest;
			}
		}

		protected override
			bool getResponseContent(HttpWebResponse iResponse)
		{
			try
			{
				Stream streamResponse = iResponse.GetResponseStream();
				BinaryReader streamRead = new BinaryReader(streamResponse, Encoding.UTF8);
				byte[] aLocalBuffer = new byte[BUFFER_SIZE];

				// Reads in BUFFER_SIZE chunks until Read returns 0. Reading into a byte array
				// through BinaryReader copies raw bytes, so the UTF8 encoding does not alter the
				// content.
				Int32 count = streamRead.Read(aLocalBuffer, 0, BUFFER_SIZE);
				while (count > 0)
				{
					for (int i = 0; i < count; ++i)
						mRecvBytes[i + mRecvBytesCount] = aLocalBuffer[i];
					mRecvBytesCount += count;
						count = streamRead.Read(aLocalBuffer, 0, BUFFER_SIZE);
				}
				streamRead.Close();
			}
			catch (Exception e)
			{
				// Any exception during the read discards everything received so far.
				mRecvBytes = null;
				mRecvBytesCount = 0;
				DebugLogger.SLogLine(this, 0, "http exception (READ)" + e.Message);
				return false;

			}
			return true;
		}
	}
}
