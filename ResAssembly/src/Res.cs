/*
 * Loads localized strings from an embedded resource table, and images and icons from file paths.
 * Any exception is logged through DebugLogger, and the caller gets an empty string or null instead
 * of the exception.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using VeltaLio;

namespace ResAssembly
{
    public class Res
    {
        /// <summary>
        /// Static, so constructing any Res replaces the manager and culture used by every instance.
        /// </summary>
        private static ResourceManager msResMan;
        private static CultureInfo msCultureInfo;

        public Res(CultureInfo iInfo)
        {
            msResMan     = new ResourceManager("mivaRen.ResStrings", GetType().Assembly);
            msCultureInfo = iInfo;
        }

        public string GetResString(string iStringID)
        {
            // Stays empty only when the lookup throws; a missing key makes GetString return null,
            // which is passed through unchanged.
            string aReturn = "";

            try
            {
                aReturn = msResMan.GetString(iStringID, msCultureInfo);
            }
            catch (Exception e)
            {
                DebugLogger.SLogLine(this, 0, "GetResString E0001");
                DebugLogger.SLogSuppLine(this, 0, e.Message);
            }

            return aReturn;
        }

        public Bitmap GetResImage(string iImagePath)
        {
            try
            {
                return new Bitmap(iImagePath);
            }
            catch (Exception e)
            {
                DebugLogger.SLogLine(this, 0, "GetResImage E0001");
                DebugLogger.SLogSuppLine(this, 0, e.Message);
            }

            // Reached only after a failed load, so callers must check for null.
            return null;
        }

        public Icon GetResIcon(string iIconPath)
        {
            try
            {
                // The icon is read from a read-only stream, which is closed before the icon is
                // returned.
                FileStream aStm = new FileStream(iIconPath, FileMode.Open, FileAccess.Read);
                Icon aIcon = new Icon(aStm);
                aStm.Close();
                return aIcon;
            }
            catch (Exception e)
            {
                DebugLogger.SLogLine(this, 0, "GetResIcon E0001");
                DebugLogger.SLogSuppLine(this, 0, e.Message);
            }

            return null;
        }
    }
}
