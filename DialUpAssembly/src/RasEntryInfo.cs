/*
 * Builds one fixed-size byte record describing a dial entry. It holds an integer country code and
 * dial timeout, plus area code, phone number, device name and device type strings. Each string is
 * stored as a four-byte character count followed by two-byte characters. The constructor zeroes
 * the buffer and writes the record size into the first four bytes. Each property reads or writes
 * its slot at a fixed offset, and Data exposes that same buffer.
 */
using System;

namespace DialUpAssembly
{
	/// <summary>
	/// Summary description for RasEntryInfo.
	/// </summary>
	public class RasEntryInfo
	{
		protected static readonly int	lengthOffset				= 0;
		protected static readonly int	countryCodeOffset			= lengthOffset + 4;
		protected static readonly int	areaCodeLengthOffset		= countryCodeOffset + 4;
		protected static readonly int	areaCodeOffset				= areaCodeLengthOffset + 4;
		protected static readonly int	phoneNumberLengthOffset		= areaCodeOffset + 20;
		protected static readonly int	phoneNumberOffset			= phoneNumberLengthOffset + 4;
		protected static readonly int	deviceNameLengthOffset		= phoneNumberOffset + 256;
		protected static readonly int	deviceNameOffset			= deviceNameLengthOffset + 4;
		protected static readonly int	deviceTypeLengthOffset		= deviceNameOffset + 256;
		protected static readonly int	deviceTypeOffset			= deviceTypeLengthOffset + 4;
		protected static readonly int	dialTimeoutOffset			= deviceTypeOffset + 32;
		/// <summary>
		/// Offsets run 0, 4, 8, 12, 32, 36, 292, 296, 552 and 556, with the timeout at 588; adding
		/// its four bytes gives 592, already a multiple of four.
		/// </summary>
		protected static int			mSize						= dialTimeoutOffset + 4;
		
		protected byte[]					mData;

		public RasEntryInfo() // create a new ras entry
		{
			mSize	+= mSize%4 == 0 ? 0 : 4 - mSize%4;

			mData	= new byte[mSize];

			for (int i=0; i < mData.Length; i++)
				mData[i] = 0;

			// The record opens with its own size, 592.
			BitConverter.GetBytes(mSize).CopyTo(mData, lengthOffset);
		}

		public byte[] Data
		{
			get {return mData;}
		}
		public int CountryCode
		{
			get {return BitConverter.ToInt32(mData, countryCodeOffset);}
			// BitConverter stores the value in machine byte order, as it does every count and
			// character here.
			set {BitConverter.GetBytes(value).CopyTo(mData, countryCodeOffset);}
		}
		public int DialTimeout
		{
			get {return BitConverter.ToInt32(mData, dialTimeoutOffset);}
			set {BitConverter.GetBytes(value).CopyTo(mData, dialTimeoutOffset);}
		}
		public int DeviceNameLength
		{
			get {return BitConverter.ToInt32(mData, deviceNameLengthOffset);}
		}
		public string DeviceName
		{
			get 
			{
				char[] str = new char[DeviceNameLength];
				
				for (int i=0; i < DeviceNameLength; i++)
				{
					str[i] = BitConverter.ToChar(mData, deviceNameOffset + i*2);
				}

				return new string(str, 0, DeviceNameLength);
			}
			set 
			{
				// The count is written first, and the getter relies on it alone to decide how many
				// two-byte characters to read.
				BitConverter.GetBytes(value.Length).CopyTo(mData, deviceNameLengthOffset);

				for (int i=0; i < value.Length; i++)
				{
					BitConverter.GetBytes(value[i]).CopyTo(mData, deviceNameOffset + i*2);
				}
			}
		}
		public int DeviceTypeLength
		{
			get {return BitConverter.ToInt32(mData, deviceTypeLengthOffset);}
		}
		public string DeviceType
		{
			get 
			{
				char[] str = new char[DeviceTypeLength];
				
				for (int i=0; i < DeviceTypeLength; i++)
				{
					str[i] = BitConverter.ToChar(mData, deviceTypeOffset + i*2);
				}

				return new string(str, 0, DeviceTypeLength);
			}
			set 
			{
				BitConverter.GetBytes(value.Length).CopyTo(mData, deviceTypeLengthOffset);

				for (int i=0; i < value.Length; i++)
				{
					BitConverter.GetBytes(value[i]).CopyTo(mData, deviceTypeOffset + i*2);
				}
			}
		}
		public int AreaCodeLength
		{
			get {return BitConverter.ToInt32(mData, areaCodeLengthOffset);}
		}
		public string AreaCode
		{
			get 
			{
				char[] str = new char[AreaCodeLength];
				
				for (int i=0; i < AreaCodeLength; i++)
				{
					str[i] = BitConverter.ToChar(mData, areaCodeOffset + i*2);
				}

				return new string(str, 0, AreaCodeLength);
			}
			set 
			{
				// The area-code region is 20 bytes, room for 10 characters; phone number and
				// device name allow 128 each and device type allows 16.
				BitConverter.GetBytes(value.Length).CopyTo(mData, areaCodeLengthOffset);

				for (int i=0; i < value.Length; i++)
				{
					BitConverter.GetBytes(value[i]).CopyTo(mData, areaCodeOffset + i*2);
				}
			}
		}
		public int PhoneNumberLength
		{
			get {return BitConverter.ToInt32(mData, phoneNumberLengthOffset);}
		}
		public string PhoneNumber
		{
			get 
			{
				// A seven-character phone number stores 7 at byte 32 and its characters at bytes
				// 36 to 49.
				char[] str = new char[PhoneNumberLength];
				
				for (int i=0; i < PhoneNumberLength; i++)
				{
					str[i] = BitConverter.ToChar(mData, phoneNumberOffset + i*2);
				}

				return new string(str, 0, PhoneNumberLength);
			}
			set 
			{
				BitConverter.GetBytes(value.Length).CopyTo(mData, phoneNumberLengthOffset);

				for (int i=0; i < value.Length; i++)
				{
					BitConverter.GetBytes(value[i]).CopyTo(mData, phoneNumberOffset + i*2);
				}
			}
		}
	}
}
