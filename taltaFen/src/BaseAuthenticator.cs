namespace taltaFen
{
	/// <summary>
	/// Reports the result of work run on a worker thread; called on that thread.
	/// </summary>
	public delegate void NotifyCompletion(bool iResult);

	/// <summary>
	/// A hotspot login plug-in (AP_XX_NAssembly.AP_XX_N), chosen by the access procedure of the
	/// network. Each call returns a result word such as "success", "accept", "reject", "logout",
	/// "notapplicable", "abort", "error" or "fail".
	/// </summary>
	public abstract class BaseAuthenticator
	{
		public BaseAuthenticator()
		{
		}

		public abstract string AP_Init();
		public abstract string AP_Shutdown();
		public abstract string AP_ConnStatus();
		public abstract string AP_Login(string username, string password);
		public abstract string AP_Logout();
		public abstract string AP_Abort();
	}
}
