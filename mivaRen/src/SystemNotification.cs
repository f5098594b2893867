/*
 * Sets up power, hardware-change and thruput notification handlers that all share one worker
 * thread. It registers each handler, collects their queue ids, gives the ids to the thread and
 * starts it at below-normal priority. SMakeInstance wraps any failure during construction in an
 * AppExceptions and publishes the new instance in the static SSystemNotification. Unload
 * unregisters every handler and clears that static.
 */
using System;
using System.Collections;

namespace mivaRen
{
	public class SystemNotification
	{
		SystemNotificationThread mWorkerThread;
		SystemNotificationHandler[] mHandlers;

		public static SystemNotification SSystemNotification = null;

		public static SystemNotification SMakeInstance()
		{
			SystemNotification newNotification;
			try
			{
				newNotification = new SystemNotification();
			}
			catch(System.Exception e)
			{
				throw new VeltaLio.AppExceptions(@"jalsaLor3App",
					@"Failed to make SystemNotification object",
					e);
			}
			// The static is assigned only after construction succeeds, so a failure leaves its
			// earlier value in place.
			SSystemNotification = newNotification;
			return newNotification;
		}

		protected SystemNotification()
		{
			this.mWorkerThread = new SystemNotificationThread();
			this.mHandlers = new SystemNotificationHandler[3];
			this.mHandlers[0] = new PowerNotificationHandler(this.mWorkerThread, @"powerQ");
			this.mHandlers[1] = new HardwareChangeNotificationHandler(this.mWorkerThread, @"deviceQ");
			this.mHandlers[2] = new ThruputNotificationHandler(this.mWorkerThread, @"ThruputToiPPC3");
			// The entries in Qids follow the handler order: power, device, thruput.
			int[] Qids = new int[3];
			for(int i = 0; i < 3; ++i)
			{
				this.mHandlers[i].RegisterForNotifications();
				Qids[i] = this.mHandlers[i].Queue();
			}
			// The queue ids are handed to the thread before StartThread.
			this.mWorkerThread.SetMessageQueues(Qids);
			this.mWorkerThread.StartThread(System.Threading.ThreadPriority.BelowNormal);
		}

		public void Unload()
		{
			foreach(SystemNotificationHandler handler in this.mHandlers)
			{
				handler.UnregisterForNotifications();
			}
			SSystemNotification = null;
		}
	}
}
