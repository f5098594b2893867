/*
 * Holds a fixed number of name records, each a four-byte char count followed by two-byte chars, in
 * one zeroed array that a caller fills through Data. Names are read one at a time after MoveNext
 * advances a cursor that starts before the first record.
 */
using System;

namespace WirelessAssembly
{
	internal class InterfaceNameCollection
	{
		protected byte[] mData;
		protected int	 mSize;
		protected int	 mCount;
		protected int	 mIteration;

		protected static readonly int lengthOffset = 0;
		protected static readonly int nameOffset   = lengthOffset + 4;


		public InterfaceNameCollection (int count) 
		{
			// 4 + 254 = 258, and 258 % 4 = 2, so padding raises the record size to 260. Record 1
			// then starts at byte 260, and its name chars start at 264.
			mSize = 4 + 254;

			if (mSize % 4 !=  0) 
				mSize += 4 - (mSize % 4);		// size must be multiple of 4

			mIteration = -1;
			mCount = count;

			int tempSize = count * mSize;
			mData = new byte[tempSize];

			for (int i = 0; i < tempSize; i++) 
				mData[i] = 0;
		}


		public void MoveNext () 
		{ 
			mIteration++; 
			if ((mIteration >= mCount) || (mIteration < 0))
				throw new  System.Exception("InterfaceNameCollection overflow exception");
		}

		public int  Count { get { return mCount; } }
		public int ItemSize { get { return mSize; } }

		public byte[] Data { get { return mData; } }

		public string  Name 
		{ 
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("InterfaceNameCollection overflow exception");

				int length = BitConverter.ToInt32(mData, lengthOffset + (mIteration * mSize));
				char[] sz = new char[length];
                			
				for (int i = 0; i < length; i++)  
					sz[i] = BitConverter.ToChar(mData, nameOffset + (i * 2) + (mIteration * mSize));

				return new String(sz, 0, length); 
			} 
		}

		public int Length
		{
			get 
			{
				if (((mIteration >= mCount) || (mIteration < 0)))
					throw new  System.Exception("InterfaceNameCollection overflow exception");

				return BitConverter.ToInt32(mData, lengthOffset + (mIteration * mSize)); 
			}
		}
	}
}
