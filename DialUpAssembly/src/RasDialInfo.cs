/*
 * Builds a single fixed-size byte record holding a user name, password and domain. Each string is
 * stored as a four-byte character count followed by two-byte characters. The constructor zeroes
 * the buffer and writes the record size into its first four bytes. Setters write the count and the
 * characters, getters read the count back and rebuild the string, and Data exposes that same
 * buffer.
 */
using System;

namespace DialUpAssembly
{
	/// <summary>
	/// Summary description for class RasDialInfo.
	/// </summary>
	public class RasDialInfo
	{
		protected static readonly int	lengthOffset			= 0;
		protected static readonly int	userNameLengthOffset	= lengthOffset + 4;
		protected static readonly int	userNameOffset			= userNameLengthOffset + 4;
		protected static readonly int	passwordLengthOffset	= userNameOffset + 512;
		protected static readonly int	passwordOffset			= passwordLengthOffset + 4;
		protected static readonly int	domainLengthOffset		= passwordOffset + 512;
		protected static readonly int	domainOffset			= domainLengthOffset + 4;
		/// <summary>
		/// Raw size is 1040 + 30 = 1070; the constructor pads it by 2 to 1072 so it is a multiple
		/// of four.
		/// </summary>
		protected static int			mSize					= domainOffset + 30;
		
		protected byte[]				mData;

		public RasDialInfo() // create a new ras dial info
		{
			// The size is static and shared, and after the first padding it is aligned, so later
			// instances keep 1072.
			mSize	+= mSize%4 == 0 ? 0 : 4 - mSize%4;

			mData	= new byte[mSize];

			for (int i=0; i < mData.Length; i++)
				mData[i] = 0;

			BitConverter.GetBytes(mSize).CopyTo(mData, lengthOffset);
		}

		public byte[] Data
		{
			get {return mData;}
		}
		public int UserNameLength
		{
			get {return BitConverter.ToInt32(mData, userNameLengthOffset);}
		}
		public string UserName
		{
			get 
			{
				char[] str = new char[UserNameLength];
				
				for (int i=0; i < UserNameLength; i++)
				{
					str[i] = BitConverter.ToChar(mData, userNameOffset + i*2);
				}

				return new string(str, 0, UserNameLength);
			}
			set 
			{
				// The length field holds the character count, not the byte count; characters from
				// a longer earlier value beyond the new count stay in the buffer but are not read
				// back.
				BitConverter.GetBytes(value.Length).CopyTo(mData, userNameLengthOffset);

				for (int i=0; i < value.Length; i++)
				{
					BitConverter.GetBytes(value[i]).CopyTo(mData, userNameOffset + i*2);
				}
			}
		}
		public int PasswordLength
		{
			get {return BitConverter.ToInt32(mData, passwordLengthOffset);}
		}
		public string Password
		{
			get 
			{
				// The user name and password regions are 512 bytes each, room for 256 characters.
				char[] str = new char[PasswordLength];
				
				for (int i=0; i < PasswordLength; i++)
				{
					str[i] = BitConverter.ToChar(mData, passwordOffset + i*2);
				}

				return new string(str, 0, PasswordLength);
			}
			set 
			{
				BitConverter.GetBytes(value.Length).CopyTo(mData, passwordLengthOffset);

				for (int i=0; i < value.Length; i++)
				{
					BitConverter.GetBytes(value[i]).CopyTo(mData, passwordOffset + i*2);
				}
			}
		}
		public int DomainLength
		{
			get {return BitConverter.ToInt32(mData, domainLengthOffset);}
		}
		public string Domain
		{
			get 
			{
				char[] str = new char[DomainLength];
				
				for (int i=0; i < DomainLength; i++)
				{
					str[i] = BitConverter.ToChar(mData, domainOffset + i*2);
				}

				return new string(str, 0, DomainLength);
			}
			set 
			{
				// The domain region is 30 bytes, room for 15 two-byte characters.
				BitConverter.GetBytes(value.Length).CopyTo(mData, domainLengthOffset);

				for (int i=0; i < value.Length; i++)
				{
					BitConverter.GetBytes(value[i]).CopyTo(mData, domainOffset + i*2);
				}
			}
		}
	}
}
