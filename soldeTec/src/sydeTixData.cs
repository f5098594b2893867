/*
 * Keeps one shared hub over the phonebook, location, dial-rule, SSID, configuration, user
 * preference, action, current-connection, bookmark, history and personal WiFi data sets, and
 * exposes them through static methods that go through SiPassData. SMakeInstance must run first; it
 * builds the instance, whose constructor starts a worker thread, and CreateAndLoad then has that
 * worker create and load every data set. A query wrapper given a completion callback queues its
 * arguments in mParamQueue and posts an action name, and the worker's DoAction takes them back out
 * in the same order before calling the matching protected getter. Without a callback, the same
 * getter runs at once on the caller's thread. Two locks split the data into groups; many
 * accessors, including those for the current connection, bookmarks, history and personal WiFi,
 * take neither.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Data;
using VeltaLio;

using taltaFen;

namespace soldeTec
{
	public class sydeTixData
	{	//Parameters	
		public static string msDataPath;
		/// <summary>
		/// SMakeInstance builds this with FileHelpers.AppendPath from the data directory and the
		/// name Backup, and the constructor creates that folder when it is absent.
		/// </summary>
		public static string msDataBackupPath;

		//Members
		private SydeTixDataThread mWorkerThread;
		/// <summary>
		/// Guards the phonebook, location, dial rule and SSID data, which the worker reads while
		/// loading and answering queries.
		/// </summary>
		private object mGroupOneLock;
		/// <summary>
		/// Group one data: createDataSet, loadData and the protected getters touch these under
		/// mGroupOneLock, but the static dial-rule, SSID and phonebook helpers further down read
		/// them without it.
		/// </summary>
		private City mCityDSRef;
		private	APhonebook mAPhonebookDSRef;
		private Country mCountryDSRef;
		private Region mRegionDSRef;
		private DialRuleAreaCode mDialRuleAreaCodeDSRef;
		private DialRuleCountry mDialRuleCountryDSRef;
		private DialRuleTAPI mDialRuleTAPIDSRef;
		private DialRuleOverlay mDialRuleOverlayDSRef;
		private	SSID mSSIDDSRef;
		/// <summary>
		/// Guards configuration, user preferences and actions; every static accessor for these
		/// takes it.
		/// </summary>
		private object mGroupTwoLock;
		/// <summary>
		/// Group two data: createDataSet and loadData work on these under mGroupTwoLock, as does
		/// every static config, preference and action accessor.
		/// </summary>
		private ConfigIni mConfigIni;
		private UserPrefs mUserPrefDSRef;
		private Action mActionDSRef;
		private ActionUser mActionUserDSRef;
		/// <summary>
		/// The current connection, bookmarks, history and personal WiFi sets are created and loaded
		/// outside both locks, and their static accessors take no lock.
		/// </summary>
		private CurrentConnect mCurrentConnectDSRef;
		private Bookmark mBookmarkDSRef;
		private History mHistoryDSRef;
        private PersonalWiFiData mPersonalWiFiDSRef;
		/// <summary>
		/// Guards the parameter queue that carries arguments from the static async callers to the
		/// worker thread.
		/// </summary>
		private object mAsyncParamLock;
		/// <summary>
		/// This is one FIFO queue shared by every async caller, so the values of several posted
		/// actions sit back to back. Each action's values are read correctly only while the worker
		/// handles actions in the order their parameters were queued.
		/// </summary>
		private Queue mParamQueue;

		/// <summary>
		/// Shared instance read by every static accessor; static calls made before SMakeInstance or
		/// after Unload dereference null.
		/// </summary>
		public static sydeTixData SiPassData = null; //this so that all thread can refer to same object
		/// <summary>
		/// The static paths are set before the constructor runs because the constructor reads
		/// msDataBackupPath to create the backup folder.
		/// </summary>
		public static sydeTixData SMakeInstance(string iInstallDir, string iDataDir)
		{
			sydeTixData.msDataPath = iDataDir;
			sydeTixData.msDataBackupPath = FileHelpers.AppendPath(iDataDir, "Backup");
			sydeTixData	lInstance;
			try
			{
				// If the backup folder cannot be created or any data constructor throws, the
				// exception ends up here.
				lInstance = new sydeTixData();
			}
			catch(Exception exc)
			{
				// Any constructor failure is wrapped, and SiPassData keeps its previous value.
				throw new AppExceptions("jalsaLor3App", "Failed to make sydeTixData Object", exc);
			}
			// From this point the static accessors reach the new instance. Its worker thread is
			// already running, having been started inside the constructor.
			sydeTixData.SiPassData = lInstance;
			return(lInstance);
		}
		/// <summary>
		/// Only clears the shared reference; the worker thread and loaded data are left as they
		/// are.
		/// </summary>
		public void Unload()
		{
			sydeTixData.SiPassData = null;
		}
		/// <summary>
		/// The worker is started last so that every data object and lock exists before it can run
		/// an action.
		/// </summary>
		public sydeTixData()
		{
			// Directory.CreateDirectory also creates any missing parent folders. A null backup
			// path makes it throw ArgumentNullException, which SMakeInstance wraps.
			if(Directory.Exists(msDataBackupPath) == false)	Directory.CreateDirectory(msDataBackupPath);
			// The locks and the queue exist before any data object or the worker, so nothing can
			// reach an unset lock.
			mGroupOneLock = new object();
			mGroupTwoLock = new object();
			mAsyncParamLock = new object();
			mParamQueue = new Queue();

			// The constructors only build empty objects. Their data sets are created later by
			// createDataSet, on the worker thread.
			mConfigIni = new ConfigIni();
			mUserPrefDSRef = new UserPrefs();
			mActionDSRef = new Action();
			mActionUserDSRef = new ActionUser();

			mCityDSRef = new City();
			mAPhonebookDSRef = new APhonebook();
			mCountryDSRef = new Country();
			mRegionDSRef = new Region();
			mDialRuleAreaCodeDSRef = new DialRuleAreaCode();
			mDialRuleCountryDSRef = new DialRuleCountry();
			mDialRuleTAPIDSRef = new DialRuleTAPI();
			mDialRuleOverlayDSRef = new DialRuleOverlay();
			mSSIDDSRef = new SSID();

			mCurrentConnectDSRef = new CurrentConnect();
			mBookmarkDSRef = new Bookmark();
			mHistoryDSRef = new History();
            mPersonalWiFiDSRef = new PersonalWiFiData();
			// The worker gets this instance so it can call DoAction on it, and it runs at
			// BelowNormal priority.
			mWorkerThread = new SydeTixDataThread(this);
			mWorkerThread.StartThread(ThreadPriority.BelowNormal);
		}
#region //DoAction
		/// <summary>
		/// Runs one named request from the worker. Any exception, including an empty parameter
		/// queue, gives false; an unknown name also gives false. The query results are not returned
		/// here, so async callers learn only success through their completion notice.
		/// </summary>
		public bool DoAction(string iAction) //called on worker thread
		{
			// This log line sits outside the try, so a null iAction throws NullReferenceException
			// to the caller rather than returning false.
			DebugLogger.SLogLine(this, 1, "DoAction start:" + iAction.ToString());
			bool bResult = true;
			try
			{
				switch(iAction)
				{
					// Loading runs only after every data set was created, so a failed create never
					// reaches a half-built load.
					case "createandload":
						bResult = createDataSet();
						if(bResult == true)	bResult = loadData();
						break;
					case "getphonebook":
						// C# evaluates arguments left to right, so the three dequeues return
						// country, region and city in the order GetPhoneBook queued them. For
						// example, "US", "CA", "Austin" come back as 1, 2 and 3.
						getPhoneBook(getAsyncParams(1), getAsyncParams(2), getAsyncParams(3));
						break;
					case "getphonebookwithareacode":
						// It reads three values, matching the three that GetPhoneBookWithAreaCode
						// queues.
						getPhoneBookWithAreaCode(getAsyncParams(1), getAsyncParams(2), getAsyncParams(3));
						break;
					case "getssid":
						// Each of the single-argument actions takes exactly one value, matching
						// its wrapper's one-argument setAsyncParams call.
						getSSID(getAsyncParams(1));
						break;
					case "getcountrynamelist":
						getCountryNameList(getAsyncParams(1));
						break;
					case "getregionnamelist":
						getRegionNameList(getAsyncParams(1));
						break;
					case "getcitynamelist":
						// It reads two values, country then region, as GetCityNameList queues
						// them.
						getCityNameList(getAsyncParams(1), getAsyncParams(2));
						break;
					case "getPersonalWifissid":
						getPersonalWifiSSID(getAsyncParams(1));
						break;
					default:
						// No values are taken for an unknown name, so any arguments queued with it
						// stay at the head of the queue for the next action.
						bResult = false;
						break;
				}
			}
			catch
			{
				// This also catches exceptions from the lookups themselves, so a failing query and
				// a bad parameter read give the same false.
				bResult = false;
			}

			DebugLogger.SLogLine(this, 1, "DoAction end:" + iAction.ToString());
			return(bResult);
		}
#endregion
#region //Async Params
		/// <summary>
		/// Each overload queues its whole group inside one lock, so two callers' argument groups
		/// never interleave value by value.
		/// </summary>
		protected void setAsyncParams(string iP1, string iP2, string iP3, string iP4)
		{
			lock(mAsyncParamLock)
			{
				// Every argument is queued, nulls included, so the worker reads each value in the
				// position its caller passed it.
				mParamQueue.Enqueue(iP1);
				mParamQueue.Enqueue(iP2);
				mParamQueue.Enqueue(iP3);
				mParamQueue.Enqueue(iP4);
			}
		}
		protected void setAsyncParams(string iP1, string iP2, string iP3)
		{
			lock(mAsyncParamLock)
			{
				mParamQueue.Enqueue(iP1);
				mParamQueue.Enqueue(iP2);
				mParamQueue.Enqueue(iP3);
			}
		}
		protected void setAsyncParams(string iP1, string iP2)
		{
			lock(mAsyncParamLock)
			{
				mParamQueue.Enqueue(iP1);
				mParamQueue.Enqueue(iP2);
			}
		}
		protected void setAsyncParams(string iP1)
		{
			lock(mAsyncParamLock)
			{
				mParamQueue.Enqueue(iP1);
			}
		}
		/// <summary>
		/// Any iID outside 1 to 4 returns null without taking a value from the queue.
		/// </summary>
		protected string getAsyncParams(int iID)
		{
			// The lock makes each single dequeue atomic, not a group of reads. In this class only
			// DoAction reads the queue.
			lock(mAsyncParamLock)
			{
				switch(iID)
				{
					case 1:
						// The queue holds the arguments in call order, so each call
						// takes the next value whatever iID is; the action's read count must match
						// what its public wrapper enqueued, or later actions read shifted values.
						return(mParamQueue.Dequeue() as string);
					case 2:
						return(mParamQueue.Dequeue() as string);
					case 3:
						return(mParamQueue.Dequeue() as string);
					case 4:
						return(mParamQueue.Dequeue() as string);
					default:
						// An out-of-range iID leaves the queue unchanged, so the next read still
						// gets the value that was due.
						return(null);
				}
			}
		}
#endregion
#region //CreateAndLoad
		/// <summary>
		/// Posts the create-and-load to the worker and returns at once; completion is reported
		/// through iNotify.
		/// </summary>
		public void CreateAndLoad(NotifyCompletion iNotify)
		{
			DebugLogger.SLogLine(this, 1, "CreateAndLoad start");
			// createandload takes no parameters, so nothing is queued before the action is posted.
			mWorkerThread.SetAction("createandload", iNotify);
			DebugLogger.SLogLine(this, 1, "CreateAndLoad end");
		}
#endregion
#region //Country, Region, City, and PhoneBook
		/// <summary>
		/// Every query wrapper in this region follows the same pattern: a null iNotify runs the
		/// protected getter on the caller's thread, which waits for mGroupOneLock if the worker
		/// holds it during loading. A non-null iNotify queues the arguments and posts the action.
		/// </summary>
		public static DataTable GetCountryNameList(NotifyCompletion iNotify, string iCountryISOCodeList)
		{
			DebugLogger.SLogLine(SiPassData, 1, "GetCountryNameList start");
			DataTable lDT = null;
			if(iNotify == null)
			{
				DebugLogger.SLogLine(SiPassData, 9, "Synchronous call");
				lDT = SiPassData.getCountryNameList(iCountryISOCodeList);
			}
			else
			{
				DebugLogger.SLogLine(SiPassData, 9, "Asynchronous call");
				// Parameters are queued before the action is posted so the worker finds them when
				// it dequeues; the async path always returns null and the result is delivered
				// through iNotify.
				SiPassData.setAsyncParams(iCountryISOCodeList);
				SiPassData.mWorkerThread.SetAction("getcountrynamelist", iNotify);
			}
			DebugLogger.SLogLine(SiPassData, 1, "GetCountryNameList end");
			return(lDT);
		}
		/// <summary>
		/// Same pattern with one argument, the country code.
		/// </summary>
		public static DataTable GetRegionNameList(NotifyCompletion iNotify, string iCountryISOCode)
		{
			DebugLogger.SLogLine(SiPassData, 1, "GetRegionNameList start");
			DataTable lDT = null;
			if(iNotify == null)
			{
				DebugLogger.SLogLine(SiPassData, 9, "Synchronous call");
				lDT = SiPassData.getRegionNameList(iCountryISOCode);
			}
			else
			{
				DebugLogger.SLogLine(SiPassData, 9, "Asynchronous call");
				SiPassData.setAsyncParams(iCountryISOCode);
				SiPassData.mWorkerThread.SetAction("getregionnamelist", iNotify);
			}
			DebugLogger.SLogLine(SiPassData, 1, "GetRegionNameList end");
			return(lDT);
		}
		/// <summary>
		/// Two values are queued, country then region, and getcitynamelist reads them back in that
		/// order.
		/// </summary>
		public static DataTable GetCityNameList(NotifyCompletion iNotify, string iCountryISOCode, string iRegionISOCode)
		{
			DebugLogger.SLogLine(SiPassData, 1, "GetCityNameList start");
			DataTable lDT = null;
			if(iNotify == null)
			{
				DebugLogger.SLogLine(SiPassData, 9, "Synchronous call");
				lDT = SiPassData.getCityNameList(iCountryISOCode, iRegionISOCode);
			}
			else
			{
				DebugLogger.SLogLine(SiPassData, 9, "Asynchronous call");
				SiPassData.setAsyncParams(iCountryISOCode, iRegionISOCode);
				SiPassData.mWorkerThread.SetAction("getcitynamelist", iNotify);
			}
			DebugLogger.SLogLine(SiPassData, 1, "GetCityNameList end");
			return(lDT);
		}
		/// <summary>
		/// Three values are queued in the order country, region, escaped city name.
		/// </summary>
		public static DataTable GetPhoneBook(NotifyCompletion iNotify, string iCountryISOCode, string iRegionISOCode, string iEscapedCityName)
		{
			DebugLogger.SLogLine(SiPassData, 1, "GetPhoneBook start");
			DataTable lDT = null;
			if(iNotify == null)
			{
				DebugLogger.SLogLine(SiPassData, 9, "Synchronous call");
				lDT = SiPassData.getPhoneBook(iCountryISOCode, iRegionISOCode, iEscapedCityName);
			}
			else
			{
				DebugLogger.SLogLine(SiPassData, 9, "Asynchronous call");
				SiPassData.setAsyncParams(iCountryISOCode, iRegionISOCode, iEscapedCityName);
				SiPassData.mWorkerThread.SetAction("getphonebook", iNotify);
			}
			DebugLogger.SLogLine(SiPassData, 1, "GetPhoneBook end");
			return(lDT);
		}
		/// <summary>
		/// Three values are queued in the order country, region, area code; the area code replaces
		/// the city name used by GetPhoneBook.
		/// </summary>
		public static DataTable GetPhoneBookWithAreaCode(NotifyCompletion iNotify, string iCountryISOCode, string iRegionISOCode, string iAreaCode)
		{
			DebugLogger.SLogLine(SiPassData, 1, "GetPhoneBookWithAreaCode start");
			DataTable lDT = null;
			if(iNotify == null)
			{
				DebugLogger.SLogLine(SiPassData, 9, "Synchronous call");
				lDT = SiPassData.getPhoneBookWithAreaCode(iCountryISOCode, iRegionISOCode, iAreaCode);
			}
			else
			{
				DebugLogger.SLogLine(SiPassData, 9, "Asynchronous call");
				SiPassData.setAsyncParams(iCountryISOCode, iRegionISOCode, iAreaCode);
				SiPassData.mWorkerThread.SetAction("getphonebookwithareacode", iNotify);
			}
			DebugLogger.SLogLine(SiPassData, 1, "GetPhoneBookWithAreaCode end");
			return(lDT);
		}
		/// <summary>
		/// This reads the phonebook version directly, without mGroupOneLock.
		/// </summary>
		public static string GetPhoneBookVersion()
		{
			return(SiPassData.mAPhonebookDSRef.GetVersion());
		}
		public static DataTable GetSSID(NotifyCompletion iNotify, string iSSID)
		{
			DebugLogger.SLogLine(SiPassData, 1, "GetSSID start");
			DataTable lDT = null;
			if(iNotify == null)
			{
				DebugLogger.SLogLine(SiPassData, 9, "Synchronous call");
				lDT = SiPassData.getSSID(iSSID);
			}
			else
			{
				DebugLogger.SLogLine(SiPassData, 9, "Asynchronous call");
				SiPassData.setAsyncParams(iSSID);
				SiPassData.mWorkerThread.SetAction("getssid", iNotify);
			}
			DebugLogger.SLogLine(SiPassData, 1, "GetSSID end");
			return(lDT);
		}
		/// <summary>
		/// This is the only query wrapper here that returns a single DataRow instead of a table;
		/// the async path returns null.
		/// </summary>
		public static DataRow GetPersonalWiFiSSID(NotifyCompletion iNotify, string iSSID)
		{
			DebugLogger.SLogLine(SiPassData, 1, "GetPersonalWiFiSSID start");
			DataRow lRow = null;
			if(iNotify == null)
			{
				DebugLogger.SLogLine(SiPassData, 9, "Synchronous call");
				lRow = SiPassData.getPersonalWifiSSID(iSSID);
			}
			else
			{
				DebugLogger.SLogLine(SiPassData, 9, "Asynchronous call");
				SiPassData.setAsyncParams(iSSID);
				SiPassData.mWorkerThread.SetAction("getPersonalWifissid", iNotify);
			}
			DebugLogger.SLogLine(SiPassData, 1, "GetPersonalWiFiSSID end");
			return(lRow);
		}

        public static bool IsSSIDKnown(string iSSID)
        {
            // The SSID set is read without mGroupOneLock, unlike the protected getSSID.
            bool result = SiPassData.mSSIDDSRef.IsSSIDKnown(iSSID);
            return(result);
        }

		public static DataRow GetPhonebookByPopID(string iPopID)
		{
			// The lookup by PopID runs straight on the phonebook, without a lock.
			return(SiPassData.mAPhonebookDSRef.GetPhonebookByPopID(iPopID));
		}
		public static string GetPrefixBySSID(string iSSID)
		{
			// This and the following SSID helpers pass the SSID straight to the SSID set, without
			// a lock.
			return(SiPassData.mSSIDDSRef.GetSSIDPrefix(iSSID));
		}
		public static string GetSuffixBySSID(string iSSID)
		{
			return(SiPassData.mSSIDDSRef.GetSSIDSuffix(iSSID));
		}
		public static string GetSSIDAccessProc(string iSSID)
		{
			return SiPassData.mSSIDDSRef.GetSSIDAccessProc(iSSID);
		}
		public static string GetSSIDWEP(string iSSID)
		{
			return SiPassData.mSSIDDSRef.GetSSIDWEP(iSSID);
		}
		public static string GetSSIDSource(string iSSID)
		{
			return SiPassData.mSSIDDSRef.GetSSIDSource(iSSID);
		}
		/// <summary>
		/// A PopID with no phonebook row gives an empty string rather than null.
		/// </summary>
		public static string GetSSIDByPopID(string iPopID)
		{
			// If the row exists but its SSID column holds DBNull, the string cast throws
			// InvalidCastException.
			DataRow lRow = SiPassData.mAPhonebookDSRef.GetPhonebookByPopID(iPopID);
			if(lRow != null)
				return((string)lRow["SSID"]);
			else
				return("");
		}
		public static DataTable GetAreaCodeDialRule(string iCountryISOCode, string iAreaCode)
		{
			// The dial-rule lookups here take no lock and return whatever the rule sets give.
			return(SiPassData.mDialRuleAreaCodeDSRef.GetDialRule(iCountryISOCode, iAreaCode));
		}
		public static DataTable GetAreaCodeOverlay(string iCountryISOCode, string iToAreaCode, string iFromAreaCode)
		{
			return(SiPassData.mDialRuleOverlayDSRef.GetDialRule(iCountryISOCode, iToAreaCode, iFromAreaCode));
		}
		/// <summary>
		/// A country with no specific rule falls back to the TAPI rule table; null is returned only
		/// when both lookups give null.
		/// </summary>
		public static DataTable GetCountryDialRule(string iCountryISOCode)
		{
			DataTable lDT = SiPassData.mDialRuleCountryDSRef.GetDialRule(iCountryISOCode);
			if(lDT == null)
			{
				lDT = SiPassData.mDialRuleTAPIDSRef.GetDialRule(iCountryISOCode);
			}
			return(lDT);
		}
		public static DataTable GetDialRuleIndex()
		{
			return(SiPassData.mDialRuleAreaCodeDSRef.GetDialRuleIndex());
		}
		/// <summary>
		/// These three helpers call static APhonebook methods and never touch SiPassData, so they
		/// work before SMakeInstance or after Unload.
		/// </summary>
		public static string GetPhonebookDisplayString(DataRow iRow, string iName)
		{
			return(APhonebook.GetDisplayString(iRow, iName));
		}
		public static string GetPhonebookFilterIndex(string iName)
		{
			return(APhonebook.GetFilterIndex(iName));
		}
		public static DataTable FilterForAccessType(DataTable iTable, string iType)
		{
			return(APhonebook.FilterForAccessType(iTable, iType));
		}
		public static DataRow MakeCurrentConnectRowFromPhonebook(string iCountryISOCode, string iRegionISOCode, string iEscapedCityName, string iPopID, string iIsGSMPHSorModem)
		{
			DataTable lDT = null;
			DataRow[] rows = null;
			DataRow lRow = null;
			// It reads the phonebook directly, outside mGroupOneLock. For example, a PopID of AB'1
			// is turned into the filter PopID = 'AB''1'.
			lDT = SiPassData.mAPhonebookDSRef.GetPhoneBook(iCountryISOCode, iRegionISOCode, iEscapedCityName);
			if(lDT != null)
			{
				// Single quotes are doubled so the PopID stays one string literal in the Select
				// filter; a null PopID matches only rows whose PopID is empty.
				rows = lDT.Select("PopID = '" + (iPopID == null ? "" : iPopID.Replace("'", "''")) + "'");
				// When several rows share the PopID only the first is used; no match leaves the
				// result null and adds nothing.
				if(rows.Length > 0)
					lRow = SiPassData.mCurrentConnectDSRef.AddRowFromSimilar(rows[0], rows[0]["CityName"].ToString(), iIsGSMPHSorModem);
			}
			return(lRow);
		}
		/// <summary>
		/// This matches rows the same way as MakeCurrentConnectRowFromPhonebook but hands the first
		/// match to AddSmartRowFromSimilar.
		/// </summary>
		public static DataRow MakeSmartConnectRowFromPhonebook(string iCountryISOCode, string iRegionISOCode, string iEscapedCityName, string iPopID, string iIsGSMPHSorModem)
		{
			DataTable lDT = null;
			DataRow[] rows = null;
			DataRow lRow = null;
			lDT = SiPassData.mAPhonebookDSRef.GetPhoneBook(iCountryISOCode, iRegionISOCode, iEscapedCityName);
			if(lDT != null)
			{
				rows = lDT.Select("PopID = '" + (iPopID == null ? "" : iPopID.Replace("'", "''")) + "'");
				if(rows.Length > 0)
					lRow = SiPassData.mCurrentConnectDSRef.AddSmartRowFromSimilar(rows[0], rows[0]["CityName"].ToString(), iIsGSMPHSorModem);
			}
			return(lRow);
		}
		public static void SetDialStringInfoCurrentConnect(DataRow iRow,	string iDialStringOutsideLine,
																			string iDialStringDisableCallWaiting,
																			string iDialStringDialUsing,								
																			bool   iDialStringUseLocationRules,	
																			bool   iDialStringLocationSame,				
																			string iDialStringFromCountryISOCode,
																			string iDialStringFromAreacode,			
																			string iDialStringAreacodeRule,		
																			string iDialStringCallingCardSequence,			
																			string iDialStringCallingCardPIN)
		{
			// All ten dial-string settings are passed through unchanged, in the same order.
			SiPassData.mCurrentConnectDSRef.SetDialStringInfo(	iRow,
																iDialStringOutsideLine,
																iDialStringDisableCallWaiting,
																iDialStringDialUsing,
																iDialStringUseLocationRules,	
																iDialStringLocationSame,				
																iDialStringFromCountryISOCode,
																iDialStringFromAreacode,			
																iDialStringAreacodeRule,			
																iDialStringCallingCardSequence,			
																iDialStringCallingCardPIN);
		}
		public static void SetAssembledDialStringCurrentConnect(DataRow iRow, string iDialStringAssembled)
		{
			// The assembled-string setters differ only in which set receives the row: current
			// connection, bookmark or history.
			SiPassData.mCurrentConnectDSRef.SetDialStringAssembled(iRow,iDialStringAssembled);
		}
		public static void SetAssembledDialStringBookmark(DataRow iRow, string iDialStringAssembled)
		{
			SiPassData.mBookmarkDSRef.SetDialStringAssembled(iRow,iDialStringAssembled);
		}
		public static void SetAssembledDialStringHistory(DataRow iRow, string iDialStringAssembled)
		{
			SiPassData.mHistoryDSRef.SetDialStringAssembled(iRow,iDialStringAssembled);
		}
		public static DataRow MakeCurrentConnectRowFromBookmark(DataRow iRow)
		{
			// The bookmark row must have ConnectName and IsGSMPHSorModem columns, which become the
			// new row's name and connection type.
			return(SiPassData.mCurrentConnectDSRef.AddRowFromSimilar(iRow, iRow["ConnectName"].ToString(), iRow["IsGSMPHSorModem"].ToString()));
		}
		public static DataRow MakeCurrentConnectRowFromHistory(DataRow iRow)
		{
			return(SiPassData.mCurrentConnectDSRef.AddRowFromSimilar(iRow, iRow["ConnectName"].ToString(), iRow["IsGSMPHSorModem"].ToString()));
		}
		public static DataRow MakeCurrentConnectRowFromSSID(DataRow iRow)
		{
			// An SSID row supplies its SSID as the name, and null for the connection type.
			return(SiPassData.mCurrentConnectDSRef.AddRowFromSimilar(iRow, iRow["SSID"].ToString(), null));
		}
		public static DataRow GetCurrentConnectRow()
		{
			// The table is read without a lock, so a row added on another thread may or may not be
			// seen.
			DataTable lTable = SiPassData.mCurrentConnectDSRef.GetDataTable();
			// An empty filter selects every row; only the first is treated as the current
			// connection.
			DataRow[] lRows = lTable.Select("");
			if(lRows.Length > 0)	return(lRows[0]);
			else					return(null);
		}
		public static DataRow MoveSmartRowToCurrent()
		{
			return(SiPassData.mCurrentConnectDSRef.MoveSmartRowToCurrent());
		}
		public static void SetCurrentConnectNamedField(string iName, string iValue)
		{
			SiPassData.mCurrentConnectDSRef.SetNamedField(iName, iValue);
		}
		/// <summary>
		/// Bookmarks are removed by row index, the same index GetBookmark(int) and ReplaceBookmark
		/// use.
		/// </summary>
		public static void DeleteBookmark(int iRowID)
		{
			SiPassData.mBookmarkDSRef.DeleteByIndex(iRowID);
		}
		public static DataTable GetAllBookmark()
		{
			return(SiPassData.mBookmarkDSRef.GetDataTable());
		}
		/// <summary>
		/// The overloads look up by PopID or by row index. FindBookmarkByPopID below makes the same
		/// PopID call.
		/// </summary>
		public static DataRow GetBookmark(string iPopID)
		{
			return(SiPassData.mBookmarkDSRef.GetByPopID(iPopID));
		}
		public static DataRow GetBookmark(int iRowID)
		{
			return(SiPassData.mBookmarkDSRef.GetByIndex(iRowID));
		}
		public static void MakeBookmarkFromCurrentConnectRow(DataRow iRow, string iBookmarkName)
		{
			SiPassData.mBookmarkDSRef.AddRow(iRow, iBookmarkName);
		}

        public static void SaveNetWorkSettings(NetworkSettings Ntdata, string iBookmarkName)
        {
            // The network settings are stored as a personal WiFi row under the given name.
            SiPassData.mPersonalWiFiDSRef.AddRow(Ntdata, iBookmarkName);
        }

		public static void ReplaceBookmark(DataRow iRow, int iRowIndex)
		{
			SiPassData.mBookmarkDSRef.ReplaceRow(iRow, iRowIndex);
		}
		public static DataRow FindBookmarkByPopID(string iPopID)
		{
			return(SiPassData.mBookmarkDSRef.GetByPopID(iPopID));
		}
		public static bool DoesBookmarkExist(DataRow iRow)
		{
			return(SiPassData.mBookmarkDSRef.DoesBookmarkExist(iRow));
		}
		public static bool DoesBookmarkNameExist(DataRow iRow)
		{
			return(SiPassData.mBookmarkDSRef.DoesBookmarkNameExist(iRow));
		}
		public static void SetDialStringInfoBookmark(DataRow iRow,	string iDialStringOutsideLine,
																	string iDialStringDisableCallWaiting,
																	string iDialStringDialUsing,								
																	bool   iDialStringUseLocationRules,	
																	bool   iDialStringLocationSame,				
																	string iDialStringFromCountryISOCode,
																	string iDialStringFromAreacode,			
																	string iDialStringAreacodeRule,
																	string iDialStringCallingCardSequence,			
																	string iDialStringCallingCardPIN)
		{
			SiPassData.mBookmarkDSRef.SetDialStringInfo(iRow,
														iDialStringOutsideLine,
														iDialStringDisableCallWaiting,
														iDialStringDialUsing,
														iDialStringUseLocationRules,	
														iDialStringLocationSame,				
														iDialStringFromCountryISOCode,
														iDialStringFromAreacode,			
														iDialStringAreacodeRule,			
														iDialStringCallingCardSequence,			
														iDialStringCallingCardPIN);
		}
		public static void ClearHistory()
		{
			// The history accessors delegate straight to the history set, without a lock.
			SiPassData.mHistoryDSRef.Clear();
		}
		public static DataTable GetAllHistory()
		{
			return(SiPassData.mHistoryDSRef.GetDataTable());
		}
		public static DataRow GetHistory(int iRowID)
		{
			return(SiPassData.mHistoryDSRef.GetByIndex(iRowID));
		}
		public static void MakeHistoryFromCurrentConnectRow(DataRow iRow)
		{
			// The history row takes its name from the row's ConnectName column.
			SiPassData.mHistoryDSRef.AddRow(iRow, iRow["ConnectName"].ToString());
		}
		public static void ReplaceHistory(DataRow iRow, int iRowIndex)
		{
			SiPassData.mHistoryDSRef.ReplaceRow(iRow, iRowIndex);
		}
		public static void SetDialStringInfoHistory(DataRow iRow,	string iDialStringOutsideLine,
																	string iDialStringDisableCallWaiting,
																	string iDialStringDialUsing,								
																	bool   iDialStringUseLocationRules,	
																	bool   iDialStringLocationSame,				
																	string iDialStringFromCountryISOCode,
																	string iDialStringFromAreacode,			
																	string iDialStringAreacodeRule,
																	string iDialStringCallingCardSequence,			
																	string iDialStringCallingCardPIN)
		{
			SiPassData.mHistoryDSRef.SetDialStringInfo(	iRow,
														iDialStringOutsideLine,
														iDialStringDisableCallWaiting,
														iDialStringDialUsing,
														iDialStringUseLocationRules,	
														iDialStringLocationSame,				
														iDialStringFromCountryISOCode,
														iDialStringFromAreacode,			
														iDialStringAreacodeRule,
														iDialStringCallingCardSequence,			
														iDialStringCallingCardPIN);
		}
#endregion
#region //ConfigIni, UserPref, Action and ActionUser
		public static string GetConfigValue(string iLabel)
		{
			// C# lock is re-entrant on the same thread, so these accessors can be called from code
			// that already holds mGroupTwoLock, such as fixUpUserPref during loadData.
			lock(SiPassData.mGroupTwoLock)
			{
				return(SiPassData.mConfigIni.GetConfigValue(iLabel));
			}
		}
		public static void SetConfigValue(string iLabel, string iValue)
		{
			lock(SiPassData.mGroupTwoLock)
			{
				SiPassData.mConfigIni.SetConfigValue(iLabel, iValue);
			}
		}
		public static ArrayList GetConfigList(string iLabelBase)
		{
			lock(SiPassData.mGroupTwoLock)
			{
				return(SiPassData.mConfigIni.GetConfigList(iLabelBase));
			}
		}
		public static string GetUserPrefValue(string iLabel, string iDefault)
		{
			lock(SiPassData.mGroupTwoLock)
			{
				return(SiPassData.mUserPrefDSRef.GetUserPrefValue(iLabel, iDefault));
			}
		}
		public static void SetUserPrefValue(string iLabel, string iValue)
		{
			lock(SiPassData.mGroupTwoLock)
			{
				SiPassData.mUserPrefDSRef.SetUserPrefValue(iLabel, iValue);
			}
		}
		public static BaseDataTable GetActionTable(EActionStates iState, bool iMain, bool iUser)
		{
			lock(SiPassData.mGroupTwoLock)
			{
				// Builds a new joined table, so changes to its rows do not reach the stored action
				// tables.
				BaseDataTable lDT = new BaseDataTable(false, "ActionJoinDT", SiPassData.mActionDSRef.ActionDTColumnNames);
				// Main rows are imported first, then user rows. For example, two main rows and one
				// user row give a three-row table in that order.
				if(iMain)
				{
					BaseDataTable lMainDT = SiPassData.mActionDSRef.GetTable(iState);
					if(lMainDT != null)
					{
						foreach(DataRow lRow in lMainDT.Rows)
						{
							lDT.ImportRow(lRow);
						}
					}
				}
				if(iUser)
				{
					BaseDataTable lUserDT = SiPassData.mActionUserDSRef.GetTable(iState);
					if(lUserDT != null)
					{
						foreach(DataRow lRow in lUserDT.Rows)
						{
							lDT.ImportRow(lRow);
						}
					}
				}
				return(lDT);
			}
		}
		/// <summary>
		/// With both flags set only the main table is consulted, because the main lookup returns
		/// first.
		/// </summary>
		public static DataRow ActionGetByIndex(EActionStates iState, int iRowID, bool iMain, bool iUser)
		{
			lock(SiPassData.mGroupTwoLock)
			{
				if(iMain)	return(SiPassData.mActionDSRef.GetByIndex(iState, iRowID));
				if(iUser)	return(SiPassData.mActionUserDSRef.GetByIndex(iState, iRowID));
				return(null);
			}
		}
		public static void ActionDeleteByIndex(EActionStates iState, int iRowID, bool iMain, bool iUser)
		{
			lock(SiPassData.mGroupTwoLock)
			{
				// Main takes precedence; the user table is changed only when iMain is false.
				if(iMain)	SiPassData.mActionDSRef.DeleteByIndex(iState, iRowID); 
				else
				if(iUser)	SiPassData.mActionUserDSRef.DeleteByIndex(iState, iRowID);
			}
		}
		/// <summary>
		/// Same precedence as delete by index: the user table is touched only when iMain is false.
		/// </summary>
		public static void ActionDeleteByDescription(EActionStates iState, string iDescription, bool iMain, bool iUser)
		{
			lock(SiPassData.mGroupTwoLock)
			{
				if(iMain)	SiPassData.mActionDSRef.DeleteByDescription(iState, iDescription); 
				else
				if(iUser)	SiPassData.mActionUserDSRef.DeleteByDescription(iState, iDescription);
			}
		}
		/// <summary>
		/// A row goes to exactly one table, and neither table gets it when both flags are false.
		/// </summary>
		public static void ActionAddRow(EActionStates iState, string iDescription, string iProgram, string iParameters, bool iMain, bool iUser)
		{
			lock(SiPassData.mGroupTwoLock)
			{
				if(iMain)	SiPassData.mActionDSRef.AddRow(iState, iDescription, iProgram, iParameters);
				else
				if(iUser)	SiPassData.mActionUserDSRef.AddRow(iState, iDescription, iProgram, iParameters);
			}
		}
		/// <summary>
		/// iOrder is passed through as a string, like the other fields.
		/// </summary>
		public static void ActionChangeRow(EActionStates iState, int iIndex, string iDescription, string iProgram, string iParameters, string iOrder, bool iMain, bool iUser)
		{
			lock(SiPassData.mGroupTwoLock)
			{
				if(iMain)	SiPassData.mActionDSRef.ChangeRow(iState, iIndex, iDescription, iProgram, iParameters, iOrder);
				else
				if(iUser)	SiPassData.mActionUserDSRef.ChangeRow(iState, iIndex, iDescription, iProgram, iParameters, iOrder);
			}
		}
#endregion
#region //Get User Name
		public static string GetFullUserName(string iType)
		{
			string fullUserName = "";
            if (iType == "vpn")
            {
                // Each GetUserPrefValue and GetConfigValue call takes and releases mGroupTwoLock
                // on its own, so the pieces are not read as one consistent snapshot.
                fullUserName += GetUserPrefValue("UserName", "");
                return(fullUserName);
            }
			if(iType == "sqm")
			{
				fullUserName += GetUserPrefValue("UserName", "");
				fullUserName += "@";
				// The project code and its dot are added only when a project code type is chosen.
				if(GetUserPrefValue("ProjCodeType", "") != "")
				{
					fullUserName += GetUserPrefValue("ProjCode", "");
					fullUserName += ".";
				}
				// An empty saved domain falls back to the configured domain, so the name never
				// ends with a bare "@" unless the configured domain is empty too.
				string lDomainName = GetUserPrefValue("DomainName", GetConfigValue("DomainName"));
				if(lDomainName == "")
					fullUserName += GetConfigValue("DomainName");
				else
					fullUserName += lDomainName;
				return(fullUserName);
			}
			
			// With no current connection row, the result is the bare user name, with no domain
			// part.
			DataRow lCC = sydeTixData.GetCurrentConnectRow();
			if(lCC != null)
			{
				// The Prefix, Source and Suffix columns are cast to string, so a DBNull in any of
				// them makes the cast throw. For example, Prefix "A/", AuthPrefix "X-", user "u",
				// domain "d" and Suffix "" give "A/X-u@d".
				fullUserName += (string)lCC["Prefix"];
				// Customer-sourced networks get neither the auth prefix nor the @domain part; only
				// their own prefix and suffix wrap the user name.
				if((string)lCC["Source"] != "customer")
				{
					// A null AuthPrefix is skipped. An empty one adds nothing either way.
					if(GetConfigValue("AuthPrefix") != null)
						fullUserName += GetConfigValue("AuthPrefix");
				}
			}
			fullUserName += GetUserPrefValue("UserName", "");
			if(lCC != null)
			{
				if((string)lCC["Source"] != "customer")
				{
					fullUserName += "@";
					if(GetUserPrefValue("ProjCodeType", "") != "")
					{
						fullUserName += GetUserPrefValue("ProjCode", "");
						fullUserName += ".";
					}
					string lDomainName = GetUserPrefValue("DomainName", GetConfigValue("DomainName"));
					if(lDomainName == "")
						fullUserName += GetConfigValue("DomainName");
					else
						fullUserName += lDomainName;
				}
				fullUserName += (string)lCC["Suffix"];
			}
			return(fullUserName);
		}
#endregion
#region //private
#region //createDataSet and loadData
		/// <summary>
		/// Creates sets in three groups, each starting only if the group before succeeded;
		/// &amp;&amp; stops at the first failure, so later sets are left uncreated.
		/// </summary>
		protected bool createDataSet()
		{
			DebugLogger.SLogLine(this, 1, "createDataSet start");
			bool bResult;
			try
			{
				// Each lock is released before the next group takes its own, so this method never
				// holds both locks at once.
				lock(mGroupTwoLock)
				{
					bResult =	mConfigIni.CreateDataSet() &&
								mUserPrefDSRef.CreateDataSet() &&
								mActionDSRef.CreateDataSet() &&
								mActionUserDSRef.CreateDataSet();
				}
				if(bResult)
				{
					lock(mGroupOneLock)
					{
						bResult =	mCityDSRef.CreateDataSet() &&
									mAPhonebookDSRef.CreateDataSet() &&
									mCountryDSRef.CreateDataSet() &&
									mRegionDSRef.CreateDataSet() &&
									mDialRuleAreaCodeDSRef.CreateDataSet() &&
									mDialRuleCountryDSRef.CreateDataSet() &&
									mDialRuleTAPIDSRef.CreateDataSet() &&
									mDialRuleOverlayDSRef.CreateDataSet() &&
									mSSIDDSRef.CreateDataSet();
					}
				}
				if(bResult)
				{
					// The third group is created outside both locks.
					bResult =	mCurrentConnectDSRef.CreateDataSet() &&
								mBookmarkDSRef.CreateDataSet() &&
								mHistoryDSRef.CreateDataSet() &&
								mPersonalWiFiDSRef.CreateDataSet();
				}
			}
			catch
			{
				bResult = false;
			}
			DebugLogger.SLogLine(this, 1, "createDataSet end");
			return(bResult);
		}
		/// <summary>
		/// Config is loaded before user preferences are fixed up because fixUpUserPref reads config
		/// values; any exception gives false.
		/// </summary>
		protected bool loadData()
		{
			DebugLogger.SLogLine(this, 1, "loadData start");
			bool bResult;
			try
			{
				lock(mGroupTwoLock)
				{
					// Short-circuit evaluation means user preferences load only after config loads
					// successfully.
					bResult = mConfigIni.Load(true) && mUserPrefDSRef.Load(false);
					if(bResult)
					{
						// Applied after every load so that a saved password or domain is cleared
						// whenever config no longer allows it.
						fixUpUserPref();
						bResult = mActionDSRef.Load(false) && mActionUserDSRef.Load(false);
					}
				}
				if(bResult)
				{
					lock(mGroupOneLock)
					{
						// The phonebook loads first, and a false from any set skips the rest.
						bResult =	mAPhonebookDSRef.Load(false) &&
									mCountryDSRef.Load(true) &&
									mRegionDSRef.Load(true) &&
									mCityDSRef.Load(true) &&
									mDialRuleAreaCodeDSRef.Load(false) &&
									mDialRuleCountryDSRef.Load(false) &&
									mDialRuleTAPIDSRef.Load(false) &&
									mDialRuleOverlayDSRef.Load(false) &&
									mSSIDDSRef.Load(false);
					}
				}
				if(bResult)
				{
					// A synchronous call, made for its effect on the country data; the returned
					// table is discarded.
					GetCountryNameList(null, null);
					// These four sets load outside both locks, and the personal WiFi set's Load
					// takes no argument.
					bResult =	mCurrentConnectDSRef.Load(false) &&
								mBookmarkDSRef.Load(false) &&
								mHistoryDSRef.Load(false) &&
								mPersonalWiFiDSRef.Load();
				}
			}
			catch(AppExceptions)
			{
				// AppExceptions return false without being logged here; any other exception logs
				// its message at level 0 first.
				return(false);
			}
			catch(Exception exc)
			{
				DebugLogger.SLogLine(this, 0, exc.Message);
				return(false);
			}
			// The end line is logged only on success.
			if(bResult == false)	return(false);
			DebugLogger.SLogLine(this, 1, "loadData end");
			return(true);
		}
#region //fixup user pref
		/// <summary>
		/// The comparisons ignore case, so "No" and "NO" also clear the saved values.
		/// </summary>
		protected void fixUpUserPref()
		{
			// String.Compare with ignoreCase true returns 0 for "NO" as well. A null config value
			// never equals "no", so it leaves the preferences unchanged.
			if(String.Compare(GetConfigValue("AllowSavePassword"), "no", true) == 0)
			{
				SetUserPrefValue("LoginInfo.SavePasswordCheck", "false");
				SetUserPrefValue("UserPassword", "");
			}
			if(String.Compare(GetConfigValue("DomainEditable"), "no", true) == 0)
			{
				SetUserPrefValue("DomainType", "");
				SetUserPrefValue("DomainName", "");
			}
		}
#endregion
#endregion
#region //Get..Labels...PhoneBook and SSID
		protected	DataTable	getCountryNameList(string iCountryCodeList)
		{
			DebugLogger.SLogLine(this, 1, "getCountryNameList start");
			// The lock is held for the whole lookup, so the result is never built from data that
			// loadData is still changing.
			lock(mGroupOneLock)
			{
				DataTable lDT = mCountryDSRef.GetCountryNameList(iCountryCodeList);
				DebugLogger.SLogLine(this, 1, "getCountryNameList end");
				return(lDT);
			}
		}
		protected	DataTable	getRegionNameList(string iCountryISOCode)
		{
			DebugLogger.SLogLine(this, 1, "getRegionNameList start");
			lock(mGroupOneLock)
			{
				DataTable lDT = mRegionDSRef.GetRegionNameList(iCountryISOCode);
				DebugLogger.SLogLine(this, 1, "getRegionNameList end");
				return(lDT);
			}
		}
		protected	DataTable	getCityNameList(string iCountryISOCode, string iRegionISOCode)
		{
			DebugLogger.SLogLine(this, 1, "getCityNameList start");
			lock(mGroupOneLock)
			{
				// Country and region are passed in that order, matching getcitynamelist's reads.
				DataTable lDT = mCityDSRef.GetCityNameList(iCountryISOCode, iRegionISOCode);
				DebugLogger.SLogLine(this, 1, "getCityNameList end");
				return(lDT);
			}
		}
		protected	DataTable	getPhoneBook(string iCountryISOCode, string iRegionISOCode, string iEscapedCityName)
		{
			DebugLogger.SLogLine(this, 1, "getPhoneBook start");
			lock(mGroupOneLock)
			{
				// The end line is logged before the lookup runs, inside the lock.
				DebugLogger.SLogLine(this, 1, "getPhoneBook end");
				// The phonebook is reached through SiPassData rather than this, so the lookup uses
				// whichever instance is currently shared.
				return(SiPassData.mAPhonebookDSRef.GetPhoneBook(iCountryISOCode, iRegionISOCode, iEscapedCityName));
			}
		}
		protected	DataTable	getPhoneBookWithAreaCode(string iCountryISOCode, string iRegionISOCode, string iAreaCode)
		{
			DebugLogger.SLogLine(this, 1, "getPhoneBookWithAreaCode start");
			lock(mGroupOneLock)
			{
				DebugLogger.SLogLine(this, 1, "getPhoneBookWithAreaCode end");
				return(SiPassData.mAPhonebookDSRef.GetPhoneBookWithAreaCode(iCountryISOCode, iRegionISOCode, iAreaCode));
			}
		}
		protected	DataTable	getSSID(string iSSID)
		{
			lock(mGroupOneLock)
			{
				// A table for the SSID is returned, and getssid throws its result away.
				return(SiPassData.mSSIDDSRef.GetSSID(iSSID));
			}
		}
		protected	DataRow	getPersonalWifiSSID(string iSSID)
		{
			lock(mGroupOneLock)
			{
				// The personal WiFi set is read under mGroupOneLock here, though its own create
				// and load steps run outside any lock.
				return(SiPassData.mPersonalWiFiDSRef.GetPersonalWiFiSSID(iSSID));
			}
		}

        public static bool DoesPersonalWiFiNameExist(string strssid)
        {
            // The personal WiFi helpers from here on delegate straight to the set, without a lock.
            bool status=SiPassData.mPersonalWiFiDSRef.DoesPersonalWiFiNameExist(strssid);
            return (status);
        }
        public static bool DeletePersonalWiFi(string iName)
        {
            // DeleteByName's result is passed through as the return value.
            bool status=SiPassData.mPersonalWiFiDSRef.DeleteByName(iName);
            return (status);
        }
        public static DataTable GetAllPersonalWiFiData(string iName)
        {
            // iName is passed through to the set's GetDataTable.
            DataTable data=SiPassData.mPersonalWiFiDSRef.GetDataTable(iName);
            return (data);
        }
        public static void ClearPersonalWifi()
        {
            SiPassData.mPersonalWiFiDSRef.Clear();
        }
        public static void SavePersonalWifiDetails()
        {
            // This writes the personal WiFi set through its own Save.
            SiPassData.mPersonalWiFiDSRef.Save();
        }
        
        public static DataRow getBookMarkDetails(string StrSsid)
        {
            // The bookmark and history lookups by name take no lock.
            DataRow data = SiPassData.mBookmarkDSRef.GetBookMarkByName(StrSsid);
            return (data);
        }

        public static DataRow getHistoryDetails(string Strssid)
        {
            DataRow data = SiPassData.mHistoryDSRef.GetHistoryByName(Strssid);
            return (data);
        }

        public static bool updateBookmark(DataRow tRow,string strssid)
        {
            // The row and SSID go to the bookmark set, and its flag is returned as is.
            bool flag = SiPassData.mBookmarkDSRef.updateBookmark(tRow, strssid);
            return(flag);
        }

#endregion
#endregion
	}
}
