namespace HardwareAssembly
{
	using System;
	using System.Collections;

	using VeltaLio;
	using taltaFen;

	/// <summary>
	/// Runs queued hardware actions one at a time on a background thread and reports each result to
	/// its own callback.
	/// </summary>
	public class HALThread : BaseThread
	{
		protected Queue theActionQueue;
		protected Queue theNotifyCompletionQueue;

		public HALThread()
			: base("HALThread")
		{
			theActionQueue = Queue.Synchronized(new Queue());
			theNotifyCompletionQueue = Queue.Synchronized(new Queue());

		}

		/// <summary>
		/// Specify an action and a call back so this thread can run it in
		/// in the background
		/// </summary>
		/// <param name="iAction">The action for HAL to perform</param>
		/// <param name="iNotifyCall">The call back to inform when the work is
		/// complete</param>
		public void SetAction(string iAction, NotifyCompletion iNotifyCall)
		{
			// Enqueue in a thread safe way
			lock (theActionQueue.SyncRoot)
			{
				theActionQueue.Enqueue(iAction);
				theNotifyCompletionQueue.Enqueue(iNotifyCall);
			}

			wakeup();
		}

		protected override void realThreadProc()
		{
			DebugLogger.SLogLine(this, DebugLogger.DETAIL, "Start realThreadProc");

			// One wakeup runs every queued action; a callback is queued after its action.
			while (!wakeupWait())
			{

				DebugLogger.SLogLine(this, DebugLogger.DEBUGINFO, "awakened");

				while (theNotifyCompletionQueue.Count > 0)
				try
				{
					string action = theActionQueue.Dequeue() as string;

					bool bActionResult = false;
					// A throwing action is reported as false rather than skipping the callback,
					// which would shift the callback queue out of step.
					try
					{
						bActionResult = HALWrapper.DoAction(action);
					}
					catch
					{
						bActionResult = false;
					}

					NotifyCompletion notifier = theNotifyCompletionQueue.Dequeue() as NotifyCompletion;

					// for safety, if there isn't a notification then it effectively means we are done
					if (notifier != null)
					{
						DebugLogger.SLogLine(this, DebugLogger.DEBUGINFO, "notify");

						notifier.Invoke(bActionResult);

						notifier = null;
					}
				}
				catch (AppExceptions) // don't log these
				{
				}
				catch (Exception e)
				{
					DebugLogger.SLogError(this, DebugLogger.FAILURE, "realThreadProc threw");
					DebugLogger.SLogError(this, DebugLogger.FAILURE, "  exception message = " + e.Message);
				}

			}

			DebugLogger.SLogLine(this, DebugLogger.DETAIL, "End realThreadProc");
		}

	}
}
