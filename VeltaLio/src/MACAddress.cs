/*
 * Holds a six-byte hardware address and converts it to and from colon-separated upper-case hex
 * text such as 0A:1B:2C:3D:4E:5F.
 */
using System;

namespace VeltaLio
{
	/// <summary>
	/// Summary description for MACAddress.
	/// </summary>
	public class MACAddress
	{
		protected byte[]	mMacAddress;

		public MACAddress()
		{
			mMacAddress = new byte[6];
			for (int i = 0; i < 6; ++i)
				mMacAddress[i] = 0;
		}

		/// <summary>
		/// Copies the first six bytes of data, so a shorter array throws.
		/// </summary>
		public MACAddress(byte[] data)
		{
			mMacAddress = new byte[6];
			for (int i = 0; i < 6; ++i ) 
				mMacAddress[i] = data[i];
		}

		public MACAddress(string data)
		{
			mMacAddress = this.ToBytes(data);
		}

		public override string ToString()
		{
			string HexStr = "0123456789ABCDEF";
			string res = "";
			for ( int i = 0; i < 6; ++ i )
			{
				// Each byte becomes two digits, high nibble first: 0xAB gives 'A' then 'B'.
				int low = mMacAddress[i] & 0x0F;
				int high = (mMacAddress[i] & 0xF0) >> 4 ;				
				res += HexStr.Substring (high, 1 );
				res += HexStr.Substring (low, 1 );
				if ( i != 5 )
					res += ":";
			}			
			return res;
		}

		protected byte[] ToBytes(string data)
		{
			string HexStr = "0123456789ABCDEF";
			byte[] byteData = new byte [6];
			for (int i=0; i <6; ++i )
				byteData[i] = 0x00;

			try 
			{								
				// Reads two digits per byte and drops one separator after each of the first five
				// bytes, so 17 characters are expected.
				for (int i=0; i < 6; ++i )
				{
					char hi = data[0];
					data = data.Remove(0,1);
					byteData[i] = Convert.ToByte(HexStr.IndexOf(hi));
					byteData[i] <<= 4;
					char lo = data[0];
					data = data.Remove(0,1);
					byteData[i] |= Convert.ToByte(HexStr.IndexOf(lo));
					if (i != 5) 
						data = data.Remove(0,1);
				}
			}
			catch
			{
                // A short string, or a character missing from the upper-case HexStr, ends up here.
                // Bytes not yet decoded stay zero.
                DebugLogger.SLogError(null, 0, "MACAddress string to bytes threw");
            }
			return byteData;
		}

	}
}
