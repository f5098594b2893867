/*
 * Holds one 68-byte SSID record, a four-byte char count followed by up to 32 two-byte chars, which
 * a caller fills through Data. Ssid rebuilds the string from the stored count.
 */
using System;

namespace WirelessAssembly
{
	internal class SSID
	{
		protected byte[] mData;

		protected static readonly int ssidLenOffset = 0;
		protected static readonly int ssidOffset    = ssidLenOffset + 4;

		protected int  mSize;

		public SSID()	
		{
			mSize = 4 + (32 * 2);

			if (mSize % 4 !=  0) 
				mSize += 4 - (mSize % 4);		// size must be multiple of 4

			int tempSize = mSize;
			mData = new byte[tempSize];

			for (int i = 0; i < tempSize; i++) 
				mData[i] = 0;
		}

		public int  ItemSize { get { return mSize; } }

		public byte[] Data { get { return mData; } }

		public int SsidLength
		{
			get 
			{
				return BitConverter.ToInt32(mData, ssidLenOffset); 
			}
		}

		public string Ssid
		{ 
			
			get 
			{ 
				// A zero count gives an empty string, and a negative one makes the char array
				// allocation throw.
				int length = BitConverter.ToInt32 (mData, ssidLenOffset);
				char[] sz = new char[length];
                			
				for (int i = 0; i < length; i++)  
					sz[i] = BitConverter.ToChar(mData, ssidOffset + (i * 2));

				return new String(sz, 0, length); 
			}
		}
	}
}
