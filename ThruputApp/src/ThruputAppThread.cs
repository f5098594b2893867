/*
 * Runs phonebook data updates, software updates and usage-file uploads against an HTTP proxy on a
 * background thread driven by a locked command queue. Callers enqueue a command name and a
 * parameter-file path through QueueCommand, which wakes the thread. realThreadProc then drains the
 * queue and dispatches each entry through doAction. Downloads work in steps: doDownloadData and
 * doDownloadSW fetch a manifest and record one row per file in a Manifest. Each continue step then
 * fetches one chunk of one file, saves its progress and re-queues itself until every row is
 * complete. A finished data download waits in the "MoveFiles" history state until a "datareleased"
 * command lets replaceDataFiles swap the files in, while a finished software download goes
 * straight to installSW.
 */
using System;
using System.IO;
using System.Collections;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using VeltaLio;
using ThruputAssembly;
using taltaFen;
using Microsoft.Win32;


namespace ThruputApp
{
	/// <summary>
	/// Lifecycle: the constructor loads the persisted manifests, realThreadProc loops until
	/// wakeupWait reports shutdown, and shutdown then disposes the transactions and nulls the
	/// shared fields.
	/// </summary>
	public class ThruputAppThread : BaseThread
	{
		// 
		// queued commands must contain the command name.
		// parameter could be empty.
		//
		object					mCommandLock;
		/// <summary>
		/// Every Enqueue and Dequeue on this queue happens inside lock (mCommandLock), because
		/// QueueCommand and AbortAllActions may run on other threads while the worker drains it.
		/// </summary>
		Queue					mCommandQ;

		/// <summary>
		/// Guards mConnectedFlag so the ConnectedFlag property can be read and written from any
		/// thread.
		/// </summary>
		object					mConnectedLock;
		bool					mConnectedFlag;

		/// <summary>
		/// Guards mTerminateFlag; the flag is set by the "terminate" command and is read before
		/// every action and before each continue step re-queues itself.
		/// </summary>
		object					mTerminateLock;
		bool					mTerminateFlag;

		/// <summary>
		/// Carries text requests: the manifest POSTs, session flushes, usage-file uploads and text
		/// chunk downloads, all through a single instance, one request at a time.
		/// </summary>
		public HttpTransaction			mTransaction;
		/// <summary>
		/// Carries only the binary chunk downloads made by getBinaryData.
		/// </summary>
		public BinaryHttpTransaction			mBinaryTransaction;
		/// <summary>
		/// Static, so it is shared by every instance; each constructor replaces it, and shutdown
		/// sets it to null.
		/// </summary>
		public static Manifest			mDataManifest;
		public Manifest			mSWManifest;
		/// <summary>
		/// Persists the last manifest string received and the date of the last completed data
		/// download, which drives the 30-day auto-update check in doAction.
		/// </summary>
		public LastDataManifest				mLastReceivedDataManifest;

		/// <summary>
		/// Encoded phonebook credentials applied with SetCredentials to each request. The download
		/// methods set them from the parameter file, and the continue steps rebuild them from the
		/// first manifest row when they are null, as after a restart.
		/// </summary>
		public string			mPhonebookCred;

		/// <summary>
		/// Retry counters for chunk downloads: a continue step gives up once its counter exceeds 5,
		/// so six consecutive failed attempts stop the chain, and any successful chunk resets the
		/// counter to 0.
		/// </summary>
		public int				mDataRetrys;
		public int				mSWRetrys;

		/// <summary>
		/// Set by doDownloadData when the received manifest matches the stored one, or when none is
		/// stored; the "updatedata" case reads it to choose between continuing and reporting the
		/// same version, then resets it to false.
		/// </summary>
		bool					bSamePBVersion;
		/// <summary>
		/// Taken from the UpdateData.AutoUpdate parameter in doDownloadData; while true, the
		/// data-update steps skip most of their user-facing PostMessage notifications.
		/// </summary>
		bool					bAutoUpdateData;

		public bool ConnectedFlag
		{
			get
			{
				bool lResult;
				lock (mConnectedLock)
					lResult = mConnectedFlag;
				return lResult;
			}
			set
			{
				lock (mConnectedLock)
					mConnectedFlag = value;
			}
		}

		/// <summary>
		/// The worker thread reads this between steps, so another thread can set it to stop the
		/// continue chains after their current chunk.
		/// </summary>
		public bool TerminateFlag
		{
			get
			{
				bool lResult;
				lock (mTerminateLock)
					lResult = mTerminateFlag;
				return lResult;
			}
			set
			{
				lock (mTerminateLock)
					mTerminateFlag = value;
			}
		}
		
		
		static ResWrapper		theRes;

		/// <summary>
		/// Each manifest gets CreateDataSet before Load so that Load fills an existing schema;
		/// persisted progress from an earlier run is therefore available to the continue steps.
		/// cleanupCab runs last to remove a stale startup link.
		/// </summary>
		public ThruputAppThread(string iSupportDir) : 
			base("ThruputAppThread")
		{
			mCommandLock = new object();
			mCommandQ = new Queue();

			mConnectedLock = new object();
			mConnectedFlag = false;

			mTerminateLock = new object();
			mTerminateFlag = false;

			mTransaction = new HttpTransaction();
			mBinaryTransaction = new BinaryHttpTransaction();

			mDataManifest = new Manifest( iSupportDir, "DataManifest" );
			mDataManifest.CreateDataSet();
			mDataManifest.Load();

			mSWManifest = new Manifest( iSupportDir, "SWManifest" );
			mSWManifest.CreateDataSet();
			mSWManifest.Load();

			mLastReceivedDataManifest = new LastDataManifest();
			mLastReceivedDataManifest.CreateDataSet();
			mLastReceivedDataManifest.Load();
			
			mDataRetrys = 0;
			mSWRetrys = 0;

			cleanupCab();
		}

		/// <summary>
		/// Callable from another thread: it drops every pending command and sets AbortRequest on
		/// both transactions, but it does not set TerminateFlag, so a step already running still
		/// finishes and may queue its next step.
		/// </summary>
		public void	AbortAllActions()
		{
			ThruputApp.DebugLogIt(0, "ThruputApp AbortAllActions");
			
			// After shutdown the lock object is null, and lock on null throws
			// ArgumentNullException, so the method returns early instead.
			if (mCommandLock == null)
			{
				return;
			}
			lock (mCommandLock)
			{
				mCommandQ.Clear();
			}

			if (mTransaction != null)
			{
				mTransaction.AbortRequest = true;
			}

			if (mBinaryTransaction != null)
			{
				mBinaryTransaction.AbortRequest = true;
			}
		}

		/// <summary>
		/// The worker also calls this to chain its own steps, so a re-queued step runs only after
		/// every command that was already waiting. QueueCommand must not be called after shutdown,
		/// because the lock object is then null.
		/// </summary>
		public void QueueCommand(string iCommand, string iParameter)
		{
			lock (mCommandLock)
			{
				mCommandQ.Enqueue(new ThruputCommandQueueEntry(iCommand, iParameter));
				wakeup();
			}
		}

		/// <summary>
		/// Queue.Dequeue throws InvalidOperationException on an empty queue; the catch turns that
		/// into a false result with both outputs null, which ends the drain loop in realThreadProc.
		/// </summary>
		protected bool dequeueCommand(out string oCommand, out string oParameter)
		{
			oCommand = null;
			oParameter = null;
			bool	lResult;

			lock (mCommandLock)
			{
				try
				{
					ThruputCommandQueueEntry	lEntry;

					lEntry = (ThruputCommandQueueEntry) mCommandQ.Dequeue();
					oCommand = lEntry.mCommand;
					oParameter = lEntry.mParameter;
					
					lResult = true;
				}
				catch (Exception)
				{
					lResult = false;
				}
			}

			return lResult;
		}

		/*************************************************************/
		// realThreadProc()
		//
		// This function is thread process which manages thread job.
		// Here, when any message is queued up, this functions will call
		// related functions
		/*************************************************************/
		protected override void realThreadProc()
		{
			// Each wakeup drains the whole queue, including steps that doAction queues while it
			// runs, so one wakeup can carry a download from start to finish.
			while (!wakeupWait())
			{
				try
				{
					string lCommand, lParameter;

					// check to see if any commands have been queued up
					// for us to do
					while (dequeueCommand(out lCommand, out lParameter))
					{
						doAction(lCommand, lParameter);
					}
				}
				catch (Exception e)
				{
					ThruputApp.DebugLogIt(0, "threw exception" + e.Message);
				}
			}

			shutdown();
		}

		/// <summary>
		/// Nulling the locks and the queue makes later AbortAllActions calls return early. The
		/// manifests are only dropped here; any progress not already written by Save stays
		/// unwritten.
		/// </summary>
		protected void shutdown()
		{
			mCommandLock = null;
			mCommandQ = null;

			mConnectedLock = null;
			mTerminateLock = null;

			if (mTransaction != null)
			{
				mTransaction.Dispose();
			}
			mTransaction = null;

			if (mBinaryTransaction != null)
			{
				mBinaryTransaction.Dispose();
			}
			mBinaryTransaction = null;

			mDataManifest = null;
			mSWManifest = null;
		}

		/*************************************************************/
		// doAction()
		//
		// This function performs the action.
		/*************************************************************/
		protected void doAction(string iAction, string iParameter)
		{
			// Once TerminateFlag is true, every later command returns here, including re-queued
			// continue steps, so pending chains simply drain away.
			if (TerminateFlag)	// try to exit when user initiated
			{
				return; 
			}

			switch (iAction)
			{
				case "uploadsqm":
				{
					ThruputApp.DebugLogIt(5, "uploadsqm action perform");
					
					doUploadSQM( iParameter );
					
					break;
				}
				case "autoupdatedata":
				{
					ThruputApp.DebugLogIt(5, "autoupdatedata action perform");
					
					// Resets the retry count and re-queues the same parameter file as a normal
					// "updatedata", so it runs behind any commands already waiting.
					mDataRetrys = 0;
					QueueCommand("updatedata", iParameter);
					break;
				}
				case "updatedata":
				{
					ThruputApp.DebugLogIt(5, "updatedata action perform");
					// "MoveFiles" means a finished download is still waiting for "datareleased",
					// so no new download starts until it has been placed.
					if (mDataManifest.GetLastHistoryStatus() != "MoveFiles")
					{
						// If the parameter file fails to load, lParams is null, the age check
						// below throws into the empty catch, and doDownloadData then fails on its
						// own load.
						ThruputParams lParams = loadParameters( iParameter );
						
						try
						{
							// TimeSpan.Days counts whole days, so an update 29 days and 23 hours
							// after the stored date returns without downloading, while 30 full
							// days proceeds. A missing or unparsable date part throws into the
							// empty catch, and the download then goes ahead.
							if ( lParams.GetParamValue( "UpdateData.AutoUpdate" ) == "TRUE" && 
								mLastReceivedDataManifest.GetLastDataManifestValue( "LastAutoUpdateYear", "" ) != "" ) // autoupdate, do not update if less than 30 days have past
							{
								int year, month, day;
								DateTime previous_updated_day, present_time;
									
								year = Convert.ToInt32(mLastReceivedDataManifest.GetLastDataManifestValue( "LastAutoUpdateYear", "" ) );
								month = Convert.ToInt32( mLastReceivedDataManifest.GetLastDataManifestValue( "LastAutoUpdateMonth", "" ) );
								day = Convert.ToInt32( mLastReceivedDataManifest.GetLastDataManifestValue( "LastAutoUpdateDay", "" ) );
								previous_updated_day = new DateTime( year, month, day );

								TimeSpan difference;
								present_time = DateTime.Now;
								difference = present_time-previous_updated_day;

								if ( difference.Days < 30 ) // if less than 30  days
								{
									// Returning here skips the download and leaves the parameter
									// file in place.
									return;
								}
							}
						}
						catch (Exception e )
						{
							
						}
						if ( doDownloadData( iParameter, ThruputApp.msBaseDir ) )
						{
							// A manifest that differs from the stored one starts the chunk chain
							// with "continueupdatedata".
							if( !bSamePBVersion )
							{
								if ( !bAutoUpdateData )
								{
									ThruputApp.PostMessage("thruput:T0010.UpdatePBUpdateStatus");
								}
								QueueCommand("continueupdatedata", "");
							}
							else if ( !bAutoUpdateData ) 
							{
								ThruputApp.PostMessage("thruput:T0010.NotifyAboutSameVersion");
							}
							
							// Reset so that the next run starts from "not the same version".
							bSamePBVersion = false;
						}
						else
						{
							if ( !bAutoUpdateData ) 
							{
								ThruputApp.PostMessage("thruput:T0010.NotifyPBFailure");
							}
						}
					}
					else
					{
						// In auto-update mode the parameter file is kept and no message is posted.
						if ( !bAutoUpdateData ) 
						{
							ThruputApp.PostMessage("thruput:T0010.NotifyToUpdateFile");
							File.Delete(iParameter);
						}
					}
					break;
				}
				case "continueupdatedata":
				{
					ThruputApp.DebugLogIt(5, "continueupdatedata action perform");

					// Fetches one chunk per command; the step re-queues itself until the download
					// is complete.
					continueDownloadData();
						
					break;
				}
				case "updatesoftware":
				{
					ThruputApp.DebugLogIt(5, "updatesw action perform");
					
					// On success the chunk chain starts with "continueupdatesw"; a failed manifest
					// step posts NotifySWFailure.
					mSWRetrys = 0;				
					if ( doDownloadSW( iParameter, ThruputApp.msBaseDir ) )
					{
						ThruputApp.PostMessage("thruput:T0010.UpdateSWUpdateStatus");
						QueueCommand("continueupdatesw", "");
					}
					else
					{
						ThruputApp.PostMessage("thruput:T0010.NotifySWFailure");
					}
					break;
				}
				case "continueupdatesw":
				{
					ThruputApp.DebugLogIt(5, "continueupdatesw action perform");

					continueDownloadSW();
						
					break;
				}

				case "datareleased":
				{
					ThruputApp.DebugLogIt(5, "datareleased action perform");
						
					// Only acts when the data manifest is in "MoveFiles"; other states just log
					// and return.
					replaceDataFiles( ThruputApp.msBaseDir );
											
					break;
				}

				case "terminate":
				{
					ThruputApp.DebugLogIt(5, "terminate action perform");
					// The flag stays set for the life of the object, so every later command is
					// ignored by the check at the top of this method.
					TerminateFlag = true;
					break;
				}
			}
		}

		/// <summary>
		/// Returns null when LoadFile fails, and each caller must check for that before reading
		/// values.
		/// </summary>
		protected ThruputParams loadParameters(string iFilePath)
		{
			ThruputParams lParams = new ThruputParams();
			lParams.CreateDataSet();
			if (lParams.LoadFile(iFilePath) == false)
			{
				lParams = null;
			}
			return lParams;
		}

		/// <summary>
		/// Sends each Q*.txt file in SQM.Directory whole, as a POST body, to SQM.URL. Empty files
		/// and files answered with 200 OK are deleted, other files are kept for a later run and
		/// reported with SQMUploadFailed, and the parameter file is deleted at the end.
		/// </summary>
		protected void doUploadSQM(string iParameter)
		{
			ThruputParams lParams = loadParameters(iParameter);

			if (lParams == null)
			{
				ThruputApp.DebugLogIt(0, "doUploadSQM param load failed");
				return;
			}

			string lSQMDir = lParams.GetParamValue("SQM.Directory");
			string lUserName = lParams.GetParamValue("SQM.UserName");
			string lPassword = lParams.GetParamValue("SQM.Password");
			string lProxyURL = lParams.GetParamValue("SQM.URL");
			
			// A missing directory makes Directory.GetFiles throw; the exception leaves this
			// method, is logged by realThreadProc, and the parameter file is then not deleted.
			string[] lFiles = Directory.GetFiles( lSQMDir, "Q*.txt" );

			foreach ( string lFile in lFiles )
			{
				ThruputApp.DebugLogIt(5, "doUploadSQM - " + lFile );
				StreamReader sr = null;
				try
				{
					sr = File.OpenText(lFile);
				}
				catch
				{
					if (sr != null)
					{
						sr.Close();
					}
					ThruputApp.DebugLogIt(5, "unable to open local sqm file " + lFile );
					ThruputApp.PostMessage("thruput:T0000.SQMUploadFailed");
					continue;
				}

				string lFileBlob = sr.ReadToEnd();
				sr.Close();
				if ( lFileBlob == "" )
				{
					File.Delete( lFile );
				}
				else if ( mTransaction.SendPostRequest(lProxyURL, lFileBlob, 0, 0, null)== true )
				{
					HttpStatusCode lResult = HttpStatusCode.Unused;

					// RecvResponse runs under ThruputApp.msAtomicLock, the same lock used around
					// every response read and file write in this class.
					lock (ThruputApp.msAtomicLock)
						lResult = mTransaction.RecvResponse();

					if (lResult == HttpStatusCode.OK)
					{
						File.Delete( lFile );
					}
					else
					{
						ThruputApp.DebugLogIt(5, "unable to upload sqm file " + lFile );
						ThruputApp.DebugLogIt(5, "Trans Status: " + mTransaction.StatusString);
						ThruputApp.PostMessage("thruput:T0000.SQMUploadFailed");
					}
				}
			}
			lParams = null;
			File.Delete( iParameter );
			return;
		}


		/*
			- send the manifest request to the proxy server
			- compare the received manifest with the last one
			- figure out whether to continue, cancel or start a new download
			- parse the manifest entries and store them
		*/
		protected bool doDownloadData(string iParameter, string iBaseDir)
		{
			bool					lResult = false;
			// Cleared before the parameter load, so a failed load leaves auto-update mode off.
			bAutoUpdateData = false;

			mDataRetrys = 0;
			ThruputParams lParams = loadParameters( iParameter );
				
			if ( lParams == null )
			{
				ThruputApp.DebugLogIt(0, "doDownloadData param load failed");
				return lResult;
			}
				
			if ( lParams.GetParamValue( "UpdateData.AutoUpdate" ) == "TRUE" )
			{
				bAutoUpdateData = true;
			}
			else
			{
				bAutoUpdateData = false;
			}
				

			string					lCookie;
			string					lManifestString;
			string					lURL;
			lURL = lParams.GetParamValue("UpdateData.URL");
			// Recomputed from this parameter file and then used by every request that follows,
			// including the chunk downloads.
			mPhonebookCred = MiscHelpers.EncodeCredentials(lParams.GetParamValue("Auth.PhonebookUserid"), lParams.GetParamValue("Auth.PhonebookPassword"));
			
			// The returned string is null on any non-OK response. lCookie receives the server
			// session ID, which keys the manifest rows and the history entry created below.
			lManifestString = requestDataManifestFromProxyServer( lURL, lParams, out lCookie );

			if ( lManifestString == null )
			{
				lResult = false;
			}
			else
			{
				bool lFinished = false;

				// comparePhoneBookVersions is true when the server's global.ver matches
				// UpdateData.Version. When it matches and nothing is in progress, a missing or
				// identical stored manifest means nothing needs downloading, while a different one
				// is stored and processed. A version mismatch stores the manifest and always
				// continues.
				if(comparePhoneBookVersions( iParameter ))
				{
					if(mDataManifest.GetLastHistoryStatus() != "InProgress")
					{
						if( mLastReceivedDataManifest.GetLastDataManifestValue( "LastManifestValue", "" ) == "")
						{
							mLastReceivedDataManifest.SetLastDataManifestValue( "LastManifestValue", lManifestString );
							lResult = true;
							bSamePBVersion = true;
							lFinished = true;
						}
						else if(mLastReceivedDataManifest.GetLastDataManifestValue( "LastManifestValue", "" ) == lManifestString)
						{
							lResult = true;
							bSamePBVersion = true;
							lFinished = true;
						}
						else
							mLastReceivedDataManifest.SetLastDataManifestValue( "LastManifestValue", lManifestString );
					}
				}					
				else
				{
					mLastReceivedDataManifest.SetLastDataManifestValue( "LastManifestValue", lManifestString );
				}

				if ( lFinished == false )
				{
					// Codes from figureOutContinueDownload: 1 no manifest and nothing active, 2
					// resume without a manifest, 3 resume with an identical manifest, 4 active
					// session replaced by a new manifest, 5 nothing new after a success, 6 start
					// fresh.
					int lContinue = 
						figureOutContinueDownload( mDataManifest, lManifestString );
					switch (lContinue)
					{
						case 1:		// error case
							lResult = false;
							lFinished = true;
							break;
						case 2:		// continue sucessfully
							lResult = true;
							lFinished = true;
							break;
						case 3:		// continue sucessfully, since they are identical
							requestFlushManifestFromProxyServer( lURL, lCookie );
							lResult = true;
							lFinished = true;
							break;
						case 4:		// Cancel, new file available
						{
							// The old session is flushed on the server, marked Cancelled and its
							// partial files deleted; lFinished stays false, so the new manifest is
							// then recorded below.
							string lSessionID = mDataManifest.GetCurrentSessionID();
							requestFlushManifestFromProxyServer( lURL, lSessionID);
							mDataManifest.ChangeHistoryStatus( lSessionID, "Cancelled" );
							mDataManifest.ClearManifest();
							ThruputApp.DebugLogIt(0, "doDownloadData delete Downloading directory");
							Directory.Delete( FileHelpers.AppendPath( iBaseDir, "DataDownload"), true);
							break;
						}
						case 5:		// please select update file ver, no new file available
							requestFlushManifestFromProxyServer( lURL, lCookie );
							lResult = false;
							lFinished = true;
							break;
						case 6:		// mSuccess, empty status
							// just fall through
							break;
					}
				}

				// Reached for codes 4 and 6, and for a differing manifest; rows are added only
				// when no local manifest file exists or the version differs.
				if ( lFinished == false )
				{
					// new manifest case
					string lLocalDataManifest = FileHelpers.AppendPath( ThruputApp.msSupportDir, "DataManifest.xml");
					if (( File.Exists( lLocalDataManifest) == false )|| ( bSamePBVersion == false ))
					{
						// Each non-empty line is one entry whose fields are split on a tab plus
						// any following form-feed, newline, carriage-return or vertical-tab
						// characters. For example, name, size 2048, version 7, sub\x.dat and flag
						// b give five fields.
						string[] lSeparatedEntries = lManifestString.Split(new Char [] {'\n'});
						
						foreach( string lSingleEntry in lSeparatedEntries )
						{
							if ( lSingleEntry == null || lSingleEntry == "" )
							{
								continue;
							}
								
							try
							{
								
								string[] lSeparatedStrings = Regex.Split(lSingleEntry, @"\t[\f\n\r\v]*");
									
								if (lSeparatedStrings.Length >= 4)
								{
									// Field 0 must contain ?file=<name>&manifest= so
									// getFileNameFromURL can extract the local file name; field 3
									// is a path relative to iBaseDir.
									string lFileName = lSeparatedStrings[0];
									string lFileSize = lSeparatedStrings[1];				// when Progress is equal to FileSize, it means it's done, else it's unfinished
									string lVersion = lSeparatedStrings[2];
									string lL1File = lSeparatedStrings[3];				// The local file path and file name where the blob needs to go
									string lFileTypeFlag = lSeparatedStrings[4];			// a for ascii(like html/js), otherwise binary

									// Keeps each destination under iBaseDir and each download
									// inside DataDownload; a rejected entry is skipped while the
									// others are still recorded.
									if ( !isRelativeInside( lL1File ) || !isPlainFileName( getFileNameFromURL( lFileName ) ) )
									{
										ThruputApp.DebugLogIt(0, "doDownloadData manifest entry path rejected");
										continue;
									}
										
									// Every row starts with a Progress of "0";
									// continueDownloadData reads these fields back by column name
									// and advances Progress chunk by chunk.
									mDataManifest.AddRow( lCookie, lFileName, lFileSize, lVersion, "0", 
										FileHelpers.AppendPath( iBaseDir, lL1File ), 
										FileHelpers.AppendPath( iBaseDir, "DataDownload" ),
										lFileTypeFlag,
										lParams.GetParamValue("UpdateData.UserName"),
										lParams.GetParamValue("UpdateData.Password"), 
										lURL, 
										lParams.GetParamValue("Auth.PhonebookUserid"), 
										lParams.GetParamValue("Auth.PhonebookPassword") );
								}
							}
							catch
							{
							}
						}
							
						// The history row for lCookie is added before its status is set, and
						// "InProgress" is the state continueDownloadData requires before it
						// fetches anything.
						mDataManifest.MoveCurrentToLast();
						mDataManifest.AddHistoryRow( lCookie, lURL, iParameter );
						mDataManifest.ChangeHistoryStatus( lCookie, "InProgress" );
					}
				
					// True even when no entry produced a row; continueDownloadData then finds no
					// rows and goes straight to the completion steps.
					lResult = true;
				}
			}
			lParams = null;
			// Every path that got past the parameter load deletes the parameter file here.
			File.Delete( iParameter );
			return lResult;
		}

		/// <summary>
		/// Finds the first row whose Progress is below its FileSize, fetches one chunk for it,
		/// saves the new Progress and re-queues itself. Once every row is complete it flushes the
		/// session, moves the history to "MoveFiles" and records today's date for the 30-day check.
		/// </summary>
		protected void continueDownloadData()
		{
			if ( mDataManifest.GetHistoryStatus() != "InProgress")
			{
				ThruputApp.DebugLogIt(10, "not active manifest");
				return;
			}

			// The counter is only incremented by failed chunks, so reaching this limit means the
			// last six attempts all failed.
			if ( mDataRetrys > 5 )
			{
				if (bAutoUpdateData == false)
				{
					ThruputApp.PostMessage("thruput:T0010.DataBlockFailed");	// currently not needed, but lets pretend we need it now
					ThruputApp.PostMessage("thruput:T0010.UpdateFailureBackToPrevState");
				}
				return;
			}

			ThruputApp.PostMessage("thruput:T0010.DataUpdateContinues");



			string lCurrentCookie = mDataManifest.GetCurrentSessionID();
			DataRow[] lCurrentRows = mDataManifest.GetCurrentRows( lCurrentCookie );
			bool lDone = true;

			int lProgress = 0;
			int lFileSize = 0;
			string lFileURL = "";
			int lRangeStart = 0;
			string lLocalDir = "";
			string lFullPath = "";

			string lFileName = "";
			string lUserName, lPassword;
			string lFileTypeFlag = "";

			int lLoop = 0;
			// lLoop stops on the first unfinished row and keeps its index for the Progress update
			// below; if every row is complete, lDone stays true and no chunk is fetched.
			while ( lLoop < lCurrentRows.Length && lDone != false )
			{
				if ( mPhonebookCred == null )
				{
					mPhonebookCred = MiscHelpers.EncodeCredentials(
						(string) lCurrentRows[ lLoop ][ "PhonebookUserid"],
						(string) lCurrentRows[ lLoop ][ "PhonebookPassword"] );
				}

				lProgress = Convert.ToInt32( (string) lCurrentRows[ lLoop ][ "Progress"] );
				lFileSize = Convert.ToInt32( (string) lCurrentRows[ lLoop ][ "FileSize"] );

				if ( lProgress >= lFileSize )			// done, no need to process
				{
					++lLoop;
					continue;
				}

				lDone = false;
				lUserName = (string) lCurrentRows[ lLoop ][ "UserName"];
				lPassword = (string) lCurrentRows[ lLoop ][ "Password"];
				lFileURL = (string) lCurrentRows[ lLoop ][ "FileName"];
				lFileTypeFlag = (string) lCurrentRows[ lLoop ][ "FileTypeFlag"];
				lFileName = getFileNameFromURL( lFileURL );
				lLocalDir = FileHelpers.AppendPath( ThruputApp.msBaseDir, "DataDownload");
				lFullPath = FileHelpers.AppendPath( lLocalDir, lFileName );

				Directory.CreateDirectory( lLocalDir );

				lRangeStart = lProgress;
				// A Progress of 0 means a fresh start, and because chunks are appended with
				// FileMode.Append, any leftover file must go first or the new data would follow
				// stale bytes.
				if ( lProgress == 0 )
				{
					if ( File.Exists( lFullPath ) )	// leftover if for some reason the local dir wasn't deleted.
					{
						File.Delete( lFullPath );
					}
				}
			}

			if ( lDone == false )
			{
				try
				{
					int lBytesRead = 0;
					
					// A flag containing 'a' selects the text path with 65536-byte ranges; any
					// other flag uses binary 4096-byte ranges.
					if ( lFileTypeFlag.IndexOf('a') >= 0)
						lBytesRead = getTextData( lFileURL, lRangeStart, lFileSize, lProgress, mDataManifest.GetCurrentSessionID(), lFullPath, lFileName );
					else
						lBytesRead = getBinaryData( lFileURL, lRangeStart, lFileSize, lProgress, mDataManifest.GetCurrentSessionID(), lFullPath, lFileName );
					
					// A negative count means the request failed or the status was neither 200 nor
					// 206; the step is re-queued and counts toward the retry limit.
					if ( lBytesRead < 0)
					{
						mDataRetrys++;
						QueueCommand("continueupdatedata", "");
						return;
					}
					
					ThruputApp.PostMessage("thruput:T0010.DataBlockRetrieved");
					// Progress advances by the length actually returned. For example, FileSize
					// 10000 at Progress 8192 asks for bytes 8192 to 9999, and 1808 bytes bring
					// Progress to 10000, so the next call treats the row as done.
					lProgress += lBytesRead;		// setting for the next turn
					lCurrentRows[ lLoop ][ "Progress" ] = lProgress.ToString();
					// Saving after each chunk lets a restart resume with a range request from the
					// saved Progress instead of from zero.
					mDataManifest.Save();	// save so that if comes in here
					mDataRetrys = 0;
				}
				catch (Exception e)
				{
					// This path counts the failure but does not re-queue, so the chain waits for
					// another "continueupdatedata" command.
					mDataRetrys++;
					ThruputApp.DebugLogIt(0, "Throw " + e.Message);
					if (bAutoUpdateData == false)
					{
						ThruputApp.PostMessage("thruput:T0010.DataBlockFailed");	// currently not needed, but lets pretend we need it now
						ThruputApp.PostMessage("thruput:T0010.UpdateFailureBackToPrevState");
					}
					return;
				}
			}

			if ( lDone == false )	// try to exit when user initiated
			{
				// One chunk per command lets other queued commands, such as "terminate", run
				// between chunks.
				if ( TerminateFlag == false )
					QueueCommand("continueupdatedata", "");
				return;
			}


			// All rows are complete: the server session is released, and "MoveFiles" blocks any
			// new data download until "datareleased" places the files.
			requestFlushManifestFromProxyServer( mDataManifest.GetCurrentSessionURL(), lCurrentCookie );
			mDataManifest.ChangeHistoryStatus( lCurrentCookie, "MoveFiles" );

			ThruputApp.PostMessage("thruput:T0000.DataDownloadSuccess");


			// These three values feed the 30-day auto-update check in doAction.
			DateTime lCurrentRegisterTime = System.DateTime.Now;
			mLastReceivedDataManifest.SetLastDataManifestValue( "LastAutoUpdateYear", lCurrentRegisterTime.Year.ToString() );
			mLastReceivedDataManifest.SetLastDataManifestValue( "LastAutoUpdateMonth", lCurrentRegisterTime.Month.ToString() );
			mLastReceivedDataManifest.SetLastDataManifestValue( "LastAutoUpdateDay", lCurrentRegisterTime.Day.ToString() );



			if ( mDataManifest.GetLastHistoryStatus() == "MoveFiles" && bAutoUpdateData == true )
			{
				bAutoUpdateData = false;
			}
		}

		/*
		copy 	
		move dir 
		*/
		protected void replaceDataFiles( string iBaseDir )
		{
			
			if ( mDataManifest.GetHistoryStatus() != "MoveFiles")
			{
				ThruputApp.DebugLogIt(10, "History not in MoveFiles state");
				return;
			}

			lock (ThruputApp.msAtomicLock)
			{
				string lBackupDir = FileHelpers.AppendPath(iBaseDir, "DataBackup");

				// Any earlier backup is removed first; it is made writable beforehand because
				// Directory.Delete fails on read-only files.
				if ( Directory.Exists( lBackupDir ) )
				{
					FileHelpers.MakeDirWritable( lBackupDir );
					Directory.Delete(lBackupDir, true );
				}

				Directory.CreateDirectory( lBackupDir );

				DataRow[] lCurrentRows = mDataManifest.GetCurrentRows( mDataManifest.GetCurrentSessionID() );

				// backup all the files which will be replaced
				foreach ( DataRow lRow in lCurrentRows ) 
				{
					try
					{
						string lFileURL = (string) lRow[ "FileName" ];
						string lFileName = getFileNameFromURL( lFileURL );
					
						string lBackupFilePath = FileHelpers.AppendPath(lBackupDir, lFileName);
					
						string lCurrentFilePath 
							= FileHelpers.AppendPath((string) lRow[ "DstDir" ], lFileName);
					
						// A destination that does not exist yet has no backup, so a later restore
						// leaves the newly moved file there.
						if (File.Exists( lCurrentFilePath )) 
						{
							FileHelpers.CopyFile( lCurrentFilePath, lBackupFilePath );
						}
					}
					catch
					{
						ThruputApp.DebugLogIt(0, "failed to backup data files");
						ThruputApp.PostMessage("thruput:T0011.DataMoveFailure");
						Directory.Delete(lBackupDir, true );
						mDataManifest.MoveCurrentToLast();
						mDataManifest.ChangeHistoryStatus( mDataManifest.GetCurrentSessionID(), "Failure" );
						mDataManifest.ClearManifest();
						return;
					}
				}

				// move the downloaded files into place; if any move fails,
				// the backed up files are restored below.

				bool lSuccess = true;
				foreach ( DataRow lRow in lCurrentRows ) 
				{
					try
					{
						string lFileURL = (string) lRow[ "FileName" ];
						string lFileName = getFileNameFromURL( lFileURL );
					
						string lDstFilePath 
							= FileHelpers.AppendPath((string) lRow[ "DstDir" ], lFileName);
					
						string lSrcFilePath 
							= FileHelpers.AppendPath((string) lRow[ "DownloadDir" ], lFileName);

						// Rows whose downloaded file is missing are skipped, and their destination
						// keeps its current file.
						if (File.Exists( lSrcFilePath )) 
						{
							FileHelpers.ReplaceFile( lSrcFilePath, lDstFilePath );

							FileHelpers.MakeFileWritable( lDstFilePath );
							FileHelpers.DeleteFile( lSrcFilePath );
						}
					}
					catch
					{
						ThruputApp.DebugLogIt(0, "failed to move data files");
						ThruputApp.PostMessage("thruput:T0011.DataMoveFailure");
						mDataManifest.MoveCurrentToLast();
						mDataManifest.ChangeHistoryStatus( mDataManifest.GetCurrentSessionID(), "Failure" );
						mDataManifest.ClearManifest();
						lSuccess = false;
					}
				}

				if (lSuccess == true)
				{
					mDataManifest.MoveCurrentToLast();
					mDataManifest.ChangeHistoryStatus( mDataManifest.GetCurrentSessionID(), "Success" );
					mDataManifest.ClearManifest();
					ThruputApp.PostMessage("thruput:T0011.DataUpdateComplete");
					// Delete the existing manifest if we successfully update.
					// This way the user won't see "successfully downloaded" message.
					try
					{
						string lDstDataManifest = FileHelpers.AppendPath( ThruputApp.msSupportDir, "DataManifest.xml");
						FileHelpers.DeleteFile( lDstDataManifest );
					}
					catch(Exception )
					{
					}
					return;
				}
				
				// Restore pass: each backed-up file is copied back over its destination, and a
				// failure here stops the pass and records Failure.
				foreach ( DataRow lRow in lCurrentRows ) 
				{
					try
					{
						string lFileURL = (string) lRow[ "FileName" ];
						string lFileName = getFileNameFromURL( lFileURL );
					
						string lBackupFilePath 
							= FileHelpers.AppendPath( lBackupDir, lFileName);
					
						string lDstFilePath 
							= FileHelpers.AppendPath((string) lRow[ "DstDir" ], lFileName);
					
						if ( File.Exists( lBackupFilePath ) )
						{
							FileHelpers.CopyFile( lBackupFilePath, lDstFilePath );
							FileHelpers.MakeFileWritable( lDstFilePath );
						}
					}
					catch
					{
						ThruputApp.DebugLogIt(0, "failed to restore backup data files");
						ThruputApp.PostMessage("thruput:T0011.DataMoveFailure");
						mDataManifest.MoveCurrentToLast();
						mDataManifest.ChangeHistoryStatus( mDataManifest.GetCurrentSessionID(), "Failure" );
						mDataManifest.ClearManifest();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Follows the same manifest steps as doDownloadData but records only entries whose version
		/// differs from UpdateSW.AppVersion. It returns true for codes 2 and 3, or when at least
		/// one row was recorded, and only then creates an "InProgress" history entry.
		/// </summary>
		protected bool doDownloadSW(string iParameter, string iBaseDir)
		{
			bool lResult = false;
			mSWRetrys = 0;
			ThruputParams lParams = loadParameters(iParameter);
			
			if ( lParams == null )
			{
				ThruputApp.DebugLogIt(0, "doDownloadSW param load failed");
				return lResult;
			}

			string					lCookie;
			string					lManifestString;
			string					lURL;
			lURL = lParams.GetParamValue("UpdateSW.URL");
			mPhonebookCred = MiscHelpers.EncodeCredentials(lParams.GetParamValue("Auth.PhonebookUserid"), lParams.GetParamValue("Auth.PhonebookPassword"));

			lManifestString = requestSWManifestFromProxyServer( 
				lURL, lParams, out lCookie );
	
			// A null manifest string can only produce code 1 or 2 here, so the Split below never
			// runs on null.
			int lContinue = 
				figureOutContinueDownload( mSWManifest, lManifestString );
			switch (lContinue)
			{
				case 1:	// error case
					lResult = false;
					break;
				case 2:		// continue successfully
					lResult = true;
					break;
				case 3:		// continue successfully, since they are identical
					requestFlushManifestFromProxyServer( lURL, lCookie );
					lResult = true;
					break;
				case 5:		// please select update file ver, no new file available
					requestFlushManifestFromProxyServer( lURL, lCookie );
					lResult = false;
					break;
				case 4:		// Cancel, new file available
				case 6:		// success, empty status
				default:
				{
					// Code 4 also cancels the previous session and deletes SWDownload before the
					// new entries are recorded.
					if ( lContinue == 4 )
					{
						string	lSessionID = mSWManifest.GetCurrentSessionID();
						requestFlushManifestFromProxyServer( lURL, lSessionID );
						mSWManifest.ChangeHistoryStatus( lSessionID, "Cancelled" );
						mSWManifest.ClearManifest();
						Directory.Delete( 
							FileHelpers.AppendPath( iBaseDir, "SWDownload"), true);
					}

					string[] lSeparatedEntries = lManifestString.Split(new Char [] {'\n'});
					string lAppVersionString = lParams.GetParamValue("UpdateSW.AppVersion");

					foreach( string lSingleEntry in lSeparatedEntries )
					{
						try
						{
							string[] lSeparatedStrings = Regex.Split(lSingleEntry, @"\t[\f\n\r\v]*");
								
							if (lSeparatedStrings.Length >= 4)
							{
								string lFileName = lSeparatedStrings[0];
								string lVersion  = lSeparatedStrings[2];			// version for the blob 
								string lFileSize = lSeparatedStrings[1];
								string lL1File   = lSeparatedStrings[3];			// Just the name of the blob there is no path.
								string lFileTypeFlag = lSeparatedStrings[4];			// a for ascii(like html/js), otherwise binary

								if ( !isRelativeInside( lL1File ) || !isPlainFileName( getFileNameFromURL( lFileName ) ) )
								{
									ThruputApp.DebugLogIt(0, "doDownloadSW manifest entry path rejected");
									continue;
								}

								// An entry whose version equals the running application's version
								// is already installed, so it is logged and skipped.
								if ( lVersion != lAppVersionString )
								{
									mSWManifest.AddRow( lCookie, lFileName, lFileSize, lVersion, "0", 
										FileHelpers.AppendPath( iBaseDir, lL1File ), 
										FileHelpers.AppendPath( iBaseDir, "SWDownload" ),
										lFileTypeFlag,
										lParams.GetParamValue("UpdateSW.UserName"),
										lParams.GetParamValue("UpdateSW.Password"),
										lURL, 
										lParams.GetParamValue("Auth.PhonebookUserid"),
										lParams.GetParamValue("Auth.PhonebookPassword"));
									lResult = true;
								}
								else
									ThruputApp.DebugLogIt( 10, "versions same " + lVersion + "::" + lAppVersionString);
							}
						}
						catch
						{
						}
					}

					if ( lResult == true )
					{
						mSWManifest.MoveCurrentToLast();
						mSWManifest.AddHistoryRow( lCookie, lURL, iParameter );
						mSWManifest.ChangeHistoryStatus( lCookie, "InProgress" );
					}
				}
				break;
			}
			lParams = null;
			File.Delete( iParameter );
			return lResult;
		}

		/// <summary>
		/// Works like continueDownloadData but always downloads binary chunks, re-queues after both
		/// a negative count and an exception, and has no "MoveFiles" state. When all rows are
		/// complete, it flushes the session, calls installSW and records Success or Failed.
		/// </summary>
		protected void continueDownloadSW()
		{
			if ( mSWManifest.GetHistoryStatus() != "InProgress")
			{
				ThruputApp.DebugLogIt(10, "not active manifest");
				return;
			}
			
			// No message is posted per retry here beyond SWBlockFailed; the limit ends the chain
			// with UpdateFailureBackToPrevState.
			if ( mSWRetrys > 5 )
			{
				ThruputApp.PostMessage("thruput:T0010.UpdateFailureBackToPrevState");
				return;
			}

			string	lCurrentCookie = mSWManifest.GetCurrentSessionID();
			DataRow[] lCurrentRows = mSWManifest.GetCurrentRows( lCurrentCookie );
			bool lDone = true;

			int lProgress = 0;
			int lFileSize = 0;
			string lFileURL = "";
			int lRangeStart = 0;
			string lLocalDir = "";
			string lFullPath = "";

			string lFileName = "";
			string lUserName, lPassword;
			string lFileTypeFlag; //e.g. m for manifest

			int lLoop = 0;
			while ( lLoop < lCurrentRows.Length && lDone != false )
			{
				if ( mPhonebookCred == null )
				{
					mPhonebookCred = MiscHelpers.EncodeCredentials(
						(string) lCurrentRows[ lLoop ][ "PhonebookUserid"],
						(string) lCurrentRows[ lLoop ][ "PhonebookPassword"] );
				}

				lProgress = Convert.ToInt32( (string) lCurrentRows[ lLoop ][ "Progress"] );
				lFileSize = Convert.ToInt32( (string) lCurrentRows[ lLoop ][ "FileSize"] );

				if ( lProgress >= lFileSize )			// done, no need to process
				{
					++lLoop;
					continue;
				}

				lDone = false;
				lUserName = (string) lCurrentRows[ lLoop ][ "UserName"];
				lPassword = (string) lCurrentRows[ lLoop ][ "Password"];
				lFileURL = (string) lCurrentRows[ lLoop ][ "FileName"];
				lFileTypeFlag = (string) lCurrentRows[ lLoop ][ "FileTypeFlag"];
				lFileName = getFileNameFromURL( lFileURL );
				lLocalDir = FileHelpers.AppendPath( ThruputApp.msBaseDir, "SWDownload");
				lFullPath = FileHelpers.AppendPath( lLocalDir, lFileName );

				Directory.CreateDirectory( lLocalDir );

				lRangeStart = lProgress;
				if ( lProgress == 0 )
				{
					if ( File.Exists( lFullPath ) )	// leftover if for some reason the local dir wasn't deleted.
					{
						File.Delete( lFullPath );
					}
				}
			}

			if ( lDone == false )
			{
				try
				{
					int lBytesRead = 
						getBinaryData( lFileURL, lRangeStart, lFileSize, lProgress, mSWManifest.GetCurrentSessionID(), lFullPath, lFileName );
					
					if ( lBytesRead < 0)
					{
						ThruputApp.PostMessage("thruput:T0020.SWBlockFailed");
						mSWRetrys++;
						QueueCommand("continueupdatesw", "");
						return;
					}

					ThruputApp.PostMessage("thruput:T0020.SWBlockRetrieved");
					lProgress += lBytesRead;		// setting for the next turn
					lCurrentRows[ lLoop ][ "Progress" ] = lProgress.ToString();
					mSWManifest.Save();	// save so that if comes in here
					mSWRetrys = 0;
				}
				catch (Exception e)
				{
					ThruputApp.DebugLogIt(0, "Throw " + e.Message);
					ThruputApp.PostMessage("thruput:T0020.SWBlockFailed");
					mSWRetrys++;
					QueueCommand("continueupdatesw", "");
					return;
				}
			}

			if ( lDone == false )	// try to exit when user initiated
			{
				if ( TerminateFlag == false )
					QueueCommand("continueupdatesw", "");
				return;
			}

			// Completion: the session is released before installing.
			requestFlushManifestFromProxyServer( mSWManifest.GetCurrentSessionURL(), lCurrentCookie );

			ThruputApp.PostMessage("thruput:T0020.SWDownloadSuccess");

			// installSW finds the downloaded file through the first manifest row, not through its
			// argument.
			if (installSW( lFullPath ) == false)
			{
				mSWManifest.ChangeHistoryStatus( mSWManifest.GetCurrentSessionID(), "Failed" );
				mSWManifest.ClearManifest();
				ThruputApp.PostMessage("thruput:T0020.SWUpdateFailed");
				return;
			}

			mSWManifest.ChangeHistoryStatus( mSWManifest.GetCurrentSessionID(), "Success" );
			mSWManifest.ClearManifest();

			ThruputApp.PostMessage("thruput:T0020.SWUpdateSuccess");
		}

		/// <summary>
		/// Moves the first row's downloaded file from SWDownload to a fixed temporary cab path,
		/// then writes a startup-folder file that points at it. The file holds the path length,
		/// '#', then the quoted path; for the 24-character path that is 24# followed by the quoted
		/// path. With no rows it returns true without doing anything.
		/// </summary>
		protected bool installSW(string iDownloadFile)
		{
			/*
				for the software update to work, we need to copy this .cab to a common location,
				also a startup file needs to be placed into the startup folder so that
				it can be performed on next reboot. if we can't create the startup file,
				then we are in uncertain state, not a great state to be in
			*/
			
			string iLocalSWLocationForCabExec = "\\Temp\\sydeTixConnect.cab";
			string iSWStarterLink = "\\Windows\\StartUp\\sydeTixConnect.lnk";

			DataRow[] lDataRow = mSWManifest.GetCurrentRows( mSWManifest.GetCurrentSessionID() );
			if (lDataRow.Length > 0)
			{
				// lock this since it could be very large
				lock (ThruputApp.msAtomicLock)
				{
					try
					{
						string lFileURL = (string) lDataRow[ 0 ][ "FileName" ];
						string lFileName = getFileNameFromURL( lFileURL );
					
						string lLocalDir = FileHelpers.AppendPath( ThruputApp.msBaseDir, "SWDownload");
						string lFullPath = FileHelpers.AppendPath( lLocalDir, lFileName );
						// move the downloaded .cab to /Temp folder
						FileHelpers.ReplaceFile( lFullPath, iLocalSWLocationForCabExec );
					}
					catch(Exception e)
					{
						// Either failure returns false, and continueDownloadSW then records the
						// session as Failed.
						ThruputApp.DebugLogIt(0, "Unable to move cab file to \\\\Temp " + e.Message);
						return false;
					}
			
					// create a shortcut file for the next reboot
					try
					{
						StreamWriter writer;
						// add a line in startup folder with startup command in it
						writer = new StreamWriter( iSWStarterLink );
						writer.Write(iLocalSWLocationForCabExec.Length.ToString() 
							+ "#\"" 
							+ iLocalSWLocationForCabExec + "\"" );
						writer.Close();
					}
					catch(Exception e)
					{
						ThruputApp.DebugLogIt(0, "Unable to create shortcut " + e.Message);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Requests one range of at most 65536 bytes and appends the response to iFullPath. The end
		/// is min(iProgress + 65535, iFileSize - 1); for example, FileSize 100000 at Progress 65536
		/// asks for 65536 to 99999. It returns the length of ResponseContent, or -1 on a failed
		/// send or a status other than 200 or 206.
		/// </summary>
		protected int getTextData(string iURL, int iRangeStart, int iFileSize,
															int iProgress, string iSessionID,
															string iFullPath, string iFileName)
		{
			/* next high number after range start */
			int lRangeEnd = ( iProgress + ( 65536 - 1 ) > iFileSize - 1 ? 
				iFileSize - 1 : iProgress + ( 65536 - 1 ) );/* 65536 byte block */
						
			ThruputApp.DebugLogIt(10, iURL + " " + iRangeStart.ToString() + " " + lRangeEnd.ToString() );
			
			HttpStatusCode	lResult;
			
			if ( mTransaction.SendGetRequest( iURL, iRangeStart, lRangeEnd, iSessionID, false ) )
			{
				// Credentials are set after the request is prepared and before the response is
				// read.
				mTransaction.SetCredentials(mPhonebookCred);
				lResult = HttpStatusCode.Unused;

				lock (ThruputApp.msAtomicLock)
				{
					lResult
						= mTransaction.RecvResponse(); 
				}
				
				ThruputApp.DebugLogIt(10, "Im back with " + lResult.ToString());
				
				if (lResult == HttpStatusCode.PartialContent || lResult == HttpStatusCode.OK)	// need to double check with the servers about mOK
				{
					lock (ThruputApp.msAtomicLock)
					{
						// xml files go through EncryptFileStream with StripEncoding on and its
						// counter set to the chunk's start offset; all other text is appended as
						// ASCII.
						if (FileHelpers.FileExtension(iFileName) == "xml")
						{
							EncryptFileStream	lEncFS;
							lEncFS = new EncryptFileStream(iFullPath, FileMode.Append, FileAccess.Write);
							lEncFS.StripEncoding = true;
							lEncFS.SetCounter(iRangeStart);
							StreamWriter lStreamWriter = new StreamWriter(lEncFS, Encoding.UTF8);
							lStreamWriter.Write(mTransaction.ResponseContent);
							lStreamWriter.Close();
						}
						else
						{
							FileStream		lFileStream;
							lFileStream = new FileStream( iFullPath, FileMode.Append, FileAccess.Write );
						
							StreamWriter lStreamWriter = new StreamWriter( lFileStream, Encoding.ASCII ); // ascii is important for manifest
							lStreamWriter.Write(mTransaction.ResponseContent);
							lStreamWriter.Close();
						}
						return mTransaction.ResponseContent.Length;
					}
				}
				else
				{
					ThruputApp.DebugLogIt(0, "download chunk: response not OK " + lResult.ToString());
					ThruputApp.DebugLogIt(5, "Trans Status: " + mTransaction.StatusString);
					return -1;
				}
			}
			else
			{
				ThruputApp.DebugLogIt(0, "download chunk: GetRequest failed");
				ThruputApp.DebugLogIt(5, "Trans Status: " + mTransaction.StatusString);
				return -1;
			}
		}

		/// <summary>
		/// Same range logic with 4096-byte blocks: FileSize 5000 at Progress 4096 asks for 4096 to
		/// 4999. The response bytes are appended unchanged, and the return value is their count, or
		/// -1 on failure.
		/// </summary>
		protected int getBinaryData(string iURL, int iRangeStart, int iFileSize,
															 int iProgress, string iSessionID,
															 string iFullPath, string iFileName)
		{
			/* next high number after range start */
			int lRangeEnd = ( iProgress + ( 4096 - 1 ) > iFileSize - 1 ? 
				iFileSize - 1 : iProgress + ( 4096 - 1 ) );/* 4096 byte block */
						
			ThruputApp.DebugLogIt(10, iURL + " " + iRangeStart.ToString() + " " + lRangeEnd.ToString() );
			
			HttpStatusCode	lResult;
			
			if ( mBinaryTransaction.SendGetRequest( iURL, iRangeStart, lRangeEnd, iSessionID, false ) )
			{
				mBinaryTransaction.SetCredentials(mPhonebookCred);
				lResult = HttpStatusCode.Unused;

				lock (ThruputApp.msAtomicLock)
				{
					lResult
						= mBinaryTransaction.RecvResponse(); 
				}
				
				ThruputApp.DebugLogIt(10, "Im back with " + lResult.ToString());
				
				if (lResult == HttpStatusCode.PartialContent || lResult == HttpStatusCode.OK)	// need to double check with the servers about mOK
				{
					lock (ThruputApp.msAtomicLock)
					{
						FileStream		lFileStream;

						lFileStream
							= new FileStream( iFullPath, FileMode.Append);
						
						// Write(byte[], int, int) copies raw bytes; the encoding affects only char
						// and string writes.
						BinaryWriter lBinaryWriter = new BinaryWriter(lFileStream, Encoding.ASCII);
						lBinaryWriter.Write(mBinaryTransaction.BinaryResponseContent, 0, mBinaryTransaction.BinaryResponseContent.Length);
						lBinaryWriter.Close();
						return mBinaryTransaction.BinaryResponseContent.Length;
					}
				}
				else
				{
					ThruputApp.DebugLogIt(0, "download chunk: response not OK " + lResult.ToString());
					ThruputApp.DebugLogIt(5, "Trans Status: " + mBinaryTransaction.StatusString);
					return -1;
				}
			}
			else
			{
				ThruputApp.DebugLogIt(0, "download chunk: GetRequest failed");
				return -1;
			}
		}

		
		protected string requestDataManifestFromProxyServer( 
			string iURL, ThruputParams iParams, out string oCookie )
		{
			string lPostString = ThruputAppHelper.FormatManifestRequest( iParams, "data" );

			return requestManifestFromProxyServer( iURL, iParams, lPostString, out oCookie );
		}

		protected string requestSWManifestFromProxyServer( 
			string iURL, ThruputParams iParams, out string oCookie )
		{
			string lPostString = ThruputAppHelper.FormatManifestRequest( iParams, "software" );
			return requestManifestFromProxyServer( iURL, iParams, lPostString, out oCookie );
		}

		/// <summary>
		/// POSTs the formatted request and, on 200 OK, returns the body and hands back the session
		/// cookie, which may still be null or empty (that case is only logged). Any other outcome
		/// returns null with oCookie null.
		/// </summary>
		protected string requestManifestFromProxyServer( 
			string iURL, ThruputParams iParams, string iPostString, out string oCookie )
		{
			oCookie = null;
			ThruputApp.DebugLogIt(10, "post data " + iPostString );

			if (mTransaction.SendPostRequest(iURL, iPostString, 0, 0, null) == true)		
			{
				mTransaction.SetCredentials(mPhonebookCred);
				HttpStatusCode lResult = HttpStatusCode.Unused;

				lock (ThruputApp.msAtomicLock)
					lResult = mTransaction.RecvResponse();

				ThruputApp.DebugLogIt(10, "Response status code:" + lResult.ToString() );

				if (lResult == HttpStatusCode.OK)
				{
					if ( mTransaction.Cookie == null )
					{
						ThruputApp.DebugLogIt(0, "Null cookie received");
					}
					if ( mTransaction.Cookie == "" )
					{
						ThruputApp.DebugLogIt(0, "Empty cookie received");
					}

					oCookie = mTransaction.Cookie;

					ThruputApp.DebugLogIt(10, "cookie " + mTransaction.Cookie);
					ThruputApp.DebugLogIt(10, "manifest string " + mTransaction.ResponseContent);
						
					return mTransaction.ResponseContent;
				}
			}
			ThruputApp.DebugLogIt(0, "unable to get manifest");
			ThruputApp.DebugLogIt(5, "Trans Status: " + mTransaction.StatusString);
			return null;
		}

		/// <summary>
		/// POSTs a session reset carrying iCookie so the server drops that session; it returns true
		/// only on 200 OK, and a null URL returns false without sending.
		/// </summary>
		protected bool requestFlushManifestFromProxyServer( string iURL, string iCookie )
		{
			if ( iURL == null )
			{
				return false;
			}

			if (mTransaction.SendPostRequest(iURL, "?resetSession=true", 0, 0, iCookie) ==	true ) 
			{
				mTransaction.SetCredentials(mPhonebookCred);
				mTransaction.Cookie = iCookie;
				HttpStatusCode lResult = HttpStatusCode.Unused;

				lock (ThruputApp.msAtomicLock)
					lResult = mTransaction.RecvResponse();

				if (lResult == HttpStatusCode.OK)
				{
					ThruputApp.DebugLogIt(5, "Session cancelled");
					return true;
				}
			}
			ThruputApp.DebugLogIt(5, "session cancel failed");
			ThruputApp.DebugLogIt(5, "Trans Status: " + mTransaction.StatusString);
			
			return false;
		}

		/*************************************************************/
		// figureOutContinueDownload()
		//
		// after we recorded the last requested update file and we got
		// another request, we may decide to cancel the last one and
		// start a new one.
		/*************************************************************/
		protected int figureOutContinueDownload(
			Manifest iManifest, string iManifestString )
		{
			// Null and empty manifest strings are treated alike.
			bool lNoManifestString = ( iManifestString == null || iManifestString == "" );

			if ( iManifest.GetLastHistoryStatus() != "InProgress" && lNoManifestString )
			{
				ThruputApp.DebugLogIt(10, "no active manifest and no manifest string");
				return 1;	// no command available
			}

			if ( iManifest.GetLastHistoryStatus() == "InProgress" && lNoManifestString )
			{
				ThruputApp.DebugLogIt(10, "active manifest and no manifest string");
				return 2; //continue progress
			}

			// The comparison is against the last stored rows, so an active or waiting session with
			// a matching manifest resumes (3) while a different one is replaced (4).
			if ( iManifest.GetLastHistoryStatus() == "InProgress" || 
				iManifest.GetLastHistoryStatus() == "MoveFiles" )
			{
				// just compare if server says we are requesting different 
				// software version
				return ( ThruputAppHelper.CompareManifests( 
											iManifest.GetLastRows(), iManifestString ))
					? 3 // identical, resume
					: 4;
			}

			// After "Success", an identical manifest means nothing new (5) and a different one
			// starts fresh (6); other statuses, such as "Cancelled" or "Failure", also yield 6.
			if ( iManifest.GetLastHistoryStatus() == "Success" )
			{
				return ( ThruputAppHelper.CompareManifests( 
					iManifest.GetLastRows(), iManifestString ) ) ? 5 : 6;
			}

			return 6;
		}

		/// <summary>
		/// Returns the text between "?file=" and "&amp;manifest=", so a URL ending in
		/// ?file=a.dat&amp;manifest=x gives "a.dat". A URL without "&amp;manifest=" makes Substring
		/// throw, and a name that is not plain throws ArgumentException; manifest parsing catches
		/// both and skips the entry.
		/// </summary>
		protected string getFileNameFromURL( string iURL )
		{
			string lFileName = iURL.Substring(0, iURL.IndexOf( "&manifest=" ));
			lFileName = lFileName.Remove( 0, 6 + lFileName.IndexOf( "?file=" ));
			if ( !isPlainFileName( lFileName ) )
			{
				throw new ArgumentException( "file name in URL is not a plain file name" );
			}
			return lFileName;
		}

		/// <summary>
		/// Rejects null, empty, "." and "..", and any name containing a backslash, slash or colon,
		/// so the name cannot leave its download directory.
		/// </summary>
		private static bool isPlainFileName( string iName )
		{
			if ( iName == null || iName == "" || iName == "." || iName == ".." )
				return false;
			return iName.IndexOfAny( new char[] { '\\', '/', ':' } ) < 0;
		}

		/// <summary>
		/// Null or empty counts as inside because the destination is then iBaseDir itself. Rooted
		/// paths, any colon, and any ".." segment are rejected, so "sub/x.dat" passes while
		/// "sub\..\x.dat" fails.
		/// </summary>
		private static bool isRelativeInside( string iPath )
		{
			if ( iPath == null || iPath == "" )
				return true;
			if ( Path.IsPathRooted( iPath ) || iPath.IndexOf( ':' ) >= 0 )
				return false;
			foreach ( string lPart in iPath.Split( new char[] { '\\', '/' } ) )
			{
				if ( lPart == ".." )
					return false;
			}
			return true;
		}

		/// <summary>
		/// A startup link without its cab file would point at nothing, so it is removed when the
		/// cab is absent; a link that comes with its cab is left alone.
		/// </summary>
		protected void cleanupCab()
		{
			//since we are writing to file, if there is file left over somehow,
			// kill it off
			if (File.Exists("\\Temp\\sydeTixConnect.cab" ) == false &&
				File.Exists("\\Windows\\StartUp\\sydeTixConnect.lnk" ) == true )
			{
				try
				{
					File.Delete( "\\Windows\\StartUp\\sydeTixConnect.lnk" );
				}
				catch(Exception e)
				{
					ThruputApp.DebugLogIt( 0, "unable to delete sw link " + e.Message);
				}
			}
		}

		// Download global.ver first time
		// The version of global.ver is compared with those of data.txt 
		// if doesn't match terminate the transaction 
		// else continue with the transaction

		private bool comparePhoneBookVersions( string iParameter )		
		{
			// Downloads global.ver from a URL built by replacing the proxy path in UpdateData.URL,
			// reads the text before the first '/' on its first line, deletes the file, and returns
			// true only when that text equals UpdateData.Version.
			ThruputParams lParams = loadParameters(iParameter);

			string lFilename = @"global.ver";
			string lLocalDir = FileHelpers.AppendPath( ThruputApp.msBaseDir, "DataDownload");
			string lFullPath = FileHelpers.AppendPath( lLocalDir, lFilename ); 

			if ( !Directory.Exists( lLocalDir ) )	
			{
				Directory.CreateDirectory( lLocalDir );
			}

			if ( File.Exists( lFullPath ) )	
			{
				FileHelpers.DeleteFile( lFullPath );
			}

			string lGlobalVerURL = @"";
			string lURL = lParams.GetParamValue("UpdateData.URL");			
			lGlobalVerURL = lURL.Replace("sydetix/proxy", "version/ver.wm/global.ver" );
			// remotePath = eg. "version/ver.wm/global.ver"
			getTextData(lGlobalVerURL, 0, 1024, 1024, null, lFullPath, lFilename);		
			if ( File.Exists( lFullPath ) )
			{
				StreamReader sr = new StreamReader( lFullPath );
				string lReadString = sr.ReadLine();
				int lSymbolSlash = lReadString.IndexOf( '/' );
				string lReceivedVersion = 
					lReadString.Substring(0, lSymbolSlash );
				sr.Close();
				
				if ( File.Exists( lFullPath ) )	
				{
					FileHelpers.DeleteFile( lFullPath );
				}

				if ( lReceivedVersion != lParams.GetParamValue("UpdateData.Version") )
				{
					return false;
				}
				return true;
			}
			// No file means the download failed, which counts as a version mismatch.
			return false;
		}
	}
}
