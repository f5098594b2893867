/*
 * Builds a single 148-byte record that holds an SSID, an EAPOL value, authentication,
 * infrastructure and WEP-status codes, and a WEP key, and reads these fields back. The second
 * constructor writes each field through the property setters. The setters copy BitConverter bytes
 * at fixed offsets into the array that Data returns, and strings are stored as two-byte chars.
 */
using System;

namespace WirelessAssembly
{
	internal class ConnectionInfo
	{
		protected static readonly int ssidLenOffset     = 0;
		protected static readonly int ssidOffset        = ssidLenOffset + 4;
		protected static readonly int eapolOffset       = ssidOffset + 64;
		protected static readonly int authOffset        = eapolOffset + 4;
		protected static readonly int infraOffset       = authOffset + 4;
		protected static readonly int wepEnabledOffset  = infraOffset + 4;
		protected static readonly int wepKeyOffset      = wepEnabledOffset + 4;
	

		/// <summary>
		/// 4 + 64 + 4 + 4 + 4 + 4 + 64 = 148, a multiple of 4, so the padding in the default
		/// constructor leaves it unchanged. Because it is static, every instance shares this size.
		/// </summary>
		protected static int mSize =  4 + 64 + 4 + 4 + 4 + 4 + (32 * 2);

		protected byte[] mData;

		/// <summary>
		/// Default
		/// </summary>
		public ConnectionInfo()	
		{
			if (mSize % 4 !=  0) 
				mSize += 4 - (mSize % 4);		// size must be multiple of 4

			mData = new byte[mSize];

			for (int i = 0; i < mSize; i++) 
				mData[i] = 0;
		}

		public ConnectionInfo (
			string ssid,
			int eapol ,
			eAuthenticationMode authMode, 
			eInfrastructureMode infraMode, 
			eWepStatus privacy, 
			string wepKey) 
		{
			mData = new byte[mSize];

			for (int i = 0; i < mSize; i++) 
				mData[i] = 0;
			
			// cast to integer values for passing to dllimport arguments

			this.Ssid			= ssid;
			this.Eapol			= eapol;
			this.Authentication	= (int) authMode;
			this.Infrastructure = (int) infraMode;
			this.WepEnabled		= (int) privacy;
			this.WepKey			= wepKey;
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
				int length = BitConverter.ToInt32 (mData, ssidLenOffset);
				char[] sz = new char[length];
                			
				for (int i = 0; i < length; i++)  
					sz[i] = BitConverter.ToChar(mData, ssidOffset + (i * 2));

				return new String(sz, 0, length); 
			}
			set 
			{
				// The stored length is the char count, not the byte count, and each char then
				// takes two bytes from offset 4. A null value throws NullReferenceException here.
				BitConverter.GetBytes(value.Length).CopyTo (mData, ssidLenOffset);	

				for (int i = 0; i < value.Length; i++)  
					BitConverter.GetBytes(value[i]).CopyTo (mData, ssidOffset + (i * 2));
			}
		}

		
		public int Eapol
		{ 
			get { return BitConverter.ToInt32 (mData, eapolOffset); } 
			set { BitConverter.GetBytes(value).CopyTo (mData, eapolOffset); }
		}

		public int Authentication
		{ 
			get { return BitConverter.ToInt32(mData, authOffset); } 
			set { BitConverter.GetBytes(value).CopyTo (mData, authOffset); }
		}

		public int Infrastructure	
		{ 
			get { return BitConverter.ToInt32 (mData, infraOffset); } 
			set { BitConverter.GetBytes(value).CopyTo (mData, infraOffset); }
		}

		public int WepEnabled         
		{
			get { return BitConverter.ToInt32 (mData, wepEnabledOffset); } 
			set { BitConverter.GetBytes(value).CopyTo (mData, wepEnabledOffset); }
		}

		public string WepKey 
		{ 
			get 
			{ 
				// The key field holds 32 two-byte chars at bytes 84 to 147. Reading stops at the
				// first zero char, so a full 32-char key returns all 32.
				char[] temp = new char[32];
				int i;

				for (i = 0; i < 32; i++)
				{	
					temp[i] = BitConverter.ToChar(mData, wepKeyOffset + (i * 2));
					if (temp[i] == 0) break;
				}
				return new String(temp, 0, i);
			} 

			set
			{
				// Clearing all 32 chars first keeps a shorter new key from ending in leftovers of
				// an older one, since the getter stops at the first zero.
				for (int i = 0; i < 32; i++)
					mData[wepKeyOffset + (i * 2)] = mData[wepKeyOffset + (i * 2) + 1] = 0;

				for (int i = 0; i < value.Length; i++)
					BitConverter.GetBytes(value[i]).CopyTo (mData, wepKeyOffset + (i * 2));
			}
		}
	}
}
