/*
 * Wraps a native dial-up library in a managed class that lists modems, creates a dial entry and
 * dials it, hangs up, and reads the connected IP address and speed. Data crosses the native
 * boundary in pinned arrays: '\0'-terminated char arrays for text, and byte buffers held by helper
 * objects for the modem list and the dial parameters. Dial calls AddRasEntry first and dials only
 * when that returns 0. It keeps the latest native result code in mRasError, which GetRASError
 * returns and MapRasErrorToString turns into text. The IntPtr that Dial returns is the handle
 * HangUp and GetSQM take, and IntPtr.Zero stands for no connection. StartDebugLog hands the native
 * library a log path, EndDebugLog stops its logging, and DeleteDebugLogFile removes the file at
 * that same path.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using VeltaLio;

namespace DialUpAssembly
{
    /// <summary>
    /// Named size limits for the text fields of a dial-up entry. MODEM_NAME and PHONE_NUMBER are
    /// both 128, USERNAME and PASSWORD are both 256, and DOMAIN at 15 is the smallest.
    /// </summary>
    internal enum MAX_LENGTH
    {
        MODEM_NAME = 128,
        MODEM_TYPE = 16,
        AREA_CODE = 10,
        PHONE_NUMBER = 128,
        USERNAME = 256,
        PASSWORD = 256,
        DOMAIN = 15
    }

    /// <summary>
    /// Holds one piece of state, the last native result code. All other calls go straight through
    /// to the native library, so one instance can be reused for several dials.
    /// </summary>
    public class DialUp
    {
        /// <summary>
        /// File name only. StartDebugLog and DeleteDebugLogFile both join it to the directory from
        /// DebugLogger.SReportLogDir, so both work on the same file.
        /// </summary>
        private const string mDebugLogName = "DialUpInterface.txt";
        /// <summary>
        /// Last result code from Dial. 0 means success, the value MapRasErrorToString renders as
        /// "SUCCESS". It is overwritten on every Dial call and never reset anywhere else after
        /// construction.
        /// </summary>
        private int mRasError;

        /// <summary>
        /// Every import below comes from the same native library. The unsafe pointer parameters
        /// take the address of a managed array that the caller pins with fixed for the length of
        /// the call.
        /// </summary>
        [DllImport("DialUpInterface.dll")]
        private static extern unsafe int EnumModems(byte* oModems, ref int oCount);

        [DllImport("DialUpInterface.dll")]
        private static extern unsafe int AddRASEntry(byte* rasEntryInfo);

        [DllImport("DialUpInterface.dll")]
        private static extern unsafe int DialRASSynchronously(byte* rasDialInfo, ref IntPtr hRASConn);

        [DllImport("DialUpInterface.dll")]
        private static extern void DisconnectRAS(IntPtr hRasConn);

        [DllImport("DialUpInterface.dll")]
        private static extern unsafe void RegisterDebugLog(char* logPath, int logLevel);

        [DllImport("DialUpInterface.dll")]
        private static extern void StopDebugLog();

        [DllImport("DialUpInterface.dll")]
        private static extern unsafe bool GetIP(IntPtr hRasConn, char* IPAddress);

        [DllImport("DialUpInterface.dll")]
        private static extern bool GetBps(IntPtr hRasConn, ref int bps);

        public DialUp()
        {
            DebugLogger.SLogLine(this, 1,
                                 "DialUp constructor");

            // Starts in the success state, so GetRASError returns 0 until Dial has run.
            mRasError = 0;
        }

        /// <summary>
        /// Tells the native library where to write its debug log and at what level. Any exception,
        /// for example from building the path or from the native call, is caught and logged as an
        /// error, so the caller is never told that it failed.
        /// </summary>
        public void StartDebugLog()
        {
            try
            {
                string logPath = DebugLogger.SReportLogDir();
                // The native side receives no length, so '\0' is appended by hand to mark where
                // the path ends. The result is a path of the form dir\DialUpInterface.txt followed
                // by a terminator.
                logPath = logPath + "\\" + mDebugLogName + '\0';
                // The level is read from DebugLogger under the library's name and passed through
                // unchanged.
                int logLevel = DebugLogger.SReportLogLevel("DialUpInterface");

                // ToCharArray makes a separate array, and that array is what gets pinned. A
                // string's characters are never passed directly.
                char[] chars = logPath.ToCharArray();
                unsafe
                {
                    // fixed pins the array so the garbage collector cannot move it while the
                    // native code holds cArr. The pointer is valid only inside this block.
                    fixed (char *cArr = &(chars[0]))
                    {
                        RegisterDebugLog(cArr, logLevel);
                    }
                }
            }
            catch
            {
                DebugLogger.SLogError(this, 0,
                                      "Can't enable debug logging for DialUpInterface.dll");
            }
        }

        public void EndDebugLog()
        {
            StopDebugLog();
        }

        /// <summary>
        /// Builds the same path as StartDebugLog, without the '\0', because File.Exists and
        /// File.Delete take managed strings. A missing file is skipped, and any error during the
        /// check or the delete is swallowed, so the method always ends normally.
        /// </summary>
        public void DeleteDebugLogFile()
        {
            DebugLogger.SLogLine(this, 1,
                                 "Start DeleteDebugLogFile");

            string file = DebugLogger.SReportLogDir();
            file += "\\" + mDebugLogName;

            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch
            {
            }

            DebugLogger.SLogLine(this, 1,
                                 "End DeleteDebugLogFile");            
        }

        /// <summary>
        /// Returns a table with ModemName and ModemType columns, one row per modem the native
        /// library reports. With no modems, or when an exception is caught, the table still comes
        /// back. In the exception case it holds whatever rows were added before the failure.
        /// </summary>
        public BaseDataTable EnumModems()
        {
            DebugLogger.SLogLine(this, 1,
                                 "Start EnumModems");
            var names = new string[] { "ModemName", "ModemType" };
            BaseDataTable oModems = new BaseDataTable(false, "Modems", names);

            int count = 0;
            try
            {
                // Starts as an empty collection built with count 0. It is replaced below only when
                // the first native call reports at least one modem.
                ModemInfoCollection modems = new ModemInfoCollection(count);
                unsafe
                {
                    // First pass of the two-call pattern. The null buffer asks only for the modem
                    // count, which comes back in count.
                    EnumModems(null, ref count);
                }
                // Zero or a negative count skips allocation and the second call, so the empty
                // table is returned.
                if (count > 0)
                {
                    DebugLogger.SLogLine(this, 5,
                                         "Found " + count.ToString() + " modems");
                    // The collection is sized from count. Its Data array is the buffer the native
                    // call fills, so it must exist before the pointer is taken.
                    modems = new ModemInfoCollection(count);
                    unsafe
                    {
                        fixed (byte* pModem = &modems.Data[0])
                        {
                            // Second pass. The native code fills the pinned buffer and may set
                            // count again, and the loop below uses that updated count.
                            EnumModems(pModem, ref count);
                        }
                    }
                    // Each pass calls MoveNext before reading Name and Type. Row i therefore comes
                    // from the collection's position after i + 1 calls to MoveNext.
                    for (int i = 0; i < count; i++)
                    {
                        DebugLogger.SLogLine(this, 5, "Found modem");

                        DataRow r = oModems.NewRow();
                        modems.MoveNext();
                        r["ModemName"] = modems.Name;
                        r["ModemType"] = modems.Type;

                        DebugLogger.SLogLine(this, 5,
                                             "Modem name: " + modems.Name);
                        DebugLogger.SLogLine(this, 5,
                                             "Modem type: " + modems.Type);

                        oModems.Rows.Add(r);
                    }
                }
            }
            catch
            {
                // Logged at level 20 instead of being reported as an error. The caller can tell a
                // failure apart from having no modems only by the log.
                DebugLogger.SLogLine(this, 20,
                                     "Failed to enumerate modems");
            }

            DebugLogger.SLogLine(this, 1,
                                 "End EnumModems");
            return oModems;
        }

       /// <summary>
       /// Fills a RasEntryInfo with the modem and number and passes its byte buffer to the native
       /// library. The native result code is returned unchanged, with 0 meaning success as Dial
       /// checks. Country code is fixed at 0 and the area code at a lone '\0', so the whole dial
       /// string has to be in phoneNumber.
       /// </summary>
       public int AddRasEntry(string modemName,
                              string modemType, 
                              string phoneNumber,
                              int dialTimeout)
        {
            DebugLogger.SLogLine(this, 1,
                                 "Start AddRasEntry");
            DebugLogger.SLogLine(this, 5,
                                 "modemName: " + modemName);
            DebugLogger.SLogLine(this, 5,
                                 "modemType: " + modemType);
            DebugLogger.SLogLine(this, 5,
                                 "phoneNumber: " + phoneNumber);
            DebugLogger.SLogLine(this, 5,
                                 "dialTimeout: " + dialTimeout);
            RasEntryInfo rasEntryInfo = new RasEntryInfo();
            rasEntryInfo.CountryCode = 0;
            // A one-character string holding only the terminator, so the native side receives an
            // empty area code.
            rasEntryInfo.AreaCode = "\0";
            rasEntryInfo.PhoneNumber = phoneNumber;
            rasEntryInfo.DeviceName = modemName;
            rasEntryInfo.DeviceType = modemType;
            rasEntryInfo.DialTimeout = dialTimeout;

            int returnValue = 0;
            unsafe
            {
                // Pins the first byte of the entry's buffer. RasEntryInfo's setters must already
                // have written every field into Data, because that buffer is all the native call
                // sees.
                fixed (byte *addr = &(rasEntryInfo.Data[0]))
                {
                    returnValue = AddRASEntry(addr);
                }
            }

            DebugLogger.SLogLine(this, 1,
                                 "End AddRasEntry");
            return returnValue;
        }

        /// <summary>
        /// Registers a dial entry from the row's ModemName, ModemType and DialStringAssembled
        /// columns, then dials it synchronously with the given credentials. It returns the
        /// connection handle, or IntPtr.Zero if either step fails. The code of the step that ran
        /// last is kept in mRasError.
        /// </summary>
        public IntPtr Dial(DataRow iRow, 
                           string userName, 
                           string password,
                           string dialTimeout)
        {
            DebugLogger.SLogLine(this, 1,
                                 "Start Dial");
            DebugLogger.SLogLine(this, 5,
                                 "userName: " + userName);
            // The password is masked in the log, while the user name above is logged as given.
            DebugLogger.SLogLine(this, 5,
                                 "password: *************");
            DebugLogger.SLogLine(this, 5,
                                 "dialTimeout: " + dialTimeout);
            // as string gives null for a column holding DBNull or a value that is not a string.
            // Convert.ToInt32 turns a null timeout string into 0 and throws FormatException for
            // text that is not a number. That exception is not caught here, so it reaches the
            // caller before any native call is made.
            mRasError = AddRasEntry(iRow["ModemName"] as string,
                                    iRow["ModemType"] as string, 
                                    iRow["DialStringAssembled"] as string,
                                    Convert.ToInt32(dialTimeout));

            // A failed entry stops the dial. mRasError keeps the AddRasEntry code, for example
            // 623, which maps to "RAS_ERROR_CANNOT_FIND_PHONEBOOK_ENTRY".
            if (mRasError != 0)
            {
                DebugLogger.SLogError(this, 0,
                                      "AddRasEntry error " + mRasError.ToString() +
                                      ": " + MapRasErrorToString(mRasError));
                return IntPtr.Zero;
            }

            RasDialInfo rasDialInfo = new RasDialInfo();
            rasDialInfo.UserName = userName;
            rasDialInfo.Password = password;
            // An empty domain is always sent. The caller has no way to supply one.
            rasDialInfo.Domain = "";

            IntPtr hRASConn = IntPtr.Zero;
            unsafe
            {
                fixed (byte *addr = &(rasDialInfo.Data[0]))
                {
                    // Blocks until the native dial returns. hRASConn is passed by reference so the
                    // native side can fill it in.
                    mRasError = DialRASSynchronously(addr, ref hRASConn);
                }
            }

            if (mRasError != 0)
            {
                DebugLogger.SLogError(this, 0,
                                      "Dial RAS error " + mRasError.ToString() +
                                      ": " + MapRasErrorToString(mRasError));
                // Any handle the native side wrote is dropped on failure, so a nonzero return
                // always means success. The handle is not passed to DisconnectRAS here.
                hRASConn = IntPtr.Zero;
            }
            else
            {
                DebugLogger.SLogLine(this, 5,
                                     "Dial succeeded");               
            }

            DebugLogger.SLogLine(this, 1,
                                 "End Dial");
            return hRASConn;
        }

        /// <summary>
        /// Passes the handle straight to the native disconnect. Unlike GetSQM, it does not check
        /// for IntPtr.Zero, and it gives no result back.
        /// </summary>
        public void HangUp(IntPtr connectionHandle)
        {
            DebugLogger.SLogLine(this, 1,
                                 "Start HangUp");
            DisconnectRAS(connectionHandle);
            DebugLogger.SLogLine(this, 1,
                                 "End HangUp");
        }

        /// <summary>
        /// Returns the code from the most recent Dial, which is 0 before any dial. Pass it to
        /// MapRasErrorToString to get readable text.
        /// </summary>
        public int GetRASError()
        {
            return mRasError;
        }

        /// <summary>
        /// Builds a one-row table describing the live connection: client IP and speed from the
        /// native library, serverIP empty, and PPPLCPExtensions and softwareCompression fixed at
        /// "0". It returns null for a zero handle or when either native query fails. Every value is
        /// stored as a string.
        /// </summary>
        public BaseDataTable GetSQM(IntPtr connectionHandle)
        {
            DebugLogger.SLogLine(this, 1, 
                                 "Start GetSQM");

            bool success = false;

            if (connectionHandle == IntPtr.Zero)
            {
                DebugLogger.SLogLine(this, 0,
                                     "Attempted to get SQM info without a valid connection");
                return null;
            }

            // Get a local IP address
            var names = new string[] {"clientIP",
                                     "serverIP",
                                     "baudRate",
                                     "PPPLCPExtensions",
                                     "softwareCompression"};
            BaseDataTable oSQMs = new BaseDataTable(false, "dialupSQM", names);

            DataRow r = oSQMs.NewRow();
            // The 15 characters of this placeholder set the buffer size, which is the longest
            // dotted IPv4 text. Only its length matters, because the native call writes over the
            // characters.
            string ip = "000.000.000.000";
            char[] chars = ip.ToCharArray();
            unsafe
            {
                fixed (char *cArr = &(chars[0]))
                {
                    // Only the pinned copy in chars is written. The ip string is rebuilt from that
                    // array afterwards.
                    success = GetIP(connectionHandle, cArr);
                }
            }
            if (!success)
            {
                DebugLogger.SLogLine(this, 0,
                                     "failed to get SQM dynamic dialup data (0)");
                return null;
            }

            // new string(chars) copies all 15 characters, including the terminator and any
            // placeholder characters left after it.
            ip = new string(chars);
            int charactersToUse = ip.Length;
            for (int i = 0; i < ip.Length; i++)
            {
                if (chars[i] == 0)
                {
                    charactersToUse = i;
                }
            }

            ip = ip.Substring(0, charactersToUse);
            DebugLogger.SLogLine(this, 5,
                                 "IP address is " + ip);
            r["clientIP"] = ip;

            int bps = 0;
            // Asked only after the IP query succeeds. A failure here throws away the IP already
            // read and returns null.
            success = GetBps(connectionHandle, ref bps);
            if (!success)
            {
                DebugLogger.SLogLine(this, 0,
                                     "failed to get SQM dynamic dialup data (0)");
                return null;
            }
            DebugLogger.SLogLine(this, 5,
                                 "BPS dialup connection speed is " + bps.ToString());
            // Stored as text, like every column in this table.
            r["baudRate"] = bps.ToString();

            r["PPPLCPExtensions"] = "0";
            r["softwareCompression"] = "0";
            r["serverIP"] = "";

            oSQMs.Rows.Add(r);
            // Called after the row is added, so the table goes to the caller with that row
            // committed rather than pending.
            oSQMs.AcceptChanges();
            DebugLogger.SLogLine(this, 1, 
                                 "End GetSQM");
            return oSQMs;
        }

        /// <summary>
        /// Turns a result code into a fixed name and never throws. Codes with no assigned name come
        /// back as "Unmapped error" followed by the number, for example "Unmapped error 42".
        /// </summary>
        public string MapRasErrorToString(int error)
        {
            string result = "Unmapped error " + error.ToString();

            // Code 0 and code 1 are listed, and so is each code from 600 to 758, plus 778. For
            // example, 676 gives "RAS_ERROR_LINE_BUSY" and 691 gives
            // "RAS_ERROR_AUTHENTICATION_FAILURE".
            switch (error)
            {
                case 0:
                    result = "SUCCESS";
                    break;
                case 1:
                    result = "RAS_ERROR_APPLICATION_ERROR";
                    break;
                case 600:
                    result = "RAS_ERROR_PENDING";
                    break;
                case 601:
                    result = "RAS_ERROR_INVALID_PORT_HANDLE";
                    break;
                case 602:
                    result = "RAS_ERROR_PORT_ALREADY_OPEN";
                    break;
                case 603:
                    result = "RAS_ERROR_BUFFER_TOO_SMALL";
                    break;
                case 604:
                    result = "RAS_ERROR_WRONG_INFO_SPECIFIED";
                    break;
                case 605:
                    result = "RAS_ERROR_CANNOT_SET_PORT_INFO";
                    break;
                case 606:
                    result = "RAS_ERROR_PORT_NOT_CONNECTED";
                    break;
                case 607:
                    result = "RAS_ERROR_EVENT_INVALID";
                    break;
                case 608:
                    result = "RAS_ERROR_DEVICE_DOES_NOT_EXIST";
                    break;
                case 609:
                    result = "RAS_ERROR_DEVICETYPE_DOES_NOT_EXIST";
                    break;
                case 610:
                    result = "RAS_ERROR_BUFFER_INVALID";
                    break;
                case 611:
                    result = "RAS_ERROR_ROUTE_NOT_AVAILABLE";
                    break;
                case 612:
                    result = "RAS_ERROR_ROUTE_NOT_ALLOCATED";
                    break;
                case 613:
                    result = "RAS_ERROR_INVALID_COMPRESSION_SPECIFIED";
                    break;
                case 614:
                    result = "RAS_ERROR_OUT_OF_BUFFERS";
                    break;
                case 615:
                    result = "RAS_ERROR_PORT_NOT_FOUND";
                    break;
                case 616:
                    result = "RAS_ERROR_ASYNC_REQUEST_PENDING";
                    break;
                case 617:
                    result = "RAS_ERROR_ALREADY_DISCONNECTING";
                    break;
                case 618:
                    result = "RAS_ERROR_PORT_NOT_OPEN";
                    break;
                case 619:
                    result = "RAS_ERROR_PORT_DISCONNECTED";
                    break;
                case 620:
                    result = "RAS_ERROR_NO_ENDPOINTS";
                    break;
                case 621:
                    result = "RAS_ERROR_CANNOT_OPEN_PHONEBOOK";
                    break;
                case 622:
                    result = "RAS_ERROR_CANNOT_LOAD_PHONEBOOK";
                    break;
                case 623:
                    result = "RAS_ERROR_CANNOT_FIND_PHONEBOOK_ENTRY";
                    break;
                case 624:
                    result = "RAS_ERROR_CANNOT_WRITE_PHONEBOOK";
                    break;
                case 625:
                    result = "RAS_ERROR_CORRUPT_PHONEBOOK";
                    break;
                case 626:
                    result = "RAS_ERROR_CANNOT_LOAD_STRING";
                    break;
                case 627:
                    result = "RAS_ERROR_KEY_NOT_FOUND";
                    break;
                case 628:
                    result = "RAS_ERROR_DISCONNECTION";
                    break;
                case 629:
                    result = "RAS_ERROR_REMOTE_DISCONNECTION";
                    break;
                case 630:
                    result = "RAS_ERROR_HARDWARE_FAILURE";
                    break;
                case 631:
                    result = "RAS_ERROR_USER_DISCONNECTION";
                    break;
                case 632:
                    result = "RAS_ERROR_INVALID_SIZE";
                    break;
                case 633:
                    result = "RAS_ERROR_PORT_NOT_AVAILABLE";
                    break;
                case 634:
                    result = "RAS_ERROR_CANNOT_PROJECT_CLIENT";
                    break;
                case 635:
                    result = "RAS_ERROR_UNKNOWN";
                    break;
                case 636:
                    result = "RAS_ERROR_WRONG_DEVICE_ATTACHED";
                    break;
                case 637:
                    result = "RAS_ERROR_BAD_STRING";
                    break;
                case 638:
                    result = "RAS_ERROR_REQUEST_TIMEOUT";
                    break;
                case 639:
                    result = "RAS_ERROR_CANNOT_GET_LANA";
                    break;
                case 640:
                    result = "RAS_ERROR_NETBIOS_ERROR";
                    break;
                case 641:
                    result = "RAS_ERROR_SERVER_OUT_OF_RESOURCES";
                    break;
                case 642:
                    result = "RAS_ERROR_NAME_EXISTS_ON_NET";
                    break;
                case 643:
                    result = "RAS_ERROR_SERVER_GENERAL_NET_FAILURE";
                    break;
                case 644:
                    result = "RAS_ERROR_WARNING_MSG_ALIAS_NOT_ADDED";
                    break;
                case 645:
                    result = "RAS_ERROR_AUTH_INTERNAL";
                    break;
                case 646:
                    result = "RAS_ERROR_RESTRICTED_LOGON_HOURS";
                    break;
                case 647:
                    result = "RAS_ERROR_ACCT_DISABLED";
                    break;
                case 648:
                    result = "RAS_ERROR_PASSWD_EXPIRED";
                    break;
                case 649:
                    result = "RAS_ERROR_NO_DIALIN_PERMISSION";
                    break;
                case 650:
                    result = "RAS_ERROR_SERVER_NOT_RESPONDING";
                    break;
                case 651:
                    result = "RAS_ERROR_FROM_DEVICE";
                    break;
                case 652:
                    result = "RAS_ERROR_UNRECOGNIZED_RESPONSE";
                    break;
                case 653:
                    result = "RAS_ERROR_MACRO_NOT_FOUND";
                    break;
                case 654:
                    result = "RAS_ERROR_MACRO_NOT_DEFINED";
                    break;
                case 655:
                    result = "RAS_ERROR_MESSAGE_MACRO_NOT_FOUND";
                    break;
                case 656:
                    result = "RAS_ERROR_DEFAULTOFF_MACRO_NOT_FOUND";
                    break;
                case 657:
                    result = "RAS_ERROR_FILE_COULD_NOT_BE_OPENED";
                    break;
                case 658:
                    result = "RAS_ERROR_DEVICENAME_TOO_LONG";
                    break;
                case 659:
                    result = "RAS_ERROR_DEVICENAME_NOT_FOUND";
                    break;
                case 660:
                    result = "RAS_ERROR_NO_RESPONSES";
                    break;
                case 661:
                    result = "RAS_ERROR_NO_COMMAND_FOUND";
                    break;
                case 662:
                    result = "RAS_ERROR_WRONG_KEY_SPECIFIED";
                    break;
                case 663:
                    result = "RAS_ERROR_UNKNOWN_DEVICE_TYPE";
                    break;
                case 664:
                    result = "RAS_ERROR_ALLOCATING_MEMORY";
                    break;
                case 665:
                    result = "RAS_ERROR_PORT_NOT_CONFIGURED";
                    break;
                case 666:
                    result = "RAS_ERROR_DEVICE_NOT_READY";
                    break;
                case 667:
                    result = "RAS_ERROR_READING_INI_FILE";
                    break;
                case 668:
                    result = "RAS_ERROR_NO_CONNECTION";
                    break;
                case 669:
                    result = "RAS_ERROR_BAD_USAGE_IN_INI_FILE";
                    break;
                case 670:
                    result = "RAS_ERROR_READING_SECTIONNAME";
                    break;
                case 671:
                    result = "RAS_ERROR_READING_DEVICETYPE";
                    break;
                case 672:
                    result = "RAS_ERROR_READING_DEVICENAME";
                    break;
                case 673:
                    result = "RAS_ERROR_READING_USAGE";
                    break;
                case 674:
                    result = "RAS_ERROR_READING_MAXCONNECTBPS";
                    break;
                case 675:
                    result = "RAS_ERROR_READING_MAXCARRIERBPS";
                    break;
                case 676:
                    result = "RAS_ERROR_LINE_BUSY";
                    break;
                case 677:
                    result = "RAS_ERROR_VOICE_ANSWER";
                    break;
                case 678:
                    result = "RAS_ERROR_NO_ANSWER";
                    break;
                case 679:
                    result = "RAS_ERROR_NO_CARRIER";
                    break;
                case 680:
                    result = "RAS_ERROR_NO_DIALTONE";
                    break;
                case 681:
                    result = "RAS_ERROR_IN_COMMAND";
                    break;
                case 682:
                    result = "RAS_ERROR_WRITING_SECTIONNAME";
                    break;
                case 683:
                    result = "RAS_ERROR_WRITING_DEVICETYPE";
                    break;
                case 684:
                    result = "RAS_ERROR_WRITING_DEVICENAME";
                    break;
                case 685:
                    result = "RAS_ERROR_WRITING_MAXCONNECTBPS";
                    break;
                case 686:
                    result = "RAS_ERROR_WRITING_MAXCARRIERBPS";
                    break;
                case 687:
                    result = "RAS_ERROR_WRITING_USAGE";
                    break;
                case 688:
                    result = "RAS_ERROR_WRITING_DEFAULTOFF";
                    break;
                case 689:
                    result = "RAS_ERROR_READING_DEFAULTOFF";
                    break;
                case 690:
                    result = "RAS_ERROR_EMPTY_INI_FILE";
                    break;
                case 691:
                    result = "RAS_ERROR_AUTHENTICATION_FAILURE";
                    break;
                case 692:
                    result = "RAS_ERROR_PORT_OR_DEVICE";
                    break;
                case 693:
                    result = "RAS_ERROR_NOT_BINARY_MACRO";
                    break;
                case 694:
                    result = "RAS_ERROR_DCB_NOT_FOUND";
                    break;
                case 695:
                    result = "RAS_ERROR_STATE_MACHINES_NOT_STARTED";
                    break;
                case 696:
                    result = "RAS_ERROR_STATE_MACHINES_ALREADY_STARTED";
                    break;
                case 697:
                    result = "RAS_ERROR_PARTIAL_RESPONSE_LOOPING";
                    break;
                case 698:
                    result = "RAS_ERROR_UNKNOWN_RESPONSE_KEY";
                    break;
                case 699:
                    result = "RAS_ERROR_RECV_BUF_FULL";
                    break;
                case 700:
                    result = "RAS_ERROR_CMD_TOO_LONG";
                    break;
                case 701:
                    result = "RAS_ERROR_UNSUPPORTED_BPS";
                    break;
                case 702:
                    result = "RAS_ERROR_UNEXPECTED_RESPONSE";
                    break;
                case 703:
                    result = "RAS_ERROR_INTERACTIVE_MODE";
                    break;
                case 704:
                    result = "RAS_ERROR_BAD_CALLBACK_NUMBER";
                    break;
                case 705:
                    result = "RAS_ERROR_INVALID_AUTH_STATE";
                    break;
                case 706:
                    result = "RAS_ERROR_WRITING_INITBPS";
                    break;
                case 707:
                    result = "RAS_ERROR_X25_DIAGNOSTIC";
                    break;
                case 708:
                    result = "RAS_ERROR_ACCT_EXPIRED";
                    break;
                case 709:
                    result = "RAS_ERROR_CHANGING_PASSWORD";
                    break;
                case 710:
                    result = "RAS_ERROR_OVERRUN";
                    break;
                case 711:
                    result = "RAS_ERROR_RASMAN_CANNOT_INITIALIZE";
                    break;
                case 712:
                    result = "RAS_ERROR_BIPLEX_PORT_NOT_AVAILABLE";
                    break;
                case 713:
                    result = "RAS_ERROR_NO_ACTIVE_ISDN_LINES";
                    break;
                case 714:
                    result = "RAS_ERROR_NO_ISDN_CHANNELS_AVAILABLE";
                    break;
                case 715:
                    result = "RAS_ERROR_TOO_MANY_LINE_ERRORS";
                    break;
                case 716:
                    result = "RAS_ERROR_IP_CONFIGURATION";
                    break;
                case 717:
                    result = "RAS_ERROR_NO_IP_ADDRESSES";
                    break;
                case 718:
                    result = "RAS_ERROR_PPP_TIMEOUT";
                    break;
                case 719:
                    result = "RAS_ERROR_PPP_REMOTE_TERMINATED";
                    break;
                case 720:
                    result = "RAS_ERROR_PPP_NO_PROTOCOLS_CONFIGURED";
                    break;
                case 721:
                    result = "RAS_ERROR_PPP_NO_RESPONSE";
                    break;
                case 722:
                    result = "RAS_ERROR_PPP_INVALID_PACKET";
                    break;
                case 723:
                    result = "RAS_ERROR_PHONE_NUMBER_TOO_LONG";
                    break;
                case 724:
                    result = "RAS_ERROR_IPXCP_NO_DIALOUT_CONFIGURED";
                    break;
                case 725:
                    result = "RAS_ERROR_IPXCP_NO_DIALIN_CONFIGURED";
                    break;
                case 726:
                    result = "RAS_ERROR_IPXCP_DIALOUT_ALREADY_ACTIVE";
                    break;
                case 727:
                    result = "RAS_ERROR_ACCESSING_TCPCFGDLL";
                    break;
                case 728:
                    result = "RAS_ERROR_NO_IP_RAS_ADAPTER";
                    break;
                case 729:
                    result = "RAS_ERROR_SLIP_REQUIRES_IP";
                    break;
                case 730:
                    result = "RAS_ERROR_PROJECTION_NOT_COMPLETE";
                    break;
                case 731:
                    result = "RAS_ERROR_PROTOCOL_NOT_CONFIGURED";
                    break;
                case 732:
                    result = "RAS_ERROR_PPP_NOT_CONVERGING";
                    break;
                case 733:
                    result = "RAS_ERROR_PPP_CP_REJECTED";
                    break;
                case 734:
                    result = "RAS_ERROR_PPP_LCP_TERMINATED";
                    break;
                case 735:
                    result = "RAS_ERROR_PPP_REQUIRED_ADDRESS_REJECTED";
                    break;
                case 736:
                    result = "RAS_ERROR_PPP_NCP_TERMINATED";
                    break;
                case 737:
                    result = "RAS_ERROR_PPP_LOOPBACK_DETECTED";
                    break;
                case 738:
                    result = "RAS_ERROR_PPP_NO_ADDRESS_ASSIGNED";
                    break;
                case 739:
                    result = "RAS_ERROR_CANNOT_USE_LOGON_CREDENTIALS";
                    break;
                case 740:
                    result = "RAS_ERROR_TAPI_CONFIGURATION";
                    break;
                case 741:
                    result = "RAS_ERROR_NO_LOCAL_ENCRYPTION";
                    break;
                case 742:
                    result = "RAS_ERROR_NO_REMOTE_ENCRYPTION";
                    break;
                case 743:
                    result = "RAS_ERROR_REMOTE_REQUIRES_ENCRYPTION";
                    break;
                case 744:
                    result = "RAS_ERROR_IPXCP_NET_NUMBER_CONFLICT";
                    break;
                case 745:
                    result = "RAS_ERROR_INVALID_SMM";
                    break;
                case 746:
                    result = "RAS_ERROR_SMM_UNINITIALIZED";
                    break;
                case 747:
                    result = "RAS_ERROR_NO_MAC_FOR_PORT";
                    break;
                case 748:
                    result = "RAS_ERROR_SMM_TIMEOUT";
                    break;
                case 749:
                    result = "RAS_ERROR_BAD_PHONE_NUMBER";
                    break;
                case 750:
                    result = "RAS_ERROR_WRONG_MODULE";
                    break;
                case 751:
                    result = "RAS_ERROR_PPP_MAC";
                    break;
                case 752:
                    result = "RAS_ERROR_PPP_LCP";
                    break;
                case 753:
                    result = "RAS_ERROR_PPP_AUTH";
                    break;
                case 754:
                    result = "RAS_ERROR_PPP_NCP";
                    break;
                case 755:
                    result = "RAS_ERROR_POWER_OFF";
                    break;
                case 756:
                    result = "RAS_ERROR_POWER_OFF_CD";
                    break;
                case 757:
                    result = "RAS_ERROR_DIAL_ALREADY_IN_PROGRESS";
                    break;
                case 758:
                    result = "RAS_ERROR_RASAUTO_CANNOT_INITIALIZE";
                    break;
                // Cases 759 to 777 only break without assigning, so they keep the default text.
                // For example, 765 returns "Unmapped error 765", the same as a code that has no
                // case at all.
                case 759:
                    break;
                case 760:
                    break;
                case 761:
                    break;
                case 762:
                    break;
                case 763:
                    break;
                case 764:
                    break;
                case 765:
                    break;
                case 766:
                    break;
                case 767:
                    break;
                case 768:
                    break;
                case 769:
                    break;
                case 770:
                    break;
                case 771:
                    break;
                case 772:
                    break;
                case 773:
                    break;
                case 774:
                    break;
                case 775:
                    break;
                case 776:
                    break;
                case 777:
                    break;
                case 778:
                    // The only named code above 758. The numbers between this case and the last
                    // named one all fall back to the default text.
                    result = "RAS_ERROR_UNABLE_TO_AUTHENTICATE_SERVER";
                    break;
            }

            return result;
        }

    }
}
