using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Text;
namespace VeltaLio
{
	/// <summary>
	/// One entry of the configuration file list of debug levels.
	/// </summary>
	public class DebugListEntry
	{
		/// <summary>
		/// Name of type to be matched.
		/// </summary>
		private	string	mName = null;	
		/// <summary>
		/// Level of debugging to be assigned.
		/// </summary>
		private	int	mLevel = 0;

		/// <summary>
		/// Constructor creates one element of list of assigned debuging levels
        /// Used <see cref="DebugLogger.readConfiguration"/>.
		/// </summary>
		/// <param name="iName">The name of the type.</param>
		/// <param name="iLevel">The level of debug information to retain.
		/// 0-19 suppressed information.
		/// 20 Major errors
		/// 30 Minor errors
		/// 40 Important diagnostics
		/// 50 Lesser diagnostics.
		/// 60 Congested states.
		/// 70 Major control.
		/// 80 Minor control.
		/// 90 Debugging control.</param>
		public DebugListEntry(string iName, string iLevel)
		{
			mName = iName;
			mLevel = Convert.ToInt32(iLevel);
		}

		/// <summary>
		/// Interrogate a name to see if it is present in the list.
		/// </summary>
		/// <param name="iName">The name.</param>
		/// <param name="oLevel">The debug level (only valid if name is present
        ///  in list.)  If name is not present returns out a value of 100.</param>
		/// <returns>True if name is in list</returns>
		public bool MatchName(string iName, out int oLevel)
		{
			if (iName == mName)
			{
				oLevel = mLevel;
				return true;
			}
			oLevel = 100;
			return false;
		}
	}

	/// <summary>
	/// The debug logger writes to a circular log file when it
	/// is so configured.
	/// </summary>
	public class DebugLogger
	{
		// Levels passed to SLogLine, SLogSuppLine and SLogError. A line is written when its level
		// is at or below the configured one, so a smaller level is more important:
		// 0 errors, 1 start and end of work, 5 details, 10 verbose.
		public const int DBGLEVEL_IMPORTANT = 0;
		public const int DBGLEVEL_DETAIL = 1;
		public const int DBGLEVEL_VERBOSE = 5;
		public const int DBGLEVEL_DEBUG = 10;

		public const int FAILURE = 0;
		public const int DETAIL = 1;
		public const int DEBUGINFO = 5;

		public enum LogTarget : uint
		{
			ERROR_HAL = 0,
			DEBUG_HAL = 1,
			INFO_HAL = 5,
			VERBOSE_HAL = 10
		}

		public enum DebugLevel
		{
			DEBUG = 5,
			TRIVIAL = 10
		}

		public class DebugLevels
		{
			public const int High = 0;
			public const int Med = 5;
			public const int Verbose = 10;
		}

		public class eDebugDetailLevel
		{
			public const int eMinimalDebug = 0;
			public const int eDetailedDebug = 1;
			public const int ePacketDebug = 5;
		}

		public static void SLogLine (object iObject, uint iLevel, string iString)
		{
			SLogLine(iObject, (int) iLevel, iString);
		}

		public static void SLogError (object iObject, uint iLevel, string iString)
		{
			SLogError(iObject, (int) iLevel, iString);
		}

                /// <summary>
        /// static createInstance is used to create the debug logger because
        /// some of the initializations might throw, indicating that logging
        /// is not to be used. If no instance is created, logging operations
        /// will be suppressed.
        /// </summary>
        /// <param name="iInstallDir">Base directory for application.</param>
        /// <returns>Normally returns the reference to the debug logger.
        ///  The static instance retains a reference to this object.</returns>
		public static DebugLogger SMakeInstance(string iInstallDir)
		{
			DebugLogger myDebugLogger = new DebugLogger();

			try	
			{
				if (myDebugLogger.Initialize(iInstallDir) == false)
				{
					// Initialization failed, but we don't keep
					// the reference to the failed object.
					myDebugLogger = null;

				}
			}
			catch
			{
				// Initialization failed, but we don't keep
				// the reference to the failed object.
				myDebugLogger = null;
				
			}

			if (myDebugLogger != null)
				SDebugLogger = myDebugLogger;

            return myDebugLogger;
		}

		/// <summary>
		/// static SLogLine  is like logIt, except that it performs
		/// the debug logging operation on the static shared copy of
		/// the debug logger object. 
		/// </summary>
		/// <param name="iObject">The object the line pertains to</param>
		/// <param name="iLevel">Current level to report.</param>
		/// <param name="iString">The debug line to log.</param>
		public static void SLogLine (object iObject, int iLevel, string iString)
		{
            if (SDebugLogger == null)
			{
				return;
			}
			if (SDebugLogger.mDebugEnable == false)
			{
				return;
			}
			try
			{
				SDebugLogger.logIt(iObject, true, iLevel, iString);
			}
			catch
			{
			}
		}

		/// <summary>
		/// static SLogSuppLine is like logIt, except that it performs
		/// the debug logging operation on the static shared copy of
		/// the debug logger object. 
		/// </summary>
		/// <param name="iObject">The object the line pertains to</param>
		/// <param name="iLevel">Current level to report.</param>
		/// <param name="iString">The debug line to log.</param>
		public static void SLogSuppLine (object iObject, int iLevel, string iString)
		{
			if (SDebugLogger == null)
			{
				return;
			}
			if (SDebugLogger.mDebugEnable == false)
			{
				return;
			}
			try
			{
				SDebugLogger.logIt(iObject, false, iLevel, iString);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Called to report an 'error.'
		/// </summary>
		public static void SLogError (object iObject, int iLevel, string iString)
		{
            if (SDebugLogger == null)
            {
                return;
            }
            if (SDebugLogger.mDebugEnable == false)
            {
                return;
            }
            try
            {
                String myLogMsg;
                if (iObject != null)
                    myLogMsg = iObject.ToString() + ":" + iString;
                else
                    myLogMsg = iString;
                SDebugLogger.logIt(null, true, 0, myLogMsg);
            }
            catch
            {
            }

		}

		/// <summary>
		/// Interrogates the debug logger to determine if there is
		/// some configured level associated with the name in the
		/// configuration file and what it is.
		/// </summary>
		/// <param name="iModuleName">The string the logger
		/// uses to find the associated debug level.  Typically the
		/// fully qualified object name.</param>
        /// <returns>The assigned debug level or 99 and returns -1
        /// if the module name was not found if or if debug logging is disabled.</returns>
		public static int SReportLogLevel(string iModuleName)
		{
			int	myLevel;
            if (SDebugLogger == null)
			{
				return -1;
			}
			if (SDebugLogger.mDebugEnable == false)
			{
				return -1;
			}

			try
			{
                if (iModuleName != null)
                {
                    if (SDebugLogger.findDebugLevel(iModuleName, out myLevel) == false)
                    {
                        return -1;
                    }
                    else
                        return myLevel;
                }
                else				
                {
                    return 99;
                }
			}
			catch
			{
			}

			return -1;
		}

		/// <summary>
		/// Can be used by a layer object that wants to log some information
		/// in a file instead of logging it using the debug logger.  This
		/// used when we are on a device where there is not sufficient room
		/// for the debug logfile.
		/// </summary>
        /// <returns>The name of the debug log directory that is
		/// stored in the static debug logger single instance.  Returns
        /// null if there is not an established debug logger.</returns>
		public static string SReportLogDir()
		{
            if (SDebugLogger == null)
			{
                return null;
			}
			if (SDebugLogger.mDebugEnable == false)
			{
				return null;
			}

			try
			{
				return SDebugLogger.mDebugFileDirectory;
			}
			catch
			{
			}
            return null;
		}

		/// <summary>
        /// This object is a static shared member of the debug logger
		/// it allows each layer / component to report status and
        /// progress.
		/// </summary>
		public static DebugLogger     SDebugLogger = null;

        static bool     m_bResponseLogForSession = false;
        static string   m_strResponseInfoFile = "";

		/// <summary>
		/// True if debug logging is enabled.
		/// </summary>
		private	bool	mDebugEnable = false;		
		/// <summary>
		/// Size in bytes of a log file after which we will rotate to
		/// a new file.
		/// </summary>
		private	long	mMaxFileSize = 256;		
		/// <summary>
		/// The number of rotating files we will keep.
		/// </summary>
		private	long	mMaxFileCount = 3;
		/// <summary>
		/// The subdirectory name of the debug log base directory.
		/// </summary>
		private	string	mDebugLogDirectoryName = "\\DebugLog";
		/// <summary>
		/// The name of the configuration file.
		/// </summary>
		private	string	mDebugConfigurationName = "\\DebugLogConfig.cfg";
		/// <summary>
		/// The name of the debug log directory (full pathname).
		/// </summary>
		private	string	mDebugFileDirectory = "";
		/// <summary>
		/// The current log file we are logging into.
		/// </summary>
		private	string	mCurrentFile = null;

		/// <summary>
		/// The time the debug log was created.
		/// </summary>
		private	DateTime	mStartTime;

		/// <summary>
		/// Lock for file operations to avoid conflicts in multi-threading.
		/// </summary>
		private	object	mFileLock = new object();
		/// <summary>
		/// Lock for log, so that the entire log can be written as one thread.
		/// </summary>
		private	object	mLogLock = new object();

		/// <summary>
		/// List containing the list of debug levels as read from the
		/// configuration file.
		/// </summary>
		private ArrayList	mList;

		/// <summary>
		/// The constructor; creates an instance with the following
		/// initializations.
		/// See <see cref='Initialize'/> to complete initialization.
		/// </summary>
		public DebugLogger()
		{
		}

		/// <summary>
		/// <para><b>DebugLogger.Initialize</b>:</para>
		/// <para>Complete creation of the DebugLogger.</para>
		/// </summary>
		/// <param name="iBasePath">The base path for the configuration file
		/// and the debug log directory.</param>
		/// <returns>True on success, else false.</returns>
		public bool Initialize(string iBasePath)
		{
			try
			{
				// Initializes debug configuration information from DebugLogConfig.cfg.
				if (readConfiguration(iBasePath + mDebugConfigurationName) == false)
					return false;

				// No more initialization if debugging not enabled.
				if (mDebugEnable == false)
					return true;

				// Make sure that base-path is a directory.
				if (Directory.Exists(iBasePath) == false)
					return false;

				// Set up the directory for the log files.
				mDebugFileDirectory = iBasePath + mDebugLogDirectoryName;
				// See if the log directory exists.
				if (Directory.Exists(mDebugFileDirectory) == false)
				{
					// Create the log subdirectory.
					Directory.CreateDirectory(mDebugFileDirectory);
					// If we couldn't create it, give up.
					if (Directory.Exists(mDebugFileDirectory) == false)
						return false;
				}

				// Start a log file.
				startLog();

				return true;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Complete finalization of the DebugLogger.
		/// </summary>
		/// <returns>True on success, else false.</returns>
		public bool Finalize()
		{
			try
			{
				if (mDebugEnable == false)
					return true;
						
				// We're done so terminate the logging operation.
				endLog();

				// Clear any extraneous attributes.
				mList.Clear();
				mFileLock = null;

				return true;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// <para><b>startLog</b>:</para>
		/// <para>Open a debug log.</para>
		/// <para>Close the current log entry.</para>
		/// <para>Open a new debug log file; delete any oldest ones
		/// in order to come with in the algorithm limits.</para>
		/// </summary>
		protected void startLog()
		{
			lock(mLogLock)
			{
				DirectoryInfo myDirInfo;
				myDirInfo = new DirectoryInfo(mDebugFileDirectory);

				// Make a list of filenames (and probably dates)
				// in the debug log directory.
				FileInfo[] myFileList = myDirInfo.GetFiles("*.txt");

				// This algorithm ensures that there is always a fresh log
				// for each debug session.  Eliminating old ones is done in 
				// the background during the debug session.
					// We're starting with a fresh start; just delete
					// all old entries.

					for (int i = 0; i < myFileList.Length; i++)
						File.Delete(myFileList[i].FullName);

				// Now create a new debug log.
				mCurrentFile = makeFileName();

				try
				{
					StreamWriter myFileWriter;
					myFileWriter = File.CreateText(mCurrentFile);
					mStartTime = DateTime.Now;
					TimeSpan	mDuration = DateTime.Now.Subtract(mStartTime);
					myFileWriter.WriteLine(
						mDuration.Duration().Ticks.ToString("0000000000,,") +
						" START LOGGING");
					myFileWriter.Close();
				}
				catch
				{
				}
			}

		}

		protected void endLog()
		{
			lock(mLogLock)
			{
				try
				{
					StreamWriter myFileWriter;
					myFileWriter = File.AppendText(mCurrentFile);
					TimeSpan	mDuration = DateTime.Now.Subtract(mStartTime);
					myFileWriter.WriteLine(
						mDuration.Duration().Ticks.ToString("0000000000,,") +
						" END LOGGING");
					myFileWriter.Close();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Entry is <see cref="SLogLine"/> or
		/// <see cref="SLogSuppLine"/> after translation
		/// to non-static <see cref="logIt"/>.
		/// Log a debug line to the current debug file.
		/// </summary>
		/// <param name="iObject">The object for which this is being written.</param>
		/// <param name="iPrependTime">Prepend a time stamp if true.</param>
		/// <param name="iLevel">How critical is this message.</param>
		/// <param name="iString">The string to write in the log file.</param>
		protected void logIt(object iObject, bool iPrependTime, int iLevel, string iString)
		{
			lock(mLogLock)
			{
				// Copying parameters for special reason
				//  Perhaps a value is created for iLevel
				// or iPrependTime by the following code.

				string	myString = iString;
				int		myLevel = iLevel;
				bool	myPrependTime = iPrependTime;
				object	myObject = iObject;

				// Find out if this code wants to have this type of
				// debug information logged.
				if (myObject != null)
				{
					if (findDebugLevel(myObject.GetType().ToString(), out myLevel) == false)
						return;
					// Test the desired level for useful retention.
					if (iLevel > myLevel)
						return;
				}

				// Time stamp. We just do ticks for compactness.
				// A helper program will translate later, if required.

				try
				{
					// Check the size of the debug file before
					// writing a new line.
					// Note file should be present, because
					// we open it shared, meaning nobody has more
					// than read-only access until they close
					// the file.

					lock(mFileLock)
					{
						if (File.Exists(mCurrentFile) == false)
						{
							return;						
						}

						FileInfo	myFileInfo =
							new FileInfo(mCurrentFile);

						StreamWriter	mFileWriter;

						// We're about to write this line,
						// would it make the file 'too big?'
						if (myFileInfo.Length + myString.Length
							> mMaxFileSize)
						{
							// Yes, too big.  Start a new file and
							// possibly delete old ones.
							string myNewFile = makeFileName();
							if (myNewFile == mCurrentFile)
							{
								mFileWriter = File.AppendText(mCurrentFile);
							}
							else
							{
								mCurrentFile = myNewFile;
								mFileWriter = File.CreateText(mCurrentFile);
								deleteOldest();
							}
						}
						else
						{
							mFileWriter = File.AppendText(mCurrentFile);
						}

						if (myPrependTime)
						{
							TimeSpan	mDuration = DateTime.Now.Subtract(mStartTime);
							string		mType="static call";
							if (myObject != null)
								mType = myObject.GetType().ToString();
							mFileWriter.WriteLine(
								mDuration.Duration().Ticks.ToString("0000000000,,") +
								" " +
								mType);
						}
						mFileWriter.WriteLine("---" + myString);
						mFileWriter.Close();
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Make a new filename for a new debug log.
		/// </summary>
		/// <returns>The name.</returns>
		public string makeFileName()
		{
			DateTime	myTime;

			myTime = DateTime.Now;
			return mDebugFileDirectory +
			"\\D" +
			myTime.Year.ToString("0000")	+
			myTime.Month.ToString("00")	+
			myTime.Day.ToString("00")		+
			myTime.Hour.ToString("00")		+
			myTime.Minute.ToString("00")	+
			myTime.Second.ToString("00")	+
			".txt";
		}

		/// <summary>
		/// Delete the oldest file in the debug file directory.
		/// </summary>
		protected void deleteOldest()
		{
			// Find the oldest file.
			DirectoryInfo	myDirectoryInfo = new DirectoryInfo(mDebugFileDirectory);
			// Make a list of files
			FileInfo[] myFileList = myDirectoryInfo.GetFiles("*.txt");
			// Until we get under the configured limit,
			while(myFileList.Length > mMaxFileCount)
			{
				// Start with the first file and its creation time.
				int	deletionIndex = 0;
				DateTime	oldestDate = myFileList[0].CreationTime;
				// How old is every file
				for (int i = 1; i < myFileList.Length; i++)
				{
					// Is this file older than those we've
					// already examined?
					if (myFileList[i].CreationTime < oldestDate)
					{
						// Yes, remember its age and position
						// in the list of filenames.
						oldestDate = myFileList[i].CreationTime;
						deletionIndex = i;
					}
				}

				// One more interation of algorithm.
				// Delete the oldest file in the list.
				File.Delete(myFileList[deletionIndex].FullName);

				// The list needs to be refreshed.
				myFileList = myDirectoryInfo.GetFiles("*.txt");
			}
		}

		/// <summary>
		/// Read the configuration file to find out the values assigned to
		/// our configurable parameters.
		/// </summary>
		/// <param name="iPath">The full path of the configuration file.</param>
		/// <returns>True on success, else false.</returns>
		protected bool readConfiguration(string iPath)
		{
			try
			{
				FileHelpers.MakeFileWritable(iPath);
				// Debug comment in this file starts with "//."
				string			mComment = "//";
				// Open the configuration file.
				StreamReader	mReader = File.OpenText(iPath);
				// Read the first line.
				string			mValueString = mReader.ReadLine();
				// Is it a comment?
				while (mValueString.IndexOf(mComment) >= 0)
				{
					// Read the next line if so.
					mValueString = mReader.ReadLine();
				}
				mValueString = mValueString.ToUpper();

				// Where are we in the file data string/
				// Pick out the different data.
				string	mTypeString;
				int		mTypeIndex;

				mTypeString = "ENABLE=";	
				mTypeIndex = mValueString.IndexOf(mTypeString);
				if (mTypeIndex < 0)
					return false;
				mValueString = mValueString.Substring(mTypeString.Length
					+ mTypeIndex);
				if (mValueString == "TRUE")
					mDebugEnable = true;
				else
					mDebugEnable = false;
				// Read the next string.
				mValueString = mReader.ReadLine();
				// Is it a comment?
				while (mValueString.IndexOf(mComment) >= 0)
				{
					// Read the next line if so.
					mValueString = mReader.ReadLine();
				}
				// Pick out the filesize data.
				mValueString = mValueString.ToUpper();
				// Where are we in the file data string/
				mTypeString = "FILESIZE=";	
				mTypeIndex = mValueString.IndexOf(mTypeString);
				if (mTypeIndex < 0)
					return false;
				mValueString = mValueString.Substring(mTypeString.Length
					+ mTypeIndex);
				mMaxFileSize = Convert.ToUInt32(mValueString);

				// Read the next string.
				mValueString = mReader.ReadLine();
				// Is it a comment?
				while (mValueString.IndexOf(mComment) >= 0)
				{
					// Read the next line if so.
					mValueString = mReader.ReadLine();
				}
				// Pick out the filecount data.
				mValueString = mValueString.ToUpper();
				// Where are we in the file data string/
				mTypeString = "MAXFILES=";	
				mTypeIndex = mValueString.IndexOf(mTypeString);
				if (mTypeIndex < 0)
					return false;
				mValueString = mValueString.Substring(mTypeString.Length
					+ mTypeIndex);
				mMaxFileCount = Convert.ToUInt32(mValueString);

				// Read the next string.
				mValueString = mReader.ReadLine();
				// Is it a comment?
				while (mValueString.IndexOf(mComment) >= 0)
				{
					// Read the next line if so.
					mValueString = mReader.ReadLine();
				}
				// Initialize the debug level list.
				mList = new ArrayList(1);

				// Each line in the list is a separate type and level.
				mTypeString = "=";	

				while (mValueString != null && mValueString.IndexOf(mTypeString) > -1)
				{
					mTypeIndex = mValueString.IndexOf(mTypeString);
					string myType, myConfiguredLevel;
					myType = mValueString.Substring(0, mTypeIndex);
					myConfiguredLevel = mValueString.Substring((mTypeIndex + mTypeString.Length));
					mList.Add(new DebugListEntry(myType, myConfiguredLevel));
					// Read the next string.
					mValueString = mReader.ReadLine();
					// Is it a comment?
					while (mValueString != null && (mValueString.IndexOf(mComment) >= 0))
					{
						// Read the next line if so.
						mValueString = mReader.ReadLine();
					}
				}

				// And close the reader
				mReader.Close();

			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Get the debug level associated with the name of the requestor.
		/// </summary>
		/// <param name="iType">The name of the requestor of debug logging
		/// typically the object name.</param>
		/// <param name="oLevel">The level of debugging to use when
		/// logging information from this object.
		/// 0-19 suppressed information.
		/// 20 Major errors
		/// 30 Minor errors
		/// 40 Important diagnostics
		/// 50 Lesser diagnostics.
		/// 60 Congested states.
		/// 70 Major control.
		/// 80 Minor control.
		/// 90 Debugging control.</param>
		/// <returns>True on success, else false.</returns>
		protected bool findDebugLevel(string iType, out int oLevel)
		{
			oLevel = 100;
			try
			{
				// Get the list enumerator.
				IEnumerator myEnumerator = mList.GetEnumerator();
				// Move through list.
				while(myEnumerator.MoveNext())
				{
					// Get the list value at the current list position.
					DebugListEntry myEntry =
						myEnumerator.Current as DebugListEntry;
					// See if our type is in the current list entry.
					// If so, get the debug level.
					if(myEntry.MatchName(iType,
						out oLevel))
					{
						// Found it, so return success.
						return true;
					}
				}

				// Didn't find the name in the list.
				return false;
			}
			catch
			{
				// Something wrong.
				return false;
			}
		}
		
		/// <summary>
		/// Does nothing.
		/// </summary>
		/// <param name="iObject">The object for which this is being written.</param>
		/// <param name="iPrependTime">Prepend a time stamp if true.</param>
		/// <param name="iLevel">How critical is this message.</param>
		/// <param name="iString">The string to write in the log file.</param>
        protected void logResponseInfo(object iObject, bool iPrependTime,
            int iLevel, string iString)
		{
		}

		/// <summary>
		/// Entry point <b>is a static call</b> logs information in separate
		/// file for diagnosis.
		/// </summary>
		/// <param name="iString">The information to log.</param>
        public static void SLogResponseInfo(object iObject, int iLevel, string iString)
		{
			try
			{
				// One-time file creation for session.
				if (!m_bResponseLogForSession)
				{
					// First create filename for log.
					string myExecPath = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;

					string myBasePath = myExecPath.Substring(0, myExecPath.LastIndexOf("\\"));

					string myLogDir = "\\DebugLog";

					DateTime myTime = DateTime.Now;

					// Salient in file name and location in device file system.
					m_strResponseInfoFile =
						myBasePath +
						myLogDir +
						"\\D_Wifi_" +
						myTime.Year.ToString("0000") +
						myTime.Month.ToString("00") +
						myTime.Day.ToString("00") +
						myTime.Hour.ToString("00") +
						myTime.Minute.ToString("00") +
						myTime.Second.ToString("00") +
						".txt";

					myBasePath = myBasePath + myLogDir;

					if (!Directory.Exists(myBasePath))
						Directory.CreateDirectory(myBasePath);

					// so now we have a file name.
					m_bResponseLogForSession = true;
				}

				// Continue with actual logging
				// Only if an initialization has succeeded.
				if (m_strResponseInfoFile != null &&
					m_strResponseInfoFile != "")
				{
					// If there is a file, append to it at START of transmission.
					FileStream lFile = null;
					if (File.Exists(m_strResponseInfoFile) == false)
					{
						//Create a file to write to.
						lFile = File.Create(m_strResponseInfoFile);
					}
					else
					{
						//Append to a the existing file.
						lFile = File.Open(m_strResponseInfoFile, FileMode.Append);
					}

					if (lFile != null)
					{
						// write line with delimiter.
						string lInfo = "\n--------------------" +
							System.DateTime.Now.TimeOfDay.ToString() +
							"--------------------\n" + iString + "\n";

						byte[] lInfoByte = Encoding.ASCII.GetBytes(lInfo);
						lFile.Write(lInfoByte, 0, lInfoByte.Length);
						lFile.Close();
					}
				}
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Log levels of the quality-log code.
	/// </summary>
	public class TRACE_DETAILS
	{
		public const int L1 = 1;
		public const int L5 = 5;
		public const int L10 = 10;
	}

	public class TRACE_LEVEL
	{
		public const int ERROR = 0;
		public const int TRACE = 1;
		public const int USER_TRACE = 5;
	}

	public class LogFlag
	{
		public const int Info = 1;
	}

	public class LogEntryType
	{
		public const int Error = 0;
	}
}
