using System;
using System.Net.Sockets;

using System.Windows.Forms;

using System.Threading;
using System.Collections;

namespace VeltaLio
{
	/// <summary>
	/// Log levels of thread activity.
	/// </summary>
	public enum ThreadActivityLevels
	{
		THREAD_ACTIVITY_MAJOR = 1
	}

	/// <summary>
    /// Class for managing threads, managing means keeping track of the number and
    /// names of all threads.
	/// </summary>
	public class ThreadMgr
	{
        /// <summary>Entry in the list of registered call invokers.</summary>
        public class CIEntry
        {
            public string mName;
            public Control mControl;
            public MethodCallInvoker mCall;
            public Object[] mCallArguments;

            public CIEntry (string name, Control control, MethodCallInvoker call)
			{
                mName = name;
                mControl = control;
                mCall = call;
                mCallArguments = null;
			}
            public CIEntry(CIEntry iEntry, object[] iParams)
            {
                mName = iEntry.mName;
                mControl = iEntry.mControl;
                mCall = iEntry.mCall;
                mCallArguments = iParams;
            }
        }
        public delegate void MethodCallInvoker (object[] o);
		/// <summary>
		/// The single instance of our class.
		/// </summary>
		public static ThreadMgr		SThreadMgr = null;
        /// <summary>
        /// List of threads.
        /// </summary>
        ArrayList					mThreadsList = null;
        private ArrayList mCallInvokerList;
        private object mCallInvokerListLock;
        private Queue mInvokeQueue;
        /// <summary>
		/// Default constructor, initializes members, calls base class
		/// constructor.
		/// </summary>
        public ThreadMgr()
        {
            // Make sure we aren't already created.
            if (SThreadMgr != null)
            {
                throw new AppExceptions(
                   "ThreadMgr",
                   "ThreadMgr may have only one instance");
            }

            mThreadsList = new ArrayList(1);
            mCallInvokerList = new ArrayList(1);
            mInvokeQueue = Queue.Synchronized(new Queue());
            mCallInvokerListLock = new object();

            SThreadMgr = this;
        }
        /// <summary>
        /// All stop one and all stop for all!
        /// Called to initiate program shutdown.
        /// </summary>
        public void ShutDown()
		{
            if (SThreadMgr == null)
				return;

            if(SThreadMgr.mThreadsList.Count > 0)
			{
                TerminateAllThreads();
				try
				{
					// allow 2 seconds per thread
					WaitForAllThreadsTerminated(SThreadMgr.mThreadsList.Count * 2000);
				}
				catch (AppExceptions)
				{
					HardTerminateAllThreads();
				}
				catch (Exception e)
				{
					DebugLogger.SLogError(null, 0, "WaitForAllThreadsTerminated threw");
					DebugLogger.SLogError(null, 0, "  exception message = " + e.Message);
				}
			}

            SThreadMgr.mInvokeQueue.Clear();
            SThreadMgr.mCallInvokerList.Clear();
            SThreadMgr.mThreadsList.Clear();
            SThreadMgr = null;
		}
        public static int RegisteredThreadCount()
        {
            return SThreadMgr.mThreadsList.Count;
        }



        public static void TerminateAllThreads()
        {
            // Move through list.
            IEnumerator myEnumerator = SThreadMgr.mThreadsList.GetEnumerator();

            while (myEnumerator.MoveNext())
            {
                BaseThread bt = myEnumerator.Current as BaseThread;
                if (!bt.IsTerminated())
                    bt.RequestTermination();
            }
        }
        /// <summary>
        /// Waits for up to iTimeout milliseconds for all threads to complete.
        /// It periodically checks whether all of the threads are ended and sleeps
        /// for 1 second to await thread completion.  An AppExceptions is thrown on timeout.
        /// </summary>
        /// <param name="iTimeout">The timeout in milliseconds.</param>
        public static void WaitForAllThreadsTerminated(int iTimeout)
		{
			int	myTimeout = iTimeout;
			
			if (RegisteredThreadCount() == 0) 
				return;

			bool allTerminated = false;
			while(allTerminated == false)
			{
				if (myTimeout < 0)
				{
					// All stop on count-down error.  Something really bad has happened
					// so that the threads won't complete -- takes precedence over any other behavior
                    throw new AppExceptions(
						"ThreadMgr",
						"Can not terminate all threads");
				}

  
				// Ideally we'd like to know that all threads are done
				allTerminated = true;

				// Move through list to see if all threads are done.
				IEnumerator myEnumerator = SThreadMgr.mThreadsList.GetEnumerator();
				while(allTerminated == true &&
						myEnumerator.MoveNext())
				{
					BaseThread bt = myEnumerator.Current as BaseThread;
					if (bt.IsTerminated() == false)
						allTerminated = false;
				}

				if (allTerminated == false)
					Thread.Sleep(1000);
				myTimeout -= 1000;
			}
		}

		public static void HardTerminateAllThreads()
		{
			if (RegisteredThreadCount() == 0) 
				return;

			// Move through list.
            IEnumerator myEnumerator = SThreadMgr.mThreadsList.GetEnumerator();
			while(myEnumerator.MoveNext())
			{
				BaseThread myBaseThread = myEnumerator.Current as BaseThread;
				if (myBaseThread.IsTerminated() == false)
			        myBaseThread.HardTerminate();
			}
		}

        /// <summary>
        /// Adds the thread to the ThreadMgr list.
        /// </summary>
        /// <param name="iThread">The thread to add.</param>
		public static void RegisterThread(BaseThread iThread)
		{
            SThreadMgr.mThreadsList.Add(iThread);
            DebugLogger.SLogLine(null, (int)ThreadActivityLevels.THREAD_ACTIVITY_MAJOR,
                "ThreadMgr is running " +
                SThreadMgr.mThreadsList.Count.ToString() +
                " threads.");
		}

        /// <summary>
        /// Removes the object from the ThreadMgr list.
        /// </summary>
        /// <param name="iThread">The thread to remove.</param>
        public static void UnRegisterThread(BaseThread iThread)
        {
            UnRegisterThread(iThread.GetName());
            DebugLogger.SLogLine(null, (int)ThreadActivityLevels.THREAD_ACTIVITY_MAJOR,
                "ThreadMgr is running " +
                SThreadMgr.mThreadsList.Count.ToString() +
                " threads.");
        }

        /// <summary>
        /// <para><b>UnRegisterThread(string)</b>:</para>
        /// <para>Removes the thread with the specific name from the
        /// ThreadMgr list.</para>
        /// </summary>
        /// <param name="iName">The name of the thread to remove.</param>
        public static void UnRegisterThread( string iName)
        {
            BaseThread pThread = FindThread(iName);
            if (pThread != null)
            {
                SThreadMgr.mThreadsList.Remove(pThread);
            }
        }
        public static BaseThread FindThread( string iName)
        {
            try
            {
                IEnumerator myEnumerator = SThreadMgr.mThreadsList.GetEnumerator();
                while (myEnumerator.MoveNext())
                {
                    BaseThread bt = myEnumerator.Current as BaseThread;
                    if (bt.GetName() == iName)
                        return bt;
                }
            }
            catch (Exception e)
            {
                DebugLogger.SLogError(null, 0, "FindThread threw");
                DebugLogger.SLogError(null, 0, "  exception message = " + e.Message);
            }
            return null;
        }

        /*------- AsyncCallMethod functions ---------------------*/

        public static void RegisterCallInvoker(string iName, Control iControl, MethodCallInvoker iMethod)
		{
            try
            {
                lock (SThreadMgr.mCallInvokerListLock)
                {
                    CIEntry ie = new CIEntry(iName, iControl, iMethod);
                    SThreadMgr.mCallInvokerList.Add(ie);
                }
            }
            catch (Exception e)
            {
                throw new AppExceptions("RegisterCallInvoker", "", e);
            }
        }
        public static void InvokeCall(string iName, object[] iParams)
        {
            try
            {
                CIEntry ie = findMethod(iName);
                if (ie != null)
                {
                    SThreadMgr.mInvokeQueue.Enqueue(new CIEntry(ie, iParams));
                    ie.mControl.Invoke(new EventHandler(SThreadMgr.HandleInvoke));
                }
            }
            catch (AppExceptions e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new AppExceptions("InvokeCall", "", e);
            }
        }
        void HandleInvoke(object sender, EventArgs evt)
        {
            try
            {
                CIEntry ie = (CIEntry)mInvokeQueue.Dequeue();
                ie.mCall(ie.mCallArguments);
            }
            catch (Exception e)
            {
                throw new AppExceptions("HandleInvoke", "", e);
            }
        }
        protected static CIEntry findMethod(string iName)
        {
            try
            {
                lock (SThreadMgr.mCallInvokerListLock)
                {

                    IEnumerator myEnumerator = SThreadMgr.mCallInvokerList.GetEnumerator();
                    while (myEnumerator.MoveNext())
                    {
                        CIEntry ci = myEnumerator.Current as CIEntry;
                        if (ci.mName == iName)
                            return ci;
                    }
                }
            }
            catch (SystemException e)
            {
                throw new AppExceptions("findMethod", "", e);
            }
            return null;
        }

    }
}
