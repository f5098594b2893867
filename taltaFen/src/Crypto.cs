using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using VeltaLio;

namespace taltaFen
{
	//
	// Crypto wrapper class
	//
	public class Crypto
	{
		private class WinApi
		{
			// incomplete p/invoke class to wrapper Win32 crypto API

			// algorithm identifer
			private const uint ALG_CLASS_HASH = (4 << 13);
			private const uint ALG_TYPE_ANY = 0;
			private const uint ALG_CLASS_DATA_ENCRYPT = (3 << 13);
			private const uint ALG_TYPE_STREAM = (4 << 9);
			private const uint ALG_TYPE_BLOCK = 1536;
			private const uint ALG_SID_DES = 1;
			private const uint ALG_SID_RC4 = 1;
			private const uint ALG_SID_RC2 = 2;
			private const uint ALG_SID_MD5 = 3;

			// algorithm identifiers
			public static readonly uint CALG_MD5 = (ALG_CLASS_HASH | ALG_TYPE_ANY | ALG_SID_MD5);
			public static readonly uint CALG_DES = (ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_BLOCK | ALG_SID_DES);
			public static readonly uint CALG_RC2 = (ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_BLOCK | ALG_SID_RC2);
			public static readonly uint CALG_RC4 = (ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_STREAM | ALG_SID_RC4);

			// message that can be passed to CryptAcquireContext
			public const string MS_DEF_PROV = "Microsoft Base Cryptographic Provider v1.0";

			// provider type identifiers
			public const uint PROV_RSA_FULL = 1;

			// CryptAcquireContext dwFlags
			public const uint CRYPT_VERIFYCONTEXT = 0xF0000000;

			// CryptGenKey dwFlags
			public const uint CRYPT_EXPORTABLE = 0x0001;

			// p/invoke "magic strings", actual dll names we're keying on
			private const string CryptDll = "coredll.dll";
			private const string KernelDll = "coredll.dll";

			// dwFlags definitions for WinApi.FormatMessage
			public const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

			// wrpper methods
			[DllImport("coredll.dll")]
			public static extern bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

			[DllImport("coredll.dll")]
			public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

			[DllImport("coredll.dll")]
			public static extern bool CryptDeriveKey(IntPtr hProv, uint Algid, IntPtr hBaseData, uint dwFlags, ref IntPtr phKey);

			[DllImport("coredll.dll")]
			public static extern bool CryptCreateHash(IntPtr hProv, uint Algid, IntPtr hKey, uint dwFlags, ref IntPtr phHash);

			[DllImport("coredll.dll")]
			public static extern bool CryptHashData(IntPtr hHash, byte[] pbData, uint dwDataLen, uint dwFlags);

			[DllImport("coredll.dll")]
			public static extern bool CryptEncrypt(IntPtr hKey, IntPtr hHash, bool Final, uint dwFlags, byte[] pbData, ref uint pdwDataLen, uint dwBufLen);

			[DllImport("coredll.dll")]
			public static extern bool CryptDecrypt(IntPtr hKey, IntPtr hHash, bool Final, uint dwFlags, byte[] pbData, ref uint pdwDataLen);

			[DllImport("coredll.dll")]
			public static extern bool CryptDestroyHash(IntPtr hHash);

			[DllImport("coredll.dll")]
			public static extern bool CryptDestroyKey(IntPtr hKey);

			[DllImport("coredll.dll")]
			public static extern uint GetLastError();

			[DllImport("coredll.dll")]
			public static extern uint FormatMessage(uint dwFlags, string lpSource,
				uint dwMessageId, uint dwLanguageId, StringBuilder lpBuffer,
				uint nSize, string[] Arguments);
		}


		private Crypto() { } // prevent creation


		// Encrypt the specified byte[] using the specified passphrase
		public static byte[] Encrypt(byte[] data, string passphrase)
		{
			byte[] edata = null;
			IntPtr hProv = IntPtr.Zero; // cryptographic service provider handle
			IntPtr hKey = IntPtr.Zero;  // handle to an imported crypovalid key
			try
			{
				// acquire crypto service provider
				// or verify it exists
				bool b = WinApi.CryptAcquireContext(
					ref hProv,
					null,
					WinApi.MS_DEF_PROV,
					WinApi.PROV_RSA_FULL,
					WinApi.CRYPT_VERIFYCONTEXT);
				if (!b)
				{
					DebugLogger.SLogLine(null, 1, "CryptAcquireContext failed");
				}

				// get cryptokey based on passphrase
				hKey = Crypto.GetCryptoKey(hProv, passphrase);
				
				// figure out data length required for encryption
				uint dwCount = (uint)data.Length;
				uint dwBufLen = (uint)data.Length;
				
				// First, query the buffer size required for encryption
				b = WinApi.CryptEncrypt(
					hKey,				// encryption/decryption key
					IntPtr.Zero,		// Cryptographic hash object
					true,				// Final
					0,					// dwFlags
					null, 				// data to encrypt
					ref dwCount, 		// in: count of bytes to encrypt, out: count of bytes encrypted
					dwBufLen);			// total size of buffer
										// reference: http://msdn2.microsoft.com/en-us/library/aa380262.aspx
				if (!b)
				{
					DebugLogger.SLogLine(null, 1, "CryptEncrypt failed");
				}

				// now encrypt, using dwCount as buffer size
				edata = new byte[(int)dwCount];
				Buffer.BlockCopy(data, 0, edata, 0, data.Length);
				dwCount = (uint)data.Length;
				dwBufLen = (uint)edata.Length;
				
				b = WinApi.CryptEncrypt(
					hKey,				// encryption/decryption key
					IntPtr.Zero,		// Cryptographic hash object
					true,				// Final
					0,					// dwFlags
					edata, 				// data to encrypt
					ref dwCount, 		// in: count of bytes to encrypt, out: count of bytes encrypted
					dwBufLen);			// total size of buffer
										// reference: http://msdn2.microsoft.com/en-us/library/aa380262.aspx
				if (!b)
				{
					DebugLogger.SLogLine(null, 1, "CryptEncrypt failed");
					return null;
				}
			}
			finally
			{
				// clean up
				if (hKey != IntPtr.Zero) 
					WinApi.CryptDestroyKey(hKey);
				if (hProv != IntPtr.Zero) 
					WinApi.CryptReleaseContext(hProv, 0);
			}

			return edata; // return encrypted data
		}


		// Decrypt the specified byte[] using the specifed passphrase
		public static byte[] Decrypt(byte[] data, string passphrase)
		{
			byte[] edata = (data.Clone()) as byte[]; // we need a copy since we're going to modify it in CryptDecrypt
			byte[] ddata = null;
			IntPtr hProv = IntPtr.Zero; // cryptographic service provider handle
			IntPtr hKey = IntPtr.Zero;  // handle to an imported crypovalid key
			try
			{
				// acquire crypto service provider
				// or verify it exists
				bool b = WinApi.CryptAcquireContext(
					ref hProv,
					null,
					WinApi.MS_DEF_PROV,
					WinApi.PROV_RSA_FULL,
					WinApi.CRYPT_VERIFYCONTEXT);
				if (!b) 
				{
					DebugLogger.SLogLine(null, 1, "CryptAcquireContext failed");
				}

				// get cryptokey based on passphrase
				hKey = Crypto.GetCryptoKey(hProv, passphrase);
				
				// decrypt data
				uint dwCount = (uint)edata.Length;

				b = WinApi.CryptDecrypt(
					hKey,				// encryption/decryption key
					IntPtr.Zero,		// cryptographic hash
					true,				// Final
					0,					// dwFlags
					edata, 				// data to decrypt
					ref dwCount);		// count of bytes

				if (!b)
				{
					DebugLogger.SLogLine(null, 1, "CryptDecrypt failed");
					return new byte[0];
				}

				// copy decrypted buffer to original data byte[]
				ddata = new byte[(int)dwCount];
				Buffer.BlockCopy(edata, 0, ddata, 0, (int)dwCount);
			}
			finally
			{
				// clean up
				if (hKey != IntPtr.Zero) 
					WinApi.CryptDestroyKey(hKey);
				if (hProv != IntPtr.Zero) 
					WinApi.CryptReleaseContext(hProv, 0);
			}

			return ddata; // return decrypted data
		}


		// Generates a key blob suitable for use in encrypting and decrypting using
		// CryptoAPI. This is the most secure place for this to happen, however it does
		// mean that each call to Encrypt and Decrypt regenerates the key. If someone has his
		// hands on a smart device building a brute force rainbow table from the hash is 
		// a non issue, since the function used to generate the key is in the assembly they 
		// have loaded in memory. It comes down to a careful choice then: security vs. performance
		private static IntPtr GetCryptoKey(IntPtr hProv, string passphrase)
		{
			IntPtr hHash = IntPtr.Zero;
			IntPtr hKey = IntPtr.Zero;
			try
			{
				// create hash object
				bool b = WinApi.CryptCreateHash(
					hProv,              // handle cryptoapi
					WinApi.CALG_MD5,	// algorthim id 
					IntPtr.Zero,		// pointer to a key blob for a keyed hash
					0,					// dwFlags
					ref hHash);			// out: hash object

				if (!b)
				{
					DebugLogger.SLogLine(null, 1, "CryptCreateHash failed");
				}
		
				// convert passphrase to byte[]
				// and compute hash
				byte[] pData = Encoding.ASCII.GetBytes(passphrase);
				b = WinApi.CryptHashData(hHash, pData, (uint)pData.Length, 0);
				if (!b)
				{
					DebugLogger.SLogLine(null, 1, "CryptHashData failed");
				}

				// create encryption key using hash
				b = WinApi.CryptDeriveKey(
					hProv,							// handle cryptoapi
					WinApi.CALG_RC4,				// algorthim
					hHash,							// hashed data
					WinApi.CRYPT_EXPORTABLE,		// dwFlags
					ref hKey);						// out pointer
				if (!b)
				{
					DebugLogger.SLogLine(null, 1, "CryptDeriveKey failed");
				}
			}
			finally
			{
				// we are not returning the hash object, but it must be destroyed
				// since we are not actually using the calculated key which is exported above
				if (hHash != IntPtr.Zero) 
					WinApi.CryptDestroyHash(hHash);
			}

			return hKey; // return key
		}


		// IOControl definitions
		// Reference: http://msdn2.microsoft.com/en-us/library/ms899445.aspx
		private static int METHOD_BUFFERED = 0;
		private static int FILE_ANY_ACCESS = 0;
		private static int FILE_DEVICE_HAL = 0x00000101;
		private static int IOCTL_HAL_GET_DEVICEID = (FILE_DEVICE_HAL << 16) | (FILE_ANY_ACCESS << 14) |  (21 << 2) | METHOD_BUFFERED;
		private const int ERROR_NOT_SUPPORTED = 0x00000032;
		private const int ERROR_INSUFFICIENT_BUFFER = 0x0000007A;

		// IOControl
		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, byte[] lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

		// Get a unquie hardware derived String for this device
		// Reference: http://msdn2.microsoft.com/en-us/library/ms903246.aspx
		// http://msdn2.microsoft.com/en-us/library/ms903251.aspx 
		public static string GetDeviceID()
		{
			byte[] outBuff = new byte[20];		// buffer receiving DeviceID data 
			int bOut = 0;						// number of bytes returned in the output buffer		
			bool b = false;						// return value from KernelIOControl
			int outBuffSize = outBuff.Length;	// size of the outpute buffer
			BitConverter.GetBytes(outBuffSize).CopyTo(outBuff, 0); // copy out buffer size to beginning of byte[]

			do
			{
				// call KernelIOControl
				// Reference: http://msdn2.microsoft.com/en-us/library/ms903245.aspx
				b = KernelIoControl(
					IOCTL_HAL_GET_DEVICEID,	// unique device id
					IntPtr.Zero,			// no input buffer needed
					0,						// input buffer size
					outBuff,				// buffer receiving the data
					outBuffSize,			// size of buffer
					ref bOut);				// number of bytes returned

				if (b) break;

				switch (Marshal.GetLastWin32Error())
				{
					case ERROR_NOT_SUPPORTED: // device doesn't support get device id
						return null;

					case ERROR_INSUFFICIENT_BUFFER: // outBuff was too small
						outBuffSize = BitConverter.ToInt32(outBuff, 0);
						outBuff = new byte[outBuffSize];
						// copy out buffer size to beginning of byte[]
						BitConverter.GetBytes(outBuffSize).CopyTo(outBuff, 0); 
						break;

					default:
						return null; // problem!
				}
			} while (!b); // retry until we succeed

			// length of ID's
			int preOffset = BitConverter.ToInt32(outBuff, 4);
			int preLength = BitConverter.ToInt32(outBuff, 8);
			int postOffset = BitConverter.ToInt32(outBuff, 12);
			int postLength = BitConverter.ToInt32(outBuff, 16);

			// string builder to display hex data
			StringBuilder h = new StringBuilder();

			// first ID
			for (int i = preOffset; i < preOffset + preLength; i++) h.Append(String.Format("{0:X2}", outBuff[i]));
			h.Append("-");

			// second ID
			for (int i = postOffset; i < postOffset + postLength; i++) h.Append(String.Format("{0:X2}", outBuff[i]));

			return h.ToString(); // return the unique string
		}
	}
}
