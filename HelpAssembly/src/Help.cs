using System;
using System.Globalization;
using System.IO;

using VeltaLio;
using taltaFen;

namespace HelpAssembly
{
    /// <summary>
    /// Provides help to callers. 
    /// </summary>
    public class Help
    {
        private string mHelpFile = "";
        private string mPegHelp = "\\windows\\peghelp.exe";
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="iHelpPath">Not currently used.</param>
        public Help(string iHelpPath)
        {
            // mHelpFile starts empty, so this check never returns here and the help file is always
            // determined.
            if (mHelpFile != "")
                return;
            determineHelpFile(iHelpPath);
        }

        /// <summary>
        /// Prepares to call up the help.
        /// </summary>
        /// <param name="iString">Help topic anchor. The main contents are shown if null or empty.</param>
        /// <returns>True if presentation successful, false if an error occured.</returns>
        public bool DoHelp(string iString)
        {
            // Any exception while launching the viewer is logged and reported as false rather than
            // thrown to the caller.
            try
            {
                return doHelp(iString);
            }
            catch (Exception e)
            {
                DebugLogger.SLogLine(this, 0, "DoHelp E0001");
                DebugLogger.SLogSuppLine(this, 0, e.Message);
                return false;
            }
        }

        /// <summary>
        /// See DoHelp.
        /// </summary>
        protected bool doHelp(string iString)
        {
            DebugLogger.SLogLine(this, 1, "Start doHelp");
            string tHelpTopic = mHelpFile;

            
            // An empty or null topic becomes the MAIN_CONTENTS anchor, giving e.g.
            // "file:\Windows\jalsaLor3Help.htm#MAIN_CONTENTS".
            if ((iString == null) || (iString == ""))
            {
                tHelpTopic += "MAIN_CONTENTS";
            }
            else
            {
                tHelpTopic += iString;
            }

            DebugLogger.SLogLine(this, 5, "00001");
            DebugLogger.SLogSuppLine(this, 10, "mPegHelp " + mPegHelp);
            DebugLogger.SLogSuppLine(this, 10, "tHelpTopic " + tHelpTopic);
            bool lResultFlag = Win32.CSharpCreateProcess(mPegHelp, tHelpTopic);

            DebugLogger.SLogLine(this, 1, "End doHelp");

            return lResultFlag;
        }

        /// <summary>
        /// Identifies the help file to use.
        /// Creates a shortcut pointing to the help file.
        /// </summary>
        /// <param name="iHelpPath">Not currently used.</param>
        private void determineHelpFile(string iHelpPath)
        {
            DebugLogger.SLogLine(this, 1, "Start determineHelpFile");

            // Base path ends in a dot so a two-letter culture code plus ".htm" can be appended, or
            // just "htm" for the default page.
            mHelpFile = "\\Windows\\jalsaLor3Help.";

            DebugLogger.SLogLine(this, 5, "00001");
            DebugLogger.SLogSuppLine(this, 10, "mHelpFile: " + mHelpFile);
            
            string tFileName = mHelpFile;
            string tLanguageCode = System.Globalization.CultureInfo.CurrentCulture.Name;
            // Only the language part of the culture name is kept, so "de-AT" and "de-DE" both
            // select "\Windows\jalsaLor3Help.de.htm". Substring throws if the culture name is shorter
            // than two characters, as the invariant culture's empty name is.
            tLanguageCode = tLanguageCode.Substring(0, 2);
            tFileName += tLanguageCode + ".htm";

            DebugLogger.SLogLine(this, 5, "00002");
            DebugLogger.SLogSuppLine(this, 10, "tFileName: " + tFileName);
            
            if (File.Exists(tFileName))
            {
                DebugLogger.SLogLine(this, 5, "00003");
                FileHelpers.MakeFileWritable(tFileName);
                mHelpFile = "file:" + tFileName + "#";
            }
            else
            {
                DebugLogger.SLogLine(this, 5, "00004");
                tFileName = mHelpFile + "htm";
                FileHelpers.MakeFileWritable(tFileName);
                // The trailing "#" lets doHelp append a topic anchor directly to the file URL.
                mHelpFile = "file:" + mHelpFile + "htm#";
            }

            DebugLogger.SLogLine(this, 5, "00005");
            DebugLogger.SLogSuppLine(this, 10, "mHelpFile: " + mHelpFile);

            DebugLogger.SLogLine(this, 5, "00006");
            string tProductName = AppHelpers.GetPrivateProfileString("", "ProductName", "mivaRen");
            string tShortcutFile = "\\windows\\help\\" + tProductName + "Help.lnk";
            // Any existing shortcut of the same name is overwritten on each construction.
            TextWriter tFile = new StreamWriter(tShortcutFile);
            // Shortcut body is the target's length, a "#", then the quoted path;
            // "\Windows\jalsaLor3Help.htm" gives 22#"\Windows\jalsaLor3Help.htm".
            tFile.Write(tFileName.Length.ToString() + "#\"" + tFileName + "\"");
            tFile.Close();

            DebugLogger.SLogLine(this, 5, "00007");
            DebugLogger.SLogSuppLine(this, 10, "tShortcutFile: " + tShortcutFile);

            DebugLogger.SLogLine(this, 1, "End determineHelpFile");
        }

    }
}
