/*
 * Keeps one plug-in object at a time. SetAuthenticator stores the credentials and replaces
 * whatever plug-in was loaded before. Each of the four AP methods runs through call, which turns a
 * missing plug-in, a null result or an exception into the string "error". The credentials are
 * passed on only by APLogin.
 */
using System;

using VeltaLio;
using taltaFen;

namespace mivaRen
{
    /// <summary>
    /// Loads the hotspot login plug-in that a network's access procedure names and passes the
    /// connector's calls on to it. AccessProc "XX.N" names the class AP_XX_NAssembly.AP_XX_N in
    /// install/AP_XX_NAssembly.dll; an empty or unknown one gives NONE.1. A plug-in that cannot be
    /// called, returns null or throws gives "error".
    /// </summary>
    public class AuthenticationWrapper : BaseAssemblyWrapper
    {
        public static AuthenticationWrapper SMakeInstance(string iInstallDir)
        {
            AuthenticationWrapper lWrapper = new AuthenticationWrapper();
            lWrapper.mInstallDir = iInstallDir;
            return lWrapper;
        }

        public void SetAuthenticator(string iAccessProc, string iUserName, string iPassword)
        {
            mUserName = iUserName;
            mPassword = iPassword;
            // If the named plug-in does not load, NONE.1 is loaded in its place.
            if (!load(iAccessProc))
                load("NONE.1");
        }

        public string APInit()
        {
            return call(delegate (BaseAuthenticator a) { return a.AP_Init(); });
        }

        public string APLogin()
        {
            return call(delegate (BaseAuthenticator a) { return a.AP_Login(mUserName, mPassword); });
        }

        public string APLogout()
        {
            return call(delegate (BaseAuthenticator a) { return a.AP_Logout(); });
        }

        public string APShutdown()
        {
            return call(delegate (BaseAuthenticator a) { return a.AP_Shutdown(); });
        }

        private bool load(string iAccessProc)
        {
            // Upper-casing makes the name case-insensitive: "ab.2" and "AB.2" both give AP_AB_2. A
            // null or empty value, a value without exactly one dot, or one with an empty part such
            // as "AB." is rejected before anything is unloaded.
            string[] lParts = (iAccessProc == null ? "" : iAccessProc.ToUpper()).Split('.');
            if (lParts.Length != 2 || lParts[0] == "" || lParts[1] == "")
                return false;
            string lName = "AP_" + lParts[0] + "_" + lParts[1];
            // The old object and assembly are released before the new name is set, so only one
            // plug-in is loaded at a time; on the first load DestructObject gets "".
            DestructObject(mClassName);
            UnloadAssembly();
            // Example: "XX.3" gives class AP_XX_3Assembly.AP_XX_3, loaded from AP_XX_3Assembly.dll
            // in the install directory.
            mClassName = lName + "Assembly." + lName;
            return LoadAssembly(FileHelpers.AppendPath(mInstallDir, lName + "Assembly.dll"))
                && ConstructObject(mClassName, Type.EmptyTypes, new object[0]);
        }

        private string call(Func<BaseAuthenticator, string> iCall)
        {
            // A loaded object that is not a BaseAuthenticator counts as no plug-in: nothing is
            // called and the result is "error".
            BaseAuthenticator lAuthenticator = mObject as BaseAuthenticator;
            try
            {
                string lResult = lAuthenticator == null ? null : iCall(lAuthenticator);
                return lResult == null ? "error" : lResult;
            }
            catch (Exception e)
            {
                // The log line holds the loaded class name and only the exception's message.
                DebugLogger.SLogError(this, 0, mClassName + " threw " + e.Message);
                return "error";
            }
        }

        private string mInstallDir;
        private string mClassName = "";
        private string mUserName;
        private string mPassword;
    }
}
