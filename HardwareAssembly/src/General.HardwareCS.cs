/*
 * Queries local network adapters through a native adapter-interface library, the Windows IP helper
 * API and DNS. EnumerateNetworkAdapters fills mAdapterTable from the native library and sets
 * mIsInited. GetAdapters returns that table, which is null until then, and GetWirelessNICNames
 * enumerates first when needed. GetMacAddress walks the IP_ADAPTER_INFO list from GetAdaptersInfo
 * without using that table, and GetIpAddress uses only the host name lookup. StartDebugLog and
 * EndDebugLog bracket the native library's own logging to a file that DeleteDebugLogFile removes.
 */
using System;
using System.Text;
using System.Collections;
using System.Data;
using System.Net;
using System.IO;
using System.Runtime.InteropServices;

using VeltaLio;


namespace HardwareAssembly
{
    public class GeneralHardware
    {
        const int MAX_ADAPTER_NAME_LENGTH = 32;
        const int MAX_ADAPTER_LIST_LENGTH = 32;
        protected const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
        protected const int MAX_WIFI_ADAPTER_NAME_LENGTH = 256;
        protected const int MAX_ADAPTER_ADDRESS_LENGTH = 8;

        protected const int NextOffset = 0;
        protected const int ComboIndexOffset = NextOffset + sizeof(UInt32);
        protected const int AdapterNameOffset = ComboIndexOffset + sizeof(UInt32);
        /// <summary>
        /// These offsets follow the 32-bit IP_ADAPTER_INFO layout: Next at 0, ComboIndex at 4, a
        /// 260-byte name at 8, a 132-byte description at 268, the address length at 400 and the
        /// address bytes at 404.
        /// </summary>
        protected const int DescriptionOffset = AdapterNameOffset + (MAX_WIFI_ADAPTER_NAME_LENGTH + 4) * sizeof(byte);
        protected const int PhysAddressLengthOffset = DescriptionOffset + (MAX_ADAPTER_DESCRIPTION_LENGTH + 4) * sizeof(byte);
        protected const int PhysAddressOffset = PhysAddressLengthOffset + sizeof(UInt32);
        // Size of one IP_ADAPTER_INFO entry
        protected const int IP_ADAPTER_INFO_SIZE = 640;

        // Value of function if we don't supply enough memory
        protected const int ERROR_BUFFER_OVERFLOW = 0x6F;
        protected const int ERROR_SUCCESS = 0;

        private const string mDebugLogName = "GeneralAdapterInterface.txt";

        /// <summary>
        /// Set by EnumerateNetworkAdapters; lets GetWirelessNICNames enumerate lazily.
        /// </summary>
        bool mIsInited;
        BaseDataTable mAdapterTable;

        /// <summary>
        /// Called first with a null array to learn the count, then with an array of that many
        /// entries whose name pointers point at pinned buffers of iMaxNameLength characters.
        /// </summary>
        [DllImport("GeneralAdapterInterface.dll")]
        private static extern unsafe void GetNetworkAdapters(AdapterInfo* oAdapters,
                                                     ref Int32 oCount,
                                                     Int32 iMaxNameLength,
                                                     Int32 iMaxListLength);

        // Load drivers
        [DllImport("GeneralAdapterInterface.dll")]
        private static extern void GetHardware();

        [DllImport("GeneralAdapterInterface.dll")]
        private static extern unsafe void RegisterDebugLog(char* logPath, Int32 logLevel);

        [DllImport("GeneralAdapterInterface.dll")]
        private static extern void StopDebugLog();

        [DllImport("btdrt.dll")]
        private static extern int BthGetHardwareStatus(ref Int32 status);

        [DllImport("GeneralAdapterInterface.dll")]
        private static extern unsafe Int32 GetIPAdapterInfo(char* adapterName, byte* info);

        /// <summary>
        /// Returns ERROR_BUFFER_OVERFLOW and the needed byte count in size when the buffer is null
        /// or too small.
        /// </summary>
        [DllImport("iphlpapi.dll", SetLastError = true)]
        public static extern int GetAdaptersInfo(byte[] ip, ref int size);

        public GeneralHardware()
        {
            DebugLogger.SLogLine(this, DebugLogger.DETAIL, "GeneralHardware constructor");
            mIsInited = false;
            mAdapterTable = null;
        }

        public unsafe void StartDebugLog()
        {
            try
            {
                string dirPath = DebugLogger.SReportLogDir();
                // The appended NUL terminates the path for the native side, which receives only a
                // char pointer.
                dirPath += "\\" + mDebugLogName + (char)0;
                char[] path = dirPath.ToCharArray();
                // Pinning the array keeps its address fixed for the whole RegisterDebugLog call.
                fixed (char* p = &path[0])
                    RegisterDebugLog(p, DebugLogger.SReportLogLevel("GeneralAdapterInterface"));
            }
            catch
            {
                // Any failure, including the DLL not loading, is logged and swallowed, so native
                // logging stays off.
                DebugLogger.SLogError(this, DebugLogger.FAILURE,
                                        "Can't enable debug logging for GeneralAdapterInterface.dll");
            }
        }

        public void EndDebugLog()
        {
            StopDebugLog();
        }

        public void DeleteDebugLogFile()
        {
            DebugLogger.SLogLine(this, DebugLogger.DETAIL, "DeleteDebugLogFile");

            string path = DebugLogger.SReportLogDir();
            // Same path as StartDebugLog but without the terminator; errors while deleting are
            // ignored.
            path += "\\" + mDebugLogName;

            try
            {
                if (System.IO.File.Exists(path))
                    System.IO.File.Delete(path);
            }
            catch { }

        }

        public unsafe void EnumerateNetworkAdapters()
        {
            DebugLogger.SLogLine(this, DebugLogger.DETAIL, "EnumerateNetworkAdapters");
            // Set before any native call, so a later GetWirelessNICNames does not enumerate again.
            mIsInited = true;

            Int32 adapterCount = 0;
            Int32 adapterCountPrev = 0;

            // Count-only call: with a null array the native side just reports how many adapters
            // there are.
            GetNetworkAdapters(null, ref adapterCount, MAX_ADAPTER_NAME_LENGTH, MAX_ADAPTER_LIST_LENGTH);
            AdapterInfo[] fAdapterList;
            GCHandle[] nameHandles = new GCHandle[0];
            // Algorithm gets list of adapters that fit into a single call and continues
            // until the return count is the same as the last return count. This handles the
            // problem that adding an adapter can make the next call expand by one
            do
            {
                // Name buffers stay pinned through the native call and the table build below.
                foreach (GCHandle h in nameHandles)
                    h.Free();
                // Two handles per adapter: even slots hold the pinned adapter-name array and odd
                // slots the friendly-name array, each MAX_ADAPTER_NAME_LENGTH characters long.
                nameHandles = new GCHandle[adapterCount * 2];
                fAdapterList = new AdapterInfo[adapterCount];
                string[] adapterNames = new string[adapterCount];
                string[] friendlyNames = new string[adapterCount];
                for (int i = 0; i < adapterCount; ++i)
                {
                    adapterNames[i] = new string((char)0, MAX_ADAPTER_NAME_LENGTH);
                    friendlyNames[i] = new string((char)0, MAX_ADAPTER_NAME_LENGTH);
                    // ToCharArray makes a fresh array, so the native code writes into that pinned
                    // array and not into the string.
                    nameHandles[2 * i] = GCHandle.Alloc(adapterNames[i].ToCharArray(), GCHandleType.Pinned);
                    fAdapterList[i].adapterName = (char*)nameHandles[2 * i].AddrOfPinnedObject();
                    nameHandles[2 * i + 1] = GCHandle.Alloc(friendlyNames[i].ToCharArray(), GCHandleType.Pinned);
                    fAdapterList[i].friendlyName = (char*)nameHandles[2 * i + 1].AddrOfPinnedObject();
                }
                // Example: the count call reports 3; this pass hands over 3 entries and gets 4
                // back, so the loop repeats with 4 entries and stops once a call returns the count
                // it was given. With 0 adapters the native call is skipped and the loop ends at
                // once.
                adapterCountPrev = adapterCount;
                if (adapterCount > 0)
                {
                    fixed (AdapterInfo* p = &fAdapterList[0])
                        GetNetworkAdapters(p, ref adapterCount, MAX_ADAPTER_NAME_LENGTH, MAX_ADAPTER_LIST_LENGTH);
                }
            }
            while (adapterCountPrev != adapterCount);

            mAdapterTable = new BaseDataTable();
            {
                DataColumn c = new DataColumn();
                c.DataType = System.Type.GetType("System.String");
                c.ColumnName = "Adapter";
                mAdapterTable.Columns.Add(c);
                c = new DataColumn();
                c.DataType = System.Type.GetType("System.String");
                c.ColumnName = "FriendlyName";
                mAdapterTable.Columns.Add(c);
                c = new DataColumn();
                c.DataType = System.Type.GetType("System.String");
                c.ColumnName = "IFType";
                mAdapterTable.Columns.Add(c);
                for (int i = 0; i < adapterCount; ++i)
                    fixed (AdapterInfo* p = &fAdapterList[0])
                    {
                        DataRow r = mAdapterTable.NewRow();
                        // Each name is rebuilt from its pinned buffer using the length the native
                        // call reported, before the handles are freed below.
                        r["Adapter"] = new string(p[i].adapterName, 0, p[i].adapterNameLength);
                        r["FriendlyName"] = new string(p[i].friendlyName, 0, p[i].friendlyNameLength);
                        // The numeric interface type is stored as its InterfaceTypes name, and
                        // GetWirelessNICNames compares against these names.
                        r["IFType"] = ((InterfaceTypes)p[i].ifType).ToString();
                        mAdapterTable.Rows.Add(r);
                    }
            }
            // Freed only after the rows are built, because the row strings are read through the
            // pinned pointers.
            foreach (GCHandle h in nameHandles)
                h.Free();
        }

        public BaseDataTable GetAdapters()
        {
            DebugLogger.SLogLine(this, DebugLogger.DETAIL, "GetAdapters");
            return mAdapterTable;
        }


        public ArrayList GetWirelessNICNames()
        {
	        if (!mIsInited)
	        {
                // Enumerates on first use; later calls reuse the table without querying again.
                EnumerateNetworkAdapters();
            }
            ArrayList Names = new ArrayList();
            foreach (DataRow row in mAdapterTable.Rows)
                if (row["IFType"] as string == InterfaceTypes.IF_TYPE_ETHERNET_CSMACD.ToString()
                    || row["IFType"] as string == InterfaceTypes.IF_TYPE_IEEE80211.ToString())
                    Names.Add(row["Adapter"]);
            return Names;
        }


        /// <summary>
        /// Gets IP address of the local host
        /// </summary>
        /// <param name="adapterName">Name of the network adapter; only logged</param>
        /// <returns>Last IP address of the local host (if exists) otherwise returns an empty string</returns>
        public string GetIpAddress(string adapterName)
        {
            DebugLogger.SLogLine(this, DebugLogger.DETAIL, "GetIpAddress");
            DebugLogger.SLogLine(this, DebugLogger.DEBUGINFO, "adapterName: " + adapterName);
            // to get local machine name
            string hostName = Dns.GetHostName();
            string ret = "";
            if (hostName.Length > 0)
            {
                // When the host has several addresses, only the last one in the returned list is
                // used.
                IPHostEntry entries = Dns.GetHostByName(hostName);
                // get Ip address array
                IPAddress[] ips = entries.AddressList;
                if (ips.Length > 0)
                    ret = ips[ips.Length - 1].ToString();
            }
            return ret;
        }

        /// <summary>
        /// Gets Mac address of the passed network adapter
        /// </summary>
        /// <param name="adapterName">Name of the network adapter to get Mac address of</param>
        /// <returns>Mac address of the network adapter (if exists) otherwise an empty Mac address</returns>
        public unsafe MACAddress GetMacAddress(string adapterName)
        {
            DebugLogger.SLogLine(this, DebugLogger.DETAIL, "GetMacAddress");
            DebugLogger.SLogLine(this, DebugLogger.DEBUGINFO, "adapterName: " + adapterName);
            byte[] adapterInfoBuffer = null;
            uint bufferBase = 0, nextEntry = 0;
            byte[] currentEntry = null;
            Int32 OutBufLen = 0;
            Int32 status;
            try
            {
                // 1. Pass null as the buffer, and the API will tell us how much space is needed
                adapterInfoBuffer = null;
                // Size query: on ERROR_BUFFER_OVERFLOW, OutBufLen holds the bytes needed; any
                // other status skips straight to the empty result.
                status = GetAdaptersInfo(adapterInfoBuffer, ref OutBufLen);
                if (status == ERROR_BUFFER_OVERFLOW && OutBufLen != 0)
                {
                    // Initialize buffer for MEMORY to receive adapters structure
                    adapterInfoBuffer = new byte[OutBufLen];
                    fixed (byte* p = &adapterInfoBuffer[0])
                    {
                        // The buffer's address is kept as a 32-bit value because each entry's Next
                        // field is an absolute pointer into this same buffer.
                        bufferBase = (uint)p;
                        // 2. Call it again, and it fills the buffer we gave it
                        status = GetAdaptersInfo(adapterInfoBuffer, ref OutBufLen);

                        if (status == ERROR_SUCCESS)
                        {
                            // 3. If it succeeded, the ADAPTER structure is populated the pOut pointer
                            byte[] fullInfo = adapterInfoBuffer;
                            currentEntry = adapterInfoBuffer;
                            Int32 EndPoint;

                            while (currentEntry != null)
                            {
                                // Get the adapter name (make sure it's null-terminated
                                string entryAdapterName = System.Text.Encoding.ASCII.GetString(currentEntry, AdapterNameOffset, MAX_WIFI_ADAPTER_NAME_LENGTH);
                                // Trims at the first NUL; if none is present, all 256 characters
                                // are kept.
                                EndPoint = entryAdapterName.IndexOf((char)0);
                                if (EndPoint != -1)
                                    entryAdapterName = entryAdapterName.Substring(0, EndPoint);

                                DebugLogger.SLogLine(this, DebugLogger.DEBUGINFO, "Inside While loop adapterName:" + entryAdapterName);
                                // Exact, case-sensitive comparison with the adapter name as
                                // GetAdaptersInfo reports it.
                                if (entryAdapterName == adapterName)
                                {
                                    byte[] macAddr = new byte[MAX_ADAPTER_ADDRESS_LENGTH];
                                    // Copies all 8 address bytes at offset 404 regardless of the
                                    // reported address length.
                                    Array.Copy(currentEntry, PhysAddressOffset, macAddr, 0, MAX_ADAPTER_ADDRESS_LENGTH);
                                    return new MACAddress(macAddr);
                                }

                                // The Next pOno is the first 4 bytes of the buffer
                                nextEntry = BitConverter.ToUInt32(currentEntry, NextOffset);
                                DebugLogger.SLogLine(this, DebugLogger.DEBUGINFO, "While loop next offset" + nextEntry + " " + NextOffset);

                                // A zero Next pointer marks the last entry, so the loop ends with
                                // no match.
                                if (nextEntry == 0)
                                {
                                    DebugLogger.SLogLine(this, DebugLogger.DEBUGINFO, " While loop firstnext offset null");
                                    break;
                                }

                                // Get an offset based on the returned pointers from the API
                                nextEntry -= bufferBase;
                                DebugLogger.SLogLine(this, DebugLogger.DEBUGINFO, " While loop else offset" + nextEntry + " " + NextOffset);

                                adapterInfoBuffer = new byte[IP_ADAPTER_INFO_SIZE];
                                // nextEntry now holds an offset into fullInfo: a base of 0x1000
                                // and a Next of 0x1280 give 0x280 (640), the second entry, whose
                                // 640 bytes are copied out for the next pass.
                                Array.Copy(fullInfo, (Int32)nextEntry, adapterInfoBuffer, 0, IP_ADAPTER_INFO_SIZE);
                                // next
                                currentEntry = adapterInfoBuffer;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including an offset that falls outside the buffer during the
                // copy, is logged, and the empty address below is returned.
                DebugLogger.SLogLine(this, DebugLogger.DEBUGINFO, "caught exception:" + e.Message);
            }
            // Release the memory for adapters structure
            currentEntry = null;
            // A MACAddress built from a null string is the not-found result for every path that
            // reaches here.
            return new MACAddress((string)null);
        }

        public bool IsBluetoothAvailable()
        {
            // Always reports true; no hardware status is queried here.
            return true;
        }

    }// end of GeneralHardware class
}
