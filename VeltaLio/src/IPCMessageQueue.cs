/*
 * Holds one end of a named message queue, through the Win32 queue calls, as an int handle. The
 * constructor opens the queue for reading or for writing. Every message goes out as a zero-padded
 * block of exactly kQueueSize bytes, and reads hand back a buffer of that full size. Both sides
 * must agree on the constants.
 */
using System;
using System.Collections;
using System.Security.Cryptography.X509Certificates;

namespace VeltaLio
{
	public class IPCMessageQueue
	{
        /// <summary>
        /// Exposes the raw handle; the setter ignores assignments.
        /// </summary>
        public int Queue
        {
            get { return mP2PQ; }
            set { }
        }


		/*
		 * file scope constants, these are used to configure the message queues used
		 * be the applications.  THIS ASSUMES that the applications agree on the #s
		 */
		protected const int kQueueSize =  512;
		protected const int kQueueCnt = 20;
		protected const int kReadTimeout = 1000;
		protected const int kWriteTimeout = 5000;
		protected int mP2PQ = 0;

		public IPCMessageQueue(String iQueueName, bool isRead)
		{
			Win32.MSGQUEUEOPTIONS msgOptions = new Win32.MSGQUEUEOPTIONS();

			msgOptions.dwMaxMessages = kQueueCnt;
			msgOptions.cbMaxMessage = kQueueSize;

			if (isRead)
				msgOptions.bReadAccess = 1;
			else
				msgOptions.bReadAccess = 0;

			// A handle of 0 is what Dispose treats as nothing to close.
			mP2PQ = (int) Win32.CreateMsgQueue(iQueueName, msgOptions);			
		}


		public void Dispose(bool disposing)
		{
			if (mP2PQ != 0)
				Win32.CloseMsgQueue(new IntPtr(mP2PQ));
		}

		public byte[] IPCReadMessage()
		{
			// these are for the ReadMsgQueue call
			int aBytesRead;
			int aFlags;
        
			try
			{
				byte [] recvbuffer = new byte[kQueueSize];
				// Waits up to kReadTimeout, and failure or any exception gives null. The returned
				// buffer is always kQueueSize bytes long, and aBytesRead is not passed back.
				if (!Win32.ReadMsgQueue(mP2PQ, recvbuffer, kQueueSize, out aBytesRead, kReadTimeout, out aFlags))
					return null;
				return recvbuffer;
			}
			catch
			{
				return null;
			}
		}

		public bool IPCWriteMessage(String iData)
		{
			try
			{
				byte [] sendbuffer = new byte[iData.Length];
				// not sure if we need to zero the array
				for (int i=0; i<iData.Length; i++)
					sendbuffer[i] = (byte) 0;
				// Each char is cast to its low 8 bits, so U+00E9 becomes 0xE9.
				for (int i=0; i<iData.Length; i++)
					sendbuffer[i] = (byte) iData[i];
			
				return IPCWriteMessage(sendbuffer);
			}
			catch 
			{
				return false;
			}
		}

		public bool IPCWriteMessage(byte [] iData)
		{
			byte [] sendbuffer = null;
			bool retval = false;

			try
			{
                if (iData.Length > kQueueSize)
					return false;

				// Messages longer than kQueueSize are refused with false. Shorter ones are
				// zero-padded, so the write always sends kQueueSize bytes, with a timeout of
				// kWriteTimeout.
				sendbuffer = new byte[kQueueSize];
				for (int i=0; i<kQueueSize; i++)
					sendbuffer[i] = (byte) 0;

				for (int i=0; i<iData.Length; i++)
					sendbuffer[i] = iData[i];
            
				retval = Win32.WriteMsgQueue(new IntPtr(mP2PQ), sendbuffer, kQueueSize, kWriteTimeout, 0);
			}
			catch 
			{
			}

			sendbuffer = null;
			return retval;
		}
	}
}
