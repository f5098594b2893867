/*
 * Holds a fixed number of 224-byte wireless profile records in one array, laid out as the struct
 * described below and read one at a time through a cursor. The constructor zeroes the array and
 * writes the record size into each record's Length field, and a caller fills the rest through
 * Data. The caller then calls MoveNext before each record and reads its fields, and each accessor
 * adds the cursor index times the record size to a fixed field offset. Reading before the first
 * MoveNext, or after MoveNext has run past the last record, throws.
 */
using System;
using VeltaLio;

namespace WirelessAssembly
{
	internal class WZCConfigCollection
	{
		/// <summary>
		/// Offsets are cumulative byte positions within one record. The MAC field takes 8 bytes,
		/// the SSID and the key material take 64 bytes each, SupportedRates takes 8, and every
		/// other field takes 4.
		/// </summary>
		protected static readonly int lengthOffset             = 0;
		protected static readonly int ctlFlagsOffset           = lengthOffset + 4;
		protected static readonly int macAddressOffset         = ctlFlagsOffset + 4;
		protected static readonly int ssidLengthOffset         = macAddressOffset + 8;
		protected static readonly int ssidOffset               = ssidLengthOffset + 4;
		/// <summary>
		/// Worked out, SSID chars start at 20, Privacy at 84, SupportedRates at 124, KeyMaterial at
		/// 140, AuthenticationMode at 204 and AuthDataLen at 220.
		/// </summary>
		protected static readonly int privacyOffset            = ssidOffset + 64;
		protected static readonly int rssiOffset               = privacyOffset + 4;
		protected static readonly int networkTypeInUseOffset   = rssiOffset + 4;
		protected static readonly int beaconPeriodOffset       = networkTypeInUseOffset + 4;
		protected static readonly int atimWindowOffset         = beaconPeriodOffset + 4;
		protected static readonly int dsConfigOffset           = atimWindowOffset + 4;
		protected static readonly int hopPatternOffset         = dsConfigOffset + 4;
		protected static readonly int hopSetOffset             = hopPatternOffset + 4;
		protected static readonly int dwellTimeOffset          = hopSetOffset + 4;
		protected static readonly int infrastructureModeOffset = dwellTimeOffset + 4;
		protected static readonly int supportedRatesOffset     = infrastructureModeOffset + 4;
		protected static readonly int keyIndexOffset           = supportedRatesOffset + 8;
		protected static readonly int keyLengthOffset          = keyIndexOffset + 4;
		protected static readonly int keyMaterialOffset        = keyLengthOffset + 4;
		protected static readonly int authenticationModeOffset = keyMaterialOffset + 64;
		protected static readonly int enable8021xOffset        = authenticationModeOffset + 4;
		protected static readonly int eapFlagsOffset           = enable8021xOffset + 4;
		protected static readonly int eapTypeOffset            = eapFlagsOffset + 4;
		protected static readonly int authDataLenOffset        = eapTypeOffset + 4;

		/// <summary>
		/// The record ends just past AuthDataLen at 220 + 4 = 224, a multiple of 4, so no bytes are
		/// reserved for the AuthData array named in the layout below.
		/// </summary>
		protected static int mSize =  authDataLenOffset + 4;

		protected byte[] mData;
		protected int mCount;
		protected int mIteration;

		public WZCConfigCollection (int count) 
		{
			// 224 is already a multiple of 4, so the size stays 224. Because mSize is static, any
			// change made here would apply to all instances.
			if (mSize % 4 !=  0) 
				mSize += 4 - (mSize % 4);		// size must be multiple of 4

			mIteration = -1;
			mCount = count;
			// With count 0 the array is empty, and the first MoveNext throws.
			mData = new byte[mSize * count];

			for (int i = 0; i < mData.Length; i++) 
				mData[i] = 0;

			// Each record's first four bytes are preset to 224 before the caller fills the array;
			// record 1's Length sits at byte 224.
			for (int i = 0; i < count; i++) 
				BitConverter.GetBytes(mSize).CopyTo (mData, lengthOffset + (i * mSize));
		}


		public void MoveNext () 
		{ 
			mIteration++; 
			// The cursor is not reset after an overflow. It stays at mCount, so every later
			// accessor also throws.
			if ((mIteration >= mCount) || (mIteration < 0))
				throw new  System.Exception("WZCConfigCollection overflow exception");
		}


		public int Count { get { return mCount; } }

		/// <summary>
		/// Returns the backing array itself, not a copy, so bytes written through it are what the
		/// accessors later read.
		/// </summary>
		public byte[] Data { get { return mData; } }


		/* All of the member functions listed in the "get" section below access
		 * the byte array mData, which holds one record per profile - each call 
		 * to a "get" access of any sequential field goes to a specific address 
		 * location in the byte array based on the iteration
		 * 
		 * Each record has the following layout:
		 * 
		 * 	typedef struct _DOT11_OID_EU_PROFILES
		 * 	{
		 * 		DWORD				Length;						// Length of structure (method property is embedded here)
		 * 		DWORD				CtlFlags;					// one available in current scan, see above WZC_CTL_XXX
		 * 		DOT11_MAC_ADDRESS	MacAddress;					// Bssid 
		 * 		DWORD				SsidLength;					// Length of Ssid
		 * 		UCHAR				Ssid[WZCCTL_MAX_WEPK_MATERIAL];				// Ssid value
		 * 		DWORD				Privacy;					// Enum DOT11_PRIVACY_MODE
		 * 		DWORD				Rssi;						// in dBms, WZCCTL_RSSI_IS_INVALID means ignore
		 * 		DWORD				NetworkTypeInUse;			// Enum DOT11_NETWORK_mode_enum
		 * 		DWORD				BeaconPeriod;				// IBSS only
		 * 		DWORD				AtimWindow;					// IBSS only
		 * 		DWORD				DSConfig;					// current channel frequency, in Khz
		 * 		DWORD				HopPattern;					// IBSS only
		 * 		DWORD				HopSet;						// IBSS only
		 * 		DWORD				DwellTime;					// IBSS only
		 * 		DWORD				InfrastructureMode;			// Enum DOT11_BSS_TYPE (just caching)
		 * 		DOT11_RATE_SET		SupportedRates;				// supported rates bit mask (just caching)
		 * 		DWORD				KeyIndex;					// DOT11_KEY_ID_INVALID means key is new
		 * 		DWORD				KeyLength;					// in bytes, 0 means this settings is disabled and not usable for any join
		 * 		UCHAR				KeyMaterial[WZCCTL_MAX_WEPK_MATERIAL];	// key material for KeyIndex
		 * 		DWORD				AuthenticationMode;			// Enum DOT11_AUTH_MODE
		 * 		DWORD				Enable8021x;				// enum OneX
		 * 		DWORD				EapFlags;					// enum EapFlags
		 * 		DWORD				EapType;					// creds in registry for this EAP type
		 * 		DWORD				AuthDataLen;				// ExtraAuthData length
		 * 		UCHAR				AuthData[WZCCTL_MAX_IN_AUTH_DATA];		// ExtraAuthData
		 * 	}DOT11_OID_EU_PROFILES;
		 */

		public string KeyMaterial
		{
			get 
			{
				// KeyLength is used as a char count, and each char is two bytes from offset 140,
				// so a KeyLength of 5 reads record bytes 140 to 149. Each use of KeyLength
				// re-reads the field and repeats the cursor check.
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				char[] temp = new char[this.KeyLength];

				for (int i = 0; i < this.KeyLength; i++)  
					temp[i] = BitConverter.ToChar(mData, keyMaterialOffset + (i * 2) + (mIteration * mSize));
			
				// The uint count is cast to int for the String constructor, and a zero KeyLength
				// gives an empty string.
				return new String(temp, 0, (int)this.KeyLength);
			}
		}

		public MACAddress MacAddress
		{
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				byte[] temp = new byte[6];

				// Only the first 6 of the 8 bytes at offset 8 are copied, and a new MACAddress is
				// built on each read.
				for (int i = 0; i < 6; i++)  
					temp[i] = mData[i + macAddressOffset + (mIteration * mSize)];
			
				return new MACAddress(temp);
			}
		}

		public byte[] SupportedRates
		{
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				// A fresh 8-byte copy is returned on each call, so changing it leaves the record
				// untouched.
				byte[] temp = new byte[8];

				for (int i = 0; i < 8; i++)  
					temp[i] = mData[i + supportedRatesOffset + (mIteration * mSize)];
			
				return temp;
			}
		}

		public string Ssid 
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				// SsidLength is re-read on each loop pass. For record 1 it comes from 16 + 224 =
				// 240, and the chars come from 244 on.
				char[] sz = new char[SsidLength];
                			
				for (int i = 0; i < SsidLength; i++)  
					sz[i] = BitConverter.ToChar(mData, ssidOffset + (i * 2) + (mIteration * mSize));

				// A zero SsidLength yields an empty string, and a negative one throws when the
				// char array is made.
				return new String(sz, 0, SsidLength); 
			} 
		}


		public int SsidLength							
		{ 
			get 
			{ 
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToInt32(mData, ssidLengthOffset + (mIteration * mSize)); 
			} 
		}

		public int NetworkTypeInUse						
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToInt32(mData, networkTypeInUseOffset + (mIteration * mSize)); 
			} 
		}

		public int InfrastructureMode 
		{	
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToInt32(mData, infrastructureModeOffset + (mIteration * mSize)); 
			} 
		}

		public int AuthenticationMode 
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToInt32(mData, authenticationModeOffset + (mIteration * mSize)); 
			} 
		}

		public int Enable8021x							
		{ 
			get 
			{ 
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToInt32(mData, enable8021xOffset + (mIteration * mSize)); 
			} 
		}

		public int CtlFlags								
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToInt32(mData, ctlFlagsOffset + (mIteration * mSize)); 
			} 
		}

		public int Rssi									
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToInt32(mData, rssiOffset + (mIteration * mSize)); 
			} 
		}

		public uint Privacy								
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				// Privacy and the fields after it are read as unsigned, so a stored 0xFFFFFFFF
				// comes back as 4294967295 rather than the -1 the signed accessors above would
				// give.
				return BitConverter.ToUInt32(mData, privacyOffset + (mIteration * mSize)); 
			} 
		}

		public uint BeaconPeriod						
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				// BeaconPeriod through DwellTime occupy bytes 96 to 119 as consecutive four-byte
				// fields.
				return BitConverter.ToUInt32(mData, beaconPeriodOffset + (mIteration * mSize)); 
			} 
		}

		public uint AtimWindow							
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToUInt32(mData, atimWindowOffset + (mIteration * mSize)); 
			} 
		}

		public uint DSConfig							
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToUInt32(mData, dsConfigOffset + (mIteration * mSize)); 
			} 
		}

		public uint HopPattern							
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToUInt32(mData, hopPatternOffset + (mIteration * mSize)); 
			} 
		}

		public uint HopSet								
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToUInt32(mData, hopSetOffset + (mIteration * mSize)); 
			} 
		}

		public uint DwellTime							
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToUInt32(mData, dwellTimeOffset + (mIteration * mSize)); 
			} 
		}

		public uint KeyIndex							
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToUInt32(mData, keyIndexOffset + (mIteration * mSize)); 
			} 
		}

		public uint KeyLength							
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				// KeyMaterial uses this value as the number of two-byte chars to read.
				return BitConverter.ToUInt32(mData, keyLengthOffset + (mIteration * mSize)); 
			} 
		}
		
		public uint EapFlags							
		{ 
			get 
			{ 
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToUInt32(mData, eapFlagsOffset + (mIteration * mSize)); 
			} 
		}

		public uint EapType								
		{ 
			get 
			{ 
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				return BitConverter.ToUInt32(mData, eapTypeOffset + (mIteration * mSize)); 
			} 
		}

		public uint AuthDataLen							
		{ 
			get 
			{ 
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("WZCConfigCollection overflow exception");

				// This is the last field of the record, so for record n it sits at 220 + n * 224.
				return BitConverter.ToUInt32(mData, authDataLenOffset + (mIteration * mSize)); 
			} 
		}
	}
}
