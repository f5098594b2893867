/*
 * Broadcasts application state changes through one shared MessageQueue. SMakeInstance creates the
 * instance and stores it in SAppStatus, listeners subscribe through RegisterEventHandler, and the
 * static setters wrap a state in a StatusEventArgs and post it. Every static member goes through
 * SAppStatus, so SMakeInstance has to run before any of them. StatusEventArgs carries the state
 * key, a text, optional details and an optional exception, and can name its state as text.
 */
using System;
using VeltaLio;
using System.Resources;

namespace taltaFen
{
	/// <summary>
	/// This class, in a unlikely way, serves as the status bar for this application. How? Well, it is 
	/// invisible. When state changes, they are set here using SAppStatus.SSetState(EState.eSomeState);
	/// It has message queue inside. So anybody who has an interest to see it can register with RegisterEventHandler.
	/// </summary>
	public class AppStatus
	{
		public static AppStatus	SAppStatus = null;
		private MessageQueue	mMessageQueue;
		
		/// <summary>
		/// A failure while building the instance or its queue is wrapped in AppExceptions.
		/// SAppStatus is replaced only after both steps succeed. A second call swaps in a new
		/// queue, and handlers registered on the earlier queue are not carried over.
		/// </summary>
		public static AppStatus SMakeInstance()
		{
			AppStatus theAppStatus = null;
			try
			{
				theAppStatus = new AppStatus();
				theAppStatus.mMessageQueue = new MessageQueue();
			}
			catch( Exception x )
			{
				throw new AppExceptions( "jalsaLor3App","Failed to make Status Object", x );
			}

			SAppStatus = theAppStatus;
			return theAppStatus;
		}

		public static void RegisterEventHandler( MessageAvailEventHandler iHandler )
		{
			SAppStatus.mMessageQueue.MessageAvailEvent += iHandler;
		}

		public AppStatus()
		{
		}

		public static void SSetAppState( EAppStates iState )
		{			 
			// PostMessage receives an array holding one StatusEventArgs. For a plain state change
			// the text is empty and the details and exception are null.
			object[] myobject = new object[] { new StatusEventArgs( iState,"", null, null ) };
			SAppStatus.mMessageQueue.PostMessage( myobject );
		}

		public static void SSetSystemNotification( string iType, string iDetails )
		{			 
			// iType goes into mStatusString and iDetails into mStatusDetails.
			object[] myobject = new object[] { new StatusEventArgs( EAppStates.eSystemNotification, iType, iDetails, null  ) };
			SAppStatus.mMessageQueue.PostMessage( myobject );
		}
	
		public static void SSetApplicationError( string iErrorMsg )
		{			 
			// The error text travels in mStatusString, with no details and no exception.
			object[] myobject = new object[] { new StatusEventArgs( EAppStates.eApplicationError, iErrorMsg, null, null ) };
			SAppStatus.mMessageQueue.PostMessage( myobject );
		}
	}

	public class StatusEventArgs : EventArgs
	{
		public EAppStates		mStatusKey;
		public string			mStatusString;
		public string			mStatusDetails;
        public AppExceptions    mException;

		public StatusEventArgs( EAppStates iKey, string iString, string iDetails, AppExceptions iException )
		{
			mStatusKey			= iKey;
			mStatusString		= iString;
			mStatusDetails      = iDetails;
            mException          = iException;
		}


        /// <summary>
        /// Returns the member name for each listed state, and "Unknown" for any value not listed.
        /// </summary>
        public override string ToString()
        {
            switch ( mStatusKey )
            {
                case EAppStates.eApplicationError			:return "eApplicationError";
                case EAppStates.eSystemNotification			:return "eSystemNotification";
                case EAppStates.eExceptionState				:return "eExceptionState";
                case EAppStates.eConnecting					:return "eConnecting";
                case EAppStates.eConnected					:return "eConnected";
                case EAppStates.eStillConnected				:return "eStillConnected";
                case EAppStates.eDisconnecting				:return "eDisconnecting";
                case EAppStates.eShuttingDown				:return "eShuttingDown";
                case EAppStates.eExit						:return "eExit";
                case EAppStates.eFatalErrorState			:return "eFatalErrorState";
                case EAppStates.ePrematureDisconnect		:return "ePrematureDisconnect";
                case EAppStates.eUpdatingPB					:return "eUpdatingPB";
                case EAppStates.eUpdatingSW					:return "eUpdatingSW";
                case EAppStates.eRescanningSSID             :return "eRescanningSSID";
                case EAppStates.ePrevStateAfterUpdates      :return "ePrevStateAfterUpdates";
                case EAppStates.eDataChange                 :return "eDataChange";
                case EAppStates.eNoStateChange              :return "eNoStateChange";
                case EAppStates.eInitialize                 :return "eInitialize";
                case EAppStates.eLoading                    :return "eLoading";
                case EAppStates.eFirstReady                 :return "eFirstReady";
                case EAppStates.eReadyIdle                  :return "eReadyIdle";
            }
            return "Unknown";
        }
	}
}
