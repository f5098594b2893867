/*
 * Mirrors a native adapter record: pointers to caller-supplied name buffers, their filled lengths,
 * and an interface type code.
 */
using System;

namespace HardwareAssembly
{
    public struct AdapterInfo
    {
        public unsafe char* adapterName;
        public Int32 adapterNameLength;
        public unsafe char* friendlyName;
        public Int32 friendlyNameLength;
        public Int32 ifType;
	}

}
