/*
 * Lays out count fixed-size modem records back to back in one byte buffer and reads them through a
 * cursor. The constructor sizes, zeroes and stamps the buffer, and a caller fills it through Data.
 * The caller then calls MoveNext and reads the current record, whose fields sit at field offset
 * plus mIteration*mSize.
 */
using System;

namespace DialUpAssembly
{
	/// <summary>
	/// Summary description for ModemInfoCollection.
	/// </summary>
	public class ModemInfoCollection
	{
		protected static readonly int	lengthOffset				= 0;
		protected static readonly int	modemNameLengthOffset		= lengthOffset + 4;
		protected static readonly int	modemNameOffset				= modemNameLengthOffset + 4;
		protected static readonly int	modemTypeLengthOffset		= modemNameOffset + 256;
		protected static readonly int	modemTypeOffset				= modemTypeLengthOffset + 4;
		/// <summary>
		/// Record size in bytes is 4+4+256+4+32 = 300, already a multiple of four.
		/// </summary>
		protected static int			mSize						= modemTypeOffset + 32;
		
		protected byte[]				mData;
		protected int					mCount;
		protected int					mIteration;

		public ModemInfoCollection(int count)
		{
			// Rounds the shared static size up to a multiple of four; once aligned, later
			// constructions add nothing.
			mSize	+= mSize%4 == 0 ? 0 : 4 - mSize%4;
			mIteration = -1;
			mCount = count;

			mData	= new byte[mSize*count];

			for (int i=0; i < mData.Length; i++)
				mData[i] = 0;

			// Each record begins with its own size as a four-byte integer; for example, record 1
			// gets 300 written at byte 300.
			for (int j=0; j < count; j++)
				BitConverter.GetBytes(mSize).CopyTo(mData, lengthOffset + j*mSize);
		}

		public void MoveNext()
		{
			// The cursor starts at -1, so the first call selects record 0; with count 0, the first
			// call throws.
			mIteration ++;
			
			if (mIteration >= mCount || mIteration < 0)
				throw new Exception("ModemInfoCollection overflow exception");
		}

		public int Count
		{
			get {return mCount;}
		}
		public byte[] Data
		{
			get {return mData;}
		}
		public string Name
		{
			get 
			{
				if (mIteration >= mCount || mIteration < 0)
					throw new Exception("ModemInfoCollection overflow exception");
				
				char[] str = new char[NameLength];
				
				for (int i=0; i < NameLength; i++)
				{
					// Each character takes two bytes, so character i of record r sits at 8 + 2i +
					// 300r; the 256-byte region holds 128 characters.
					str[i] = BitConverter.ToChar(mData, modemNameOffset + i*2 + mIteration*mSize);
				}

				return new string(str, 0, NameLength);
			}
		}
		public int NameLength
		{
			get 
			{
				if (mIteration >= mCount || mIteration < 0)
					throw new Exception("ModemInfoCollection overflow exception");
				
				return BitConverter.ToInt32(mData, modemNameLengthOffset + mIteration*mSize);
			}
		}
		public string Type
		{
			get 
			{
				if (mIteration >= mCount || mIteration < 0)
					throw new Exception("ModemInfoCollection overflow exception");
				
				char[] str = new char[TypeLength];
				
				for (int i=0; i < TypeLength; i++)
				{
					// The type region is 32 bytes, room for 16 characters, read the same way from
					// offset 268 of the record.
					str[i] = BitConverter.ToChar(mData, modemTypeOffset + i*2 + mIteration*mSize);
				}

				return new string(str, 0, TypeLength);
			}
		}
		public int TypeLength
		{
			get 
			{	
				if (mIteration >= mCount || mIteration < 0)
					throw new Exception("ModemInfoCollection overflow exception");
				
				return BitConverter.ToInt32(mData, modemTypeLengthOffset + mIteration*mSize);
			}
		}
	}
}
