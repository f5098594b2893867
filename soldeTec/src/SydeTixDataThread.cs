using System;
using System.Collections;
using VeltaLio;
using jalsaLorLib = taltaFen;

namespace soldeTec
{
	/// <summary>
	/// Runs queued data actions one at a time on its own thread and reports each result through a
	/// callback.
	/// </summary>
	public class SydeTixDataThread : VeltaLio.BaseThread
	{
		#region Instance Variables

		private		sydeTixData		mSydeTixDataRef;

		/// <summary>
		/// The two queues are kept in step: each action has its callback at the same position in
		/// the other queue.
		/// </summary>
		protected		System.Collections.Queue	theActionQueue;
		protected		System.Collections.Queue	theNotifyCompletionQueue;

		#endregion // Instance Variables


		#region Constructor / Destructor

		// Constructor
		public SydeTixDataThread (sydeTixData iSydeTixData)
			: base ("SydeTixDataThread")
		{
			mSydeTixDataRef = iSydeTixData;
			theActionQueue = System.Collections.Queue.Synchronized (new System.Collections.Queue ());
			theNotifyCompletionQueue = System.Collections.Queue.Synchronized (new System.Collections.Queue ());
		}
		#endregion // Constructor / Destructor



		#region Public Functions

		#region public method.
		/// <summary>
		/// Description : Queue an action for mSydeTixDataRef.DoAction and wake the thread.
		/// 
		/// Input : iAction - value store the action; iNotifyCall - called with the result.
		/// 
		/// Additional Comments : None.
		/// </summary>
		/// <param name="iAction">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="iNotifyCall">
		/// A <see cref="jalsaLorLib.NotifyCompletion"/>
		/// </param>
		#endregion
		

		public void SetAction (string iAction, jalsaLorLib.NotifyCompletion iNotifyCall)
		{
			lock (theActionQueue.SyncRoot)
			{
				// set the action
				theActionQueue.Enqueue (iAction);
				// A null callback is queued too, so the queues stay paired; the worker simply skips
				// the call.
				theNotifyCompletionQueue.Enqueue (iNotifyCall);
			}

			// Each call wakes the worker once; each wake runs every queued action.
			wakeup ();
		}

		#endregion // Public Functions


		#region Private Functions

		protected override void realThreadProc ()
		{
			if (mSydeTixDataRef == null)
				return;

			// Loops until wakeupWait reports true, which ends the thread.
			while (!wakeupWait ())
			{
				// test if forced awake
				DebugLogger.SLogLine (this, 5,  "awakened");
				
				// a callback is queued after its action, so both are there
				while (theNotifyCompletionQueue.Count > 0)
				try
				{
					// see what to do
					string	aAction;
					lock (theActionQueue.SyncRoot)
						aAction = theActionQueue.Dequeue () as string;
	
					// Any failure inside DoAction counts as a false result, so the callback still
					// runs.
					bool	aResult;
					try
					{
						// update the database
						aResult = mSydeTixDataRef.DoAction (aAction);
					}
					catch
					{
						// silently handle it
						aResult = false;
					}
					
					// Dequeued after the action, so a callback is only taken once its action has
					// finished.
					jalsaLorLib.NotifyCompletion	aNotifyCall;
					lock (theActionQueue.SyncRoot)
						aNotifyCall = theNotifyCompletionQueue.Dequeue () as jalsaLorLib.NotifyCompletion;
					if (aNotifyCall != null)
					{
						DebugLogger.SLogLine (this, 5, "notify");
						// The callback runs on this worker thread, not on the caller's thread.
						aNotifyCall (aResult);
						aNotifyCall = null;
					}
				}
				catch (VeltaLio.AppExceptions)
				{
				}
				catch (Exception ex)
				{
					// in theory, we should never get here...
					DebugLogger.SLogError (this, 0, "realThreadProc threw");
					DebugLogger.SLogError (this, 0, "  exception message = " + ex.Message);
				}
			}
		}

		#endregion // Private Functions
	}
}
