/*
 * Starts the desktop application, runs it through its life cycle as a chain of application states,
 * and shuts it down. Startup shows a splash screen on its own thread, then sets up in three
 * stages: critical (config, logger, resources), required components, and optional ones. Only after
 * that does the main form's message loop run. From then on AppStatus events reach OnStatusEvent,
 * which records each state, posts it to the main form, does that stage's work and often sets the
 * next state, so launch, connect, disconnect and teardown each proceed as a sequence. Data loading
 * and connection work report back through callbacks that set further states, and user-configured
 * action tables run at each stage.
 */
using System;
using System.Data;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using taltaFen;
using soldeTec;
using VeltaLio;
using HardwareAssembly;
using SQMAssembly;
using ThruputAssembly;

namespace mivaRen
{
    /// <summary>
    /// Holds every component as a static reference, so the class is used only through its static
    /// members, and its state is shared by the startup code, the status handler and the callbacks.
    /// </summary>
    public class jalsaLor3App
    {
        /// <summary>
        /// Written by the splash thread's Load handler and read and cleared by the main thread;
        /// non-null means the splash form exists and its message loop is running.
        /// </summary>
        public static SplashForm mSplashForm = null;

        /// <summary>
        /// The handler's own record of the current state, separate from what AppStatus holds;
        /// OnStatusEvent uses it to ignore repeated beginConnect events and to decide how
        /// disconnectComplete proceeds.
        /// </summary>
        private static EAppStates mAppState;
        /// <summary>
        /// Set when an appError state arrives and read later by showAppError and
        /// ShowAppErrorOrDefault; reset to null at startup.
        /// </summary>
        private static string mMostRecentApplicationError;

        /// <summary>
        /// Refilled from the "Action" config list each time a connection completes.
        /// </summary>
        private static System.Collections.ArrayList mActionList;
        public static PrimaryForm thePrimaryForm;
        private static DebugLogger theDebugLogger = null;
        private static DiagnosticWrapper theDiagnostic = null;

        /// <summary>
        /// Created in requiredInitialize through MakeThreadMgr and shut down in deinitializeFinal.
        /// </summary>
        public static ThreadMgr theThreadMgr;
        private static sydeTixData theSydeTixData = null;
        private static Connector theConnector = null;
        private static ExecuteAction theExecuteAction = null;
        private static AppStatus theStatus = null;
        private static HelpWrapper theHelp = null;
        private static SQM theSQM = null;
        private static Thruput theThruput = null;
        private static HALWrapper theHAL = null;
        private static ResWrapper theRes;
        private static SystemNotification theSystemNotification = null;

        static void Main()
        {
            try
            {
                workingMain();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Startup sequence. Each stage that fails reports and returns, so the main form's message
        /// loop runs only when critical and required setup both succeed; optional setup never stops
        /// startup.
        /// </summary>
        static void workingMain()
        {
            mMostRecentApplicationError = null;

            if (!criticalInitialize())   //Must do this first
                return;

            try
            {
                // Starting value until the appLaunch event reaches OnStatusEvent and replaces it.
                mAppState = EAppStates.notInstalled;

                // Run the splash screen
                Thread t = new Thread(jalsaLor3App.StartSplash);
                Cursor.Current = Cursors.Default;
                t.Start();
                // Text is not drawn safely on two threads at once: the main window is built only
                // once the splash has loaded (or its thread has ended).
                while (t.IsAlive && mSplashForm == null)
                    Thread.Sleep(50);

            }
            catch (Exception e)
            {
                // The splash may already be up, so it is closed before the fatal message is shown
                // and startup returns.
                CloseSplash();
                DebugLogger.SLogLine(null, 0, "workingMain exception " + e.Message);
                AppHelpers.FatalAppMessageBox(ResWrapper.GetString("E0000.Title"),
                                                ResWrapper.GetString("E0000.Content"));

                return;
            }

            // On failure requiredInitialize has already shown the error, so this simply returns.
            if (!requiredInitialize())
                return;

            // Its result is not checked; a missing diagnostic or help component is only logged.
            optionalInitialize();            

            try
            {
                // appLaunch is set before the message loop starts; its handling in OnStatusEvent
                // enumerates hardware and starts the data load that leads to configureDataComplete
                // and then appIdle.
                AppStatus.SSetAppState(EAppStates.appLaunch);
                Cursor.Current = Cursors.Default;
                CloseSplash();
                // Blocks for the whole run; the appTerminate state calls ExitApplication to end
                // it.
                Application.Run(thePrimaryForm);
            }
            catch (Exception e)
            {
                AppHelpers.FatalAppMessageBox(ResWrapper.GetString("E0000.Title"),
                                                ResWrapper.GetString("E0000.Content") + "  " + e.Message);
            }

        }     

        /// <summary>
        /// Runs on the splash thread with its own message loop. The form is published through
        /// mSplashForm only from Load, so the main thread's wait sees it once the form has loaded,
        /// not merely once it has been constructed.
        /// </summary>
        public static void StartSplash()
        {
            SplashForm lSplashForm = new SplashForm(AppHelpers.GetInstallDir());
            lSplashForm.Load += delegate { mSplashForm = lSplashForm; };
            Application.Run(lSplashForm);
        }

        public static void CloseSplash()
        {
            // Null when the splash never loaded or was already closed, so a second call does
            // nothing.
            if (mSplashForm != null)
            {
                // Invoke runs KillMe on the splash thread, which owns the form, and waits for it
                // to finish before the form is disposed here.
                mSplashForm.Invoke(new EventHandler(mSplashForm.KillMe));
                mSplashForm.Dispose();
                mSplashForm = null;
            }

        }

        /// <summary>
        /// Called from the appTerminate state to end the main message loop.
        /// </summary>
        public static void ExitApplication()
        {
            // Under Mono, Application.Exit ends only the calling thread's message loop: it runs on
            // the main window's thread, where Application.Run waits.
            if (Application.OpenForms.Count > 0 && Application.OpenForms[0].InvokeRequired)
                Application.OpenForms[0].BeginInvoke(new MethodInvoker(Application.Exit));
            else
                Application.Exit();
        }
        /// <summary>
        /// Do the minimal initialization necessary to test our components
        /// </summary>
        private static bool criticalInitialize()
        {
            try
            {
                // Runs before anything else, so a failure here happens before the logger or
                // resource strings can be relied on.
                AppHelpers.LoadUiConfigParams();

                theDebugLogger = DebugLogger.SMakeInstance(AppHelpers.GetInstallDir());
                theRes = ResWrapper.SMakeInstance(AppHelpers.GetInstallDir(),
                                                  AppHelpers.GetImageDir(),
                                                  System.Globalization.CultureInfo.CurrentCulture);

                return true;
            }
            catch (Exception e)
            {
                // The logger may already exist if resource loading failed, so it is finalized
                // before returning.
                if (theDebugLogger != null) theDebugLogger.Finalize();
                // Literal text is used because the resource strings may not have loaded.
                AppHelpers.FatalAppMessageBox("Fatal Error", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Required
        /// </summary>
        private static bool requiredInitialize()
        {
            try
            {
                // Components are created in this order. An exception jumps to the catch and leaves
                // every later field null.
                theStatus = AppStatus.SMakeInstance();
                theSQM = SQM.SMakeInstance(AppHelpers.GetInstallDir(),
                                                   AppHelpers.GetDataDir());
                
                MakeThreadMgr();
                theHAL = HALWrapper.SMakeInstance(AppHelpers.GetInstallDir());
                thePrimaryForm = new PrimaryForm();
                if (thePrimaryForm == null)
                    return false;

                theSydeTixData = sydeTixData.SMakeInstance(AppHelpers.GetInstallDir(),
                                                       AppHelpers.GetDataDir());

                theConnector = Connector.SMakeInstance(AppHelpers.GetInstallDir(),
                                                       AppHelpers.GetSupportDir());
                theExecuteAction = ExecuteAction.SMakeInstance(AppHelpers.GetInstallDir());


                theThruput = Thruput.SMakeInstance(AppHelpers.GetInstallDir(), AppHelpers.GetSupportDir());

                theSystemNotification = SystemNotification.SMakeInstance();

                // Registered last, so status events reach OnStatusEvent only once every required
                // component has been created.
                AppStatus.RegisterEventHandler(OnStatusEvent);
                return true;

            }
            catch (Exception e)
            {
                // Returning false makes workingMain return without running the main form.
                AppHelpers.FatalAppMessageBox("Fatal Error", e.Message);
                return false;
            }

        }

        /// <summary>
        /// Try to do the optional stuff...
        /// </summary>
        /// <returns>success</returns>
        private static bool optionalInitialize()
        {
            try
            {
                theDiagnostic = DiagnosticWrapper.SMakeInstance();

                theHelp = HelpWrapper.SMakeInstance(AppHelpers.GetHelpDir());

                return true;
            }
            catch (Exception e)
            {
                // Logged only. The application carries on without these components, and because
                // their fields stay null, the teardown stages skip their Unload calls.
                DebugLogger.SLogLine(null, 0, "optionalInitialize exception " + e.Message);
                return false;

            }


        }

        /// <summary>
        /// First teardown stage, run when deinitializeApp arrives. It unloads the connector, the
        /// data store and system notifications in that order, clearing each field. The numbered log
        /// markers 0001 to 0007 show how far shutdown got; an exception stops only the remaining
        /// steps of this stage.
        /// </summary>
        private static void deinitializePart1()
        {
            try
            {
                DebugLogger.SLogError(null, 0, "terminate0001");
                if (null != theConnector) theConnector.Unload();
                DebugLogger.SLogError(null, 0, "terminate0002");
                theConnector = null;
                DebugLogger.SLogError(null, 0, "terminate0003");
                if (null != theSydeTixData) theSydeTixData.Unload();
                DebugLogger.SLogError(null, 0, "terminate0004");
                theSydeTixData = null;
                DebugLogger.SLogError(null, 0, "terminate0005");
                if (null != theSystemNotification) theSystemNotification.Unload();
                DebugLogger.SLogError(null, 0, "terminate0006");
                theSystemNotification = null;
                DebugLogger.SLogError(null, 0, "terminate0007");
            }
            catch (Exception e)
            {
                DebugLogger.SLogError(null, 0, "deinitializePart2 threw " + e.Message);
            }
        }
        /// <summary>
        /// Second teardown stage, run in the deinitializeFinal state after Thruput has been
        /// released and terminated. It unloads diagnostics, help and SQM, then drops the HAL and
        /// main form references, logging markers 0008 to 0014 along the way.
        /// </summary>
        private static void deinitializePart2()
        {
            try
            {
                DebugLogger.SLogError(null, 0, "terminate0008");
                if (null != theDiagnostic) theDiagnostic.Unload();
                DebugLogger.SLogError(null, 0, "terminate0009");
                theDiagnostic = null;
                if (null != theHelp) theHelp.Unload();
                DebugLogger.SLogError(null, 0, "terminate0010");
                theHelp = null;
                DebugLogger.SLogError(null, 0, "terminate0011");
                if (null != theSQM) theSQM.Unload();
                DebugLogger.SLogError(null, 0, "terminate0012");
                theSQM = null;
                DebugLogger.SLogError(null, 0, "terminate0013");
                theHAL = null;
                DebugLogger.SLogError(null, 0, "terminate0014");
                thePrimaryForm = null;
            }
            catch (Exception e)
            {
                DebugLogger.SLogError(null, 0, "deinitializePart2 threw " + e.Message);
            }
        }
        /// <summary>
        /// Last teardown stage, run in the appExit state. It stops all managed threads, then
        /// unloads Thruput, the thread manager and resources, and finalizes the logger near the
        /// end.
        /// </summary>
        private static void deinitializeFinal()
        {
            try
            {
                DebugLogger.SLogError(null, 0, "terminate0015");
                // Has its own try, so a failure while stopping threads is logged and the remaining
                // unloads still run.
                try
                {
                    VeltaLio.ThreadMgr.TerminateAllThreads();
                }
                catch (Exception ex)
                {
                    DebugLogger.SLogError(null, 0, "deinitializePart1 threw " + ex.Message);
                }
                DebugLogger.SLogError(null, 0, "terminate0016");
                theExecuteAction = null;
                DebugLogger.SLogError(null, 0, "terminate0017");
                if (null != theThruput) theThruput.Unload();
                DebugLogger.SLogError(null, 0, "terminate0018");
                theThruput = null;
                DebugLogger.SLogError(null, 0, "terminate0019");
                if (null != theThreadMgr) theThreadMgr.ShutDown();
                DebugLogger.SLogError(null, 0, "terminate0020");
                if (null != theRes) theRes.Unload();
                DebugLogger.SLogError(null, 0, "terminate0021");
                theRes = null;
                DebugLogger.SLogError(null, 0, "terminate0022");
                if (null != theDebugLogger) theDebugLogger.Finalize();
                DebugLogger.SLogError(null, 0, "terminate0023");
                theDebugLogger = null;
                DebugLogger.SLogError(null, 0, "terminate0024");
            }
            catch (Exception e)
            {
                DebugLogger.SLogError(null, 0, "deinitializeFinal threw " + e.Message);
            }
        }
        
        public static string GetProductString()
        {
            // Empty section name, with sydeTixConnect as the fallback when no ProductName value is
            // found.
            return AppHelpers.GetPrivateProfileString("", "ProductName", "sydeTixConnect");
        }

        public static void ActivateApp()
        {
            // Looks up the window whose title equals the product string and brings it to the
            // foreground, so the main window's title must match GetProductString.
            Win32.SetForegroundWindow(Win32.FindWindowW(null, GetProductString()));
        }

        /// <summary>
        /// Respond to events fired by AppStatus 
        /// </summary>
        public static void OnStatusEvent(object sender, MessageAvailEventArgs eMsg)
        {
            // Handles every AppStatus event, forming chains such as appLaunch →
            // configureDataComplete → appIdle and deinitializeApp → deinitializeFinal → appExit →
            // appTerminate. The cast sits outside the try, so an event whose first parameter is
            // not StatusEventArgs throws to the caller instead of reaching the catch below.
            StatusEventArgs e = (StatusEventArgs)eMsg.mParams[0];
            
            try
            {
                // Only keys whose value is above zero bring the window forward and are logged.
                if (e.mStatusKey > 0)
                {
                    ActivateApp();
                    DebugLogger.SLogLine(null, 1, e.ToString());
                }

                switch (e.mStatusKey)
                {
                    case taltaFen.EAppStates.appError:
                        {
                            // Saved for showAppError, which reads it when the posted call runs.
                            mMostRecentApplicationError = e.mStatusString;
                            // Shown once this handler has returned, so the states behind it go on.
                            thePrimaryForm.BeginInvoke(new EventHandler(showAppError));
                            break;
                        }

                    case taltaFen.EAppStates.systemNotification:
                        {
                            // poweron takes no action here.
                            if (e.mStatusString == "poweron")
                            {
                            }
                            else if (e.mStatusString == "hardwarechange")
                            {
                                DebugLogger.SLogLine(null, 5, "Received HardwareChanged notification");
                                // Hardware is enumerated again before the device check, so
                                // CurrentConnectDevice reflects the change.
                                HALWrapper.EnumerateHardware();
                                // Only during a connecting or connected state: if the connect
                                // device is gone, the app moves to disconnecting.
                                if ((jalsaLor3App.mAppState == EAppStates.beginConnect) || (jalsaLor3App.mAppState == EAppStates.connected) || (jalsaLor3App.mAppState == EAppStates.connectPosted))
                                {
                                    if (null == HALWrapper.CurrentConnectDevice())
                                    {
                                        DebugLogger.SLogLine(null, 5, "SetAppState to Disconnecting");
                                        taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.disconnecting);
                                    }
                                }
                                // Posted after every hardware change, whether or not a disconnect
                                // was started.
                                thePrimaryForm.PostMessageAppState(EAppStates.initialIdle);
                            }
                            else if (e.mStatusString == "thruputmessage")
                            {
                                DebugLogger.SLogLine(null, 5, "Recieved External Message notification");
                                // The external message in mStatusDetails is passed straight to
                                // Thruput.
                                theThruput.ProcessExternalMessage(e.mStatusDetails);
                            }
                            break;
                        }

                    case taltaFen.EAppStates.deleteOldFiles:
                        {
                            thePrimaryForm.PostMessageAppState(EAppStates.deleteOldFiles);
                            break;
                        }

                    case taltaFen.EAppStates.initialIdle:
                        {
                            thePrimaryForm.PostMessageAppState(EAppStates.initialIdle);
                            break;
                        }

                    case taltaFen.EAppStates.appLaunch:
                        {
                            mAppState = EAppStates.appLaunch;
                            thePrimaryForm.PostMessageAppState(mAppState);
                            HALWrapper.EnumerateHardware(); //we must find a modem before configureiPassData!!
                            // Starts the data load; its completion callback, DataLoadedNotify,
                            // sets configureDataComplete or connectionCanceled.
                            ConfigureSydeTixData();
                            break;
                        }
                    case taltaFen.EAppStates.configureDataComplete:
                        {
                            // Launch actions run only after loading completes, which is after
                            // AddThruputToLaunchActions has added its row.
                            DoAppLaunchAction();
                            taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.appIdle);
                            break;
                        }
                    case taltaFen.EAppStates.appIdle:
                        {
                            mAppState = EAppStates.appIdle;
                            thePrimaryForm.PostMessageAppState(mAppState);
                            break;
                        }
                    case taltaFen.EAppStates.beginConnect:
                        {
                            // Repeated beginConnect events are ignored, so the pre-connect actions
                            // and the connection start only once. mAppState leaves beginConnect
                            // only when a later state such as connected or appIdle arrives.
                            if (mAppState != EAppStates.beginConnect)
                            {
                                mAppState = EAppStates.beginConnect;
                                thePrimaryForm.PostMessageAppState(mAppState);
                                DoPreConnectAction();
                                // The result comes back through onConnectionMade, which sets
                                // connected or appIdle.
                                MakeAConnection();
                            }
                            break;
                        }

                    case taltaFen.EAppStates.connected:
                        {
                            mAppState = EAppStates.connected;
                            thePrimaryForm.PostMessageAppState(mAppState);
                            DataRow connectionRow = sydeTixData.GetCurrentConnectRow();
                            sydeTixData.MakeHistoryFromCurrentConnectRow(connectionRow);
                            //We must make the history here, so that we know which locationid we're connecting to
                            //in jalsaLor's TimeBufFlush 
                            DoPostConnectAction();
                            break;
                        }
                    case EAppStates.connectPosted:   //for the second go around.
                        {
                            // connectPosted is recorded as connected, without repeating the
                            // history or the post-connect actions.
                            mAppState = EAppStates.connected;
                            thePrimaryForm.PostMessageAppState(mAppState);
                            break;
                        }

                    case taltaFen.EAppStates.connectionLost:
                        {
                            mAppState = EAppStates.connectionLost;
                            thePrimaryForm.PostMessageAppState(EAppStates.connectionLost);
                            break;
                        }

                    case taltaFen.EAppStates.disconnectBegin:
                        {
                            // Pre-disconnect actions run before mAppState changes and before the
                            // connector is told to disconnect. BreakAConnection(true) finishes
                            // through onConnectionBroke, which sets appIdle.
                            DoPreDisconnectAction();
                            mAppState = EAppStates.disconnecting;

                            thePrimaryForm.PostMessageAppState(mAppState);
                            BreakAConnection(true);
                            break;
                        }

                    case taltaFen.EAppStates.disconnectComplete:
                        {
                            if (mAppState == EAppStates.appIdle)            //this is some weird race condition concerning thruput
                            {
                                mAppState = EAppStates.appInitExit;
                            }
                            // The order of these checks matters. A still-connected app is
                            // disconnected synchronously here and set to disconnecting, and the
                            // next check turns it into appInitExit. For example, connected →
                            // BreakAConnection(false) → disconnecting → appInitExit, and appIdle →
                            // appInitExit; any other state is posted unchanged.
                            if (mAppState == EAppStates.connected)
                            {
                                DoPreDisconnectAction();
                                BreakAConnection(false);
                                mAppState = EAppStates.disconnecting;
                            }
                            if (mAppState == EAppStates.disconnecting)
                            {
                                mAppState = EAppStates.appInitExit;
                            }
                            ShowSoftwareUpdateMessage();            // Now, we're here for sure...show 'em software update message
                            thePrimaryForm.PostMessageAppState(mAppState);
                            // Exit actions run after the final state is posted and before
                            // appInitDeinit is set.
                            DoAppExitAction();

                            taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.appInitDeinit);
                            break;
                        }

                    case taltaFen.EAppStates.deinitializeApp:
                        {
                            // Part 1 runs first; the deinitializeFinal state then continues the
                            // teardown.
                            deinitializePart1();

                            taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.deinitializeFinal);
                            break;
                        }

                    case taltaFen.EAppStates.deinitializeFinal:
                        {
                            DebugLogger.SLogError(null, 0, "before NotifyDataReleased");
                            // Thruput is notified and terminated before deinitializePart2 unloads
                            // SQM and the other components.
                            Thruput.NotifyDataReleased();
                            DebugLogger.SLogError(null, 0, "After NotifyDataReleased");
                            Thruput.Terminate();
                            DebugLogger.SLogError(null, 0, "Terminate");
                            deinitializePart2();
                            DebugLogger.SLogError(null, 0, "deinitializePart2");
                            taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.appExit);
                            DebugLogger.SLogError(null, 0, "eFinalShutDown");    //This is where Thruput.exe winds up.
                            break;
                        }
                    case taltaFen.EAppStates.appExit:
                        {
                            // Final stage; appTerminate then ends the message loop through
                            // ExitApplication.
                            deinitializeFinal();
                            taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.appTerminate);
                            break;
                        }
                    case taltaFen.EAppStates.appTerminate:
                        {
                            ExitApplication();
                            break;
                        }
                    case taltaFen.EAppStates.connectionCanceled:
                        {
                            // Both cancel paths record the same disconnect reason code with SQM.
                            SQM.SetDisconnectReason("7");
                            mAppState = EAppStates.connectionCanceled;
                            thePrimaryForm.PostMessageAppState(mAppState);
                            break;
                        }
                    case taltaFen.EAppStates.cancelConnectCancelTun:
                        {
                            SQM.SetDisconnectReason("7");
                            // Cancelling here goes through the full disconnectBegin path rather
                            // than only recording connectionCanceled.
                            taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.disconnectBegin);
                            break;
                        }
                    case taltaFen.EAppStates.connectTimeout:
                        {
                            // Each connect-failure state below is only recorded and posted to the
                            // main form; no action tables run.
                            mAppState = EAppStates.connectTimeout;
                            thePrimaryForm.PostMessageAppState(mAppState);
                            break;
                        }
                    case taltaFen.EAppStates.connectAuthFailed:
                        {
                            mAppState = EAppStates.connectAuthFailed;
                            thePrimaryForm.PostMessageAppState(mAppState);
                            break;
                        }
                    case taltaFen.EAppStates.connectTunnelFailed:
                        {
                            mAppState = EAppStates.connectTunnelFailed;
                            thePrimaryForm.PostMessageAppState(mAppState);
                            break;
                        }
                    case taltaFen.EAppStates.connectDeviceFailed:
                        {
                            mAppState = EAppStates.connectDeviceFailed;
                            thePrimaryForm.PostMessageAppState(mAppState);
                            break;
                        }
                    case taltaFen.EAppStates.connectNetworkFailed:
                        {
                            mAppState = EAppStates.connectNetworkFailed;
                            thePrimaryForm.PostMessageAppState(mAppState);
                            break;
                        }
                    // States without a case here, such as appInitDeinit and appInitExit, are
                    // ignored by this handler.
                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception)
            {
                // Any exception from a case turns into connectionCanceled, including those
                // rethrown by MakeAConnection, BreakAConnection or ConfigureSydeTixData. The check
                // keeps a failure during connectionCanceled handling from setting that state
                // again.
                if (mAppState != EAppStates.connectionCanceled)
                {
                    taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.connectionCanceled);
                }
            }
        }

        public static void ShowError(string iString)
        {
            AppHelpers.ErrorAppMessageBox(iString);
        }

        private static void showAppError(object sender, EventArgs e)
        {
            // Runs on the main form's thread through BeginInvoke. It shows the latest stored error
            // text modally and disposes the form afterwards.
            ErrorForm lErrorForm = new ErrorForm();
            lErrorForm.ErrorText = mMostRecentApplicationError;
            lErrorForm.ShowDialog();
            lErrorForm.Dispose();
        }

        public static void ShowAppErrorOrDefault(string iDefaultErrorText)
        {
            // Null and empty both count as no stored error, so the caller's default text is shown.
            if (mMostRecentApplicationError != null && mMostRecentApplicationError != "")
                AppHelpers.ErrorAppMessageBox(mMostRecentApplicationError);
            else
                AppHelpers.ErrorAppMessageBox(iDefaultErrorText);
        }
        private static void MakeThreadMgr()
        {
            try
            {
                theThreadMgr = new ThreadMgr();
            }
            catch (AppExceptions)
            {
                throw;
            }
            catch (Exception e)
            {
                theThreadMgr = null;
                throw new AppExceptions("jalsaLor3App", "Failed to make ThreadMgr Object", e);
            }
        }

        public static void DataLoadedNotify(bool tResult)
        {
            // Completion callback passed to CreateAndLoad.
            if (tResult == true)
            {
                // The Thruput launch row must exist before configureDataComplete runs the
                // appLaunch actions.
                AddThruputToLaunchActions();
                taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.configureDataComplete);
            }
            else
            {
                AppHelpers.ErrorAppMessageBox(ResWrapper.GetString("E0005.LoadFailure"));
                // A failed load goes to connectionCanceled, not appIdle.
                taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.connectionCanceled);
            }
        }

        private static void ConfigureSydeTixData()
        {
            try
            {
                //Check thatthruput.exe is not running.
                Win32.ProcessEntry[] processes = Win32.ProcessEntry.GetProcesses();

                // A null process list skips the check, and loading goes ahead.
                if (processes != null)
                {
                    for (int i = 0; i < processes.Length; i++)
                    {
                        // Exact, case-sensitive match on the executable name. A running
                        // Thruput.exe stops the launch with an error and sets appInitExit.
                        if (processes[i].ExeFile.ToString() == "Thruput.exe")
                        {
                            AppHelpers.ErrorAppMessageBox(ResWrapper.GetString("E0006.NoLaunch"));
                            AppStatus.SSetAppState(EAppStates.appInitExit);
                            return;
                        }
                    }
                }

                // DataLoadedNotify receives the result and continues the state chain.
                theSydeTixData.CreateAndLoad(new NotifyCompletion(DataLoadedNotify));
            }
            catch (AppExceptions)
            {
                // The data store reference is cleared before rethrowing, so deinitializePart1's
                // null check later skips its Unload.
                theSydeTixData = null;
                throw;
            }
            catch (Exception e)
            {
                theSydeTixData = null;
                throw new AppExceptions("jalsaLor3App", "Failed to configure sydeTixData Object", e);
            }
        }

        public static void MakeAConnection()
        {

            try
            {
                // onConnectionMade receives the result.
                theConnector.DoConnection(new NotifyCompletion(onConnectionMade));
            }

            catch (AppExceptions)
            {
                // SQM data is ended on any failure before the exception reaches OnStatusEvent's
                // catch, which sets connectionCanceled.
                SQM.EndSQMData();
                throw;
            }
            catch (Exception e)
            {
                SQM.EndSQMData();
                throw new AppExceptions("jalsaLor3App", "Failed to make a connection", e);
            }
        }

        public static void onConnectionMade(bool iSuccess)
        {
            if (iSuccess)
            {
                // A connection that succeeds after an abort request is not reported as connected.
                if (!AbortConnect.Abort)
                {
                    taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.connected);
                }
            }
            else
            {
                // On failure the app returns to appIdle, and the connect-failed message is posted
                // only when the user did not abort.
                SQM.EndSQMData();
                taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.appIdle);
                if (!AbortConnect.Abort)
                {
                    thePrimaryForm.PostMessageAppState(EAppStates.connectFailed);
                }
            }
            // Cleared after every result, so the next attempt starts with no abort pending.
            AbortConnect.Abort = false;
        }

        public static void BreakAConnection(bool iAsyncFlag)
        {
            try
            {
                // With the flag set, onConnectionBroke runs when the connector reports completion.
                // Otherwise no callback is passed and onConnectionBroke is called directly, so
                // both paths end at appIdle with SQM data ended.
                if (iAsyncFlag)
                {
                    theConnector.DoDisconnection(new NotifyCompletion(onConnectionBroke));
                }
                else
                {
                    theConnector.DoDisconnection(null);
                    onConnectionBroke(true);
                }
            }
            catch (AppExceptions)
            {
                SQM.EndSQMData();
                throw;
            }
            catch (Exception e)
            {
                SQM.EndSQMData();
                throw new AppExceptions("jalsaLor3App", "Failed to disconnect", e);
            }
        }

        public static void onConnectionBroke(bool iSuccess)
        {
            taltaFen.AppStatus.SSetAppState(taltaFen.EAppStates.appIdle);
            SQM.EndSQMData();
        }

        public static string[] GetConnectionLogs()
        {
            // With no connector, because startup failed or teardown has run, this returns null;
            // GetConnectionLogText returns an empty string in the same case.
            if (theConnector == null)
                return null;
            return theConnector.GetConnectionLogs();
        }

        public static string GetConnectionLogText(string iFileName)
        {
            if (theConnector == null)
                return "";
            return theConnector.GetConnectionLogText(iFileName);
        }
//------------------------------------Connection Action Mechanism--------------------------------
        protected static void doAction(BaseDataTable dt)
        {
            // A null table runs nothing.
            if (dt == null)
                return;

            // Each row runs one program. In its Parameters text, [UserName] becomes the full user
            // name and [Password] the stored UserPassword preference, or empty when unset. For
            // example, "-u [UserName] -p [Password]" with name N and password P runs the row's
            // Program with "-u N -p P".
            foreach (DataRow dr in dt.Rows)
            {
                string parms = dr["Parameters"].ToString();
                parms = parms.Replace("[UserName]", sydeTixData.GetFullUserName("full"));
                parms = parms.Replace("[Password]", sydeTixData.GetUserPrefValue("UserPassword", ""));
                // Program is cast directly, so a row whose Program value is not a string throws.
                theExecuteAction.DoExecuteAction(null,
                                               (string)dr["Program"],
                                               parms);
            }
        }

        public static void DoAppLaunchAction()
        {
            // Each Do…Action method here runs one stage's action table through doAction, using the
            // same two flags.
            doAction(sydeTixData.GetActionTable(EActionStates.appLaunch, true, true));
        }

        public static void DoPreConnectAction()
        {
            // Runs from the beginConnect state, before MakeAConnection.
            doAction(sydeTixData.GetActionTable(EActionStates.connectionBegin, true, true));
        } 

        public static void DoPreDialAction()
        {
            doAction(sydeTixData.GetActionTable(EActionStates.stnDialBegin, true, true));
        }
        
        public static void DoModemNegotiatedAction()
        {
            doAction(sydeTixData.GetActionTable(EActionStates.stnModemNegotiated, true, true));
        }

        public static void DoPreTunnelAction()
        {
            doAction(sydeTixData.GetActionTable(EActionStates.stnTunnelBegin, true, true));
        }   

        public static void DoPostConnectAction()
        {
            try
            {
                // Runs after the history is made in the connected state. SQM data is ended and
                // Thruput is told of the connection before any configured actions run.
                SQM.EndSQMData();
                Thruput.NotifyConnected();
                Thruput.UploadSQM();
                Thruput.DoAutoUpdateData();

                // Support for legacy Action key
                mActionList = sydeTixData.GetConfigList("Action");
                if (mActionList != null)
                {
                    for (int i = 0; i < mActionList.Count; i++)
                    {
                        string kLegacyAction = (string)mActionList[i];
                        if (kLegacyAction.Length > 0)
                        {
                            // Each entry is "program,arguments", and only the first two comma
                            // fields are used. For example, "tool.exe,/a" runs tool.exe with /a,
                            // "tool.exe" runs it with null arguments, and "tool.exe,/a,/b" passes
                            // only /a. Empty entries are skipped.
                            string[] ary = kLegacyAction.Split(',');
                            if (ary.Length > 1)
                                Win32.CSharpCreateProcess(ary[0],
                                                           ary[1]);
                            else if (1 == ary.Length)
                                Win32.CSharpCreateProcess(ary[0],
                                                           null);
                        }
                    }
                }
                // Runs after the config-list entries.
                doAction(sydeTixData.GetActionTable(EActionStates.stnComplete, true, true));
            }
            catch (Exception)
            {
                // Any exception ends the method quietly, so a failure in the notifications or the
                // config entries also skips the stnComplete actions.
                return;
            }
        }            

        public static void DoTunnelAction()
        {
            doAction(sydeTixData.GetActionTable(EActionStates.stnTunnelCreated, true, true));
        }

        public static void DoPreDisconnectAction()
        {
            // Thruput learns of the disconnect before the disconnectBegin actions run; both
            // disconnect paths in OnStatusEvent call this.
            Thruput.NotifyDisconnected();
            doAction(sydeTixData.GetActionTable(EActionStates.disconnectBegin, true, true));
        }

        public static void DoPostDisconnectAction()
        {
            doAction(sydeTixData.GetActionTable(EActionStates.disconnectComplete, true, true));
        }

        public static void DoOnCancelAction()
        {
            doAction(sydeTixData.GetActionTable(EActionStates.userCancelled, true, true));
        }

        public static void DoOnErrorAction()
        {
            doAction(sydeTixData.GetActionTable(EActionStates.connectError, true, true));
        }

        public static void ShowSoftwareUpdateMessage()
        {
            // Shown only when new software is ready; called from the disconnectComplete state.
            if (AppHelpers.NewSoftwareReady()) 
            {
                AppHelpers.InternalAppMessageBox(ResWrapper.GetString("T0000.NewSoftwareReady"));
            }

        }
        public static void DoAppExitAction()
        {
            doAction(sydeTixData.GetActionTable(EActionStates.appExit, true, true));
        }

        public static void AddThruputToLaunchActions()
        {
            // Deleting any existing row with the Thruput description first keeps repeated data
            // loads from adding it twice.
            sydeTixData.ActionDeleteByDescription(EActionStates.appLaunch, MiscHelpers.GetThruputAppName(), true, false);
            // The new row's program and parameters are built from the install and support
            // directories and the ThruputApp log level.
            sydeTixData.ActionAddRow(EActionStates.appLaunch,
                                   MiscHelpers.GetThruputAppName(),
                                   MiscHelpers.GetThruputAppExe(AppHelpers.GetInstallDir()),
                                   MiscHelpers.GetThruputAppParams(AppHelpers.GetInstallDir(), AppHelpers.GetSupportDir(), DebugLogger.SReportLogLevel("ThruputApp")), true, false);

        }
    }
}
