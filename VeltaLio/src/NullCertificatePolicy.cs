/*
 * A certificate policy that logs each check and accepts a server certificate only when
 * certificateProblem is zero, that is, when no problem was reported.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace VeltaLio
{
	/// <summary>
	/// Summary description for NullCertificatePolicy.
	/// </summary>
	public class NullCertificatePolicy : ICertificatePolicy
	{
		public NullCertificatePolicy()
		{
		}

		public bool CheckValidationResult(ServicePoint       srvPoint,
										  X509Certificate    certificate,
										  WebRequest         request,
										  int                certificateProblem)
		{
            DebugLogger.SLogLine(null, 1, "CheckValidationResult hit");
			return certificateProblem == 0;
		}
	}
}
