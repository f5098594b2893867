/*
 * Reads text lines from a stream in which each byte is XORed with the complement of a running
 * position counter. ReadLine decodes one byte at a time. When the stream can seek, iscrlf peeks at
 * the next byte and consumes a second line-break byte, advancing the counter to match.
 */
using System.IO;
using System.Text;

namespace taltaFen
{
	/// <summary>
	/// Class used to read encrypted files written by sydeTixFileEncryptWriter
	/// </summary>
	public class sydeTixFileEncryptReader: BinaryReader
	{
		int mCounter;

		public sydeTixFileEncryptReader(System.IO.Stream iStream):base(iStream)
		{
			mCounter = 0;
		}
		public sydeTixFileEncryptReader(System.IO.Stream iStream,System.Text.Encoding iEncoding): base(iStream,iEncoding)
		{
			mCounter  = 0;
		}

		private bool iscrlf(int iChar) // carriage return or line feed - indicates new line
		{
			if(iChar == '\n' || iChar == '\r') 
			{
				int iCharNext = -1;
				if (this.BaseStream.CanSeek)
				{
					long iPos = this.BaseStream.Position;
					iCharNext = this.BaseStream.ReadByte();
					this.BaseStream.Position = iPos;
				}
				
				if (iCharNext == -1) return true;
				// Byte n decodes as (b ^ ~n) & 255. For n=0 the complement is all ones, so a raw
				// 0xF5 decodes to 0x0A, a line feed.
				iCharNext = ((iCharNext^~mCounter) & 255);
				if(iCharNext == '\n' || iCharNext == '\r') 
				{
					this.ReadByte();
					mCounter++;
				}

				return true;
			}
			return false;
		}

		public string ReadLine()
		{
			string str="";
			int iChar=0;
			try
			{
				iChar = (this.ReadByte());
				iChar = ((iChar^~mCounter) & 255);
				mCounter++;
				
				while(!iscrlf(iChar))
				{
					str += (char)iChar;
					iChar = (this.ReadByte());
					iChar = ((iChar ^~mCounter) & 255);
					mCounter++;
				}
			}
			catch
			{
				// Any exception, such as reaching the end of the stream, ends the line. Null is
				// returned only when nothing was read.
				if(str == "") return null;
			}
			return str;
		}
	}
}
