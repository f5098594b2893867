/*
 * A plain holder for a wireless mode, a network key and an SSID. Each is a string property with no
 * checks and stays null until set.
 */
namespace taltaFen
{
	/// <summary>
	/// Summary description for NetworkSettings.
	/// </summary>
	public class NetworkSettings
	{
		string mStr_mode;
		string mStr_networkkey;
		string mStr_ssid;

		public NetworkSettings()
		{
		}

		public string Mode
		{
			get { return mStr_mode;}
			set { mStr_mode = value;}
		}

		public string NetworkKey
		{
			get { return mStr_networkkey;}
			set { mStr_networkkey = value;}
		}

		public string SSID
		{
			get { return mStr_ssid;}
			set { mStr_ssid = value;}
		}
	}
}
