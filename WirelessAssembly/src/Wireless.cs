/*
 * Wraps a native wireless adapter library through P/Invoke so managed callers can list adapters,
 * scan for networks, connect, disassociate and read signal quality. Each native call gets its
 * adapter name as a NUL-terminated char array, pinned with fixed for the length of the call, and
 * native buffers are read back through collection helpers that step through entries with MoveNext.
 * QueryInterface is the shared scan routine: it builds three tables (interface status, visible
 * networks, static SSIDs) that Connect, GetSSIDList and GetSQM then read. QueryInterface and
 * Connect poll the shared AbortConnect.Abort flag and return early when it is set. Native debug
 * logging is switched on by StartDebugLog and off by EndDebugLog.
 */
namespace WirelessAssembly
{
    #region imports
    using System;
    using System.Runtime.InteropServices;

    using System.Data;
    using System.IO;


    using VeltaLio;
    using taltaFen;
    #endregion

    //
    // the C++ wireless interface library returns numeric identifiers in unicode 
    // so we have to declare them as integers also! 
    //

    #region enums
    // maximum length definitions
    enum MAX_LENGTH : int
    {
        /// <summary>
        /// Size limits for native buffers, all given as plain int values.
        /// </summary>
        SSID_LIST = 32,
        SSID_NAME = 32,
        /// <summary>
        /// 0x80 is 128.
        /// </summary>
        INTERFACE_NAME = 0x80,
        WEP_KEY = 32
    }

    // authentication modes
    enum eAuthenticationMode : int
    {
        Ndis802_11AuthModeOpen,
        Ndis802_11AuthModeShared,
        Ndis802_11AuthModeAutoSwitch,
        Ndis802_11AuthModeWPA,
        Ndis802_11AuthModeWPAPSK,
        Ndis802_11AuthModeWPANone
    }

    //WZC control flags
    enum eCtlFlags : int
    {
        /// <summary>
        /// The mask covers the low three bits, 0x1 through 0x4; the other members are single bits
        /// above it and can be combined with it.
        /// </summary>
        INTFCTL_CM_MASK = 0x0007,
        INTFCTL_POLICY = 0x0800,
        INTFCTL_8021XSUPP = 0x1000,
        INTFCTL_OIDSSUPP = 0x2000,
        INTFCTL_FALLBACK = 0x4000,
        INTFCTL_ENABLED = 0x8000
    }

    // wireless network types
    enum eInfrastructureMode : int
    {
        Ndis802_11IBSS, // 1 to 1
        Ndis802_11Infrastructure, // wireless access point is present
        Ndis802_11AutoUnknown
    }

    // media state
    enum eMediaState : int
    {
        /// <summary>
        /// Unknown is set to -1, so Connected is 0 and Disconnected is 1.
        /// </summary>
        MediaStateUnknown = -1, //undefined state 
        MediaStateConnected, //On successful connection attempt WZC changes media state to connected 
        MediaStateDisconnected //On failed connection attempt WZC changes media state to disconnected 
    }

    // media types
    enum eMediaType : int
    {
        NdisMedium802_3,
        NdisMedium802_5,
        NdisMedium802_Wan,
        NdisMedium802_Dix,
        NdisMedium802_WirelessWan,
        NdisMedium802_Irda,
        NdisMedium802_Bpc,
        NdisMedium802_CoWan,
        NdisMedium802_1394
    }

    // physical media types
    enum ePhysicalMediaType : int
    {
        NdisPhysicalMediumWirelessLan, // FCC compliant Metricom Part 15.247
        NdisPhysicalMediumCableModem,
        NdisPhysicalMediumPhoneLine,
        NdisPhysicalMediumPowerLine,
        NdisPhysicalMediumDSL
    }

    // security states
    enum eWepStatus : int
    {
        Ndis802_11WEPEnabled, // aka encryption on
        Ndis802_11WEPDisabled, // aka encryption off
        Ndis802_11WEPKeyAbsent,
        Ndis802_11WEPNotSupported
    }
    #endregion


    /// <summary>
    /// Summary description for WirelessLib.
    /// </summary>
    public class Wireless
    {
        #region constants
        /// <summary>
        /// Status codes returned by the native calls. QueryInterface counts 0 as success. It treats
        /// 2 through 4 as a request to retry with the sizes written back, and counts every other
        /// value as a failed try.
        /// </summary>
        private const int WZC_STATUS_SUCCESS = 0;
        private const int WZC_STATUS_FAILURE = 1;
        /// <summary>
        /// The three buffer-too-small codes must stay consecutive, because QueryInterface tests
        /// them as the range 2..4.
        /// </summary>
        private const int WZC_STATUS_BUFFER_TOO_SMALL = 2;
        private const int WZC_STATUS_BSSID_BUFFER_TOO_SMALL = 3;
        private const int WZC_STATUS_STSSID_BUFFER_TOO_SMALL= 4;
        #endregion

        #region private constants
        /// <summary>
        /// File name joined to DebugLogger.SReportLogDir() by both StartDebugLog and
        /// DeleteDebugLogFile, so the two always refer to the same file.
        /// </summary>
        private const string mDebugLogName		 = "WirelessInterface.txt";
        #endregion

        #region interop with wireless interface library
        // get a list of ssid's currently in the area
        [DllImport("WirelessAdapterInterface.dll", EntryPoint="GetSSIDList")]
        protected static extern unsafe int GetSSIDList(
            char* adapterName, byte* oBSSID_LIST, 
            int iItemSize, ref int oCount, bool rescan, 
            int iMaxNameLength, int iMaxListLength);

        // get the ssid of the currently associated wireless base station
        [DllImport("WirelessAdapterInterface.dll", EntryPoint="GetSSID")]
        protected static extern unsafe int GetSSID(
            char * adapterName, byte* ssid);

        // get the wep status for a wireless connection
        [DllImport("WirelessAdapterInterface.dll", EntryPoint="GetWEPStatus")]
        protected static extern unsafe int GetWEPStatus(
            char * adapterName, ref int wepStatus);

        //what type of network infrastructure is present
        [DllImport("WirelessAdapterInterface.dll", EntryPoint="GetNetworkInfrastructure")]
        protected static extern unsafe int GetNetworkInfrastructure(
            char * adapterName, ref int mode);

        //get authentication state
        [DllImport("WirelessAdapterInterface.dll", EntryPoint="GetAuthentication")]
        protected static extern unsafe int GetAuthentication(
            char * adapterName, ref int mode);

        //enumerate by name all wireless interfaces
        [DllImport("WirelessAdapterInterface.dll", EntryPoint="EnumInterfacesWZC")]
        protected static extern unsafe int EnumInterfacesWZC(
            byte * oNames, 
            int iSize, ref int ioCount);

        //get a list of networks that the wireless interface WZC sees
        [DllImport("WirelessAdapterInterface.dll", EntryPoint="QueryWZC")]
        protected static extern unsafe int QueryWZC(
            char * adapterName, 
            byte * oWZCInterface, byte * oBSSIDList, ref int ioBSSIDCount, 
            byte * oStSSIDList, ref int ioStSSIDCount);

        //connect with a network
        [DllImport("WirelessAdapterInterface.dll", EntryPoint="ConnectWZC")]
        protected static extern unsafe int ConnectWZC(
            char * adapterName, byte * iCxnInfo, int iCxnSize);

        //disassociate with a network
        [DllImport("WirelessAdapterInterface.dll", EntryPoint="Disassociate")]
        protected static extern unsafe int Disassociate(
            char * adapterName);

        
        /// <summary>
        /// Takes a NUL-terminated wide-character path and a level from DebugLogger.SReportLogLevel;
        /// StartDebugLog is its only caller here.
        /// </summary>
        [DllImport("WirelessAdapterInterface.dll", EntryPoint="RegisterDebugLog")]
        private static extern unsafe void RegisterDebugLog(
            char * logPath, int logLevel);

        /// <summary>
        /// Turns off the native logging that RegisterDebugLog switched on.
        /// </summary>
        [DllImport("WirelessAdapterInterface.dll", EntryPoint="StopDebugLog")]
        private static extern void StopDebugLog();
        #endregion
      

        #region public methods
        /// <summary>
        /// Only writes a log line; the native library needs no setup before its calls.
        /// </summary>
        public Wireless()
        {
            DebugLogger.SLogLine(this, 1, "Wireless constructor");
        }

        public void EndDebugLog()
        {
            StopDebugLog();
        }

        //Called once per isession
        public unsafe void StartDebugLog()
        {
            // Any exception while building the path or calling the native function is caught and
            // logged as an error, so a logging failure never stops the caller.
            try
            {
                string myStrDir = DebugLogger.SReportLogDir(); //possibility exists that for some reason can't get log directory
                // The trailing "\0" makes the char array NUL-terminated, which the native side
                // needs to find the end of the path.
                myStrDir+= "\\"+mDebugLogName +"\0";
                char[] dirChars = myStrDir.ToCharArray();
                // fixed pins the array so the garbage collector cannot move it while the native
                // call holds the pointer.
                fixed (char* dirCharsP=&dirChars[0])
                {
                    RegisterDebugLog(dirCharsP,DebugLogger.SReportLogLevel("WirelessInterface"));
                }
            }
            catch
            {
                DebugLogger.SLogError(this,0,"Can't enable debug logging for WirelessInterface.dll");
            }
        }

        /// <summary>
        /// Builds the same path as StartDebugLog, without the terminator, and deletes the file if
        /// it exists.
        /// </summary>
        public void DeleteDebugLogFile()
        {
            DebugLogger.SLogLine(this, 1, "Start DeleteDebugLogFile");
            string logName = DebugLogger.SReportLogDir();
            logName +="\\" + mDebugLogName;
            // Exceptions from the existence check or the delete, such as a file still held open,
            // are swallowed; the method reports nothing either way.
            try
            {
                if (System.IO.File.Exists(logName))
                    System.IO.File.Delete(logName);
            }
            catch {}
            DebugLogger.SLogLine(this, 1, "End DeleteDebugLogFile");

        }

        //get a simple list of all wireless interface names
        public unsafe string[] EnumWirelessInterfaces()
        {
            DebugLogger.SLogLine(this,1,"Start EnumWirelessInterfaces");
            // An empty array, not null, is returned when no interfaces are found.
            string[] retVal = new string[0];
            //find out how many items there are
            int count = 0;
            InterfaceNameCollection names  = new InterfaceNameCollection(count);
            
            // The first call passes a null buffer and only fills count through the ref parameter.
            // This sizes the real buffer on the second call.
            EnumInterfacesWZC  (null, names.ItemSize, ref count);

            if (count>0)
            {	
                DebugLogger.SLogLine(this,20,"Found "+count+" interfaces");

                retVal = new string[count];

                //get the data
                names  = new InterfaceNameCollection(count);
                // The collection is rebuilt for count entries and its byte array is pinned while
                // the native call writes the names into it.
                fixed(byte* nameP=&names.Data[0])
                {
                    
                    // A non-zero result is only logged; the loop below still reads count entries
                    // from whatever the buffer holds.
                    if (EnumInterfacesWZC (nameP, names.ItemSize, ref count) != 0)
                    {
                        DebugLogger.SLogError(this,20,"Error: no interfaces returned");
                    }
                }
                //fill up all the values
                for (int i = 0; i<count;i++)
                {
                    // Each pass advances the cursor before reading Name. The try/catch leaves a
                    // null entry in retVal when reading or storing a name throws, instead of
                    // aborting the whole list.
                    names.MoveNext();
                    try
                    {
                        retVal[i] = names.Name;
                        DebugLogger.SLogLine(this,20,"Interface: " + names.Name);
                    }
                    catch{}
                }
            }
            else 
            {	
                DebugLogger.SLogLine(this,20,"Found no interfaces");
            }
            DebugLogger.SLogLine(this,1,"End EnumWirelessInterfaces");
            return retVal;
        }



        /// <summary>
        /// Fills three tables for one adapter: one interface status row, one row per visible
        /// network (bssid) and one row per static SSID entry. The ref tables are replaced as soon
        /// as the abort check passes, so a later abort or exception leaves the caller with partly
        /// filled tables. Returns true only when QueryWZC succeeded before the retry limit.
        /// </summary>
        protected unsafe bool QueryInterface(
            string adapterName,
            ref BaseDataTable interfaceStatusTable,
            ref BaseDataTable bssidTable,
            ref BaseDataTable staticSSIDTable) 
        {
            bool gotData = false;
            // On an early abort the ref tables are left exactly as the caller passed them in,
            // which is why callers such as Connect pre-create them.
            if (AbortConnect.Abort)
            {
                DebugLogger.SLogLine(this,1,"End QueryInterface");
                return gotData;
            }
            DebugLogger.SLogLine(this,1,"Start QueryInterface");
            DebugLogger.SLogLine(this,1,"Adapter: "+adapterName);
			
            //configure interface status table
            string[] interfaceStatusColumns = new string[]
            {
                "Guid",
                "Descr",
                "MediaState",
                "MediaType",
                "PhysicalMediaType",
                "InfrastructureMode",
                "AuthenticationMode",
                "WepStatus",
                "CtlFlags",
                "Capabilities",
                "SSID",
                "BSSID"
            };

            // CtlFlags and NetworkType in the bssid schema are never assigned in this method, so
            // those cells are left unset in every row.
            interfaceStatusTable = new BaseDataTable(false,"interfaceStatus",interfaceStatusColumns);

            //configure bssid table 
            string[] bssidTableColumns = new string[]
            {                
                "CtlFlags", // not really used in Capabilities table.
                "APMacAddress",           
                "SSID",			
                "Privacy",		// Wep Status
                "RSSI",
                "NetworkType", // not really used in Capabilities table.
                "InfrastructureMode",
                "KeyIndex",
                "KeyLength",
                "WepKey",
                "AuthenticationMode",
                "Enable8021x",
                "DeviceName",
                "MediaAccessType",
                "AccessProc"
            };
            bssidTable = new BaseDataTable(false, "bssid", bssidTableColumns);
            // Cloned from the still-empty bssid table, so static SSID rows use the same column
            // layout.
            staticSSIDTable = bssidTable.Clone();

            // The NUL terminator is added once here; the array is pinned again on each retry pass.
            string strTmp = adapterName+'\0';
            char[] charAdapterName = strTmp.ToCharArray();
            WZCInterface wzcInterface = new WZCInterface();

            // Starting entry counts for the two network buffers. QueryWZC can overwrite them
            // through ref, so each retry allocates buffers of the size it last reported.
            int bssidBufferSize = 32;
            int stSsidBufferSize = 32;

            bool querySuccessful = false;
            int tryQueryCount=0;
            int maxTryQuery = 2;


            // WZC_STATUS_FAILURE and any unknown code count as a try. The buffer-too-small codes
            // do not change querySuccessful or tryQueryCount, so the loop runs again with whatever
            // sizes QueryWZC wrote back.
            while (!querySuccessful && (tryQueryCount < maxTryQuery))
            {
                
            
                if (AbortConnect.Abort)
                {
                    DebugLogger.SLogLine(this,20,"User aborted connect inside QueryInterface");
                    DebugLogger.SLogLine(this,1,"End QueryInterface");
                    return false;
                }
                // Both collections are reallocated on every pass, using the current sizes.
                // wzcInterface is allocated once and reused.
                WZCConfigCollection bssidData = new WZCConfigCollection(bssidBufferSize);
                WZCConfigCollection stSsidData = new WZCConfigCollection(stSsidBufferSize);
                fixed (char* charAdapterNameP=&charAdapterName[0])
                {			
                    // All three output buffers stay pinned across the native call and the row
                    // reading below, since the collections' properties read from the same arrays.
                    fixed(byte* wzcInterfaceP=&wzcInterface.Data[0],
                               bssidDataP=&bssidData.Data[0],
                               stSsidDataP=&stSsidData.Data[0])
                    {
                        // After the call, bssidBufferSize and stSsidBufferSize hold the counts
                        // QueryWZC wrote back, and the two row loops below use them as the number
                        // of entries to read.
                        int result = QueryWZC(charAdapterNameP,wzcInterfaceP,bssidDataP,ref bssidBufferSize,stSsidDataP,ref stSsidBufferSize);
                        if (result == WZC_STATUS_SUCCESS)
                        {
                            querySuccessful = true;
                            // interface table
                            DataRow interfaceRow = interfaceStatusTable.NewRow();
                            interfaceRow["Guid"] = wzcInterface.Guid;
                            interfaceRow["Descr"] = wzcInterface.Descr;
                            interfaceRow["MediaState"] = wzcInterface.MediaState.ToString();
                            interfaceRow["MediaType"] = wzcInterface.MediaType.ToString();
                            interfaceRow["PhysicalMediaType"] = wzcInterface.PhysicalMediaType.ToString();
                            interfaceRow["InfrastructureMode"] = wzcInterface.InfraMode.ToString();
                            interfaceRow["AuthenticationMode"] = wzcInterface.AuthMode.ToString();
                            interfaceRow["WepStatus"] = wzcInterface.WepStatus.ToString();
                            interfaceRow["CtlFlags"] = wzcInterface.CtlFlags.ToString();
                            interfaceRow["Capabilities"] = wzcInterface.Capabilities.ToString();
                            interfaceRow["SSID"] = wzcInterface.Ssid;
                            interfaceRow["BSSID"] = wzcInterface.Bssid.ToString();
                            interfaceStatusTable.Rows.Add(interfaceRow);

                            DebugLogger.SLogLine(this,20,"Interface table");
                            DebugLogger.SLogLine(this,20,"Guid: "+wzcInterface.Guid);
                            DebugLogger.SLogLine(this,20,"Description: " + wzcInterface.Descr);
                            DebugLogger.SLogLine(this,20,"Media state: " +wzcInterface.MediaState.ToString());
                            DebugLogger.SLogLine(this,20,"Media type: " +wzcInterface.MediaType.ToString());
                            DebugLogger.SLogLine(this,20,"Physical media type: " +wzcInterface.PhysicalMediaType.ToString());
                            DebugLogger.SLogLine(this,20,"Infrastructure mode: " +wzcInterface.InfraMode.ToString());
                            DebugLogger.SLogLine(this,20,"Authentication mode: " +wzcInterface.AuthMode.ToString());
                            DebugLogger.SLogLine(this,20,"Wep status: " +wzcInterface.WepStatus.ToString());
                            DebugLogger.SLogLine(this,20,"CtlFlags: " +wzcInterface.CtlFlags.ToString());
                            DebugLogger.SLogLine(this,20,"Capabilities: " +wzcInterface.Capabilities.ToString());
                            DebugLogger.SLogLine(this,20,"SSID: " + wzcInterface.Ssid);
                            DebugLogger.SLogLine(this,20,"BSSID: " + wzcInterface.Bssid.ToString());
                            //bssid table
                            for (int i = 0; i<bssidBufferSize;i++)
                            {
                                // The abort flag is checked before every row, so a long list can
                                // be cut short. The interface row has already been added by this
                                // point.
                                if (AbortConnect.Abort)
                                {
                                    DebugLogger.SLogLine(this,20,"User aborted connect inside QueryInterface");
                                    DebugLogger.SLogLine(this,1,"End QueryInterface");
                                    return false;
                                }
                                bssidData.MoveNext();
                                DataRow bssidRow = bssidTable.NewRow();
                                bssidRow["APMacAddress"] = bssidData.MacAddress.ToString();			
                                bssidRow["SSID"] = bssidData.Ssid;			
                                bssidRow["Privacy"] = bssidData.Privacy.ToString();		// Wep Status
                                // Visible-network RSSI goes through FormatRSSI, so it is always
                                // stored as a signed three-digit string.
                                bssidRow["RSSI"] = FormatRSSI(bssidData.Rssi);
                                bssidRow["InfrastructureMode"] = bssidData.InfrastructureMode.ToString();
                                bssidRow["KeyIndex"] = bssidData.KeyIndex.ToString();
                                bssidRow["KeyLength"] = bssidData.KeyLength.ToString();
                                bssidRow["WepKey"] = bssidData.KeyMaterial;
                                bssidRow["AuthenticationMode"] = bssidData.AuthenticationMode.ToString();
                                bssidRow["Enable8021x"] = bssidData.Enable8021x.ToString();
                                // DeviceName records the queried adapter, so a row can later be
                                // passed to Connect, which reads that column.
                                bssidRow["DeviceName"] = adapterName;
                                bssidRow["MediaAccessType"] = "0x1000010";
                                bssidRow["AccessProc"] = "";
                                bssidTable.Rows.Add(bssidRow);
                                
                                DebugLogger.SLogLine(this,20,"Bssid table");
                                DebugLogger.SLogLine(this,20,"Access point mac address: " + bssidData.MacAddress.ToString());
                                DebugLogger.SLogLine(this,20,"SSID: " + bssidData.Ssid);
                                DebugLogger.SLogLine(this,20,"Privacy: " + bssidData.Privacy.ToString());
                                DebugLogger.SLogLine(this,20,"RSSI: " + FormatRSSI(bssidData.Rssi));
                                DebugLogger.SLogLine(this,20,"Infrastructure mode: " + bssidData.InfrastructureMode.ToString());
                                DebugLogger.SLogLine(this,20,"KeyIndex: " + bssidData.KeyIndex.ToString());
                                DebugLogger.SLogLine(this,20,"Authentication mode: " + bssidData.AuthenticationMode.ToString());
                                DebugLogger.SLogLine(this,20,"8021x enabled: " + bssidData.Enable8021x.ToString());

                            }
                            //static ssid table
                            for (int i = 0; i<stSsidBufferSize;i++)
                            {
                                if (AbortConnect.Abort)
                                {
                                    DebugLogger.SLogLine(this,20,"User aborted connect inside QueryInterface");
                                    DebugLogger.SLogLine(this,1,"End QueryInterface");
                                    return false;
                                }
                                stSsidData.MoveNext();
                                DataRow stSsidRow = staticSSIDTable.NewRow();
                                stSsidRow["APMacAddress"] = stSsidData.MacAddress.ToString();			
                                stSsidRow["SSID"] = stSsidData.Ssid;			
                                stSsidRow["Privacy"] = stSsidData.Privacy.ToString();		// Wep Status
                                // Static entries format the raw Rssi with three-digit padding and
                                // no sign change, so 45 becomes "045".
                                stSsidRow["RSSI"] = stSsidData.Rssi.ToString("d3");
                                stSsidRow["InfrastructureMode"] = stSsidData.InfrastructureMode.ToString();
                                stSsidRow["KeyIndex"] = stSsidData.KeyIndex.ToString();
                                stSsidRow["KeyLength"] = stSsidData.KeyLength.ToString();
                                stSsidRow["WepKey"] = stSsidData.KeyMaterial;
                                stSsidRow["AuthenticationMode"] = stSsidData.AuthenticationMode.ToString();
                                stSsidRow["Enable8021x"] = stSsidData.Enable8021x.ToString();
                                stSsidRow["DeviceName"] = adapterName;
                                stSsidRow["MediaAccessType"] = "0x1000010";
                                stSsidRow["AccessProc"] = "";
                                staticSSIDTable.Rows.Add(stSsidRow);
                                
                                DebugLogger.SLogLine(this,20,"Static ssid table");
                                DebugLogger.SLogLine(this,20,"Access point mac address: " + stSsidData.MacAddress.ToString());
                                DebugLogger.SLogLine(this,20,"SSID: " + stSsidData.Ssid);
                                DebugLogger.SLogLine(this,20,"Privacy: " + stSsidData.Privacy.ToString());
                                DebugLogger.SLogLine(this,20,"RSSI: " + stSsidData.Rssi.ToString());
                                DebugLogger.SLogLine(this,20,"Infrastructure mode: " + stSsidData.InfrastructureMode.ToString());
                                DebugLogger.SLogLine(this,20,"KeyIndex: " + stSsidData.KeyIndex.ToString());
                                DebugLogger.SLogLine(this,20,"Authentication mode: " + stSsidData.AuthenticationMode.ToString());
                                DebugLogger.SLogLine(this,20,"8021x enabled: " + stSsidData.Enable8021x.ToString());

                            }
                        }
                        else if (result < WZC_STATUS_BUFFER_TOO_SMALL || result > WZC_STATUS_STSSID_BUFFER_TOO_SMALL)
                        {
                            // Only failure-type codes reach here. With maxTryQuery at 2, two such
                            // results end the loop after two one-second sleeps, and gotData stays
                            // false.
                            tryQueryCount++;
                            System.Threading.Thread.Sleep(1000);
                            DebugLogger.SLogError(this,0,"QueryWZC failed");
                        }
                    }
                }
            }
            // For example, a failure followed by a success leaves tryQueryCount at 1, which is
            // below 2, so gotData becomes true.
            if (tryQueryCount >= maxTryQuery)
            {
                DebugLogger.SLogLine(this,1,"QueryInterface failed after "+maxTryQuery+" attempts.");
            }
            else
                gotData = true; // all good
			
            DebugLogger.SLogLine(this,1,"End QueryInterface");
            return gotData; 
        }

        /// <summary>
        /// Forces the value to be non-positive, then pads it to three digits. So 45 and -45 both
        /// give "-045", and 0 gives "000".
        /// </summary>
        protected string FormatRSSI(int rssi)
        {
            rssi = rssi > 0 ? -rssi : rssi;
            return rssi.ToString("d3");
        }


        /// <summary>
        /// Connects without verification. A failed ConnectWZC then only records the failure code
        /// and returns false, with no exception.
        /// </summary>
        public bool Connect(DataRow currentConnection)
        {
            return Connect(currentConnection,false);
        }

        //connect and ignore result
        public bool UnreliableConnect(DataRow currentConnection)
        {
            // Same call as the one-argument Connect: verification off and no exception on failure.
            return Connect(currentConnection,false);
        }

        //connect with a network
        //method1: use codeproject's interop to connect with the wireless drivers. This lib doesn't
        //			return an error and therefore is very unreliable.
        //method 2: use code from MIVAREN that simulates the connection attempt by actually
        //			attempting a connection. seems to be more reliable.
        public unsafe bool Connect(DataRow currentConnection, bool verifyConnection)
        {
            DebugLogger.SLogLine(this,1,"Start Connect");
            int result;
            bool ret = false;

            {
                // This abort check runs before anything is read from the row, so an aborted call
                // touches neither the row nor the adapter.
                if (AbortConnect.Abort)
                {
                    DebugLogger.SLogLine(this,1,"User aborted connect");
                    DebugLogger.SLogLine(this,1,"End Connect");
                    return ret;
                }
                // deviceName and the SSID are read with as string, so a DBNull cell becomes null.
                string deviceName =currentConnection["DeviceName"] as string; 
                string wepKey = "";
                // Only non-sydeTix rows with a non-empty key are decrypted; sydeTix rows pass their
                // stored key through unchanged. The casts throw if IsSydeTix or WepKey is DBNull.
                if(((string)currentConnection["IsSydeTix"] == "N") && ((string)currentConnection["WepKey"] != ""))
                {
                    wepKey = AppHelpers.Decryptdetails(currentConnection["WepKey"] as string);
                }
                else
                    wepKey = currentConnection["WepKey"] as string;
                DebugLogger.SLogLine(this,20,"Adapter: "+deviceName);
                DebugLogger.SLogLine(this,20,"SSID: "+currentConnection["SSID"]);
                DebugLogger.SLogLine(this,20,"Enable8021x: "+currentConnection["Enable8021x"]);
                DebugLogger.SLogLine(this,20,"AuthenticationMode: "+currentConnection["AuthenticationMode"]);
                DebugLogger.SLogLine(this,20,"InfrastructureMode: "+currentConnection["InfrastructureMode"]);
                DebugLogger.SLogLine(this,20,"Privacy: "+currentConnection["Privacy"]);
                // The key itself is never logged; only a mask shows whether one is present.
                DebugLogger.SLogLine(this,20,"WepKey: "+(string.IsNullOrEmpty(wepKey) ? "" : "********"));

                // deviceName gets its own NUL terminator for the native call. The unterminated
                // deviceName is what QueryInterface receives later.
                string adapterName = deviceName+'\0';
                char[] charAdapterName = adapterName.ToCharArray();

                // Convert.ToInt32 parses the stored cell values. The enum casts do not check
                // range, so a number outside the defined members is passed on unchanged.
                ConnectionInfo connInfo = new ConnectionInfo(
                    currentConnection["SSID"] as string,
                    Convert.ToInt32(currentConnection["Enable8021x"]),
                    (eAuthenticationMode)  Convert.ToInt32(currentConnection["AuthenticationMode"]),
                    (eInfrastructureMode)  Convert.ToInt32(currentConnection["InfrastructureMode"]),
                    (eWepStatus)  Convert.ToInt32(currentConnection["Privacy"]), 
                    wepKey);

                fixed (char* charAdapterNameP=&charAdapterName[0])
                {
                    fixed (byte* inputP = &connInfo.Data[0])
                    {
                        // ConnectWZC receives the packed ConnectionInfo bytes and their size, plus
                        // the pinned adapter name.
                        result = ConnectWZC(charAdapterNameP,inputP,connInfo.ItemSize);
                        if (WZC_STATUS_SUCCESS != result)
                        {
                            // The native result code is stored in ConnectionFailureReason whether
                            // or not verification was requested.
                            ConnectionFailureReason.FailureCode=result;
                            DebugLogger.SLogError(this,20,"ConnectWZC failed");
                            // When verification is on, a failed ConnectWZC sets an application
                            // error and throws, so the verification block below only runs after a
                            // success.
                            if (verifyConnection)
                            {
                                AppStatus.SSetApplicationError(ResWrapper.GetString("E0005.WirelessConnectionFailure"));
                                throw new AppExceptions("jalsaLor3App","Failed to make wireless connection (connectWZC)");
                            }
                        }
                        else
                        {
                            ret = true; //return success!!!
                        }
                    }
                }
                // Verification still runs after the success check. A successful ConnectWZC can
                // then be reported as a failure if the SSID does not match, and the mismatch
                // branch then sets ret to false.
                if (verifyConnection)
                {
                    // The tables are created up front so Rows.Count below works even if
                    // QueryInterface aborts before replacing them.
                    BaseDataTable bssidTable = new BaseDataTable();
                    BaseDataTable staticSSIDTable = new BaseDataTable();
                    BaseDataTable interfaceStatusTable = new BaseDataTable();


                    //don't know if we need it but was in 
                    //original code for some reason. 
                    bool gotQueryInterface = false;
                    int retry = 10;
                    // Waits about ten seconds in one-second steps before querying, and checks the
                    // abort flag before each step. An abort here returns the true that
                    // ConnectWZC's success already set.
                    while (retry>0)
                    {
                        if (AbortConnect.Abort)
                        {
                            DebugLogger.SLogLine(this,1,"User aborted connect");
                            DebugLogger.SLogLine(this,1,"End Connect");
                            return ret;
                        }
                        System.Threading.Thread.Sleep(1000);
                        retry --;
                    }
                    try
                    {
                        // Exceptions from QueryInterface are swallowed, and its false result is
                        // only logged.
                        gotQueryInterface = QueryInterface(deviceName,ref interfaceStatusTable,ref bssidTable,ref staticSSIDTable);
                    }
                    catch {}
                    if (!gotQueryInterface)
                    {
                        DebugLogger.SLogLine(this,5,"QueryWZC not ready yet. ");
                    }
                    // The interface table is read whatever gotQueryInterface says, so a row added
                    // before a later abort or exception is still compared. With no row, ret keeps
                    // its earlier true. With a row, ret is true only when its SSID equals the
                    // row's SSID by exact, case-sensitive comparison; otherwise it is false.
                    if (interfaceStatusTable.Rows.Count > 0)
                    {
                        //check connected SSID
                        if (interfaceStatusTable.Rows[0]["SSID"] as string  ==currentConnection["SSID"] as string)
                        {
                            DebugLogger.SLogLine(this,5,"Connected to SSID");
                            ret = true;
                        }
                        else
                        {
                            AppStatus.SSetApplicationError(ResWrapper.GetString("E0005.SSIDAssociateFailure"));
                            DebugLogger.SLogLine(this,5,"Failed to connect to SSID");
                            ret = false;
                        }
                    }
                }
            }
            DebugLogger.SLogLine(this,1,"End Connect");
            return ret;
        }

        /// <summary>
        /// The networks in range of the adapter: the bssid table of one query, or null when the
        /// query fails.
        /// </summary>
        public BaseDataTable GetSSIDList(string adapterName)
        {
            // The tables start as null. On failure QueryInterface may not replace them, and this
            // method returns null rather than a partial table.
            BaseDataTable interfaceStatusTable = null;
            BaseDataTable bssidTable = null;
            BaseDataTable staticSSIDTable = null;
            if (!QueryInterface(adapterName, ref interfaceStatusTable, ref bssidTable, ref staticSSIDTable))
                return null;
            return bssidTable;
        }

        //this may not work. seems to depend upon optional parameter in 
        //enumInterfaces.
        public unsafe string GetCurrentSSID(string adapter)
        {
            // GetSQM needs more than the name; this method only needs the associated SSID, so it
            // calls GetSSID directly instead of QueryInterface.
            string adapterName = adapter+'\0';
            char[] charAdapterName = adapterName.ToCharArray();

            SSID currentSSID = new SSID();

            fixed(char* charAdapterNameP=&charAdapterName[0])
            {
                fixed (byte* ssidData=&currentSSID.Data[0])
                {
                    // The native result is not checked, so the value returned below is whatever
                    // the SSID buffer holds after the call.
                    GetSSID(charAdapterNameP,ssidData);
                }
            }
            // Ssid is read from the same buffer the native call wrote into.
            return currentSSID.Ssid;
        }
        /// <summary>
        /// For older laptops, wzcsvc seemed to be reporting disconnected,
        /// so on client start up with disassociate.
        /// </summary>
        /// <param name="adapterName"></param>
        public unsafe void Disassociate(string adapterName)
        {
            DebugLogger.SLogLine(this,1,"Start Disassociate");
            DebugLogger.SLogLine(this,5,"Adapter: "+adapterName);

            string adapter = adapterName+'\0';
            char[] charAdapterName = adapter.ToCharArray();

            fixed(char* charAdapterNameP=&charAdapterName[0])
            {
                // Overload resolution sends this char* argument to the extern Disassociate, not
                // back to this string overload. Its return code is ignored.
                Disassociate(charAdapterNameP);
            }
            DebugLogger.SLogLine(this,1,"End Disassociate");
        }

        /// <summary>
        /// QueryInterface returns a lot of data, for SQM we only need to look at the connected
        /// SSID and extract the rssi and access point mac address so that we don't overburden
        /// the server.
        /// </summary>
        /// <param name="adapterName">adapter to query</param>
        /// <returns/>
        public BaseDataTable GetSQM(string adapterName)
        {

            //we're assuming that the caller (currently WirelessWatcher.cs)
            //will will handle exceptions from this routine!

            //for PPM we report the access point mac, the client mac and the rssi

            DebugLogger.SLogLine(this,1,"Start GetSQM");
            // The tables start as null. The null checks below, together with querySuccessful,
            // guard against an early abort or a caught exception.
            BaseDataTable interfaceStatusTable = null;
            BaseDataTable bssidTable = null;
            BaseDataTable staticSSIDTable = null;
            bool querySuccessful = false;

            //configure return data table
            string[] returnDataColumns = new string[]
            {
                "clientMac",
                "accessPtMac",
                "rssi",
            };

            // Returns one row with clientMac, accessPtMac and rssi, or null when no interface data
            // could be read.
            BaseDataTable returnTable = new BaseDataTable(false,"wirelessSQM",returnDataColumns);
            //fill in with blank values in case of failure
            DataRow returnRow = returnTable.NewRow();
            returnRow["clientMac"] = "";
            returnRow["accessPtMac"] = "";
            returnRow["rssi"] = "";
            try
            {
                // Exceptions from QueryInterface are swallowed here, so querySuccessful stays
                // false and the method returns null.
                querySuccessful = QueryInterface(adapterName,ref interfaceStatusTable,ref bssidTable,ref staticSSIDTable);
            }
            catch
            {}
            if ((querySuccessful) && (bssidTable!=null) && (interfaceStatusTable != null)) // success
            {
                if (interfaceStatusTable.Rows.Count > 0) 
                {
                    // clientMac is taken from the interface row's BSSID column.
                    returnRow["clientMac"] = interfaceStatusTable.Rows[0]["BSSID"] as string;
                    string ssid = interfaceStatusTable.Rows[0]["SSID"] as string;
                    for (int j = 0; j<bssidTable.Rows.Count;j++)
                    {
                        // The first visible-network row whose SSID equals the interface's SSID
                        // gives rssi and accessPtMac. If none matches, both stay empty and the row
                        // is still returned.
                        if ((bssidTable.Rows[j]["SSID"] as string) == ssid)
                        {
                            returnRow["rssi"]= bssidTable.Rows[j]["RSSI"] as string;
                            returnRow["accessPtMac"] = bssidTable.Rows[j]["APMacAddress"] as string;
                            break;
                        }
                    }
                }
                else
                {
                    // failed, but don't throw an exception as it will be fired on every failure, so nowhere near
                    // as valuable as self-reporting on server when failure happens.
                    DebugLogger.SLogLine(this,0,"failed to get SQM dynamic wireless data (0)");
                    return null;
                }
            }
            else
            {
                DebugLogger.SLogLine(this,0,"failed to get SQM dynamic wireless data (1)");
                return null;
            }
            returnTable.Rows.Add(returnRow);
            // AcceptChanges marks the single row as unchanged before the table is returned.
            returnTable.AcceptChanges();
            DebugLogger.SLogLine(this,1,"End GetSQM");
            return returnTable;

        }
        #endregion

    }
}
