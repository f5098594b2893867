namespace jalsaLor3Tests {
	using System;
	using System.Data;
	using System.Diagnostics;
	using System.IO;
	using System.Text;
	using DialUpAssembly;
	using taltaFen;
	using VeltaLio;
	using WirelessAssembly;
	using Xunit;

	/// <summary>
	/// The program's wrappers of the device's native libraries, on the stand-ins of stubs/ with a
	/// copy of stubs/device.
	/// </summary>
	public class DeviceTests : IDisposable {
		private readonly string mDevice = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public DeviceTests() {
			string aSample = Path.Combine(Path.GetDirectoryName(typeof(DeviceTests).Assembly.Location), "..", "stubs", "device");
			Directory.CreateDirectory(mDevice);
			foreach (string aFile in Directory.GetFiles(aSample))
				File.Copy(aFile, Path.Combine(mDevice, Path.GetFileName(aFile)));
			Environment.SetEnvironmentVariable("STUB_DEVICE", mDevice);
		}

		public void Dispose() {
			Environment.SetEnvironmentVariable("STUB_DEVICE", null);
			Directory.Delete(mDevice, true);
		}

		[Fact]
		public void DialUpListsTheModemsAndDials() {
			DialUp aDialUp = new DialUp();
			BaseDataTable aModems = aDialUp.EnumModems();
			Assert.Equal("Hayes Compatible on COM1:", aModems.Rows[0]["ModemName"]);
			Assert.Equal("modem", aModems.Rows[0]["ModemType"]);
			// Columns.Add would throw on a duplicate name, so this call also shows that EnumModems
			// returns no DialStringAssembled column. The test adds it and puts the number to dial
			// there.
			aModems.Columns.Add("DialStringAssembled");
			aModems.Rows[0]["DialStringAssembled"] = "5551234";
			IntPtr aConnection = aDialUp.Dial(aModems.Rows[0], "user", "password", "60");
			Assert.NotEqual(IntPtr.Zero, aConnection);
			Assert.Equal("10.64.3.17", aDialUp.GetSQM(aConnection).Rows[0]["clientIP"]);
		}

		[Fact]
		public void WirelessScansAndConnects() {
			Wireless aWireless = new Wireless();
			string aAdapter = aWireless.EnumWirelessInterfaces()[0];
			BaseDataTable aNetworks = aWireless.GetSSIDList(aAdapter);
			// As with the modem row, the scanned table gets an IsSydeTix column, and the hotspot
			// row is marked Y before it is passed to Connect.
			aNetworks.Columns.Add("IsSydeTix");
			DataRow aHotspot = aNetworks.Select("SSID = 'DemoHotspot'")[0];
			aHotspot["IsSydeTix"] = "Y";
			Assert.True(aWireless.Connect(aHotspot));
			Assert.Equal("DemoHotspot", aWireless.GetCurrentSSID(aAdapter));
		}

		[Fact]
		public void CryptoEncryptsThenDecrypts() {
			string aKey = "key" + Crypto.GetDeviceID();
			byte[] aPlain = Encoding.ASCII.GetBytes("password");
			byte[] aCipher = Crypto.Encrypt(aPlain, aKey);
			Assert.NotEqual(aPlain, aCipher);
			Assert.Equal(aPlain, Crypto.Decrypt(aCipher, aKey));
		}

		[Fact]
		public void AMessageWrittenInOneProcessIsReadInAnother() {
			IPCMessageQueue aQueue = new IPCMessageQueue("testQ", true);
			string aLib = typeof(IPCMessageQueue).Assembly.Location, aExe = Path.Combine(mDevice, "Writer.exe");
			File.WriteAllText(aExe + ".cs",
				"class Writer { static void Main() { new VeltaLio.IPCMessageQueue(\"testQ\", false).IPCWriteMessage(\"event:connected\"); } }");
			// The writer is a separate program, compiled against the same library with mcs and run
			// under mono. MONO_PATH is set to the library's directory so the writer can load
			// VeltaLio.
			Run("mcs", "-r:\"" + aLib + "\" -out:\"" + aExe + "\" \"" + aExe + ".cs\"", null);
			Run("mono", "\"" + aExe + "\"", Path.GetDirectoryName(aLib));
			// The wait on the queue's handle must end signalled within five seconds, before the
			// reader takes the message.
			Assert.Equal(Win32.WAIT_OBJECT_0, Win32.WaitForSingleObject(new IntPtr(aQueue.Queue), 5000));
			Assert.StartsWith("event:connected\0", Encoding.ASCII.GetString(aQueue.IPCReadMessage()));
			aQueue.Dispose(true);
		}

		private static void Run(string iProgram, string iArgs, string iMonoPath) {
			ProcessStartInfo aStart = new ProcessStartInfo(iProgram, iArgs);
			aStart.UseShellExecute = false;
			if (iMonoPath != null)
				aStart.EnvironmentVariables["MONO_PATH"] = iMonoPath;
			Process.Start(aStart).WaitForExit();
		}
	}
}
