namespace taltaFen
{
	/// <summary>
	/// Summary description for AbortConnect.
	/// </summary>
	public class AbortConnect
	{
		/// <summary>
		/// Static, so one abort flag is shared by every caller in the process.
		/// </summary>
		private static bool mbAbort;

		public static bool Abort{
			
			get
			{
				return mbAbort;
			}
			set
			{
				mbAbort = value;
			}
		}
		public AbortConnect()
		{
		}
	}
}
