/*
 * Holds a fixed number of 88-byte scan records in one zeroed byte array and reads them one at a
 * time through a cursor. A caller fills the array through Data, then calls MoveNext before each
 * record and reads its fields. Each accessor adds the record index times the record size to a
 * fixed field offset. Reading before the first MoveNext, or after MoveNext has run past the last
 * record, throws.
 */
using System;
using VeltaLio;

namespace WirelessAssembly
{
	internal class BSSID_LIST_Collection
	{
		protected byte[] mData;
		protected int mSize;
		protected int mCount;
		protected int mIteration;

		public BSSID_LIST_Collection (int count) 
		{
			// -1 places the cursor before record 0, so MoveNext must run before any field is read.
			mIteration = -1;
			mCount = count;

			mSize = 88;

			// 88 is already a multiple of 4, so the size stays 88, and the offsets below end
			// exactly there (inFrastructureOffset 84 plus 4).
			if (mSize % 4 !=  0) 
				mSize += 4 - (mSize % 4);		// size must be multiple of 4

			int tempSize = count * mSize;
			mData = new byte[tempSize];

			for (int i = 0; i < tempSize; i++) 
				mData[i] = 0;

		}

		protected static readonly int lengthOffset         = 0;
		protected static readonly int rssiOffset           = lengthOffset;
		protected static readonly int macAddressOffset     = lengthOffset + 4;
		protected static readonly int ssidLengthOffset     = macAddressOffset + 8;
		protected static readonly int ssidOffset           = ssidLengthOffset + 4;
		protected static readonly int privacyOffset        = ssidOffset + 64;
		protected static readonly int inFrastructureOffset = privacyOffset + 4;

		public void MoveNext () 
		{ 
			mIteration++; 
			// With count 3, three calls select records 0, 1 and 2. The fourth leaves the cursor at
			// 3 and throws, and later reads keep throwing because the cursor is never reset.
			if ((mIteration >= mCount) || (mIteration < 0))
				throw new  System.Exception("BSSID_LIST_Collection overflow exception");
		}

		public int  Count { get { return mCount; } }
		public int  ItemSize { get { return mSize; } }

		public byte[] Data { get { return mData; } }

		public string Ssid 
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("BSSID_LIST_Collection overflow exception");

				// For record 2 the length is read at 12 + 2 * 88 = 188. The chars follow as
				// two-byte units from offset 16.
				int length = BitConverter.ToInt32(mData, ssidLengthOffset + (mIteration * mSize));
				char[] sz = new char[length];
                			
				for (int i = 0; i < length; i++)  
					sz[i] = BitConverter.ToChar(mData, ssidOffset + (i * 2) + (mIteration * mSize));

				return new String(sz, 0, length); 
			} 
		}

		public int Rssi
		{
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("BSSID_LIST_Collection overflow exception");

				return BitConverter.ToInt32(mData, rssiOffset + (mIteration * mSize)); 
			}
		}

		public int SsidLength
		{
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("BSSID_LIST_Collection overflow exception");

				return BitConverter.ToInt32(mData, ssidLengthOffset + (mIteration * mSize)); 
			}
		}

		public int Privacy
		{
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("BSSID_LIST_Collection overflow exception");

				return BitConverter.ToInt32(mData, privacyOffset + (mIteration * mSize)); 
			}
		}

		public int InfrastructureMode
		{
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("BSSID_LIST_Collection overflow exception");

				return BitConverter.ToInt32(mData, inFrastructureOffset + (mIteration * mSize)); 
			}
		}

		public string MacAddress
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("BSSID_LIST_Collection overflow exception");

				byte[] temp = new byte[6];

				// The MAC field at offset 4 spans 8 bytes, but only its first 6 are copied.
				for (int i = 0; i < 6; i++)  
					temp[i] = mData[macAddressOffset + i + (mIteration * mSize)];

				MACAddress mac = new MACAddress(temp);
				return mac.ToString(); 
			}
		}
	}
}
