/*
 * Holds one diagnostic plug-in object. SMakeInstance loads the assembly, builds the object and
 * calls DiagTest once with an empty string and 0. Unload destroys the object first and then
 * unloads its assembly.
 */
using System;

using VeltaLio;
using taltaFen;

namespace mivaRen
{
    /// <summary>
    /// Loads install/DiagnosticAssembly.dll, builds its Diagnostic object and runs its test once;
    /// the result goes to the debug log.
    /// </summary>
    public class DiagnosticWrapper : BaseAssemblyWrapper
    {
        private const string mAssemblyAndClassName = "DiagnosticAssembly.Diagnostic";

        public static DiagnosticWrapper SMakeInstance()
        {
            DiagnosticWrapper lDiagnostic = new DiagnosticWrapper();
            // Either a missing assembly or a failed construction throws, so a caller never gets an
            // instance without its object.
            if (!lDiagnostic.LoadAssembly(FileHelpers.AppendPath(AppHelpers.GetInstallDir(), "DiagnosticAssembly.dll"))
                || !lDiagnostic.ConstructObject(mAssemblyAndClassName, Type.EmptyTypes, new object[0]))
                throw new AppExceptions("jalsaLor3App", "Failed to make Diagnostic Object");
            object lResult = lDiagnostic.CallMethod(mAssemblyAndClassName, "DiagTest",
                new Type[] { typeof(string), typeof(int) }, new object[] { "", 0 });
            // A null result logs only the "DiagTest: " prefix, since concatenating null adds
            // nothing.
            DebugLogger.SLogLine(null, 0, "DiagTest: " + lResult);
            return lDiagnostic;
        }

        public void Unload()
        {
            DestructObject(mAssemblyAndClassName);
            UnloadAssembly();
        }
    }
}
