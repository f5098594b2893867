using System;
using VeltaLio;

namespace WirelessAssembly
{
	/// <summary>
	/// Single fixed-size interface status record with no cursor; its Length field is set to the
	/// padded size.
	/// </summary>
	internal class WZCInterface
	{
		protected static readonly int lengthOffset             = 0;
		protected static readonly int guidLengthOffset         = lengthOffset + 4;
		protected static readonly int guidNameOffset           = guidLengthOffset + 4;
		/// <summary>
		/// Guid and Descr each reserve 256 bytes, which is 128 UTF-16 characters.
		/// </summary>
		protected static readonly int descrLengthOffset        = guidNameOffset + 256;
		protected static readonly int descrNameOffset          = descrLengthOffset + 4;
		protected static readonly int mediaStateOffset         = descrNameOffset + 256;
		protected static readonly int mediaTypeOffset          = mediaStateOffset + 4;
		protected static readonly int physicalMediaTypeOffset  = mediaTypeOffset+ 4;
		protected static readonly int infraModeOffset          = physicalMediaTypeOffset + 4;
		protected static readonly int authModeOffset           = infraModeOffset + 4;
		protected static readonly int wepStatusOffset          = authModeOffset + 4;
		protected static readonly int ctlFlagsOffset           = wepStatusOffset + 4;
		protected static readonly int capabilitiesOffset       = ctlFlagsOffset + 4;
		protected static readonly int ssidLengthOffset		   = capabilitiesOffset + 4;
		protected static readonly int ssidOffset               = ssidLengthOffset + 4;
		protected static readonly int bssidOffset              = ssidOffset + 64;

		/// <summary>
		/// Worked size: bssidOffset is 624, so the record is 630 bytes, padded to 632.
		/// </summary>
		protected static int mSize =  bssidOffset + 6;

		protected byte[] mData;

		public WZCInterface () 
		{
			if (mSize % 4 !=  0) 
				mSize += 4 - (mSize % 4);		// size must be multiple of 4

			mData = new byte[mSize];

			for (int i = 0; i < mSize; i++) 
				mData[i] = 0;

			// Length is written after the size has been padded, so it reports 632 rather than 630.
			BitConverter.GetBytes(mSize).CopyTo (mData, lengthOffset);
		}

		public byte[] Data 
		{ 
			get 
			{ return mData; } 
		}
		/*
		 * 	DWORD				Length;						// Length of structure
		 * 	DWORD				GroupDescrLength;			// in chars
		 * 	INTF_KEY			Guid;						// interface group name
		 * 	DWORD				DescrLength;				// in chars
		 * 	char				Descr[WZCTL_INTF_DESCR_LENGTH_MAX];	// Permanent Device Description
		 * 	DWORD				MediaState;					// enum Ndis505 device media state connected/disconnected
		 * 	DWORD				MediaType;					// enum NdisMediaType
		 * 	DWORD				PhysicalMediaType;			// enum NdisPhysicalMediumMax
		 * 	DWORD				InfraMode;					// desired infrastucture mode
		 * 	DWORD				AuthMode;					// desired authentication mode
		 * 	DWORD				WepStatus;					// current privacy settings, enum DOT11_PRIVACY_MODE
		 * 	DWORD				CtlFlags;					// interface configuration status flags - WZC_CTL_XXX
		 * 	DWORD				Capabilities;				// capabilities flags
		 * 	DWORD				SsidLength;					// Length of Ssid
		 * 	UCHAR				Ssid[WZCCTL_MAX_WEPK_MATERIAL];// Ssid, just caching
		 * 	DOT11_MAC_ADDRESS	Bssid;						// Bssid of currently associated AP
		 */

		public string Guid 
		{ 
			get 
			{ 
				// GroupDescrLength is taken as a character count; two bytes are read per character
				// from guidNameOffset.
				int length = BitConverter.ToInt32 (mData, guidLengthOffset);
				char[] sz = new char[length];
				
				for (int i = 0; i < length; i++)  
					sz[i] = BitConverter.ToChar(mData, guidNameOffset + (i * 2));

				return new String(sz, 0, length);
			} 
		}

		public string Descr 
		{ 
			get 
			{ 
				int length = BitConverter.ToInt32 (mData, descrLengthOffset);
				char[] sz = new char[length];
                			
				for (int i = 0; i < length; i++)  
					sz[i] = BitConverter.ToChar(mData, descrNameOffset + (i * 2));

				return new String(sz, 0, length);
			} 
		}

		public uint MediaState         { get { return BitConverter.ToUInt32 (mData, mediaStateOffset); } }
		public uint MediaType          { get { return BitConverter.ToUInt32 (mData, mediaTypeOffset); } }
		public uint PhysicalMediaType  { get { return BitConverter.ToUInt32 (mData, physicalMediaTypeOffset); } }
		public int  InfraMode		   { get { return BitConverter.ToInt32 (mData, infraModeOffset); } }
		public int  AuthMode		   { get { return BitConverter.ToInt32 (mData, authModeOffset); } }
		public int  WepStatus          { get { return BitConverter.ToInt32 (mData, wepStatusOffset); } }
		public int  CtlFlags		   { get { return BitConverter.ToInt32 (mData, ctlFlagsOffset); } }
		public int  Capabilities       { get { return BitConverter.ToInt32 (mData, capabilitiesOffset); } }
		public int  SsidLength         { get { return BitConverter.ToInt32 (mData, ssidLengthOffset); } }

		public string Ssid 
		{ 
			get 
			{
				// SsidLength is read on every loop pass, so the stored value controls both the
				// array and how many characters are read.
				char[] sz = new char[SsidLength];
                			
				for (int i = 0; i < SsidLength; i++)  
					sz[i] = BitConverter.ToChar(mData, ssidOffset + (i * 2));

				return new String(sz, 0, SsidLength); 
			} 
		}

		public MACAddress Bssid 
		{ 
			get 
			{ 
				byte[] temp = new byte[6];
                			
				for (int i = 0; i < 6; i++)  
					temp[i] = mData[i + bssidOffset];

				return new MACAddress(temp); 
			} 
		}
	}
}
