/*
 * Holds one fixed-size byte record describing a network adapter and decodes its fields on demand.
 * The record holds a 32-bit name length, a 260-character UTF-16 name, an 8-byte MAC area, a 32-bit
 * IP-string length and a 16-character UTF-16 IP string. The constructor allocates a zeroed buffer
 * of ItemSize bytes, which a caller fills through Data. The properties then read from that buffer
 * at the static offsets.
 */
using System;
using VeltaLio;

namespace HardwareAssembly
{
    class AdapterAddressInfo
    {
        static protected readonly int adapterNameLenOffset = 0;
        static protected readonly int adapterNameOffset = adapterNameLenOffset + sizeof(System.Int32);
        /// <summary>
        /// sizeof(char) is 2, so the name area takes 520 bytes: the offsets run 0, 4 and 524 up to
        /// here, then 532 and 536, which gives mSize 568.
        /// </summary>
        static protected readonly int macAddressOffset = adapterNameOffset + 260 * sizeof(char);

        static protected readonly int ipAddressLenOffset = macAddressOffset + 8 * sizeof(byte);
        static protected readonly int ipAddressOffset = ipAddressLenOffset + sizeof(System.Int32);
        static protected int mSize = ipAddressOffset + 16 * sizeof(char);
        protected byte[] mData;

        public AdapterAddressInfo()
        {
            // Rounds up to a multiple of 4; with the layout above, 568 is already aligned, so
            // nothing is added. mSize is static, so this runs on the shared value for every
            // instance.
            mSize += (mSize % 4 == 0 ? 0 : 4 - (mSize % 4));
            mData = new byte[mSize];
            for (int i = 0; i < mSize; ++i)
                mData[i] = 0;
        }

        public Int32 ItemSize
        {
            get { return mSize; }
        }

        public byte[] Data
        {
            get { return mData; }
        }

        public Int32 AdapterNameLength
        {
            // Read in machine byte order; AdapterName and IpAddress use this count directly, so it
            // must not exceed the 260 or 16 characters reserved.
            get { return System.BitConverter.ToInt32(mData, adapterNameLenOffset); }
        }

        public string AdapterName
        {
            get
            {
                char[] c = new char[AdapterNameLength];
                for (int i = 0; i < AdapterNameLength; ++i)
                    c[i] = System.BitConverter.ToChar(mData, adapterNameOffset + i * sizeof(char));
                return new string(c, 0, AdapterNameLength);
            }
        }

        public Int32 IpAddressLength
        {
            get { return System.BitConverter.ToInt32(mData, ipAddressLenOffset); }
        }

        public string IpAddress
        {
            get
            {
                char[] c = new char[IpAddressLength];
                for (int i = 0; i < IpAddressLength; ++i)
                    c[i] = System.BitConverter.ToChar(mData, ipAddressOffset + i * sizeof(char));
                return new string(c, 0, IpAddressLength);
            }
        }

        public MACAddress MacAddress
        {
            get
            {
                byte[] c = new byte[6];
                // Only the first 6 of the 8 reserved bytes form the address.
                for (int i = 0; i < 6; ++i)
                    c[i] = mData[i + macAddressOffset];
                return new MACAddress(c);
            }
        }
    }

}
