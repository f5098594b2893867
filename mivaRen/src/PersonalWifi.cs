/*
 * Connects the device to a personal Wi-Fi network described by a connection row, then checks for
 * real internet access. Associate retries association up to five times and, between failures, asks
 * the user on the main window's thread to correct the network settings. It then probes a fixed
 * public site through IsWalledGarden. A redirect to another host is treated as a sign-in portal:
 * LaunchBrowser opens a page and IsConnected polls until access appears or the rounds run out.
 * Internet-access failures set ConnectionFailureReason.FailureCode and disassociate, and
 * AbortConnect.Abort is checked between steps so a flagged abort ends the sequence with false.
 */
#define PERSONALWIFI
using System;
using System.Threading;
using System.Windows.Forms;
using HardwareAssembly;
using SQMAssembly;
using VeltaLio;
using soldeTec;
using taltaFen;
using System.Data;


namespace mivaRen
{
	/// <summary>
	/// Summary description for PersonalWifi.
	/// </summary>
	public class PersonalWifi
	{
        /// <summary>
        /// Result of one HTTP probe. Connected is returned only when IsWalledGarden is called with
        /// isConnected true.
        /// </summary>
        protected enum InternetConnStatus
        {
            WalledGarden,
            NotWalledGarden,
            HTTPError ,
            NotConnected,
            Connected,
            
        }
        /// <summary>
        /// Receives the timestamped progress lines written by UpdateConnectionLog.
        /// </summary>
        private MultiFileLog mLog;

		public PersonalWifi(MultiFileLog Log)
		{
            mLog = Log;
		}
        /// <summary>
        /// Returns false instead of throwing. Any exception from the polling, including one from a
        /// malformed redirect address, is logged and swallowed.
        /// </summary>
        public bool IsConnectedtoInternet()
        {
            bool retVal = false;
            try
            {
                retVal = IsConnected();
            }
            catch (System.Exception ex)
            {
                DebugLogger.SLogLine(this, 10, "Caught exception in IsConnected() :" + ex.Message);
                return retVal;
            }
            return retVal;
        }
        /// <summary>
        /// Uses the same wrapper pattern as IsConnectedtoInternet around Associate, so an exception
        /// anywhere inside ends the attempt with false.
        /// </summary>
        public bool AssociateWithPersonalNetwork( DataRow tRow  )
        {
            bool retVal = false;
            try
            {
                retVal = Associate(tRow);                
            }
            catch (System.Exception ex)
            {
                DebugLogger.SLogLine(this, 10, "Caught exception in IsConnected() :" + ex.Message);
                
                return retVal;
            }
            return retVal;
        }
        /// <summary>
        /// Returns true only when association worked, no abort was flagged, and the probe found
        /// open access or the portal cleared within the polling time.
        /// </summary>
        protected bool Associate( DataRow tRow)
        {
            bool Retstatus = false;
            // Allows up to five association passes, and the count drops once per pass, including
            // passes where the user edited the settings.
            int dialTries = 5;
            DataRow networkRow = null;
            DebugLogger.SLogLine(this, 10, "Personal Wi-Fi Launch-Associate start");
            UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.ConnectWireless"));
            while (!Retstatus && dialTries>0)
            {
                DebugLogger.SLogLine(this, 10, "Personal Wi-Fi Launch-Associate for"+dialTries.ToString()+"time");
                if (AbortConnect.Abort == true) 
                {  
                    return Retstatus;
                }
                try
                {
                    //Assing the SSID and make the howered network as current network
					SQM.SetHWStartTime();
					DebugLogger.SLogLine(this, 5, "Connecting to SSID: " + tRow["SSID"]);
                    HALWrapper.ConnectToWirelessNetwork(tRow);
                    // The one-second pause lies between SetHWStartTime and SetHWEndTime. A throw
                    // from ConnectToWirelessNetwork still reaches SetHWEndTime through the catch.
                    System.Threading.Thread.Sleep(1000);
					SQM.SetHWEndTime();
                    Retstatus = true;
                }
                catch (Exception ex)
                {
                    SQM.SetHWEndTime();
                    DebugLogger.SLogLine(this, 0, "Wireless Fail exception " + ex.Message);
                    Retstatus = false;
                }
                
                // Bookmark and history connections get exactly one attempt and no settings dialog,
                // whatever the result.
                if ((string)tRow["ConnectionSource"] == "Bookmark" || (string)tRow["ConnectionSource"] == "History")
                {
                    break;
                }
                
                if (!Retstatus)
                {
                    if (AbortConnect.Abort == true) 
                    {  
                        return Retstatus;
                    }
                    // Shown on the main window's thread: a form on this worker hangs under Mono.
                    DialogResult dialogResult = (DialogResult)PrimaryForm.SPrimaryForm.Invoke(new Func<DialogResult>(delegate
                    {
                        using (WirelessSetupForm WirelessDialog = new WirelessSetupForm(tRow, -1, true))
                            return WirelessDialog.ShowDialog();
                    }));
                    // OK sends the loop round for another attempt with the edited row; any other
                    // dialog result ends it as a failure.
                    if (dialogResult == DialogResult.OK)// user confirmed to change information
                    {

                        // An abort flagged while the dialog was open ends the loop before the row
                        // is updated.
                        if (AbortConnect.Abort == true) 
                        {  
                            Retstatus = false;
                            break;
                        }
                        string selectedMode = "Unknown";
						switch ((string)tRow["ConnectSource"]) 
						{
							case "Bookmark" : 
								sydeTixData.updateBookmark(tRow, (string)tRow["SSID"]);
								break;
							case "History" :
								break;
							default :	// (data came from some combination of user entry forms) 
								// For rows from entry forms, the saved personal network matching
								// the SSID supplies the name, the numeric privacy code from
								// getPrivacy and the key, and KeyLength is cleared.
								networkRow = sydeTixData.GetPersonalWiFiSSID(null, (string)tRow["SSID"]);
								if (networkRow != null)
								{
									selectedMode = getPrivacy(networkRow["Mode"] as string);
									tRow["SSID"] = networkRow["PersonalWiFiName"];
									tRow["Privacy"] = selectedMode;
									tRow["WepKey"] = networkRow["NetworkKey"];
									tRow["KeyLength"] = "";
								}
								else
								{
									// (this shouldn't happen)
								}
								break;
						}
                    }
                    else // User Canceled the dial attempt
                    {
                        Retstatus = false;
                        break;  
                    }
                }
                dialTries--;
                
                // Running out of tries without success ends the loop here. Retstatus is false, so
                // the check below skips the internet probe.
                if (!Retstatus && dialTries == 0)
                {
                    DebugLogger.SLogLine(this, 10, "Personal Wi-Fi Launch-Associate Maximum tries reached");
                    Retstatus = false;
                    break;
                }
            }
            // Success is logged before the probe, so the log can show association success followed
            // by a portal or access failure.
            if (Retstatus)
            {
                UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.AssociationSucess"));
            }
            if (Retstatus && (AbortConnect.Abort == false))
            {
                // With isConnected false the probe returns NotWalledGarden, WalledGarden,
                // NotConnected or HTTPError, so these cases cover every result.
                switch (IsWalledGarden(false))
                {
                    case InternetConnStatus.NotWalledGarden:
                        break;
                    case InternetConnStatus.WalledGarden:                        
                        UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.WalledGarden"));
                        // After the browser is started, IsConnected polls for up to twenty rounds,
                        // and open access within that time counts as success.
                        this.LaunchBrowser();
                        if (IsConnected())
                            return Retstatus;
                        ConnectionFailureReason.FailureCode = (int)ErrorCode.WALLED_GARDEN;
                        UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.AssociationFail"));
                        HALWrapper.Disassociate();
                        return false;
					case InternetConnStatus.HTTPError:
                    case InternetConnStatus.NotConnected:
                        ConnectionFailureReason.FailureCode = ConnectionFailureReason.InternetConnDown;
                        HALWrapper.Disassociate();
                        Retstatus = false;
                        break;
                }
            }
            else
            {   
                Retstatus = false;
            }
            DebugLogger.SLogLine(this, 10, "Personal Wi-Fi Launch-Associate End");
            return Retstatus;
        }
        protected bool doWirelessConnection(DataRow iConnectRow)
        {
            return true;
        }
        /// <summary>
        /// Sends one GET to a fixed public site and classifies the reply by status and redirect. A
        /// 200 reply with no redirect, or a 302 to the same host, counts as reachable. A 302 to
        /// another host means WalledGarden, or NotConnected when isConnected is true. Any status
        /// other than 200 or 302 is NotConnected.
        /// </summary>
        protected InternetConnStatus IsWalledGarden(bool isConnected)
        {
            DebugLogger.SLogLine(this, 5, "Personal Wi-Fi Launch-IsConnected start");
            HttpTransaction httptestconn = new HttpTransaction();
                httptestconn.SendGetRequest("http://www.yahoo.com", 0, 0, null, false);
                System.Net.HttpStatusCode status = httptestconn.RecvResponse();
                if ((status == System.Net.HttpStatusCode.OK) && (httptestconn.RedirectURL == null || httptestconn.RedirectURL == ""))
                {
                    if (isConnected)
                        return InternetConnStatus.Connected;
                    return InternetConnStatus.NotWalledGarden;
                }
                else if ((status != System.Net.HttpStatusCode.OK) && (status != System.Net.HttpStatusCode.Found))
                {
                    DebugLogger.SLogLine(this, 10, "Personal Wi-Fi Launch-IsConnected Fail status code" + status.ToString());
                    return InternetConnStatus.NotConnected;
                }
                else if (status == System.Net.HttpStatusCode.Found)
                {
                    DebugLogger.SLogLine(this, 5, "Personal Wi-Fi Launch-IsConnected  status code Found");
                    if (httptestconn.RedirectURL != null && httptestconn.RedirectURL != "")
                    {
                        // new Uri throws on a relative or malformed redirect address, and the
                        // exception propagates out to one of the public wrappers, which returns
                        // false.
                        System.Uri redirectUri = new Uri(httptestconn.RedirectURL);
                        System.Uri yahooUri = new Uri("http://www.yahoo.com");
                        if (redirectUri.Host == yahooUri.Host)
                        {
                            if (isConnected)
                                return InternetConnStatus.Connected;

                            return InternetConnStatus.NotWalledGarden;
                        }
                        else
                        {
                            if (isConnected)
                                return InternetConnStatus.NotConnected;

                            return InternetConnStatus.WalledGarden;
                        }
                    }
                    else
                    {
                        if (isConnected)
                            return InternetConnStatus.NotConnected;
						
						return InternetConnStatus.HTTPError;
                    }
                }
                // Reached only for a 200 reply that carries a redirect address, which is reported
                // as WalledGarden in both modes.
                DebugLogger.SLogLine(this, 5, "Personal Wi-Fi Launch-IsConnected End");
            return InternetConnStatus.WalledGarden;
        }
        /// <summary>
        /// Runs 20 rounds, and each round waits 20 × 1500 ms = 30 s before one probe, so the total
        /// wait can reach 600 s. Abort is checked before every 1.5 s sleep, so a flagged abort is
        /// seen within about 1.5 s.
        /// </summary>
        protected bool IsConnected()
        {
            int numTries = 20;
            int interval = 1500;

            while (numTries > 0)
            {
                for (int i = 0; i < 20; ++i)
                {
                    if (AbortConnect.Abort)
                    {
                        return false;
                    }
                    System.Threading.Thread.Sleep(interval);
                }

            
                // Only Connected ends the wait early; any other result keeps polling until the
                // rounds run out.
                if (IsWalledGarden(true) == InternetConnStatus.Connected)
                {
                    return true;
                }
				numTries--;
            }

            return false;
        }
        /// <summary>
        /// Turns a saved network's mode text into a KeyType code as a string: "WPA-PSK/TKIP" gives
        /// "6", "WEP" gives "0", and anything else, including null, gives "1".
        /// </summary>
        private string getPrivacy(string Authentication)
        {
            int encryptionType;
            DebugLogger.SLogLine(this, 5, "Personal Wi-Fi Launch-getPrivacy start");
            switch (Authentication)
            {
                case "WPA-PSK/TKIP":
                    encryptionType = (int)KeyType.WPA;
                    break;
                case "WEP":
                    encryptionType = (int)KeyType.WEP;
                    break;
                default :
                    encryptionType = (int)KeyType.NONE;
                    break;            
            }
            DebugLogger.SLogLine(this, 10, "Personal Wi-Fi Launch-getPrivacy End");
            return encryptionType.ToString();
        }
        /// <summary>
        /// Starts the browser at a fixed device path on a fixed page; the redirect address seen by
        /// the probe is not passed to it.
        /// </summary>
        public void   LaunchBrowser()
        {

            string sURL = "www.google.com";
            Win32.CSharpCreateProcess("\\windows\\iexplore", "http://" + sURL);
        }
        /// <summary>
        /// Prefixes each entry with the short local form of the caller's timestamp, not the time of
        /// writing.
        /// </summary>
        private void UpdateConnectionLog(System.DateTime iTime, string iString)
		{
            mLog.AddText(iTime.ToShortTimeString() + " " + iString);
		}
    }

	/// <summary>
	/// Privacy codes of a network row, as the scan reports them.
	/// </summary>
	public enum KeyType
	{
		WEP = 0,
		NONE = 1,
		WPA = 6
	}

	/// <summary>
	/// Failure codes of a personal network; the text is CF(code).ConnReason.
	/// </summary>
	public enum ErrorCode
	{
		WALLED_GARDEN = 504
	}
}
