using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
namespace VeltaLio
{
	/// <summary>
	/// Means for passing all required arguments to the MessageAvail event.
	/// </summary>
	public class MessageAvailEventArgs : System.EventArgs
	{
		/// <summary>
		/// Parameter array to be passed to the event handler.
		/// </summary>
		public object[] mParams;
		/// <summary>
		/// Constructor requires a parameter array.  Primary caller will be
		/// MessageQueue.
		/// </summary>
		/// <param name="iParams">The parameter array.</param>
		public MessageAvailEventArgs(object[] iParams)
		{
			mParams  = iParams;
		}
	}

	/// <summary>
	/// Defines a message queuing entity.
	/// </summary>
	public class MessageQueue
	{
		/// <summary>
		/// Lock the message queue against simultaneous access.
		/// </summary>
		private object              mQueueLock;
		/// <summary>
		/// Used to signal that this queue has data to send.
		/// </summary>
		public event MessageAvailEventHandler MessageAvailEvent;
		/// <summary>
		/// Used to signal that this queue's timer has ticked.
		/// </summary>
		public event MessageTimerTickEventHandler MessageTimerTickEvent;
		/// <summary>
		/// The queue of messages.
		/// </summary>
		private Queue               mMsgQueue;
		/// <summary>
		/// Timer for queue processing.
		/// </summary>
		private System.Windows.Forms.Timer mTimer;
		/// <summary>
		/// Am processing queue message.
		/// </summary>
		private bool                mAmBusy;

		/// <summary>
		/// Create a message queue and initialize all of its members.
		/// </summary>
		public MessageQueue()
		{
			mQueueLock            = new object();
			mMsgQueue             = new Queue();
			mTimer                = new System.Windows.Forms.Timer();
			mTimer.Interval       = 333;
			mTimer.Enabled        = true;
			mAmBusy               = false;
			mTimer.Tick          += new System.EventHandler(OnTimer);
		}

		/// <summary>
		/// Place a new message in the message queue.  Not called by the queue
		/// management functions to allow for specialized handling in derived
		/// classes.
		/// </summary>
		/// <param name="iParams">The parameter array of data to send.</param>
		public void PostMessage(object[] iParams)
		{
			lock(mQueueLock)
			{
				mMsgQueue.Enqueue(new MessageAvailEventArgs(iParams));
			}
		}

		/// <summary>
		/// Delete all entries in the queue.  Not called by the queue management
		/// functions to allow for specialized handling in derived classes.
		/// </summary>
		public void FlushMessages()
		{
			mAmBusy = true;
			lock(mQueueLock)
			{
				while(mMsgQueue.Count > 0)
				{
					mMsgQueue.Dequeue();
				}
			}
			mAmBusy = false;
		}

		/// <summary>
		/// Determine if there is a valid message on the queue.  Not overrideable
		/// since whole purpose of it is to decide what to do with queue.
		/// </summary>
		/// <returns>True if the queue has at least one valid message.</returns>
		private bool gotValidMessage()
		{
			lock(mQueueLock)
			{
				if(mMsgQueue.Count == 0)
					return false;

				MessageAvailEventArgs myMsgEvent = (MessageAvailEventArgs) mMsgQueue.Peek();

				if(myMsgEvent == null || myMsgEvent.mParams[0] == null)
				{
					mMsgQueue.Dequeue();
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Test to see if there are messages in the queue.  If so, send
		/// them.  Not called by OnTimer to allow for specialized testing
		/// and behavior in derived classes.
		/// </summary>
		/// <param name="myObject">Required for signature but not used.</param>
		/// <param name="myEventArgs">Required for signature but not used.</param>
		public void OnTimer(object myObject, EventArgs myEventArgs)
		{
			if(mAmBusy)
				return;

			mAmBusy = true;

			if(gotValidMessage())
			{
				MessageAvailEventArgs myMsgEvent;
				lock(mQueueLock)
				{
					myMsgEvent = (MessageAvailEventArgs) mMsgQueue.Dequeue();
				}
			
				if(MessageAvailEvent != null)
				{
					MessageAvailEvent(null, myMsgEvent);
				}
			}

			if(MessageTimerTickEvent != null)
			{
				MessageTimerTickEvent(null, null);
			}

			mAmBusy = false;
		}

		/// <summary>
		/// Stop the queue processing timer.
		/// </summary>
		public void Stop()
		{
			mTimer.Enabled = false;
		}

		/// <summary>
		/// Start the queue processing timer.
		/// </summary>
		public void Start()
		{
			mTimer.Enabled = true;
		}
	}
}
