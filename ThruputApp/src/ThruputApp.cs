/*
 * Runs a single-instance background process that takes its paths and debug level from the command
 * line, starts a worker thread and a watchdog timer, then blocks on an incoming IPC queue. Each
 * signal makes handleMessage drain the queue, turning byte messages into verb and parameter
 * strings that either set the worker's connected flag or queue a command for it. A "terminate"
 * event, a failed wait or an exception ends the loop. Main then waits for the worker's
 * TerminateFlag and calls shutdown, which aborts work and disposes both queues under msAtomicLock.
 * PostMessage sends text back through the outgoing queue.
 */
using System;
using System.IO;

using VeltaLio;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;

namespace ThruputApp
{
    class ThruputApp
    {
        static public ThreadMgr theThreadMgr;
        public static string msBaseDir;
        static object msFileLock;
        public static string msDebugFile;
        public static string msSupportDir; // Pick up from the command line

        public static int msDebugLevel; // Pick up from the command line
        static IPCMessageQueue msIPCQFromiPPC3;
        static IPCMessageQueue msIPCQToiPPC3;
        public static ThruputAppThread msWorkerThread;
        public static object msAtomicLock;
        #region Main, Startup,Run,Shutdown
        //-------------------------------------------------------------------------
        // Main - thread of execution for the process
        //-------------------------------------------------------------------------
        static void Main(string[] args)
        {
            // A second launch returns at once, before any argument is read.
            if (SingleInstance.IsInstanceRunning())
            {
                return;
            }
            Cursor.Current = Cursors.Default;
            // Four arguments are read in order: base dir, data dir, support dir and debug level.
            // Fewer throws before startup. Double quotes are stripped from the paths.
            msBaseDir = args[0];
            msBaseDir = msBaseDir.Replace("\"", "");
            string iDataDir = args[1];
            iDataDir = iDataDir.Replace("\"", "");
            msDebugFile = FileHelpers.AppendPath(iDataDir, "thruput.txt");

            msSupportDir = args[2];
            msSupportDir = msSupportDir.Replace("\"", "");
            msDebugLevel = Convert.ToInt32(args[3]);
            //Check for command line args
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            // An empty base dir moves all paths to folders under the executable's directory and
            // sets level 99, overriding the debug level argument.
            if (msBaseDir.Equals(""))
            {
                msBaseDir = appPath;
                msDebugFile = appPath + @"\DebugLog\thruput.txt";
                msSupportDir = appPath + @"\Support";
                msDebugLevel = 99;
            }

            bool iDoTerminate = false;
            bool iDoShortcut = false;
            if (!startup())
            {
                DebugLogIt(0, "Failed Startup");
                return;
            }
            DebugLogIt(1, "Successful Startup");
            Cursor.Current = Cursors.Default;

            try
            {
                do
                {
                    // uint.MaxValue is the Win32 INFINITE timeout, so the wait returns only when
                    // the queue is signalled or the wait fails.
                    uint iRC = Win32.WaitForSingleObject(new System.IntPtr(msIPCQFromiPPC3.Queue), uint.MaxValue);
                    if (iRC == Win32.WAIT_OBJECT_0)
                    {
                        iDoTerminate = handleMessage();
                        if (iDoTerminate)
                        {
                            DebugLogIt(5, "Terminate set");
                        }
                    }
                    else
                    {
                        // Any other wait result counts as failure: the worker is flagged to stop
                        // and the loop ends.
                        iDoShortcut = true;
                        msWorkerThread.TerminateFlag = true;
                        iDoTerminate = true;
                    }
                } while (!iDoTerminate && !iDoShortcut);
			}
            catch
            {
                // An exception while waiting or handling messages is treated the same as a failed
                // wait.
                iDoShortcut = true;
                msWorkerThread.TerminateFlag = true;
                iDoTerminate = true;
            }
			try 
			{
				if (iDoTerminate)
				{
					// Polls once a second until the worker's TerminateFlag reads true. On the
					// failure paths it was already set above, so the loop does not run.
					while (!msWorkerThread.TerminateFlag)
					{
						System.Threading.Thread.Sleep(1000);
					}
				}
				DebugLogIt(1, "Terminating");
				shutdown();
			}
			catch
			{
			}
			DebugLogIt(1, "ThruputApp Exit");
        }

        public static void DebugLogIt(int iLevel, string iString)
        {
            // A negative level turns logging off. Otherwise a line is written only if its level is
            // at most msDebugLevel; with level 5, levels 0 through 5 are written and 10 is
            // dropped.
            if (msDebugLevel < 0)
            {
                return;
            }

            if (iLevel > msDebugLevel)
            {
                return;
            }
            try
            {
                // The lock serializes writers from all threads. The file is opened and closed for
                // each line, and any IO error drops that line.
                lock (msFileLock)
                {
                    StreamWriter sw;
                    if (!File.Exists(msDebugFile))
                    {
                        sw = File.CreateText(msDebugFile);
                    }
                    else
                    {
                        sw = File.AppendText(msDebugFile);
                    }

                    sw.WriteLine(iString);
                    sw.Close();
                }
            }
            catch
            {
                // Can't do much about it
            }
        }

        //-------------------------------------------------------------------------
        // startup
        //-------------------------------------------------------------------------
        protected static bool startup()
        {
            // Set up the CPS Communication
            try
            {
                // Setup monitor lock object
                msFileLock = new object();


                theThreadMgr = new ThreadMgr();
                // The incoming queue supplies the handle Main waits on and the messages
                // handleMessage reads; the outgoing one is used only by PostMessage.
                msIPCQFromiPPC3 = new IPCMessageQueue("jalsaLor3ToThruput", true);
                msIPCQToiPPC3 = new IPCMessageQueue("ThruputToiPPC3", false);

                msAtomicLock = new object();
                msWorkerThread = new ThruputAppThread(msSupportDir);
                // The worker starts before Main's wait loop, because handleMessage forwards
                // commands to it as soon as messages arrive.
                msWorkerThread.StartThread(ThreadPriority.Lowest);
                // The watchdog looks for the main program's window, titled with the product name.
                taltaFen.AppHelpers.LoadUiConfigParams();
                // Reads ProductName from the UI config loaded just above, falling back to
                // "sydeTixConnect"; the watchdog uses this name as both window title and process
                // name.
                TimerClass.DialerName = taltaFen.AppHelpers.GetPrivateProfileString("", "ProductName", "sydeTixConnect");
                TimerClass.StartTimer();
            }
            catch
            {
                // Any failure in these steps gives false, and Main exits without entering the
                // loop.
                return false;
            }
			
            return (true);
        }

        //-------------------------------------------------------------------------
        // shutdown
        //-------------------------------------------------------------------------
        protected static void shutdown()
        {
            DebugLogIt(0, "ThruputApp shutdown");
            // All teardown runs under msAtomicLock, so other code that takes the same lock does
            // not run during it.
            lock (msAtomicLock)
            {
                // Worker actions stop before the queues are disposed and the threads terminated.
                msWorkerThread.AbortAllActions();


                if (msIPCQFromiPPC3 != null)
                {
                    msIPCQFromiPPC3.Dispose(true);
                }
                if (msIPCQToiPPC3 != null)
                {
                    msIPCQToiPPC3.Dispose(true);
                }

                VeltaLio.ThreadMgr.TerminateAllThreads();
                theThreadMgr.ShutDown();
            }
        }
        #endregion

        #region Handle Windows Messages

        //-------------------------------------------------------------------------
        // handleMessage
        //		Ret:	true: terminate requested, false: otherwise
        //-------------------------------------------------------------------------
        protected static bool handleMessage()
        {
            string messageString;
            string verb;
            string parms;
            byte[] byteParms = null;
            // Reads until the queue returns null, so one wake-up handles every pending message.
            while ((byteParms = msIPCQFromiPPC3.IPCReadMessage()) != null)
            {
                messageString = "";
                int i;
                for (i = 0; i < byteParms.Length; i++)
                {
                    // Zero bytes are dropped and each other byte maps to the char with the same
                    // code. For example, the bytes of "event:connected" followed by zero padding
                    // give "event:connected".
                    if (byteParms[i] != 0)
                    {
                        messageString = messageString + Convert.ToChar(byteParms[i]);
                    }
                }

                byteParms = null;
                if (messageString == null)
                {
                    return (false);
                }
                // Splits at the first colon only: "copy:a:b" gives verb "copy" and parms "a:b".
                // With no colon, the whole text is the verb and parms is empty.
                int iFind = messageString.IndexOf(":");
                if (iFind < 0)
                {
                    verb = messageString;
                    parms = "";
                }
                else
                {
                    verb = messageString.Substring(0, iFind);
                    parms = messageString.Substring(iFind + 1);
                }
                switch (verb)
                {
                    case "event":
                        // Event names other than these four are ignored.
                        switch (parms)
                        {
                            case "connected":

                                    msWorkerThread.ConnectedFlag = true;

                                break;

                            case "disconnected":

                                    msWorkerThread.ConnectedFlag = false;

                                break;

                            case "datareleased":

                                msWorkerThread.QueueCommand("datareleased", null);

                                break;
                            case "terminate":
                                msWorkerThread.QueueCommand("terminate", null);
                                // Returns at once, so messages still queued after "terminate" are
                                // not read.
                                return (true);

                        }
                        break;
                    default:
                        // Any other verb goes to the worker unchanged, with its parameter text.
                        msWorkerThread.QueueCommand(verb, parms);
                        break;
                }
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Sends to the outgoing queue. An exception is logged at level 0 and reported as false,
        /// the same as a failed write.
        /// </summary>
        public static bool PostMessage(string iString)
        {
            try
            {
                return msIPCQToiPPC3.IPCWriteMessage(iString);
            }
            catch(Exception e)
            {
                DebugLogIt(0, "PostMessage E0001");
                DebugLogIt(0, e.Message);
                return(false);
            }
        }
    }
}
