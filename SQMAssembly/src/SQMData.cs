   using System;
   using System.Data;
   using VeltaLio;
   using soldeTec;

namespace SQMAssembly
{   
    /// <summary>
    /// Holds the quality details of one connection session in a single-row table. Call
    /// CreateDataSet once, then StartSQMData for each session, fill the row through the Set
    /// methods, and turn it into the report string with EndSQMData.
    /// </summary>
    public class SQMData
    {

        private string mDSName = "SQMDS";
        private string mDTName = "SQMDT";
      
        protected DataSet mDS;
         
        //ConnectStartTime, HWStartTime, HWEndTime, ConnectEndTime, DisconnectStartTime and DisconnectEndTime are datetime values (only set by SQMData itself when connecting or disconnecting. These are not received from outside)
        protected string[] SQMDTColumnNames = { "ConnectStartTime", "HWStartTime", "HWEndTime", "ConnectEndTime", "DisconnectStartTime", "DisconnectEndTime", "SQMUserID", "SQMOSVersion", "SQMVersion", "SQMRASVersion", "SQMDeviceName", "SQMDeviceType", "SQMDialString", "SQMPopID", "SQMScriptFileName", "SQMConnectionType", "SQMSoftwareCompression", "SQMPPPLCPExtensions", "SQMConnectionStartTime", "SQMConnectionStopTime", "SQMTimeToConnect", "SQMServerIP", "SQMClientIP", "SQMBaudRate", "SQMErrorCode", "SQMDialerVersion", "SQMProfileID", "SQMFullUserID", "SQMModemPhoneNumber", "SQMModemNegotiateTime", "SQMPopType", "SQMPopCountryCode", "SQMPopRegionCode", "SQMPopCity", "SQMAccessProcedure", "SQMLocationCodeName", "SQMOSLanguage", "SQMSessionID", "SQMSessionLength", "SQMDisconnectReasonCode", "SQMAccessType", "SQMLocationDescription", "SQMLocationGroupID", "SQMClientMACAddress", "SQMAccessPointMACAddress", "SQMSignalStrength", "SQMSSID", "SQMInstallID", "SQMAuthenticationMethod", "SQMISEELUsed"};
        
        public SQMData()
        {
        }

        public DataTable GetDataTable()
        {
            // This is null before CreateDataSet runs, or after it fails.
            return mDT;
        }

        /// <summary>
        /// Creates the SQM data with the needed columns.
        /// </summary>
        public void CreateDataSet()
        {
            try
            {
                createDataSet();
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "CreateDataSet E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
                // On failure both references are reset to null. Later calls then throw inside
                // their wrappers, and each one is logged and ignored instead of working on a
                // half-built table.
                if (mDS != null)
                {
                    mDS = null;
                    
                }  
                if (mDT != null)
                {
                    mDT = null;
                }
               
            }   
        }

        /// <summary>
        /// Removes all the values in the current row from SQM data.
        /// </summary>
        public void Clear()
        {
            try
            {
                clear();
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "Clear E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }

        /// <summary>
        /// Creates an empty row and adds it to the SQM data.
        /// </summary>
        public void StartSQMData()
        {
            try
            {
                startSQMData();
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "StartSQMData E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }

        /// <summary>
        /// Prepares the contents of sqm data by checking and adding commas and quotes to the the various columns in the row.
        /// </summary>
        /// <returns>the contents of the sqm data row in the required format for sending to the sqm gateway.</returns>
        public string EndSQMData()
        {
            try
            {
                return endSQMData();
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "EndSQMData E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
                return null;
            }
        }
        
        /// <summary>
        /// Sets the values in the designated columns (for os version, ras version, etc) to those passed as parameters.
        /// </summary>
        /// <param name="iOSVersion">The value to set in the SQM column for OSversion.</param>
        /// <param name="iRASVersion">The value to set in the SQM column for RasVersion.</param>
        /// <param name="iMyVersion">The value to set in the SQM column for DialerVersion.</param>
        /// <param name="iOSLanguage">The value to set in the SQM column for OsLanguage.</param>
        public void SetSQMStaticData(string iOSVersion, string iRASVersion, string iMyVersion, string iOSLanguage)
        {

            try
            {
                setSQMStaticData(iOSVersion, iRASVersion, iMyVersion, iOSLanguage);
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "SetSQMStaticData E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }

        /// <summary>
        /// Sets the values in the designated columns to those passed as parameters.
        /// </summary>
        /// <param name="iPopID">The value to set in the SQM column for PopID.</param>
        /// <param name="iScriptFileName">The script file name of the pop.</param>
        /// <param name="iModemPhoneNumber">The value to set in the SQM column for ModemPhoneNumber.</param>
        /// <param name="iCountryISOCode">The value to set in the SQM column for PopCountryCode.</param>
        /// <param name="iRegionISOCode">The value to set in the SQM column for PopRegionCode.</param>
        /// <param name="iCity">The value to set in the SQM column for PopCity.</param>
        /// <param name="iAccessType">The value to set in the SQM column for AccessType.</param>
        /// <param name="iPopType">The value to set in the SQM column for PopType.</param>
        /// <param name="iSSID">The value to set in the SQM column for SSID.</param>
        /// <param name="iAccessProc">The value to set in the SQM column for AccessProcedure.</param>
        public void SetSQMFixed(string iPopID, string iScriptFileName, string iModemPhoneNumber, string iCountryISOCode, string iRegionISOCode, string iCity, string iAccessType, string iPopType, string iSSID, string iAccessProc)
        {
            try
            {
                setSQMFixed(iPopID, iScriptFileName, iModemPhoneNumber, iCountryISOCode, iRegionISOCode, iCity, iAccessType, iPopType, iSSID, iAccessProc);
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "SetSQMFixed E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }

        /// <summary>
        /// Sets the values in the designated columns to those passed as parameters.
        /// </summary>
        /// <param name="iDeviceName">The value to set in the SQM column for DeviceName.</param>
        /// <param name="iDeviceType">The value to set in the SQM column for DeviceType.</param>
        /// <param name="iSoftwareCompression">The value to set in the SQM column for SoftwareCompression.</param>
        /// <param name="iPPPLCPExtensions">The value to set in the SQM column for PPPLCPExtensions.</param>
        /// <param name="iServerIP">The value to set in the SQM column for ServerIP.</param>
        /// <param name="iClientIP">The value to set in the SQM column for ClientIP.</param>
        /// <param name="iBaudRate">The value to set in the SQM column for BaudRate.</param>
        /// <param name="iClientMACAddress">The value to set in the SQM column for ClientMACAddress.</param>
        /// <param name="iAccessPtMACAddress">The value to set in the SQM column for AccessPointMACAddress.</param>
        /// <param name="iSignalStrength">The value to set in the SQM column for SignalStrength.</param>
        public void SetSQMDynamic(string iDeviceName, string iDeviceType, string iSoftwareCompression, string iPPPLCPExtensions, string iServerIP, string iClientIP, string iBaudRate, string iClientMACAddress, string iAccessPtMACAddress, string iSignalStrength)
        {
            try
            {
                setSQMDynamic(iDeviceName, iDeviceType, iSoftwareCompression, iPPPLCPExtensions, iServerIP, iClientIP, iBaudRate, iClientMACAddress, iAccessPtMACAddress, iSignalStrength);
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "SetSQMDynamic E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }

        /// <summary>
        /// Sets the DialString value of the current SQM data row to that passed as parameter. Used in conjunction with SetSQMDynamic.
        /// </summary>
        /// <param name="iDialString">The value to set in the SQM column for DialString.</param>
        public void SetDialString(string iDialString)
        {
            try
            {
                setDialString(iDialString);
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "SetDialString E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }

        /// <summary>
        /// Sets the ConnectStartTime value of the current SQM data row to the time of calling this method.
        /// </summary>
        public void SetConnectStartTime()
        {
            try
            {
                setConnectStartTime();
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "SetConnectStartTime E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }

        /// <summary>
        /// Sets the HWStartTime value of the current SQM data row to the time of calling this method.
        /// </summary>
        public void SetHWStartTime()
        {
            try
            {
                setHWStartTime();
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "SetHWStartTime E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }

        /// <summary>
        /// Sets the HWEndTime value of the current SQM data row to the time of calling this method.
        /// </summary>
        public void SetHWEndTime()
        {
            try
            {
                setHWEndTime();
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "SetHWEndTime E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }

        /// <summary>
        /// Sets the ConnectEndTime value of the current SQM data row to the time of calling this method.
        /// </summary>
        public void SetConnectEndTime()
        {
            try
            {
                setConnectEndTime();
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "SetConnectEndTime E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }

        /// <summary>
        /// Sets the Disconnect Reason value of the current SQM data row to the parameter.
        /// </summary>
        /// <param name="iDisconnectReason">The value to set in the SQM column for DisconnectReasonCode.</param>
        public void SetDisconnectReason(string iDisconnectReason)
        {
            try
            {
                setDisconnectReason(iDisconnectReason);
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "SetDisconnectReason E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }

        /// <summary>
        /// Sets the DisconnectStartTime value of the current SQM data row to the time of calling this method.
        /// </summary>
        public void SetDisconnectStartTime()
        {
            try
            {
                setDisconnectStartTime();
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "SetDisconnectStartTime E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }

        /// <summary>
        /// Sets the DisconnectEndTime value of the current SQM data row to the time of calling this method.
        /// </summary>
        public void SetDisconnectEndTime()
        {
            try
            {
                setDisconnectEndTime();
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this, 0, "SetDisconnectEndTime E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }

        /// <summary>
        /// Sets the value of the SQMErrorCode column to the value of the Code parameter.
        /// </summary>
        /// <param name="iCode">The value to set in the SQM column for ErrorCode.</param>
        public void SetErrorCode(string iCode)
        {
            try
            {
                setErrorCode(iCode);
            }
            catch (Exception exc)
            {
                DebugLogger.SLogLine(this,0, "SetErrorCode E0001");
                DebugLogger.SLogSuppLine(this, 0, exc.Message);
            }
        }
   
        protected void createDataSet()
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start CreateDataSet");
            mDS = new DataSet(mDSName);
            // The table is built with one column for each name in SQMDTColumnNames. The six timing
            // columns are filled only by this class.
            mDT = new BaseDataTable(false, mDTName, SQMDTColumnNames);
            mDS.Tables.Add(mDT);

            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End CreateDataSet");
        }

        protected void clear()
        {
            // The rows are removed and the change is accepted at once, so no deleted rows stay
            // pending.
            mDT.Clear();
            mDS.AcceptChanges();
        }

        protected void startSQMData()
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start startSQMData");

            // Only one row is ever kept. Starting a new session discards any unreported data from
            // the previous one.
            if (mDT.Rows.Count != 0)
            {
                Clear();
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");

            // The new row is added and accepted in one step, so Rows.Count is exactly 1
            // afterwards.
            DataRow dr = mDT.NewRow();

            foreach (DataColumn dc in mDT.Columns)
            {
                // Every column starts as "" rather than DBNull, so the (string) casts in
                // endSQMData and the "" comparisons in it never meet a DBNull.
                dr[dc] = "";
            }           

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");
            mDT.Rows.Add(dr);
            mDS.AcceptChanges();

            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End startSQMData");
        }

        protected string endSQMData()
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start endSQMData");

            // With no current row the result is an empty string. A null result comes only from the
            // EndSQMData wrapper when an exception occurs.
            if (mDT.Rows.Count != 1)
            {
                return "";
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");
                       
            // The order of these entries is the field order of the record, and it is independent
            // of the column order in SQMDTColumnNames. Blank entries hold places for fields this
            // client never fills, so removing or moving any line shifts every later field.
            string sqm_str = makeSQMEntry((string)mDT.Rows[0]["SQMUserID"], true);                        
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMOSVersion"], true); 
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMVersion"], true); 
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMRASVersion"], true); 
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMDeviceName"], true); 
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMDeviceType"], true);
            
            sqm_str += makeSQMEntry("", true);//UserName
            sqm_str += makeSQMEntry("", true);//UserPassword
            sqm_str += makeSQMEntry("", true);//OEMType
            sqm_str += makeSQMEntry("", true);//RetryNumber
            sqm_str += makeSQMEntry("", true);//OEMToken
            
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMDialString"], true); 
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMPopID"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMScriptFileName"], true); 
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMConnectionType"], true);

            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMSoftwareCompression"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMPPPLCPExtensions"], true);
          
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["ConnectStartTime"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["ConnectEndTime"], true); 
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMTimeToConnect"], true); 

            sqm_str += makeSQMEntry("", true);//Returned Server Config
            sqm_str += makeSQMEntry("", true);//Offset from local to server time
            sqm_str += makeSQMEntry("", true);//Diagnostic string

            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMServerIP"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMClientIP"], true);

            // On a dial-up access type ("D") an unknown baud rate is reported as "0" rather than
            // left blank. Other access types pass an empty value through unchanged.
            if ((string)mDT.Rows[0]["SQMBaudRate"] == "" && (string)mDT.Rows[0]["SQMAccessType"] == "D")
            {
                sqm_str += makeSQMEntry("0", true);
            }
            else
            {
                sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMBaudRate"], true);           
            }
            
            sqm_str += makeSQMEntry("", true);//Protocol
            sqm_str += makeSQMEntry("", true);//Product ID
            sqm_str += makeSQMEntry("", true);//Err event id
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMErrorCode"], true);
            // The dialer version is always reported with this fixed prefix, even when the version
            // itself is "".
            sqm_str += makeSQMEntry("sydeTixConnect_PPC_" + (string)mDT.Rows[0]["SQMDialerVersion"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMProfileID"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMFullUserID"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMModemPhoneNumber"], true);
            sqm_str += makeSQMEntry("", true);//ModemNegotiateTime
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMPopType"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMPopCountryCode"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMPopRegionCode"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMPopCity"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMAccessProcedure"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMLocationCodeName"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMOSLanguage"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMSessionID"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMSessionLength"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMDisconnectReasonCode"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMAccessType"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMLocationDescription"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMLocationGroupID"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMClientMACAddress"], true); 
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMAccessPointMACAddress"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMSignalStrength"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMSSID"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMInstallID"], true);
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMAuthenticationMethod"], true);
            // Only the last field has no trailing comma. Any field added after it must take the
            // comma, and the new last field must not.
            sqm_str += makeSQMEntry((string)mDT.Rows[0]["SQMISEELUsed"], false); 

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");

            // The row is cleared only once both the disconnect reason and the session length are
            // set, which marks a finished session. A report taken earlier, for example after a
            // failed connect with no session length, keeps the row so later calls can add to it
            // and report again. For example, reason "2" with session length "" keeps the row,
            // while reason "2" with session length "35" clears it.
            if ("" != (string)mDT.Rows[0]["SQMDisconnectReasonCode"] && "" != (string)mDT.Rows[0]["SQMSessionLength"])
            {                
                DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "SQMData::endSQMData : SQM Disconnect code set " + (string)mDT.Rows[0]["SQMDisconnectReasonCode"]);
                Clear();
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End endSQMData");

            return sqm_str;
        }

        protected void setSQMStaticData(string iOSVersion, string iRASVersion, string iMyVersion, string iOSLanguage)
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start setSQMStaticData");

            // Every setter does nothing, apart from logging, unless exactly one row exists.
            // StartSQMData must therefore run before any of them, and again after a clear.
            if (mDT.Rows.Count != 1)
            {
                DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setSQMStaticData (error)");
                return;
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");

            // Fills the per-install and per-user fields. It also consumes a new session number
            // from the stored counter, so each call advances it.
            mDT.Rows[0]["SQMUserID"] = sydeTixData.GetFullUserName("sqm");
            mDT.Rows[0]["SQMFullUserID"] = sydeTixData.GetFullUserName("full");
            mDT.Rows[0]["SQMOSVersion"] = iOSVersion;
            mDT.Rows[0]["SQMRASVersion"] = iRASVersion;
            mDT.Rows[0]["SQMDialerVersion"] = iMyVersion;
            mDT.Rows[0]["SQMProfileID"] = sydeTixData.GetConfigValue("ProfileID");
            mDT.Rows[0]["SQMOSLanguage"] = iOSLanguage;
            mDT.Rows[0]["SQMInstallID"] = sydeTixData.GetUserPrefValue("Install.UniqueID", Guid.NewGuid().ToString());
            mDT.Rows[0]["SQMSessionID"] = GetSessionID();
            // These constant values are reported as they stand for every session. SQMErrorCode
            // starts at "13" here until SetErrorCode replaces it.
            mDT.Rows[0]["SQMVersion"] = "iPC_CE 4.30";
            mDT.Rows[0]["SQMConnectionType"] = "Regular";
            mDT.Rows[0]["SQMISEELUsed"] = "0";
            mDT.Rows[0]["SQMErrorCode"] = "13";

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");

            mDT.AcceptChanges();            
            mDS.AcceptChanges();

            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setSQMStaticData");
        }

        protected void setSQMFixed(string iPopID, string iScriptFileName, string iModemPhoneNumber, string iCountryISOCode, string iRegionISOCode, string iCity, string iAccessType, string iPopType, string iSSID, string iAccessProc)
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start setSQMFixed");

            if (mDT.Rows.Count != 1)
            {
                DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start setSQMFixed (error)");
                return;
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");

            mDT.Rows[0]["SQMPopID"] = iPopID;
            mDT.Rows[0]["SQMModemPhoneNumber"] = iModemPhoneNumber;
            mDT.Rows[0]["SQMPopCountryCode"] = iCountryISOCode;
            mDT.Rows[0]["SQMPopRegionCode"] = iRegionISOCode;
            mDT.Rows[0]["SQMPopCity"] = iCity;
            mDT.Rows[0]["SQMAccessType"] = iAccessType;
            mDT.Rows[0]["SQMSSID"] = iSSID;

            // For access type "S" the access procedure is always blanked, whatever was passed in.
            if (iAccessType == "S")
            {
                mDT.Rows[0]["SQMAccessProcedure"] = "";
            }
            else
            {
                mDT.Rows[0]["SQMAccessProcedure"] = iAccessProc;
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");

            // A missing or empty pop type maps to "3", and the three known names map to "0", "1"
            // and "2". Any other value leaves the column as it was, which is "" right after
            // StartSQMData.
            if (iPopType == null || iPopType == "")
            {
                mDT.Rows[0]["SQMPopType"] = "3";
            }
            else if (iPopType == "sydetix")
            {
                mDT.Rows[0]["SQMPopType"] = "0";
            }
            else if (iPopType == "customer")
            {
                mDT.Rows[0]["SQMPopType"] = "1";
            }
            else if (iPopType == "home")
            {
                mDT.Rows[0]["SQMPopType"] = "2";
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00003");

            // The location fields are always reset to "" for every pop.
            mDT.Rows[0]["SQMLocationCodeName"] = "";
            mDT.Rows[0]["SQMLocationDescription"] = "";
            mDT.Rows[0]["SQMLocationGroupID"] = "";

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00004");            
            mDS.AcceptChanges();
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setSQMFixed");
        }

        protected void setSQMDynamic(string iDeviceName, string iDeviceType, string iSoftwareCompression, string iPPPLCPExtensions, string iServerIP, string iClientIP, string iBaudRate, string iClientMACAddress, string iAccessPtMACAddress, string iSignalStrength)
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start setSQMDynamic");

            if (mDT.Rows.Count != 1)
            {
                DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setSQMDynamic (error)");
                return;
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");

            mDT.Rows[0]["SQMDeviceName"] = iDeviceName;
            mDT.Rows[0]["SQMDeviceType"] = iDeviceType;
            mDT.Rows[0]["SQMSoftwareCompression"] = iSoftwareCompression;
            mDT.Rows[0]["SQMPPPLCPExtensions"] = iPPPLCPExtensions;
            mDT.Rows[0]["SQMServerIP"] = iServerIP;
            mDT.Rows[0]["SQMClientIP"] = iClientIP;
            mDT.Rows[0]["SQMBaudRate"] = iBaudRate;
            mDT.Rows[0]["SQMClientMACAddress"] = iClientMACAddress;
            mDT.Rows[0]["SQMAccessPointMACAddress"] = iAccessPtMACAddress;
            mDT.Rows[0]["SQMSignalStrength"] = iSignalStrength;

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");
            mDS.AcceptChanges();
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setSQMDynamic");
        }

        protected void setDialString(string iDialString)
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start setDialString");

            if (mDT.Rows.Count != 1)
            {
                DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setDialString (error)");
                return;
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");
            mDT.Rows[0]["SQMDialString"] = iDialString;

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");
            mDS.AcceptChanges();
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setDialString");
        }

        protected void setConnectStartTime()
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start setConnectStartTime");

            if (mDT.Rows.Count != 1)
            {
                DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setConnectStartTime (error)");
                return;
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");

            // All timestamps are taken in UTC and stored as text with 24-hour time. The DateTime
            // copy is kept as well, so durations can be computed later.
            mConnectStartTime = DateTime.Now.ToUniversalTime();
            mDT.Rows[0]["ConnectStartTime"] = mConnectStartTime.ToString("yyyy-MM-dd HH:mm:ss");

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");
            mDS.AcceptChanges();
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setConnectStartTime");
        }

        protected void setHWStartTime()
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start setHWStartTime");

            if (mDT.Rows.Count != 1)
            {
                DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setHWStartTime (error)");
                return;
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");
            mHWStartTime = DateTime.Now.ToUniversalTime();
            mDT.Rows[0]["HWStartTime"] = mHWStartTime.ToString("yyyy-MM-dd HH:mm:ss");

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");
            mDS.AcceptChanges();
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setHWStartTime");
        }

        protected void setHWEndTime()
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start setHWEndTime");

            if (mDT.Rows.Count != 1)
            {
                DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setHWEndTime (error)");
                return;
            }
            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");
            mHWEndTime = DateTime.Now.ToUniversalTime();
            mDT.Rows[0]["HWEndTime"] = mHWEndTime.ToString("yyyy-MM-dd HH:mm:ss");

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");
            // This assumes SetHWStartTime ran earlier in the same session. Otherwise mHWStartTime
            // still holds its default DateTime value, and the difference becomes enormous. For
            // example, a start at 10:00:00 and an end at 10:00:07.5 give "7.5". The same figure is
            // stored as SQMTimeToConnect, and also as the negotiate time for modems.
            TimeSpan ts = mHWEndTime - mHWStartTime;
            if ((string)mDT.Rows[0]["SQMDeviceType"] == "MODEM")
            {
                // A negotiate time is recorded only for devices of type "MODEM". All other device
                // types store "".
                mDT.Rows[0]["SQMModemNegotiateTime"] = ts.TotalSeconds.ToString();
            }
            else
            {
                mDT.Rows[0]["SQMModemNegotiateTime"] = "";
            }
            mDT.Rows[0]["SQMTimeToConnect"] = ts.TotalSeconds.ToString();

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00003");
            mDS.AcceptChanges();
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setHWEndTime");
        }

        protected void setConnectEndTime()
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start setConnectEndTime");

            if (mDT.Rows.Count != 1)
            {
                DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setConnectEndTime (error)");
                return;
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");
            mConnectEndTime = DateTime.Now.ToUniversalTime();           
            mDT.Rows[0]["ConnectEndTime"] = mConnectEndTime.ToString("yyyy-MM-dd HH:mm:ss");

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");
            mDS.AcceptChanges();
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setConnectEndTime");
        }

        protected void setDisconnectReason(string iDisconnectReason)
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start setDisconnectReason");

            if (mDT.Rows.Count != 1)
            {
                DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setDisconnectReason (error)");
                return;
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");

            mDT.Rows[0]["SQMDisconnectReasonCode"] = iDisconnectReason;

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");
            mDS.AcceptChanges();
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setDisconnectReason");
        }

        protected void setDisconnectStartTime()
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start setDisconnectStartTime");

            if (mDT.Rows.Count != 1)
            {
                DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setDisconnectStartTime (error)");
                return;
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");

            mDisconnectStartTime = DateTime.Now.ToUniversalTime();
            mDT.Rows[0]["DisconnectStartTime"] = mDisconnectStartTime.ToString("yyyy-MM-dd HH:mm:ss");

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");
            // Session length is measured from ConnectEndTime to DisconnectStartTime.
            // SetConnectEndTime must therefore have run first, or the default DateTime is
            // subtracted. For example, a connect end at 12:00:00 and a disconnect start at
            // 12:05:30 give "330".
            TimeSpan ts = mDisconnectStartTime - mConnectEndTime;
            mDT.Rows[0]["SQMSessionLength"] = ts.TotalSeconds.ToString();

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00003");
            mDS.AcceptChanges();
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setDisconnectStartTime");
        }

        protected void setDisconnectEndTime()
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start setDisconnectEndTime");

            if (mDT.Rows.Count != 1)
            {
                DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setDisconnectEndTime (error)");
                return;
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");

            mDisconnectEndTime = DateTime.Now.ToUniversalTime();
            mDT.Rows[0]["DisconnectEndTime"] = mDisconnectEndTime.ToString("yyyy-MM-dd HH:mm:ss");

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");
            mDS.AcceptChanges();
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setDisconnectEndTime");
        }

        protected void setErrorCode(string iCode)
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start setErrorCode");

            if (mDT.Rows.Count != 1)
            {
                DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setErrorCode (error)");
                return;
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00001");

            mDT.Rows[0]["SQMErrorCode"] = iCode;
           
            // Any error code other than "0" also sets the disconnect reason to "0". Together with
            // a session length, that makes endSQMData clear the row after reporting.
            if (iCode != "0")
            {
                setDisconnectReason("0");
            }

            DebugLogger.SLogLine(this, TRACE_DETAILS.L5, "00002");
            mDS.AcceptChanges();
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End setErrorCode");
        }      


        private string makeSQMEntry(string iStr, bool addComma)
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "Start makeSQMEntry");

            // Each value is wrapped in double quotes exactly as given, and a comma follows unless
            // addComma is false.
            string str1 = "\"" + iStr + "\"";

            if (addComma)
            {                
                str1 += ",";
            }
            DebugLogger.SLogLine(this, TRACE_DETAILS.L1, "End makeSQMEntry");
            return str1;
        }  

        private string GetSessionID()
        {
            DebugLogger.SLogLine(this, TRACE_DETAILS.L10, "Start GetSessionID");

            string session_id = "0Q00000";
            // The counter is kept in the user preferences, so it runs on across sessions. A stored
            // value above 999 restarts it, which keeps the numbers between 1 and 1000. For
            // example, a stored 999 gives 1000, and a stored 1000 gives 1. A stored value that is
            // not numeric makes int.Parse throw. The exception reaches the SetSQMStaticData
            // wrapper, and the fields after SQMSessionID stay "".
            int cur_num = int.Parse(sydeTixData.GetUserPrefValue("SessionID", "0"));
            if (cur_num > 999)
            {
                cur_num = 0;
            }

            cur_num += 1;
            string cur_num_str = cur_num.ToString();

            sydeTixData.SetUserPrefValue("SessionID", cur_num_str);
            // The session ID is the fixed prefix, the counter, "/" and the short user name, for
            // example "0Q000005/" followed by the name.
            session_id += cur_num_str + "/" + sydeTixData.GetFullUserName("sqm");

            DebugLogger.SLogLine(this, TRACE_DETAILS.L10, "End GetSessionID");
            return session_id;
        } 


        protected BaseDataTable mDT;
        private DateTime mConnectStartTime;
        private DateTime mHWStartTime;
        private DateTime mHWEndTime;
        private DateTime mConnectEndTime;
        private DateTime mDisconnectStartTime;
        private DateTime mDisconnectEndTime;


    }
}
