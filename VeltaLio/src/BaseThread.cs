/*
 * Runs a subclass-supplied body on its own Thread and tracks its lifecycle with three interlocked
 * counters: running, termination requested and terminated. The constructor creates the Thread
 * without starting it and registers the instance with ThreadMgr under its name; StartThread then
 * begins it. Subclasses typically loop on wakeupWait, which blocks on an auto-reset event that
 * wakeup and RequestTermination signal, and stop once it returns true.
 */
using System;
using System.Threading;

namespace VeltaLio
{
    public abstract class BaseThread
    {
        public BaseThread(string iName)
        {
            mName = iName;

            mRunning = 0;
            mTerminateRequested = 0;
            mIsTerminated = 0;

            mWakeupEvent = new AutoResetEvent(false);
            mThreadStart = new ThreadStart(ThreadProcWrapper);
            mThread = new Thread(mThreadStart);
            ThreadMgr.RegisterThread(this);
        }

		public void UnRegisterWithThreadMgr()
		{
			ThreadMgr.UnRegisterThread(mName);
		}

        /// <summary>
        /// Skips the body if termination was already requested before the thread began.
        /// AppExceptions end the thread quietly and other exceptions are logged; either way the
        /// finally block marks it terminated.
        /// </summary>
        private void ThreadProcWrapper()
        {
            try
            {
                if (!shouldTerminate())
                {
                    setRunning(true);
                    realThreadProc();
                }
            }
            catch (AppExceptions)
            {
                
            }
            catch (System.Exception e)
            {
                DebugLogger.SLogError(null, 0, "ThreadProcWrapper threw");
                DebugLogger.SLogError(null, 0, "  exception message = " + e.Message);
            }
            finally
            {
                setRunning(false);
            }
        }

        protected abstract void realThreadProc();
        protected void wakeup()
        {
            if (this.mWakeupEvent != null)
                mWakeupEvent.Set();
        }
        /// <summary>
        /// Returns whether termination has been requested. The event is auto-reset, so one Set
        /// releases one wait, and a Set made with no waiter is kept for the next wait.
        /// </summary>
        protected bool wakeupWait()
        {
            if (this.mWakeupEvent != null)
                mWakeupEvent.WaitOne();
            return shouldTerminate();
        }
        public void RequestTermination()
        {
            Interlocked.Increment(ref mTerminateRequested);
            this.wakeup();
        }

        public bool IsTerminated()
        {
            return (mIsTerminated > 0);
        }
        public bool IsRunning()
        {
            return (this.mRunning > 0);
        }

        /// <summary>
        /// Running is raised only from zero, so it stays at most 1. Clearing it also raises
        /// mIsTerminated, which makes IsTerminated true after the body exits.
        /// </summary>
        private void setRunning(bool iFlag)
        {
            if (iFlag && mRunning == 0)
                Interlocked.Increment(ref mRunning);
            else if (!iFlag)
            {
                if (mRunning > 0)
                    Interlocked.Decrement(ref mRunning);
                Interlocked.Increment(ref mIsTerminated);
            }
        }
        protected bool shouldTerminate()
        {
            return (mTerminateRequested > 0);
        }

        public void StartThread()
        {
            mThread.Start();
        }

        public void StartThread(ThreadPriority iPriority)
        {
            mThread.Priority = iPriority;
            mThread.Start();
        }

        public string GetName()
        {
            return new string(mName.ToCharArray());
        }
        public void HardTerminate()
        {
            Win32.CSharpTerminateThread(mThread);
        }

        #region private fields
        private int mRunning = 0;
        private int mTerminateRequested = 0;
        private int mIsTerminated = 0;
        private string mName = "";
        protected AutoResetEvent mWakeupEvent;
        private ThreadStart mThreadStart;
        private Thread mThread;
        #endregion
    }

}
