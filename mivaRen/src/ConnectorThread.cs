using System;
using System.Collections;

using VeltaLio;
using taltaFen;

namespace mivaRen
{
    /// <summary>
    /// Runs the queued actions of one owner on a background thread and reports each result to
    /// its own callback, on this thread.
    /// </summary>
    public class ActionQueueThread : BaseThread
    {
        protected Queue theActionQueue;
        protected Queue theNotifyCompletionQueue;
        private Func<string, bool> mDoAction;

        public ActionQueueThread(string iName, Func<string, bool> iDoAction)
            : base(iName)
        {
            mDoAction = iDoAction;
            theActionQueue = Queue.Synchronized(new Queue());
            theNotifyCompletionQueue = Queue.Synchronized(new Queue());
        }

        public void SetAction(string iAction, NotifyCompletion iNotifyCall)
        {
            lock (theActionQueue.SyncRoot)
            {
                theActionQueue.Enqueue(iAction);
                theNotifyCompletionQueue.Enqueue(iNotifyCall);
            }
            wakeup();
        }

        protected override void realThreadProc()
        {
            while (!wakeupWait())
            {
                // One wake runs every queued action; a callback is queued after its action.
                while (theNotifyCompletionQueue.Count > 0)
                {
                    try
                    {
                        string action = theActionQueue.Dequeue() as string;
                        bool bActionResult = false;
                        try
                        {
                            bActionResult = mDoAction(action);
                        }
                        catch
                        {
                            bActionResult = false;
                        }
                        NotifyCompletion notifier = theNotifyCompletionQueue.Dequeue() as NotifyCompletion;
                        if (notifier != null)
                            notifier(bActionResult);
                    }
                    catch (Exception e)
                    {
                        DebugLogger.SLogError(this, 0, "realThreadProc threw " + e.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the connector's connect and disconnect requests.
    /// </summary>
    public class ConnectorThread : ActionQueueThread
    {
        public ConnectorThread(Connector iConnector)
            : base("ConnectorThread", iConnector.DoAction)
        {
        }
    }
}
