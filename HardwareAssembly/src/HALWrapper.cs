/*
 * Wraps the device's hardware layer behind one process-wide instance: each static entry point
 * forwards to a protected instance method on SHALWrapper, which SMakeInstance sets. The instance
 * owns helpers for general adapter queries, wireless interfaces and dial-up modems, plus a test
 * stub that, when active, answers many queries with canned data and skips real hardware. The
 * dial-up and wireless paths share mCurrentConnectDevice: connect methods set it, while hang-up,
 * disassociate and hardware enumeration clear it. Wireless scans can be handed to a background
 * worker or run inline, and their tables wait in a queue until GetSniffResult takes one. A
 * successful dial-up also writes connection manager registry entries, which hangUp can remove
 * again.
 */
using System;
using System.Collections;
using System.Data;
using System.Net;
using System.Threading;
using Microsoft.Win32;

using soldeTec;
using taltaFen;

using SQMAssembly ;
using VeltaLio ;

using WirelessAssembly;

namespace HardwareAssembly {
  /// <summary>
  /// Instance state is reached through the static SHALWrapper field, and every static member that
  /// uses it, except GetSniffResult, reads it without a null check. SMakeInstance must therefore
  /// run before any of them.
  /// </summary>
  public class HALWrapper : BaseAssemblyWrapper {

    public delegate void HardwareChangeEventHandler(object sender, string arg);

    /// <summary>
    /// Assigned only by SMakeInstance, after construction has succeeded; a second call replaces the
    /// earlier instance.
    /// </summary>
    public static HALWrapper SHALWrapper ;

    /// <summary>
    /// A failure in the constructor is rethrown as AppExceptions with the original exception
    /// attached. In that case neither the static GUID nor SHALWrapper is changed, so an earlier
    /// instance stays in place.
    /// </summary>
    public static HALWrapper SMakeInstance(String iBaseDir){
      HALWrapper lHALWrapper ;
      try{
        lHALWrapper = new HALWrapper(iBaseDir) ;
      } catch ( Exception lcEx ){
        throw new AppExceptions( "jalsaLor3App",
                                "Failed to make HAL Object",
                                lcEx ) ;
      }
      ms_mivaRen_CM_GUID = AppHelpers.GetAppGUID() ;
      SHALWrapper = lHALWrapper ;
      return lHALWrapper;
    }

    /// <summary>
    /// When IsStubbed reports true, modem, wireless and SSID filter queries return the stub's
    /// answers, and the dial-up, hang-up and connect paths stay away from the real hardware.
    /// </summary>
    private HALTestStub mHALTestStub;
    private GeneralHardware mGeneralHardware;
    /// <summary>
    /// Name of the modem or wireless adapter behind the live connection, or null when there is
    /// none. Enumeration resets it to null when that name is no longer among the detected devices.
    /// </summary>
    private String mCurrentConnectDevice;
    private HALThread mWorkerThread;
    private Wireless mWireless;
    private bool mbSSIDFilter;
    /// <summary>
    /// Cached result of the last wirelessAdapters call. isWireless returns it without enumerating,
    /// so it stays false until adapters have been listed.
    /// </summary>
    private bool mbIsWireless;
    /// <summary>
    /// Adapter used for SSID scans, connects and SQM reports. wirelessAdapters keeps it while it is
    /// still listed, switches to the first adapter otherwise, and sets it to null when there is
    /// none.
    /// </summary>
    private String mWirelessDeviceName;
    /// <summary>
    /// Holds scan tables produced by sniff until getSniffResult takes the oldest one and clears the
    /// rest.
    /// </summary>
    private Queue mSniffQueue;
    /// <summary>
    /// RSSI text copied from the row of the last wireless connect attempt, reported later by
    /// getWirelessSQM.
    /// </summary>
    private String mSignalStrength;
    private DialUpAssembly.DialUp mDialUp;
    /// <summary>
    /// Set by getModems: true only when filtering left at least one modem row.
    /// </summary>
    private bool mbIsModem;
    /// <summary>
    /// Handle returned by Dial; IntPtr.Zero means no dial-up connection is held. hangUp resets it
    /// to zero after closing the line.
    /// </summary>
    private IntPtr mModemConnectionHandle;
    private static String ms_mivaRen_CM_GUID;
    /// <summary>
    /// Receives the DestId that addConnectionManagerSettings reads from a matching provider subkey
    /// before overwriting it.
    /// </summary>
    private String mProviderNullCorp;

    #region Construction / Destruction

    /// <summary>
    /// Creates the helpers, starts the worker thread at below-normal priority, then resets each
    /// helper's debug log by deleting it and starting a new one.
    /// </summary>
    public HALWrapper( String iBaseDir ) {
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start constructor" ) ;
      
      mCurrentConnectDevice = null;
      mbSSIDFilter = true ;
      mProviderNullCorp = "";

      mGeneralHardware = new GeneralHardware();
      mWireless = new Wireless();
      mDialUp = new DialUpAssembly.DialUp();
      mHALTestStub = new HALTestStub( iBaseDir );
      mSniffQueue = new Queue();
      mWorkerThread = new HALThread();

      mWorkerThread.StartThread( System.Threading.ThreadPriority.BelowNormal );
      mGeneralHardware.DeleteDebugLogFile();
      mGeneralHardware.StartDebugLog();
      mWireless.DeleteDebugLogFile();
      mWireless.StartDebugLog();
      mDialUp.DeleteDebugLogFile();
      mDialUp.StartDebugLog();

      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End constructor" ) ;
    }

    /// <summary>
    /// Runs on the finalizer thread. It closes the three helper debug logs before dropping any
    /// dial-up line.
    /// </summary>
    ~HALWrapper() {
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start destructor" ) ;
      mGeneralHardware.EndDebugLog();
      mWireless.EndDebugLog();
      mDialUp.EndDebugLog();
      // The finalizer hangs up this object's own connection, and also removes the connection
      // manager entry.
      hangUp( true );
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End destructor" ) ;
    }

    #endregion

    #region Thread methods
    #region Sniff Thread
    public static void DoSniff(NotifyCompletion iNotify) {
      SHALWrapper.doSniff( iNotify ) ;
    }

    /// <summary>
    /// Either scans right away on the caller's thread or queues the scan for the worker. In both
    /// cases the table lands in mSniffQueue, and GetSniffResult reads it from there.
    /// </summary>
    protected void doSniff(NotifyCompletion iNotify) {
      // if the notifier is null we are running in the foreground, just run
      // the thread method
      if ( null == iNotify ) {
        sniff();
      } else {
        // The worker receives the action name and the notifier, and this method returns at once.
        // "sniff" is also the one name that doAction handles.
        mWorkerThread.SetAction("sniff", iNotify);
      }
      return;
    }
    #endregion

    #region Thread Manager
    public static bool DoAction(String iAction) {
      return SHALWrapper.doAction( iAction ) ;
    }

    /// <summary>
    /// Runs an action by name. Only "sniff" is recognised; any other name does nothing and returns
    /// false. A null name throws in the first log call, because ToString is called on it.
    /// </summary>
    protected bool doAction( String iAction ){
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "DoAction start:"+iAction.ToString() ) ;
      bool lbReturn = false;
      switch (iAction) {
        case "sniff":
          lbReturn = sniff();
          break;
      }
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "DoAction end:"+iAction.ToString() ) ;
      return lbReturn ;
    }
    #endregion
    #endregion

    public static void EnumerateWifiHardware() {
      SHALWrapper.enumerateWifiHardware();
    }
    /// <summary>
    /// Re-scans the wireless adapters, which also refreshes mbIsWireless and mWirelessDeviceName,
    /// then forgets the current connection device if its name is not listed. A null adapter array
    /// counts as not found. Modems are not checked here, so the name of a current dial-up device is
    /// always cleared by this method.
    /// </summary>
    protected void enumerateWifiHardware() {
      bool bFound = false;

      String[] wireAdapters = WirelessAdapters();
      if (mCurrentConnectDevice != null) {
        if (wireAdapters != null) {
          foreach (String adapter in wireAdapters) {
            if (adapter == mCurrentConnectDevice) {
              bFound = true;
              break;
            }
          }
        }
        if (!bFound) {
          mCurrentConnectDevice = null;
        }
      }
      AppStatus.SSetAppState( EAppStates.AS_HARDWARE_ENUMERATED);
    }

    public static void EnumerateHardware() {
      SHALWrapper.enumerateHardware();
    }

/// <summary>
/// This Functions Enumerates all the network devices present in the PPC.
/// The Devices are then features for selection of a device. The List of
/// devices are obtained from the GeneralHardware.
/// </summary>
    protected void enumerateHardware() {
      bool bFound = false;

      // Both lists are fetched up front. These calls also refresh mbIsModem, mbIsWireless and the
      // selected wireless adapter as side effects.
      String[] wireAdapters = WirelessAdapters();
      BaseDataTable modems = GetModems();
      if (mCurrentConnectDevice != null) {
        DataRow[] rows = new DataRow[0] ;
        if ( null != modems ) {
          // Single quotes are doubled so the name stays one literal in the filter expression. For
          // example, the name AB'C becomes ModemName = 'AB''C'.
          rows = modems.Select( "ModemName = '" + mCurrentConnectDevice.Replace( "'", "''" ) + "'" );
        }
        if (rows.Length > 0) {
          bFound = true;
        } else if (wireAdapters != null) {
          foreach (String adapter in wireAdapters) {
            if (adapter == mCurrentConnectDevice) {
              bFound = true;
              break;
            }
          }
        }
        if (!bFound) {
          mCurrentConnectDevice = null;
        }
      }
      AppStatus.SSetAppState(EAppStates.AS_HARDWARE_ENUMERATED);
    }

    public static String CurrentConnectDevice(){
      return SHALWrapper.currentConnectDevice() ;
    }

    protected String currentConnectDevice(){
      return mCurrentConnectDevice ;
    }

/// <summary>
/// This function checks whether the registry entries for the connection manager provider are present.
/// </summary>
    public static bool QueryConnectionManagerKeys() {
        // Opens the key read-only and closes it at once. Only the existence of the key counts; its
        // values are not read.
        bool bPresent = true;
        RegistryKey jalsaLor3ProviderKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\ConnMgr\\Providers\\{7C4B7A38-5FF7-4bc1-80F6-5DA7870BB1AA}\\Connections\\mivaRen");
        if (jalsaLor3ProviderKey == null) {
            bPresent = false;
        } else {
            jalsaLor3ProviderKey.Close();
        }
        return bPresent;
    }

/// <summary>
/// This function adds the registry entries for the connection manager provider.
/// </summary>
    protected void addConnectionManagerSettings(){
      // connection manager provider key
      try {
          // CreateSubKey opens the key when it already exists, so repeated calls overwrite the
          // same values instead of failing.
          RegistryKey connMgrProvider = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\ConnMgr\\Providers\\{7C4B7A38-5FF7-4bc1-80F6-5DA7870BB1AA}\\Connections");
          connMgrProvider = connMgrProvider.CreateSubKey("mivaRen");

          connMgrProvider.SetValue("RequirePW", 1);
          connMgrProvider.SetValue("Enabled", 1);
          connMgrProvider.SetValue("EntryType", 0);
          connMgrProvider.SetValue("DestID", "{ADB0B001-10B5-3F39-27C6-9742E785FCD4}");
          connMgrProvider.Close();
      } catch( Exception ex ) {
          DebugLogger.SLogError(this, (uint)DebugLogger.LogTarget.ERROR_HAL, "add Providers regKey threw exception: " + ex.Message ) ;
      }
      try {
          // change provider key
          RegistryKey provider = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\ConnMgr\\Providers\\{EF097F4C-DC4B-4C98-8FF6-AEF805DC0E8E}");
          // Every subkey whose name begins with null-corp- is pointed at the new destination. With
          // several matches, mProviderNullCorp ends up holding the DestId read from the last one
          // processed, or null when that value is missing or not a string.
          String[] subKeys = provider.GetSubKeyNames();
          foreach (String subKey in subKeys) {
              if (subKey.StartsWith("null-corp-")) {
                  RegistryKey key = provider.CreateSubKey(subKey);
                  mProviderNullCorp = key.GetValue("DestId") as String;
                  // Points the matching provider connections at the same destination as the mivaRen
                  // entry added above.
                  key.SetValue("DestId", "{ADB0B001-10B5-3F39-27C6-9742E785FCD4}");
                  key.Close();
              }
          }
          provider.Close();
      } catch (Exception ex) {
          DebugLogger.SLogError(this, (uint)DebugLogger.LogTarget.ERROR_HAL, "change provider regKey threw exception: " + ex.Message);
      }
    }

/// <summary>
/// This function disables the connection manager settings
/// </summary>
    protected void disableConnectionManagerSettings(){
      // Only the mivaRen connection entry is deleted; the DestId values changed by
      // addConnectionManagerSettings are left as they are. If the entry is absent, the exception
      // from DeleteSubKey is caught and only logged.
      try{
        Registry.LocalMachine.DeleteSubKey( "SOFTWARE\\Microsoft\\ConnMgr\\Providers\\{7C4B7A38-5FF7-4bc1-80F6-5DA7870BB1AA}\\Connections\\mivaRen" );
      } catch( Exception ex ){
        DebugLogger.SLogError( this, (uint)DebugLogger.LogTarget.ERROR_HAL, "disable mivaRen provider threw exception: " + ex.Message ) ;
      }
    }

    // -----------------------------------------------
    // Network Adapters
    // -----------------------------------------------

    #region Network Adapters
    /// <summary>
    /// Get the list of network adapters available on the device.  This will not include the Serial devices (i.e. modems).
    /// </summary>
    /// <returns>
    /// A data table containing the list of network adapaters
    /// </returns>
    public BaseDataTable GetNetworkAdapters() {
      // Forces a fresh enumeration before reading the adapter table. This is an instance method,
      // so callers need the wrapper object rather than the static API.
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start GetNetworkAdapters" ) ;
      mGeneralHardware.EnumerateNetworkAdapters();
      BaseDataTable adapters = mGeneralHardware.GetAdapters() ;
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start GetNetworkAdapters" ) ;
      return adapters;
    }
    #endregion

    #region dialup
    /// <summary>
    /// Determine if there is at least one available modem.
    /// </summary>
    public static bool IsModem() {
      return SHALWrapper.isModem() ;
    }

    /// <summary>
    /// Does not enumerate anything. It returns the flag left by the last getModems call, so it
    /// reads false until modems have been listed. Stub mode returns the stub's answer instead.
    /// </summary>
    protected bool isModem(){
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.VERBOSE_HAL, "Start isModem" ) ;
      if ( mHALTestStub.IsStubbed() ) {
        return mHALTestStub.IsModem();
      }
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.VERBOSE_HAL, "End isModem" ) ;

      return mbIsModem;
    }

    public static BaseDataTable GetModems() {
      return SHALWrapper.getModems() ;
    }

    /// <summary>
    /// mbIsModem is cleared before enumerating, so a null or empty result leaves it false; it
    /// becomes true only when filtering keeps at least one row. Stub mode returns the stub table
    /// and leaves the flag untouched.
    /// </summary>
    protected BaseDataTable getModems() {
      DebugLogger.SLogLine(this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start getModems");
      if (mHALTestStub.IsStubbed()) {
        return mHALTestStub.GetModems();
      }
      mbIsModem = false;
      BaseDataTable modemList = mDialUp.EnumModems();
      if ( null != modemList ) {
        modemList = FilterModems( modemList );
      }
      if ((modemList != null) && (modemList.Rows.Count > 0)) {
          mbIsModem = true;
      }
      DebugLogger.SLogLine(this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End getModems");
      return modemList;
    }

    /// <summary>
    /// Builds a table with the same columns and passes on only rows whose ModemType is exactly
    /// "modem". Names starting with Bluetooth are dropped when Bluetooth is not available. For
    /// example, with no Bluetooth, the rows Bluetooth A/modem, Card B/modem and Card C/gsm leave
    /// only Card B. ImportRowUnique is given ModemName as its key column.
    /// </summary>
    protected BaseDataTable FilterModems(BaseDataTable modemTable) {
      DebugLogger.SLogLine(this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start FilterModems");
      BaseDataTable newTable = modemTable.Clone();
      bool removeBluetooth = !mGeneralHardware.IsBluetoothAvailable();
      if (modemTable.Rows.Count > 0) {
        for (int i = 0; i < modemTable.Rows.Count; i++) {
          string modemName = (string)modemTable.Rows[i]["ModemName"];

          // If we are removing Bluetooth and this is a bluetooth modem just loop
          // instead of importing the row.  All other rows will be imported below.
          if ((removeBluetooth) && (modemName.StartsWith("Bluetooth"))) {
            continue;
          }

          if ((String)modemTable.Rows[i]["ModemType"] == "modem") {
            newTable.ImportRowUnique(modemTable.Rows[i], "ModemName");
          }
        }
        newTable.AcceptChanges();
      }
      DebugLogger.SLogLine(this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End FilterModems");
      return newTable;
    }

    /// <summary>
    /// Re-enumerates modems on every call and compares names exactly. Only modems are searched, not
    /// wireless adapters.
    /// </summary>
    protected bool isDevicePresent( string deviceName ){
      bool bFound = false;
      BaseDataTable modems = getModems() ;
      foreach ( DataRow row in modems.Rows ){
        if ( (String)row["ModemName"] == deviceName ){
          bFound = true ;
          break ;
        }
      }
      return bFound;
    }

    public static void ConnectViaDialUp(DataRow iRow) {
      try {
        SHALWrapper.connectViaDialUp( iRow );
      }catch( Exception iEx ){
        throw iEx ;
      }
    }

    /// <summary>
    /// Dials the candidate in iRow, retrying it up to RedialAttempts + 1 times, and then moves on
    /// to the next candidate from sydeTixData.MoveSmartRowToCurrent until one connects or none
    /// remain. AbortConnect.Abort is checked before starting, before each candidate and before each
    /// attempt. On success it records the device, writes the connection manager settings and
    /// reports SQM data. On failure it publishes an error and a failure code, then throws.
    /// </summary>
    protected void connectViaDialUp(DataRow iRow ){
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start connectViaDialUp" ) ;
      if( true == AbortConnect.Abort ){
        DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.INFO_HAL, "Cancel connect request by user [-do- connectViaDialUp]" ) ;
        throw new AppExceptions( "Cancel connect request by user") ;
      }
      // Stub mode refuses to dial, using the same message as the leftover-handle case below.
      if ( mHALTestStub.IsStubbed() ){
        throw new AppExceptions( "Initialization failed" );
      }
      string debugStr = "";
      // A non-zero handle means an earlier dial-up connection is still up. That connection is hung
      // up, its connection manager entry is removed, and this request fails instead of dialing
      // again.
      if (mModemConnectionHandle != IntPtr.Zero) {
        HangUp(true);
        throw new AppExceptions( "Initialization failed" );
      }
      String UserName = sydeTixData.GetFullUserName( "full" ) ;
      String UserPassword = sydeTixData.GetUserPrefValue("UserPassword", "" ) ;
      String Timeout = sydeTixData.GetConfigValue( "DialTimeout" );
      // Convert.ToInt32 returns 0 for a null setting and throws on text that is not a number.
      int RedialAttempts = Convert.ToInt32( sydeTixData.GetConfigValue( "RedialAttempts" ) );
      // The setting counts redials after the first try: a value of 2 gives 3 attempts per
      // candidate, and 0 still gives one.
      RedialAttempts++ ;
      bool resultSuccess = false ;
      int RASErrorCode = 0;

      do {
        if ( true == AbortConnect.Abort ){
          DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.INFO_HAL, "Cancel connect request by user [-do- connectViaDialUp]" ) ;
          break ;
        }
        DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.INFO_HAL, "Dialing " + iRow["DialStringAssembled"] ) ;
        // Reset for each candidate, so a fatal error on one candidate does not stop the next.
        bool notAllowedError = false;
        for ( int i = 0; i < RedialAttempts; i++) {
          if ( true == AbortConnect.Abort ){
            DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.INFO_HAL, "Cancel connect request by user [-for- connectViaDialUp]" ) ;
            break ;
          }
          // The row's device type selects which saved modem name and type are written into the row
          // before each attempt; the row is changed in place. An unknown type throws at once and
          // ends all dialing.
          switch ((String)iRow["IsGSMPHSorModem"] ) {
            case "GSM":
              iRow["ModemName"] = sydeTixData.GetUserPrefValue("DialConnectionSettings.GSM.ModemName", "" ) ;
              iRow["ModemType"] = sydeTixData.GetUserPrefValue("DialConnectionSettings.GSM.ModemType", "" ) ;
              break;
            case "PHS":
              iRow["ModemName"] = sydeTixData.GetUserPrefValue("DialConnectionSettings.PHS.ModemName", "" ) ;
              iRow["ModemType"] = sydeTixData.GetUserPrefValue("DialConnectionSettings.PHS.ModemType", "" ) ;
              break;
            case "MODEM":
              iRow["ModemName"] = sydeTixData.GetUserPrefValue("DialConnectionSettings.Modem.ModemName", "" ) ;
              iRow["ModemType"] = sydeTixData.GetUserPrefValue("DialConnectionSettings.Modem.ModemType", "" ) ;
              break;
            default:
              throw new AppExceptions("Illegal attempt to dial using unknown device type");
          }
          mModemConnectionHandle = mDialUp.Dial(iRow, UserName, UserPassword, Timeout);
          if (mModemConnectionHandle == IntPtr.Zero) {
            DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.INFO_HAL, "Dial attempt " + i + " failed (0)");
          } else {
            DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.INFO_HAL, "Dial attempt " + i + " succeeded" );
            resultSuccess = true;
            mCurrentConnectDevice = iRow["ModemName"] as String;
            break;
          }
          // A null RAS error ends the retries for this candidate; otherwise the code decides
          // whether to retry.
          object val = mDialUp.GetRASError();
          if (val == null) {
            notAllowedError = true;
            break;
          }
          RASErrorCode = (int)val;
          // redial on these errors, stop on any other
          switch( RASErrorCode ){
            // Code 0 is in the retry list, so a failed dial that reports no error is retried.
            case 0:
            case 600:
            case 616:
            case 617:
            case 618:
            case 619:
            case 629:
            case 634:
            case 638:
            case 643:
            case 644:
            case 646:
            case 647:
            case 648:
            case 649:
            case 650:
            case 676:
            case 677:
            case 678:
            case 679:
            case 691:
            case 708:
            case 709:
            case 712:
            case 715:
            case 716:
            case 717:
            case 718:
            case 719:
            case 721:
            case 723:
            case 732:
            case 733:
            case 734:
            case 735:
            case 736:
            case 737:
            case 738:
            case 742:
            case 743:
              notAllowedError = false;
              break;
            default:
              notAllowedError = true;
              break;
          }
          // Breaking here leaves only the attempt loop; the outer loop still moves on to the next
          // candidate.
          if (notAllowedError ) {
            break;
          }
        }

        // the modem did not dial ...
        if (!resultSuccess && !AbortConnect.Abort ) {
          // iRow becomes the next candidate, or null when none remain, and null ends the outer
          // loop. If an abort was raised, iRow is kept and the abort check at the top of the loop
          // exits.
          iRow = sydeTixData.MoveSmartRowToCurrent() ;
          // go to the next candidate
          if (null != iRow) {
            AppStatus.SSetAppState( EAppStates.AS_DIAL_NEXT_CANDIDATE_POP);
          }
        }
        // and continue if we have listed a new row
      } while (!resultSuccess && iRow != null);

      if (resultSuccess) {
        // An abort raised after a successful dial drops the line without touching the registry,
        // since no entries have been added yet at this point.
        if (AbortConnect.Abort){
          HangUp(false);
          throw new AppExceptions( "Aborted operation" );
        }
        // Connection manager entries are written only after a confirmed connection that was not
        // aborted.
        addConnectionManagerSettings();
        // Only the first row of the SQM table is reported, under the modem name written into the
        // candidate row that connected.
        object sqmContainer = mDialUp.GetSQM(mModemConnectionHandle);
        if(sqmContainer!=null) {
          BaseDataTable sqmdynamic = (BaseDataTable)sqmContainer;
          if (sqmdynamic.Rows.Count > 0) {
            SQM.SetSQMDynamicDialupData(iRow["ModemName"]  as string,
                                                           sqmdynamic.Rows[0]["softwareCompression"] as string,
                                                           sqmdynamic.Rows[0]["PPPLCPExtensions"]    as string,
                                                           sqmdynamic.Rows[0]["serverIP"]            as string,
                                                           sqmdynamic.Rows[0]["clientIP"]            as string,
                                                           sqmdynamic.Rows[0]["baudRate"]            as string);
          }
        }else{
          DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.ERROR_HAL, "failed to get SQM dynamic dialup data (1)" ) ;
        }
      } else {
        // RASErrorCode holds the code from the last attempt that reported one. Codes below 600
        // skip the user message but still set FailureCode. For 691, the message is the text of the
        // 00004.RASAccountError resource followed by 691.
        if (RASErrorCode >= 600 ) {
          String errStr = MapRasErrorToGeneralErrorString(RASErrorCode);
          if ( debugStr == "" ) {
            debugStr = ResWrapper.GetString(errStr) + RASErrorCode;
          }
          AppStatus.SSetApplicationError(debugStr);
        }
        ConnectionFailureReason.FailureCode =  RASErrorCode;
        throw new AppExceptions("Dialup failure");
      }
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End connectViaDialUp" ) ;
    }

    /// <summary>
    /// Groups RAS codes into resource keys. For example, 678 maps to E0004.RASPhoneNumberError, and
    /// any code not listed, such as 600, falls back to E0004.RASGeneralError.
    /// </summary>
    protected String MapRasErrorToGeneralErrorString(int error) {
      String errStr = "E0004.RASGeneralError" ;
      switch (error) {
        case 621 :
        case 622 :
        case 623 :
        case 624 :
        case 625 :
        case 626 :
        case 627 :
        case 644 :
        case 645 :
        case 646 :
        case 647 :
        case 648 :
        case 649 :
        case 691 :
        case 708 :
        case 739 :
          errStr = "00004.RASAccountError";
          break;
        case 676 :
        case 680 :
        case 681 :
        case 715 :
          errStr = "E0004.RASLineError";
          break;
        case 677 :
        case 678 :
        case 679 :
        case 723 :
        case 749 :
          errStr = "E0004.RASPhoneNumberError";
          break;
      }
      return errStr;
    }
    // This functiom disconnects the MODEM connection
    public static void HangUp( bool bDisableConnectionManagerSettings ){
      SHALWrapper.hangUp( bDisableConnectionManagerSettings ) ;
    }

    /// <summary>
    /// Stub mode returns before touching the handle or the device name. Otherwise the line is
    /// closed only when a handle is held, and the registry entry is removed only in that case and
    /// when requested. mCurrentConnectDevice is cleared either way, even when the current
    /// connection is wireless.
    /// </summary>
    protected void hangUp( bool bDisableConnectionManagerSettings ){
      // test stub
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start hangUp" ) ;
      if (mHALTestStub.IsStubbed()){
        return;
      }
      if (mModemConnectionHandle != IntPtr.Zero) {
        // hangup
        mDialUp.HangUp(mModemConnectionHandle );
        mModemConnectionHandle = IntPtr.Zero ;
        if ( bDisableConnectionManagerSettings ){
          disableConnectionManagerSettings();
        }
      }
      mCurrentConnectDevice = null;
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End hangUp" ) ;
    }

    #endregion

    // -----------------------------------------------
    // Wireless
    // -----------------------------------------------

    #region Wireless Networks
    /// <summary>
    /// Determine if there are any available wireless network cards.
    /// </summary>
    /// <returns>
    /// True if there is at least one available wireless network adapater.
    /// </returns>
    public static bool IsWireless() {
      return SHALWrapper.isWireless() ;
    }

    /// <summary>
    /// Returns the flag cached by wirelessAdapters; no enumeration happens here.
    /// </summary>
    protected bool isWireless() {
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start isWireless" ) ;
      if( mHALTestStub.IsStubbed() ){
        return SHALWrapper.mHALTestStub.IsWireless() ;
      }
      return mbIsWireless;
    }

    /// <summary>
    /// Specify the wireless network card to use for network connections.
    /// </summary>
    public static void SetWirelessAdapter(String adapterName ) {
      SHALWrapper.setWirelessAdapter( adapterName ) ;
    }
    /// <summary>
    /// The name is stored without checking that the adapter exists. The next wirelessAdapters call
    /// replaces it with the first listed adapter if it is absent.
    /// </summary>
    protected void setWirelessAdapter(String adapterName) {
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start setWirelessAdapter" ) ;
      mWirelessDeviceName = adapterName;
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End setWirelessAdapter" ) ;
    }

    /// <summary>
    /// Obtain the wireless adapter in use.
    /// </summary>
    /// <returns>
    /// The network name of the current wireless adapter.
    /// </returns>
    public static String GetWirelessAdapter() {
      return SHALWrapper.getWirelessAdapter() ;
    }
    protected String getWirelessAdapter(){
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "getWirelessAdapter" ) ;
      return mWirelessDeviceName;
    }

    /// <summary>
    /// Obtain the current (wireless) ssid (network availability).
    /// </summary>
    /// <returns>
    /// The current/active/in-use (wireless) SSID.
    /// </returns>
    public static string GetCurrentSSID() {
      return SHALWrapper.getCurrentSSID() ;
    }

    /// <summary>
    /// Asks the helper live for the selected adapter's SSID, passing mWirelessDeviceName unchanged
    /// even when it is null.
    /// </summary>
    protected String getCurrentSSID() {
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "getCurrentSSID" ) ;
      return mWireless.GetCurrentSSID(mWirelessDeviceName);
    }

    /// <summary>
    /// Get the list of wireless adapters present on the device.
    /// </summary>
    /// <returns>
    /// An array of Strings containing a list of wireless adapters
    /// </returns>
    public static String[] WirelessAdapters() {
      return SHALWrapper.wirelessAdapters() ;
    }

    /// <summary>
    /// Besides returning the list, keeps mbIsWireless and the selected adapter in step with it. For
    /// example, with adapters A and B and a saved name C, the selection becomes A; with no
    /// adapters, the name becomes null and the flag false.
    /// </summary>
    protected String[] wirelessAdapters() {
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start wirelessAdapters" ) ;
      String[] adapters = mWireless.EnumWirelessInterfaces();

      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.INFO_HAL, "Wireless adapter count = " + adapters.Length ) ;
      if (adapters.Length > 0) {
        mbIsWireless = true;
        bool found = false;
        foreach (String name in adapters) {
          if (mWirelessDeviceName == name) {
            found = true;
          }
        }
        if (!found) {
          // Set mWirelessDeviceName to the first available adapter
          mWirelessDeviceName = adapters[0];
        }
      } else {
        mWirelessDeviceName = null;
        mbIsWireless = false;
      }
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End wirelessAdapters" ) ;
      return adapters;
    }

    /// <summary>
    /// Get the IP Address.
    /// </summary>
    /// <returns>
    /// An IP Address
    /// </returns>
    public static string GetIPAddress(string adapterName) {
      return SHALWrapper.getIPAddress( adapterName ) ;
    }

    /// <summary>
    /// A null adapter name returns an empty string without asking the hardware.
    /// </summary>
    protected String getIPAddress(String adapterName) {
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start getIPAddress" ) ;
      String address = "";
      if (adapterName != null) {
        address = mGeneralHardware.GetIpAddress( adapterName ) ;
      }
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End getIPAddress" ) ;
      return address ;
    }

    public static MACAddress GetMACAddress(String adapterName) {
      return SHALWrapper.getMACAddress( adapterName ) ;
    }

    /// <summary>
    /// A null adapter name returns null without asking the hardware.
    /// </summary>
    protected MACAddress getMACAddress( String adapterName ) {
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start getMACAddress" ) ;
      MACAddress asMACAddress = null;
      if (adapterName != null) {
        asMACAddress = mGeneralHardware.GetMacAddress(adapterName);
      }
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End getMACAddress" ) ;
      return asMACAddress;
    }

    /// <summary>
    /// Get the wireless network list and queue it for GetSniffResult.
    /// </summary>
    /// <returns>
    /// True if a list of wireless networks was queued
    /// </returns>
    protected bool sniff() {
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start getWirelessNetworks" ) ;

      // Stub mode always queues the stub's network table and reports success.
      if (mHALTestStub.IsStubbed()) {
        mSniffQueue.Enqueue(mHALTestStub.GetWirelessNetworks());
        return true;
      }
      BaseDataTable networks = null;
      // Without a selected adapter nothing is queued and false is returned, so the caller gets no
      // new result.
      if (mWirelessDeviceName == null) {
        return false;
      }
      networks = mWireless.GetSSIDList(mWirelessDeviceName);
      if ( null == networks ) {
        return false;
      }
      // The raw list is queued unfiltered; callers read it through GetSniffResult.
      mSniffQueue.Enqueue(networks);
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End getWirelessNetworks" ) ;
      return true;
    }

    /// <summary>
    /// Returns null before SMakeInstance has run instead of failing.
    /// </summary>
    public static BaseDataTable GetSniffResult() {
      if ( null == SHALWrapper ) {
        return null;
      }
      return SHALWrapper.getSniffResult() ;
    }

    protected BaseDataTable getSniffResult() {
      // get the sniff table from the queue
      BaseDataTable sniffTable = null;
      // Takes the oldest queued table and discards anything queued after it, so several scans
      // between reads yield only the first.
      if (mSniffQueue.Count > 0) {
        sniffTable = mSniffQueue.Dequeue() as BaseDataTable;
        mSniffQueue.Clear();
      }
      return sniffTable;
    }

    /// <summary>
    /// Walks the rows that Sort returns for RSSI ASC and skips rows with an empty SSID or an
    /// InfrastructureMode of "0". Each kept row is marked IsSydeTix Y when sydeTixData.IsSSIDKnown
    /// accepts its SSID, and N otherwise; the mark is written on the input rows themselves. The
    /// rows are passed to ImportRowUnique with SSID as the key, then re-sorted by IsSydeTix DESC,
    /// so Y rows come before N rows.
    /// </summary>
    protected BaseDataTable FilterSSIDList(BaseDataTable ssids) {
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start FilterSSIDList" ) ;
      BaseDataTable newTable = ssids.Clone();
      BaseDataTable sortedTable = ssids.Clone();
      if (ssids != null) {
        DataRow[] rows = ssids.Sort("RSSI ASC");
        for (int i = 0; i < rows.Length ; i++ ) {
          if ((String)rows[i]["SSID"] != "" &&
              (String)rows[i]["InfrastructureMode"] != "0") {
            if (sydeTixData.IsSSIDKnown((String)rows[i]["SSID"])) {
              rows[i]["IsSydeTix"] = "Y";
            } else {
              rows[i]["IsSydeTix"] = "N";
            }
            newTable.ImportRowUnique(rows[i], "SSID" );
          }
        }
        newTable.AcceptChanges();
        sortedTable.ImportFromDataRows(newTable.Sort("IsSydeTix DESC"));
        sortedTable.AcceptChanges();
      }
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End FilterSSIDList" ) ;
      return sortedTable;
    }

    public static void UnreliableConnectToWireless(DataRow row) {
      SHALWrapper.unreliableConnectToWireless(row) ;
    }

    /// <summary>
    /// Stamps the row with the selected adapter and sets mCurrentConnectDevice, then connects
    /// without checking any result or throwing. Stub mode does nothing at all.
    /// </summary>
    protected void unreliableConnectToWireless(DataRow row){
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start UnreliableConnectToWireless" ) ;
      if (!mHALTestStub.IsStubbed()) {
        row["DeviceName"] = mWirelessDeviceName;
        mCurrentConnectDevice = mWirelessDeviceName;
        mWireless.UnreliableConnect(row);
      }
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End UnreliableConnectToWireless" ) ;
    }

    /// <summary>
    /// Connect to the wireless network.  It is assumed that this network
    /// is in the wireless network list obtained earlier.
    /// </summary>
    /// <param name="row">A data table row describing the wireless network</param>
    public static void ConnectToWirelessNetwork(DataRow row) {
      SHALWrapper.connectToWirelessNetwork( row ) ;
    }

    /// <summary>
    /// mCurrentConnectDevice and mSignalStrength are set before the connect attempt and are not
    /// reset if it fails. Stub mode only records the SSID in the stub.
    /// </summary>
    protected void connectToWirelessNetwork(DataRow row) {
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start connectToWirelessNetwork" ) ;

      if (mHALTestStub.IsStubbed()) {
        mHALTestStub.SetWirelessNetwork(row["SSID"] as String);
      } else {
        row["DeviceName"] = mWirelessDeviceName;
        mCurrentConnectDevice = mWirelessDeviceName;
        mSignalStrength = row["RSSI"] as String;
        bool connectResult = mWireless.Connect(row);
        // Make a test connection to make sure that it is a valid WEP enabled wifi association
        if (connectResult && (row["Privacy"] as String) == "0") {
          connectResult = ValidateWEPEnabledWifiAssociation();
        }
        // A failed association, or a failed test request, is reported to the caller as an
        // exception rather than a return value.
        if (!connectResult) {
          throw new AppExceptions("Connection failed");
        }
      }
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End connectToWirelessNetwork" ) ;
    }

    /// <summary>
    /// Sends one GET request to a fixed public web address and treats only 200 OK or 302 Found as
    /// success; any other status returns false.
    /// </summary>
    private bool ValidateWEPEnabledWifiAssociation() {
        HttpTransaction httpTransaction = new HttpTransaction();
        httpTransaction.SendGetRequest("http://www.google.com", 0, 0, null, false);
        HttpStatusCode httpResponse = httpTransaction.RecvResponse();
        if ((httpResponse != HttpStatusCode.OK) && (httpResponse != HttpStatusCode.Found) && (httpResponse != HttpStatusCode.Found)) {
            return false;
        }
        return true;
    }

    public static void Disassociate() {
      SHALWrapper.disassociate() ;
    }
    /// <summary>
    /// mCurrentConnectDevice is cleared even in stub mode and even when the current device is a
    /// modem.
    /// </summary>
    protected void disassociate() {
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start disassociate" ) ;
      if (!mHALTestStub.IsStubbed()) {
        mWireless.Disassociate(mWirelessDeviceName);
      }
      //Safe to clear this to null
      mCurrentConnectDevice = null;
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "End disassociate" ) ;
    }

    public static void GetWirelessSQM() {
      SHALWrapper.getWirelessSQM() ;
    }

    /// <summary>
    /// Reports the selected adapter's MAC and IP, read through the static wrappers, along with the
    /// RSSI saved by the last connect. Authentication is always sent as an empty string.
    /// </summary>
    protected void getWirelessSQM() {
      DebugLogger.SLogLine( this, (uint)DebugLogger.LogTarget.DEBUG_HAL, "Start getWirelessSQM" ) ;

      // get the mac address
      String macAddress = GetMACAddress( mWirelessDeviceName ).ToString();
      // get the authentication
      String authentication = "";
      // get the signal strength
      String signalStrength = mSignalStrength;
      // get the ip address
      String ipAddress = GetIPAddress( mWirelessDeviceName ) ;

      SQM.SetSQMDynamicWirelessData(mWirelessDeviceName, ipAddress, macAddress, authentication, signalStrength);
    }

    /// <summary>
    /// Stub mode reports the stub's setting. Otherwise it returns the flag, which is true from
    /// construction and changed only through the protected overload.
    /// </summary>
    public static bool SSIDFilter(){
      if( SHALWrapper.mHALTestStub.IsStubbed() ){
        return SHALWrapper.mHALTestStub.IsSSIDFilterOn() ;
      }
      return SHALWrapper.mbSSIDFilter ;
    }

    protected static void SSIDFilter( bool val ){
      SHALWrapper.mbSSIDFilter = val ;
    }

    /// <summary>
    /// These functions are used only for the tests
    /// </summary>
    public static bool IsWired() {
      // Outside stub mode each of these returns false, and && skips the stub query entirely.
      return (SHALWrapper.mHALTestStub.IsStubbed()) && (SHALWrapper.mHALTestStub.IsWired() );
    }
    public static bool IsISDN() {
      return (SHALWrapper.mHALTestStub.IsStubbed()) && (SHALWrapper.mHALTestStub.IsISDN() );
    }
    public static bool IsGSM() {
      return (SHALWrapper.mHALTestStub.IsStubbed()) && (SHALWrapper.mHALTestStub.IsGSM() );
    }
    public static bool IsPHS() {
      return (SHALWrapper.mHALTestStub.IsStubbed()) && (SHALWrapper.mHALTestStub.IsPHS() );
    }
    #endregion
  }
}
