/*
 * Runs connect and disconnect attempts for the current connection row and keeps a multi-file log
 * of each session. SMakeInstance builds the authenticator, the log in a CLog folder and a worker
 * thread. DoConnection opens a log session and queues "doconnection" on that thread, and DoAction
 * maps the same action strings onto doConnection and doDisconnection. doConnection picks the
 * dial-up or wireless path from the row's RowType and records the path taken in
 * mCurrentConnectType; doDisconnection reads that field to choose the teardown and clears it on
 * success. Each attempt reports start and end times and an error code to SQM and closes the log
 * session it ends.
 */
using System;
using System.Data;
using System.Threading;
using System.Text;
using System.IO;
using Microsoft.Win32;

using VeltaLio;
using soldeTec;
using SQMAssembly;
using taltaFen;
using HardwareAssembly;
using HelpAssembly;
using static mivaRen.PrimaryForm;

namespace mivaRen
{
    public class Connector  
    {
        /// <summary>
        /// Any failure inside, including a false from log Initialize, is rethrown as an
        /// AppExceptions, so a caller gets either a built Connector or an exception.
        /// </summary>
        public static Connector SMakeInstance(string iInstallDir, string iSupportDir)
        {
            Connector newConnector = null;
            try
            {
                newConnector = new Connector();
                newConnector.mAuthenticator = AuthenticationWrapper.SMakeInstance(iInstallDir);

                newConnector.mLogDirectory = iSupportDir;
                // Log files go into a CLog subfolder of iSupportDir.
                newConnector.mLogDirectory = FileHelpers.AppendPath(iSupportDir, "CLog");
                newConnector.mLog = new MultiFileLog();

                if (!newConnector.mLog.Initialize(newConnector.mLogDirectory, "C", 30000, 10))
                    throw new AppExceptions("jalsaLor3App", "Failed to make Log Directory Object");

                newConnector.mWorkerThread = new ConnectorThread(newConnector);

                // The worker starts last, after the authenticator and log it may use have been set
                // up.
                newConnector.mWorkerThread.StartThread(ThreadPriority.BelowNormal);

            }
            catch (Exception e)
            {
                throw new AppExceptions("jalsaLor3App", "Failed to make Connector Object", e);
            }
            return newConnector;
        }
	    
        public Connector() 
        {
            isFileCntSet = false;
        }
        public void Unload()
        {
            // Drops only the authenticator; the log and the worker thread stay as they are.
            this.mAuthenticator = null;
        }

        public void DoConnection( NotifyCompletion iNotify )
        {
            // The log session opens on the caller's thread before the action is queued, so the
            // worker's entries fall inside it; doConnection's failure path or doDisconnection
            // later ends it.
            StartConnectionLogSession(DateTime.Now);
            mWorkerThread.SetAction("doconnection", iNotify);
        }

        public void DoDisconnection( NotifyCompletion iNotify)
        {
            // With no callback the teardown runs synchronously on the caller's thread and its
            // result is discarded; otherwise it is queued on the worker thread.
            if (iNotify == null) 
                this.doDisconnection(); 
            else 
                mWorkerThread.SetAction("dodisconnection", iNotify);
        }

        //helpers
        public bool DoAction(string iAction)
        {
            DebugLogger.SLogLine(this, DebugLogger.DebugLevels.Med, "DoAction start:" + iAction.ToString() );
            
            bool didSucceed = false;

            // Any action string other than the two known ones reports failure.
            switch (iAction)
            {
                case "doconnection":
                    didSucceed = this.doConnection();
                    break;
                case "dodisconnection":
                    didSucceed = doDisconnection();
                    break;
                default:
                    didSucceed = false;
                    break;
            }
            DebugLogger.SLogLine(this, DebugLogger.DebugLevels.Med, "DoAction end:" + iAction.ToString());
            return didSucceed;
        }

        protected bool doConnection()
        {
            // Cleared at the start so an earlier abort cannot cancel this attempt;
            // doWirelessConnection polls this flag while it waits.
            AbortConnect.Abort = false;            
            
            SQM.SetConnectStartTime();

            DataRow connectRow = sydeTixData.GetCurrentConnectRow();
            // A missing row shows an error and then falls through to FAIL_CLEANUP below, because
            // only the else branch returns true.
            if (connectRow == null)
            {
                jalsaLor3App.ShowError(ResWrapper.GetString("E0002.InvalidConnectionData"));
                this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.ConnectFailed"));
            }
            else
            {
                this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.AttemptConnect") + " " + connectRow["ConnectName"].ToString());    
                if (String.Compare((string)connectRow["RowType"], "DIALUP", true) == 0)
                {
                    // Inside this try, a false from doDialupConnection jumps to FAIL_CLEANUP, but
                    // an exception is caught and the method goes on to the success return.
                    try
                    {
                        if (!doDialupConnection(connectRow))
                            goto FAIL_CLEANUP;

                        this.mCurrentConnectType = "DIALUP";
                        // The row is read again after dialing, and its DialStringAssembled value
                        // is what gets reported to SQM.
                        connectRow = sydeTixData.GetCurrentConnectRow();
                        SQM.SetDialString((string)connectRow["DialStringAssembled"]);
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (String.Compare((string)connectRow["RowType"], "WIRELESS", true) == 0)
                {
                    string isipass=connectRow["IsSydeTix"] as string;
                    // IsSydeTix set to "N" marks a personal network, joined without the
                    // authenticator; a missing or empty value takes the authenticator path.
                    if (!String.IsNullOrEmpty(isipass) && isipass.Trim().ToUpper() == "N")
                    {
                        PersonalWifi personalWifi = new PersonalWifi(mLog);
                        if (personalWifi.AssociateWithPersonalNetwork(connectRow))
                        {
                            this.mCurrentConnectType = "WIRELESS";
                            SQM.SetDialString("");  
                        }
                        else
                        {
                            this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.AuthenticatorLoginFailed"));
                            goto FAIL_CLEANUP;
                        }

                    }
                    else
                    {
                        if (!doWirelessConnection(connectRow))
                            goto FAIL_CLEANUP;
                        this.mCurrentConnectType = "WIRELESS";
                        SQM.SetDialString("");
                    }
                    // Keeps only the text after the last backslash: "A\B" becomes "B", while a
                    // name whose only backslash is at index 0 stays whole.
                    PrimaryForm.SPrimaryForm.mStrWirelessDeviceName = (string)connectRow["DeviceName"];
                    if (SPrimaryForm.mStrWirelessDeviceName.LastIndexOf('\\') > 0)
                    {
                        SPrimaryForm.mStrWirelessDeviceName = SPrimaryForm.mStrWirelessDeviceName.Substring(SPrimaryForm.mStrWirelessDeviceName.LastIndexOf('\\') + 1);
                    }


                    PrimaryForm.SPrimaryForm.mIsAWirelessConnection = true;
                    // When the key is absent, both power-state fields keep their earlier values;
                    // each value read is cast through int, with 0 as the default.
                    RegistryKey lmPowerState = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Power\State");
                    try
                    {
                        if (lmPowerState != null)
                        {
                            // A failure on the first value lands in the catch, which retries
                            // only the second value.
                            SPrimaryForm.regKeyValWireless = (UInt32)(int)lmPowerState.GetValue("Wireless", 0);
                            SPrimaryForm.regKeyValWirelessDevice = (UInt32)(int)lmPowerState.GetValue("{98C5250D-C29A-4985-AE5F-AFE5367E5006}\\" + SPrimaryForm.mStrWirelessDeviceName, 0);
                        }
                    }
                    catch
                    {
                        try
                        {
                            SPrimaryForm.regKeyValWirelessDevice = (UInt32)(int)lmPowerState.GetValue("{98C5250D-C29A-4985-AE5F-AFE5367E5006}\\" + SPrimaryForm.mStrWirelessDeviceName, 0);
                        }
                        catch
                        {
                        }

                    }
                    
                }
                else
                {
                    this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.Unsupported"));
                    goto FAIL_CLEANUP;
                }

                // Reached only by the dial-up and wireless success paths.
                SQM.SetConnectEndTime();
                SQM.SetErrorCode("0");
                return true;
            }

        // The stored password is blanked only when the save-password preference is "false" (its
        // default when unset) and CachePassword is "no"; the log session is then closed.
        FAIL_CLEANUP:
            if (String.Compare(sydeTixData.GetUserPrefValue("LoginInfo.SavePasswordCheck", "false"), "false", true) == 0 &&
                String.Compare(sydeTixData.GetConfigValue("CachePassword"), "no", true) == 0)
            {    
                //nuke out it in memory
                sydeTixData.SetUserPrefValue("UserPassword", "");
            }
            this.EndConnectionLogSession(DateTime.Now);
            SQM.SetConnectEndTime();
            return false;
        }

        /// <summary>
        /// When no connection type is recorded, a "not connected" entry is logged and the method
        /// still takes the success path and returns true.
        /// </summary>
        public bool doDisconnection()
        {
            SQM.SetDisconnectStartTime();

            this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.Disconnecting") );

            if ( this.mCurrentConnectType == null )
            {
                this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.NotConnected"));
            }
            else if (String.Compare(this.mCurrentConnectType, "DIALUP", true) == 0)
            { 
                 if ( !doDialupDisconnection() )
                     goto FAIL_CLEANUP;
            }
            else if (String.Compare(this.mCurrentConnectType, "WIRELESS", true) == 0)
            {
                // Cleared before the teardown runs, so it stays false even if the teardown fails.
                PrimaryForm.SPrimaryForm.mIsAWirelessConnection = false;
                if (!doWirelessDisconnection())
                    goto FAIL_CLEANUP;
            }
            else
            {
                this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.Unsupported"));
                goto FAIL_CLEANUP;
            }
            if (String.Compare(sydeTixData.GetUserPrefValue("LoginInfo.SavePasswordCheck", "false"), "false", true) == 0 &&
                         String.Compare(sydeTixData.GetConfigValue("CachePassword"), "no", true) == 0)
            {
                //nuke out it in memory
                sydeTixData.SetUserPrefValue("UserPassword", "");
            }

            // Cleared only on success; after a failure the type stays, so the next disconnect
            // tries the same teardown again.
            this.mCurrentConnectType = null;
            this.EndConnectionLogSession(DateTime.Now);
            SQM.SetDisconnectEndTime();
            return true;


        FAIL_CLEANUP:
            if (String.Compare(sydeTixData.GetUserPrefValue("LoginInfo.SavePasswordCheck", "false"), "false", true) == 0 &&
                         String.Compare(sydeTixData.GetConfigValue("CachePassword"), "no", true) == 0)
            {    
                //nuke out it in memory
                sydeTixData.SetUserPrefValue("UserPassword", "");
            }
            this.EndConnectionLogSession(DateTime.Now);
            SQM.SetDisconnectEndTime();
            return false;

        }

        /// <summary>
        /// Any exception from the hardware layer is logged and turned into error code "13" and a
        /// false return.
        /// </summary>
        protected bool doDialupConnection(DataRow iConnectRow)
        {
            this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.ConnectDialup"));
            try
            {
                SQM.SetHWStartTime();
                HALWrapper.ConnectViaDialUp(iConnectRow);
                SQM.SetHWEndTime();
                this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.LoggedIn"));
            }
            catch (Exception e)
            {
                SQM.SetHWEndTime();
                DebugLogger.SLogLine(this, DebugLogger.DebugLevels.High, "Dialup Fail exception " + e.Message );
                SQM.SetErrorCode("13");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Associates with the network, pauses one second, initialises the authenticator, waits up
        /// to four more seconds while watching for an abort, and then logs in; error code 0 marks a
        /// connection, 100 a rejected login, and 13 every other outcome, including any APLogin
        /// result not listed below.
        /// </summary>
        protected bool doWirelessConnection(DataRow iConnectRow)
        {
            int    nErrCode=13;
            bool bIsConnected = false;
            this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.ConnectWireless"));
 
            try
            {
                SQM.SetHWStartTime();

                DebugLogger.SLogLine(this, DebugLogger.DebugLevels.Verbose, "Connecting to SSID: " + (string)iConnectRow["SSID"]);
                HALWrapper.ConnectToWirelessNetwork(iConnectRow);

                if (AbortConnect.Abort)
                 {            
 
                   goto ABORT_AUTHENTICATED;
                 }
                Thread.Sleep(1000);

                SQM.SetHWEndTime();
            }
            catch (Exception e)
            {
                SQM.SetHWEndTime();
                // The failure reason is set only when the association itself throws.
                ConnectionFailureReason.FailureCode = ConnectionFailureReason.AssociationError;
                DebugLogger.SLogLine(this, DebugLogger.DebugLevels.High, "Wireless Fail exception " + e.Message);
                goto ABORT_AUTHENTICATED;
             }
              

            // Credentials come from the row's AccessProc, the full user name and the stored
            // password, which is empty if none is stored.
            mAuthenticator.SetAuthenticator(
                                (String)iConnectRow["AccessProc"],
                                sydeTixData.GetFullUserName("full"),
                                sydeTixData.GetUserPrefValue("UserPassword", "")
                           );



            string strResult = mAuthenticator.APInit();    
            // Only "fail" stops here; any other APInit result goes on to the wait and login.
            switch (strResult)
            {
                case "success": break;
                case "fail":
                    jalsaLor3App.ShowError(ResWrapper.GetString("E0002.CanNotInitialize"));
                    this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.AuthenticatorInitFailed"));    
                    goto ABORT_AUTHENTICATED;
            }

        // Wait for the wireless connection to finish
            for (int i = 3; i>=0; i--)
            {
                // The loop counts i = 3, 2, 1, 0, so there are four one-second sleeps, each
                // preceded by an abort check.
                if (AbortConnect.Abort)
                {            
 
                   goto ABORT_AUTHENTICATED;
                }
                Thread.Sleep(1000);
            }
 
            strResult = mAuthenticator.APLogin();
            
            switch (strResult)
            {
                case "success":
                case "accept":
                        bIsConnected = true;

                        // Only "success" and "accept" call GetWirelessSQM and log a "logged in"
                        // entry; "notapplicable" counts as connected without either step.
                        HALWrapper.GetWirelessSQM();
                        
                        this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.LoggedIn") );
                        nErrCode=0;
                        goto ABORT_AUTHENTICATED;

                case "notapplicable":
                        bIsConnected = true;
                        nErrCode =0;
                        goto ABORT_AUTHENTICATED;
                case "reject":
                        this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.LoginRejected") );
                        // Rejected, aborted and failed logins shut the authenticator down before
                        // returning false.
                        mAuthenticator.APShutdown();
                        nErrCode=100;
                        goto ABORT_AUTHENTICATED;

                case "logout":
                case "abort":
                case "cancel":
                        this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.LoginAborted") );
                        mAuthenticator.APShutdown();
                        goto ABORT_AUTHENTICATED;
                case "error":
                case "fail":
                        this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.AuthenticatorLoginFailed") );    
                        mAuthenticator.APShutdown();    
                        goto ABORT_AUTHENTICATED;                                 
            }    
       
        // Every exit from the login path passes through here, so SQM always receives an error
        // code.
        ABORT_AUTHENTICATED:
            SQM.SetErrorCode(nErrCode.ToString());
            return bIsConnected;
            
        }

        protected bool doDialupDisconnection()
        {
            HALWrapper.HangUp(true);
            return true;
        }

        protected bool doWirelessDisconnection()
        {
            bool bIsLoggedOutCompletely = true;
            // Only a result of "fail" counts as a failed logout; the shutdown and disassociation
            // below run whatever the result.
            if ( mAuthenticator.APLogout() == "fail" )
            {
                this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.LogoutFailed") );
                // On a failed logout the log session is ended here as well as in doDisconnection's
                // FAIL_CLEANUP.
                EndConnectionLogSession(DateTime.Now);
                bIsLoggedOutCompletely = false;
            }
            else
            {
                this.UpdateConnectionLog(DateTime.Now, ResWrapper.GetString("CL001.Logout") );
            }    
            mAuthenticator.APShutdown();

            HALWrapper.Disassociate();
            return bIsLoggedOutCompletely;
        }


        //Fields
        private AuthenticationWrapper mAuthenticator;
        private MultiFileLog mLog;
        private string mLogDirectory;
        private ConnectorThread mWorkerThread;
        private string mCurrentConnectType;
        /// <summary>
        /// Set once LogFileLimit has been applied, so later changes to that value have no effect on
        /// this Connector.
        /// </summary>
        private bool isFileCntSet;

        //Log functions
        public void UpdateConnectionLog(DateTime iTime, string iString)
        {
            // Each entry is prefixed with the short time.
            mLog.AddText(iTime.ToShortTimeString() + " " + iString);
        }

        public void StartConnectionLogSession(DateTime iTime)
        {
            string maxFiles = sydeTixData.GetConfigValue("LogFileLimit");
            if (!isFileCntSet && !String.IsNullOrEmpty(maxFiles))
            {

                // Applied on the first session that finds a non-empty LogFileLimit;
                // Convert.ToInt32 throws if the value is not a number.
                mLog.setFilecount(Convert.ToInt32(maxFiles));
                isFileCntSet = true;
            }
            mLog.Start();
            // The same marker line with date and time opens and closes each session, bracketing
            // the entries between them.
            mLog.AddText("---" + iTime.ToShortDateString() + " " + iTime.ToShortTimeString() + " ---");
        }
		
        public void EndConnectionLogSession(DateTime iTime)
        {
            mLog.AddText("---" + iTime.ToShortDateString() + " " + iTime.ToShortTimeString() + " ---");
            mLog.End();
          
        }

        public string[] GetConnectionLogs()
        {
            return mLog.GetFiles();
        }

        public string GetConnectionLogText(string iFileName)
        {    
            return mLog.GetText(iFileName, true);
        }
    }
}
