/*
 * Exposes one diagnostic method that ignores both arguments and always returns "Okay".
 */
using System;

namespace DiagnosticAssembly
{
    public class Diagnostic
    {
        public Diagnostic()
        {
        }

        public String DiagTest(String iString, int iInt)
        {
            return "Okay";
        }
    }
}
