/*
 * Keeps the last connection failure in static state: a numeric code set by callers, and a text
 * that DescribeFailReason builds from resources. The named codes lie in the 500 range.
 */
using VeltaLio;

namespace taltaFen
{
	/// <summary>
	/// Summary description for ConnectionFailureReason.
	/// </summary>
	public class ConnectionFailureReason
	{
		static string strFailureReason;
        static int nFailureCode;
		private const int INVALID_HTTP_STATUS = 500;
		private const int ASSOCIATION_ERROR = 501;
		private const int FAILED_DIALUP = 503;
		private const int INTERNET_CONN_DOWN = 502;

		public static int InvalidHttp
		{
			get { return INVALID_HTTP_STATUS; }
		}

		public static int DialupFailed
		{
			get { return FAILED_DIALUP; }
		}

		public static int InternetConnDown
		{
			get { return INTERNET_CONN_DOWN; }
		}

		public static int AssociationError
		{
			get { return ASSOCIATION_ERROR; }
		}

		public static string FailureReason
		{
			get { return strFailureReason; }
		}

		public static int FailureCode
		{
			get { return nFailureCode; }
			set { nFailureCode = value; }
		}

		/// <summary>
		/// A code below 600 looks up "CF&lt;code&gt;.ConnReason"; for example, 501 reads
		/// "CF501.ConnReason". An empty result falls back to the CF502 text. A code of 600 or more
		/// is stored as its digits.
		/// </summary>
		public static void DescribeFailReason(int nFailCode)
		{
			if(nFailCode < 600)
			{
                strFailureReason = ResWrapper.GetString("CF" + nFailCode + ".ConnReason");
                if (strFailureReason == "")
                    strFailureReason = ResWrapper.GetString("CF502.ConnReason");
            }
			else
			{
				strFailureReason = nFailCode.ToString();
			}
		}
	}
}
