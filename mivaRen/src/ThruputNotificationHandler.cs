/*
 * Drains the notification queue each time a system notification event fires, turns each message
 * into text and splits it at the first colon into a type and a payload. Only "thruput" messages
 * are acted on: the payload is first stored as the current thruput status, then, by its value, an
 * info or error box is shown, the application state is set, or the primary form's UI state is
 * restored and refreshed. Registering and unregistering do nothing here. An exception stops the
 * loop and is logged.
 */
using System;
using System.Text;
using VeltaLio;
using taltaFen;
using System.Windows.Forms;


namespace mivaRen
{
    /// <summary>
    /// Handles thruput notifications read from the system notification queue
    /// </summary>
    public class ThruputNotificationHandler : SystemNotificationHandler
    {
        #region Construction

        /// <summary>
        /// Passes the thread and queue name to the base class and adds no state of its own.
        /// </summary>
        public ThruputNotificationHandler(SystemNotificationThread iSysNtfThread, string queueName)
            : base(iSysNtfThread, queueName)
        	{
     		}

        #endregion Construction

        #region IPCListener

        /// <summary>
        /// Empty, so this class makes no subscription of its own.
        /// </summary>
        public override void RegisterForNotifications()
        {
         }

        public override void UnregisterForNotifications()
        {
         }

        public override void HandleSystemNotificationEvent(Object sender, string arg)
        {
            DebugLogger.SLogLine(this, TRACE_LEVEL.TRACE, "Start HandleSystemNotificationEvent");
            try
            {
       
                byte[] buffer = null;
                // Reads until IPCReadMessage returns null, so one event can handle several queued
                // messages in order.
                while ((buffer = mIPCQ.IPCReadMessage()) != null)
                {
                    DebugLogger.SLogLine(this, TRACE_LEVEL.USER_TRACE, "reading message");
                    String msgString = "";
                    // Each nonzero byte becomes one char through Convert.ToChar, and zero bytes
                    // are dropped wherever they occur; for example the bytes 't', 'h', 0, 'u' give
                    // "thu".
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        if (buffer[i] != (byte)0)
                            msgString += Convert.ToChar(buffer[i]);
                    }
                    buffer = null;

                    if (msgString == null)
                        return;

                    string mType = "";
                    string mData = "";
                    // Only the first colon splits, so "thruput:T0010.DataBlockFailed" gives type
                    // "thruput" and payload "T0010.DataBlockFailed", and any later colons stay in
                    // the payload; with no colon the whole text is the type and the payload is
                    // empty.
                    int prefixIdx = msgString.IndexOf(@":");
                    if (prefixIdx < 0)
                    {
                        mType = msgString;
                        mData = "";
                    }
                    else
                    {
                        mType = msgString.Substring(0, prefixIdx);
                        mData = msgString.Substring(prefixIdx + 1);
                    }

                    // Message types other than "thruput" match no case and are passed over without
                    // any action.
                    switch (mType)
                    {
                        case @"thruput":
                            // The payload is stored before the inner switch, so payloads with no
                            // case of their own are still recorded as the status.
                            AppStatus.SSetSystemNotification(@"thruputmessage", mData);

                            // Payloads not listed fall through with no further action, and
                            // DataUpdateContinues and DataBlockRetrieved do nothing beyond the
                            // stored status.
                            switch (mData)
                            {
                                case @"T0010.DataUpdateContinues":
                                    break;
                                case @"T0010.DataBlockFailed":
                                    AppHelpers.InfoAppMessageBox(ResWrapper.GetString(@"T0010.DataBlockFailed"));
                                    break;
                                case @"T0010.DataBlockRetrieved":
                                    break;
                                case @"T0000.DataDownloadSuccess":
                                    AppHelpers.InfoAppMessageBox(ResWrapper.GetString(@"T0000.DataDownloadSuccess"));
                                    // Puts mUIState back to the value held in mUIStateLastChanged
                                    // and then calls UpdateUIState so the form shows it; the other
                                    // restoring cases use the same pair after their message box.
                                    jalsaLor3App.thePrimaryForm.mUIState = jalsaLor3App.thePrimaryForm.mUIStateLastChanged;
                                    jalsaLor3App.thePrimaryForm.UpdateUIState();
                                    break;
                                case @"T0011.DataMoveFailure":
                                    AppHelpers.InfoAppMessageBox(ResWrapper.GetString(@"T0010.DataMoveFailure"));
                                    break;
                                case @"T0010.NotActiveManifest":
                                    AppHelpers.InfoAppMessageBox(ResWrapper.GetString(@"T0010.NotActiveManifest"));
                                    break;
                                case @"T0010.UpdatePBUpdateStatus":
                                    // The two success payloads change the application state
                                    // without showing any message box.
                                    AppStatus.SSetAppState(EAppStates.eAppDataDownlaodSuccess);
                                    break;
                                case @"T0010.UpdateSWUpdateStatus":
                                    AppStatus.SSetAppState(EAppStates.eAppSWDownlaodSuccess);
                                    break;
                                case @"T0010.UpdateFailureBackToPrevState":
                                    jalsaLor3App.thePrimaryForm.mUIState = jalsaLor3App.thePrimaryForm.mUIStateLastChanged;
                                    jalsaLor3App.thePrimaryForm.UpdateUIState();
                                    break;
                                case @"T0010.NotifyPBFailure":
                                    AppHelpers.ErrorAppMessageBox(ResWrapper.GetString(@"T0010.UpdatePBFailure"));
                                    jalsaLor3App.thePrimaryForm.mUIState = jalsaLor3App.thePrimaryForm.mUIStateLastChanged;
                                    jalsaLor3App.thePrimaryForm.UpdateUIState();
                                    break;
                                case @"T0010.NotifySWFailure":
                                    AppHelpers.ErrorAppMessageBox(ResWrapper.GetString(@"T0011.UpdateSWFailure"));
                                    break;
                                case @"T0010.NotifyToUpdateFile":
                                    AppHelpers.ErrorAppMessageBox(ResWrapper.GetString(@"T0011.UpdateFileMessage"));
                                    jalsaLor3App.thePrimaryForm.mUIState = jalsaLor3App.thePrimaryForm.mUIStateLastChanged;
                                    jalsaLor3App.thePrimaryForm.UpdateUIState();
                                    break;
                                case @"T0010.NotifyAboutSameVersion":
                                    AppHelpers.ErrorAppMessageBox(ResWrapper.GetString(@"T0011.SameVersionFileMessage"));
                                    jalsaLor3App.thePrimaryForm.mUIState = jalsaLor3App.thePrimaryForm.mUIStateLastChanged;
                                    jalsaLor3App.thePrimaryForm.UpdateUIState();
                                    break;

                            }

                            break;
                    }

                }

            }
            catch (Exception exp)
            {
                // The catch sits outside the loop, so the first exception ends the loop and later
                // messages are not read in this call; only the exception message is logged.
                DebugLogger.SLogError(this, TRACE_LEVEL.ERROR, "HandleSystemNotificationEvent threw");
                DebugLogger.SLogError(this, TRACE_LEVEL.ERROR, "  exception message = " + exp.Message);
            }



        }

        #endregion IPCListener
    }
}
