using System;
using System.IO;

namespace VeltaLio
{
	/// <summary>
	/// A file stream that encodes the bytes it writes and decodes the bytes it reads.
	/// </summary>
	public class EncryptFileStream : System.IO.FileStream
	{
		private	int		mCounter;
		private	bool	mStripEncoding;
		private	bool	mOpened;

		public bool StripEncoding
		{
			get
			{
				return mStripEncoding;
			}
			set
			{
				mStripEncoding = value;
			}
		}


		/// <summary>
		/// Create an EncryptFileStream
		/// </summary>
		public EncryptFileStream (string iPath, FileMode iMode)
			: base( iPath, iMode)
		{
			mCounter = 0;
			mStripEncoding = false;
			mOpened = true;
		}

		/// <summary>
		/// Create an EncryptFileStream
		/// </summary>
		public EncryptFileStream (string iPath, FileMode iMode, FileAccess iAccess)
			: base( iPath, iMode, iAccess)
		{
			mCounter = 0;
			mStripEncoding = false;
			mOpened = true;
		}

		/// <summary>
		/// Set the initial value of the counter.
		/// </summary>
		/// <param name="iCounter">The initialization value of the counter.</param>
		public void SetCounter(int iCounter)
		{
			mCounter = iCounter;
		}

		/// <summary>
		/// Not seekable once open; while the base stream is being opened it may seek (Mono's
		/// FileStream reads Length and seeks to the end for Append).
		/// </summary>
		public override bool CanSeek
		{
			get
			{
				return mOpened ? false : base.CanSeek;
			}
		}


		/// <summary>
		/// Special read that decodes the input characters.
		/// </summary>
		/// <param name="iBytes">The byte array to fill.</param>
		/// <param name="iOffset">The offset at which to populate.</param>
		/// <param name="iCount">The number of bytes to obtain.</param>
		/// <returns>The number of bytes read.</returns>
		public override int Read(byte[] iBytes, int iOffset, int iCount)
		{
			byte[] tempBytes = new byte[iCount];
			int nbytes = base.Read(tempBytes, 0, iCount);
			int bytesOffset = iOffset;

			for(int i = 0; i < nbytes; i++)
			{
				// each output character is the negation of the exclusive or
				// of the incoming character and a member of the continuing sequence.
				
				// for character conversion the continuing sequence is the absolute value
				// of the counter variable.

				// create the output character.
				iBytes[bytesOffset++] = (byte)((byte)(~tempBytes[i] & 0xFF) ^ (byte)(mCounter & 0xFF)) ;
				mCounter++;
			}
			return nbytes;
		}

		/// <summary>
		/// Special write that encodes the output required.
		/// </summary>
		/// <param name="iBytes">The bytes to write.</param>
		/// <param name="iOffset">Offset from which to start the write.</param>
		/// <param name="iCount">The number of bytes to write.</param>
		public override void Write(byte[] iBytes, int iOffset, int iCount)
		{
			// Seems that WriteAsText doesn't provide a BOM or drop them.
			// Still get the issue of dropping the "non-supported characters"
			// <CR><LF> and ordinary <LF>, so we're just going to strip any
			// byte-order-marks ourselves.
			if(mStripEncoding)
			{
				if(iCount >= 2 && iBytes[0] == 0xFF && iBytes[1] == 0xFE)
				{
					iOffset += 2;
					iCount -= 2;
				}
				else if(iCount >= 2 && iBytes[0] == 0xFE && iBytes[1] == 0xFF)
				{
					iOffset += 2;
					iCount -= 2;
				}
				else if(iCount >= 3 && iBytes[0] == 0xEF && iBytes[1] == 0xBB &&
					iBytes[2] == 0xBF)
				{
					iOffset += 3;
					iCount -= 3;
				}
			}

			if(iCount == 0)
				return;

			// Same allowance as for read
			byte[] tempBytes = new byte[iCount];
			int nbytes = 0;
			int bytesOffset = iOffset;

			while(bytesOffset < (iCount+iOffset))
			{
				// each output character is the negation of the exclusive or
				// of the incoming character and a member of the continuing sequence.
				// for character conversion the continuing sequence is the absolute value
				// of the counter variable.

				// create the output character.
				tempBytes[nbytes] = (byte)((byte)(~iBytes[bytesOffset] & 0xFF) ^ (byte)(mCounter & 0xFF)) ;
				nbytes++;
				mCounter++;
				bytesOffset++;
			}
			base.Write(tempBytes, 0, iCount);
		}

		public override void WriteByte(byte iByte)
		{
			byte[]	mByteArray = new Byte[1];
			mByteArray[0] = iByte;
			Write(mByteArray, 0, 1);
		}

		public override int ReadByte()
		{
			byte[]	mByteArray = new Byte[1];
			if(Read(mByteArray, 0, 1) == 0)
				return -1;
			return mByteArray[0];
		}

	}
}
